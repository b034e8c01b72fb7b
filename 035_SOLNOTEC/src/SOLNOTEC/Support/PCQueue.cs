/*
 * A producer-consumer queue. Enqueue adds items to a BlockingCollection from any thread, while a
 * dedicated thread started in the constructor takes them one at a time and hands each to
 * onDequeued. Callbacks are assigned after construction, so an item taken while onDequeued is
 * still null is discarded. A handler exception is reported and the loop keeps going.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace SOLNOTEC.Support
{
    public class PCQueue<T>
    {
        public Action<T> onDequeued;
        public Action<string> onConsole;
        public Action<string, Exception> onException;

        private readonly BlockingCollection<T> _queue = new BlockingCollection<T>();
        private string name;
        private Thread thread;

        public PCQueue(string name, ThreadPriority priority = ThreadPriority.Normal)
        {
            this.name = name;

            // The thread is not marked background, and it starts before any callback can be
            // assigned.
            this.thread = new Thread(dequeue) { Priority = priority };
            this.thread.Start();
        }

        /// <summary>
        /// Does the same as Dispose, but also tolerates a null thread. Exceptions from Abort are
        /// ignored.
        /// </summary>
        public void Stop()
        {
            try
            {
                this.thread?.Abort();
            }
            catch (Exception)
            {

            }
        }
        public void Enqueue(T item)
        {
            onConsole?.Invoke(string.Format(Strings.message19, this.name, item));
            this._queue.Add(item);
        }

        void dequeue()
        {
            onConsole?.Invoke(Strings.message20);
            // Take blocks until an item is available, so the thread only sleeps while the queue is
            // empty.
            while (true)
            {
                try
                {
					onDequeued?.Invoke(this._queue.Take());
                }
                catch (ThreadAbortException)
                {
                    //Abort is purposeful
                }
                catch (Exception e)
                {
                    onException?.Invoke(Strings.exception19 + this.name + Strings.exception16, e);
                }
            }
        }

        public void Dispose()
        {
            try
            {
                this.thread.Abort();
            }
            catch (Exception)
            {

            }
        }
    }
}
