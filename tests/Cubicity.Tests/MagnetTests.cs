/*
 * Checks that a magnet placed in level 1 with its beam facing down lifts the end cube off the
 * floor. The script starts the level through LevelTests.StartLevel and waits for play. It then
 * adds the magnet through the level's MagnetManager and waits for the cube to reach it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Xunit;

namespace Cubicity.Tests
{
    public class MagnetTests
    {
        [Fact]
        public void AMagnetFacingDownPullsTheCubeBelowItUpToItself()
        {
            Assert.True(GameRun.Play(typeof(MagnetTests), "PullUpTheEndCube"));
        }

        static IEnumerable<object> PullUpTheEndCube(BaseGame game)
        {
            yield return GameRun.MainMenu(game);
            yield return LevelTests.StartLevel(game, 1);
            GameState gameState = game.Find<GameState>();
            Cube endCube = ((ObjectsManager)gameState.Field("objectsManager")).EndCube;
            yield return GameRun.Until(() => gameState.CurrentState == GameState.GameStates.Playing && endCube.CurrentState == GameObject.States.Physician, 30, "the level to be played");
            // The end cube lies on the floor at x 150; the magnet hangs above it and its beam goes down.
            ((MagnetManager)gameState.Field("magnetManager")).AddMagnet(Direction.Down, new Vector2(150, 250));
            yield return GameRun.Until(() => endCube.CurrentState == GameObject.States.WithMagnet, 10, "the cube to reach the magnet");
            // The cube starts on the floor and must end above y 450 pixels, which is closer to the
            // magnet at y 250.
            Assert.True(endCube.Position.Y < 450);
        }
    }
}
