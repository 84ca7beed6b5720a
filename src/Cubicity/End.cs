/*
 * Level exit drawn at layer 0.8 that can switch between two textures. Load selects End1 and sizes
 * a hit rectangle, and CollisionWith offsets that rectangle from position by half of offsetSize
 * and tests it against a cube. ChangeTexture switches to End2, and Reset switches back.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DrateDex;
using Microsoft.Xna.Framework.Content;
#endregion

namespace Cubicity
{
	class End : ITexture
	{
		private Vector2 offsetSize = new Vector2(155, 200);
		Rectangle rectangle;
		Texture2D texture2;
		Texture2D texture1;

		public End(SpriteBatch spriteBatch, ContentManager content)
			: base(spriteBatch, content)
		{
			layer = 0.8f;
		}
		public bool CollisionWith(Cube cube)
		{
			rectangle.X = (int)(position.X + offsetSize.X/2);
			rectangle.Y = (int)(position.Y + offsetSize.Y/2);
			if (cube.Rectangle.Intersects(rectangle))
			{
				return true;
			}
			return false;
		}
		public void Load()
		{
			texture2 = Load("Textures\\Levels\\levelFixed\\End2");
			texture1 = Load("Textures\\Levels\\levelFixed\\End1");
			texture = texture1;
			rectangle = new Rectangle();
			// Integer division applies, so with 155x200 the rectangle is texture.Width - 77 wide
			// and texture.Height - 100 high.
			rectangle.Width = texture.Width - (int)offsetSize.X/2;
			rectangle.Height = texture.Height - (int)offsetSize.Y / 2;
		}
		public void Reset()
		{
			texture = texture1;
		}
		public void ChangeTexture()
		{
			texture = texture2;
		}
		public void Draw()
		{
			// The 3-unit shift applies only while drawing and is undone afterwards.
			position.Y += 3;
			base.Draw();
			position.Y -= 3;
		}
	}
}
