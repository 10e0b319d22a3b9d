using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

using Axiom.Core;
using Axiom.Math;

namespace GameFramework.Graphics
{
    /// <summary>
    /// The voxel terrain's data: per voxel a density 0..1 (Terrain3d's surface is where the
    /// averaged density crosses 0.5) and a terrain type 0..3, read from and written to a terrain
    /// file, sculpted and painted by the sphere tools, with a shadow factor lit from straight above.
    /// </summary>
    class VoxelMap
    {
        /// <summary>
        /// Density of each voxel, 0 empty to 1 solid, indexed [x, y, z].
        /// </summary>
        public float[, ,] AmountMap;
        /// <summary>
        /// While set, the tools add each voxel they change to Updates.
        /// </summary>
        public bool TrackUpdates;
        /// <summary>
        /// Voxels changed by the tools since Terrain3d last cleared the list.
        /// </summary>
        public List<Int3> Updates = new List<Int3>();

        Int3 size;
        byte[, ,] TypeMap;
        float[, ,] ShadowMap;
        Vector3 WorldSize;
        Vector3 WorldOffset;
        /// <summary>
        /// Folder of the file last loaded; Save writes a name found in no resource folder there.
        /// </summary>
        string Folder;

        // File: gzip of "VOX1", size x, y, z (int32), then one byte per voxel of amount (0..255
        // for 0..1), then one byte per voxel of terrain type, both in [x, y, z] order, z fastest.
        const string Magic = "VOX1";

        /// <summary>
        /// Voxels per axis. Setting it starts an empty map of that size: every amount 0, every
        /// type 0, no shadow map.
        /// </summary>
        public Int3 Size
        {
            get { return size; }
            set
            {
                size = value;
                AmountMap = new float[size.x, size.y, size.z];
                TypeMap = new byte[size.x, size.y, size.z];
                ShadowMap = null;
            }
        }

        /// <summary>
        /// Reads a terrain file, found by name in the resource folders; throws with the name when
        /// none holds it. A shadow map formed before is formed again for the new map.
        /// </summary>
        public void Load(string file)
        {
            bool shadowed = ShadowMap != null;
            using (BinaryReader r = new BinaryReader(new GZipStream(ResourceManager.FindCommonResourceData(file), CompressionMode.Decompress)))
            {
                if (new string(r.ReadChars(Magic.Length)) != Magic)
                    throw new InvalidDataException("'" + file + "' is not a terrain file.");
                Size = new Int3(r.ReadInt32(), r.ReadInt32(), r.ReadInt32());
                int n = size.x * size.y * size.z;
                byte[] amounts = r.ReadBytes(n);
                byte[] types = r.ReadBytes(n);
                int i = 0;
                for (int x = 0; x < size.x; x++)
                    for (int y = 0; y < size.y; y++)
                        for (int z = 0; z < size.z; z++, i++)
                        {
                            AmountMap[x, y, z] = amounts[i] / 255f;
                            TypeMap[x, y, z] = types[i];
                        }
            }
            Folder = Path.GetDirectoryName(ResourceManager.FindCommonResourcePath(file));
            Updates.Clear();
            if (shadowed)
                FormShadowMap();
        }

        /// <summary>
        /// Writes the map where Load will find it by the same name: over the file of that name in
        /// the resource folders if there is one, else beside the file this map was loaded from
        /// (a map never loaded writes to the name as a path).
        /// </summary>
        public void Save(string file)
        {
            string path = ResourceManager.FindCommonResourcePath(file);
            if (path == null)
                path = Folder == null ? file : Path.Combine(Folder, file);

            int n = size.x * size.y * size.z;
            byte[] amounts = new byte[n];
            byte[] types = new byte[n];
            int i = 0;
            for (int x = 0; x < size.x; x++)
                for (int y = 0; y < size.y; y++)
                    for (int z = 0; z < size.z; z++, i++)
                    {
                        amounts[i] = (byte)Math.Round(AmountMap[x, y, z] * 255);
                        types[i] = TypeMap[x, y, z];
                    }

            using (BinaryWriter w = new BinaryWriter(new GZipStream(File.Create(path), CompressionLevel.Optimal)))
            {
                w.Write(Magic.ToCharArray());
                w.Write(size.x);
                w.Write(size.y);
                w.Write(size.z);
                w.Write(amounts);
                w.Write(types);
            }
        }

        /// <summary>
        /// The world box the map spans, for the world-position queries: a position p lies in voxel
        /// (p - offset) / size * Size.
        /// </summary>
        public void SetWorldData(Vector3 size, Vector3 offset)
        {
            WorldSize = size;
            WorldOffset = offset;
        }

