/*
 * On-screen keyboard game state that appends characters to a text box and, on confirm or cancel,
 * records a result and switches to the state named by NextStateName. On first Init it parses the
 * keyboard GUI script and fills three grids (lower case, upper case, symbols) of four rows by ten
 * generated buttons, each wired to AddLetter. Every Init then clears all highlights, shows only
 * the lower-case grid with its top-left key selected, and empties the text. Update polls the menu
 * input context: Up and Down change row, Left and Right change column, and holding Caps or Symbols
 * swaps the visible grid while keeping the position. Select raises the Gui's select-key delegates.
 */
using System;
using Axiom.Math;
using GameFramework.GUI;
using Axiom.Core;
using Axiom.Input;
using GameFramework.Input;
using GameFramework.Script;
using Axiom.Graphics;
using System.Xml.Serialization;
using XmlWriter = System.Xml.XmlWriter;
using XmlDocument = System.Xml.XmlDocument;
using XmlElement = System.Xml.XmlElement;
using XmlWriterSettings = System.Xml.XmlWriterSettings;
using XmlAttribute = System.Xml.XmlAttribute;
using System.Xml;

namespace GameFramework.States
{
    class KeyboardState : GameState
    {
        /// <summary>
        /// The result is set just before the state switch, so the next state can read how the
        /// keyboard was closed.
        /// </summary>
        public enum KeyboardResult
        {
            OK,
            Cancel,
        };

        public KeyboardResult Result
        {
            get
            {
                return result;
            }
        }

        public string Text
        {
            get
            {
                // Before the first Init there is no text box, so an empty string is returned.
                if (initialized)
                {
                    return tb.Text;
                }
                return "";
            }
        }

        public string NextStateName
        {
            get
            {
                return nextstatename;
            }
            set
            {
                nextstatename = value;
            }
        }

        /// <summary>
        /// currentcase is the visible grid and currentline is its selected row; Update keeps
        /// currentline equal to currentcase.SelectedItem after every move or grid swap.
        /// </summary>
        ListBox currentcase;
        ListBox currentline;
        TextBox tb;
        /// <summary>
        /// This name is passed unchanged to SetState whenever the keyboard closes, so callers set
        /// it before entering this state.
        /// </summary>
        string nextstatename;

        /// <summary>
        /// Defaults to OK, the enum's first value, until a close assigns it.
        /// </summary>
        KeyboardResult result;

        public KeyboardState(string name) : base(name)
        {
        }

