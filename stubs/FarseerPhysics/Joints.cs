// Stand-in for the Farseer Physics Engine 3.3 (FarseerPhysics.Dynamics.Joints): the weld joint (the only joint Cubicity
// uses) of the small 2D rigid-body engine written from Cubicity's call sites.

using System;
using FarseerPhysics.Common;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics.Joints
{
    /// <summary>
    /// A constraint between two bodies, added to and removed from the world at the start of the next step.
    /// Bodies joined by a joint do not collide with each other.
    /// </summary>
    public abstract class Joint
    {
        internal readonly Body bodyA;
        internal readonly Body bodyB;
        internal bool inWorld;

        internal Joint(Body bodyA, Body bodyB)
        {
            this.bodyA = bodyA;
            this.bodyB = bodyB;
        }

        internal abstract void PrepareSolver(float dt, float dtRatio);

        internal abstract void SolveVelocity();

        internal abstract void SolvePseudo();
    }

    /// <summary>
    /// Holds two bodies together so that they move as one: the anchors coincide and the relative angle stays as built.
    /// </summary>
    public class WeldJoint : Joint
    {
        readonly Vector2 localAnchorA;
        readonly Vector2 localAnchorB;
        readonly float referenceAngle;

        // Accumulated impulse (x, y: point; z: angle), kept between steps for warm starting.
        Vector3 impulse;
        Vector3 pseudoTarget;
        Vector2 rA;
        Vector2 rB;
        // Effective-mass matrix, symmetric: k11 k12 k13 / k22 k23 / k33.
        float k11, k12, k13, k22, k23, k33;

        public WeldJoint(Body bodyA, Body bodyB, Vector2 localAnchorA, Vector2 localAnchorB)
            : base(bodyA, bodyB)
        {
            this.localAnchorA = localAnchorA;
            this.localAnchorB = localAnchorB;
            referenceAngle = bodyB.Rotation - bodyA.Rotation;
        }

        internal override void PrepareSolver(float dt, float dtRatio)
        {
            Body a = bodyA;
            Body b = bodyB;
            rA = a.GetTransform().Rotate(localAnchorA - a.localCenter);
            rB = b.GetTransform().Rotate(localAnchorB - b.localCenter);
            float mA = a.solverInvMass, mB = b.solverInvMass, iA = a.solverInvI, iB = b.solverInvI;
            k11 = mA + mB + rA.Y * rA.Y * iA + rB.Y * rB.Y * iB;
            k12 = -rA.Y * rA.X * iA - rB.Y * rB.X * iB;
            k13 = -rA.Y * iA - rB.Y * iB;
            k22 = mA + mB + rA.X * rA.X * iA + rB.X * rB.X * iB;
            k23 = rA.X * iA + rB.X * iB;
            k33 = iA + iB;

            // Drift is removed through pseudo velocities, like contact penetration.
            Vector2 pointError = b.center + rB - a.center - rA;
            float angleError = b.Rotation - a.Rotation - referenceAngle;
            float length = pointError.Length();
            if (length > Settings.MaxLinearCorrection)
                pointError *= Settings.MaxLinearCorrection / length;
            angleError = MathHelper.Clamp(angleError, -Settings.MaxAngularCorrection, Settings.MaxAngularCorrection);
            // Farseer corrects joint drift by moving body positions in a separate position pass;
            // this stub instead turns the clamped error into a velocity target that SolvePseudo
            // drives toward.
            pseudoTarget = -Settings.Baumgarte / dt * new Vector3(pointError, angleError);

            impulse *= dtRatio;
            Apply(impulse, false);
        }

        internal override void SolveVelocity()
        {
            Body a = bodyA;
            Body b = bodyB;
            Vector2 pointVelocity = b.linearVelocity + MathUtils.Cross(b.angularVelocity, rB)
                                    - a.linearVelocity - MathUtils.Cross(a.angularVelocity, rA);
            Vector3 lambda = -Solve(new Vector3(pointVelocity, b.angularVelocity - a.angularVelocity));
            impulse += lambda;
            Apply(lambda, false);
        }

        internal override void SolvePseudo()
        {
            Body a = bodyA;
            Body b = bodyB;
            Vector2 pointVelocity = b.pseudoVelocity + MathUtils.Cross(b.pseudoAngularVelocity, rB)
                                    - a.pseudoVelocity - MathUtils.Cross(a.pseudoAngularVelocity, rA);
            Vector3 velocity = new Vector3(pointVelocity, b.pseudoAngularVelocity - a.pseudoAngularVelocity);
            Apply(-Solve(velocity - pseudoTarget), true);
        }

        void Apply(Vector3 p, bool pseudo)
        {
            Body a = bodyA;
            Body b = bodyB;
            Vector2 linear = new Vector2(p.X, p.Y);
            float angularA = a.solverInvI * (MathUtils.Cross(rA, linear) + p.Z);
            float angularB = b.solverInvI * (MathUtils.Cross(rB, linear) + p.Z);
            if (pseudo)
            {
                a.pseudoVelocity -= a.solverInvMass * linear;
                a.pseudoAngularVelocity -= angularA;
                b.pseudoVelocity += b.solverInvMass * linear;
                b.pseudoAngularVelocity += angularB;
            }
            else
            {
                a.linearVelocity -= a.solverInvMass * linear;
                a.angularVelocity -= angularA;
                b.linearVelocity += b.solverInvMass * linear;
                b.angularVelocity += angularB;
            }
        }

        // Solves K x = v (Cramer's rule); without rotational freedom only the point part is solved.
        Vector3 Solve(Vector3 v)
        {
            float det = k11 * (k22 * k33 - k23 * k23) - k12 * (k12 * k33 - k23 * k13) + k13 * (k12 * k23 - k22 * k13);
            if (Math.Abs(det) > Settings.Epsilon)
            {
                float inv = 1 / det;
                return inv * new Vector3(
                    v.X * (k22 * k33 - k23 * k23) - k12 * (v.Y * k33 - k23 * v.Z) + k13 * (v.Y * k23 - k22 * v.Z),
                    k11 * (v.Y * k33 - v.Z * k23) - v.X * (k12 * k33 - k23 * k13) + k13 * (k12 * v.Z - v.Y * k13),
                    k11 * (k22 * v.Z - k23 * v.Y) - k12 * (k12 * v.Z - v.Y * k13) + v.X * (k12 * k23 - k22 * k13));
            }
            float det2 = k11 * k22 - k12 * k12;
            if (Math.Abs(det2) <= Settings.Epsilon)
                return Vector3.Zero;
            return new Vector3((k22 * v.X - k12 * v.Y) / det2, (k11 * v.Y - k12 * v.X) / det2, 0);
        }
    }
}
