/*
 * Runs one level session of the game as a drawable XNA component: a background thread builds the
 * managers, the physics world and the level while Draw shows a progress bar driven by `loading`.
 * Once loading reaches 100, Update drives a state machine through play, cut scenes, pause,
 * controller loss, reset, death and winning. It steps the Farseer world and updates every manager
 * in turn. Winning advances `currentLevel`, saves progress and fades out. When the fade-out
 * finishes, RebuildLevel builds the next level into the same managers. Draw renders the scene,
 * then uses a stencil mask so objects passing through portals appear only inside the portal
 * openings.
 */
#region Using statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using FarseerPhysics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using DrateDex;
using System.IO;
using System.Threading;

#endregion

namespace Cubicity
{
    /// <summary>
    /// This is a game component that implements IUpdateable.
    /// </summary>
    class GameState : Microsoft.Xna.Framework.DrawableGameComponent
    {
        #region Variables
        public static string DebugString = " ";
        /// <summary>
        /// States of the session that Update branches on. Reset, Winning and Dead all wait for the
        /// fade-out to finish and then rebuild the level. ControllerDced waits for input. The three
        /// cut-scene states run the boss dialogue instead of normal play.
        /// </summary>
        public enum GameStates
        {
            Playing,
            Winning,
            Dead,
            Loading,
            Reset,
            EndOfDemo,
            ControllerDced,
            DemoCutScene,
            KillingCutScene,
            BossCutScene,
        }
        /// <summary>
        /// Steps of the on-screen tutorial. UpdateTutorialHandling advances them with ++ once each
        /// prompt's condition is met, and AddTips puts them back to StepOne for every built level.
        /// </summary>
        enum TutorialStages
        {
            StepOne,
            StepTwo,
            StepThree,
            StepFour,
            StepFive
        }
        /// <summary>
        /// Shared by AddTips and UpdateTutorialHandling, so each tutorial prompt fires only once
        /// per build.
        /// </summary>
        private TutorialStages currentStage = TutorialStages.StepOne;
        /// <summary>
        /// Level to build when the one-argument constructor is used. It picks the world, music,
        /// feature flags, tips and scenes, and is incremented before the rebuild that follows a
        /// win.
        /// </summary>
        int currentLevel = 5;
        /// <summary>
        /// Only the cut-scene and gameplay logic reads this. Whether the level is ready is decided
        /// by `loading`, not by this field.
        /// </summary>
        GameStates currentState = GameStates.Loading;
        /// <summary>
        /// Remembered when the controller is lost, so play resumes in the same state once a button
        /// is pressed.
        /// </summary>
        GameStates stateBeforeControllerDced;
        List<int> framesRate = new List<int>();
        Texture2D lines;
        /// <summary>
        /// One-shot flag for the idea shown when the big boss reaches Stage2. RebuildLevel clears
        /// it.
        /// </summary>
        bool addedBigBossLevelIdea = false;

        /// <summary>
        /// Layer depth handed to the portals manager, which matters because the main pass sorts
        /// sprites FrontToBack.
        /// </summary>
        const float portalsLayer = 0.291f;
        #region Screen resolution
        //The target width and height for our main render area.
        Vector2 targetResolution = new Vector2(1920, 1080);
        //Scale values we calculate once. These will be used prior to rendering
        public static float widthScale;
        /// <summary>
        /// Set in LoadContent as viewport height / 1080, so a 720-pixel-high viewport gives 0.6667.
        /// </summary>
        public static float heightScale;
        #endregion
        /// <summary>
        /// Load progress from 0 to 100. LoadGame adds to it and BuildLevel receives it by ref.
        /// Loaded is true only at exactly 100, and the loading bar is drawn as loading/100 of its
        /// length.
        /// </summary>
        int loading;
        /// <summary>
        /// This component's own fader. Its Out state with Finished set is the signal Update uses to
        /// rebuild the level or leave the session.
        /// </summary>
        Fade fade;
        SoundEffectInstance levelCompleteEffect;

        #region Level Objects


        NotificationWindow noControllerMenu;
        #region ObjectsManagers
        Texture2D box;
        ObjectsManager objectsManager;
        LevelManager levelManager;
        PlaneManager planeManager;
        Player player;
        DoorManager doorsManager;
        PortalsManager portalsManager;
        MagnetManager magnetManager;
        EnemiesManager enemiesManager;
        BigBoss bigBoss;

        #endregion
        #region World Variable
        /// <summary>
        /// Farseer world with gravity along +Y, which points down in screen coordinates. Update
        /// steps it with the frame time capped at 1/30 s.
        /// </summary>
        World world = new World(new Vector2(0, 9.82f));
        #endregion
        #endregion
        SpriteBatch spriteBatch;
        ATexture aTexture;
        AText aText;
        AText menuText;
        /// <summary>
        /// Static handle to the most recently constructed GameState. Both constructors set it.
        /// </summary>
        public static GameState Me;
        #endregion
        #region winning
        End end;
        /// <summary>
        /// Seconds the end cube has stayed still while touching the end marker. CheckWinning wins
        /// the level once it exceeds 0.35.
        /// </summary>
        float winningTimer = 0;
        AlphaTestEffect alphaeffect;
        /// <summary>
        /// Depth-stencil state saved before the portal passes and put back after them.
        /// </summary>
        DepthStencilState oldState;
        DepthStencilState portalStencilState;
        DepthStencilState objectsStencilState;
        /// <summary>
        /// End cube rotation from the previous Update. CheckWinning compares the current rotation
        /// with it to tell that the cube has stopped turning.
        /// </summary>
        float pastEndCubeRot = 0;
        #endregion
        #region pause menu
        Texture2D safeAreaTex;
        Texture2D stencilTex;
        PauseMenu pauseMenu;
        #endregion
        #region Demo tutorial
        DemoWindow endOfDemoWindow;
        #endregion
        Vector2 contactPoint;
        #region
        SoundEffect menuChoosing;
        /// <summary>
        /// Time survived on level 36. CheckWinning wins once it passes 10 seconds and then zeroes
        /// it.
        /// </summary>
        float world4WinningTimer = 0;
        SoundEffectInstance winningEffect;
        /// <summary>
        /// Accumulates while Playing and is zeroed by RebuildLevel.
        /// </summary>
        float timeToWin = 0;
        #endregion
        #region Character scene tutorial
        Sign sign;
        Boss boss = new Boss();
        /// <summary>
        /// These one-shot flags are not cleared by RebuildLevel, so the demo and boss scenes play
        /// only once for each GameState instance.
        /// </summary>
        bool playDemoSceneOneTime = false;
        bool playBossSceneOneTime = false;
        #endregion
        #region Music
        Song gameMusic;
        #endregion
        #region bool Checks for levels: activation
        /// <summary>
        /// Level thresholds that switch on game features. Each is a &gt;= comparison, so a feature
        /// stays on for every later level.
        /// </summary>
        public bool weaponsLevel
        {
            get
            {
                return currentLevel >= BaseGame.levelsPerWorld + 1;
            }
        }
        public bool mergeLevel
        {
            get
            {
                return currentLevel >= 25;
            }
        }
        public bool enemiesLevel
        {
            get
            {
                return currentLevel >= 37;
            }
        }
        public bool magnetiseLevel
        {
            get
            {
                return currentLevel >= 49;
            }
        }
        /// <summary>
        /// True from level 60 on. This also covers 61, the level that the final win advances to.
        /// </summary>
        public bool BossLevel
        {
            get
            {
                return currentLevel >= 60;
            }
        }
        #endregion

