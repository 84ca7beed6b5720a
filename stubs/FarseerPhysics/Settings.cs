// Stand-in for the Farseer Physics Engine 3.3 (FarseerPhysics): the tuning constants of the small 2D rigid-body engine
// written from Cubicity's call sites.

namespace FarseerPhysics
{
    internal static class Settings
    {
        // Most vertices a convex polygon piece may have.
        public const int MaxPolygonVertices = 8;

        // Broad-phase margin: contacts exist while the fixtures' AABBs, each grown by this much, overlap.
        public const float AABBExtension = 0.1f;

        // Skin added to polygon and edge AABBs, as Farseer's polygon radius.
        public const float PolygonRadius = 0.01f;

        // Allowed penetration before position correction pushes bodies apart.
        public const float LinearSlop = 0.005f;

        // Non-sensor contacts get manifold points (and so count as touching) from this gap on.
        public const float ContactMargin = 0.01f;

        // Fraction of the remaining penetration corrected per step, and the most corrected per step (metres).
        public const float Baumgarte = 0.2f;
        public const float MaxLinearCorrection = 0.1f;
        public const float MaxAngularCorrection = 0.14f;

        // Largest distance a body may travel in one step (metres).
        public const float MaxTranslation = 2f;

        public const int VelocityIterations = 8;
        public const int PositionIterations = 10;

        public const float DefaultFriction = 0.2f;

        public const float Epsilon = 1.192092896e-07f;
    }
}
