/*
 * Lets an agent repaint terrain voxels with one of four paint types. Primary casts a ray up to
 * 30000 units along the eye direction, turns the hit point into voxel-map indices and applies a
 * sphere paint tool of ToolSize there. Releasing the secondary button cycles the type. For players
 * and level-editor agents, PreUpdate casts the same ray and passes the hit point and two brush
 * radii to the terrain material's fragment program. For players it also writes the weapon label.
 */
using System;
using Axiom.Graphics;
using Axiom.Math;
using Axiom.ParticleSystems;
using GameFramework.Objects.Agents;
using GameFramework.Graphics;

namespace GameFramework.Objects.Weapons
{
    class TerrainPainterWeapon : Weapon
    {
        /// <summary>
        /// Paint type index; SecondaryRelease cycles it through 0, 1, 2 and 3.
        /// </summary>
        private int terraintype = 0;

        public TerrainPainterWeapon(string name, Agent owner)
            : base(name, owner)
        {
            _matname = "Weapons/TerrainPainterIcon";
        }

        protected override void Initialize()
        {
            base.Initialize();
        }

        public void Recharge()
        {
        }

        public override void Primary(float timeSinceLast)
        {
            Paint();
        }

        public override void Secondary(float timeSinceLast)
        {
        }
        public override void SecondaryRelease(float timeSinceLast)
        {
            terraintype += 1;
            // Wraps back to 0 after 3.
            terraintype %= 4;
        }

        public void Paint()
        {
            Agent owner = (Agent)Owner;
            VoxelMap vmap = Global.Terrain.VoxelMap;

            // The ray starts at the eye, which is the body position plus the eye offset.
            Vector3 pos = owner.Position + owner.EyeOffset;

            Vector3 worldcollpoint, normal;

            // Nothing is painted when the ray hits no terrain within 30000 units.
            if (Global.Terrain.GetWorldCollisionPoint(pos, pos + owner.EyeDirection * 30000, out worldcollpoint, out normal))
            {
                Vector3 terrainext = Global.Terrain.TerrainExtents;
                // World coordinates are scaled to a fraction of the terrain extents and then to
                // voxel indices. For example, x = 500 with extents 1000 and a map 64 wide gives
                // 32.
                Int3 result = new Int3(new Vector3(worldcollpoint.x / terrainext.x,
                    worldcollpoint.y / terrainext.y,
                    worldcollpoint.z / terrainext.z) * vmap.Size.ToVector3());

                vmap.ApplySpherePaintTool(new Int3(result.x,result.y,result.z),ToolSize,terraintype);
                Global.Terrain.VoxelMap = vmap;
            }
        }

        public override void PreUpdate(float timeSinceLast)
        {
            base.PreUpdate(timeSinceLast);

            if (Owner.IsPlayer)
            {
               ((PlayerAgent)Owner).WeaponLabelText =  "Terrain Painter :  Type: " + terraintype.ToString() + " Size: " + ToolSize;
            }

            if (Owner.IsPlayer || Owner is LevelEditorAgent)
            {
                Agent owner = (Agent)Owner;

                Vector3 pos = owner.Position + owner.EyeOffset;

                Vector3 worldcollpoint, normal;

                Global.Terrain.GetWorldCollisionPoint(pos, pos + owner.EyeDirection * 30000, out worldcollpoint, out normal);

                GpuProgramParameters pgp = Axiom.Graphics.MaterialManager.Instance.GetByName("Terrain/TerrainMat").GetTechnique(0).GetPass(0).FragmentProgramParameters;
                pgp.SetNamedConstant("cpos", worldcollpoint);
                // Inner radius is 90 per tool size step and the outer one is 100 beyond it:
                // ToolSize 2 gives 180 and 280. Only the x component carries the value.
                pgp.SetNamedConstant("lradius", new Vector3(90 * ToolSize, 0, 0));
                pgp.SetNamedConstant("hradius", new Vector3(90 * ToolSize + 100, 0, 0));

            }
        }


        public override void Equip()
        {
            base.Equip();
        }

        public override void Unequip()
        {
            base.Unequip();

        }
    }
}
