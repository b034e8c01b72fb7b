/*
 * Drives a UI tile that switches a sprinkler on and off, with an optional auto-off timer and a
 * live countdown. Programmable operations and the "toggle" command lead to doOpen or doClose.
 * These update the icon and status properties, Commit them, raise the on/off events and persist
 * "isOn". An enabled flag, persisted as "isEnabled", and the license both gate every change.
 * Initialize connects Protocol's attribute events to _values, and Connect reads the license key
 * and auto-off seconds from there, links the license and restores the saved state.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using SOLNOTEC.License;
using System.Timers;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.SimplSharp;
using SOLNOTEC.Extensions.Helper;

namespace SOLNOTEC.UITiles
{
    public class UITilesSprinkler : AExtensionDevice, ICloudConnected, ISerial, IDisposable
    {
        /// <summary>
        /// Passed to LicenseKey together with the executing assembly.
        /// </summary>
        private const string _desc = "uisp";

        /// <summary>
        /// Filled with "mainIcon" and "mainStatus" in the constructor; every later cast assumes
        /// PropertyValue&lt;string&gt;.
        /// </summary>
        private readonly Dictionary<String, IPropertyValue> _properties = new Dictionary<String, IPropertyValue>();
        /// <summary>
        /// Starts with the defaults set in the constructor and is overwritten by attribute writes
        /// arriving through Protocol.
        /// </summary>
        private readonly AttributeValues _values = new AttributeValues();
        private bool _isDebugging { get; set; } = false;
        private bool _isOpened { get; set; } = false;
        /// <summary>
        /// Starts true; when false, open, close and the on/off events do nothing.
        /// </summary>
        private bool _isEnabled { get; set; } = true;
        private bool _isMoving { get; set; }
        private LicenseKey _license { get; set; } = new LicenseKey(Assembly.GetExecutingAssembly(), _desc, 120);

        /// <summary>
        /// One-shot timer, replaced on each timed doOpen, that calls doAutoClose.
        /// </summary>
        private Timer _timerAutoClose { get; set; }
        private Timer _timerCountDown { get; set; }
        private Timer _timerClose { get; set; }
        private Timer _timerOpen { get; set; }

        /// <summary>
        /// Seconds of auto-off used by "toggle"; 0 opens without any timer.
        /// </summary>
        private ushort _autoClose { get; set; }

        /// <summary>
        /// Remaining seconds shown by the countdown, decremented once per tick.
        /// </summary>
        private int _numSeconds { get; set; }


        public UITilesSprinkler()
        {
            // Failures are printed, not rethrown, so a partly built device can still be returned.
            try
            {
                handleConsole("CONSTRUCTOR");
                _license.onLicenseExpired += new Action(handleLicenseExpired);
                _license.onDebugChanged += new Action<bool>(handleLicenseDebug);
                _license.onCommand += new Action<string[]>(handleLicenseCommand);
                _isDebugging = _license.isDebugging;

                // The types given here must match the handle methods (string, ushort), or later
                // updates throw InvalidCastException.
                _values.Add<string>("licenseKey", "");
                _values.Add<ushort>("autoClose", 600);
                AddUserAttribute(UserAttributeType.Property, "licenseKey", "Enter License Key", "License key for this processor", true, UserAttributeRequiredForConnectionType.True, UserAttributeDataType.String, "");
                AddUserAttribute(UserAttributeType.Property, "autoClose", "Auto Off Seconds", "Seconds a tap on the tile keeps the sprinkler on (0: until switched off)", true, UserAttributeRequiredForConnectionType.True, UserAttributeDataType.UShort, "600");

                // Both properties must exist before any doOpen, doClose or Connect, which write
                // them without checks.
                _properties["mainIcon"] = CreateProperty<string>(new PropertyDefinition("mainIcon", "", DevicePropertyType.String));
                _properties["mainStatus"] = CreateProperty<string>(new PropertyDefinition("mainStatus", "", DevicePropertyType.String));
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine($"CONSTRUCTOR EXCEPTION {e.Message}");
                CrestronConsole.PrintLine($"CONSTRUCTOR EXCEPTION {e.StackTrace}");
            }
        }

        private void handleLicenseDebug(bool state)
        {
            handleConsole($"handleLicenseDebug {state}");
            _isDebugging = state;
        }

        private void handleLicenseCommand(string[] command)
        {
        }

        /// <summary>
        /// Only "toggle" does anything; any other command, and any exception, still returns
        /// Succeed.
        /// </summary>
        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            handleConsole($"DoCommand {command} O:{_isOpened} L:{_license.isLicensed}");

            try
            {
                switch (command)
                {
                    case "toggle":
                        // Opening uses the configured seconds, e.g. 600 turns the sprinkler off
                        // after ten minutes.
                        if (_isOpened)
                            doClose();
                        else
                            doOpen(_autoClose);
                        break;
                }
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine($"DOCommand Exception {e.Message}");
            }
            return new OperationResult(OperationResultCode.Succeed);
        }

        /// <summary>
        /// UI writes to properties are acknowledged but change nothing.
        /// </summary>
        protected override IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value) => new OperationResult(OperationResultCode.Succeed);

        protected override IOperationResult SetDriverPropertyValue<T>(string objectId, string propertyKey, T value) => new OperationResult(OperationResultCode.Succeed);

        [ProgrammableOperation("Sprinkler Enable")]
        public void SprinklerEnable() => doEnable();

        [ProgrammableOperation("Sprinkler Disable")]
        public void SprinklerDisable() => doDisable();

        /// <summary>
        /// Calls doOpen with its default of 0, so the sprinkler stays on until switched off.
        /// </summary>
        [ProgrammableOperation("Sprinkler On")]
        public void SprinklerOpen() => doOpen();

        [ProgrammableOperation("Sprinkler Off")]
        public void SprinklerClose() => doClose();

        /// <summary>
        /// At the 86400 maximum, seconds * 1000 in doOpen is 86,400,000 ms, well within int.
        /// </summary>
        [ProgrammableOperation("Sprinkler On w/Auto Off")]
        public void SprinklerOpenAutoClose([Display("Seconds")]
        [Unit(Unit.Seconds)]
        [Default(600)]
        [Min(1)]
        [Max(86400)] int seconds) => doOpen(seconds);

        private void doEnable()
        {
            handleConsole($"doEnable E:{_isEnabled} L:{_license.isLicensed}");

            // Returning early when already enabled means SprinklerEnabled fires only on a real
            // change.
            if (!_license.isLicensed || _isEnabled) return;

            _isEnabled = true;

            handleConsole("doEnabled");
            ((PropertyValue<String>)_properties["mainIcon"]).Value = _isOpened ? "icSprinklersOn" : "icSprinklersOff";
            ((PropertyValue<String>)_properties["mainStatus"]).Value = (_isOpened ? "^Opened" : "^Closed");
            Commit();
            SprinklerEnabled?.Invoke();
            // Persisted so Connect can restore it after a restart.
            SaveSetting("isEnabled", true);

        }

        private void doDisable()
        {
            handleConsole($"doEnable E:{_isEnabled} L:{_license.isLicensed}");

            // Mirrors doEnable: no effect when unlicensed or already disabled.
            if (!_license.isLicensed || !_isEnabled) return;

            _isEnabled = false;
            handleConsole("doDisabled");
            ((PropertyValue<String>)_properties["mainIcon"]).Value = "icRemoteButtonRed";
            ((PropertyValue<String>)_properties["mainStatus"]).Value = "^Disabled";
            Commit();
            SprinklerDisabled?.Invoke();
            SaveSetting("isEnabled", false);
        }

        private void doOpen(int seconds = 0)
        {
            handleConsole($"doOpen E:{_isEnabled} L:{_license.isLicensed}");
            // While disabled or unlicensed nothing changes, not even the stored seconds.
            if (!_isEnabled || !_license.isLicensed) return;

            _numSeconds = seconds;

            // Stopping any running timers first means a repeated open restarts the countdown
            // instead of running two.
            _timerAutoClose?.Stop();
            _timerCountDown?.Stop();
            // With 0 seconds no timers are made and the status stays "^Opened".
            if (seconds != 0)
            {
                handleConsole($"establishing Auto Close {seconds}");
                // For example, 600 seconds becomes a 600000 ms interval.
                _timerAutoClose = new Timer((seconds * 1000));
                _timerAutoClose.Elapsed += new ElapsedEventHandler(doAutoClose);
                _timerAutoClose.Enabled = true;
                // Without AutoReset the timer fires once.
                _timerAutoClose.AutoReset = false;

                // AutoReset keeps its default of true, so this ticks every second until stopped.
                _timerCountDown = new Timer(1000);
                _timerCountDown.Elapsed += new ElapsedEventHandler(doUIUpdate);
                _timerCountDown.Enabled = true;
            }

            ((PropertyValue<String>)_properties["mainIcon"]).Value = "icSprinklersOn";
            ((PropertyValue<String>)_properties["mainStatus"]).Value = "^Opened";
            Commit();
            TriggerEvent(true);
            _isOpened = true;
            // Persisted so Connect can restore the on state; the restored open uses no auto-off.
            SaveSetting("isOn", true);

        }

        /// <summary>
        /// Runs on a timer thread when the auto-off interval elapses; it stops the countdown before
        /// closing.
        /// </summary>
        private void doAutoClose(object sender, ElapsedEventArgs args)
        {
            handleConsole("doAutoClose");
            _timerCountDown.Stop();
            _numSeconds = 0;
            doClose();
        }

        private void doClose()
        {
            handleConsole($"doClose E:{_isEnabled} L:{_license.isLicensed}");
            // While disabled or unlicensed the sprinkler stays as it is and its timers keep
            // running.
            if (!_isEnabled || !_license.isLicensed) return;

            // Null-conditional because the timers exist only after a timed open.
            _timerCountDown?.Stop();
            _timerAutoClose?.Stop();

            ((PropertyValue<String>)_properties["mainIcon"]).Value = "icSprinklersOff";
            ((PropertyValue<String>)_properties["mainStatus"]).Value = "^Closed";
            Commit();
            TriggerEvent(false);
            _isOpened = false;
            SaveSetting("isOn", false);
        }

        /// <summary>
        /// Decrements before formatting: with 600 seconds, the first tick shows "Off in 00:09:59"
        /// in TimeSpan's constant format.
        /// </summary>
        private void doUIUpdate(object sender, ElapsedEventArgs args)
        {
            handleConsole($"doUIUpdate {_numSeconds}");
            _numSeconds--;
            TimeSpan timespan = TimeSpan.FromSeconds(_numSeconds);
            ((PropertyValue<String>)_properties["mainStatus"]).Value = $"Off in {timespan:c}";
            Commit();
        }

        [ProgrammableEvent("Sprinkler Enabled")]
        public event Action SprinklerEnabled;

        [ProgrammableEvent("Sprinkler Disabled")]
        public event Action SprinklerDisabled;

        [ProgrammableEvent("Sprinkler Turned On")]
        public event Action SprinklerOpened;

        [ProgrammableEvent("Sprinkler Turned Off")]
        public event Action SprinklerClosed;

        /// <summary>
        /// Repeats the enable and license check, so no on/off event escapes while disabled or
        /// unlicensed.
        /// </summary>
        private void TriggerEvent(bool state)
        {
            handleConsole($"triggerEvent {(state ? "Opened" : "Closed")} {_isEnabled} {_license.isLicensed}");
            if (!_isEnabled || !_license.isLicensed) return;

            if (state)
            {
                SprinklerOpened?.Invoke();
            }
            else
            {
                SprinklerClosed?.Invoke();
            }
        }

        /// <summary>
        /// Creates the stub transport and protocol, hands over DriverData, then subscribes _values
        /// so attribute writes reach it.
        /// </summary>
        public void Initialize()
        {
            try
            {
                handleConsole("*** INITIALIZE");
                ConnectionTransport = new Transport();
                DeviceProtocol = new Protocol(ConnectionTransport, 1);
                DeviceProtocol.Initialize(DriverData);
                ((Protocol)DeviceProtocol).onStringChanged += new AttributeChanged<string>(_values.handleStringAttribute);
                ((Protocol)DeviceProtocol).onBoolChanged += new AttributeChanged<bool>(_values.handleBoolAttribute);
                ((Protocol)DeviceProtocol).onUShortChanged += new AttributeChanged<ushort>(_values.handleUShortAttribute);

            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine("** EXCEPTION INITIALIZE: [" + e.Message + "]");
                CrestronConsole.PrintLine("** EXCEPTION INITIALIZE: [" + e.StackTrace + "]");
            }
        }

        /// <summary>
        /// Marks the device connected, links the license, loads the auto-off seconds and restores
        /// the saved on/off or disabled state.
        /// </summary>
        public override void Connect()
        {
            handleConsole("*** CONNECT");
            try
            {
                Connected = true;

                // The license has to be linked before the restore below, since doOpen and doClose
                // return early when unlicensed.
                _license.Link(_values.Value<String>("licenseKey"));
                _isDebugging = _license.isDebugging;

                // With no configured value this is the default of 600.
                _autoClose = _values.Value<ushort>("autoClose");

                // Restoring runs doOpen or doClose so the tile and events match the saved state; a
                // restored on state has no auto-off. A tile saved as disabled shows so and replays nothing.
                _isOpened = establishBool("isOn", false);
                _isEnabled = establishBool("isEnabled", true);
                if (!_isEnabled)
                {
                    ((PropertyValue<String>)_properties["mainIcon"]).Value = "icRemoteButtonRed";
                    ((PropertyValue<String>)_properties["mainStatus"]).Value = "^Disabled";
                    Commit();
                }
                else if (_isOpened)
                {
                    doOpen();
                }
                else
                {
                    doClose();
                }

            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine("** EXCEPTION CONNECT: [" + e.Message + "]");
                CrestronConsole.PrintLine("** EXCEPTION CONNECT: [" + e.StackTrace + "]");
            }
        }

        /// <summary>
        /// Returns the saved value, or saves and returns the given default when none exists yet; a
        /// saved value is cast to bool.
        /// </summary>
        private bool establishBool(string key, bool original)
        {
            bool value = false;
            object existing = GetSetting(key);

            if (existing != null)
            {
                value = (bool)existing;
            }
            else
            {
                value = original;
                SaveSetting(key, value);
            }

            return value;
        }

        /// <summary>
        /// Changes only the tile display; _isOpened, _isEnabled and any running timers are left as
        /// they are.
        /// </summary>
        private void handleLicenseExpired()
        {
            ((PropertyValue<String>)_properties["mainIcon"]).Value = "icRemoteButtonRed";
            ((PropertyValue<String>)_properties["mainStatus"]).Value = "License Expired";
            Commit();
        }
        /// <summary>
        /// Console output appears only while debugging is on, following the license's debug flag.
        /// </summary>
        private void handleConsole(string line)
        {
            if (_isDebugging)
                CrestronConsole.PrintLine(line);
        }
    }
}
