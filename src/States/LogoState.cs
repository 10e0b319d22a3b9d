/*
 * Shows a timed series of full-screen images in one GUI window, then switches to the menu state.
 */
using Axiom.Core;
using Axiom.Graphics;
using Axiom.Input;
using Axiom.FileSystem;
using Axiom.Math;
using System.Collections.Generic;
using GameFramework;
using GameFramework.Input;
using GameFramework.GUI;
using GameFramework.Graphics;
using GameFramework.States;

namespace GameFramework.States
{
    class LogoState : GameState
    {
        float LogoProgress;
        float ProgressRate;

        float runtime;

        List<Entity> Logos;

        public LogoState(string name)
            : base(name)
        {
            LogoProgress = 0;
        }

        public override void Init()
        {
            // The window is built only while initialized is false; from then on it is reached by
            // name through the Gui registry.
            if(!initialized)
            {
                Window logowind = new Window("LogoWindow");
                logowind.Location = new Vector2();
                logowind.Size = new Vector2(Global.RenderWindow.Width, Global.RenderWindow.Height);
                logowind.MaterialName = "GUI/LogoScreen";
            }

            Gui.Instance.Windows["LogoWindow"].Show();

            // Reset so the sequence starts over each time the state is entered.
            runtime = 0;
            
            base.Init();
        }

        public override void  Exit()
        {
            Gui.Instance.Windows["LogoWindow"].Hide();
            base.Exit();
        }

        public override void Update(float timesincelast)
        {
            runtime += timesincelast;
            
            // Timeline in the units of timesincelast: below 3, 6 and 9 it shows three images in
            // turn. From 9 to 12 nothing changes, so the third image stays, and after 12 the state
            // moves to MenuState.
            if (runtime < 3)
            {
                Gui.Instance.Windows["LogoWindow"].MaterialName = "GUI/TeamName";
            }
            else if (runtime < 6)
            {
                Gui.Instance.Windows["LogoWindow"].MaterialName = "GUI/RealCreditScreen";
            }
            else if (runtime < 9)
            {
                Gui.Instance.Windows["LogoWindow"].MaterialName = "GUI/LogoScreen";
            }
            else if (runtime > 12)
            {
                GameStateMachine.Instance.SetState("MenuState");
            }

            base.Update(timesincelast);
        }
    }
}
