/*
 * Wraps System.Timers.Timer and starts it at construction. The interval is in seconds, or
 * milliseconds when ms is true, and fires once unless autoReset is set; e.g. seconds 2.5 gives
 * 2500 ms. One constructor calls the given delegate on expiry; the other raises onTimedout.
 */
using System;
using System.Timers;

namespace SOLNOTEC.Support
{
    public class SOLNOTECTimer : IDisposable
    {
        public Action onTimedout = null;

        private Timer timer = null;

        public SOLNOTECTimer(onElapsed callback, double seconds, bool autoReset = false, bool ms = false)
        {
            timer = ms ? new Timer(seconds) : new Timer(seconds * 1000);
            timer.Enabled = true;
            timer.AutoReset = autoReset;
            timer.Elapsed += (sender, e) => { callback(); };
            timer.Start();
        }

        public SOLNOTECTimer(double seconds, bool autoReset = false, bool ms = false)
        {
            timer = ms ? new Timer(seconds) : new Timer(seconds * 1000);
            timer.Enabled = true;
            timer.AutoReset = autoReset;
            timer.Elapsed += onTimerElapsed;
            timer.Start();
        }

        /// <summary>
        /// Runs on a thread-pool thread.
        /// </summary>
        private void onTimerElapsed(object sender, ElapsedEventArgs e) { onTimedout?.Invoke(); }

        public void Dispose()
        {
            timer?.Stop();
            timer?.Dispose();
        }

        public delegate void onElapsed();
    }
}
