/*
 * Turns a voxel amount map into a cube of NPatches per side of terrain patches that share one
 * material and one normal table. The constructor averages the voxel amounts into the finest scalar
 * grid, which has NPatches·NLod cells plus one per side. It then has every patch prepare from that
 * grid and, in a second loop, set itself up. Assigning VoxelMap only raises a flag; the next
 * Update re-averages just the grid cells touched by the map's recorded updates and refreshes the
 * patches they fall in. Collision queries convert world points to patch units and ask the patches
 * that a segment crosses, in order, using Rasterizer.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Axiom.Core;
using Axiom.Graphics;
using Axiom.Math;
//AXIOM USES SINGLES. RESPECT THAT FACT.

namespace GameFramework.Graphics
{
    class Terrain3d
    {
        //patches
        TerrainPatch3d[, ,] Patches;
        int NPatches;//per side
        //material used by patches
        Material Mat;
        //reference to camera for calcs
        Camera Cam;
        int NLod;
        Vector3 Extents;
        Vector3 Offset;

        /// <summary>
        /// One scalar grid slot per level of detail; only the last slot, the finest grid, is
        /// assigned here.
        /// </summary>
        float[][, ,] ScalarMaps;
        /// <summary>
        /// Counts terrains built so that each one gets its own material name.
        /// </summary>
        static int TerrainInd = 0;

        VoxelMap VMap;
        /// <summary>
        /// Normal table keyed by integer coordinates, filled during construction and handed to
        /// every patch refresh.
        /// </summary>
        Dictionary<Int3, Vector3> Normals;


        /// <summary>
        /// Update uses its reciprocal as a uniform scale applied with the camera view.
        /// </summary>
        public float ProjectTextureSize;

        /// <summary>
        /// Lets the VoxelMap setter put off the costly rebuild until the next Update.
        /// </summary>
        private bool updateNeeded = false;

        public  Terrain3d(SceneManager mgr, Camera cam, VoxelMap v, int basedetail, int nlod, string texfile, Vector3 extents, Vector3 offset, int nrepeats)
        {
            NLod = nlod;
            Cam = cam;
            Extents = extents;
            VMap = v;
            NPatches = basedetail;
            Patches = new TerrainPatch3d[NPatches, NPatches, NPatches];

            ScalarMaps = new float[nlod][, , ]; //we only know the highest level.

            // basedetail becomes the finest grid's cells per side; e.g. 4 patches and 3 levels
            // give 12, and the grid is filled with 13 samples per side.
            basedetail = NPatches * nlod;

            ScalarMaps[nlod - 1] = FillScalarGridFromVoxMap(v, basedetail + 1);

            Mat = MaterialManager.Instance.Create("Terrain3dMat" + TerrainInd.ToString());
            Mat.GetTechnique(0).GetPass(0).CreateTextureUnitState(texfile, 0);
            Mat.Lighting = true;
            Mat.Load();

            // Local table that both patch loops fill and that is stored in the field only once
            // construction is done.
            Dictionary<Int3, Vector3> Normals = new Dictionary<Int3, Vector3>(); 
            for (int i = 0; i < NPatches; i++)
                for (int j = 0; j < NPatches; j++)
                    for (int k = 0; k < NPatches; k++)
                    {
                        // Patch origin is its index times one patch's size; e.g. patch (1,0,2) of
                        // 4 per side over extents 100 starts at (25,0,50).
                        Patches[i, j, k] = new TerrainPatch3d(mgr, new Vector3(i, j, k) * extents / NPatches, new Int3(i, j, k), Mat, nlod, extents, NPatches, nrepeats);
                        Patches[i, j, k].PrepareFromScalarGrid(ScalarMaps[nlod - 1],nlod - 1, v, Normals);
                    }
            // Setup runs in a separate loop, after every patch has prepared, so each setup sees
            // what all the patches put into the shared normal table.
            for (int i = 0; i < NPatches; i++)
                for (int j = 0; j < NPatches; j++)
                    for (int k = 0; k < NPatches; k++)
                    {
                        Patches[i, j, k].SetupFromScalarGrid(nlod - 1, v, Normals);
                    }
            this.Normals = Normals;
            // Incremented only after the material name has been taken.
            TerrainInd++;
        }
        public Vector3 TerrainExtents
        {
            get { return Extents; }
        }
        public VoxelMap VoxelMap
        {
            get
            {
                return VMap;
            }
            set
            {
                updateNeeded = true;
                VMap = value;
            }
        }

        public void DisableAll()
        {
            for (int i = 0; i < NPatches; i++)
                for (int j = 0; j < NPatches; j++)
                    for (int k = 0; k < NPatches; k++)
                    {
                        Patches[i, j, k].Disable();
                    }
        }

        public void Update()
        {
            // Pending voxel changes are applied first and the flag is cleared, so each assignment
            // triggers a single rebuild.
            if (updateNeeded)
            {
                UpdateFromVoxMap(VMap);
                updateNeeded = false;
            }
            Matrix4 view = Global.Cam.ViewMatrix;
            Matrix4 scalemat = Matrix4.Identity;
            float scale = ProjectTextureSize;
            scalemat.Scale = new Vector3(1 / scale, 1 / scale, 1 / scale);
            Matrix4 projectionmat = scalemat *  view;
            for (int i = 0; i < NPatches; i++)
                for (int j = 0; j < NPatches; j++)
                    for (int k = 0; k < NPatches; k++)
                    {
                    }
        }
        public void Attach()
        {
            foreach (TerrainPatch3d patch in Patches)
            {
                patch.Attach();
                // Each patch starts at render level of detail 0 when it is attached.
                patch.SetRLOD(0);
            }
        }
        public void Detach()
        {
            foreach (TerrainPatch3d patch in Patches)
            {                
                patch.Detach();
            }
        }

        /// <summary>
        /// Re-averages only the cells the update mask marks. Here unit is voxels per cell; e.g. a
        /// map 64 voxels wide with 13 cells gives about 4.92.
        /// </summary>
        public void UpdateScalarGridFromVoxMap(VoxelMap v, float[, ,] scalargrid,int size)
        {
            bool[, ,] updates = FormUpdateGridFromVoxMap(v, size);
            Vector3 unit = v.Size.ToVector3() / size;
            Int3 c;
            for (c.x = 0; c.x < size; c.x++)
                for (c.y = 0; c.y < size; c.y++)
                    for (c.z = 0; c.z < size; c.z++)
                        if (updates[c.x, c.y, c.z])
                        {
                            FillScalarGridCellFromVoxMap(v, c, scalargrid, unit);
                        }
        }

        /// <summary>
        /// Averages voxel amounts over the cell's box in voxel space, weighting each voxel by the
        /// part of it that the box covers. The loop variables start at the box's fractional edge
        /// and then jump to each following whole voxel boundary, while gridend clips the voxel to
        /// the box. E.g. with unit 2.5, cell 1 spans 2.5 to 5.0 on one axis and takes half of voxel
        /// 2 plus voxels 3 and 4 whole, divided by 2.5.
        /// </summary>
        public void FillScalarGridCellFromVoxMap(VoxelMap v, Int3 ind, float[, ,] scalargrid, Vector3 unit)
        {
            Vector3 start = new Vector3(ind.x, ind.y, ind.z) * unit;
            Vector3 end = new Vector3(ind.x + 1, ind.y + 1, ind.z + 1) * unit;

            float total = 0;
            for (float x = start.x; x < end.x; )
            {
                for (float y = start.y; y < end.y; )
                {
                    for (float z = start.z; z < end.z; )
                    {

                        float val = v.AmountMap[(int)x, (int)y, (int)z];
                        // Only positive amounts are added, so zero and negative voxels add nothing
                        // but still count in the divisor.
                        if (val > 0)
                        {
                            Vector3 gridend = new Vector3(Math.Min((int)(x + 1), end.x), Math.Min((int)(y + 1), end.y), Math.Min((int)(z + 1), end.z));
                            float voloverlap = (gridend.x - x) * (gridend.y - y) * (gridend.z - z);
                            total += (voloverlap) * val;
                        }

                        z = (int)(z + 1);
                        // Ends the walk at the map's edge so AmountMap is never indexed past Size;
                        // any part of the box beyond the edge still counts in the divisor.
                        if (z >= v.Size.z)
                            z = end.z;
                    }
                    y = (int)(y + 1);
                    if (y >= v.Size.y)
                        y = end.y;
                }
                x = (int)(x + 1);
                if (x >= v.Size.x)
                    x = end.x;
            }
            // The divisor is the box volume, so a box fully covered by amount 1 averages to 1.
            scalargrid[ind.x, ind.y, ind.z] = total / ((end.x - start.x) * (end.y - start.y) * (end.z - start.z));

        }

        /// <summary>
        /// Builds a new size-cubed grid, filling every cell with the same per-cell averaging.
        /// </summary>
        public float[, ,] FillScalarGridFromVoxMap(VoxelMap v,int size)
        {
            
            Vector3 unit = v.Size.ToVector3() / size;
            float[, ,] scalargrid = new float[size,size,size];
            Int3 c;
            for (c.x = 0; c.x < size; c.x++)
                for (c.y = 0; c.y < size; c.y++)
                    for (c.z = 0; c.z < size; c.z++)
                    {
                        FillScalarGridCellFromVoxMap(v, c, scalargrid, unit);
                    }
            return scalargrid;
        }

        /// <summary>
        /// Marks the cells touched by each recorded voxel change, plus their six face neighbours.
        /// Here unit is cells per voxel, the inverse of the scalar grid's unit; e.g. 4 patches over
        /// a map 64 voxels wide puts voxel 20 between 1.25 and 1.3125 in cell units.
        /// </summary>
        bool[, ,] FormUpdateGridFromVoxMap(VoxelMap v,int size)
        {
            Vector3 unit = new Vector3((float)size / v.Size.x, (float)size / v.Size.y, (float)size / v.Size.z);
            bool[, ,] updates = new bool[size, size, size];

            for (int i = 0; i < size; i++)
                for (int j = 0; j < size; j++)
                    for (int k = 0; k < size; k++)
                        updates[i, j, k] = false;

            foreach (Int3 u in v.Updates)
            {
                Int3 start = new Int3(new Vector3(u.x, u.y, u.z) * unit);
                Vector3 end = new Vector3(u.x + 1, u.y + 1, u.z + 1) * unit;
                for (int i = start.x; i < end.x; )
                {
                    for (int j = start.y; j < end.y; )
                    {
                        for (int k = start.z; k < end.z; )
                        {
                            updates[i, j, k] = true;

                            if (i > 0) updates[i - 1, j, k] = true;
                            if (i < size - 1) updates[i + 1, j, k] = true;
                            if (j > 0) updates[i, j - 1, k] = true;
                            if (j < size - 1) updates[i, j + 1, k] = true;
                            if (k > 0) updates[i, j, k - 1] = true;
                            if (k < size - 1) updates[i, j, k + 1] = true;

                            k++;
                            // Reaching the grid's far side pushes the index past end so the loop
                            // exits, which keeps marks inside 0 to size-1.
                            if (k >= size)
                                k = (int)end.z + 1;
                        }
                        j++;
                        if (j >= size)
                            j = (int)end.y + 1;
                    }
                    i++;
                    if (i >= size)
                        i = (int)end.x + 1;
                }
            }
            return updates;
        }
        
        /// <summary>
        /// Refreshes at two resolutions from the same list of changes: grid cells at size+1 samples
        /// per side, and patches at NPatches per side.
        /// </summary>
        public void UpdateFromVoxMap(VoxelMap v)
        {
            
            //first update scalargrid
            int size = NPatches * NLod;
            UpdateScalarGridFromVoxMap(v, ScalarMaps[NLod - 1], size + 1);
            bool[, ,] updates = FormUpdateGridFromVoxMap(v, NPatches);

            Int3 c;
            // Updates is cleared after both masks are built from it and before the patches
            // refresh, so each recorded change is applied once.
            v.Updates.Clear();
            for (c.x = 0; c.x < NPatches; c.x++)
                for (c.y = 0; c.y < NPatches; c.y++)
                    for (c.z = 0; c.z < NPatches; c.z++)
                        if (updates[c.x, c.y, c.z])
                            Patches[c.x, c.y, c.z].RefreshFromScalarGrid(ScalarMaps[NLod - 1],NLod-1, v, Normals);

        }

        /// <summary>
        /// Rebuilds the whole finest grid and refreshes every patch without using or clearing
        /// v.Updates.
        /// </summary>
        public void UpdateAllFromVoxMap(VoxelMap v)
        {
            int size = NPatches * NLod;
            ScalarMaps[NLod - 1] =FillScalarGridFromVoxMap(v, size + 1);
            for (int x = 0; x < NPatches; x++)
                for (int y = 0; y < NPatches; y++)
                    for (int z = 0; z < NPatches; z++)
                        Patches[x, y, z].RefreshFromScalarGrid(ScalarMaps[NLod-1],NLod-1, v, Normals);
        }

        public void RefreshAll(VoxelMap v)
        {
            // Hands each level that has a grid to the patches; only the finest is built.
            for (int i = 0; i < NPatches; i++)
                for (int j = 0; j < NPatches; j++)
                    for (int k = 0; k < NPatches; k++)
                        for (int l = 0; l < NLod; l++)
                            if (ScalarMaps[l] != null)
                                Patches[i, j, k].RefreshFromScalarGrid(ScalarMaps[l], l, v, Normals);
        }

        /// <summary>
        /// Converts both ends to patch units by removing the offset and dividing by one patch's
        /// size; e.g. extents 100 with 4 patches maps x=60 to 2.4. Cells are tested in the order
        /// the segment crosses them, cells outside the grid are skipped, and the first patch
        /// reporting a hit ends the search.
        /// </summary>
        public bool GetWorldCollisionPoint(Vector3 start, Vector3 end, out Vector3 cpt, out Vector3 normal)
        {
            cpt = new Vector3();
            normal = new Vector3();

            Vector3 offsetstart = start - Offset;
            Vector3 offsetend = end - Offset;

            Vector3 terrainstart = new Vector3(offsetstart.x / Extents.x * NPatches,
                                               offsetstart.y / Extents.y * NPatches,
                                               offsetstart.z / Extents.z * NPatches);
            Vector3 terrainend = new Vector3(offsetend.x / Extents.x * NPatches,
                                               offsetend.y / Extents.y * NPatches,
                                               offsetend.z / Extents.z * NPatches);

            Rasterizer r = new Rasterizer(terrainstart, terrainend);

            Int3 v;
            while (r.GetNext(out v))
            {
                if (v.x >= 0 && v.y >= 0 && v.z >= 0 && v.x < NPatches && v.y < NPatches && v.z < NPatches)
                {
                    if (Patches[v.x, v.y, v.z].GetWorldCollisionPoint(start, end, out cpt, out normal))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Every patch is tested, and all intersection segments with the bounded plane go into one
        /// new list.
        /// </summary>
        public void GetPlaneCollision(Vector3 pos, Vector3 normal, Vector3 primary, Vector3 secondary, Vector2 extents,out List<LineSeg> lss)
        {
            lss = new List<LineSeg>();
            for(int i=0;i<NPatches;i++)
                for(int j=0;j<NPatches;j++)
                    for (int k = 0; k < NPatches; k++)
                    {
                        Patches[i,j,k].GetPlaneWorldCollision(pos, normal, primary, secondary, extents, lss);
                    }                
        }
    }

    /// <summary>
    /// Steps along a segment in unit-grid space and yields each integer cell it passes through,
    /// ending with the cell that holds the end point.
    /// </summary>
    class Rasterizer
    {
        /// <summary>
        /// GotEnd ends iteration; EndNext means the next call should yield the end cell directly.
        /// </summary>
        bool GotEnd,EndNext;
        Vector3 Last, Curr;//current pos on ray
        Vector3 Slopes;
        Vector3 Bases;
        Vector3 End;
        public Rasterizer(Vector3 start, Vector3 end)
        {
            End = end;
            Curr = start;
            Slopes = end - start;
            // Per axis, Bases picks the grid line ahead of the ray: 1, the cell's upper side, when
            // moving up or not at all, and 0 when moving down.
            Bases = new Vector3(Slopes.x < 0 ? 0 : 1, Slopes.y < 0 ? 0 : 1, Slopes.z < 0 ? 0 : 1);
            GotEnd = false;
            EndNext = false;

        }
        public Vector3 ToVector3(Int3 i)
        {
            return new Vector3(i.x, i.y, i.z);
        }

        public Vector3 VecDivide(Vector3 l, Vector3 r)
        {
            return new Vector3(l.x / r.x, l.y / r.y, l.z / r.z);
        }

        public bool GetNext(out Int3 next)
        {
            next = new Int3();
            if (GotEnd)
                return false;

            if (new Int3(End) == new Int3(Curr))//run after last grid section. last grid section can be noninteger.
            {
                next = new Int3(End);
                GotEnd = true;
                return true;
            }
            Last = Curr;
            if (EndNext)
            {
                GotEnd = true;
                next = new Int3(End);
                return true;
            }
            //find the corner INSIDE the grid we're in from which we will then move until it lies on a gridline.
            //this is the base corner

            Vector3 current = new Vector3((float)Math.IEEERemainder(Curr.x, 1), (float)Math.IEEERemainder(Curr.y, 1), (float)Math.IEEERemainder(Curr.z, 1));

            // current becomes Curr's position inside its cell, in the range 0 to 1. IEEERemainder
            // returns a value between -0.5 and 0.5, so negative results are wrapped by adding 1;
            // e.g. 2.7 gives -0.3, which becomes 0.7. On an exact grid line the position is set to
            // the side opposite Bases, so the next step crosses a full cell instead of zero.
            for (int i = 0; i < 3; i++)
            {
                if (current[i] < 0)
                    current[i] = 1 + current[i];
                if (Math.Abs(Math.IEEERemainder(Curr[i], 1)) < .000001)
                    current[i] = Math.Abs(Bases[i] - 1);
            }

            // Dividing by Slopes gives, per axis, the fraction of the whole segment needed to
            // reach the next grid line; the smallest of these is the first crossing. E.g. from
            // (0.2,0.5,0) with slopes (2,1,0), corner is (0.8,0.5,1), the fractions are
            // (0.4,0.5,infinity), and Curr moves to (1.0,0.9,0).
            Vector3 corner = Bases - current;
            corner = VecDivide(corner, Slopes);
            float minslope = Math.Abs(corner.x);
            for (int i = 1; i < 3; i++)
            {
                float compare = Math.Abs(corner[i]);
                if (compare < minslope)
                    minslope = compare;
            }
            Curr = Curr + (Slopes * minslope);
            // The step's midpoint lies inside the cell just crossed, so its index names that cell;
            // in the example above the midpoint (0.6,0.7,0) lies in cell (0,0,0).
            next = new Int3((Last + Curr) / 2.0f);
            Int3 toEnd = new Int3(End) - next;
            if (next == new Int3(End))
                GotEnd = true;
            // Only a cell sharing a face leads straight to the end; past a diagonal one the ray
            // crosses another cell first.
            else if (Math.Abs(toEnd.x) + Math.Abs(toEnd.y) + Math.Abs(toEnd.z) == 1)
            {
                EndNext = true;
            }
            return true;
        }
    }
}
