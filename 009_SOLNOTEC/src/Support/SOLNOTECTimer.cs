/*
 * Wraps System.Timers.Timer to run a callback after a delay given in seconds; for example, 2.5
 * becomes 2500 ms. The first constructor calls the passed delegate. The second raises onTimedout,
 * which is read only when the timer fires, so it can be assigned after construction. With
 * autoReset false either form fires once, and callbacks run on a thread-pool thread.
 */
using System;
using System.Timers;

namespace SOLNOTEC.Support
{
    public class SOLNOTECTimer : IDisposable
    {
        public delegate void onElapsed();
        public Action onTimedout;

        public SOLNOTECTimer(onElapsed callback, double seconds, bool autoReset = false)
        {
            _timer = new Timer( seconds * 1000 );
            _timer.Enabled = true;
            _timer.AutoReset = autoReset;
            _timer.Elapsed += (object s, ElapsedEventArgs a) => { callback?.Invoke(); };
            _timer.Start();
        }

        public SOLNOTECTimer(double seconds, bool autoReset = false )
        {
            _timer = new Timer( seconds * 1000 );
            _timer.Enabled = true;
            _timer.AutoReset = autoReset;
            _timer.Elapsed += (object s, ElapsedEventArgs a) => { onTimedout?.Invoke(); };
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
