using System.Collections.Generic;
using System.Linq;

using System.Threading;

namespace GameFramework.AsyncUpdate
{
    /// <summary>
    /// Singleton managing asynchronous updates
    /// </summary>
    internal class AsyncUpdateManager
    {
        /// <summary>
        /// Only the first constructed manager becomes the instance, but every instance starts its
        /// own threads.
        /// </summary>
        static AsyncUpdateManager instance;

        /// <summary>
        /// Main buffer is where IAsyncUpdates wait to be dynamically distributed
        /// to threads.
        /// 
        /// Shared queue is where IAsyncUpdates wait to be taken by
        /// anything.
        /// 
        /// Thread queues are where IAsyncUpdates awat to be taken by
        /// their particular thread.
        /// 
        /// Thread finished buffers hold updates that the threads finished
        /// executing and return them for main thread's processing.
        /// 
        /// There are n threads but n+1 queues: one extra for all threads to share.
        /// The variable thread counts correspond to which thread they belong to
        /// with a special parameter "threadCount" appended at the end indicating shared
        /// queue.
        /// </summary>
        List<IAsyncUpdate> _mainBuffer; //of updates pending
        Queue<IAsyncUpdate> _sharedQueue; //for threads to take from
 
        List<Queue<IAsyncUpdate>> _threadQueues;
        List<List<IAsyncUpdate>> _threadFinished;

        EventWaitHandle[] _threadSync;
        EventWaitHandle[] _mainSync;

        Thread[] _threads;

        float _timeSinceLast = 1f / 8;

        internal AsyncUpdateManager(int threadCount)
        {
            if (instance == null)
            {
                instance = this;
            }

            _mainBuffer = new List<IAsyncUpdate>();
            _sharedQueue = new Queue<IAsyncUpdate>();

            _threadQueues = new List<Queue<IAsyncUpdate>>();
            _threadFinished = new List<List<IAsyncUpdate>>();

            _threadSync = new EventWaitHandle[threadCount];
            _mainSync = new EventWaitHandle[threadCount];
            _threads = new Thread[threadCount];

            for (int i = 0; i < threadCount; i++)
            {
                _threadQueues.Add(new Queue<IAsyncUpdate>());
                _threadFinished.Add(new List<IAsyncUpdate>());

                _threadSync[i] = new EventWaitHandle(false, EventResetMode.ManualReset);
                _mainSync[i] = new EventWaitHandle(false, EventResetMode.AutoReset);
                _threads[i] = new Thread(AsyncUpdateThread);
                _threads[i].IsBackground = true;
                _threads[i].Priority = ThreadPriority.Normal;

                _threads[i].Start(i);
            }

            
        }

        /// <summary>
        /// Singleton instance
        /// </summary>
        public static AsyncUpdateManager Instance
        {
            get { return instance; }
        }

        public void AsyncUpdateThread(object obj)
        {
            int i = (int)obj;
            Queue<IAsyncUpdate> myQueue = _threadQueues[i];
            List<IAsyncUpdate> myFinished = _threadFinished[i];
            EventWaitHandle thisSync = _threadSync[i];
            EventWaitHandle mainSync = _mainSync[i];

            IAsyncUpdate update = null;
            while (true)
            {
                
                // The wait handle is manual-reset, so the thread keeps draining until the queues
                // are empty and then resets it itself.
                thisSync.WaitOne();

                update = null;
                if (myQueue.Count > 0)
                {
                    update = myQueue.Dequeue();
                }
                else
                {
                    // Only the shared queue is locked, because each thread queue is filled before
                    // threads are signalled and then read by its one thread.
                    lock (_sharedQueue)
                    {
                        if (_sharedQueue.Count > 0)
                        {
                            update = _sharedQueue.Dequeue();
                        }
                    }
                }

                if (update == null) //nothing left to dequeue
                {
                    thisSync.Reset();
                    mainSync.Set();
                    continue;
                }
                else if (update.AsyncUpdate(_timeSinceLast))
                {
                    myFinished.Add(update);
                    continue;
                }

            }
        }

        /// <summary>
        /// Add an object to asynchronous update
        /// </summary>
        public void Add(IAsyncUpdate obj)
        {
            // Not synchronized; call only between AsyncUpdateEnd and AsyncUpdateBegin.
            _mainBuffer.Add(obj);
        }

        /// <summary>
        /// Remove an object from asynchronous update.
        /// </summary>
        public void Remove(IAsyncUpdate obj)
        {
            _mainBuffer.Remove(obj);
        }

        /// <summary>
        /// Updates all asynchronous objects in the list.
        /// </summary>
        /// <param name="timeSinceLast">Time in seconds.</param>
        public void AsyncUpdateBegin(float timeSinceLast)
        {
            _timeSinceLast = timeSinceLast;

            int i = 0;
            int myThreadCount = _threadQueues.Count;
            //Divvy up objects to threads
            for(int j =0; j < _mainBuffer.Count; j++)
            {
                // Round-robin across n+1 slots. With 3 threads, item 3 of every 4 goes to the
                // shared queue, which idle threads take from.
                i = j % (myThreadCount + 1);

                if(i < myThreadCount)
                {
                    _threadQueues[i].Enqueue(_mainBuffer[j]);
                }
                else
                {
                    _sharedQueue.Enqueue(_mainBuffer[j]);
                }
            }

            for (i = 0; i < _threadSync.Length; i++)
            {
                _threadSync[i].Set();
            }
        }

        public List<IAsyncUpdate> AsyncUpdateEnd()
        {
            //wait for each thread to finish
            EventWaitHandle.WaitAll(_mainSync);

            List<IAsyncUpdate> finished = new List<IAsyncUpdate>();

            foreach (List<IAsyncUpdate> newFinished in _threadFinished)
            {
                foreach (IAsyncUpdate obj in newFinished)
                {
                    // Finished objects leave the main buffer, so each one completes once and must
                    // be added again to run again.
                    if (_mainBuffer.Remove(obj))
                    {
                        finished.Add(obj);
                        obj.OnUpdateEnd();
                    }                 
                }

                newFinished.Clear();
            }

            return finished;
        }

    }
}
