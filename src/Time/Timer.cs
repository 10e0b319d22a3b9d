using System.Timers;
using Axiom.Core;

namespace GameFramework.Time
{
    /// <summary>
    /// Wraps a System.Timers.Timer that fires the handler every duration milliseconds on a pool
    /// thread, from construction until the wrapper is collected.
    /// </summary>
    internal class Timer
    {
        public delegate void Handler();

        Handler TickEvent;

        public int Duration;

        System.Timers.Timer timer;
        ITimer Clock = PlatformManager.Instance.CreateTimer();

        public Timer(ElapsedEventHandler eh, int duration)
        {
            Duration = duration;
            timer = new System.Timers.Timer(duration);
            timer.Elapsed += eh;

            timer.Enabled = true;
        }

        ~Timer()
        {
            timer.Dispose();
        }

        public void Update()
        {
        }

    }
}
