// Stand-in for the Farseer Physics Engine 3.3 (FarseerPhysics.Dynamics): the world, which steps the small 2D rigid-body
// engine written from Cubicity's call sites (broad phase, contact callbacks, solver, swept test for fast bodies).

using System;
using System.Collections.Generic;
using System.Linq;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
    /// <summary>
    /// Ray-cast report: return -1 to ignore the fixture, 0 to stop, a fraction to clip the ray there, 1 to go on.
    /// </summary>
    public delegate float RayCastCallback(Fixture fixture, Vector2 point, Vector2 normal, float fraction);

    public class World
    {
        readonly Vector2 gravity;
        readonly List<Body> bodies = new List<Body>();
        readonly List<Body> bodiesToAdd = new List<Body>();
        readonly List<Body> bodiesToRemove = new List<Body>();
        readonly List<Joint> joints = new List<Joint>();
        readonly List<Joint> jointsToAdd = new List<Joint>();
        readonly List<Joint> jointsToRemove = new List<Joint>();
        readonly List<Contact> contacts = new List<Contact>();
        readonly Dictionary<long, Contact> contactsByKey = new Dictionary<long, Contact>();
        readonly List<Fixture> proxies = new List<Fixture>();
        int stamp;
        bool locked;
        float previousDt;

        public World(Vector2 gravity) => this.gravity = gravity;

        /// <summary>
        /// Bodies in the world. Additions and removals show up at the next Step.
        /// </summary>
        public List<Body> BodyList => bodies;

        public void RemoveBody(Body body)
        {
            if (!bodiesToRemove.Contains(body))
                bodiesToRemove.Add(body);
        }

        public void AddJoint(Joint joint)
        {
            if (!jointsToAdd.Contains(joint))
                jointsToAdd.Add(joint);
        }

        public void RemoveJoint(Joint joint)
        {
            if (!jointsToRemove.Contains(joint))
                jointsToRemove.Add(joint);
        }

        /// <summary>
        /// Applies pending additions and removals; then, if dt > 0, updates the contacts (firing the callbacks),
        /// solves, moves the bodies and clears the forces.
        /// </summary>
        public void Step(float dt)
        {
            ProcessChanges();
            if (dt <= 0)
                return;
            locked = true;
            try
            {
                UpdatePairs();
                // Handlers may change bodies and contacts: work on a copy and skip what they destroyed.
                foreach (Contact contact in contacts.ToArray())
                {
                    if (!contact.destroyed && (contact.FixtureA.Body.IsMoving || contact.FixtureB.Body.IsMoving))
                        contact.Update();
                }
                Solve(dt);
                SolveSweeps();
                foreach (Body body in bodies)
                {
                    body.force = Vector2.Zero;
                    body.torque = 0;
                }
            }
            finally
            {
                locked = false;
            }
            previousDt = dt;
        }

        struct RayHit
        {
            public Fixture Fixture;
            public Vector2 Normal;
            public float Fraction;
        }

        /// <summary>
        /// Reports every fixture the segment enters (sensors and category-None ones included), farthest first. Like the
        /// point tests, it sees a body from its creation, as Farseer's broad phase holds a fixture from its creation.
        /// </summary>
        public void RayCast(RayCastCallback callback, Vector2 point1, Vector2 point2)
        {
            if (point1 == point2)
                return;
            List<RayHit> hits = new List<RayHit>();
            foreach (Body body in bodies.Concat(bodiesToAdd))
            {
                Transform xf = body.GetTransform();
                foreach (Fixture fixture in body.fixtures)
                {
                    RayHit hit = new RayHit();
                    hit.Fixture = fixture;
                    if (fixture.shape.RayCast(xf, point1, point2, out hit.Fraction, out hit.Normal))
                        hits.Add(hit);
                }
            }
            float maxFraction = 1;
            foreach (RayHit hit in hits.OrderByDescending(h => h.Fraction))
            {
                if (hit.Fraction > maxFraction)
                    continue;
                float value = callback(hit.Fixture, point1 + hit.Fraction * (point2 - point1), hit.Normal, hit.Fraction);
                if (value == 0)
                    return;
                if (value > 0)
                    maxFraction = value;
            }
        }

        /// <summary>
        /// First fixture containing the point (any body type and category, sensors included; edges contain no point).
        /// </summary>
        public Fixture TestPoint(Vector2 point) => TestPointAll(point).FirstOrDefault();

        public List<Fixture> TestPointAll(Vector2 point) =>
            bodies.Concat(bodiesToAdd).SelectMany(b => b.fixtures).Where(f => f.TestPoint(point)).ToList();

        internal void QueueAdd(Body body) => bodiesToAdd.Add(body);

        void ProcessChanges()
        {
            foreach (Body body in bodiesToAdd.Where(b => !b.inWorld))
            {
                body.inWorld = true;
                bodies.Add(body);
                body.fixtures.ForEach(f => f.UpdateAabb());
            }
            bodiesToAdd.Clear();

            foreach (Joint joint in jointsToAdd.Where(j => !j.inWorld))
            {
                joint.inWorld = true;
                joints.Add(joint);
                joint.bodyA.joints.Add(joint);
                joint.bodyB.joints.Add(joint);
            }
            jointsToAdd.Clear();

            foreach (Body body in bodiesToRemove.Where(b => b.inWorld))
            {
                DestroyContacts(body);
                body.joints.ToList().ForEach(RemoveJointNow);
                bodies.Remove(body);
                body.inWorld = false;
            }
            bodiesToRemove.Clear();

            jointsToRemove.ForEach(RemoveJointNow);
            jointsToRemove.Clear();
        }

        void RemoveJointNow(Joint joint)
        {
            if (!joint.inWorld)
                return;
            joint.inWorld = false;
            joints.Remove(joint);
            joint.bodyA.joints.Remove(joint);
            joint.bodyB.joints.Remove(joint);
            joint.bodyA.awake = true;
            joint.bodyB.awake = true;
        }

        // Filtering: one body dynamic, categories not None, neither fixture ignoring the other, not welded together.
        internal static bool ShouldCollide(Fixture a, Fixture b)
        {
            Body bodyA = a.Body;
            Body bodyB = b.Body;
            if (bodyA == bodyB || (bodyA.BodyType != BodyType.Dynamic && bodyB.BodyType != BodyType.Dynamic))
                return false;
            if (a.shape is EdgeShape && b.shape is EdgeShape)
                return false;
            if (a.collisionCategories == Category.None || b.collisionCategories == Category.None)
                return false;
            if (a.ignored.Contains(b) || b.ignored.Contains(a))
                return false;
            return !bodyA.joints.Any(j => j.bodyA == bodyB || j.bodyB == bodyB);
        }

        static long PairKey(Fixture a, Fixture b) =>
            ((long)Math.Min(a.proxyId, b.proxyId) << 32) | (uint)Math.Max(a.proxyId, b.proxyId);

        // Finds the contact for a pair whose grown boxes overlap, creating it if the pair may collide.
        Contact Touch(Fixture a, Fixture b)
        {
            if (a.Body == b.Body || (a.Body.BodyType != BodyType.Dynamic && b.Body.BodyType != BodyType.Dynamic) ||
                !AABB.TestOverlap(ref a.fatAabb, ref b.fatAabb))
                return null;
            long key = PairKey(a, b);
            Contact contact;
            if (contactsByKey.TryGetValue(key, out contact))
                return contact;
            if (!ShouldCollide(a, b))
                return null;
            // FixtureA is the edge or polygon in a mixed pair, so the normal runs from it to the other shape.
            if (b.shape.ShapeType > a.shape.ShapeType)
                contact = new Contact(b, a, key);
            else
                contact = new Contact(a, b, key);
            contacts.Add(contact);
            contactsByKey.Add(key, contact);
            Link(contact.FixtureA.Body, contact.edgeA);
            Link(contact.FixtureB.Body, contact.edgeB);
            return contact;
        }

        static void Link(Body body, ContactEdge edge)
        {
            edge.Next = body.contactList;
            if (body.contactList != null)
                body.contactList.prev = edge;
            body.contactList = edge;
        }

        static void Unlink(Body body, ContactEdge edge)
        {
            if (edge.prev != null)
                edge.prev.Next = edge.Next;
            else
                body.contactList = edge.Next;
            if (edge.Next != null)
                edge.Next.prev = edge.prev;
            edge.prev = null;
            edge.Next = null;
        }

        void Destroy(Contact contact)
        {
            if (contact.destroyed)
                return;
            contact.destroyed = true;
            contacts.Remove(contact);
            contactsByKey.Remove(contact.key);
            Unlink(contact.FixtureA.Body, contact.edgeA);
            Unlink(contact.FixtureB.Body, contact.edgeB);
            if (contact.touching)
            {
                contact.touching = false;
                contact.ReportSeparation();
            }
        }

        internal void DestroyContacts(Body body)
        {
            while (body.contactList != null)
                Destroy(body.contactList.Contact);
        }

        // Broad phase: sweep and prune over the grown boxes, then drop the contacts that no longer overlap or may not
        // collide any more (filter changes take effect here, at the next step).
        void UpdatePairs()
        {
            stamp++;
            proxies.Clear();
            foreach (Body body in bodies)
            {
                foreach (Fixture fixture in body.fixtures)
                {
                    fixture.UpdateAabb();
                    proxies.Add(fixture);
                }
            }
            proxies.Sort((x, y) => x.fatAabb.LowerBound.X.CompareTo(y.fatAabb.LowerBound.X));
            for (int i = 0; i < proxies.Count; i++)
            {
                AABB box = proxies[i].fatAabb;
                for (int j = i + 1; j < proxies.Count && proxies[j].fatAabb.LowerBound.X <= box.UpperBound.X; j++)
                {
                    Contact contact = Touch(proxies[i], proxies[j]);
                    if (contact != null)
                        contact.stamp = stamp;
                }
            }
            foreach (Contact contact in contacts.ToArray())
            {
                if (contact.stamp != stamp || !ShouldCollide(contact.FixtureA, contact.FixtureB))
                    Destroy(contact);
            }
        }

        // After a teleport outside Step: create the contacts at the new place right away.
        internal void FindNewContacts(Body body)
        {
            if (locked || !body.inWorld)
                return;
            body.fixtures.ForEach(f => f.UpdateAabb());
            foreach (Fixture fixture in body.fixtures)
            {
                foreach (Body other in bodies)
                {
                    if (other != body)
                        other.fixtures.ForEach(f => Touch(fixture, f));
                }
            }
        }

        void Solve(float dt)
        {
            // Bodies put to sleep are woken by anything moving that touches them or is welded to them.
            for (bool woke = true; woke;)
            {
                woke = false;
                foreach (Contact contact in contacts)
                {
                    if (contact.touching && contact.enabled && !contact.FixtureA.isSensor && !contact.FixtureB.isSensor)
                        woke |= WakeEachOther(contact.FixtureA.Body, contact.FixtureB.Body);
                }
                foreach (Joint joint in joints)
                    woke |= WakeEachOther(joint.bodyA, joint.bodyB);
            }

            foreach (Body body in bodies)
            {
                bool dynamic = body.BodyType == BodyType.Dynamic && body.awake;
                body.solverInvMass = dynamic ? body.invMass : 0;
                body.solverInvI = dynamic ? body.invI : 0;
                body.pseudoVelocity = Vector2.Zero;
                body.pseudoAngularVelocity = 0;
                if (dynamic)
                {
                    body.linearVelocity += dt * (body.invMass * body.force + (body.IgnoreGravity ? Vector2.Zero : gravity));
                    body.angularVelocity += dt * body.invI * body.torque;
                }
            }

            float dtRatio = previousDt > 0 ? dt / previousDt : 1;
            List<Contact> active = contacts.Where(c => c.IsSolvable).ToList();
            active.ForEach(c => c.PrepareSolver(dt, dtRatio));
            joints.ForEach(j => j.PrepareSolver(dt, dtRatio));
            for (int i = 0; i < Settings.VelocityIterations; i++)
            {
                joints.ForEach(j => j.SolveVelocity());
                active.ForEach(c => c.SolveVelocity());
            }
            for (int i = 0; i < Settings.PositionIterations; i++)
            {
                joints.ForEach(j => j.SolvePseudo());
                active.ForEach(c => c.SolvePseudo());
            }

            foreach (Body body in bodies)
            {
                body.center0 = body.center;
                body.rotation0 = body.Rotation;
                if (!body.IsMoving)
                    continue;
                if (!MathUtils.IsValid(body.linearVelocity) || !float.IsFinite(body.angularVelocity))
                {
                    body.linearVelocity = Vector2.Zero;
                    body.angularVelocity = 0;
                }
                float translation = body.linearVelocity.Length() * dt;
                if (translation > Settings.MaxTranslation)
                    body.linearVelocity *= Settings.MaxTranslation / translation;
                float turn = Math.Abs(body.angularVelocity * dt);
                if (turn > MathHelper.PiOver2)
                    body.angularVelocity *= MathHelper.PiOver2 / turn;
                Vector2 move = (body.linearVelocity + body.pseudoVelocity) * dt;
                float spin = (body.angularVelocity + body.pseudoAngularVelocity) * dt;
                // The rotation is only touched when it changes, so a value set by the game reads back exactly.
                if (move != Vector2.Zero || spin != 0)
                    body.SetCenter(body.center + move, spin != 0 ? body.Rotation + spin : body.Rotation);
            }
        }

        static bool WakeEachOther(Body a, Body b)
        {
            Body sleeper = a.IsMoving && !b.awake ? b : (b.IsMoving && !a.awake ? a : null);
            if (sleeper == null || sleeper.BodyType != BodyType.Dynamic)
                return false;
            sleeper.awake = true;
            return true;
        }

        struct SweepPair
        {
            public Fixture Moving;
            public Fixture Other;
            // The sweep stops before the separation drops below this.
            public float Limit;
        }

        // Swept test: a dynamic body that moved farther than the contact margin this step is put back where it first
        // meets a solid fixture (static or kinematic; also dynamic for bullets without IgnoreCCD), keeping its velocity,
        // so the contact is reported and solved next step instead of the body passing through or sinking in.
        void SolveSweeps()
        {
            foreach (Body body in bodies)
            {
                if (body.BodyType != BodyType.Dynamic || !body.awake)
                    continue;
                float extent = body.MinExtent();
                float distance = (body.center - body.center0).Length();
                if (extent <= 0 || distance <= Settings.ContactMargin)
                    continue;
                List<SweepPair> pairs = SweepCandidates(body);
                if (pairs.Count == 0)
                    continue;
                // March in quarter-widths to the first overlap, then bisect between the last free and the first hit.
                int steps = Math.Min(100, (int)Math.Ceiling(distance / (0.25f * extent)));
                float free = 0;
                float hit = -1;
                for (int k = 1; k <= steps && hit < 0; k++)
                {
                    if (OverlapsAt(body, pairs, (float)k / steps))
                        hit = (float)k / steps;
                    else
                        free = (float)k / steps;
                }
                if (hit < 0)
                    continue;
                for (int i = 0; i < 10; i++)
                {
                    float middle = 0.5f * (free + hit);
                    if (OverlapsAt(body, pairs, middle))
                        hit = middle;
                    else
                        free = middle;
                }
                body.SetCenter(Vector2.Lerp(body.center0, body.center, free), SweepRotation(body, free));
            }
        }

        List<SweepPair> SweepCandidates(Body body)
        {
            List<SweepPair> pairs = new List<SweepPair>();
            Transform start = SweepTransform(body, 0);
            Transform end = body.GetTransform();
            bool againstDynamic = body.IsBullet && !body.ignoreCCD;
            foreach (Fixture fixture in body.fixtures.Where(f => !f.isSensor))
            {
                AABB swept = AABB.Combine(fixture.shape.ComputeAABB(start), fixture.shape.ComputeAABB(end));
                foreach (Body other in bodies)
                {
                    if (other == body || (other.BodyType == BodyType.Dynamic && !againstDynamic))
                        continue;
                    Transform otherTransform = other.GetTransform();
                    foreach (Fixture otherFixture in other.fixtures)
                    {
                        AABB box = otherFixture.shape.ComputeAABB(otherTransform);
                        if (otherFixture.isSensor || !ShouldCollide(fixture, otherFixture) ||
                            !AABB.TestOverlap(ref swept, ref box))
                            continue;
                        // Pairs turned off by a collision handler this step are let through.
                        Contact contact;
                        if (contactsByKey.TryGetValue(PairKey(fixture, otherFixture), out contact) && !contact.enabled)
                            continue;
                        SweepPair pair = new SweepPair();
                        pair.Moving = fixture;
                        pair.Other = otherFixture;
                        // Shapes already overlapping at the start are left to the contact solver; shapes in contact may
                        // slide along each other but not sink in deeper.
                        float separation = MinSeparation(pair, start);
                        if (separation > -2 * Settings.LinearSlop)
                        {
                            pair.Limit = Math.Min(separation, 0) - Settings.LinearSlop;
                            pairs.Add(pair);
                        }
                    }
                }
            }
            return pairs;
        }

        static float SweepRotation(Body body, float t) =>
            body.Rotation == body.rotation0 ? body.Rotation : MathHelper.Lerp(body.rotation0, body.Rotation, t);

        static Transform SweepTransform(Body body, float t)
        {
            Transform xf = new Transform(Vector2.Zero, SweepRotation(body, t));
            xf.P = Vector2.Lerp(body.center0, body.center, t) - xf.Rotate(body.localCenter);
            return xf;
        }

        static bool OverlapsAt(Body body, List<SweepPair> pairs, float t)
        {
            Transform xf = SweepTransform(body, t);
            return pairs.Any(p => MinSeparation(p, xf) < p.Limit);
        }

        // Smallest separation with the moving fixture placed at the transform (float.MaxValue beyond the contact margin).
        static float MinSeparation(SweepPair pair, Transform moving)
        {
            Manifold manifold = new Manifold();
            Transform other = pair.Other.Body.GetTransform();
            if (pair.Other.shape.ShapeType > pair.Moving.shape.ShapeType)
                Narrowphase.Collide(pair.Other.shape, other, pair.Moving.shape, moving, Settings.ContactMargin, ref manifold);
            else
                Narrowphase.Collide(pair.Moving.shape, moving, pair.Other.shape, other, Settings.ContactMargin, ref manifold);
            float separation = float.MaxValue;
            for (int i = 0; i < manifold.PointCount; i++)
                separation = Math.Min(separation, manifold.Points[i].Separation);
            return separation;
        }
    }
}
