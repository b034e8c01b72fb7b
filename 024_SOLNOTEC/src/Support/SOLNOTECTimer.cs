/*
 * Wraps a System.Timers.Timer that fires once after a number of seconds, or repeatedly when
 * autoReset is true. Each elapse goes either to the callback given to the constructor or to the
 * onTimedout delegate.
 */
using System;
using System.Timers;

namespace SOLNOTEC.Support
{
    public class SOLNOTECTimer : IDisposable
    {
        public Action onTimedout;
        private Timer _timer { get; set; }

        public SOLNOTECTimer(onElapsed callback, double seconds, bool autoReset = false)
        {
            // Seconds are converted to milliseconds: 2.5 gives 2500.
            _timer = new Timer(seconds * 1000);
            _timer.Enabled = true;
            _timer.AutoReset = autoReset;
            _timer.Elapsed += (object sender, ElapsedEventArgs e) =>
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
            _timer.Elapsed += TimeOutHandler;
            _timer.Start();
        }

        public void Dispose()
        {
            _timer?.Stop();
            _timer?.Dispose();
        }

        private void TimeOutHandler(object sender, ElapsedEventArgs e)
        {
            onTimedout?.Invoke();
        }

        public delegate void onElapsed();
    }
}