        #region Properties
        public int CurrentWorld
        {
            // Integer division of the level by levelsPerWorld, plus one, capped at 5. With
            // levelsPerWorld of 12, level 30 gives 30/12+1 = 3. Level 12 already gives 2, so the
            // last level of a world counts as the next world.
            get { return (currentLevel / BaseGame.levelsPerWorld) + 1 < 6 ? (currentLevel / BaseGame.levelsPerWorld) + 1 : 5; }
        }
        public int CurrentLevel
        {
            get { return currentLevel; }
        }
        /// <summary>
        /// Becomes true only when LoadGame or RebuildLevel sets loading to exactly 100.
        /// </summary>
        private bool Loaded
        {
            get { return loading == 100; }
        }
        public GameStates CurrentState
        {
            get { return currentState; }
        }
        #endregion
        public GameState(Game game) : base(game)
        {
            Me = this;
        }
        /// <summary>
        /// Starts the session at a chosen level instead of the default.
        /// </summary>
        public GameState(Game game, int currentLevel) : base(game)
        {
            Me = this;
            this.currentLevel = currentLevel;
        }
        /// <summary>
        /// Builds what the loading screen needs on the game thread, then starts LoadGame on a
        /// worker thread. Until LoadGame finishes, Update returns early and Draw shows the progress
        /// bar.
        /// </summary>
        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            fade = new Fade(spriteBatch, GraphicsDevice, 160, Game.Content);
            fade.CurrentState = Fade.FadeStates.In;
            pauseMenu = new PauseMenu(Game);
            // Adding the pause menu to Components lets XNA initialize it and load its content now.
            // It is removed at once and added again only when Pause is pressed.
            Game.Components.Add(pauseMenu);
            Game.Components.Remove(pauseMenu);
            #region Scale settings
            aTexture = new ATexture(Game, spriteBatch, targetResolution.X, targetResolution.Y, Game.Content);
            #endregion
            menuChoosing = Game.Content.Load<SoundEffect>(@"Sounds\effects\CUB_SFX_MenuClick_005");
            menuText = new AText(Game.Content, @"Text\menufont", spriteBatch);
            //Loading Textures
            aText = new AText(Game.Content, @"Text\Font", spriteBatch);
            lines = aTexture.Load(@"Textures\GUI\lines");
            box = aTexture.Load(@"Textures\Cubes\cube");
            sign = new Sign(spriteBatch, Game.Content);

            // The thread is created here but started only after the scale factors below are
            // computed.
            Thread loadContentThread = new Thread(LoadGame);
            endOfDemoWindow = new DemoWindow(Game);
            Viewport viewPort = GraphicsDevice.Viewport;
            // Factors from the 1920x1080 target resolution to the real viewport. For example, 1280
            // / 1920 gives 0.6667.
            widthScale = viewPort.Width / 1920f;
            heightScale = GraphicsDevice.Viewport.Height / 1080f;
            loadContentThread.Start();
            // If the game-wide fader was left faded out by the previous screen, it is switched
            // back to fade in.
            if(BaseGame.fade != null && BaseGame.fade.CurrentState == Fade.FadeStates.Out)
                BaseGame.fade.CurrentState = Fade.FadeStates.In;
        }
        /// <summary>
        /// Loads the song for the current world and starts it through PlayMusic(Song). For boss
        /// levels the song is only loaded, while the music is stopped and the current-song record
        /// cleared. LookForBossSong or AddBossScene starts the song later.
        /// </summary>
        void PlayMusic()
        {
            if (CurrentWorld == 1)
            {
                gameMusic = Game.Content.Load<Song>(@"Sounds\world1Music");
                PlayMusic(gameMusic);
            }
            else if (CurrentWorld == 2)
            {
                gameMusic = Game.Content.Load<Song>(@"Sounds\world3Music");
                PlayMusic(gameMusic);
            }
            else if (CurrentWorld == 3)
            {
                gameMusic = Game.Content.Load<Song>(@"Sounds\world2Music");
                PlayMusic(gameMusic);
            }
            else if (CurrentWorld == 4 || BossLevel)
            {
                gameMusic = Game.Content.Load<Song>(@"Sounds\world5Music");
                // The CurrentWorld == 4 || BossLevel test catches boss levels before the final
                // else, even though they lie in world 5.
                if (!BossLevel)
                    PlayMusic(gameMusic);
                else
                {
                    MediaPlayer.Stop();
                    BaseGame.CurrentPlayedSong = null;
                }
            }
            else
            {
                gameMusic = Game.Content.Load<Song>(@"Sounds\world4Music");
                PlayMusic(gameMusic);
            }
        }

        /// <summary>
        /// Restarts playback only when the requested song differs from BaseGame.CurrentPlayedSong.
        /// Rebuilding a level in the same world therefore keeps the track running rather than
        /// starting it again.
        /// </summary>
        private void PlayMusic(Song gameMusic)
        {
            if (BaseGame.CurrentPlayedSong != gameMusic)
            {
                BaseGame.CurrentPlayedSong = gameMusic;
                MediaPlayer.Stop();
                MediaPlayer.Play(gameMusic);
            }
        }

