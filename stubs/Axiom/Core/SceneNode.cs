// Stand-in for the Axiom 3-D engine: scene nodes that hold movable objects.
using System.Collections.Generic;
using Axiom.Math;

namespace Axiom.Core
{
    /// <summary>
    /// A node that holds entities, cameras, lights and particle systems.
    /// </summary>
    public class SceneNode : Node
    {
        private readonly SceneManager creator;
        private readonly MovableObjectCollection objects;
        private bool visible = true;

        public SceneNode(SceneManager creator, string name)
            : base(name)
        {
            this.creator = creator;
            objects = new MovableObjectCollection(this);
        }

        public MovableObjectCollection Objects { get { return objects; } }

        public bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }

        /// <summary>
        /// This property is only stored and nothing is drawn, whereas setting it in Axiom shows the
        /// node's bounding box.
        /// </summary>
        public bool ShowBoundingBox { get; set; }

        public void AttachObject(MovableObject obj)
        {
            objects.Add(obj);
        }

        public void DetachObject(MovableObject obj)
        {
            objects.Remove(obj);
        }

        public override Node CreateChild(string name)
        {
            return CreateChildSceneNode(name);
        }

        public SceneNode CreateChildSceneNode(string name)
        {
            SceneNode node = new SceneNode(creator, name);
            AddChild(node);
            return node;
        }

        public SceneNode CreateChildSceneNode(string name, Vector3 position)
        {
            SceneNode node = CreateChildSceneNode(name);
            node.Position = position;
            return node;
        }

        /// <summary>
        /// The world box around the attached objects' bounds and the child nodes' boxes; null
        /// when there is nothing to bound.
        /// </summary>
        public AxisAlignedBox WorldAABB
        {
            // The box is computed afresh on every read from the current transforms. It is null
            // when no attached object or child has bounds, whereas Axiom keeps an updated box
            // object that is empty rather than null.
            get
            {
                AxisAlignedBox box = null;
                foreach (MovableObject obj in objects)
                {
                    AxisAlignedBox local = obj.BoundingBox;
                    if (local == null || local.IsNull)
                    {
                        continue;
                    }
                    AxisAlignedBox world = new AxisAlignedBox();
                    foreach (Vector3 corner in local.Corners)
                    {
                        Vector3 p = ToWorld(corner);
                        world.Merge(new AxisAlignedBox(p, p));
                    }
                    if (box == null)
                    {
                        box = world;
                    }
                    else
                    {
                        box.Merge(world);
                    }
                }
                foreach (Node child in Children)
                {
                    SceneNode node = child as SceneNode;
                    AxisAlignedBox childBox = node == null ? null : node.WorldAABB;
                    if (childBox != null)
                    {
                        if (box == null)
                        {
                            box = childBox;
                        }
                        else
                        {
                            box.Merge(childBox);
                        }
                    }
                }
                return box;
            }
        }
    }

    /// <summary>The objects attached to a scene node.</summary>
    public class MovableObjectCollection : IEnumerable<MovableObject>
    {
        private readonly SceneNode owner;
        private readonly List<MovableObject> items = new List<MovableObject>();

        internal MovableObjectCollection(SceneNode owner)
        {
            this.owner = owner;
        }

        internal void Add(MovableObject obj)
        {
            if (obj.ParentNode != null)
            {
                obj.ParentNode.Objects.Remove(obj);
            }
            obj.ParentNode = owner;
            items.Add(obj);
        }

        internal void Remove(MovableObject obj)
        {
            if (items.Remove(obj))
            {
                obj.ParentNode = null;
            }
        }

        /// <summary>Detaches every object.</summary>
        public void Clear()
        {
            foreach (MovableObject obj in items)
            {
                obj.ParentNode = null;
            }
            items.Clear();
        }

        public IEnumerator<MovableObject> GetEnumerator()
        {
            return new List<MovableObject>(items).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Something that can be attached to a scene node.
    /// </summary>
    public abstract class MovableObject
    {
        private readonly string name;

        protected MovableObject(string name)
        {
            this.name = name;
        }

        public string Name { get { return name; } }
        public SceneNode ParentNode { get; internal set; }
        public bool CastShadows { get; set; }

        /// <summary>The bounds in the object's own space; null for an object without any.</summary>
        public virtual AxisAlignedBox BoundingBox
        {
            // Objects that do not override this report null, so they add nothing to WorldAABB. In
            // Axiom, each kind of movable object supplies its own bounds.
            get { return null; }
        }
    }
}
