/*
 * Draws an endlessly scrolling background from two copies of one texture, each the size of the
 * screen, laid one after the other along a single axis. The constructor places the second copy one
 * screen behind the first, on the side set by the sign of speed. Update moves both copies by speed
 * times elapsed time and, whenever a copy leaves the screen rectangle, repositions it from the
 * other copy's place. Draw renders both copies at their stored positions.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
namespace DrateDex
{
    public class ScrollTex:ITexture
    {
        public enum ScrollState { Vertical, Horizontal };
        const int ConstantValue = 0;
        public ScrollState currentState;
        int ScreenWidth, ScreenHeight;
        int speed;
        /// <summary>
        /// Positions of the two copies along the scroll axis; the other axis stays at the
        /// constructor's offset.
        /// </summary>
        float[] levelPosition = new float[2];
        /// <summary>
        /// Set to -1 when speed is negative, so the second copy starts on the opposite side: with
        /// width 1280, offset 0 and speed 100 the copies start at 0 and -1280, while speed -100
        /// gives 0 and 1280.
        /// </summary>
        int multiplier = 1;
        Vector2 offset;
       
        public ScrollTex(SpriteBatch spriteBatch, GraphicsDevice device, ScrollState state, int speed, Vector2 offset, ContentManager content):base(spriteBatch, content)
        {
            
            ScreenWidth = device.PresentationParameters.BackBufferWidth;
            ScreenHeight = device.PresentationParameters.BackBufferHeight;
            this.speed = speed;
            currentState = state;
            if (speed < 0)
                multiplier = -1;

            position.Y = offset.Y;
            position.X = offset.X;

            if (state == ScrollState.Vertical)
                levelPosition[1] = -ScreenHeight * multiplier+offset.Y;
            else
                levelPosition[1] = -ScreenWidth * multiplier + offset.X;

            this.offset = offset;
        }

        /// <summary>
        /// Works like the other constructor but takes the scroll area size directly instead of
        /// reading the back buffer.
        /// </summary>
        public ScrollTex(SpriteBatch spriteBatch, int width, int height, ScrollState state, int speed, Vector2 offset, ContentManager content):base(spriteBatch, content)
        {

            ScreenWidth = width;
            ScreenHeight = height;
            this.speed = speed;
            currentState = state;
            if (speed < 0)
                multiplier = -1;

            position.Y = offset.Y;
            position.X = offset.X;

            if (state == ScrollState.Vertical)
                levelPosition[1] = -ScreenHeight * multiplier + offset.Y;
            else
                levelPosition[1] = -ScreenWidth * multiplier + offset.X;

            this.offset = offset;
        }


        /// <summary>
        /// Changing the sign here leaves multiplier as the constructor set it.
        /// </summary>
        public void SetSpeed(int speed)
        {
            this.speed = speed;
        }


        /// <summary>
        /// Overlap test against (0,0,Width,Height); Draw sets Width and Height to the screen size,
        /// so after the first Draw this tests against the scroll area.
        /// </summary>
        public bool OnScreen(Rectangle positionRec)
        {

            if ((positionRec.X + positionRec.Width > 0) && (positionRec.X < Width) &&
                (positionRec.Y + positionRec.Height > 0) &&
                (positionRec.Y < Height))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Updates the current draw position
        /// </summary>
        /// <param name="timeDelta">Change since last frame</param>
        public void Update(ref float timeDelta)
        {
            if (currentState == ScrollState.Horizontal)
            {
                levelPosition[0] += speed * timeDelta;
                levelPosition[1] += speed * timeDelta;

                Rectangle rec = new Rectangle((int)levelPosition[0], ConstantValue, Width, Height);
                if (!OnScreen(rec))
                {
                    // A copy that has left the screen is placed from the other copy's position:
                    // with multiplier 1, width 1280 and offset 0, copy 0 at 1281 and copy 1 at 1
                    // gives -(1280 + 1 + 0) = -1281.
                    levelPosition[0] =-multiplier*((ScreenWidth - -levelPosition[1]+offset.X)-ConstantValue);
                }
                // The second copy is placed from the first copy's value as just updated.
                rec.X = (int)levelPosition[1];
                if (!OnScreen(rec))
                {
                    levelPosition[1] = -multiplier*((ScreenWidth - -levelPosition[0] + offset.X) - ConstantValue);
                }

            }
            else
            {
                // Vertical scrolling runs the same steps on Y, using ScreenHeight and offset.Y.
                levelPosition[0] += speed * timeDelta;
                levelPosition[1] += speed * timeDelta;
                Rectangle rec = new Rectangle(ConstantValue, (int)levelPosition[0], Width, Height);

                if (!OnScreen(rec))
                {
                    levelPosition[0] = -multiplier*((ScreenHeight - -levelPosition[1]+offset.Y) - ConstantValue);
                }
                rec.Y = (int)levelPosition[1];
                if (!OnScreen(rec))
                {
                    levelPosition[1] = -multiplier*((ScreenHeight -  -levelPosition[0]+offset.Y) - ConstantValue) ;
                }
            }
        }
        public void Draw()
        {
            // Each frame resets the drawn size to the screen size, so both copies fill the area
            // whatever the texture's own size.
            Width = ScreenWidth;
            Height = ScreenHeight;
            if (currentState == ScrollState.Vertical)
                position.Y = levelPosition[0];
            else
                position.X = levelPosition[0];

            // Both copies share one position, so after Draw it holds the second copy's place.
            base.Draw();
            if (currentState == ScrollState.Vertical)
                position.Y = levelPosition[1];
            else
                position.X = levelPosition[1];

            base.Draw();
        }

    }
}
