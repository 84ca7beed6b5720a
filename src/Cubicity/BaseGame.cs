/*
 * Sets up the game window, loads assets and saved progress, and runs the frame loop that the
 * screens and components rely on. Initialize builds the sprite batch and a separate menu content
 * manager before base.Initialize, which leads on to LoadContent. LoadContent sets default options,
 * starts reading the save, and starts two background threads that load game and menu assets into
 * their content managers, so later loads by the same name come from the cache. Static fields such
 * as graphics, options, achievedLevel, fade, spriteScale and achievementsManager are shared with
 * other screens. Update advances components, input, fades and achievements only while the window
 * is active and pauses audio when it is not; Draw always draws the fade, cursor and achievements
 * but draws components only while active.
 */
#region Using Statements
using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using DrateDex;
using System.IO;
using System.Reflection;
using SeeSharp.Xna.Video;
using VideoPlayer = SeeSharp.Xna.Video.VideoPlayer;
#endregion

namespace Cubicity
{
    /// <summary>
    /// This is the main type for your game.
    /// </summary>
    public class BaseGame : Game
    {
        /// <summary>
        /// Static so that SwitchFullScreen and IsFullScreen can reach the device manager without an
        /// instance; it is assigned in the constructor.
        /// </summary>
        public static GraphicsDeviceManager graphics;
        public static FPS fps;
        SpriteBatch spritebatch;
        /// <summary>
        /// Storage device picked through the selector in ReadData; while it is null or
        /// disconnected, the next ReadData shows the selector again instead of reusing it.
        /// </summary>
        public static StorageDevice device;

        /// <summary>
        /// Ratios of the real viewport to the 1920 x 1080 layout, recomputed in LoadContent and
        /// SwitchFullScreen; an 800 x 600 window gives about 0.417 by 0.556, so drawing is
        /// stretched unevenly.
        /// </summary>
        static public float widthScale;
        static public float heightScale;
        // Every screen draws on the 1920 x 1080 layout that spriteScale scales to the window.
        public const int WindowWidth = 1920;
        /// <summary>
        /// Highest level reached, read from the save by ReadData; CurrentWorld is derived from it.
        /// </summary>
        public static int achievedLevel = 0;
        public static int levelsPerWorld = 12;

        public static Fade fade;

        public static Song CurrentPlayedSong;

        public static VideoPlayer videoPlayer;

        bool isTrial = true;
        /// <summary>
        /// Three flags, all true by default in LoadContent and replaced by the save: index 0 false
        /// mutes the music when the save is read, index 1 backs EnableSFX, index 2 turns on
        /// controller scanning and EnableController.
        /// </summary>
        public static bool[] options;
        public static int currentController;
        /// <summary>
        /// Recomputed by Update from controller indices 0 to 3, but only while options[2] is on;
        /// EnableController still reads false when options[2] is off.
        /// </summary>
        public static bool controllerAvaiable = false;

        /// <summary>
        /// Scale matrix built by SetScale from widthScale and heightScale; passed to
        /// SpriteBatch.Begin so layout coordinates map onto the real viewport.
        /// </summary>
        public static Matrix spriteScale = Matrix.Identity ;

        Texture2D cursor;



        /// <summary>
        /// Seconds of active time accumulated in Update; Draw shows the mouse cursor only once it
        /// reaches 7.
        /// </summary>
        float cursorAppearTimer;

        public static int CurrentWorld
        {
            // Integer division gives world = level / 12 + 1 for the first five worlds, e.g. level
            // 30 gives 30 / 12 + 1 = 3. From level 60 the raw value passes 5, so it is capped:
            // level 60 stays in world 5 and level 61 or higher gives world 6.
            get { return ((achievedLevel / levelsPerWorld) + 1) > 5 ? (achievedLevel >= 61 ? 6 : 5) : ((achievedLevel / levelsPerWorld) + 1); }
        }
        /// <summary>
        /// True only when some controller was seen connected and the controller option is on.
        /// </summary>
        public static bool EnableController { get { return controllerAvaiable && options[2]; } }

        public static bool EnableSFX { get { return options[1]; } }

        public static AchievementsManager achievementsManager;
        public static Thread loadingThread;

