/*
 * Creates and registers a manually raised event on the entity during construction, so there is no
 * separate create step. Trigger raises it with no arguments and routes any exception to
 * onException rather than throwing. The static Remove unregisters an event by name only when it is
 * present in the caller's dictionary, and drops it from that dictionary too.
 */
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using System;
using System.Collections.Generic;

namespace SOLNOTEC.SDK
{
    public class SOLNOTECEvent
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;

        public string Name { get; set; }
        public string Friendly { get; set; }

        private ReflectedAttributeDriverEntity _entity { get; set; }
        private ManuallyRaisedEventInstance _event { get; set; }

        public override string ToString()
        {
            return "SOLNOTECEvent " + Name;
        }

        public ManuallyRaisedEventInstance Event
        {
            get { return _event; }
        }

        public void Trigger()
        {
            try
            {
                onConsole?.Invoke("CPLLEvent Trigger " + Name);
                _event.RaiseEvent(null);
            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECEvent Trigger", ex);
            }
        }

        public SOLNOTECEvent(
            ReflectedAttributeDriverEntity entity,
            string name,
            string friendly,
            bool prog = true
            )
        {
            Name = name;
            Friendly = friendly;
            _entity = entity;

            // The friendly name becomes the title with no translation key, unlike
            // SOLNOTECAction.Create, which can use the name as one.
            DriverEntityLocalizedString title = new DriverEntityLocalizedString(friendly, null);
            DriverEntityEventDefinition definition = new DriverEntityEventDefinition(null, title);
            // prog is passed as the first metadata flag, alongside an empty list.
            DriverEntityEventMetadata metadata = new DriverEntityEventMetadata(prog, new List<string>());
            _event = new ManuallyRaisedEventInstance(Name, definition, metadata);
            _entity.AddEvent(_entity, Name, _event);
            onConsole?.Invoke("Created Event " + Name);
        }

        public void Remove(string name)
        {
            _entity.RemoveEvent(name);
        }

        public static void Remove(ICPLLCOwner owner, string name) => Remove(owner.Entity, owner.Events, name);

        // quick remove extension
        public static void Remove(ReflectedAttributeDriverEntity entity,
            Dictionary<string, SOLNOTECEvent> events, string name)
        {
            // Names not in the dictionary return without touching the entity.
            if (!events.ContainsKey(name)) { return; }
            entity.RemoveEvent(name);
            events.Remove(name);
        }
    }
}
