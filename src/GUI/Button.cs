/*
 * A clickable overlay element that owns an Axiom Panel, swaps that panel's material among normal,
 * hover and press materials as input arrives, and calls the Actions delegate when triggered. It is
 * built either by name or from a parsed script token, and RegisterEvents then hooks its handlers
 * onto the Gui singleton's mouse and select-key events. The trigger setting decides whether
 * Actions run on the press or on the release. Hovering over a button inside a ListBox also updates
 * that list's SelectedName.
 */
using System;
using Axiom.Input;
using GameFramework.Settings;
using GameFramework.Script;
using Axiom.Overlays;
using Axiom.Overlays.Elements;
using GameFramework.Sound;
using Axiom.Math;

namespace GameFramework.GUI
{
    class Button : Element
    {
        public enum ButtonTrigger { Press, Release };

        public delegate void ButtonAction(Object sender);
        /// <summary>
        /// Multicast delegate: every handler added with += runs on each trigger, and while it is
        /// null nothing fires.
        /// </summary>
        public ButtonAction Actions;        
        
        /// <summary>
        /// True from a press until the next mouse or select-key release; while it is set, the
        /// MaterialName setter leaves the panel alone.
        /// </summary>
        private Boolean pressed;        
        /// <summary>
        /// Both constructors default this to Release, so Actions run on button-up unless a script
        /// or the Trigger property says otherwise.
        /// </summary>
        private ButtonTrigger trigger;
        private String pressmaterial;
        private String hovermaterial;
        private String normalmaterial;

        Gui.MouseMoveEvent mousemoveevent;
        Gui.MouseDownEvent mousedownevent;
        Gui.MouseUpEvent mouseupevent;

        public Button() : base()
        {
            pressed = false;
            trigger = ButtonTrigger.Release;
            selected = false;

            mousemoveevent = new Gui.MouseMoveEvent(this.OnMouseMove);
            mousedownevent = new Gui.MouseDownEvent(this.OnMouseDown);
            mouseupevent = new Gui.MouseUpEvent(this.OnMouseUp);
        }

        public Button(String _name) : base()
        {
            name = _name;
            // The overlay element is created under the button's name, which is why name is
            // assigned first.
            panel = (Panel)OverlayElementManager.Instance.CreateElement("Panel", name);

            panel.MetricsMode = Axiom.Overlays.MetricsMode.Pixels;
            panel.VerticalAlignment = VerticalAlignment.Top;
            panel.Show();

            pressed = false;
            trigger = ButtonTrigger.Release;
            selected = false;
        }

        public override void Parse(ScriptToken tokens)
        {
            // The first pass only looks for Name, because the panel must be created under that
            // name before any material is applied to it; only the first Name token is consumed.
            foreach (ScriptToken t in tokens.Children)
            {
                if (t.Name == "Name")
                {
                    name = t.Text;
                    t.Processed = true;
                    break;
                }
            }
            
            panel = (Panel)OverlayElementManager.Instance.CreateElement("Panel", name);

            panel.MetricsMode = Axiom.Overlays.MetricsMode.Pixels;
            panel.VerticalAlignment = VerticalAlignment.Top;
            panel.Show();

            // The second pass skips tokens that are already consumed and marks each one it handles
            // as processed before the whole token list goes on to base.Parse.
            foreach (ScriptToken t in tokens.Children)
            {
                if (t.Processed)
                    continue;

                if (t.Name == "PressMaterialName")
                {
                    PressMaterialName = t.Text;
                    t.Processed = true;
                }
                else if (t.Name == "HoverMaterialName")
                {
                    HoverMaterialName = t.Text;
                    t.Processed = true;
                }
                else if (t.Name == "Action")
                {
                    //Leave this to the GUI sub-classes to set.
                    t.Processed = true;
                }
                else if (t.Name == "Trigger")
                {
                    t.Processed = true;
                    // Enum.Parse is case-sensitive here and throws ArgumentException for any text
                    // other than Press or Release.
                    trigger = (ButtonTrigger)Enum.Parse(typeof(ButtonTrigger), t.Text);
                }
            }
            base.Parse(tokens);
        }

        protected override void Attach(Element e)
        {
            parent = e;
            e.DisplayPanel.AddChildImpl(panel);
            // Going through the Selected property makes a button that was selected before
            // attachment show its press material once it sits in the parent's panel.
            if (selected)
                Selected = true;
        }

        protected override void RegisterEvents()
        {
            // The registered flag blocks a second subscription, which would make each Gui event
            // call these handlers, and so Actions, twice.
            if (!registered)
            {
                Gui.Instance.MouseDown += new Gui.MouseDownEvent(this.OnMouseDown);
                Gui.Instance.MouseUp += new Gui.MouseUpEvent(this.OnMouseUp);
                Gui.Instance.MouseMove += new Gui.MouseMoveEvent(this.OnMouseMove);
                Gui.Instance.SelectKeyDown += new Gui.SelectKeyDownEvent(OnSelectKeyDown);
                Gui.Instance.SelectKeyUp += new Gui.SelectKeyUpEvent(OnSelectKeyUp);
                registered = true;
            }
        }

