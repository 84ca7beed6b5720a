using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Cubicity.Tests
{
    public class EnemyTests
    {
        [Fact]
        public void AMachineGunFiresItsBulletsFromBothSidesOfItsMuzzle()
        {
            Assert.True(GameRun.Play(typeof(EnemyTests), "WalkUnderTheMachineGun"));
        }

        static IEnumerable<object> WalkUnderTheMachineGun(BaseGame game)
        {
            yield return GameRun.MainMenu(game);
            // Level 37's machine gun stands on the floor at x 700 and fires up when the player is near.
            yield return LevelTests.StartLevel(game, 37);
            GameState gameState = game.Find<GameState>();
            Player player = (Player)gameState.Field("player");
            // The level's first machine gun; any others are left out.
            MachineGun gun = ((List<MachineGun>)gameState.Field("enemiesManager").Field("machineGuns"))[0];
            List<MachineBullet> bullets = (List<MachineBullet>)gun.Field("bullets");
            yield return GameRun.Until(() => player.CurrentState == States.Idle, 30, "the player to come in");
            yield return GameRun.Press("d", () => (bool)gun.Field("active"), "the machine gun to fire");
            // The two bullets of a volley leave side by side, not one of them behind the gun.
            HashSet<MachineBullet> flying = new HashSet<MachineBullet>(bullets.Where(bullet => bullet.IsActive));
            List<MachineBullet> volley = null;
            yield return GameRun.Until(() =>
            {
                volley = bullets.Where(bullet => bullet.IsActive && !flying.Contains(bullet)).ToList();
                // The snapshot is renewed every frame, so a volley holds only bullets that became
                // active in one and the same frame; a count of two is one whole volley.
                flying = new HashSet<MachineBullet>(bullets.Where(bullet => bullet.IsActive));
                return volley.Count == 2;
            }, 5, "a volley");
            // The gun fires upward, so bullets side by side share a height; they are compared to
            // two decimals in physics units.
            Assert.Equal(volley[0].Body.Position.Y, volley[1].Body.Position.Y, 2);
        }
    }
}
