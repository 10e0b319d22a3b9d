/*
 * Runs the multiplayer setup screen as a game state. The first Init loads the GUI script, hooks a
 * menu sound to the option list and a screenshot swap to the map box, and centres the screenshot
 * above the option list; every Init then refills the map list and shows the window and cursor.
 * Update polls input each frame, forwarding mouse events to the GUI, moving through the list with
 * Up and Down, and cycling the combo box in the selected row with Left and Right. Exit hides the
 * screen and writes the chosen map, rounds, kills and game type into the MultiplayerState.
 */
using System;
using System.Collections.Generic;
using GameFramework.GUI;
using GameFramework.Input;
using Axiom.Math;
using GameFramework.Physics;
using GameFramework.Sound;
using GameFramework.Settings;
using GameFramework.Script;
using GameFramework.DungeonMasterMachine;


namespace GameFramework.States
{
    class MultiplayerSetupState : GameState
    {
        GameFramework.GUI.ListBox CurrentLB;
        GameFramework.GUI.ComboBox CurrentCB;

        Vector4 LastMousePos;

        public MultiplayerSetupState(string name)
            : base(name)
        {
        }

        /// <summary>
        /// The first call parses the GUI script and wires events. Every entry fills the map list,
        /// refreshes the screenshot and shows the window.
        /// </summary>
        public override void  Init()
        {
 	        if (!initialized)
	        {
		        base.Init();

		        ScriptManager.Instance.Parse("MultiplayerSetupGui.xml");
                CurrentLB = (GameFramework.GUI.ListBox)Gui.Instance.Windows["MultiplayerSetupWindow"].Find("Multiplayer/SetupBox");
                CurrentLB.SelectedIndexChanged += MenuSounds;


                Window optionlist = Gui.Instance.Windows["Multiplayer/SetupContainer"];

                // The container is the list box plus 50 in each dimension, leaving a margin around
                // it.
                optionlist.Size = CurrentLB.Size + new Vector2(50, 50);

                Window screenshotcontainer = Gui.Instance.Windows["Multiplayer/LevelScreenshotContainer"];

                {
                    // Both panels are centred as one stack with a 20 gap: in a 1024x768 window
                    // with a 400x300 screenshot and a 300x200 option list, the total is 520, the
                    // screenshot goes to (312, 124) and the list to (362, 444).
                    float totalheight = screenshotcontainer.Size.y + optionlist.Size.y + 20;

                    screenshotcontainer.Location = new Vector2((Global.RenderWindow.Width - screenshotcontainer.Size.x) * .5f, (Global.RenderWindow.Height - totalheight) * .5f);
                    optionlist.Location = new Vector2((Global.RenderWindow.Width - optionlist.Size.x) * .5f, screenshotcontainer.Location.y + 20 + screenshotcontainer.Size.y);


                    Gui.Instance.Windows["Multiplayer/LevelScreenshotWindow"].Location = new Vector2(25, 25);

                    GameFramework.GUI.ComboBox mapBox = (GameFramework.GUI.ComboBox)optionlist.Find("Multiplayer/MapSelectBox");
                    mapBox.SelectedIndexChanged += ChangeLevelScreenshot;
                }
            }

            Window container = Gui.Instance.Windows["Multiplayer/SetupContainer"];
            // Every entry lists every level with a name, so a level the level editor has saved
            // since is offered too. The first entry selects the first map, which needs a level.
            GameFramework.GUI.ComboBox mapSelect = (GameFramework.GUI.ComboBox)container.Find("Multiplayer/MapSelectBox");
            mapSelect.Items.Clear();
            foreach (KeyValuePair<string, LevelInfoItem> pair in LevelInfo.Instance.ItemNames)
            {
                mapSelect.Items.Add(pair.Value.LevelName);
            }
            // Keeps the previous choice on re-entry and picks the first map when nothing is
            // selected yet (-1).
            mapSelect.SelectedIndex = Math.Max(mapSelect.SelectedIndex, 0);
            this.ChangeLevelScreenshot(Gui.Instance.Windows["Multiplayer/SetupContainer"].Find("Multiplayer/MapSelectBox"));

            Gui.Instance.Windows["MultiplayerSetupWindow"].Show();

	        Gui.Instance.Cursors["MultiplayerCursor"].Show();
            base.Init();
        }

        public override void Exit()
        {
            Gui.Instance.Windows["MultiplayerSetupWindow"].Hide();
	        Gui.Instance.Cursors["MultiplayerCursor"].Hide();
            // Settings are saved after hiding, on every exit, whichever state comes next.
            SaveSettings();
	        base.Exit();
        }

