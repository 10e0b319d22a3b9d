// Stand-in for the Axiom 3-D engine: the platform's input reader, here fed from standard input.
using Axiom.Input;

namespace Axiom.Platforms.Win32
{
    /// <summary>The input reader the game creates; all its work is InputReader's.</summary>
    public class Win32InputReader : InputReader
    {
    }
}
