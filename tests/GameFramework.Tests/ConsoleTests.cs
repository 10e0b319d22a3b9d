using System.IO;
using System.Linq;
using Xunit;

namespace GameFramework.Tests
{
    public class ConsoleTests
    {
        [Fact]
        public void TypedCommandsSaveAndLoadTheTerrainShowTheDebugWindowAndReportErrors()
        {
            // The terrain flags share one file name, so each save or load gets its own console
            // visit; they act when play resumes. Level 1 is swapped for the arena and back, then
            // the arena saved under a name is loaded and saved again.
            string[] commands = { "loadterrain(\"Arena.vox\")", "saveterrain(\"mine.vox\")", "loadterrain(\"Level1.vox\")", "loadterrain(\"mine.vox\")", "saveterrain(\"back.vox\")" };
            string visits = string.Concat(commands.Select(c => "key Tilde;type " + c + ";key Return;key Tilde;"));
            string folder = Game.NewFolder();
            // Tab types a tab. The on-screen keyboard (F1) types "b" (Right, Return) and accepts it
            // (End); Return runs it.
            string[] shows = Game.Run("frames 800;key Return;frames 300;" + visits
                + "key Tilde;type debugon();key Return;type 1+1;key Tab;key Return;key F1;key Right;key Return;key End;key Return;show;key Tilde;frames 2;show", folder).Split("Overlay Gui/GuiOverlay");

            Assert.Contains("NameError: name 'b' is not defined", shows[1]);
            Assert.Contains("text=\"   2\"", shows[1]);
            Assert.Contains("Panel DebugWindow", shows[2]);
            Assert.DoesNotContain("ConsoleWindow", shows[2]);
            byte[] arena = File.ReadAllBytes(Path.Combine(folder, "Terrain", "Arena.vox"));
            Assert.Equal(arena, File.ReadAllBytes(Path.Combine(folder, "Terrain", "mine.vox")));
            Assert.Equal(arena, File.ReadAllBytes(Path.Combine(folder, "Terrain", "back.vox")));
            Directory.Delete(folder, true);
        }
    }
}
