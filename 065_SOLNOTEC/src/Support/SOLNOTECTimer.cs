/*
 * Wraps System.Timers.Timer with an interval in seconds, or milliseconds when ms is true, and
 * calls the given callback or onTimedout on each elapse; autoReset decides whether it repeats. A
 * zero interval creates no timer, so it never fires and Dispose does nothing.
 */
using System;
using System.Timers;

namespace SOLNOTEC.Support
{
    public class SOLNOTECTimer : IDisposable
    {
        private Timer _timer { get; set; }
        public Action onTimedout;

        public delegate void onElapsed();

        public SOLNOTECTimer(onElapsed callback, double seconds, bool autoReset = false, bool ms = false)
        {
            if (seconds == 0) return;

            // For example, seconds 30 gives a 30000 ms interval, while ms true with 30 gives 30
            // ms.
            _timer = ms ? new Timer(seconds) : new Timer(seconds * 1000);
            _timer.Enabled = true;
            _timer.AutoReset = autoReset;
            _timer.Elapsed += (s, a) => { callback?.Invoke(); };
            _timer.Start();
        }

        public SOLNOTECTimer(double seconds, bool autoReset = false, bool ms = false)
        {
            if (seconds == 0) return;

            _timer = ms ? new Timer(seconds) : new Timer(seconds * 1000);
            _timer.Enabled = true;
            _timer.AutoReset = autoReset;
            _timer.Elapsed += (s, a) => { onTimedout?.Invoke(); };
            _timer.Start();
        }

        public void Dispose()
        {
            _timer?.Stop();
            _timer?.Dispose();
        }
    }
}
