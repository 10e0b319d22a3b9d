/*
 * Shows a game-over screen. The first entry builds a centered window with a title label and a
 * cursor, every entry shows them, and exiting hides them. Each frame reads input in the menu
 * context, and a new press of Menu switches the state machine to MenuState.
 */
using Axiom.Core;
using Axiom.Math;
using Axiom.Graphics;
using Axiom.Overlays;
using GameFramework.Time;
using GameFramework.GUI;
using GameFramework.Script;
using GameFramework.Input;
using Axiom.Input;

namespace GameFramework.States
{
    class GameOverState : GameState
    {
        Camera m_camera;
        float time = 0.0f;
        public GameOverState(string name)
            : base(name)
        {
        }

        public override void Init()
        {
            // The window, label and cursor are created only on the first Init; later entries reuse
            // them through the Gui registries by name.
            if (!initialized)
            {
                Window window = new Window("GameOverWindow");
                // Integer division gives a window covering the middle half of the screen; at
                // 1024x768 it sits at (256, 192) with size 512x384.
                window.Location = new Vector2((float)(Global.RenderWindow.Width / 4), (float)(Global.RenderWindow.Height / 4));
                window.Size = new Vector2((float)(Global.RenderWindow.Width / 2), (float)(Global.RenderWindow.Height / 2));

                // create a cursor
                Cursor cursor = new Cursor("GameOverCursor");
                cursor.InitialLocation = new Vector2(100, 100);
                cursor.Location = new Vector2(100, 100);
                cursor.Size = new Vector2(32, 32);
                cursor.MaterialName = "bgui.pointer";
                // The cursor is confined to the full render window.
                cursor.BoundingBox = new Vector4(0, 0, Global.RenderWindow.Width, Global.RenderWindow.Height);

                float factor = 6;
                Vector2 size = new Vector2(250, 40);
                Vector2 position = new Vector2(Global.RenderWindow.Width * 0.5f - size.x * 0.5f,
                                               Global.RenderWindow.Height * 0.5f - size.y * 0.5f * factor);

                Font font = Gui.Instance.Fonts["RedTitleText"];
                Label label = new Label("CloseLabel", "You Lose!\nGood Day Sir!", font);
                label.Size = new Vector2((float)label.Text.Length * 18, (float)font.CharacterHeight);
                // The label is centered on a 250x40 box at the window origin, with a width of 18
                // px per character. The 23-character text gives a width of 414 and x = 125 - 207 =
                // -82.
                label.Location = 0.5f * size - 0.5f * label.Size;
                window.AddElement(label);
            }
            Gui.Instance.Windows["GameOverWindow"].Show();
            Gui.Instance.Cursors["GameOverCursor"].Show();

            Global.CurrentGameState = Global.NewGameState.None;
            base.Init();
        }

        public override void Exit()
        {
            Gui.Instance.Windows["GameOverWindow"].Hide();
            Gui.Instance.Cursors["GameOverCursor"].Hide();
            base.Exit();
        }

        public override void Update(float timesincelast)
        {
            InputHandler.Instance.Update("MenuContext");

            // x and y hold the cursor's absolute position; z and w hold this frame's relative
            // mouse motion.
            Vector4 mouse;
            Cursor cursor = Gui.Instance.Cursors["MouseCursor"];
            mouse.x = cursor.Location.x;
            mouse.y = cursor.Location.y;
            mouse.z = InputHandler.Instance.Controls.MouseRelX;
            mouse.w = InputHandler.Instance.Controls.MouseRelY;

            MouseEventArgs me = new MouseEventArgs(MouseButtons.Left, 0, mouse.x, mouse.y, 0, mouse.z, mouse.w, 0);

            // GO TO MENU STATE
            if (InputHandler.Instance.Controls.NewPressed("Menu"))
            {
                GameStateMachine.Instance.SetState("MenuState");
            }
            time += timesincelast;
            base.Update(timesincelast);
        }
    }
}
