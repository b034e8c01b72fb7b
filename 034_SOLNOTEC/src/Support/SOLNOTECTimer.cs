using System;
using System.Timers;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// Custom Timer
    /// </summary>
    public class SOLNOTECTimer : IDisposable
    {
        public delegate void onElapsed();
        public Action onTimedout;
        public Action<string> onConsole;

        private Timer _timer;
        private Timer timer { get => _timer; set => _timer = value; }

        /// <summary>
        /// Recommended usage
        /// SOLNOTECTimer t = new SOLNOTECTimer(callback, seconds);
        /// </summary>
        /// <param name="callback">
        /// Function to execute when the timer expires
        /// onElapsed e = functiontocall
        /// </param>
        /// <param name="seconds">seconds to wait until timer elapses, ms when ms is set</param>
        public SOLNOTECTimer(onElapsed callback, double seconds, bool autoReset = false, bool ms = false)
        {
            // A zero interval creates no timer, so the callback never fires and Dispose has
            // nothing to stop.
            if (seconds == 0) return;

            // The interval is in seconds unless ms is true; for example 2.5 seconds becomes 2500
            // ms.
            timer = ms ? new Timer(seconds) : new Timer(seconds * 1000);
            timer.Enabled = true;
            // With autoReset false the timer fires once; with true it repeats at the interval
            // until disposed.
            timer.AutoReset = autoReset;
            timer.Elapsed += (source, e) => callback();
            timer.Start();

        }
        /// <summary>
        /// This overload has no callback parameter; it signals through onTimedout, which must be
        /// set after construction.
        /// </summary>
        public SOLNOTECTimer(double seconds, bool autoReset = false, bool ms = false)
        {
            if (seconds == 0) return;

            timer = ms ? new Timer(seconds) : new Timer(seconds * 1000);
            timer.Enabled = true;
            timer.AutoReset = autoReset;
            timer.Elapsed += onTimerElapsed;
            timer.Start();
        }

        public void Dispose()
        {
            onConsole?.Invoke("[SOLNOTECTimer] Stopping the timer");
            if (timer != null)
            {
                // Setting Enabled false and stopping before disposal keeps further Elapsed events
                // from being raised.
                timer.Enabled = false;
            }
            timer?.Stop();
            timer?.Dispose();
        }

        void onTimerElapsed(object sender, ElapsedEventArgs e)
        {
            onTimedout?.Invoke();
        }
    }
}