        /// <summary>
        /// Runs on the worker thread started in LoadContent. Order matters here. Portals exist
        /// before objects, player and magnets, which receive them. The player exists before the
        /// plane and magnet managers and before its handler is subscribed. BuildLevel comes last
        /// because it fills every manager. Setting loading to 100 at the very end releases Update
        /// and Draw.
        /// </summary>
        void LoadGame()
        {
            // The game's preloading ends first: it waits for the game's thread, so it is waited for here, not there.
            if (BaseGame.loadingThread != null)
                BaseGame.loadingThread.Join();
            // Looping, low-pitched sound that Update plays while the winning fade runs. Update
            // stops it in the final else branch of the state chain.
            winningEffect = Game.Content.Load<SoundEffect>(@"Sounds\effects\CUB_SFX_Reeling_002").CreateInstance();
            winningEffect.IsLooped = true;
            winningEffect.Pitch = 0.2f;
            winningEffect.Volume = 0.3f;
            levelCompleteEffect = Game.Content.Load<SoundEffect>(@"Sounds\effects\CUB_SFX_Latch_001").CreateInstance();
            // Before BuildLevel, the fixed increments below add up to 45; BuildLevel advances the
            // rest through its ref argument.
            portalsManager = new PortalsManager();
            portalsManager.Load(spriteBatch, Game.Content, world);

            //Loading Managers
            objectsManager = new ObjectsManager();
            objectsManager.Load(world, aTexture, portalsManager, Game.Content);
            loading += 10;
            end = new End(spriteBatch, Game.Content);
            end.Load();
            loading += 5;
            player = new Player();
            player.Load(spriteBatch, Game.Content, ref targetResolution, world, portalsManager, aTexture, objectsManager, aText);
            loading += 10;
            planeManager = new PlaneManager();
            planeManager.Load(world, aTexture, ref targetResolution, player);
            loading += 5;
            // Routes the objects manager's WithPlayer event to the player, which is why the player
            // must already be loaded.
            objectsManager.ObjectWithPlayer += new GameObject.WithPlayer(player.YouHaveNewObject);
            doorsManager = new DoorManager();
            doorsManager.Load(aTexture, Game.Content);

            loading += 5;
            // Loading Magnet manager
            magnetManager = new MagnetManager();
            magnetManager.Load(player, spriteBatch, Game.Content, world, objectsManager, targetResolution, portalsManager, aTexture);
            loading += 5;
            enemiesManager = new EnemiesManager();
            loading += 5;
            //Building level
            levelManager = new LevelManager(spriteBatch, Game, aTexture);
            // Fills the world and all managers for currentLevel. It may assign bigBoss, which is
            // why bigBoss is passed by ref.
            levelManager.BuildLevel(currentLevel, world, objectsManager, end, planeManager, doorsManager, portalsManager, magnetManager, player, enemiesManager, ref bigBoss, ref loading);
            fade.CurrentState = Fade.FadeStates.In;
            alphaeffect = new AlphaTestEffect(GraphicsDevice);
            // Alpha test with Always and reference 0 lets every pixel pass. The effect serves only
            // as the shader for the stencil passes in Draw.
            alphaeffect.AlphaFunction = Microsoft.Xna.Framework.Graphics.CompareFunction.Always;
            alphaeffect.ReferenceAlpha = 0;
            // Maps pixel coordinates to clip space with y growing downward, matching SpriteBatch's
            // own coordinate system.
            Matrix projection = Matrix.CreateOrthographicOffCenter
            (0, GraphicsDevice.Viewport.Width,     // left, right
            GraphicsDevice.Viewport.Height, 0,    // bottom, top
            0, 1);                            // near, far plane
            // Shifts by half a pixel so texels line up with pixels under the Direct3D 9 convention
            // that XNA uses.
            Matrix halfPixelOffset = Matrix.CreateTranslation(-0.5f, -0.5f, 0);

            alphaeffect.Projection = halfPixelOffset * projection;
            // Applies the same scaling that the normal sprite passes get from
            // BaseGame.spriteScale, so the stencil shapes match the drawn scene.
            alphaeffect.World = BaseGame.spriteScale;
            //object to save a pre-built  DepthStencilStates
            oldState = GraphicsDevice.DepthStencilState;
            //Stencil stetting fhe visible area of the portal by rejecting non-matching pixels.
            portalStencilState = new DepthStencilState();
            // Always plus Replace writes 1 into the stencil buffer under every pixel drawn,
            // whatever was there before.
            portalStencilState.StencilEnable = true;
            portalStencilState.StencilFunction = CompareFunction.Always;
            portalStencilState.StencilPass = StencilOperation.Replace;
            portalStencilState.ReferenceStencil = 1;
            portalStencilState.DepthBufferEnable = false;
            BlendState blendState = new BlendState();
            blendState.ColorWriteChannels = ColorWriteChannels.None;

            // Equal against reference 1 lets a pixel through only where the portal pass wrote 1,
            // which clips portal contents to the mask rectangles.
            objectsStencilState = new DepthStencilState();
            objectsStencilState.StencilEnable = true;
            objectsStencilState.StencilFunction = CompareFunction.Equal;
            objectsStencilState.StencilPass = StencilOperation.Replace;
            objectsStencilState.ReferenceStencil = 1;
            objectsStencilState.DepthBufferEnable = false;

            safeAreaTex = aTexture.Load(@"Textures\flyingmagnet");
            stencilTex = aTexture.Load(@"Textures\stencylpic");
            boss.Load(aTexture, Game.Content);
            base.LoadContent();
            sign.Load();
            // AddScenes sets Playing, or a cut-scene state, before loading reaches 100, so the
            // first Update that runs already sees the right state.
            AddScenes();
            PlayMusic();
            AddTips();
            AddSeamusIdeas();
            //Game is loaded 
            loading = 100;
        }
        /// <summary>
        /// Starts the level-17 dialogue once per instance. The boss moves from y -350, above the
        /// screen, down to y 100 and then leaves back to its start point.
        /// </summary>
        private void AddDemoScene()
        {
            if (!playDemoSceneOneTime)
            {
                currentState = GameStates.DemoCutScene;
                List<string> bossTextList = new List<string>();
                bossTextList.Add("Damn, you are smarter than what I expected!");
                bossTextList.Add("I shall keep you here forever, foolish boy.");
                boss.GoToPlace(new Vector2(450, -350), new Vector2(450, 100), bossTextList, new Vector2(450, -350));
                // Refreshes the player with zero elapsed time, so its state is current without
                // moving it before the scene starts.
                player.Update(0, false);
                playDemoSceneOneTime = true;
            }
        }
        /// <summary>
        /// Has no one-shot guard, so the level-36 dialogue plays every time that level is built,
        /// including after a reset.
        /// </summary>
        private void AddkillingScene()
        {
            currentState = GameStates.KillingCutScene;
            List<string> bossTextList = new List<string>();
            bossTextList.Add("Do you think you're smart?");
            bossTextList.Add("You won't make it past my weapons!");
            boss.GoToPlace(new Vector2(1050, -350), new Vector2(1050, 100), bossTextList, new Vector2(1050, -350));
            player.Update(0, false);
        }
        /// <summary>
        /// The first build of a boss level plays the boss dialogue and refreshes the big boss with
        /// zero time. Later rebuilds skip the scene and start the song that PlayMusic() loaded but
        /// held back.
        /// </summary>
        private void AddBossScene()
        {
            if (!playBossSceneOneTime)
            {
                currentState = GameStates.BossCutScene;
                List<string> bossTextList = new List<string>();
                bossTextList.Add("Your end is nigh.");
                bossTextList.Add("I won't let you get out of here!");
                bossTextList.Add("I will kill you by myself!");
                boss.GoToPlace(new Vector2(600, -350), new Vector2(600, 100), bossTextList, new Vector2(1850, 100));
                player.Update(0, false);
                bigBoss.Update(0);
                playBossSceneOneTime = true;
            }
            else
                PlayMusic(gameMusic);
        }
        /// <summary>
        /// Sets Playing first, then lets at most one of the scene methods switch to a cut-scene
        /// state. Level 17 has the demo scene, level 36 the killing scene, and every BossLevel the
        /// boss scene.
        /// </summary>
        private void AddScenes()
        {
            currentState = GameStates.Playing;
            if (currentLevel == 17)
            {
                AddDemoScene();
            }
            if (currentLevel == 36)
            {
                AddkillingScene();
            }
            if (BossLevel)
            {
                AddBossScene();
            }
        }
        /// <summary>
        /// Called by Update once a fade-out finishes after a reset, a death or a win. It builds
        /// currentLevel, which a win has already incremented, into the existing world and managers.
        /// It then re-adds ideas, tips and scenes and fades back in.
        /// </summary>
        void RebuildLevel()
        {
            // One-shot flags and the sign are cleared before the build, so nothing from the
            // previous level carries over.
            addedBigBossLevelIdea = false;
            sign.InstaDeactive();
            sign.Clear();
            timeToWin = 0;
            PlayMusic();
            levelManager.BuildLevel(currentLevel, world, objectsManager, end, planeManager, doorsManager, portalsManager, magnetManager, player, enemiesManager, ref bigBoss, ref loading);
            end.Reset();
            // Music volume is set only when options[0] is true: 0.9 in world 1 and 0.75 in the
            // other worlds.
            if (BaseGame.options[0])
            {
                if (CurrentWorld == 1)
                    MediaPlayer.Volume = 0.9f;
                else
                    MediaPlayer.Volume = 0.75f;
            }
            // Marks the level as loaded before scenes are added, so the state that AddScenes picks
            // takes effect on the next Update.
            loading = 100;
            AddSeamusIdeas();
            AddTips();
            AddScenes();
            // Lets LookForBossSong start the boss music again on this build.
            playedBossMusic = false;
            fade.CurrentState = Fade.FadeStates.In;
        }
        /// <summary>
        /// Queues the player's thought lines for particular levels. The chain is else-if, so only
        /// the first matching branch runs. If levelsPerWorld or its double equalled one of the
        /// literal levels, the branch that comes earlier would win.
        /// </summary>
        private void AddSeamusIdeas()
        {
            if (currentLevel == 1)
            {
                player.AddIdea("OH, What brought me here?");
                player.AddIdea("This rope is so tight!");
            }
            else if (currentLevel == BaseGame.levelsPerWorld)
            {
                player.AddIdea("Oh, what's that?");
            }
            else if (currentLevel == 26)
            {
                player.AddIdea("Will I continue my life solving puzzles?");
            }
            else if (currentLevel == BaseGame.levelsPerWorld * 2)
            {
                player.AddIdea("Sweet, a new weapon!");
            }
            else if (currentLevel == 30)
            {
                player.AddIdea("Will I remain here forever?");
            }
            else if (currentLevel == 37)
            {
                player.AddIdea("That thing seems dangerous");
                player.AddIdea("Hope that will not hurt me!");
            }
            else if (currentLevel == 48)
            {
                player.AddIdea("Another new weapon!!");
            }
            else if (currentLevel == 53)
            {
                player.AddIdea("Am I done yet?");
            }
        }
        #region Tips on tutorial levels
        /// <summary>
        /// Fills the sign with control hints for the current level, using keyboard and mouse
        /// wording when no controller is enabled and pad wording otherwise. Levels not listed get
        /// no text.
        /// </summary>
        private void AddTips()
        {
            // Resetting the stage here means the staged prompts in UpdateTutorialHandling start
            // again after each rebuild of a tutorial level.
            currentStage = TutorialStages.StepOne;
            if (BaseGame.EnableController == false)
            {
                if (currentLevel == 1)
                {
                    sign.AddText("Use Keyboard directional keys");
                    sign.AddText("or A and D to move");
                }
                else if (currentLevel == 3)
                {
                    sign.AddText("Use down Keyboard arrow or S", new Vector2(-25, 10));
                    sign.AddText("to drop object without", new Vector2(-25, 10));
                    sign.AddText("aiming your hand", new Vector2(-25, 10));
                }
                else if (currentLevel == 4)
                {
                    sign.AddText("Press left click while");
                    sign.AddText("getting object to drop it midair");
                }
                else if (currentLevel == 7)
                {
                    sign.AddText("Use R to reset level");
                    sign.AddText("when needed");
                }
                else if (currentLevel == 13)
                {
                    sign.AddText("Use mouse wheel");
                    sign.AddText("or numbers to change current weapon");
                }
                else if (currentLevel == 25)
                {
                    sign.AddText("Use the new weapon to merge near");
                    sign.AddText("objects together.", new Vector2(0, 70));
                }
                else if (currentLevel == 26)
                {
                    sign.AddText("You can merge any number of objects.");
                }
                else if (currentLevel == 27)
                {
                    sign.AddText("Keep getting merged objects and dropping");
                    sign.AddText("them in the air (Left Mouse Click ) to");
                    sign.AddText("rotate them.");
                }
                else if (currentLevel == 49)
                {
                    sign.AddText("Use the new weapon to magnetize objects.", new Vector2(0, 35));
                }
            }
            else
            {
                bool xbox360 = false;
                if (xbox360)
                {
                    if (currentLevel == 1)
                    {
                        sign.AddText("Use Left stick to move");
                    }
                    else if (currentLevel == 2)
                    {
                        sign.AddText("Use right shoulder (RB )");
                        sign.AddText("to change targeted object");
                    }
                    else if (currentLevel == 3)
                    {
                        sign.AddText("Use right stick to aim");
                        sign.AddText("Your arm");
                    }
                    else if (currentLevel == 4)
                    {
                        sign.AddText("Press Right trigger (RT ) while");
                        sign.AddText("getting object to drop it midair");
                    }
                    else if (currentLevel == 8)
                    {
                        sign.AddText("Use left shoulder (LB )");
                        sign.AddText("To change current weapon");
                    }
                }
                else
                {
                    if (currentLevel == 1)
                    {
                        sign.AddText("Use Left stick to move");
                    }
                    else if (currentLevel == 2)
                    {
                        sign.AddText("Use right shoulder (RB )");
                        sign.AddText("to change targeted object");
                    }
                    else if (currentLevel == 3)
                    {
                        sign.AddText("Use right stick to aim");
                        sign.AddText("Your arm");
                    }
                    else if (currentLevel == 4)
                    {
                        sign.AddText("Press Right trigger (RT ) while");
                        sign.AddText("getting object to drop it midair");
                    }
                    else if (currentLevel == 7)
                    {
                        sign.AddText("Use back button to reset level");
                        sign.AddText("When needed");
                    }
                    else if (currentLevel == 13)
                    {
                        sign.AddText("Use left shoulder (LB )");
                        sign.AddText("To change current weapon");
                    }
                    else if (currentLevel == 25)
                    {
                        sign.AddText("Use the new weapon to merge near");
                        sign.AddText("objects together.", new Vector2(0, 70));
                    }
                    else if (currentLevel == 26)
                    {
                        sign.AddText("You can merge any number of objects.");
                    }
                    else if (currentLevel == 27)
                    {
                        sign.AddText("Keep getting merged objects and dropping");
                        sign.AddText("them in the air (Left Mouse Click ) to");
                        sign.AddText("rotate them.");
                    }
                    else if (currentLevel == 49)
                    {
                        sign.AddText("Use the new weapon to magnetize objects.", new Vector2(0, 35));
                    }
                }
            }
        }
        /// <summary>
        /// Runs every frame while play is active. On level 1 it walks three prompts: moving shows
        /// the attract hint, holding an object shows the drop hint, and dropping hides the sign. On
        /// level 2 switching target hides it. On level 13 changing weapon replaces the text. Each
        /// step advances currentStage, so its condition is acted on once.
        /// </summary>
        private void UpdateTutorialHandling(float timeDelta)
        {

            sign.Update(timeDelta);
            if (currentLevel == 1)
            {
                if (BaseGame.EnableController == false)
                {
                    if (currentStage == TutorialStages.StepOne)
                    {
                        if (InputHandler.MoveRight == true || InputHandler.MoveLeft == true)
                        {
                            sign.Clear();
                            sign.AddText("Left mouse button to attract object");
                            // Enum ++ moves to the next step, so the prompt above is not added
                            // again on the following frames.
                            currentStage++;
                        }
                    }
                    else if (currentStage == TutorialStages.StepTwo)
                    {
                        if (player.GameObjectsWithMe.Count > 0)
                        {
                            sign.Clear();
                            sign.AddText("Right mouse button to drop object");
                            currentStage++;
                        }
                    }
                    else if (currentStage == TutorialStages.StepThree)
                    {
                        if (InputHandler.DropObject)
                        {
                            sign.Deactive();
                            currentStage++;
                        }
                    }
                }
                else
                {
                    if (currentStage == TutorialStages.StepOne)
                    {
                        if (InputHandler.MoveRight == true || InputHandler.MoveLeft == true)
                        {
                            sign.Clear();
                            sign.AddText("Right trigger (RT ) to attract");
                            sign.AddText("the targeted object");
                            currentStage++;
                        }
                    }
                    else if (currentStage == TutorialStages.StepTwo)
                    {
                        if (player.GameObjectsWithMe.Count > 0)
                        {
                            sign.Clear();
                            sign.AddText("Left trigger (LT ) to drop object");
                            currentStage++;
                        }
                    }
                    else if (currentStage == TutorialStages.StepThree)
                    {
                        if (InputHandler.DropObject)
                        {
                            sign.Deactive();
                            currentStage++;
                        }
                    }
                }
            }
            else if (CurrentLevel == 2)
            {
                if (currentStage == TutorialStages.StepOne)
                {
                    if (InputHandler.GetNextRightObject || InputHandler.GetNextLeftObject)
                    {
                        sign.Deactive();
                        currentStage++;
                    }
                }
            }
            // A separate if, not part of the chain above. It relies on AddTips having reset the
            // stage to StepOne, and also accepts the D2 key as a weapon change.
            if (currentLevel == 13 && currentStage == TutorialStages.StepOne)
            {
                if (InputHandler.ChangeWeaponDown || InputHandler.ChangeWeaponUp || AKeyboard.KeyPressedFrame(Keys.D2))
                {
                    sign.Clear();
                    sign.AddText("Use the weapon to produce magnetic fields");
                    sign.AddText("that you can pass through or let");
                    sign.AddText("the objects pass through");
                    currentStage++;
                }
            }
        }
        #endregion
        /// <summary>
        /// Allows the game component to update itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public override void Update(GameTime gameTime)
        {
            #region Declarations
            // Frame time in seconds. It may be replaced below by nextTimeDelta for the frame after
            // a win.
            float timeDelta = (float)gameTime.ElapsedGameTime.TotalSeconds;
            #endregion
            #region handling demo game state
            // The end-of-demo window blocks everything else; once it closes, the main menu
            // replaces this component.
            if (currentState == GameStates.EndOfDemo)
            {
                if (!endOfDemoWindow.Paused)
                {
                    MainMenuState mainMenuState = new MainMenuState(Game);
                    Game.Components.Add(mainMenuState);
                    Game.Components.Remove(this);
                }
                return;
            }
            #endregion
            // The fade is updated before the Loaded check, so it keeps animating while the level
            // loads or the game is paused.
            fade.Update(ref timeDelta);
            // Retries a save whose earlier attempt threw. This also runs while loading or paused.
            if (saveAchievedLevelAgain)
            {
                saveAchievedLevelAgain = false;
                SaveAchievedLevel();
            }
            #region Pausing
            // Nothing past this point runs until loading reaches 100 and both the pause menu and
            // the demo window are closed.
            if (!Loaded || pauseMenu.Paused || endOfDemoWindow.Paused) return;
            //Pausing
            if (InputHandler.Pause)
            {
                // Pausing silences every looping sound and the music, then adds the pause menu as
                // a component. Its Paused flag keeps returning at the check above until it is
                // cleared.
                MachineGun.PauseLoopSound();
                if (BaseGame.EnableSFX)
                    menuChoosing.Play();
                pauseMenu.Paused = true;
                if (MediaPlayer.State == MediaState.Playing)
                    MediaPlayer.Pause();
                player.StopMagnetSound();
                boss.StopSound();
                winningEffect.Pause();
                Game.Components.Add(pauseMenu);
                return;
            }
            #endregion
            if (!pauseMenu.Paused)
            {
                // The menu's choice is read once after it closes and then cleared. Restart fades
                // out into the Reset state, and Exit swaps this component for the main menu.
                if (pauseMenu.currentResponse != PauseMenu.Responses.Nothing)
                {
                    if (pauseMenu.currentResponse == PauseMenu.Responses.RestartLevel)
                    {
                        currentState = GameStates.Reset;
                        fade.CurrentState = Fade.FadeStates.Out;
                    }
                    else if (pauseMenu.currentResponse == PauseMenu.Responses.Exit)
                    {
                        Game.Components.Remove(this);
                        MainMenuState mainMenu = new MainMenuState(Game);
                        Game.Components.Add(mainMenu);
                        return;
                    }
                    pauseMenu.currentResponse = PauseMenu.Responses.Nothing;
                }
            }
            // A value of -1 means no override. After a win, the next frame runs with zero elapsed
            // time and the override is then cleared.
            if (nextTimeDelta >= 0)
            {
                timeDelta = nextTimeDelta;
                nextTimeDelta = -1;
            }
            #region handling win if thare any objects waiting with player
            // Win and death checks run only during Playing. When a win is found the rest of the
            // frame is skipped, so no manager or physics update follows it.
            if (currentState == GameStates.Playing)
            {
                timeToWin += timeDelta;
                if (CheckWinning(timeDelta))
                {
                    if (BaseGame.EnableSFX)
                        winningEffect.Play();
                    nextTimeDelta = 0;
                    return;
                }
            }
            LookForBossSong();
            #endregion
            #region Updating sign
            UpdateTutorialHandling(timeDelta);
            #endregion
            #region Resetting level
            // Waits for the fade-out before rebuilding, and keeps stepping physics during the fade
            // so the scene does not freeze.
            if (currentState == GameStates.Reset)
            {
                if (fade.CurrentState == Fade.FadeStates.Out && fade.Finished)
                {
                    loading = 0;
                    currentState = GameStates.Loading;
                    RebuildLevel();
                }
                // Caps the physics step at 1/30 s, so a 0.1 s frame hitch advances the world only
                // 0.0333 s.
                world.Step(Math.Min(timeDelta, 1f / 30f));
                return;
            }
            #endregion
            #region Checking for controller connection when it were disconnected only
            else if (currentState == GameStates.ControllerDced)
            {
                // Polls all four pad slots. The first pad that presses A, B, X, Y or Start becomes
                // BaseGame.currentController, and the saved state is restored.
                for (int i = 0; i < 4; i++)
                {
                    if (controller.ButtonPressed(Buttons.A, i) || controller.ButtonPressed(Buttons.B, i) || controller.ButtonPressed(Buttons.Y, i) || controller.ButtonPressed(Buttons.X, i) || controller.ButtonPressed(Buttons.Start, i))
                    {
                        currentState = stateBeforeControllerDced;
                        BaseGame.currentController = i;
                        Game.Components.Remove(noControllerMenu);
                        break;
                    }
                }
                // Enter resumes play with the keyboard by clearing options[2].
                if (AKeyboard.KeyPressedFrame(Keys.Enter))
                {
                    currentState = stateBeforeControllerDced;
                    BaseGame.options[2] = false;
                    Game.Components.Remove(noControllerMenu);
                }
                return;
            }
            #endregion
            #region Handling level is won or player is dead
            else if (currentState == GameStates.Winning)
            {

                if (fade.CurrentState == Fade.FadeStates.Out && fade.Finished)
                {

                    // Level 61 is reached only by winning level 60, so this branch ends the game
                    // with the end video instead of building another level.
                    if (currentLevel == 61)
                    {
                        Endvideo endVideo = new Endvideo(Game);
                        Game.Components.Add(endVideo);

                        Game.Components.Remove(this);
                        winningEffect.Stop();
                    }
                    else
                    {
                        // currentLevel was already incremented by CheckWinning, so this rebuild
                        // loads the next level.
                        loading = 0;
                        currentState = GameStates.Loading;
                        RebuildLevel();
                    }
                }
                player.UpdateWinningAnimation(timeDelta);

            }
            else if (currentState == GameStates.Dead)
            {
                // Death rebuilds the same level once the fade-out is done. Until then the dying
                // animation plays.
                if (fade.CurrentState == Fade.FadeStates.Out && fade.Finished)
                {
                    loading = 0;
                    currentState = GameStates.Loading;
                    RebuildLevel();
                }
                player.UpdateDyingAnimation(timeDelta);
            }
            else
                winningEffect.Stop();
            #endregion
            #region ontroller dis/connection handling
            // Checked every frame while a controller is enabled. It saves the current state and
            // shows a notification window until input arrives in the ControllerDced branch.
            if (BaseGame.EnableController && !controller.IsConnected(BaseGame.currentController))
            {
                List<string> text = new List<string>();
                text.Add("Controller disconnected,Press");
                text.Add("any button to continue or reconnect");
                text.Add("or enter to use mouse");
                stateBeforeControllerDced = currentState;
                currentState = GameStates.ControllerDced;
                noControllerMenu = new NotificationWindow(Game, text);
                Game.Components.Add(noControllerMenu);
            }
            #endregion

            magnetManager.Update(timeDelta);
            planeManager.Update(timeDelta);
            #region Updating managers
            objectsManager.Update(timeDelta);


            #endregion
            #region Handling player and boss scenes
            // The demo scene takes control away from the player until the boss finishes talking,
            // yet still updates the player each frame. The other two scenes update the player only
            // while it is entering.
            if (currentState == GameStates.DemoCutScene)
            {

                player.StopControlling = true;
                boss.Update(timeDelta);
                if (boss.CurrentState == Boss.States.Finished)
                {
                    player.AddIdea("Will I make it out of here?");
                    bool removeBoss = false;
                    if (removeBoss)
                    {
                        if (fade.CurrentState == Fade.FadeStates.In)
                        {
                            fade.CurrentState = Fade.FadeStates.Out;
                            fade.alphaSpeed = 51;
                        }
                    }
                    else
                        currentState = GameStates.Playing;
                    player.StopControlling = false;
                }
                if (player.CurrentState == States.Entering)
                {
                    player.StopControlling = false;
                }
                // The player keeps updating during the demo scene while StopControlling blocks its
                // input.
                player.Update(timeDelta, objectsManager.ObjectsInPortal);
            }
            else if (currentState == GameStates.KillingCutScene)
            {

                boss.Update(timeDelta);
                if (boss.CurrentState == Boss.States.Finished)
                {
                    player.AddIdea("Now what? There's nothing here.");
                    currentState = GameStates.Playing;
                    player.StopControlling = false;
                }
                if (player.CurrentState == States.Entering)
                {
                    player.Update(timeDelta, objectsManager.ObjectsInPortal);
                }
            }
            else if (currentState == GameStates.BossCutScene)
            {

                boss.Update(timeDelta);
                if (boss.CurrentState == Boss.States.Finished)
                {
                    player.AddIdea("This guy's insane...");
                    player.AddIdea("He talks too much and does nothing.");
                    currentState = GameStates.Playing;
                    player.StopControlling = false;
                }
                if (player.CurrentState == States.Entering)
                {
                    player.Update(timeDelta, objectsManager.ObjectsInPortal);
                }
            }
            #endregion
            else
            {
                // The Winning and Dead states skip the player's normal update because their own
                // animations ran above.
                if (currentState != GameStates.Winning && currentState != GameStates.Dead)
                    player.Update(timeDelta, objectsManager.ObjectsInPortal);
                if (BossLevel && bigBoss != null)
                    bigBoss.Update(timeDelta);
            }
            levelManager.Update(timeDelta);
            doorsManager.Update(timeDelta);
            portalsManager.Update(timeDelta);
            enemiesManager.Update(timeDelta);
            if (bigBoss != null && !addedBigBossLevelIdea && bigBoss.CurrentStage == BigBoss.Stages.Stage2)
            {
                player.AddIdea("A magnetic field is opened!!");
                addedBigBossLevelIdea = true;
            }
            // The second step of the frame, with the same 1/30 s cap, taken after all managers
            // have updated.
            world.Step(Math.Min(timeDelta, 1f / 30f));
            if (InputHandler.RestartLevel)
                if (currentState == GameStates.Playing)
                {
                    currentState = GameStates.Reset;
                    fade.CurrentState = Fade.FadeStates.Out;
                }
            // Records the end cube's rotation for the next frame's stillness test in CheckWinning.
            if (objectsManager.EndCube != null)
            {
                pastEndCubeRot = objectsManager.EndCube.physicsBody.Rotation;
            }
            base.Update(gameTime);
        }
        float nextTimeDelta = -1;
        bool playedBossMusic = false;

