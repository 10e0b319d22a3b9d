/*
 * Lets the owner place trees on the terrain and pick out objects. Primary casts a ray 30000 units
 * from the owner's eye along its facing. Where it hits the terrain, it places a tree and keeps it
 * as the current one. PreUpdate grows that tree while "Fire" is held and clears it once released,
 * so each press places one tree. Secondary, at most every half second, turns on the bounding box
 * of the object hit along the same ray.
 */
using System.Collections.Generic;
using GameFramework.Objects.Agents;
using GameFramework.GUI;
using Axiom.Math;
using GameFramework.Objects.Props;

namespace GameFramework.Objects.Weapons
{
    class TreePlacer : Weapon
    {
        /// <summary>
        /// Every placed tree; only its Count is read here, to choose the next tree's type.
        /// </summary>
        private Stack<Tree> _trees;
        /// <summary>
        /// Tree being grown; while it is set, Primary places nothing.
        /// </summary>
        private Tree _current;
        /// <summary>
        /// Game time before which Secondary does nothing.
        /// </summary>
        float _nextMark;

        public TreePlacer(string name, Agent owner)
            : base(name, owner)
        {
            _matname = "Weapons/TreeWeaponIcon";
        }

        protected override void Initialize()
        {
            base.Initialize();
            _trees = new Stack<Tree>();
        }

        public override void Primary(float timeSinceLast)
        {
            base.Primary(timeSinceLast);
            // Keeps a held Fire from placing a tree every frame; PreUpdate must clear _current
            // first.
            if(_current != null)
            {
                return;
            }

            Vector3 dir = ((Agent)Owner).EyeAngles.XAxis;
            Vector3 worldpoint;
            Vector3 normal;
            // If the ray hits no terrain, nothing is placed and _current stays null.
            if(Global.Terrain.GetWorldCollisionPoint(((Agent)Owner).EyePosition, ((Agent)Owner).EyePosition + 30000 * dir, out worldpoint, out normal))
            {
                _current = new Tree(worldpoint, Vector3.Zero, Owner.Orientation);
                // Types rotate by how many trees exist, e.g. with 3 types the fourth tree gets
                // type 0; Props.xml names type n "Tree" + n, so the editor saves it by that name.
                _current.SetTree(_trees.Count % _current.TreeTypes);
                _current.PropTypeName = "Tree" + (_trees.Count % _current.TreeTypes);
                _trees.Push(_current);
            }            
        }

        public override void Secondary(float timeSinceLast)
        {
            base.Secondary(timeSinceLast);
            if (Global.timeSinceStart < _nextMark)
                return;

            // E.g. a call at time 10.2 blocks further calls until 10.7.
            _nextMark = (float)Global.timeSinceStart + 0.5f;

            Vector3 dir = ((Agent)Owner).EyeAngles.XAxis;
            StdObject obj = ObjectList.Instance.GetCollsionObject(((Agent)Owner).EyePosition, 30000 * dir);
            if (obj != null)
            {
                obj.ShowBoundingBox = true;
            }
        }

        public override void PreUpdate(float timeSinceLast)
        {
            base.PreUpdate(timeSinceLast);
            if (Owner.IsPlayer)
            {
                ((PlayerAgent)Owner).WeaponLabelText = "Tree Placer : ";
            }
            if (_current != null && GameFramework.Input.InputHandler.Instance.Controls.Pressed("Fire"))
            {
                // Growth is 4 units per second on each axis, e.g. 0.25 s held adds 1 to each.
                _current.Scale += new Vector3(4f, 4f, 4f) * timeSinceLast;
                return;
            }

            // Reached when Fire is released or no tree is current, so the next Primary can place
            // again.
            _current = null;
        }
    }
}
