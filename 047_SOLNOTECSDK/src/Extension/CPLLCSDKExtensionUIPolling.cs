/*
 * Adds a configurable polling interval to a driver. It registers a polling entry with the owner,
 * offers a Polling{id} number attribute bounded by the device's minimum and maximum, and writes
 * the chosen value back to the device's pollingSeconds. It also holds a thread and a timer,
 * exposed through public properties, which Dispose disposes and aborts.
 */
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using System;
using System.Threading;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIPolling : CPLLCSDKExtensionUIBase
    {
        //E V E N T S 

        public Action onPollingTriggered;

        //G L O B A L S

        private Thread _pollThread;
        private SOLNOTECTimer _pollTimer;

        //C O N S T R U C T O R S 

        public CPLLCSDKExtensionUIPolling(ICPLLCOwner owner, SOLNOTECBaseDevice device, int id = 100)
        {
            //constructor

            Owner(owner);
            Device(device);
            ID(id);
        }

        /// <summary>
        /// Public get/set over the thread and timer fields; whatever is assigned here is what
        /// Dispose releases.
        /// </summary>
        public Thread _thread
        {
            get => _pollThread;
            set => _pollThread = value;
        }

        public SOLNOTECTimer _timer
        {
            get => _pollTimer;
            set => _pollTimer = value;
        }

        //M E T H O D S S 

        public override void Dispose()
        {
            //dispose

            onConsole?.Invoke("Dispose() - " + Title() + " destructor");

            _timer?.Dispose();
            _thread?.Abort();
        }


        public override void establishProperties()
        {
            //establish properties

            onConsole?.Invoke("establishProperties() - " + Title() + " [Establish Extender Properites]");

            // Registers polling with the device's current pollingSeconds and two zero arguments.
            Owner().nd.addPolling(Device().pollingSeconds, 0, 0);
        }

        private string getPolling()
        {
            // With the default id of 100, the attribute key is Polling100.
            return String.Format("Polling{0:0}", ID());
        }

        public override void establishAttributes()
        {
            //establish attributes

            onConsole?.Invoke("establishAttributes() - " + Title() + " [Polling Seconds = " + Device().pollingSeconds + "] [Polling Min = " + Device().pollingMin + "] [Polling Max = " + Device().pollingMax + "]");

            // Defaults to the device's pollingSeconds and is bounded by pollingMin and pollingMax.
            Owner().nd.addNumber(getPolling(), "Polling Seconds:", "Polling | ID=1", Device().pollingSeconds, Device().pollingMin, Device().pollingMax, true, false);
        }

        public override void retrieveAttributes()
        {
            //retrieve atributes

            onConsole?.Invoke("retrieveAttributes() - " + Title() + " [Set Extender Attributes]");

            // The stored value is read as a long and narrowed to int, replacing the device's
            // default interval.
            Device().pollingSeconds = (int)Owner().nd.getLong(getPolling());
        }

        /// <summary>
        /// Only logs; no polling actions or events are registered.
        /// </summary>
        public void establishActions(String description = "Extension")
        {
            //establish actions

            onConsole?.Invoke("establishActions() - " + Title() + " [Establish Extender Actions] Description = " + description);
        }

        public void establishEvents(String description = "Extension")
        {
            //establish events

            onConsole?.Invoke("establishEvents() - " + Title() + " [Establish Extender Events] Description = " + description);
        }
    }
}
