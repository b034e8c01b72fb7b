/*
 * Three adapters bind one light entity's color, dimming and on/off features to the device object
 * held by that entity. Each constructor registers its published properties and commands on the
 * entity and wires each command's onExecuted to a private handler. For hue, saturation and level,
 * a handler reads the value and optional time from the command's parameters, skips unchanged
 * values or an unlicensed entity, writes the device fields, republishes the property and asks the
 * device to send. updateValue goes the other way, copying the device's current fields into the
 * published properties.
 */
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Platform.Interfaces;
using SOLNOTEC.Support;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using System;
using System.Collections.Generic;
using static SOLNOTEC.SDK.Platform.Definitions;
using Definitions;

namespace SOLNOTEC.SDK.Platform
{
    namespace Light
    {
        /// <summary>
        /// Exposes hue and saturation as two double properties. Each has a command that takes a
        /// value and a time the handlers may find missing.
        /// </summary>
        public class SDKLightColor : ISDKPairedLights
        {
            private CPLLCSDKLight _entity;
            private SOLNOTECLightDevice _device;
            /// <summary>
            /// _hue and _saturation keep the last values published and are read only in console log
            /// lines, to show previous against now.
            /// </summary>
            private double _hue = 0;
            private double _saturation = 0;
            public event SOLNOTEC.SDK.Platform.Interfaces.sendString onConsole;

            public event SOLNOTEC.SDK.Platform.Interfaces.sendException onException;

            /// <summary>
            /// The entity's device is captured once here, and every later handler reads and writes
            /// that same object.
            /// </summary>
            public SDKLightColor(CPLLCSDKLight entity)
            {
                this._entity = entity;
                this._device = _entity.device;

                _entity.Properties[LightProperties.Saturation] = new SOLNOTECProperty<double>(_entity, LightProperties.Saturation, null, null, null, null, false, true, false);
                _entity.Properties[LightProperties.Hue] = new SOLNOTECProperty<double>(_entity, LightProperties.Hue, null, null, null, null, false, true, false);

                // Each command's value parameter is tied to the matching property key registered
                // above. The time parameter is read by the handlers with getLongNull, so it may
                // come back null.
                _entity.Commands[LightColor.SetSaturation] = new SOLNOTECAction(_entity, LightColor.SetSaturation, null);
                _entity.Commands[LightColor.SetSaturation].AddParameter<double>(SOLNOTECAction.ValueKey, null, LightProperties.Saturation, null, false, false, null);
                _entity.Commands[LightColor.SetSaturation].AddParameter<long>(SOLNOTECAction.TimeKey, null, null, null, true, true, Definitions.DEFAULTTIME);
                _entity.Commands[LightColor.SetSaturation].Create(false, false);
                // Create runs before the handler is attached, and set_Saturation then runs for
                // each executed SetSaturation.
                _entity.Commands[LightColor.SetSaturation].onExecuted += set_Saturation;

                _entity.Commands[LightColor.SetHue] = new SOLNOTECAction(_entity, LightColor.SetHue, null);
                _entity.Commands[LightColor.SetHue].AddParameter<double>(SOLNOTECAction.ValueKey, null, LightProperties.Hue, null, false, false, null);
                _entity.Commands[LightColor.SetHue].AddParameter<long>(SOLNOTECAction.TimeKey, null, null, null, true, true, Definitions.DEFAULTTIME);
                _entity.Commands[LightColor.SetHue].Create(false, false);
                _entity.Commands[LightColor.SetHue].onExecuted += set_Hue;
            }

            public void Link()
            {
            }

            /// <summary>
            /// Pulls both color fields from the device, hue first. Each getter also writes Color to
            /// the TuningMode property, so any refresh leaves the light reporting color mode.
            /// </summary>
            public void updateValue()
            {
                getHue();
                getSaturation();
            }
            /// <summary>
            /// Publishes _device.Hsdk as Hue and records it in _hue. The TuningMode property is
            /// cast as LightTunableTuningMode, so it must already exist on the entity with that
            /// type or the cast throws. When called from set_Hue this runs inside the device lock.
            /// </summary>
            private void getHue()
            {
                onConsole?.Invoke($"getHue() hue previous: [{_hue}] now: [{_device.Hsdk}] onOff: [{_device.isOn}]");
                ((SOLNOTECProperty<double>)_entity.Properties[LightProperties.Hue]).Value = _device.Hsdk;
                _hue = _device.Hsdk;
                ((SOLNOTECProperty<LightTunableTuningMode>)_entity.Properties[LightTunableProperties.TuningMode]).Value = LightTunableTuningMode.Color;
            }

