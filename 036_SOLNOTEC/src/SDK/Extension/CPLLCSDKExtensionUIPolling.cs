using System;
using System.Linq;
using SOLNOTEC.Support;
using SOLNOTEC.BaseClass;
using System.Threading;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// <c>CPLLCSDKExtensionUIPolling</c> Class to be used with an interface extension to handle polling logic
    /// </summary>
    public class CPLLCSDKExtensionUIPolling : CPLLCSDKExtensionUIBase
    {
        const string UIX = "CPLLCSDKXUIPolling";

        public Action onPollingTriggered;
        
        /// <summary>
        /// A value of zero means no polling, per the prompt text.
        /// </summary>
        private const string cPolling = @"Number of seconds between each poll of the devices to make certain Crestron Home is in sync "  +
                                    @"with the device. Should someone decide to control the device external from Crestron Home (i.e. mobile app, manual tap, etc.)."  +
                                    @"  The device requires polling to determine if the device state has changed.  If there is no need to poll set the value to zero.";
       
        /// <summary>
        /// <c>_thread</c> Threading is used to allow polling and control to overlap in time if needed
        /// </summary>
        public Thread _thread { get; set; }
        /// <summary>
        /// <c>_timer</c> Timer is used when the device does not poll.  If control is active then any ontrol would be blocked
        /// </summary>
        public SOLNOTECTimer _timer { get; set; }

        /// <summary>
        /// <c>CPLLCSDKExtensionUIPolling</c> Constructor
        /// </summary>
        /// <param name="owner">Reference to the extension's owner.  Typically the device</param>
        /// <param name="device">Crestron backplane to request services from.</param>
        /// <param name="id">Optional id.  Must be unique from all other extensions created.  Needed for multiple like extensions</param>
        public CPLLCSDKExtensionUIPolling(ICPLLCOwner owner, SOLNOTECBaseDevice device, int id=100)
            : base()
        {
            this._owner = owner;
            this._device = device;

            this._id = id;
        } // CPLLCSDKExtensionUIPolling


        /// <summary>
        /// <c>Dispose</c> Clean up memory for unmanaged elements
        /// </summary>
        public override void Dispose()
        {
            onConsole?.Invoke($"CPLLCSDKXUIPolling[" + _type + "] Dispose");

            _timer?.Dispose();
            // Thread.Abort raises ThreadAbortException on the polling thread, so code running
            // there can be interrupted anywhere.
            _thread?.Abort();
           
        } //Dispose

        /// <summary>
        /// <c>establishProperties</c> establish the additional programmatic property values
        /// </summary>
        public override void establishProperties()
        {
            onConsole?.Invoke("CPLLCSDKXUIPolling[" + _type + "] establishProperties");

            // Registers the polling setting with the device's default seconds and zero for the
            // other two arguments.
            _owner.nd.addPolling(_device.pollingSeconds, 0,0);
        } //establishProperties

        /// <summary>
        /// The key has the id padded to three digits, so the default id 100 gives "100Seconds".
        /// </summary>
        private string getPolling() { return string.Format("{0:000}Seconds",_id); }

        /// <summary>
        /// <c>establishAttributes</c> prepare the serialization of the attributes
        /// </summary>
        public override void establishAttributes()
        {
            onConsole?.Invoke($"{UIX}[{_type}] establishAttributes {_device.pollingSeconds}:{_device.pollingMin}:{_device.pollingMax}");

            // The allowed range comes from the device's pollingMin and pollingMax, with
            // pollingSeconds as the default.
            _owner.nd.addNumber(this.getPolling(), "Polling Seconds", cPolling, _device.pollingSeconds, _device.pollingMin, _device.pollingMax, true, false);
        } //establishAttributes

        /// <summary>
        /// <c>retrieveAttributes</c> load the existing property values
        /// </summary>
        public override void retrieveAttributes()
        {
            onConsole?.Invoke("CPLLCSDKXUIPolling[" + _type + "] retrieveAttributes");

            // Overwrites the device default with the configured value, narrowed from long to int.
            _device.pollingSeconds = (int)_owner.nd.getLong(this.getPolling());
        } //retrieveAttributes

        /// <summary>
        /// <c>establishActions</c> method to create actions and associate them with an extension
        /// </summary>
        public void establishActions(string description = "Extension")
        {
            onConsole?.Invoke("CPLLCSDKXUIPolling[" + _type + "] establishActions " + description);
        } // establishActions

        /// <summary>
        /// <c>establishEvents</c> method to create the list of events available from an extension
        /// </summary>
        public void establishEvents(string description = "Extension")
        {
            onConsole?.Invoke("CPLLCSDKXUIPolling[" + _type + "] establishEvents " + description);


        } //establishEvents
    }
} //SOLNOTEC.SDK.Extension
