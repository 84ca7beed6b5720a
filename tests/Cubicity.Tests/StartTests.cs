/*
 * Checks that the game goes from its logo to the main menu and that the menu's exit ends it. Also
 * checks that a save file holding no level number does not stop the game from reaching the main
 * menu.
 */
using System.Collections.Generic;
using System.IO;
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

        [Fact]
        public void TheGameStartsWithADamagedSaveFile()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(GameRun.SaveFile));
            File.WriteAllText(GameRun.SaveFile, "not a level\n");
            Assert.True(GameRun.Play(typeof(StartTests), "ReachTheMainMenu"));
            GameRun.ClearSave();
        }

        static IEnumerable<object> ReachTheMainMenu(BaseGame game)
        {
            yield return GameRun.MainMenu(game);
        }

        static IEnumerable<object> ExitFromTheMainMenu(BaseGame game)
        {
            yield return GameRun.Until(() => game.Find<GameLogo>() != null, 10, "the logo");
            yield return GameRun.MainMenu(game);
            // The click's condition never holds, so the script can only stop when the game ends;
            // the test expects Play to return false in that case.
            yield return GameRun.Click(350, 910, () => false, "the end of the game");
            yield return GameRun.Frames(600);
        }
    }
}
