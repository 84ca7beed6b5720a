/*
 * Runs the new game path from the main menu through the intro video and the cutscene into level 1,
 * in three ways: watching, skipping the cutscene with Escape, and watching after turning the sound
 * effects off. Every variant ends in StartNewGame. It waits in order for the menu's start flags,
 * the video's frames, the cutscene's lines and the arrival of level 1.
 */
using System.Collections.Generic;
using Xunit;

namespace Cubicity.Tests
{
    public class NewGameTests
    {
        [Theory]
        [InlineData("StartNewGameAndWatch")]
        [InlineData("StartNewGameAndSkip")]
        [InlineData("StartNewGameWithSoundEffectsOff")]
        public void StartNewGamePlaysTheIntroThenTheCutsceneThenLevelOne(string script)
        {
            GameRun.ClearSave();
            Assert.True(GameRun.Play(typeof(NewGameTests), script));
        }

        static IEnumerable<object> StartNewGameAndWatch(BaseGame game)
        {
            return StartNewGame(game, false);
        }

        static IEnumerable<object> StartNewGameAndSkip(BaseGame game)
        {
            return StartNewGame(game, true);
        }

        /// <summary>The intro's frames follow its sound, which the sound effects option does not silence.</summary>
        static IEnumerable<object> StartNewGameWithSoundEffectsOff(BaseGame game)
        {
            yield return GameRun.MainMenu(game);
            yield return GameRun.Click(300, 710, () => game.Find<Options>() != null, "the options");
            // The click at (960, 405) in the options must clear options[1], the sound effects
            // setting.
            yield return GameRun.Click(960, 405, () => !BaseGame.options[1], "the sound effects turned off");
            yield return GameRun.Click(960, 905, () => game.Find<MainMenuState>() != null, "the main menu again");
            yield return StartNewGame(game, false);
        }

        static IEnumerable<object> StartNewGame(BaseGame game, bool skipWithEscape)
        {
            yield return GameRun.MainMenu(game);
            yield return GameRun.Click(300, 400, () => (bool)game.Find<MainMenuState>().Field("startSyncing"), "the intro");
            yield return GameRun.Until(() => (bool)game.Find<MainMenuState>().Field("playVideo"), 10, "the intro");
            // The intro's frames count as shown once the video player's CurrentTexture is above 0.
            yield return GameRun.Until(() => BaseGame.videoPlayer.CurrentTexture > 0, 10, "the intro's frames");
            yield return GameRun.Until(() => game.Find<Cutscene>() != null, 10, "the cutscene");
            Cutscene cutscene = game.Find<Cutscene>();
            // The cutscene must begin with its first line, the text starting "Once again".
            yield return GameRun.Until(() => ((string)cutscene.Field("currentText")).StartsWith("Once again"), 10, "the first line");
            if (skipWithEscape)
                yield return GameRun.Press("Escape", () => (bool)cutscene.Field("finished"), "the cutscene skipped");
            else
                yield return GameRun.Until(() => (bool)cutscene.Field("changedText"), 10, "the second line");
            yield return GameRun.Until(() => game.Find<GameState>() != null, 15, "level 1");
            Assert.Equal(1, game.Find<GameState>().CurrentLevel);
            Assert.Null(game.Find<Cutscene>());
            // Skipping with Escape must finish the cutscene before its second line shows, while
            // watching must have reached that line.
            Assert.Equal(!skipWithEscape, (bool)cutscene.Field("changedText"));
        }
    }
}
