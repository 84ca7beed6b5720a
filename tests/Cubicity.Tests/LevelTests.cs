/*
 * Drives the game through scripted runs that build levels, win them, save progress, and use the
 * magnet, portal, merging and magnetising weapons, the plane and the level 60 ending. Each xUnit
 * test hands GameRun.Play the name of a static script in this class. A script is an enumerable
 * that yields GameRun steps such as Until, Frames, Click and Press, or yields other scripts, which
 * then run in turn. Most scripts first reach the main menu, then StartLevel swaps the running
 * screens for a GameState and waits for it to load. Game state is read through Field by the
 * field's name and checked against what the test expects.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using DrateDex;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace Cubicity.Tests
{
    public class LevelTests
    {
        [Fact]
        public void EveryLevelBuildsWhenItIsStarted()
        {
            // Play runs the named script, and the test needs it to return true; here one run
            // starts all 60 levels one after another.
            Assert.True(GameRun.Play(typeof(LevelTests), "StartEveryLevel"));
        }

        [Fact]
        public void LevelOneIsWonWhenItsEndCubeRestsInTheGoalAndTheNextStartResumesLevelTwo()
        {
            // Clears the save so the run starts with no level achieved; the save that the win
            // writes is then read back below.
            GameRun.ClearSave();
            Assert.True(GameRun.Play(typeof(LevelTests), "WinLevelOne"));
            // The first line of the save file holds the level reached, so winning level 1 must
            // leave "2" there.
            Assert.Equal("2", File.ReadLines(GameRun.SaveFile).First());
            // A second Play run must pick up that save: the main menu's resume button must lead
            // into level 2.
            Assert.True(GameRun.Play(typeof(LevelTests), "ResumeFromTheMainMenu"));
        }

        [Fact]
        public void ALevelWonWhileTheSaveFileCannotBeWrittenIsSavedOnceItCan()
        {
            GameRun.ClearSave();
            // A folder where the save file should be: it cannot be opened until the folder goes.
            Directory.CreateDirectory(GameRun.SaveFile);
            // While the folder stands in the save file's place, the game cannot write its save;
            // the script removes the folder only after the win.
            Assert.True(GameRun.Play(typeof(LevelTests), "WinLevelOneWhileTheSaveIsBlocked"));
            // Passes only if the game wrote the save after the folder went, so a save that failed
            // at the win is not lost.
            Assert.Equal("2", File.ReadLines(GameRun.SaveFile).First());
        }

        [Fact]
        public void TheMagnetPullsTheCubeItIsCastAtToThePlayer()
        {
            Assert.True(GameRun.Play(typeof(LevelTests), "PullTheEndCube"));
        }

        [Fact]
        public void ACubeThatFallsIntoThePortalPlacedAtBuildComesOutOfThePortalShotByTheGun()
        {
            Assert.True(GameRun.Play(typeof(LevelTests), "SendACubeThroughThePortals"));
        }

        [Fact]
        public void DroppingLetsTheMagnetisedCubeGoWhileAMergedPairIsHeld()
        {
            Assert.True(GameRun.Play(typeof(LevelTests), "DropTheMagnetisedCube"));
        }

        [Fact]
        public void TheBottomDoorStandsUprightFromTheFirstFrame()
        {
            Assert.True(GameRun.Play(typeof(LevelTests), "LookAtTheBottomDoor"));
        }

        [Fact]
        public void TwoCubesLeavingThePlaneInOneFrameAreBothLetGo()
        {
            Assert.True(GameRun.Play(typeof(LevelTests), "TakeTwoCubesOffThePlane"));
        }

        [Fact]
        public void LevelSixtyWonAfterTheBossMusicLoopedPlaysTheEndingSongOnToTheCredits()
        {
            Assert.True(GameRun.Play(typeof(LevelTests), "WinLevelSixtyAfterItsMusicLooped"));
        }

        /// <summary>Starts a level as Load level does: the screen before it goes, a GameState on the level comes.</summary>
        internal static IEnumerable<object> StartLevel(BaseGame game, int level)
        {
            // Removes every component except those whose types are nested in GameRun, which keeps
            // the harness running. ToList copies the selection first, because removing from
            // game.Components while enumerating it would break the enumeration.
            foreach (IGameComponent component in game.Components.Where(component => !(component.GetType().DeclaringType == typeof(GameRun))).ToList())
                game.Components.Remove(component);
            GameState gameState = new GameState(game, level);
            game.Components.Add(gameState);
            // The level counts as built once the GameState's loading field reaches 100; 60 is the
            // limit handed to Until, and the text names what is awaited.
            yield return GameRun.Until(() => (int)gameState.Field("loading") == 100, 60, "level " + level + " to build");
        }

        static IEnumerable<object> StartEveryLevel(BaseGame game)
        {
            yield return GameRun.MainMenu(game);
            // Levels 1 to 60 are started in turn in the same game; each StartLevel removes the
            // previous level's GameState before it adds the next.
            for (int level = 1; level <= 60; level++)
            {
                yield return StartLevel(game, level);
                yield return GameRun.Frames(10);
                // Ten frames after the build, the GameState that Find returns must still report
                // the level that was asked for.
                Assert.Equal(level, game.Find<GameState>().CurrentLevel);
            }
        }

        static IEnumerable<object> WinLevelOne(BaseGame game)
        {
            yield return GameRun.MainMenu(game);
            yield return StartLevel(game, 1);
            GameState gameState = game.Find<GameState>();
            Cube endCube = ((ObjectsManager)gameState.Field("objectsManager")).EndCube;
            // The end cube must lie free, in the Physician state, before its body is moved.
            yield return GameRun.Until(() => endCube.CurrentState == GameObject.States.Physician, 10, "the end cube to lie free");
            // The goal of level 1 is at (1500, 752) and 155 x 200 pixels; the floor's top is at 902 pixels.
            endCube.physicsBody.Position = new Vector2(16.2f, 8.5f);
            // Body positions are a hundredth of pixel positions: (16.2, 8.5) puts the cube at
            // (1620, 850) pixels. That is inside the goal's 1500 to 1655 and 752 to 952 and above
            // the floor's 902, so resting there must make CurrentLevel 2.
            yield return GameRun.Until(() => gameState.CurrentLevel == 2, 10, "level 1 to be won");
        }

        static IEnumerable<object> WinLevelOneWhileTheSaveIsBlocked(BaseGame game)
        {
            // This is the game's process: the save folder is the one that the test's process handed it.
            string saveFile = Path.Combine(System.Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "Cubicity", "data", "data.BAC");
            yield return WinLevelOne(game);
            // Ten frames let the win's save be tried against the folder before the folder is
            // removed.
            yield return GameRun.Frames(10);
            // The folder was made empty by the test, so Directory.Delete succeeds without
            // recursing, and the save file's path is free again.
            Directory.Delete(saveFile);
            // No second win happens, so the file can appear only if the game writes the failed
            // save again on its own within the limit of 5.
            yield return GameRun.Until(() => File.Exists(saveFile), 5, "the level to be saved");
        }

        static IEnumerable<object> LookAtTheBottomDoor(BaseGame game)
        {
            yield return GameRun.MainMenu(game);
            yield return StartLevel(game, 7);
            // Level 7's first door is read straight after the build, with no frame played, so the
            // rotation checked is the one set at build.
            Door door = ((List<Door>)game.Find<GameState>().Field("doorsManager").Field("doors"))[0];
            // Pi radians is a half turn, the rotation this test takes to be upright for the bottom
            // door.
            Assert.Equal(MathHelper.Pi, ((FarseerPhysics.Dynamics.Body)door.Field("bottomDoorBody")).Rotation);
        }

        static IEnumerable<object> TakeTwoCubesOffThePlane(BaseGame game)
        {
            yield return GameRun.MainMenu(game);
            yield return StartLevel(game, 6);
            GameState gameState = game.Find<GameState>();
            Plane plane = ((List<Plane>)gameState.Field("planeManager").Field("planes"))[0];
            // GetRange(1, 2) takes the second and third objects of the level, skipping the first.
            List<GameObject> cubes = ((ObjectsManager)gameState.Field("objectsManager")).Objects.GetRange(1, 2);
            // Both cubes are set 0.8 body units above the plane's body, 0.4 to either side, so
            // that they settle onto it and ride it.
            cubes[0].physicsBody.Position = plane.body.Position + new Vector2(-0.4f, -0.8f);
            cubes[1].physicsBody.Position = plane.body.Position + new Vector2(0.4f, -0.8f);
            yield return GameRun.Until(() => cubes.TrueForAll(cube => cube.CurrentState == GameObject.States.OnPlane), 5, "the cubes to ride the plane");
            // Keeps a reference to the plane's list of fixtures in contact, so the list can be
            // checked after the cubes leave.
            List<FarseerPhysics.Dynamics.Fixture> riders = (List<FarseerPhysics.Dynamics.Fixture>)plane.Field("bodiesInContact");
            // Both are taken far from the plane at once, as a merged pair is.
            cubes[0].physicsBody.Position = new Vector2(7, 8);
            cubes[1].physicsBody.Position = new Vector2(8, 8);
            // After a single frame the list must be empty, so both contacts that ended in the same
            // step must have been removed.
            yield return GameRun.Frames(1);
            Assert.Empty(riders);
        }

        static IEnumerable<object> WinLevelSixtyAfterItsMusicLooped(BaseGame game)
        {
            yield return GameRun.MainMenu(game);
            yield return StartLevel(game, 60);
            GameState gameState = game.Find<GameState>();
            // Level 60 must have started its boss music before the boss is killed.
            yield return GameRun.Until(() => (bool)gameState.Field("playedBossMusic"), 60, "the boss's music");
            // Setting the BigBoss's health to 0 through reflection kills it without a fight.
            typeof(BigBoss).GetField("health", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(gameState.Field("bigBoss"), 0f);
            yield return GameRun.Until(() => gameState.CurrentState == GameState.GameStates.Winning, 10, "the boss to die");
            // The ending stops the boss's music when the screen has faded out. MonoGame reads the 3 s music to its end a second
            // into each loop, so the fade is held until the music has looped and is a second and a half into a loop.
            Fade fade = (Fade)gameState.Field("fade");
            // An alpha speed of 0 holds the fade where it is, so the ending cannot stop the boss
            // music until the fade is released.
            fade.alphaSpeed = 0;
            Stopwatch loop = null;
            int endingStarts = 0;
            // Each song change restarts the stopwatch, so it times the current pass of whatever
            // song plays, and each change to the ending song is counted.
            MediaPlayer.ActiveSongChanged += delegate
            {
                loop = Stopwatch.StartNew();
                if (MediaPlayer.Queue.ActiveSong.Name == "CUB_Trailer_002b")
                    endingStarts++;
            };
            // loop stays null until the first song change, so this wait needs the music to have
            // changed at least once and then played for 1500 ms.
            yield return GameRun.Until(() => loop != null && loop.ElapsedMilliseconds >= 1500, 10, "the boss's music to loop");
            // A speed of 15300 (255 * 60) releases the held fade at a high speed, so the screen
            // fades out while the loop is near its 1.5 s point.
            fade.alphaSpeed = 255 * 60;
            yield return GameRun.Until(() => game.Find<Credits>() != null, 20, "the credits");
            // The ending's song is played once through, not ended after a second and begun again.
            Assert.Equal(1, endingStarts);
        }

        static IEnumerable<object> PullTheEndCube(BaseGame game)
        {
            yield return GameRun.MainMenu(game);
            yield return StartLevel(game, 1);
            GameState gameState = game.Find<GameState>();
            Cube endCube = ((ObjectsManager)gameState.Field("objectsManager")).EndCube;
            yield return GameRun.Until(() => gameState.CurrentState == GameState.GameStates.Playing && endCube.CurrentState == GameObject.States.Physician, 30, "the level to be played");
            // Body positions times 100 give screen pixels; for example, a cube at (3.0, 8.5) would
            // be clicked at (300, 850).
            Vector2 cube = endCube.physicsBody.Position * 100;
            // The condition is what the click must bring about: the magnet's shot must take the
            // cube out of the Physician state.
            yield return GameRun.Click((int)cube.X, (int)cube.Y, () => endCube.CurrentState != GameObject.States.Physician, "the magnet");
            yield return GameRun.Until(() => endCube.CurrentState == GameObject.States.WithPlayer, 10, "the cube to reach the player");
        }

        static IEnumerable<object> ChooseWeapon(Player player, string key, string weapon)
        {
            // Presses the key until the player's current weapon prints as the named weapon; the
            // scripts pass "Portal", "Merging", "Magnet" and "Magnetising".
            return GameRun.Press(key, () => player.Field("currentWeapon").ToString() == weapon, "the " + weapon + " weapon");
        }

        static IEnumerable<object> SendACubeThroughThePortals(BaseGame game)
        {
            yield return GameRun.MainMenu(game);
            // Level 23's portal one stands on the floor, which is created anew as the level is built.
            yield return StartLevel(game, 23);
            GameState gameState = game.Find<GameState>();
            Portal[] portals = ((PortalsManager)gameState.Field("portalsManager")).Portals;
            // Portal one must rest on the LevelBody that LevelManager.Me holds after this build,
            // not on a body from before it.
            Assert.Same(LevelManager.Me.LevelBody, portals[0].BodyIamOn);
            yield return GameRun.Until(() => gameState.CurrentState == GameState.GameStates.Playing, 30, "the level to be played");
            yield return ChooseWeapon((Player)gameState.Field("player"), "2", "Portal");
            // With the Portal weapon, a click at (1000, 60) near the top of the screen must make
            // portal two active on the ceiling.
            yield return GameRun.Click(1000, 60, () => portals[1].Active, "portal two on the ceiling");
            Cube endCube = ((ObjectsManager)gameState.Field("objectsManager")).EndCube;
            // (16.5, 7.5) is (1650, 750) in pixels, the point from which the cube is to fall into
            // portal one.
            endCube.physicsBody.Position = new Vector2(16.5f, 7.5f);
            yield return GameRun.Until(() => endCube.CurrentState == GameObject.States.InPortal, 5, "the cube to go into portal one");
            // The cube counts as through once it is free again within 150 pixels of portal two.
            yield return GameRun.Until(() => endCube.CurrentState == GameObject.States.Physician && Vector2.Distance(endCube.Position, portals[1].Position) < 150, 5, "the cube to come out of portal two");
        }

        static IEnumerable<object> DropTheMagnetisedCube(BaseGame game)
        {
            yield return GameRun.MainMenu(game);
            yield return StartLevel(game, 58);
            GameState gameState = game.Find<GameState>();
            Player player = (Player)gameState.Field("player");
            // The pair and the cube to magnetise are found in this list by their pixel x; First
            // throws if level 58 has no object in the range.
            List<GameObject> objects = ((ObjectsManager)gameState.Field("objectsManager")).Objects;
            yield return GameRun.Until(() => player.CurrentState == States.Idle, 30, "the player to come in");
            // The two cubes at x 900 are merged and pulled, then the cube at x 500 is magnetised and pulled.
            GameObject pair = objects.First(cube => cube.Position.X > 850 && cube.Position.X < 950);
            GameObject magnetised = objects.First(cube => cube.Position.X > 450 && cube.Position.X < 550);
            yield return ChooseWeapon(player, "3", "Merging");
            // The Merging click at (900, 863) must turn the cubes there into a compound object.
            yield return GameRun.Click(900, 863, () => pair.IsCompoundObject, "the merged pair");
            yield return ChooseWeapon(player, "1", "Magnet");
            // The same point is clicked with the Magnet until the pair leaves the Physician state.
            yield return GameRun.Click(900, 863, () => pair.CurrentState != GameObject.States.Physician, "the magnet");
            yield return GameRun.Until(() => pair.CurrentState == GameObject.States.WithPlayer, 10, "the pair to reach the player");
            yield return ChooseWeapon(player, "4", "Magnetising");
            yield return GameRun.Click(500, 863, () => magnetised.IsMagnet, "the magnetised cube");
            // Out of the way of the pair that hangs below the player.
            yield return GameRun.Press("d", () => player.Position.X > 500, "the player to move right");
            yield return ChooseWeapon(player, "1", "Magnet");
            // A magnetised cube draws the cubes near it, and so it moves until it rests against them.
            yield return GameRun.Until(() => magnetised.physicsBody.LinearVelocity.Length() < 0.01f, 10, "the magnetised cube to rest");
            yield return GameRun.Click((int)magnetised.Position.X, (int)magnetised.Position.Y, () => magnetised.CurrentState != GameObject.States.Physician, "the magnet");
            yield return GameRun.Until(() => magnetised.CurrentState == GameObject.States.WithPlayer, 10, "the cube to reach the player");
            // Pressing s must let the magnetised cube go, while the pair must stay WithPlayer, so
            // the drop releases only that one cube.
            yield return GameRun.Press("s", () => magnetised.CurrentState != GameObject.States.WithPlayer, "the magnetised cube to be let go");
            Assert.Equal(GameObject.States.WithPlayer, pair.CurrentState);
            // Sixty more frames must run after the drop without the script failing.
            yield return GameRun.Frames(60);
        }

        static IEnumerable<object> ResumeFromTheMainMenu(BaseGame game)
        {
            yield return GameRun.MainMenu(game);
            // The save from the previous run must have set the achieved level to 2 by the time the
            // main menu shows.
            Assert.Equal(2, BaseGame.achievedLevel);
            // (350, 320) is clicked until a GameState exists, and that GameState must be on level
            // 2.
            yield return GameRun.Click(350, 320, () => game.Find<GameState>() != null, "the resumed level");
            Assert.Equal(2, game.Find<GameState>().CurrentLevel);
        }
    }
}
