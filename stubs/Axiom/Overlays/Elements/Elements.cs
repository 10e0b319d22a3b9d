// Stand-in for the Axiom 3-D engine: the overlay element types the game creates.
using System.Text;
using Axiom.Core;

namespace Axiom.Overlays.Elements
{
    /// <summary>A rectangle showing a material, holding other elements.</summary>
    public class Panel : OverlayElementContainer
    {
        public Panel(string name)
            : base(name)
        {
        }
    }

    /// <summary>A line of text in a font, with top and bottom colours.</summary>
    public class TextArea : OverlayElement
    {
        private string text = "";

        public TextArea(string name)
            : base(name)
        {
            ColorTop = ColorEx.White;
            ColorBottom = ColorEx.White;
        }

        public string Text
        {
            get { return text; }
            set { text = value ?? ""; }
        }

        public string FontName { get; set; }
        public float CharHeight { get; set; }
        public ColorEx ColorTop { get; set; }
        public ColorEx ColorBottom { get; set; }

        internal override void Describe(StringBuilder output, int depth)
        {
            base.Describe(output, depth);
            output.Append(" text=\"").Append(text).Append('"');
        }
    }
}