            private void getSaturation()
            {
                onConsole?.Invoke($"getSaturation() saturation previous: [{_saturation}] now: [{_device.Ssdk}] onOff: [{_device.isOn}]");
                ((SOLNOTECProperty<double>)_entity.Properties[LightProperties.Saturation]).Value = _device.Ssdk;
                _saturation = _device.Ssdk;
                ((SOLNOTECProperty<LightTunableTuningMode>)_entity.Properties[LightTunableProperties.TuningMode]).Value = LightTunableTuningMode.Color;
            }

            /// <summary>
            /// Handler for SetSaturation. Example: with Ssdk at 0.4, a request of 0.4 returns
            /// without sending. A request of 0.7 with no time sets Ssdk 0.7 and TTsdk 0, publishes
            /// 0.7, then calls setS. Any exception, including one from reading the parameters, goes
            /// to onException.
            /// </summary>
            private void set_Saturation(string name, IDictionary<string, DriverEntityValue> parameters)
            {
                try
                {
                    var saturation = SOLNOTECAction.getDouble(parameters, SOLNOTECAction.ValueKey);
                    var time = SOLNOTECAction.getLongNull(parameters, SOLNOTECAction.TimeKey);
                    onConsole?.Invoke($"set_Saturation() saturation: [{SOLNOTECAction.getDoubleDisplay(saturation)}] time: [{SOLNOTECAction.getLongDisplay(time)}] licensed? [{_entity.isLicensed}]");
                    // The test is an exact double comparison, so only an identical value counts as
                    // no change. An unlicensed entity ignores the command entirely.
                    if (_device.Ssdk == saturation || !_entity.isLicensed)
                    {
                        return;
                    }
                    // The device value is written before getSaturation, so the published property
                    // already shows the requested value before setS sends it.
                    // Set and sent under the light's lock, which the keeper takes to apply a reply (as COLOR does).
                    lock (_device)
                    {
                        _device.Ssdk = saturation;
                        // A missing time becomes a zero transition time.
                        _device.TTsdk = time ?? 0;
                        getSaturation();
                        _device.setS();
                    }
                }
                catch (Exception ex)
                {
                    onException?.Invoke("set_Saturation() Something went wrong.", ex);
                }
            }
            /// <summary>
            /// Mirrors set_Saturation but writes Hsdk and calls setH. TTsdk is shared by both
            /// colors and by level, so the device holds the time from whichever command ran last.
            /// </summary>
            private void set_Hue(string name, IDictionary<string, DriverEntityValue> parameters)
            {
                try
                {
                    var hue = SOLNOTECAction.getDouble(parameters, SOLNOTECAction.ValueKey);
                    var time = SOLNOTECAction.getLongNull(parameters, SOLNOTECAction.TimeKey);
                    onConsole?.Invoke($"set_Hue() hue: [{SOLNOTECAction.getDoubleDisplay(hue)}] time: [{SOLNOTECAction.getLongDisplay(time)}] licensed? [{_entity.isLicensed}]");
                    if (_device.Hsdk == hue || !_entity.isLicensed)
                    {
                        return;
                    }
                    // Hsdk and TTsdk must be set before setH, which sends the device's current
                    // fields.
                    // Set and sent under the light's lock, which the keeper takes to apply a reply (as COLOR does).
                    lock (_device)
                    {
                        _device.Hsdk = hue;
                        _device.TTsdk = time ?? 0;
                        getHue();
                        _device.setH();
                    }

                }
                catch (Exception ex)
                {
                    onException?.Invoke("set_Hue() Something went wrong.", ex);
                }
            }
        }

        /// <summary>
        /// Exposes a Level property and three commands. SetPowerPercent sets a level directly,
        /// while FadeToOff and FadeToOn start or stop a repeating timer that steps the level by
        /// 0.01.
        /// </summary>
        public class SDKLightDimmable : ISDKPairedLights
        {
            private CPLLCSDKLight _entity;
            private SOLNOTECLightDevice _device;
            /// <summary>
            /// Both fade directions share this single timer. Starting either one disposes any
            /// running timer first, so only one fade drives the level at a time.
            /// </summary>
            private SOLNOTECTimer timer;
            private SOLNOTECProperty<double> levelProperty;
            /// <summary>
            /// Holds the last level published. Fade steps add to or subtract from this value
            /// instead of reading the device.
            /// </summary>
            private double percent = 0;
            private SOLNOTECAction setPowerPercentCommand;
            private SOLNOTECAction startFadeCommand;
            private SOLNOTECAction fadeCommand;
            public event SOLNOTEC.SDK.Platform.Interfaces.sendString onConsole;

            public event SOLNOTEC.SDK.Platform.Interfaces.sendException onException;

