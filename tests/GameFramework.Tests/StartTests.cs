/*
 * Runs the game through the splash screens: first the logo, then the main menu with New Game and
 * Exit but no Resume, and a camera shaped like the window.
 */
using Xunit;

namespace GameFramework.Tests
{
    public class StartTests
    {
        [Fact]
        public void SplashScreensEndInTheMainMenu()
        {
            string output = Game.Run("frames 100;show;frames 700;show");
            // Element 0 is the output before the first dump, so the dumps start at index 1.
            string[] shows = output.Split("Overlay Gui/GuiOverlay");
            Assert.Contains("LogoWindow", shows[1]);
            Assert.DoesNotContain("Menu/NewGameButton", shows[1]);
            Assert.Contains("text=\"New Game\"", shows[2]);
            Assert.Contains("text=\"Exit\"", shows[2]);
            Assert.DoesNotContain("text=\"Resume\"", shows[2]);

            // The camera takes the 800 by 600 window's shape.
            Engine.Start();
            Assert.Equal(800f / 600, Global.Cam.AspectRatio, 3);
        }
    }
}
