/*
 * Lets an agent raise or dig the voxel terrain at the point it aims at, paying from an ammo pool
 * that recharges over time. Primary digs and Secondary raises; each spends ammo in proportion to
 * frame time and calls Deform. Deform changes the terrain at most once every 0.05 seconds.
 * PreUpdate recharges ammo while neither fire control is held, shows the ammo in the player's
 * weapon label and passes the aim point and tool radius to the terrain material. Unequip clears
 * those radii and records the time, and Equip credits the recharge missed while unequipped.
 */
using System;

using Axiom.Math;
using Axiom.Graphics;

using GameFramework.Input;
using GameFramework.Objects.Agents;
using GameFramework.Script;
using GameFramework.Graphics;

namespace GameFramework.Objects.Weapons
{
    class TerrainWeapon : Weapon
    {
        double _unequippedtime;
        float _ammo = 200.0f;
        float _ammomax = 200.0f;
        float _ammorecharge = 2.0f;
        float _ammouseprimary = 20.0f;
        float _ammousesecondary = 50.0f;
        float _nextDeform = 0;

        float _deformspeed = 4;
        float _deformDelay = 0.05f;

        public TerrainWeapon(string name, Agent owner)
            : base(name, owner)
        {
            _matname = "Weapons/TerrainWeaponIcon";
        }

        protected override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Recharge us!
        /// </summary>
        public void Recharge()
        {
            _ammo = _ammomax;
        }

        private void UpdateMaxAmmo()
        {
            // The cap is 16 plus the whole part of the square root of twice the owner's
            // Intelligence, plus the level for players. Intelligence 50 gives 16 + 10 = 26, and a
            // level 3 player gets 29. This replaces the starting cap of 200 the first time it
            // runs.
            _ammomax = 16 + (int)(System.Math.Sqrt(2 * ((Agent)this.Owner).Intelligence));
            if (this.Owner is PlayerAgent)
            {
                _ammomax += ((PlayerAgent)this.Owner).Level;
            }
        }

        public override void Primary(float timeSinceLast)
        {
			// Ammo is spent at 20 per second, only when the pool covers this frame's cost. It is
			// spent even when Deform returns early because of its delay.
			if (_ammo > _ammouseprimary * timeSinceLast)
			{
				Deform(false);
				_ammo -= _ammouseprimary * timeSinceLast;
			}
        }

        public override void Secondary(float timeSinceLast)
        {
			if (_ammo > _ammousesecondary * timeSinceLast)
			{
				Deform(true);
				_ammo -= _ammousesecondary * timeSinceLast;
			}
        }

        public void Deform(bool extrude)
        {
            // Calls closer together than _deformDelay do nothing.
            if (Global.timeSinceStart < _nextDeform)
                return;

            // Don't bother me for a little bit
            _nextDeform = (float)Global.timeSinceStart + _deformDelay;

            Agent agent = (Agent)this.Owner;
            VoxelMap map = Global.Terrain.VoxelMap;
            Vector3 origin = agent.Position + agent.EyeOffset;
            Vector3 terrainExtents = Global.Terrain.TerrainExtents;
            Vector3 col, norm;
            Int3 point;
            // A ray 30000 units long from the eye finds the terrain point being aimed at; a miss
            // leaves the terrain unchanged.
            if (Global.Terrain.GetWorldCollisionPoint(origin, origin + agent.EyeDirection * 30000, out col, out norm))
            {
                // Find point intersection, this is approximate actually
                point = new Int3(new Vector3(col.x / terrainExtents.x, col.y / terrainExtents.y, col.z / terrainExtents.z) * map.Size.ToVector3());

                // The hit point becomes voxel indices by dividing by the terrain extents and
                // scaling by the map size, so x 500 in extents 1000 on a map 64 wide gives index
                // 32. Each call applies a sphere of strength 4 × 0.05 = 0.2, added to extrude and
                // subtracted to dig. It also creates an AreaDeformObject at the hit point with a
                // radius of 200 × ToolSize.
                if (extrude)
                {
                    map.ApplySphereTool(new Int3(point.x, point.y, point.z), ToolSize, _deformspeed * _deformDelay);
                    new AreaDeformObject(col, 200 * ToolSize, true, Owner);
                }
                else
                {
                    map.ApplySphereTool(new Int3(point.x, point.y, point.z), ToolSize, -_deformspeed * _deformDelay);
                    new AreaDeformObject(col, 200 * ToolSize, false, Owner);
                }
                Global.Terrain.VoxelMap = map;
            }
        }

        public override void PreUpdate(float timeSinceLast)
        {
            base.PreUpdate(timeSinceLast);

            // Recharge
            if (!InputHandler.Instance.Controls.Pressed("Fire") && !InputHandler.Instance.Controls.Pressed("Fire 2"))
            {
                this.UpdateMaxAmmo();
                // Recharge is 2 ammo per second, capped at the recomputed maximum.
                _ammo = Math.Min(_ammo + _ammorecharge * timeSinceLast, _ammomax);
            }

            if (this.Owner.IsPlayer || this.Owner is LevelEditorAgent)
            {
                if (this.Owner.IsPlayer)
                {
                    PlayerAgent owner = ((PlayerAgent)this.Owner);
                    owner.WeaponLabelText = "Terrain Manipulator : " +
                        ((int)_ammo).ToString() + "/" + ((int)_ammomax).ToString() +
                        " Size: " + this.ToolSize;
                }
                
                Agent agent = (Agent)this.Owner;
				Vector3 origin = agent.Position + agent.EyeOffset;
				Vector3 col, norm;
                // The hit result is not checked here; col goes to the fragment program as the
                // highlight centre.
                Global.Terrain.GetWorldCollisionPoint(origin, origin + agent.EyeDirection * 30000, out col, out norm);
				GpuProgramParameters param = MaterialManager.Instance.GetByName("Terrain/TerrainMat").GetTechnique(0).GetPass(0).FragmentProgramParameters;
				param.SetNamedConstant("cpos", col);
				// The inner and outer highlight radii are 90 × ToolSize and 100 more than that.
				param.SetNamedConstant("lradius", new Vector3(90 * ToolSize, 0, 0));
				param.SetNamedConstant("hradius", new Vector3(90 * ToolSize + 100, 0, 0));
            }
        }

		public override void Equip()
		{
			base.Equip();

			// The absolute difference is the time since Unequip, or since start if the weapon was
			// never unequipped. Being away 30 seconds adds 60 ammo, up to the cap.
			double diff = Global.timeSinceStart - this._unequippedtime;
			if (diff < 0.0f)
				diff = -diff;
			this.UpdateMaxAmmo();
			_ammo = Math.Min(_ammo + _ammorecharge * (float)diff, _ammomax);
		}

		public override void Unequip()
		{
			base.Unequip();

            GpuProgramParameters param = MaterialManager.Instance.GetByName("Terrain/TerrainMat").GetTechnique(0).GetPass(0).FragmentProgramParameters;
            // Zero radii hide the highlight drawn while the weapon is equipped.
            param.SetNamedConstant("lradius", new Vector3());
            param.SetNamedConstant("hradius", new Vector3());

			// set for recharging later on
			this._unequippedtime = Global.timeSinceStart;
		}
    }
}
