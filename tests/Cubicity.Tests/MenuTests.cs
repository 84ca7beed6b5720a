using System.Collections.Generic;
using Xunit;

namespace Cubicity.Tests
{
    public class MenuTests
    {
        [Theory]
        [InlineData("StartNewGameWhileTheMenuFadesIn")]
        [InlineData("OpenTheCredits")]
        public void ScreenChangesFadeFromTheirStart(string script)
        {
            GameRun.ClearSave();
            Assert.True(GameRun.Play(typeof(MenuTests), script));
        }

        /// <summary>The fade out to the intro begins clear, though the menu's fade in has not ended.</summary>
        static IEnumerable<object> StartNewGameWhileTheMenuFadesIn(BaseGame game)
        {
            yield return GameRun.Until(() => game.Find<MainMenuState>() != null, 20, "the main menu");
            // The click comes without waiting for the menu to settle, so it lands while the menu's
            // fade in still runs.
            yield return GameRun.Click(300, 400, () => BaseGame.fade.CurrentState == DrateDex.Fade.FadeStates.Out, "the fade out");
            // A low alpha shows the fade out started clear instead of taking over the fade in's
            // alpha.
            Assert.True(BaseGame.fade.color.A < 100, "the fade out began at " + BaseGame.fade.color.A);
        }

        /// <summary>The credits fade in from black after the main menu's fade in has ended.</summary>
        static IEnumerable<object> OpenTheCredits(BaseGame game)
        {
            yield return GameRun.MainMenu(game);
            yield return GameRun.Click(300, 780, () => game.Find<Credits>() != null, "the credits");
            // After 30 frames a fade from black still has a high alpha, which a fade starting
            // clear would not reach.
            yield return GameRun.Frames(30);
            Assert.True(BaseGame.fade.color.A > 150, "the credits' fade in is at " + BaseGame.fade.color.A);
        }
    }
}
