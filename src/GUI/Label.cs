/*
 * Shows a line of text as an overlay TextArea placed in pixel coordinates and styled from a Font.
 * Parse scans the tokens for the name and the font, which is either an inline font element or one
 * looked up by FontName. It then creates the TextArea, lets the base parse fill the other
 * properties, and copies the parsed text into the TextArea. Attach hangs the TextArea under the
 * parent's display panel. Location, Size and Text read and write the TextArea rather than a panel,
 * and Show and Hide toggle it before handing on to the base.
 */
using Axiom.Overlays;
using Axiom.Overlays.Elements;

using GameFramework.Script;
using Axiom.Math;

namespace GameFramework.GUI
{
    class Label : Element
    {
        TextArea textarea;

        public Label()
        {
            selected = false;
        }
        public Label(string _name, string _text, Font font)
        {
            name = _name;
            text = _text;
            textarea = (TextArea)OverlayElementManager.Instance.CreateElement(
             "TextArea", name);

            textarea.MetricsMode = MetricsMode.Pixels;
            textarea.Text = text;
            textarea.CharHeight = font.CharacterHeight;
            textarea.ColorBottom = font.BottomColor;
            textarea.ColorTop = font.TopColor;
            textarea.FontName = font.Name;
            textarea.Show();
            selected = false;
        }

        /// <summary>
        /// A Font or FontName token is needed: without one, font stays null and the style copies
        /// below throw. The Text token is left for the base parse.
        /// </summary>
        public override void Parse(ScriptToken tokens)
        {
            Font font = null;

            foreach (ScriptToken pair in tokens.Children)
            {
                if (pair.Name == "Name")
                {
                    name = pair.Text;
                    pair.Processed = true;
                }
                else if (pair.Name == "GameFramework.GUI.Font")
                {
                    font = (Font)ScriptManager.Instance.CreateElement(pair);
                    pair.Processed = true;
                }
                else if (pair.Name == "FontName")
                {
                    font = Gui.Instance.Fonts[pair.Text];
                    pair.Processed = true;
                }
            }

            // The TextArea is created only after the loop because its overlay name comes from the
            // Name token.
            textarea = (TextArea)OverlayElementManager.Instance.CreateElement(
                 "TextArea", name);

            textarea.MetricsMode = MetricsMode.Pixels;
            textarea.Text = text;
            textarea.CharHeight = font.CharacterHeight;
            textarea.ColorBottom = font.BottomColor;
            textarea.ColorTop = font.TopColor;
            textarea.FontName = font.Name;
            textarea.Show();

            base.Parse(tokens);

            // The base parse stores the Text token in the text field, not through the Text
            // property, so the TextArea would otherwise keep the text it had before parsing.
            textarea.Text = text;
        }

        /// <summary>
        /// AddElement on the parent calls this, so the TextArea's Left and Top are relative to the
        /// parent's display panel.
        /// </summary>
        protected override void Attach(Element e)
        {
            parent = e;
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

        #region Properties

        public override Vector2 Location
        {
            get { return new Vector2(textarea.Left, textarea.Top); }
            set
            {
                Vector2 v = value;
                textarea.Left = v.x;
                textarea.Top = v.y;
            }
        }

        public override string Text
        {
            get
            {
                return textarea.Text;
            }
            set
            {
                textarea.Text = value;
            }
        }

        public override Vector2 Size
        {
            get { return new Vector2(textarea.Width, textarea.Height); }
            set
            {
                Vector2 v = value;
                textarea.Width = v.x;
                textarea.Height = v.y;
            }
        }


        #endregion
    }
}
