// Stand-in for Crestron's SDK (Crestron.SimplSharp.Scheduler): named groups of one-off clock events that fire through
// a real timer at their absolute time.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Crestron.SimplSharp.Scheduler
{
    public static class ScheduledEventCommon
    {
        public enum eCallbackReason { NormalExpiration, Snooze }

        internal static readonly Dictionary<string, ScheduledEventGroup> Groups = new Dictionary<string, ScheduledEventGroup>();

        public static bool TryGetEventGroup(string name, out ScheduledEventGroup group)
        {
            lock (Groups) return Groups.TryGetValue(name, out group);
        }
    }

    public class ScheduledEventGroup
    {
        public string Name { get; }
        public Dictionary<string, ScheduledEvent> ScheduledEvents { get; } = new Dictionary<string, ScheduledEvent>();

        public ScheduledEventGroup(string name)
        {
            Name = name;
            lock (ScheduledEventCommon.Groups) ScheduledEventCommon.Groups[name] = this;
        }

        public void ClearAllEvents()
        {
            foreach (var e in ScheduledEvents.Values) e.Disable();
            ScheduledEvents.Clear();
        }

        /// <summary>Nothing is stored between runs here, so there is nothing to load back.</summary>
        public void RetrieveAllEvents() { }
    }

    public class ScheduledEventDateTime
    {
        public DateTime Time { get; private set; }
        public uint Year => (uint)Time.Year;
        public uint Month => (uint)Time.Month;
        public uint Day => (uint)Time.Day;
        public uint Hour => (uint)Time.Hour;
        public uint Minute => (uint)Time.Minute;
        public void SetAbsoluteEventTime(DateTime time) { Time = time; }
    }

    public class ScheduledEvent
    {
        public delegate void UserEventCallBack(ScheduledEvent evt, ScheduledEventCommon.eCallbackReason reason);

        Timer _timer;
        public string Name { get; }
        public string Description { get; set; }
        public ScheduledEventDateTime DateAndTime { get; } = new ScheduledEventDateTime();
        public event UserEventCallBack UserCallBack;

        public ScheduledEvent(string name, ScheduledEventGroup group)
        {
            Name = name;
            group.ScheduledEvents[name] = this;
        }

        public void Enable()
        {
            Disable();
            var due = DateAndTime.Time - DateTime.Now;
            if (due < TimeSpan.Zero) due = TimeSpan.Zero;
            _timer = new Timer(_ => UserCallBack?.Invoke(this, ScheduledEventCommon.eCallbackReason.NormalExpiration), null, due, Timeout.InfiniteTimeSpan);
        }

        public void Disable() { _timer?.Dispose(); _timer = null; }
    }
}
