/*
 * Runs the screen where up to four local players join a split-screen game. On entry it splits the
 * window into four quarter viewports, creating cameras PlayerCam1 to PlayerCam3 if they are
 * missing. It marks player 0 as joined and the others as not joined, and hooks the window's
 * before-viewport-update event. That handler runs once per viewport: it reads the player index
 * from the camera name, shows only that player's setup window and processes that player's input.
 * Players step forward with Select and back with Menu or MenuBack. When the start condition holds,
 * StartGame queues the terrain load, records the player count and teams, and switches to the
 * loading state. Exit hides the windows and shrinks the extra viewports away.
 */
using System;
using GameFramework.Input;
using GameFramework.GUI;
using GameFramework.Script;
using GameFramework.Sound;
using GameFramework.Settings;
using Axiom.Core;
using Axiom.Graphics;

namespace GameFramework.States
{
    internal class MultiplayerPlayerSetupState : GameState
    {

        /// <summary>
        /// Per-player progress: HasNotJoined, then Joined (editing setup), then WaitingForStart
        /// (ready).
        /// </summary>
        private enum PlayerState
        {
            HasNotJoined,
            Joined,
            WaitingForStart,
        }



        /// <summary>
        /// One entry per local player slot, indexed like the viewports and the GUI window suffixes
        /// 0 to 3.
        /// </summary>
        private PlayerState[] PlayerStates = new PlayerState[4];



        public MultiplayerPlayerSetupState(string name)
            : base(name)
        {

        }

        public override void Init()
        {
            // The GUI script is parsed and its events hooked only on the first entry. The
            // viewports, handler and player states are reset on every entry.
            if (!initialized)
            {
                base.Init();
                ScriptManager.Instance.Parse("MultiplayerPlayerSetupGui.xml");
                InitGuiEvents();
            }

            // The handler drives all per-player GUI and input, so it is attached here and removed
            // in Exit. Delegates for the same method and instance compare equal, so the new
            // delegate in Exit removes this one.
            Global.RenderWindow.BeforeViewportUpdate += new ViewportUpdateEventHandler(RenderWindow_BeforeViewportUpdate);

            OpenViewports();
            InitPlayerStates();
            base.Init();
        }

        public override void Exit()
        {
            HideOptions();

            Global.RenderWindow.BeforeViewportUpdate -= new ViewportUpdateEventHandler(RenderWindow_BeforeViewportUpdate);

            CloseViewports();
            base.Exit();
        }

        private void MenuSound(object sender)
        {
            if (AudioOptions.Instance.MenuSounds)
            {
                // A fresh unique channel name is used for every play of the sound.
                SoundManager.Instance.PlaySound("menusound", "menusoundchannel" + Global.GetUniqueName());
            }
        }

