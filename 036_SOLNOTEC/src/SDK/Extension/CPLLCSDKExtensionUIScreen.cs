/*
 * Adds two per-device booleans to the configuration, one for the Home screen and one for the Room
 * screen, and copies them onto the device's hasHome and hasRoom flags. It adds no markup,
 * properties, actions or events of its own.
 */
using SOLNOTEC.BaseClass;

using Crestron.DeviceDrivers.EntityModel;
using Newtonsoft.Json;
using System.Collections.Concurrent;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIScreen : CPLLCSDKExtensionUIBase
    {
        #region Configuration
        private const string UIX = "CPLLCSDKXUIScreen";
        /// <summary>
        /// Takes a single id, which both configuration keys are built from.
        /// </summary>
        public const int totalIDs = 1;
        /// <summary>
        /// Help text shown beside the Home screen checkbox.
        /// </summary>
        private const string cHome = "Checked to show on Home screen.  If checked, the Tile Clickable and Only Tile Display settings will be ignored.  Crestron Home does not allow clickable actions when the tile is displayed on the Home Screen.";
        #endregion

        #region Constructor
        public CPLLCSDKExtensionUIScreen(ICPLLCOwner owner, SOLNOTECBaseDevice device, int id)
        {
            _owner = owner;
            _device = device;
            _type = _device.coverType;
            _id = id;
        }

        public override void Dispose()
        {
            onConsole?.Invoke(UIX + "[" + _type + "] " + "Dispose");
        }
        #region UI Establishment
        public override void establishProperties()
        {
            onConsole?.Invoke(UIX + "[" + _type + "] " + "establishProperties");
        }
        /// <summary>
        /// With id 3, getHome yields "003scRoom" and getRoom yields "003scHome". retrieveAttributes
        /// reads back through the same two methods, so each value returns to the field it was
        /// stored under.
        /// </summary>
        private string getHome() { return string.Format("{0:000}scRoom", _id); }
        private string getRoom() { return string.Format("{0:000}scHome", _id); }
        public override void establishAttributes()
        {
            onConsole?.Invoke($"{UIX}[{_type}] establishAttributes {_device.promptScreen}:{_device.hasUi}");
            // Both checkboxes are registered only when the device has a UI and prompts for screen
            // placement; their defaults come from defHome and defRoom.
            if (!_device.hasUi || !_device.promptScreen) return;
            _owner.nd.addBoolean(getHome(),"Show on Home Screen", cHome, _device.defHome);
            _owner.nd.addBoolean(getRoom(),"Show in Room Screen", "Checked to show in Room screen", _device.defRoom);
        }

        public override void retrieveAttributes()
        {
            onConsole?.Invoke(UIX + "[" + _type + "] " + "retrieveAttributes");
            // These reads do not check hasUi or promptScreen, unlike the registration above.
            _device.hasHome = _owner.nd.getBool(getHome());
            _device.hasRoom = _owner.nd.getBool(getRoom());
        }

        public override void establishActions()
        {
            onConsole?.Invoke($"{UIX}[{_type}] establishActions {_isList}");
        }
        public override void establishEvents()
        {
            onConsole?.Invoke(UIX + _type + "] " + "establishEvents");
        }
        #endregion

        #region UI Creation
        /// <summary>
        /// Returns an empty string, so this extension adds nothing to the generated layout.
        /// </summary>
        public override string createUI(int indent)
        {
            onConsole?.Invoke($"{UIX}{_type}] createUI {indent}");
            return "";
        }
        #endregion

        public override void initializeUI()
        {
            onConsole?.Invoke(UIX + "[" + _type + "] " + "initializeUI");
            _isInitialized = true;
        }
        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke(UIX + "[" + _type + "] " + "updateUI");
            // Nothing is shown or hidden here; the visible and enabled arguments are ignored and
            // the call only marks the extension initialized.
            if (!_isInitialized) initializeUI();
        }
        #endregion
    }
}