        /// <summary>
        /// Lets Update pause the music once per loss of focus; every active frame sets it again.
        /// </summary>
        bool pauseIt = true;
        /// <summary>
        /// Cleared by ReadData when no device was chosen or an exception reached its catch; while
        /// false, each active Update calls ReadData again.
        /// </summary>
        bool readSuccess = true;
        public BaseGame()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            MediaPlayer.IsRepeating = true;
            MediaPlayer.MediaStateChanged += MediaStateChanged;

            // Created before base.Initialize, because base.Initialize runs LoadContent, which
            // hands this batch to Fade and AchievementsManager.
            spritebatch = new SpriteBatch(GraphicsDevice);

            // Gives menu assets their own cache, apart from Content, sharing its services and root
            // folder; LoadMenu fills it and MenuState reads from it.
            MenuState.menusManager = new ContentManager(Content.ServiceProvider, Content.RootDirectory);

            // Added before base.Initialize so that call initializes the intro component along with
            // the others.
            Components.Add(new GameIntro(this));

            graphics.SynchronizeWithVerticalRetrace = true;

            IsFixedTimeStep = true;

            ADebug.AddString("new sadad code");
            // Requests a full-screen back buffer matching the layout; the display mode is logged
            // because the real viewport may differ, and LoadContent takes the scale from the real
            // viewport.
            graphics.PreferredBackBufferWidth = 1920;
            graphics.PreferredBackBufferHeight = 1080;
            graphics.IsFullScreen = true;

            ADebug.AddString("width " + GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width);
            ADebug.AddString("height " + GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height);

            // A format with a stencil part, which Draw clears each frame.
            graphics.PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8;

            graphics.ApplyChanges();

            graphics.SynchronizeWithVerticalRetrace = true;
            Window.Title = "Cubicity";
            // Initializes the added components and then calls LoadContent.
            base.Initialize();
        }

        /// <summary>
        /// Runs on its own thread, started by LoadContent, and loads menu textures and sounds into
        /// MenuState.menusManager without keeping the results; the content manager caches each
        /// asset, so later loads by the same name return it. The background chosen depends on
        /// CurrentWorld at the moment the thread runs.
        /// </summary>
        private void LoadMenu()
        {
            MenuState.menusManager.Load<Texture2D>("Textures\\levels\\BG " + CurrentWorld.ToString());
            MenuState.menusManager.Load<Texture2D>("Textures\\GUI\\ui bg");
            // Each name is also the file name of that menu button's texture under Textures\GUI.
            string[] Names = new string[] { "Resume", "Start new game", "Load level", "Achievements", "Options", "Who made this", "Exit" };
            for (int i = 0; i < Names.Length; i++)
            {
                MenuState.menusManager.Load<Texture2D>("Textures\\GUI\\" + Names[i]);
            }
            MenuState.menusManager.Load<SoundEffect>("Sounds\\effects\\CUB_SFX_MenuClick_005");
            MenuState.menusManager.Load<SoundEffect>("Sounds\\effects\\CUB_SFX_MenuHover_002");
            MenuState.menusManager.Load<Texture2D>("Textures\\gui\\achievementsWindow");
            MenuState.menusManager.Load<Texture2D>("Textures\\gui\\achievements");
            MenuState.menusManager.Load<Texture2D>("Textures\\gui\\awards");
            MenuState.menusManager.Load<Texture2D>("Textures\\gui\\bar");
            MenuState.menusManager.Load<Texture2D>("Textures\\GUI\\back");
            // World select images for worlds 1 to 5.
            for (int i = 1; i < 6; i++)
	        {
                MenuState.menusManager.Load<Texture2D>("Textures\\GUI\\World " + i);
	        }
            MenuState.menusManager.Load<Texture2D>("Textures\\GUI\\worldbox");
            MenuState.menusManager.Load<Texture2D>("Textures\\GUI\\worldbox select");
            ADebug.AddString("load menu finished");
        }

