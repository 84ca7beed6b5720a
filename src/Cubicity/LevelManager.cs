/*
 * Builds each numbered level into a shared physics world and draws the fixed parts of the scene:
 * the floor, the background and the three borders. BuildLevel first empties every manager and
 * unloads the previous level's content, then recreates the floor body. It reloads the border
 * textures and bodies only when the current world differs from the last one loaded. It then places
 * cubes, obstacles, portals, magnets, doors, enemies or a boss through a chain of per-level
 * blocks. After each build, Update and Draw forward to the LevelBuilder created by that build, so
 * they act on whatever the last BuildLevel left in place.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision;
using FarseerPhysics.Factories;
using FarseerPhysics.Common;
using FarseerPhysics.Common.PolygonManipulation;
using FarseerPhysics.Common.Decomposition;
using DrateDex;

//This class handles the loading of the different levels, as well as the drawing of the floor and the borders
namespace Cubicity
{
    /// <summary>
    /// Extends ITexture, whose base constructor takes the sprite batch and whose spriteBatch,
    /// content, layer, position, origin, Load and Draw members are used here. This class itself
    /// draws the floor; the background, borders and LevelBuilder obstacles are drawn in Draw after
    /// it.
    /// </summary>
    class LevelManager : ITexture
    {
        /// <summary>
        /// Static handle set by the constructor, so it refers to the most recently constructed
        /// LevelManager.
        /// </summary>
        public static LevelManager Me;
        /// <summary>
        /// A content manager of this class's own, rooted at "Content", so a level's assets can be
        /// released together by DestroyLevel without touching other managers' content.
        /// </summary>
        ContentManager levelsContentManager;
        Body levelBody;
        /// <summary>
        /// Exposes the floor body; it is replaced on every BuildLevel, so callers holding an older
        /// reference get a body already removed from the world.
        /// </summary>
        public Body LevelBody { get { return levelBody; } }
        /// <summary>
        /// Border and background textures are loaded through atexture and kept across builds until
        /// the world number changes.
        /// </summary>
        Texture2D leftBorder, rightBorder, topBorder;
        List<AABB> obstaclesAABB = new List<AABB>(4);
        Game game;
        ATexture atexture;
        /// <summary>
        /// Border bodies survive level rebuilds within one world; the RightBorderBody,
        /// LeftBorderBody and TopBorderBody properties below expose them, and they stay null until
        /// the first world load.
        /// </summary>
        Body leftborderBody, rightBorderBody, topBorderBody;
        Texture2D background;
        LevelBuilder levelBuilder;
        public Body RightBorderBody { get { return rightBorderBody; } }
        public Body LeftBorderBody { get { return leftborderBody; } }
        public Body TopBorderBody { get { return topBorderBody; } }
        /// <summary>
        /// Last world whose border textures and bodies were built; it starts at 0, so the first
        /// build in any nonzero world always loads borders.
        /// </summary>
        int loadedWorld;
        /// <summary>
        /// Level number of the previous BuildLevel call, compared against the new level to tell
        /// player.Reset whether this is a fresh level or a replay; it starts at 0.
        /// </summary>
        int pastLevel;
        /// <summary>
        /// Wires the shared sprite batch, game and texture helper, creates an empty LevelBuilder so
        /// Clear has something to clear on the first build, and sets up the dedicated content
        /// manager.
        /// </summary>
        public LevelManager(SpriteBatch spriteBatch,Game game,ATexture atexture) : base (spriteBatch)
        {
            Me = this;
            this.spriteBatch = spriteBatch;
            this.game = game;
            this.atexture = atexture;
            levelBuilder = new LevelBuilder();
            // A ContentManager needs the game's service provider to find the graphics device;
            // "Content" is the root folder asset names are resolved against.
            levelsContentManager = new ContentManager(game.Services, "Content");
            // Hands the dedicated manager to the inherited content field; BuildLevel also passes
            // content on to the enemies manager and to the boss.
            content = levelsContentManager;
            // Draw depth used by the inherited drawing code for the floor; Draw passes 0f for the
            // background and .231 to .233 for the three borders.
            layer = 0.29f;
        }
        /// <summary>
        /// ContentManager.Unload disposes every asset loaded through levelsContentManager, so
        /// nothing loaded through it may be drawn after this until it is loaded again.
        /// </summary>
        private void DestroyLevel()
        {
            levelsContentManager.Unload();
        }
        private void Clear(World world)
        {
            // levelBody is null only before the first build, so this guard lets the first call
            // proceed.
            if (levelBody != null)
                world.RemoveBody(levelBody);
            levelBuilder.Clear();
        }
        /// <summary>
        /// Tears the previous level down, rebuilds the floor and, when the world changed, the
        /// borders, then adds the objects for currentLevel. It advances load by 50 in total (5 + 10
        /// + 10 + 25), and may replace bigBoss through ref, so the caller's reference changes when
        /// level 60 is built.
        /// </summary>
        public void BuildLevel(int currentLevel, World world, ObjectsManager objectsManager, End end, PlaneManager planeManager, DoorManager doorManager, PortalsManager portalsManager, MagnetManager magnetManager, Player player, EnemiesManager enemiesManager, ref BigBoss bigBoss, ref int load)
        {
            // Teardown comes before any creation, so nothing from the previous level is left
            // behind when the new layout is added.
            Clear(world);
            objectsManager.Clear();
            planeManager.Clear();
            doorManager.Clear(world);
            portalsManager.Clear();
            magnetManager.Clear();
            // Unload runs after the managers are cleared, so their objects are released before the
            // assets they used are disposed.
            DestroyLevel();
            enemiesManager.Clear();
            // The boss exists only after level 60 has been built; for every other level bigBoss is
            // whatever the caller passed in, possibly null.
            if (bigBoss != null)
                bigBoss.Destroy();
            // In Farseer, RemoveBody only queues the removal; a zero-length step lets the world
            // apply the queued removals before new bodies are created, without advancing the
            // simulation.
            world.Step(0);
            // Forces a collection after the previous level's bodies and assets have been dropped,
            // so the cost is paid during loading rather than during play.
            GC.Collect();
            // The floor texture is requested again on every build because DestroyLevel has just
            // unloaded the level content manager.
            Load("Textures\\Levels\\levelFixed\\floor");
            // Floor body 192 by 2 simulation units with density 1, made static below so it never
            // moves under collisions.
            levelBody = BodyFactory.CreateRectangle(world, 192, 2, 1);
            levelBody.BodyType = BodyType.Static;
            // Drawing position of the floor in pixels; level 60 overrides it to y 1000 further
            // down.
            position = new Vector2(0, 880);
            // The body centre is given in pixels (x 960, y 1002) and converted to simulation
            // units.
            levelBody.Position = ConvertUnits.ToSimUnits(new Vector2(960, 1002));
            origin = Vector2.Zero;
            // First progress step of 5 toward the 50 that one build adds to load.
            load += 5;
            // Borders depend only on the world, so moving between levels of the same world reuses
            // the textures and bodies already in place.
            if(loadedWorld!=GameState.Me.CurrentWorld)
            {
                // Asset names are built by appending the world number, so world 2 loads "right 2",
                // "left 2", "top 2" and "BG 2".
                rightBorder = atexture.Load("Textures\\levels\\levelfixed\\right " + GameState.Me.CurrentWorld);
                leftBorder = atexture.Load("Textures\\levels\\levelfixed\\left " + GameState.Me.CurrentWorld);
                topBorder = atexture.Load("Textures\\levels\\levelfixed\\top " + GameState.Me.CurrentWorld);
                background = atexture.Load("Textures\\levels\\BG " + GameState.Me.CurrentWorld);
                loadedWorld = GameState.Me.CurrentWorld;
                // World 1 gets side borders shaped from their textures' outlines; every other
                // world gets plain rectangles.
                if (loadedWorld == 1)
                {
                    Vector2 borderOrigin;
                    AABB borderAabb;
                    // Each side border gets a compound polygon traced from its texture; the
                    // position set right after replaces the one BuildConcaveBodyFromTexture
                    // assigned.
                    leftborderBody = BuildConcaveBodyFromTexture(leftBorder, world, out borderOrigin, out borderAabb);
                    leftborderBody.Position = ConvertUnits.ToSimUnits(new Vector2(30, 540));
                    rightBorderBody = BuildConcaveBodyFromTexture(rightBorder, world, out borderOrigin, out borderAabb);
                    rightBorderBody.Position = ConvertUnits.ToSimUnits(new Vector2(1890, 540));
                    // The top border is a 20 by 0.9 rectangle centred at pixel (960, 40); the
                    // other worlds use a thinner 0.65 one at y 20.
                    topBorderBody = BodyFactory.CreateRectangle(world, 20,0.9f, 1);
                    topBorderBody.Position = ConvertUnits.ToSimUnits(new Vector2(960, 40));
                }
                else
                {
                    // Removes the previous world's border bodies before creating new ones; the
                    // null check covers the first build, when none exist yet.
                    if (leftborderBody != null)
                    {
                        world.RemoveBody(leftborderBody);
                        world.RemoveBody(rightBorderBody);
                        world.RemoveBody(topBorderBody);
                    }
                    // Side borders here are 0.8 by 10 rectangles, centred at pixel x 40 and 1880
                    // and y 540.
                    leftborderBody = BodyFactory.CreateRectangle(world, 0.8f, 10, 1);
                    leftborderBody.Position = ConvertUnits.ToSimUnits(new Vector2(40, 540));
                    rightBorderBody = BodyFactory.CreateRectangle(world, 0.8f, 10, 1);
                    rightBorderBody.Position = ConvertUnits.ToSimUnits(new Vector2(1880, 540));
                    topBorderBody= BodyFactory.CreateRectangle(world, 20,0.65f, 1);
                    topBorderBody.Position = ConvertUnits.ToSimUnits(new Vector2(960, 20));
                    // All three rectangles are made static so they stay fixed when objects hit
                    // them.
                    leftborderBody.BodyType = BodyType.Static;
                    rightBorderBody.BodyType = BodyType.Static;
                    topBorderBody.BodyType = BodyType.Static;
                }
                // The chained assignment tags all three border bodies with the same "Border"
                // string; the tag is set only when the borders are rebuilt, which is the only time
                // they are new bodies.
                rightBorderBody.UserData= leftborderBody.UserData=topBorderBody.UserData="Border";
            }
            // Enemies are loaded only for worlds flagged by GameState, and before the level
            // blocks, since several of those blocks then add machine guns and rocket shooters to
            // enemiesManager.
            if (GameState.Me.enemiesLevel)
                enemiesManager.Load(atexture, world, spriteBatch, content, player,portalsManager.Portals,objectsManager);
            // Second progress step: load has now grown by 15 during this call.
            load += 10;
            // A fresh builder per level means the Obstacles list indexed below starts empty, so
            // indices count only obstacles added by the current level's block.
            levelBuilder = new LevelBuilder();
            // Content has to be loaded before the Add calls below use the builder.
            levelBuilder.LoadContent(world, atexture);
            load += 10;
            // The level blocks are independent ifs; at most one matches, and a number with no
            // block gets only the floor, the borders and whatever enemies were loaded.
            if (currentLevel == 1)
            {
                // end.position is set directly in pixel coordinates for each level; the end cube
                // positions are likewise in pixels.
                end.position = new Vector2(1500, 752);
                objectsManager.AddEndCube(new Vector2(150, 500));
            }
            if (currentLevel == 2)
            {
                end.position = new Vector2(1500, 660);
                objectsManager.AddEndCube(new Vector2(150, 500));
                objectsManager.AddCube(new Vector2(250, 500));
            }
            if (currentLevel == 3)
            {
                end.position = new Vector2(1305, 752);
                objectsManager.AddEndCube(new Vector2(150, 400));
                levelBuilder.AddObstacle(600, 1200, 2000);
                levelBuilder.AddObstacle(500, 0, 500);
                levelBuilder.AddObstacleVertically(1500, 660, 800);
                levelBuilder.AddSlope(500, 550, 1100, 1);
            }
            if (currentLevel == 4)
            {
                end.position = new Vector2(1250, 752);
                objectsManager.AddEndCube(new Vector2(150, 200));
                objectsManager.AddStick(new Vector2(1400, 250));
                levelBuilder.AddObstacle(600, 1200, 2000);
                levelBuilder.AddObstacle(500, 0, 300);
                levelBuilder.AddObstacle(850, 1000, 1100);
                levelBuilder.AddObstacle(850, 700, 750);
                levelBuilder.AddObstacleVertically(1440, 660, 800);
                levelBuilder.AddSlope(500, 400, 750, .75f);
            }
            if (currentLevel == 5)
            {
                end.position = new Vector2(1650, 752);
                objectsManager.AddEndCube(new Vector2(150, 500));
                levelBuilder.AddResettingObstacle(310, 800, 800, 1100);
                planeManager.AddPlane(new Vector2(1400, 500));
            }
            if (currentLevel == 6)
            {
                end.position = new Vector2(1650, 752);
                objectsManager.AddEndCube(new Vector2(150, 500));
                planeManager.AddPlane(new Vector2(1400, 500));
                objectsManager.AddCube(new Vector2(600, 450), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(600, 500), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(600, 550), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(800, 450));
                objectsManager.AddCube(new Vector2(800, 449));
                objectsManager.AddCube(new Vector2(800, 549));
                levelBuilder.AddResettingObstacle(310, 950, 350, 520);
                levelBuilder.AddObstacleVertically(1100, 0, 400);
                levelBuilder.AddObstacleVertically(1500, 550, 840);
            }
            if (currentLevel == 7)
            {
                objectsManager.AddCube(new Vector2(175, 450), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(175, 550), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(175, 650), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(450, 750), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(450, 650), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(450, 550), GameObject.TexturesTypes.Usual);
                objectsManager.AddEndCube(new Vector2(850, 550));
                // Each door takes two positions and the world; level 7 places two of them.
                doorManager.AddDoor(new Vector2(700, 430),new Vector2(200,890), world);
                doorManager.AddDoor(new Vector2(1300, 600), new Vector2(1000, 890), world);
                end.position = new Vector2(1500, 752);
            }
            if (currentLevel == 8)
            {
                end.position = new Vector2(1650, 752);
                objectsManager.AddEndCube(new Vector2(150, 300));
                objectsManager.AddCube(new Vector2(1350, 150), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(1350, 200), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(1350, 250), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(1250, 300), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(1250, 150), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(1250, 250), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(1150, 350), GameObject.TexturesTypes.Usual);
                levelBuilder.AddResettingObstacle(310, 800, 800, 1100);
            }
            if (currentLevel == 9)
            {
                end.position = new Vector2(1650, 752);
                objectsManager.AddEndCube(new Vector2(1300, 300));
                objectsManager.AddCube(new Vector2(200, 150), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(200, 200), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(200, 250), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(200, 300), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(200, 150), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(200, 250), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(200, 350), GameObject.TexturesTypes.Usual);
                levelBuilder.AddResettingObstacle(310, 800, 800, 1100);
                levelBuilder.AddObstacleVertically(1450, -25, 120);
            }
            if (currentLevel == 10)
            {
                objectsManager.AddCube(new Vector2(300, 549), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(400, 300), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(200, 300), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(300, 300), GameObject.TexturesTypes.Usual);
                objectsManager.AddTriangle(new Vector2(1700, 740));
                objectsManager.AddEndCubeWood(new Vector2(600, 750));
                end.position = new Vector2(800, 752);
                levelBuilder.AddObstacle(650, 1200, 2000);
            }
            if (currentLevel == 11)
            {
                objectsManager.AddCube(new Vector2(140, 300), GameObject.TexturesTypes.Usual, .1f, 1);
                objectsManager.AddCube(new Vector2(140, 400), GameObject.TexturesTypes.Usual, .1f, 1);
                objectsManager.AddEndCube(new Vector2(1100, 200), 1);
                objectsManager.AddForceCube(new Vector2(550,500),445,8);
                levelBuilder.AddObstacle(650, 740, 1080);
                levelBuilder.AddObstacleVertically(475, 700, 1100);
                levelBuilder.AddObstacleVertically(1475, 700, 1100);
                end.position = new Vector2(850, 752);
            }
            if (currentLevel == 12)
            {
                // Weapon levels (12, 24 and 48) add a weapon object with indices 0, 1 and 2, and
                // put end at (-200, 0), to the left of the screen's left edge.
                objectsManager.AddWeaponObject(new Vector2(1000, 400), 0);
                end.position = new Vector2(-200, 0);
            }
            if (currentLevel == 13)
            {
                portalsManager.ActivatePortalOne(new Vector2(1840, 250), PortalDirection.Left,0);
                objectsManager.AddEndCube(new Vector2(1400, 600));
                levelBuilder.AddObstacleVertically(600, 0, 1000);
                end.position = new Vector2(1500, 752);
            }
            if (currentLevel == 14)
            {
                objectsManager.AddEndCube(new Vector2(850, 600));
                objectsManager.AddCube(new Vector2(1750, 600), GameObject.TexturesTypes.Usual);
                levelBuilder.AddObstacleVertically(500, 0, 1100);
                levelBuilder.AddObstacleVertically(730, 0, 1100);
                // Obstacles[1] is the second vertical obstacle added just above, at x 730;
                // swapping the two Add calls would attach the portal to the other obstacle.
                portalsManager.ActivatePortalOne(new Vector2(758,300), PortalDirection.Right,0,levelBuilder.Obstacles[1].Body);
                end.position = new Vector2(1500, 752);
                doorManager.AddDoor(new Vector2(1100, 200), new Vector2(225, 890), world);
            }
            if (currentLevel == 15)
            {
                // Some levels move the player to a start point at y 0 before player.Reset is
                // called at the end of the method.
                player.Position = new Vector2(200, 0);
                objectsManager.AddEndCube(new Vector2(300, 500));
                objectsManager.AddCube(new Vector2(400, 500), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(1700, 500), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(1700, 500), GameObject.TexturesTypes.Usual);
                magnetManager.AddMagnetWithOpener(Direction.Right, new Vector2(140, 370),new Vector2(1470,460));
                end.position = new Vector2(230, 300);
                levelBuilder.AddObstacleVertically(1200,0,500);
                // Obstacles[0] is the vertical obstacle added on the line above; the AddObstacle
                // call after it does not change that index.
                portalsManager.ActivatePortalOne(new Vector2(1840, 250), PortalDirection.Left, 1,levelBuilder.Obstacles[0].Body);
                levelBuilder.AddObstacle(500, 1350, 1500);
            }
            if (currentLevel == 16)
            {
                objectsManager.AddEndCubeWood(new Vector2(600, 50));
                end.position = new Vector2(1400, 755);
                // Here the portal is attached to the floor body created earlier in this call, so
                // it must not be moved above the floor creation.
                portalsManager.ActivatePortalOne(new Vector2(300, 903), PortalDirection.Up, 0, levelBody);
            }
            if (currentLevel == 17)
            {
                magnetManager.AddMagnet(Direction.Right, new Vector2(140, 800));
                portalsManager.ActivatePortalOne(new Vector2(350, 50), PortalDirection.Down, 1);
                objectsManager.AddCube(new Vector2(1650, 150),GameObject.TexturesTypes.Wood);
                objectsManager.AddCube(new Vector2(1650, 200), GameObject.TexturesTypes.Wood);
                objectsManager.AddCube(new Vector2(1650, 280), GameObject.TexturesTypes.Wood);
                levelBuilder.AddObstacle(500, 1400, 1900);
                objectsManager.AddEndCube(new Vector2(1550, 260));
                end.position = new Vector2(870, 752);
            }
            if (currentLevel == 18)
            {
                portalsManager.ActivatePortalOne(new Vector2(300, 903), PortalDirection.Up, 0, levelBody);
                objectsManager.AddEndCubeWood(new Vector2(1400, 250));
                levelBuilder.AddObstacleVertically(840, 0, 325);
                levelBuilder.AddObstacleVertically(960, 800, 1100);
                levelBuilder.AddObstacleVertically(1200, 800, 1100);
                levelBuilder.AddObstacle(200, 1330, 1430);
                levelBuilder.AddObstacle(390, 1330, 1430);
                objectsManager.AddCube(new Vector2(450, 500), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(450, 600), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(450, 700), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(550, 600), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(550, 700), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(550, 500), GameObject.TexturesTypes.Usual);
                end.position = new Vector2(1000, 752);
            }
            if (currentLevel == 19)
            {
                objectsManager.AddEndCube(new Vector2(1500, 200));
                levelBuilder.AddObstacle(530, 1200, 1700);
                levelBuilder.AddObstacleVertically(1200, -50, 500);
                portalsManager.ActivatePortalOne(new Vector2(1600, 50), PortalDirection.Down, 0, levelBody);
                end.position = new Vector2(200, 750);
            }
            if (currentLevel == 20)
            {
                objectsManager.AddEndCube(new Vector2(200, 100));
                objectsManager.AddStick(new Vector2(1000, 700));
                levelBuilder.AddObstacleVertically(1525, 680, 950);
                levelBuilder.AddObstacle(590, 500, 800);
                end.position = new Vector2(600, 642);
                levelBuilder.AddObstacleVertically(530, 660, 950);
                levelBuilder.AddObstacleVertically(820, 660, 950);
                levelBuilder.AddReflectingObstacle(815, 915, 100, 1850);
                // Obstacles[0] refers to the first entry of this builder's Obstacles list, so the
                // order of the Add calls in this block decides which body the portal is attached
                // to.
                portalsManager.ActivatePortalOne(new Vector2(685, 610), PortalDirection.Down, 1, levelBuilder.Obstacles[0].Body);
            }
            if (currentLevel == 21)
            {
                player.Position = new Vector2(400, 0);
                objectsManager.AddEndCube(new Vector2(900, 500));
                objectsManager.AddForceCube(new Vector2(900, 400), 450, 20);
                levelBuilder.AddReflectingObstacle(825, 925, 100, 1850);
                levelBuilder.AddReflectingObstacle(100, 800, 100, 200);
                levelBuilder.AddReflectingObstacle(100, 800, 1750, 1850);
                levelBuilder.AddObstacle(590, 500, 800);
                end.position = new Vector2(600, 650);
                levelBuilder.AddObstacleVertically(530, 660, 950);
                levelBuilder.AddObstacleVertically(815, 660, 950);
                portalsManager.ActivatePortalOne(new Vector2(685, 610), PortalDirection.Down, 1, levelBuilder.Obstacles[0].Body);
            }
            if (currentLevel == 22)
            {
                player.Position = new Vector2(400, 0);
                objectsManager.AddEndCubeWood(new Vector2(800, 500));
                objectsManager.AddCube(new Vector2(600, 500));
                objectsManager.AddForceCube(new Vector2(900, 400), 300, 15);
                levelBuilder.AddReflectingObstacle(825, 925, 100, 1450);
                levelBuilder.AddReflectingObstacle(100, 800, 100, 200);
                levelBuilder.AddReflectingObstacle(100, 800, 1750, 1850);
                levelBuilder.AddObstacle(590, 520, 800);
                end.position = new Vector2(600, 650);
                levelBuilder.AddObstacleVertically(530, 660, 950);
                levelBuilder.AddObstacleVertically(815, 660, 950);
                portalsManager.ActivatePortalOne(new Vector2(685, 610), PortalDirection.Down, 1, levelBuilder.Obstacles[0].Body);
            }
            if (currentLevel == 23)
            {
                // The logo collectible is added only while achievement 10 has not been earned, so
                // the level is otherwise unchanged once it has been.
                if (!Achievements.gotAchievements[10])
                    objectsManager.AddCollectible(new Vector2(1860, 35), Collectible.CollectibleType.Logo);
                end.position = new Vector2(140, 752);
                portalsManager.ActivatePortalOne(new Vector2(1650, 903), PortalDirection.Up, 1);
                objectsManager.AddForceCube(new Vector2(300, 400), 420, 12);
                objectsManager.AddEndCube(new Vector2(1420, 200));
                levelBuilder.AddObstacleVertically(480, 825, 1000);
                levelBuilder.AddReflectingObstacle(220, 840, 1200, 1410);
                levelBuilder.AddReflectingObstacle(435, 615, 100, 500);
            }
            if (currentLevel == 24)
            {
                objectsManager.AddWeaponObject(new Vector2(1000, 400), 1);
                end.position = new Vector2(-200, 0);
            }
            if (currentLevel == 25)
            {
                objectsManager.AddCube(new Vector2(550, 450), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(550, 500), GameObject.TexturesTypes.Usual);
                objectsManager.AddEndCube(new Vector2(550, 550));
                end.position = new Vector2(1500, 750);
                magnetManager.AddMagnetWithOpener(Direction.Left, new Vector2(1780, 820), new Vector2(1500, 680));
                levelBuilder.AddObstacle(720, 1050, 1900);
            }
            if (currentLevel == 26)
            {
                objectsManager.AddCube(new Vector2(550, 450), GameObject.TexturesTypes.Usual);
                objectsManager.AddEndCube(new Vector2(550, 550));
                end.position = new Vector2(1470, 650);
                magnetManager.AddMagnetWithOpener(Direction.Left, new Vector2(1780, 780), new Vector2(1500, 580));
                levelBuilder.AddObstacle(620, 1050, 1900);
                objectsManager.AddCube(new Vector2(400, 200), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(700, 700), GameObject.TexturesTypes.Usual);
            }
            if (currentLevel == 27)
            {
                end.position = new Vector2(1400, 610);
                objectsManager.AddCube(new Vector2(450, 500), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(550, 550), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(250, 550), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(550, 350), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(850, 550), GameObject.TexturesTypes.Usual);
                levelBuilder.AddObstacle(570, 1050, 1900);
                objectsManager.AddEndCube(new Vector2(500, 450));
                magnetManager.AddMagnetWithOpener(Direction.Left, new Vector2(1780, 820), new Vector2(1500, 530));
            }
            if (currentLevel == 28)
            {
                end.position = new Vector2(940, 550);
                objectsManager.AddCube(new Vector2(250, 300), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(150, 350), GameObject.TexturesTypes.Usual);
                objectsManager.AddEndCube(new Vector2(50, 250));
                levelBuilder.AddObstacle(630, 520, 820);
                levelBuilder.AddObstacle(630, 1130, 1480);
            }
            if (currentLevel == 29)
            {
                objectsManager.AddCube(new Vector2(100, 350), GameObject.TexturesTypes.Wood);
                objectsManager.AddCube(new Vector2(1600, 350), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(1400, 350), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(1400, 150), GameObject.TexturesTypes.Usual);
                objectsManager.AddEndCube(new Vector2(1500, 450));
                end.position = new Vector2(800, 600);
                magnetManager.AddMagnet(Direction.Left, new Vector2(1780, 820));
                levelBuilder.AddObstacle(600, 0, 400);
                levelBuilder.AddObstacle(500, 1300, 2000);
            }
            if (currentLevel == 30)
            {
                objectsManager.AddForceCube(new Vector2(500, 350), 300, 22.5f);
                objectsManager.AddEndCube(new Vector2(100, 450));
                levelBuilder.AddObstacleVertically(1650, 0, 250);
                end.position = new Vector2(1695, 45);
            }
            if (currentLevel == 31)
            {
                objectsManager.AddCube(new Vector2(1600, 350), GameObject.TexturesTypes.Usual);
                objectsManager.AddForceCube(new Vector2(500, 350), 250, 7.5f);
                objectsManager.AddEndCube(new Vector2(100, 450));
                end.position = new Vector2(1690, 660);
                levelBuilder.AddObstacle(600, 1300, 2000);
            }
            if (currentLevel == 32)
            {
                objectsManager.AddCube(new Vector2(1100, 500), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(1100, 500), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(1100, 500), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(1100, 500), GameObject.TexturesTypes.Usual);
                objectsManager.AddEndCube(new Vector2(500, 300));
                levelBuilder.AddObstacleVertically(900, 550, 1000);
                levelBuilder.AddObstacleVertically(1100, 550, 1000);
                end.position = new Vector2(700, 380);
            }
            if (currentLevel == 33)
            {
                objectsManager.AddCube(new Vector2(1100, 500), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(1100, 500), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(1100, 500), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(1100, 500), GameObject.TexturesTypes.Usual);
                objectsManager.AddEndCube(new Vector2(500, 300));
                levelBuilder.AddObstacleVertically(900, 500, 1000);
                end.position = new Vector2(940, 388);
            }
            if (currentLevel == 34)
            {
                end.position = new Vector2(1040, 530);
                objectsManager.AddCube(new Vector2(250, 300), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(550, 350), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(450, 350), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(650, 350), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(450, 450), GameObject.TexturesTypes.Usual);
                portalsManager.ActivatePortalOne(new Vector2(1840, 250), PortalDirection.Left, 1);
                objectsManager.AddEndCube(new Vector2(50, 250));
                levelBuilder.AddObstacle(700, 0, 250);
                levelBuilder.AddReflectingObstacle(275, 775, 850, 1050);
                levelBuilder.AddObstacle(480, 1000, 1200);
                magnetManager.AddMagnetWithOpener(Direction.Right, new Vector2(140, 820),new Vector2(200,660));
            }
            if (currentLevel == 35)
            {
                objectsManager.AddForceCube(new Vector2(500, 200), 200,7.5f);
                objectsManager.AddEndCube(new Vector2(500, 350));
                portalsManager.ActivatePortalOne(new Vector2(1840, 250), PortalDirection.Left, 1);
                end.position = new Vector2(1540, 320);
                levelBuilder.AddReflectingObstacle(825, 925, 100, 1800);
                levelBuilder.AddReflectingObstacle(100, 800, 100, 200);
                levelBuilder.AddReflectingObstacle(25, 125, 225, 1485);
                levelBuilder.AddReflectingObstacle(150, 600, 1375, 1475);
                levelBuilder.AddObstacleVertically(1500, 0, 600);
                levelBuilder.AddObstacle(500, 1500, 2000);
                player.Position = new Vector2(500, 0);
            }
            if (currentLevel == 36)
            {
                // Level 36 adds no objects here; it only moves end to (-150, 0), to the left of
                // the screen's left edge, and sets the player's start.
                end.position = new Vector2(-150, 0);
                player.Position = new Vector2(750, 0);
            }
            if (currentLevel == 37)
            {
                objectsManager.AddEndCube(new Vector2(1200, 300));
                enemiesManager.AddMachineGun(new Vector2(700, 825), Direction.Up);
                end.position = new Vector2(1500, 752);
            }
            if (currentLevel == 38)
            {
                objectsManager.AddEndCube(new Vector2(1200, 300));
                objectsManager.AddCube(new Vector2(500, 500), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(500, 500), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(500, 500), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(500, 400), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(500, 400), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(500, 400), GameObject.TexturesTypes.Usual);
                enemiesManager.AddMachineGun(new Vector2(1773, 600), Direction.Left);
                enemiesManager.AddMachineGun(new Vector2(143, 700), Direction.Right);
                end.position = new Vector2(950, 752);
                levelBuilder.AddObstacle(500, 600, 1200);
            }
            if (currentLevel == 39)
            {
                objectsManager.AddCube(new Vector2(300, 500), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(200, 500), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(500, 500), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(200, 400), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(200, 400), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(200, 400), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(500, 500), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(1270, 450), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(1270, 500), GameObject.TexturesTypes.Usual);
                objectsManager.AddEndCube(new Vector2(400, 300));
                objectsManager.AddCube(new Vector2(1400, 500), GameObject.TexturesTypes.Usual);
                levelBuilder.AddObstacle(465, 600, 1100);
                levelBuilder.AddObstacle(490, 1500, 2000);
                enemiesManager.AddMachineGun(new Vector2(1773, 570), Direction.Left);
                enemiesManager.AddMachineGun(new Vector2(1773, 670), Direction.Left);
                end.position = new Vector2(940, 752);
                levelBuilder.AddObstacleVertically(900, 800, 1100);
                levelBuilder.AddObstacleVertically(1135, 800, 1100);
            }
            if (currentLevel == 40)
            {
                enemiesManager.AddRocketShooter(new Vector2(1750, 360), Direction.Left);
                objectsManager.AddEndCube(new Vector2(1200, 300));
                objectsManager.AddCube(new Vector2(200, 500), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(200, 400), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(200, 400), GameObject.TexturesTypes.Usual);
                end.position = new Vector2(1300, 752);
                doorManager.AddDoor(new Vector2(600, 350), new Vector2(200, 890), world);
            }
            if (currentLevel == 41)
            {
                enemiesManager.AddRocketShooter(new Vector2(510, 700), Direction.Up);
                objectsManager.AddEndCube(new Vector2(1500, 300));
                objectsManager.AddCube(new Vector2(300, 300), GameObject.TexturesTypes.Usual);
                objectsManager.AddForceCube(new Vector2(300, 100), 250, 100);
                end.position = new Vector2(1000, 752);
                levelBuilder.AddObstacleVertically(1300, 700, 1100);
            }
            if (currentLevel == 42)
            {
                enemiesManager.AddRocketShooter(new Vector2(600, 790), Direction.Up);
                objectsManager.AddEndCube(new Vector2(1580, 300));
                objectsManager.AddStick(new Vector2(1000, 400));
                objectsManager.AddCube(new Vector2(800, 300), GameObject.TexturesTypes.Usual);
                objectsManager.AddForceCube(new Vector2(1300, 100), 250, 200);
                levelBuilder.AddObstacleVertically(1500, 500, 1100);
                end.position = new Vector2(1680, 752);
            }
            if (currentLevel == 43)
            {
                levelBuilder.AddObstacle(190, 1500, 1900);
                objectsManager.AddEndCube(new Vector2(1300, 300));
                end.position = new Vector2(1500,752);
                enemiesManager.AddRocketShooter(new Vector2(1635, 310), Direction.Left);
                enemiesManager.AddMachineGun(new Vector2(600, 825), Direction.Up);
                portalsManager.ActivatePortalOne(new Vector2(75, 330), PortalDirection.Right,0);
                levelBuilder.AddReflectingObstacle(270, 880, 1750, 1850);
                levelBuilder.AddReflectingObstacle(480, 960, 1405, 1505);
            }
            if (currentLevel == 44)
            {
                objectsManager.AddEndCube(new Vector2(1250, 300));
                objectsManager.AddCube(new Vector2(1250, 400), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(1250, 200), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(660, 400), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(750, 400), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(500, 400), GameObject.TexturesTypes.Usual);
                end.position = new Vector2(1550, 732);
                enemiesManager.AddRocketShooter(new Vector2(1750, 310),Direction.Left);
                enemiesManager.AddRocketShooter(new Vector2(1650, 550), Direction.Left);
                levelBuilder.AddObstacle(220, 1600, 1900);
                levelBuilder.AddObstacle(420, 1600, 1900);
                enemiesManager.AddMachineGun(new Vector2(650, 800), Direction.Up);
                portalsManager.ActivatePortalOne(new Vector2(75, 300), PortalDirection.Right,0);
                levelBuilder.AddObstacleVertically(1500, 700, 1500);
                levelBuilder.AddReflectingObstacle(500, 800, 1760, 1860);
                levelBuilder.AddReflectingObstacle(900, 1000, 600, 750);
            }
            if (currentLevel == 45)
            {
                objectsManager.AddEndCube(new Vector2(1250, 300));
                objectsManager.AddForceCube(new Vector2(1250, 500), 300, 30);
                levelBuilder.AddObstacle(200, 1600, 1900);
                enemiesManager.AddRocketShooter(new Vector2(1740, 310), Direction.Left);
                end.position = new Vector2(1580, 700);
                levelBuilder.AddObstacleVertically(1500, 700, 1500);
            }
            if (currentLevel == 46)
            {
                enemiesManager.AddMachineGun(new Vector2(820, 825), Direction.Up);
                end.position = new Vector2(1550, 752);
                levelBuilder.AddObstacleVertically(740, 800, 1000);
                levelBuilder.AddObstacleVertically(900, 800, 1000);
                levelBuilder.AddObstacleVertically(1450, 500, 1000);
                levelBuilder.AddResettingObstacle(300, 600, 890, 990);
                levelBuilder.AddResettingObstacle(300, 600, 710, 810);
                objectsManager.AddCube(new Vector2(300, 100));
                objectsManager.AddCube(new Vector2(300, 400));
                objectsManager.AddCube(new Vector2(300, 400));
                objectsManager.AddCube(new Vector2(300, 400));
                objectsManager.AddForceCube(new Vector2(300, 500));
                objectsManager.AddEndCube(new Vector2(300, 600));
            }
            if (currentLevel == 47)
            {
                objectsManager.AddEndCubeWood(new Vector2(1550, 300));
                objectsManager.AddCube(new Vector2(1250, 500));
                enemiesManager.AddRocketShooter(new Vector2(800, 800), Direction.Up);
                portalsManager.ActivatePortalOne(new Vector2(300, 905), PortalDirection.Up, 1);
                levelBuilder.AddObstacleVertically(650, 800, 1000);
                levelBuilder.AddObstacleVertically(950, 800, 1000);
                levelBuilder.AddObstacleVertically(1400, 500, 1000);
                end.position = new Vector2(1590, 752);
            }
            if (currentLevel == 48)
            {
                objectsManager.AddWeaponObject(new Vector2(1000, 200), 2);
                // Same pattern as level 23: the scientist collectible appears only until
                // achievement 16 has been earned.
                if (!Achievements.gotAchievements[16])
                    objectsManager.AddCollectible(new Vector2(1800, 950), Collectible.CollectibleType.Scientist);
                end.position = new Vector2(-200, 0);
            }
            if (currentLevel == 49)
            {
                objectsManager.AddEndCube(new Vector2(1700,800));
                objectsManager.AddCube(new Vector2(950, 300), GameObject.TexturesTypes.Usual);
                end.position = new Vector2(1500, 520);
                levelBuilder.AddObstacle(700, 1150, 2000);
            }
            if (currentLevel == 50)
            {
                objectsManager.AddEndCube(new Vector2(1700, 800));
                objectsManager.AddCube(new Vector2(200, 800), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(1600, 700), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(1700, 700), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(1650, 700), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(1800, 700), GameObject.TexturesTypes.Usual);
                planeManager.AddPlane(new Vector2(1400, 500));
                end.position = new Vector2(1100, 752);
                levelBuilder.AddObstacleVertically(800, 0, 350);
                levelBuilder.AddObstacleVertically(1400, 700, 1000);
            }
            if (currentLevel == 51)
            {
                objectsManager.AddEndCube(new Vector2(1350, 800));
                objectsManager.AddCube(new Vector2(400, 300), GameObject.TexturesTypes.Usual);
                end.position = new Vector2(200, 752);
                levelBuilder.AddObstacleVertically(1300, 300, 2000);
            }
            if (currentLevel == 52)
            {
                objectsManager.AddCube(new Vector2(200, 550), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(200, 650), GameObject.TexturesTypes.Usual);

                objectsManager.AddCube(new Vector2(810, 750), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(810, 650), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(810, 550), GameObject.TexturesTypes.Usual);
                objectsManager.AddEndCube(new Vector2(810, 450));

                doorManager.AddDoor(new Vector2(700, 450), new Vector2(250, 890), world);
                doorManager.AddDoor(new Vector2(1300, 550), new Vector2(1050, 890), world);
                end.position = new Vector2(1500, 752);
            }
            if (currentLevel == 53)
            {
                objectsManager.AddEndCube(new Vector2(850, 550));
                objectsManager.AddForceCube(new Vector2(1200, 850), 650, 18);
                end.position = new Vector2(1680, 752);
                levelBuilder.AddObstacle(700, 1500, 2000);
                levelBuilder.AddObstacle(740, 1220, 1270);
                levelBuilder.AddObstacleVertically(1100, 850, 1000);
                levelBuilder.AddObstacleVertically(1300, 800, 1000);
            }
            if (currentLevel == 54)
            {
                objectsManager.AddEndCube(new Vector2(850, 550));
                objectsManager.AddForceCube(new Vector2(1200, 850), 600, 19);
                end.position = new Vector2(1680, 752);
                levelBuilder.AddObstacle(700, 1500, 2000);
                levelBuilder.AddObstacle(740, 860, 1300);
                levelBuilder.AddObstacleVertically(870, 800, 1000);
                levelBuilder.AddObstacleVertically(1300, 800, 1000);
            }
            if (currentLevel == 55)
            {
                levelBuilder.AddObstacle(650, 550, 1350);
                end.position = new Vector2(870, 752);
                objectsManager.AddCube(new Vector2(300, 100));
                objectsManager.AddEndCube(new Vector2(850, 100));
            }
            if (currentLevel == 56)
            {
                objectsManager.AddCube(new Vector2(1300, 550), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(1300, 450), GameObject.TexturesTypes.Usual);
                objectsManager.AddEndCube(new Vector2(700, 600));
                levelBuilder.AddObstacle(500, 850, 2000);
                end.position = new Vector2(1100, 600);
            }
            if (currentLevel == 57)
            {
                portalsManager.ActivatePortalOne(new Vector2(1700, 905), PortalDirection.Up, 0);
                objectsManager.AddEndCube(new Vector2(1400, 600));
                end.position = new Vector2(500, 752);
                objectsManager.AddCube(new Vector2(550, 450), GameObject.TexturesTypes.Usual);
                levelBuilder.AddObstacleVertically(1000, 0, 1050);
            }
            if (currentLevel == 58)
            {
                end.position = new Vector2(1610, 630);
                objectsManager.AddCube(new Vector2(900, 450), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(900, 450), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(500, 450), GameObject.TexturesTypes.Usual);
                objectsManager.AddEndCube(new Vector2(700, 600));
                levelBuilder.AddObstacle(550, 1000, 2000);
            }
            if (currentLevel == 59)
            {
                portalsManager.ActivatePortalOne(new Vector2(1840, 735), PortalDirection.Left,1);
                objectsManager.AddCube(new Vector2(150, 450), GameObject.TexturesTypes.Usual);
                objectsManager.AddCube(new Vector2(150, 450), GameObject.TexturesTypes.Usual);
                objectsManager.AddEndCube(new Vector2(550, 600));
                end.position = new Vector2(900, 650);
                levelBuilder.AddResettingObstacle(500, 600, 750, 1900);
                levelBuilder.AddObstacleVertically(1300, 510, 850);
            }
            if (currentLevel == 60)
            {
                bigBoss = new BigBoss(spriteBatch, content);
                bigBoss.Load(content, world, spriteBatch, atexture, player, portalsManager, objectsManager);
                end.position = new Vector2(-200, 0);
                // The floor is lowered for the boss level, from y 880 to y 1000 when drawn, and
                // the body is moved down by 1.2 simulation units to match.
                position = new Vector2(0, 1000);
                levelBody.Position += new Vector2(0, 1.2f);
                // Adds five cubes at y 500 spaced 90 pixels apart: x 700, 790, 880, 970 and 1060.
                for (int a = 0; a < 5; a++)
                    objectsManager.AddCube(new Vector2(700 + a * 90, 500));
            }
             // Final progress step; load ends 50 higher than it was when the call began.
             load += 25;
             ADebug.AddString("Current Level " + currentLevel, Color.Red);
             // The flag is true when a different level was built than last time and false when the
             // same level is rebuilt; on the first call pastLevel is 0, so any level from 1 up
             // passes true.
             player.Reset(portalsManager, !(pastLevel == currentLevel));
             // Runs after every level block, so the plane manager receives the complete object
             // list, including cubes added for this level.
             planeManager.SetGameObjects(objectsManager.Objects);
             // Saved last so the next call compares against the level just built.
             pastLevel = currentLevel;
        }

        /// <summary>
        /// Traces a texture's opaque outline into a dynamic compound body with density 25 and
        /// friction 0.5. origin returns the outline's centroid in texture pixels, for drawing the
        /// texture about that point. aabb returns the outline's bounding box in simulation units at
        /// the texture's own placement. Example: if the centroid is at pixel (30, 400), the shape
        /// is built around (0, 0), origin is (30, 400) and the body starts at that point converted
        /// to simulation units.
        /// </summary>
        public static Body BuildConcaveBodyFromTexture(Texture2D texture, World world, out Vector2 origin, out AABB aabb)
        {
            // One uint per pixel, row by row; CreatePolygon reads this buffer with the texture
            // width to find the outline.
            uint[] data = new uint[texture.Width * texture.Height];
            // GetData<uint> copies the texture's pixels into the buffer.
            texture.GetData<uint>(data);

            // Create an array of vertices, using texture
            Vertices textureVertices = PolygonTools.CreatePolygon(data, texture.Width, false);

            // The tool return vertices as they were found in the texture.
            // We need to find the real center (centroid) of the vertices for 2 reasons:
            // 1) To create an accurate body
            // 2) To properly rotate the vertices when drawing it

            Vector2 centroid = -textureVertices.GetCentroid();
            // centroid holds the negated centre, so this translation moves the shape's centre to
            // (0, 0).
            textureVertices.Translate(ref centroid);

            // We simplify the vertices found in the texture.
            textureVertices = SimplifyTools.ReduceByDistance(textureVertices, 4);

            // Decompose the concave vertices into convex polygons
            List<Vertices> vertices = BayazitDecomposer.ConvexPartition(textureVertices);

            // Create a single body with multiple fixtures
            Vector2 scale = new Vector2(ConvertUnits.ToSimUnits(1));

            // Decomposition runs in pixel space; each convex piece is then scaled to simulation
            // units before the fixtures are made.
            foreach (Vertices vertList in vertices)
            {
                vertList.Scale(ref scale);
            }
            // Negating again turns the stored offset back into the real centroid, in texture
            // pixels.
            origin = -centroid;
            // The full outline is scaled and moved back by the centroid so the box computed next
            // covers the shape where the texture placed it, not around (0, 0).
            textureVertices.Scale(ref scale);
            textureVertices.Translate(-ConvertUnits.ToSimUnits(centroid));
            // Bounding box of that outline, in simulation units.
            aabb = textureVertices.GetCollisionBox();
            // All convex pieces become fixtures of one dynamic body, so the shape moves as a
            // single rigid object.
            Body body = BodyFactory.CreateCompoundPolygon(world, vertices, 25, BodyType.Dynamic);
            body.Friction = .5f;
            // Set the initial position
            body.Position = -ConvertUnits.ToSimUnits(centroid);
            return body;
        }
        /// <summary>
        /// Advances only the current LevelBuilder, the one created by the last BuildLevel.
        /// </summary>
        public void Update(float timeDelta)
        {
            levelBuilder.Update(timeDelta);
        }
        /// <summary>
        /// Hides the inherited Draw with new, so a call made through a base-typed reference runs
        /// only the base version and skips the background, borders and obstacles drawn here.
        /// </summary>
        public new void Draw()
        {
            // The inherited draw renders the floor texture at the position and layer set by the
            // constructor and BuildLevel.
            base.Draw();
            // Background drawn from the top-left corner at (0, 0), with no rotation, scale 1 and
            // depth 0f.
            atexture.Draw(background, 0, 0, Color.White, OriginStates.LeftCorner, 0, 1,0f);
            // Each border texture is drawn at its physics body's pose, with distinct depths .231,
            // .232 and .233; the bodies and textures come from the last world change in
            // BuildLevel.
            atexture.PhysicsDraw(leftBorder, leftborderBody,.231f);
            atexture.PhysicsDraw(rightBorder, rightBorderBody, .232f);
            atexture.PhysicsDraw(topBorder, topBorderBody, .233f);
            // Obstacles are drawn after the borders, from the builder of the current level.
            levelBuilder.Draw();
        }
    }
}
