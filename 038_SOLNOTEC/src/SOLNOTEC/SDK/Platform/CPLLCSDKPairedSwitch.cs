/*
 * Exposes a relay device as an on/off switch among the platform's paired devices. The constructor
 * fixes the device's presentation: power icons, On and Off texts, pin and click enabled, and
 * auto-off counted in minutes. It then hands the device to a CPLLCSDKDeviceRelay helper that
 * builds the attributes and properties. Link forwards the log and exception events. Configuration
 * applies finish the setup only once no errors are recorded, and initialize and update calls go
 * straight to the helper.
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
using SOLNOTEC.BaseClass;
using static SOLNOTEC.SDK.Platform.Member;
using SOLNOTEC.BaseClass.Member;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedSwitch : CPLLCSDKPlatformExtension
    {
        #region Constants and Variables
        const string Paired = "CPLLCSDKPairedSwitch";
        #endregion

        #region Properties
        SOLNOTECRelayDevice _device { get; set; }
        CPLLCSDKDeviceRelay _sdk { get; set; }
        #endregion
        public override string ToString()
        {
            return "CPLLCSDKPairedSwitch " + _device.Name;
        }

        public CPLLCSDKPairedSwitch(CPLLCSDKPlatform owner, SOLNOTECRelayDevice device, Boolean testing = false) : base(owner, device.ID)
        {
            Device = device;
            _device = (SOLNOTECRelayDevice)device;
            // Base and Entity must point at this object before the helper is created, because the
            // helper is built from Base.
            base.Base = this;
            base.Entity = this;
            isTesting = testing;
            UxCategory = Definitions.DeviceUxCategory.Outlet;


            _device.debugPrefix = "CPLLCSDKSwitch";
  
            _device.ui = "Relay";
            _device.hasAuto = false;
            _device.coverType = "Switch";
            _device.uiTitle = "^Switch";
            _device.iconClose = "icPower";
            _device.textClose = "On";
            _device.uiClose = "^On";
            _device.iconOpen = "icPowerDisabled";
            _device.textOpen = "Off";
            _device.uiOpen = "^Off";

            _device.hasClick = true;
            _device.hasPin = true;
            _device.hasTileOnly = true;

            _device.isExtension = false;
            _device.isMinutes = true;
            _device.uiAutoMinutes = "^AutoOffM";
            _device.uiAutoSeconds = "^AutoOffS";

            _device.URL = "https://driver-vendor.example";

            _sdk = new CPLLCSDKDeviceRelay(Base, _device);
            // The helper's configuration controller is given this class's ApplyConfigurationItems,
            // so applied values run the setup below.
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
            // Console forwarding and the name are set only in testing, while exception forwarding
            // is always wired. Each call to Link adds these handlers again with +=.
            if (isTesting == true)
            {
                _name = _device.Name;
                nd.onConsole += onConsole;
                _sdk.onConsole += onConsole;
            }
            nd.onException += onException;
            _sdk.onException += onException;
            _sdk.Link();
        }

        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole(string.Format("{0}[{1}] ApplyConfiguraitonItems {2}:{3}", Paired, _device.Name, action.ToString(), stepId));
            // A step with id "LMRQ" returns no errors at once, without running the base step or
            // any setup.
            if (stepId == "LMRQ") return null;
            base.ApplyConfigurationItems(action, stepId, values);
            // Attributes, actions, events, initialization and the onEnd publish run only when
            // eDict is empty after the base step. Otherwise the recorded errors are returned and
            // the setup waits for a later apply.
            if (eDict.Count == 0)
            {
                _sdk.RetrieveAttributes();
                _sdk.establishActions();
                _sdk.establishEvents();         
                _sdk.handleInitialization();
                // The definition change is announced before onEnd pushes sub-controllers and
                // managed devices. Polling is refreshed last, and only on devices that poll.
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
            _sdk.updateUI();
        }

    }
}
