/*
 * Times the span between Start and Stop with the Windows high-resolution performance counter,
 * giving Duration in seconds.
 */
using System.Runtime.InteropServices;

namespace GameFramework.Time
{
    class PerformanceTimer
    {
        private long startTime;
        private long stopTime;
        private long freq;

        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceCounter(
            out long lpPerformanceCount);

        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceFrequency(out long lpFrequency);

        public PerformanceTimer()
        {
            startTime = 0;
            stopTime = 0;

            // A false result means the system offers no high-resolution counter.
            if (QueryPerformanceFrequency(out freq) == false)
            {
                throw new System.ComponentModel.Win32Exception();
            }
        }

        public void Start()
        {
            // Sleep(0) gives up the rest of the current time slice before the start count is read.
            System.Threading.Thread.Sleep(0);
            QueryPerformanceCounter(out startTime);
        }

        public void Stop()
        {
            QueryPerformanceCounter(out stopTime);
        }

        public float Duration
        {
            get
            {
                // Divides counts by counts per second: 3,000,000 counts at 10,000,000 per second
                // is 0.3 seconds. Read it after Stop.
                return (float)(stopTime - startTime) / (float)freq;
            }
        }
    }
}
