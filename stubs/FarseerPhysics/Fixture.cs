// Stand-in for the Farseer Physics Engine 3.3 (FarseerPhysics.Dynamics): the fixture (a shape attached to a body with
// its material and filtering) of the small 2D rigid-body engine written from Cubicity's call sites.

using System.Collections.Generic;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
    public delegate bool OnCollisionEventHandler(Fixture fixtureA, Fixture fixtureB, Contact contact);

    public delegate void OnSeparationEventHandler(Fixture fixtureA, Fixture fixtureB);

    public class Fixture
    {
        static int nextProxyId;

        internal readonly int proxyId;
        internal readonly Shape shape;
        internal readonly float density;
        internal float friction = Settings.DefaultFriction;
        internal bool isSensor;
        internal Category collisionCategories = Category.All;
        internal readonly HashSet<Fixture> ignored = new HashSet<Fixture>();
        internal OnCollisionEventHandler onCollision;
        internal OnSeparationEventHandler onSeparation;

        // World box as of the last broad-phase update, grown by Settings.AABBExtension.
        internal AABB fatAabb;
        // Box at creation time, which is what GetAABB reports.
        readonly AABB creationAabb;

        internal Fixture(Body body, Shape shape, float density, object userData)
        {
            Body = body;
            this.shape = shape;
            this.density = density;
            UserData = userData;
            proxyId = nextProxyId++;
            AABB box = shape.ComputeAABB(body.GetTransform());
            creationAabb = shape is CircleShape ? box : box.Grow(Settings.PolygonRadius);
            fatAabb = box.Grow(Settings.AABBExtension);
        }

        public Body Body { get; private set; }

        public object UserData { get; private set; }

        public bool IsSensor => isSensor;

        public Category CollisionCategories => collisionCategories;

        /// <summary>
        /// Stops contacts between this fixture and the other one from the next step on.
        /// </summary>
        public void IgnoreCollisionWith(Fixture fixture) => ignored.Add(fixture);

        internal void RestoreCollisionWith(Fixture fixture) => ignored.Remove(fixture);

        /// <summary>
        /// The fixture's box from when it was created: factory bodies are created at the origin, so in effect the
        /// local box.
        /// </summary>
        public void GetAABB(out AABB aabb, int childIndex) => aabb = creationAabb;

        internal bool TestPoint(Vector2 point) => shape.TestPoint(Body.GetTransform(), point);

        internal void UpdateAabb() => fatAabb = shape.ComputeAABB(Body.GetTransform()).Grow(Settings.AABBExtension);
    }
}
