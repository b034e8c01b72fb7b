/*
 * Exposes an FX Luxor lighting controller as an extension tile and as a set of programmable
 * operations. The constructor registers the user attributes and tile properties. Connect links the
 * license, resolves the PIN and starts a background thread that hooks the FXLuxor device's events
 * and links it to the configured IP address. When the device signals the end of loading, onEnd
 * rebuilds the group and theme lists for the tile, and onUpdate pushes the selected group's level
 * and name and the selected theme's name. Tile commands, tile property changes and programmed
 * operations all reach the index-based group and theme methods. Those methods return without
 * acting when the license is not valid.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using System.Threading;
using SOLNOTEC.Devices;
using static SOLNOTEC.Devices.FXLuxor;
using ExtensionDevice = Crestron.RAD.DeviceTypes.ExtensionDevice;

namespace SOLNOTEC.Extensions
{
    /// <summary>
    /// Members such as _license, _properties, _enabledPin, onConsole and Commit are not declared in
    /// this class, which is not partial, so they come from SOLNOTECExtensionCloud. The base
    /// constructor receives the short name, identifier and trial flag defined below.
    /// </summary>
    public class FXLuxorExtension : SOLNOTECExtensionCloud
    {
        #region Constants

        /// <summary>
        /// Device Name
        /// </summary>
        const string en = "FXL";

        /// <summary>
        /// Manufacter
        /// </summary>
        const string ei = "fxl";

        /// <summary>
        /// Does Extension use trials
        /// </summary>
        const bool et = false;

        /// <summary>
        /// IP Address User Attribute Description
        /// </summary>
        const string cIP = "Local IP Address of the FX Luminaire control box.";

        #endregion

        #region Property Defs

        /// <summary>
        /// Object type with Nameg and Indexg fields, and the tile list built from it; onEnd fills
        /// the list with one entry per device group.
        /// </summary>
        ExtensionDevice.ClassDefinition _group { get; set; }
        ExtensionDevice.ObjectList _groups { get; set; }

        /// <summary>
        /// Theme counterpart of the group definition and list, with Namet and Indext fields, also
        /// filled in onEnd.
        /// </summary>
        ExtensionDevice.ClassDefinition _theme { get; set; }
        ExtensionDevice.ObjectList _themes { get; set; }

        #endregion

        #region Members

        /// <summary>
        /// Created with the extension but not linked to hardware until spinUp runs after Connect.
        /// </summary>
        FXLuxor _device { get; set; } = new FXLuxor();

        /// <summary>
        /// -1 means no group is selected yet, and onUpdate skips the group properties while it
        /// holds that value. groupLeft, groupRight, groupOn, groupOff, slider and toggle all index
        /// Groups with it, so they expect a group chosen first.
        /// </summary>
        int _currentGroup { get; set; } = -1;

        /// <summary>
        /// -1 means no theme is selected; themeLeft, themeRight, themeOn and themeOff index Themes
        /// with it.
        /// </summary>
        int _currentTheme { get; set; } = -1;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        public FXLuxorExtension()
             : base(ei, en, et)
        {
            // Failures during setup are logged through onException rather than thrown, so the
            // instance is still created.
            try
            {
                onConsole($"Constructor");
                establishAttributes();
                establishProperties();
            }
            catch (Exception e)
            {
                onException("Constructor", e);
            }
        }

        #endregion

        #region Attributes

        /// <summary>
        /// Establishes the initial values of the user attributes needed for each device.
        /// </summary>
        private void establishAttributes()
        {
            establishAttributesLicense("https://vendor.example/product/fx-luminaire-luxor/");
            establishAttributesScreen(false, true);
            establishAttributesPinCode("");
            // The IP attribute defaults to the fill-in parameter "ip", or empty when that
            // parameter is absent; the value the client sets arrives later through onStrings under
            // the key "ipAddress".
            AddUserAttribute(UserAttributeType.TCPIP, "ipAddress", "IP Address", cIP, true, UserAttributeRequiredForConnectionType.ClientCanSet, UserAttributeDataType.String, _fillIns.getParameter("ip", ""));

            _onClick = false;
            _onlyTile = false;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Establishes the initial values of the properties needed for the extension tile and SIMPL Windows project.
        /// </summary>
        private void establishProperties()
        {
            establishPropertiesMain();
            establishPropertiesPincode();

            // Group and theme objects carry both a name for display and an index, the same index
            // the device dictionaries are keyed by.
            _group = CreateClassDefinition("group");
            _group.AddProperty(new ExtensionDevice.PropertyDefinition("Nameg", "", DevicePropertyType.String));
            _group.AddProperty(new ExtensionDevice.PropertyDefinition("Indexg", "", DevicePropertyType.Int));
            _groups = CreateList(new ExtensionDevice.PropertyDefinition("groups", "", DevicePropertyType.Object, _group));

            _theme = CreateClassDefinition("theme");
            _theme.AddProperty(new ExtensionDevice.PropertyDefinition("Namet", "", DevicePropertyType.String));
            _theme.AddProperty(new ExtensionDevice.PropertyDefinition("Indext", "", DevicePropertyType.Int));
            _themes = CreateList(new ExtensionDevice.PropertyDefinition("themes", "", DevicePropertyType.Object, _theme));

            _properties["group"] = CreateProperty<string>(new ExtensionDevice.PropertyDefinition("group", "", DevicePropertyType.String));
            _properties["secondary"] = CreateProperty<string>(new ExtensionDevice.PropertyDefinition("secondary", "", DevicePropertyType.String));
            _properties["toggle"] = CreateProperty<bool>(new ExtensionDevice.PropertyDefinition("toggle", "", DevicePropertyType.Boolean));
            // The slider runs 0 to 100 in steps of 1, the same range as a group intensity
            // percentage.
            _properties["slider"] = CreateProperty<int>(new ExtensionDevice.PropertyDefinition("slider", "", DevicePropertyType.Int, 0, 100, 1));
            _properties["theme"] = CreateProperty<string>(new ExtensionDevice.PropertyDefinition("theme", "", DevicePropertyType.String));
        }

        #endregion

        #region Commands

        /// <summary>
        /// Calls the appropriate method when the extension tile's Do() method gets a value for it to process.
        /// </summary>
        /// <param name="command"></param> Which command is being processed.
        /// <param name="parameters"></param> Any parameters passed in with the command.
        /// <returns></returns>
        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            // Only the first parameter is logged, and an empty string is logged when there are
            // none.
            onConsole($"DoCommand C:{command} P:{(parameters.Length > 0 ? parameters[0] : "")}");

            // The license is checked before the PIN, so an unlicensed tile reports "License
            // Expired" even with a wrong PIN.
            if (!_license.isLicensed)
            {
                return new ExtensionDevice.OperationResult(OperationResultCode.Failed, "License Expired");
            }

            try
            {
                // With a PIN enabled, every command first passes through processUiInputsPinCode,
                // and a false result rejects it before the switch runs.
                if (_enabledPin && !processUiInputsPinCode(command, parameters))
                {
                    return new ExtensionDevice.OperationResult(OperationResultCode.Failed, "Invalid Pin Code");
                }

                switch (command)
                {
                    case "alloff":
                        AllOff();

                        break;
                    case "allon":
                        AllOn();

                        break;
                    case "sync":
                        _device.Refresh();

                        break;
                    case "showGroup":
                        // The parameter is a group index parsed with Convert.ToInt32; for example
                        // "3" selects Groups[3], while non-numeric text throws and is logged by
                        // the catch below.
                        handleGroup(Convert.ToInt32(parameters[0]));

                        break;
                    case "groupLeft":
                        // Last and Next on the current group give the index of its neighbour, so
                        // left and right stepping depends on the links the device stores in each
                        // group.
                        handleGroup(_device.Groups[_currentGroup].Last);

                        break;
                    case "groupRight":
                        handleGroup(_device.Groups[_currentGroup].Next);

                        break;
                    case "groupOn":
                        // The tile's group-on button always sets full intensity, 100.
                        GroupOn(_currentGroup, 100);

                        break;
                    case "groupOff":
                        GroupOff(_currentGroup);

                        break;
                    case "showTheme":
                        handleTheme(Convert.ToInt32(parameters[0]));

                        break;
                    case "themeLeft":
                        handleTheme(_device.Themes[_currentTheme].Last);

                        break;
                    case "themeRight":
                        handleTheme(_device.Themes[_currentTheme].Next);

                        break;
                    case "themeOn":
                        ThemeOn(_currentTheme);

                        break;
                    case "themeOff":
                        ThemeOff(_currentTheme);

                        break;
                }
            }
            catch (Exception e)
            {
                onException("DoCommand", e);
            }

            // Unknown commands fall through the switch and also return Success.
            return new ExtensionDevice.OperationResult(OperationResultCode.Success);
        }

        /// <summary>
        /// This method is invoked when the extension tile sends a property value
        /// back to the extension object.
        /// </summary>
        /// <param name="propertyKey"></param> What property is being sent the value.
        /// <param name="value"></param> The value of this property extension tile is reporting back
        /// <returns></returns>
        protected override IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value)
        {
            onConsole($"SDPV {propertyKey}:{value}");

            if (!_license.isLicensed)
            {
                return new ExtensionDevice.OperationResult(OperationResultCode.Failed, "License Expired");
            }
            switch (propertyKey)
            {
                case "slider":
                    // The slider value is converted with Convert.ToInt16 and applied to the
                    // current group; for example, moving the slider to 45 sets that group to
                    // intensity 45.
                    GroupOn(_currentGroup, Convert.ToInt16(value));
                    break;
                case "toggle":
                    // Toggle ignores the value sent: a nonzero intensity turns the group off, and
                    // zero turns it on at 100.
                    if (_device.Groups[_currentGroup].Intensity != 0)
                    {
                        GroupOff(_currentGroup);
                    }
                    else
                    {
                        GroupOn(_currentGroup, 100);
                    }
                    break;
            }

            return new ExtensionDevice.OperationResult(OperationResultCode.Success);
        }

        #endregion

        #region Methods

        private int _currentPercentage { get; set; }

        /// <summary>
        /// Both checks are referenced by the IsSupported attributes, so the group or theme
        /// operations are offered only when the device reported at least one.
        /// </summary>
        private bool hasGroups() => _device.Groups.Count > 0;

        private bool hasThemes() => _device.Themes.Count > 0;

        [ProgrammableOperation("All On")]
        public void AllOn()
        {
            onConsole($"All On: {_license.isLicensed}");

            if (!_license.isLicensed) { return; }

            _device.allOn();
        }

        [ProgrammableOperation("All Off")]
        public void AllOff()
        {
            onConsole($"All Off: {_license.isLicensed}");

            if (!_license.isLicensed) { return; }

            _device.allOff();
        }

        public List<string> GroupNames()
        {
            // Names are sorted alphabetically to fill the DynamicAvailableValues list for the
            // group parameter; the chosen name is matched back case-insensitively.
            return _device.Groups.Values.Select(x => x.Name).OrderBy(y => y).ToList();
        }

        [ProgrammableOperation("Group On")]
        [IsSupported("FXLuxorExtension", "hasGroups", OperationType.Set)]
        public void GroupOn(
            [DynamicAvailableValues("FXLuxorExtension", "GroupNames", OperationType.Set)]
            string group,
            [Display("Level"),
            Unit(Unit.Percentage),
            Default(30),
            Min(0),
            Max(100)]
            int percent = 0
        )
        {
            onConsole($"Group On: {group}:{percent} {_license.isLicensed}");

            if (!_license.isLicensed) { return; }

            // First throws InvalidOperationException when no group name matches; that exception
            // propagates to the caller.
            var g = _device.Groups.Values.First(x => string.Equals(x.Name, group, StringComparison.OrdinalIgnoreCase));

            // The name is resolved to its index so the index overload does the actual work, the
            // same path the tile uses.
            GroupOn(g.Index, percent);
        }

        private void GroupOn(int group, int intensity)
        {
            onConsole($"Group On: {group}:{intensity} {_license.isLicensed}");

            if (!_license.isLicensed) { return; }

            // The local intensity is set and the tile refreshed before the device command is sent,
            // so the tile shows the new level right away.
            _device.Groups[group].Intensity = intensity;

            onUpdate();

            _device.setGroup(group, intensity);
        }

        [ProgrammableOperation("Group Off")]
        [IsSupported("FXLuxorExtension", "hasGroups", OperationType.Set)]
        public void GroupOff(
            [DynamicAvailableValues("FXLuxorExtension", "GroupNames", OperationType.Set)]
            string group
            )
        {
            onConsole($"Group Off: {group} {_license.isLicensed}");

            if (!_license.isLicensed) { return; }

            var g = _device.Groups.Values.First(x => string.Equals(x.Name, group, StringComparison.OrdinalIgnoreCase));

            GroupOff(g.Index);
        }

        private void GroupOff(int group)
        {
            onConsole($"Group Off: {group} {_license.isLicensed}");

            if (!_license.isLicensed) { return; }

            // Off is stored locally as intensity 0, which is also what the toggle and onUpdate
            // treat as off.
            _device.Groups[group].Intensity = 0;

            onUpdate();

            _device.setGroup(group, 0);
        }

        public List<string> ThemeNames()
        {
            // Sorted theme names feed the DynamicAvailableValues list for the theme parameter of
            // Theme On and Theme Off.
            return _device.Themes.Values.Select(x => x.Name).OrderBy(y => y).ToList();
        }

        [ProgrammableOperation("Theme On")]
        [IsSupported("FXLuxorExtension", "hasThemes", OperationType.Set)]
        public void ThemeOn(
            [DynamicAvailableValues("FXLuxorExtension", "ThemeNames", OperationType.Set)]
            string theme
            )
        {
            onConsole($"Theme On PO: {theme} {_license.isLicensed}");

            if (!_license.isLicensed) { return; }

            // Same case-insensitive lookup as for groups; First throws when no theme has that
            // name.
            var t = _device.Themes.Values.First(x => string.Equals(x.Name, theme, StringComparison.OrdinalIgnoreCase));

            onConsole($"{t.Index}:{t.Name}");

            ThemeOn(t.Index);
        }

        private void ThemeOn(int theme)
        {
            onConsole($"Theme On: {theme} {_license.isLicensed}");

            if (!_license.isLicensed) { return; }

            // Theme state is not stored locally; only the device call is made, and onUpdate shows
            // just the selected theme's name.
            _device.setTheme(theme, true);
        }

        [ProgrammableOperation("Theme Off")]
        [IsSupported("FXLuxorExtension", "hasThemes", OperationType.Set)]
        public void ThemeOff(
            [DynamicAvailableValues("FXLuxorExtension", "ThemeNames", OperationType.Set)]
            string theme)
        {
            onConsole($"Theme Off PO: {theme} {_license.isLicensed}");

            if (!_license.isLicensed) { return; }

            // The name is resolved to its index before switching the theme off through the index
            // overload.
            var t = _device.Themes.Values.First(x => string.Equals(x.Name, theme, StringComparison.OrdinalIgnoreCase));

            onConsole($"{t.Index}:{t.Name}");

            ThemeOff(t.Index);
        }

        private void ThemeOff(int theme)
        {
            onConsole($"Theme Off: {theme} {_license.isLicensed}");

            if (!_license.isLicensed) { return; }

            _device.setTheme(theme, false);
        }

        #endregion

        #region Drivers

        private string _ipAddress { get; set; }

        protected override void onStrings(string key, string value)
        {
            base.onStrings(key, value);

            // The base handles the key first; the IP address is kept here for spinUp to link the
            // device with.
            if (key == "ipAddress") { _ipAddress = value; }
        }

        #endregion

        #region Connection/ Disconnection

        public override void Connect()
        {
            onConsole("Connect");

            try
            {
                // Connected is set before the device is linked, and the link itself happens later
                // on another thread.
                Connected = true;
                // The license is linked with the stored key before the PIN is resolved and before
                // the device thread starts.
                _license.Link(_licenseKey);

                // A saved PIN takes precedence over the configured initial PIN; with neither the tile has no PIN.
                _currentPin = getSetting("currentPin", _initialPin);
                _enabledPin = !string.IsNullOrEmpty(_currentPin);

                // Linking runs on its own thread so Connect returns without waiting for the
                // controller.
                Thread spinUpThread = new Thread(new ThreadStart(spinUp));

                spinUpThread.Start();
            }
            catch (Exception e)
            {
                onException("Connect", e);
            }
        }

        void spinUp()
        {
            onConsole("spinUp");

            // Device events are forwarded: console text to the log, onBegin and onEnd around
            // loading, and an invalid address to the error display.
            _device.onConsole += new Action<string>(onConsole);
            _device.onBegin += new Action(onBegin);
            _device.onEnd += new Action(onEnd);
            _device.onInvalidIPAddress += new Action(handleInvalidAddress);

            // Handlers are attached before Link so any events raised while linking reach them.
            _device.Link(_ipAddress);
        }

        void handleInvalidAddress()
        {
            // Shows the invalid-address message on the tile with a red remote icon.
            onError("^InvalidAddress", "icRemoteButtonRed", true);
        }

        #endregion

        #region onMethods

        protected override void onEnd()
        {
            try
            {
                // Which sections are shown depends only on whether a PIN is enabled.
                displaySections(_enabledPin, _enabledPin, false, !_enabledPin);

                // The lists are cleared before refilling so that a repeated load does not
                // duplicate entries.
                _groups.Clear();

                foreach(var group in _device.Groups.Values)
                {
                    var item = CreateObject(_group);

                    item.GetValue<string>("Nameg").Value = group.Name;
                    item.GetValue<int>("Indexg").Value = group.Index;

                    _groups.AddObject(item);
                }

                _themes.Clear();

                foreach (var theme in _device.Themes.Values)
                {
                    var item = CreateObject(_theme);

                    item.GetValue<string>("Namet").Value = theme.Name;
                    item.GetValue<int>("Indext").Value = theme.Index;

                    _themes.AddObject(item);
                }

                // The base end handling runs only after both lists have been rebuilt.
                base.onEnd();
            }
            catch (Exception e)
            {
                onException("onEnd", e);
            }
        }

        /// <summary>
        /// Hides keypad, pin, save and controls, and puts the given message into the pinCode
        /// property.
        /// </summary>
        protected override void onClear(string message)
        {
            ((ExtensionDevice.PropertyValue<bool>)_properties["keypad"]).Value = false;
            ((ExtensionDevice.PropertyValue<bool>)_properties["pin"]).Value = false;
            ((ExtensionDevice.PropertyValue<bool>)_properties["save"]).Value = false;
            ((ExtensionDevice.PropertyValue<bool>)_properties["controls"]).Value = false;
            ((ExtensionDevice.PropertyValue<string>)_properties["pinCode"]).Value = message;
        }

        protected override void onUpdate()
        {
            try
            {
                onConsole($"onUpdate {_initializing}:{_hasError}:{_showControls}");

                // Nothing is written or committed while an error is shown or initialization is in
                // progress.
                if (_hasError || _initializing) { return; }

                ((ExtensionDevice.PropertyValue<bool>)_properties["keypad"]).Value = _showPin;
                ((ExtensionDevice.PropertyValue<bool>)_properties["pin"]).Value = _showCheck;
                ((ExtensionDevice.PropertyValue<bool>)_properties["save"]).Value = _showSave;
                ((ExtensionDevice.PropertyValue<bool>)_properties["controls"]).Value = _showControls;
                ((ExtensionDevice.PropertyValue<string>)_properties["mainIcon"]).Value = "icLightsOnRegular";
                ((ExtensionDevice.PropertyValue<string>)_properties["mainStatus"]).Value = _device.Controller;

                // Group values are pushed only once a group is selected; the toggle shows on for
                // any nonzero intensity.
                if (_currentGroup != -1)
                {
                    ((ExtensionDevice.PropertyValue<bool>)_properties["toggle"]).Value = _device.Groups[_currentGroup].Intensity != 0;
                    ((ExtensionDevice.PropertyValue<int>)_properties["slider"]).Value = _device.Groups[_currentGroup].Intensity;
                    ((ExtensionDevice.PropertyValue<string>)_properties["group"]).Value = _device.Groups[_currentGroup].Name;
                    ((ExtensionDevice.PropertyValue<string>)_properties["group"]).Value = _device.Groups[_currentGroup].Name;
                }

                // Only the name of the selected theme is shown; there is no on or off state for
                // themes on the tile.
                if (_currentTheme != -1)
                {
                    ((ExtensionDevice.PropertyValue<string>)_properties["theme"]).Value = _device.Themes[_currentTheme].Name;
                }

                // Commit publishes all the values set above to the tile together.
                Commit();
            }
            catch (Exception e)
            {
                onException("onUpdate", e);
            }
        }

        #endregion

        /// <summary>
        /// The index is stored without checking that Groups has it; an unknown index makes onUpdate
        /// throw, and its catch logs the exception.
        /// </summary>
        private void handleGroup(int group)
        {
             _currentGroup = group;

            onUpdate();
        }

        /// <summary>
        /// Same as handleGroup, but for themes: a missing index surfaces as an exception logged by
        /// onUpdate.
        /// </summary>
        private void handleTheme(int theme)
        {
            _currentTheme = theme;

            onUpdate();
        }
    }
}
