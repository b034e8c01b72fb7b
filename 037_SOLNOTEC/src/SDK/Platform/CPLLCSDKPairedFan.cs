/*
 * Presents a fan device as a fan-category entity by pairing it with a CPLLCSDKDeviceFan. The
 * constructor sets the on/off style texts, icons, prompts and defaults, turns on actions, events
 * and minute-based auto, and creates the pair with this class's ApplyConfigurationItems as the
 * configuration callback. Link forwards the pair's logging and exceptions and links it. A
 * configuration step that leaves no errors rebuilds the pair's actions and events and raises a
 * definition change. Update, onInitialize and onUpdate delegate UI work to the pair.
 */
using System.Collections.Generic;

using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.Configuration;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.EntityModel.Events;

using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;

using Definitions = Crestron.DeviceDrivers.EntityModel.Events.Definitions;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedFan : CPLLCSDKPlatformExtension
    {
        #region Class - CRESTRON - Variable(s)
        /// <summary>
        /// Typed view of the wrapped device. It is set in the constructor and replaced by
        /// updateDevice.
        /// </summary>
        private SOLNOTECFanDevice fanDevice;

        /// <summary>
        /// Fan helper doing the UI and configuration work. It is created once in the constructor.
        /// </summary>
        private CPLLCSDKDeviceFan pair;
        #endregion

        #region Class - CRESTRON - Construct
        public CPLLCSDKPairedFan(CPLLCSDKPlatform owner, SOLNOTECFanDevice device, bool testing = false) : base(owner, device.ID)
        {
            this.Device = device;
            FanDevice(device);

            // Base and Entity point at this object before the pair is built, because the pair is
            // constructed from this.Base.
            this.Base = this;
            this.Entity = this;

            isTesting = testing;

            this.UxCategory = Definitions.DeviceUxCategory.Fan;

            FanDevice().debugPrefix = p.ci(-1731070536);
            FanDevice().ui = p.ci(-1731070592);
            FanDevice().coverType = p.ci(-1731070592);
            FanDevice().uiTitle = p.ci(-1731070566);

            FanDevice().isDevice = true;

            // Close and open each get an icon, a text and UI and feedback keys. The UI and
            // feedback keys share one string per state, and both states are enabled.
            FanDevice().iconClose = p.ci(-1731070355);
            FanDevice().textClose = p.ci(-1731093499);
            FanDevice().uiClose = p.ci(-1731093474);
            FanDevice().uiCloseFeedback = p.ci(-1731093474);
            FanDevice().hasClose = true;

            FanDevice().iconOpen = p.ci(-1731070365);
            FanDevice().textOpen = p.ci(-1731093381);
            FanDevice().uiOpen = p.ci(-1731093457);
            FanDevice().uiOpenFeedback = p.ci(-1731093457);
            FanDevice().hasOpen = true;

            // The screen, click, pin, auto and tile-only prompts are on. Click, room and tile-only
            // default to true.
            FanDevice().promptScreen = true;
            FanDevice().promptClick = true;
            FanDevice().promptFields = false;
            FanDevice().promptPin = true;
            FanDevice().promptAuto = true;
            FanDevice().promptFeedback = false;
            FanDevice().promptTileOnly = true;
            FanDevice().promptPolling = false;
            FanDevice().promptIcons = false;

            FanDevice().defClick = true;
            FanDevice().defFeedback = false;
            FanDevice().defHome = false;
            FanDevice().defRoom = true;
            FanDevice().defTileOnly = true;
            FanDevice().defAuto = p.ci(-1731093381);

            // Both feedback flags and saved state are switched off for this device.
            FanDevice().useOnlyFeedback = false;
            FanDevice().forceFeedback = false;

            FanDevice().useSaveState = false;

            FanDevice().isExtension = false;

            FanDevice().isMinutes = true;

            FanDevice().hasActions = true;
            FanDevice().hasEvents = true;

            // Auto is enabled, and the isMinutes flag above sets its time unit to minutes.
            FanDevice().hasAuto = true;

            // The pair is created only after all the device settings above are assigned, and it
            // receives this class's ApplyConfigurationItems for attribute changes.
            Pair(new CPLLCSDKDeviceFan(this.Base, FanDevice()));

            Pair().establishAttributes(new DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc(ApplyConfigurationItems));
            Pair().establishProperties();
            this.establishEventsEnableDisable(p.ci(-1731092460));
        }

        private SOLNOTECFanDevice FanDevice()
        {
            return fanDevice;
        }

        private void FanDevice(SOLNOTECFanDevice b)
        {
            fanDevice = b;
        }

        private CPLLCSDKDeviceFan Pair()
        {
            return pair;
        }

        private void Pair(CPLLCSDKDeviceFan b)
        {
            pair = b;
        }

        public override string ToString()
        {
            return p.ci(-1731070350) + FanDevice().Name;
        }

        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            // Only this typed reference changes. A non-fan device throws InvalidCastException at
            // the cast.
            FanDevice((SOLNOTECFanDevice)device);
        }

        /// <summary>
        /// Only the pair's events are hooked here, with console output in testing mode and
        /// exceptions always. configArgs gets no handlers in this method. Hooks are attached before
        /// Pair().Link() so reports during linking arrive here.
        /// </summary>
        public override void Link()
        {
            this.onConsole(string.Format(p.ci(-1731069026), p.ci(-1731070536), this.isTesting));

            if (isTesting)
            {
                _name = FanDevice().Name;
                Pair().onConsole += onConsole;
            }

            Pair().onException += onException;

            Pair().Link();
        }
        #endregion

        #region Configuration
        /// <summary>
        /// One fixed step id returns null and skips processing. Otherwise the base applies the
        /// values, and only when eDict is empty afterwards are the pair's actions and events
        /// rebuilt and the pair initialised. The definition change is raised, onEnd runs, and
        /// pollingUpdate is called if polling is enabled.
        /// </summary>
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            this.onConsole(string.Format(p.ci(-1731070902), p.ci(-1731070536), FanDevice().Name, action, stepId));

            if (stepId == p.ci(-1731084672))
            {
                return null;
            }

            base.ApplyConfigurationItems(action, stepId, values);

            if (eDict.Count == 0)
            {
                Pair().establishActions();
                Pair().establishEvents();
                Pair().handleInitialization();

                RaiseDefinitionChangedEvent();
                onEnd();

                if (FanDevice().hasPolling)
                {
                    FanDevice().pollingUpdate();
                }

            }

            // The result comes from handleApplyConfigurationItemsReturn, whether or not the
            // rebuild ran.
            return handleApplyConfigurationItemsReturn();
        }
        #endregion

        #region Crestron Update
        /// <summary>
        /// Does in one call what onInitialize and onUpdate do separately: the initial UI pass
        /// first, then the regular refresh.
        /// </summary>
        public override void Update()
        {
            Pair().updateUIInitialize();
            Pair().updateUI();
        }

        public override void onInitialize()
        {
            Pair().updateUIInitialize();
        }

        public override void onUpdate()
        {
            Pair().updateUI();
        }
        #endregion
    }
}
