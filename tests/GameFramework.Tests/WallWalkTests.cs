using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace GameFramework.Tests
{
    public class WallWalkTests
    {
        static int Charge(string show)
        {
            return int.Parse(Regex.Match(show, "Wall Walk Charge : (\\d+)/100").Groups[1].Value);
        }

        /// <summary>The player's position as `scene` prints it: component 1 is x, 2 is y.</summary>
        static float Player(string scene, int component)
        {
            return float.Parse(Regex.Match(scene, @"white_deity\.mesh pos=\(([^,]*),([^,]*),").Groups[component].Value, CultureInfo.InvariantCulture);
        }

        [Fact]
        public void TheWallWalkingGiftClimbsTheMesaWhileShiftIsHeldAndLetGoStandsThePlayerUpright()
        {
            // Level 1's ground before the mesa, whose wall, facing the player at x 14686, rises
            // sheer from 4900 to 6100 (walking stops against it at 5200) below a slope up to the
            // top at 6450; one still beetle, carrying the gift, 1200 ahead of the player, where a
            // charged rock kills it.
            string folder = Game.NewFolder();
            File.WriteAllText(Path.Combine(folder, "Scripts", "Levels.xml"), "<Script><GameFramework.DungeonMasterMachine.LevelInfo>"
                + "<GameFramework.DungeonMasterMachine.LevelInfoItem><Level>1</Level><Terrain>Level1.vox</Terrain><WaterLevel>3000</WaterLevel>"
                + "<Player><Pos>13000 4500 15800</Pos></Player><Props></Props><Enemies><Enemy><Type>Beetle</Type><Pos>14200 4653 15800</Pos>"
                + "<Gift>WallWalking</Gift></Enemy></Enemies></GameFramework.DungeonMasterMachine.LevelInfoItem></GameFramework.DungeonMasterMachine.LevelInfo></Script>");
            string enemies = Path.Combine(folder, "Scripts", "Enemies.xml");
            File.WriteAllText(enemies, File.ReadAllText(enemies).Replace("<Experience>50</Experience>", "<Experience>50</Experience><AggroRange>0</AggroRange>"));

            string[] shows = Game.Run("frames 800;key Return;frames 130;mousedown Right;frames 120;mouseup Right;click Left;frames 70;show;"
                + "down LeftShift;down W;frames 240;show;scene;up W;up LeftShift;frames 60;show;scene", folder).Split("Overlay Gui/GuiOverlay");
            Directory.Delete(folder, true);

            Assert.Contains("text=\"You have gained the ability to walk on walls.", shows[1]);
            Assert.Equal(100, Charge(shows[1]));
            // Held, wall walking spends its charge and carries the player up the wall.
            Assert.InRange(Charge(shows[2]), 50, 90);
            Assert.True(Player(shows[2], 2) > 5800);
            // Let go, the player walks again, which refills the charge, upright: the camera looks
            // level.
            Assert.True(Charge(shows[3]) > Charge(shows[2]));
            float up = float.Parse(Regex.Match(shows[3], @"camera=PlayerCam0 pos=\([^)]*\) dir=\([^,]*,([^,]*),").Groups[1].Value, CultureInfo.InvariantCulture);
            Assert.True(Math.Abs(up) < 0.01);
        }

        [Fact]
        public void OnTheSphereMapThePlayerWalksOntoAndOverTheBall()
        {
            // Sphere World with one spawn point, 4000 from the centre of the ball (radius 3500 at
            // 10000 6000 10000, sunk in ground at 3000), which Player 1, holding W, walks up, over
            // and down.
            string folder = Game.NewFolderWithOneSpawnPoint("4000 3200 4000", "6000 3200 10000");

            string[] scenes = Game.Run("frames 800;key Down;key Return;frames 30;key Right;key Return;frames 10;key Return;key Return;frames 300;"
                + "down W;frames 600;scene;frames 660;scene", folder).Split("Viewport 0");
            Directory.Delete(folder, true);

            Assert.True(Player(scenes[1], 2) > 9000);
            Assert.True(Player(scenes[2], 1) > 13500);
            Assert.True(Player(scenes[2], 2) < 3100);
        }
    }
}
