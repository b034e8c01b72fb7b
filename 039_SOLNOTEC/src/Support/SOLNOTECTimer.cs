/*
 * Wraps System.Timers.Timer with an interval given in seconds, or in milliseconds when ms is true,
 * and starts it at once. One constructor calls a supplied callback on each elapse and the other
 * raises onTimedout. AutoReset defaults to false, so by default the timer fires once.
 */
using System;
using System.Timers;

namespace SOLNOTEC.Support {
    public class SOLNOTECTimer : IDisposable {
        public delegate void onElapsed();
        public Action onTimedout;
        private System.Timers.Timer _timer;

        public SOLNOTECTimer(onElapsed callback, double seconds, bool autoReset = false, bool ms = false) {
            // For example, seconds 2.5 gives a 2500 ms interval, while with ms true the same value
            // means 2.5 ms.
            this._timer = ms? new System.Timers.Timer(seconds) : new System.Timers.Timer(seconds * 1000);
            this._timer.Enabled = true;
            this._timer.AutoReset = autoReset;
            this._timer.Elapsed += (o, e) => { callback(); };
            this._timer.Start();
        }
        public SOLNOTECTimer(double seconds, bool autoReset = false, bool ms = false) {
            this._timer = ms ? new System.Timers.Timer(seconds) : new System.Timers.Timer(seconds * 1000);
            this._timer.Enabled = true;
            this._timer.AutoReset = autoReset;
            this._timer.Elapsed += TimesOut;
            this._timer.Start();
        }
        public void Dispose() {
            this._timer?.Stop();
            this._timer?.Dispose();
        }
        private void TimesOut(object source, ElapsedEventArgs e) {
            onTimedout?.Invoke();
        }
    }
}
