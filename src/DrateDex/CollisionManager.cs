/*
 * Axis-aligned rectangle overlap tests for sprites. Each overload builds rectangles from a
 * top-left position and a size taken from a texture, an ITexture, or an explicit width and height,
 * then reports whether they intersect.
 */
namespace DrateDex
{
    using Microsoft.Xna.Framework;

    public class CollisionManager
    {
        ATexture Atexture;

        public CollisionManager(ATexture atexture)
        {
            Atexture = atexture;
        }

        public bool Collision(Microsoft.Xna.Framework.Vector2 pos1, Microsoft.Xna.Framework.Graphics.Texture2D texture1, Vector2 pos2, Microsoft.Xna.Framework.Graphics.Texture2D texture2)
        {
            // Positions are cast to int, truncating toward zero, so (10.9, 3.2) becomes (10, 3).
            // Rectangle.Intersects uses strict comparisons, so rectangles that only share an edge
            // do not count.
            var Rect1 = new Rectangle((int)pos1.X, (int)pos1.Y, texture1.Width, texture1.Height);
            var Rect2 = new Rectangle((int)pos2.X, (int)pos2.Y, texture2.Width, texture2.Height);
            if (Rect1.Intersects(Rect2))
                return true;
            else
                return false;

        }

        public bool Collision(ITexture texture, Microsoft.Xna.Framework.Vector2 pos, Microsoft.Xna.Framework.Graphics.Texture2D texture1)
        {
            var Rect1 = new Rectangle((int)pos.X, (int)pos.Y, texture1.Width, texture1.Height);
            // The ITexture side uses its own position, Width and Height.
            var Rect2 = new Rectangle((int)texture.position.X, (int)texture.position.Y, texture.Width, texture.Height);

            if (Rect1.Intersects(Rect2))
                return true;
            else
                return false;
        }

        public bool Collision(ITexture texture, Microsoft.Xna.Framework.Vector2 pos, int width, int height)
        {
            // Example: pos (0, 0) with a 10x10 size against an ITexture at (10, 0) returns false,
            // since the two only touch.
            var Rect1 = new Rectangle((int)pos.X, (int)pos.Y, width, height);
            var Rect2 = new Rectangle((int)texture.position.X, (int)texture.position.Y, texture.Width, texture.Height);

            if (Rect1.Intersects(Rect2))
                return true;
            else
                return false;
        }

    }
}