            public SDKLightDimmable(CPLLCSDKLight entity)
            {
                this._entity = entity;
                this._device = _entity.device;

                _entity.Properties[LightDimmableProperties.Level] = new SOLNOTECProperty<double>(_entity, LightDimmableProperties.Level, LightDimmableProperties.Level, null, null, null, false, true, false);

                _entity.Commands[LightDimmable.SetPowerPercent] = new SOLNOTECAction(_entity, LightDimmable.SetPowerPercent, null);
                _entity.Commands[LightDimmable.SetPowerPercent].AddParameter<double>(SOLNOTECAction.ValueKey, null, LightDimmableProperties.Level, null, false, false, null);
                _entity.Commands[LightDimmable.SetPowerPercent].AddParameter<long>(SOLNOTECAction.TimeKey, null, null, null, true, true, Definitions.DEFAULTTIME);
                _entity.Commands[LightDimmable.SetPowerPercent].Create(false, false);
                _entity.Commands[LightDimmable.SetPowerPercent].onExecuted += set_PowerPercent;


                _entity.Commands[LightDimmable.FadeToOff] = new SOLNOTECAction(_entity, LightDimmable.FadeToOff, null);
                // The fade commands take a CommandFunction rather than a level. The start handlers
                // use its up member as start and its down member as stop.
                _entity.Commands[LightDimmable.FadeToOff].AddParameter<Definitions.CommandFunction>(SOLNOTECAction.ValueKey, null, null, null, false, false, null);
                _entity.Commands[LightDimmable.FadeToOff].Create(false, false);
                _entity.Commands[LightDimmable.FadeToOff].onExecuted += startFade_Down;

                _entity.Commands[LightDimmable.FadeToOn] = new SOLNOTECAction(_entity, LightDimmable.FadeToOn, null);
                _entity.Commands[LightDimmable.FadeToOn].AddParameter<Definitions.CommandFunction>(SOLNOTECAction.ValueKey, null, null, null, false, false, null);
                _entity.Commands[LightDimmable.FadeToOn].Create(false, false);
                _entity.Commands[LightDimmable.FadeToOn].onExecuted += startFade_Up;
            }

            public void Link()
            {
            }
            /// <summary>
            /// The initial sync is the same as a refresh.
            /// </summary>
            public void initializeValues()
            {
                updateValue();
            }
            /// <summary>
            /// Copies Isdk into the Level property and into percent. It is called on refresh and
            /// also from inside set_PowerPercent after the device field changes.
            /// </summary>
            public void updateValue()
            {
                onConsole?.Invoke($"updateValue() Percent level previous: [{percent}] new: [{_device.Isdk}]");
                ((SOLNOTECProperty<double>)_entity.Properties[LightDimmableProperties.Level]).Value = _device.Isdk;
                percent = _device.Isdk;
            }
            /// <summary>
            /// The command handler and the fade ticks both come through here. Ticks pass a null
            /// time, so every fade step sets TTsdk to 0.
            /// </summary>
            private void set_PowerPercent(double powerPercent, long? time)
            {
                try
                {
                    onConsole?.Invoke($"set_PowerPercent() powerPercent: [{SOLNOTECAction.getDoubleDisplay(powerPercent)}] time: [{SOLNOTECAction.getLongDisplay(time)}] licensed? [{_entity.isLicensed}]");
                    if (_device.Isdk == powerPercent || !_entity.isLicensed)
                    {
                        return;
                    }
                    // The order is device field, then publish, then setI. Publishing first would
                    // report the old level.
                    // Set and sent under the light's lock, which the keeper takes to apply a reply (as COLOR does).
                    lock (_device)
                    {
                        _device.Isdk = powerPercent;
                        _device.TTsdk = time ?? 0;
                        updateValue();
                        _device.setI();
                    }
                }
                catch (Exception ex)
                {
                    onException?.Invoke("set_PowerPercent() Something went wrong.", ex);
                }
            }



