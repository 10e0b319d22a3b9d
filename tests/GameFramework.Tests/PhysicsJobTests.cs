using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace GameFramework.Tests
{
    public class PhysicsJobTests
    {
        static string[] Rocks(string scene)
        {
            return Regex.Matches(scene, @"PhysicsObject\d+ mesh=rock\.mesh pos=\(.*\)").Select(m => m.Value).ToArray();
        }

        static float Height(string rock)
        {
            return float.Parse(rock.Split(',')[1], CultureInfo.InvariantCulture);
        }

        [Fact]
        public void TwentyRocksDropOntoTheTerrainAndFreezeHoldsThem()
        {
            // Multiplayer on the first map: Player1 joins, readies and starts; P drops the rocks,
            // F is held.
            string[] scenes = Game.Run("frames 800;key Down;key Return;frames 60;key Return;frames 30;key Return;key Return;key Return;frames 120;"
                + "key P;scene;frames 120;scene;down F;frames 60;scene").Split("Viewport 0");

            string[] dropped = Rocks(scenes[1]), landed = Rocks(scenes[2]);
            Assert.Equal(20, dropped.Length);
            // They have come down (the spawn point is random, so one may roll up a slope) and
            // rest on the ground, whose lowest point is near 3400, instead of falling through.
            Assert.True(landed.Average(Height) < dropped.Average(Height) - 100);
            Assert.All(landed, r => Assert.True(Height(r) > 3000));
            Assert.Equal(landed, Rocks(scenes[3]));
        }
    }
}
