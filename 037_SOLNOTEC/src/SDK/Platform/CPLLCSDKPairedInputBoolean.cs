/*
 * Presents a relay device as a boolean input in the sensor category by pairing it with a
 * CPLLCSDKDeviceRelay. The constructor fills the relay device's titles, icons, texts, prompts and
 * defaults. It then creates the pair and has it build attributes and properties, with this class's
 * ApplyConfigurationItems as the callback. Link forwards logging and exceptions from the pair and
 * links it. Each configuration step that leaves no errors makes the pair rebuild auto, field,
 * action and event handling and raises a definition change. UI refreshes are delegated to the
 * pair.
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
    public class CPLLCSDKPairedInputBoolean : CPLLCSDKPlatformExtension
    {
        #region Class - CRESTRON - Variable(s)
        /// <summary>
        /// Typed view of the wrapped device. It is set in the constructor and replaced by
        /// updateDevice.
        /// </summary>
        private SOLNOTECRelayDevice relayDevice;

        /// <summary>
        /// Relay helper carrying the UI, configuration and update work. It is created once in the
        /// constructor.
        /// </summary>
        private CPLLCSDKDeviceRelay pair;
        #endregion

        #region Class - CRESTRON - Construct
        public CPLLCSDKPairedInputBoolean(CPLLCSDKPlatform owner, SOLNOTECRelayDevice device, bool testing = false) : base(owner, device.ID)
        {
            this.Device = device;
            RelayDevice(device);

            // Base and Entity point at this object before the pair exists, because the pair is
            // constructed from this.Base.
            this.Base = this;
            this.Entity = this;

            isTesting = testing;

            this.UxCategory = Definitions.DeviceUxCategory.Sensor;

            RelayDevice().debugPrefix = p.ci(-1731070373);
            RelayDevice().ui = p.ci(-1731068947);

            RelayDevice().hasAuto = false;

            RelayDevice().coverType = p.ci(-1731093470);
            RelayDevice().uiTitle = p.ci(-1731070402);

            RelayDevice().isDevice = true;

            // Close and open each get an icon, a text and UI and feedback keys. Text, UI and
            // feedback share one string per state, and both states are enabled.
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

            // Every prompt except feedback and polling is on. Among the defaults, click, room and
            // tile-only are true.
            RelayDevice().promptScreen = true;
            RelayDevice().promptClick = true;
            RelayDevice().promptFields = true;
            RelayDevice().promptPin = true;
            RelayDevice().promptAuto = true;
            RelayDevice().promptFeedback = false;
            RelayDevice().promptTileOnly = true;
            RelayDevice().promptPolling = false;
            RelayDevice().promptIcons = true;

            RelayDevice().defClick = true;
            RelayDevice().defFeedback = false;
            RelayDevice().defHome = false;
            RelayDevice().defRoom = true;
            RelayDevice().defTileOnly = true;
            RelayDevice().defAuto = p.ci(-1731093381);

            RelayDevice().isExtension = false;

            // The pair is built after every device setting above and receives this class's
            // ApplyConfigurationItems, so configuration changes pass through here first.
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
            return p.ci(-1731070452) + RelayDevice().Name;
        }

        /// <summary>
        /// Only this typed reference changes. A device of another type throws InvalidCastException
        /// at the cast.
        /// </summary>
        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            RelayDevice((SOLNOTECRelayDevice)device);
        }

        /// <summary>
        /// In testing mode the object takes the device name and forwards console output from
        /// configArgs and the pair. Exception forwarding is always attached. Every handler is
        /// attached before Pair().Link(), so reports made during linking reach this object.
        /// </summary>
        public override void Link()
        {
            this.onConsole(string.Format(p.ci(-1731069026), p.ci(-1731070226), this.isTesting));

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
        /// One fixed step id is answered with null and skips processing. Otherwise the base applies
        /// the values, and only an empty eDict lets the pair refresh auto and fields, rebuild
        /// actions and events and initialise. After that the definition change is raised, onEnd
        /// runs, and pollingUpdate is called when polling is on.
        /// </summary>
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            this.onConsole(string.Format(p.ci(-1731070902), p.ci(-1731070226), RelayDevice().Name, action, stepId));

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

            // The result comes from handleApplyConfigurationItemsReturn, whether or not the
            // rebuild branch ran.
            return handleApplyConfigurationItemsReturn();
        }
        #endregion

        #region Crestron -Update
        /// <summary>
        /// Both refresh hooks forward to the pair: the initial UI pass here and later updates
        /// below.
        /// </summary>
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
