/*
 * Supplies configuration entries for a cover's transition times and copies the stored values back
 * onto the device. It acts only when the device implements ICPLLCTransition and its
 * promptTransition flag is set; otherwise establishAttributes and retrieveAttributes return at
 * once. It registers no properties or actions and adds no UI markup, so apart from those two
 * settings it only logs.
 */
using SOLNOTEC.BaseClass;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUITransitions : CPLLCSDKExtensionUIBase
    {
        private const string UIX = "CPLLCSDKXUITransitions";

        /// <summary>
        /// Uses no ids of its own. TriState adds nothing to id after creating it, so these keys
        /// share the OCS id.
        /// </summary>
        public const int totalIDs = 0;

        private const string cOCSeconds = "Number of seconds it takes to transition" +
            " between fully opened and fully closed.";
        private const string cCOSeconds = "Number of seconds it takes to transition" +
            " between fully closed and fully opened.";

        public CPLLCSDKExtensionUITransitions(ICPLLCOwner owner, SOLNOTECBaseDevice device, int id,
                bool isList = false)
        {
            _owner = owner;
            _device = device;
            _type = _device.coverType;
            _id = id;
            _isList = isList;
        }

        public override void Dispose()
        {
            onConsole?.Invoke("CPLLCSDKXUITransitions[" + _type + "] Dispose");
        }

        public override void establishProperties()
        {
            onConsole?.Invoke("CPLLCSDKXUITransitions[" + _type + "] establishProperties");
        }

        /// <summary>
        /// With id 3 the keys are 003trOC and 003trCO.
        /// </summary>
        private string getOC()
        {
            return string.Format("{0:000}trOC", _id);
        }

        private string getCO()
        {
            return string.Format("{0:000}trCO", _id);
        }

        public override void establishAttributes()
        {
            onConsole?.Invoke(string.Format("{0}[{1}] establishAttributes {2}", UIX,
                    _type, _device.promptTransition));

            ICPLLCTransition transDevice = _device as ICPLLCTransition;

            if (transDevice == null || !_device.promptTransition)
                return;

            // Defaults come from the device's current times, narrowed to int. The closed-to-opened
            // entry is seeded from transitionClose and the opened-to-closed entry from
            // transitionOpen.
            _owner.nd.addNumber(getCO(), "Seconds between Fully Closed/Opened",
                    cCOSeconds, (int)transDevice.transitionClose);
            _owner.nd.addNumber(getOC(), "Seconds between Fully Opened/Closed",
                   cOCSeconds, (int)transDevice.transitionOpen);
        }

        public override void retrieveAttributes()
        {
            onConsole?.Invoke(string.Format("{0}[{1}] retrieveAttributes {2}", UIX,
                    _type, _device.promptTransition));

            ICPLLCTransition transDevice = _device as ICPLLCTransition;

            if (transDevice == null || !_device.promptTransition)
                return;

            // Reads the values back as longs, using the same pairing that created the entries.
            transDevice.transitionOpen = _owner.nd.getLong(getOC());
            transDevice.transitionClose = _owner.nd.getLong(getCO());
        }

        public override void establishActions()
        {
            onConsole?.Invoke(string.Format("{0}[{1}] establishActions {2}",
                    UIX, _type, _isList));
        }

        public override void establishEvents()
        {
            onConsole?.Invoke(UIX + _type + "] establishEvents");

        }

        public override string createUI(int indent)
        {
            onConsole?.Invoke(string.Format("{0}{1}] createUI {2}",
                    UIX, _type, indent));

            // Returns an empty string, adding nothing to the enclosing UI.
            return "";
        }

        public override void initializeUI()
        {
            onConsole?.Invoke("CPLLCSDKXUITransitions[" + _type + "] initializeUI");

            _isInitialized = true;
        }

        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke("CPLLCSDKXUITransitions[" + _type + "] updateUI");

            // The first update runs initializeUI, which here only sets the flag.
            if (!_isInitialized)
                initializeUI();
        }
    }
}
