/*
 * Turns up to ten configured text-and-icon pairs into selectable mode buttons on a tile page, with
 * at most one mode current at a time. onStrings stores the attribute values in per-mode fields.
 * Connect builds the button list from those fields and restores the saved mode and enabled flag.
 * adjustMode is the one path every selection takes: it raises the old mode's DeSelected event,
 * persists the new number, raises the new mode's Selected event and pushes the mode's label and
 * icon to the tile. onUpdate writes the indexed I/B/V properties plus tile icon, status and
 * header, then commits them. Panel commands, programmable operations and enable/disable all feed
 * these two methods, and each does nothing while unlicensed.
 */
using System;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.RAD.Common.Attributes.ExtensionDevice;
using System.Collections.Generic;
using System.Linq;
using Crestron.RAD.Common.Attributes.Programming;

namespace SOLNOTEC.Extensions
{
    public class UITileModesExtension : SOLNOTECExtensionCloud
    {

        #region Constructor and Attributes

		// Use this section to name your driver, establish attributes and any other constructor 
		// functions needed. 
		
		// Constants
        private const string en = "UITileModes";										// Friendly name of extension
        private const string ei = "uimodes";                                            // ID associated with extension
        private const bool et = false;                                                  // encryption required
		/// <summary>
		/// Shared help text for every modeNN attribute; cIcon plays the same role for every iconNN
		/// attribute.
		/// </summary>
		private const string cText = "Descriptive mode text.  If mode is not being used, leave blank";
		private const string cIcon = "Icon associated with the mode.  If mode is not being used, leave blank";

		// Variables
        private int _lastButton { get; set; } = 0;
        /// <summary>
        /// Raw per-mode texts and icons plus header and tile icon, stored by onStrings under the
        /// matching attribute keys. The mode texts and icons reach the buttons only when Connect
        /// copies them, so a value that arrives later is not shown until the next Connect. _header
        /// and _tileicon are read on every onUpdate.
        /// </summary>
        private string _mode1 { get; set; } = "";
        private string _mode2 { get; set; } = "";
        private string _mode3 { get; set; } = "";
        private string _mode4 { get; set; } = "";
        private string _mode5 { get; set; } = "";
        private string _mode6 { get; set; } = "";
        private string _mode7 { get; set; } = "";
        private string _mode8 { get; set; } = "";
        private string _mode9 { get; set; } = "";
        private string _mode10 { get; set; } = "";
        private string _icon1 { get; set; } = "";
        private string _icon2 { get; set; } = "";
        private string _icon3 { get; set; } = "";
        private string _icon4 { get; set; } = "";
        private string _icon5 { get; set; } = "";
        private string _icon6 { get; set; } = "";
        private string _icon7 { get; set; } = "";
        private string _icon8 { get; set; } = "";
        private string _icon9 { get; set; } = "";
        private string _icon10 { get; set; } = "";
        private string _header { get; set; } = "";
        private string _tileicon { get; set; } = "";
        /// <summary>
        /// After Connect this holds ten entries in Index order; before Connect it is empty, so
        /// onUpdate writes no mode slots.
        /// </summary>
        private List<Button> _buttons { get; set; } = new List<Button>();   // list of buttons to be displayed

