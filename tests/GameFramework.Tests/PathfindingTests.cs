using Axiom.Math;
using GameFramework.Pathfinding;
using Xunit;

namespace GameFramework.Tests
{
    public class PathfindingTests
    {
        static Node At(float x, float radius)
        {
            return new Node(new Vector3(x, 50, 50), Quaternion.Identity, radius, null, 0, 0);
        }

        [Fact]
        public void ANodeThatOverlapsAStoredOneIsReturnedAndLeftOutOfEveryOctant()
        {
            // Two nodes split the graph into octants; the first lies in the high-x half.
            NodeGraph graph = new NodeGraph(new Vector3(0, 0, 0), new Vector3(100, 100, 100), 1, 1);
            Node stored = At(75, 10);
            Assert.Null(graph.AddNode(stored));
            Assert.Null(graph.AddNode(new Node(new Vector3(25, 25, 25), Quaternion.Identity, 5, null, 0, 0)));

            // Across the middle, overlapping the stored node: not added, in the low-x half either,
            // so a node overlapping only it is added.
            Assert.Same(stored, graph.AddNode(At(58, 10)));
            Assert.Null(graph.AddNode(At(42, 10)));
        }
    }
}
