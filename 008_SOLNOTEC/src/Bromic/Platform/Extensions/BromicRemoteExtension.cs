/*
 * Exposes a Bromic heater remote as a gateway extension device whose seven configurable buttons
 * each send a serial code to the heater. Configuration arrives through onStrings and onUShorts,
 * which fill the name and channel fields. Connect then turns those fields into seven button
 * entries and computes a code for each named button. Presses come in by command name (DoCommand)
 * or by button name (TurnOn), and both end in sendData. sendData sends the code, saves the button
 * as the last pressed and refreshes the UI properties through onUpdate. Sending and updating rely
 * on Connect having run, and sending also on the license flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SOLNOTEC.Gateway;
using SOLNOTEC.Device.Bromic;
using SOLNOTEC.Support;

using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.RAD.DeviceTypes.Gateway;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronIO;

namespace SOLNOTEC.Bromic.Platform.Extensions
{
    /// <summary>
    /// Uses state inherited from SOLNOTECGatewayExtension: the _isLicensed, _isInitialized and
    /// _hasError flags, the _properties table and the onSend, onConsole and onException hooks.
    /// </summary>
    public class BromicRemoteExtension : SOLNOTECGatewayExtension
    {
        /// <summary>
        /// Routes the platform's debug and license changes to the inherited onDebug and onLicense
        /// handlers; the entries list starts empty and only Connect fills it.
        /// </summary>
        public BromicRemoteExtension(string id, IPlatform platform) {
            ID = id;
            Name = id;
            Desc = "Bromic Heater Remote";
            Manuf = "Bromic";
            Model = "Bromic Heater Remote";
            DeviceType = DeviceTypes.Gateway.ToString();
            _platform = platform;
            _platform.onPlatformDebug += onDebug;
            _platform.onPlatformLicense += onLicense;
            _entries = new List<entry>();
            establishAttributes();
            establishProperties();
        }

        #region attributes
        private const string cZone = "Name of Remote to display on the UI";
        private const string cRemote = "Remote Number (1-?)";
        private const string cFunction = "Function of button press, leave blank if button is not needed";
        private const string cChannel = "Channel number associated with button";
        /// <summary>
        /// Registers the remote name and number, then a name/channel pair per button; the defaults
        /// map buttons 1–5 to channels 1–5 and buttons 6 and 7 to channels 7 and 8, and an empty
        /// button name later hides that button.
        /// </summary>
        private void establishAttributes() {
            establishAttributesScreen(false, true);

            AddUserAttribute(UserAttributeType.Main, "remoteName", "Remote Name", cZone, true, UserAttributeRequiredForConnectionType.Required, UserAttributeDataType.String, "Remote");
            AddUserAttribute(UserAttributeType.Main, "remoteNumber", "Remote ID", cRemote, true, UserAttributeRequiredForConnectionType.Required, UserAttributeDataType.Number, "1");

            AddUserAttribute(UserAttributeType.Main, "button1Name", "Button 1 Function", cFunction, true, UserAttributeRequiredForConnectionType.Required, UserAttributeDataType.String, "100%");
            AddUserAttribute(UserAttributeType.Main, "button1Channel", "Button 1 Channel", cChannel, true, UserAttributeRequiredForConnectionType.Required, UserAttributeDataType.Number, "1");

            AddUserAttribute(UserAttributeType.Main, "button2Name", "Button 2 Function", cFunction, true, UserAttributeRequiredForConnectionType.Required, UserAttributeDataType.String, "75%");
            AddUserAttribute(UserAttributeType.Main, "button2Channel", "Button 2 Channel", cChannel, true, UserAttributeRequiredForConnectionType.Required, UserAttributeDataType.Number, "2");

            AddUserAttribute(UserAttributeType.Main, "button3Name", "Button 3 Function", cFunction, true, UserAttributeRequiredForConnectionType.Required, UserAttributeDataType.String, "50%");
            AddUserAttribute(UserAttributeType.Main, "button3Channel", "Button 3 Channel", cChannel, true, UserAttributeRequiredForConnectionType.Required, UserAttributeDataType.Number, "3");

            AddUserAttribute(UserAttributeType.Main, "button4Name", "Button 4 Function", cFunction, true, UserAttributeRequiredForConnectionType.Required, UserAttributeDataType.String, "25%");
            AddUserAttribute(UserAttributeType.Main, "button4Channel", "Button 4 Channel", cChannel, true, UserAttributeRequiredForConnectionType.Required, UserAttributeDataType.Number, "4");

            AddUserAttribute(UserAttributeType.Main, "button5Name", "Button 5 Function", cFunction, true, UserAttributeRequiredForConnectionType.Required, UserAttributeDataType.String, "DIM UP");
            AddUserAttribute(UserAttributeType.Main, "button5Channel", "Button 5 Channel", cChannel, true, UserAttributeRequiredForConnectionType.Required, UserAttributeDataType.Number, "5");

            AddUserAttribute(UserAttributeType.Main, "button6Name", "Button 6 Function", cFunction, true, UserAttributeRequiredForConnectionType.Required, UserAttributeDataType.String, "DIM DOWN");
            AddUserAttribute(UserAttributeType.Main, "button6Channel", "Button 6 Channel", cChannel, true, UserAttributeRequiredForConnectionType.Required, UserAttributeDataType.Number, "7");

            AddUserAttribute(UserAttributeType.Main, "button7Name", "Button 7 Function", cFunction, true, UserAttributeRequiredForConnectionType.Required, UserAttributeDataType.String, "OFF");
            AddUserAttribute(UserAttributeType.Main, "button7Channel", "Button 7 Channel", cChannel, true, UserAttributeRequiredForConnectionType.Required, UserAttributeDataType.Number, "8");
        }

        private void establishProperties() {
            establishPropertiesMain();
            // Loop values 1..7 give keys L01..L07 for button labels and V01..V07 for button
            // visibility; the :00 format pads to two digits, so onUpdate and onClear must build
            // keys the same way to find these properties.
            for(int i = 1; i < 8; i++) {
                _properties[$"L{i:00}"] = CreateProperty<string>(new PropertyDefinition($"L{i:00}", "", DevicePropertyType.Text));
                _properties[$"V{i:00}"] = CreateProperty<bool>(new PropertyDefinition($"V{i:00}", "", DevicePropertyType.DataBool));
            }
        }
        #endregion

        #region Handle Commands
        /// <summary>
        /// Commands button01..button07 map to entry indexes 0..6, and unknown commands do nothing;
        /// Success is returned even when sendData threw, because the exception is only reported, so
        /// only an unlicensed extension yields Error.
        /// </summary>
        protected override IOperationResult DoCommand(string command, string[] parameters) {
            onConsole("DoCommand C:" + command + " P:" + (parameters.Length > 0 ? parameters[0] : ""));
            if(!_isLicensed) return new OperationResult(OperationResultCode.Error, "License Expired");
            try {
                switch(command) {
                    case "button01": sendData(0); break;
                    case "button02": sendData(1); break;
                    case "button03": sendData(2); break;
                    case "button04": sendData(3); break;
                    case "button05": sendData(4); break;
                    case "button06": sendData(5); break;
                    case "button07": sendData(6); break;
                }
            } catch(Exception e) { onException("DoCommand", e); }
            return new OperationResult(OperationResultCode.Success);
        }

        /// <summary>
        /// Supplies the Press Button operation's choices: names of visible entries only, in button
        /// order.
        /// </summary>
        List<string> Names() { return _entries.Where(y => y.Visible).Select(x => x.Name).ToList(); }

        [ProgrammableOperation("Press Button")]
        public void TurnOn([DynamicAvailableValues("BromicRemoteExtension", "Names", OperationType.Array )] string outlet) {
            // Matching ignores case and takes the first entry with that name, so two buttons
            // sharing a name resolve to the lower one; the index counts hidden entries too, so it
            // equals the button position, and an unknown name does nothing.
            int i = _entries.FindIndex(x => string.Equals(x.Name, outlet, StringComparison.OrdinalIgnoreCase));
            if(i < 0) return;
            sendData(i);
        }

        /// <summary>
        /// button is a 0-based index into _entries; the license check is repeated here because
        /// Connect calls this method directly, not through DoCommand.
        /// </summary>
        private void sendData(int button) {
            onConsole($"sendData {button}:{_isLicensed}");
            if(!_isLicensed) return;
            // A hidden button (no name) has no code to send.
            if(_entries[button].Serial == null) return;
            // Stored in memory for onUpdate's status and saved under lastButton so the next
            // Connect can resend it.
            _lastPressed = button;
            SaveSetting("lastButton", _lastPressed);
            onSend(Copy.BytesToString(_entries[button].Serial));
            onUpdate();
        }

        #endregion

        #region Handle User Attributes
        private string _remoteName { get; set; }
        private string _button1Name { get; set; }
        private string _button2Name { get; set; }
        private string _button3Name { get; set; }
        private string _button4Name { get; set; }
        private string _button5Name { get; set; }
        private string _button6Name { get; set; }
        private string _button7Name { get; set; }

        /// <summary>
        /// Keys match the attribute ids registered in establishAttributes; the names only reach the
        /// buttons on the next Connect, which builds the entries from these fields.
        /// </summary>
        protected override void onStrings(string key, string value) {
            base.onStrings(key, value);
            switch(key) {
                case "remoteName": _remoteName = value; break;
                case "button1Name": _button1Name = value; break;
                case "button2Name": _button2Name = value; break;
                case "button3Name": _button3Name = value; break;
                case "button4Name": _button4Name = value; break;
                case "button5Name": _button5Name = value; break;
                case "button6Name": _button6Name = value; break;
                case "button7Name": _button7Name = value; break;
            }
        }

        private ushort _remoteNumber { get; set; }
        private ushort _button1channel { get; set; }
        private ushort _button2channel { get; set; }
        private ushort _button3channel { get; set; }
        private ushort _button4channel { get; set; }
        private ushort _button5channel { get; set; }
        private ushort _button6channel { get; set; }
        private ushort _button7channel { get; set; }
        /// <summary>
        /// The remote number is shared by every button's code, while each channel belongs to one
        /// button; like the names, they take effect only on the next Connect.
        /// </summary>
        protected override void onUShorts(string key, ushort value) {
            base.onUShorts(key, value);
            switch(key) {
                case "remoteNumber": _remoteNumber = value; break;
 
                case "button1Channel": _button1channel = value; break;
                case "button2Channel": _button2channel = value; break;
                case "button3Channel": _button3channel = value; break;
                case "button4Channel": _button4channel = value; break;
                case "button5Channel": _button5channel = value; break;
                case "button6Channel": _button6channel = value; break;
                case "button7Channel": _button7channel = value; break;
            }
        }

        #endregion

        /// <summary>
        /// One button: Index is 1-based, Visible is true when the name is non-empty, and Serial
        /// stays null for hidden buttons, otherwise holding the code that sendData sends.
        /// </summary>
        private class entry
        {
            public int Index { get; set; }
            public string Name { get; set; }
            public ushort Channel { get; set; }
            public bool Visible { get; set; }
            public byte[] Serial { get; set; }
        }

        List<entry> _entries { get; set; } 

        #region Extension Connect/Disconnect

        /// <summary>
        /// The seven entries are built anew from the attributes on each call.
        /// </summary>
        public override void Connect() {
            onConsole("Extension Connect");
            try {
                Connected = true;
                // Clearing first keeps exactly seven entries, so index i always means button i+1
                // even after repeated connects.
                _entries.Clear();

                _entries.Add(new entry {Index = 1, Name = _button1Name, Channel = _button1channel, Visible = !string.IsNullOrEmpty(_button1Name) });
                _entries.Add(new entry {Index = 2, Name = _button2Name, Channel = _button2channel, Visible = !string.IsNullOrEmpty(_button2Name) });
                _entries.Add(new entry {Index = 3, Name = _button3Name, Channel = _button3channel, Visible = !string.IsNullOrEmpty(_button3Name) });
                _entries.Add(new entry {Index = 4, Name = _button4Name, Channel = _button4channel, Visible = !string.IsNullOrEmpty(_button4Name) });
                _entries.Add(new entry {Index = 5, Name = _button5Name, Channel = _button5channel, Visible = !string.IsNullOrEmpty(_button5Name) });
                _entries.Add(new entry {Index = 6, Name = _button6Name, Channel = _button6channel, Visible = !string.IsNullOrEmpty(_button6Name) });
                _entries.Add(new entry {Index = 7, Name = _button7Name, Channel = _button7channel, Visible = !string.IsNullOrEmpty(_button7Name) });
                // establish serials
                foreach(var entry in _entries.Where(e => e.Visible)) {
                    // Each visible button's code is built from the shared remote number and that
                    // button's own channel.
                    entry.Serial = SOLNOTECBromic.send(84, _remoteNumber, entry.Channel);
                    onConsole(Dump.Hex("Serial:", entry.Serial) ?? "");
                }

                // _isInitialized must be set before sendData and onUpdate, because onUpdate
                // returns early without it; the saved button defaults to index 6 (button 7), and
                // if that button is now hidden, sendData skips it while the onUpdate below still
                // refreshes the UI.
                _isInitialized = true;
                _lastPressed = getSetting<int>("lastButton", 6);
                sendData(_lastPressed);
                onUpdate();
            } catch(Exception e) { onException("Extension Connect", e); }
        }

        public override void Disconnect() {
            onConsole("Extension Disconnect");
            // Reports this extension through onDisconnect before the base class disconnect runs.
            onDisconnect(this);
            base.Disconnect();
        }

        public override void Dispose() {
            onConsole("Extension Dispose");
            base.Dispose();
        }

        #endregion

        protected override void onClear(string message) {
            onConsole("Extension onClear " + message);
            // Hides all seven buttons through their V properties; labels, title and main status
            // keep their values.
            for(int i = 1; i < 8; i++) ((PropertyValue<bool>)_properties[$"V{i:00}"]).Value = false;
        }

        /// <summary>
        /// 0-based index into _entries of the last button sent; onUpdate shows its name as the main
        /// status.
        /// </summary>
        int _lastPressed { get; set; }
        protected override void onUpdate() {
            try {
                onConsole($"Extension onUpdate {_isInitialized}:{_hasError}:{_remoteName}");
                // Nothing is published after an error or before Connect, when the entries list
                // would still be empty.
                if(_hasError || !_isInitialized) return;
                ((PropertyValue<string>)_properties["mainIcon"]).Value = "icHeatingRegular";
                ((PropertyValue<string>)_properties["mainStatus"]).Value = _entries[_lastPressed].Name;
                ((PropertyValue<string>)_properties["mainTitle"]).Value = _remoteName;
                // Property pair L0i/V0i reflects entry i-1, so L01 and V01 describe button 1.
                for(int i = 1; i < 8; i++) {
                    ((PropertyValue<string>)_properties[$"L{i:00}"]).Value = _entries[i-1].Name;
                    ((PropertyValue<bool>)_properties[$"V{i:00}"]).Value = _entries[i-1].Visible;
                }
                // Pushes the property values set above out to the UI.
                Commit();
            } catch(Exception e) { onException("Extension onUpdate", e); }
        }
    }
}
