/*
 * Exposes a relay device as a home/away presence sensor among the platform's paired devices. The
 * constructor sets the device's presentation: a "Person" type, arrive and leave icons, and empty
 * captions with "^Home" and "^Away" as feedback text. It also chooses which prompts are shown,
 * sets the placement defaults, and turns events on and actions off. It then builds a
 * CPLLCSDKDeviceRelay helper over the device, which creates the attributes and properties.
 * Configuration applies finish the setup only while no errors are recorded, and initialize and
 * update calls go to the helper.
 */
extern alias SSNJsonExtensions;

using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.SimplSharp;
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;
using Crestron.DeviceDrivers.EntityModel.Data;


using SOLNOTEC.SDK.Device;
using SSNJsonExtensions::Crestron.SimplSharp.Newtonsoft.Json;
using Definitions = SOLNOTEC.SDK.Platform.Interfaces.Definitions;

using SOLNOTEC.BaseClass.Member;
using SOLNOTEC.BaseClass;
using static SOLNOTEC.SDK.Platform.Member;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedZone : CPLLCSDKPlatformExtension
    {
        #region Constants and Variables
        private const string Paired = "CPLLCSDKPairedPerson";

        #endregion

        #region Properties
        SOLNOTECRelayDevice _device { get; set; }
        CPLLCSDKDeviceRelay _sdk { get; set; }
        #endregion

        public override string ToString()
        {
            return "CPLLCSDKPairedPerson " + _device.Name;
        }

        public CPLLCSDKPairedZone(CPLLCSDKPlatform owner, SOLNOTECRelayDevice device, Boolean testing = false) : base(owner, device.ID)
        {
            Device = device;
            _device = (SOLNOTECRelayDevice)device;
            // Base and Entity are set to this object before the helper is built from Base.
            base.Base = this;
            base.Entity = this;
            isTesting = testing;
            UxCategory = Definitions.DeviceUxCategory.Sensor;
            _device.debugPrefix = "CPLLCSDKZone";

            _device.ui = "Relay";
            _device.hasAuto = false;
            _device.coverType = "Person";
            _device.uiTitle = "";
            _device.iconClose = "icArriveHome";
            _device.textClose = "Home";
            // Close maps to home and open to away. The plain captions stay empty, and only the
            // feedback strings carry "^Home" and "^Away".
            _device.uiClose = "";
            _device.uiCloseFeedback = "^Home";
            
            _device.iconOpen = "icLeaveHome";
            _device.textOpen = "Away";
            _device.uiOpen = "";
            _device.uiOpenFeedback = "^Away";


            // Only the screen and field prompts are on. The click, pin, auto, feedback, tile-only,
            // polling and icon prompts are all off.
            _device.promptScreen = true;
            _device.promptClick = false;
            _device.promptFields = true;
            _device.promptPin = false;
            _device.promptAuto = false;
            _device.promptFeedback = false;
            _device.promptTileOnly = false;
            _device.promptPolling = false;
            _device.promptIcons = false;
            _device.defClick = false;
            _device.defFeedback = false;

            _device.defHome = false;
            _device.defRoom = true;
            _device.defTileOnly = true;
            _device.defAuto = "Off";


            _device.hasEvents = true;
            _device.hasActions = false;

            _device.isExtension = false;



            _sdk = new CPLLCSDKDeviceRelay(Base, _device);
            // Applied values reach this class's ApplyConfigurationItems through the helper's
            // configuration controller.
            _sdk.establishAttributes(ApplyConfigurationItems);
            _sdk.establishProperties();
            establishEventsEnableDisable("Extension");
        }

        /// <summary>
        /// Only the _device field is replaced. The Device property and the helper built in the
        /// constructor are not touched here.
        /// </summary>
        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            _device = (SOLNOTECRelayDevice)device;

        }
        public override void Link()
        {
            onConsole(string.Format("{0} Link {1}", Paired, isTesting.ToString()));
            // In testing only the helper's console is forwarded, since nd's events are not wired
            // here. Exception forwarding is always wired, and each call to Link adds the handlers
            // again.
            if (isTesting == true)
            {
                _name = _device.Name;
                _sdk.onConsole += onConsole;
            }

            _sdk.onException += onException;
            _sdk.Link();

        }


        private string _closedIcon { get; set; }
        private string _closedText { get; set; }
        private string _openedIcon { get; set; }
        private string _openedText { get; set; }

        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole(string.Format("{0}[{1}] ApplyConfiguraitonItems {2}:{3}", Paired, _device.Name, action.ToString(), stepId));
            // An "LMRQ" step returns no errors at once, skipping the base step and the setup.
            if (stepId == "LMRQ") return null;
            base.ApplyConfigurationItems(action, stepId, values);
            // Setup completes only when the base step leaves eDict empty, and polling is refreshed
            // last only when the device polls.
            if (eDict.Count == 0)
            {
                _sdk.RetrieveAttributes();
                _sdk.establishActions();
                _sdk.establishEvents();         
                _sdk.handleInitialization();
                RaiseDefinitionChangedEvent();
                onEnd();
                if (_device.hasPolling) _device.pollingUpdate();
            }
            return handleApplyConfigurationItemsReturn();
        }

        public override void onInitialize()
        {
            _sdk.updateUIInitialize();
        }

        public override void onUpdate()
        {
            // Logs under the "CPLLCSDKPairedPerson" prefix held in Paired, then the helper
            // refreshes the UI.
            onConsole(string.Format("{0}[{1}] onUpdate", Paired, _device.Name));
            _sdk.updateUI();
        }
    }
}