        /// <summary>
        /// Adds amount (negative digs) to every voxel within radius voxels of centre, each kept to
        /// 0..1; the centre is clamped into the map and the sphere cut at its edges.
        /// </summary>
        public void ApplySphereTool(Int3 centre, int radius, float amount)
        {
            Int3 c = Clamp(centre);
            for (int x = Math.Max(c.x - radius, 0); x <= Math.Min(c.x + radius, size.x - 1); x++)
                for (int z = Math.Max(c.z - radius, 0); z <= Math.Min(c.z + radius, size.z - 1); z++)
                {
                    for (int y = Math.Max(c.y - radius, 0); y <= Math.Min(c.y + radius, size.y - 1); y++)
                    {
                        if (!InSphere(c, radius, x, y, z))
                            continue;
                        float old = AmountMap[x, y, z];
                        float val = Math.Clamp(old + amount, 0f, 1f);
                        if (val != old)
                        {
                            AmountMap[x, y, z] = val;
                            if (TrackUpdates)
                                Updates.Add(new Int3(x, y, z));
                        }
                    }
                    if (ShadowMap != null)
                        FormShadowColumn(x, z);
                }
        }

        /// <summary>
        /// Sets the terrain type (0..3) of every voxel within radius voxels of centre, clamped to
        /// the map as ApplySphereTool is.
        /// </summary>
        public void ApplySpherePaintTool(Int3 centre, int radius, int type)
        {
            Int3 c = Clamp(centre);
            for (int x = Math.Max(c.x - radius, 0); x <= Math.Min(c.x + radius, size.x - 1); x++)
                for (int y = Math.Max(c.y - radius, 0); y <= Math.Min(c.y + radius, size.y - 1); y++)
                    for (int z = Math.Max(c.z - radius, 0); z <= Math.Min(c.z + radius, size.z - 1); z++)
                        if (InSphere(c, radius, x, y, z) && TypeMap[x, y, z] != type)
                        {
                            TypeMap[x, y, z] = (byte)type;
                            if (TrackUpdates)
                                Updates.Add(new Int3(x, y, z));
                        }
        }

        /// <summary>
        /// Works out, column by column, how much solid terrain lies above each voxel, for
        /// InShadow. The tools keep the columns they touch up to date afterwards.
        /// </summary>
        public void FormShadowMap()
        {
            ShadowMap = new float[size.x, size.y, size.z];
            for (int x = 0; x < size.x; x++)
                for (int z = 0; z < size.z; z++)
                    FormShadowColumn(x, z);
        }

        /// <summary>
        /// The light reaching a world position from straight above: 1 in the open, 1 / (1 + n)
        /// under n solid voxels (the voxel above the position's own is skipped, as a surface
        /// point's neighbour is partly filled). 1 everywhere before FormShadowMap.
        /// </summary>
        public float InShadow(Vector3 worldPos)
        {
            if (ShadowMap == null)
                return 1;
            Int3 v = ToVoxel(worldPos);
            return ShadowMap[v.x, v.y, v.z];
        }

        /// <summary>
        /// Weights of the four terrain types at a world position: 1 for the voxel's painted type,
        /// 0 for the others.
        /// </summary>
        public Vector4 GetTerrainTypeAtPos(Vector3 worldPos)
        {
            Int3 v = ToVoxel(worldPos);
            int t = TypeMap[v.x, v.y, v.z];
            return new Vector4(t == 0 ? 1 : 0, t == 1 ? 1 : 0, t == 2 ? 1 : 0, t == 3 ? 1 : 0);
        }

        void FormShadowColumn(int x, int z)
        {
            int solid = 0;
            for (int y = size.y - 1; y >= 0; y--)
            {
                if (y + 2 < size.y && AmountMap[x, y + 2, z] > 0.5f)
                    solid++;
                ShadowMap[x, y, z] = 1f / (1 + solid);
            }
        }

        static bool InSphere(Int3 c, int radius, int x, int y, int z)
        {
            int dx = x - c.x, dy = y - c.y, dz = z - c.z;
            return dx * dx + dy * dy + dz * dz <= radius * radius;
        }

        Int3 Clamp(Int3 v)
        {
            return new Int3(Math.Clamp(v.x, 0, size.x - 1), Math.Clamp(v.y, 0, size.y - 1), Math.Clamp(v.z, 0, size.z - 1));
        }

        Int3 ToVoxel(Vector3 worldPos)
        {
            Vector3 p = worldPos - WorldOffset;
            return Clamp(new Int3((int)(p.x / WorldSize.x * size.x), (int)(p.y / WorldSize.y * size.y), (int)(p.z / WorldSize.z * size.z)));
        }
    }
}
