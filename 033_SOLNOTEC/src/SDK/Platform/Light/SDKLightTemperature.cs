/*
 * Adds colour-temperature control to a light entity by registering a ranged temperature property
 * and three actions on it. The range is built from the device's Warm and Cool values.
 * SetTemperature writes one value to the device. BrightenTemperature and DimTemperature use one
 * shared repeating timer to step the value by the range's StepSize. Each write goes through
 * setTemperature, which updates the device under its lock, refreshes feedback through updateValue
 * and then calls setT. The cached _TemperatureInteger is what each timer tick steps from.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;
using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using SOLNOTEC.SDK.Platform.Interfaces;

namespace SOLNOTEC.SDK.Platform.Light
{
    public class SDKLightTemperature : ISDKPairedLights
    {
        public SDKLightTemperature(CPLLCSDKLight entity)
        {
            this.entity = entity;

            this.lightDevice = entity.device;
            // The axis property is registered empty and given its value on the next lines; the
            // Temperature property and the Temperature action parameter both name this axis.
            entity.Properties[PropertyDefinitions.HighestPriorityColorControlAxis] = new SOLNOTECProperty<DriverEntityValueRange>(this.entity, "HighestPriorityColorControlAxis", null, null, null, null, false, true, false);
            // This range is the one the Brighten and Dim ticks read through Minimum, Maximum and
            // StepSize, so it bounds every ramp.
            this.driverEntityValueRange = new DriverEntityValueRange(lightDevice.Warm, lightDevice.Cool, 100.0);
            ((SOLNOTECProperty<DriverEntityValueRange>)entity.Properties[PropertyDefinitions.HighestPriorityColorControlAxis]).Value = this.driverEntityValueRange;
            entity.Properties[PropertyDefinitions.Temperature] = new SOLNOTECProperty<long>(this.entity, "Temperature", "HighestPriorityColorControlAxis", null, "TemperatureRange", null, false, true, false);
            entity.Actions[ActionDefinitions.SetTemperature] = new SOLNOTECAction(this.entity, "SetTemperature", null);
            entity.Actions[ActionDefinitions.SetTemperature].AddParameter<long>("Temperature", "HighestPriorityColorControlAxis", null, null, false, false, "TemperatureRange");
            entity.Actions[ActionDefinitions.SetTemperature].AddParameter<long>("TransitionTime", null, null, null, true, true, "TransitionTimeRange");
            entity.Actions[ActionDefinitions.SetTemperature].Create(false, false);
            // The other two actions below follow the same order: add parameters, call Create, then
            // attach the handler.
            entity.Actions[ActionDefinitions.SetTemperature].onExecuted += new Action<string, IDictionary<string, DriverEntityValue>>(on_SetTemperature);
            entity.Actions[ActionDefinitions.BrightenTemperature] = new SOLNOTECAction(this.entity, "BrightenTemperature", null);
            entity.Actions[ActionDefinitions.BrightenTemperature].AddParameter<Definitions.CommandFunction>("CommandFunction", null, null, null, false, false, null);
            entity.Actions[ActionDefinitions.BrightenTemperature].Create(false, false);
            entity.Actions[ActionDefinitions.BrightenTemperature].onExecuted += new Action<string, IDictionary<string, DriverEntityValue>>(on_BrightenTemperature);
            entity.Actions["DimTemperature"] = new SOLNOTECAction(this.entity, "DimTemperature", null);
            entity.Actions["DimTemperature"].AddParameter<Definitions.CommandFunction>("CommandFunction", null, null, null, false, false, null);
            entity.Actions["DimTemperature"].Create(false, false);
            entity.Actions["DimTemperature"].onExecuted += new Action<string, IDictionary<string, DriverEntityValue>>(on_DimTemperature);
        }

        public event SOLNOTEC.SDK.Platform.Interfaces.sendString onConsole;
        public event SOLNOTEC.SDK.Platform.Interfaces.sendException onException;


        private CPLLCSDKLight entity { get; set; }
        private SOLNOTECLightDevice lightDevice { get; set; }
        private SOLNOTECTimer timer { get; set; }
        private DriverEntityValueRange driverEntityValueRange { get; set; }
        private long _TemperatureInteger {  get; set; }


        public void Link()
        {

        }

        /// <summary>
        /// Update Feedbacks
        /// </summary>
        public void updateValue()
        {
            // The log line shows the cached value from before this refresh next to the device's
            // current T.
            onConsole?.Invoke(String.Format(@"currentTemp:{0},JSON:{1},isOn:{2}-Min:{3}-Max:{4}", _TemperatureInteger, lightDevice.T, lightDevice.isOn, driverEntityValueRange.Minimum, driverEntityValueRange.Maximum));
            ((SOLNOTECProperty<long>)entity.Properties["Temperature"]).Value = lightDevice.T;
            // Caching T here lets a timer tick step from the value last written, not from a value
            // that might change on the device later.
            _TemperatureInteger = lightDevice.T;
            ((SOLNOTECProperty<global::Definitions.LightTunableTuningMode>)entity.Properties[PropertyDefinitions.TuningMode]).Value = global::Definitions.LightTunableTuningMode.White;
        }

        ///<param name="temperature">Temperature-Value in Kelvin</param>
        ///<param name="transitionTime">Transition-Time between color values</param>
        private void setTemperature(long temperature, long? transitionTime)
        {
            try
            {
                onConsole?.Invoke("transition:" + SOLNOTECAction.getLongDisplay(transitionTime));
                // An equal value returns before the licence check, so nothing is resent to the
                // device.
                if (lightDevice.T == temperature) return;
                if (!entity.isLicensed) return;
                // The temperature is narrowed to short before it is stored, so a value outside the
                // short range wraps instead of being rejected.
                // Set and sent under the light's lock, which the keeper takes to apply a reply (as COLOR does).
                lock (lightDevice)
                {
                    lightDevice.T = (short)temperature;
                    // A missing TransitionTime becomes 0.
                    lightDevice.TT = transitionTime.GetValueOrDefault();
                    // Feedback is refreshed before setT, so the property already shows the
                    // requested value when the device call is made.
                    updateValue();
                    lightDevice.setT();
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("setTemperature", ex);
            }
        }

        private void on_SetTemperature(string name, IDictionary<string, DriverEntityValue> parameters)
        {
            long temperature  = SOLNOTECAction.getLong(parameters, "Temperature");
            // TransitionTime may be absent and is then passed on as null.
            long? transitionTime = SOLNOTECAction.getLongNull(parameters, "TransitionTime");
            setTemperature(temperature, transitionTime);
        }

        private void on_BrightenTemperature(string name, IDictionary<string, DriverEntityValue> parameters)
        {
            // Only "Start" and "Stop" do anything; any other value falls through the switch
            // unchanged.
            string commandFunction = parameters["CommandFunction"].ToString();
            switch (commandFunction)
            {
                case "Start":
                    // Brighten and Dim share one timer field, so starting either one ends a ramp
                    // already running in the other direction.
                    timer?.Dispose();
                    timer = new SOLNOTECTimer(250, true, true);
                    timer.onTimedout += () =>
                    {
                        // The limit is checked before stepping. For example, from 6400 with a
                        // Maximum of 6500 and a step of 100, one tick sends 6500 and the next tick
                        // stops.
                        if (_TemperatureInteger >= driverEntityValueRange.Maximum) return;
                        // The tick passes null, so ramp steps carry no transition time.
                        setTemperature(_TemperatureInteger + (long)driverEntityValueRange.StepSize, null);
                    };
                    break;
                case "Stop":
                    if (timer != null) timer.Dispose();
                    break;
            }
        }

        private void on_DimTemperature(string name, IDictionary<string, DriverEntityValue> parameters)
        {
            string commandFunction = parameters["CommandFunction"].ToString();
            switch (commandFunction)
            {
                case "Start":
                    timer?.Dispose();
                    timer = new SOLNOTECTimer(250, true, true);
                    timer.onTimedout += () =>
                    {
                        // The value mirrors Brighten: from 2800 with a Minimum of 2700, one tick
                        // sends 2700 and the next tick returns without writing.
                        if (_TemperatureInteger <= driverEntityValueRange.Minimum) return;
                        setTemperature(_TemperatureInteger - (long)driverEntityValueRange.StepSize, null);
                    };
                    break;
                case "Stop":
                    if (timer != null) timer.Dispose();
                    break;
            }
        }
    }
}
