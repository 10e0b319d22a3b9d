// Stand-in for the Axiom 3-D engine: the helper its script parsers read lines with.
using System.IO;

namespace Axiom.Scripting
{
    /// <summary>Reads script lines.</summary>
    public static class ParseHelper
    {
        /// <summary>
        /// The next line that is not blank and not a // comment, trimmed; null at the end.
        /// </summary>
        public static string ReadLine(TextReader reader)
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length > 0 && !line.StartsWith("//"))
                {
                    return line;
                }
            }
            return null;
        }
    }
}
