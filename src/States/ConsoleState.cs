/*
 * Runs the in-game script console as a game state. On its first Init it evaluates two Python
 * scripts and hooks every Button in the "ConsoleBox" list to SelectString. Each Init then shows
 * the console window. Each frame, Update polls input. "ConsoleButton" leaves for NextStateName.
 * "Select" on the list's last child runs the input text as a script command and scrolls the
 * results into the list. Other keys are forwarded to the Gui. "ShowKeyboard" hands over to
 * KeyboardState with tokeyboard set, so Exit leaves the window shown and the next Init reads the
 * typed text back.
 */
using System;
using System.Collections.Generic;
using GameFramework.Script;
using Axiom.Core;
using GameFramework.Input;
using GameFramework.GUI;
using Axiom.Input;

namespace GameFramework.States
{
    class ConsoleState : GameState
    {
        /// <summary>
        /// Text key codes held last frame; a key is sent only on the frame it first appears.
        /// </summary>
        List<KeyCodes> PastKeys;
        /// <summary>
        /// State entered when "ConsoleButton" is pressed; set through NextStateName before this
        /// state runs.
        /// </summary>
        string nextstatename;
        /// <summary>
        /// True while KeyboardState is open on the console's behalf.
        /// </summary>
        bool tokeyboard;

        public ConsoleState(string name)
            : base(name)
        {

        }

        public override void Init()
        {
            // Scripts and click handlers are set up once; re-adding SelectString on each entry
            // would run it several times per click.
            if (!initialized)
            {
                PastKeys = new List<KeyCodes>();
                ScriptManager.Instance.Evaluate("DefaultConsoleCommands.py");
                ScriptManager.Instance.Evaluate("Terrain.py");
                ListBox list_box = ((ListBox)Gui.Instance.Windows["ConsoleWindow"].Find("ConsoleBox"));
                foreach (Element curElement in list_box.Children)
                {
                    if (curElement is Button)
                    {
                        Button button = (Button)curElement;
                        button.Actions += new Button.ButtonAction(SelectString);
                    }
                }
            }
            // Returning from the keyboard state: its text replaces the input only when Result is
            // OK.
            if (tokeyboard)
            {
                tokeyboard = false;
                KeyboardState keyboard = (KeyboardState)GameStateMachine.Instance.Find("KeyboardState");
                if (keyboard.Result == KeyboardState.KeyboardResult.OK)
                {
                    ClearString();
                    SetString(keyboard.Text);
                }
                
            }
            Gui.Instance.Windows["ConsoleWindow"].Show();
            base.Init();
        }

        public override void Exit()
        {
            if (!tokeyboard)
            {
                Gui.Instance.Windows["ConsoleWindow"].Hide();
            }
            base.Exit();
        }

        /// <summary>
        /// Scrolls the list up by one: each child i takes the text of child i+1, read from a
        /// Button's first child or from the child's own Text. E.g. with 4 children, children 0 to 2
        /// take the texts of 1 to 3. The input box is then set to s.
        /// </summary>
        private void AddString(string s)
        {
            ListBox list_box = ((ListBox)Gui.Instance.Windows["ConsoleWindow"].Find("ConsoleBox"));
            for (int i = 0; i < list_box.Children.Count - 1; ++i)
            {
                if (list_box.Children[i + 1] is Button)
                {
                    list_box.Children[i].Children[0].Text = list_box.Children[i + 1].Children[0].Text;
                }
                else
                {
                    list_box.Children[i].Children[0].Text = list_box.Children[i + 1].Text;
                }
            }

            TextBox text_box = ((TextBox)Gui.Instance.Windows["ConsoleWindow"].Find("Console/Input"));
            text_box.Text = s;
        }
        
        private void SetString(string s)
        {
            TextBox text_box = ((TextBox)Gui.Instance.Windows["ConsoleWindow"].Find("Console/Input"));
            // Adds the ">> " prompt that Update strips before evaluating.
            text_box.Text = ">> " + s;
        }

        private void SelectString(object sender)
        {
            TextBox text_box = ((TextBox)Gui.Instance.Windows["ConsoleWindow"].Find("Console/Input"));
            Button b = (Button)sender;
            text_box.Text = ">> " + b.Children[0].Text;
            ListBox list_box = ((ListBox)Gui.Instance.Windows["ConsoleWindow"].Find("ConsoleBox"));
            // Selecting the last child lets the next "Select" run the copied line as a command.
            list_box.SelectedIndex = list_box.Children.Count - 1;
        }

        private void ClearString()
        {
            TextBox text_box = ((TextBox)Gui.Instance.Windows["ConsoleWindow"].Find("Console/Input"));
            text_box.Text = ">> ";
        }

