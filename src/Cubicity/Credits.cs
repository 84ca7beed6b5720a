/*
 * Scrolling credits screen run as a game component. LoadContent creates the sprite batch, font and
 * logo texture, plus a matrix that scales a 1920x1080 design space to the real viewport. Update
 * lowers one shared vertical offset at 75 units a second, and Draw places every line relative to
 * that offset. When the offset passes -1600, or Escape, Enter, A, B or Start is pressed on that
 * frame, the component removes itself, adds a new main menu and sets the fade to In.
 */
namespace Cubicity
{
    using DrateDex;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class Credits : DrawableGameComponent
    {
        private const int movingSpeed = 75;
        AText aText;
        SpriteBatch spriteBatch;
        Matrix spriteScale;
        Texture2D intro;
        ATexture aTexture;

        /// <summary>
        /// Starting at 1000 places the first element below the bottom of the 1080-high design
        /// space. Each Draw position is this value plus a fixed offset, so lowering it scrolls
        /// everything together.
        /// </summary>
        float yPosition = 1000;

        /// <summary>
        /// Names listed under the special thanks heading; each is centred on x = 1000, one 50-unit
        /// line apart.
        /// </summary>
        string[] thanksNames = new string[] 
        {"Omar Reed", "Karim Vale", "Tariq Moss", "Faris Quill", "Nora Hale", "Pieter Lund", "Yusuf Brand", "Clara Fenwick", "Milo Fenwick" };

        public Credits(Game game)
            : base(game)
        {
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            aText = new AText(Game.Content, @"Text\MenuFont", spriteBatch);
            BaseGame.fade.CurrentState = Fade.FadeStates.In;

            var viewport = GraphicsDevice.Viewport;

            float h, v;
            // Example: a 1280x720 viewport gives h = v = 0.6667, so content placed at x = 1920 in
            // design units lands at the right edge.
            h = viewport.Width / 1920f;
            v = GraphicsDevice.Viewport.Height / 1080f;
            spriteScale = Matrix.CreateScale(h, v, 1);

            aTexture = new ATexture(Game, spriteBatch, 1920, 1080, Game.Content);
            intro = aTexture.Load(@"Textures\GUI\intro");
            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {
            float timeDelta = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // At 75 units a second, falling from 1000 to -1600 takes about 34.7 seconds (2600 /
            // 75).
            yPosition -= movingSpeed * timeDelta;

            if (yPosition < -1600 || AKeyboard.KeyPressedFrame(Microsoft.Xna.Framework.Input.Keys.Escape) || AKeyboard.KeyPressedFrame(Microsoft.Xna.Framework.Input.Keys.Enter) || DrateDex.controller.ButtonPressedFrame(Microsoft.Xna.Framework.Input.Buttons.A) || DrateDex.controller.ButtonPressedFrame(Microsoft.Xna.Framework.Input.Buttons.B) || DrateDex.controller.ButtonPressedFrame(Microsoft.Xna.Framework.Input.Buttons.Start))
            {
                // Swapping this component for a new MainMenuState hands control back to the menu,
                // and setting the fade to In brings the menu up through a fade.
                Game.Components.Remove(this);
                MainMenuState mainMenu = new MainMenuState(Game);
                Game.Components.Add(mainMenu);

                BaseGame.fade.CurrentState = Fade.FadeStates.In;
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // Passing spriteScale as the batch transform is what lets every coordinate below be
            // written in 1920x1080 units.
            spriteBatch.Begin(SpriteSortMode.Immediate, null, null, null, null, null, spriteScale);
            aTexture.Draw(intro, 610, yPosition + 50);

            aText.Draw("Programmer/Designer", new Vector2(820, yPosition + 300));
            aText.Draw("Lee Hale", new Vector2(910, yPosition + 350));

            aText.Draw("Artist/Animator ", new Vector2(850, yPosition + 450));
            aText.Draw("Conor Blake", new Vector2(875, yPosition + 500));

            aText.Draw("Music and SFX", new Vector2(850, yPosition + 600));
            aText.Draw("Ethan Fenwick", new Vector2(850, yPosition + 650));
            aText.Draw("www.musicsite.example", new Vector2(800, yPosition + 700));

            aText.Draw("Tester", new Vector2(940, yPosition + 800));
            aText.Draw("Hadi Novak", new Vector2(870, yPosition + 850));

            aText.Draw("Markeing and PR", new Vector2(840, yPosition + 950));
            aText.Draw("Owen Marsh", new Vector2(880, yPosition + 1000));
            aText.Draw("Ben Tull", new Vector2(920, yPosition + 1050));

            aText.Draw("Special thanks to", new Vector2(820, yPosition + 1150));
            for (int i = 0; i < thanksNames.Length; i++)
            {
                // Subtracting half the measured string width centres each name on x = 1000. With
                // nine names, the last one sits at yPosition + 1600.
                aText.Draw(thanksNames[i], new Vector2(1000 - aText.Font.MeasureString(thanksNames[i]).X / 2, yPosition + 1200 + i * 50));
            }

            // This final line, at yPosition + 1750, is still at y = 150 when the -1600 cutoff ends
            // the screen.
            aText.Draw("Visit our website : www.gamestudio.example", new Vector2(620, yPosition + 1750), Color.Orange);
            
            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
