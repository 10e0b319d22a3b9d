/*
 * Drives FMOD playback: sounds are registered by name into a SoundDB, effects play on named
 * channels, and music tracks crossfade. The first constructed instance becomes the singleton and
 * starts FMOD along with a 250 ms timer. Each timer tick only sets a flag, and the next Update
 * call does the real work of cleaning channels and stepping any fade. Any FMOD error from
 * initialization or sound creation ends the process.
 */
using System;
using System.Timers;
using System.Text;

namespace GameFramework.Sound
{
    /// <summary>
    /// Pairs an FMOD channel with the name it was played under.
    /// </summary>
    class ChannelRec
    {
        #region Fields

        public FMOD.Channel channel;
        public String name;

        #endregion
    }

    class SoundManager
    {
        #region Fields

        private static SoundManager instance;

        FMOD.System system;
        FMOD.RESULT result;

        /// <summary>
        /// curMusic is the audible track; newMusic is non-null only while a crossfade runs and
        /// becomes curMusic when the fade ends.
        /// </summary>
        private FMOD.Channel curMusic;
        private FMOD.Channel newMusic;

        SoundDB sounds = new SoundDB();
        ChannelList channels = new ChannelList();

        /// <summary>
        /// Set by the timer and cleared by Update, so ticks that pass between two Update calls
        /// collapse into a single step.
        /// </summary>
        bool _update = false;
        float _fadeTime = 2.0f;
        float _volume = 1.0f;

        #endregion

        #region Constructor

        internal SoundManager()
        {
            // Only the first instance initializes FMOD; later constructions leave the singleton
            // untouched.
            if (SoundManager.instance == null)
            {
                SoundManager.instance = this;
                Initialize();
            }
        }

        #endregion

        #region Property

        public static SoundManager Instance
        {
            get
            {
                return SoundManager.instance;
            }
        }

        #endregion

        private void Initialize()
        {
            FMOD.Factory.System_Create(ref system);
            // FMOD is started with a limit of 100 channels.
            result = system.init(100, FMOD.INITFLAG.NORMAL, IntPtr.Zero);
            ERRCHECK(result);

            Global.Timers.Add(new GameFramework.Time.Timer(ClockTick, 250));
        }

        public bool RegisterSound(String soundFile, String soundName)
        {
            return RegisterSound(soundFile, soundName, SoundType.EFFECT);
        }

        public bool RegisterSound(String soundFile, String soundName, SoundType soundType)
        {
            // Find common data
            System.IO.FileStream stream = (System.IO.FileStream)Axiom.Core.ResourceManager.FindCommonResourceData(soundFile);
            // The stream is opened only to learn the resource's full file path and is closed at
            // once; FMOD then opens the file itself by that path.
            soundFile = stream.Name;
            stream.Close();

            // Check file
            if (System.IO.File.Exists(soundFile) == false)
            {
                return false;
            }

            // A name already registered keeps its sound, and no new one is made.
            if (sounds.SoundExists(soundName))
            {
                return false;
            }

            // Create new rec
            SoundRec rec = new SoundRec();
            rec.file = soundFile;
            rec.name = soundName;
            rec.type = soundType;

            // Create sound
            if (soundType == SoundType.MUSIC)
            {
                // Music is streamed from disk and loops; effects are loaded whole and play once.
                result = system.createStream(soundFile,
                                             (FMOD.MODE.HARDWARE | FMOD.MODE._3D | FMOD.MODE.LOOP_NORMAL),
                                             ref rec.sound);
                ERRCHECK(result);
            }
            else
            {
                result = system.createSound(soundFile,
                                            (FMOD.MODE.HARDWARE | FMOD.MODE._3D),
                                            ref rec.sound);
                ERRCHECK(result);
            }

            return sounds.AddRec(rec);
        }

