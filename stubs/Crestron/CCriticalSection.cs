// Stand-in for Crestron's SDK (Crestron.SimplSharp.CCriticalSection): a lock that one thread holds at a time.
using System.Threading;

namespace Crestron.SimplSharp
{
    public class CCriticalSection
    {
        public void Enter() { Monitor.Enter(this); }
        public void Leave() { Monitor.Exit(this); }
    }
}
