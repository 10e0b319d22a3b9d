/*
 * An octree of pathfinding nodes whose child octants are also NodeGraphs; AddNode returns an
 * existing node that collides with the given one, or null once it is stored.
 */
using Axiom.Math;

namespace GameFramework.Pathfinding
{
    internal class NodeGraph : BaseOctree
    {
        public NodeGraph(Vector3 minExtent, Vector3 maxExtent, int threshold, int subdivisions) : base(minExtent, maxExtent, threshold, subdivisions) { }
        protected override BaseOctree CreateOctant(Vector3 minExtent, Vector3 maxExtent, int threshold, int subdivisions)
        {
            return new NodeGraph(minExtent, maxExtent, threshold, subdivisions);
        }

        public Node AddNode(Node node) { return (Node)Add(node); }
    }
}
