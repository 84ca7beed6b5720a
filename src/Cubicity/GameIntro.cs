/*
 * Shows the intro screen that opens the game, then hands over to the logo screen. LoadContent
 * starts the menu song, records it in BaseGame.CurrentPlayedSong and builds a matrix that scales
 * art laid out for 1920x1080 to the real viewport. Draw and Update share the global BaseGame.fade.
 * Once a fade that is not fading out has ended, Draw switches it to Out. Once that fade-out ends,
 * Update removes this component and adds a GameLogo.
 */
#region Using Statements
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using DrateDex;
#endregion
namespace Cubicity
{
    public class GameIntro : DrawableGameComponent
    {
        #region Fields
        private float timer = 0;
        SpriteBatch spriteBatch;
        ATexture atexture;
        Texture2D intro;
        AText aText;
        Song mainMenuMusic;
        Matrix spriteScale;
        #endregion
        #region Constructor
        public GameIntro(Game game)
            : base(game)
        {
        }
        #endregion
        #region Xna Methods
        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            atexture = new ATexture(Game, spriteBatch, 1920, 1080, Game.Content);
            intro = atexture.Load("Textures\\GUI\\intro");
            mainMenuMusic = Game.Content.Load<Song>("Sounds\\menumusic");
            MediaPlayer.Play(mainMenuMusic);
            BaseGame.CurrentPlayedSong = mainMenuMusic;
            aText = new AText(Game.Content, "Text\\MenuFont", spriteBatch);
            float scaleX, scaleY;
            // Art is positioned in 1920x1080 space. On a 1280x720 viewport both factors are 0.667,
            // so the intro drawn at (500, 350) lands near (333, 233).
            scaleX = GraphicsDevice.Viewport.Width / 1920f;
            scaleY = GraphicsDevice.Viewport.Height / 1080f;
            spriteScale = Matrix.CreateScale(scaleX, scaleY, 1);
            base.LoadContent();
        }
        public override void Update(GameTime gameTime)
        {
            // This runs only after Draw has flipped the fade to Out and that fade-out has
            // finished, so the switch to the logo waits for the whole fade-out.
            if (BaseGame.fade.CurrentState == Fade.FadeStates.Out && BaseGame.fade.Ended())
            {
                Game.Components.Remove(this);
                GameLogo gameLogo = new GameLogo(Game);
                Game.Components.Add(gameLogo);
            }
            float timeDelta = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // The fade is only advanced here, and this call still runs on the frame in which the
            // component removes itself.
            BaseGame.fade.Update(ref timeDelta);
            base.Update(gameTime);
        }
        public override void Draw(GameTime gameTime)
        {
            timer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (BaseGame.fade.CurrentState != Fade.FadeStates.Out && BaseGame.fade.Ended())
                BaseGame.fade.CurrentState = Fade.FadeStates.Out;
            spriteBatch.Begin(SpriteSortMode.Immediate, null, null, null, null, null, spriteScale);
            atexture.Draw(intro, 500, 350);
            aText.Draw("Visit our website : www.gamestudio.example", new Vector2(600, 700), Color.White, 0, Vector2.Zero, new Vector2(0.75f));
            spriteBatch.End();
            base.Draw(gameTime);
        }
        #endregion
    }
}
