/*
 * Hands items from any thread to one background consumer. Enqueue adds to a BlockingCollection,
 * and a thread started in the constructor takes items one by one and passes each to onDequeued.
 * Handlers therefore run one at a time, away from the caller's thread. A handler exception is
 * reported through onException and the loop carries on. Stop and Dispose both end the consumer by
 * aborting its thread.
 */
using Crestron.SimplSharp;
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace SOLNOTEC.Support
{
    #region Public Classes

    public class PCQueue<T>
    {
        #region Public Delegates

        public Action<T> onDequeued;

        #endregion Public Delegates

        #region Public Fields

        public Action<string> onConsole;

        public Action<string, Exception> onException;

        #endregion Public Fields

        #region Private Fields

        /// <summary>
        /// A BlockingCollection built without arguments is backed by a ConcurrentQueue, so items
        /// come out in the order they went in.
        /// </summary>
        private readonly BlockingCollection<T> _queue = new BlockingCollection<T>();

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// The consumer thread starts here, before any handler is assigned.
        /// </summary>
        public PCQueue(string name)
        {
            _name = name;
            _thread = new Thread(handleDequeue);
            _thread.Start();
        }

        #endregion Public Constructors

        #region Private Properties

        private string _name { get; set; }

        private Thread _thread { get; set; }

        #endregion Private Properties

        #region Public Methods

        public void Stop()
        {
            try
            {
                _thread?.Abort();
            }
            catch (Exception) { }
        }

        public void Enqueue(T item)
        {
            onConsole?.Invoke($"PCqueue {_name} item added {item}");
            _queue.Add(item);
        }

        #endregion Public Methods

        #region Private Methods

        private void handleDequeue()
        {
            onConsole?.Invoke("Dequeue spun up");
            // The loop has no exit of its own. It ends only when the thread is aborted, because a
            // caught ThreadAbortException is raised again at the end of its catch block.
            while (true)
            {
                try
                {
                    // Take blocks while the queue is empty. An item taken while onDequeued is
                    // unset is removed and lost.
                    var item = _queue.Take();
                    onDequeued?.Invoke(item);
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    // A handler exception is reported, and the loop goes on with the next item.
                    onException?.Invoke($"PCQueue {_name} handleDequeue", ex);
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

        #endregion Private Methods
    }

    #endregion Public Classes
}