        public void PlaySound(String soundName, String channelName)
        {
            system.update();

            if (channels.NameIsFree(channelName) == true)
            {
                if (sounds.SoundExists(soundName) == true)
                {
                    // Music types are ignored here; they go through SetMusic.
                    if (sounds.IsEffect(soundName) == true)
                    {
                        FMOD.Channel channel = null;

                        system.playSound(FMOD.CHANNELINDEX.FREE,
                                         sounds.GetSound(soundName),
                                         false, ref channel);
                        channels.AddChannel(channel, channelName);
                    }
                }
            }
        }

        public void SetMusic(String soundName)
        {
            if (sounds.SoundExists(soundName) == true)
            {
                if (sounds.IsEffect(soundName) == false)
                {
                    float volume = 0;

                    // With no track playing, the requested one starts at once.
                    if (curMusic == null)
                    {
                        system.playSound(FMOD.CHANNELINDEX.FREE,
                                         sounds.GetSound(soundName),
                                         false,
                                         ref curMusic);
                        curMusic.getVolume(ref volume);
                        return;
                    }
                    else if (newMusic == null)
                    {
                        // When a track is playing and no fade is pending, the request goes ahead
                        // only if the names differ. While a fade is in progress, a request does
                        // nothing.
                        FMOD.Sound checksnd = sounds.GetSound(soundName);
                        FMOD.Sound cursnd = new FMOD.Sound();
                        curMusic.getCurrentSound(ref cursnd);

                        // Stop new track from starting
                        StringBuilder checkName = new StringBuilder();
                        StringBuilder curName = new StringBuilder();
                        checksnd.getName(checkName, 32);
                        cursnd.getName(curName, 32);
                        if (checkName.ToString() == curName.ToString())
                        {
                            return;
                        } // Stop
                            
                        system.playSound(FMOD.CHANNELINDEX.FREE,
                                         checksnd,
                                         false,
                                         ref newMusic);
                        // volume is still 0 here, so the new track starts silent and Update raises
                        // it.
                        newMusic.setVolume(volume);
                    }
                }
            }
        }

        private void ERRCHECK(FMOD.RESULT result)
        {
            if (result != FMOD.RESULT.OK)
            {
                // Any failed FMOD call terminates the whole process with exit code -1.
                System.Environment.Exit(-1);
            }
        }

        public void SetFadeTime(float time)
        {
            _fadeTime = time;
        }

        #region Fading

        public void Update()
        {
            if (_update == true)
            {
                _update = false;
                channels.Clean();

                if (newMusic != null)
                {
                    // dv is the change per 0.25 s tick, so a full fade takes _fadeTime seconds:
                    // with volume 1 and a fade time of 2, dv is 0.125 and the old track reaches 0
                    // after 8 ticks.
                    float dv = (0.25f * _volume / _fadeTime);

                    float cv = 0, nv = 0;
                    curMusic.getVolume(ref cv);
                    newMusic.getVolume(ref nv);
                    cv -= dv;
                    nv += dv;

                    if (cv < 0.0f) { cv = 0.0f; }
                    if (cv > _volume) { cv = _volume; }
                    if (nv > _volume) { nv = _volume; }

                    curMusic.setVolume(cv);
                    newMusic.setVolume(nv);

                    // Once the old track is silent it is stopped and the incoming one takes its
                    // place, ending the fade.
                    if (cv == 0.0f)
                    {
                        curMusic.stop();
                        curMusic = newMusic;
                        newMusic = null;
                    }
                }
                else if (curMusic != null)
                {
                    // Outside a fade, the current track follows the Volume setting.
                    curMusic.setVolume(_volume);
                }
            }
        }

        private void ClockTick(object sender, ElapsedEventArgs eArgs)
        {
            _update = true;
        }

        #endregion
        #region Volume

        public float Volume
        {
            get
            {
                return _volume;
            }
            set
            {
                // Clamped to 0..1: 1.5 becomes 1 and -0.2 becomes 0.
                _volume = Math.Min(Math.Max(value, 0), 1);
            }
        }

        #endregion
    }
}
