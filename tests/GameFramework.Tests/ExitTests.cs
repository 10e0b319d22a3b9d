using Xunit;

namespace GameFramework.Tests
{
    public class ExitTests
    {
        [Fact]
        public void QuitEndsTheGame()
        {
            // Exit is the sixth menu button; its box opens on Cancel, Left moves to Quit. Once the
            // game has ended, the input after Quit is not read, so its shows print nothing.
            string[] shows = Game.Run("frames 800;key Down;key Down;key Down;key Down;key Down;key Return;frames 30;show;key Left;key Return;show;frames 10;show").Split("Overlay Gui/GuiOverlay");
            Assert.Equal(2, shows.Length);
            Assert.Contains("text=\"Quit\"", shows[1]);
        }
    }
}
