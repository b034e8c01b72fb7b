using System;
using System.Timers;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// Countdown wrapper over System.Timers.Timer; starts running as soon as it is constructed, so
    /// no separate start call is needed.
    /// </summary>
    public class SOLNOTECTimer : IDisposable
    {
        public delegate void onElapsed();
        public Action onTimedout;
        private Timer timer;

        /// <summary>
        /// Initializes the timer interface with a callback that's called
        /// when the specified time is timed out.
        /// </summary>
        /// <param name="seconds">Number of seconds to countdown</param>
        /// <param name="autoReset">Auto starts when timer is timedout</param>
        public SOLNOTECTimer(onElapsed callback, double seconds, bool autoReset = false, bool ms = false)
        {
            // The interval is in milliseconds, so seconds are scaled, e.g. 2.5 becomes 2500; with
            // ms set, the value is used unchanged.
            timer = (ms) ? new Timer(seconds) : new Timer(seconds * 1000);
            timer.Enabled = true;
            timer.AutoReset = autoReset;
            timer.Elapsed += new ElapsedEventHandler((object sender, ElapsedEventArgs e) =>
            {
                
                // Elapsed fires on a thread-pool thread, so the callback runs off the caller's
                // thread.
                if (callback != null)
                    callback();
            });
            timer.Start();
        }

        /// <summary>
        /// Initializes the timer with a delegate handler that's called
        /// when the timer is timedout.
        /// </summary>
        /// <param name="seconds">Number of seconds to countdown.</param>
        public SOLNOTECTimer(double seconds, bool autoReset = false, bool ms = false)
        {
            timer = (ms) ? new Timer(seconds) : new Timer(seconds * 1000);
            timer.Enabled = true;
            timer.AutoReset = autoReset;
            // onTimedout is read at each elapse, so it can be set or replaced after construction;
            // a null action is skipped.
            timer.Elapsed += new ElapsedEventHandler(this.OnTimedout_Handler);
            timer.Start();
        }

        public void Dispose()
        {
            // Stop before Dispose so no further Elapsed events are raised once disposal begins.
            Timer?.Stop();
            Timer?.Dispose();
        }
        private void OnTimedout_Handler(object sender, ElapsedEventArgs e)
        {
            if (onTimedout != null)
                onTimedout();
        }

        private Timer Timer { get { return timer; } set { timer = value; } }

    }
}