        /// <summary>
        /// Starts the held-back boss song the first time the big boss leaves both its default state
        /// and Idle. The playedBossMusic flag keeps it from restarting every frame.
        /// </summary>
        private void LookForBossSong()
        {
            if (BossLevel && bigBoss != null)
                if (bigBoss.CurrentState != default(BigBoss.States) && bigBoss.CurrentState != BigBoss.States.Idle && !playedBossMusic)
                {
                    playedBossMusic = true;
                    PlayMusic(gameMusic);
                }
        }

        #region Saving system
        bool saveAchievedLevelAgain = false;
        /// <summary>
        /// Writes progress only when currentLevel is at least the best level saved so far. Callers
        /// increment the level first, so the saved value is the next level to play. Without a
        /// connected storage device it shows the device selector and saves from its callback. If
        /// either path throws, a retry is flagged for the next Update.
        /// </summary>
        public void SaveAchievedLevel()
        {
            if (currentLevel < BaseGame.achievedLevel)
                return;
            if (BaseGame.device == null || !BaseGame.device.IsConnected)
            {
                try
                {
                    // Asynchronous: the device is chosen in the callback. The save happens only if
                    // a device was actually picked.
                    StorageDevice.BeginShowSelector(
                        delegate(IAsyncResult asyncResult)
                        {
                            BaseGame.device = StorageDevice.EndShowSelector(asyncResult);
                            if (BaseGame.device != null)
                                BaseGame.device.BeginOpenContainer("data", SaveDataToSelectedDevice, null);
                        }, null);
                }
                catch
                {
                    saveAchievedLevelAgain = true;
                }
            }
            else
            {
                try
                {
                    BaseGame.device.BeginOpenContainer("data", SaveDataToConnectedDevice, null);
                }
                catch
                {
                    // Clearing the device makes the retry go through the selector path.
                    BaseGame.device = null;
                    saveAchievedLevelAgain = true;
                }
            }
        }

