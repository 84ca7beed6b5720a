// Stand-in for the Farseer Physics Engine 3.3 (FarseerPhysics.Dynamics.Contacts): contacts between two fixtures, their
// collision callbacks and the sequential-impulse contact solver of the small 2D rigid-body engine written from
// Cubicity's call sites.

using System;
using FarseerPhysics.Collision;
using FarseerPhysics.Common;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics.Contacts
{
    /// <summary>
    /// Links a body to one of its contacts; the list ends with a null Next.
    /// </summary>
    public class ContactEdge
    {
        internal ContactEdge prev;

        internal ContactEdge(Contact contact) => Contact = contact;

        public Contact Contact { get; private set; }

        public ContactEdge Next { get; internal set; }
    }

    /// <summary>
    /// A pair of fixtures whose grown bounding boxes overlap. It is touching while the shapes touch (overlap, for sensors).
    /// </summary>
    public class Contact
    {
        internal Manifold manifold;
        internal bool touching;
        internal bool enabled = true;
        internal bool destroyed;
        internal int stamp;
        internal readonly long key;
        internal readonly ContactEdge edgeA;
        internal readonly ContactEdge edgeB;

        // Solver data per manifold point.
        readonly float[] normalImpulse = new float[2];
        readonly float[] tangentImpulse = new float[2];
        readonly float[] pseudoImpulse = new float[2];
        readonly float[] normalMass = new float[2];
        readonly float[] tangentMass = new float[2];
        readonly float[] velocityTarget = new float[2];
        readonly float[] pseudoTarget = new float[2];
        readonly Vector2[] rA = new Vector2[2];
        readonly Vector2[] rB = new Vector2[2];
        float friction;

        internal Contact(Fixture fixtureA, Fixture fixtureB, long key)
        {
            FixtureA = fixtureA;
            FixtureB = fixtureB;
            this.key = key;
            edgeA = new ContactEdge(this);
            edgeB = new ContactEdge(this);
        }

        public Fixture FixtureA { get; private set; }

        public Fixture FixtureB { get; private set; }

        public bool IsTouching() => touching;

        /// <summary>
        /// The normal from FixtureA to FixtureB and the contact points, midway between the two surfaces.
        /// </summary>
        public void GetWorldManifold(out Vector2 normal, out FixedArray2<Vector2> points)
        {
            normal = manifold.Normal;
            points = new FixedArray2<Vector2>();
            for (int i = 0; i < manifold.PointCount; i++)
                points[i] = manifold.Points[i].Position;
        }

        public void GetManifold(out Manifold manifold) => manifold = this.manifold;

        bool IsSensor => FixtureA.isSensor || FixtureB.isSensor;

        /// <summary>
        /// Recomputes the manifold and reports begin and end of touching to the fixtures' handlers.
        /// </summary>
        internal void Update()
        {
            enabled = true;
            bool wasTouching = touching;
            bool sensor = IsSensor;
            Body bodyA = FixtureA.Body;
            Body bodyB = FixtureB.Body;

            Manifold old = manifold;
            float[] oldNormal = { normalImpulse[0], normalImpulse[1] };
            float[] oldTangent = { tangentImpulse[0], tangentImpulse[1] };
            Narrowphase.Collide(FixtureA.shape, bodyA.GetTransform(), FixtureB.shape, bodyB.GetTransform(),
                sensor ? 0 : Settings.ContactMargin, ref manifold);

            // Carry impulses over to points made by the same features (warm starting).
            for (int i = 0; i < 2; i++)
            {
                int j = 0;
                while (j < old.PointCount && (i >= manifold.PointCount || old.Points[j].Id != manifold.Points[i].Id))
                    j++;
                bool found = j < old.PointCount && !sensor;
                normalImpulse[i] = found ? oldNormal[j] : 0;
                tangentImpulse[i] = found ? oldTangent[j] : 0;
            }

            bool nowTouching = manifold.PointCount > 0;
            touching = nowTouching;
            if (nowTouching != wasTouching)
            {
                bodyA.awake = true;
                bodyB.awake = true;
            }

            if (nowTouching && !wasTouching)
            {
                // The subscriber's own fixture comes first; the last handler's answer wins.
                OnCollisionEventHandler handlerA = FixtureA.onCollision;
                if (handlerA != null)
                    enabled = handlerA(FixtureA, FixtureB, this);
                OnCollisionEventHandler handlerB = FixtureB.onCollision;
                if (handlerB != null)
                    enabled = handlerB(FixtureB, FixtureA, this);
                // A refused contact is not touching, so the handlers run again next step while the shapes overlap.
                if (!enabled)
                    touching = false;
            }

            if (wasTouching && !nowTouching)
                ReportSeparation();
        }

        internal void ReportSeparation()
        {
            FixtureA.onSeparation?.Invoke(FixtureA, FixtureB);
            FixtureB.onSeparation?.Invoke(FixtureB, FixtureA);
        }

        /// <summary>
        /// True if the contact takes part in the solve this step.
        /// </summary>
        internal bool IsSolvable
        {
            get
            {
                if (destroyed || !touching || !enabled || IsSensor || manifold.PointCount == 0)
                    return false;
                Body a = FixtureA.Body;
                Body b = FixtureB.Body;
                return a.solverInvMass + a.solverInvI + b.solverInvMass + b.solverInvI > 0;
            }
        }

        internal void PrepareSolver(float dt, float dtRatio)
        {
            Body a = FixtureA.Body;
            Body b = FixtureB.Body;
            friction = (float)Math.Sqrt(FixtureA.friction * FixtureB.friction);
            Vector2 normal = manifold.Normal;
            Vector2 tangent = new Vector2(normal.Y, -normal.X);
            for (int i = 0; i < manifold.PointCount; i++)
            {
                ManifoldPoint point = manifold.Points[i];
                rA[i] = point.Position - a.center;
                rB[i] = point.Position - b.center;

                float rnA = MathUtils.Cross(rA[i], normal);
                float rnB = MathUtils.Cross(rB[i], normal);
                float k = a.solverInvMass + b.solverInvMass + a.solverInvI * rnA * rnA + b.solverInvI * rnB * rnB;
                normalMass[i] = k > 0 ? 1 / k : 0;

                float rtA = MathUtils.Cross(rA[i], tangent);
                float rtB = MathUtils.Cross(rB[i], tangent);
                k = a.solverInvMass + b.solverInvMass + a.solverInvI * rtA * rtA + b.solverInvI * rtB * rtB;
                tangentMass[i] = k > 0 ? 1 / k : 0;

                // A gap may close within this step (speculative contact); an overlap beyond the slop is pushed out
                // through pseudo velocities that move the bodies without keeping any speed.
                float separation = point.Separation;
                velocityTarget[i] = separation > 0 ? -separation / dt : 0;
                float penetration = -separation - Settings.LinearSlop;
                pseudoTarget[i] = penetration > 0
                    ? Math.Min(Settings.Baumgarte * penetration, Settings.MaxLinearCorrection) / dt
                    : 0;
                pseudoImpulse[i] = 0;

                normalImpulse[i] *= dtRatio;
                tangentImpulse[i] *= dtRatio;
                ApplyImpulse(a, b, normalImpulse[i] * normal + tangentImpulse[i] * tangent, i);
            }
        }

        void ApplyImpulse(Body a, Body b, Vector2 impulse, int i, bool pseudo = false)
        {
            if (pseudo)
            {
                a.pseudoVelocity -= a.solverInvMass * impulse;
                a.pseudoAngularVelocity -= a.solverInvI * MathUtils.Cross(rA[i], impulse);
                b.pseudoVelocity += b.solverInvMass * impulse;
                b.pseudoAngularVelocity += b.solverInvI * MathUtils.Cross(rB[i], impulse);
                return;
            }
            a.linearVelocity -= a.solverInvMass * impulse;
            a.angularVelocity -= a.solverInvI * MathUtils.Cross(rA[i], impulse);
            b.linearVelocity += b.solverInvMass * impulse;
            b.angularVelocity += b.solverInvI * MathUtils.Cross(rB[i], impulse);
        }

        // Velocity of B's point relative to A's at manifold point i (or the same for the pseudo velocities).
        Vector2 RelativeVelocity(Body a, Body b, int i, bool pseudo = false)
        {
            if (pseudo)
                return b.pseudoVelocity + MathUtils.Cross(b.pseudoAngularVelocity, rB[i])
                       - a.pseudoVelocity - MathUtils.Cross(a.pseudoAngularVelocity, rA[i]);
            return b.linearVelocity + MathUtils.Cross(b.angularVelocity, rB[i])
                   - a.linearVelocity - MathUtils.Cross(a.angularVelocity, rA[i]);
        }

        // Friction first (bounded by the normal impulse), then the normal impulse, which never pulls.
        internal void SolveVelocity()
        {
            Body a = FixtureA.Body;
            Body b = FixtureB.Body;
            Vector2 normal = manifold.Normal;
            Vector2 tangent = new Vector2(normal.Y, -normal.X);
            for (int i = 0; i < manifold.PointCount; i++)
            {
                float lambda = -tangentMass[i] * Vector2.Dot(RelativeVelocity(a, b, i), tangent);
                float maxFriction = friction * normalImpulse[i];
                float newImpulse = MathHelper.Clamp(tangentImpulse[i] + lambda, -maxFriction, maxFriction);
                ApplyImpulse(a, b, (newImpulse - tangentImpulse[i]) * tangent, i);
                tangentImpulse[i] = newImpulse;

                lambda = -normalMass[i] * (Vector2.Dot(RelativeVelocity(a, b, i), normal) - velocityTarget[i]);
                newImpulse = Math.Max(normalImpulse[i] + lambda, 0);
                ApplyImpulse(a, b, (newImpulse - normalImpulse[i]) * normal, i);
                normalImpulse[i] = newImpulse;
            }
        }

        internal void SolvePseudo()
        {
            Body a = FixtureA.Body;
            Body b = FixtureB.Body;
            for (int i = 0; i < manifold.PointCount; i++)
            {
                float lambda = -normalMass[i] * (Vector2.Dot(RelativeVelocity(a, b, i, true), manifold.Normal) - pseudoTarget[i]);
                float newImpulse = Math.Max(pseudoImpulse[i] + lambda, 0);
                ApplyImpulse(a, b, (newImpulse - pseudoImpulse[i]) * manifold.Normal, i, true);
                pseudoImpulse[i] = newImpulse;
            }
        }
    }
}
