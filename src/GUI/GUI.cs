/*
 * Central GUI holder reached through the static Instance. The first Gui constructed stores itself
 * and initializes. It creates a main overlay at z-order 500 and a cursor overlay at 550, builds
 * empty name-keyed registries for windows, cursors and fonts, then parses the standard element
 * script. A later construction leaves Instance unchanged and skips Initialize. Windows and cursors
 * enter the registries by name, and Hide and Show switch every registered cursor and window
 * together. Public delegate fields carry mouse and select-key notifications that other code raises
 * through Instance; a keyboard state, for example, invokes SelectKeyDown and SelectKeyUp.
 */
using Axiom.Core;
using Axiom.Overlays;
using System.Collections.Generic;
using Axiom.Input;

namespace GameFramework.GUI
{
    class Gui
    {
        private static Gui instance;
        /// <summary>
        /// Only the first Gui built becomes Instance and runs Initialize; any later one keeps its
        /// fields unset.
        /// </summary>
        internal Gui()
        {
            if (instance == null)
            {
                instance = this;
                Initialize();
            }
        }

        public static Gui Instance
        {
            get
            {
                // Null until the first Gui has been constructed.
                return instance;
            }
        }

        #region Events

        public delegate void MouseMoveEvent(object sender, MouseEventArgs e);
        /// <summary>
        /// These are plain delegate fields, not events, so any holder can invoke or replace them;
        /// invoking one with no handler attached throws a NullReferenceException.
        /// </summary>
        public MouseMoveEvent MouseMove;

        public delegate void MouseDownEvent(object sender, MouseEventArgs e);
        public MouseDownEvent MouseDown;

        public delegate void MouseUpEvent(object sender, MouseEventArgs e);
        public MouseUpEvent MouseUp;

        public delegate void KeyPressEvent(object sender, KeyEventArgs e);
        public KeyPressEvent KeyPress;

        public delegate void SelectKeyDownEvent(object sender, KeyEventArgs e);
        public SelectKeyDownEvent SelectKeyDown;

        public delegate void SelectKeyUpEvent(object sender, KeyEventArgs e);
        public SelectKeyUpEvent SelectKeyUp;

        #endregion

        #region Fields

        /// <summary>
        /// Each registry is keyed by element name, and Dictionary.Add throws on a duplicate name.
        /// </summary>
        private Dictionary<string, Window> windows;
        private Dictionary<string, Cursor> cursors;
        private Dictionary<string, Font> fonts;
        private Overlay main;
        private Overlay cursor;

        #endregion
        #region Event Handlers

        private MouseMoveEvent mousemove;
        private MouseDownEvent mousedown;
        private MouseUpEvent mouseup;

        #endregion

        private void Initialize()
        {
            // This guard keeps the overlays and registries from being created twice.
            if (main == null)
            {
                
                main = OverlayManager.Instance.Create("Gui/GuiOverlay");
                main.Show();
                // The cursor overlay's higher z-order of 550 draws the pointer above these
                // windows.
                main.ZOrder = 500;

                windows = new Dictionary<string, Window>();
                cursors = new Dictionary<string, Cursor>();
                fonts = new Dictionary<string, Font>();

                cursor = OverlayManager.Instance.Create("Gui/CursorOverlay");
                cursor.Show();
                cursor.ZOrder = 550;

                // Parsing runs after the registries exist because parsed elements are later looked
                // up in them, as KeyboardState does with windows after its own Parse call.
                Script.ScriptManager.Instance.Parse("StdGuiElements.xml");
            }
        }

        public void Hide()
        {
            // Cursors are hidden before windows, and Show keeps the same order.
            foreach (KeyValuePair<string,Cursor> c in cursors)
            {
                c.Value.Hide();
            }

            foreach (KeyValuePair<string, Window> w in windows)
            {
                w.Value.Hide();
            }
        }

        public void Show()
        {
            foreach (KeyValuePair<string, Cursor> c in cursors)
            {
                c.Value.Show();
            }

            foreach (KeyValuePair<string, Window> w in windows)
            {
                w.Value.Show();
            }
        }

        #region Methods

        public void AddWindow(Window w)
        {
            // Throws if a window with the same name is already registered.
            windows.Add(w.Name, w);
        }

        public void AddCursor(Cursor c)
        {
            cursors.Add(c.Name, c);
        }

        #endregion

        #region Properties

        public Overlay MainOverlay
        {
            get
            {
                return main;
            }
        }

        public Overlay CursorOverlay
        {
            get
            {
                return cursor;
            }
        }

        /// <summary>
        /// Returns the live dictionary, so callers can add or remove entries directly, bypassing
        /// AddWindow.
        /// </summary>
        public Dictionary<string, Window> Windows
        {
            get
            {
                return windows;
            }
        }

        public Dictionary<string, Cursor> Cursors
        {
            get
            {
                return cursors;
            }
        }

        public Dictionary<string, Font> Fonts
        {
            get
            {
                return fonts;
            }
        }

        #endregion

    }
}
