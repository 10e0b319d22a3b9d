// Stand-in for the Axiom 3-D engine: the common resource folders through which the game finds
// its files by name.
using System.Collections.Generic;
using System.IO;

namespace Axiom.Core
{
    /// <summary>
    /// Holds the resource folders registered with AddCommonArchive, in the order registered.
    /// </summary>
    public static class ResourceManager
    {
        private static readonly List<string> archives = new List<string>();

        /// <summary>Registers a folder; a relative path is taken from the working folder.</summary>
        public static void AddCommonArchive(string path, string type)
        {
            string full = Path.GetFullPath(path);
            if (!archives.Contains(full))
            {
                archives.Add(full);
            }
        }

        /// <summary>
        /// The path of the file of that name in the first registered folder that holds it, or
        /// null when none does.
        /// </summary>
        public static string FindCommonResourcePath(string name)
        {
            foreach (string folder in archives)
            {
                string file = Path.Combine(folder, name);
                if (File.Exists(file))
                {
                    return file;
                }
            }
            return null;
        }

        /// <summary>
        /// Opens the file of that name in the first registered folder that holds it; throws when
        /// none does.
        /// </summary>
        public static Stream FindCommonResourceData(string name)
        {
            string file = FindCommonResourcePath(name);
            if (file == null)
            {
                throw new FileNotFoundException("Resource '" + name + "' was not found in any resource folder.", name);
            }
            return new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }
    }
}
