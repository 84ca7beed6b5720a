/*
 * Shows a window of caller-supplied message lines with a single Ok choice that removes the
 * component and clears Paused. currentIndex links Draw and Update. With a controller it stays at
 * its default 0, so A or B closes the window at once. With the mouse, Draw sets it to -1 each
 * frame and to 0 only while the pointer is over Ok, so only a click there closes it. LoadContent
 * subscribes to component removal so the window's own sprite batch is disposed when it leaves the
 * collection.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DrateDex;
using Microsoft.Xna.Framework.Input;

namespace Cubicity
{
    class NotificationWindow : DrawableGameComponent
    {
        private Texture2D window;
        private ATexture aTexture;
        private AText aText;
        SpriteBatch spriteBatch;

        float scaleDown = 0.6f;
        List<string> text;

        public bool Paused;

        Matrix spriteScale;

        int currentIndex;
        public NotificationWindow(Game game, List<string> text)
            :base(game)
        {
            // The caller's list object itself is kept, so later changes to it show up in the
            // window.
            this.text = text;
        }

        public NotificationWindow(Game game)
            : base(game)
        {
            text = new List<string>();
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            // Subscribed only after the batch exists, so the handler never runs without one.
            Game.Components.ComponentRemoved += ComponentRemoved;
            aTexture = new ATexture(Game, spriteBatch, 1920, 1080, Game.Content);
            aText = new AText(Game.Content, "Text\\menufont",
                spriteBatch);
            window = aTexture.Load("Textures\\GUI\\Window");

            float xScale = GraphicsDevice.Viewport.Width / 1920f;
            float yScale = GraphicsDevice.Viewport.Height / 1080f;

            spriteScale = Matrix.CreateScale(xScale, yScale, 1);
            base.LoadContent();
        }

        // The window is shown once: its sprite batch goes when it is taken off the components, by itself or by its game state.
        private void ComponentRemoved(object sender, GameComponentCollectionEventArgs e)
        {
            // The event fires for every component removed from the game, so other components'
            // removal is ignored.
            if (e.GameComponent == this)
            {
                // Unsubscribing stops the collection from calling back into a closed window.
                Game.Components.ComponentRemoved -= ComponentRemoved;
                spriteBatch.Dispose();
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (BaseGame.EnableController)
            {
                if ((controller.ButtonPressedFrame(Buttons.A) || controller.ButtonPressedFrame(Buttons.B))
                        && currentIndex == 0)
                {
                    Game.Components.Remove(this);
                    Paused = false;
                }
            }
            else
            {
                if (AMouse.LeftButtonFrame() && currentIndex == 0)
                {
                        Game.Components.Remove(this);
                        Paused = false;
                }
            }
            base.Update(gameTime);
        }

        protected void DrawText(string text, Vector2 position,
            int index)
        {
            // Only the first hovered call in a frame claims currentIndex; here that is the single
            // Ok choice, index 0.
            if (AMouse.Position.X > position.X * BaseGame.widthScale &&
                AMouse.Position.X < (position.X + aText.Font.MeasureString(text).X)
                * BaseGame.widthScale &&
                AMouse.Position.Y > position.Y * BaseGame.heightScale &&
                AMouse.Position.Y < (position.Y + aText.Font.MeasureString(text).Y)
                * BaseGame.heightScale && currentIndex == -1)
            {
                currentIndex = index;
                aText.Draw(text, position, Color.Orange, 0, Vector2.Zero, new Vector2(scaleDown));
            }
            else aText.Draw(text, position, Color.White, 0, Vector2.Zero, new Vector2(scaleDown));
        }

        public override void Draw(GameTime gameTime)
        {
            spriteBatch.Begin(SpriteSortMode.FrontToBack, null, null, null, null, null, spriteScale);
            aTexture.Draw(window, 680, 300);
            for (int i = 0; i < text.Count; i++)
            {
                aText.Draw(text[i], new Vector2(980 -
                    aText.Font.MeasureString(text[i]).X * scaleDown / 2, 350 + i * 35),
                    Color.White, 0, Vector2.Zero, new Vector2(scaleDown));
            }
            
            if (!BaseGame.EnableController)
            {
                currentIndex = -1;
                DrawText("Ok !", new Vector2(950, 520), 0);
            }
            else aText.Draw("Ok !", new Vector2(950, 520), Color.Orange);
            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
