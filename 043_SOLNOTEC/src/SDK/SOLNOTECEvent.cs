/*
 * Creates a manually raised event and registers it on the owner's entity inside the constructor,
 * so an instance is usable as soon as it exists. Trigger raises that event with no payload and
 * sends any exception to onException instead of throwing. Removal works by name on the entity, and
 * the static form also drops the entry from the owner's Events.
 */
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using System;
using System.Collections.Generic;

using Crestron.SimplSharp;                          				// For Basic SIMPL# Classes
using Crestron.SimplSharpPro;                       				// For Basic SIMPL#Pro classes

using Crestron.DeviceSupport.Events;
using Crestron.DeviceSupport.Enumerations;
using Crestron.DeviceSupport.Parameters;
using Crestron.DeviceSupport.Resources;
using Crestron.DeviceSupport.Responses;
using Crestron.DeviceSupport.Common;
using Crestron.DeviceSupport.Types;
using Crestron.DeviceSupport.Device;
using Crestron.DeviceSupport.Instance;
using Crestron.DeviceSupport.Templates;
using Crestron.DeviceSupport.Exceptions;
using Crestron.DeviceSupport.Protocol;



namespace SOLNOTEC.SDK
{
    public class SOLNOTECEvent
    {
        public Action<string> onConsole = null;
        public Action<string, Exception> onException = null;

        public string Name { get; set; }
        public string Friendly { get; set; }

        private ReflectedAttributeDriverEntity Entity { get; set; }
        internal ICPLLCOwner Owner { get; set; }
        /// <summary>
        /// The private setter means only the constructor assigns it, so Trigger always raises the
        /// instance created there.
        /// </summary>
        public ManuallyRaisedEventInstance Event { get; private set; }



        /** CONTRUCTOR **/
        public SOLNOTECEvent(ICPLLCOwner owner, string name, string friendly, bool prog = true)
        {
            Owner = owner;
            Name = name;

            Friendly = friendly;
            Entity = Owner.Entity;


            DriverEntityLocalizedString friendlyName = new DriverEntityLocalizedString(friendly);
            DriverEntityEventDefinition eventDef = new DriverEntityEventDefinition(null, friendlyName);
            // prog sets whether the event is programmable, and the list passed here starts empty.
            DriverEntityEventMetadata metadataDef = new DriverEntityEventMetadata(prog, new List<string>());

            Event = new ManuallyRaisedEventInstance(Name, eventDef, metadataDef);

            // Owner.Entity is used without a null check here, unlike in SOLNOTECAction.Create.
            Entity.AddEvent(Owner, Name, Event);



            onConsole?.Invoke(@"[SOLNOTECEvent] -> ." + Name);
        }
        public override string ToString() { return @"Event: " + Name; }
        public void Trigger() {
            try
            {
                onConsole?.Invoke(@"[SOLNOTECEvent Trigger] -> ." + Name);
                // The event is raised with a null argument, so no data travels with it.
                Event.RaiseEvent(null);
            }
            catch (Exception e) {
                onException?.Invoke(@"[SOLNOTECEvent.Trigger] -> Exception", e);
            }
        }

        /// <summary>
        /// Removes whichever event has the given name from the entity, not necessarily this one,
        /// and leaves the owner's Events dictionary untouched.
        /// </summary>
        public void Remove(string name)
        {
            Entity.RemoveEvent(name);
        }

        public static void Remove(ICPLLCOwner owner, string name)
        {
            // Unknown names are ignored, and for known ones the event is removed from the entity
            // first and then from the owner's Events dictionary.
            if (!owner.Events.ContainsKey(name)) { return; }                                                   // if the event doesnt exist, return
            owner.Entity.RemoveEvent(name);
            owner.Events.Remove(name);                                                                         // remove event
        }
    }
}