        public override void Init()
        {
            if (!initialized)
            {
                // The lookups below rely on this script having registered KeyboardWindow with the
                // three grids, their rows, and the space and backspace buttons.
                ScriptManager.Instance.Parse("KeyboardGui.xml");

                Window win = GUI.Gui.Instance.Windows["KeyboardWindow"];
                // Each grid's Children are its rows, and each row is itself a list whose Children
                // are key buttons.
                ListBox lowercase = (ListBox)win.Find("Keyboard/LowerCaseBox");
                ListBox uppercase = (ListBox)win.Find("Keyboard/UpperCaseBox");
                ListBox symbols = (ListBox)win.Find("Keyboard/SymbolsBox");

                // These are three parallel tables, each with four rows of ten characters. Row j
                // and column i mean the same key position in all three grids, which lets a grid
                // swap keep the cursor on the same spot.
                string[] letterslow = new string[] { "abcdefg123", "hijklmn456", "opqrstu789", "vwxyz_@-0." };
                string[] lettersup = new string[] { "ABCDEFG123", "HIJKLMN456", "OPQRSTU789", "VWXYZ_@-0." };
                string[] letterssym = new string[] { ",;:'\"!?!?%", "[]{}`$#<>#", "<>()$$$#^\\", "|=*/+-@-&." };
                // A single font serves every generated label and must already be registered in the
                // Gui font table.
                Font font = GUI.Gui.Instance.Fonts["LabelText"];

                for (int j = 0; j < letterslow.Length; ++j)
                {
                    char[] letters = letterslow[j].ToCharArray();
                    char[] lettersu = lettersup[j].ToCharArray();
                    char[] letterss = letterssym[j].ToCharArray();
                    for (int i = 0; i < letters.Length; ++i)
                    {
                        // The key's character goes into the button name right after "Case", where
                        // AddLetter reads it back; for q the name is Keyboard/LowerCaseqButton.
                        Button button = new Button("Keyboard/LowerCase" + letters[i] + "Button");
                        button.Size = new Vector2(36, 36);
                        button.MaterialName = "wmc.button";
                        button.PressMaterialName = "wmc.button.focus";
                        button.Trigger = Button.ButtonTrigger.Press;
                        button.Actions += new Button.ButtonAction(AddLetter);
                        Label buttonlabel = new Label("Keyboard/LowerCase" + letters[i] + "Label", letters[i].ToString(), font);
                        buttonlabel.Size = new Vector2(32, 32);
                        // A 32-pixel label sits 8 right and 2 down inside the 36-pixel button.
                        buttonlabel.Location = new Vector2(8, 2);
                        button.AddElement(buttonlabel);
                        // Children[j] is row j of the grid, so buttons are appended left to right
                        // in column order.
                        lowercase.Children[j].AddElement(button);

                        button = new Button("Keyboard/UpperCase" + lettersu[i] + "Button");
                        button.Size = new Vector2(36, 36);
                        button.MaterialName = "wmc.button";
                        button.PressMaterialName = "wmc.button.focus";
                        button.Trigger = Button.ButtonTrigger.Press;
                        button.Actions += new Button.ButtonAction(AddLetter);
                        buttonlabel = new Label("Keyboard/UpperCase" + lettersu[i] + "Label", lettersu[i].ToString(), font);
                        buttonlabel.Size = new Vector2(32, 32);
                        buttonlabel.Location = new Vector2(8, 2);
                        button.AddElement(buttonlabel);
                        uppercase.Children[j].AddElement(button);

                        // The symbol rows repeat some characters, such as ? and $, so a unique
                        // suffix keeps every name distinct. The character still follows "Symbols"
                        // directly, where AddLetter reads it.
                        button = new Button("Keyboard/Symbols" + letterss[i] + "Button" + Global.GetUniqueName());
                        button.Size = new Vector2(36, 36);
                        button.MaterialName = "wmc.button";
                        button.PressMaterialName = "wmc.button.focus";
                        button.Trigger = Button.ButtonTrigger.Press;
                        button.Actions += new Button.ButtonAction(AddLetter);
                        buttonlabel = new Label("Keyboard/Symbols" + letterss[i] + "Label" + Global.GetUniqueName(), letterss[i].ToString(), font);
                        buttonlabel.Size = new Vector2(32, 32);
                        buttonlabel.Location = new Vector2(8, 2);
                        button.AddElement(buttonlabel);
                        symbols.Children[j].AddElement(button);
                    }
                }
                ((Button)lowercase.Find("Keyboard/LowerCaseSpaceButton")).Actions += new Button.ButtonAction(AddLetter);
                ((Button)lowercase.Find("Keyboard/LowerCaseBackSpaceButton")).Actions += new Button.ButtonAction(AddLetter);

                ((Button)uppercase.Find("Keyboard/UpperCaseSpaceButton")).Actions += new Button.ButtonAction(AddLetter);
                ((Button)uppercase.Find("Keyboard/UpperCaseBackSpaceButton")).Actions += new Button.ButtonAction(AddLetter);

                ((Button)symbols.Find("Keyboard/SymbolsSpaceButton")).Actions += new Button.ButtonAction(AddLetter);
                ((Button)symbols.Find("Keyboard/SymbolsBackSpaceButton")).Actions += new Button.ButtonAction(AddLetter);


                // The grid is centred horizontally and placed 125 pixels above the bottom, using
                // its size before the resize below. A 1280-wide window and a 360-wide grid give x
                // = 460.
                lowercase.Location = new Vector2((Global.RenderWindow.Width - lowercase.Size.x) * 0.5f, Global.RenderWindow.Height - lowercase.Size.y - 125.0f);
                uppercase.Location = lowercase.Location;
                symbols.Location = lowercase.Location;

                // Height is row 0's height times the row count, which assumes every row is as tall
                // as row 0; the other two grids copy the result.
                lowercase.Size = new Vector2(lowercase.Children[0].Size.x, lowercase.Children[0].Size.y * lowercase.Children.Count);
                uppercase.Size = lowercase.Size;
                symbols.Size = lowercase.Size;

                // All three grids start hidden, and each Init shows only the one in use.
                uppercase.Hide(); lowercase.Hide(); symbols.Hide();
            }

            // This runs on every entry, so a reopened keyboard shows no key left highlighted from
            // last time.
            Window win2 = GUI.Gui.Instance.Windows["KeyboardWindow"];
            ListBox lowercase2 = (ListBox)win2.Find("Keyboard/LowerCaseBox");
            ListBox uppercase2 = (ListBox)win2.Find("Keyboard/UpperCaseBox");
            ListBox symbols2 = (ListBox)win2.Find("Keyboard/SymbolsBox");

            for (int i = 0; i < lowercase2.Children.Count; ++i)
            {
                // The other two grids are indexed by the lower-case grid's shape, so all three
                // must have identical rows and columns.
                for (int j = 0; j < lowercase2.Children[i].Children.Count; ++j)
                {
                    lowercase2.Children[i].Children[j].Selected = false;
                    uppercase2.Children[i].Children[j].Selected = false;
                    symbols2.Children[i].Children[j].Selected = false;
                }
            }

            GUI.Gui.Instance.Windows["KeyboardWindow"].Show();
            // The menu windows are hidden while typing, and Update hides them again every frame.
            GUI.Gui.Instance.Windows["MenuWindow"].Hide();
            GUI.Gui.Instance.Windows["Menu/DisplayWindow"].Hide();

            ((ListBox)GUI.Gui.Instance.Windows["KeyboardWindow"].Find("Keyboard/UpperCaseBox")).Hide();
            ((ListBox)GUI.Gui.Instance.Windows["KeyboardWindow"].Find("Keyboard/SymbolsBox")).Hide();

            // Input always starts on the lower-case grid at row 0, column 0.
            currentcase = (ListBox)GUI.Gui.Instance.Windows["KeyboardWindow"].Find("Keyboard/LowerCaseBox");
            currentcase.SelectedIndex = 0;
            currentline = (ListBox)currentcase.SelectedItem;
            currentline.SelectedIndex = 0;
            currentcase.Show();

            Window display = GUI.Gui.Instance.Windows["Keyboard/DisplayWindow"];
            // The backdrop is 50 wider and 100 taller than the grid and sits 100 pixels above the
            // bottom, leaving 25 pixels beside and below the grid and 75 above it.
            display.Size = currentcase.Size + new Vector2(50, 100);
            display.Location = new Vector2((Global.RenderWindow.Width - display.Size.x) * 0.5f, Global.RenderWindow.Height - display.Size.y - 100.0f);

            tb = (TextBox)GUI.Gui.Instance.Windows["KeyboardWindow"].Find("Keyboard/Text");
            Button but = (Button)GUI.Gui.Instance.Windows["KeyboardWindow"].Find("Keyboard/TextBackground");
            but.Location = new Vector2(25, 25);
            // Text is cleared on every entry, so Text reads empty until keys are pressed again.
            tb.Text = "";

            base.Init();
        }

