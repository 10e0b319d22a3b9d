// Stand-in for FMOD Ex's C# wrapper: the sound system, with no sound device behind it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace FMOD
{
    /// <summary>
    /// Makes sounds from files and plays them on channels that nobody hears. Playing time passes
    /// on update, by the real time since the update before.
    /// </summary>
    public class System
    {
        private List<Channel> playing = new List<Channel>();
        private Stopwatch clock = Stopwatch.StartNew();
        private TimeSpan lastUpdate;

        public RESULT init(int maxchannels, INITFLAG flags, IntPtr extradriverdata)
        {
            return RESULT.OK;
        }

        public RESULT createSound(string name, MODE mode, ref Sound sound)
        {
            return Create(name, mode, ref sound);
        }

        public RESULT createStream(string name, MODE mode, ref Sound sound)
        {
            return Create(name, mode, ref sound);
        }

        /// <summary>
        /// Starts the sound on a new channel; channelid is always taken as FREE.
        /// </summary>
        public RESULT playSound(CHANNELINDEX channelid, Sound sound, bool paused, ref Channel channel)
        {
            channel = new Channel(sound);
            playing.Add(channel);
            return RESULT.OK;
        }

        /// <summary>
        /// Advances every playing channel; a sound that does not loop ends once it has played its
        /// length.
        /// </summary>
        public RESULT update()
        {
            TimeSpan now = clock.Elapsed;
            float elapsed = (float)(now - lastUpdate).TotalSeconds;
            lastUpdate = now;
            foreach (Channel channel in playing)
            {
                channel.Advance(elapsed);
            }
            playing.RemoveAll(channel => !channel.Playing);
            return RESULT.OK;
        }

        /// <summary>
        /// A file that is missing gives ERR_FILE_NOTFOUND and leaves sound as it was.
        /// </summary>
        private RESULT Create(string name, MODE mode, ref Sound sound)
        {
            if (!File.Exists(name))
            {
                return RESULT.ERR_FILE_NOTFOUND;
            }
            if (sound == null)
            {
                sound = new Sound();
            }
            sound.Open(name, mode, new FileInfo(name).Length);
            return RESULT.OK;
        }
    }
}
