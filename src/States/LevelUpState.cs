/*
 * Shows a level-up window and applies stat gains once the first player's experience reaches the
 * threshold for the next level. Init builds the window once, with a headline label and a message
 * label. Each Update checks the threshold, raises level, max HP, strength and intelligence, grants
 * a weapon at level 2, and lists the gains in the message. It then shows the window, polls menu
 * input, and switches to PlayState when Menu is newly pressed. Exit hides the window.
 */
using System;

using Axiom.Core;
using Axiom.Graphics;
using Axiom.Math;

using GameFramework.GUI;
using GameFramework.Input;
using GameFramework.Objects.Agents;
using GameFramework.Physics;
using GameFramework.Objects.Weapons;

namespace GameFramework.States
{
    class LevelUpState : GameState
    {
        private Camera m_camera;
        private float time;
        private Label _lvuplabel;
        private Label _message;

        public LevelUpState(string name) : base(name)
        {

        }

        public override void Init()
        {
            if (!initialized)
            {
                //Any GUI Initialization Here

                Window window = new Window("LevelUpWindow");

                // Window covers the middle half of the screen: offset a quarter of the width and
                // height, sized half of each.
                window.Location = new Vector2(Global.RenderWindow.Width / 4, Global.RenderWindow.Height / 4);
                window.Size = new Vector2((Global.RenderWindow.Width) / 2, (Global.RenderWindow.Height/2));
                float y_scale = 6;
                Vector2 width_height = new Vector2(250, 40);
                Vector2 topleft = new Vector2(Global.RenderWindow.Width * .5f - width_height.x * .5f,
                    Global.RenderWindow.Height * .5f - width_height.y * .5f * y_scale);

                Font font = Gui.Instance.Fonts["LevelUpText"];

                _lvuplabel = new Label("LevelUpLabel", "You've Reached Level 0!", font);
                // Width is a fixed 18 pixels per character of the first text; height is the font's
                // character height before it is changed below.
                _lvuplabel.Size = new Vector2(_lvuplabel.Text.Length * 18, font.CharacterHeight);
                // Centred on a 250 by 40 box; the 23-character text is 414 wide, so x is 125 minus
                // 207, which is -82.
                _lvuplabel.Location = 0.5f * width_height - 0.5f * _lvuplabel.Size;

                // These font changes come after the headline took its height, and the message uses
                // the same font object at height 32.
                font.CharacterHeight = 32;
                font.TopColor = ColorEx.SteelBlue;
                font.BottomColor = ColorEx.AntiqueWhite;
                _message = new Label("LevelUpMessage", "", font);
                // The message starts empty, so its width is 0; Update changes its text but not its
                // size.
                _message.Size = new Vector2(_message.Text.Length * 18, font.CharacterHeight);
                _message.Location = _lvuplabel.Location + new Vector2(0,50);

                window.AddElement(_lvuplabel);
                window.AddElement(_message);
            }
            base.Init();
        }

        public override void Exit()
        {
            Gui.Instance.Windows["LevelUpWindow"].Hide();
            base.Exit();
        }

        /// <summary>
        /// Event handler method for when the OK or menu exit button is hit.
        /// </summary>
        /// <param name="sender"></param>
        public void CloseCredits(object sender)
        {
            GameStateMachine.Instance.SetState("MenuState");

        }

        public override void Update(float timesincelast)
        {
            PlayerAgent player = null;
            if (ObjectList.Instance.Players.Count > 0)
                player = ObjectList.Instance.Players[0];
            // At most one level is gained per Update; if experience still meets the doubled
            // threshold, the next frame levels up again.
            if (player!= null && player.Experience >= player.ExperienceNextLevel)
            {
                _message.Text = "";
                ++player.Level;
                player.ExperienceNextLevel *= 2;
                // Integer five percent of max HP, rounded down; e.g. 150 gives 7, and any max
                // below 20 gives 0.
                int hpincrease = player.HPMax * 5 / 100;
                _message.Text += "You have gained " + hpincrease + " Max HP" + "\n";

                player.HPMax += hpincrease;
                // Levelling up also fully heals to the new maximum.
                player.HP = player.HPMax;
                // Half the truncated square root, with a minimum of 1; e.g. strength 30 gives 5/2
                // = 2, and strength 3 gives 0, raised to 1.
                int strincrease = Math.Max(1,(int)Math.Sqrt(player.Strength) / 2);
                _message.Text += "You have gained " + strincrease;
                if (strincrease > 1)
                    _message.Text += " points in Strength"+"\n";
                else
                    _message.Text += " point in Strength"+"\n";
                player.Strength += strincrease;
                
                int intinc;
                // Full truncated square root, with a minimum of 1; e.g. intelligence 10 gives 3.
                intinc = Math.Max(1,(int)Math.Sqrt(player.Intelligence));
                _message.Text += "You have gained " + intinc;
                if (intinc > 1)
                    _message.Text += " points in Intelligence"+"\n";
                else
                    _message.Text += " point in Intelligence"+"\n";
                player.Intelligence += intinc;

                int level = player.Level;



                // Only level 2 grants a power; every other level adds stats alone.
                switch (level)
                {
                    case 2:
                        _message.Text += "You learned the Terrain Manipulation power\n";
                        player.AddWeapon(new TerrainWeapon("TerrainWeapon", player));
                        break;
                }

            }
            // The headline is rewritten and the window shown on every frame, whether or not a
            // level was gained this frame.
            _lvuplabel.Text = "You've Reached Level " + player.Level + "!";
            Gui.Instance.Windows["LevelUpWindow"].Show();

            // now check for input events
            InputHandler.Instance.Update("MenuContext");

            Axiom.Input.MouseEventArgs mouseEventArgs;

            Cursor gc = Gui.Instance.Cursors["MouseCursor"];
            Vector4 mouse;

            mouse.x = gc.Location.x;
            mouse.y = gc.Location.y;

            mouse.z = InputHandler.Instance.Controls.MouseRelX;
            mouse.w = InputHandler.Instance.Controls.MouseRelY;

            mouseEventArgs = new Axiom.Input.MouseEventArgs(Axiom.Input.MouseButtons.Left,
                Axiom.Input.ModifierKeys.None, mouse.x, mouse.y, 0f, mouse.z, mouse.w, 0f);

            // Only a new press of Menu leaves this state, and it goes to PlayState rather than the
            // menu.
            if (InputHandler.Instance.Controls.NewPressed("Menu"))
            {
                GameStateMachine.Instance.SetState("PlayState");
            }

            time += timesincelast;

            base.Update(timesincelast);
        }

    }
}
