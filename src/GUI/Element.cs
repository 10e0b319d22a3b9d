using System;
using System.Collections.Generic;
using System.IO;
using Axiom.Overlays;
using Axiom.Overlays.Elements;
using Axiom.Input;
using Axiom.Core;
using Axiom.FileSystem;
using Axiom.Configuration;
using Axiom.Scripting;
using Axiom.Collections;
using Axiom.Animating;
using Axiom.Graphics;
using Axiom.Math;

using GameFramework.Script;

namespace GameFramework.GUI
{
    /// <summary>
    /// Base GUI element: backed by a Panel, built from script tokens, and holding a tree of child
    /// elements.
    /// </summary>
    class Element : ScriptElement
    {
        protected List<Element> children;

        protected string text;
        protected string name;
        protected Panel panel;
        protected Element parent;
        protected bool selected;
        protected bool registered;
        /// <summary>
        /// A negative opacity means none was set, so the material's alpha is left unchanged.
        /// </summary>
        protected float opacity = -1;

        /// <summary>
        /// Default constructor
        /// </summary>
        public Element()
        {
            
        }


        /// <summary>
        /// Unregisters the events associated with this element.
        /// </summary>
        public void Dispose()
        {
            UnregisterEvents();
        }


        /// <summary>
        /// Parses a ScriptObject tree to set its properties and add any children it needs to.
        /// </summary>
        /// <param name="tokens">The script tokens to interpret.</param>
        public override void Parse(ScriptToken tokens)
        {
            // Tokens not matching a known property are treated as child element definitions.
            foreach (ScriptToken pair in tokens.Children)
            {
                if (!pair.Processed)
                {
                    StringReader sr = new StringReader(pair.Text);
                    string tokenValue = ParseHelper.ReadLine(sr);
                    if (pair.Name == "Location")
                    {
                        // Each part is a number or a script variable name; parts after the second
                        // are ignored, and a missing second part leaves y at 0.
                        string[] parts = tokenValue.Split(' ');
                        Vector2 loc = new Vector2();
                        int i = 0;
                        foreach (string part in parts)
                        {
                            float value;
                            if (!float.TryParse(part, out value))
                            {
                                // The variable is cast to int, so a variable's fractional part is
                                // lost; an unknown name throws.
                                value = (int)ScriptManager.Instance.Variables[part];
                            }

                            switch (i)
                            {
                                case 0:
                                    loc.x = value;
                                    break;
                                case 1:
                                    loc.y = value;
                                    break;
                                default:
                                    break;
                            }

                            ++i;
                        }

                        // Location and Size write to the panel, so a subclass must create its
                        // panel (or override these) before calling base.Parse.
                        Location = loc;
                        pair.Processed = true;
                    }
                    else if (pair.Name == "Size")
                    {
                        string[] parts = tokenValue.Split(' ');
                        Vector2 size = new Vector2();
                        int i = 0;
                        foreach (string part in parts)
                        {
                            float value;
                            if (!float.TryParse(part, out value))
                            {
                                value = (int)ScriptManager.Instance.Variables[part];
                            }

                            switch (i)
                            {
                                case 0:
                                    size.x = value;
                                    break;
                                case 1:
                                    size.y = value;
                                    break;
                                default:
                                    break;
                            }

                            ++i;
                        }

                        Size = size;
                        pair.Processed = true;
                    }
                    else if (pair.Name == "MaterialName")
                    {
                        MaterialName = pair.Text;
                        pair.Processed = true;
                    }
                    else if (pair.Name == "Name")
                    {
                        name = pair.Text;
                        pair.Processed = true;
                    }
                    else if (pair.Name == "Text")
                    {
                        text = pair.Text;
                        pair.Processed = true;
                    }
                    else if (pair.Name == "Selected")
                    {
                        if (pair.Text == "true")
                            selected = true;
                        else
                            selected = false;
                        pair.Processed = true;
                    }
                    else if (pair.Name == "Opacity")
                    {
                        opacity = float.Parse(pair.Text);
                        pair.Processed = true;
                    }
                    else
                    {
                        // The cast throws if the script builds something that is not an Element.
                        Element child = (Element)ScriptManager.Instance.CreateElement(pair);
                        AddElement(child);
                    }
                }
                
            }

            base.Parse(tokens);
        }

        /// <summary>
        /// Adds a child to this element.
        /// </summary>
        /// <param name="child">The child to add.</param>
        public virtual void AddElement(Element child)
        {
            if (children == null)
                children = new List<Element>();

            // Attach runs before the child is added, so a failing Attach leaves the child out of
            // the list.
            child.Attach(this);

            children.Add(child);
        }

        /// <summary>
        /// Attaches to other elements (e.g. panel, text area, etc).
        /// </summary>
        protected virtual void Attach(Element e)
        {
        }


        /// <summary>
        /// Registers all events associated with this element and its children.
        /// </summary>
        protected virtual void RegisterEvents()
        {
        }

        /// <summary>
        /// Unregisters all events for this element.
        /// </summary>
        protected virtual void UnregisterEvents()
        {
            
        }

