/*
 * Runs the exit confirmation screen. Init animates the display window from its own size and place
 * to those of the centred final dialog, and when that animation ends the dialog appears with its
 * Quit and Cancel buttons. Quit asks Axiom's Root to end rendering. Cancel animates the display
 * window toward the menu window and then switches to MenuState. Each Update advances the animation
 * and turns input controls into Gui select-key, mouse and list navigation events.
 */
using System;
using Axiom.Core;
using Axiom.Math;
using Axiom.Input;
using Axiom.Graphics;
using GameFramework.Input;
using GameFramework.States;
using GameFramework.GUI;
using GameFramework.Settings;
using GameFramework.Sound;
using GameFramework.Effects;

namespace GameFramework.States
{
    class ExitState : GameState
    {
        private ListBox exitbox;
        /// <summary>
        /// True while an animation runs and cleared once the final dialog is shown, so the end
        /// handling happens once.
        /// </summary>
        private Boolean intransition;
        /// <summary>
        /// When set, the running animation leads back to the menu rather than to the final dialog.
        /// </summary>
        private Boolean quitting;

        /// <summary>
        /// Both effects get a 0.25 s duration, so they finish together.
        /// </summary>
        private LerpEffect locationeffect = new LerpEffect();
        private LerpEffect resizeeffect = new LerpEffect();

        public ExitState(String name) : base(name){}

        public override void Init()
        {
            Window finalwindow = Gui.Instance.Windows["Exit/FinalDisplay"];
            // The button handlers are added only while initialized is false; handlers added twice
            // would run twice per click.
            if (!initialized)
            {
                // Centres the dialog; in an 800x600 window, a 200x100 dialog lands at (300, 250).
                finalwindow.Location = new Vector2(0.5f * Global.RenderWindow.Width - 0.5f * finalwindow.Size.x,
                                                   0.5f * Global.RenderWindow.Height - 0.5f * finalwindow.Size.y);
                exitbox = (ListBox)finalwindow.Find("ExitBox");
                ((Button)finalwindow.Find("QuitButton")).Actions += new Button.ButtonAction(ExitGame);
                ((Button)finalwindow.Find("CancelButton")).Actions += new Button.ButtonAction(CancelExit);
            }
            Window dw = Gui.Instance.Windows["Exit/DisplayWindow"];
            InitEffects(dw.Location, finalwindow.Location, dw.Size, finalwindow.Size);

            Gui.Instance.Windows["ExitWindow"].Show();
            Gui.Instance.Windows["Exit/DisplayWindow"].Show();
            Gui.Instance.Cursors["ExitMouseCursor"].Show();
            // The final dialog stays hidden until the opening animation ends.
            Gui.Instance.Windows["Exit/FinalDisplay"].Hide();
            // Each entry starts in the opening direction, even after a Cancel.
            quitting = false;
            base.Init();
        }

        public override void Exit()
        {
            Gui.Instance.Windows["ExitWindow"].Hide();
            Gui.Instance.Windows["Exit/FinalDisplay"].Hide();
            Gui.Instance.Windows["Exit/DisplayWindow"].Hide();
            Gui.Instance.Cursors["ExitMouseCursor"].Hide();
            base.Exit();
        }

        public void ExitGame(Object sender)
        {
            // QueueEndRendering lets the current frame finish before Axiom's render loop stops.
            Root.Instance.QueueEndRendering();
        }

        public void CancelExit(Object sender)
        {
            // Marks the end of the coming animation as the switch back to the menu.
            quitting = true;
            Gui.Instance.Windows["Exit/FinalDisplay"].Hide();
            Window dw = Gui.Instance.Windows["Exit/DisplayWindow"];
            dw.Show();
            Window mw = Gui.Instance.Windows["Menu/DisplayWindow"];
            InitEffects(dw.Location, mw.Location, dw.Size, mw.Size);
        }

