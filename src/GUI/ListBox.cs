/*
 * Arranges child elements in a column or a row and keeps track of one selected child, optionally
 * showing only a sliding window of the children. AddElement places each child after the previous
 * one, spaced by offset, and grows the list's size. Parse reads Fill, Offset and Circular from
 * script tokens before the base parser runs. SelectedIndex, SelectedName, NextElement and
 * PreviousElement move the selection, toggle the children's Selected flags and call Show; the
 * index setter and the two stepping methods also shift startviewindex. Show lays out and shows
 * only the windowed children when viewableitems is positive. SelectedIndexChanged is called after
 * the index changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Axiom.Overlays;
using Axiom.Overlays.Elements;
using Axiom.Math;
using GameFramework.Input;
using Axiom.Input;

namespace GameFramework.GUI
{
    internal class ListBox : Element
    {
        /// <summary>
        /// A public delegate field rather than an event, so callers can also assign it outright;
        /// every raise checks it for null first.
        /// </summary>
        public delegate void SelectedIndexChangedEvent(object sender);
        public SelectedIndexChangedEvent SelectedIndexChanged;
        public enum Orientation
        {
            Vertical,
            Horizontal
        }

        /// <summary>
        /// Position where AddElement puts the next child, advanced by each child's size plus
        /// offset.
        /// </summary>
        Vector2 nextloc;
        Orientation fill;
        /// <summary>
        /// Gap between neighbouring children, added by AddElement.
        /// </summary>
        float offset;
        Element selecteditem;
        /// <summary>
        /// -1 when nothing is selected.
        /// </summary>
        Int32 selectedindex;
        Boolean circular;
        /// <summary>
        /// -1 or 0 shows every child; a positive count shows only children startviewindex through
        /// startviewindex + viewableitems - 1.
        /// </summary>
        Int32 viewableitems;
        /// <summary>
        /// Index of the first child in the visible window.
        /// </summary>
        Int32 startviewindex;

        Button nextbutton;
        Button prevbutton;

        /// <summary>
        /// Creates no panel; Parse creates it once the name is known.
        /// </summary>
        public ListBox()
        {
            nextloc = new Vector2();
            fill = Orientation.Vertical;
            offset = 0;

            selected = false;
            selectedindex = -1;
            selecteditem = null;
            circular = false;
            children = new List<Element>();
            viewableitems = -1;
        }

        public ListBox(String _name)
        {
            name = _name;
            panel = (Panel)OverlayElementManager.Instance.CreateElement("Panel", name);
            panel.MetricsMode = MetricsMode.Pixels;
            panel.VerticalAlignment = VerticalAlignment.Top;
            panel.Show();

            nextloc = new Vector2();
            fill = Orientation.Vertical;
            Size = new Vector2(10, 10);
            offset = 0;

            selected = false;
            selectedindex = -1;
            selecteditem = null;
            circular = false;
            children = new List<Element>();
            viewableitems = -1;
        }

        #region Properties

        public Int32 ViewableItems
        {
            set
            {
                viewableitems = value;

                // The count is clamped to the number of children, so asking for 10 with 4 children
                // stores 4.
                if (viewableitems > children.Count)
                {
                    viewableitems = children.Count;
                }

                // The size is that many copies of the first child, so at least one child must
                // exist or children[0] throws. Example: vertical, first child 30 high, count 4
                // gives height 120; offset gaps are not counted.
                if (fill == Orientation.Vertical)
                {
                    Size = new Vector2(children[0].Size.x, children[0].Size.y * viewableitems);
                }
                else
                {
                    Size = new Vector2(children[0].Size.x * viewableitems, children[0].Size.y);
                }
            }
            get
            {
                return viewableitems;
            }
        }

        public Boolean Circular
        {
            get
            {
                return circular;
            }
            set
            {
                circular = value;
            }
        }

        public Orientation Fill
        {
            set
            {
                fill = value;
            }
            get
            {
                return fill;
            }
        }

        public Single Offset
        {
            set
            {
                offset = value;
            }
            get
            {
                return offset;
            }
        }

        public Element SelectedItem { get { return selecteditem; } }
        public String SelectedName
        {
            get
            {
                if (selecteditem != null)
                {
                    return selecteditem.Name;
                }
                return null;
            }
            set
            {
                Int32 oldindex = selectedindex;

                // The old child is deselected before the search; if no child has the name,
                // selectedindex and selecteditem keep their old values.
                if (selectedindex >= 0 && selectedindex < children.Count)
                {
                    children[selectedindex].Selected = false;
                }

                foreach (Element child in children)
                {
                    if (child.Name == value)
                    {
                        selecteditem = child;
                        selectedindex = children.IndexOf(child);

                        child.Selected = true;
                        break;
                    }
                }

                // Show runs whether or not the index changed.
                Show();

                if (oldindex != selectedindex)
                {
                    if (SelectedIndexChanged != null)
                    {
                        SelectedIndexChanged(this);
                    }
                }
            }
        }

        public Int32 SelectedIndex
        {
            set
            {
                Int32 oldindex = selectedindex;

                if (selectedindex >= 0 && selectedindex < children.Count)
                {
                    children[selectedindex].Selected = false;
                }

                // Any value is accepted; one outside 0 to Count - 1 clears the selection to -1.
                selectedindex = value;

                if (selectedindex >= 0 && selectedindex < children.Count)
                {
                    children[selectedindex].Selected = true;
                    selecteditem = children[selectedindex];

                    // The window moves to show the selection: to end on it when it lies past the
                    // window, as NextElement scrolls, or to start on it when it lies before.
                    if (viewableitems > 0 && selectedindex >= startviewindex + viewableitems)
                    {
                        // Example: viewableitems 3, startviewindex 0 and value 5 give
                        // startviewindex 3, so children 3 to 5 are shown.
                        startviewindex = selectedindex - viewableitems + 1;
                    }
                    else if (selectedindex < startviewindex)
                    {
                        startviewindex = selectedindex;
                    }

                    Show();
                }
                else
                {
                    selecteditem = null;
                    selectedindex = -1;
                }

                // NextElement and PreviousElement change selectedindex before calling this setter,
                // so oldindex already equals the new value there and they raise the event
                // themselves.
                if (oldindex != selectedindex)
                {
                    if (SelectedIndexChanged != null)
                    {
                        SelectedIndexChanged(this);
                    }
                }
            }
            get
            {
                return selectedindex;
            }
        }

        public List<Element> Children
        {
            get
            {
                return children;
            }
        }

        #endregion

        #region COMFUNCTIONS

        public void Clear()
        {
            Hide();

            Children.Clear();

            // nextloc and Size go back to zero so the next AddElement starts at the origin.
            nextloc = new Vector2();
            Size = new Vector2();
        }

        public override void Show()
        {
            if (viewableitems > 0)
            {
                // j counts visible slots, so each shown child is placed by its slot rather than
                // its index, stepping by the first child's size. Example: vertical, first child 20
                // high, startviewindex 2, viewableitems 3: children 2, 3 and 4 go to y 0, 20 and
                // 40, and all others are hidden.
                Int32 j = 0;
                for (Int32 i = 0; i < children.Count; i++)
                {
                    if (i >= startviewindex && i < startviewindex + viewableitems)
                    {
                        children[i].Show();
                        
                        if(fill == Orientation.Vertical)
                        {
                            children[i].Location = new Vector2(0, children[0].Size.y * j);
                        }
                        else
                        {
                            children[i].Location = new Vector2(children[0].Size.x * j, 0);
                        }

                        j++;
                    }
                    else
                    {
                        children[i].Hide();
                    }
                }               
            }
            else
            {
                // Without a window every child is shown at the location AddElement gave it.
                foreach(Element e in children)
                {
                    e.Show();
                }
            }

            panel.Show();
        }

        #endregion

        #region ELEMENTFUNCTIONS

        public override void Parse(Script.ScriptToken tokens)
        {
            // Name comes first because the panel is created under it.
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

            // Starting size that AddElement then grows.
            Size = new Vector2(1, 1);

            foreach (Script.ScriptToken s in tokens.Children)
            {
                if (!s.Processed)
                {
                    if (s.Name == "Fill")
                    {
                        // Text other than Vertical or Horizontal leaves fill unchanged.
                        if (s.Text == "Vertical")
                        {
                            fill = Orientation.Vertical;
                        }
                        else if (s.Text == "Horizontal")
                        {
                            fill = Orientation.Horizontal;
                        }

                        s.Processed = true;
                    }
                    else if (s.Name == "Offset")
                    {
                        // Single.Parse throws FormatException on text that is not a number.
                        offset = Single.Parse(s.Text);

                        s.Processed = true;
                    }
                    else if (s.Name == "Circular")
                    {
                        // Only the exact text "true" turns wrapping on; anything else turns it
                        // off.
                        if (s.Text == "true")
                        {
                            circular = true;
                        }
                        else
                        {
                            circular = false;
                        }

                        s.Processed = true;
                    }
                }
            }

            // The base parser is assumed to add the child elements. The last child marked Selected
            // in the script becomes the selection, without raising the event.
            base.Parse(tokens);

            foreach (Element e in children)
            {
                if (e.Selected)
                {
                    selectedindex = children.IndexOf(e);
                    selecteditem = e;
                }
            }
        }

        protected override void Attach(Element e)
        {
            // The list's panel becomes a child of the parent's display panel.
            parent = e;
            e.DisplayPanel.AddChildImpl(panel);
        }

        #endregion

        #region EVENTHANDLERS

        public override void AddElement(Element child)
        {
            base.AddElement(child);

            child.Location = nextloc;

            // Example, vertical with offset 5 and two children 20 high: the first goes to y 0,
            // nextloc becomes 25 and the height 20; the second goes to y 25, nextloc becomes 50
            // and the height 45. Subtracting offset leaves out the gap after the last child, and
            // the width is the widest child so far.
            if (Fill == Orientation.Vertical)
            {
                nextloc.y += child.Size.y + offset;
                Size = new Vector2(System.Math.Max(Size.x, child.Size.x), nextloc.y - offset);
            }
            else
            {
                nextloc.x += child.Size.x + offset;
                Size = new Vector2(nextloc.x - offset, System.Math.Max(Size.y, child.Size.y));
            }
        }

        public Boolean NextElement()
        {
            // Does nothing and returns false when no child is selected.
            if (selectedindex >= 0 && selectedindex <= children.Count - 1)
            {
                Int32 oldselectedindex = selectedindex;

                children[selectedindex].Selected = false;
                selectedindex++;

                if (circular)
                {
                    // Wraps past the end: with 4 children, index 3 becomes 4 % 4 = 0, and the
                    // window may jump to start at the new index.
                    selectedindex %= children.Count;

                    if (viewableitems > 0)
                    {
                        if (selectedindex < startviewindex || selectedindex > startviewindex + viewableitems)
                        {
                            startviewindex = selectedindex;
                        }
                    }
                }

                // Reached only without wrapping: the last child stays selected, and false tells
                // the caller nothing moved.
                if (selectedindex >= children.Count)
                {
                    selectedindex--;
                    children[selectedindex].Selected = true;
                    return false;
                }

                children[selectedindex].Selected = true;
                // The setter shifts the window so it ends on the new selection and calls Show.
                SelectedIndex = selectedindex;

                if (viewableitems > 0 && selectedindex >= startviewindex + viewableitems)
                {
                    // Keeps startviewindex no greater than Count - viewableitems, so the window
                    // never runs past the last child.
                    startviewindex = System.Math.Min(startviewindex + 1, children.Count - viewableitems);
                    Show();
                }

                // With one child and wrapping on, the index returns to 0, so no event is raised
                // but true is still returned.
                if (oldselectedindex != selectedindex)
                {
                    if (SelectedIndexChanged != null)
                    {
                        SelectedIndexChanged(this);
                    }
                }

                return true;
            }

            return false;
        }

        public Boolean PreviousElement()
        {
            // Returns false when nothing is selected.
            if (selectedindex >= 0 && selectedindex < children.Count)
            {
                Int32 oldselectedindex = selectedindex;

                children[selectedindex].Selected = false;
                selectedindex--;

                if (circular && selectedindex < 0)
                {                    
                    // Wraps from -1 to the last child and, if it lies outside the window, sets the
                    // window to end on it. Example: 6 children and viewableitems 3 give index 5
                    // and startviewindex 3.
                    selectedindex = children.Count + selectedindex;

                    if (viewableitems > 0)
                    {
                        if (selectedindex < startviewindex || selectedindex > startviewindex + viewableitems)
                        {
                            startviewindex = selectedindex - viewableitems + 1;
                        }
                    }
                }

                // Without wrapping the first child stays selected and false is returned.
                if (selectedindex < 0)
                {
                    selectedindex++;
                    children[selectedindex].Selected = true;
                    return false;
                }

                children[selectedindex].Selected = true;
                SelectedIndex = selectedindex;

                // When the selection sits at or before the window's first slot, the window moves
                // back one more, stopping at 0.
                if (viewableitems > 0 && selectedindex <= startviewindex)
                {
                    startviewindex = System.Math.Max(startviewindex - 1, 0);
                    Show();
                }

                if (oldselectedindex != selectedindex)
                {
                    if (SelectedIndexChanged != null)
                    {
                        SelectedIndexChanged(this);
                    }
                }

                return true;
            }

            return false;
        }

        #endregion
    }
}
