/*
 * Reads and writes the audio settings section of a script, keeping the menu-sound switch locally
 * and the volume in the SoundManager; the first instance becomes Instance.
 */
using System;
using GameFramework.Script;
using GameFramework.Sound;

namespace GameFramework.Settings
{
    class AudioOptions : ScriptElement
    {
        private static AudioOptions instance;

        private bool _menusounds;

        public AudioOptions()
        {
            if (instance == null)
            {
                instance = this;
            }
        }

        public static AudioOptions Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Considers only children not yet marked processed and flags each one it reads before the
        /// base class's Parse runs; bool.Parse and int.Parse throw on malformed text.
        /// </summary>
        public override void Parse(ScriptToken tokens)
        {
            foreach (ScriptToken token in tokens.Children)
            {
                if (token.Processed == false)
                {
                    if (token.Name == "MenuSounds")
                    {
                        _menusounds = bool.Parse(token.Text);
                        token.Processed = true;
                    }
                    else if (token.Name == "SoundVolume")
                    {
                        Volume = int.Parse(token.Text);
                        token.Processed = true;
                    }
                }
            }

            base.Parse(tokens);
        }

        /// <summary>
        /// Builds a token named by namespace and type name, with MenuSounds and SoundVolume
        /// children in the same form Parse reads.
        /// </summary>
        public override ScriptToken Generate()
        {
            ScriptToken s = new ScriptToken();
            System.Type t = GetType();
            s.Name = t.Namespace + "." + t.Name;

            ScriptToken w = new ScriptToken();
            w.Name = "MenuSounds";
            w.Text = _menusounds.ToString();
            w.Parent = s;
            s.Children.Add(w);

            w = new ScriptToken();
            w.Name = "SoundVolume";
            w.Text = Volume.ToString();
            w.Parent = s;
            s.Children.Add(w);

            return s;
        }

        public bool MenuSounds
        {
            get { return _menusounds; }
            set { _menusounds = value; }
        }

        /// <summary>
        /// Presents SoundManager's 0..1 volume as a whole percent; the getter truncates, so 0.756
        /// reads as 75, and setting 50 stores 0.5.
        /// </summary>
        public int Volume
        {
            get { return (int)(SoundManager.Instance.Volume * 100.0f); }
            set
            {
                SoundManager.Instance.Volume = ((float)value) / 100.0f;
            }
        }
    }
}
