/*
 * Builds a grid of terrain patches from one height map and picks, every frame, which detail level
 * each patch shows. The constructor makes one textured material and one parent node, and all
 * patches share both. CreateAll then places SizeX by SizeZ patches, each Scale world units square.
 * Update resamples only the patches flagged in a grid. FrameStarted culls patches against the
 * camera and chooses a level from view depth; a patch with a finer neighbour also shows that
 * neighbour's level.
 */
using System;
using Axiom.Core;
using Axiom.Math;
using Axiom.Input;
using Axiom.Graphics;
using GameFramework;

namespace GameFramework.Graphics
{
    class Terrain
    {
        /// <summary>
        /// Static counter appended to node and material names so each terrain's names differ; it is
        /// incremented at the end of the constructor.
        /// </summary>
        static int TerrainInd = 0;
        SceneNode TerrainNode;
        TerrainPatch[,] Patches;

        public int SizeX, SizeZ;
        float Scale;
        float ScaleRadius;
        SceneManager Mgr;

        Material material;

        /// <summary>
        /// LOD is quads per patch side, 2 to the power LOD2Pow; LOD2Pow is also the coarsest valid
        /// level index.
        /// </summary>
        int LOD, LOD2Pow;

        /// <summary>
        /// World extent of the whole grid; patches divide vertex positions by it to get height-map
        /// fractions.
        /// </summary>
        Vector3 Max;

        Camera Cam;

        public Terrain(SceneManager mgr, Camera cam, HeightMap map, SceneNode parentNode, string texfile, int sizex, int sizez, int lod2pow, float scale)
        {

            SizeX = sizex;
            SizeZ = sizez;
            Scale = scale;
            Mgr = mgr;
            Cam = cam;

            LOD2Pow = lod2pow;
            TerrainNode = parentNode.CreateChildSceneNode("TerrainNode" + TerrainInd.ToString());

            Patches = new TerrainPatch[sizex, sizez];


            this.LOD = (int)System.Math.Pow(2, lod2pow);

            material = Axiom.Graphics.MaterialManager.Instance.Create("TerrainMat" + TerrainInd.ToString());
            material.GetTechnique(0).GetPass(0).CreateTextureUnitState(texfile, 0);

            material.Lighting = true;

            material.Load();

            Max = new Vector3(sizex * scale, 0, sizez * scale);

            CreateAll(map);

            TerrainInd++;
        }

        public void CreateAll(HeightMap map)
        {
            int ix, iz;

            for (ix = 0; ix < SizeX; ix++)
            {
                for (iz = 0; iz < SizeZ; iz++)
                {

                    Vector3 Basis = new Vector3(ix * Scale, 0, iz * Scale);

                    // Patch (ix, iz) starts at (ix*Scale, 0, iz*Scale); with Scale 100, patch (2,
                    // 1) sits at (200, 0, 100).
                    Patches[ix, iz] = new TerrainPatch(Mgr, map, TerrainNode, material, LOD, Scale, Basis, Max);
                }
            }
        }
        public void Update(bool[,] updategrid, HeightMap map)
        {
            int ix, iz;

            for (ix = 0; ix < SizeX; ix++)
            {
                for (iz = 0; iz < SizeZ; iz++)
                {
                    // updategrid must be at least SizeX by SizeZ.
                    if (updategrid[ix, iz])
                    {
                        Patches[ix, iz].RefreshVertexHeights(map);
                    }
                }
            }
        }
        public void FrameStarted(object source, FrameEventArgs e)
        {
            Matrix4 viewmat = Cam.ViewMatrix;
            Matrix4 projmat = Cam.ProjectionMatrix;

            int ix, iz;
            for (ix = 0; ix < SizeX; ix++)
                for (iz = 0; iz < SizeZ; iz++)
                {

                    //Frustum culling.
                    if (!Cam.IsObjectVisible(Patches[ix, iz].CSphere))
                    {
                        // A culled patch keeps the ProposedRLOD of the last frame it was visible,
                        // and neighbours still read that value in the second pass.
                        Patches[ix, iz].Process = false;
                        continue;
                    }

                    Vector3 v = viewmat * Patches[ix, iz].Basis;

                    Patches[ix, iz].Process = true;

                    // Uses the view-space depth of the patch corner. The index rises by 2 per
                    // doubling of depth beyond 5000, so |z| 10000 gives 2 and 20000 gives 4.
                    // Nearer than 5000 the log is negative and clamps to 0, the finest level.
                    int Factor = (int)(System.Math.Log(System.Math.Abs(v.z / 5000), 2) * 2);

                    if (Factor < 0) Factor = 0;
                    // Keeps it a valid index into each patch's LODEntity list, which holds
                    // LOD2Pow+1 levels.
                    if (Factor > LOD2Pow) Factor = LOD2Pow;

                    Patches[ix, iz].ProposedRLOD = Factor;



                }

            for (int x = 0; x < SizeX; x++)
                for (int z = 0; z < SizeZ; z++)
                {
                    if (Patches[x, z].Process)
                    {

                        // Runs only after every level is proposed. Neighbours are tried in the
                        // order +x, -x, +z, -z, and only the first with a finer (lower) level is
                        // used; its level is attached beside the patch's own.
                        if (x < SizeX - 1 && Patches[x + 1, z].ProposedRLOD < Patches[x, z].ProposedRLOD)
                        {
                            Patches[x, z].SetDoubleRLOD(Patches[x, z].ProposedRLOD, Patches[x+1, z].ProposedRLOD);
                        }
                        else if (x > 0 && Patches[x - 1, z].ProposedRLOD < Patches[x, z].ProposedRLOD)
                        {
                            Patches[x, z].SetDoubleRLOD(Patches[x, z].ProposedRLOD, Patches[x-1, z].ProposedRLOD);
                        }
                        else if (z < SizeZ - 1 && Patches[x, z + 1].ProposedRLOD < Patches[x, z].ProposedRLOD)
                        {
                            Patches[x, z].SetDoubleRLOD(Patches[x, z].ProposedRLOD, Patches[x, z+1].ProposedRLOD);
                        }
                        else if (z > 0 && Patches[x, z - 1].ProposedRLOD < Patches[x, z].ProposedRLOD)
                        {
                            Patches[x, z].SetDoubleRLOD(Patches[x, z].ProposedRLOD, Patches[x, z-1].ProposedRLOD);
                        }
                        else
                        {
                            Patches[x, z].SetRLOD(Patches[x, z].ProposedRLOD);
                        }
                    }
                    else
                    {
                        Patches[x, z].Disable();
                    }
                }
        }
    }
}