        public override void Exit()
        {
            // Only the keyboard window is hidden; grid selections stay as they are until the next
            // Init clears them.
            GUI.Gui.Instance.Windows["KeyboardWindow"].Hide();
            base.Exit();
        }

        /// <summary>
        /// Handles every key button by looking for substrings in its name, in priority order:
        /// Enter, Cancel, Back, Space, then a character taken from the name.
        /// </summary>
        public void AddLetter(object sender)
        {
            Button button = (Button)sender;
            // Enter and Cancel end input by storing the result and switching state, leaving the
            // text as typed.
            if (button.Name.Contains("Enter"))
            {
                result = KeyboardResult.OK;
                GameStateMachine.Instance.SetState(nextstatename);
                return;
            }
            else if (button.Name.Contains("Cancel"))
            {
                result = KeyboardResult.Cancel;
                GameStateMachine.Instance.SetState(nextstatename);
                return;
            }
            // Back is tested before Space because the backspace buttons' names contain both words,
            // and they must delete rather than insert a space.
            if (button.Name.Contains("Back"))
            {
                // Deleting from empty text does nothing.
                if (tb.Text.Length > 0)
                {
                    tb.Text = tb.Text.Substring(0, tb.Text.Length - 1);
                }
            }
            else
            {
                if (button.Name.Contains("Space"))
                {
                    tb.Text += " ";
                    return;
                }

                string letter;
                // A grid button's character sits one place after "Case" or "Symbols":
                // Keyboard/UpperCaseQButton gives "Q", and a symbols button named
                // Keyboard/Symbols%Button plus suffix gives "%".
                if (button.Name.Contains("Case"))
                {
                    letter = button.Name.Substring(button.Name.IndexOf("Case") + 4, 1);
                }
                else
                {
                    letter = button.Name.Substring(button.Name.IndexOf("Symbols") + 7, 1);
                }
                tb.Text += letter;
            }

        }

