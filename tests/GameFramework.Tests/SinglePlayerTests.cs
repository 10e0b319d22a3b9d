using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace GameFramework.Tests
{
    /// <summary>
    /// The single-player jobs, each played from the start command: a new game, rock throwing, the
    /// enemies, experience, the levels and the pause screen.
    /// </summary>
    public class SinglePlayerTests
    {
        /// <summary>New Game, the selected button in the menu: the loading screen, then level 1.</summary>
        const string Start = "key Return;frames 130;";

        /// <summary>The splash, then a new game.</summary>
        const string NewGame = "frames 800;" + Start;

        /// <summary>Turns the view 18 degrees down, where it stays (across levels and games).</summary>
        const string Aim = "move 0 140;";

        /// <summary>
        /// Fire 2 held two seconds charges a rock fully and Fire throws it, 4.5 s into a level when
        /// it follows Start, or 70 frames after the throw that ended the level before. With the view
        /// turned down by Aim, the rock comes down on what stands 700 ahead.
        /// </summary>
        const string Throw = "frames 80;mousedown Right;frames 120;mouseup Right;click Left;";

        const string Beetle = "<Enemy><Type>Beetle</Type><Pos>10700 4500 10000</Pos></Enemy>";

        /// <summary>Beetles that wait where they stand until hit.</summary>
        const string StillBeetles = "<Experience>50</Experience><AggroRange>0</AggroRange>";

        /// <summary>
        /// A game folder whose levels 1 to 3 are level 1's ground with the player at its start, a
        /// palm that tells the level (at z 8000, 9000, 10000), and the given props and enemies.
        /// Beetles there get `beetle` in place of their experience (Enemies.xml).
        /// </summary>
        static string Folder(string enemies, string props = "", string beetle = "<Experience>50</Experience>")
        {
            string folder = Game.NewFolder();
            string level = "<GameFramework.DungeonMasterMachine.LevelInfoItem><Level>{0}</Level><Terrain>Level1.vox</Terrain>"
                + "<WaterLevel>3000</WaterLevel><Player><Pos>10000 4586 10000</Pos></Player><Props><Prop><Type>Tree0</Type>"
                + "<Pos>8000 4400 {1}</Pos></Prop>{2}</Props><Enemies>{3}</Enemies></GameFramework.DungeonMasterMachine.LevelInfoItem>";
            File.WriteAllText(Path.Combine(folder, "Scripts", "Levels.xml"), "<Script><GameFramework.DungeonMasterMachine.LevelInfo>"
                + string.Concat(new[] { 1, 2, 3 }.Select(n => string.Format(level, n, 7000 + 1000 * n, props, enemies)))
                + "</GameFramework.DungeonMasterMachine.LevelInfo></Script>");
            string file = Path.Combine(folder, "Scripts", "Enemies.xml");
            File.WriteAllText(file, File.ReadAllText(file).Replace("<Experience>50</Experience>", beetle));
            return folder;
        }

        /// <summary>Runs the game in the folder, which is then removed.</summary>
        static string Run(string commands, string folder)
        {
            string output = Game.Run(commands, folder);
            Directory.Delete(folder, true);
            return output;
        }

        /// <summary>What each `show` and `scene` printed, in order.</summary>
        static string[] Parts(string output)
        {
            return Regex.Split(output, "(?=Overlay Gui/GuiOverlay|Viewport 0 )").Skip(1).ToArray();
        }

        /// <summary>The x, y, z a scene printed for the first entity of the mesh.</summary>
        static float[] Position(string scene, string mesh)
        {
            string xyz = Regex.Match(scene, Regex.Escape(mesh) + @" pos=\(([^)]*)\)").Groups[1].Value;
            return xyz.Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
        }

        [Fact]
        public void NewGameLoadsLevelOneWhereTurningAndWalkingMoveThePlayerAndCamera()
        {
            // New Game goes through the loading screen into level 1. The mouse turns the
            // player 50 degrees right and W walks it through the health pick-up ahead. Standing,
            // it jumps.
            string[] parts = Parts(Game.Run("frames 800;key Return;frames 30;show;frames 110;scene;move 385 0;down W;frames 100;up W;scene;"
                + "frames 30;scene;key Space;frames 10;scene"));

            Assert.Contains("LoadingWindow", parts[0]);
            foreach (string mesh in new[] { "white_deity", "AlphaPalm0", "boulder", "beetle", "black_deity", "rockmonster" })
            {
                Assert.Contains(mesh + ".mesh", parts[1]);
            }
            // The pick-ups have come down onto the ground: the grenade one from 4424 to 4372, the
            // flamethrower one from 4160 to 4128 (not through it).
            Assert.Matches(@"pos=\(11000,43\d\d(\.\d)?,11200\)", parts[1]);
            Assert.Matches(@"pos=\(9400,41\d\d(\.\d)?,9300\)", parts[1]);
            Assert.Contains("dir=(1,0,-0)", parts[1]);
            Assert.DoesNotContain("dir=(1,0,-0)", parts[2]);
            float[] start = Position(parts[1], "white_deity.mesh"), walked = Position(parts[2], "white_deity.mesh");
            Assert.True(walked[0] > start[0] + 300 && walked[2] > start[2] + 300);
            Assert.Matches(@"pos=\(10500,[\d.]+,10600\)", parts[1]);
            Assert.DoesNotMatch(@"pos=\(10500,[\d.]+,10600\)", parts[2]);
            Assert.True(Position(parts[4], "white_deity.mesh")[1] > Position(parts[3], "white_deity.mesh")[1] + 100);
        }

        [Fact]
        public void EachMainMenuButtonReachesItsScreenAndEachScreenReturns()
        {
            // Down and Return: Multiplayer, Level Editor and Options, each left with Escape, and
            // Credits, left with its Back button, which leaves the menu on Credits. The mouse clicks
            // Exit, and Return takes Cancel; Exit opens again, and each opening and Cancel moves
            // its window.
            string[] shows = Game.Run("frames 800;key Down;key Return;frames 60;show;key Escape;frames 60;show;"
                + "key Down;key Return;frames 60;show;key Escape;frames 60;show;key Down;key Return;frames 60;show;key Escape;frames 60;show;"
                + "key Down;key Return;frames 60;show;key Return;frames 60;show;move 300 395;click Left;frames 60;show;key Return;frames 60;show;"
                + "key Return;frames 2;show;frames 60;show;key Return;frames 2;show")
                .Split("Overlay Gui/GuiOverlay").Skip(1).ToArray();

            string[] screens = { "MultiplayerSetupWindow", "LevelEditorInfoWindow", "OptionsWindow", "CreditsWindow", "ExitWindow" };
            for (int i = 0; i < screens.Length; i++)
            {
                Assert.Contains(screens[i], shows[2 * i]);
                Assert.DoesNotContain("MenuWindow", shows[2 * i]);
                Assert.Contains("text=\"New Game\"", shows[2 * i + 1]);
                Assert.DoesNotContain(screens[i], shows[2 * i + 1]);
            }
            Assert.Matches("CreditsButton .*wmc.button.focus", shows[7]);
            foreach (int moving in new[] { 10, 12 })
            {
                Assert.Contains("Exit/DisplayWindow", shows[moving]);
                Assert.DoesNotContain("Exit/FinalDisplay", shows[moving]);
            }
        }

        [Fact]
        public void AChargedRockFliesAndKillsTheBeetleItHits()
        {
            string[] parts = Parts(Run(NewGame + Aim + "frames 80;mousedown Right;frames 120;show;mouseup Right;click Left;scene;frames 4;scene;frames 60;scene;key Escape;show",
                Folder(Beetle, beetle: StillBeetles)));

            Assert.Contains("Rock Thrower : 200/200", parts[0]);
            float[] thrown = Position(parts[1], "rock.mesh"), flying = Position(parts[2], "rock.mesh");
            Assert.True(flying[0] > thrown[0] + 200 && flying[1] < thrown[1]);
            Assert.DoesNotContain("rock.mesh", parts[3]);
            Assert.Contains("Experience: 50", parts[4]);
        }

        [Fact]
        public void ABeetleBitesAKnightBurnsAndARockMonsterThrowsRocksAtThePlayer()
        {
            // Each alone behind-left of the player, for 4 s: a bite takes 1, a flame 10 each half
            // second, a rock 5 (the rock monster smashes, for 1, only when closer).
            string Health(string enemy)
            {
                string shown = Run(NewGame + "frames 170;show", Folder("<Enemy><Type>" + enemy + "</Type><Pos>9500 4600 9500</Pos></Enemy>"));
                return Regex.Match(shown, @"Health: \d+/100").Value;
            }

            Assert.Matches("Health: 9[5-9]/", Health("Beetle"));
            Assert.Matches("Health: [1-9]0/", Health("BlackKnight"));
            Assert.Equal("Health: 95/100", Health("RockMonster"));
        }

        [Fact]
        public void KillingEnemiesLevelsUpAndLevelTwoBringsTheTerrainPowerThatDigsAndRaises()
        {
            // One rock kills both beetles; E takes the terrain weapon, the mouse aims it down at the
            // ground near a rock prop, and Fire digs, Fire 2 raises, Fire digs again. A new game
            // after it starts with a new player.
            string dig = "mousedown Left;frames 6;mouseup Left;frames 10;scene;";
            string[] parts = Parts(Run(NewGame + Aim + Throw + "frames 30;show;key Escape;frames 5;key E;move 0 320;"
                + dig + "mousedown Right;frames 6;mouseup Right;frames 10;scene;" + dig + "show;key Escape;show;key Return;frames 5;" + Start + "key Escape;show",
                Folder(Beetle + Beetle, "<Prop><Type>Rock</Type><Pos>10400 4400 10500</Pos></Prop>", StillBeetles)));

            Assert.Contains("You've Reached Level 2!", parts[0]);
            Assert.Contains("You have gained 5 Max HP", parts[0]);
            Assert.Contains("You learned the Terrain Manipulation power", parts[0]);
            float dug = Position(parts[1], "rock.mesh")[1], raised = Position(parts[2], "rock.mesh")[1], dugAgain = Position(parts[3], "rock.mesh")[1];
            Assert.True(raised > dug + 100 && dugAgain < raised - 100);
            Assert.Contains("Terrain Manipulator", parts[4]);
            Assert.Contains("Experience: 100", parts[5]);
            Assert.Contains("Level: 1\nExperience: 0\nNext Level: 100\nMax Health: 100", parts[6]);
            Assert.DoesNotContain("Terrain Manipulator", parts[6]);
        }

        [Fact]
        public void KillingEachBossLoadsTheNextLevelAndTheThirdWinsTheGame()
        {
            // Each level's boss is a still beetle (worth no experience, so no level-up screen
            // comes between); the next level starts as it dies. The menu after the win offers no
            // Resume; a second game is won too.
            string win = Throw + "frames 70;scene;" + Throw + "frames 70;scene;" + Throw + "frames 30;show;";
            string[] parts = Parts(Run(NewGame + Aim + win + "key Escape;frames 5;show;" + Start + win,
                Folder("<Boss><Type>Beetle</Type><Pos>10700 4500 10000</Pos></Boss>", beetle: "<Experience>0</Experience><AggroRange>0</AggroRange>")));

            Assert.Contains("AlphaPalm0.mesh pos=(8000,4400,9000)", parts[0]);
            Assert.Contains("AlphaPalm0.mesh pos=(8000,4400,10000)", parts[1]);
            Assert.Contains("You Win!", parts[2]);
            Assert.Contains("text=\"New Game\"", parts[3]);
            Assert.DoesNotContain("Resume", parts[3]);
            Assert.Contains("You Win!", parts[6]);
        }

        [Fact]
        public void DyingEndsTheGameAndTheNextGameIsPlayedAfresh()
        {
            // Three black knights burn the player down. After the game-over screen, the menu
            // offers no Resume; a new game, paused and quit, is offered for Resume, and the
            // knights burn the player down again.
            string knights = "<Enemy><Type>BlackKnight</Type><Pos>11500 4500 10000</Pos></Enemy><Enemy><Type>BlackKnight</Type><Pos>8500 4500 10000</Pos></Enemy>"
                + "<Enemy><Type>BlackKnight</Type><Pos>10000 4500 11500</Pos></Enemy>";
            string[] shows = Run(NewGame + "frames 300;show;key Escape;frames 5;show;" + Start + "key Escape;key Return;frames 5;show;"
                + "key Down;key Down;key Down;key Down;key Down;key Down;key Return;frames 300;show", Folder(knights))
                .Split("Overlay Gui/GuiOverlay").Skip(1).ToArray();

            Assert.Contains("You Lose!", shows[0]);
            Assert.Contains("text=\"New Game\"", shows[1]);
            Assert.DoesNotContain("Resume", shows[1]);
            Assert.Contains("text=\"Resume\"", shows[2]);
            Assert.Contains("You Lose!", shows[3]);
        }

        [Fact]
        public void PauseShowsTheStatsMenuResumesAndQuitLeavesTheGameToResumeFromTheMenu()
        {
            // W walks the player a little way; Escape pauses and resumes; Escape and Return (on
            // Quit) go to the menu, where Down six times reaches Resume; the resumed game quits
            // to the menu again.
            string[] parts = Parts(Game.Run(NewGame + "down W;frames 60;up W;frames 60;scene;key Escape;show;key Escape;frames 5;show;"
                + "key Escape;key Return;frames 5;show;key Down;key Down;key Down;key Down;key Down;key Down;key Return;frames 5;show;scene;"
                + "key Escape;frames 5;key Return;frames 5;show"));

            Assert.Contains("PauseWindow", parts[1]);
            Assert.Contains("Level: 1\nExperience: 0\nNext Level: 100\nMax Health: 100", parts[1]);
            Assert.Contains("PlayerInfoWindow0", parts[2]);
            Assert.DoesNotContain("PauseWindow", parts[2]);
            Assert.Contains("text=\"Resume\"", parts[3]);
            // Play goes on from where it was paused, with no new load (which would put the player
            // back at 9940).
            Assert.Contains("PlayerInfoWindow0", parts[4]);
            Assert.DoesNotContain("LoadingWindow", parts[4]);
            float[] paused = Position(parts[0], "white_deity.mesh"), resumed = Position(parts[5], "white_deity.mesh");
            Assert.True(paused[0] > 10400);
            Assert.InRange(resumed[0] - paused[0], -100, 100);
            Assert.Contains("text=\"New Game\"", parts[6]);
            Assert.DoesNotContain("PauseWindow", parts[6]);
        }
    }
}