        /// <summary>
        /// Runs on loadingThread and warms the cache of Content with gameplay textures and sounds,
        /// discarding the loaded objects; it also creates the shared videoPlayer, so that field
        /// stays null until this thread reaches the first line.
        /// </summary>
        private void LoadGame()
        {
            videoPlayer = new VideoPlayer("content\\videos\\street intro scene cropped.tpt", GraphicsDevice , 180);
            Content.Load<Texture2D>(@"Textures\levels\bg 0");
            ADebug.AddString("load finished1");
            Content.Load<Texture2D>(@"Textures\Cubes\endCube");
            Content.Load<Texture2D>(@"Textures\Cubes\cube");

            Content.Load<SoundEffect>(@"sounds\effects\CUB_SFX_Reeling_002");
            Content.Load<SoundEffect>(@"sounds\effects\CUB_SFX_Latch_001");
            Content.Load<Texture2D>(@"Textures\Cubes\woodCube");
            Content.Load<Texture2D>(@"Textures\Cubes\woodCube2");
            Content.Load<Texture2D>(@"Textures\Cubes\forceCube");
            Content.Load<Texture2D>(@"Textures\Cubes\circle");
            Content.Load<Texture2D>(@"Textures\triangles\triangle");

            Content.Load<Texture2D>(@"Textures\Weapons\portalWeapon");
            Content.Load<Texture2D>(@"Textures\Weapons\mergeWeapon");
            Content.Load<Texture2D>(@"Textures\Weapons\magnetiseWeapon");

            Content.Load<Texture2D>(@"Textures\Cubes\box glow");
            Content.Load<Texture2D>("Textures\\Stick\\Stick");
            Content.Load<Texture2D>("Textures\\Levels\\levelFixed\\End2");
            Content.Load<Texture2D>("Textures\\Levels\\levelFixed\\End1");


            Content.Load<Texture2D>("Textures\\player\\rope");
            Content.Load<Texture2D>("Textures\\player\\magnet");
            Content.Load<Texture2D>("Textures\\player\\magnetise");


            // HUD frames hud_0001 to hud_0008.
            for (int i = 1; i < 9; i++)
                 Content.Load<Texture2D>("Textures\\HUD\\hud_000" + i.ToString());

            Content.Load<SoundEffect>(@"sounds\effects\CUB_SFX_Reeling_001");
            Content.Load<SoundEffect>(@"sounds\effects\CUB_SFX_SparkLoop_002");
            Content.Load<SoundEffect>("sounds\\effects\\CUB_SFX_Laser_001");
            Content.Load<SoundEffect>("sounds\\effects\\CUB_SFX_Laser_003");
            Content.Load<SoundEffect>("sounds\\effects\\CUB_SFX_SparkLoop_001");

            // Grunt sounds 001 to 009; the "00" prefix only fits single digits, so 010 and 011 are
            // loaded separately below.
            for (int i = 1; i < 10; i++)
	        {
               Content.Load<SoundEffect>("Sounds\\effects\\PlayerGotHit\\CUB_SFX_Grunt_00" + i.ToString());
	        }

            Content.Load<SoundEffect>("Sounds\\effects\\PlayerGotHit\\CUB_SFX_Grunt_010");
            Content.Load<SoundEffect>("Sounds\\effects\\PlayerGotHit\\CUB_SFX_Grunt_011");
            Content.Load<SoundEffect>(@"sounds\effects\selectWeapon");
            Content.Load<SoundEffect>("sounds\\effects\\CUB_SFX_PlayerGun_002");

            Content.Load<Texture2D>("Textures\\Levels\\levelFixed\\floor");


            // For each world 1 to 5: its background and its right, left and top level edges.
            for (int i = 1; i < 6; i++)
            {
                Content.Load<Texture2D>("Textures\\levels\\BG " + i);
                Content.Load<Texture2D>("Textures\\levels\\levelfixed\\right " + i);
                Content.Load<Texture2D>("Textures\\levels\\levelfixed\\left " + i);
                Content.Load<Texture2D>("Textures\\levels\\levelfixed\\top " + i);
            }
            Content.Load<Texture2D>("Textures\\levels\\world1ObstacleStart");
            Content.Load<Texture2D>("Textures\\levels\\world1ObstacleEnd");
            Content.Load<Texture2D>("Textures\\levels\\world1ObstacleMid");
            Content.Load<Texture2D>("Textures\\levels\\world1ObstacleJoint");
            Content.Load<Texture2D>("Textures\\levels\\vert_top");
            Content.Load<Texture2D>("Textures\\levels\\vert_bottom");
            Content.Load<Texture2D>("Textures\\levels\\vert_mid");

             Content.Load<Texture2D>("Textures\\levels\\obstacles\\middle3");
             Content.Load<Texture2D>("Textures\\levels\\obstacles\\edge3");
             Content.Load<Texture2D>("Textures\\levels\\obstacles\\corner3");
             Content.Load<Texture2D>("Textures\\levels\\obstacles\\reflect s");
             Content.Load<Texture2D>("Textures\\levels\\obstacles\\reflectrims");
            Content.Load<Texture2D>("Textures\\levels\\obstacles\\reflectrimc");
            Content.Load<Texture2D>("Textures\\Hud\\Think bubble2");


              ADebug.AddString("load finished2");

            // Hit sounds 001 to 030, with the prefix chosen by digit count: i = 7 gives
            // "CUB_SFX_Hit_007" and i = 12 gives "CUB_SFX_Hit_012".
            for (int i = 1; i < 31; i++)
            {
                if(i<10)
                  Content.Load<SoundEffect>("Sounds\\effects\\hittingEffects\\CUB_SFX_Hit_00" + i.ToString());
                else
                    Content.Load<SoundEffect>("Sounds\\effects\\hittingEffects\\CUB_SFX_Hit_0" + i.ToString());

            }

            // Four-frame animations: electrocuted, fall start, hurt and boss explosion.
            for (int i = 1; i < 5; i++)
            {
                Content.Load<Texture2D>("Textures\\player\\electrocuted\\port_000" + i.ToString());
                Content.Load<Texture2D>("Textures\\player\\falling\\fallstart000" + i.ToString());
                Content.Load<Texture2D>("Textures\\player\\gotHit\\hurt_000" + i.ToString());
                Content.Load<Texture2D>("Textures\\Enemies\\bigboss\\explode000" + i.ToString());
            }

            for (int i = 1; i < 7; i++)
            {

                Content.Load<Texture2D>("Textures\\player\\Moving\\move000" + i.ToString());
            }
            for (int i = 1; i < 3; i++)
            {

                Content.Load<Texture2D>("Textures\\player\\falling\\fallloop000" + i.ToString());
            }
            
            // Waving frames 0001 to 0009; the next loop covers 0010 to 0031 with a shorter prefix.
            for (int i = 1; i < 10; i++)
            {

                Content.Load<Texture2D>("Textures\\player\\waving\\wave_000" + i.ToString());
            }
            for (int i = 10; i < 32; i++)
            {

                Content.Load<Texture2D>("Textures\\player\\waving\\wave_00" + i.ToString());
            }

            // Eight-frame player death and boss yell and talk animations.
            for (int i = 1; i < 9; i++)
            {

                Content.Load<Texture2D>("Textures\\player\\death\\death_000" + i.ToString());
                Content.Load<Texture2D>("Textures\\boss\\yell_000" + i.ToString());
                Content.Load<Texture2D>("Textures\\boss\\talk_000" + i.ToString());
            }
            // Three-frame bullet, bomb and idle blink animations.
            for (int i = 1; i < 4; i++)
            {

                Content.Load<Texture2D>("Textures\\Bullets\\pbullet_000" + i.ToString());
                Content.Load<Texture2D>("Textures\\Bullets\\ora_000" + i.ToString());
                Content.Load<Texture2D>("Textures\\Bullets\\blu_000" + i.ToString());
                Content.Load<Texture2D>("Textures\\Enemies\\bigboss\\bomb_000" + i.ToString());
                Content.Load<Texture2D>("Textures\\player\\idle\\blink_000" + i.ToString());
            }

            Content.Load<Texture2D>("Textures\\boss\\speech bubble2");
            ADebug.AddString("load finished3");
        }