        private void InitGuiEvents()
        {
            for (int i = 0; i < 4; i++)
            {
                // Hooks the menu sound to each list box in a player's setup container, and to the
                // combo boxes inside that list box's buttons.
                foreach (Element element in Gui.Instance.Windows["Multiplayer/PlayerSetupContainer" + i].Children)
                {
                    if (element is ListBox)
                    {
                        ListBox listbox = (ListBox)element;

                        listbox.SelectedIndexChanged += new ListBox.SelectedIndexChangedEvent(MenuSound);

                        foreach (Element e in element.Children)
                        {
                            if (e is Button)
                            {
                                foreach (Element e2 in e.Children)
                                {
                                    if (e2 is ComboBox)
                                    {
                                        ComboBox combobox = (ComboBox)e2;

                                        combobox.SelectedIndexChanged += new ComboBox.SelectedIndexChangedEvent(MenuSound);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private void HideOptions()
        {
            Gui.Instance.Windows["MultiplayerPlayerSetupWindow0"].Hide();
            Gui.Instance.Windows["MultiplayerPlayerSetupWindow1"].Hide();
            Gui.Instance.Windows["MultiplayerPlayerSetupWindow2"].Hide();
            Gui.Instance.Windows["MultiplayerPlayerSetupWindow3"].Hide();
        }

        private void ShowOptions(int index)
        {
            SetupPlayerWindow(index);
        }

        private Axiom.Core.Camera GetPlayerCamera(int index)
        {
            try
            {
                // Reuses PlayerCamN if the scene manager already has it. If GetCamera throws, a
                // new camera is made with the same placement as PlayerCam0 in Program.
                return Global.Mgr.GetCamera("PlayerCam" + index);
            }
            catch
            {
                Camera r = Global.Mgr.CreateCamera("PlayerCam" + index);
                r.Position = new Axiom.Math.Vector3(0, 0, 500);
                r.LookAt(new Axiom.Math.Vector3(0, 0, -300));
                r.Near = 5;

                return r;
            }
        }

        private void OpenViewports()
        {
            // With fewer than four viewports, viewport 0 shrinks to the top-left quarter and the
            // others are reused or added with a z-order equal to their index. The layout is 0
            // top-left, 1 top-right, 2 bottom-left and 3 bottom-right.
            if (Global.RenderWindow.NumViewports < 4)
            {
                Viewport vp = Global.RenderWindow.GetViewport(0);
                vp.IsUpdated = true;
                vp.SetDimensions(0, 0, 0.5f, 0.5f);

                if (Global.RenderWindow.NumViewports < 2)
                {
                    vp = Global.RenderWindow.AddViewport(GetPlayerCamera(1), 0.5f, 0, 0.5f, 0.5f, 1);
                }
                else
                {
                    vp = Global.RenderWindow.GetViewport(1);
                    vp.IsUpdated = true;
                    vp.SetDimensions(0.5f, 0, 0.5f, 0.5f);
                }

                if (Global.RenderWindow.NumViewports < 3)
                {
                    vp = Global.RenderWindow.AddViewport(GetPlayerCamera(2), 0, 0.5f, 0.5f, 0.5f, 2);
                }
                else
                {
                    vp = Global.RenderWindow.GetViewport(2);
                    vp.IsUpdated = true;
                    vp.SetDimensions(0, 0.5f, 0.5f, 0.5f);
                }

                if (Global.RenderWindow.NumViewports < 4)
                {
                    vp = Global.RenderWindow.AddViewport(GetPlayerCamera(3), 0.5f, 0.5f, 0.5f, 0.5f, 3);
                }
            }
            else
            {
                // With four or more viewports, each one is re-enabled and placed by index; every
                // index above 2 goes to the bottom-right quarter.
                for (int i = 0; i < Global.RenderWindow.NumViewports; i++)
                {
                    Viewport vp = Global.RenderWindow.GetViewport(i);
                    vp.IsUpdated = true;
                    vp.OverlaysEnabled = true;

                    if (i == 0)
                    {
                        vp.SetDimensions(0, 0, 0.5f, 0.5f);
                    }
                    else if (i == 1)
                    {
                        vp.SetDimensions(0.5f, 0, 0.5f, 0.5f);
                    }
                    else if (i == 2)
                    {
                        vp.SetDimensions(0, 0.5f, 0.5f, 0.5f);
                    }
                    else
                    {
                        vp.SetDimensions(0.5f, 0.5f, 0.5f, 0.5f);
                    }
                }
            }
        }

        /// <summary>
        /// Viewport 0 returns to full screen. The others are kept but stop updating and are
        /// squeezed to zero size at the bottom-right corner, so OpenViewports can reuse them.
        /// </summary>
        private void CloseViewports()
        {
            Viewport vp = Global.RenderWindow.GetViewport(0);
            vp.SetDimensions(0, 0, 1, 1);

            for (int i = 1; i < Global.RenderWindow.NumViewports; i++)
            {
                vp = Global.RenderWindow.GetViewport(i);
                vp.IsUpdated = false;
                vp.SetDimensions(0.99f, 0.99f, 0, 0);
                vp.OverlaysEnabled = false;
            }
        }

        private void InitPlayerStates()
        {
            // Player 0 always starts joined and the other slots start out of the game.
            PlayerStates[0] = PlayerState.Joined;
            SetupPlayerWindow(0);

            for (int i = 1; i < PlayerStates.Length; i++)
            {
                PlayerStates[i] = PlayerState.HasNotJoined;
                SetupPlayerWindow(i);
            }
        }

        private void SetupPlayerWindow(int index)
        {
            Gui.Instance.Windows["MultiplayerPlayerSetupWindow" + index].Show();

            // A player who has not joined sees only the not-joined panel, and a joined player sees
            // the setup container. A waiting player sees only the waiting panel, because the
            // container shown just before is hidden again.
            if (PlayerStates[index] == PlayerState.HasNotJoined)
            {
                Gui.Instance.Windows["Multiplayer/PlayerSetupContainer" + index].Hide();
                Gui.Instance.Windows["Multiplayer/PlayerNotJoined" + index].Show();
                Gui.Instance.Windows["Multiplayer/PlayerWaitingForStart" + index].Hide();
            }
            else
            {
                Gui.Instance.Windows["Multiplayer/PlayerSetupContainer" + index].Show();
                Gui.Instance.Windows["Multiplayer/PlayerNotJoined" + index].Hide();

                if (PlayerStates[index] == PlayerState.WaitingForStart)
                {
                    Gui.Instance.Windows["Multiplayer/PlayerWaitingForStart" + index].Show();
                    Gui.Instance.Windows["Multiplayer/PlayerSetupContainer" + index].Hide();
                }
                else
                {
                    Gui.Instance.Windows["Multiplayer/PlayerWaitingForStart" + index].Hide();
                }
            }
        }

        private void StartGame(int numplayers)
        {
            LoadingState loadingstate = (LoadingState)GameStateMachine.Instance.Find("LoadingState");
            MultiplayerState multplaystate = (MultiplayerState)GameStateMachine.Instance.Find("MultiplayerState");

            multplaystate.NumPlayers = numplayers;
            // The multiplayer terrain load is handed to the loading state as a ThreadStart, and
            // the loading state then moves on to MultiplayerState.
            loadingstate.AddLoadMethod(new System.Threading.ThreadStart(multplaystate.LoadTerrain));

            loadingstate.NextStateName = "MultiplayerState";

            // NewGame stays true unless the current game is already a multiplayer game.
            Global.NewGame = (Global.CurrentGameState != Global.NewGameState.MultiplayerGame);

            GameStateMachine.Instance.SetState("LoadingState");

            // Each player's team is the combo box index in their selected setup row. If a row has
            // no combo box, the value found for the previous player is carried over; the first
            // player's is then team 0.
            int[] teams = new int[4];
            ListBox listbox = null;
            ComboBox combobox = null;

            for (int i = 0; i < 4; i++)
            {
                // Each player's list box is found by index suffix inside their setup container,
                // and the first selected button is taken as the chosen row.
                listbox = (ListBox)Gui.Instance.Windows["Multiplayer/PlayerSetupContainer" + i].Find("Multiplayer/PlayerSetupBox" + i);

                foreach (Element e in listbox.Children)
                {
                    if (e is Button && e.Selected)
                    {
                        foreach (Element e2 in e.Children)
                        {
                            if (e2 is ComboBox)
                            {
                                combobox = (ComboBox)e2;
                                break;
                            }
                        }
                        break;
                    }
                }

                teams[i] = combobox == null ? 0 : combobox.SelectedIndex;
            }

            multplaystate.PlayerTeams = teams;

        }

        private void UpdateControls(int index)
        {
            //Joining the game
            if (InputHandler.Instance.ControlsArray[index].NewPressed("Select"))
            {
                if (PlayerStates[index] == PlayerState.HasNotJoined)
                {
                    PlayerStates[index] = PlayerState.Joined;
                }
                else if (PlayerStates[index] == PlayerState.Joined)
                {
                    PlayerStates[index] = PlayerState.WaitingForStart;
                }
                else    //We are waiting for the game to start
                {
                    int notjoined = 0;
                    int players = 0;

                    foreach (PlayerState plrstate in PlayerStates)
                    {
                        if (plrstate == PlayerState.HasNotJoined)
                        {
                            notjoined++;
                        }
                        else if (plrstate == PlayerState.WaitingForStart)
                        {
                            players++;
                        }
                    }

                    // Starts only when no slot is still Joined. For example, waiting, waiting, not
                    // joined, not joined gives players 2 and notjoined 2, a sum of 4. Any Joined
                    // slot makes the sum fall short.
                    if (players >= 1 && notjoined + players == 4)
                    {
                        StartGame(players);
                    }
                    
                }
            }

            //Quiting the game
            if (InputHandler.Instance.ControlsArray[index].NewPressed("Menu") ||
                InputHandler.Instance.ControlsArray[index].NewPressed("MenuBack"))
            {
                // Menu or MenuBack steps back one stage; a player who has not joined is left as
                // is.
                if (PlayerStates[index] == PlayerState.Joined)
                {
                    PlayerStates[index] = PlayerState.HasNotJoined;
                }
                else if (PlayerStates[index] == PlayerState.WaitingForStart)
                {
                    PlayerStates[index] = PlayerState.Joined;
                }
            }

            //Adjusting their selection in the wait menu
            if (PlayerStates[index] == PlayerState.Joined)
            {
                ListBox listbox = null;
                ComboBox combobox = null;

                //Find selected item in list box
                listbox = (ListBox)Gui.Instance.Windows["Multiplayer/PlayerSetupContainer" + index].Find("Multiplayer/PlayerSetupBox" + index);
                foreach (Element e in listbox.Children)
                {
                    if (e is Button && e.Selected)
                    {
                        //find combobox in button
                        foreach (Element e2 in e.Children)
                        {
                            if (e2 is ComboBox)
                            {
                                combobox = (ComboBox)e2;
                                break;
                            }
                        }
                        break;
                    }
                }

                if (listbox != null)
                {
                    if (InputHandler.Instance.ControlsArray[index].NewPressed("Up"))
                    {
                        listbox.PreviousElement();
                    }
                    if (InputHandler.Instance.ControlsArray[index].NewPressed("Down"))
                    {
                        listbox.NextElement();
                    }
                }

                if (combobox != null)
                {
                    if (InputHandler.Instance.ControlsArray[index].NewPressed("Left"))
                    {
                        combobox.PreviousElement();
                    }
                    if (InputHandler.Instance.ControlsArray[index].NewPressed("Right"))
                    {
                        combobox.NextElement();
                    }
                }


            }
        }

        void RenderWindow_BeforeViewportUpdate(object sender, ViewportUpdateEventArgs e)
        {
            Viewport vp = e.Viewport;
            // The player index is the last character of the camera name, so PlayerCam2 gives 2;
            // the scheme works only for single-digit indices.
            int playerindex = int.Parse(vp.Camera.Name.Substring(vp.Camera.Name.Length - 1, 1));

            // Hiding all four windows and then showing this player's window means only that
            // player's window is shown while each viewport updates. The same player's input is
            // handled once per viewport update.
            HideOptions();
            ShowOptions(playerindex);
            UpdateControls(playerindex);
        }

        public override void Update(float timesincelast)
        {
            base.Update(timesincelast);

            // Input is read in the menu context every frame.
            InputHandler.Instance.Update("MenuContext");

            // Leaving for the main menu takes a Menu press on the default controls while player 0
            // is not joined; player 0 starts joined, so they must first back out.
            if ((InputHandler.Instance.Controls.NewPressed("Menu") && PlayerStates[0] == PlayerState.HasNotJoined))
            {
                GameStateMachine.Instance.SetState("MenuState");
            }
        }
    }
}
