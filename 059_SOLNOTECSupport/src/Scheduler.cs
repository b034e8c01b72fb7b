/*
 * Places named events at absolute times in a Crestron scheduled event group and reports each
 * firing through onEventTriggered. schedulerReset must run first, since it alone sets the group;
 * scheduleEvent then adds or updates an event by name, and handleEventFired turns the fired
 * event's time into a DateTime.
 */
using System;
using Crestron.SimplSharp.Scheduler;
using SOLNOTEC.Support;
using Crestron.SimplSharp;

namespace SOLNOTEC.Support
{
    public class Scheduler
    {
        public Action<string> onConsole; //console object
        public Action<string, Exception> onException; //To be used as callback
        public Action<DateTime> onEventTriggered;
        ScheduledEventGroup _clock;
        /// <summary>
        /// The group argument is not stored; schedulerReset picks the group.
        /// </summary>
        public Scheduler(string group)
        {
            try { }
            catch (Exception e)
            {
                onException?.Invoke("SCHEDULER Constructor", e);
            }
        }
        public void schedulerReset(string group)
        {
            // An existing group with that name is reused, otherwise one is created; its events are
            // then cleared.
            if (!ScheduledEventCommon.TryGetEventGroup(group, out _clock)) _clock = new ScheduledEventGroup(group);
            _clock.ClearAllEvents();
            _clock.RetrieveAllEvents();
        }
        /// <summary>
        /// Scheduling a name that already exists moves that event to the new time instead of adding
        /// a second one; failures, including a call before schedulerReset, go to onException.
        /// </summary>
        public void scheduleEvent(string name, DateTime datetime)
        {
            try
            {


                ScheduledEvent clockEvent = null;
                //see if event already exists
                if (_clock.ScheduledEvents.ContainsKey(name))
                    clockEvent = _clock.ScheduledEvents[name]; //Take existing
                else
                    clockEvent = new ScheduledEvent(name, _clock);  //Create new

                clockEvent.Description = name;
                clockEvent.DateAndTime.SetAbsoluteEventTime(datetime);                  //Set clock
                // Taken off first, so rescheduling the same name keeps one handler and fires once.
                clockEvent.UserCallBack -= new ScheduledEvent.UserEventCallBack(handleEventFired);
                clockEvent.UserCallBack += new ScheduledEvent.UserEventCallBack(handleEventFired); //trigger on timer expiry
                clockEvent.Enable();
            }
            catch (Exception e)
            {
                onException?.Invoke("SCHEDULER scheduleEvent", e);
            }
        }
        private void handleEventFired(ScheduledEvent evt, ScheduledEventCommon.eCallbackReason reason)
        {
            try
            {
                ScheduledEventDateTime time = evt.DateAndTime;
                // Seconds are set to zero and the callback reason is not used, so an event set for
                // 14:30:45 reports 14:30:00.
                onEventTriggered?.Invoke(new DateTime((int)time.Year, (int)time.Month, (int)time.Day, (int)time.Hour, (int)time.Minute, 0));
            }
            catch (Exception e)
            {
                onException?.Invoke("SCHEDULE handleEventFired", e);
            }
        }
    }
}
