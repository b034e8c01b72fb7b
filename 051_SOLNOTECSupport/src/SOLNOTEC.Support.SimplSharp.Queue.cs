/*
 * Runs one consumer thread that takes queued items in order and passes each one to onDequeued. The
 * thread starts in the constructor and blocks while the collection is empty. Enqueue only adds an
 * item, so producers never wait. Stop and Dispose both end the consumer by aborting its thread.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace SOLNOTEC.Support {
  public class PCQueue<T> {
    public Action<T> onDequeued;
    public Action<string> onConsole;
    public Action<string, Exception> onException;

    #region String name
    string name;
    #endregion
    #region private queue backlog
    /// <summary>
    /// By default BlockingCollection is backed by a ConcurrentQueue, so items come out in the order
    /// Enqueue added them.
    /// </summary>
    private readonly BlockingCollection<T> queue = new BlockingCollection<T>();
    #endregion
    #region private Thread thread
    private Thread thread;
    #endregion

    #region public PCQueue Constructor
    public PCQueue(string name, ThreadPriority priority = ThreadPriority.Normal) {
      this.name = name;
      this.thread = new Thread(action) { Priority = priority };
      this.thread.Start();
    }
    #endregion

    #region Public Methods
    public void Stop() {
      try {
        this.thread?.Abort();
      } catch (Exception) { }
    }
    #endregion

    #region Enqueue
    public void Enqueue(T item) {
      onConsole?.Invoke(String.Format("SOLNOTEC.Support.Logger.Enqueue:{0}:{1}", this.name, item));
      this.queue.Add(item);
    }
    #endregion

    #region action consumes the backlog until the thread is aborted
    void action() {
      onConsole?.Invoke("SOLNOTEC.Support.Logger.action process");
      while (true) {
        try {
          // Take blocks until an item exists. An item taken while onDequeued is null is dropped,
          // and a handler that throws is reported while the loop moves on to the next item.
          this.onDequeued?.Invoke(this.queue.Take());
        } catch (ThreadAbortException) {
          // program restart or driver restart
        } catch (Exception ex) {
          onException?.Invoke("SOLNOTEC.Support.Logger." + this.name + ":action process failed", ex);
        }
      }
    }
    #endregion

    #region Dispose
    public void Dispose() {
      try {
        this.thread.Abort();
      } catch (Exception) { }
    }
    #endregion
  }
}
