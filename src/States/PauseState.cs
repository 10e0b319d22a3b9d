/*
 * Runs the pause screen as a game state. Init builds the pause window once: a title, a stats
 * panel, spacers and a quit button in a centred vertical list. Each Update shows the window and
 * cursor again, refreshes the first player's stats, and passes mouse and select input to the GUI.
 * It also switches state on the menu and enter-game controls. Exit hides the window and cursor, so
 * the next Update of this state shows them again.
 */
using Axiom.Core;
using Axiom.Graphics;
using GameFramework.GUI;
using GameFramework.Input;
using GameFramework.Objects.Agents;
using Axiom.Math;

namespace GameFramework.States
{
    class PauseState : GameState
    {
        private Camera m_camera;
        private Label _statslabel;
        private float time;
        /// <summary>
        /// Cursor position and relative motion from the previous Update, used to raise MouseMove
        /// only on a change; it starts as all zeros.
        /// </summary>
        private Vector4 _lastmousepos;

        public PauseState(string name)
            : base(name)
        {
        }

        /// <summary>
        /// The initialized flag stops the GUI from being rebuilt on later entries, while base.Init
        /// runs every time.
        /// </summary>
        public override void Init()
        {
            // Used to load the scene the first time
            if (!initialized)
            {
                Global.Mgr = Global.GameRoot.SceneManagers.GetSceneManager(SceneType.Generic);

                Window pause_window = new Window("PauseWindow");
                pause_window.Location = new Vector2(0, 0);
                pause_window.Size = new Vector2(Global.RenderWindow.Width, Global.RenderWindow.Height);
                pause_window.MaterialName = "wmc.background.transparent";
                Font title_text = Gui.Instance.Fonts["RedTitleText"];

                ListBox pause_list = new ListBox("PauseBox");
                pause_list.Fill = ListBox.Orientation.Vertical;
                pause_window.AddElement(pause_list);

                Button play_button = new Button("Pause/PauseButton");
                play_button.Size = new Vector2(250, 80);
                play_button.MaterialName = "wmc.button";
                play_button.PressMaterialName = "wmc.button";
                Label play_label = new Label("PauseLabel", "Paused", title_text);
                // Width is estimated at 32 per character, so "Paused" gets 192.
                play_label.Size = new Vector2(play_label.Text.Length * 32, title_text.CharacterHeight);
                play_label.Location = new Vector2(17, 8);
                play_button.AddElement(play_label);
                pause_list.AddElement(play_button);

                Label spacer_label = new Label("SpaceLabel", "", title_text);
                spacer_label.Size = new Vector2(0, title_text.CharacterHeight);
                pause_list.AddElement(spacer_label);

                Font subtitle_text = Gui.Instance.Fonts["SmallTitleText"];

                play_button = new Button("Pause/StatsButton");
                play_button.Size = new Vector2(250, 40);
                play_button.MaterialName = "wmc.button";
                play_button.PressMaterialName = "wmc.button";
                // The stats label starts with placeholder text, so its width comes from 6
                // characters at 18 each (108); Update later replaces the text with six lines of
                // stats.
                _statslabel = new Label("StatsLabel", "Paused", subtitle_text);
                _statslabel.Size = new Vector2(_statslabel.Text.Length * 18, subtitle_text.CharacterHeight);
                _statslabel.Location = new Vector2(22, 8);
                play_button.AddElement(_statslabel);
                pause_list.AddElement(play_button);

                spacer_label = new Label("SpaceLabel2", "", subtitle_text);
                spacer_label.Size = new Vector2(0, subtitle_text.CharacterHeight * 6 + 40);
                pause_list.AddElement(spacer_label);

                Button quit_button = new Button("Pause/QuitButton");
                quit_button.Size = new Vector2(250, 40);
                quit_button.Location = _statslabel.Location + new Vector2(0, _statslabel.Size.y + 250);
                quit_button.MaterialName = "wmc.button";
                quit_button.PressMaterialName = "wmc.button.focus";
                // Quit starts as the selected button, and it is the only button here with an
                // action attached.
                quit_button.Selected = true;
                quit_button.Actions += QuitToMainMenu;
                Font quit_font = Gui.Instance.Fonts["LabelText"];
                Label q_label = new Label("Pause/QuitLabel", "Quit", quit_font);
                q_label.Size = new Vector2(72, 32);
                q_label.Location = new Vector2(89, 4);
                quit_button.AddElement(q_label);
                pause_list.AddElement(quit_button);

                // Centres the list using its Size after all elements are added; for example, a
                // 250-wide list in an 800-wide window sits at x 275.
                pause_list.Location = new Vector2((Global.RenderWindow.Width - pause_list.Size.x) * 0.5f,
                    (Global.RenderWindow.Height - pause_list.Size.y) * 0.5f);
            }

            base.Init();
        }

