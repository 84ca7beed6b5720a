/*
 * Wraps a texture with its position, source region, size decreases, colour and layer, and draws it
 * through the shared SpriteBatch it was built with. Load sets the texture and records its full
 * size. Draw rebuilds the destination from the current position on every call. When both source
 * dimensions are nonzero, it draws only that sub-rectangle into a target shrunk by the decreases.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace DrateDex
{
    public class ITexture
    {
        protected SpriteBatch spriteBatch;
        protected ContentManager content;

        protected Texture2D texture;

        public Vector2 position;
        public Vector2 origin;

        public int widthDecrease;
        public int heightDecrease;
        public int Width, Height;
        public int SourceX, SourceY, SourceWidth, SourceHeight;

        protected Rectangle? Source;
        protected Rectangle destination;

        string path;

        public float layer;
        public float rotation;
        public Color color = Color.White;

        public SpriteEffects spriteEffects = SpriteEffects.None;

        /// <summary>
        /// This constructor leaves content unset, so the path-based Load can only be used with the
        /// other constructor.
        /// </summary>
        public ITexture(SpriteBatch SpriteBatch)
        {
            spriteBatch = SpriteBatch;
        }

        public ITexture(SpriteBatch SpriteBatch, ContentManager content)
        {
            spriteBatch = SpriteBatch;
            this.content = content;
        }

        public Texture2D Load(string Path)
        {
            // This needs the ContentManager given to the second constructor. The loaded texture's
            // size becomes the default drawn size.
            texture = content.Load<Texture2D>(Path);
            Width = texture.Width;
            Height = texture.Height;
            path = Path;
            destination = new Rectangle(Convert.ToInt32(position.X), (int)position.Y, Width, Height);
            return texture;
        }

        /// <summary>
        /// Unlike the path overload, this neither records a path nor builds a destination, because
        /// Draw builds the destination anyway.
        /// </summary>
        public void Load(Texture2D texture)
        {
            this.texture = texture;
            Width = texture.Width; Height = texture.Height;
        }

        /// <summary>
        /// Width and Height are kept, so the new texture is still drawn at the previous size.
        /// </summary>
        public void ChangeTexture(Texture2D texture)
        {
            this.texture = texture;
        }

        public void Draw()
        {
            destination = new Rectangle(Convert.ToInt32(position.X), Convert.ToInt32(position.Y), Width, Height);

            // Source is assigned only here, so it stays null, which draws the whole texture, until
            // both source dimensions are nonzero. For example, SourceWidth 64 with widthDecrease 4
            // draws into a destination 60 pixels wide.
            if (SourceHeight != 0 && SourceWidth != 0)
            {
                destination = new Rectangle(Convert.ToInt32(position.X), (int)position.Y, SourceWidth - widthDecrease, SourceHeight - heightDecrease);
                Source = new Rectangle(SourceX, SourceY, SourceWidth, SourceHeight);
            }

            spriteBatch.Draw(texture, destination, Source, color, rotation, origin, spriteEffects, layer);
        }
    }
}
