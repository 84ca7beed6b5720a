using System.Collections.Generic;
using Xunit;

namespace Cubicity.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheGameShowsTheLogoThenTheMainMenuWhoseExitEndsIt()
        {
            Assert.False(GameRun.Play(typeof(StartTests), "ExitFromTheMainMenu"), "Exit did not end the game");
        }

        static IEnumerable<object> ExitFromTheMainMenu(BaseGame game)
        {
            yield return GameRun.Until(() => game.Find<GameLogo>() != null, 10, "the logo");
            yield return GameRun.MainMenu(game);
            yield return GameRun.Click(350, 910, () => false, "the end of the game");
            yield return GameRun.Frames(600);
        }
    }
}
