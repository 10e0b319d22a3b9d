/*
 * Displays an editable line of text as an overlay TextArea, placed and sized in pixels, and edits
 * it from GUI input events. The TextArea is built either by the full constructor or by Parse from
 * script tokens. On Attach it is added to the parent element's display panel. A mouse-down inside
 * the box selects it and one outside deselects it. While selected, key presses append characters,
 * or Backspace removes the last one. Text, Location, Size and MaterialName read and write the
 * TextArea directly.
 */
using System;

using Axiom.Math;
using Axiom.Overlays;
using Axiom.Overlays.Elements;
using Axiom.Input;
using GameFramework.Script;

namespace GameFramework.GUI
{
    class TextBox : Element
    {
        TextArea textarea;

        /// <summary>
        /// Creates no TextArea, so Parse must run before Attach, Show, Hide or any property that
        /// reaches the TextArea.
        /// </summary>
        public TextBox() : base()
        {
            selected = false;
        }

        public TextBox(string _name, string _text, Font font) : base()
        {
            name = _name;
            text = _text;
            textarea = (TextArea)OverlayElementManager.Instance.CreateElement("TextArea", name);
            textarea.MetricsMode = MetricsMode.Pixels;
            textarea.Text = text;
            textarea.CharHeight = (float)font.CharacterHeight;
			textarea.ColorBottom = font.BottomColor;
			textarea.ColorTop = font.TopColor;
            textarea.FontName = font.Name;
            textarea.Show();
            selected = false;
        }

        /// <summary>
        /// Takes the name and the font from the children. A FontName child looks the font up in the
        /// GUI's font table, and a later font child replaces an earlier one. The TextArea is then
        /// built from that font before base.Parse is called.
        /// </summary>
        public override void Parse(ScriptToken tokens)
        {
            Font font = null;
            foreach (ScriptToken child in tokens.Children)
            {
                if (child.Name == "Name")
                {
                    name = child.Text;
                    child.Processed = true;
                }
                else if (child.Name == "GameFramework.GUI.Font")
                {
                    font = (Font)ScriptManager.Instance.CreateElement(child);
                    child.Processed = true;
                }
                else if (child.Name == "FontName")
                {
                    font = Gui.Instance.Fonts[child.Text];
                    child.Processed = true;
                }
            }

            textarea = (TextArea)OverlayElementManager.Instance.CreateElement("TextArea", name);
            textarea.MetricsMode = MetricsMode.Pixels;
            textarea.Text = text;
            textarea.CharHeight = (float)font.CharacterHeight;
			textarea.ColorBottom = font.BottomColor;
			textarea.ColorTop = font.TopColor;
            textarea.FontName = font.Name;
            textarea.Show();

			base.Parse(tokens);
            // Copies the text field into the TextArea again, so whatever the field holds after
            // base.Parse is what the box shows.
            textarea.Text = text;
        }

        protected override void Attach(Element e)
        {
            parent = e;
            // The TextArea becomes a child of the parent's panel, so it is drawn inside that panel
            // and placed relative to it.
            e.DisplayPanel.AddChild(textarea);
        }


		public override void Hide()
		{
			textarea.Hide();
			base.Hide();
		}

		public override void Show()
		{
			textarea.Show();
			base.Show();
		}

		protected override void RegisterEvents()
		{
			// The registered flag keeps repeated calls from subscribing the handlers twice, which
			// would make each typed character appear twice.
			if (!registered)
			{
				Gui.Instance.MouseDown += new Gui.MouseDownEvent(OnMouseDown);
				Gui.Instance.MouseUp += new Gui.MouseUpEvent(OnMouseUp);
				Gui.Instance.KeyPress += new Gui.KeyPressEvent(OnKeyPress);
				registered = true;
			}
		}

		protected override void UnregisterEvents()
		{
			// Removal works with new delegate instances because delegates with the same target and
			// method compare equal.
			Gui.Instance.MouseDown -= new Gui.MouseDownEvent(OnMouseDown);
			Gui.Instance.MouseUp -= new Gui.MouseUpEvent(OnMouseUp);
			Gui.Instance.KeyPress -= new Gui.KeyPressEvent(OnKeyPress);
			registered = false;
		}

        public void OnKeyPress(object sender, KeyEventArgs e)
        {
            // Typing only goes to the box while it is selected.
            if (this.Selected)
            {
                if (e.Key == KeyCodes.Backspace)
                {
                    if (this.Text.Length > 0)
                    {
                        // Drops the last character; on empty text Backspace changes nothing.
                        this.Text = this.Text.Substring(0, this.Text.Length - 1);
                    }
                    return;
                }
                // Typing is always at the end of the text, so Delete finds nothing after it to
                // remove.
                if (e.Key == KeyCodes.Delete)
                {
                    return;
                }
                // Every other key appends its KeyChar to the end.
                this.Text += e.KeyChar;
            }
            
            return;
        }

        public void OnMouseDown(object sender, MouseEventArgs e)
        {
            // A click elsewhere, on another box say, takes the selection away.
            Selected = InBoundsAbsolute(e.X, e.Y);
        }

        public void OnMouseUp(object sender, MouseEventArgs e)
        {
            return;
        }

        public override Vector2 Location
        {
            get
            {
                // Values are in pixels, as set by MetricsMode in both construction paths.
                return new Vector2(textarea.Left, textarea.Top);
            }
            set
            {
                Vector2 v = value;
                textarea.Left = v.x;
                textarea.Top = v.y;
            }
        }

        public override String Text
        {
            get
            {
                return textarea.Text;
            }
            set
            {
                // Writes only the TextArea, not the text field that Parse copies from.
                textarea.Text = value;
            }
        }

        public override Vector2 Size
        {
            get
            {
                return new Vector2(textarea.Width, textarea.Height);
            }
            set
            {
                Vector2 v = value;
                textarea.Width = v.x;
                textarea.Height = v.y;
            }
        }

        public override String MaterialName
        {
            get
            {
                return textarea.MaterialName;
            }
            set
            {
                textarea.MaterialName = value;
            }
        }
    }
}
