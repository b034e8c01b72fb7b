/*
 * Wraps a System.Timers.Timer that starts as soon as it is constructed and, when it elapses,
 * either calls a given callback or raises onTimedout.
 */
using System;
using System.Timers;

namespace SOLNOTEC.Support
{
    public class SOLNOTECTimer: IDisposable
    {
        public delegate void onElapsed();
        public Action onTimedout;

        private Timer _timer;

        private Timer Timer { get => _timer; set => _timer = value; }

        public SOLNOTECTimer(onElapsed callback, double seconds, bool autoReset = false, bool ms = false)
        {
            // The interval is in seconds unless ms is true: 2.5 gives 2500 ms, or 2.5 ms with ms
            // set. With autoReset false it fires only once.
            Timer = (ms) ? new Timer(seconds) : new Timer(seconds * 1000);
            Timer.Enabled = true;
            Timer.AutoReset = autoReset;
            Timer.Elapsed += (o, e) => { callback(); };
            Timer.Start();
        }

        public SOLNOTECTimer(double seconds, bool autoReset = false, bool ms = false)
        {
            Timer = (ms) ? new Timer(seconds) : new Timer(seconds * 1000);
            Timer.Enabled = true;
            Timer.AutoReset = autoReset;
            // onTimedout is read only when the timer fires, so it can be assigned after
            // construction if that happens before the interval ends.
            Timer.Elapsed += Timer_Elapsed;
            Timer.Start();
        }

        public void Dispose()
        {
            Timer?.Stop();
            Timer?.Dispose();
        }

        private void Timer_Elapsed(object source, ElapsedEventArgs e)
        {
            onTimedout?.Invoke();
        }
    }
}