        // Initialization
        public UITileModesExtension() : base(ei, en, et)    // setup extension as established constants
		{ 
            // Errors in attribute or property setup are reported through onException and do not
            // escape the constructor, so the object can exist with only part of its attributes or
            // properties set.
            try
            {
                onConsole("Constructor");

                establishAttributes();                              // configure cloud features
                establishProperties();                              // define device properties
            }
            catch (Exception ex) { onException("Constructor", ex); }
		}
        /// <summary>
        /// Registers the tile icon, the page header and ten text/icon attribute pairs. Each key
        /// here must match a case in onStrings, or its value is never stored. Only modes 01 to 03
        /// take defaults from _fillIns (text01 to text03, icon01 to icon03). Modes 04 to 10 start
        /// blank and therefore stay hidden until they are given text.
        /// </summary>
        private void establishAttributes()
        {
            establishAttributesLicense("https://vendor.example/product/ui-tile-modes/");
            establishAttributesScreen(false, true);
            establishAttributesFeedback(false);
            establishAttributesClick(true);
            establishAttributesTileOnly(false);

            AddUserAttribute(UserAttributeType.General, "tileIcon", "Tile Icon", "Icon to be placed on tile", true, UserAttributeRequiredForConnectionType.Partial, UserAttributeDataType.Text, _fillIns.getParameter("icon", ""));
            AddUserAttribute(UserAttributeType.General, "pageHeader", "Page Header", "Text on Header of Button page", true, UserAttributeRequiredForConnectionType.Partial, UserAttributeDataType.Text, _fillIns.getParameter("header", ""));
            AddUserAttribute(UserAttributeType.General, "mode01", "Mode 01 Descriptive Text", cText, true, UserAttributeRequiredForConnectionType.Partial, UserAttributeDataType.Text, _fillIns.getParameter("text01", ""));
            AddUserAttribute(UserAttributeType.General, "icon01", "Mode 01 Icon Text", cIcon, true, UserAttributeRequiredForConnectionType.Partial, UserAttributeDataType.Text, _fillIns.getParameter("icon01", ""));
            AddUserAttribute(UserAttributeType.General, "mode02", "Mode 02 Descriptive Text", cText, true, UserAttributeRequiredForConnectionType.Partial, UserAttributeDataType.Text, _fillIns.getParameter("text02", ""));
            AddUserAttribute(UserAttributeType.General, "icon02", "Mode 02 Icon Text", cIcon, true, UserAttributeRequiredForConnectionType.Partial, UserAttributeDataType.Text, _fillIns.getParameter("icon02", ""));
            AddUserAttribute(UserAttributeType.General, "mode03", "Mode 03 Descriptive Text", cText, true, UserAttributeRequiredForConnectionType.Partial, UserAttributeDataType.Text, _fillIns.getParameter("text03", ""));
            AddUserAttribute(UserAttributeType.General, "icon03", "Mode 03 Icon Text", cIcon, true, UserAttributeRequiredForConnectionType.Partial, UserAttributeDataType.Text, _fillIns.getParameter("icon03", ""));
            AddUserAttribute(UserAttributeType.General, "mode04", "Mode 04 Descriptive Text", cText, true, UserAttributeRequiredForConnectionType.Partial, UserAttributeDataType.Text, "");
            AddUserAttribute(UserAttributeType.General, "icon04", "Mode 04 Icon Text", cIcon, true, UserAttributeRequiredForConnectionType.Partial, UserAttributeDataType.Text, "");
            AddUserAttribute(UserAttributeType.General, "mode05", "Mode 05 Descriptive Text", cText, true, UserAttributeRequiredForConnectionType.Partial, UserAttributeDataType.Text, "");
            AddUserAttribute(UserAttributeType.General, "icon05", "Mode 05 Icon Text", cIcon, true, UserAttributeRequiredForConnectionType.Partial, UserAttributeDataType.Text, "");
            AddUserAttribute(UserAttributeType.General, "mode06", "Mode 06 Descriptive Text", cText, true, UserAttributeRequiredForConnectionType.Partial, UserAttributeDataType.Text, "");
            AddUserAttribute(UserAttributeType.General, "icon06", "Mode 06 Icon Text", cIcon, true, UserAttributeRequiredForConnectionType.Partial, UserAttributeDataType.Text, "");
            AddUserAttribute(UserAttributeType.General, "mode07", "Mode 07 Descriptive Text", cText, true, UserAttributeRequiredForConnectionType.Partial, UserAttributeDataType.Text, "");
            AddUserAttribute(UserAttributeType.General, "icon07", "Mode 07 Icon Text", cIcon, true, UserAttributeRequiredForConnectionType.Partial, UserAttributeDataType.Text, "");
            AddUserAttribute(UserAttributeType.General, "mode08", "Mode 08 Descriptive Text", cText, true, UserAttributeRequiredForConnectionType.Partial, UserAttributeDataType.Text, "");
            AddUserAttribute(UserAttributeType.General, "icon08", "Mode 08 Icon Text", cIcon, true, UserAttributeRequiredForConnectionType.Partial, UserAttributeDataType.Text, "");
            AddUserAttribute(UserAttributeType.General, "mode09", "Mode 09 Descriptive Text", cText, true, UserAttributeRequiredForConnectionType.Partial, UserAttributeDataType.Text, "");
            AddUserAttribute(UserAttributeType.General, "icon09", "Mode 09 Icon Text", cIcon, true, UserAttributeRequiredForConnectionType.Partial, UserAttributeDataType.Text, "");
            AddUserAttribute(UserAttributeType.General, "mode10", "Mode 10 Descriptive Text", cText, true, UserAttributeRequiredForConnectionType.Partial, UserAttributeDataType.Text, "");
            AddUserAttribute(UserAttributeType.General, "icon10", "Mode 10 Icon Text", cIcon, true, UserAttributeRequiredForConnectionType.Partial, UserAttributeDataType.Text, "");
        }
        /// <summary>
        /// Creates the per-slot properties that onUpdate writes. For slot 3 the keys are I03
        /// (icon), B03 (text) and V03 (visibility), because {0:00} pads to two digits. onUpdate and
        /// onClear build the same keys from Button.Index and cast them to PropertyValue, so the
        /// types here (string, string, bool) must stay in step with those casts.
        /// </summary>
        private void establishProperties()
        {
            establishPropertiesMain();
            _properties["header"] = CreateProperty<string>(new PropertyDefinition("header", "", DevicePropertyType.String));
            // Slots run 1 to 10 inclusive, matching the Index values that Connect assigns.
            for (int slot = 1; slot < 11; slot++)
            {
                _properties[string.Format("I{0:00}", slot)] = CreateProperty<string>(new PropertyDefinition(string.Format("I{0:00}", slot), "", DevicePropertyType.String));
                _properties[string.Format("B{0:00}", slot)] = CreateProperty<string>(new PropertyDefinition(string.Format("B{0:00}", slot), "", DevicePropertyType.String));
                _properties[string.Format("V{0:00}", slot)] = CreateProperty<bool>(new PropertyDefinition(string.Format("V{0:00}", slot), "", DevicePropertyType.Boolean));
            }
        }
        #endregion
        #region Device Operational and Programmer Accessible Functions

