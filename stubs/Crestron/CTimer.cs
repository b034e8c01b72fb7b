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
    }
}
