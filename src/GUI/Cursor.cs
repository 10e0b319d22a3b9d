/*
 * Moves an on-screen pointer panel by relative mouse motion and keeps it inside a rectangle.
 * Either the named constructor or Parse does the setup: it creates a pixel-positioned panel, adds
 * it to the Gui's cursor overlay, registers the cursor with Gui and subscribes OnMouseMove to
 * Gui's MouseMove. Parse also reads a start point and a bounding rectangle from script tokens. The
 * BoundingBox setter and Parse both take the rectangle as x, y, width, height and derive the
 * min/max form that OnMouseMove clamps against. ResetCursor moves the cursor back to the stored
 * start point.
 */
using System;
using System.IO;
using Axiom.Math;
using Axiom.Overlays;
using Axiom.Overlays.Elements;
using Axiom.Scripting;
using Axiom.Core;
using GameFramework.Input;
using Axiom.Input;

namespace GameFramework.GUI
{
    internal class Cursor : Element
    {
        /// <summary>
        /// Start point that ResetCursor restores; set through InitialLocation or the
        /// InitialLocation script token.
        /// </summary>
        Vector2 initloc;
        /// <summary>
        /// Rectangle as given: x, y, width, height.
        /// </summary>
        Vector4 boundingbox;
        /// <summary>
        /// Same rectangle as left, top, right, bottom, with z and w holding x + width and y +
        /// height, so OnMouseMove can compare positions directly.
        /// </summary>
        Vector4 bounds;

        /// <summary>
        /// Creates no panel and subscribes to nothing; Parse does both later.
        /// </summary>
        public Cursor()
        {
            registered = false;
        }

        public Cursor(String _name)
            : base()
        {
            name = _name;
            panel = (Panel)OverlayElementManager.Instance.CreateElement("Panel", name);
            panel.MetricsMode = MetricsMode.Pixels;
            panel.VerticalAlignment = VerticalAlignment.Top;
            panel.Show();

            Gui.Instance.CursorOverlay.AddElement(panel);
            Gui.Instance.AddCursor(this);

            // Cleared first so RegisterEvents passes its guard and subscribes.
            registered = false;
            RegisterEvents();

            selected = false;
        }

        #region Properties

        public Vector2 InitialLocation
        {
            set
            {
                initloc = value;
            }
            get
            {
                return initloc;
            }
        } 

        public Vector4 BoundingBox
        {
            set
            {
                boundingbox = value;
                // Example: a box of (10, 20, 100, 50) gives bounds (10, 20, 110, 70).
                bounds = boundingbox;
                bounds.z += bounds.x;
                bounds.w += bounds.y;
            }
            get
            {
                return boundingbox;
            }
        }

        #endregion

        #region ELEMENTFUNCTIONS

        public override void Parse(Script.ScriptToken tokens)
        {
            // Name is read before anything else because the panel is created under it; the loop
            // stops at the first Name token.
            foreach (Script.ScriptToken s in tokens.Children)
            {
                if (s.Name == "Name")
                {
                    name = s.Text;
                    s.Processed = true;
                    break;
                }
            }

            panel = (Panel)OverlayElementManager.Instance.CreateElement("Panel", name);
            panel.MetricsMode = MetricsMode.Pixels;
            panel.VerticalAlignment = VerticalAlignment.Top;
            panel.Show();
            Gui.Instance.CursorOverlay.AddElement(panel);           

            RegisterEvents();

            selected = false;

            foreach (Script.ScriptToken s in tokens.Children)
            {
                if (!s.Processed)
                {
                    if (s.Name == "InitialLocation")
                    {
                        StringReader reader = new StringReader(s.Text);
                        string line = ParseHelper.ReadLine(reader);
                        int i = 0;
                        foreach (string part in line.Split(' '))
                        {                                                                
                            Single value;
                            // Each value comes from a space-separated line; a part that is not a
                            // number is looked up in ScriptManager's Variables and cast to int.
                            if (!Single.TryParse(part, out value))
                            {
                                value = (int)Script.ScriptManager.Instance.Variables[part];
                            }
                            // Parts after the second are read but ignored.
                            switch (i++)
                            {
                                case 0:
                                    initloc.x = value;
                                    break;
                                case 1:
                                    initloc.y = value;
                                    break;
                            }
                        }

                        s.Processed = true;
                    }
                    if (s.Name == "BoundingBox")
                    {
                        StringReader reader = new StringReader(s.Text);
                        string line = ParseHelper.ReadLine(reader);                       
                        int i = 0;
                        boundingbox = new Vector4();
                        foreach (string part in line.Split(' '))
                        {                        
                            Single value;
                            if (!Single.TryParse(part, out value))
                            {
                                value = (int)Script.ScriptManager.Instance.Variables[part];
                            }
                            switch (i++)
                            {
                                case 0:
                                    boundingbox.x = value;
                                    break;
                                case 1:
                                    boundingbox.y = value;
                                    break;
                                case 2:
                                    boundingbox.z = value;
                                    break;
                                case 3:
                                    boundingbox.w = value;
                                    break;
                            }
                        }

                        // Same conversion as the BoundingBox setter: (0, 0, 640, 480) gives right
                        // 640 and bottom 480.
                        bounds = boundingbox;
                        bounds.z += bounds.x;
                        bounds.w += bounds.y;                       

                        s.Processed = true;
                    }
                }
            }

            // Tokens handled here are already marked Processed when the base parser sees them; the
            // cursor is added to Gui only after the base parse.
            base.Parse(tokens);
            Gui.Instance.AddCursor(this);
        }

        public void OnMouseMove(Object sender, MouseEventArgs e)
        {
            // Relative motion is added first and the result is clamped per axis, so a move past an
            // edge pins the panel there. For example, with left bound 10, Left 12 and RelativeX
            // -5, Left becomes 7 and is then set to 10.
            panel.Left += e.RelativeX; 
            panel.Top += e.RelativeY;

            if (panel.Left < bounds.x)
            {
                panel.Left = bounds.x;
            }
            else if (panel.Left > bounds.z)
            {
                panel.Left = bounds.z;
            }
            if (panel.Top < bounds.y)
            {
                panel.Top = bounds.y;
            }
            else if (panel.Top > bounds.w)
            {
                panel.Top = bounds.w;
            }
        }

        protected override void RegisterEvents()
        {
            // The flag keeps a second call from subscribing the handler twice.
            if (!registered)
            {
                Gui.Instance.MouseMove += OnMouseMove;

                registered = true;
            }
        }

        protected override void UnregisterEvents()
        {
            // Removes the handler without checking the flag.
            Gui.Instance.MouseMove -= OnMouseMove;

            registered = false;
        }

        public void ResetCursor()
        {
            // No clamping is done here; OnMouseMove applies the bounds only on the next move.
            Location = InitialLocation;
        }
        #endregion
    }
}
