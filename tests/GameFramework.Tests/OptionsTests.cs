using System.IO;
using Xunit;

namespace GameFramework.Tests
{
    public class OptionsTests
    {
        const string ToAudio = "frames 800;key Down;key Down;key Down;key Return;frames 60;key Up;key Return;frames 30;";
        // Escape leaves a list, saving it; the next list is one Down below.
        const string ToVideo = "key Escape;frames 30;key Down;key Return;frames 30;";
        // The General context, then the Menu binding's primary slot.
        const string ToMenuKey = "key Escape;frames 30;key Down;key Return;frames 30;key Return;frames 30;key Right;";

        [Fact]
        public void ChangedSettingsAreWrittenAndShownAfterARestart()
        {
            string folder = Game.NewFolder();
            // A display file without the video mode: the game keeps its own, and writes it.
            string display = Path.Combine(folder, "Scripts", "DisplayOptions.xml");
            File.WriteAllText(display, File.ReadAllText(display).Replace("<VideoMode>800 x 600 @ 32-bit colour</VideoMode>", ""));
            // Volume 100% down to 90%, display mode on to Full Screen by a click on its ">", Menu
            // rebound to M; leaving the Controls list saves the bindings.
            Game.Run(ToAudio + "key Down;key Left;" + ToVideo + "move 210 -30;click Left;" + ToMenuKey + "key Return;key M;key Escape;frames 30;key Escape;frames 30", folder);

            Assert.Contains("<SoundVolume>90</SoundVolume>", File.ReadAllText(Path.Combine(folder, "Scripts", "AudioOptions.xml")));
            Assert.Contains("<FullScreen>Yes</FullScreen>", File.ReadAllText(display));
            Assert.Contains("<VideoMode>800 x 600 @ 32-bit colour</VideoMode>", File.ReadAllText(display));
            Assert.Matches(@"<Name>Menu</Name>\s*<Primary>\s*<Type>Keyboard</Type>\s*<Value>M</Value>", File.ReadAllText(Path.Combine(folder, "Scripts", "Bindings.xml")));

            // A game played first (paused with M, then quit) keeps the volume.
            string[] shows = Game.Run("frames 800;key Return;frames 130;key M;key Return;frames 5;" + ToAudio + "show;" + ToVideo + "show;" + ToMenuKey + "show", folder).Split("Overlay Gui/GuiOverlay");
            Assert.Matches("VolumeBox/Item .*text=\"90%\"", shows[1]);
            Assert.Matches("DisplayModeBox/Item .*text=\"Full Screen\"", shows[2]);
            Assert.Matches("Menu/PrimaryKeyLabel .*text=\"M\"", shows[3]);
            Directory.Delete(folder, true);
        }
    }
}