            /// <summary>
            /// This command handler only parses the value and time, then defers to the overload
            /// above.
            /// </summary>
            private void set_PowerPercent(string name, IDictionary<string, DriverEntityValue> parameters)
            {
                var powerPercent = SOLNOTECAction.getDouble(parameters, SOLNOTECAction.ValueKey);
                var time = SOLNOTECAction.getLongNull(parameters, SOLNOTECAction.TimeKey);
                set_PowerPercent(powerPercent, time);
            }
            /// <summary>
            /// The command value up starts a fresh timer that calls fade_Up on each timeout. The
            /// value down only disposes the current timer, which stops a fade in either direction.
            /// Any other value does nothing.
            /// </summary>
            private void startFade_Up(string name, IDictionary<string, DriverEntityValue> parameters)
            {
                var command = parameters[SOLNOTECAction.ValueKey].ToString();
                if (command == Definitions.CommandFunction.up.ToString())
                {
                    timer?.Dispose();
                    timer = new SOLNOTECTimer(250, true, true);
                    timer.onTimedout += fade_Up;
                }
                else if (command == Definitions.CommandFunction.down.ToString())
                {
                    timer?.Dispose();
                }
            }
            /// <summary>
            /// Example: percent 0.50 becomes 0.51 on one timeout and 0.52 on the next. Steps stop
            /// being sent once percent reaches 1, and the timer is disposed only by a later down
            /// command or a new up.
            /// </summary>
            private void fade_Up()
            {
                if (percent >= 1)
                {
                    return;
                }
                // percent changes only through updateValue inside set_PowerPercent. A step refused
                // as unchanged or unlicensed therefore leaves percent as it was, and the next tick
                // retries the same value.
                set_PowerPercent(percent + .01, null);
            }
            /// <summary>
            /// Same as startFade_Up, except that up starts a downward fade through fade_Down. Both
            /// start handlers treat up as start and down as stop.
            /// </summary>
            private void startFade_Down(string name, IDictionary<string, DriverEntityValue> parameters)
            {
                var command = parameters[SOLNOTECAction.ValueKey].ToString();
                if (command == Definitions.CommandFunction.up.ToString())
                {
                    timer?.Dispose();
                    timer = new SOLNOTECTimer(250, true, true);
                    timer.onTimedout += fade_Down;
                }
                else if (command == Definitions.CommandFunction.down.ToString())
                {
                    timer?.Dispose();
                }
            }

            /// <summary>
            /// Mirror of fade_Up. Example: 0.50 goes to 0.49, then 0.48, and steps stop once
            /// percent is at or below 0.
            /// </summary>
            private void fade_Down()
            {
                if (percent <= 0)
                {
                    return;
                }
                set_PowerPercent(percent - .01, null);
            }
        }
        /// <summary>
        /// Exposes a boolean IsOn property and the parameterless TurnOn and TurnOff commands.
        /// </summary>
        public class SDKLightSwitched : ISDKPairedLights
        {
            private CPLLCSDKLight _entity;
            private SOLNOTECLightDevice _device;
            public event SOLNOTEC.SDK.Platform.Interfaces.sendString onConsole;

            public event SOLNOTEC.SDK.Platform.Interfaces.sendException onException;

            public SDKLightSwitched(CPLLCSDKLight entity)
            {
                _entity = entity;
                _device = _entity.device;

                _entity.Properties[LightSwitchedProperties.IsOn] = new SOLNOTECProperty<bool>(_entity, LightSwitchedProperties.IsOn, null, null, null, null, false, true, false);

                _entity.Commands[LightSwitched.TurnOn] = new SOLNOTECAction(_entity, LightSwitched.TurnOn, null);
                _entity.Commands[LightSwitched.TurnOn].Create(false, false);
                _entity.Commands[LightSwitched.TurnOn].onExecuted += turn_On;

                _entity.Commands[LightSwitched.TurnOff] = new SOLNOTECAction(_entity, LightSwitched.TurnOff, null);
                _entity.Commands[LightSwitched.TurnOff].Create(false, false);
                _entity.Commands[LightSwitched.TurnOff].onExecuted += turn_Off;
            }

            public void Link()
            {
            }
            public void updateValue()
            {
                // Passes the device's isOn through set_IsOn. When it differs from the published
                // IsOn and the entity is licensed, the value is published and setOn or setOff is
                // called.
                set_IsOn(_device.isOn);
            }
            /// <summary>
            /// Unlike the color and level handlers, the no-change test here compares against the
            /// published property rather than a device field, and no lock is taken.
            /// </summary>
            private void set_IsOn(Boolean value)
            {
                try
                {
                    onConsole?.Invoke($"set_IsOn() value: [{value}] licensbe? [{_entity.isLicensed}]");
                    if (((SOLNOTECProperty<bool>)_entity.Properties[LightSwitchedProperties.IsOn]).Value == value || !_entity.isLicensed)
                    {
                        return;
                    }
                    ((SOLNOTECProperty<bool>)_entity.Properties[LightSwitchedProperties.IsOn]).Value = value;
                    // Switching always uses a zero transition time, which replaces any time left
                    // by a previous hue, saturation or level command.
                    _device.TTsdk = 0;
                    if (value)
                    {
                        _device.setOn();
                    }
                    else
                    {
                        _device.setOff();
                    }
                }
                catch (Exception ex)
                {
                    onException?.Invoke("set_IsOn() Something went wrong.", ex);
                }
            }
            /// <summary>
            /// TurnOn and TurnOff ignore their parameters.
            /// </summary>
            private void turn_On(string name, IDictionary<string, DriverEntityValue> parameters)
            {
                set_IsOn(true);
            }
            private void turn_Off(string name, IDictionary<string, DriverEntityValue> parameters)
            {
                set_IsOn(false);
            }
        }
    }
}