        private void InitEffects(Vector2 lstart, Vector2 lend, Vector2 rstart, Vector2 rend)
        {
            locationeffect.Start = lstart;
            locationeffect.End = lend;
            locationeffect.Duration = 0.25f;
            resizeeffect.Start = rstart;
            resizeeffect.End = rend;
            resizeeffect.Duration = 0.25f;
            intransition = true;
        }

        private void UpdateEffects(float timesincelast)
        {
            resizeeffect.Update(timesincelast);
            locationeffect.Update(timesincelast);
            Window dw = Gui.Instance.Windows["Exit/DisplayWindow"];
            dw.Size = resizeeffect.Current;
            dw.Location = locationeffect.Current;
            // Only the location effect is checked, which relies on both effects having the same
            // duration.
            if (locationeffect.IsFinished && intransition)
            {
                if (quitting)
                {
                    GameStateMachine.Instance.SetState("MenuState");
                }
                else
                {
                    Gui.Instance.Windows["Exit/FinalDisplay"].Show();
                    // The display window is swapped for the final dialog.
                    Gui.Instance.Windows["Exit/DisplayWindow"].Hide();
                    intransition = false;
                }
            }
        }

        public override void Update(float timesincelast)
        {
            base.Update(timesincelast);
            UpdateEffects(timesincelast);
            InputHandler.Instance.Update("MenuContext");

            // Packs the cursor position (x, y) and the relative mouse motion (z, w) for the event
            // arguments.
            Vector4 mouseloc;
            Cursor cursor = Gui.Instance.Cursors["ExitMouseCursor"];
            mouseloc.x = cursor.Location.x;
            mouseloc.y = cursor.Location.y;
            mouseloc.z = InputHandler.Instance.Controls.MouseRelX;
            mouseloc.w = InputHandler.Instance.Controls.MouseRelY;

            // Every synthesized mouse event reports the left button and every key event reports
            // Return, whichever control triggered it.
            MouseEventArgs me = new MouseEventArgs(MouseButtons.Left, ModifierKeys.None, mouseloc.x, mouseloc.y, 0, mouseloc.z, mouseloc.w, 0);
            KeyEventArgs ke = new KeyEventArgs(KeyCodes.Return, ModifierKeys.None);

            if (InputHandler.Instance.Controls.NewPressed("Select"))
                Gui.Instance.SelectKeyDown(this, ke);
            if (InputHandler.Instance.Controls.NewReleased("Select"))
                Gui.Instance.SelectKeyUp(this, ke);
            if (InputHandler.Instance.Controls.NewPressed("MouseSelect"))
                Gui.Instance.MouseDown(this, me);
            if (InputHandler.Instance.Controls.NewReleased("MouseSelect"))
                Gui.Instance.MouseUp(this, me);
            // The selected index is compared before and after dispatch so that the menu sound
            // plays only when hovering changes the selection. Once Cancel has switched to the menu,
            // the move is not sent.
            if (Gui.Instance.MouseMove != null && !GameStateMachine.Instance.Locked)
            {
                int index = exitbox.SelectedIndex;
                Gui.Instance.MouseMove(this, me);
                if (index != exitbox.SelectedIndex && AudioOptions.Instance.MenuSounds)
                    SoundManager.Instance.PlaySound("menusound", "menusoundchannel" + Global.GetUniqueName());
                
            }
            // Right and Left step through the exit list, with the same sound rule as hovering.
            if (InputHandler.Instance.Controls.NewPressed("Right"))
            {
                int index = exitbox.SelectedIndex;
                exitbox.NextElement();
                if (index != exitbox.SelectedIndex && AudioOptions.Instance.MenuSounds)
                    SoundManager.Instance.PlaySound("menusound", "menusoundchannel" + Global.GetUniqueName());
            }
            if (InputHandler.Instance.Controls.NewPressed("Left"))
            {
                int index = exitbox.SelectedIndex;
                exitbox.PreviousElement();
                if (index != exitbox.SelectedIndex && AudioOptions.Instance.MenuSounds)
                    SoundManager.Instance.PlaySound("menusound", "menusoundchannel" + Global.GetUniqueName());
            }
            base.Update(timesincelast);
        }
    }
}
