using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// Non-visual control that stores whether the device appears on the home page and on the room
    /// page. It adds no UI markup and needs no actions or events.
    /// </summary>
    public class CPLLCSDKExtensionUIScreen : CPLLCSDKExtensionUIBase
    {
        public const int totalIDs = 1;

        public CPLLCSDKExtensionUIScreen(ICPLLCOwner owner, SOLNOTECBaseDevice device, int id)
        {
            Owner = owner;
            Device = device;
            CoverType = Device.coverType;

            DataTypeId = id;
        }

        // ---------------------------------------------------------------------------------------------
        // Overridden Base Class Public Members
        // ---------------------------------------------------------------------------------------------

        // **EVENT*************************************************************************************
        // PURPOSE: To dispose of this UI element and release all resources consumed
        // CALLED BY: This Device at Device Deconstruction
        // ---------------------------------------------------------------------------------------------
        public override void Dispose()
        {
            onConsole?.Invoke("[" + ControlName + "_US] Disposing UI Screen");
        }

        public override void establishProperties()
        {
            onConsole?.Invoke("[" + ControlName + "_US] Screen UI Establishing Properties");
        }

        private string getHomeKey()
        {
            return $"{ControlID}.isHome";
        }

        private string getRoomKey()
        {
            return $"{ControlID}.hasRoom";
        }

        public override void establishAttributes()
        {
            onConsole?.Invoke($"[_US] {ControlName} Establishing UI Attributes - Prompt Screen: {Device.promptScreen}, Has UI: {Device.hasUi}");

            // The prompts are registered only when the device has a UI and asks for the screen
            // prompts.
            if (!Device.hasUi || !Device.promptScreen)
            {
                return;
            }

            Owner.nd.addBoolean(getHomeKey(), "Is covered by Home Page?", "Covered by the Home Page?", Device.defHome, true, false);
            Owner.nd.addBoolean(getRoomKey(), "Is covered by Room Page?", "Covered by the Room Page?", Device.defRoom, true, false);
        }


        /// <summary>
        /// The values are read back unconditionally, even when establishAttributes skipped
        /// registering them, so this depends on getBool handling keys that were never added.
        /// </summary>
        public override void retrieveAttributes()
        {
            onConsole?.Invoke("[" + ControlName + "_US] Screen UI Establishs Retrieval");


            Device.hasHome = Owner.nd.getBool(getHomeKey());
            Device.hasRoom = Owner.nd.getBool(getRoomKey());
        }

        // **EVENT*************************************************************************************
        // PURPOSE: To establish the Device Driver Actions for this device type
        // ---------------------------------------------------------------------------------------------
        public override void establishActions()
        {
            onConsole?.Invoke($"[_UIRL] {ControlName} Establishing {IsList} Actions ");
        }


        // **EVENT*************************************************************************************
        // PURPOSE: To establish the Device Driver Events for this device type
        // ---------------------------------------------------------------------------------------------
        public override void establishEvents()
        {
            onConsole?.Invoke("[" + ControlName + "_US] Screen UI Establishing Events");
        }

        // ---------------------------------------------------------------------------------------------
        // Public User Interface Core Functionality Services
        // ---------------------------------------------------------------------------------------------

        // **EVENT*************************************************************************************
        // PURPOSE: To create the user interface definition; the screen adds none
        // ---------------------------------------------------------------------------------------------
        public override string createUI(int indent)
        {
            onConsole?.Invoke($"[_US] {ControlName} Establishing UI - IndentA: {indent}");
            return string.Empty;
        }

        // **EVENT*************************************************************************************
        // PURPOSE: To establish the initial values shown on the UI
        // ---------------------------------------------------------------------------------------------
        public override void initializeUI()
        {
            onConsole?.Invoke("[" + ControlName + "_US] Screen UI Establishing Initializations");

            // Set the InitlaizedUI event flag to true
            IsUIInitlaized = true;
        }

        // **EVENT*************************************************************************************
        // PURPOSE: To update the Dynamic Display Values on the UI
        // ---------------------------------------------------------------------------------------------
        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke("[" + ControlName + "_US] Updating UI");

            // Invoke the device UI initialization if the UI has not been initlaized
            if (!IsUIInitlaized)
            {
                initializeUI();
            }
        }
    }
}