        /// <summary>
        /// Handles panel commands. The license is checked before anything else, then the pin code
        /// when pin support is on. "toggle" advances to the next visible mode, but only when click
        /// handling is on. "button01" to "button10" pick that mode directly. Any other command is
        /// ignored and still returns Success.
        /// </summary>
        protected override IOperationResult DoCommand(string command, string[] parameters)
		{
            onConsole("DoCommand C:" + command + " P:" + (parameters.Length > 0 ? parameters[0] : ""));
            if (!_license.isLicensed)
                return new OperationResult(OperationResultCode.Error, "License Expired");
            try
            {
                // processUiInputsPinCode decides from the command and its parameters whether to go
                // on; a rejected pin stops before any mode change.
                if (_enabledPin)            // Pin Code Support 
                {
                    if (!processUiInputsPinCode(command, parameters))
                        return new OperationResult(OperationResultCode.Error, "Invalid Pin Code");
                }

                switch (command)
                {
                    case "toggle":
                        if (_onClick)
                        {
                            ButtonNext();
                        }
                        break;
                    // The command number is the mode number itself, which adjustMode uses both to
                    // choose events and to look up the Button by Index.
                    case "button01":
                        adjustMode(1);
                        break;
                    case "button02":
                        adjustMode(2);
                        break;
                    case "button03":
                        adjustMode(3);
                        break;
                    case "button04":
                        adjustMode(4);
                        break;
                    case "button05":
                        adjustMode(5);
                        break;
                    case "button06":
                        adjustMode(6);
                        break;
                    case "button07":
                        adjustMode(7);
                        break;
                    case "button08":
                        adjustMode(8);
                        break;
                    case "button09":
                        adjustMode(9);
                        break;
                    case "button10":
                        adjustMode(10);
                        break;
                }
            }
            catch (Exception ex)
            {
                onException("DoCommand", ex);
            }
            return new OperationResult(OperationResultCode.Success);
		}
        /// <summary>
        /// Returns the texts of visible modes in mode order. The DynamicAvailableValues attributes
        /// on ModeSelect and ModeSelectFeedback name this method. It returns an empty list before
        /// Connect.
        /// </summary>
        private List<string> Names()
        {
            return _buttons.Where(x => x.Display).Select(y => y.Text).ToList();
        }

