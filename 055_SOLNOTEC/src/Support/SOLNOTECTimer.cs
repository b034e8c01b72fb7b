/*
 * Runs a System.Timers.Timer for a number of seconds, then calls the delegate given to the
 * constructor or the onTimedout action, once unless autoReset is true. The timer starts inside the
 * constructor, so an onTimedout assigned after an interval has elapsed misses that firing.
 */
using Crestron.SimplSharp;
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
            // Seconds become milliseconds: 2.5 gives a 2500 ms interval.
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
