/*
 * Static angle helpers, all in radians. The TurnToFace overloads share one scheme: find the
 * desired angle, take its wrapped difference from the current angle, clamp that to the turn speed,
 * and wrap the sum. An object therefore turns the shorter way, by at most turnSpeed per call.
 * WrapAngle keeps values in [-pi, pi]; the remaining methods convert between angles and vectors.
 */
namespace Cubicity
{
    using System;
    using Microsoft.Xna.Framework;

    internal class RotationClass
    {
        public static float TurnToFace(float desiredAngle, float currentAngle, float turnSpeed)
        {
            float m_direction;
            // Example: desired 3.0 and current -3.0 give a raw difference of 6.0, which wraps to
            // about -0.283, so the turn passes through pi instead of going the long way.
            m_direction = WrapAngle(desiredAngle - currentAngle);
            m_direction = MathHelper.Clamp(m_direction, -turnSpeed, turnSpeed);
            return WrapAngle(currentAngle + m_direction);
        }

        public static float TurnToFace(Vector2 direction, float currentAngle)
        {
            // A default speed of 10 exceeds pi, so the clamp never limits the turn and the result
            // is the vector's own angle.
            return TurnToFace(direction, currentAngle, 10f);
        }

        public static float TurnToFace(Vector2 direction, float currentAngle, float turnSpeed)
        {
            float deltaX = direction.X;
            float deltaY = direction.Y;
            // Atan2(y, x) measures from the positive X axis.
            float desiredAngle = (float)Math.Atan2(deltaY, deltaX);
            float m_direction = WrapAngle(desiredAngle - currentAngle);
            m_direction = MathHelper.Clamp(m_direction, -turnSpeed, turnSpeed);
            return WrapAngle(currentAngle + m_direction);
        }

        public static float TurnToFace(Vector2 position, Vector2 faceThis, float currentAngle, float maxTurnSpeed)
        {
            float deltaX = faceThis.X - position.X;
            float deltaY = faceThis.Y - position.Y;
            float desiredAngle = (float)Math.Atan2(deltaY, deltaX);
            float m_direction = WrapAngle(desiredAngle - currentAngle);
            m_direction = MathHelper.Clamp(m_direction, -maxTurnSpeed, maxTurnSpeed);
            return WrapAngle(currentAngle + m_direction);
        }

        public static float WrapAngle(float radians)
        {
            // Adds or subtracts 2pi until the value lies within [-pi, pi]; for example, 7.0
            // becomes about 0.717. Exactly pi or -pi is left unchanged.
            while (radians < -MathHelper.Pi)
            {
                radians += MathHelper.TwoPi;
            }

            while (radians > MathHelper.Pi)
            {
                radians -= MathHelper.TwoPi;
            }

            return radians;
        }

        public static Vector2 RotateVector(Vector2 vector, float rotation)
        {
            Vector2 rotatedVector = Vector2.Zero;
            float cosine = (float)Math.Cos(rotation);
            float sine = (float)Math.Sin(rotation);

            // Standard 2D rotation; with a rotation of pi/2, (1, 0) becomes about (0, 1).
            rotatedVector.X = (vector.X * cosine) - (vector.Y * sine);
            rotatedVector.Y = (vector.X * sine) + (vector.Y * cosine);

            return rotatedVector;
        }

        public static Vector2 RotToVector(float rotation)
        {
            return new Vector2((float)Math.Cos(rotation), (float)Math.Sin(rotation));
        }

        public static float VectorToRot(Vector2 vector)
        {
            // Atan2 takes X before Y here, the reverse of the other methods, so the angle is
            // measured from the positive Y axis. RotToVector(0) gives (1, 0), which this returns
            // as pi/2.
            return (float)Math.Atan2(vector.X, vector.Y);
        }
    }
}