        #region winning action
        /// <summary>
        /// Runs once per Playing frame and returns true when the level was won this frame. It also
        /// handles death, which returns false so Update still runs the Dead branch. Checks run in a
        /// fixed order: weapon pickup, end-cube rest, the level-38 key, health, the level-36 timer,
        /// the level-60 boss and finally the rest timer. Every win sets Winning, fades out,
        /// increments currentLevel and saves.
        /// </summary>
        bool CheckWinning(float timeDelta)
        {
            // Picking up the weapon object wins at once. The flag is cleared so the next level
            // does not win on its first frame.
            if (player.HasWeaponObject)
            {
                if (!Achievements.gotAchievements[6])
                    Achievements.YouGotAchievement(Achievements.AchievementsType.NewWeapon);
                currentState = GameStates.Winning;
                fade.CurrentState = Fade.FadeStates.Out;
                player.Won();
                currentLevel++;
                winningTimer = 0;
                SaveAchievedLevel();
                player.HasWeaponObject = false;
                return true;
            }
            // The end cube counts only when touching the end marker and in one of the listed
            // states, or when it has the Wood texture. It must also be moving at no more than 0.1
            // and have the same rotation as last frame. Movement while in contact resets the
            // marker only and keeps the timer. Losing contact zeroes the timer.
            if (objectsManager.EndCube != null)
                if (end.CollisionWith(objectsManager.EndCube) &&
                    (objectsManager.EndCube.CurrentState == GameObject.States.FollowingCompoundObject ||
                    objectsManager.EndCube.CurrentState == GameObject.States.MovingToMagnet ||
                    objectsManager.EndCube.CurrentState == GameObject.States.Physician ||
                    objectsManager.EndCube.CurrentTextureType == GameObject.TexturesTypes.Wood ||
                    objectsManager.EndCube.CurrentState == GameObject.States.WithMagnet))
                    if (objectsManager.EndCube.physicsBody.GetLinearVelocityFromWorldPoint(objectsManager.EndCube.physicsBody.Position).Length() <= 0.1f && pastEndCubeRot == objectsManager.EndCube.physicsBody.Rotation)
                        winningTimer += timeDelta;
                    else
                        end.Reset();
                else
                {
                    winningTimer = 0;
                    end.Reset();
                }
            // On level 38, pressing W or the B button wins the level and grants the UnOfficialWin
            // achievement.
            if (currentLevel == 38)
                if (AKeyboard.KeyPressedFrame(Keys.W) || controller.ButtonPressedFrame(Buttons.B))
                {
                    currentState = GameStates.Winning;
                    fade.CurrentState = Fade.FadeStates.Out;
                    player.Won();
                    currentLevel++;
                    winningTimer = 0;
                    SaveAchievedLevel();
                    if (!Achievements.gotAchievements[13])
                        Achievements.YouGotAchievement(Achievements.AchievementsType.UnOfficialWin);
                    return true;
                }
            // Health of zero or less starts the death fade. The player is not marked as winning,
            // so the method returns false.
            if (player.Health <= 0)
            {
                currentState = GameStates.Dead;
                fade.CurrentState = Fade.FadeStates.Out;
                player.Dead();
                return false;
            }
            // The timer grows only on level 36, but the check below runs on every level. It is
            // zeroed on each win through that check or the boss check.
            if (currentLevel == 36)
                world4WinningTimer += timeDelta;
            if (world4WinningTimer > 10)
            {
                currentState = GameStates.Winning;
                fade.CurrentState = Fade.FadeStates.Out;
                player.Won();
                currentLevel++;
                winningTimer = 0;
                SaveAchievedLevel();
                world4WinningTimer = 0;
                return true;
            }
            // Beating the boss on level 60 wins with a faster fade speed of 70.
            if (currentLevel == 60 && bigBoss.CurrentState == BigBoss.States.Dead)
            {
                player.AddIdea("Finally going to home");
                currentState = GameStates.Winning;
                fade.CurrentState = Fade.FadeStates.Out;
                fade.alphaSpeed = 70;
                player.Won();
                currentLevel++;
                winningTimer = 0;
                SaveAchievedLevel();
                world4WinningTimer = 0;
                return true;

            }
            // At 60 frames per second, about 21 or 22 still frames in contact push the timer past
            // 0.35 s. The marker then changes texture and the latch sound plays.
            if (winningTimer > 0.35f)
            {
                end.ChangeTexture();
                if (BaseGame.EnableSFX)
                    levelCompleteEffect.Play();
                currentState = GameStates.Winning;
                fade.CurrentState = Fade.FadeStates.Out;
                player.Won();
                currentLevel++;
                winningTimer = 0;
                SaveAchievedLevel();
                return true;
            }

            return false;
        }
        #endregion
        #endregion
        /// <summary>
        /// Draws the loading bar until the level is ready. After that it draws the scene in one
        /// sprite pass, then two stencil passes when anything is inside a portal, then the fade
        /// over the whole back buffer.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (currentState == GameStates.EndOfDemo)
            {
                base.Draw(gameTime);
                return;
            }
            // Draws the bar as loading/100 of 500 pixels, with the cube at its tip. For example,
            // loading 45 gives a 225-pixel bar with the cube at x 925.
            if (!Loaded)
            {
                spriteBatch.Begin(SpriteSortMode.FrontToBack, null, null, null, null, null, BaseGame.spriteScale);
                float lineLength = 500;
                aTexture.Draw(lines, 700, 500, (int)(lineLength * (loading / 100f)), lines.Height);
                aTexture.Draw(box, (int)(700 + (lineLength * (loading / 100f))), 550, Color.White, DrateDex.OriginStates.Middle, 1.0f, 1.0f, 1.0f);
                spriteBatch.End();
                return;
            }
            #region Declarations
            float timeDelta = (float)gameTime.ElapsedGameTime.TotalSeconds;
            bool playerInPortal = player.CurrentState == States.EnteringPortal;
            bool objectsInPortal = objectsManager.ObjectsInPortal;
            bool enemiesInPortal = enemiesManager.EnemiesInPortal;
            bool playerBulletsInPortal = player.BulletsInPortal;
            bool enemyBulletsInPortal = enemiesManager.BulletsInPortal;
            #endregion

