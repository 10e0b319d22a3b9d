// Stand-in for the Axiom 3-D engine: namespaces the game imports without using any of their types.
namespace Axiom.Collections
{
    internal static class NamespaceMarker
    {
    }
}

namespace Axiom.FileSystem
{
    internal static class NamespaceMarker
    {
    }
}

namespace Axiom.Graphics.Collections
{
    internal static class NamespaceMarker
    {
    }
}
