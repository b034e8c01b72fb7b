// Stand-in for Crestron's SDK (Crestron.SimplSharp.CTimer): a timer that calls back once after its due time, on a
// thread-pool thread.
using System.Threading;

namespace Crestron.SimplSharp
{
    public delegate void CTimerCallbackFunction(object userSpecific);

    public class CTimer
    {
        readonly Timer _timer;

        public CTimer(CTimerCallbackFunction callbackFunction, long dueTime)
        {
            _timer = new Timer(_ => callbackFunction(null), null, dueTime, Timeout.Infinite);
        }

        /// <summary>Calls back after dueTime ms, then every repeatPeriod ms until stopped.</summary>
        public CTimer(CTimerCallbackFunction callbackFunction, object userSpecific, long dueTime, long repeatPeriod)
        {
            _timer = new Timer(_ => callbackFunction(userSpecific), null, dueTime, repeatPeriod);
        }

        public void Stop() { _timer.Change(Timeout.Infinite, Timeout.Infinite); }
    }
}