            #region Drawing in portal
            // Main pass, sorted FrontToBack by layer depth. A player inside a portal is skipped
            // here and drawn in the clipped pass instead.
            spriteBatch.Begin(SpriteSortMode.FrontToBack, null, null, null, null, null, BaseGame.spriteScale);
            #region Drawing from lower layers
            if (playerInPortal == false)
                player.Draw(timeDelta);
            levelManager.Draw();

            magnetManager.Draw();
            //Drawing Managers
            objectsManager.Draw(playerInPortal, objectsInPortal);
            doorsManager.Draw();
            end.Draw();
            enemiesManager.Draw();
            planeManager.Draw();
            portalsManager.Draw(portalsLayer);
            if (BossLevel && bigBoss != null)
                bigBoss.Draw();
            boss.Draw();
            player.DrawInfo();
            sign.Draw();
            #endregion
            spriteBatch.End();
            #endregion
            #region Drawing stencil
            // The stencil passes run only when the player, objects, enemies or either side's
            // bullets are in a portal. They read Portals[0] and Portals[1], so the level must have
            // at least two portals.
            if (playerInPortal || objectsInPortal || enemiesInPortal || playerBulletsInPortal || enemyBulletsInPortal)
            {
                spriteBatch.Begin(SpriteSortMode.Immediate, null, null, portalStencilState, null, alphaeffect, BaseGame.spriteScale);
                Portal firstPortal = portalsManager.Portals[0];
                Vector2 portalPosition = firstPortal.position;
                Portal secondPortal = portalsManager.Portals[1];
                Rectangle stencilRectangle = new Rectangle();
                // Each portal's mask rectangle opens on the side it faces. For example, a first
                // portal at (800, 500) facing Left gives (500, 200, 300, 600). The second portal's
                // Left case is 500 high and starts 250 above it.
                if (firstPortal.PortalDirection == PortalDirection.Left)
                    stencilRectangle = new Rectangle((int)portalPosition.X - 300, (int)portalPosition.Y - 300, 300, 600);
                else if (firstPortal.PortalDirection == PortalDirection.Right)
                    stencilRectangle = new Rectangle((int)portalPosition.X, (int)portalPosition.Y - 300, 250, 600);
                else if (firstPortal.PortalDirection == PortalDirection.Up)
                    stencilRectangle = new Rectangle((int)portalPosition.X - 200, (int)portalPosition.Y - 400, 400, 400);
                else if (firstPortal.PortalDirection == PortalDirection.Down)
                    stencilRectangle = new Rectangle((int)portalPosition.X - 200, (int)portalPosition.Y , 400, 400);
                // A zero-alpha colour leaves the scene's colours unchanged under the default alpha
                // blend. The always-pass alpha test still lets the pixels write 1 into the stencil
                // buffer.
                spriteBatch.Draw(stencilTex, stencilRectangle, new Color(1, 1, 1, 0));
                portalPosition = secondPortal.position;
                if (secondPortal.PortalDirection == PortalDirection.Left)
                    stencilRectangle = new Rectangle((int)portalPosition.X - 300, (int)portalPosition.Y - 250, 300, 500);
                else if (secondPortal.PortalDirection == PortalDirection.Right)
                    stencilRectangle = new Rectangle((int)portalPosition.X, (int)portalPosition.Y - 300, 250, 600);
                else if (secondPortal.PortalDirection == PortalDirection.Up)
                    stencilRectangle = new Rectangle((int)portalPosition.X - 200, (int)portalPosition.Y - 400, 400, 400);
                else if (secondPortal.PortalDirection == PortalDirection.Down)
                    stencilRectangle = new Rectangle((int)portalPosition.X - 200, (int)portalPosition.Y , 400, 400);
                spriteBatch.Draw(stencilTex, stencilRectangle, new Color(1, 1, 1, 0));
                spriteBatch.End();
            #endregion
                #region Drawing in portal
                // Portal contents are drawn in Immediate mode, in call order, and the Equal test
                // keeps only the pixels inside the masked rectangles.
                spriteBatch.Begin(SpriteSortMode.Immediate, null, null, objectsStencilState, null, alphaeffect, BaseGame.spriteScale);

                #region Drawing from lower layers
                if (playerInPortal)
                {
                    player.DrawInPortal2();
                    player.DrawInPortal1();
                }
                if (playerBulletsInPortal)
                {
                    player.DrawBulletsInPortal();
                }
                if (enemyBulletsInPortal)
                {
                    enemiesManager.DrawPortalBullets();
                    ADebug.AddString("Draw");
                }
                enemiesManager.DrawPortalicEnemies();
                objectsManager.DrawObjectsInPortal();
                objectsManager.DrawPortalicObjects();
                if (playerInPortal)
                    objectsManager.DrawObjectsWithPlayer(0);
                #endregion
                spriteBatch.End();
                // Restores the state saved in LoadGame so later drawing is not stencil-tested.
                GraphicsDevice.DepthStencilState = oldState;
            }
            #endregion
            #region Drawing info out of our render area and sprite bath effect
            // Drawn without spriteScale, so the fade covers the whole back buffer and not just the
            // scaled render area.
            spriteBatch.Begin();
            fade.draw();
            spriteBatch.End();
            // While paused, the fade colour's alpha is set to 125 after this frame's fade is
            // drawn, so it takes effect from the next frame.
            if (pauseMenu.Paused)
                fade.color.A = 125;
            #endregion

