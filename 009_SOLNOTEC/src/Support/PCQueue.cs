/*
 * Implements a producer/consumer queue. Enqueue can add items from any thread to a
 * BlockingCollection, and one background thread, started by the constructor, takes them in arrival
 * order and passes each to onDequeued. Because that thread runs before any handler can be
 * assigned, an item taken while onDequeued is null is dropped. An exception from the handler goes
 * to onException and the loop carries on with the next item. Stop and Dispose both end the loop by
 * aborting the thread.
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

        public PCQueue(string name)
        {
            _name = name;
            _thread = new Thread( handleDequeue );
            _thread.Start();
        }

        private string _name { get; set; }
        private Thread _thread { get; set; }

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
            onConsole?.Invoke( $"PCqueue {_name} item added {item}" );
            _queue.Add(item);
        }

        private void handleDequeue()
        {
            onConsole?.Invoke("Dequeue spun up");
            while( true )
            {
                try
                {
                    // Take blocks the thread until an item is added, so an empty queue uses no
                    // CPU.
                    var item = _queue.Take();
                    onDequeued?.Invoke(item);
                }
                catch (ThreadAbortException) { }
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
            catch (Exception) { }
        }
    }
}
