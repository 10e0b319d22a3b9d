/*
 * Checks that jobs added to an async update manager are run each begin-and-end round until their
 * AsyncUpdate returns true. Each end call is expected to hand back the jobs that finished in that
 * round. The runs are expected to happen off the calling thread, while OnUpdateEnd runs on it.
 */
using System.Collections.Generic;
using System.Threading;
using GameFramework.AsyncUpdate;
using Xunit;

namespace GameFramework.Tests
{
    public class AsyncUpdateTests
    {
        class Job : IAsyncUpdate
        {
            public int Runs, Ends, RunThread, EndThread;
            public int RunsNeeded;

            public bool AsyncUpdate(float time)
            {
                Runs++;
                RunThread = Thread.CurrentThread.ManagedThreadId;
                // Reports the job done on the RunsNeeded-th run: with 1 the first round finishes
                // it, with 2 the second.
                return Runs == RunsNeeded;
            }

            public void OnUpdateEnd()
            {
                Ends++;
                EndThread = Thread.CurrentThread.ManagedThreadId;
            }
        }

        [Fact]
        public void AnAddedJobRunsOnTheThreadsUntilDoneAndEndsOnTheMainThread()
        {
            // Started first, so that the game's own manager is the Instance, not this one.
            Engine.Start();
            AsyncUpdateManager manager = new AsyncUpdateManager(2);
            Job once = new Job { RunsNeeded = 1 };
            Job twice = new Job { RunsNeeded = 2 };
            manager.Add(once);
            manager.Add(twice);

            manager.AsyncUpdateBegin(0.1f);
            Assert.Equal(new IAsyncUpdate[] { once }, manager.AsyncUpdateEnd());
            manager.AsyncUpdateBegin(0.1f);
            Assert.Equal(new IAsyncUpdate[] { twice }, manager.AsyncUpdateEnd());
            manager.AsyncUpdateBegin(0.1f);
            Assert.Empty(manager.AsyncUpdateEnd());

            // The once job ran a single round and the twice job ran two. Neither ran in the third
            // round, and each ended exactly once.
            Assert.Equal(new[] { 1, 1, 2, 1 }, new[] { once.Runs, once.Ends, twice.Runs, twice.Ends });
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, once.RunThread);
            Assert.Equal(Thread.CurrentThread.ManagedThreadId, once.EndThread);
        }
    }
}