            base.Draw(gameTime);
        }

        #region Saving the data
        /// <summary>
        /// Callback for the container opened on an already connected device. It writes the level,
        /// then every option, then every achievement flag, one value per line, and records the
        /// level as BaseGame.achievedLevel.
        /// </summary>
        private void SaveDataToConnectedDevice(IAsyncResult async2)
        {
            // End the asynchronous operation.
            using (StorageContainer container = BaseGame.device.EndOpenContainer(async2))
            {
                // Opening and truncating to zero length first makes sure that shorter data does
                // not leave old lines at the end of the file.
                using (Stream stream = container.OpenFile("data.BAC", FileMode.OpenOrCreate))
                    stream.SetLength(0);
                using (StreamWriter writer = new StreamWriter(container.OpenFile("data.BAC", FileMode.OpenOrCreate)))
                {

                    // currentLevel is read on the callback's thread, so it holds whatever level is
                    // current when the container opens.
                    writer.WriteLine(currentLevel);
                    BaseGame.achievedLevel = currentLevel;
                    for (int i = 0; i < BaseGame.options.Length; i++)
                        writer.WriteLine(BaseGame.options[i]);
                    for (int i = 0; i < Achievements.gotAchievements.Length; i++)
                        writer.WriteLine(Achievements.gotAchievements[i]);
                }
                container.Dispose();
            }
        }

        /// <summary>
        /// Callback used after the device selector. It writes the same line layout as
        /// SaveDataToConnectedDevice.
        /// </summary>
        private void SaveDataToSelectedDevice(IAsyncResult async2)
        {
            // End the asynchronous operation.
            using (StorageContainer container = BaseGame.device.EndOpenContainer(async2))
            {
                using (Stream stream = container.OpenFile("data.BAC", FileMode.OpenOrCreate))
                    stream.SetLength(0);
                using (StreamWriter writer = new StreamWriter(container.OpenFile("data.BAC", FileMode.OpenOrCreate)))
                {

                    writer.WriteLine(currentLevel );
                    BaseGame.achievedLevel = currentLevel;
                    for (int i = 0; i < BaseGame.options.Length; i++)
                        writer.WriteLine(BaseGame.options[i]);
                    for (int i = 0; i < Achievements.gotAchievements.Length; i++)
                        writer.WriteLine(Achievements.gotAchievements[i]);
                }
                container.Dispose();
            }
        }
                #endregion
    }
}
