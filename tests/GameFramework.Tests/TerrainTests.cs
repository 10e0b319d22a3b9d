/*
 * Covers terrain geometry and voxel data: the triangles one scalar cell yields, a VoxelMap saved
 * and loaded back, and the sphere tools raising, digging and painting level 1's ground as measured
 * by a vertical ray. World is the extent in world units that the map covers. The third test
 * reloads Level1.vox before its assertions, so the shared Global.Terrain is left as loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Axiom.Math;
using GameFramework.Graphics;
using Xunit;

namespace GameFramework.Tests
{
    public class TerrainTests
    {
        /// <summary>
        /// Dividing a world position by this and multiplying by map.Size gives a voxel index; the
        /// reverse turns a voxel into world units.
        /// </summary>
        static readonly Vector3 World = new Vector3(20000, 20000, 20000);

        // Made once, for the tests of this class.
        static TerrainPatch3d patch;

        [Fact]
        public void AScalarCellGivesNoTriangleAllInsideOrOutsideAndTwoWhenCutInHalf()
        {
            Engine.Start();
            patch = patch ?? new TerrainPatch3d(Global.Mgr, new Vector3(), new Int3(), null, 1, new Vector3(100, 100, 100), 1, 1);
            List<Triangle> tris = new List<Triangle>();
            // A 2x2x2 grid holds one cell's eight corner values, indexed x, y, z; all zero gives
            // no surface.
            float[,,] grid = new float[2, 2, 2];

            patch.GetTrisForScalarCell(grid, new Int3(), new Int3(), tris);
            Assert.Empty(tris);
            foreach (int i in Enumerable.Range(0, 8))
            {
                // For i from 0 to 7 these indexes cover every corner once; for example i = 6 gives
                // 0, 1, 1.
                grid[i % 2, i / 2 % 2, i / 4] = 1;
            }
            patch.GetTrisForScalarCell(grid, new Int3(), new Int3(), tris);
            // With every corner set to 1 the cell is wholly inside, so again no triangle; tris is
            // appended to, so it would still hold any earlier ones.
            Assert.Empty(tris);
            // Solid below, empty above: the surface is the cell's middle plane.
            grid[0, 1, 0] = grid[1, 1, 0] = grid[0, 1, 1] = grid[1, 1, 1] = 0;
            patch.GetTrisForScalarCell(grid, new Int3(), new Int3(), tris);
            // Two triangles make the square middle plane, and every vertex lies halfway up the
            // cell, at 50.
            Assert.Equal(2, tris.Count);
            Assert.All(tris.SelectMany(t => t.Points), p => Assert.Equal(50, p.y));
        }

        [Fact]
        public void SaveThenLoadGivesTheSameMapAndAMissingFileThrowsWithItsName()
        {
            Engine.Start();
            VoxelMap map = new VoxelMap();
            map.Load("Level2.vox");
            map.SetWorldData(World, new Vector3());
            // Raising and painting at one voxel makes the saved file differ from Level2.vox in
            // both amount and type data.
            map.ApplySphereTool(new Int3(64, 40, 64), 10, 0.2f);
            map.ApplySpherePaintTool(new Int3(64, 40, 64), 10, 2);
            map.Save("SaveLoadTest.vox");

            VoxelMap read = new VoxelMap();
            read.Load("SaveLoadTest.vox");
            read.SetWorldData(World, new Vector3());
            Assert.Equal(map.Size, read.Size);
            // The largest difference between matching voxels, taken over the whole map, must be
            // within 1e-5.
            Assert.InRange(map.AmountMap.Cast<float>().Zip(read.AmountMap.Cast<float>(), (a, b) => Math.Abs(a - b)).Max(), 0, 1e-5f);
            // Voxel 64, 40, 64 is scaled to world units by World.x / map.Size.x; for example, with
            // 128 voxels across, each voxel is 156.25 units.
            Vector3 painted = new Vector3(64, 40, 64) * World.x / map.Size.x;
            // Paint type 2 reads back as a one-hot Vector4 with z set.
            Assert.Equal(new Vector4(0, 0, 1, 0), read.GetTerrainTypeAtPos(painted));
            Assert.Equal(map.GetTerrainTypeAtPos(new Vector3()), read.GetTerrainTypeAtPos(new Vector3()));

            FileNotFoundException missing = Assert.Throws<FileNotFoundException>(() => read.Load("NoSuchTerrain.vox"));
            // The exception's message must name the file that was not found.
            Assert.Contains("NoSuchTerrain.vox", missing.Message);
        }

        [Fact]
        public void TheSphereToolsRaiseDigAndPaintTheSurfaceUnderAPoint()
        {
            Engine.Start();
            DungeonMaster.Instance.LoadTerrain("Level1.vox", Global.WaterHeight);
            Terrain3d terrain = Global.Terrain;
            VoxelMap map = terrain.VoxelMap;
            // Normals is private; a copy is taken so it can be compared once the terrain is loaded
            // again.
            var normals = (Dictionary<Int3, Vector3>)typeof(Terrain3d).GetField("Normals", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(terrain);
            var loaded = new Dictionary<Int3, Vector3>(normals);
            Func<float> surface = () =>
            {
                Vector3 point, normal;
                terrain.Update();
                // The ray runs from near the top of the world straight down at x and z of 10000,
                // and Update is called before each cast.
                Assert.True(terrain.GetWorldCollisionPoint(new Vector3(10000, 19990, 10000), new Vector3(10000, 10, 10000), out point, out normal));
                return point.y;
            };
            float ground = surface();
            // As the terrain tools turn a hit point into a voxel.
            Int3 voxel = new Int3(new Vector3(10000, ground, 10000) / World.x * map.Size.ToVector3());
            Vector4 type = map.GetTerrainTypeAtPos(new Vector3(10000, ground, 10000));

            map.ApplySphereTool(voxel, 8, 1);
            terrain.VoxelMap = map;
            float raised = surface();
            // The same radius with strength -1 digs, starting from the raised ground, so the
            // result is checked against the original ground.
            map.ApplySphereTool(voxel, 8, -1);
            terrain.VoxelMap = map;
            float dug = surface();
            // Painting with whichever of types 1 and 2 the point lacks ensures the type read back
            // differs from before.
            map.ApplySpherePaintTool(voxel, 2, type.y == 1 ? 2 : 1);
            Vector4 painted = map.GetTerrainTypeAtPos(new Vector3(10000, ground, 10000));
            // Reloading before any assertion restores the shared terrain even if one fails.
            DungeonMaster.Instance.LoadTerrain("Level1.vox", Global.WaterHeight);

            // By about the tool's radius, 8 voxels of 156 units, less the smoothing of the grid.
            Assert.InRange(raised, ground + 600, ground + 1400);
            Assert.InRange(dug, ground - 1700, ground - 800);
            Assert.NotEqual(type, painted);
            // The four type weights at a point add up to 1.
            Assert.Equal(1, painted.x + painted.y + painted.z + painted.w);
            // Each rebuilt patch takes back its old triangles' normals: loaded again, the shared
            // normals are as they were.
            Assert.All(loaded, n => Assert.InRange((normals[n.Key] - n.Value).Length, 0, 0.01f));
        }
    }
}
