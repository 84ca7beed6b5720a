/*
 * Two xUnit facts each run a scripted game through GameRun.Play, which starts a separate game
 * process and steps the named private static iterator once a frame; a fact passes only if the
 * script reaches its end before the game does. The scripts wait on game state with GameRun.Until
 * and read private fields by reflection through Field.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;

namespace Cubicity.Tests
{
    public class BossTests
    {
        [Fact]
        public void TheBossesBulletsLeaveItsGunAndDoNotHurtIt()
        {
            Assert.True(GameRun.Play(typeof(BossTests), "ShootAtThePlayer"));
        }

        [Fact]
        public void TheBossesRocketLauncherBodyTurnsAsItIsPlaced()
        {
            Assert.True(GameRun.Play(typeof(BossTests), "TurnTheRocketLauncher"));
        }

        static IEnumerable<object> TurnTheRocketLauncher(BaseGame game)
        {
            yield return GameRun.MainMenu(game);
            yield return LevelTests.StartLevel(game, 60);
            // Field reads private fields by reflection, so a renamed field or a cast to the wrong
            // type throws, and that fails the run.
            BigBoss boss = (BigBoss)game.Find<GameState>().Field("bigBoss");
            BossRocketLauncher launcher = (BossRocketLauncher)boss.Field("rocketShooter");
            // Placed from afar as the boss comes in, the body takes the launcher's new turn.
            yield return GameRun.Until(() => boss.CurrentState == BigBoss.States.Entering && launcher.position != Vector2.Zero, 60, "the boss to come in");
            // The comparison is to three decimal places, so small float drift in the body's
            // rotation still passes.
            Assert.Equal(launcher.rotation, launcher.Body.Rotation, 3);
            yield return GameRun.Until(() => boss.CurrentState == BigBoss.States.ShootingBullets, 60, "the boss to stop");
            yield return GameRun.Frames(5);
            // Turned where it stands, it turns.
            launcher.SetTransform(launcher.position, launcher.rotation + 0.5f);
            Assert.Equal(launcher.rotation + 0.5f, launcher.Body.Rotation, 3);
        }

        static IEnumerable<object> ShootAtThePlayer(BaseGame game)
        {
            yield return GameRun.MainMenu(game);
            yield return LevelTests.StartLevel(game, 60);
            BigBoss boss = (BigBoss)game.Find<GameState>().Field("bigBoss");
            yield return GameRun.Until(() => boss.CurrentState == BigBoss.States.ShootingBullets, 60, "the boss to shoot");
            // Four bombs take it to stage 2, where every bullet that hits it counts.
            for (int i = 0; i < 4; i++)
                boss.GotHit(true, false);
            List<MachineBullet> bullets = (List<MachineBullet>)boss.Field("topMachineGun").Field("bullets");
            // The body position is scaled by 100 before it is compared with boss.position, and the
            // wait gives up after ten seconds.
            yield return GameRun.Until(() => bullets.Any(bullet => bullet.IsActive && Vector2.Distance(bullet.Body.Position * 100, boss.position) > 400), 10, "a bullet to leave the gun");
            // Field returns a boxed value, so the expected value is boxed too; 59f matches only if
            // the health field is a float.
            Assert.Equal(59f, boss.Field("health"));
        }
    }
}
