/*
 * Win screen state. On first Init it builds a window covering the middle half of the render
 * window, a pointer cursor and a title label. Every Init shows the window and cursor and sets the
 * global new-game state to None, and Exit hides them again. Each Update polls the menu input
 * context, returns to MenuState when Menu or MouseSelect is newly pressed, and adds the frame time
 * to a running total.
 */
using GameFramework.GUI;
using Axiom.Math;
using Axiom.Core;
using GameFramework.Input;
using Axiom.Input;
using Axiom.Graphics;

namespace GameFramework.States
{
    class YouWinState : GameState
    {
        Camera m_camera;
        /// <summary>
        /// This running total of frame time is never reset on Init, so it carries over between
        /// visits.
        /// </summary>
        float time;

        public YouWinState(string name)
            : base(name)
        {
        }

        public override void Init()
        {
            if (!initialized)
            {
                // The window and cursor are fetched later from the Gui registries by name, so
                // these names must stay in step with those lookups.
                Window win = new Window("WinWindow");
                // Quarter offsets and half size centre the window; a 1280x720 target gives
                // location (320,180) and size (640,360).
                win.Location = new Vector2(Global.RenderWindow.Width / 4, Global.RenderWindow.Height / 4);
                win.Size = new Vector2(Global.RenderWindow.Width / 2, Global.RenderWindow.Height / 2);

                Cursor cursor = new Cursor("WinCursor");
                cursor.InitialLocation = new Vector2(100, 100);
                cursor.Location = new Vector2(100, 100);
                cursor.Size = new Vector2(32, 32);
                cursor.MaterialName = "bgui.pointer";
                // Keeps the pointer within the render window's area.
                cursor.BoundingBox = new Vector4(0, 0, Global.RenderWindow.Width, Global.RenderWindow.Height);

                // Button Size
                float fscale = 6.0f;
                Vector2 buttonsize = new Vector2(250.0f, 40.0f);
                // Horizontally this is the centre minus half the button width. Vertically it sits
                // 0.5*40*6 = 120 pixels above the centre.
                Vector2 buttonloc = new Vector2(Global.RenderWindow.Width * 0.5f - buttonsize.x * 0.5f, Global.RenderWindow.Height * 0.5f - buttonsize.y * 0.5f * fscale);

                Font redfont = Gui.Instance.Fonts["RedTitleText"];
                Label winLabel = new Label("WinLabel", "You Win!\n....This Level!!" , redfont);
                // Width allows 18 pixels per character, line break included: 25 characters give
                // 450. Height is one character line.
                winLabel.Size = new Vector2(winLabel.Text.Length * 18, redfont.CharacterHeight);
                // Centres the label on a button-sized box at the window's origin: x = 125 - 225 =
                // -100 for a 450-wide label.
                winLabel.Location = 0.5f * buttonsize - 0.5f * winLabel.Size;
                win.AddElement(winLabel);
            }
            Gui.Instance.Windows["WinWindow"].Show();
            Gui.Instance.Cursors["WinCursor"].Show();

            // Clears any pending global new-game request.
            Global.CurrentGameState = Global.NewGameState.None;
            base.Init();
        }

        public override void Exit()
        {
            Gui.Instance.Windows["WinWindow"].Hide();
            Gui.Instance.Cursors["WinCursor"].Hide();
            base.Exit();
        }

        public override void Update(float timesincelast)
        {
            InputHandler.Instance.Update("MenuContext");

            // Builds a left-button mouse event from the shared MouseCursor position, not
            // WinCursor, plus this frame's relative mouse motion.
            Cursor cursor = Gui.Instance.Cursors["MouseCursor"];
            Vector4 pos = new Vector4();
            pos.x = cursor.Location.x;
            pos.y = cursor.Location.y;
            pos.z = InputHandler.Instance.Controls.MouseRelX;
            pos.w = InputHandler.Instance.Controls.MouseRelY;
            MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, ModifierKeys.None, pos.x, pos.y, 0, pos.z, pos.w, 0);

            // Either control leaves for MenuState.
            if (InputHandler.Instance.Controls.NewPressed("Menu"))
            {
                GameStateMachine.Instance.SetState("MenuState");
            }

            if (InputHandler.Instance.Controls.NewPressed("MouseSelect"))
            {
                GameStateMachine.Instance.SetState("MenuState");
            }

            time += timesincelast ;
            // base.Update runs after the checks, so it still runs in a frame where a state change
            // was requested.
            base.Update(timesincelast);
        }
    }
}
