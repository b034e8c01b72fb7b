/*
 * Producer-consumer queue: Enqueue adds to a BlockingCollection bounded at max items (100 by
 * default) and blocks the caller while it is full. A dedicated thread, started in the constructor,
 * takes items in order and passes each to onDequeued. Handler exceptions go to onException and the
 * loop carries on. Stop and Dispose both abort that thread.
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
        private string _name { get; set; }
        private Thread _thread { get; set; }
        private BlockingCollection<T> _queue { get; set; }

        public PCQueue(string name, ThreadPriority priority = ThreadPriority.Normal, int max = 100)
        {
            _name = name;
            _queue = new BlockingCollection<T>(max);
            // Not marked as a background thread, so it keeps running until it is aborted.
            _thread = new Thread(handleDequeue) { Priority = priority };
            _thread.Start();
        }

        public void Stop()
        {
            try
            {
                _thread?.Abort();
            }
            catch (Exception)
            {
            }
        }

        public void Enqueue(T item)
        {
            onConsole?.Invoke($"PCqueue {_name} item added {item}");
            _queue.Add(item);
        }

        private void handleDequeue()
        {
            onConsole?.Invoke("Dequeue spun up");
            // No exit condition: the loop ends only when the thread is aborted, because a
            // ThreadAbortException is raised again at the end of its empty catch.
            while (true)
            {
                try
                {
                    // Blocks while the queue is empty.
                    T item = _queue.Take();
                    onDequeued?.Invoke(item);
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception e)
                {
                    onException?.Invoke("PCQueue " + _name + " handleDequeue", e);
                }
            }
        }

        public void Dispose()
        {
            try
            {
                _thread.Abort();
            }
            catch (Exception)
            {
            }
        }
    }
}
