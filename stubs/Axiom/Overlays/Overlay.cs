// Stand-in for the Axiom 3-D engine: 2-D overlays. Nothing is drawn; each element keeps its place,
// size, metrics mode, material, text, font, colours, visibility and children, and the frame loop's
// `show` command prints what would be drawn.
using System.Collections.Generic;
using System.Text;
using Axiom.Core;
using Axiom.Graphics;

namespace Axiom.Overlays
{
    public enum MetricsMode
    {
        Relative,
        Pixels,
        RelativeAspectAdjusted,
    }

    public enum VerticalAlignment
    {
        Top,
        Center,
        Bottom,
    }

    /// <summary>
    /// A 2-D element: its place and size in its metrics mode, relative to its parent, its
    /// material and visibility.
    /// </summary>
    public abstract class OverlayElement
    {
        private readonly string name;
        private string materialName;
        private bool visible = true;

        protected OverlayElement(string name)
        {
            this.name = name;
        }

        public string Name { get { return name; } }
        public OverlayElementContainer Parent { get; internal set; }
        public MetricsMode MetricsMode { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public float Left { get; set; }
        public float Top { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public bool IsVisible { get { return visible; } }

        public string MaterialName
        {
            get { return materialName; }
            set { materialName = value; }
        }

        public Material Material
        {
            get { return MaterialManager.Instance.GetByName(materialName); }
        }

        public void Show()
        {
            visible = true;
        }

        public void Hide()
        {
            visible = false;
        }

        private float ToPixels(float value, float screen)
        {
            // Any mode but Pixels counts as a fraction of the screen, so RelativeAspectAdjusted is
            // treated like Relative in this stub, unlike the engine, which gives that mode its own
            // aspect-adjusted units.
            return MetricsMode == MetricsMode.Pixels ? value : value * screen;
        }

        /// <summary>The left edge on the screen, in pixels.</summary>
        internal float DerivedLeft
        {
            get { return (Parent == null ? 0 : Parent.DerivedLeft) + ToPixels(Left, OverlayManager.Instance.ViewportWidth); }
        }

        /// <summary>The top edge on the screen, in pixels.</summary>
        internal float DerivedTop
        {
            // VerticalAlignment is never read here, so Top is always measured down from the
            // parent's top edge, unlike the engine, which measures it from the parent's centre or
            // bottom when the alignment is Center or Bottom.
            get { return (Parent == null ? 0 : Parent.DerivedTop) + ToPixels(Top, OverlayManager.Instance.ViewportHeight); }
        }

        internal virtual void Describe(StringBuilder text, int depth)
        {
            text.Append(' ', 2 * depth);
            text.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0} {1} pos=({2:0.#},{3:0.#}) size=({4:0.#},{5:0.#})",
                GetType().Name, name, DerivedLeft, DerivedTop,
                ToPixels(Width, OverlayManager.Instance.ViewportWidth), ToPixels(Height, OverlayManager.Instance.ViewportHeight));
            if (!string.IsNullOrEmpty(materialName))
            {
                text.Append(" material=").Append(materialName);
            }
        }
    }

    /// <summary>An element that holds other elements, placed relative to it.</summary>
    public abstract class OverlayElementContainer : OverlayElement
    {
        private readonly List<OverlayElement> children = new List<OverlayElement>();

        protected OverlayElementContainer(string name)
            : base(name)
        {
        }

        public IList<OverlayElement> Children { get { return children; } }

        public void AddChild(OverlayElement element)
        {
            AddChildImpl(element);
        }

        public void AddChildImpl(OverlayElement element)
        {
            if (element.Parent != null)
            {
                element.Parent.children.Remove(element);
            }
            element.Parent = this;
            children.Add(element);
        }

        public void RemoveChild(OverlayElement element)
        {
            if (children.Remove(element))
            {
                element.Parent = null;
            }
        }

        internal override void Describe(StringBuilder text, int depth)
        {
            base.Describe(text, depth);
            foreach (OverlayElement child in children)
            {
                if (child.IsVisible)
                {
                    text.AppendLine();
                    child.Describe(text, depth + 1);
                }
            }
        }
    }

    /// <summary>
    /// A layer of 2-D elements drawn over the scene, higher ZOrder on top.
    /// </summary>
    public class Overlay
    {
        private readonly string name;
        private readonly List<OverlayElementContainer> elements = new List<OverlayElementContainer>();
        private bool visible;

        public Overlay(string name)
        {
            this.name = name;
        }

        public string Name { get { return name; } }
        public int ZOrder { get; set; }
        public bool IsVisible { get { return visible; } }

        public void AddElement(OverlayElementContainer element)
        {
            elements.Add(element);
        }

        public void RemoveElement(OverlayElementContainer element)
        {
            elements.Remove(element);
        }

        public void Show()
        {
            visible = true;
        }

        public void Hide()
        {
            visible = false;
        }

        internal void Describe(StringBuilder text)
        {
            text.Append("Overlay ").Append(name).Append(" zorder=").Append(ZOrder);
            foreach (OverlayElementContainer element in elements)
            {
                // An element since placed inside another is drawn as that one's child.
                if (element.IsVisible && element.Parent == null)
                {
                    text.AppendLine();
                    element.Describe(text, 1);
                }
            }
        }
    }

    /// <summary>Creates and finds overlays, and knows the screen size they are laid out on.</summary>
    public class OverlayManager
    {
        private static readonly OverlayManager instance = new OverlayManager();
        private readonly Dictionary<string, Overlay> overlays = new Dictionary<string, Overlay>();

        public static OverlayManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// The screen is 800 by 600 pixels unless code in this assembly sets another size, unlike
        /// the engine, which takes the size from the viewport being drawn.
        /// </summary>
        internal int ViewportWidth { get; set; } = 800;
        internal int ViewportHeight { get; set; } = 600;

        public Overlay Create(string name)
        {
            Overlay overlay = new Overlay(name);
            overlays.Add(name, overlay);
            return overlay;
        }

        public Overlay GetByName(string name)
        {
            Overlay overlay;
            return overlays.TryGetValue(name, out overlay) ? overlay : null;
        }

        /// <summary>Each shown overlay, lowest ZOrder first, and its visible elements.</summary>
        internal string Describe()
        {
            List<Overlay> shown = new List<Overlay>();
            foreach (Overlay overlay in overlays.Values)
            {
                if (overlay.IsVisible)
                {
                    shown.Add(overlay);
                }
            }
            shown.Sort((a, b) => a.ZOrder.CompareTo(b.ZOrder));
            StringBuilder text = new StringBuilder();
            foreach (Overlay overlay in shown)
            {
                if (text.Length > 0)
                {
                    text.AppendLine();
                }
                overlay.Describe(text);
            }
            return text.ToString();
        }
    }

    /// <summary>Creates overlay elements by type name: "Panel" or "TextArea".</summary>
    public class OverlayElementManager
    {
        private static readonly OverlayElementManager instance = new OverlayElementManager();
        private readonly Dictionary<string, OverlayElement> elements = new Dictionary<string, OverlayElement>();

        public static OverlayElementManager Instance
        {
            get { return instance; }
        }

        /// <summary>Throws when an element of that name exists already, as names are unique.</summary>
        public OverlayElement CreateElement(string typeName, string instanceName)
        {
            OverlayElement element;
            if (elements.ContainsKey(instanceName))
            {
                throw new System.ArgumentException("An overlay element named '" + instanceName + "' already exists.");
            }
            switch (typeName)
            {
                case "Panel":
                    element = new Elements.Panel(instanceName);
                    break;
                case "TextArea":
                    element = new Elements.TextArea(instanceName);
                    break;
                default:
                    throw new System.ArgumentException("No overlay element type '" + typeName + "'.");
            }
            elements.Add(instanceName, element);
            return element;
        }

        public void DestroyElement(string name)
        {
            elements.Remove(name);
        }
    }
}
