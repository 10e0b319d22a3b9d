// Stand-in for the Axiom 3-D engine: the scene graph's nodes, with local and derived transforms.
using System.Collections;
using System.Collections.Generic;
using Axiom.Math;

namespace Axiom.Core
{
    /// <summary>
    /// A node's children, in the order added, found by name too.
    /// </summary>
    public class NodeCollection : IEnumerable<Node>
    {
        private readonly Node owner;
        private readonly List<Node> nodes = new List<Node>();

        internal NodeCollection(Node owner)
        {
            this.owner = owner;
        }

        public bool ContainsKey(string name)
        {
            lock (nodes) return nodes.Exists(n => n.Name == name);
        }

        // The game's finalizers detach nodes on the finalizer thread, so the list is locked.
        internal void Add(Node node)
        {
            lock (nodes) nodes.Add(node);
        }

        /// <summary>Removes the node from its parent.</summary>
        public void Remove(Node node)
        {
            owner.RemoveChild(node);
        }

        internal bool RemoveNode(Node node)
        {
            lock (nodes) return nodes.Remove(node);
        }

        public IEnumerator<Node> GetEnumerator()
        {
            lock (nodes) return new List<Node>(nodes).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A node of the scene graph: a position, orientation and scale relative to its parent.
    /// </summary>
    public class Node
    {
        private readonly string name;
        private Node parent;
        private readonly NodeCollection children;
        private Vector3 position = Vector3.Zero;
        private Quaternion orientation = Quaternion.Identity;
        private Vector3 scale = new Vector3(1, 1, 1);

        public Node(string name)
        {
            this.name = name;
            children = new NodeCollection(this);
        }

        public string Name { get { return name; } }
        public Node Parent { get { return parent; } }
        public NodeCollection Children { get { return children; } }

        public Vector3 Position
        {
            get { return position; }
            set { position = value; }
        }

        public Quaternion Orientation
        {
            get { return orientation; }
            set { orientation = value; }
        }

        public Vector3 ScaleFactor
        {
            get { return scale; }
            set { scale = value; }
        }

        /// <summary>The orientation in the world.</summary>
        public Quaternion DerivedOrientation
        {
            get { return parent == null ? orientation : parent.DerivedOrientation * orientation; }
        }

        /// <summary>The scale in the world.</summary>
        public Vector3 DerivedScale
        {
            get { return parent == null ? scale : parent.DerivedScale * scale; }
        }

        /// <summary>The position in the world.</summary>
        public Vector3 DerivedPosition
        {
            get
            {
                if (parent == null)
                {
                    return position;
                }
                return parent.DerivedPosition + parent.DerivedOrientation * (parent.DerivedScale * position);
            }
        }

        /// <summary>Turns a point of this node's space into a world position.</summary>
        internal Vector3 ToWorld(Vector3 local)
        {
            return DerivedPosition + DerivedOrientation * (DerivedScale * local);
        }

        /// <summary>Makes a new node of this node's kind as a child.</summary>
        public virtual Node CreateChild(string name)
        {
            Node node = new Node(name);
            AddChild(node);
            return node;
        }

        /// <summary>Moves the node here from any former parent.</summary>
        public virtual void AddChild(Node child)
        {
            if (child.parent != null)
            {
                child.parent.RemoveChild(child);
            }
            child.parent = this;
            children.Add(child);
        }

        public virtual void RemoveChild(Node child)
        {
            if (children.RemoveNode(child))
            {
                child.parent = null;
            }
        }

        public virtual void RemoveAllChildren()
        {
            foreach (Node child in children)
            {
                RemoveChild(child);
            }
        }
    }
}
