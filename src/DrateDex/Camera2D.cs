/*
 * Holds a 2D camera's position, zoom and rotation and builds its view matrix in a fixed order:
 * translate by the negated position, rotate about Z, then scale.
 */
namespace DrateDex
{
    using Microsoft.Xna.Framework;

    public class Camera2D
    {
        public Vector2 position;
        public float zoom = 1;
        public float rotation;
        public Matrix GetTransformations(float viewportWidth, float viewportHeight)
        {
            // No viewport offset is applied, so the camera position maps to the screen origin (0,
            // 0), not to its centre.
            Matrix transform = Matrix.CreateTranslation(new Vector3(-position.X, -position.Y, 0)) *
                    Matrix.CreateRotationZ(rotation) *
                    Matrix.CreateScale(new Vector3(zoom, zoom, 0));
            return transform;
        }

        public Matrix GetTransformations(float viewportWidth, float viewportHeight, float heightDevider)
        {
            // Dividing only the Y position by heightDevider slows vertical scrolling; for example,
            // 2 gives half the vertical movement.
            Matrix transform = Matrix.CreateTranslation(new Vector3(-position.X, -position.Y / heightDevider, 0)) *
                    Matrix.CreateRotationZ(rotation) *
                    Matrix.CreateScale(new Vector3(zoom, zoom, 0));
            return transform;
        }
    }
}
