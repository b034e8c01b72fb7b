/*
 * Serializes work onto one dedicated thread: Enqueue may be called from any thread, and the thread
 * started in the constructor takes items in arrival order and hands each to onDequeued. An
 * exception from the handler is reported through onException and the loop carries on. Stop and
 * Dispose both abort that thread.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace SOLNOTEC.Support
{
    public class PCQueue<T>
    {
        #region actions

        public Action<T> onDequeued = null;
        public Action<string> onConsole = null;
        public Action<string, Exception> onException = null;


        #endregion

        #region properties

        private string _name = String.Empty;
        private Thread _task;
        private readonly BlockingCollection<T> _queue = new BlockingCollection<T>();

        #endregion


        public PCQueue(string name, ThreadPriority priority = ThreadPriority.Normal)
        {
            _name = name;
            _task = new Thread(ProcessQueue) { Priority = priority };
            _task.Start();
        }

        public void Stop()
        {
            try { _task?.Abort(); }
            catch (Exception) { }
        }

        public void Enqueue(T item)
        {
            onConsole?.Invoke($"send |{_name}| |{item}| to queue");
            _queue.Add(item);
        }

        void ProcessQueue()
        {
            onConsole?.Invoke($"subscribe to task");
            while (true)
            {
                // Take blocks until an item is available; an item taken while onDequeued is still
                // null is dropped, so set the handler right after construction.
                try { onDequeued?.Invoke(_queue.Take()); }
                catch (ThreadAbortException) { }
                catch (Exception e) { onException?.Invoke($"q |{_name}| caused:", e); }
            }
        }

        #region IDisposable Support

        public void Dispose()
        {
            try { _task.Abort(); }
            catch (Exception) { }
        }
        #endregion
    }
}
