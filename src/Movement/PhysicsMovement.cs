/*
 * Moves an object either by a physics rigid body or by a simple gravity-and-terrain step. Activate
 * builds a sphere body once, and only for rock or grenade projectiles, launched by a force scaled
 * from the object's velocity. While a body exists, Update copies its pose onto the object each
 * frame. Otherwise Update either keeps the object snapped to the terrain or integrates gravity
 * until a terrain hit lands it. A rock's body has a five-second lifetime, after which OnDeath
 * removes a Prop owner from the object list.
 */
using System;
using Axiom.Math;
using GameFramework.Objects;
using GameFramework.Objects.Props;
using GameFramework.Physics;
using GameFramework.Physics.CollisionShapes;

namespace GameFramework.Movement {
    class PhysicsMovement : BaseMovement {
        /// <summary>
        /// Stays null until Activate builds it for a supported projectile, and Update picks its
        /// path by whether this is null.
        /// </summary>
        private RigidBody body = null;

        public RigidBody Body {
            get { return body; }
        }

        public PhysicsMovement(string name, StdObject outer) 
			: base(name,outer) {

		}

        public override void Activate() {
            // The null check keeps repeated activation from creating a second body.
            if (body == null) {
                if (_outer is RockProjectile) {
                    RockProjectile rock = ((RockProjectile)_outer);
                    // The sphere radius is half the world box's diagonal, so the sphere about the
                    // box's centre encloses its corners.
                    SphereShape shape = new SphereShape((rock.BoundingBox.Maximum - rock.BoundingBox.Minimum).Length / 2);

                    // Mass grows with the scale vector's length: a unit scale (1,1,1) has length
                    // about 1.73, giving a mass of about 1.3.
                    body = PhysicsManager.Instance.CreateRigidBody(rock.Scale.Length * 0.75f, rock.Position,
                        rock.Orientation, shape);

                    // Scales the launch velocity by 12 (the grenade uses 18) to get the one-off
                    // central force applied at launch.
                    body.Body.ApplyCentralForce(PhysicsUtilities.MicrosoftVector3(rock.Velocity * 12));

                    body.MaxLiveTime = 5f;
                    // Once the five-second lifetime runs out, the Death event reaches OnDeath.
                    body.Death += OnDeath;
                }

                if (_outer is GrenadeProjectile) {
                    GrenadeProjectile grenade = ((GrenadeProjectile)_outer);
                    SphereShape shape = new SphereShape((grenade.BoundingBox.Maximum - grenade.BoundingBox.Minimum).Length / 2);

                    body = PhysicsManager.Instance.CreateRigidBody(1, grenade.Position,
                        grenade.Orientation, shape);

                    body.Body.ApplyCentralForce(PhysicsUtilities.MicrosoftVector3(grenade.Velocity * 18));
                }
            }
        }

        public override void Deactivate() {

        }

        private void OnDeath(object sender) {
            if (_outer is Prop) {
                // Clearing the owner reference after deletion stops this movement from holding the
                // deleted object.
                ObjectList.Instance.DeleteObject(_outer);
                _outer = null;
            }
        }

        public override void Update(float timeSinceLast) {
            base.Update(timeSinceLast);

            if (body != null) {
                // The physics body owns the pose here, so any position set elsewhere is
                // overwritten each frame.
                _outer.Position = body.Position;
                _outer.Orientation = body.Orientation;
            }
            else {
                Vector3 yAxis, xAxis, zAxis;
                _outer.Orientation.ToAxes(out xAxis, out yAxis, out zAxis);

                Vector3 point, normal;
                if (_outer.OnGround) {
                    // A grounded object is held on the terrain by probing 10 units down its local
                    // up axis, and it starts falling if nothing is hit.
                    if (Global.Terrain.GetWorldCollisionPoint(_outer.Position, 
                        _outer.Position - 10 * yAxis, out point, out normal)) {

                        _outer.Position = point;
                    }
                    else {
                        _outer.OnGround = false;
                    }
                }
                else {
                    // Explicit Euler step: gravity changes the velocity first, and the new
                    // velocity then gives this frame's displacement.
                    _outer.Velocity += _gravity * timeSinceLast;
                    Vector3 deltaPos = _outer.Velocity * timeSinceLast;

                    // A hit along the displacement lands the object at the contact point rather
                    // than letting it pass through the terrain.
                    if (Global.Terrain.GetWorldCollisionPoint(_outer.Position, _outer.Position + deltaPos, out point, out normal)) {
                        _outer.Position = point;
                        _outer.OnGround = true;
                    }
                    else {
                        _outer.Position += deltaPos;
                    }
                }
            }
        }
    }
}