        /// <summary>
        /// Finds an element by name in the GUI tree.
        /// </summary>
        /// <param name="name">Name to match.</param>
        /// <returns>The found element, or null if it wasn't found.</returns>
        public virtual Element Find(string name)
        {
            // Depth-first search: a direct child is checked before its own subtree, and the first
            // match wins.
            if (children != null)
                foreach (Element child in children)
                {
                    if (child.Name == name)
                    {
                        return child;
                    }

                    Element found = child.Find(name);
                    if (found != null)
                        return found;
                }

            return null;

        }

        public virtual void Hide()
        {
            if (panel != null)
                panel.Hide();

            // Events are unregistered before the children are hidden, and registered in Show
            // before the children are shown.
            UnregisterEvents();
            if (children != null)
            {
                foreach (Element child in children)
                {
                    child.Hide();
                }
            }
        }

        public virtual void Show()
        {
            if (panel != null)
                panel.Show();

            RegisterEvents();

            if (children != null)
            {
                foreach (Element child in children)
                {
                    child.Show();
                }
            }

            // Opacity is applied after showing, replacing the first texture layer's alpha with the
            // manual value.
            if (panel != null && opacity >= 0)
            {
                TextureUnitState texState = panel.Material.GetTechnique(0).GetPass(0).GetTextureUnitState(0);
                texState.SetAlphaOperation(LayerBlendOperationEx.Source1, LayerBlendSource.Manual, LayerBlendSource.Current, opacity, 1, 1);
            }
        }

        /// <summary>
        /// Determines if a point is in the local bounds.
        /// </summary>
        protected bool InBounds(Vector2 p)
        {
            // Edges count as inside; the test uses the location relative to the parent.
            return p.x >= Location.x && p.y >= Location.y && p.x <= Location.x + Size.x && p.y <= Location.y + Size.y;
        }
        /// <summary>
        /// Determines if a point is in the local bounds.
        /// </summary>
        protected bool InBounds(float x, float y)
        {
            return x >= Location.x && y >= Location.y && x <= Location.x + Size.x && y <= Location.y + Size.y;
        }

        /// <summary>
        /// Determines if a point is in the absolute bounds
        /// </summary>
        protected bool InBoundsAbsolute(Vector2 p)
        {
            return p.x >= AbsoluteLocation.x && p.y >= AbsoluteLocation.y && p.x <= AbsoluteLocation.x + Size.x && p.y <= AbsoluteLocation.y + Size.y;
        }
        /// <summary>
        /// Determines if a point is in the absolute bounds
        /// </summary>
        protected bool InBoundsAbsolute(float x, float y)
        {
            return x >= AbsoluteLocation.x && y >= AbsoluteLocation.y && x <= AbsoluteLocation.x + Size.x && y <= AbsoluteLocation.y + Size.y;
        }

        #region Properties

        /// <summary>
        /// Gets a list of children that are in this element.
        /// </summary>
        public virtual List<Element> Children
        {
            get { return children; }
        }

        /// <summary>
        /// Gets the display panel that goes with this element.  Each element has one.
        /// </summary>
        public Panel DisplayPanel
        {
            get { return panel; }
        }

        /// <summary>
        /// Gets or sets the location of this element with respect to its parent.
        /// </summary>
        public virtual Vector2 Location
        {
            // Reads and writes the panel directly, so this throws while the panel is null.
            get { return new Vector2(panel.Left, panel.Top); }
            set
            {
                Vector2 v = value;
                panel.Left = v.x;
                panel.Top = v.y;
            }
        }
        /// <summary>
        /// Gets or sets the size of this element.
        /// </summary>
        public virtual Vector2 Size
        {
            get { return new Vector2(panel.Width, panel.Height); }
            set
            {
                Vector2 v = value;
                panel.Width = v.x;
                panel.Height = v.y;
            }
        }
        /// <summary>
        /// Gets or sets the text inside of this element.
        /// </summary>
        public virtual string Text
        {
            get { return text; }
            set { text = value; }
        }
        /// <summary>
        /// Gets the name of this element.
        /// </summary>
        public string Name
        {
            get { return name; }
        }
        /// <summary>
        /// Gets or sets the material name.
        /// </summary>
        public virtual string MaterialName
        {
            get { return panel.MaterialName; }
            set { panel.MaterialName = value; }
        }
        /// <summary>
        /// Gets the parent of this element in the GUI tree.
        /// </summary>
        public Element Parent
        {
            get { return parent; }
        }
        /// <summary>
        /// Gets the absolute location of this element in the tree (parent + local rel).
        /// </summary>
        public virtual Vector2 AbsoluteLocation
        {
            // Adds up the locations of all parents; a root returns its own location.
            get { if (parent != null) return Location + parent.AbsoluteLocation; return Location; }
        }

        /// <summary>
        /// Gets or sets whether this element is selected.
        /// </summary>
        public virtual bool Selected
        {
            get { return selected; }
            set { selected = value; }
        }

        /// <summary>
        /// Gets or sets the opacity of this element.
        /// </summary>
        public float Opacity
        {
            get { return opacity; }
            set
            {
                opacity = value;

                // Setting a negative value records it but leaves the current material alpha alone.
                if (panel != null && opacity >= 0)
                {
                    TextureUnitState texState = panel.Material.GetTechnique(0).GetPass(0).GetTextureUnitState(0);
                    texState.SetAlphaOperation(LayerBlendOperationEx.Source1, LayerBlendSource.Manual, LayerBlendSource.Current, opacity, 1, 1);
                }
            }
        }
        #endregion

    }
}