        public override void Update(float timesincelast)
        {
            base.Update(timesincelast);
            GameFramework.GUI.Label fpslabel = ((GameFramework.GUI.Label)Gui.Instance.Windows["FPSWindow"].Find("FPSLabel"));
            fpslabel.Text = ((int)Root.Instance.CurrentFPS).ToString();
            ListBox list_box = ((ListBox)Gui.Instance.Windows["ConsoleWindow"].Find("ConsoleBox"));
            // Reads input in the text, menu and console contexts for this frame.
            InputHandler.Instance.Update("TextContext", "MenuContext", "ConsoleContext");

            if (InputHandler.Instance.Controls.NewPressed("ConsoleButton"))
            {
                GameStateMachine.Instance.SetState(nextstatename);
                // The console has been left: its hidden text box takes no more key presses.
                return;
            }
            if (InputHandler.Instance.Controls.NewPressed("Select") && list_box.SelectedIndex == list_box.Children.Count - 1)
            {
                TextBox curCommand = ((TextBox)Gui.Instance.Windows["ConsoleWindow"].Find("Console/Input"));
                // Text longer than the 3-character prompt has a command, e.g. ">> ls" becomes
                // "ls". A bare ">> " runs nothing.
                if (curCommand.Text.Length > 3)
                {
                    curCommand.Text = curCommand.Text.Substring(3);
                    List<string> results = ScriptManager.Instance.Evaluate(curCommand.Text);
                    foreach (string result in results)
                    {
                        // Each result line is indented three spaces, and a new ">> " line follows
                        // them.
                        AddString("   " + result);
                    }
                    AddString(">> ");
                }
            }
            else if (InputHandler.Instance.Controls.NewPressed("Select"))
            {
                KeyEventArgs kb = new KeyEventArgs(KeyCodes.Return, ModifierKeys.None);
                Gui.Instance.SelectKeyDown(this, kb);
            }
            else if (InputHandler.Instance.Controls.NewReleased("Select"))
            {
                KeyEventArgs kb = new KeyEventArgs(KeyCodes.Return, ModifierKeys.None);
                Gui.Instance.SelectKeyUp(this, kb);
            }

            bool shift = false;

            // Shift applies only to codes listed after RightShift in this frame's list.
            foreach (KeyCodes curentry in InputHandler.Instance.Controls.CurrentTextCodes)
            {
                if (curentry == KeyCodes.RightShift)
                {
                    shift = true;
                }
                else if (PastKeys.IndexOf(curentry) < 0 && curentry != KeyCodes.Capital)
                {
                    KeyEventArgs kb;
                    if (shift)
                    {
                        kb = new KeyEventArgs(curentry, ModifierKeys.Shift);
                    }
                    else
                    {
                        kb = new KeyEventArgs(curentry, ModifierKeys.None);
                    }
                    Gui.Instance.KeyPress(this, kb);
                }

            }
            // Keeps this frame's codes for the next frame's comparison.
            PastKeys.Clear();
            PastKeys.InsertRange(0, InputHandler.Instance.Controls.CurrentTextCodes);

            if (InputHandler.Instance.Controls.NewPressed("Backspace"))
            {
                KeyEventArgs kb = new KeyEventArgs(KeyCodes.Back, ModifierKeys.None);
                Gui.Instance.KeyPress(this, kb);
                TextBox curCommand = ((TextBox)Gui.Instance.Windows["ConsoleWindow"].Find("Console/Input"));
                // Stops Backspace from eating the prompt: ">> " becomes ">>" and is reset to ">>
                // ".
                if (curCommand.Text.Length < 3)
                {
                    curCommand.Text = ">> ";
                }
            }

            if (InputHandler.Instance.Controls.NewPressed("Tab"))
            {
                KeyEventArgs kb = new KeyEventArgs(KeyCodes.Tab, ModifierKeys.None);
                if (Gui.Instance.KeyPress != null)
                    Gui.Instance.KeyPress(this, kb);
            }     
            if (InputHandler.Instance.Controls.NewPressed("Up"))
            {
                // With nothing selected, Up goes to the child just before the last.
                if (list_box.SelectedIndex < 0)
                {
                    list_box.SelectedIndex = list_box.Children.Count - 2;
                }
                else
                {
                    list_box.PreviousElement();
                }
            }
            if (InputHandler.Instance.Controls.NewPressed("Down"))
            {
                list_box.NextElement();
            }
            if (InputHandler.Instance.Controls.NewPressed("ShowKeyboard"))
            {
                // Sets tokeyboard first, so Exit keeps the window shown; KeyboardState is told to
                // return here.
                tokeyboard = true;
                ((KeyboardState)GameStateMachine.Instance.Find("KeyboardState")).NextStateName = "ConsoleState";
                GameStateMachine.Instance.SetState("KeyboardState");
            }
        }
        public string NextStateName
        {
            get { return nextstatename; }
            set { nextstatename = value; }
        }
    }
}
