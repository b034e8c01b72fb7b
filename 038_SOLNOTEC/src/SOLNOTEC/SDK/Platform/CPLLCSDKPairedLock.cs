/*
 * Presents a lock device through the tri-state helper, labelling its states Locked and Unlocked
 * with Locking and Unlocking in between and no stop state. The constructor sets labels, icons,
 * capability flags and defaults on the device, then builds CPLLCSDKDeviceTriState from it with
 * ApplyConfigurationItems as the configuration callback. When a configuration pass leaves eDict
 * empty, the helper rereads its attributes and builds actions, events and initial state before the
 * definition is republished. Link wires logging and links the helper, and onInitialize and
 * onUpdate forward to the helper's UI refresh.
 */
using SOLNOTEC.SDK.Device;
using SOLNOTEC.BaseClass;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using System.Collections.Generic;
using Crestron.DeviceDrivers.SDK.Extensions;
using Crestron.DeviceDrivers.SDK.Utilities;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.Attributes;
using Crestron.DeviceDrivers.SDK.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.Property;
using Crestron.DeviceDrivers.SDK.Requests;
using Crestron.DeviceDrivers.SDK.Sync;
using SOLNOTEC.SDK.Platform;
using SOLNOTEC.Definitions;
using Crestron.SimplSharp;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedLock : CPLLCSDKPlatformExtension
    {
        const string Paired = "CPLLCSDKPairedLock";
        SOLNOTECLockDevice _device { get; set; }
        CPLLCSDKDeviceTriState _sdk { get; set; }

        public override string ToString()
        {
            return "CPLLCSDKPairedLock " + _device.Name;

        }

        public CPLLCSDKPairedLock(CPLLCSDKPlatform owner,
            SOLNOTECLockDevice device, bool testing = false) : base(owner,  device.ID)
        {

            Device = device;
            _device = device;
            Base = this;
            Entity = this;
            isTesting = testing;

            UxCategory = Definitions.DeviceUxCategory.Lock;
            // Unlike some other pairings, the debug prefix here equals the Paired tag.
            _device.debugPrefix = Paired;
            _device.ui = "TriState";
            _device.hasAuto = false;

            _device.coverType = "Lock";
            _device.uiTitle = "^Lock";
            _device.iconClose = "icLocksOn";
            _device.textClose = "Locked";
            _device.uiClose = "^Locked";
            _device.uiClosing = "^Locking";

            // Stop is turned off, but its text and UI labels are still assigned.
            _device.hasStop = false;
            _device.textStop = "Stop";
            _device.uiStop = "^Stop";


            _device.uiOpening = "^Unlocking";
            _device.iconOpen = "icLocksOff";
            _device.textOpen = "Unlocked";
            _device.uiOpen = "^Unlocked";

            _device.hasActions = true;
            _device.hasEvents = true;
            _device.hasClick= false;
            _device.hasTileOnly = false;
            _device.hasPin = false;
            _device.hasStop = false;
            _device.hasTransition = false;
            _device.hasMultiState = true;




            _device.defHome= false;
            _device.defRoom=true;
            _device.defClick=true;
            _device.defFeedback=false;
            _device.defTileOnly=true;

            _device.promptStop = false;


            _device.isExtension = false;
            _device.isMinutes = true;


            _device.uiAutoMinutes = "^AutoOffM";
            _device.uiAutoSeconds = "^AutoOffS";

            _device.useSaveState = false;



            // The helper is built only after every flag above is set on the device, and it
            // receives Base, which is this object. Attributes are registered first with
            // ApplyConfigurationItems as their handler, then properties, then the enable/disable
            // events.
            _sdk = new CPLLCSDKDeviceTriState(Base, _device);
            _sdk.establishAttributes(ApplyConfigurationItems);
            _sdk.establishProperties();
            establishEventsEnableDisable("Extension");
        }

        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            // Only _device is reassigned; Device and _sdk keep what the constructor gave them.
            _device = (SOLNOTECLockDevice)device;
        }


        public override void Link()
        {
            onConsole($"{Paired} Link {isTesting}");

            // Console forwarding and _name are set only in testing mode; the exception handlers
            // below are always attached.
            if (isTesting)
            {
                _name = _device.Name;
                nd.onConsole += onConsole;
                _sdk.onConsole += onConsole;
            }

            nd.onException += onException;
            _sdk.onException += onException;

            // The helper is linked after its handlers are in place, so reports raised while
            // linking reach this object.
            _sdk.Link();

        }

        protected override ConfigurationItemErrors ApplyConfigurationItems(
            DataDrivenConfigurationController.ApplyConfigurationAction action,
            string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole($"{Paired}[{_device.Name}] ApplyConfiguraitonItems {action}:{stepId}");
            // For step LMRQ the method returns null at once, skipping the base handler and the
            // build-out.
            if (stepId == "LMRQ") return null;
            base.ApplyConfigurationItems(action, stepId, values);



            // This runs only when the base pass leaves eDict empty. Attributes are retrieved
            // first, then actions and events are established, then initialization runs. After that
            // RaiseDefinitionChangedEvent publishes the result and onEnd is called.
            if (eDict.Count == 0)
            {
                _sdk.RetrieveAttributes();
                    _sdk.establishActions();
                    _sdk.establishEvents();
                    _sdk.handleInitialization();
                RaiseDefinitionChangedEvent();
                onEnd();
                // Polling devices get a pollingUpdate call once setup is complete.
                if (_device.hasPolling) _device.pollingUpdate();
            }
        
            return handleApplyConfigurationItemsReturn();
        }


        /// <summary>
        /// The initial UI pass of the helper.
        /// </summary>
        public override void onInitialize()
        {
            _sdk.updateUIInitialize();
        }

        /// <summary>
        /// The regular UI refresh of the helper.
        /// </summary>
        public override void onUpdate()
        {
            _sdk.updateUI();
        }





    }
}
