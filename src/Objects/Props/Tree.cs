/*
 * Turns a scenery prop into a palm tree: script tokens choose one of five meshes and a uniform
 * scale, and CreatePhysicsGeometry builds a box collider sized from that scale at the current
 * position. Parse should therefore run before CreatePhysicsGeometry, or the box uses whatever
 * Scale held before.
 */
using Axiom.Core;
using Axiom.Math;
using GameFramework.Objects.Agents;
using GameFramework.Physics.CollisionShapes;

namespace GameFramework.Objects.Props
{
    class Tree : SceneryProp
    {
        private Physics.RigidBody body;

	    public Tree()
	    {
	    }

        public Tree(Vector3 pos, Vector3 vel, Quaternion orientation)
            : base(pos, vel, orientation)
        {
        }

        public Tree(Vector3 pos, Vector3 vel, Quaternion orientation, StdObject owner)
            : base(pos, vel, orientation, owner)
        {
        }

        /// <summary>
        /// Handles MeshID and ScaleFactor among the unprocessed children, then marks every child
        /// processed before base.Parse sees them.
        /// </summary>
        public override void Parse(Script.ScriptToken tokens)
        {
            foreach (var token in tokens.Children)
            {
                if (!token.Processed)
                {
                    if (token.Name == "MeshID")
                    {
                        SetTree(int.Parse(token.Text));
                    }
                    else if (token.Name == "ScaleFactor")
                    {
                        // The factor is parsed as an integer and applied on all three axes, so "2"
                        // gives (2, 2, 2).
                        Scale = new Vector3(int.Parse(token.Text), int.Parse(token.Text), int.Parse(token.Text));
                    }
                }
                token.Processed = true;
            }
            base.Parse(tokens);
        }

        public int TreeTypes
        {
            // Matches the five ids 0 to 4 that SetTree(int) maps to distinct meshes.
            get { return 5; }
        }

        public bool SetTree(string type)
        {
            Vector3 offset = new Vector3();
            // Only this mesh gets a 65-unit vertical offset, the same as id 2 in the overload
            // below.
            if (type == "AlphaPalm3")
            {
                offset = new Vector3(0, 65, 0);
            }
            return SetModel(type + ".mesh", offset);
        }

        public bool SetTree(int id)
        {
            string name = "";
            Vector3 offset = Vector3.Zero;
            switch (id)
            {
                case 0:
                    name = "AlphaPalm0";
                    break;
                case 1:
                    name = "AlphaPalm2";
                    break;
                case 2:
                    name = "AlphaPalm3";
                    offset = new Vector3(0, 65, 0);
                    break;
                case 3:
                    name = "AlphaPalmDead";
                    break;
                case 4:
                    name = "AlphaPalmSmall";
                    break;
                // Any other id, including negatives, falls back to the id 0 mesh.
                default:
                    name = "AlphaPalm0";
                    break;
            }
            name += ".mesh";
            return SetModel(name, offset);
        }

        public void CreatePhysicsGeometry()
        {
            if (body != null)
            {
                // Stops simulating the old body before a new one replaces it in the field.
                body.Body.ActivationState = XnaDevRu.Bullet.ActivationState.DisableSimulation;
            }
            // A thin tall box scaled per axis: Scale (2, 2, 2) gives extents (16, 800, 16);
            // rotation is always identity.
            BoxShape shape = new BoxShape(new Vector3(8 * Scale.x, 400 * Scale.y, 8 * Scale.z));
            body = Physics.PhysicsManager.Instance.CreateRigidBody(0, Position, Quaternion.Identity, shape);
        }
    }
}
