/*
 * Creates a manually raised event and registers it on a ReflectedAttributeDriverEntity inside the
 * constructor. The event is labelled with the friendly name and flagged as a programming event
 * when prog is true. Trigger raises it without arguments and reports any exception through
 * onException instead of throwing. Static Remove unregisters by name and drops the caller's
 * dictionary entry.
 */
namespace SOLNOTEC.SDK
{
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using System.Collections.Generic;
using System;
using SOLNOTEC.SDK.Models;

	public class SOLNOTECEvent
	{
		public Action<string> onConsole;
		public Action<string, Exception> onException;

		public string Name { get; set; }
		public string Friendly { get; set; }
		private ReflectedAttributeDriverEntity _entity { get; set; }
		private ManuallyRaisedEventInstance _event;
		
		public SOLNOTECEvent(ReflectedAttributeDriverEntity entity, string name, string friendly, bool prog = true)
		{
			Name = name;
			Friendly = friendly;
            _entity = entity;

            var labels = new DriverEntityLocalizedString(friendly);
            var eventRef = new DriverEntityEventDefinition(null, labels);
            // The empty list is passed as the metadata's string list, so no entries are attached.
            var metadata = new DriverEntityEventMetadata(prog, new List<string>());

			_event = new ManuallyRaisedEventInstance(Name, eventRef, metadata);
			_entity.AddEvent(_entity, Name, _event);
			
			onConsole?.Invoke("SOLNOTECEvent.added() " + Name);
		}

		public override string ToString()
		{
			return "SOLNOTECEvent: " + Name;
		}

		public ManuallyRaisedEventInstance Event
        {
            get { return _event; }
        }

        /// <summary>
        /// Exceptions from RaiseEvent are caught and passed to onException; when that handler is
        /// null they are silently dropped.
        /// </summary>
        public void Trigger()
		{
			try
			{
				onConsole?.Invoke("SOLNOTECEvent.Trigger() -> " + Name);

				//public void RaiseEvent(DriverEntityValue? arguments = null)
				_event.RaiseEvent();
			}
			catch (Exception ex)
			{
				onException?.Invoke("SOLNOTEC Generate exception: ", ex);
			}
        }

		/// <summary>
		/// Removes whatever event has the given name on this entity, which need not be this
		/// instance's Name.
		/// </summary>
		public void Remove(string name)
		{
			_entity.RemoveEvent(name);
		}

		/// <summary>
		/// Does nothing for names absent from the dictionary; otherwise it unregisters the event
		/// from the given entity before removing the entry.
		/// </summary>
		public static void Remove(ReflectedAttributeDriverEntity entity, Dictionary<string, SOLNOTECEvent> events, string name)
        {
            if (!events.ContainsKey(name))
                return;

            entity.RemoveEvent(name);
            events.Remove(name);
        }
	}
}
