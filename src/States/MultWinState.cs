/*
 * Shows the end-of-round results of a multiplayer match, then starts the next round or returns to
 * the menu. Init reads the game type from the MultiplayerState and, for a deathmatch, fills a
 * centred score table. Update reads menu input, and each select press counts down the rounds held
 * by that state.
 */
using System;
using System.Collections;
using Axiom.Core;
using Axiom.Graphics;
using Axiom.Input;
using Axiom.FileSystem;
using Axiom.Math;
using GameFramework;
using GameFramework.Input;
using GameFramework.GUI;
using GameFramework.Multiplayer;
using GameFramework.Graphics;
using GameFramework.Script;
using GameFramework.States;

namespace GameFramework.States
{
    class MultWinState : GameState
    {
        Camera m_camera;
        float time;
        public int WinPlayer;


        GameFramework.GUI.Label winlabel;

        MultiplayerState parent;

        public MultWinState(string name)
            : base(name)
        {
            
        }

        public override void  Init()
        {
            // The GUI layout is parsed only on the first entry; the window is found by name on
            // every entry.
            if (!initialized) ScriptManager.Instance.Parse("MultiplayerWinGui.xml");

            // The cast throws if the state found under this name is not a MultiplayerState.
            MultiplayerState m = (MultiplayerState)GameStateMachine.Instance.Find("MultiplayerState");

            parent = m;

            

            if (m.GameType is Deathmatch)
            {
                Window win = Gui.Instance.Windows["MultWinWindow"];
                // Centres the list box: the render window's centre minus half the box size.
                win.Find("MultWinListBox").Location = new Vector2(Global.RenderWindow.Width / 2, Global.RenderWindow.Height / 2) - (win.Find("MultWinListBox").Size * 0.5f);

                win.Show();
                Deathmatch d = (Deathmatch)m.GameType;

                ArrayList l = new ArrayList();
                // Exactly four player entries are copied. Sort orders them by the comparison
                // DeathmatchStats defines, and rows 1 to 4 are filled in that order.
                for (int i = 0; i < 4; ++i)
                {
                    l.Add(d.Stats[i]);
                }
                l.Sort();

                for (int i = 1; i <= 4; ++i)
                {
                    DeathmatchStats ds = (DeathmatchStats)l[i-1];
                    win.Find("MultWinLabelPlayerPlayer" + i.ToString()).Text = "Player " + ds.Index;
                    win.Find("MultWinLabelKillsPlayer" + i.ToString()).Text = ds.Kills.ToString();
                    win.Find("MultWinLabelDeathsPlayer" + i.ToString()).Text = ds.Deaths.ToString();
                }
            }
            

            // The round is over: no game is in progress until the next round starts.
            Global.CurrentGameState = Global.NewGameState.None;
            base.Init();
        }

        public override void  Exit()
        {
            Window win = Gui.Instance.Windows["MultWinWindow"];
            win.Hide();
            base.Exit();
        }

        public override void Update(float timesincelast)
        {

            // Input is read in the menu context; the Menu action goes straight back to the menu.
            InputHandler.Instance.Update("MenuContext");

            Vector4 Mouse;
            Cursor cursor = Gui.Instance.Cursors["MouseCursor"];
            Mouse.x = cursor.Location.x;
            Mouse.y = cursor.Location.y;
            Mouse.z = InputHandler.Instance.Controls.MouseRelX;
            Mouse.w = InputHandler.Instance.Controls.MouseRelY;

            MouseEventArgs mouseargs = new MouseEventArgs(MouseButtons.Left, new ModifierKeys(), Mouse.x, Mouse.y, 0, Mouse.z, Mouse.w, 0);

            if (InputHandler.Instance.Controls.NewPressed("Menu")) GameStateMachine.Instance.SetState("MenuState");

            if (InputHandler.Instance.Controls.NewPressed("MouseSelect"))
            {
                // NumRounds counts down on each select: from 3 it becomes 2 and another round
                // starts, while from 1 it reaches 0 and play returns to the menu.
                parent.NumRounds--;
                if (parent.NumRounds > 0)
                {
                    // Setting the game type again makes it afresh, with no kills, for the next round.
                    parent.GameTypeName = parent.GameTypeName;
                    // Marks a game as in progress again, undoing the None set in Init.
                    Global.CurrentGameState = Global.NewGameState.MultiplayerGame;
                    GameStateMachine.Instance.SetState("MultiplayerState");
                }
                else
                    GameStateMachine.Instance.SetState("MenuState");
            }

            time += timesincelast;

            base.Update(timesincelast);
        }
    }
}
