/*
 * Wraps a System.Timers.Timer that fires once, or repeatedly when autoReset is true, after an
 * interval in seconds, or in milliseconds when ms is true. One constructor calls a supplied
 * callback and the other raises onTimedout. Both start the timer at once, and Elapsed runs on a
 * thread-pool thread.
 */
using System;
using System.Timers;

namespace SOLNOTEC.Support {
  public class SOLNOTECTimer : IDisposable {
    public Action onTimedout;
    Timer timer;

    public SOLNOTECTimer(onElapsed callback, double seconds, bool autoReset = false, bool ms = false) {
      // For seconds = 2.5 the interval is 2500 ms; with ms true, the same 2.5 is used as
      // milliseconds.
      this.timer = ms ? new Timer(seconds) : new Timer(seconds * 1000);
      timer.Enabled = true;
      timer.AutoReset = autoReset;
      timer.Elapsed += (Object source, ElapsedEventArgs e) => {
        callback();
      };
      timer.Start();
    }

    public SOLNOTECTimer(double seconds, bool autoReset = false, bool ms = false) {
      this.timer = ms ? new Timer(seconds) : new Timer(seconds * 1000);
      timer.Enabled = true;
      timer.AutoReset = autoReset;
      timer.Elapsed += OnElapsedTime;
      timer.Start();
    }

    private void OnElapsedTime(Object source, ElapsedEventArgs e) {
      onTimedout?.Invoke();
    }

    public void Dispose() {
      timer?.Stop();
      timer?.Dispose();
    }

    #region Methods
    public delegate void onElapsed();
    #endregion
  }
}
