/*
 * Connects a PoE switch device object to a Crestron extension tile. It declares user settings, 48
 * numbered port slots and programmable events, then turns UI commands and programming operations
 * into power actions on the device. Settings arrive through onStrings and onUShorts, but the
 * filter and login values reach the device only when Connect starts a background spin-up. That
 * spin-up replaces the device object, wires its callbacks and links it to the switch. Device
 * callbacks flow back into onUpdate, handlePortUpdate and the cycle handlers, which rewrite tile
 * properties and call Commit. _currentPort holds the selection: select commands and port-change
 * reports set it, and the on, off, cycle and save commands act on it.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Crestron.SimplSharp;
using Crestron.SimplSharpPro.DeviceSupport;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.ProTransports;
using Crestron.RAD.Common;
using Crestron.RAD.Common.Attributes.Programming;

using SOLNOTEC.Device.Araknis;

namespace SOLNOTEC.Extensions
{
    /// <summary>
    /// Extension for one switch, with up to 48 ports shown as numbered slots. Tile state lives in
    /// the base class's _properties map, keyed by strings that must match between
    /// establishProperties, onUpdate, onClear and handleStateChanged.
    /// </summary>
    public class AraknisExtension : SOLNOTECExtensionCloud

    {
        /// <summary>
        /// Starts as a placeholder object so that Names, Refresh and Disconnect have something to
        /// call before Connect. handleSpinUp replaces it with a freshly wired instance.
        /// </summary>
        private AraknisDevice _device { get; set; } = new AraknisDevice();
        /// <summary>
        /// True between the device's cycle-on and cycle-off callbacks. While it is set,
        /// handleStateChanged leaves the action flags untouched.
        /// </summary>
        private bool _cycling { get; set; } = false;
        /// <summary>
        /// These three constants go to the base constructor in the order (ei, en, et).
        /// </summary>
        private const string en = "Araknis";
        private const string ei = "araknis";
        private const bool et = false;

        #region Attributes
        /// <summary>
        /// Help texts shown beside the user attributes that establishAttributes declares.
        /// </summary>
        const string cPorts = "Specifies which ports are to be displayed.  If left blank all ports will be displayed. To specify a port(s) comma seperate the port number (1,2)";
        const string cSeconds = "Number of seconds to wait between turning plug off and turning plug on";
        const string cIPAddress = "IP Address of Araknis POE Switc";
        const string cUsername = "Username required to log into the Araknis POE Switch";
        const string cPassword = "Password required to log into the Araknis POE device";
        const string cPublic = "Public community name for SNMP read access to the Araknis POE Switch";
        const string cPrivate = "Private community name for SNMP read/write access to the Araknis POE Switch";
        

        /// <summary>
        /// Declares the attributes before the properties. Any failure is logged through onException
        /// instead of being thrown to the host, so the object can exist half-initialised.
        /// </summary>
        public AraknisExtension() : base(ei, en, et)
        {
            try
            {
                
                onConsole("Constructor");
                establishAttributes();
                establishProperties();

            }
            catch (Exception e)
            {
                onException("Constructor", e);
            }
        }
        /// <summary>
        /// Declares the installer-facing settings. Each key here must match a case in onStrings or
        /// onUShorts, or its value is never stored.
        /// </summary>
        private void establishAttributes()
        {
            establishAttributesLicense("https://drivervendor.example/product/araknis-poe-switch/");

            establishAttributesScreen(false, true);

            // Blank by default. The text is handed unchanged to the device's Filter in
            // handleSpinUp, so a change takes effect only on the next Connect.
            this.AddUserAttribute(UserAttributeType.ControlSystemTextInput, "filterOutlets", "Port(s) Display Filter", cPorts, true, UserAttributeRequiredForConnectionType.None, UserAttributeDataType.String, "");
            // Declared as Ushort, so its value arrives through onUShorts rather than onStrings.
            // The default of 5 applies only once the host delivers it; until then _cycleSeconds is
            // 0.
            this.AddUserAttribute(UserAttributeType.ControlSystemTextInput, "cycleSeconds", "Cycle Seconds", cSeconds, true, UserAttributeRequiredForConnectionType.None, UserAttributeDataType.Ushort, "5");
            // The IP, username and password defaults come from _fillIns, with an empty string when
            // a parameter is absent.
            this.AddUserAttribute(UserAttributeType.ControlSystemTextInput, "ipAddress", "IP Address", cIPAddress, true, UserAttributeRequiredForConnectionType.None, UserAttributeDataType.String, _fillIns.getParameter("ip",""));
            this.AddUserAttribute(UserAttributeType.ControlSystemTextInput, "ipUsername", "Login Username", cUsername, true, UserAttributeRequiredForConnectionType.None, UserAttributeDataType.String, _fillIns.getParameter("username",""));
            this.AddUserAttribute(UserAttributeType.ControlSystemTextInput, "ipPassword", "Login Password", cPassword, true, UserAttributeRequiredForConnectionType.None, UserAttributeDataType.String, _fillIns.getParameter("password",""));

            // Both are base-class flags, set only after the attributes exist.
            _onClick = false;
            _onlyTile = false;
        }
        #endregion
        #region Properties
        /// <summary>
        /// Creates every property key the tile uses. onUpdate, onClear and handleStateChanged cast
        /// these entries to PropertyValue&lt;string&gt; or PropertyValue&lt;bool&gt;, so the
        /// declared type of each key must stay the same as its use.
        /// </summary>
        private void establishProperties()
        {
            establishPropertiesMain();

            // Slot keys use two-digit numbers: x = 7 gives "Icon07", "Label07Name" and "V07".
            // onUpdate and onClear build the same names with the same format string, and both
            // loops stop at 48, matching this one.
            for (int x = 1; x <= 48; x++)
            {
                _properties[String.Format("Icon{0:00}", x)] = this.CreateProperty<string>(new PropertyDefinition(String.Format("Icon{0:00}", x), "", DevicePropertyType.String));
                _properties[String.Format("Label{0:00}Name", x)] = this.CreateProperty<string>(new PropertyDefinition(String.Format("Label{0:00}Name", x), "", DevicePropertyType.String));
                _properties[String.Format("V{0:00}", x)] = this.CreateProperty<bool>(new PropertyDefinition(String.Format("V{0:00}", x), "", DevicePropertyType.Boolean));
            }

            // RefreshIcon and refv belong to the refresh control. onUpdate sets refv true and
            // onClear sets it false.
            _properties["RefreshIcon"] = CreateProperty<string>(new PropertyDefinition("RefreshIcon", "", DevicePropertyType.String));
            _properties["refv"] = CreateProperty<bool>(new PropertyDefinition("refv", "", DevicePropertyType.Boolean));
            
            // Detail fields for the selected port, filled by handlePortUpdate.
            // SetDriverPropertyValue captures edits to OutletName for the save command.
            _properties["OutletName"] = CreateProperty<string>(new PropertyDefinition("OutletName", "", DevicePropertyType.String));
            _properties["OutletState"] = CreateProperty<string>(new PropertyDefinition("OutletState", "", DevicePropertyType.String));
            _properties["OutletMode"] = CreateProperty<string>(new PropertyDefinition("OutletMode", "", DevicePropertyType.String));
            _properties["mv"] = CreateProperty<bool>(new PropertyDefinition("mv", "", DevicePropertyType.Boolean));

            // Action flags recomputed by handleStateChanged from the selected port's Powered
            // value.
            _properties["eon"] = CreateProperty<bool>(new PropertyDefinition("eon", "", DevicePropertyType.Boolean));
            _properties["eoff"] = CreateProperty<bool>(new PropertyDefinition("eoff", "", DevicePropertyType.Boolean));
            _properties["ecycle"] = CreateProperty<bool>(new PropertyDefinition("ecycle", "", DevicePropertyType.Boolean));
            _properties["ereset"] = CreateProperty<bool>(new PropertyDefinition("ereset", "", DevicePropertyType.Boolean));
        }
        #endregion
        #region Commands

        /// <summary>
        /// Port number most recently selected or reported, taken from Port.Number. It stays 0 until
        /// the first select command or port-change callback.
        /// </summary>
        private int _currentPort { get; set; }

        /// <summary>
        /// Routes tile commands. Every path, including one that throws, ends in a Success result,
        /// and any exception is only logged. Unknown command strings fall through the switch and do
        /// nothing.
        /// </summary>
        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            try
            {
                onConsole("Araknis Extension DoCommand " + command);

                switch (command)
                {
                    // "selectNN" picks slot NN. handlePortUpdate(int) reads Ports[NN - 1], so
                    // selecting a number beyond the device's port count throws, and the catch
                    // below logs it.
                    case "select01": handlePortUpdate(1); break;
                    case "select02": handlePortUpdate(2); break;
                    case "select03": handlePortUpdate(3); break;
                    case "select04": handlePortUpdate(4); break;
                    case "select05": handlePortUpdate(5); break;
                    case "select06": handlePortUpdate(6); break;
                    case "select07": handlePortUpdate(7); break;
                    case "select08": handlePortUpdate(8); break;
                    case "select09": handlePortUpdate(9); break;
                    case "select10": handlePortUpdate(10); break;
                    case "select11": handlePortUpdate(11); break;
                    case "select12": handlePortUpdate(12); break;
                    case "select13": handlePortUpdate(13); break;
                    case "select14": handlePortUpdate(14); break;
                    case "select15": handlePortUpdate(15); break;
                    case "select16": handlePortUpdate(16); break;
                    case "select17": handlePortUpdate(17); break;
                    case "select18": handlePortUpdate(18); break;
                    case "select19": handlePortUpdate(19); break;
                    case "select20": handlePortUpdate(20); break;
                    case "select21": handlePortUpdate(21); break;
                    case "select22": handlePortUpdate(22); break;
                    case "select23": handlePortUpdate(23); break;
                    case "select24": handlePortUpdate(24); break;
                    case "select25": handlePortUpdate(25); break;
                    case "select26": handlePortUpdate(26); break;
                    case "select27": handlePortUpdate(27); break;
                    case "select28": handlePortUpdate(28); break;
                    case "select29": handlePortUpdate(29); break;
                    case "select30": handlePortUpdate(30); break;
                    case "select31": handlePortUpdate(31); break;
                    case "select32": handlePortUpdate(32); break;
                    case "select33": handlePortUpdate(33); break;
                    case "select34": handlePortUpdate(34); break;
                    case "select35": handlePortUpdate(35); break;
                    case "select36": handlePortUpdate(36); break;
                    case "select37": handlePortUpdate(37); break;
                    case "select38": handlePortUpdate(38); break;
                    case "select39": handlePortUpdate(39); break;
                    case "select40": handlePortUpdate(40); break;
                    case "select41": handlePortUpdate(41); break;
                    case "select42": handlePortUpdate(42); break;
                    case "select43": handlePortUpdate(43); break;
                    case "select44": handlePortUpdate(44); break;
                    case "select45": handlePortUpdate(45); break;
                    case "select46": handlePortUpdate(46); break;
                    case "select47": handlePortUpdate(47); break;
                    case "select48": handlePortUpdate(48); break;
                    // Refresh is delegated entirely to the device. Any resulting display change
                    // comes back through its onUpdateUI callback.
                    case "refresh": _device.Refresh(); break;
                    // Acts on _currentPort, with 0 as the cycle time. The programmable On or Off
                    // event for that port is raised as soon as setPort returns.
                    case "on":
                        _device.setPort(_currentPort, eAraknisAction.on, 0);
                        TriggerEvent(_currentPort, eAraknisAction.on);
                        break;
                    case "off":
                        _device.setPort(_currentPort, eAraknisAction.off, 0);
                        TriggerEvent(_currentPort, eAraknisAction.off);
                        break;
                    // Passes the ushort _cycleSeconds to the device. No programmable event is
                    // raised here; the device reports progress through onCycleOn and onCycleOff.
                    case "cycle":
                        _device.setPort(_currentPort, eAraknisAction.cycle, _cycleSeconds);
                        break;
                    // Renames the selected port using the text last captured by
                    // SetDriverPropertyValue. An empty or never-set name sends nothing.
                    // _changedName is not cleared afterwards.
                    case "save":
                        if (!String.IsNullOrEmpty(_changedName))
                            _device.setName(_currentPort, _changedName);
                        break;
                    // Leaves the device unchanged; the pending _changedName stays as it was.
                    case "discard": break;

                }

            }
            catch (Exception e)
            {
                onException("Araknis Extension DoCommand", e);
            }

            // Reached both after success and after a caught exception, so callers cannot tell the
            // two apart.
            return new OperationResult(OperationResultCode.Success);
        }

        /// <summary>
        /// Last value the UI wrote to OutletName. It is read only by the save command.
        /// </summary>
        private string _changedName { get; set; }
        /// <summary>
        /// Only OutletName is captured; any other key is ignored but still reported as Success. The
        /// generic value is stored through ToString.
        /// </summary>
        protected override IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value)
        {
            switch (propertyKey)
            {
                case "OutletName": _changedName = value.ToString(); break;

            }

            return new OperationResult(OperationResultCode.Success);
        }
        #endregion
        #region Programmable Stuff
        /// <summary>
        /// Supplies the choices for the outlet parameter of the three programmable operations
        /// below, which DynamicAvailableValues points to by method name.
        /// </summary>
        private List<String> Names()
        {
            return _device.Names;
        }

        /// <summary>
        /// Turns on the port whose name matches the argument. Unlike the tile commands, this path
        /// does nothing when the license is not active.
        /// </summary>
        [ProgrammableOperation("Port On")]
        public void ShowerTurnOn([DynamicAvailableValues("AraknisExtension", nameof(Names), OperationType.Method)] String outlet)
        {
            onConsole(String.Format("Araknis Extension Port On {0}:{1}", outlet, _license.isLicensed));

            // The call is still logged with the license state before this check, so refused calls
            // remain visible on the console.
            if (!_license.isLicensed) return;

            // Case-insensitive, first match wins, and -1 means no port has that name. Example:
            // ports named "Cam" and "AP" with outlet "ap" give index 1.
            int temp = _device.Ports.FindIndex( x=> String.Equals(x.Name,outlet,StringComparison.OrdinalIgnoreCase));

            if (temp < 0)
                return;

            // The list position plus one is used as the port number, so index 1 becomes port 2.
            // This matches Port.Number only while the list is ordered by port number.
            _device.setPort(temp + 1, eAraknisAction.on, 0);
        }

        /// <summary>
        /// Same lookup and license gate as Port On, sending the off action. No programmable event
        /// is raised on this path.
        /// </summary>
        [ProgrammableOperation("Port Off")]
        public void ShowerTurnOff([DynamicAvailableValues("AraknisExtension", nameof(Names), OperationType.Method)] String outlet)
        {
            onConsole(String.Format("Araknis Extension Port Off {0}:{1}", outlet, _license.isLicensed));

            if (!_license.isLicensed) return;

            int temp = _device.Ports.FindIndex(x => String.Equals(x.Name, outlet, StringComparison.OrdinalIgnoreCase));

            if (temp < 0)
                return;

            _device.setPort(temp + 1, eAraknisAction.off, 0);
        }

        /// <summary>
        /// Same lookup and license gate, sending the cycle action with the current _cycleSeconds.
        /// </summary>
        [ProgrammableOperation("Port Cycle")]
        public void ShowerTurnCycle([DynamicAvailableValues("AraknisExtension", nameof(Names), OperationType.Method)] String outlet)
        {
            onConsole(String.Format("Araknis Extension Port Cycle {0}:{1}", outlet, _license.isLicensed));

            if (!_license.isLicensed) return;

            int temp = _device.Ports.FindIndex(x => String.Equals(x.Name, outlet, StringComparison.OrdinalIgnoreCase));

            if (temp < 0)
                return;

            _device.setPort(temp + 1, eAraknisAction.cycle, _cycleSeconds);
        }

        /// <summary>
        /// Raises the programmable On or Off event for slot 1–48. Any other outlet number, or an
        /// action other than on or off, raises nothing. The ?. means a slot with no subscriber is
        /// silently skipped.
        /// </summary>
        private void TriggerEvent(int outlet, eAraknisAction action)
        {

            onConsole(String.Format("Araknis Extension triggerEvent {0} {1}", outlet, action));
    
            switch (action)
            {
                case eAraknisAction.on:

                    switch (outlet)
                    {
                        case 1: EOutlet1On?.Invoke(); break;
                        case 2: EOutlet2On?.Invoke(); break;
                        case 3: EOutlet3On?.Invoke(); break;
                        case 4: EOutlet4On?.Invoke(); break;
                        case 5: EOutlet5On?.Invoke(); break;
                        case 6: EOutlet6On?.Invoke(); break;
                        case 7: EOutlet7On?.Invoke(); break;
                        case 8: EOutlet8On?.Invoke(); break;
                        case 9: EOutlet9On?.Invoke(); break;
                        case 10: EOutlet10On?.Invoke(); break;
                        case 11: EOutlet11On?.Invoke(); break;
                        case 12: EOutlet12On?.Invoke(); break;
                        case 13: EOutlet13On?.Invoke(); break;
                        case 14: EOutlet14On?.Invoke(); break;
                        case 15: EOutlet15On?.Invoke(); break;
                        case 16: EOutlet16On?.Invoke(); break;
                        case 17: EOutlet17On?.Invoke(); break;
                        case 18: EOutlet18On?.Invoke(); break;
                        case 19: EOutlet19On?.Invoke(); break;
                        case 20: EOutlet20On?.Invoke(); break;
                        case 21: EOutlet21On?.Invoke(); break;
                        case 22: EOutlet22On?.Invoke(); break;
                        case 23: EOutlet23On?.Invoke(); break;
                        case 24: EOutlet24On?.Invoke(); break;
                        case 25: EOutlet25On?.Invoke(); break;
                        case 26: EOutlet26On?.Invoke(); break;
                        case 27: EOutlet27On?.Invoke(); break;
                        case 28: EOutlet28On?.Invoke(); break;
                        case 29: EOutlet29On?.Invoke(); break;
                        case 30: EOutlet30On?.Invoke(); break;
                        case 31: EOutlet31On?.Invoke(); break;
                        case 32: EOutlet32On?.Invoke(); break;
                        case 33: EOutlet33On?.Invoke(); break;
                        case 34: EOutlet34On?.Invoke(); break;
                        case 35: EOutlet35On?.Invoke(); break;
                        case 36: EOutlet36On?.Invoke(); break;
                        case 37: EOutlet37On?.Invoke(); break;
                        case 38: EOutlet38On?.Invoke(); break;
                        case 39: EOutlet39On?.Invoke(); break;
                        case 40: EOutlet40On?.Invoke(); break;
                        case 41: EOutlet41On?.Invoke(); break;
                        case 42: EOutlet42On?.Invoke(); break;
                        case 43: EOutlet43On?.Invoke(); break;
                        case 44: EOutlet44On?.Invoke(); break;
                        case 45: EOutlet45On?.Invoke(); break;
                        case 46: EOutlet46On?.Invoke(); break;
                        case 47: EOutlet47On?.Invoke(); break;
                        case 48: EOutlet48On?.Invoke(); break;
                    }
                    break;
                case eAraknisAction.off:
                    switch (outlet)
                    {
                        case 1: EOutlet1Off?.Invoke(); break;
                        case 2: EOutlet2Off?.Invoke(); break;
                        case 3: EOutlet3Off?.Invoke(); break;
                        case 4: EOutlet4Off?.Invoke(); break;
                        case 5: EOutlet5Off?.Invoke(); break;
                        case 6: EOutlet6Off?.Invoke(); break;
                        case 7: EOutlet7Off?.Invoke(); break;
                        case 8: EOutlet8Off?.Invoke(); break;
                        case 9: EOutlet9Off?.Invoke(); break;
                        case 10: EOutlet10Off?.Invoke(); break;
                        case 11: EOutlet11Off?.Invoke(); break;
                        case 12: EOutlet12Off?.Invoke(); break;
                        case 13: EOutlet13Off?.Invoke(); break;
                        case 14: EOutlet14Off?.Invoke(); break;
                        case 15: EOutlet15Off?.Invoke(); break;
                        case 16: EOutlet16Off?.Invoke(); break;
                        case 17: EOutlet17Off?.Invoke(); break;
                        case 18: EOutlet18Off?.Invoke(); break;
                        case 19: EOutlet19Off?.Invoke(); break;
                        case 20: EOutlet20Off?.Invoke(); break;
                        case 21: EOutlet21Off?.Invoke(); break;
                        case 22: EOutlet22Off?.Invoke(); break;
                        case 23: EOutlet23Off?.Invoke(); break;
                        case 24: EOutlet24Off?.Invoke(); break;
                        case 25: EOutlet25Off?.Invoke(); break;
                        case 26: EOutlet26Off?.Invoke(); break;
                        case 27: EOutlet27Off?.Invoke(); break;
                        case 28: EOutlet28Off?.Invoke(); break;
                        case 29: EOutlet29Off?.Invoke(); break;
                        case 30: EOutlet30Off?.Invoke(); break;
                        case 31: EOutlet31Off?.Invoke(); break;
                        case 32: EOutlet32Off?.Invoke(); break;
                        case 33: EOutlet33Off?.Invoke(); break;
                        case 34: EOutlet34Off?.Invoke(); break;
                        case 35: EOutlet35Off?.Invoke(); break;
                        case 36: EOutlet36Off?.Invoke(); break;
                        case 37: EOutlet37Off?.Invoke(); break;
                        case 38: EOutlet38Off?.Invoke(); break;
                        case 39: EOutlet39Off?.Invoke(); break;
                        case 40: EOutlet40Off?.Invoke(); break;
                        case 41: EOutlet41Off?.Invoke(); break;
                        case 42: EOutlet42Off?.Invoke(); break;
                        case 43: EOutlet43Off?.Invoke(); break;
                        case 44: EOutlet44Off?.Invoke(); break;
                        case 45: EOutlet45Off?.Invoke(); break;
                        case 46: EOutlet46Off?.Invoke(); break;
                        case 47: EOutlet47Off?.Invoke(); break;
                        case 48: EOutlet48Off?.Invoke(); break;
                    }
                    break;
            }
        }
        #region Events
        /// <summary>
        /// One On and one Off event for each slot from 1 to 48. Because events can only be raised
        /// inside their declaring class, TriggerEvent is the only place these fire.
        /// </summary>
        [ProgrammableEvent("Port 1 Turned On")]
        public event Action EOutlet1On;
        [ProgrammableEvent("Port 1 Turned Off")]
        public event Action EOutlet1Off;
        [ProgrammableEvent("Port 2 Turned On")]
        public event Action EOutlet2On;
        [ProgrammableEvent("Port 2 Turned Off")]
        public event Action EOutlet2Off;
        [ProgrammableEvent("Port 3 Turned On")]
        public event Action EOutlet3On;
        [ProgrammableEvent("Port 3 Turned Off")]
        public event Action EOutlet3Off;
        [ProgrammableEvent("Port 4 Turned On")]
        public event Action EOutlet4On;
        [ProgrammableEvent("Port 4 Turned Off")]
        public event Action EOutlet4Off;
        [ProgrammableEvent("Port 5 Turned On")]
        public event Action EOutlet5On;
        [ProgrammableEvent("Port 5 Turned Off")]
        public event Action EOutlet5Off;
        [ProgrammableEvent("Port 6 Turned On")]
        public event Action EOutlet6On;
        [ProgrammableEvent("Port 6 Turned Off")]
        public event Action EOutlet6Off;
        [ProgrammableEvent("Port 7 Turned On")]
        public event Action EOutlet7On;
        [ProgrammableEvent("Port 7 Turned Off")]
        public event Action EOutlet7Off;
        [ProgrammableEvent("Port 8 Turned On")]
        public event Action EOutlet8On;
        [ProgrammableEvent("Port 8 Turned Off")]
        public event Action EOutlet8Off;
        [ProgrammableEvent("Port 9 Turned On")]
        public event Action EOutlet9On;
        [ProgrammableEvent("Port 9 Turned Off")]
        public event Action EOutlet9Off;
        [ProgrammableEvent("Port 10 Turned On")]
        public event Action EOutlet10On;
        [ProgrammableEvent("Port 10 Turned Off")]
        public event Action EOutlet10Off;
        [ProgrammableEvent("Port 11 Turned On")]
        public event Action EOutlet11On;
        [ProgrammableEvent("Port 11 Turned Off")]
        public event Action EOutlet11Off;
        [ProgrammableEvent("Port 12 Turned On")]
        public event Action EOutlet12On;
        [ProgrammableEvent("Port 12 Turned Off")]
        public event Action EOutlet12Off;
        [ProgrammableEvent("Port 13 Turned On")]
        public event Action EOutlet13On;
        [ProgrammableEvent("Port 13 Turned Off")]
        public event Action EOutlet13Off;
        [ProgrammableEvent("Port 14 Turned On")]
        public event Action EOutlet14On;
        [ProgrammableEvent("Port 14 Turned Off")]
        public event Action EOutlet14Off;
        [ProgrammableEvent("Port 15 Turned On")]
        public event Action EOutlet15On;
        [ProgrammableEvent("Port 15 Turned Off")]
        public event Action EOutlet15Off;
        [ProgrammableEvent("Port 16 Turned On")]
        public event Action EOutlet16On;
        [ProgrammableEvent("Port 16 Turned Off")]
        public event Action EOutlet16Off;
        [ProgrammableEvent("Port 17 Turned On")]
        public event Action EOutlet17On;
        [ProgrammableEvent("Port 17 Turned Off")]
        public event Action EOutlet17Off;
        [ProgrammableEvent("Port 18 Turned On")]
        public event Action EOutlet18On;
        [ProgrammableEvent("Port 18 Turned Off")]
        public event Action EOutlet18Off;
        [ProgrammableEvent("Port 19 Turned On")]
        public event Action EOutlet19On;
        [ProgrammableEvent("Port 19 Turned Off")]
        public event Action EOutlet19Off;
        [ProgrammableEvent("Port 20 Turned On")]
        public event Action EOutlet20On;
        [ProgrammableEvent("Port 20 Turned Off")]
        public event Action EOutlet20Off;
        [ProgrammableEvent("Port 21 Turned On")]
        public event Action EOutlet21On;
        [ProgrammableEvent("Port 21 Turned Off")]
        public event Action EOutlet21Off;
        [ProgrammableEvent("Port 22 Turned On")]
        public event Action EOutlet22On;
        [ProgrammableEvent("Port 22 Turned Off")]
        public event Action EOutlet22Off;
        [ProgrammableEvent("Port 23 Turned On")]
        public event Action EOutlet23On;
        [ProgrammableEvent("Port 23 Turned Off")]
        public event Action EOutlet23Off;
        [ProgrammableEvent("Port 24 Turned On")]
        public event Action EOutlet24On;
        [ProgrammableEvent("Port 24 Turned Off")]
        public event Action EOutlet24Off;
        [ProgrammableEvent("Port 25 Turned On")]
        public event Action EOutlet25On;
        [ProgrammableEvent("Port 25 Turned Off")]
        public event Action EOutlet25Off;
        [ProgrammableEvent("Port 26 Turned On")]
        public event Action EOutlet26On;
        [ProgrammableEvent("Port 26 Turned Off")]
        public event Action EOutlet26Off;
        [ProgrammableEvent("Port 27 Turned On")]
        public event Action EOutlet27On;
        [ProgrammableEvent("Port 27 Turned Off")]
        public event Action EOutlet27Off;
        [ProgrammableEvent("Port 28 Turned On")]
        public event Action EOutlet28On;
        [ProgrammableEvent("Port 28 Turned Off")]
        public event Action EOutlet28Off;
        [ProgrammableEvent("Port 29 Turned On")]
        public event Action EOutlet29On;
        [ProgrammableEvent("Port 29 Turned Off")]
        public event Action EOutlet29Off;
        [ProgrammableEvent("Port 30 Turned On")]
        public event Action EOutlet30On;
        [ProgrammableEvent("Port 30 Turned Off")]
        public event Action EOutlet30Off;
        [ProgrammableEvent("Port 31 Turned On")]
        public event Action EOutlet31On;
        [ProgrammableEvent("Port 31 Turned Off")]
        public event Action EOutlet31Off;
        [ProgrammableEvent("Port 32 Turned On")]
        public event Action EOutlet32On;
        [ProgrammableEvent("Port 32 Turned Off")]
        public event Action EOutlet32Off;
        [ProgrammableEvent("Port 33 Turned On")]
        public event Action EOutlet33On;
        [ProgrammableEvent("Port 33 Turned Off")]
        public event Action EOutlet33Off;
        [ProgrammableEvent("Port 34 Turned On")]
        public event Action EOutlet34On;
        [ProgrammableEvent("Port 34 Turned Off")]
        public event Action EOutlet34Off;
        [ProgrammableEvent("Port 35 Turned On")]
        public event Action EOutlet35On;
        [ProgrammableEvent("Port 35 Turned Off")]
        public event Action EOutlet35Off;
        [ProgrammableEvent("Port 36 Turned On")]
        public event Action EOutlet36On;
        [ProgrammableEvent("Port 36 Turned Off")]
        public event Action EOutlet36Off;
        [ProgrammableEvent("Port 37 Turned On")]
        public event Action EOutlet37On;
        [ProgrammableEvent("Port 37 Turned Off")]
        public event Action EOutlet37Off;
        [ProgrammableEvent("Port 38 Turned On")]
        public event Action EOutlet38On;
        [ProgrammableEvent("Port 38 Turned Off")]
        public event Action EOutlet38Off;
        [ProgrammableEvent("Port 39 Turned On")]
        public event Action EOutlet39On;
        [ProgrammableEvent("Port 39 Turned Off")]
        public event Action EOutlet39Off;
        [ProgrammableEvent("Port 40 Turned On")]
        public event Action EOutlet40On;
        [ProgrammableEvent("Port 40 Turned Off")]
        public event Action EOutlet40Off;
        [ProgrammableEvent("Port 41 Turned On")]
        public event Action EOutlet41On;
        [ProgrammableEvent("Port 41 Turned Off")]
        public event Action EOutlet41Off;
        [ProgrammableEvent("Port 42 Turned On")]
        public event Action EOutlet42On;
        [ProgrammableEvent("Port 42 Turned Off")]
        public event Action EOutlet42Off;
        [ProgrammableEvent("Port 43 Turned On")]
        public event Action EOutlet43On;
        [ProgrammableEvent("Port 43 Turned Off")]
        public event Action EOutlet43Off;
        [ProgrammableEvent("Port 44 Turned On")]
        public event Action EOutlet44On;
        [ProgrammableEvent("Port 44 Turned Off")]
        public event Action EOutlet44Off;
        [ProgrammableEvent("Port 45 Turned On")]
        public event Action EOutlet45On;
        [ProgrammableEvent("Port 45 Turned Off")]
        public event Action EOutlet45Off;
        [ProgrammableEvent("Port 46 Turned On")]
        public event Action EOutlet46On;
        [ProgrammableEvent("Port 46 Turned Off")]
        public event Action EOutlet46Off;
        [ProgrammableEvent("Port 47 Turned On")]
        public event Action EOutlet47On;
        [ProgrammableEvent("Port 47 Turned Off")]
        public event Action EOutlet47Off;
        [ProgrammableEvent("Port 48 Turned On")]
        public event Action EOutlet48On;
        [ProgrammableEvent("Port 48 Turned Off")]
        public event Action EOutlet48Off;

        #endregion
        #endregion
        /// <summary>
        /// Converts a 1-based slot number into the port at list index port - 1.
        /// </summary>
        private void handlePortUpdate(int port) { handlePortUpdate(_device.Ports[port - 1]); }
        /// <summary>
        /// Makes the given port the selected one and fills the detail fields. It also handles the
        /// device's onPortChanged callback, so a device report moves the selection to the reported
        /// port.
        /// </summary>
        private void handlePortUpdate(Port port)
        {
            // _currentPort comes from Port.Number, not from the slot index, which matters for the
            // comparison in onUpdate.
            _currentPort = port.Number;
            onConsole(String.Format("Araknis Extension handlePortUpdate {0}", port.Number));


            ((PropertyValue<string>)_properties["OutletName"]).Value = port.Name;
            ((PropertyValue<string>)_properties["OutletState"]).Value = "Enabled " + (port.Powered ? "ON" : "OFF");

            // handleStateChanged commits on its own when not cycling. The Commit below also pushes
            // the name and state text, including during a cycle when handleStateChanged returns
            // early.
            handleStateChanged(port);

            Commit();

        }

        #region Serialize
        /// <summary>
        /// Raw settings copied from onStrings. They are read only in handleSpinUp, so edits after
        /// Connect wait for the next spin-up.
        /// </summary>
        private string _filterOutlets { get; set; }
        private string _ipAddress { get; set; }
        private string _ipUsername { get; set; }
        private string _ipPassword { get; set; }




        /// <summary>
        /// Every string setting goes to the base handler first. Only the four keys below are also
        /// kept here; other keys are left to the base.
        /// </summary>
        protected override void onStrings(string key, string value)
        {
            base.onStrings(key, value);

            switch (key)
            {
                case "filterOutlets": _filterOutlets = value; break;
                case "ipAddress": _ipAddress = value; break;
                case "ipUsername": _ipUsername = value; break;
                case "ipPassword": _ipPassword = value; break;

            }
        }
        /// <summary>
        /// Seconds passed to setPort for a cycle. It stays 0 until onUShorts delivers
        /// "cycleSeconds".
        /// </summary>
        private ushort _cycleSeconds { get; set; }
        /// <summary>
        /// Like onStrings, every value reaches the base handler first. Only "cycleSeconds" is kept
        /// here.
        /// </summary>
        protected override void onUShorts(string key, ushort value)
        {
            base.onUShorts(key, value);

            switch (key)
            {
                case "cycleSeconds": _cycleSeconds = value; break;
            }
        }
        #endregion

        #region Connect/Disconnect/Dispose

        /// <summary>
        /// Marks the extension connected and links the license, then runs the device spin-up on a
        /// new thread so that Connect returns without waiting for the switch.
        /// </summary>
        public override void Connect()
        {
            onConsole("Connect");

            try
            {
                // Set before the license link and the spin-up. A later failure inside handleSpinUp
                // runs on the other thread and does not undo it.
                Connected = true;

                _license.Link(_licenseKey);

                // The thread starts at the end of the try block; an exception from the license
                // link skips it and is only logged.
                Thread tSpinUp = new Thread(new ThreadStart(handleSpinUp));
                tSpinUp.Start();
            }
            catch (Exception e)
            {
                onException("Connect", e);
            }
        }

        /// <summary>
        /// Stops the device before the base class disconnects.
        /// </summary>
        public override void Disconnect()
        {
            onConsole("Disconnect");

            _device?.Disconnect();

            base.Disconnect();
        }

        /// <summary>
        /// Same order as Disconnect: the device first, then the base.
        /// </summary>
        public override void Dispose()
        {
            onConsole("Dispose");

            _device?.Disconnect();

            base.Dispose();
        }

        #endregion
        #region Device Specific
        /// <summary>
        /// Builds and links a new device object. The callbacks are wired before Link so that
        /// anything the device raises while linking, such as a login or address error, already
        /// reaches this extension.
        /// </summary>
        private void handleSpinUp()
        {
            onConsole("SPINNING UP");

            // Called directly here, and also wired below to the device's own onBegin.
            onBegin();

            // The previous device is told to disconnect before the field is replaced, so repeated
            // Connect calls do not keep two devices running through this extension.
            _device?.Disconnect();

            _device = new AraknisDevice();

            // Device callbacks map onto base handlers (begin, end, update, console, exception) and
            // onto the handlers in this class (port change, invalid login, invalid address, cycle
            // on/off).
            _device.onBegin += new Action(onBegin);
            _device.onEnd += new Action(onEnd);
            _device.onUpdateUI += new Action(onUpdate);
            _device.onConsole += new Action<string>(onConsole);
            _device.onException += new Action<string, Exception>(onException);
            _device.onPortChanged += new Action<Port>(handlePortUpdate);
            _device.onInvalidLogin += new Action(handleInvalidLogin);
            _device.onInvalidIPAddress += new Action(handleInvalidIPAddress);
            _device.onCycleOn += new Action<Port>(handleCycleOn);
            _device.onCycleOff += new Action<Port>(handleCycleOff);

            // Filter must be set before Link. Both read the setting fields as they stand at this
            // moment.
            _device.Filter = _filterOutlets;
            _device.Link(_ipAddress, _ipUsername, _ipPassword);

        }

        /// <summary>
        /// Shows the invalid-login message with the red icon through the base error display.
        /// </summary>
        private void handleInvalidLogin()
        {
            onError("^InvalidLogin", "icRemoteButtonRed", true);
        }
        /// <summary>
        /// Same display as an invalid login, with the invalid-device message.
        /// </summary>
        private void handleInvalidIPAddress()
        {
            onError("^InvalidDevice", "icRemoteButtonRed", true);
        }

        /// <summary>
        /// Reverses the flags onUpdate turns on: all 48 V flags plus refv and mv are set false. The
        /// message argument is not used here.
        /// </summary>
        protected override void onClear(string message)
        {
            for (int x = 1; x <= 48; x++)
                ((PropertyValue<bool>)_properties[String.Format("V{0:00}", x)]).Value = false;

            ((PropertyValue<bool>)_properties["refv"]).Value = false;
            ((PropertyValue<bool>)_properties["mv"]).Value = false;
        }
        /// <summary>
        /// Rebuilds the tile from the device's port list. It is skipped entirely while _hasError or
        /// _initializing is set, leaving the previous or cleared values in place.
        /// </summary>
        protected override void onUpdate()
        {
            try
            {
                onConsole(String.Format("onUpdate {0}:{1}", _initializing, _hasError));

                if (_hasError || _initializing) return;

                ((PropertyValue<string>)_properties["mainIcon"]).Value = "icPower";
                ((PropertyValue<string>)_properties["mainStatus"]).Value = _device.Model;

                // The nth port in the list fills slot n; port numbers are not consulted. A device
                // with ports listed 3 and 5 would fill slots 1 and 2.
                int channel = 1;

                // Each slot receives the port's name, its Display flag as V, and a green icon when
                // Powered or a red one when not.
                foreach (Port port in _device.Ports)
                {
                    ((PropertyValue<string>)_properties[String.Format("Label{0:00}Name", channel)]).Value = port.Name;
                    ((PropertyValue<bool>)_properties[String.Format("V{0:00}", channel)]).Value = port.Display;
                    ((PropertyValue<string>)_properties[String.Format("Icon{0:00}", channel)]).Value = port.Powered ? "icRemoteButtonGreen" : "icRemoteButtonRed";

                    if (port.Changed)
                    {
                        // because we don't necessarily have a way of telling if we got a get_requests and port was also changed, just trigger a state changed event
                        // there should never be a case where the port is changed and the states changed
                        TriggerEvent(channel, port.Powered ? eAraknisAction.on : eAraknisAction.off);  
                        TriggerEvent(channel, port.Powered ? eAraknisAction.off : eAraknisAction.on);
                        // This compares the list position with _currentPort, which holds
                        // Port.Number. The detail fields refresh only when those two agree for the
                        // selected port.
                        if (channel == _currentPort)
                            handlePortUpdate(port);
                    }

                    // No bound is checked here. A 49th port would ask for "Label49Name", which is
                    // never created, and the catch below would log the failure.
                    channel++;
                }

                ((PropertyValue<bool>)_properties["refv"]).Value = true;
                ((PropertyValue<bool>)_properties["mv"]).Value = true;

                // refv, mv and all slot values are pushed in one Commit, after the loop finishes.
                Commit();
            }
            catch (Exception e)
            {
                onException("onUpdate", e);

            }
        }

        /// <summary>
        /// Called by the device when a cycle begins. Setting _cycling first makes the
        /// handleStateChanged call return at once, so the action flags keep their pre-cycle values
        /// for the rest of the cycle.
        /// </summary>
        private void handleCycleOn(Port outlet)
        {
            onConsole(String.Format("handleCycleOn {0}",outlet.Number));


            _cycling = true;

            handleStateChanged(outlet);

            Commit();
        }

        /// <summary>
        /// Called by the device when a cycle ends. _cycling is cleared before handleStateChanged so
        /// the flags are recomputed from the port's current Powered value.
        /// </summary>
        private void handleCycleOff(Port outlet)
        {
            onConsole(String.Format("handleCycleOff {0}", outlet.Number));

            _cycling = false;

            handleStateChanged(outlet);

            Commit();
        }

        /// <summary>
        /// Derives the action flags from one port. Example: Powered = true gives eon false, eoff
        /// true, ecycle true and ereset true; Powered = false gives eon true, eoff false, ecycle
        /// true and ereset false. ecycle is true in every case.
        /// </summary>
        private void handleStateChanged(Port port)
        {
            onConsole(String.Format("handleStateChanged {0}",port));
            // During a cycle nothing is written or committed here; the callers commit on their
            // own.
            if (_cycling) return;

            ((PropertyValue<bool>)_properties["eon"]).Value = port.Powered ? false : true;
            ((PropertyValue<bool>)_properties["eoff"]).Value = port.Powered ? true : false;
            ((PropertyValue<bool>)_properties["ecycle"]).Value = true;
            ((PropertyValue<bool>)_properties["ereset"]).Value = port.Powered;


            Commit();
        }
        #endregion


    }
}
