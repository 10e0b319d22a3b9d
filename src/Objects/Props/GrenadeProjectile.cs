using Axiom.Math;
using GameFramework.Graphics;
using GameFramework.Movement;

namespace GameFramework.Objects.Props
{
    /// <summary>
    /// A thrown terrain grenade. Under "physics" movement, on touching an object or when its fuse
    /// runs out, it digs a hole in the terrain around itself, as TerrainWeapon digs, and deletes
    /// itself.
    /// </summary>
    class GrenadeProjectile : ProjectileProp
    {
        /// <summary>
        /// Radius of the hole in voxels (a voxel is 1/128 of the terrain's extent, about 156
        /// units); the explosion area has TerrainWeapon's 200 units per voxel of radius.
        /// </summary>
        const int _radius = 4;
        /// <summary>
        /// Density taken from each voxel in the sphere: all of it, so the hole is open at once.
        /// </summary>
        const float _amount = 1f;

        /// <summary>
        /// Seconds from the throw to the blast.
        /// </summary>
        float _fuse = 2.0f;

        public GrenadeProjectile(Vector3 pos, Vector3 vel, Quaternion orientation, StdObject owner)
            : base(pos, vel, orientation, owner)
        {
        }

        protected override void Initialize()
        {
            base.Initialize();
            // PhysicsMovement sizes the grenade's body from the model's bounds.
            SetModel("rock.mesh");
        }

        public override void PreUpdate(float timeSinceLast)
        {
            base.PreUpdate(timeSinceLast);
            if (Movement.Name == "physics")
            {
                _fuse -= timeSinceLast;
                if (_fuse <= 0)
                {
                    Explode();
                }
            }
        }

        public override void Collided(StdObject obj, float timeSinceLast)
        {
            base.Collided(obj, timeSinceLast);
            if (Movement.Name == "physics")
            {
                Explode();
            }
        }

        /// <summary>
        /// Digs the hole, then stops the grenade's body and leaves "physics", so it goes off once.
        /// </summary>
        private void Explode()
        {
            VoxelMap map = Global.Terrain.VoxelMap;
            Vector3 terrainExtents = Global.Terrain.TerrainExtents;
            Int3 point = new Int3(new Vector3(Position.x / terrainExtents.x, Position.y / terrainExtents.y, Position.z / terrainExtents.z) * map.Size.ToVector3());
            map.ApplySphereTool(point, _radius, -_amount);
            new AreaDeformObject(Position, 200 * _radius, false, Owner);
            Global.Terrain.VoxelMap = map;

            PhysicsMovement physics = (PhysicsMovement)GetMovement("physics");
            if (physics.Body != null)
            {
                physics.Body.Disable();
            }
            SetMovement("none");
            Delete();
        }
    }
}
