/*
 * Shows an end-of-trial window with fixed message lines and two choices, all laid out in a 1920 by
 * 1080 design space. The first choice starts a process for a web address and closes the window;
 * the second only closes it. Update and Draw share currentIndex. With a controller, Update moves
 * the index and Draw only colors the choice it names. With the mouse, Draw sets it to -1 each
 * frame and then to the choice under the pointer, and the next click acts on that value.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DrateDex;
using Microsoft.Xna.Framework.Input;

namespace Cubicity
{
    class DemoWindow : DrawableGameComponent
    {
        private Texture2D window;
        private ATexture aTexture;
        private AText aText;
        SpriteBatch spriteBatch;
        private Texture2D BG;

        /// <summary>
        /// Scale for the message lines and the second choice; the first choice is drawn 0.1 larger.
        /// </summary>
        float scaleDown = 0.58f;
        List<string> text;

        public bool Paused;

        Matrix spriteScale;

        /// <summary>
        /// 0 selects the first choice and 1 the closing one; in mouse mode -1 means the pointer is
        /// over neither.
        /// </summary>
        int currentIndex;
        public DemoWindow(Game game)
            : base(game)
        {
            
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            aTexture = new ATexture(Game, spriteBatch, 1920, 1080, Game.Content);
            aText = new AText(Game.Content, "Text\\menufont",
                spriteBatch);
            window = aTexture.Load("Textures\\GUI\\bigwindow");

            // Maps the 1920 by 1080 layout onto the real viewport; at 1280 by 720 both factors are
            // 0.667, so x 1020 lands near 680.
            float xScale = (float)GraphicsDevice.Viewport.Width / (float)1920;
            float yScale = (float)GraphicsDevice.Viewport.Height / (float)1080;

            spriteScale = Matrix.CreateScale(xScale, yScale, 1);

            text = new List<string>();
            // The last three entries begin with one, two and three newlines, so beyond Draw's
            // 45-unit step each sits one more text line lower than the one before.
            text.Add("You have reached the end of the Cubicity demo.");
            text.Add("We hope you enjoyed the free trial, but Seamus still needs your help!");
            text.Add("Buy the full version today to :");
            text.Add("\n1-Find your way through 60 new brain-twisting levels.");
            text.Add("\n\n2-Explore five different worlds using new weapons.");
            text.Add("\n\n\n3-Defeat the nefarious Dr. Shmeev Shmobs.");
            BG = aTexture.Load("Textures\\levels\\demoscreen");

            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {
            if (BaseGame.EnableController)
            {
                // A and B both confirm whatever currentIndex holds; index 0 also starts the web
                // process before the component removes itself.
                if (controller.ButtonPressedFrame(Buttons.A) || controller.ButtonPressedFrame(Buttons.B))
                {
                    if (currentIndex == 0)
                    {
                        System.Diagnostics.Process.Start("http://www.shop.example/buy");
                        Game.Components.Remove(this);
                        Paused = false;
                    }
                    else if (currentIndex == 1)
                    {
                        Game.Components.Remove(this);
                        Paused = false;
                    }
                }

                if (controller.ButtonPressedFrame(Buttons.RightThumbstickRight)
                    || controller.ButtonPressedFrame(Buttons.DPadRight) || AKeyboard.KeyPressedFrame(Keys.Right))
                {
                    // Right wraps: from 1 the index becomes (1 + 1) % 2 = 0.
                    currentIndex = (currentIndex + 1) % 2;
                }

                if (controller.ButtonPressedFrame(Buttons.RightThumbstickLeft)
                    || controller.ButtonPressedFrame(Buttons.DPadLeft) || AKeyboard.KeyPressedFrame(Keys.Left))
                {
                    // Left does not wrap; from 0 the index would reach -1 and is held at 0.
                    currentIndex--;
                    if (currentIndex < 0) currentIndex = 0;
                }
            }
            else
            {
                // A click uses the index the last Draw left; if the pointer was over neither
                // choice it is -1 and nothing happens.
                if (AMouse.LeftButtonFrame())
                {
                    if (currentIndex == 0)
                    {
                        System.Diagnostics.Process.Start("http://www.shop.example/buy");
                        Game.Components.Remove(this);
                        Paused = false;
                    }
                    else if (currentIndex == 1)
                    {
                        Game.Components.Remove(this);
                        Paused = false;
                    }
                }
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// Draws one choice in orange if the pointer is inside its measured box and no earlier call
        /// this frame has claimed currentIndex. The box is built in layout units, with the width
        /// multiplied by the draw scale, and then multiplied by BaseGame.widthScale and heightScale
        /// before it is compared with the pointer.
        /// </summary>
        protected void DrawText(string text, Vector2 position, float scale,
            int index)
        {
            if (AMouse.Position.X > position.X * BaseGame.widthScale &&
                AMouse.Position.X < (position.X + aText.Font.MeasureString(text).X * scale)
                * BaseGame.widthScale &&
                AMouse.Position.Y > position.Y * BaseGame.heightScale &&
                AMouse.Position.Y < (position.Y + aText.Font.MeasureString(text).Y)
                * BaseGame.heightScale && currentIndex == -1)
            {
                currentIndex = index;
                aText.Draw(text, position, Color.Orange, 0, Vector2.Zero, new Vector2(scale));
            }
            else aText.Draw(text, position, Color.White, 0, Vector2.Zero, new Vector2(scale));
        }

        public override void Draw(GameTime gameTime)
        {
            spriteBatch.Begin(SpriteSortMode.FrontToBack, null, null, null, null, null, spriteScale);
            aTexture.Draw(window, 540, 250, window.Width + 150, window.Height);
            aTexture.Draw(BG);
            for (int i = 0; i < text.Count; i++)
            {
                aText.Draw(text[i] + "\n", new Vector2(1020 -
                    aText.Font.MeasureString(text[i]).X * scaleDown / 2, 330 + i * 45),
                    Color.White, 0, Vector2.Zero, new Vector2(scaleDown));
            }
            if (!BaseGame.EnableController)
            {
                // Reset every frame so only a choice hovered in this frame can be picked by the
                // next click.
                currentIndex = -1;
                DrawText("Get the full version !", new Vector2(720, 700), scaleDown + 0.1f, 0);
                DrawText("No thanks.", new Vector2(1095, 705), scaleDown, 1);
            }
            else
            {
                // No hover test runs here; the highlight just follows currentIndex.
                aText.Draw("Get the full version !", new Vector2(720, 700), currentIndex == 0 ? Color.Orange : Color.White, 0, Vector2.Zero, new Vector2(scaleDown+0.1f));
                aText.Draw("No thanks.", new Vector2(1095, 705), currentIndex == 1 ? Color.Orange : Color.White, 0, Vector2.Zero, new Vector2(scaleDown));

            }
            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
