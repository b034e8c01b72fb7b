/*
 * Schedules named one-off events in a Crestron scheduled-event group and forwards each firing to
 * onEventTriggered as a DateTime. schedulerReset must run first: it finds or creates the group and
 * clears its events, and scheduleEvent then adds or updates events in that group.
 */
using System;
using Crestron.SimplSharp.Scheduler; 

namespace SOLNOTEC.Support
{
    public class Scheduler
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<DateTime> onEventTriggered = null;
        private ScheduledEventGroup _clock = null;

        public Scheduler(string group)
        {
            try
            {
            }
            catch (Exception ex)
            {
                onException?.Invoke("SCHEDULER Constructor", ex);
            }
        }

        public void schedulerReset(string group)
        {
            // TryGetEventGroup leaves _clock null when no group of that name exists, in which case
            // a new group is created.
            ScheduledEventCommon.TryGetEventGroup(group,out _clock);
            if (_clock == null)
                _clock = new ScheduledEventGroup(group);
            
            _clock.ClearAllEvents();
            _clock.RetrieveAllEvents();
            return;
        }

        /// <summary>
        /// Before schedulerReset has run, _clock is null, and the resulting exception is reported
        /// through onException instead of being thrown.
        /// </summary>
        public void scheduleEvent(string name, DateTime datetime)
        {
            try
            {
                ScheduledEvent schedItem = null;
                // A name already in the group is updated in place rather than added a second time.
                if(_clock.ScheduledEvents.ContainsKey(name))
                   schedItem = _clock.ScheduledEvents[name];
                else
                   schedItem = new ScheduledEvent(name, _clock);

                schedItem.Description = name;
                schedItem.DateAndTime.SetAbsoluteEventTime(datetime);
                // Any earlier subscription is removed first, so rescheduling the same name
                // keeps a single handler.
                schedItem.UserCallBack -= handleEventFired;
                schedItem.UserCallBack += handleEventFired;
                schedItem.Enable();
            }
            catch (Exception ex)
            {
                onException?.Invoke("SCHEDULER scheduleEvent", ex);
            }
        }

        void handleEventFired(ScheduledEvent evt, ScheduledEventCommon.eCallbackReason reason)
        {
            try
            {
                var evtDate = evt.DateAndTime;
                // Only the event's date, hour and minute are used, so the reported DateTime always
                // has zero seconds; the callback reason is ignored.
                var dt = new DateTime((int)evtDate.Year, (int)evtDate.Month, (int)evtDate.Day, (int)evtDate.Hour, (int)evtDate.Minute, 00);
                onEventTriggered?.Invoke(dt);
            }
            catch (Exception ex)
            {
                onException?.Invoke("SCHEDULE handleEventFired", ex);
            }
        }
    }
}
