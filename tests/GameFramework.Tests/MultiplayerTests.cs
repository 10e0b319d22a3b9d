using System;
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
        /// A media folder whose Arena has one spawn point, on its grenade pick-up: spawn points are
        /// picked at random, and only Player 1 moves without a game pad, so a second player joining
        /// the game spawns where Player 1 has left, about 850 ahead once Player 1 has walked back
        /// for a second.
        /// </summary>
        static string OneSpawnPointArena()
        {
            return Game.NewFolderWithOneSpawnPoint("6000 4639 6000", "10000 4416 11000");
        }

        /// <summary>
        /// Plays a round again, up to three times, before its test fails: the Arena drops 100
        /// pick-ups at random places, and one may land where a rock or the grenade flies, which
        /// stops it there.
        /// </summary>
        static void Retried(Action round)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    round();
                    return;
                }
                catch (Exception) when (attempt < 3)
                {
                }
            }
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
            // Three Black Knights stand beside the Arena's spawn point.
            string folder = OneSpawnPointArena();
            string levels = Path.Combine(folder, "Scripts", "Levels.xml");
            string text = File.ReadAllText(levels);
            string knights = string.Concat(new[] { "10300 4400 11000", "10000 4400 11300", "10000 4400 10700" }.Select(p => "<Enemy><Type>BlackKnight</Type><Pos>" + p + "</Pos></Enemy>"));
            File.WriteAllText(levels, text.Insert(text.IndexOf("</Props>", text.IndexOf("Arena")) + 8, "<Enemies>" + knights + "</Enemies>"));
            // An Arena game, quit from Player 1's menu; new game, pause, quit to the menu; then
            // Multiplayer, Player 1 joins, readies, starts: the Arena is played again, with its
            // props, though the single-player game added the console's flags. Player 1 spawns on
            // the spawn point, and the knights kill it, which counts as a death alone.
            string output = Game.Run("frames 800;key Down;key Return;frames 30;key Return;frames 10;key Return;key Return;loaded;frames 60;key Escape;key Down;key Return;frames 30;show;"
                + "key Up;key Return;frames 200;key Escape;frames 10;key Q;frames 30;"
                + "key Down;key Return;frames 30;key Return;frames 10;key Return;key Return;frames 300;scene", folder);
            Directory.Delete(folder, true);
            Assert.DoesNotContain("Exception", output);
            string menu = output.Split("Overlay Gui/CursorOverlay")[0];
            Assert.Contains("Menu/NewGameButton", menu);
            Assert.DoesNotContain("PlayerInfoWindow0", menu);
            Assert.Contains("mesh=AlphaPalm0.mesh pos=(8000,3953,8000)", output);
            Assert.Matches(@"white_deity\.mesh pos=\(9940,[^,]*,11000\)", output);
        }

        [Fact]
        public void ASecondPlayerJoinsARunningDeathmatchWhichEndsAtTheKillLimit()
        {
            Retried(() =>
            {
                string folder = OneSpawnPointArena();
                // Kills 5, one round of Deathmatch; Player 1 alone readies and starts, on the grenade
                // pick-up. E E takes the grenade, which, thrown ahead and down, goes off where it
                // lands; Player 1 walks into its hole. Q Q takes the rocks again; Player 1 walks
                // back, jumps out of the hole and walks on past the spawn point, Player 2 joins there
                // with Add, and five rocks kill it.
                string output = Game.Run("frames 800;key Down;key Return;frames 30;key Down;key Down;key Left;key Return;frames 10;"
                    + "key Return;key Return;loaded;frames 60;key E;key E;show;move 0 500;click Left;frames 150;move 0 -500;scene;"
                    + "down W;frames 60;up W;frames 40;scene;key Q;key Q;down S;frames 80;" + string.Concat(Enumerable.Repeat("key Space;frames 10;", 12))
                    + "frames 80;up S;frames 60;key Add;frames 60;show;scene;" + Throws + "frames 30;show;click Left;frames 30;show", folder);
                Directory.Delete(folder, true);

                Assert.DoesNotContain("Exception", output);
                string[] shows = output.Split("Overlay Gui/GuiOverlay");
                Assert.Equal("Terrain Grenade", Text(shows[1], "WeaponLabel0"));
                float[] heights = Regex.Matches(shows[1], @"white_deity\.mesh pos=\([^,]*,([^,]*),").Select(m => float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)).ToArray();
                Assert.True(heights[1] < heights[0] - 400);
                // The split screen: Player 2's view is drawn, with its HUD, and both players stand,
                // some 950 apart.
                Assert.Contains("PlayerInfoWindow1", shows[2]);
                float[] xs = Regex.Matches(shows[2], @"white_deity\.mesh pos=\(([^,]*),").Select(m => float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)).ToArray();
                Assert.Equal(2, xs.Length);
                Assert.True(xs[1] - xs[0] > 800);
                Assert.Equal("5/0", Score(shows[3], 1));
                Assert.Equal("0/5", Score(shows[3], 2));
                Assert.Contains("Menu/NewGameButton", shows[4]);
            });
        }

        [Fact]
        public void ATeamDeathmatchEndsAtTheTeamKillLimitAndKeepsItsTeamsForTheNextRound()
        {
            Retried(() =>
            {
                string folder = OneSpawnPointArena();
                // Two rounds, kills 5, Team Deathmatch. In the lobby Player 1 joins; Player 2 joins,
                // picks the Black team and leaves again; Player 1 readies and starts alone, walks back,
                // and Player 2 joins the running game with Add. Five rocks win each round.
                string output = Game.Run("frames 800;key Down;key Return;frames 30;key Down;key Right;key Down;key Left;key Down;key Right;key Return;frames 10;"
                    + "key Return;key NumPad5;key NumPad6;key Decimal;key Return;key Return;loaded;frames 60;down S;frames 60;up S;frames 30;key Add;frames 60;"
                    + Throws + "frames 30;show;click Left;frames 60;scene;" + Throws + "frames 30;show;click Left;frames 30;show", folder);
                Directory.Delete(folder, true);

                Assert.DoesNotContain("Exception", output);
                string[] shows = output.Split("Overlay Gui/GuiOverlay");
                foreach (string win in new[] { shows[1], shows[2] })
                {
                    Assert.Equal("5/0", Score(win, 1));
                    Assert.Equal("0/5", Score(win, 2));
                }
                // The next round shows Player 2 in the Black team's model.
                Assert.Single(Regex.Matches(shows[1], "mesh=black_deity.mesh"));
                Assert.Contains("Menu/NewGameButton", shows[3]);
            });
        }
    }
}
