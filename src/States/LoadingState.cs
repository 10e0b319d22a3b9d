/*
 * Shows a loading screen with an animated spinner while load methods run on a background thread,
 * then switches to a named next state. On a new game Init starts a one-second fade; during the
 * fade Update cycles spinner frames every 0.15 seconds. When the fade ends the load thread starts.
 * After that, each Update sleeps 150 ms, steps the spinner once and moves to NextStateName as soon
 * as the thread has finished. Exit hides the loading windows.
 */
using System;
using Axiom.Core;
using Axiom.Graphics;
using Axiom.Scripting;
using Axiom.Math;
using System.Threading;
using GameFramework.Objects.Props;

namespace GameFramework.States
{
    class LoadingState : GameState
    {
        float Progress;
        /// <summary>
        /// Delegate run on the load thread; several methods can be chained into it.
        /// </summary>
        public ThreadStart LoadFuncs;
        public Thread LThread;
        float elapsedtime;
        int materialnumber;
        string nextstatename;
        Effects.LerpEffect fadeeffect;
        bool intransition;

        public LoadingState(string name) : base(name)
        {
            
            Progress = 0;
            materialnumber = 0;
        }

        public void AddLoadMethod(ThreadStart ts)
        {
            if (LoadFuncs == null)
            {
                LoadFuncs = ts;
            }
            else
            {
                LoadFuncs = null;
                LoadFuncs = (ThreadStart)Delegate.Combine(LoadFuncs, ts);
            }
        }

        public override void Init()
        {
            // The GUI script is parsed only on the first Init, as the windows it defines persist
            // across visits.
            if (!initialized)
            {
                GameFramework.Script.ScriptManager.Instance.Parse("LoadingGui.xml");
                initialized = true;
            }
            
            intransition = false;
            if (Global.NewGame == true)
            {
                intransition = true;
                fadeeffect = new GameFramework.Effects.LerpEffect();
                // Only the x component goes from 0 to 1; it is fed to the spinner shader as its
                // alpha.
                fadeeffect.Start = new Vector2(0, 0);
                fadeeffect.End = new Vector2(1, 0);
                fadeeffect.Duration = 1.0f;
                elapsedtime = 0;
                
            }
            GameFramework.GUI.Window spinner =
                            GUI.Gui.Instance.Windows["Loading/LoadingCircle"];
            spinner.MaterialName = "GUI/LoadingCircle0";
            // Centres the spinner in the render window using its size.
            spinner.Location = new Vector2((Global.RenderWindow.Width - spinner.Size.x) / 2,
                                (Global.RenderWindow.Height - spinner.Size.y) / 2);
            GUI.Gui.Instance.Windows["LoadingWindow"].Show();
            GUI.Gui.Instance.Windows["Loading/LoadingCircle"].Show();
            base.Init();
        }

        private void StartThread()
        {
            LThread = new Thread(LoadFuncs);
            // A background thread does not keep the process alive if the game exits mid-load.
            LThread.IsBackground = true;
            LThread.Priority = ThreadPriority.Normal;
            LThread.Start();
        }

        public override void Exit()
        {
            
            GUI.Gui.Instance.Windows["LoadingWindow"].Hide();
            GUI.Gui.Instance.Windows["Loading/LoadingCircle"].Hide();
            base.Exit();
        }

        public override void Update(float timesincelast)
        {
            Sound.SoundManager.Instance.Update();
            // Intro transition.
            if (intransition == true)
            {
                GUI.Window spinner = GUI.Gui.Instance.Windows["Loading/LoadingCircle"];
                elapsedtime += timesincelast;
                if (elapsedtime >= 0.15f)
                {
                    elapsedtime = 0;
                    // Eight spinner materials are cycled, 0 to 7 and back to 0.
                    materialnumber = (materialnumber + 1) % 8;
                    spinner.MaterialName = "GUI/LoadingCircle" + materialnumber;
                }
                fadeeffect.Update(timesincelast);
                if (fadeeffect.Progress >= 1)
                {
                    // Loading starts only once the fade-in is complete, so the screen is fully
                    // visible before work begins.
                    StartThread();
                    intransition = false;
                }
                spinner.Material.GetTechnique(0).GetPass(0).FragmentProgramParameters.SetNamedConstant("alpha", new Vector4(fadeeffect.Current.x, 0, 0, 0));
            }
            else
            {
                // Sleeping 150 ms per frame paces the spinner and yields time to the load thread;
                // this branch relies on LThread having been started when the fade ended.
                Thread.Sleep(150);
                if (LThread.IsAlive == false)
                {
                    // The state machine calls Exit on this state as part of the switch.
                    GameStateMachine.Instance.SetState(nextstatename);
                }
                else
                {
                    materialnumber = (materialnumber + 1) % 8;
                    GameFramework.GUI.Window spinner =
                            GUI.Gui.Instance.Windows["Loading/LoadingCircle"];
                    spinner.MaterialName = "GUI/LoadingCircle" + materialnumber;
                    // Full alpha after the fade, since the fade value is no longer updated.
                    spinner.Material.GetTechnique(0).GetPass(0).FragmentProgramParameters.SetNamedConstant("alpha", new Vector4(1, 0, 0, 0));
                }
            }
            base.Update(timesincelast);
            
        }

        public string NextStateName
        {
            get { return nextstatename;}
            set { nextstatename = value; }
        }
    }
}