        /// <summary>
        /// Raised by ButtonsEnable after the buttons are shown again and the saved mode is
        /// re-selected.
        /// </summary>
        [ProgrammableEvent("Modes Enabled")]
        public event Action ModesEnabled;

        [ProgrammableEvent("Modes Disabled")]
        public event Action ModesDisabled;

        /// <summary>
        /// Does nothing when unlicensed or already enabled, so ModesEnabled fires only on a real
        /// change. _isEnabled must be set before adjustMode runs, because adjustMode ignores calls
        /// while disabled. Re-selecting _lastButton raises that mode's DeSelected and then Selected
        /// events again; with _lastButton at 0 no mode event fires. The flag is then persisted for
        /// Connect to read.
        /// </summary>
        [ProgrammableOperation("Modes Enable")]
        public void ButtonsEnable()
        {
            onConsole(string.Format("Enable E:{0} L:{1} B:{2}", _isEnabled, _license.isLicensed, _lastButton));
            if (!_license.isLicensed || _isEnabled)
                return;
            _isEnabled = true;
            onUpdate();
            adjustMode(_lastButton);
            Commit();
            ModesEnabled?.Invoke();
            SaveSetting("isEnabled", _isEnabled);
        }

        /// <summary>
        /// Clears the flag and refreshes. onUpdate then sets every V property false and writes
        /// icRemoteButtonYellow to secIcon. _lastButton is kept, so a later enable returns to the
        /// same mode. No DeSelected event fires here.
        /// </summary>
        [ProgrammableOperation("Modes Disable")]
        public void ButtonsDisable()
        {
            onConsole(string.Format("Disable E:{0} L:{1}", _isEnabled, _license.isLicensed));
            if (!_license.isLicensed || !_isEnabled)
                return;
            _isEnabled = false;
            onUpdate();
            ModesDisabled?.Invoke();
            SaveSetting("isEnabled", _isEnabled);
        }

        /// <summary>
        /// Advances to the first visible mode numbered above the current one, wrapping to the first
        /// visible mode when none follows. Example: with modes 1, 2 and 5 visible and mode 2
        /// current, the search finds list position 4, so adjustMode(5) runs. With mode 5 current
        /// nothing later qualifies, the wrap search finds position 0, and mode 1 is chosen. With no
        /// visible modes the method returns without change.
        /// </summary>
        [ProgrammableOperation("Modes Next")]
        public void ButtonNext()
        {
            onConsole(string.Format("Next E:{0} L:{1}", _isEnabled, _license.isLicensed));
            if (!_license.isLicensed || !_isEnabled)
                return;
            int loc = _buttons.FindIndex(x => x.Index > _lastButton && x.Display);
            if (loc < 0)
            {
                // Every Index is at least 1, so this finds the first visible mode in the list.
                loc = _buttons.FindIndex(x => x.Index > 0 && x.Display);
                if (loc < 0)
                    return;
            }
            adjustMode(loc + 1);
        }

        /// <summary>
        /// Raised by adjustMode when mode 01 becomes current. Mode01DeSelected fires on the next
        /// selection, even if that selection is mode 01 again.
        /// </summary>
        [ProgrammableEvent("Mode 01 Selected")]
        public event Action Mode01Selected;

        [ProgrammableEvent("Mode 01 DeSelected")]
        public event Action Mode01DeSelected;

        [ProgrammableEvent("Mode 02 Selected")]
        public event Action Mode02Selected;

        [ProgrammableEvent("Mode 02 DeSelected")]
        public event Action Mode02DeSelected;

        [ProgrammableEvent("Mode 03 Selected")]
        public event Action Mode03Selected;

        [ProgrammableEvent("Mode 03 DeSelected")]
        public event Action Mode03DeSelected;

        [ProgrammableEvent("Mode 04 Selected")]
        public event Action Mode04Selected;

        [ProgrammableEvent("Mode 04 DeSelected")]
        public event Action Mode04DeSelected;

