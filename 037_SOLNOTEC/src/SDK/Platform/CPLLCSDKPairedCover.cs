/*
 * Presents a tri-state device as a shade-category entity by pairing it with a
 * CPLLCSDKDeviceTriState. The constructor sets the close, closing, stop, opening and open UI
 * values, enables auto timing in minutes, and creates the pair with this class's
 * ApplyConfigurationItems as the configuration callback. Link forwards logging and exceptions from
 * the pair and links it. A configuration step that leaves no errors rebuilds the pair's auto,
 * stop, action and event setup and raises a definition change. UI refreshes are delegated to the
 * pair.
 */
using System.Collections.Generic;

using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;

using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedCover : CPLLCSDKPlatformExtension
    {
        #region Class - CRESTRON - Variable(s)
        /// <summary>
        /// Typed view of the wrapped device. It is set in the constructor and replaced by
        /// updateDevice.
        /// </summary>
        private SOLNOTECTriStateDevice triStateDevice;

        private CPLLCSDKDeviceTriState pair;
        #endregion

        #region Class - CRESTRON - Construct
        public CPLLCSDKPairedCover(CPLLCSDKPlatform owner, SOLNOTECTriStateDevice device, bool testing = false) : base(owner, device.ID)
        {
            this.Device = device;
            TriStateDevice(device);

            // Base and Entity point at this object first, because the pair's constructor receives
            // this.Base.
            this.Base = this;
            this.Entity = this;

            isTesting = testing;

            this.UxCategory = Crestron.DeviceDrivers.EntityModel.Events.Definitions.DeviceUxCategory.Shade;

            TriStateDevice().debugPrefix = p.ci(-1731070654);
            TriStateDevice().ui = p.ci(-1731070674);

            // Auto is enabled and measured in minutes. The matching minute and second UI keys are
            // set further down.
            TriStateDevice().hasAuto = true;

            TriStateDevice().coverType = p.ci(-1731087105);
            TriStateDevice().uiTitle = p.ci(-1731070659);

            TriStateDevice().iconClose = p.ci(-1731070670);
            TriStateDevice().textClose = p.ci(-1731086965);
            TriStateDevice().uiClose = p.ci(-1731070689);

            // Close, stop and open each get an icon, a text and a UI key. Closing and opening get
            // only a UI key.
            TriStateDevice().uiClosing = p.ci(-1731093370);

            TriStateDevice().iconStop = p.ci(-1731093488);
            TriStateDevice().textStop = p.ci(-1731093275);
            TriStateDevice().uiStop = p.ci(-1731093256);

            TriStateDevice().uiOpening = p.ci(-1731093321);

            TriStateDevice().iconOpen = p.ci(-1731070484);
            TriStateDevice().textOpen = p.ci(-1731086928);
            TriStateDevice().uiOpen = p.ci(-1731070465);

            TriStateDevice().isExtension = false;

            TriStateDevice().isMinutes = true;
            TriStateDevice().uiAutoMinutes = p.ci(-1731093310);
            TriStateDevice().uiAutoSeconds = p.ci(-1731093294);

            // The pair is created after all device settings are assigned and is given this class's
            // ApplyConfigurationItems for attribute changes.
            Pair(new CPLLCSDKDeviceTriState(this.Base, TriStateDevice()));

            Pair().establishAttributes(new DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc(ApplyConfigurationItems));
            // Construction ends once the pair's properties exist, and no enable/disable events are
            // registered here.
            Pair().establishProperties();
        }

        private SOLNOTECTriStateDevice TriStateDevice()
        {
            return triStateDevice;
        }

        private void TriStateDevice(SOLNOTECTriStateDevice b)
        {
            triStateDevice = b;
        }

        private CPLLCSDKDeviceTriState Pair()
        {
            return pair;
        }

        private void Pair(CPLLCSDKDeviceTriState b)
        {
            pair = b;
        }

        public override string ToString()
        {
            return p.ci(-1731070477) + TriStateDevice().Name;
        }

        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            // Only this typed reference changes. A device that is not tri-state throws
            // InvalidCastException at the cast.
            TriStateDevice((SOLNOTECTriStateDevice)device);
        }

        /// <summary>
        /// Console forwarding is attached only in testing mode, and exception forwarding always.
        /// Both are attached before Pair().Link(), so reports made during linking arrive here.
        /// </summary>
        public override void Link()
        {
            this.onConsole(string.Format(p.ci(-1731069026), p.ci(-1731070506), this.isTesting));

            if (isTesting)
            {
                _name = TriStateDevice().Name;
                configArgs.onConsole += onConsole;
                Pair().onConsole += onConsole;
            }

            configArgs.onException += onException;
            Pair().onException += onException;

            Pair().Link();
        }
        #endregion

        #region Configuration Set
        /// <summary>
        /// One fixed step id returns null untouched. For other steps the base applies the values,
        /// and when eDict is left empty the pair re-evaluates auto and stop handling before
        /// rebuilding actions and events and initialising. The definition change and onEnd follow,
        /// then pollingUpdate if polling is on.
        /// </summary>
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            this.onConsole(string.Format(p.ci(-1731070902), p.ci(-1731070506), TriStateDevice().Name, action, stepId));

            if (stepId == p.ci(-1731084672))
            {
                return null;
            }

            base.ApplyConfigurationItems(action, stepId, values);

            if (eDict.Count == 0)
            {
                Pair().handleHasAuto();
                Pair().handleHasStop();
                Pair().establishActions();
                Pair().establishEvents();
                Pair().handleInitialization();
                RaiseDefinitionChangedEvent();
                onEnd();

                if (TriStateDevice().hasPolling)
                {
                    TriStateDevice().pollingUpdate();
                }

            }

            // The result comes from handleApplyConfigurationItemsReturn in every non-skipped case.
            return handleApplyConfigurationItemsReturn();
        }
        #endregion

        #region Crestron - Update
        /// <summary>
        /// Both refresh hooks delegate to the pair: the initial UI pass here and regular updates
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
