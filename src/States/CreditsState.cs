/*
 * Shows the credits screen. The first Init loads the credits GUI and places its Back button, and
 * every Init and Exit shows or hides the window and its cursor. Update turns menu-context input
 * into key and mouse events for the GUI, and the Back button switches to the menu state.
 */
using Axiom.Core;
using GameFramework.Input;
using GameFramework.Script;
using GameFramework.GUI;
using GameFramework.DungeonMasterMachine;
using Axiom.Math;
using Axiom.Input;

namespace GameFramework.States
{
    class CreditsState : GameState
    {
        private Camera m_camera;
        private float time = 0;

        public CreditsState(string name) : base(name) { }
        public override void Init()
        {
            if (!initialized)
            {
                ScriptManager.Instance.Parse("CreditsGui.xml");
                GameFramework.GUI.Button button = (GameFramework.GUI.Button)Gui.Instance.Windows["CreditsWindow"].Find("Credits/BackButton");
                // Places the button 25 pixels in from the bottom-right corner: in an 800×600
                // window a 100×30 button lands at (675, 545).
                button.Location = new Vector2(Global.RenderWindow.Width - button.Size.x - 25.0f, Global.RenderWindow.Height - button.Size.y - 25.0f);
                button.Actions = new Button.ButtonAction(this.CloseCredits);
            }
            Gui.Instance.Windows["CreditsWindow"].Show();
            Gui.Instance.Cursors["CreditsCursor"].Show();
            base.Init();
        }

        public override void Exit()
        {
            Gui.Instance.Windows["CreditsWindow"].Hide();
            Gui.Instance.Cursors["CreditsCursor"].Hide();
            base.Exit();
        }

        public void CloseCredits(object sender)
        {
            GameStateMachine.Instance.SetState("MenuState");
        }

        public override void Update(float timesincelast)
        {
            base.Update(timesincelast);
            InputHandler.Instance.Update("MenuContext");
            Vector4 mousePosition;
            mousePosition.x = Gui.Instance.Cursors["CreditsCursor"].Location.x;
            mousePosition.y = Gui.Instance.Cursors["CreditsCursor"].Location.y;
            // The z and w slots carry the relative mouse motion, which is passed to the event
            // alongside the cursor location.
            mousePosition.z = InputHandler.Instance.Controls.MouseRelX;
            mousePosition.w = InputHandler.Instance.Controls.MouseRelY;

            MouseEventArgs e = new MouseEventArgs(Axiom.Input.MouseButtons.Left, Axiom.Input.ModifierKeys.None, mousePosition.x, mousePosition.y, 0.0f, mousePosition.z, mousePosition.w, 0.0f);
            // The Select button reaches the GUI as a Return key event, whichever key it is bound
            // to.
            KeyEventArgs ke = new KeyEventArgs(Axiom.Input.KeyCodes.Return, Axiom.Input.ModifierKeys.None);
            if (InputHandler.Instance.Controls.NewPressed("Select"))
                Gui.Instance.SelectKeyDown(this, ke);
            if (InputHandler.Instance.Controls.NewReleased("Select"))
                Gui.Instance.SelectKeyUp(this, ke);

            if (InputHandler.Instance.Controls.NewPressed("MouseSelect"))
                Gui.Instance.MouseDown(this, e);
            if (InputHandler.Instance.Controls.NewReleased("MouseSelect"))
                Gui.Instance.MouseUp(this, e);
            // Sent every frame so the GUI can follow the cursor even without a click, until Back
            // has switched to the menu.
            if (!GameStateMachine.Instance.Locked)
                Gui.Instance.MouseMove(this, e);
            time += timesincelast;
            base.Update(timesincelast);
        }
    }
}
