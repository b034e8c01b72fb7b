/*
 * Wraps System.Timers.Timer to call back after a number of seconds, either once or repeatedly. One
 * constructor takes a callback; the other raises the public onTimedout, which can be assigned
 * after construction because it is read at each elapse.
 */
using System;
using Timer = System.Timers.Timer;

namespace SOLNOTEC.Support
{
    public class SOLNOTECTimer: IDisposable
    {
        public delegate void onElapsed();

        public Action onTimedout;


        public SOLNOTECTimer(onElapsed callback, double seconds, bool autoReset = false)
        {
            // Seconds are converted to milliseconds, so 30 becomes 30000. Elapsed runs on a
            // thread-pool thread, so callbacks do not run on the creating thread.
            _timer = new Timer(seconds * 1000);
            _timer.Enabled = true;
            _timer.AutoReset = autoReset;

            _timer.Elapsed += (s, a) =>
            {
                callback?.Invoke();
            };

            _timer.Start();
        }

        public SOLNOTECTimer(double seconds, bool autoReset = false)
        {
            _timer = new Timer(seconds * 1000);
            _timer.Enabled = true;
            _timer.AutoReset = autoReset;

            _timer.Elapsed += (s, a) =>
            {
                onTimedout?.Invoke();
            };

            _timer.Start();
        }

        private Timer _timer { get; set; }

        public void Dispose()
        {
            _timer?.Stop();
            _timer?.Dispose();
        }
    }
}