        [ProgrammableEvent("Mode 05 Selected")]
        public event Action Mode05Selected;

        [ProgrammableEvent("Mode 05 DeSelected")]
        public event Action Mode05DeSelected;

        [ProgrammableEvent("Mode 06 Selected")]
        public event Action Mode06Selected;

        [ProgrammableEvent("Mode 06 DeSelected")]
        public event Action Mode06DeSelected;

        [ProgrammableEvent("Mode 07 Selected")]
        public event Action Mode07Selected;

        [ProgrammableEvent("Mode 07 DeSelected")]
        public event Action Mode07DeSelected;

        [ProgrammableEvent("Mode 08 Selected")]
        public event Action Mode08Selected;

        [ProgrammableEvent("Mode 08 DeSelected")]
        public event Action Mode08DeSelected;

        [ProgrammableEvent("Mode 09 Selected")]
        public event Action Mode09Selected;

        [ProgrammableEvent("Mode 09 DeSelected")]
        public event Action Mode09DeSelected;

        [ProgrammableEvent("Mode 10 Selected")]
        public event Action Mode10Selected;

        [ProgrammableEvent("Mode 10 DeSelected")]
        public event Action Mode10DeSelected;

        /// <summary>
        /// Selects the first mode whose text equals the argument, ignoring case. For example,
        /// "cooling" matches a mode configured as "Cooling". Text that matches no mode leaves the
        /// current mode unchanged.
        /// </summary>
        [ProgrammableOperation("Mode Select")]
        public void ModeSelect([DynamicAvailableValues("UITileModesExtension", "Names", OperationType.Operation)] string mode)
        {
            int loc = _buttons.FindIndex((x) => string.Equals(x.Text, mode, StringComparison.OrdinalIgnoreCase));
            if (loc < 0)
                return;
            adjustMode(loc + 1);
        }

        /// <summary>
        /// Does the same lookup as ModeSelect and also goes through adjustMode, so it raises the
        /// same DeSelected and Selected events.
        /// </summary>
        [ProgrammableOperation("Mode Select Feedback")]
        public void ModeSelectFeedback([DynamicAvailableValues("UITileModesExtension", "Names", OperationType.Operation)] string mode)
        {
            int loc = _buttons.FindIndex((x) => string.Equals(x.Text, mode, StringComparison.OrdinalIgnoreCase));
            if (loc < 0)
                return;
            adjustMode(loc + 1);
        }

        #endregion

        #region Helper Functions
        /// <summary>
        /// One mode slot. Index is its 1-based mode number and Display is true when Text is
        /// non-empty. Connect creates every instance, and the rest of the class only reads them.
        /// </summary>
        private class Button
        {
            public int Index { get; set; }
            public string Text { get; set; }
            public string Icon { get; set; }
            public bool Display { get; set; }
        }

