// Stand-in for FMOD Ex's C# wrapper: a channel a sound plays on.
namespace FMOD
{
    /// <summary>
    /// Plays one sound at a volume from 0 to 1 until stopped or, for a sound that does not loop,
    /// until it has played its length.
    /// </summary>
    public class Channel
    {
        private Sound sound;
        private float volume = 1.0f;
        private float position;
        private bool playing = true;

        internal Channel(Sound sound)
        {
            this.sound = sound;
        }

        public RESULT isPlaying(ref bool isplaying)
        {
            isplaying = playing;
            return RESULT.OK;
        }

        public RESULT getVolume(ref float volume)
        {
            volume = this.volume;
            return RESULT.OK;
        }

        /// <summary>
        /// Clamped to 0 to 1, as FMOD does.
        /// </summary>
        public RESULT setVolume(float volume)
        {
            this.volume = global::System.Math.Min(global::System.Math.Max(volume, 0), 1);
            return RESULT.OK;
        }

        public RESULT getCurrentSound(ref Sound sound)
        {
            sound = this.sound;
            return RESULT.OK;
        }

        public RESULT stop()
        {
            playing = false;
            return RESULT.OK;
        }

        internal bool Playing
        {
            get { return playing; }
        }

        internal void Advance(float seconds)
        {
            position += seconds;
            if (!sound.Loops && position >= sound.Length)
            {
                playing = false;
            }
        }
    }
}
