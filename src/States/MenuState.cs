using System;
using Axiom.Input;
using Axiom.Math;
using GameFramework.GUI;
using GameFramework.Input;
using GameFramework.Objects.Agents;
using GameFramework.Objects.Weapons;
using GameFramework.Settings;
using GameFramework.Sound;

namespace GameFramework.States
{
    /// <summary>
    /// Main menu, the way into every screen. Its GUI comes from MenuGui.xml, parsed at start; the
    /// Resume button is shown only while a game is in progress.
    /// </summary>
    class MenuState : GameState
    {
        private ListBox menubox;
        private Button resumebutton;
        private Vector4 lastmousepos;

        public MenuState(string name) : base(name) { }

        public override void Init()
        {
            // The button actions are wired once only, so re-entering the menu does not add them
            // again.
            if (!initialized)
            {
                Window menuwindow = Gui.Instance.Windows["MenuWindow"];
                menubox = (ListBox)menuwindow.Find("Menu/MenuBox");
                ((Button)menuwindow.Find("Menu/NewGameButton")).Actions += new Button.ButtonAction(NewGame);
                ((Button)menuwindow.Find("Menu/MultiplayerButton")).Actions += new Button.ButtonAction(Multiplayer);
                ((Button)menuwindow.Find("Menu/LevelEditorButton")).Actions += new Button.ButtonAction(LevelEditor);
                ((Button)menuwindow.Find("Menu/OptionsButton")).Actions += new Button.ButtonAction(Options);
                ((Button)menuwindow.Find("Menu/CreditsButton")).Actions += new Button.ButtonAction(Credits);
                ((Button)menuwindow.Find("Menu/ExitButton")).Actions += new Button.ButtonAction(ExitGame);
                resumebutton = (Button)menuwindow.Find("Menu/ResumeButton");
                resumebutton.Actions += new Button.ButtonAction(Resume);
            }

            Gui.Instance.Windows["MenuWindow"].Show();
            Gui.Instance.Cursors["MouseCursor"].Show();
            ShowResume();
            base.Init();
        }

        public override void Exit()
        {
            Gui.Instance.Windows["MenuWindow"].Hide();
            Gui.Instance.Cursors["MouseCursor"].Hide();
            base.Exit();
        }

        /// <summary>
        /// Resume, the last button, stays hidden while no game is in progress; the selection is
        /// kept off it.
        /// </summary>
        private void ShowResume()
        {
            if (Global.CurrentGameState != Global.NewGameState.None)
            {
                resumebutton.Show();
            }
            else
            {
                if (menubox.SelectedItem == resumebutton)
                {
                    menubox.PreviousElement();
                }
                resumebutton.Hide();
            }
        }

        private void NewGame(object sender)
        {
            Global.NewGame = true;
            LoadingState loadingstate = (LoadingState)GameStateMachine.Instance.Find("LoadingState");
            loadingstate.AddLoadMethod(new System.Threading.ThreadStart(LoadFirstLevel));
            loadingstate.NextStateName = "PlayState";
            GameStateMachine.Instance.SetState("LoadingState");
        }

        /// <summary>
        /// A new game starts with a new player's stats and weapon. DungeonMaster keeps an existing
        /// player, which may be left from a finished game or be a multiplayer agent.
        /// </summary>
        private void LoadFirstLevel()
        {
            if (ObjectList.Instance.Players.Count > 0)
            {
                PlayerAgent player = ObjectList.Instance.Players[0];
                player.InMultiplayer = false;
                player.ResetStats();
                player.ClearWeapons();
                string name = Global.GetUniqueName();
                player.AddWeapon(new RockWeapon(name, player));
                player.EquipWeapon(name);
            }
            DungeonMaster.Instance.LoadLevel(1);
        }

        /// <summary>
        /// Returns to the game in progress without loading it again.
        /// </summary>
        private void Resume(object sender)
        {
            switch (Global.CurrentGameState)
            {
                case Global.NewGameState.PlayGame:
                    GameStateMachine.Instance.SetState("PlayState");
                    break;
                case Global.NewGameState.MultiplayerGame:
                    GameStateMachine.Instance.SetState("MultiplayerState");
                    break;
                case Global.NewGameState.LevelEditor:
                    GameStateMachine.Instance.SetState("LevelEditorState");
                    break;
            }
        }

        private void Multiplayer(object sender)
        {
            GameStateMachine.Instance.SetState("MultiplayerSetupState");
        }

        private void LevelEditor(object sender)
        {
            GameStateMachine.Instance.SetState("LevelEditorState");
        }

        private void Options(object sender)
        {
            GameStateMachine.Instance.SetState("OptionsState");
        }

        private void Credits(object sender)
        {
            GameStateMachine.Instance.SetState("CreditsState");
        }

        private void ExitGame(object sender)
        {
            GameStateMachine.Instance.SetState("ExitState");
        }

        private void PlayMenuSound()
        {
            if (AudioOptions.Instance.MenuSounds)
                SoundManager.Instance.PlaySound("menusound", "menusoundchannel" + Global.GetUniqueName());
        }

        public override void Update(float timesincelast)
        {
            base.Update(timesincelast);
            InputHandler.Instance.Update("MenuContext");

            Cursor cursor = Gui.Instance.Cursors["MouseCursor"];
            Vector4 mousepos = new Vector4(cursor.Location.x, cursor.Location.y,
                InputHandler.Instance.Controls.MouseRelX, InputHandler.Instance.Controls.MouseRelY);
            MouseEventArgs me = new MouseEventArgs(MouseButtons.Left, ModifierKeys.None, mousepos.x, mousepos.y, 0, mousepos.z, mousepos.w, 0);
            KeyEventArgs ke = new KeyEventArgs(KeyCodes.Return, ModifierKeys.None);

            // Up and Down step through the menu; the sound plays only when the selection moved.
            int index = menubox.SelectedIndex;
            if (InputHandler.Instance.Controls.NewPressed("Down"))
                menubox.NextElement();
            if (InputHandler.Instance.Controls.NewPressed("Up"))
                menubox.PreviousElement();

            if (InputHandler.Instance.Controls.NewPressed("Select"))
                Gui.Instance.SelectKeyDown(this, ke);
            if (InputHandler.Instance.Controls.NewReleased("Select"))
                Gui.Instance.SelectKeyUp(this, ke);
            if (InputHandler.Instance.Controls.NewPressed("MouseSelect"))
                Gui.Instance.MouseDown(this, me);
            if (InputHandler.Instance.Controls.NewReleased("MouseSelect"))
                Gui.Instance.MouseUp(this, me);
            // A button that switched to another state ends the menu's frame here.
            if (GameStateMachine.Instance.Locked)
                return;
            // As in the pause screen, a mouse move reaches the GUI only when the mouse moved, so
            // the keys keep the selection they gave.
            if (Gui.Instance.MouseMove != null && lastmousepos != mousepos)
                Gui.Instance.MouseMove(this, me);
            lastmousepos = mousepos;

            // Moving the selection shows the whole list again, so Resume is hidden afterwards.
            ShowResume();
            if (index != menubox.SelectedIndex)
                PlayMenuSound();
        }
    }
}
