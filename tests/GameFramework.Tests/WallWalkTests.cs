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

        [Fact]
        public void TheWallWalkingGiftIsHeldWithShiftAndLetGoStandsThePlayerUpright()
        {
            // Level 1's ground with one still beetle, carrying the gift, 1200 ahead of the player,
            // where a charged rock kills it.
            string folder = Game.NewFolder();
            File.WriteAllText(Path.Combine(folder, "Scripts", "Levels.xml"), "<Script><GameFramework.DungeonMasterMachine.LevelInfo>"
                + "<GameFramework.DungeonMasterMachine.LevelInfoItem><Level>1</Level><Terrain>Level1.vox</Terrain><WaterLevel>3000</WaterLevel>"
                + "<Player><Pos>10000 4586 10000</Pos></Player><Props></Props><Enemies><Enemy><Type>Beetle</Type><Pos>11200 4500 10000</Pos>"
                + "<Gift>WallWalking</Gift></Enemy></Enemies></GameFramework.DungeonMasterMachine.LevelInfoItem></GameFramework.DungeonMasterMachine.LevelInfo></Script>");
            string enemies = Path.Combine(folder, "Scripts", "Enemies.xml");
            File.WriteAllText(enemies, File.ReadAllText(enemies).Replace("<Experience>50</Experience>", "<Experience>50</Experience><AggroRange>0</AggroRange>"));

            string[] shows = Game.Run("frames 800;key Return;frames 130;mousedown Right;frames 120;mouseup Right;click Left;frames 70;show;"
                + "down LeftShift;frames 120;show;up LeftShift;frames 120;show;scene", folder).Split("Overlay Gui/GuiOverlay");
            Directory.Delete(folder, true);

            Assert.Contains("text=\"You have gained the ability to walk on walls.", shows[1]);
            Assert.Equal(100, Charge(shows[1]));
            // Held, wall walking spends its charge; let go, the player walks again, which refills
            // it, upright: the camera looks level.
            Assert.InRange(Charge(shows[2]), 70, 90);
            Assert.True(Charge(shows[3]) > Charge(shows[2]));
            float up = float.Parse(Regex.Match(shows[3], @"camera=PlayerCam0 pos=\([^)]*\) dir=\([^,]*,([^,]*),").Groups[1].Value, CultureInfo.InvariantCulture);
            Assert.True(Math.Abs(up) < 0.01);
        }
    }
}
