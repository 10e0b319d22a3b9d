/*
 * Steps PhysicsManager.Update by hand at fixed time steps. The first test drops a box onto a
 * static box, and the second waits for a body's MaxLiveTime to run out. Each test sets gravity
 * itself.
 */
using Axiom.Math;
using GameFramework.Physics;
using GameFramework.Physics.CollisionShapes;
using Xunit;

namespace GameFramework.Tests
{
    public class PhysicsTests
    {
        // Far from the terrain and from any body another test makes.
        static readonly Vector3 Place = new Vector3(100000, 0, 100000);

        [Fact]
        public void ABodyFallsUnderGravityAndComesToRestOnAStaticBox()
        {
            Engine.Start();
            PhysicsManager physics = PhysicsManager.Instance;
            physics.Gravity = new Vector3(0, -1000, 0);
            // Mass 0: this floor must never move, as the last check shows. The box sizes are half
            // extents, giving a floor top at 50.
            RigidBody floor = physics.CreateRigidBody(0, Place, Quaternion.Identity, new BoxShape(new Vector3(100, 50, 100)));
            // The box starts 200 above the floor's centre.
            RigidBody box = physics.CreateRigidBody(1, Place + new Vector3(0, 200, 0), Quaternion.Identity, new BoxShape(new Vector3(10, 10, 10)));

            for (int i = 0; i < 10; i++)
            {
                physics.Update(1f / 60);
            }
            // 1/6 s of free fall at 1000 units/s² is about 14 units.
            Assert.InRange(box.Position.y - Place.y, 180, 190);
            // 110 more steps, two seconds in all, give the box time to land and settle.
            for (int i = 0; i < 110; i++)
            {
                physics.Update(1f / 60);
            }
            box.Disable();
            floor.Disable();

            // On the floor's top (50) by its half height (10).
            Assert.InRange(box.Position.y - Place.y, 58, 62);
            Assert.Equal(0, floor.Position.y - Place.y);
        }

        [Fact]
        public void ABodyRaisesDeathOnceItHasLivedItsMaxLiveTimeAndThenStaysPut()
        {
            Engine.Start();
            PhysicsManager physics = PhysicsManager.Instance;
            physics.Gravity = new Vector3(0, -1000, 0);
            RigidBody body = physics.CreateRigidBody(1, Place + new Vector3(500, 0, 0), Quaternion.Identity, new BoxShape(new Vector3(10, 10, 10)));
            body.MaxLiveTime = 0.5f;
            int deaths = 0;
            body.Death += sender => deaths++;

            // 29 steps of 1/60 s is about 0.483 s, still under the 0.5 s MaxLiveTime.
            for (int i = 0; i < 29; i++)
            {
                physics.Update(1f / 60);
            }
            Assert.Equal(0, deaths);
            // One step of 1/30 s takes the total to about 0.517 s, past the limit, so Death fires
            // exactly once.
            physics.Update(1f / 30);
            Assert.Equal(1, deaths);
            Vector3 dead = body.Position;
            physics.Update(1f / 60);
            // Gravity still acts, but the dead body no longer moves.
            Assert.Equal(dead, body.Position);
        }
    }
}
