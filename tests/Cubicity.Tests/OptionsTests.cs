/*
 * Turns the music off in the options during one game run, then checks in a second run that the
 * setting was kept and the music volume is still 0.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace Cubicity.Tests
{
    public class OptionsTests
    {
        [Fact]
        public void MusicTurnedOffInOptionsStaysOffAtTheNextStart()
        {
            GameRun.ClearSave();
            Assert.True(GameRun.Play(typeof(OptionsTests), "TurnMusicOff"));
            Assert.True(GameRun.Play(typeof(OptionsTests), "MusicIsOff"));
        }

        static IEnumerable<object> TurnMusicOff(BaseGame game)
        {
            yield return GameRun.MainMenu(game);
            yield return GameRun.Click(300, 710, () => game.Find<Options>() != null, "the options");
            // The click at (960, 280) must clear options[0], the music setting, and the media
            // player's volume must already be 0 after it.
            yield return GameRun.Click(960, 280, () => !BaseGame.options[0], "the music turned off");
            Assert.Equal(0, MediaPlayer.Volume);
            yield return GameRun.Click(960, 905, () => game.Find<MainMenuState>() != null, "the main menu again");
        }

        static IEnumerable<object> MusicIsOff(BaseGame game)
        {
            yield return GameRun.MainMenu(game);
            Assert.False(BaseGame.options[0]);
            Assert.Equal(0, MediaPlayer.Volume);
        }
    }
}
