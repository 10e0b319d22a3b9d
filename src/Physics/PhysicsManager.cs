/*
 * Owns the Bullet dynamics world and drives each physics frame. Update saves every rigid body's
 * previous position, updates the body, steps the world, then runs TerrainCollide. TerrainCollide
 * sweeps each moving sphere against the terrain from its last position to its current one and
 * pushes it back with damped velocity. The first construction becomes the shared Instance, and
 * bodies enter through CreateRigidBody. Each Bullet rigid body in the world must carry a
 * GameFramework RigidBody in UserData, because both loops cast to it.
 */
using System;
using XnaDevRu.Bullet;
using Axiom.Math;
using XnaDevRu.Bullet.Dynamics;
using GameFramework.Physics.CollisionShapes;
using Microsoft.Xna.Framework;
using GameFramework.Input;
using Vector3 = Axiom.Math.Vector3;
using Quaternion = Axiom.Math.Quaternion;
using CollisionShape = GameFramework.Physics.CollisionShapes.CollisionShape;

namespace GameFramework.Physics
{
    class PhysicsManager
    {
        private CollisionDispatcher collisionDispatcher;
        private OverlappingPairCache broadphase;
        private SequentialImpulseConstraintSolver solver;
        private DiscreteDynamicsWorld world;
        /// <summary>
        /// Set only by the first constructor call and returned by Instance.
        /// </summary>
        private static PhysicsManager instance;

        public PhysicsManager()
        {
            if (instance == null)
            {
                instance = this;

                collisionDispatcher = new CollisionDispatcher();
                // Only the first construction builds the world; later instances keep a null world,
                // and any call on them would throw. The broadphase spans the water plane's 200000
                // square round the 20000-unit world at the origin.
                broadphase = new AxisSweep3(new Microsoft.Xna.Framework.Vector3(-100000, -100000, -100000), new Microsoft.Xna.Framework.Vector3(100000, 100000, 100000), 32766);
                solver = new SequentialImpulseConstraintSolver();
                world = new DiscreteDynamicsWorld(collisionDispatcher, broadphase);
                world.ConstraintSolver = solver;
            }
        }

        public static PhysicsManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Wraps a framework RigidBody and registers its inner Bullet body with the world, so that
        /// Update and TerrainCollide reach it.
        /// </summary>
        public RigidBody CreateRigidBody(float mass, Vector3 pos, Quaternion orientation, CollisionShape shape)
        {
            RigidBody body = new RigidBody(mass, pos, orientation, shape);
            world.AddRigidBody(body.Body);
            return body;
        }

        public void Update(float timesincelast)
        {
            foreach (CollisionObject c in world.CollisionObjects)
            {
                if (c is XnaDevRu.Bullet.Dynamics.RigidBody)
                {
                    XnaDevRu.Bullet.Dynamics.RigidBody b = (XnaDevRu.Bullet.Dynamics.RigidBody)c;
                    GameFramework.Physics.RigidBody body = (GameFramework.Physics.RigidBody)b.UserData;

                    // Saved before the update and the world step, so TerrainCollide can sweep from
                    // the position the body had before this frame.
                    body.SaveLastPosition();

                    body.Update(timesincelast);

                    // While this control reports pressed during an update, each body is shifted 50
                    // units along x.
                    if (InputHandler.Instance.Controls.Pressed("Screenshot"))
                    {
                        body.Body.Translate(new Microsoft.Xna.Framework.Vector3(50, 0, 0));
                    }
                }
            }

            // Stepping comes after the per-body updates and before TerrainCollide, so the terrain
            // correction acts on the stepped positions.
            world.StepSimulation(timesincelast);

            TerrainCollide();
        }

        public Vector3 Gravity
        {
            set
            {
                world.Gravity = PhysicsUtilities.MicrosoftVector3(value);
            }
        }

        /// <summary>
        /// Finds the point of triangle abc closest to p by checking regions in turn. Each vertex
        /// region is tested by the signs of the projections onto its two edges, and each edge
        /// region by a signed-area term with the triangle normal plus its projection range;
        /// otherwise the face is used through barycentric weights. Example: with a (0,0,0), b
        /// (1,0,0), c (0,1,0) and p (-1,-1,0), snom and tnom are both -1, so a is returned.
        /// </summary>
        public Vector3 ClosestPtPointTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a;
            Vector3 ac = c - a;
            Vector3 bc = c - b;

