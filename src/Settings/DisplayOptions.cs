/*
 * Moves display settings between a script section and the Axiom render system's config options.
 * Parse recognises four token names, copies each token's text into the matching option, and
 * re-inserts the options it touched. Generate emits a child token for every current option,
 * renaming the four known ones to their script names so a generated section can be read back. The
 * wrapper properties read and write the full-screen and video-mode options directly.
 */
using System;
using System.Collections.Generic;

using GameFramework.Script;

using Axiom.Core;
using Axiom.Configuration;
using System.IO;
using Axiom.Scripting;
using Axiom.Math;

namespace GameFramework.Settings
{
   class DisplayOptions : ScriptElement
    {
        /// <summary>
        /// Set only by the first constructor call; every instance reads and writes the same
        /// render-system options.
        /// </summary>
        private static DisplayOptions instance;
        public DisplayOptions()
        {
            if (instance == null)
            {
                instance = this;
            }

        }

        public static DisplayOptions Instance
        {
            get { return instance; }
        }

        public override void Parse(ScriptToken tokens)
        {
            List<ConfigOption> settings = new List<ConfigOption>();

            ConfigOption item;

            foreach (ScriptToken token in tokens.Children)
            {
                if (!token.Processed)
                {
                    // Each recognised token is marked processed; tokens with other names stay
                    // unprocessed when base.Parse runs.
                    if (token.Name == "AntiAliasing")
                    {
                        item = Root.Instance.RenderSystem.ConfigOptions["Anti aliasing"];
                        item.Value = token.Text;
                        token.Processed = true;
                        settings.Add(item);
                    }
                    else if (token.Name == "FloatingPointMode")
                    {
                        item = Root.Instance.RenderSystem.ConfigOptions["Floating-point mode"];
                        item.Value = token.Text;
                        token.Processed = true;
                        settings.Add(item);
                    }
                    else if (token.Name == "FullScreen")
                    {
                        item = Root.Instance.RenderSystem.ConfigOptions["Full Screen"];
                        item.Value = token.Text;
                        token.Processed = true;
                        settings.Add(item);
                    }
                    else if (token.Name == "VideoMode")
                    {
                        item = Root.Instance.RenderSystem.ConfigOptions["Video Mode"];
                        item.Value = token.Text;
                        token.Processed = true;
                        settings.Add(item);
                    }
                }
            }

            // The options read are put back in the render system; those the script leaves out keep
            // their values.
            foreach (ConfigOption option in settings)
            {
                Root.Instance.RenderSystem.ConfigOptions.Remove(option);
                Root.Instance.RenderSystem.ConfigOptions.Add(option);
            }

            base.Parse(tokens);
        }

        public override ScriptToken Generate()
        {
            ScriptToken head = new ScriptToken();
            Type me = this.GetType();
            head.Name = me.Namespace + "." + me.Name;
            ScriptToken item;
            // Every option is written, not only the four Parse reads; the others keep their
            // render-system names, and Parse skips them on the way back in.
            foreach (ConfigOption option in Root.Instance.RenderSystem.ConfigOptions)
            {
                item = new ScriptToken();
                item.Name = option.Name;

                if (option.Name == "Anti aliasing")
                {
                    item.Name = "AntiAliasing";
                }
                else if (option.Name == "Floating-point mode")
                {
                    item.Name = "FloatingPointMode";
                }
                else if (option.Name == "Full Screen")
                {
                    item.Name = "FullScreen";
                }
                else if (option.Name == "Video Mode")
                {
                    item.Name = "VideoMode";
                }

                item.Text = option.Value;
                item.Parent = head;
                head.Children.Add(item);
            }
            
            return head;
        }

        #region WRAPPERS
            public bool FullScreen
            {
                // True only when the option's text compares equal to Yes; any other text reads as
                // windowed.
                get { return Root.Instance.RenderSystem.ConfigOptions["Full Screen"].Value.CompareTo("Yes") == 0; }
                set
                {
                    // Same remove, change, re-add pattern as Parse, writing Yes or No.
                    ConfigOption option = Root.Instance.RenderSystem.ConfigOptions["Full Screen"];
                    Root.Instance.RenderSystem.ConfigOptions.Remove(option);
                    if (value)
                        option.Value = "Yes";
                    else
                        option.Value = "No";
                    Root.Instance.RenderSystem.ConfigOptions.Add(option);
                }
            }
            public Vector2 Resolution
            {
                get 
                {
                    // Splits the mode text on single spaces; e.g. 1024 x 768 @ 32-bit colour gives
                    // 1024, x, 768 and so on, so indices 0 and 2 are width and height. float.Parse
                    // throws if those parts are not numbers.
                    StringReader strReader = new StringReader(Root.Instance.RenderSystem.ConfigOptions["Video Mode"].Value);
                    string[] items = ParseHelper.ReadLine(strReader).Split(' ');
                    return new Vector2(float.Parse(items[0]), float.Parse(items[2]));
                }
                set
                {
                    ConfigOption option = Root.Instance.RenderSystem.ConfigOptions["Video Mode"];
                    Root.Instance.RenderSystem.ConfigOptions.Remove(option);
                    Vector2 v = value;
                    // Written in the form the getter splits; e.g. (800,600) becomes 800 x 600 @
                    // 32-bit colour, and the colour depth is always written as 32-bit.
                    option.Value = v.x + " x " + v.y + " @ 32-bit colour";
                    Root.Instance.RenderSystem.ConfigOptions.Add(option);
                }
            }
        #endregion
    }
}
