/*
 * Draws text with a SpriteFont loaded from content and a caller-supplied SpriteBatch, through a
 * chain of Draw overloads that each add one default (origin, white, no rotation, unit scale) until
 * SpriteBatch.DrawString is reached.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DrateDex
{
	public class AText
	{
		SpriteFont font;
		SpriteBatch spriteBatch;
		
		public SpriteFont Font
		{
			get
			{ return font; }
		}
		
		public AText(Microsoft.Xna.Framework.Content.ContentManager content, string FontPath, SpriteBatch SpriteBatch)
		{
			font = content.Load<SpriteFont>(FontPath);
			// The batch is not begun here, so Draw must run between the caller's Begin and End.
			spriteBatch = SpriteBatch;
		}
		
		public void Draw(string Text)
		{
			Draw(Text, Vector2.Zero);
		}
		
		public void Draw(string Text, Vector2 position)
		{
			Draw(Text, position, Color.White);
		}

		public void Draw(string Text, Vector2 position, Color color)
		{
			Draw(Text, position, color, 0, Vector2.Zero);
		}

		public void Draw(string Text, Vector2 position, Color color, float rotation, Vector2 origin)
		{
			Draw(Text, position, color, rotation, origin, Vector2.One);
		}

		public void Draw(string Text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale)
		{
			// Layer depth is fixed at 0.1; the overload below sets it.
			spriteBatch.DrawString(font, Text, position, color, rotation, origin, scale, SpriteEffects.None, 0.1f);
		}

		public void Draw(string Text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, float layer)
		{
			spriteBatch.DrawString(font, Text, position, color, rotation, origin, scale, SpriteEffects.None, layer);
		}
	}
}
