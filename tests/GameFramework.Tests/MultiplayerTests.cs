using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace GameFramework.Tests
{
    public class MultiplayerTests
    {
        /// <summary>
        /// Five times, Player 1 charges a rock for two seconds, enough to kill (100 damage), and
        /// throws it.
        /// </summary>
        static readonly string Throws = string.Concat(Enumerable.Repeat("mousedown Right;frames 125;mouseup Right;click Left;frames 3;", 5));

        /// <summary>
        /// A media folder whose Arena has one spawn point, on its grenade pick-up, so that all
        /// players start and respawn where Player 1's rock, thrown from there, hits them. The
        /// tests hold Freeze (F) so that the players' physics bodies do not push them apart.
        /// </summary>
        static string OneSpawnPointArena()
        {
            string folder = Game.NewFolder();
            string levels = Path.Combine(folder, "Scripts", "Levels.xml");
            string text = File.ReadAllText(levels);
            int first = text.IndexOf("<Pos>6000 4639 6000</Pos>");
            File.WriteAllText(levels, text.Remove(first, text.IndexOf("</SpawnPoints>", first) - first).Insert(first, "<Pos>10000 4416 11000</Pos>"));
            return folder;
        }

        static string Text(string show, string label)
        {
            return Regex.Match(show, Regex.Escape(label) + " .*text=\"([^\"]*)\"").Groups[1].Value;
        }

        /// <summary>The kills and deaths the win screen shows for a player, as "kills/deaths".</summary>
        static string Score(string show, int player)
        {
            string row = Regex.Match(show, "MultWinLabelPlayerPlayer(\\d) .*text=\"Player " + player + "\"").Groups[1].Value;
            return Text(show, "MultWinLabelKillsPlayer" + row) + "/" + Text(show, "MultWinLabelDeathsPlayer" + row);
        }

        [Fact]
        public void MultiplayerStartsAfterASinglePlayerGame()
        {
            // New game, pause, quit to the menu; then Multiplayer, Player 1 joins, readies, starts:
            // the Arena is played, though the single-player game added the console's flags.
            string output = Game.Run("frames 800;key Return;frames 200;key Escape;frames 10;key Q;frames 30;"
                + "key Down;key Return;frames 30;key Return;frames 10;key Return;key Return;frames 300;scene");
            Assert.DoesNotContain("Exception", output);
            Assert.Contains("mesh=AlphaPalm0.mesh pos=(8000,3953,8000)", output);
        }

        [Fact]
        public void ASecondPlayerJoinsARunningDeathmatchWhichEndsAtTheKillLimit()
        {
            string folder = OneSpawnPointArena();
            // Kills 5, one round of Deathmatch; Player 1 alone readies and starts. E E takes the
            // grenade from the pick-up, thrown down it goes off after two seconds; Q Q takes the
            // rocks again, and Player 2 joins with Add.
            string output = Game.Run("frames 800;key Down;key Return;frames 30;key Down;key Down;key Left;key Return;frames 10;"
                + "key Return;down F;key Return;frames 300;key E;key E;show;scene;move 0 600;click Left;frames 150;scene;"
                + "move 0 -600;key Q;key Q;key Add;frames 60;show;scene;" + Throws + "frames 30;show;click Left;frames 30;show", folder);
            Directory.Delete(folder, true);

            Assert.DoesNotContain("Exception", output);
            string[] shows = output.Split("Overlay Gui/GuiOverlay");
            Assert.Equal("Terrain Grenade", Text(shows[1], "WeaponLabel0"));
            // The player stands in the grenade's hole.
            float[] heights = Regex.Matches(shows[1], @"white_deity\.mesh pos=\([^,]*,([^,]*),").Select(m => float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)).ToArray();
            Assert.True(heights[1] < heights[0] - 200);
            // The split screen: Player 2's view is drawn, with its HUD, and both players stand.
            Assert.Contains("PlayerInfoWindow1", shows[2]);
            Assert.Equal(2, Regex.Matches(shows[2], "mesh=white_deity.mesh").Count);
            Assert.Equal("5/0", Score(shows[3], 1));
            Assert.Equal("0/5", Score(shows[3], 2));
            Assert.Contains("Menu/NewGameButton", shows[4]);
        }

        [Fact]
        public void ATeamDeathmatchCountsNoTeammateKillsAndKeepsItsTeamsForTheNextRound()
        {
            string folder = OneSpawnPointArena();
            // Player 3 gets a key for Select, to join without a game pad.
            string bindings = Path.Combine(folder, "Scripts", "Bindings.xml");
            string text = File.ReadAllText(bindings);
            int select = text.IndexOf("<Value>A</Value></Primary>", text.IndexOf("<Name>Player3</Name>")) + 26;
            File.WriteAllText(bindings, text.Insert(select, "<Secondary><Type>Keyboard</Type><Value>NumPad7</Value></Secondary>"));
            // Two rounds, kills 5, Team Deathmatch; Player 1 readies, Player 2 joins on the Black
            // team and readies, Player 3 joins on Player 1's team and readies; Player 1 starts.
            // Each rock kills Players 2 and 3, who stand together; Player 3's deaths count nothing,
            // so Player 1 has 5 kills when Player 2 dies the fifth time, in each round.
            string output = Game.Run("frames 800;key Down;key Return;frames 30;key Down;key Right;key Down;key Left;key Down;key Right;key Return;frames 10;"
                + "key Return;key NumPad5;key NumPad6;key NumPad5;key NumPad7;key NumPad7;down F;key Return;frames 300;scene;"
                + Throws + "frames 30;show;click Left;frames 60;" + Throws + "frames 30;show;click Left;frames 30;show", folder);
            Directory.Delete(folder, true);

            Assert.DoesNotContain("Exception", output);
            string[] shows = output.Split("Overlay Gui/GuiOverlay");
            Assert.Single(Regex.Matches(shows[0], "mesh=black_deity.mesh"));
            Assert.Equal(2, Regex.Matches(shows[0], "mesh=white_deity.mesh").Count);
            foreach (string win in new[] { shows[1], shows[2] })
            {
                Assert.Equal("5/0", Score(win, 1));
                Assert.Equal("0/5", Score(win, 2));
            }
            Assert.Contains("Menu/NewGameButton", shows[3]);
        }
    }
}
