using System;
using System.Timers;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// Wraps System.Timers.Timer with an interval in seconds; the timer starts as soon as it is
    /// constructed.
    /// </summary>
    public class SOLNOTECTimer : IDisposable
    {
        private Timer _timer { get; set; }
        public Action onTimedout;

        /// <param name="callback">onElapsed handler</param>
        /// <param name="seconds">Time interval in seconds</param>
        /// <param name="autoReset">Optional auto reset boolean</param>
        /// <remarks>
        /// autoReset must be false and the timer manually reset to create a retriggerable timer.
        /// </remarks>
        public SOLNOTECTimer(onElapsed callback, double seconds, bool autoReset = false)
        {
            // Seconds to milliseconds, e.g. 7200 gives 7,200,000 ms. A zero or negative interval
            // throws ArgumentException.
            _timer = new Timer(seconds*1000);
            _timer.Enabled = true;
            // False fires once; true repeats every interval until Dispose.
            _timer.AutoReset = autoReset;
            _timer.Elapsed += (s, a) => { callback?.Invoke(); };
            _timer.Start();
        }

        /// <param name="seconds">Time interval in seconds</param>
        /// <param name="autoReset">Optional auto reset boolean</param>
        /// <remarks>
        /// autoReset must be false and the timer manually reset to create a retriggerable timer.
        /// </remarks>
        public SOLNOTECTimer(double seconds, bool autoReset = false)
        {
            _timer = new Timer(seconds * 1000);
            _timer.Enabled = true;
            _timer.AutoReset = autoReset;
            // onTimedout is read when the timer fires, so a handler attached after construction
            // still runs. It runs on a thread-pool thread.
            _timer.Elapsed += (s, a) => { onTimedout?.Invoke(); };
            _timer.Start();
        }

        /// <summary>
        /// onElapsed handler delegate
        /// </summary>
        public delegate void onElapsed();

        /// <summary>
        /// Implementation if IDisposable
        /// </summary>
        public void Dispose()
        {
            // Stopped before disposal so no further Elapsed is raised.
            _timer?.Stop();
            _timer?.Dispose();
        }
    }
}