        protected override void UnregisterEvents()
        {
            // Removing a freshly built delegate works because C# delegates compare equal when
            // their target and method match.
            Gui.Instance.MouseDown -= new Gui.MouseDownEvent(this.OnMouseDown);
            Gui.Instance.MouseUp -= new Gui.MouseUpEvent(this.OnMouseUp);
            Gui.Instance.MouseMove -= new Gui.MouseMoveEvent(this.OnMouseMove);
            Gui.Instance.SelectKeyDown -= new Gui.SelectKeyDownEvent(OnSelectKeyDown);
            Gui.Instance.SelectKeyUp -= new Gui.SelectKeyUpEvent(OnSelectKeyUp);
            registered = false;
        }

        public void OnSelectKeyDown(Object sender, KeyEventArgs e)
        {
            // Select keys act only on a button that already holds selection, whether it got it by
            // hovering or by a mouse press.
            if (selected)
            {
                // With a Press trigger, Actions run before the pressed state and the material
                // change.
                if (trigger == ButtonTrigger.Press && Actions != null)
                    Actions(this);
                pressed = true;
                selected = true;
                // Without a press material, the panel falls back to the normal material.
                if (PressMaterialName != null && PressMaterialName.Length > 0)
                    panel.MaterialName = PressMaterialName;
                else
                    panel.MaterialName = MaterialName;
            }
        }

        public void OnSelectKeyUp(Object sender, KeyEventArgs e)
        {
            // The release action needs selection but not a prior press, so a select-key release
            // over a selected button fires it.
            if (trigger == ButtonTrigger.Release && selected && Actions != null)
                Actions(this);
            pressed = false;
            // After release, a selected button keeps showing its press material; only an
            // unselected button, or one without a press material, returns to normal.
            if (selected && pressmaterial != null && pressmaterial.Length > 0)
                panel.MaterialName = pressmaterial;
            else
                panel.MaterialName = normalmaterial;
        }

        public void OnMouseDown(Object sender, MouseEventArgs e)
        {
            // The hit test uses absolute screen coordinates: a press outside the button changes
            // nothing, and a press inside also selects it.
            if (InBoundsAbsolute(e.X, e.Y))
            {
                if (trigger == ButtonTrigger.Press && Actions != null)
                    Actions(this);
                pressed = true;
                selected = true;
                if (PressMaterialName != null && PressMaterialName.Length > 0)
                    panel.MaterialName = PressMaterialName;
                else
                    panel.MaterialName = MaterialName;
            }
        }

        public void OnMouseUp(Object sender, MouseEventArgs e)
        {
            // The release action checks only that the pointer is inside on release, not where the
            // press began.
            if (trigger == ButtonTrigger.Release && InBoundsAbsolute(e.X, e.Y) && Actions != null)
                Actions(this);
            // Every mouse-up clears pressed, even one outside the bounds.
            pressed = false;

            if (selected && pressmaterial != null && pressmaterial.Length > 0)
                panel.MaterialName = pressmaterial;
            else
                panel.MaterialName = normalmaterial;
        }

        public void OnMouseMove(Object sender, MouseEventArgs e)
        {
            if (InBoundsAbsolute(e.X, e.Y))
            {
                // Hovering selects the button through the property, which already applies the
                // press or normal material.
                Selected = true;
                // Inside a ListBox, hovering also moves the list's selection to this button by
                // name.
                if (parent != null && parent is ListBox)
                {
                    ListBox list = (ListBox)parent;
                    list.SelectedName = this.name;
                }
                // When a hover material is set, it replaces whatever the Selected setter just
                // applied.
                if (hovermaterial != null && hovermaterial.Length > 0)
                {
                    panel.MaterialName = hovermaterial;
                }
                else if (!pressed && !selected)
                {
                    panel.MaterialName = normalmaterial;
                }
            }
            else if (!selected)
            {
                // Leaving the bounds reverts only an unselected button; a selected one keeps its
                // look.
                panel.MaterialName = normalmaterial;
            }
        }

        public String PressMaterialName
        {
            get { return pressmaterial; }
            set { pressmaterial = value; }
        }

        public String HoverMaterialName
        {
            get { return hovermaterial; }
            set { hovermaterial = value; }
        }

        public override String MaterialName
        {
            get { return normalmaterial; }
            set 
            { 
                normalmaterial = value;
                // A new normal material shows at once only when the button is neither pressed nor
                // selected; otherwise it waits for the next state change.
                if (!pressed && !selected)
                    panel.MaterialName = normalmaterial;
            }
        }

        public override Boolean Selected
        {
            get { return selected; }
            set
            {
                selected = value;
                // Selecting shows the press material when one is set and the normal one otherwise;
                // clearing selection always shows normal.
                if (selected && pressmaterial != null && pressmaterial.Length > 0)
                    panel.MaterialName = pressmaterial;
                else
                    panel.MaterialName = normalmaterial;
            }
        }

        public ButtonTrigger Trigger
        {
            get { return trigger; }
            set { trigger = value; }
        }
    }
}
