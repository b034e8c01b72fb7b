/*
 * Creates one manually raised event on the owner's entity and raises it on demand. The constructor
 * builds a display name from friendly, a definition, and metadata carrying the prog flag and an
 * empty list, then registers the event immediately, with no separate create step. Trigger raises
 * the stored event instance and sends any exception to onException instead of letting it
 * propagate. The static Remove takes the event off the entity and out of owner.Events.
 */
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.SimplSharp;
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

        ReflectedAttributeDriverEntity _entity { get; set; }
        internal ICPLLCOwner _owner { get; set; }

        ManuallyRaisedEventInstance _event { get; set; }

        #region Constructors
        public override string ToString()
        {
            return "SOLNOTECEvent " + Name;
        }


        /// <summary>
        /// Exposes the instance registered in the constructor.
        /// </summary>
        public ManuallyRaisedEventInstance Event
        {
            get { return this._event; }
        }

        public void Trigger()
        {
            try
            {
                this.onConsole?.Invoke("CPLLEvent Trigger " + Name);
                this._event.RaiseEvent();
            }
            catch (Exception e)
            {
                this.onException?.Invoke("SOLNOTECEvent Trigger", e);
            }
        }



        public SOLNOTECEvent(ICPLLCOwner owner, string name, string friendly, bool prog = true)
        {

            this._owner = owner;

            Name = name;
            Friendly = friendly;

            _entity = this._owner.Entity;

            DriverEntityLocalizedString nameDisplayName = new DriverEntityLocalizedString(friendly);


            DriverEntityEventDefinition driverEntityEventDefinition = new DriverEntityEventDefinition(null, nameDisplayName);


            DriverEntityEventMetadata driverEntityEventMetadata = new DriverEntityEventMetadata(prog, new List<string> { });



            this._event = new ManuallyRaisedEventInstance(this.Name, driverEntityEventDefinition, driverEntityEventMetadata);



            this._entity.AddEvent(this._entity, this.Name, this._event);

            this.onConsole?.Invoke("Created Event " + Name);
        }
        #endregion



        /// <summary>
        /// Removes whatever name is given from the captured entity, not necessarily this event, and
        /// leaves owner.Events unchanged.
        /// </summary>
        public void Remove(string name)
        {
            this._entity.RemoveEvent(name);
        }


        /// <summary>
        /// The constructor does not add itself to owner.Events, so this does nothing unless the
        /// caller stored the event there under the same name.
        /// </summary>
        public static void Remove(ICPLLCOwner owner, string name)
        {
            if (!owner.Events.ContainsKey(name))
            {
                return;
            }


            owner.Entity.RemoveEvent(name);

            owner.Events.Remove(name);
        }
    }
}
