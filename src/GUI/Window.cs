/*
 * Wraps an Axiom overlay panel as a GUI element, positioned in pixels from the top. A window is
 * built either from a name or from a script token. In both cases its panel is added to the main
 * overlay and the window is registered with the Gui singleton, which is how other code later finds
 * it by name.
 */
using System.Collections.Generic;
using Axiom.Math;
using Axiom.Graphics;

namespace GameFramework.GUI
{
    internal class Window : Element
    {
        #region Constructor

        public Window()
            : base()
        {
            
        }

        public Window(string _name)
            : base()
        {
            name = _name;
            panel = (Axiom.Overlays.Elements.Panel)Axiom.Overlays.OverlayElementManager.Instance.CreateElement("Panel", _name);
            panel.MetricsMode = Axiom.Overlays.MetricsMode.Pixels;
            panel.VerticalAlignment = Axiom.Overlays.VerticalAlignment.Top;
            panel.Show();
            Gui.Instance.MainOverlay.AddElement(panel);
            Gui.Instance.AddWindow(this);
        }
        #endregion

        #region Element
        /// <summary>
        /// When nested in another element, the panel becomes a child of that element's panel.
        /// </summary>
        protected override void Attach(Element e)
        {
            parent = e;
            e.DisplayPanel.AddChildImpl(panel);
        }

        public override void Parse(GameFramework.Script.ScriptToken tokens)
        {
            foreach (GameFramework.Script.ScriptToken token in tokens.Children)
            {
                // Only the first Name token is used; without one, the inherited name is left
                // unchanged.
                if (token.Name == "Name")
                {
                    name = token.Text;
                    token.Processed = true;
                    break;
                }
            }

            // The panel is created before base.Parse so it already exists while the remaining
            // tokens are handled.
            panel = (Axiom.Overlays.Elements.Panel)Axiom.Overlays.OverlayElementManager.Instance.CreateElement("Panel", name);
            panel.MetricsMode = Axiom.Overlays.MetricsMode.Pixels;
            panel.VerticalAlignment = Axiom.Overlays.VerticalAlignment.Top;
            panel.Show();

            base.Parse(tokens);

            Gui.Instance.MainOverlay.AddElement(panel);
            Gui.Instance.AddWindow(this);
        }
        #endregion
        #region Property
        public List<Element> Children
        {
            get
            {
                return children;
            }
        }

        public Material Material
        {
            get
            {
                return panel.Material;
            }
        }
        #endregion
    }
}
