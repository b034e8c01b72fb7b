using System;
using System.Collections.Concurrent;
using System.Threading;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// Single consumer queue: one thread takes items in order, one at a time, and passes each to
    /// onDequeued.
    /// </summary>
    public class PCQueue<T>
    {
        public Action<T> onDequeued;
        private BlockingCollection<T> _queue = new BlockingCollection<T>();
        public Action<string> onConsole; //console object
        public Action<string, Exception> onException; //To be used as callback
        string _name { get; set; }
        Thread _thread { get; set; }
        public PCQueue (string name) : this(name, ThreadPriority.Normal, 0) { }

        /// <summary>With a priority for the thread and, where max is above 0, a bound on the items waiting.</summary>
        public PCQueue (string name, ThreadPriority priority, int max = 100)
        {
            _name = name;
            if (max > 0) _queue = new BlockingCollection<T>(max);
            // The thread starts in the constructor. Take blocks until an item arrives, so handlers
            // set later still see later items.
            _thread = new Thread(handleDequeue) { Priority = priority };  //Start handleDequeue thread
            _thread.Start();
        }
        public void Stop()
        {
            try
            { if (_thread != null)_thread.Abort(); }
            catch (Exception) { }
        }
        public void Enqueue(T item)
        {
            onConsole?.Invoke(string.Format("PCqueue {0} item added {1}", _name, item));
            _queue.Add(item);
        }
        private void handleDequeue()
        {
            onConsole?.Invoke("Dequeue spun up");
            while (true)
            {
                try
                {
                    // An exception thrown by a handler is reported and the loop goes on to the
                    // next item. Take comes first, so the thread waits there even with no handler.
                    var item = _queue.Take();
                    onDequeued?.Invoke(item);
                }
                catch (ThreadAbortException) 
                {
                }
                catch (Exception e)
                {
                    onException?.Invoke("PCQueue "+_name+ " handleDequeue", e);
                }
            }
        }
        public void Dispose()
        {
            try
            {
                _thread.Abort();
            }
            catch (Exception) { }
        }
    }
}
