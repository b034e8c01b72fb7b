/*
 * Wraps a System.Timers.Timer that starts as soon as it is constructed. The interval is in seconds
 * unless ms is true. With autoReset false, it fires once. One constructor calls the delegate it is
 * given, and the other raises onTimedout.
 */
using System;
using System.Timers;

namespace SOLNOTEC.Support
{
    public class SOLNOTECTimer : IDisposable
    {
        public delegate void onElapsed();
        public Action onTimedout;
        
        private Timer timer;


        public SOLNOTECTimer(onElapsed callback, double seconds, bool autoReset = false, bool ms = false)
        {
            // Example: seconds 2.5 gives a 2500 ms interval. Timer rejects an interval of zero or
            // less by throwing.
            timer = ms ? new Timer(seconds) : new Timer(seconds * 1000);

            timer.Enabled = true;
            timer.AutoReset = autoReset;
            timer.Elapsed += delegate
            {
                callback();
            };
            this.timer.Start();
        }
        public SOLNOTECTimer(double seconds, bool autoReset = false, bool ms = false)
        {
            this.timer = ms ? new Timer(seconds) : new Timer(seconds * 1000);

            timer.Enabled = true;
            timer.AutoReset = autoReset;
            // If the timer elapses before onTimedout is assigned, nothing is called.
            timer.Elapsed += _Timer_Elapsed;
            this.timer.Start();
        }
        public void Dispose()
        {
            this.timer?.Stop();
            this.timer?.Dispose();
        }
        private void _Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            onTimedout?.Invoke();
        }
    }
}
