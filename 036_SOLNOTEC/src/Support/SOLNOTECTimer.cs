/*
 * Wraps System.Timers.Timer to run a callback after a delay given in seconds, or in milliseconds
 * when ms is true, either once or repeatedly when autoReset is true. One constructor takes the
 * callback as a delegate; the other raises onTimedout instead. A delay of zero creates no timer,
 * so it never fires and Dispose does nothing.
 */
using System;
using System.Timers;

namespace SOLNOTEC.Support
{
    public class SOLNOTECTimer : IDisposable
    {
        public Action onTimedout;
        public Action<string> onConsole;
        private Timer _timer { get; set; }
        public delegate void onElapsed();

        public SOLNOTECTimer(onElapsed callback, double seconds, bool autoReset = false, bool ms = false)
        {
            if (seconds == 0) return;

            // e.g. seconds 60 becomes a 60000 ms interval; with ms true, 60 means 60 ms.
            _timer = ms ? new Timer(seconds) : new Timer(seconds * 1000);
            _timer.Enabled = true;
            _timer.AutoReset = autoReset;
            _timer.Elapsed += new ElapsedEventHandler((object s, ElapsedEventArgs a) =>
            {
                callback?.Invoke();
            });
            _timer.Start();
        }

        public SOLNOTECTimer(double seconds, bool autoReset = false, bool ms = false)
        {
            if (seconds == 0) return;

            _timer = ms ? new Timer(seconds) : new Timer(seconds * 1000);
            _timer.Enabled = true;
            _timer.AutoReset = autoReset;
            _timer.Elapsed += new ElapsedEventHandler((object s, ElapsedEventArgs a) =>
            {
                // Elapsed runs on a thread-pool thread, so handlers run off the thread that
                // created the timer.
                onTimedout?.Invoke();
            });
            _timer.Start();
        }

        public void Dispose()
        {
            onConsole?.Invoke("SOLNOTECTimer Dispose");
            if (_timer != null) _timer.Enabled = false;
            _timer?.Stop();
            _timer?.Dispose();
        }
    }
}
