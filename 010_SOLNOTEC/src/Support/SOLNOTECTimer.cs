/*
 * Runs a one-shot or repeating timer given in seconds and reports each elapse either to a callback
 * passed in or to the onTimedout hook; Dispose stops and releases it.
 */
using Timer = System.Timers.Timer;

namespace SOLNOTEC.Support {
    public class SOLNOTECTimer : System.IDisposable
    {
        public delegate void onElapsed();
        public System.Action onTimedout;

        public SOLNOTECTimer(onElapsed callback, double seconds, bool autoReset = false) {
            // Seconds become milliseconds, so 2.5 gives 2500; 0 or less makes the Timer
            // constructor throw.
            _timer = new Timer(seconds * 1000);
            _timer.Enabled = true;
            _timer.AutoReset = autoReset;
            _timer.Elapsed += (s, a) => { callback?.Invoke(); };
            _timer.Start();
        }

        /// <summary>
        /// The timer is already running when this returns, so onTimedout must be set before the
        /// first interval ends.
        /// </summary>
        public SOLNOTECTimer(double seconds, bool autoReset=false) {
            _timer = new Timer(seconds * 1000);
            _timer.Enabled = true;
            _timer.AutoReset = autoReset;
            _timer.Elapsed += (s, a) => { onTimedout?.Invoke(); };
            _timer.Start();
        }
        Timer _timer { get; set; }

        public void Dispose() {
            _timer?.Stop();
            _timer?.Dispose();
        }
    }
}
