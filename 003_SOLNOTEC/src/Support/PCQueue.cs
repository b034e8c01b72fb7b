using System;
using System.Collections.Concurrent;
using System.Threading;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// Small producer, Normal priority thread consumer.
    /// </summary>
    /// <typeparam name="T">the item being enqueued and dequeued</typeparam>
    public class PCQueue<T> : IDisposable
    {
        #region * Callbacks
        /// <summary>
        /// When an update is pulled off the processing queue, OnUpdate will return the processing queue item.
        /// </summary>
        public Action<T> onDequeued;

        /// <summary>
        /// Console messages from the queue
        /// </summary>
        public Action<string> onConsole;

        /// <summary>
        /// Exception logging from the queue
        /// </summary>
        public Action<string, Exception> onException;
        #endregion
        #region * Internal members (accessors)
        string name                         { get; set; }
        Thread Consumer                     { get; set; }
        BlockingCollection<T> items         { get; set; }
        #endregion 
        #region * Constructor
        /// <summary>
        /// establish the queue and it's thread
        /// </summary>
        /// <param name="name">name of the queue</param>
        /// <param name="priority">priority (default: normal)</param>
        /// <param name="max">maximum count (default: 100)</param>
        public PCQueue(string name, ThreadPriority priority = ThreadPriority.Normal, int max = 100)
        {
            this.name               = name;
            // The collection is bounded by max, so Add blocks the producer once that many items
            // are waiting.
            this.items              = new BlockingCollection<T>(max);

            // Start consumer thread
            this.Consumer           = new Thread(ConsumerThreadValidatedProcessQueue)
            {
                IsBackground        = true,
                Priority            = priority
            };
            // The consumer starts in the constructor, so items can be queued right away and
            // onDequeued should be set before the first Enqueue.
            this.Consumer.Start();
        }
        #endregion 
        #region * Public methods (Enqueue / Start /Stop / Dispose)
        /// <summary>
        /// stops the queue and waits for the thread to end.
        /// </summary>
        public void Stop()
        {
            try
            {
                // Stop can be called more than once, as Dispose does after an explicit Stop; only
                // the first call completes adding.
                if (this.items.IsAddingCompleted)
                {
                    return; // nothing to do
                }

                // After this, Enqueue throws InvalidOperationException; items already queued are
                // still delivered before the consumer exits.
                this.items.CompleteAdding(); // blocked consumer will unblock and exit after draining

                // Give the thread a chance to exit gracefully
                this.Consumer?.Join(1000);
            }
            catch (Exception )
            {
                // ignore
            }
        }

        /// <summary>
        /// Drain the queue if needed
        /// </summary>
        public void Clear()
        {
            try
            {
                T item;
                // A zero timeout makes TryTake return false as soon as the queue is empty, so this
                // removes only what is present now without blocking.
                do { /* drain */ } while (this.items.TryTake(out item, 0));
            }
            catch (Exception ex)
            {
                onException?.Invoke("PCQueue_Internals [" + name + "] Clear: Threw an exception", ex);
            }
        }

        /// <summary>
        /// puts an item on the queue
        /// </summary>
        /// <param name="item">item to be processed</param>
        public void Enqueue(T item)
        {
            this.onConsole?.Invoke($"PCQueue_Internals [{this.name}] Enqueue: Enqueuing {item}.");
            this.items.Add(item);
        }

        void ConsumerThreadValidatedProcessQueue()
        {
            this.onConsole?.Invoke("PCQueue_Internals [" + name + "] Processing Queue powering up");

            try
            {
                // GetConsumingEnumerable blocks while the queue is empty and ends only after
                // CompleteAdding once the queue is drained.
                foreach (T item in this.items.GetConsumingEnumerable())
                {
                    try
                    {
                        this.onDequeued?.Invoke(item);
                    }
                    catch (Exception ex)
                    {
                        // Each handler failure is reported and skipped so one bad item does not
                        // stop the consumer.
                        this.onException?.Invoke("PCQueue_Internals [" + name + "]", ex);
                    }
                }
            }
            catch (ObjectDisposedException)
            {
                // Collection disposed while waiting
            }
            catch (Exception ex)
            {
                this.onException?.Invoke("PCQueue_Internals [" + name + "] loop failed", ex);
            }

            this.onConsole?.Invoke("PCQueue_Internals [" + name + "] Exiting");
        }

        public void Dispose()
        {
 
            // end the thread and dump collected items
            try
            {
                this.Stop();
                // If the consumer missed the one-second join, disposing here makes it exit through
                // the ObjectDisposedException handler.
                this.items.Dispose();
            }
            catch (Exception)
            {
                // ignore
            }
        }
        #endregion 
    }
}
