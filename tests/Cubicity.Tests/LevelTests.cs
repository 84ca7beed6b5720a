using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;

namespace Cubicity.Tests
{
    public class LevelTests
    {
        [Fact]
        public void EveryLevelBuildsWhenItIsStarted()
        {
            Assert.True(GameRun.Play(typeof(LevelTests), "StartEveryLevel"));
        }

        [Fact]
        public void LevelOneIsWonWhenItsEndCubeRestsInTheGoalAndTheNextStartResumesLevelTwo()
        {
            GameRun.ClearSave();
            Assert.True(GameRun.Play(typeof(LevelTests), "WinLevelOne"));
            Assert.Equal("2", File.ReadLines(GameRun.SaveFile).First());
            Assert.True(GameRun.Play(typeof(LevelTests), "ResumeFromTheMainMenu"));
        }

        [Fact]
        public void TheMagnetPullsTheCubeItIsCastAtToThePlayer()
        {
            Assert.True(GameRun.Play(typeof(LevelTests), "PullTheEndCube"));
        }

        /// <summary>Starts a level as Load level does: the screen before it goes, a GameState on the level comes.</summary>
        static IEnumerable<object> StartLevel(BaseGame game, int level)
        {
            foreach (IGameComponent component in game.Components.Where(component => !(component.GetType().DeclaringType == typeof(GameRun))).ToList())
                game.Components.Remove(component);
            GameState gameState = new GameState(game, level);
            game.Components.Add(gameState);
            yield return GameRun.Until(() => (int)gameState.Field("loading") == 100, 30, "level " + level + " to build");
        }

        static IEnumerable<object> StartEveryLevel(BaseGame game)
        {
            yield return GameRun.MainMenu(game);
            for (int level = 1; level <= 60; level++)
            {
                yield return StartLevel(game, level);
                yield return GameRun.Frames(10);
                Assert.Equal(level, game.Find<GameState>().CurrentLevel);
            }
        }

        static IEnumerable<object> WinLevelOne(BaseGame game)
        {
            yield return GameRun.MainMenu(game);
            yield return StartLevel(game, 1);
            GameState gameState = game.Find<GameState>();
            Cube endCube = ((ObjectsManager)gameState.Field("objectsManager")).EndCube;
            yield return GameRun.Until(() => endCube.CurrentState == GameObject.States.Physician, 10, "the end cube to lie free");
            // The goal of level 1 is at (1500, 752) and 155 x 200 pixels; the floor's top is at 902 pixels.
            endCube.physicsBody.Position = new Vector2(16.2f, 8.5f);
            yield return GameRun.Until(() => gameState.CurrentLevel == 2, 10, "level 1 to be won");
        }

        static IEnumerable<object> PullTheEndCube(BaseGame game)
        {
            yield return GameRun.MainMenu(game);
            yield return StartLevel(game, 1);
            GameState gameState = game.Find<GameState>();
            Cube endCube = ((ObjectsManager)gameState.Field("objectsManager")).EndCube;
            yield return GameRun.Until(() => gameState.CurrentState == GameState.GameStates.Playing && endCube.CurrentState == GameObject.States.Physician, 30, "the level to be played");
            Vector2 cube = endCube.physicsBody.Position * 100;
            yield return GameRun.Click((int)cube.X, (int)cube.Y, () => endCube.CurrentState != GameObject.States.Physician, "the magnet");
            yield return GameRun.Until(() => endCube.CurrentState == GameObject.States.WithPlayer, 10, "the cube to reach the player");
        }

        static IEnumerable<object> ResumeFromTheMainMenu(BaseGame game)
        {
            yield return GameRun.MainMenu(game);
            Assert.Equal(2, BaseGame.achievedLevel);
            yield return GameRun.Click(350, 320, () => game.Find<GameState>() != null, "the resumed level");
            Assert.Equal(2, game.Find<GameState>().CurrentLevel);
        }
    }
}