        private void graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
            PresentationParameters pp = e.GraphicsDeviceInformation.PresentationParameters;
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            fade = new Fade(spritebatch, GraphicsDevice, 70, Content);
            // Defaults used until the save is read; ReadData replaces the array when a save file
            // exists.
            options = new bool[3];
            options[0] = true;
            options[1] = true;
            options[2] = true;
            // Default music level; reading a save whose first option is false sets it to 0.
            MediaPlayer.Volume = 0.65f;
            ReadData();

            achievementsManager = new AchievementsManager(spritebatch, Content);



            // Loaded on the main thread, not by the loaders, because Draw may need it before they
            // finish.
            cursor = Content.Load<Texture2D>("Textures\\gui\\cursor");

            // Kept in a static field so other code can check or wait for the game assets to finish
            // loading; the menu thread below is not kept.
            loadingThread = new Thread(new ThreadStart(LoadGame));
            loadingThread.Start();

            Thread loadingMenuThread = new Thread(new ThreadStart(LoadMenu));
            loadingMenuThread.Start();

            Viewport viewPort = GraphicsDevice.Viewport;

            // Taken from the viewport the device actually got, not from the requested back buffer
            // size.
            widthScale = viewPort.Width / 1920f;
            heightScale = GraphicsDevice.Viewport.Height / 1080f;
            SetScale();
        }
        static void SetScale()
        {
            spriteScale = Matrix.CreateScale(widthScale, heightScale, 1);
        }

        /// <summary>
        /// MonoGame's song streamer keeps one flag for all songs that a song's end has been read. A song stopped or paused
        /// after its end was read and before its sound ended leaves the flag set, and the next song is then given no sound past
        /// its first second, where its clock stops. So it is cleared whenever the music starts, pauses or stops; a song that
        /// goes on sets it again when it next reads its end.
        /// </summary>
        static void MediaStateChanged(object sender, EventArgs e)
        {
            Type streamer = typeof(Song).Assembly.GetType("Microsoft.Xna.Framework.Audio.OggStreamer");
            streamer.GetField("pendingFinish", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(streamer.GetProperty("Instance").GetValue(null), false);
        }

        protected override void OnExiting(Object sender, ExitingEventArgs args)
        {
            // Stops the music before the base exit handling runs.
            MediaPlayer.Stop();
            
            base.OnExiting(sender, args);
            

        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // Seconds since the last update; with a fixed time step this is normally the target
            // step, 1/60 s by default.
            float timeDelta = (float)(gameTime.ElapsedGameTime.TotalSeconds);
            if (IsActive)
            {
                // Retries the save read while the last attempt failed.
                if (!readSuccess)
                    ReadData();
                cursorAppearTimer += timeDelta;
                // Resumes music paused by the inactive branch once focus returns.
                if (MediaPlayer.State == MediaState.Paused)
                    MediaPlayer.Resume();
                achievementsManager.Update(gameTime);
                fade.Update(ref timeDelta);
                base.Update(gameTime);
                    AKeyboard.Update();
                    controller.Update();
                    AMouse.Update();

                // Re-arms the one-time pause for the next loss of focus.
                pauseIt = true;

                // Recomputed from scratch each frame, so unplugging every controller clears the
                // flag.
                if (options[2])
                {
                    controllerAvaiable = false;
                    for (int i = 0; i < 4; i++)
                    {
                        if (controller.IsConnected(i))
                            controllerAvaiable = true;
                    }
                }
                // Skips the inactive branch; the rest of Update runs only while the window is not
                // active.
                return;
            }

            // Runs on every inactive frame, while the music is paused only on the first one.
            MachineGun.PauseLoopSound();

            if (pauseIt)
            {
                MediaPlayer.Pause();
                pauseIt = false;
            }
        }

        /// <summary>
        /// Toggles between full screen at 1920 x 1080 and an 800 x 600 window, applies the change
        /// and recomputes the scale from the new viewport; since spriteScale is static, every later
        /// Begin that uses it draws at the new size.
        /// </summary>
        public static void SwitchFullScreen()
        {
            graphics.IsFullScreen = !graphics.IsFullScreen;
            if (!graphics.IsFullScreen)
            {
                graphics.PreferredBackBufferWidth = 800;
                graphics.PreferredBackBufferHeight = 600;
            }
            else
            {
                graphics.PreferredBackBufferWidth = 1920;
                graphics.PreferredBackBufferHeight = 1080;
            }
            graphics.ApplyChanges();
            
            Viewport viewPort = graphics.GraphicsDevice.Viewport;
            widthScale = viewPort.Width / 1920f;
            heightScale = graphics.GraphicsDevice.Viewport.Height / 1080f;

            SetScale();
        }
        /// <summary>
        /// Loads progress from data.BAC in the "data" container: first line either "Demo" followed
        /// by the level, or the level itself; then three option flags; then one flag for each entry
        /// of Achievements.gotAchievements. The file is read in storage callbacks, so fields may
        /// change after this method returns. With no device yet, the selector is shown first;
        /// otherwise the known device is reused.
        /// </summary>
        public void ReadData()
        {
            readSuccess = true;
            if (device == null || !device.IsConnected)
            {
                try
                {
                    // A null device from the selector marks the read as failed, so Update calls
                    // ReadData again.
                    StorageDevice.BeginShowSelector(delegate(IAsyncResult asyncResult)
                    {
                        device = StorageDevice.EndShowSelector(asyncResult);

                        if (device != null)
                        {
                            device.BeginOpenContainer("data", delegate(IAsyncResult async2)
                            {
                                using (StorageContainer container = device.EndOpenContainer(async2))
                                {
                                    if (container.FileExists("data.BAC"))
                                    {
                                        using (StreamReader reader = new StreamReader(container.OpenFile("data.BAC", FileMode.Open)))
                                        {

                                            String line = reader.ReadLine();

                                            // A "Demo" save keeps its level only up to 6; any
                                            // higher value becomes 7, e.g. 9 is stored as 7.
                                            if (line == "Demo")
                                            {
                                                achievedLevel = Convert.ToInt32(reader.ReadLine());
                                                if (achievedLevel > 6)
                                                    achievedLevel = 7;
                                            }
                                            else
                                                achievedLevel = Convert.ToInt32(line);

                                            // A fresh array replaces the defaults; each of the
                                            // next three lines is parsed as a boolean in option
                                            // order.
                                            options = new bool[3];


                                            for (int x = 0; x < 3; x++)
                                            {
                                                options[x] = Convert.ToBoolean(reader.ReadLine());
                                            }
                                            // Only the mute case is applied here; a true flag
                                            // leaves the volume set in LoadContent.
                                            if (!options[0])
                                                MediaPlayer.Volume = 0;


                                            for (int i = 0; i < Achievements.gotAchievements.Length; i++)
                                            {
                                                Achievements.gotAchievements[i] = Convert.ToBoolean(reader.ReadLine());
                                            }

                                        }
                                    }
                                }
                            }, null);
                        }
                        else readSuccess = false;
                    }, null);
                }
                catch
                {
                    // Any exception that reaches this catch drops the device, so the next attempt
                    // shows the selector again.
                    device = null;
                    readSuccess = false;
                }
            }
            else
            {
                try
                {
                    // Same reading steps as above, on the device already chosen.
                    device.BeginOpenContainer("data", delegate(IAsyncResult async2)
                    {
                        using (StorageContainer container = device.EndOpenContainer(async2))
                        {
                            if (container.FileExists("data.BAC"))
                            {
                                using (StreamReader reader = new StreamReader(container.OpenFile("data.BAC", FileMode.Open)))
                                {

                                    String line = reader.ReadLine();

                                    if (line == "Demo")
                                    {
                                        achievedLevel = Convert.ToInt32(reader.ReadLine());
                                        if (achievedLevel > 6)
                                            achievedLevel = 7;
                                    }
                                    else
                                        achievedLevel = Convert.ToInt32(line);


                                    options = new bool[3];


                                    for (int x = 0; x < 3; x++)
                                    {
                                        options[x] = Convert.ToBoolean(reader.ReadLine());
                                    }
                                    if (!options[0])
                                        MediaPlayer.Volume = 0;


                                    for (int i = 0; i < Achievements.gotAchievements.Length; i++)
                                    {
                                        Achievements.gotAchievements[i] = Convert.ToBoolean(reader.ReadLine());
                                    }

                                }
                            }
                        }
                    }, null);
                }
                catch
                {
                    // Drops the device so the retry goes back through the selector.
                    device = null;
                    readSuccess = false;
                }
            }
        }
        

        public static bool IsFullScreen()
        {
            return graphics.IsFullScreen;
        }
        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Clears colour and stencil to 0, leaving depth as it is.
            GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.Stencil, new Color(0, 0, 0, 1), 0, 0);
            // Components, such as the intro, are drawn only while the window is active.
            if (IsActive)
            {
                base.Draw(gameTime);
            }

            // Unscaled batch, so the cursor follows raw mouse coordinates and its 45-pixel size is
            // scaled by hand.
            spritebatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            fade.draw();
            // The cursor is hidden while a controller is in use and during the first 7 seconds of
            // active time.
            if (!EnableController && cursorAppearTimer >= 7)
            {
                spritebatch.Draw(cursor, new Rectangle(Mouse.GetState().X, Mouse.GetState().Y, (int)(45f* widthScale), (int)(45f*heightScale)), null, Color.White);
            }
            spritebatch.End();

            // Second batch drawn through spriteScale so achievements are laid out on the 1920 x
            // 1080 layout.
            spritebatch.Begin(SpriteSortMode.Immediate, null, null, null, null, null, spriteScale);
            
            achievementsManager.Draw(gameTime);
            spritebatch.End();
            
        }
    }
}
