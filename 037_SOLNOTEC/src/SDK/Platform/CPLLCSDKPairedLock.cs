/*
 * Presents a lock device as a multi-state entity driven by a CPLLCSDKDeviceTriState helper. The
 * constructor fills in the device's display texts, icons and capability flags, then has the helper
 * build its attributes and properties. Actions and events are built later, in
 * ApplyConfigurationItems, once eDict is empty. Link hooks console and exception events from nd
 * and the helper before linking the helper. onInitialize and onUpdate forward to the helper's UI
 * refresh methods.
 */
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using i365;
using System.Collections.Generic;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedLock : CPLLCSDKPlatformExtension
    {
        #region Fields and Properties
        private SOLNOTEC.BaseClass.SOLNOTECLockDevice _device;
        /// <summary>
        /// Helper built from _device. All later entity work in this class goes through it:
        /// configuration, linking and UI refresh.
        /// </summary>
        private SOLNOTEC.SDK.Device.CPLLCSDKDeviceTriState _coverLike;
        #endregion Fields

        #region Constructors

        public CPLLCSDKPairedLock(CPLLCSDKPlatform owner, SOLNOTEC.BaseClass.SOLNOTECLockDevice device, bool testing = false)
           : base(owner, device.ID)
        {
            // Device and _device point at the same record. The flags below are written onto it
            // before the helper is created, so they are already set when the helper receives it.
            Device = device;
            _device = device;
            Base = this;
            Entity = this;
            isTesting = testing;

            UxCategory = Definitions.DeviceUxCategory.Lock;
            _device.debugPrefix = i.i("ss3TGZXFUo3dzWPqJg");
            _device.ui = i.i("VM9thtdqmQZLkDftLTAkg");
            _device.hasAuto = false;
            _device.coverType = i.i("vIq89i9O0Wkb4WZH5UoQg");
            _device.uiTitle = i.i("v7xkOZfheqQO7KQRylpWDMTBQ");
            _device.iconClose = i.i("v7AoyOUtfmvlyeQ6kwpyLAv");
            _device.textClose = i.i("ypDzNB2YjA9r2nQMSoI3pu");
            _device.uiClose = i.i("vIjvjVT7edNbKrbnwV3SNO");
            _device.uiClosing = i.i("qxLkTvQBink5u8PRG2WKTf8fW");
            _device.hasStop = false;
            _device.textStop = i.i("CzmgG8RBrQTsWnQHkPEtB");
            _device.uiStop = i.i("wzsc7qwAUsE6atjiCDObZbqcK");
            _device.uiOpening = i.i("CmWdWljOR1mdUZ6Bzk0HIarAb");
            _device.iconOpen = i.i("mMDNbAfk9frpuUAfqTrEJ3");
            _device.textOpen = i.i("EdFvPmk2IQlv45kjRAkaq4");
            _device.uiOpen = i.i("STEM954JTGy0MXt7Zg");
            _device.hasActions = true;
            _device.hasEvents = true;
            _device.hasClick = false;
            _device.hasTileOnly = false;
            _device.hasPin = false;
            _device.hasStop = false;
            _device.hasTransition = false;
            _device.hasMultiState = true;
            _device.defHome = false;
            _device.defRoom = true;
            _device.defClick = true;
            _device.defFeedback = false;
            _device.defTileOnly = true;
            _device.promptStop = false;
            _device.isExtension = false;
            _device.isMinutes = true;
            _device.uiAutoMinutes = i.i("nLWLLBp2euBey3ZYRty");
            _device.uiAutoSeconds = i.i("xpShDOKIvlELqG5JAuox");
            _device.useSaveState = false;

            // The helper receives this class's ApplyConfigurationItems, so configuration steps
            // route back through the override below.
            _coverLike = new SOLNOTEC.SDK.Device.CPLLCSDKDeviceTriState(Base, _device);
            _coverLike.establishAttributes(ApplyConfigurationItems);
            _coverLike.establishProperties();
            // Only attributes, properties and the enable/disable events exist after construction;
            // the helper's own actions and events wait for a completed configuration.
            establishEventsEnableDisable(i.i("px8850hhgefyRa9zNt45"));
        }

        #endregion Constructors

        #region Overridable
        public override string ToString()
        {
            return i.i("SpjhrSMIs4QYSXqGExc4X7M") + _device.Name;
        }

        public override void updateDevice(BaseClass.SOLNOTECBaseDevice device)
        {
            // Only the local reference changes. The cast throws InvalidCastException for any
            // non-lock device.
            _device = (SOLNOTEC.BaseClass.SOLNOTECLockDevice)device;
        }
        #endregion Overridable

        #region Which called
        public override void Link()
        {
            onConsole(string.Format("\u0001\u0001EntityDefinitionType={0} - IsTesting={1}", i.i("ss3TGZXFUo3dzWPqJg"), isTesting));

            // The cached _name and the console handlers are set only in testing. Exception
            // handlers on nd and the helper are attached every time.
            if (isTesting)
            {
                _name = _device.Name;
                nd.onConsole += onConsole;
                _coverLike.onConsole += onConsole;
            }
            nd.onException += onException;
            _coverLike.onException += onException;
            _coverLike.Link();
        }

        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole($"{i.i("ss3TGZXFUo3dzWPqJg")} {_device.Name} {action} {stepId}");
            // This step id short-circuits with null, skipping the base handling and the rebuild.
            if (stepId == i.i("iJ8m4pm49RGE"))
            {
                return null;
            }
            base.ApplyConfigurationItems(action, stepId, values);
            // When eDict is empty, the helper applies the auto and stop options, then builds
            // actions and events, then initializes. The definition-changed event is raised only
            // after that rebuild. onEnd follows, and polled devices also get a polling update.
            if (eDict.Count == 0)
            {
                _coverLike.handleHasAuto();
                _coverLike.handleHasStop();
                _coverLike.establishActions();
                _coverLike.establishEvents();
                _coverLike.handleInitialization();
                RaiseDefinitionChangedEvent();
                onEnd();

                if (_device.hasPolling)
                {
                    _device.pollingUpdate();
                }
            }
            return handleApplyConfigurationItemsReturn();
        }

        public override void onInitialize()
        {
            // onInitialize uses the helper's updateUIInitialize, while onUpdate uses updateUI for
            // later refreshes.
            _coverLike.updateUIInitialize();
        }

        public override void onUpdate()
        {
            _coverLike.updateUI();
        }

        #endregion Which called
    }
}
