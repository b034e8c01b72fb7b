/*
 * Wraps an outlet device as a platform extension whose configuration holds four text parameters
 * and whose tile shows the device's on/off state. The constructor stores the device and owner.
 * Link then builds the configuration screen and its controller, fills properties and the UI
 * definition, and registers two events. When the controller applies values it calls
 * ApplyConfigurationItems, which copies each recognised key into one of four private string
 * fields. onUpdate rebuilds the displayed properties from the device's isOn and Name, and onClear
 * resets the same status flag and message that onUpdate sets.
 */
using System;
using System.Collections.Generic;

using Crestron.DeviceDrivers.EntityModel.Events;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.Configuration;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.Transport;

using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Platform.Base
{
    public class CPLLCSDKBase : CPLLCSDKPlatformExtension
    {
        #region Class - CRESTRON - Variable(s)
        /// <summary>
        /// Device shown by this wrapper. It is assigned once in the constructor through
        /// Base(device) and read by Link, Basics and onUpdate.
        /// </summary>
        private SOLNOTECBaseDevice baseDevice;

        /// <summary>
        /// This and the next three fields are written only by ApplyConfigurationItems, each from
        /// its own configuration key. They stay null until a matching value is applied.
        /// </summary>
        private string parameter;

        private string parameterArguments;

        private string parameterFeedback;

        private string parameterConfirm;
        #endregion

        #region Class - CRESTRON - Construct
        /// <summary>
        /// An outlet device is accepted where Base expects a SOLNOTECBaseDevice, so the outlet type
        /// derives from it. The base constructor receives only the device ID.
        /// </summary>
        public CPLLCSDKBase(CPLLCSDKPlatform owner, SOLNOTECOutletDevice device, bool testing = false) : base(owner, device.ID)
        {
            Base(device);
            Owner(owner);
        }

        internal SOLNOTECBaseDevice Base()
        {
            return baseDevice;
        }

        internal void Base(SOLNOTECBaseDevice b)
        {
            baseDevice = b;
        }
        #endregion

        #region Crestron - Link
        /// <summary>
        /// Order matters here. Construct creates configArgs and the ConfigurationController whose
        /// callback is ApplyConfigurationItems. Basics then fills properties and refreshes the UI,
        /// and events are registered last. Basics catches its own exceptions, so the action and
        /// event steps still run after a failure there.
        /// </summary>
        public override void Link()
        {
            this.onConsole(string.Format(p.ci(-1731069720), this.Base().isOn));

            Construct();

            Basics();

            this.establishActions();
            this.establishEvents();
        }

        private void Construct()
        {
            // Builds one configuration step with one screen and four string fields. Each addString
            // call passes four text arguments and the same two flags, true and false.
            configArgs = new CPLLCIO(Attributes, cfgArgs);

            configArgs.addStep(p.ci(-1731069751));
            configArgs.addScreen(false, true, false);
            configArgs.addString(p.ci(-1731069732), p.ci(-1731069779), p.ci(-1731069761), p.ci(-1731069599), true, false);
            configArgs.addString(p.ci(-1731069621), p.ci(-1731069612), p.ci(-1731069658), p.ci(-1731069464), true, false);
            configArgs.addString(p.ci(-1731069443), p.ci(-1731069489), p.ci(-1731069478), p.ci(-1731069539), true, false);
            configArgs.addString(p.ci(-1731069339), p.ci(-1731069321), p.ci(-1731069374), p.ci(-1731069435), true, false);

            // The controller receives the field list and calls ApplyConfigurationItems back when
            // values are applied. Its two remaining callbacks are null.
            ConfigurationController = new DelegateDataDrivenConfigurationController(configArgs.Args, new DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc(ApplyConfigurationItems), null, null);
        }

        private void Basics()
        {
            try
            {
                // establishPropertiesMain runs before onUpdate, which writes into Properties by
                // key. The three device settings below are assigned before updateUiDefinition and
                // onUpdate are called.
                establishPropertiesMain();
                Base().hasClick = false;
                Base().hasTileOnly = true;
                Base().ui = p.ci(-1731069413);

                updateUiDefinition();
                this.onUpdate();
            }
            catch (Exception e)
            {
                // Any exception from these setup steps is reported through onException and is not
                // rethrown.
                this.onException(p.ci(-1731069210), e);
            }
        }
        #endregion

        #region Crestron - Actions & Events
        protected void establishActions()
        {
            // This wrapper registers no actions.
            return;
        }

        protected void establishEvents()
        {
            // Each event's two text arguments repeat the last argument of a configuration field in
            // Construct: the second field for this event and the fourth field for the next one.
            Events[p.ci(-1731069200)] = new SOLNOTECEvent(this, p.ci(-1731069464), p.ci(-1731069464), true);
            Events[p.ci(-1731069243)] = new SOLNOTECEvent(this, p.ci(-1731069435), p.ci(-1731069435), true);
        }
        #endregion

        #region Class - Get & Set
        private string getParameter()
        {
            return parameter;
        }

        private void Parameter(string value)
        {
            parameter = value;
        }

        private string getParameterArguments()
        {
            return parameterArguments;
        }

        private void ParameterArguments(string value)
        {
            parameterArguments = value;
        }

        private string getParameterFeedback()
        {
            return parameterFeedback;
        }

        private void ParameterFeedback(string value)
        {
            parameterFeedback = value;
        }

        private string getParameterConfirm()
        {
            return parameterConfirm;
        }

        private void ParameterConfirm(string value)
        {
            parameterConfirm = value;
        }
        #endregion

        #region Configuration
        /// <summary>
        /// Calls the base handler first, then walks every applied value. A key matching one of four
        /// constants is copied as a string into its parameter field, and any other key is only
        /// logged. A matching key whose value is null throws when .Value is read, because
        /// Nullable&lt;T&gt;.Value needs a value. The method returns null and does not pass on the
        /// base call's result.
        /// </summary>
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            base.ApplyConfigurationItems(action, stepId, values);

            foreach (KeyValuePair<string, DriverEntityValue?> pair in values)
            {
                this.onConsole(string.Format(p.ci(-1731093992), pair.Key, pair.Value));

                DriverEntityValue? driverEntityValue;

                if (pair.Key == p.ci(-1731069221))
                {
                    driverEntityValue = pair.Value;
                    Parameter(driverEntityValue.Value.GetValue<string>());
                }
                else if (pair.Key == p.ci(-1731069269))
                {
                    driverEntityValue = pair.Value;
                    ParameterArguments(driverEntityValue.Value.GetValue<string>());
                }
                else if (pair.Key == p.ci(-1731069253))
                {
                    driverEntityValue = pair.Value;
                    ParameterFeedback(driverEntityValue.Value.GetValue<string>());
                }
                else if (pair.Key == p.ci(-1731069301))
                {
                    driverEntityValue = pair.Value;
                    ParameterConfirm(driverEntityValue.Value.GetValue<string>());
                }
            }

            return null;
        }
        #endregion

        #region Base - Update
        /// <summary>
        /// Sets the boolean property that onUpdate sets to true back to false. It also puts message
        /// into the status-text property that onUpdate otherwise fills from isOn.
        /// </summary>
        public override void onClear(string message)
        {
            ((SOLNOTECProperty<bool>)Properties[p.ci(-1731092434)]).Value = false;
            ((SOLNOTECProperty<string>)Properties[p.ci(-1731087322)]).Value = message;
        }

        /// <summary>
        /// Writes seven properties from the device. With isOn true, the state property takes the
        /// first string of its pair and the last two properties take strings X and Y. With isOn
        /// false each takes the other string, so the last two always hold opposite values of the
        /// same pair. The second property is cleared, the third copies Name, and any error goes to
        /// onException.
        /// </summary>
        public override void onUpdate()
        {
            try
            {
                this.onConsole(string.Format(p.ci(-1731069285), this.Base().isOn));

                ((SOLNOTECProperty<string>)Properties[p.ci(-1731087295)]).Value = this.Base().isOn ? p.ci(-1731093449) : p.ci(-1731069065);
                ((SOLNOTECProperty<string>)Properties[p.ci(-1731087280)]).Value = string.Empty;
                ((SOLNOTECProperty<string>)Properties[p.ci(-1731088081)]).Value = this.Base().Name;
                ((SOLNOTECProperty<string>)Properties[p.ci(-1731087322)]).Value = this.Base().isOn ? p.ci(-1731093474) : p.ci(-1731093457);
                ((SOLNOTECProperty<bool>)Properties[p.ci(-1731092434)]).Value = true;
                ((SOLNOTECProperty<string>)Properties[p.ci(-1731069091)]).Value = this.Base().isOn ? p.ci(-1731081145) : p.ci(-1731081093);
                ((SOLNOTECProperty<string>)Properties[p.ci(-1731069097)]).Value = this.Base().isOn ? p.ci(-1731081093) : p.ci(-1731081145);
            }
            catch (Exception e)
            {
                this.onException(p.ci(-1731069142), e);
            }
        }
        #endregion
    }
}
