/*
 * Shows a loading counter while a background thread loads the outro video, its soundtrack and a
 * backdrop. It then plays the video over a full-screen background, keeping each video frame in
 * step with the song's playback position. LoadContent starts LoadGame on a new thread. LoadGame
 * raises the shared loading field step by step and sets it to 100 only after it has assigned every
 * field that Update and Draw read, so both of those methods check IsLoading first. When the video
 * player reports Stopped, the component replaces itself with Credits, grants the Egypt achievement
 * if the player does not already have it, and switches to the menu music.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SeeSharp.Xna.Video;
using VideoPlayer = SeeSharp.Xna.Video.VideoPlayer;
using Microsoft.Xna.Framework.Media;
using DrateDex;

namespace Cubicity
{
    class Endvideo : DrawableGameComponent
    {
        VideoPlayer videoPlayer;
        const int frames = 373;
        Texture2D background;
        Song videoSong;
        SpriteBatch spriteBatch;
        bool playVideo = true;
        int loading = 0;
        /// <summary>
        /// Every value except 100 counts as loading, so the intermediate numbers only change the
        /// text Draw shows.
        /// </summary>
        bool IsLoading { get { return (loading != 100) ? true : false; } }

        AText aText;

        Matrix spriteScale;

        Song mainMenuMusic;

        public Endvideo(Game game)
            : base(game)
        { }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(Game.GraphicsDevice);

            // These factors map the 1920x1080 layout used in Draw onto the real viewport; a
            // 1280x720 viewport gives 0.667 on both axes.
            float width = GraphicsDevice.Viewport.Width / 1920f;
            float height = GraphicsDevice.Viewport.Height / 1080f;
            spriteScale = Matrix.CreateScale(width, height, 1);
            aText = new AText(Game.Content, "Text\\menuFont", spriteBatch);

            // Loading runs on its own thread so Update and Draw keep running and can show the
            // counter in the meantime.
            System.Threading.Thread load = new System.Threading.Thread(new System.Threading.ThreadStart(LoadGame));
            load.Start();
            base.LoadContent();
        }
        private void LoadGame()
        {
            mainMenuMusic = Game.Content.Load<Song>("Sounds\\menumusic");
            BaseGame.videoPlayer.Clear();
            videoPlayer = new VideoPlayer("content\\videos\\outro scene cropped.tpt", GraphicsDevice, frames);
            loading = 15;
            background = Game.Content.Load<Texture2D>("Textures\\Levels\\BG 6");
            loading = 30;
            videoSong = Game.Content.Load<Song>("videos\\CUB_Trailer_002b");
            videoPlayer.Play();
            // Spins until the player reports 248 loaded textures, turning the count into a
            // progress number: 186 loaded gives 50 + (int)(0.499 * 75) = 87.
            while (videoPlayer.LoadedTexture != 248)
            {
                loading = 50 + (int)(((float)videoPlayer.LoadedTexture / frames) * 75f);
            }

            BaseGame.fade.CurrentState = Fade.FadeStates.In;
            loading = 100;
            // Stopping the media player here makes the next Update start videoSong from the
            // beginning, because Update plays it whenever the player is stopped.
            MediaPlayer.Stop();
            playVideo = true;
        }

        public override void Update(GameTime gameTime)
        {
            if (!IsLoading)
            {

                if (MediaPlayer.State == MediaState.Stopped)
                    MediaPlayer.Play(videoSong);
            }
            float timeDelta = (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (!IsLoading)
            {
                // The video follows the song's clock rather than game time: a song at 40% of its
                // duration gives (int)(0.4 * 373) = 149.
                int vidFrame = (int)(MediaPlayer.PlayPosition.TotalMilliseconds / videoSong.Duration.TotalMilliseconds * frames);
                videoPlayer.Update(timeDelta, vidFrame);
                // Past frame 250, once the fade-in has finished, the fade is switched to fade out.
                if (vidFrame > 250)
                {
                    if (BaseGame.fade.CurrentState == Fade.FadeStates.In && BaseGame.fade.Ended())
                        BaseGame.fade.CurrentState = Fade.FadeStates.Out;
                }

                // Removing this component stops further Update calls on it, and the menu song
                // replaces the video song.
                if (videoPlayer.CurrentState == VideoState.Stopped)
                {
                    Game.Components.Add(new Credits(Game));
                    Game.Components.Remove(this);

                    if (!Achievements.gotAchievements[(int)Achievements.AchievementsType.Egypt])
                    {
                        Achievements.YouGotAchievement(Achievements.AchievementsType.Egypt);
                    }
                    MediaPlayer.Stop();
                    MediaPlayer.Play(mainMenuMusic);
                }
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // Immediate mode with the scale matrix, so every position below is in 1920x1080 units.
            spriteBatch.Begin(
                SpriteSortMode.Immediate,
                null, null, null, null, null, spriteScale);

            if (IsLoading)
                aText.Draw("Loading " + loading, new Vector2(840, 500));
            else
            {
                spriteBatch.Draw(background, new Rectangle(0, 0, 1920, 1080), Color.White);
                // Skips the video frame whenever its output texture has been disposed, leaving
                // only the background.
                if (!videoPlayer.OutputFrame.IsDisposed)
                {
                    spriteBatch.Draw(videoPlayer.OutputFrame, new Rectangle(1070, 610, videoPlayer.OutputFrame.Width, videoPlayer.OutputFrame.Height), Color.White);
                }
            }
            spriteBatch.End();
            base.Draw(gameTime);
        }
    }
}
