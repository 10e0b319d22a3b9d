using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace GameFramework.Tests
{
    public class LevelEditorTests
    {
        static string[] Palms(string scene)
        {
            return Regex.Matches(scene, @"mesh=AlphaPalm0\.mesh pos=\(.*\)").Select(m => m.Value).OrderBy(p => p).ToArray();
        }

        static float KnightHeight(string scene)
        {
            return float.Parse(Regex.Match(scene, @"black_deity\.mesh pos=\([^,]*,([^,]*),").Groups[1].Value, CultureInfo.InvariantCulture);
        }

        [Fact]
        public void ALevelMadeInTheEditorIsSavedAndPlayedAsAMultiplayerMap()
        {
            string folder = Game.NewFolder();
            // The multiplayer setup is opened first, and again once the level is saved.
            string editor = Game.Run("frames 800;key Down;key Return;frames 30;key Escape;frames 10;key Down;key Return;frames 60;move 0 200;"
                // PropPlacer: a click takes the selected Tree0 and a second drops it; Up wraps to
                // the list's last entry, the BlackKnight.
                + "click Left;frames 5;click Left;move 60 0;key Up;click Left;frames 5;click Left;"
                // Q twice: the TreePlacer plants and grows a tree; Q: the painter, Right picks
                // the next paint; Q: the TerrainWeapon, Right raises the ground.
                + "key Q;key Q;move -120 0;mousedown Left;frames 30;mouseup Left;key Q;click Right;mousedown Left;frames 10;mouseup Left;"
                + "key Q;mousedown Right;frames 30;mouseup Right;scene;key Escape;frames 30;key Up;key Return;frames 30;key Right;key Right;show", folder);
            Assert.Matches("MapSelectBox/Item .*text=\"UserDefinedLevel\"", editor);

            XElement level = XDocument.Load(Path.Combine(folder, "Scripts", "Levels.xml")).Descendants("GameFramework.DungeonMasterMachine.LevelInfoItem")
                .Single(l => (string)l.Element("LevelName") == "UserDefinedLevel");
            Assert.Equal(new[] { "Tree0", "Tree0" }, level.Descendants("Prop").Select(p => (string)p.Element("Type")));
            Assert.Equal(new[] { "BlackKnight" }, level.Descendants("Enemy").Select(e => (string)e.Element("Type")));
            // The other levels are written back whole, level 1's gift too.
            Assert.Contains("<Gift>WallWalking</Gift>", File.ReadAllText(Path.Combine(folder, "Scripts", "Levels.xml")));
            Assert.NotEqual(File.ReadAllBytes(Path.Combine(folder, "Terrain", "Level1.vox")), File.ReadAllBytes(Path.Combine(folder, "Terrain", (string)level.Element("Terrain"))));

            // After a restart: the third map, Player1 joins, readies and starts.
            string game = Game.Run("frames 800;key Down;key Return;frames 60;key Right;key Right;show;key Return;frames 30;key Return;key Return;key Return;frames 120;scene", folder);
            Assert.Matches("MapSelectBox/Item .*text=\"UserDefinedLevel\"", game);
            Assert.Equal(Palms(editor), Palms(game));
            Assert.Equal(2, Palms(game).Length);
            // The knight stands where it was placed, on the raised ground; on level 1's terrain
            // it would fall some 700 units.
            Assert.InRange(KnightHeight(game) - KnightHeight(editor), -200, 200);
            Directory.Delete(folder, true);
        }
    }
}