        /// <summary>
        /// Passes every key to the base first, then stores this extension's attribute values by
        /// key; keys not listed are ignored here.
        /// </summary>
        protected override void onStrings(string key, string value)       //retrieve user attributes
        {
            base.onStrings(key, value);
            switch (key)
            {
                case "mode01":
                    _mode1 = value;
                    break;
                case "mode02":
                    _mode2 = value;
                    break;
                case "mode03":
                    _mode3 = value;
                    break;
                case "mode04":
                    _mode4 = value;
                    break;
                case "mode05":
                    _mode5 = value;
                    break;
                case "mode06":
                    _mode6 = value;
                    break;
                case "mode07":
                    _mode7 = value;
                    break;
                case "mode08":
                    _mode8 = value;
                    break;
                case "mode09":
                    _mode9 = value;
                    break;
                case "mode10":
                    _mode10 = value;
                    break;
                case "icon01":
                    _icon1 = value;
                    break;
                case "icon02":
                    _icon2 = value;
                    break;
                case "icon03":
                    _icon3 = value;
                    break;
                case "icon04":
                    _icon4 = value;
                    break;
                case "icon05":
                    _icon5 = value;
                    break;
                case "icon06":
                    _icon6 = value;
                    break;
                case "icon07":
                    _icon7 = value;
                    break;
                case "icon08":
                    _icon8 = value;
                    break;
                case "icon09":
                    _icon9 = value;
                    break;
                case "icon10":
                    _icon10 = value;
                    break;
                case "pageHeader":
                    _header = value;
                    break;
                case "tileIcon":
                    _tileicon = value;
                    break;
            }
       }
        /// <summary>
        /// Marks the extension connected and initialized, links the license and restores the
        /// enabled flag before building the mode list.
        /// </summary>
        public override void Connect()                  // establish buttons on initialization
        {   
            onConsole("Connect");
            try
            {
                Connected = true;                   // Extension feedback indicating we are connected
                _isInitialized = true;              // Flag for being initialized
                // _initializing must be false before the onUpdate calls below, or they return
                // without writing anything.
                _initializing = false;
                _license.Link(_licenseKey);
                // Defaults to enabled when no setting has been saved yet.
                _isEnabled = this.getSetting<bool>("isEnabled", true);

                // Each mode is shown only when its descriptive text is non-empty; the icon alone
                // does not make a mode visible. The list is rebuilt on each connect, so its
                // position plus one stays the mode number.
                _buttons.Clear();
                _buttons.Add(new Button { Index = 1, Icon = _icon1, Text = _mode1, 
                    Display = !String.IsNullOrEmpty(_mode1) });
                _buttons.Add(new Button { Index = 2, Icon = _icon2, Text = _mode2,
                    Display = !String.IsNullOrEmpty(_mode2) });
                _buttons.Add(new Button { Index = 3, Icon = _icon3, Text = _mode3,
                    Display = !String.IsNullOrEmpty(_mode3) });
                _buttons.Add(new Button { Index = 4, Icon = _icon4, Text = _mode4,
                    Display = !String.IsNullOrEmpty(_mode4) });
                _buttons.Add(new Button { Index = 5, Icon = _icon5, Text = _mode5,
                    Display = !String.IsNullOrEmpty(_mode5) });
                _buttons.Add(new Button { Index = 6, Icon = _icon6, Text = _mode6,
                    Display = !String.IsNullOrEmpty(_mode6) });
                _buttons.Add(new Button { Index = 7, Icon = _icon7, Text = _mode7,
                    Display = !String.IsNullOrEmpty(_mode7) });
                _buttons.Add(new Button { Index = 8, Icon = _icon8, Text = _mode8,
                    Display = !String.IsNullOrEmpty(_mode8) });
                _buttons.Add(new Button { Index = 9, Icon = _icon9, Text = _mode9,
                    Display = !String.IsNullOrEmpty(_mode9) });
                _buttons.Add(new Button { Index = 10, Icon = _icon10, Text = _mode10,
                    Display = !String.IsNullOrEmpty(_mode10) });

                // Restores the saved mode; the default 0 means no mode. This must follow the list
                // build, because adjustMode looks the mode up in _buttons. On a repeat Connect,
                // _lastButton still holds the old number, so that mode's DeSelected event fires
                // first. When the saved mode is 0, or the extension is disabled or unlicensed,
                // adjustMode leaves the tile as it is. The onUpdate call below still pushes the
                // rebuilt buttons.
                adjustMode(this.getSetting<int>("currentButton", 0));
                onUpdate();
            }
            catch (Exception ex)
            {
                onException("Connect", ex);
            }
        }
        /// <summary>
        /// Hides all ten mode buttons by clearing their V properties. Texts, icons, the current
        /// mode and the enabled flag stay as they are, and no Commit is made here.
        /// </summary>
        protected override void onClear(string message)
        {
            for (int slot = 1; slot < 11; slot++)
                ((PropertyValue<bool>)_properties[string.Format("V{0:00}", slot)]).Value = false;
        }
        /// <summary>
        /// Icon and label of the current mode, set by adjustMode. Both stay null until a mode is
        /// chosen, and adjustMode never clears them.
        /// </summary>
        private string _mainIcon { get; set; }
        private string _mainStatus { get; set; }
        /// <summary>
        /// Skipped while an error is flagged or initialization is in progress. A mode button is
        /// visible only when its text is non-empty and the extension is enabled. Example: mode 4
        /// with text "Eco" while enabled gives B04 = "Eco" and V04 = true; after disabling, V04
        /// becomes false but B04 keeps "Eco". secIcon is blank while enabled.
        /// </summary>
        protected override void onUpdate()              // Update all the buttons
        {
            try
            {
                onConsole(string.Format("onUpdate {0}:{1}", _initializing, _hasError));
                if (_hasError || _initializing)
                    return;
                foreach (var x in _buttons)
                {
                    ((PropertyValue<string>)_properties[string.Format("I{0:00}", x.Index)]).Value = x.Icon;
                    ((PropertyValue<string>)_properties[string.Format("B{0:00}", x.Index)]).Value = x.Text;
                    ((PropertyValue<bool>)_properties[string.Format("V{0:00}", x.Index)]).Value = x.Display && _isEnabled;
                }
                // The tile icon stands in until a mode with an icon is chosen.
                ((PropertyValue<string>)_properties["mainIcon"]).Value = string.IsNullOrEmpty(_mainIcon) ? _tileicon : _mainIcon;
                ((PropertyValue<string>)_properties["secIcon"]).Value = (_isEnabled ? "" : "icRemoteButtonYellow");
                ((PropertyValue<string>)_properties["mainStatus"]).Value = _mainStatus;
                ((PropertyValue<string>)_properties["header"]).Value = _header;
                // All the property values written above go out together in this one Commit.
                Commit();
            }
            catch (Exception ex)
            {
                onException("onUpdate", ex);
            }
        }


