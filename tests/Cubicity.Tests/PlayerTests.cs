/*
 * Checks that a player who is hit while his speed is 80 still moves right when d is pressed.
 */
using System.Collections.Generic;
using System.Reflection;
using Xunit;

namespace Cubicity.Tests
{
    public class PlayerTests
    {
        [Fact]
        public void APlayerHitWhenHisSpeedIsNearItsMinimumStillMovesTheWayHeIsSent()
        {
            Assert.True(GameRun.Play(typeof(PlayerTests), "MoveRightAfterAHit"));
        }

        static IEnumerable<object> MoveRightAfterAHit(BaseGame game)
        {
            yield return GameRun.MainMenu(game);
            yield return LevelTests.StartLevel(game, 1);
            Player player = (Player)game.Find<GameState>().Field("player");
            yield return GameRun.Until(() => player.CurrentState == States.Idle, 30, "the player to come in");
            // A hit slows the player down by 150 to no less than 70; the speed comes back half a second after it.
            typeof(Player).GetField("speed", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(player, 80f);
            // Following the rule above, 80 - 150 would give -70, a speed that would carry him
            // left; the floor of 70 keeps it positive, and the assertion below catches a move to
            // the left.
            player.GotHit(false);
            float x = player.Position.X;
            yield return GameRun.Press("d", () => player.Position.X != x, "the player to move");
            Assert.True(player.Position.X > x, "the player went left");
        }
    }
}
