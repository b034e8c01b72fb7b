/*
 * Presents a relay device as a sensor-category entity by pairing it with a CPLLCSDKDeviceRelay
 * that holds the working logic. The constructor fills the relay device's titles, icons, texts,
 * prompt flags and defaults. It then creates the pair and has it build attributes and properties,
 * with this class's ApplyConfigurationItems as the configuration callback. Link forwards logging
 * and exceptions from the pair and links it. Each configuration step that leaves no errors makes
 * the pair rebuild fields, actions and events and raises a definition change. onInitialize and
 * onUpdate delegate UI refreshes to the pair.
 */
using System.Collections.Generic;

using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;

using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using Crestron.DeviceDrivers.EntityModel.Events;

using Definitions = Crestron.DeviceDrivers.EntityModel.Events.Definitions;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedBinarySensor : CPLLCSDKPlatformExtension
    {
        #region Class - CRESTRON - Variable(s)
        /// <summary>
        /// Typed view of the wrapped device. It is set in the constructor and replaced by
        /// updateDevice.
        /// </summary>
        private SOLNOTECRelayDevice relayDevice;

        /// <summary>
        /// Relay helper that carries the UI, configuration and update work. It is created once, at
        /// the end of the constructor.
        /// </summary>
        private CPLLCSDKDeviceRelay pair;
        #endregion

        #region Class - CRESTRON - Construct
        public CPLLCSDKPairedBinarySensor(CPLLCSDKPlatform owner, SOLNOTECRelayDevice device, bool testing = false) : base(owner, device.ID)
        {
            this.Device = device;
            RelayDevice(device);

            // Base and Entity both point at this object before the pair is created, because the
            // pair's constructor receives this.Base.
            this.Base = this;
            this.Entity = this;

            isTesting = testing;

            this.UxCategory = Definitions.DeviceUxCategory.Sensor;

            RelayDevice().debugPrefix = p.ci(-1731069174);
            RelayDevice().ui = p.ci(-1731068947);

            RelayDevice().hasAuto = false;

            RelayDevice().coverType = p.ci(-1731068959);
            RelayDevice().uiTitle = p.ci(-1731068979);

            // Both the open and close states are enabled. Each gets an icon, a text, a UI key and
            // a feedback key, and the text, UI and feedback share one string per state.
            RelayDevice().iconClose = p.ci(-1731093449);
            RelayDevice().textClose = p.ci(-1731068967);
            RelayDevice().uiClose = p.ci(-1731068967);
            RelayDevice().uiCloseFeedback = p.ci(-1731068967);
            RelayDevice().hasClose = true;

            RelayDevice().iconOpen = p.ci(-1731069065);
            RelayDevice().textOpen = p.ci(-1731069016);
            RelayDevice().uiOpen = p.ci(-1731069016);
            RelayDevice().uiOpenFeedback = p.ci(-1731069016);
            RelayDevice().hasOpen = true;

            // Only the screen and fields prompts are on. Among the defaults, only defRoom and
            // defTileOnly are true.
            RelayDevice().promptScreen = true;
            RelayDevice().promptClick = false;
            RelayDevice().promptFields = true;
            RelayDevice().promptPin = false;
            RelayDevice().promptAuto = false;
            RelayDevice().promptFeedback = false;
            RelayDevice().promptTileOnly = false;
            RelayDevice().promptPolling = false;
            RelayDevice().promptIcons = false;

            RelayDevice().defClick = false;
            RelayDevice().defFeedback = false;
            RelayDevice().defHome = false;
            RelayDevice().defRoom = true;
            RelayDevice().defTileOnly = true;
            RelayDevice().defAuto = p.ci(-1731093381);

            RelayDevice().isExtension = false;

            // The pair is built only after every device setting above is assigned.
            // establishAttributes receives this class's ApplyConfigurationItems, so applied
            // configuration comes back here first.
            Pair(new CPLLCSDKDeviceRelay(this.Base, RelayDevice()));

            Pair().establishAttributes(new DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc(ApplyConfigurationItems));
            Pair().establishProperties();
            this.establishEventsEnableDisable(p.ci(-1731092460));
        }

        private SOLNOTECRelayDevice RelayDevice()
        {
            return relayDevice;
        }

        private void RelayDevice(SOLNOTECRelayDevice b)
        {
            relayDevice = b;
        }

        private CPLLCSDKDeviceRelay Pair()
        {
            return pair;
        }

        private void Pair(CPLLCSDKDeviceRelay b)
        {
            pair = b;
        }

        public override string ToString()
        {
            return p.ci(-1731068996) + RelayDevice().Name;
        }

        /// <summary>
        /// Replaces only this typed reference. A device of another runtime type throws
        /// InvalidCastException at the cast.
        /// </summary>
        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            RelayDevice((SOLNOTECRelayDevice)device);
        }

        /// <summary>
        /// In testing mode the object takes the device name and forwards console output from
        /// configArgs and the pair. Exception forwarding is always attached. All handlers are
        /// attached before Pair().Link(), so anything reported while linking reaches this object.
        /// </summary>
        public override void Link()
        {
            this.onConsole(string.Format(p.ci(-1731069026), p.ci(-1731070871), this.isTesting));

            if (isTesting)
            {
                _name = RelayDevice().Name;
                configArgs.onConsole += onConsole;
                Pair().onConsole += onConsole;
            }

            configArgs.onException += onException;
            Pair().onException += onException;

            Pair().Link();
        }
        #endregion

        #region Configuration
        /// <summary>
        /// One fixed step id is answered with null and skips all processing. Otherwise the base
        /// applies the values. Only if eDict is empty afterwards does the pair refresh auto and
        /// field handling, rebuild actions and events, and initialise. The definition change is
        /// then raised, onEnd runs, and pollingUpdate is called when polling is enabled.
        /// </summary>
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            this.onConsole(string.Format(p.ci(-1731070902), p.ci(-1731070871), RelayDevice().Name, action, stepId));

            if (stepId == p.ci(-1731084672))
            {
                return null;
            }

            base.ApplyConfigurationItems(action, stepId, values);

            if (eDict.Count == 0)
            {
                Pair().handleHasAuto();
                Pair().handleFields();
                Pair().establishActions();
                Pair().establishEvents();
                Pair().handleInitialization();

                RaiseDefinitionChangedEvent();
                onEnd();

                if (RelayDevice().hasPolling)
                {
                    RelayDevice().pollingUpdate();
                }
            }

            // The result comes from handleApplyConfigurationItemsReturn whether or not the rebuild
            // ran.
            return handleApplyConfigurationItemsReturn();
        }
        #endregion

        #region Crestron -Update
        public override void onInitialize()
        {
            Pair().updateUIInitialize();
        }

        public override void onUpdate()
        {
            // Logs the device name between two fixed strings, then lets the pair refresh the UI.
            this.onConsole(p.ci(-1731070919) + RelayDevice().Name + p.ci(-1731087355));
            Pair().updateUI();
        }
        #endregion
    }
}