        private void QuitToMainMenu(object sender)
        {
            GameStateMachine.Instance.SetState("MenuState");
        }

        public override void Exit()
        {
            Gui.Instance.Windows["PauseWindow"].Hide();
            Gui.Instance.Cursors["MouseCursor"].Hide();

            base.Exit();
        }

        public override void Update(float timesincelast)
        {
            // Shown on every frame, because Exit hides them.
            Gui.Instance.Windows["PauseWindow"].Show();
            Gui.Instance.Cursors["MouseCursor"].Show();
            // Stats come from the first player only; with no players the label keeps its previous
            // text.
            PlayerAgent p = null;
            if (ObjectList.Instance.Players.Count > 0)
            {
                p = ObjectList.Instance.Players[0];
            }
            if (p != null)
            {
                _statslabel.Text = "";
                _statslabel.Text += "Level: " + p.Level.ToString() + "\n";
                _statslabel.Text += "Experience: " + p.Experience.ToString() + "\n";
                _statslabel.Text += "Next Level: " + p.ExperienceNextLevel.ToString() + "\n";
                _statslabel.Text += "Max Health: " + p.HPMax.ToString() + "\n";
                _statslabel.Text += "Strength: " + p.Strength.ToString() + "\n";
                _statslabel.Text += "Intelligence: " + p.Intelligence.ToString() + "\n";
            }

            InputHandler.Instance.Update("MenuContext");
            // x and y carry the cursor location and z and w the relative mouse motion, packed into
            // one vector so a single comparison with the last frame catches any change.
            Vector4 mousepos;
            Cursor c = Gui.Instance.Cursors["MouseCursor"];
            mousepos.x = c.Location.x;
            mousepos.y = c.Location.y;
            mousepos.z = InputHandler.Instance.Controls.MouseRelX;
            mousepos.w = InputHandler.Instance.Controls.MouseRelY;
            Axiom.Input.MouseEventArgs e = new Axiom.Input.MouseEventArgs(Axiom.Input.MouseButtons.Left,
                Axiom.Input.ModifierKeys.None, mousepos.x, mousepos.y, 0, mousepos.z, mousepos.w, 0);

            if (Gui.Instance.MouseMove != null && _lastmousepos != mousepos)
            {
                Gui.Instance.MouseMove(this, e);
            }

            // Both checks run on every frame, so if both controls are newly pressed, SetState is
            // called twice and MenuState is requested last.
            if (InputHandler.Instance.Controls.NewPressed("Menu") == true)
            {
                GameStateMachine.Instance.SetState("PlayState");
            }
            if (InputHandler.Instance.Controls.NewPressed("EnterGame") == true)
            {
                GameStateMachine.Instance.SetState("MenuState");
            }
            if (InputHandler.Instance.Controls.NewReleased("Select") == true)
            {
                // A released Select reaches the GUI as a Space key-up.
                Gui.Instance.SelectKeyUp(this, new Axiom.Input.KeyEventArgs(Axiom.Input.KeyCodes.Space,
                    Axiom.Input.ModifierKeys.None));
            }
            if (InputHandler.Instance.Controls.NewReleased("MouseSelect") == true)
            {
                Gui.Instance.MouseUp(this, e);
            }
            time += timesincelast;
            // Stored last, so the next frame compares against this frame's values.
            _lastmousepos = mousepos;
            base.Update(timesincelast);
        }
    }
}