        public override void Update(float timesincelast)
        {
            // Keeps the menu windows hidden every frame while this state runs.
            GUI.Gui.Instance.Windows["MenuWindow"].Hide();
            GUI.Gui.Instance.Windows["Menu/DisplayWindow"].Hide();
            base.Update(timesincelast);

            // Refreshes the controls under the menu mapping, which every NewPressed and
            // NewReleased check below reads.
            InputHandler.Instance.Update("MenuContext");

            if (InputHandler.Instance.Controls.NewPressed("Up"))
            {
                // The row moves first, then the column is carried over to the new row.
                currentcase.PreviousElement();

                int previndex = currentline.SelectedIndex;
                int numelem = currentline.Children.Count;
                // Clearing the old row's selection keeps exactly one key highlighted.
                currentline.SelectedIndex = -1;
                currentline = (ListBox)currentcase.SelectedItem;
                if (numelem != currentline.Children.Count)
                {
                    // For rows of different lengths, the column keeps the same relative position:
                    // column 6 of a 10-key row becomes 6/10*5 = 3 in a 5-key row.
                    currentline.SelectedIndex = (int)((float)previndex / (float)numelem * (float)currentline.Children.Count);
                }
                else
                {
                    currentline.SelectedIndex = previndex;
                }

                // Each play gets a freshly generated channel name.
                Sound.SoundManager.Instance.PlaySound("menusound", "menusoundchannel" + Global.GetUniqueName());
            }
            if (InputHandler.Instance.Controls.NewPressed("Down"))
            {
                // Same as Up, but moving to the next row.
                currentcase.NextElement();

                int previndex = currentline.SelectedIndex;
                int numelem = currentline.Children.Count;
                currentline.SelectedIndex = -1;
                currentline = (ListBox)currentcase.SelectedItem;
                if (numelem != currentline.Children.Count)
                {
                    currentline.SelectedIndex = (int)((float)previndex / (float)numelem * (float)currentline.Children.Count);
                }
                else
                {
                    currentline.SelectedIndex = previndex;
                }

                Sound.SoundManager.Instance.PlaySound("menusound", "menusoundchannel" + Global.GetUniqueName());
            }
            if (InputHandler.Instance.Controls.NewPressed("Left"))
            {
                // Column moves stay within the current row.
                currentline.PreviousElement();
                Sound.SoundManager.Instance.PlaySound("menusound", "menusoundchannel" + Global.GetUniqueName());
            }
            if (InputHandler.Instance.Controls.NewPressed("Right"))
            {
                currentline.NextElement();
                Sound.SoundManager.Instance.PlaySound("menusound", "menusoundchannel" + Global.GetUniqueName());
            }

            // Holding Caps shows the upper-case grid at the same row and column, and releasing it
            // returns to lower case. Matching grid layouts keep the indices valid.
            if (InputHandler.Instance.Controls.NewPressed("Caps"))
            {
                currentcase.Hide();
                // Row and column are read before both selections on the outgoing grid are cleared
                // to -1.
                int row = currentcase.SelectedIndex;
                int column = currentline.SelectedIndex;
                currentline.SelectedIndex = -1;
                currentcase.SelectedIndex = -1;

                currentcase = (ListBox)GUI.Gui.Instance.Windows["KeyboardWindow"].Find("Keyboard/UpperCaseBox");
                currentcase.SelectedIndex = row;
                currentline = (ListBox)currentcase.SelectedItem;
                currentline.SelectedIndex = column;
                
                currentcase.Show();
            }
            if (InputHandler.Instance.Controls.NewReleased("Caps"))
            {
                currentcase.Hide();
                int row = currentcase.SelectedIndex;
                int column = currentline.SelectedIndex;
                currentline.SelectedIndex = -1;
                currentcase.SelectedIndex = -1;

                currentcase = (ListBox)GUI.Gui.Instance.Windows["KeyboardWindow"].Find("Keyboard/LowerCaseBox");
                currentcase.SelectedIndex = row;
                currentline = (ListBox)currentcase.SelectedItem;
                currentline.SelectedIndex = column;
                
                currentcase.Show();
            }
            // Symbols works like Caps. Releasing either key returns to lower case, even while the
            // other is still held.
            if (InputHandler.Instance.Controls.NewPressed("Symbols"))
            {
                currentcase.Hide();
                int row = currentcase.SelectedIndex;
                int column = currentline.SelectedIndex;
                currentline.SelectedIndex = -1;
                currentcase.SelectedIndex = -1;

                currentcase = (ListBox)GUI.Gui.Instance.Windows["KeyboardWindow"].Find("Keyboard/SymbolsBox");
                currentcase.SelectedIndex = row;
                currentline = (ListBox)currentcase.SelectedItem;
                currentline.SelectedIndex = column;
                currentcase.Show();
            }
            if (InputHandler.Instance.Controls.NewReleased("Symbols"))
            {
                currentcase.Hide();
                int row = currentcase.SelectedIndex;
                int column = currentline.SelectedIndex;
                currentline.SelectedIndex = -1;
                currentcase.SelectedIndex = -1;

                currentcase = (ListBox)GUI.Gui.Instance.Windows["KeyboardWindow"].Find("Keyboard/LowerCaseBox");
                currentcase.SelectedIndex = row;
                currentline = (ListBox)currentcase.SelectedItem;
                currentline.SelectedIndex = column;
                currentcase.Show();
            }


            // Select is forwarded to the Gui delegates with KeyCodes.L as the key value; release
            // is checked before press.
            if (InputHandler.Instance.Controls.NewReleased("Select"))
            {
                KeyEventArgs e = new KeyEventArgs(KeyCodes.L, ModifierKeys.None);
                GUI.Gui.Instance.SelectKeyUp(this, e);
            }
            if (InputHandler.Instance.Controls.NewPressed("Select"))
            {
                KeyEventArgs e = new KeyEventArgs(KeyCodes.L, ModifierKeys.None);
                GUI.Gui.Instance.SelectKeyDown(this, e);
            }

            // Backing out behaves like the Cancel button.
            if (InputHandler.Instance.Controls.NewPressed("MenuBack") || InputHandler.Instance.Controls.NewPressed("AltMenuBack"))
            {
                result = KeyboardResult.Cancel;
                GameStateMachine.Instance.SetState(nextstatename);
            }

            // The dedicated Space and Backspace controls edit the text directly, the same way the
            // on-screen buttons do.
            if (InputHandler.Instance.Controls.NewPressed("Space"))
            {
                tb.Text += " ";
            }
            if (InputHandler.Instance.Controls.NewPressed("Backspace") && tb.Text.Length > 0)
            {
                tb.Text = tb.Text.Substring(0, tb.Text.Length - 1);
            }
            // Start confirms, like the Enter button.
            if (InputHandler.Instance.Controls.NewPressed("Start"))
            {
                result = KeyboardResult.OK;
                GameStateMachine.Instance.SetState(nextstatename);
            }
        }
    }
}
