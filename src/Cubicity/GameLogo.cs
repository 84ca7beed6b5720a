/*
 * Logo splash screen timed entirely by the shared fade. LoadContent starts a fade in. Draw
 * switches the fade to Out once the fade in has ended. Update advances the fade each frame and,
 * once the fade out has ended, replaces this component with the main menu. The logo is drawn at
 * (350, 350) in 1920x1080 design units scaled to the viewport.
 */
namespace Cubicity
{
    using DrateDex;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class GameLogo : DrawableGameComponent
    {
        float timer = 0;

        SpriteBatch spriteBatch;
        ATexture atexture;
        Texture2D intro;
        AText aText;

        Matrix spriteScale;

        public GameLogo(Game game)
            : base(game)
        {
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            // This ATexture is given MenuState.menusManager as its content source, unlike the
            // font, which loads through Game.Content.
            atexture = new ATexture(Game, spriteBatch, 1920, 1080, MenuState.menusManager);
            intro = atexture.Load(@"Textures\GUI\logo");
            aText = new AText(Game.Content, @"Text\MenuFont", spriteBatch);

            var viewport = GraphicsDevice.Viewport;

            float h, v;
            h = viewport.Width / 1920f;
            v = GraphicsDevice.Viewport.Height / 1080f;
            spriteScale = Matrix.CreateScale(h, v, 1);
            base.LoadContent();
            BaseGame.fade.CurrentState = Fade.FadeStates.In;
        }

        public override void Update(GameTime gameTime)
        {
            // The check runs before the fade is advanced. A fade out that ends during this frame's
            // fade update therefore triggers the swap on the next frame.
            if (BaseGame.fade.CurrentState == Fade.FadeStates.Out && BaseGame.fade.Ended())
            {
                Game.Components.Remove(this);
                MainMenuState mainMenu = new MainMenuState(Game);
                Game.Components.Add(mainMenu);
            }
            float timeDelta = (float)gameTime.ElapsedGameTime.TotalSeconds;
            BaseGame.fade.Update(ref timeDelta);

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            timer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            // The fade state is switched here in Draw, not in Update. Any ended fade that is not
            // already Out becomes Out, which gives the sequence fade in, fade out, then the swap
            // in Update.
            if (BaseGame.fade.CurrentState != Fade.FadeStates.Out && BaseGame.fade.Ended())
            {
                BaseGame.fade.CurrentState = Fade.FadeStates.Out;
            }

            spriteBatch.Begin(SpriteSortMode.Immediate, null, null, null, null, null, spriteScale);
            atexture.Draw(intro, 350, 350);

            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