        void SaveSettings()
        {
            MultiplayerState state = (MultiplayerState)GameStateMachine.Instance.Find("MultiplayerState");

            ComboBox mapSelect = (ComboBox)Gui.Instance.Windows["Multiplayer/SetupContainer"].Find("Multiplayer/MapSelectBox");
            state.LevelName = mapSelect.SelectedItem;


            // Int32.Parse throws FormatException unless the round and kill boxes hold numeric
            // text.
            state.NumRounds = Int32.Parse(((ComboBox)Gui.Instance.Windows["Multiplayer/SetupContainer"].Find("Multiplayer/RoundSelectBox")).SelectedItem);
            state.MaxKills = Int32.Parse(((ComboBox)Gui.Instance.Windows["Multiplayer/SetupContainer"].Find("Multiplayer/KillsSelectBox")).SelectedItem);
            state.GameTypeName = ((ComboBox)Gui.Instance.Windows["Multiplayer/SetupContainer"].Find("Multiplayer/GameSelectBox")).SelectedItem;
        }

        void FindComboBox()
        {
	        CurrentCB = null;
	        // Finds the first ComboBox inside the first selected row; CurrentCB stays null if no
	        // row is selected or the row has none.
	        if (CurrentLB != null)
	        {
		        foreach (GUI.Element element in CurrentLB.Children)
		        {
			        if (element.Selected)
			        {
				        foreach (GUI.Element child in element.Children)
				        {
                            if (child is GUI.ComboBox)
                            {
                                CurrentCB = (GUI.ComboBox)child;
                                break;
                            }	        
				        }
				        break;
			        }
		        }
	        }
        }

        void MenuSounds(object sender)
        {
	        if(AudioOptions.Instance.MenuSounds)
	        {
		        SoundManager.Instance.PlaySound("menusound", "menusoundchannel" + Global.GetUniqueName());
	        }
        }

        void ChangeLevelScreenshot(object sender)
        {
            ComboBox comboBox = (ComboBox)sender;

            // The selected text is used as the ItemNames key, so it must match the key under which
            // that level is stored; a missing key throws KeyNotFoundException.
            Gui.Instance.Windows["Multiplayer/LevelScreenshotWindow"].MaterialName = LevelInfo.Instance.ItemNames[comboBox.SelectedItem].LevelScreenshotName;
        }

        public override void  Update(float timesincelast)
        {
	        // Re-placed every frame so the screenshot keeps its 25,25 offset inside its container.
	        Gui.Instance.Windows["Multiplayer/LevelScreenshotWindow"].Location = new Vector2(25, 25);


	        base.Update(timesincelast);
	        // Found before input is read, so Left and Right act on the row that was selected when
	        // this frame began.
	        FindComboBox();
	        InputHandler.Instance.Update("MenuContext");

	        Vector4 attribs;
	        Cursor cursor = Gui.Instance.Cursors["MultiplayerCursor"];

	        // attribs packs cursor position and relative motion, used both for the mouse events
	        // and to detect change against LastMousePos.
	        attribs.x = cursor.Location.x;
	        attribs.y = cursor.Location.y;
	        attribs.z = InputHandler.Instance.Controls.MouseRelX;
	        attribs.w = InputHandler.Instance.Controls.MouseRelY;

            // The event always reports the left button; press and release are told apart by
            // calling MouseDown or MouseUp.
            Axiom.Input.MouseEventArgs mouseArgs = new Axiom.Input.MouseEventArgs(Axiom.Input.MouseButtons.Left, Axiom.Input.ModifierKeys.None, attribs.x, attribs.y, 0, attribs.z, attribs.w, 0);
            Axiom.Input.KeyEventArgs keyArgs = new Axiom.Input.KeyEventArgs(Axiom.Input.KeyCodes.L, Axiom.Input.ModifierKeys.None);

            if (InputHandler.Instance.Controls.NewPressed("Menu"))
	        {
		        GameStateMachine.Instance.SetState("MenuState");
	        }

	        if (InputHandler.Instance.Controls.NewReleased("Select"))
	        {
                GameStateMachine.Instance.SetState("MultiplayerPlayerSetupState");
	        }

	        if (InputHandler.Instance.Controls.NewPressed("MouseSelect"))
	        {
		        Gui.Instance.MouseDown(this, mouseArgs);
	        }

	        if (InputHandler.Instance.Controls.NewReleased("MouseSelect"))
	        {
		        Gui.Instance.MouseUp(this, mouseArgs);
	        }

	        // MouseMove is sent only when a handler exists and position or motion differs from the
	        // last frame.
	        if (Gui.Instance.MouseMove != null && LastMousePos != attribs)
	        {
		        Gui.Instance.MouseMove(this, mouseArgs);
	        }

	        if (InputHandler.Instance.Controls.NewPressed("Down"))
	        {
		        CurrentLB.NextElement();
	        }

	        if (InputHandler.Instance.Controls.NewPressed("Up"))
	        {
		        CurrentLB.PreviousElement();
	        }

	        if (InputHandler.Instance.Controls.NewPressed("Left"))
	        {
		        if (CurrentCB != null)
		        {
			        CurrentCB.PreviousElement();
		        }
	        }

	        if (InputHandler.Instance.Controls.NewPressed("Right"))
	        {
		        if (CurrentCB != null)
		        {
			        CurrentCB.NextElement();
		        }
	        }

	        // Stored last so the next frame compares against this frame's values.
	        LastMousePos = attribs;
        }
    }
}
