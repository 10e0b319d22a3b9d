/*
 * A horizontal selector overlay control that shows one string from a list between a "<" and a ">"
 * text area, and clicking an arrow steps to the previous or next entry. Parse reads the name first
 * and creates the backing panel. It then reads the font, items, highlight colors and starting
 * index from the script tokens, passes the rest to the base class, and builds the three text areas
 * laid out from Location and Size. The index lives in selectedindex and changes through
 * SelectedIndex, SelectedItem, NextElement and PreviousElement, which raise SelectedIndexChanged.
 * Attach must follow Parse, since it adds the three text areas to the parent's display panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Axiom.Overlays.Elements;
using Axiom.Overlays;
using Axiom.Core;
using GameFramework.Script;
using Axiom.Input;
using Axiom.Math;
using Axiom.Scripting;
using System.IO;

namespace GameFramework.GUI
{
    internal class ComboBox : Element
    {
        /// <summary>
        /// Handlers receive only the box; read SelectedIndex or SelectedItem for the new value.
        /// </summary>
        public delegate void SelectedIndexChangedEvent(object sender);
        /// <summary>
        /// A public delegate field rather than an event, invoked when a setter changes the index
        /// and on every successful step by NextElement or PreviousElement.
        /// </summary>
        public SelectedIndexChangedEvent SelectedIndexChanged;
        /// <summary>
        /// No panel or text areas are created here; Parse must run before the box is attached or
        /// shown. Index -1 means nothing is selected.
        /// </summary>
        public ComboBox()
        {
            selectedindex = -1;
            items = new List<string>();
        }

        /// <summary>
        /// Creates the panel under the given name at once; the arrow and item text areas still come
        /// only from Parse.
        /// </summary>
        public ComboBox(String _name)
        {
            name = _name;
            panel = (Panel)OverlayElementManager.Instance.CreateElement("Panel", name);
            panel.MetricsMode = MetricsMode.Relative;
            panel.VerticalAlignment = VerticalAlignment.Top;
            panel.Show();
            selectedindex = -1;
            items = new List<string>();
        }

        public override void Parse(ScriptToken tokens)
        {
            // The name is needed first because the panel and the three text areas are named from
            // it; only the first Name token is taken.
            foreach (ScriptToken token in tokens.Children)
            {
                if (token.Name == "Name")
                {
                    this.name = token.Text;
                    token.Processed = true;
                    break;
                }
            }

            panel = (Panel)OverlayElementManager.Instance.CreateElement("Panel", name);
            panel.MetricsMode = MetricsMode.Relative;
            panel.VerticalAlignment = VerticalAlignment.Top;
            panel.Show();
            // Default size of the whole box in relative units, kept unless something later sets
            // it.
            Size = new Vector2(1, 1);

            foreach (ScriptToken token in tokens.Children)
            {
                if (!token.Processed)
                {
                    if (token.Name == "GameFramework.GUI.Font")
                    {
                        font = (Font)ScriptManager.Instance.CreateElement(token);
                        token.Processed = true;
                    }
                    else if (token.Name == "FontName")
                    {
                        font = Gui.Instance.Fonts[token.Text];
                        token.Processed = true;
                    }
                    else if (token.Name == "Item")
                    {
                        // Items are appended in script order, so a SelectedIndex token keeps its
                        // value only if it follows enough Item tokens: with SelectedIndex 2 before
                        // any Item, the count is 0 and the setter stores 0.
                        items.Add(token.Text);
                        token.Processed = true;
                    }
                    else if (token.Name == "ActiveTopColor")
                    {
                        // Only the first line is read and split on single spaces; the first three
                        // fields become the color's three components, so "1 0.5 0" gives
                        // ColorEx(1, 0.5, 0), and extra fields are ignored.
                        StringReader reader = new StringReader(token.Text);
                        string str = ParseHelper.ReadLine(reader);
                        string[] data = str.Split(new char[] { ' ' });
                        activetopcolor = new ColorEx(float.Parse(data[0]), float.Parse(data[1]), float.Parse(data[2]));
                        token.Processed = true;
                    }
                    else if (token.Name == "ActiveBottomColor")
                    {
                        StringReader reader = new StringReader(token.Text);
                        string str = ParseHelper.ReadLine(reader);
                        string[] data = str.Split(new char[] { ' ' });
                        activebottomcolor = new ColorEx(float.Parse(data[0]), float.Parse(data[1]), float.Parse(data[2]));
                        token.Processed = true;
                    }
                    else if (token.Name == "SelectedIndex")
                    {
                        // item is still null here, so the setter only stores and clamps the index;
                        // the text is filled in when item is created below.
                        SelectedIndex = int.Parse(token.Text);
                        token.Processed = true;
                    }
                }
            }

            // Remaining unprocessed tokens go to the base class before layout, so the subelements
            // use Location and Size as they stand after it.
            base.Parse(tokens);

            // Create the subelements.
            prev = (TextArea)OverlayElementManager.Instance.CreateElement("TextArea", name + "/Previous");
            prev.MetricsMode = MetricsMode.Relative;
            prev.Text = "<";
            // font must have been set by a Font or FontName token above; each text area copies its
            // height, colors and name.
            prev.CharHeight = font.CharacterHeight;
            prev.ColorBottom = font.BottomColor;
            prev.ColorTop = font.TopColor;
            prev.FontName = font.Name;
            prev.Top = Location.y;
            prev.Left = Location.x;
            // Each arrow is as wide as the box is tall in relative units; next takes the last such
            // slot and item fills the width between. Example: Location (0.1, 0.2), Size (0.3,
            // 0.05) puts prev at 0.1, item at 0.15 with width 0.2, and next at 0.35.
            prev.Width = Size.y;
            prev.Height = Size.y;
            prev.Show();

            next = (TextArea)OverlayElementManager.Instance.CreateElement("TextArea", name + "/Next");
            next.MetricsMode = MetricsMode.Relative;
            next.Text = ">";
            next.CharHeight = font.CharacterHeight;
            next.ColorBottom = font.BottomColor;
            next.ColorTop = font.TopColor;
            next.FontName = font.Name;
            next.Top = Location.y;
            next.Left = Location.x + Size.x - Size.y;
            next.Width = Size.y;
            next.Height = Size.y;
            next.Show();

            item = (TextArea)OverlayElementManager.Instance.CreateElement("TextArea", name + "/Item");
            item.MetricsMode = MetricsMode.Relative;
            item.Text = SelectedItem;
            item.CharHeight = font.CharacterHeight;
            item.ColorBottom = font.BottomColor;
            item.ColorTop = font.TopColor;
            item.FontName = font.Name;
            item.Top = Location.y;
            item.Left = Location.x + Size.y;
            item.Width = Size.x - 2 * Size.y;
            item.Height = Size.y;
            item.Show();

            // Colors the arrows for the index read from the script.
            HighlightArrows();
        }

        /// <summary>
        /// The text areas go onto the parent's display panel, not this box's own panel, so Parse
        /// must already have created them.
        /// </summary>
        protected override void Attach(Element e)
        {
            this.parent = e;
            e.DisplayPanel.AddChildImpl(item);
            e.DisplayPanel.AddChildImpl(prev);
            e.DisplayPanel.AddChildImpl(next);
        }

        /// <summary>
        /// The text areas hang off the parent's panel, so they are shown here explicitly along with
        /// the base element.
        /// </summary>
        public override void Show()
        {
            next.Show();
            item.Show();
            prev.Show();
            base.Show();
        }

        public override void Hide()
        {
            next.Hide();
            item.Hide();
            prev.Hide();
            base.Hide();
        }

        /// <summary>
        /// Both arrows start in the font's colors; prev takes the active colors when an earlier
        /// item exists, and next does when a later one exists. With 3 items, index 0 lights only
        /// next, index 1 lights both, and index 2 lights only prev; a single item lights neither.
        /// </summary>
        void HighlightArrows()
        {
            prev.ColorBottom = font.BottomColor;
            prev.ColorTop = font.TopColor;
            next.ColorBottom = font.BottomColor;
            next.ColorTop = font.TopColor;
            if (SelectedIndex > 0)
            {
                prev.ColorBottom = activebottomcolor;
                prev.ColorTop = activetopcolor;
            }
            if (SelectedIndex < items.Count - 1)
            {
                next.ColorBottom = activebottomcolor;
                next.ColorTop = activetopcolor;
            }
        }

        public string SelectedItem
        {
            get
            {
                // Null for -1 or any index past the list, and so for every index on an empty list.
                if (selectedindex >= 0 && selectedindex < items.Count)
                    return items[selectedindex];
                else
                    return null;
            }
            set
            {
                // Finds the first entry equal to value, so with duplicates the earliest wins; a
                // value not in the list sets the index to -1. The event fires only if the index
                // moved.
                int oldindex = selectedindex;
                selectedindex = -1;
                foreach (string str in items)
                {
                    if (str == value)
                    {
                        selectedindex = items.IndexOf(str);
                        break;
                    }
                }
                if (oldindex != selectedindex)
                    if(SelectedIndexChanged != null)
                        SelectedIndexChanged(this);
            }
        }

        public int SelectedIndex
        {
            get { return selectedindex; }
            set
            {
                int oldindex = selectedindex;
                selectedindex = value;
                // An out-of-range value, including -1, is stored as 0 rather than rejected and shown
                // as such, so an empty list ends with index 0 and SelectedItem returns null. The
                // change event still fires when this differs from the old index.
                if (selectedindex < items.Count && selectedindex >= 0)
                {
                    // Before Parse creates item, the index is only stored.
                    if (item != null)
                    {
                        item.Text = items[selectedindex];
                        HighlightArrows();
                    }
                }
                else
                {
                    selectedindex = 0;
                    if (item != null)
                    {
                        item.Text = SelectedItem;
                        HighlightArrows();
                    }
                }
                if (oldindex != selectedindex)
                    if (SelectedIndexChanged != null)
                        SelectedIndexChanged(this);
            }
        }

        /// <summary>
        /// The live list is returned, so callers can add or remove entries; the selected index is
        /// not rechecked when they do.
        /// </summary>
        public List<string> Items
        {
            get { return this.items; }
        }

        /// <summary>
        /// Steps forward only from a valid index below the last. At the end, with -1, or on an
        /// empty list it returns false and changes nothing, so there is no wrap-around.
        /// </summary>
        public bool NextElement()
        {
            if (selectedindex >= 0 && selectedindex < items.Count - 1)
            {
                selectedindex++;
                item.Text = SelectedItem;
                HighlightArrows();
                if (SelectedIndexChanged != null)
                    SelectedIndexChanged(this);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Steps back only from index 1 or higher within the list; at 0, at -1 or past the end it
        /// returns false.
        /// </summary>
        public bool PreviousElement()
        {
            if (selectedindex > 0 && selectedindex < items.Count)
            {
                selectedindex--;
                item.Text = SelectedItem;
                HighlightArrows();
                if (SelectedIndexChanged != null)
                    SelectedIndexChanged(this);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// registered comes from the base class and stops a second call from adding the handlers
        /// again, which would step the box twice per click.
        /// </summary>
        protected override void RegisterEvents()
        {
            if (!registered)
            {
                Gui.Instance.MouseDown += OnMouseDown;
                Gui.Instance.MouseUp += OnMouseUp;
                registered = true;
            }
        }

        /// <summary>
        /// Runs without checking the flag; removing a handler that is not subscribed leaves the
        /// event unchanged.
        /// </summary>
        protected override void UnregisterEvents()
        {
            Gui.Instance.MouseDown -= OnMouseDown;
            Gui.Instance.MouseUp -= OnMouseUp;
            registered = false;
        }

        public void OnMouseDown(Object sender, MouseEventArgs e)
        {
            // Location and Size are fractions of the window, and the mouse is in pixels: the box is
            // taken to pixels, from its parent's corner, before the test.
            float width = Global.RenderWindow.Width;
            float height = Global.RenderWindow.Height;
            Vector2 corner = AbsoluteLocation - Location;
            Vector2 click = new Vector2(e.X - corner.x - Location.x * width, e.Y - corner.y - Location.y * height);
            if (click.x >= 0 && click.y >= 0 && click.x <= Size.x * width && click.y <= Size.y * height)
            {
                // The left square, Size.y times the window width across, steps back; the matching
                // square at the right end steps forward; clicks on the middle text do nothing.
                // Example: window 800x600, corner (0,0), Location (0.1,0.2), Size (0.3,0.05): a
                // click at (100,130) gives (20,10), inside the 240x30 box and under 40 px across,
                // so it steps back; x above 200 steps forward.
                if (click.x < Size.y * width && click.y < Size.y * height)
                {
                    PreviousElement();
                    return;
                }
                if (click.x > (Size.x - Size.y) * width && click.x < Size.x * width && click.y < Size.y * height)
                {
                    NextElement();
                    return;
                }
            }
        }

        /// <summary>
        /// Subscribed alongside OnMouseDown but does nothing, so the box acts on press only.
        /// </summary>
        public void OnMouseUp(Object sender, MouseEventArgs e)
        {
            return;
        }

        /// <summary>
        /// Plain storage: changing Location after Parse does not move the text areas, whose
        /// positions were computed once there.
        /// </summary>
        public override Vector2 Location
        {
            get
            {
                return this.location;
            }
            set
            {
                this.location = value;
            }
        }

        /// <summary>
        /// Likewise, a new Size does not resize the already placed text areas.
        /// </summary>
        public override Vector2 Size
        {
            get
            {
                return this.size;
            }
            set
            {
                this.size = value;
            }
        }

        /// <summary>
        /// -1 until an index is set; the SelectedIndex setter turns any out-of-range value into 0.
        /// </summary>
        private int selectedindex;
        private List<string> items;

        private Vector2 location;
        private Vector2 size;

        /// <summary>
        /// Used for an arrow that can move; otherwise the font's colors apply.
        /// </summary>
        private ColorEx activetopcolor;
        private ColorEx activebottomcolor;

        private Font font;

        /// <summary>
        /// Null until Parse creates them; the index setters test item for that case.
        /// </summary>
        private TextArea prev;
        private TextArea next;
        private TextArea item;
        
    }
}
