/*
 * Stores a rectangular grid of terrain heights and answers height, normal and segment-hit queries
 * against it. Heights enter through SetHeight, either directly or through the flat, random and
 * image loaders. SetHeight also tracks the minimum and maximum height. Once ResetUpdates has run,
 * SetHeight queues each changed point as a 0..1 fraction, and UpdateTerrain turns that queue into
 * dirty cells of a Terrain. CalcNormals must run before GetHeightPercent, which blends the heights
 * and normals of one cell bilinearly. World coordinates map onto the grid through the Offset and
 * Size set by SetWorldData, and segment queries split each visited cell into two triangles and
 * test each one as a Poly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Axiom.Math;
using Axiom.Media;

namespace GameFramework.Graphics
{
    /// <summary>
    /// Holds a planar polygon's vertices; CalcValues must run after Points are filled, because it
    /// rewrites them and derives Normal and Center.
    /// </summary>
    class Poly
    {
        public List<Vector3> Points;
        public Vector3 Normal;
        public Vector3 Center;

        public Poly()
        {
            Points = new List<Vector3>();
        }

        /// <summary>
        /// Averages the vertices into Center, then rewrites each point as its offset from Center,
        /// so afterwards Points no longer hold world positions. The normal comes from the first
        /// three points, so at least three are needed and their winding sets its direction.
        /// Example: points (0,0,0), (3,0,0) and (0,0,3) give Center (1,0,1), Points (-1,0,-1),
        /// (2,0,-1) and (-1,0,2), and Normal (0,-1,0).
        /// </summary>
        public void CalcValues()
        {
            Center = Vector3.Zero;
            foreach (Vector3 p in Points)
            {
                Center += p;
            }
            Center /= Points.Count;
            for (int i = 0; i < Points.Count; i++)
            {
                Points[i] = Points[i] - Center;
            }
            Normal = (Points[1] - Points[0]).Cross(Points[2] - Points[0]);
            Normal.Normalize();
        }
    }

    class HeightMap
    {
        /// <summary>
        /// Heights are indexed [x, z]. XRange and ZRange are the last valid indices, one less than
        /// XSize and ZSize, so they also count the intervals between grid points.
        /// </summary>
        float[,] Map;
        Vector3[,] Normals;
        int XRange;
        int ZRange;
        int XSize;
        int ZSize;
        float MinHeight;
        float MaxHeight;
        /// <summary>
        /// Queued changes as fractions of XRange and ZRange; the list is null until ResetUpdates
        /// first runs and is only filled while DoUpdate is true.
        /// </summary>
        List<Vector2> Updates;
        bool DoUpdate;
        /// <summary>
        /// NoMin and NoMax let the first height set seed both extremes; nothing sets them back, so
        /// SetSize keeps the extremes from earlier data.
        /// </summary>
        bool NoMin;
        bool NoMax;
        /// <summary>
        /// Size is the world extent on x and on z (z is held in Size.y), and Offset is the world
        /// position of grid point [0,0] on x and z.
        /// </summary>
        Vector2 Size;
        Vector3 Offset;

        public HeightMap()
        {
            NoMin = true;
            NoMax = true;
        }

        /// <summary>
        /// Turns on queuing in SetHeight and drops any queued changes; it must run before the first
        /// UpdateTerrain, which iterates Updates.
        /// </summary>
        public void ResetUpdates()
        {
            DoUpdate = true;
            Updates = new List<Vector2>();
        }

        /// <summary>
        /// Scales each queued fraction by the terrain's own cell counts, clamps the top edge, and
        /// marks that cell plus its in-range neighbours in a 3x3 block. The flags then go to
        /// Terrain.Update and the queue is cleared. Example: with t.SizeX 8, an update at x 1.0
        /// gives 8, which is clamped to cell 7, so only columns 6 and 7 are marked.
        /// </summary>
        public void UpdateTerrain(Terrain t)
        {
            bool[,] u = new bool[t.SizeX, t.SizeZ];
            foreach (Vector2 update in Updates)
            {
                float exact_x = update.x * t.SizeX;
                float exact_z = update.y * t.SizeZ;
                int cell_x = (int)exact_x;
                if (cell_x >= t.SizeX)
                {
                    cell_x = t.SizeX - 1;
                }
                int cell_z = (int)exact_z;
                if (cell_z >= t.SizeZ)
                {
                    cell_z = t.SizeZ - 1;
                }

                if (cell_x < t.SizeX - 1)
                {
                    u[cell_x + 1, cell_z] = true;
                    if (cell_z < t.SizeZ - 1)
                    {
                        u[cell_x + 1, cell_z + 1] = true;
                    }
                    if (cell_z > 0)
                    {
                        u[cell_x + 1, cell_z - 1] = true;
                    }
                }
                if (cell_x > 0)
                {
                    u[cell_x - 1, cell_z] = true;
                    if (cell_z < t.SizeZ - 1)
                    {
                        u[cell_x - 1, cell_z + 1] = true;
                    }
                    if (cell_z > 0)
                    {
                        u[cell_x - 1, cell_z - 1] = true;
                    }
                }
                if (cell_z < t.SizeZ - 1)
                {
                   u[cell_x, cell_z + 1] = true;
                }
                if (cell_z > 0)
                {
                    u[cell_x, cell_z - 1] = true;
                }


                u[cell_x, cell_z] = true;
            }
            t.Update(u, this);
            ResetUpdates();
        }

        /// <summary>
        /// Allocates a zeroed grid of x by y points, where the second argument is the z count.
        /// Normals is not resized here, so CalcNormals has to run again after this.
        /// </summary>
        public void SetSize(int x, int y)
        {
            Map = new float[x, y];
            XSize = x;
            ZSize = y;
            XRange = XSize - 1;
            ZRange = ZSize - 1;
        }

        public void SetWorldData(Vector2 size, Vector3 offset)
        {
            Size = size;
            Offset = offset;
        }

        /// <summary>
        /// Turns fractions in 0..1 into indices by multiplying by the point count and clamping to
        /// the last index. Example: with XSize 5, x 0.5 gives 2.5 and index 2, while x 1.0 gives 5,
        /// which is clamped to 4.
        /// </summary>
        public void SetHeightPercent(float x, float y, float height)
        {
            SetHeight((int)Math.Min(x * XSize, XRange), (int)Math.Min(y * ZSize, ZRange), height);
        }

        /// <summary>
        /// Updates the running extremes before storing the height. When queuing is on, it records
        /// the point as x/XRange and y/ZRange, so index XRange maps to 1.0.
        /// </summary>
        public void SetHeight(int x, int y, float height)
        {
            if (height < MinHeight || NoMin)
            {
                MinHeight = height;
                NoMin = false;
            }
            if (height > MaxHeight || NoMax)
            {
                MaxHeight = height;
                NoMax = false;
            }
            Map[x, y] = height;
            if (DoUpdate == true)
            {
                Vector2 u;
                u.x = (float)x / XRange;
                u.y = (float)y / ZRange;
                Updates.Add(u);
            }
        }

        public void SetFlat(float val, int detail)
        {
            SetSize(detail, detail);
            for (int i = 0; i < detail; i++)
            {
                for (int j = 0; j < detail; j++)
                {
                    SetHeight(i, j, val);
                }
            }
        }

        /// <summary>
        /// Fills a detail-by-detail grid with heights drawn uniformly from low up to, but not
        /// including, high, using a new Random on each call.
        /// </summary>
        public void SetRandomRange(float low, float high, int detail)
        {
            Random r = new Random();
            SetSize(detail, detail);
            float range = high - low;
            for(int i = 0; i < detail; i++)
            {
                for (int j = 0; j < detail; j++)
                {
                    SetHeight(i, j, (float)(r.NextDouble() * range + low));
                }
            }
        }

        /// <summary>
        /// Uses the image width as the x count and the image height as the z count. For each pixel
        /// it averages the BitsPerPixel/8 byte channels, each scaled to 0..1, then multiplies by
        /// scale. Pixels are read as tightly packed rows, so row i, column j starts at
        /// (i*w+j)*numcolors. Example: a three-byte pixel of 255, 0, 0 averages to 0.333 before
        /// scaling.
        /// </summary>
        public void SetFromFile(string filename, float scale)
        {
            Image img = Image.FromFile(filename);
            byte[] data = img.Data;
            SetSize(img.Width, img.Height);
            int w = img.Width;
            for (int i = 0; i < img.Height; i++)
            {
                for (int j = 0; j < w; j++)
                {
                    float height = 0.0f;
                    int numcolors = img.BitsPerPixel / 8;
                    for (int a = 0; a < numcolors; a++)
                    {
                        height += data[(i * w + j) * numcolors + a] / 255.0f;
                    }
                    height /= numcolors;
                    SetHeight(j, i, height * scale);
                }
            }
        }

        /// <summary>
        /// For each point, sums the cross product of a horizontal axis with the edge vector to each
        /// neighbour that exists. The y part of each term equals the grid spacing, so flat ground
        /// sums to straight up, and edge points just use fewer terms. The max argument is the world
        /// extent on x and z. Example: a left neighbour 1 higher with spacing 2 gives the term (1,
        /// 2, 0), which tilts the normal away from the rise.
        /// </summary>
        public void CalcNormals(Vector2 max)
        {
            Normals = new Vector3[XSize, ZSize];
            // Spacing divides the world size by the number of intervals between points.
            Vector2 size = new Vector2(max.x / XRange, max.y / ZRange);
            for (int i = 0; i < XSize; i++)
            {
                for (int j = 0; j < ZSize; j++)
                {
                    Vector3 norm = new Vector3();
                    //left
                    if (i > 0)
                    {
                        Vector3 left = new Vector3(-size.x, Map[i - 1, j] - Map[i, j], 0.0f);
                        norm += Vector3.NegativeUnitZ.Cross(left);
                    }
                    //up
                    if (j > 0)
                    {
                        Vector3 up = new Vector3(0.0f, Map[i, j - 1] - Map[i, j], -size.y);
                        norm += Vector3.UnitX.Cross(up);
                    }
                    //right
                    if (i < XRange)
                    {
                        Vector3 right = new Vector3(size.x, Map[i + 1, j] - Map[i, j], 0.0f);
                        norm += Vector3.UnitZ.Cross(right);
                    }
                    //down
                    if (j < ZRange)
                    {
                        Vector3 down = new Vector3(0.0f, Map[i, j + 1] - Map[i, j], size.y);
                        norm += Vector3.NegativeUnitX.Cross(down);
                    }

                    Normals[i, j] = norm;
                    Normals[i, j].Normalize();
                }
            }
        }

        /// <summary>
        /// Reads one grid point by index; outside 0..XRange or 0..ZRange it returns false with
        /// height 0.
        /// </summary>
        public bool GetHeight(int x, int z, out float height)
        {
            height = 0.0f;
            if (x < 0)
            {
                return false;
            }
            if (z < 0)
            {
                return false;
            }
            if (x > XRange)
            {
                return false;
            }
            if (z > ZRange)
            {
                return false;
            }
            height = Map[x, z];
            return true;
        }

        /// <summary>
        /// Converts world x and z to 0..1 fractions with Offset and Size, then samples the grid and
        /// discards the blended normal; points off the map return false.
        /// </summary>
        public bool GetWorldHeight(float x, float z, out float height)
        {
            Vector3 normal;
            return GetHeightPercent((x - Offset.x) / Size.x, (z - Offset.z) / Size.y, out height, out normal);
        }

        /// <summary>
        /// Blends the four corner heights and normals of the cell that holds the fraction, first
        /// along z and then along x. Input outside 0..1 returns false with height 0 and an up
        /// normal. Normals must already be built by CalcNormals.
        /// </summary>
        public bool GetHeightPercent(float x, float z, out float height, out Vector3 normal)
        {
            height = 0.0f;
            normal = new Vector3(0.0f, 1.0f, 0.0f);
            if (x < 0.0f)
            {
                return false;
            }
            if (z < 0.0f)
            {
                return false;
            }
            if (x > 1.0f)
            {
                return false;
            }
            if (z > 1.0f)
            {
                return false;
            }
            // Example: with XRange 4, x 0.6 gives 2.4, so the code uses cell 2 with weight 0.4
            // toward point 3.
            float xval = x * XRange;
            float zval = z * ZRange;
            int xcell = (int)xval;
            int zcell = (int)zval;
            xval = xval - xcell;
            zval = zval - zcell;

            // At exactly 1.0 the index equals XRange, which has no next point, so the last cell is
            // used with full weight on its far corner and returns that edge point's exact value.
            if (xcell >= XRange)
            {
                xcell = XRange - 1;
                xval = 1;
            }
            if (zcell >= ZRange)
            {
                zcell = ZRange - 1;
                zval = 1;
            }

            Vector3 norm00 = Normals[xcell, zcell];
            Vector3 norm10 = Normals[xcell + 1, zcell];
            Vector3 norm01 = Normals[xcell, zcell + 1];
            Vector3 norm11 = Normals[xcell + 1, zcell + 1];
            Vector3 norm0 = norm00 + zval * (norm01 - norm00);
            Vector3 norm1 = norm10 + zval * (norm11 - norm10);
            normal = norm0 + xval * (norm1 - norm0);

            float height00 = Map[xcell, zcell];
            float height10 = Map[xcell + 1, zcell];
            float height01 = Map[xcell, zcell + 1];
            float height11 = Map[xcell + 1, zcell + 1];

            float height0 = height00 + zval * (height01 - height00);
            float height1 = height10 + zval * (height11 - height10);
            height = height0 + xval * (height1 - height0);
            

            return true;
        }

        /// <summary>
        /// Both values are 0 until the first SetHeight.
        /// </summary>
        public void GetExtremes(out float min, out float max)
        {
            min = MinHeight;
            max = MaxHeight;
        }

        /// <summary>
        /// Places a grid coordinate in world space; the height is read at truncated indices, so
        /// callers pass whole-numbered cells.
        /// </summary>
        private Vector3 GetWorldPosForCell(Vector2 cell)
        {
            return new Vector3(Offset.x + Size.x * cell.x / XRange, Map[(int)cell.x, (int)cell.y], Offset.z + Size.y * cell.y / ZRange);
        }

        /// <summary>
        /// Makes the same range check as GetHeight, written against the point counts instead of the
        /// last indices.
        /// </summary>
        public bool InBounds(int x, int z)
        {
            if (x < 0)
            {
                return false;
            }
            if (z < 0)
            {
                return false;
            }
            if (x >= XSize)
            {
                return false;
            }
            if (z >= ZSize)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reverses GetWorldPosForCell on x and z, giving fractional grid coordinates that may fall
        /// off the map; the world y is ignored.
        /// </summary>
        public Vector2 GetMapPosForWorldPos(Vector3 wpos)
        {
            return new Vector2(((wpos.x - Offset.x) / Size.x) * XRange, ((wpos.z - Offset.z) / Size.y) * ZRange);
        }

        /// <summary>
        /// Intersects the segment from start to end with the polygon's plane, then accepts the hit
        /// only if it lies inside the polygon. CalcValues runs on p here, so the caller's Points
        /// become offsets from its centre.
        /// </summary>
        public bool GetWorldCollisionPointFromPoly(Vector3 start, Vector3 end, Poly p, out Vector3 cpt)
        {
            cpt = new Vector3();
            p.CalcValues();
            Vector3 dif = end - start;
            //if polygon plane is parallel to ray, then fail
            if (Math.Abs(dif.Dot(p.Normal)) < 1e-9)
            {
                return false;
            }
            // d is the hit's fraction along the segment: n·(Center−start) divided by
            // n·(end−start), with both dot products spelled out per component in the loop.
            float num = 0.0f;
            float denom = 0.0f;
            for (int i = 0; i < 3; i++)
            {
                num -= p.Normal[i] * (start[i] - p.Center[i]);
                denom += p.Normal[i] * dif[i];
            }
            float d = num / denom;
            //Collision point is before start of ray or after the end, fail
            if (d < 0 || d > 1)
            {
                return false;
            }

            //collision point is inside the plane
            cpt = start + (dif * d);
            // The inside test sums the angles between successive directions from the hit point to
            // each vertex; these cover a full turn only when the point is inside. Example: at the
            // centre of an equilateral triangle each angle is 120 degrees, which adds up to 2π.
            float angsum = 0.0f;

            // Because Points are now relative to the centre, subtracting cpt−Center from a point
            // gives the vector from the hit point to that vertex.
            Vector3 origdif = cpt - p.Center;
            Vector3 origin = p.Points[0] - origdif;
            float olen = origin.Length;
            if (olen < 1e-8)
            {
                return true;
            }
            origin /= olen;
            
            // The modulo wraps the last vertex back to the first, so the angle at the closing edge
            // is counted.
            for (int i = 0; i < p.Points.Count; i++)
            {
                Vector3 torigin = origin;
                origin = p.Points[(i + 1) % p.Points.Count] - origdif;
                olen = origin.Length;
                //if less, the point is right on top of one of the points (and doesn't need to be tested)
                if (olen < 1e-8)
                {
                    return true;
                }
                origin /= olen;
                float dot = torigin.Dot(origin);
                //bounding the dot product to fix rounding errors
                if (dot > 1)
                {
                    dot = 1;
                }
                if (dot < -1)
                {
                    dot = -1;
                }
                angsum += (float)Math.Acos(dot);
            }
            //make sure the angle sum is rougly equal to 360 degrees (tau)
            angsum = (float)Math.Abs(angsum - 6.283);
            // 6.283 lies within 0.0002 of 2π, so an exact full turn still falls inside the 0.001
            // band.
            return angsum < 0.001;
        }
        /// <summary>
        /// Splits grid cell (x, z) into two triangles that share the diagonal from (x+1, z) to (x,
        /// z+1), and tests the first and then the second; the first hit wins. Cells at or past
        /// XRange or ZRange are rejected, because they have no far corner.
        /// </summary>
        private bool GetWorldCollisionPointFromCell(Vector3 start, Vector3 end, Vector2 cell, out Vector3 cpt)
        {
            cpt = new Vector3();
            if (cell.x < 0)
            {
                return false;
            }
            if (cell.y < 0)
            {
                return false;
            }
            if (cell.x >= XRange)
            {
                return false;
            }
            if (cell.y >= ZRange)
            {
                return false;
            }
            Poly p1 = new Poly();
            p1.Points.Add(GetWorldPosForCell(cell));
            p1.Points.Add(GetWorldPosForCell(new Vector2(cell.x + 1, cell.y)));
            p1.Points.Add(GetWorldPosForCell(new Vector2(cell.x, cell.y + 1)));

            if (GetWorldCollisionPointFromPoly(start, end, p1, out cpt))
            {
                return true;
            }

            Poly p2 = new Poly();
            p2.Points.Add(GetWorldPosForCell(new Vector2(cell.x + 1, cell.y + 1)));
            p2.Points.Add(GetWorldPosForCell(new Vector2(cell.x + 1, cell.y)));
            p2.Points.Add(GetWorldPosForCell(new Vector2(cell.x, cell.y + 1)));

            if (GetWorldCollisionPointFromPoly(start, end, p2, out cpt))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Projects both endpoints into grid coordinates and lets Rasterizer produce cells between
        /// them. Each cell's triangles are tested against the world-space segment in the order
        /// GetNext yields the cells, and the first hit is returned. cpt is only meaningful when the
        /// result is true.
        /// </summary>
        public bool GetWorldCollisionPoint(Vector3 start, Vector3 end, out Vector3 cpt)
        {
            cpt = new Vector3();
            Vector3 startdif = start - Offset;
            Vector3 enddif = end - Offset;
            Vector3 mapstart = new Vector3((startdif.x / Size.x) * XRange, 0, (startdif.z / Size.y) * ZRange);
            Vector3 mapend = new Vector3((enddif.x / Size.x) * XRange, 0, (enddif.z / Size.y) * ZRange);
            Rasterizer r = new Rasterizer(mapstart, mapend);
            Int3 c;
            while (r.GetNext(out c))
            {
                if (GetWorldCollisionPointFromCell(start, end, new Vector2(c.x, c.z), out cpt) == true)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
