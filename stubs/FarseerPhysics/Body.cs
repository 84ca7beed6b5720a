// Stand-in for the Farseer Physics Engine 3.3 (FarseerPhysics.Dynamics): the rigid body of the small 2D rigid-body engine
// written from Cubicity's call sites.

using System;
using System.Collections.Generic;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
    public enum BodyType
    {
        Static,
        Kinematic,
        Dynamic,
    }

    [Flags]
    public enum Category
    {
        None = 0,
        All = int.MaxValue,
    }

    /// <summary>
    /// A rigid body. Position is the body origin; the body turns about its centre of mass.
    /// Bodies are made by BodyFactory and join the world at the next Step.
    /// </summary>
    public class Body
    {
        static int nextBodyId;

        internal readonly World world;
        internal readonly List<Fixture> fixtures = new List<Fixture>();
        internal readonly List<Joint> joints = new List<Joint>();
        internal ContactEdge contactList;
        internal bool inWorld;

        Vector2 position;
        float rotation;
        internal Vector2 center;
        internal Vector2 localCenter;
        internal Vector2 linearVelocity;
        internal float angularVelocity;
        internal Vector2 force;
        internal float torque;

        float mass;
        internal float invMass;
        float inertia;
        internal float invI;

        BodyType bodyType = BodyType.Static;
        internal bool awake = true;
        bool fixedRotation;
        internal bool ignoreCCD;

        // Per-step solver state: inverse mass as solved (0 unless dynamic and awake), pseudo velocities that only
        // correct overlaps, and the centre and rotation before the move (for the swept test).
        internal float solverInvMass;
        internal float solverInvI;
        internal Vector2 pseudoVelocity;
        internal float pseudoAngularVelocity;
        internal Vector2 center0;
        internal float rotation0;

        internal Body(World world)
        {
            this.world = world;
            BodyId = nextBodyId++;
            world.QueueAdd(this);
        }

        public int BodyId { get; private set; }

        public object UserData { get; set; }

        public bool IgnoreGravity { get; set; }

        // Turns on the swept test against dynamic bodies too (every fast dynamic body gets it against static and
        // kinematic ones).
        public bool IsBullet { get; set; }

        // Drops the swept test against dynamic bodies, even for bullets.
        public bool IgnoreCCD
        {
            set { ignoreCCD = value; }
        }

        public Vector2 Position
        {
            get { return position; }
            set { SetTransform(ref value, rotation); }
        }

        public float Rotation
        {
            get { return rotation; }
            set
            {
                Vector2 p = position;
                SetTransform(ref p, value);
            }
        }

        public Vector2 LinearVelocity
        {
            get { return linearVelocity; }
            set
            {
                if (bodyType == BodyType.Static)
                    return;
                if (value.LengthSquared() > 0)
                    awake = true;
                linearVelocity = value;
            }
        }

        /// <summary>
        /// Changing the type recomputes the mass from the densities, wakes the body and drops its contacts
        /// (they are found again at the next step).
        /// </summary>
        public BodyType BodyType
        {
            get { return bodyType; }
            set
            {
                if (bodyType == value)
                    return;
                bodyType = value;
                ResetMassData();
                if (bodyType == BodyType.Static)
                {
                    linearVelocity = Vector2.Zero;
                    angularVelocity = 0;
                }
                awake = true;
                force = Vector2.Zero;
                torque = 0;
                world.DestroyContacts(this);
            }
        }

        public bool IsStatic => bodyType == BodyType.Static;

        /// <summary>
        /// Mass from the fixtures' densities. The setter only works on dynamic bodies and keeps the inertia.
        /// </summary>
        public float Mass
        {
            get { return mass; }
            set
            {
                if (bodyType != BodyType.Dynamic)
                    return;
                mass = value > 0 ? value : 1;
                invMass = 1 / mass;
            }
        }

        // Sets every fixture.
        public bool IsSensor
        {
            set { fixtures.ForEach(f => f.isSensor = value); }
        }

        public float Friction
        {
            set { fixtures.ForEach(f => f.friction = value); }
        }

        public Category CollisionCategories
        {
            set { fixtures.ForEach(f => f.collisionCategories = value); }
        }

        /// <summary>
        /// Setting false stops the body (velocity and forces zeroed) until a force, a velocity, a type change or a
        /// moving body touching it wakes it.
        /// </summary>
        public bool Awake
        {
            set
            {
                awake = value;
                if (!value)
                    ResetDynamics();
            }
        }

        public bool FixedRotation
        {
            set
            {
                fixedRotation = value;
                if (value)
                    angularVelocity = 0;
                invI = !fixedRotation && inertia > 0 ? 1 / inertia : 0;
            }
        }

        /// <summary>
        /// The body's contacts, touching or not; follow Next until null.
        /// </summary>
        public ContactEdge ContactList => contactList;

        // Handlers are attached to every fixture; each call gets the subscriber's own fixture first.
        public event OnCollisionEventHandler OnCollision
        {
            add { fixtures.ForEach(f => f.onCollision += value); }
            remove { fixtures.ForEach(f => f.onCollision -= value); }
        }

        public event OnSeparationEventHandler OnSeparation
        {
            add { fixtures.ForEach(f => f.onSeparation += value); }
            remove { fixtures.ForEach(f => f.onSeparation -= value); }
        }

        /// <summary>
        /// Applies a force at the body origin during the next step.
        /// </summary>
        public void ApplyForce(Vector2 force) => ApplyForce(ref force);

        public void ApplyForce(ref Vector2 force)
        {
            if (bodyType != BodyType.Dynamic)
                return;
            awake = true;
            this.force += force;
            torque += MathUtils.Cross(position - center, force);
        }

        public void ApplyTorque(float torque)
        {
            if (bodyType != BodyType.Dynamic)
                return;
            awake = true;
            this.torque += torque;
        }

        public void ResetDynamics()
        {
            linearVelocity = Vector2.Zero;
            angularVelocity = 0;
            force = Vector2.Zero;
            torque = 0;
        }

        public void SetTransform(Vector2 position, float rotation) => SetTransform(ref position, rotation);

        /// <summary>
        /// Teleports the body (velocity kept, not woken) and creates the contacts found at the new place.
        /// </summary>
        public void SetTransform(ref Vector2 position, float rotation)
        {
            SetTransformIgnoreContacts(ref position, rotation);
            world.FindNewContacts(this);
        }

        public void SetTransformIgnoreContacts(ref Vector2 position, float rotation)
        {
            this.position = position;
            this.rotation = rotation;
            center = GetTransform().Apply(localCenter);
        }

        // Per fixture pair, stored on this body's fixtures: Restore only undoes this body's own ignores.
        public void IgnoreCollisionWith(Body other)
        {
            foreach (Fixture fixture in fixtures)
                other.fixtures.ForEach(fixture.IgnoreCollisionWith);
        }

        public void RestoreCollisionWith(Body other)
        {
            foreach (Fixture fixture in fixtures)
                other.fixtures.ForEach(fixture.RestoreCollisionWith);
        }

        public Vector2 GetLinearVelocityFromWorldPoint(Vector2 worldPoint) =>
            linearVelocity + MathUtils.Cross(angularVelocity, worldPoint - center);

        internal Transform GetTransform() => new Transform(position, rotation);

        internal bool IsMoving => awake && bodyType != BodyType.Static;

        internal void CreateFixture(Shape shape, float density, object userData)
        {
            fixtures.Add(new Fixture(this, shape, density, userData));
            ResetMassData();
        }

        // Moves the body origin to follow the centre of mass after integration.
        internal void SetCenter(Vector2 newCenter, float newRotation)
        {
            center = newCenter;
            rotation = newRotation;
            position = center - GetTransform().Rotate(localCenter);
        }

        // Smallest width among the solid fixtures (0 if none), for the swept test.
        internal float MinExtent()
        {
            float extent = float.MaxValue;
            foreach (Fixture fixture in fixtures)
            {
                if (!fixture.isSensor && fixture.shape.MinExtent > 0)
                    extent = Math.Min(extent, fixture.shape.MinExtent);
            }
            return extent == float.MaxValue ? 0 : extent;
        }

        void ResetMassData()
        {
            mass = 0;
            invMass = 0;
            inertia = 0;
            invI = 0;
            localCenter = Vector2.Zero;
            if (bodyType == BodyType.Dynamic)
            {
                float rotational = 0;
                Vector2 weighted = Vector2.Zero;
                foreach (Fixture fixture in fixtures)
                {
                    if (fixture.density <= 0)
                        continue;
                    float m, i;
                    Vector2 c;
                    fixture.shape.ComputeMass(fixture.density, out m, out c, out i);
                    mass += m;
                    weighted += m * c;
                    rotational += i;
                }
                if (mass > 0)
                {
                    localCenter = weighted / mass;
                    inertia = rotational - mass * localCenter.LengthSquared();
                }
                else
                    mass = 1;
                invMass = 1 / mass;
                invI = !fixedRotation && inertia > 0 ? 1 / inertia : 0;
            }
            center = GetTransform().Apply(localCenter);
        }
    }
}
