// Stand-in for FMOD Ex's C# wrapper: a sound made from a file.
using System;
using System.IO;
using System.Text;

namespace FMOD
{
    /// <summary>
    /// Keeps the file it was made from and its mode. Its length is the file's size played at
    /// 128 kbit/s, so a blank placeholder file lasts no time at all.
    /// </summary>
    public class Sound
    {
        private const float BytesPerSecond = 128000 / 8;

        private string name = "";
        private MODE mode;
        private float length;

        /// <summary>
        /// Gives the sound's name, the name of its file as FMOD names a sound made from a file,
        /// cut to namelen - 1 characters.
        /// </summary>
        public RESULT getName(StringBuilder name, int namelen)
        {
            string fileName = Path.GetFileName(this.name);
            name.Length = 0;
            name.Append(fileName, 0, Math.Min(fileName.Length, Math.Max(namelen - 1, 0)));
            return RESULT.OK;
        }

        internal void Open(string file, MODE mode, long bytes)
        {
            name = file;
            this.mode = mode;
            length = bytes / BytesPerSecond;
        }

        internal bool Loops
        {
            get { return (mode & MODE.LOOP_NORMAL) != 0; }
        }

        /// <summary>
        /// Playing time in seconds.
        /// </summary>
        internal float Length
        {
            get { return length; }
        }
    }
}
