/*
 * Runs a single-consumer work queue. Enqueue adds items to a BlockingCollection, and a dedicated
 * thread started in the constructor takes them one at a time and passes each to onDequeued. Items
 * are therefore handled in order, off the caller's thread. Exceptions from the handler go to
 * onException and the loop carries on, while Stop and Dispose both abort the thread.
 */
using System;
using System.Threading;
using System.Collections.Concurrent;

namespace SOLNOTEC.Support {
    public class PCQueue<T> {
        public Action<T> onDequeued;
        public Action<string> onConsole;
        public Action<string, Exception> onException;

        private string _name;
        private Thread _thread;
        private readonly BlockingCollection<T> _queue = new BlockingCollection<T>();

        public PCQueue(string name, ThreadPriority priority = ThreadPriority.Normal) {
            this._name = name;
            this._thread = new Thread(this.CallOnDequeued) {
                Priority = priority
            };
            this._thread.Start();
        }
        public void Stop() {
            try {
                this._thread?.Abort();
            }
            catch (Exception) {
                // ignored
            }
        }
        public void Enqueue(T item) {
            // Logging happens before Add and uses the item's ToString.
            this.onConsole?.Invoke($"{this._name} Enqueued [{item}]");
            this._queue.Add(item);
        }
        private void CallOnDequeued() {
            onConsole?.Invoke($"StartCallOnDequeued");
            while (true) {
                try {
                    // With the null-conditional call, Take runs only once onDequeued is set, so
                    // until then items stay in the queue.
                    this.onDequeued?.Invoke(this._queue.Take());
                }
                catch (ThreadAbortException) {
                    // ignored
                }
                catch(Exception ex) {
                    onException?.Invoke($"{this._name} {nameof(CallOnDequeued)} exception", ex);
                }
            }
        }
        public void Dispose() {
            try {
                _thread?.Abort();
            }
            catch (Exception) {
                // ignored
            }
        }
    }
}
