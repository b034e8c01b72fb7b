/*
 * Presents a button device as a sensor-category entity by pairing it with a CPLLCSDKDeviceButton.
 * The constructor sets press texts, icons, prompts and defaults, enables press but not release,
 * and creates the pair with this class's ApplyConfigurationItems as the configuration callback.
 * Link forwards logging and exceptions from the pair before linking it. A configuration step that
 * leaves no errors resets initialisation, refreshes the UI, rebuilds the pair's actions and events
 * and raises a definition change. UI refreshes are delegated to the pair.
 */
using System.Collections.Generic;

using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.Configuration;
using Crestron.DeviceDrivers.EntityModel.Data;

using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using Crestron.DeviceDrivers.EntityModel.Events;

using Definitions = Crestron.DeviceDrivers.EntityModel.Events.Definitions;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedButton : CPLLCSDKPlatformExtension
    {
        #region Class - CRESTRON - Variable(s)
        /// <summary>
        /// Typed view of the wrapped device. It is set in the constructor and replaced by
        /// updateDevice.
        /// </summary>
        private SOLNOTECButtonDevice buttonDevice;

        /// <summary>
        /// Button helper that performs the UI and configuration work. It is created once in the
        /// constructor.
        /// </summary>
        private CPLLCSDKDeviceButton pair;
        #endregion

        #region Class - CRESTRON - Construct
        public CPLLCSDKPairedButton(CPLLCSDKPlatform owner, SOLNOTECButtonDevice device, bool testing = false) : base(owner, device.ID)
        {
            this.Device = device;
            ButtonDevice(device);

            // Both properties point at this object before the pair is built, because the pair's
            // constructor receives this.Base.
            this.Base = this;
            this.Entity = this;

            ButtonDevice().pressIcon = p.ci(-1731070949);
            ButtonDevice().pressText = p.ci(-1731070745);
            ButtonDevice().pressUI = p.ci(-1731070725);
            ButtonDevice().pressFeedback = p.ci(-1731070776);
            ButtonDevice().hasActions = true;
            ButtonDevice().hasEvents = true;

            isTesting = testing;

            this.UxCategory = Definitions.DeviceUxCategory.Sensor;

            ButtonDevice().debugPrefix = p.ci(-1731070753);
            ButtonDevice().ui = p.ci(-1731093342);
            ButtonDevice().coverType = p.ci(-1731093342);

            ButtonDevice().pressIcon = p.ci(-1731070949);
            ButtonDevice().pressUI = p.ci(-1731070725);

            // The screen, click, pin and tile-only prompts are on. Among the defaults, click, room
            // and tile-only are true.
            ButtonDevice().promptScreen = true;
            ButtonDevice().promptClick = true;
            ButtonDevice().promptFields = false;
            ButtonDevice().promptPin = true;
            ButtonDevice().promptAuto = false;
            ButtonDevice().promptFeedback = false;
            ButtonDevice().promptTileOnly = true;
            ButtonDevice().promptPolling = false;
            ButtonDevice().promptIcons = false;

            ButtonDevice().defClick = true;
            ButtonDevice().defFeedback = false;
            ButtonDevice().defHome = false;
            ButtonDevice().defRoom = true;
            ButtonDevice().defTileOnly = true;
            ButtonDevice().defAuto = p.ci(-1731093381);

            ButtonDevice().hasActions = true;
            ButtonDevice().hasEvents = true;
            // Only press is enabled. Release stays off, so the pair is set up for a single press
            // input.
            ButtonDevice().hasPress = true;
            ButtonDevice().hasRelease = false;

            ButtonDevice().isExtension = false;

            // Every device setting above is in place before the pair is created from this.Base and
            // the device.
            Pair(new CPLLCSDKDeviceButton(this.Base, ButtonDevice()));

            // An empty handler is attached before establishAttributes runs, so addAttributes
            // always has at least one subscriber when the pair raises it.
            Pair().addAttributes += delegate { };
            Pair().establishAttributes(new DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc(ApplyConfigurationItems));
            Pair().establishProperties();
            this.establishEventsEnableDisable(p.ci(-1731092460));
        }

        private SOLNOTECButtonDevice ButtonDevice()
        {
            return buttonDevice;
        }

        private void ButtonDevice(SOLNOTECButtonDevice b)
        {
            buttonDevice = b;
        }

        private CPLLCSDKDeviceButton Pair()
        {
            return pair;
        }

        private void Pair(CPLLCSDKDeviceButton b)
        {
            pair = b;
        }

        public override string ToString()
        {
            return p.ci(-1731070812) + ButtonDevice().Name;
        }

        /// <summary>
        /// Replaces only this typed reference. Any non-button device throws InvalidCastException at
        /// the cast.
        /// </summary>
        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            ButtonDevice((SOLNOTECButtonDevice)device);
        }

        /// <summary>
        /// Console forwarding from configArgs and the pair is attached only in testing mode, while
        /// exception forwarding is always attached. Both are in place before Pair().Link(), so
        /// reports made during linking reach this object.
        /// </summary>
        public override void Link()
        {
            this.onConsole(string.Format(p.ci(-1731069026), p.ci(-1731070840), this.isTesting));

            if (isTesting)
            {
                _name = ButtonDevice().Name;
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
        /// One fixed step id returns null and skips everything. Otherwise the base applies the
        /// values, and if eDict is empty afterwards, isInitialized is cleared and onUpdate
        /// refreshes the pair's UI. After that the pair's actions and events are rebuilt, it is
        /// initialised, the definition change is raised and onEnd runs. pollingUpdate is called
        /// only when polling is on.
        /// </summary>
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            this.onConsole(string.Format(p.ci(-1731070829), p.ci(-1731070840), ButtonDevice().Name, action, stepId));

            if (stepId == p.ci(-1731084672))
            {
                return null;
            }

            base.ApplyConfigurationItems(action, stepId, values);

            if (eDict.Count == 0)
            {
                isInitialized = false;
                onUpdate();

                Pair().establishActions();
                Pair().establishEvents();
                Pair().handleInitialization();

                RaiseDefinitionChangedEvent();
                onEnd();

                if (ButtonDevice().hasPolling)
                {
                    ButtonDevice().pollingUpdate();
                }
            }

            // The result comes from handleApplyConfigurationItemsReturn, whether or not the
            // rebuild branch ran.
            return handleApplyConfigurationItemsReturn();

        }
        #endregion

        #region Crestron -Update
        /// <summary>
        /// Both refresh hooks forward to the pair, the first for the initial UI and the second for
        /// later updates.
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
