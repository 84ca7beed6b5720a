/*
 * Runs the main menu as a game component: it loads the menu textures and music, tracks the
 * highlighted entry in `choosed`, and swaps itself out of `Game.Components` for the screen the
 * player picks. Input comes from up to four gamepads when `BaseGame.EnableController` is set, and
 * otherwise from the mouse, whose hover index is written by `Draw` and read by the next `Update`.
 * Picking "Start new game" starts a fade-out. The menu then holds until the fade ends and plays a
 * video, with its timing driven by `videoSong`'s play position. When the video finishes or is
 * skipped, a `Cutscene` replaces the menu.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using DrateDex;

namespace Cubicity
{
    class MainMenuState : MenuState
    {
        /// <summary>
        /// Audio track played through `MediaPlayer` alongside the video. Its play position is what
        /// sets the video frame.
        /// </summary>
        private Song videoSong;

        /// <summary>
        /// One entry per label in `menuChoicesText`, in the same order, so list index i matches the
        /// index that `Update` branches on.
        /// </summary>
        private List<TextureMenuChoice> menuChoices = new List<TextureMenuChoice>();
        /// <summary>
        /// Each label doubles as a texture file name under Textures\GUI. Reordering it changes both
        /// the loaded images and what each index does in `Update`.
        /// </summary>
        private string[] menuChoicesText = new string[] { "Resume", "Start new game", "Load level", "Achievements", "Options", "Who made this", "Exit" };
        /// <summary>
        /// Highlighted entry index. It is a gamepad cursor in controller mode; in mouse mode it is
        /// rebuilt every `Draw` and is -1 when nothing is hovered.
        /// </summary>
        private int choosed;
        private AText aText;
        private Song mainMenuMusic;
        private Matrix spriteScale;

        private bool playVideo;
        private Texture2D videoBG;
        /// <summary>
        /// Target rectangle the video frame is stretched into, drawn over `videoBG` under the same
        /// scale matrix.
        /// </summary>
        private Rectangle screen = new Rectangle(330, 250, 1588, 612);

        /// <summary>
        /// Seconds counted after the fade-out completes, before the video audio starts.
        /// </summary>
        private float syncingTimer = 0;
        /// <summary>
        /// Set by choosing "Start new game". While true, `Update` does nothing but wait for the
        /// fade and the timer.
        /// </summary>
        private bool startSyncing;

        public MainMenuState(Game game)
            : base(game)
        {
        }
        protected override void LoadContent()
        {
            // When the first option flag is set, music volume is forced to 0.65 before the menu
            // loads.
            if (BaseGame.options[0])
            {
                MediaPlayer.Volume = 0.65f;
            }
            base.LoadContent();

            aText = new AText(menusManager, "Text\\MenuFont", this.spriteBatch);

            mainMenuMusic = menusManager.Load<Song>("Sounds\\menumusic");
            videoBG = aTexture.Load("Textures\\levels\\bg 0");
            videoSong = Game.Content.Load<Song>("videos\\CUB_TrailerAudio_001");

            // Builds the choices in label order, so the hard-coded indices below line up with
            // `menuChoicesText`.
            for (int i = 0; i < menuChoicesText.Length; i++)
            {
                menuChoices.Add(new TextureMenuChoice("Textures\\GUI\\" + menuChoicesText[i], aTexture));
            }

            // Screen positions are in the coordinate space scaled by `spriteScale`, not raw window
            // pixels.
            menuChoices[0].position = new Vector2(220, 290);
            menuChoices[1].position = new Vector2(200, 370);
            menuChoices[2].position = new Vector2(200, 485);
            menuChoices[3].position = new Vector2(195, 580);
            menuChoices[4].position = new Vector2(200, 680);
            menuChoices[5].position = new Vector2(200, 750);
            menuChoices[6].position = new Vector2(220, 880);

            // WidthDecrease and HeightDecrease are subtracted from the texture size when drawing.
            // Example: a 400-pixel-wide texture with WidthDecrease 100 is drawn 300 wide.
            menuChoices[0].WidthDecrease = 100;
            menuChoices[1].WidthDecrease = 100;
            menuChoices[2].WidthDecrease = 100;
            menuChoices[3].WidthDecrease = 110;
            menuChoices[4].WidthDecrease = 100;
            menuChoices[5].WidthDecrease = 80;
            menuChoices[6].WidthDecrease = 80;

            menuChoices[0].HeightDecrease = 50;
            menuChoices[1].HeightDecrease = 50;
            menuChoices[2].HeightDecrease = 50;
            menuChoices[3].HeightDecrease = 50;
            menuChoices[4].HeightDecrease = 50;
            menuChoices[5].HeightDecrease = 50;
            menuChoices[6].HeightDecrease = 50;

            // Restarts the menu music only when no song is recorded, a different song is recorded,
            // or playback has stopped. Coming back from a submenu therefore keeps the track
            // running instead of restarting it.
            if (BaseGame.CurrentPlayedSong == null || BaseGame.CurrentPlayedSong.Name != mainMenuMusic.Name || MediaPlayer.State == MediaState.Stopped)
            {
                BaseGame.CurrentPlayedSong = mainMenuMusic;
                MediaPlayer.Stop();
                MediaPlayer.Play(mainMenuMusic);
            }

            if (BaseGame.fade != null)
            {
                // A fade left in the Out state by the previous screen is switched to In so the
                // menu becomes visible.
                if (BaseGame.fade.CurrentState == Fade.FadeStates.Out)
                {
                    BaseGame.fade.CurrentState = Fade.FadeStates.In;
                }
            }

            // With no level reached, "Resume" is disabled, so the cursor starts on "Start new
            // game" (index 1) instead.
            if (BaseGame.achievedLevel == 0)
            {
                choosed = 1;
            }

            // Cached for drawing; `Draw` also re-reads it every frame.
            spriteScale = BaseGame.spriteScale;
        }
        public override void Update(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Waiting phase after "Start new game": music stays paused every frame until the fade
            // reports `Ended`, then 0.1 s more must pass. Returning early blocks all menu input
            // during this time.
            if (startSyncing)
            {
                MediaPlayer.Pause();
                if (BaseGame.fade.Ended())
                {
                    syncingTimer += elapsed;
                    if (syncingTimer >= 0.1f)
                    {
                        // The video audio is started only if the video player is not Stopped.
                        // `playVideo` turns on either way, and the fade goes back In to reveal the
                        // video.
                        if (BaseGame.videoPlayer.CurrentState != SeeSharp.Xna.Video.VideoState.Stopped)
                        {
                            MediaPlayer.Play(videoSong);
                            MediaPlayer.IsRepeating = false;
                        }
                        playVideo = true;
                        startSyncing = false;
                        BaseGame.fade.CurrentState = Fade.FadeStates.In;
                    }
                }
                return;
            }

            // Video phase: any skip input, the video player stopping, or the audio stopping ends
            // it and hands control to a new `Cutscene`. The frame calculation below still runs on
            // that last frame.
            if (playVideo)
            {
                if (BaseGame.videoPlayer.CurrentState == SeeSharp.Xna.Video.VideoState.Stopped
                    || controller.ButtonPressedFrame(Buttons.Start)
                    || controller.ButtonPressedFrame(Buttons.A)
                    || controller.ButtonPressedFrame(Buttons.B)
                    || AKeyboard.KeyPressedFrame(Keys.Escape)
                    || MediaPlayer.State == MediaState.Stopped)
                {
                    Cutscene cutscene = new Cutscene(Game);
                    Game.Components.Remove(this);
                    Game.Components.Add(cutscene);
                    MediaPlayer.Stop();
                    BaseGame.videoPlayer.CurrentState = SeeSharp.Xna.Video.VideoState.Stopped;
                    // Restores looping, which was turned off for the one-shot video audio.
                    MediaPlayer.IsRepeating = true;
                }

                // Maps the audio position onto a frame number from 0 to 180. Example: 30 s into a
                // 60 s track gives 30000 / 60000 * 180 = 90.
                int videoFrame = (int)(MediaPlayer.PlayPosition.TotalMilliseconds / videoSong.Duration.TotalMilliseconds * 180);

                BaseGame.videoPlayer.Update(elapsed, videoFrame);

                return;
            }
            // "Resume" and "Load level" are usable only once some level has been reached.
            menuChoices[0].Enabled = BaseGame.achievedLevel != 0;
            menuChoices[2].Enabled = BaseGame.achievedLevel != 0;

            // While slot 9 of `gotAchievements` is unset, simply reaching the menu grants
            // SupportIndieDeveloper.
            if (!Achievements.gotAchievements[9])
            {
                Achievements.YouGotAchievement(Achievements.AchievementsType.SupportIndieDeveloper);
            }

            // Grants AllOfThem once every entry except the last one in `gotAchievements` is set.
            // The loop deliberately stops one short of the array length.
            if (!Achievements.gotAchievements[(int)Achievements.AchievementsType.AllOfThem])
            {
                bool gotAllAchievements = true;
                for (int i = 0; i < Achievements.gotAchievements.Length - 1; i++)
                {
                    if (!Achievements.gotAchievements[i])
                    {
                        gotAllAchievements = false;
                    }
                }
                if (gotAllAchievements)
                {
                    Achievements.YouGotAchievement(Achievements.AchievementsType.AllOfThem);
                }
            }

            if (BaseGame.EnableController)
            {
                // Polls all four pads, so any connected pad can move the cursor or confirm.
                for (int i = 0; i < 4; i++)
                {
                    if (controller.ButtonPressedFrame(Buttons.DPadDown, i) || controller.ButtonPressedFrame(Buttons.LeftThumbstickDown, i))
                    {
                        // Moving down wraps from 6 to 0. A disabled target is skipped by one more
                        // step: 6→0 (disabled)→1, and 1→2 (disabled)→3. Only indices 0 and 2 are
                        // ever disabled, so the result stays in range.
                        choosed = (choosed + 1) % menuChoicesText.Length;
                        if (!menuChoices[choosed].Enabled)
                        {
                            choosed++;
                        }

                        if (BaseGame.EnableSFX)
                        {
                            menuMoving.Play();
                        }
                    }

                    if (controller.ButtonPressedFrame(Buttons.DPadUp, i) || controller.ButtonPressedFrame(Buttons.LeftThumbstickUp, i))
                    {
                        // C# `%` keeps the sign of a negative number, so -1 % 7 is -1. The
                        // explicit check below therefore does the wrap to 6. A disabled target
                        // steps up once more: 1→0 (disabled)→-1→6.
                        choosed = (choosed - 1) % menuChoicesText.Length;
                        if (choosed < 0)
                        {
                            choosed = menuChoicesText.Length - 1;
                        }

                        if (!menuChoices[choosed].Enabled)
                        {
                            choosed--;
                            if (choosed < 0)
                            {
                                choosed = menuChoicesText.Length - 1;
                            }
                        }

                        if (BaseGame.EnableSFX)
                        {
                            menuMoving.Play();
                        }
                    }

                    if (controller.ButtonPressedFrame(Buttons.A, i))
                    {
                        if (BaseGame.EnableSFX)
                        {
                            menuChoosing.Play();
                        }

                        if (choosed == 0)
                        {
                            // Records which pad confirmed, so the game is driven by that pad.
                            BaseGame.currentController = i;
                            int level = BaseGame.achievedLevel;
                            // The level passed to `GameState` is capped at 60, even when
                            // `achievedLevel` is higher.
                            if (level > 60)
                            {
                                level = 60;
                            }
                            GameState gameState = new GameState(Game, level);
                            Game.Components.Remove(this);
                            Game.Components.Add(gameState);
                        }
                        else if (choosed == 1)
                        {
                            // A video that has already advanced past its first texture is marked
                            // Stopped before the new sequence begins.
                            if (BaseGame.videoPlayer.CurrentTexture > 0)
                            {
                                BaseGame.videoPlayer.CurrentState = SeeSharp.Xna.Video.VideoState.Stopped;
                            }
                            MediaPlayer.Stop();
                            BaseGame.fade.CurrentState = Fade.FadeStates.Out;
                            startSyncing = true;
                            BaseGame.currentController = i;
                            // Stops polling the remaining pads, so `currentController` stays the
                            // pad that chose "Start new game".
                            break;
                        }
                        else if (choosed == 2)
                        {
                            LoadWorld loadWorld = new LoadWorld(Game);
                            Game.Components.Remove(this);
                            Game.Components.Add(loadWorld);
                        }
                        else if (choosed == 3)
                        {
                            Achievements achievements = new Achievements(Game, this);
                            Game.Components.Remove(this);
                            Game.Components.Add(achievements);
                        }

                        else if (choosed == 4)
                        {
                            Options options = new Options(Game, this);
                            Game.Components.Remove(this);
                            Game.Components.Add(options);
                        }

                        else if (choosed == 5)
                        {
                            Credits credits = new Credits(Game);
                            Game.Components.Remove(this);
                            Game.Components.Add(credits);
                        }

                        else if (choosed == 6)
                        {
                            MediaPlayer.Stop();
                            Game.Exit();
                        }
                    }
                }

            }
            else
            {
                // Mouse mode: a click acts on whatever entry the last `Draw` marked as hovered. It
                // is ignored when `choosed` is -1.
                if (AMouse.LeftButtonFrame() && choosed != -1)
                {
                    if (BaseGame.EnableSFX)
                    {
                        menuChoosing.Play();
                    }

                    if (choosed == 0)
                    {
                        // The same cap at 60 as in the gamepad path. No controller index is
                        // recorded here.
                        int level = BaseGame.achievedLevel;
                        if (level > 60)
                        {
                            level = 60;
                        }
                        GameState gameState = new GameState(Game, level);
                        Game.Components.Remove(this);
                        Game.Components.Add(gameState);
                    }
                    else if (choosed == 1)
                    {
                        if (BaseGame.videoPlayer.CurrentTexture > 0)
                        {
                            BaseGame.videoPlayer.CurrentState = SeeSharp.Xna.Video.VideoState.Stopped;
                        }
                        MediaPlayer.Stop();
                        BaseGame.fade.CurrentState = Fade.FadeStates.Out;
                        startSyncing = true;
                    }
                    else if (choosed == 2)
                    {
                        LoadWorld loadWorld = new LoadWorld(Game);
                        Game.Components.Remove(this);
                        Game.Components.Add(loadWorld);
                    }
                    else if (choosed == 3)
                    {
                        Achievements achievements = new Achievements(Game, this);
                        Game.Components.Remove(this);
                        Game.Components.Add(achievements);
                    }

                    else if (choosed == 4)
                    {
                        Options options = new Options(Game, this);
                        Game.Components.Remove(this);
                        Game.Components.Add(options);
                    }

                    else if (choosed == 5)
                    {
                        Credits credits = new Credits(Game);
                        Game.Components.Remove(this);
                        Game.Components.Add(credits);
                    }

                    else if (choosed == 6)
                    {
                        MediaPlayer.Stop();
                        Game.Exit();
                    }
                }
            }

            // Base update runs only in normal menu mode; both the syncing and video phases return
            // before reaching it.
            base.Update(gameTime);
        }
        public override void Draw(GameTime gameTime)
        {
            // Re-read every frame, so a scale changed elsewhere (for example in Options) takes
            // effect right away.
            spriteScale = BaseGame.spriteScale;
            if (playVideo)
            {
                // Video phase draws only the background and the current video frame, and skips the
                // menu entirely.
                spriteBatch.Begin(SpriteSortMode.FrontToBack, null, null, null, null, null, spriteScale);
                aTexture.Draw(videoBG);
                // A disposed output frame is skipped, leaving just the background for that frame.
                if (!BaseGame.videoPlayer.OutputFrame.IsDisposed)
                {
                    spriteBatch.Draw(BaseGame.videoPlayer.OutputFrame, screen, Color.White);
                }

                spriteBatch.End();
                return;
            }

            spriteBatch.Begin(SpriteSortMode.FrontToBack, null, null, null, null, null, spriteScale);

            base.Draw(gameTime);

            if (BaseGame.EnableController)
            {
                // When no level has been reached, the loop starts at 1, so "Resume" is not drawn
                // at all, while a disabled "Load level" still appears in gray.
                for (int i = BaseGame.achievedLevel != 0 ? 0 : 1; i < menuChoicesText.Length; i++)
                {
                    if (menuChoices[i].Enabled)
                    {
                        if (i == choosed)
                        {
                            // The highlighted entry is drawn in yellow at 1.15 times its reduced
                            // size. Example: a 400×150 texture with decreases of 100 and 50
                            // becomes 300×100, then 345×115.
                            aTexture.Draw(menuChoices[i].texture, menuChoices[i].position.X, menuChoices[i].position.Y, (int)((menuChoices[i].texture.Width - menuChoices[i].WidthDecrease) * 1.15f), (int)((menuChoices[i].texture.Height - menuChoices[i].HeightDecrease) * 1.15f), Color.Yellow);
                        }
                        else
                        {
                            aTexture.Draw(menuChoices[i].texture, menuChoices[i].position.X, menuChoices[i].position.Y, menuChoices[i].texture.Width - menuChoices[i].WidthDecrease, menuChoices[i].texture.Height - menuChoices[i].HeightDecrease, Color.White);
                        }
                    }
                    else
                    {
                        aTexture.Draw(menuChoices[i].texture, menuChoices[i].position.X, menuChoices[i].position.Y, menuChoices[i].texture.Width - menuChoices[i].WidthDecrease, menuChoices[i].texture.Height - menuChoices[i].HeightDecrease, Color.Gray);
                    }
                }
            }
            else
            {
                // Cleared before drawing so that only a button reporting a hover can set it. The
                // value persists into the next `Update`'s mouse handling.
                choosed = -1;
                for (int i = BaseGame.achievedLevel != 0 ? 0 : 1; i < menuChoicesText.Length; i++)
                {
                    if (menuChoices[i].Enabled)
                    {
                        // `DrawButton` receives the entry index and `choosed` by ref, which is how
                        // a hovered enabled button becomes the selection.
                        DrawButton(menuChoices[i].texture, menuChoices[i].position, menuChoices[i].WidthDecrease, menuChoices[i].HeightDecrease, i, ref choosed);
                    }
                    else
                    {
                        aTexture.Draw(menuChoices[i].texture, menuChoices[i].position.X, menuChoices[i].position.Y, menuChoices[i].texture.Width - menuChoices[i].WidthDecrease, menuChoices[i].texture.Height - menuChoices[i].HeightDecrease, Color.Gray);
                    }
                }

            }

            // Ends the batch begun above, covering the base menu drawing and every entry.
            spriteBatch.End();
        }
    }
}
