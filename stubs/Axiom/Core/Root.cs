// Stand-in for the Axiom 3-D engine: the root object and its frame loop. There is no screen: the
// frame loop takes its keyboard and mouse from commands on standard input (see StandardInput).
using System;
using System.Collections.Generic;
using Axiom.Graphics;
using Axiom.Overlays;

namespace Axiom.Core
{
    public delegate void FrameEvent(object source, FrameEventArgs e);

    /// <summary>The time since the last frame.</summary>
    public class FrameEventArgs : EventArgs
    {
        public float TimeSinceLastFrame { get; set; }
    }

    /// <summary>
    /// The engine's root: its render system and options, the window, the scene managers and the
    /// frame loop. Each frame is 1/60 s of game time.
    /// </summary>
    public class Root
    {
        public const float FrameTime = 1.0f / 60.0f;

        private static Root instance;
        private readonly List<RenderSystem> renderSystems = new List<RenderSystem>();
        private readonly SceneManagerEnumerator sceneManagers = new SceneManagerEnumerator();
        private RenderWindow window;
        private bool endRendering;

        public Root(string configFileName, string logFileName)
        {
            instance = this;
            renderSystems.Add(new RenderSystem());
        }

        public static Root Instance
        {
            get { return instance; }
        }

        public event FrameEvent FrameStarted;
        public event FrameEvent FrameEnded;

        public List<RenderSystem> RenderSystems { get { return renderSystems; } }
        public RenderSystem RenderSystem { get; set; }
        public SceneManagerEnumerator SceneManagers { get { return sceneManagers; } }

        public SceneManager SceneManager
        {
            get { return sceneManagers.GetSceneManager(SceneType.Generic); }
        }

        public RenderWindow AutoWindow { get { return window; } }

        /// <summary>Frames run per second of game time.</summary>
        public float CurrentFPS
        {
            get { return 1.0f / FrameTime; }
        }

        /// <summary>
        /// Makes the window, of the size the Video Mode option gives (as "800 x 600 @ 32-bit
        /// colour").
        /// </summary>
        public RenderWindow Initialize(bool autoCreateWindow)
        {
            if (RenderSystem == null)
            {
                RenderSystem = renderSystems[0];
            }
            string[] mode = RenderSystem.ConfigOptions["Video Mode"].Value.Split(' ');
            window = new RenderWindow(int.Parse(mode[0]), int.Parse(mode[2]));
            OverlayManager.Instance.ViewportWidth = window.Width;
            OverlayManager.Instance.ViewportHeight = window.Height;
            return window;
        }

        /// <summary>
        /// Runs frames as standard input asks for them until QueueEndRendering is called or the
        /// input ends.
        /// </summary>
        public void StartRendering()
        {
            endRendering = false;
            new StandardInput(this, Console.In, Console.Out).Run();
        }

        public void QueueEndRendering()
        {
            endRendering = true;
        }

        internal bool EndRenderingQueued
        {
            get { return endRendering; }
        }

        /// <summary>
        /// One frame: FrameStarted, then each updated viewport in Z order, then FrameEnded.
        /// </summary>
        public void RenderOneFrame()
        {
            FrameEventArgs args = new FrameEventArgs();
            args.TimeSinceLastFrame = FrameTime;
            if (FrameStarted != null)
            {
                FrameStarted(this, args);
            }
            if (window != null)
            {
                window.Update();
            }
            if (FrameEnded != null)
            {
                FrameEnded(this, args);
            }
        }
    }
}