        /// <summary>
        /// Ignored when unlicensed or disabled. Otherwise it raises the current mode's DeSelected
        /// event, stores the new number and persists it under currentButton, then raises the new
        /// mode's Selected event. Choosing the current mode again therefore raises both of its
        /// events. Button 0 means no mode: only the old DeSelected fires, and the tile keeps its
        /// last icon and status. For any other number, the mode's icon and text become the tile's
        /// main icon and status, and onUpdate publishes them.
        /// </summary>
        private void adjustMode(int button)
        {
            onConsole(string.Format("adjustMode {0} L:{1} E:{2} L:{3}", button, _lastButton, _isEnabled, _license.isLicensed));
            if (!_license.isLicensed || !_isEnabled)
                return;
            switch (_lastButton)
            {
                case 1:
                    Mode01DeSelected?.Invoke();
                    break;
                case 2:
                    Mode02DeSelected?.Invoke();
                    break;
                case 3:
                    Mode03DeSelected?.Invoke();
                    break;
                case 4:
                    Mode04DeSelected?.Invoke();
                    break;
                case 5:
                    Mode05DeSelected?.Invoke();
                    break;
                case 6:
                    Mode06DeSelected?.Invoke();
                    break;
                case 7:
                    Mode07DeSelected?.Invoke();
                    break;
                case 8:
                    Mode08DeSelected?.Invoke();
                    break;
                case 9:
                    Mode09DeSelected?.Invoke();
                    break;
                case 10:
                    Mode10DeSelected?.Invoke();
                    break;
            }
            _lastButton = button;
            // Saved on every change, including 0, and read back by Connect.
            SaveSetting("currentButton", _lastButton);
            switch (_lastButton)
            {
                case 1:
                    Mode01Selected?.Invoke();
                    break;
                case 2:
                    Mode02Selected?.Invoke();
                    break;
                case 3:
                    Mode03Selected?.Invoke();
                    break;
                case 4:
                    Mode04Selected?.Invoke();
                    break;
                case 5:
                    Mode05Selected?.Invoke();
                    break;
                case 6:
                    Mode06Selected?.Invoke();
                    break;
                case 7:
                    Mode07Selected?.Invoke();
                    break;
                case 8:
                    Mode08Selected?.Invoke();
                    break;
                case 9:
                    Mode09Selected?.Invoke();
                    break;
                case 10:
                    Mode10Selected?.Invoke();
                    break;
            }
            if (_lastButton == 0)
                return;
            // Matches by Index, not list position. Connect creates one Button for each number from
            // 1 to 10, so those numbers always find their mode.
            Button b = _buttons.Find(x => x.Index == _lastButton);
            _mainIcon = b.Icon;
            _mainStatus = b.Text;
            onUpdate();
        }
        #endregion
    }
}