            float snom = ab.Dot(p - a);
            float sdenom = (a - b).Dot(p - b);
            float tnom = ac.Dot(p - a);
            float tdenom = (a - c).Dot(p - c);

            if (snom <= 0.0f && tnom <= 0.0f)
                return a;

            float unom = bc.Dot(p - b);
            float udenom = (b - c).Dot(p - c);
            if (sdenom <= 0.0f && unom <= 0.0f)
                return b;
            if (tdenom <= 0.0f && udenom <= 0.0f)
                return c;

            Vector3 n = ab.Cross(ac);
            Vector3 ap = a - p;
            Vector3 bp = b - p;
            Vector3 cp = c - p;
            float vc = n.Dot(ap.Cross(bp));
            // If P outside AB and within feature region of AB,
            // return projection of P onto AB
            if (vc <= 0.0f && snom >= 0.0f && sdenom >= 0.0f)
                return a + snom / (snom + sdenom) * ab;

            // P is outside BC and within feature region of BC,
            // Return projection of P onto BC
            float va = n.Dot(bp.Cross(cp));
            if (va < 0.0f && unom >= 0.0f && udenom >= 0.0f)
                return b + unom / (unom + udenom) * bc;

            // P is outside CA and within feature region of CA,
            // return projection of P onto CA
            float vb = n.Dot(cp.Cross(ap));
            if (vb <= 0.0f && tnom >= 0.0f && tdenom >= 0.0f)
                return a + tnom / (tnom + tdenom) * ac;

            // P must project inside face region. Compute Q using barycentric coordinates
            float u = va / (va + vb + vc);
            float v = vb / (va + vb + vc);
            float w = 1 - u - v;

            return u * a + v * b + w * c;
        }

        /// <summary>
        /// Compares the squared distance with the squared radius to avoid a square root; p holds
        /// the closest point whether or not they touch.
        /// </summary>
        public bool TestSphereTriangle(Sphere s, Vector3 a, Vector3 b, Vector3 c, out Vector3 p)
        {
            p = ClosestPtPointTriangle(s.Center, a, b, c);

            Vector3 v = p - s.Center;
            return v.LengthSquared <= (s.Radius * s.Radius);
        }

        /// <summary>
        /// Handles only active bodies whose Bullet shape is a sphere.
        /// </summary>
        public void TerrainCollide()
        {
            foreach (CollisionObject c in world.CollisionObjects)
            {
                if (c is XnaDevRu.Bullet.Dynamics.RigidBody)
                {
                    XnaDevRu.Bullet.Dynamics.RigidBody b = (XnaDevRu.Bullet.Dynamics.RigidBody)c;
                    if (b.ActivationState == ActivationState.Active)
                    {
                        GameFramework.Physics.RigidBody rb = (GameFramework.Physics.RigidBody)b.UserData;
                        if (b.CollisionShape is XnaDevRu.Bullet.SphereShape)
                        {
                            float radius = ((XnaDevRu.Bullet.SphereShape)b.CollisionShape).Radius;

                            // The sweep runs along the direction of motion, extended one radius
                            // behind the last position and one radius ahead of the current one, so
                            // it covers the sphere's leading surface.
                            Vector3 dif = rb.Position - rb.LastPosition;
                            dif.Normalize();

                            Vector3 sweepEnd = rb.Position + dif * radius;
                            Vector3 sweepStart = rb.LastPosition - dif * radius;

                            Vector3 cpt;
                            Vector3 normal;
                            // A body whose last position is exactly the origin is skipped.
                            if (rb.LastPosition.Length != 0)
                            {
                                if (Global.Terrain.GetWorldCollisionPoint(sweepStart, sweepEnd, out cpt, out normal))
                                {
                                    Microsoft.Xna.Framework.Matrix mat = b.WorldTransform;
                                    // Puts the centre one radius back from the contact point along
                                    // the direction of motion.
                                    mat.Translation = PhysicsUtilities.MicrosoftVector3(cpt - dif * radius);
                                    b.WorldTransform = mat;

                                    normal.Normalize();

                                    Vector3 velocity = PhysicsUtilities.AxiomVector3(b.LinearVelocity);
                                    // n is the part of the velocity along the normal; the new
                                    // velocity reverses and halves it and also halves the
                                    // tangential rest. Example: velocity (0,-10,4) on normal
                                    // (0,1,0) becomes (0,5,2).
                                    Vector3 n = normal * normal.Dot(velocity);
                                    b.LinearVelocity = PhysicsUtilities.MicrosoftVector3((-0.5f * n) + 0.5f * (velocity - n));
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
