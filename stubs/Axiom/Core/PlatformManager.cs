// Stand-in for the Axiom 3-D engine: the platform's timer.
using System.Diagnostics;

namespace Axiom.Core
{
    /// <summary>A running clock.</summary>
    public interface ITimer
    {
        long Milliseconds { get; }
    }

    /// <summary>Makes the platform's timers, here over a Stopwatch.</summary>
    public class PlatformManager
    {
        private static readonly PlatformManager instance = new PlatformManager();

        public static PlatformManager Instance
        {
            get { return instance; }
        }

        public ITimer CreateTimer()
        {
            return new StopwatchTimer();
        }

        private class StopwatchTimer : ITimer
        {
            private readonly Stopwatch watch = Stopwatch.StartNew();

            public long Milliseconds
            {
                get { return watch.ElapsedMilliseconds; }
            }
        }
    }
}
