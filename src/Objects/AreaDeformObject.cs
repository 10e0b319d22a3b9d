/*
 * A short-lived area effect around a point. Its cubic bounding box, with sides twice the radius,
 * lets ObjectList's pair test report each overlapping object to Collided. For each unowned object
 * whose box also meets the sphere, it resettles scenery props on the terrain, or pushes other
 * objects out to the terrain surface when push is set. It then calls InflictDamage with zero
 * damage on behalf of the inflictor, and PostUpdate deletes it after its first update.
 */
using System;
using Axiom.Math;
using Axiom.Scripting;
using Axiom.Overlays;
using Axiom.Overlays.Elements;
using GameFramework.GUI;
using GameFramework.Objects;

namespace GameFramework.Objects
{
    class AreaDeformObject : StdObject
    {
        private AxisAlignedBox _boundingBox;
        private Sphere _area;
        private float _radius;
        private Boolean _push;
        private StdObject _inflictor;

        public AreaDeformObject(Vector3 position, float radius, Boolean push, StdObject inflictor) : this(position, radius, push, inflictor, null) { }

        /// <summary>
        /// The ignore object becomes the owner, so ObjectList never pairs that object with this
        /// effect.
        /// </summary>
        public AreaDeformObject(Vector3 position, float radius, Boolean push, StdObject inflictor, StdObject ignore) :
            base(position, Vector3.Zero, Quaternion.Identity, ignore)
        {
            _radius = radius;
            Vector3 half = new Vector3(radius, radius, radius);
            _boundingBox = new AxisAlignedBox(position - half, position + half);
            _area = new Sphere(position, radius);
            _push = push;
            _inflictor = inflictor;
        }

        public override AxisAlignedBox BoundingBox
        {
            get
            {
                return _boundingBox;
            }
        }

        public override void Collided(StdObject obj, float timeSinceLast)
        {
            base.Collided(obj, timeSinceLast);
            // Objects that have an owner are left alone.
            if (obj.Owner != null)
                return;

            // The cube is only a coarse test; the sphere check drops objects that lie in its
            // corners.
            if (obj.BoundingBox.Intersects(_area))
            {
                Vector3 top, normal, dir, surface;
                Quaternion orient = obj.Orientation;
                top = orient.YAxis;
                if (obj is SceneryProp)
                {
                    // Probes along the object's up axis from one radius above to three radii
                    // below; with radius 2 the probe spans +2 to -6. With no terrain there, the
                    // prop gets physics movement instead.
                    if (Global.Terrain.GetWorldCollisionPoint(obj.Position + _radius * top, obj.Position - 3 * _radius * top, out surface, out normal))
                    {
                        obj.Position = surface;
                    }
                    else
                    {
                        obj.AddMovement(new GameFramework.Movement.PhysicsMovement("physics", obj));
                        obj.SetMovement("physics");
                    }
                }
                else if (_push)
                {
                    dir = obj.BoundingBox.Center - Position;
                    // Falls back to the object's up axis when the object is almost at the centre
                    // (length under 0.01) or lies almost straight above it (dot product over 0.9).
                    if (dir.Normalize() < 0.01 || dir.Dot(top) > 0.9)
                        dir = obj.Orientation.YAxis;

                    // Casts from one radius out along dir back toward the centre; where terrain is
                    // hit, the object ends up no nearer the centre than that surface.
                    if(Global.Terrain.GetWorldCollisionPoint(Position + _radius * dir, Position, out surface, out normal))
                    {
                       if((obj.Position - Position).LengthSquared < (surface - Position).LengthSquared) //if the character is closer to us than surface, he's behind the surface.  Move him in front of it this frame.
                       {
                           obj.Position = surface;
                           obj.OnGround = true;
                       }
                    }
                    else
                        obj.OnGround = true;

                    // A short probe half a radius above and below the object. An object under the
                    // surface is lifted onto it, one above it is marked airborne, and one marked
                    // on the ground with no terrain in reach gets HP 0.
                    if (Global.Terrain.GetWorldCollisionPoint(obj.Position + _radius / 2 * top, obj.Position - _radius / 2 * top, out surface, out normal))
                    {
                        if (obj.Position.Dot(top) < surface.Dot(top))
                        {
                            obj.Position = surface;
                            obj.OnGround = true;
                        }
                        else
                            obj.OnGround = false;
                    }
                    else if (obj.OnGround)
                        obj.HP = 0;
                }
                obj.InflictDamage(0, _inflictor);
            }
        }

        public override void PostUpdate(float timeSinceLast)
        {
            base.PostUpdate(timeSinceLast);
            Delete();
        }
    }
}
