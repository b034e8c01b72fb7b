/*
 * Shows a Crestron Home tile with up to ten labelled buttons. Each button raises its own
 * programmable event when it is pressed on the tile or triggered by a program. The installer sets
 * the tile icon, the header, and an icon and text for each button. These values arrive through
 * onStrings and are kept in the string fields. onUpdate then copies them into the I, B and V
 * properties and commits them to the tile. A button appears only when its text is non-empty and
 * the controls section is shown. The license gates presses and the enable and disable operations,
 * the enabled state gates presses as well, and Connect restores the saved enabled state.
 */
#region+++++++++++++ Imports

using SOLNOTEC.Extensions;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using System;

#endregion

namespace SOLNOTEC.Extensions
{
    /// <summary>
    /// UI Tile Buttons Extension
    /// </summary>
    public class UITileButtonsExtension : SOLNOTECExtensionCloud
    {
        #region --------------- Constants

        /// <summary>Name of the Extension used in SmartGraphics GUI</summary>
        private const string en = "UIButtons";

        /// <summary>Common id for extension files - must be lower case</summary>
        private const string ei = "uibuttons";

        /// <summary>If GUI in mono (black and white)</summary>
        private const bool et = false;

        /// <summary>File name / icon path for Tile Icon</summary>
        private const string cTile = "Icon Used for the Tile";

        /// <summary>Tile header text</summary>
        private const string cHeader = "Page Header Title Text";

        /// <summary>Button 1 Icon</summary>
        private const string c01Icon = "Button 1 icon.  Leave blank if you do not want an icon or select one from the Crestron provided list.";

        /// <summary>Button 1 Description</summary>
        private const string c01Text = "Button 1 description.  Leave blank if you do not want button 1 to display.";

        /// <summary>Button 2 Icon</summary>
        private const string c02Icon = "Button 2 icon.  Leave blank if you do not want an icon or select one from the Crestron provided list.";

        /// <summary>Button 2 Description</summary>
        private const string c02Text = "Button 2 description.  Leave blank if you do not want button 2 to display.";

        /// <summary>Button 3 Icon</summary>
        private const string c03Icon = "Button 3 icon.  Leave blank if you do not want an icon or select one from the Crestron provided list.";

        /// <summary>Button 3 Description</summary>
        private const string c03Text = "Button 3 description.  Leave blank if you do not want button 3 to display.";

        /// <summary>Button 4 Icon</summary>
        private const string c04Icon = "Button 4 icon.  Leave blank if you do not want an icon or select one from the Crestron provided list.";

        /// <summary>Button 4 Description</summary>
        private const string c04Text = "Button 4 description.  Leave blank if you do not want button 4 to display.";

        /// <summary>Button 5 Icon</summary>
        private const string c05Icon = "Button 5 icon.  Leave blank if you do not want an icon or select one from the Crestron provided list.";

        /// <summary>Button 5 Description</summary>
        private const string c05Text = "Button 5 description.  Leave blank if you do not want button 5 to display.";

        /// <summary>Button 6 Icon</summary>
        private const string c06Icon = "Button 6 icon.  Leave blank if you do not want an icon or select one from the Crestron provided list.";

        /// <summary>Button 6 Description</summary>
        private const string c06Text = "Button 6 description.  Leave blank if you do not want button 6 to display.";

        /// <summary>Button 7 Icon</summary>
        private const string c07Icon = "Button 7 icon.  Leave blank if you do not want an icon or select one from the Crestron provided list.";

        /// <summary>Button 7 Description</summary>
        private const string c07Text = "Button 7 description.  Leave blank if you do not want button 7 to display.";

        /// <summary>Button 8 Icon</summary>
        private const string c08Icon = "Button 8 icon.  Leave blank if you do not want an icon or select one from the Crestron provided list.";

        /// <summary>Button 8 Description</summary>
        private const string c08Text = "Button 8 description.  Leave blank if you do not want button 8 to display.";

        /// <summary>Button 9 Icon</summary>
        private const string c09Icon = "Button 9 icon.  Leave blank if you do not want an icon or select one from the Crestron provided list.";

        /// <summary>Button 9 Description</summary>
        private const string c09Text = "Button 9 description.  Leave blank if you do not want button 9 to display.";

        /// <summary>Button 10 Icon</summary>
        private const string c10Icon = "Button 10 icon.  Leave blank if you do not want an icon or select one from the Crestron provided list.";

        /// <summary>Button 10 Description</summary>
        private const string c10Text = "Button 10 description.  Leave blank if you do not want button 10 to display.";

        /// <summary>Message about Icon Display</summary>
        private const string cShow = "Clicking the link on the right, take's you to Crestron Home's icon PDF document which can be used to determine icon text strings.";

        /// <summary>Crestron Icon link</summary>
        private const string cIcons = "https://sdkcon78221.crestron.com/sdk/Crestron_Certified_Drivers_SDK/Content/Extension-Device-Icons.pdf";

        #endregion
        #region --------------- Objects
        #region ++++++++++++ User Variables

        /// <summary>
        /// Text for button 1, stored by onStrings from the button01Text attribute. While it is
        /// empty, onUpdate and updateButton keep V01 false, so the button stays hidden. The other
        /// text fields, and the icon fields below, follow the same pattern for their own indexes.
        /// </summary>
        string _button1 { get; set; } = "";
        /// <summary>System Variable Component</summary>
        string _button2 { get; set; } = "";
        /// <summary>System Variable Component</summary>
        string _button3 { get; set; } = "";
        /// <summary>System Variable Component</summary>
        string _button4 { get; set; } = "";
        /// <summary>System Variable Component</summary>
        string _button5 { get; set; } = "";
        /// <summary>System Variable Component</summary>
        string _button6 { get; set; } = "";
        /// <summary>System Variable Component</summary>
        string _button7 { get; set; } = "";
        /// <summary>System Variable Component</summary>
        string _button8 { get; set; } = "";
        /// <summary>System Variable Component</summary>
        string _button9 { get; set; } = "";
        /// <summary>System Variable Component</summary>
        string _button10 { get; set; } = "";

        /// <summary>System Variable Component</summary>
        string _icon1 { get; set; } = "";
        /// <summary>System Variable Component</summary>
        string _icon2 { get; set; } = "";
        /// <summary>System Variable Component</summary>
        string _icon3 { get; set; } = "";
        /// <summary>System Variable Component</summary>
        string _icon4 { get; set; } = "";
        /// <summary>System Variable Component</summary>
        string _icon5 { get; set; } = "";
        /// <summary>System Variable Component</summary>
        string _icon6 { get; set; } = "";
        /// <summary>System Variable Component</summary>
        string _icon7 { get; set; } = "";
        /// <summary>System Variable Component</summary>
        string _icon8 { get; set; } = "";
        /// <summary>System Variable Component</summary>
        string _icon9 { get; set; } = "";
        /// <summary>System Variable Component</summary>
        string _icon10 { get; set; } = "";

        /// <summary>System Variable Component</summary>
        string _header { get; set; } = "";

        /// <summary>System Variable Component</summary>
        string _tileicon { get; set; } = "";

        #endregion
        #endregion
        #region --------------- Events
        #region +++++++++++++++ Event Triggers

        /// <summary>Buttons Enabled Event</summary>
        [ProgrammableEvent("Buttons Enabled")]
        public event Action ButtonEnabled;

        /// <summary>Buttons Disabled Event</summary>
        [ProgrammableEvent("Buttons Disabled")]
        public event Action ButtonDisabled;

        /// <summary>Button 1 Pressed Event</summary>
        [ProgrammableEvent("Button 01 Pressed")]
        public event Action Button01Pressed;

        /// <summary>Button 2 Pressed Event</summary>
        [ProgrammableEvent("Button 02 Pressed")]
        public event Action Button02Pressed;

        /// <summary>Button 3 Pressed Event</summary>
        [ProgrammableEvent("Button 03 Pressed")]
        public event Action Button03Pressed;

        /// <summary>Button 4 Pressed Event</summary>
        [ProgrammableEvent("Button 04 Pressed")]
        public event Action Button04Pressed;

        /// <summary>Button 5 Pressed Event</summary>
        [ProgrammableEvent("Button 05 Pressed")]
        public event Action Button05Pressed;

        /// <summary>Button 6 Pressed Event</summary>
        [ProgrammableEvent("Button 06 Pressed")]
        public event Action Button06Pressed;

        /// <summary>Button 7 Pressed Event</summary>
        [ProgrammableEvent("Button 07 Pressed")]
        public event Action Button07Pressed;

        /// <summary>Button 8 Pressed Event</summary>
        [ProgrammableEvent("Button 08 Pressed")]
        public event Action Button08Pressed;

        /// <summary>Button 9 Pressed Event</summary>
        [ProgrammableEvent("Button 09 Pressed")]
        public event Action Button09Pressed;

        /// <summary>Button 10 Pressed Event</summary>
        [ProgrammableEvent("Button 10 Pressed")]
        public event Action Button10Pressed;

        #endregion
        #endregion
        #region --------------- Constructor

        /// <summary>
        /// Constructor which is called when the Extension is Included in a Project
        /// </summary>
        public UITileButtonsExtension() :
            base(ei, en, et)
        {
            // A failure while building attributes or properties is passed to onException and not
            // thrown out of the constructor, so the object is still created even if setup stopped
            // partway.
            try
            {
                // Logs the constructor call before any setup, so a later exception in setup shows
                // up after this line in the console.
                onConsole($"Constructor");

                // Attributes are registered first and properties second. Both use the constants
                // and _fillIns defaults shown in this class.
                establishAttributes();

                // onUpdate and updateButton cast these entries to PropertyValue of string or bool,
                // so the generic type chosen for each key there must match the type created here.
                establishProperties();
            }
            catch (Exception e)
            {
                onException($"Constructor", e);
            }
        }

        #endregion
        #region --------------- Functions

        /// <summary>Establish Extension Attributes</summary>
        void establishAttributes()
        {
            // Base-class helpers set up the license, screen and PIN attributes before the tile's
            // own attributes are added below.
            establishAttributesLicense($"https://solnotec.example/?product=ui-tile-buttons/");

            establishAttributesScreen(false, true);

            establishAttributesPinCode("");

            //---------------

            AddUserAttribute(UserAttributeType.StringAttribute, "tileIcon", "Tile Icon", cTile, true, UserAttributeRequiredForConnectionType.NONE, UserAttributeDataType.ICON, _fillIns.getParameter("tileicon", ""));

            // The page header value later becomes mainStatus while the tile is enabled, and it
            // also fills the header property.
            AddUserAttribute(UserAttributeType.StringAttribute, "pageHeader", "Page Header Text", cHeader, true, UserAttributeRequiredForConnectionType.NONE, UserAttributeDataType.ICON, _fillIns.getParameter("pageheader", ""));

            //---------------

            AddUserAttribute(UserAttributeType.StringAttribute, "button01Icon", "Button 01 Icon", c01Icon, true, UserAttributeRequiredForConnectionType.NONE, UserAttributeDataType.ICON, _fillIns.getParameter("button1icon", ""));

            // Buttons 1 and 2 take their starting values from _fillIns parameters. Buttons 3 to 10
            // start empty, so they stay hidden until text is entered.
            AddUserAttribute(UserAttributeType.StringAttribute, "button01Text", "Button 01 Text", c01Text, true, UserAttributeRequiredForConnectionType.NONE, UserAttributeDataType.ICON, _fillIns.getParameter("button1text", ""));

            // Each key given here must match a case in onStrings exactly, such as button02Icon.
            // Otherwise the value entered on the configuration screen is never stored in a field.
            AddUserAttribute(UserAttributeType.StringAttribute, "button02Icon", "Button 02 Icon", c02Icon, true, UserAttributeRequiredForConnectionType.NONE, UserAttributeDataType.ICON, _fillIns.getParameter("button2icon", ""));

            AddUserAttribute(UserAttributeType.StringAttribute, "button02Text", "Button 02 Text", c02Text, true, UserAttributeRequiredForConnectionType.NONE, UserAttributeDataType.ICON, _fillIns.getParameter("button2text", ""));

            // Keys for buttons 3 to 10 repeat the pattern with two-digit numbers: button03Icon and
            // button03Text, up to button10Text.
            AddUserAttribute(UserAttributeType.StringAttribute, "button03Icon", "Button 03 Icon", c03Icon, true, UserAttributeRequiredForConnectionType.NONE, UserAttributeDataType.ICON, "");

            AddUserAttribute(UserAttributeType.StringAttribute, "button03Text", "Button 03 Text", c03Text, true, UserAttributeRequiredForConnectionType.NONE, UserAttributeDataType.ICON, "");

            AddUserAttribute(UserAttributeType.StringAttribute, "button04Icon", "Button 04 Icon", c04Icon, true, UserAttributeRequiredForConnectionType.NONE, UserAttributeDataType.ICON, "");

            AddUserAttribute(UserAttributeType.StringAttribute, "button04Text", "Button 04 Text", c04Text, true, UserAttributeRequiredForConnectionType.NONE, UserAttributeDataType.ICON, "");

            AddUserAttribute(UserAttributeType.StringAttribute, "button05Icon", "Button 05 Icon", c05Icon, true, UserAttributeRequiredForConnectionType.NONE, UserAttributeDataType.ICON, "");

            AddUserAttribute(UserAttributeType.StringAttribute, "button05Text", "Button 05 Text", c05Text, true, UserAttributeRequiredForConnectionType.NONE, UserAttributeDataType.ICON, "");

            AddUserAttribute(UserAttributeType.StringAttribute, "button06Icon", "Button 06 Icon", c06Icon, true, UserAttributeRequiredForConnectionType.NONE, UserAttributeDataType.ICON, "");

            AddUserAttribute(UserAttributeType.StringAttribute, "button06Text", "Button 06 Text", c06Text, true, UserAttributeRequiredForConnectionType.NONE, UserAttributeDataType.ICON, "");

            AddUserAttribute(UserAttributeType.StringAttribute, "button07Icon", "Button 07 Icon", c07Icon, true, UserAttributeRequiredForConnectionType.NONE, UserAttributeDataType.ICON, "");

            AddUserAttribute(UserAttributeType.StringAttribute, "button07Text", "Button 07 Text", c07Text, true, UserAttributeRequiredForConnectionType.NONE, UserAttributeDataType.ICON, "");

            AddUserAttribute(UserAttributeType.StringAttribute, "button08Icon", "Button 08 Icon", c08Icon, true, UserAttributeRequiredForConnectionType.NONE, UserAttributeDataType.ICON, "");

            AddUserAttribute(UserAttributeType.StringAttribute, "button08Text", "Button 08 Text", c08Text, true, UserAttributeRequiredForConnectionType.NONE, UserAttributeDataType.ICON, "");

            AddUserAttribute(UserAttributeType.StringAttribute, "button09Icon", "Button 09 Icon", c09Icon, true, UserAttributeRequiredForConnectionType.NONE, UserAttributeDataType.ICON, "");

            AddUserAttribute(UserAttributeType.StringAttribute, "button09Text", "Button 09 Text", c09Text, true, UserAttributeRequiredForConnectionType.NONE, UserAttributeDataType.ICON, "");

            AddUserAttribute(UserAttributeType.StringAttribute, "button10Icon", "Button 10 Icon", c10Icon, true, UserAttributeRequiredForConnectionType.NONE, UserAttributeDataType.ICON, "");

            // Button 10's text key is button10Text, not button010Text, and it matches the last
            // Text case in onStrings.
            AddUserAttribute(UserAttributeType.StringAttribute, "button10Text", "Button 10 Text", c10Text, true, UserAttributeRequiredForConnectionType.NONE, UserAttributeDataType.ICON, "");

            //------------

            AddUserAttribute(UserAttributeType.LinkAttribute, "getIcons", "Show CH Icons", cShow, true, UserAttributeRequiredForConnectionType.NONE, UserAttributeDataType.ICON, cIcons, "CH Icons");

            // _onClick and _onlyTile are base-class flags, and both are cleared here after the
            // attributes are added.
            _onClick = false;
            _onlyTile = false;
        }

        /// <summary>Establish Properties for User</summary>
        void establishProperties()
        {
            establishPropertiesMain();

            //-------------

            establishPropertiesPincode();

            // The header property is created once and is written by every successful onUpdate.
            _properties["header"] = CreateProperty<string>(new PropertyDefinition("header", "", DevicePropertyType.STRING));

            // The loop runs i from 1 to 10, and the :00 format pads i to two digits. So i = 3
            // makes I03, B03 and V03, and i = 10 makes I10, B10 and V10. These are exactly the
            // keys that updateButton, onUpdate and onClear build or name.
            for (int i = 1; i < 11; i++)
            {
                _properties[$"I{i:00}"] = CreateProperty<string>(new PropertyDefinition($"I{i:00}", "", DevicePropertyType.STRING));

                _properties[$"B{i:00}"] = CreateProperty<string>(new PropertyDefinition($"B{i:00}", "", DevicePropertyType.STRING));

                _properties[$"V{i:00}"] = CreateProperty<bool>(new PropertyDefinition($"V{i:00}", "", DevicePropertyType.BOOLEAN));
            }

            //--------------
        }

        /// <summary>Process Commands from User</summary>
        /// <param name="command">Command String</param>
        /// <param name="parameters">Array of Parameter Strings</param>
        /// <returns>Operation Result to be Processed</returns>
        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            // The log shows only the first parameter, or an empty string when the array has no
            // entries. parameters is read here, before the try block, so it is expected to be
            // non-null.
            onConsole($"DoCommand C:{command} P:{(parameters.Length > 0 ? parameters[0] : "")}");

            // While unlicensed, every command, PIN input included, is rejected with a FAIL result
            // and no other processing.
            if (!_license.isLicensed)
                return new OperationResult(OperationResultCode.FAIL, "License Expired");

            try
            {
                // When a PIN is active, processUiInputsPinCode sees each command first. A false
                // result returns FAIL here, so a button command acts only after it returns true.
                if (_enabledPin)
                    if (!processUiInputsPinCode(command, parameters))
                        return new OperationResult(OperationResultCode.FAIL, "Invalid Pin Code");

                // Commands other than button01 to button10 match no case, take no action and still
                // reach the SUCCESS return.
                switch (command)
                {
                    // Commands from the tile use the same adjustMode path as the ButtonNNPress
                    // operations, so both are subject to the same license and enabled checks.
                    case "button01":
                        adjustMode(1); break;

                    case "button02":
                        adjustMode(2); break;

                    case "button03":
                        adjustMode(3); break;

                    case "button04":
                        adjustMode(4); break;

                    case "button05":
                        adjustMode(5); break;

                    case "button06":
                        adjustMode(6); break;

                    case "button07":
                        adjustMode(7); break;

                    case "button08":
                        adjustMode(8); break;

                    case "button09":
                        adjustMode(9); break;

                    case "button10":
                        adjustMode(10); break;
                }
            }
            catch (Exception e)
            {
                // An exception in PIN handling or in a button handler is logged here, and the
                // method then continues to the SUCCESS return below.
                onException($"DoCommand", e);
            }

            // SUCCESS is returned for handled, unmatched and failed-with-exception commands alike.
            // Only the license and PIN checks produce FAIL.
            return new OperationResult(OperationResultCode.SUCCESS);
        }
        #region +++++++++++++++ Event Functions

        /// <summary>Buttons Enable</summary>
        [ProgrammableOperation("Buttons Enable")]
        public void ButtonsEnable()
        {
            // Logs the current enabled and license state before the guard, so ignored calls still
            // leave a trace.
            onConsole($"Enable E:{_isEnabled} L:{_license.isLicensed}");

            // Returning when already enabled stops the Buttons Enabled event and the saved setting
            // from repeating. Connect relies on this guard by flipping _isEnabled first.
            if (!_license.isLicensed || _isEnabled)
                return;
            
            // _isEnabled is set before onUpdate, so secIcon and mainStatus already reflect the
            // enabled state when they are written.
            _isEnabled = true;

            // With a PIN, the keypad and check sections are shown and the controls hidden; without
            // one, the controls are shown directly. During Connect, this runs before the saved PIN
            // is read, so the sections may be set from the earlier PIN state.
            displaySections(_enabledPin, _enabledPin, false, !_enabledPin);

            // Pushes the new section flags and status text to the tile before subscribers of
            // Buttons Enabled run.
            onUpdate();

            //--------------

            ButtonEnabled?.Invoke();
            {
                // The stored value is what Connect reads back as isEnabled on the next start.
                SaveSetting("isEnabled", true);
            }
        }

        /// <summary>Buttons Disable</summary>
        [ProgrammableOperation("Buttons Disable")]
        public void ButtonsDisable()
        {
            // Logs the state before the guard, as ButtonsEnable does.
            onConsole($"Disable E:{_isEnabled} L:{_license.isLicensed}");

            // Returning when already disabled keeps the Buttons Disabled event and the save from
            // repeating, just as in ButtonsEnable.
            if (!_license.isLicensed || !_isEnabled)
                return;

            // Cleared before onUpdate, so onUpdate writes mainStatus as Disabled and sets secIcon
            // to the yellow icon name.
            _isEnabled = false;

            // All four sections are hidden, so no keypad, check, save or button controls show
            // while disabled, whatever the PIN state.
            displaySections(false, false, false, false);

            // The V values written by onUpdate now come out false for every button, because
            // _showControls is false.
            onUpdate();

            //--------------

            ButtonDisabled?.Invoke();
            {
                // Stores false so that Connect restores the tile as disabled on the next start.
                SaveSetting("isEnabled", false);
            }
        }

        /// <summary>Button 01 Pressed</summary>
        [ProgrammableOperation("Button 01 Press")]
        public void Button01Press()
        {
            // A press from a program goes through adjustMode like a command from the tile, so it
            // is ignored while unlicensed or disabled.
            adjustMode(1);
        }

        /// <summary>Button 02 Pressed</summary>
        [ProgrammableOperation("Button 02 Press")]
        public void Button02Press()
        {
            // Same path as Button01Press for button 2. There is no PIN check here, unlike
            // DoCommand.
            adjustMode(2);
        }

        /// <summary>Button 03 Pressed</summary>
        [ProgrammableOperation("Button 03 Press")]
        public void Button03Press()
        {
            // Raises Button 03 Pressed through adjustMode, subject to the same checks.
            adjustMode(3);
        }

        /// <summary>Button 04 Pressed</summary>
        [ProgrammableOperation("Button 04 Press")]
        public void Button04Press()
        {
            // Raises Button 04 Pressed through adjustMode, subject to the same checks.
            adjustMode(4);
        }

        /// <summary>Button 05 Pressed</summary>
        [ProgrammableOperation("Button 05 Press")]
        public void Button05Press()
        {
            // Raises Button 05 Pressed through adjustMode, subject to the same checks.
            adjustMode(5);
        }

        /// <summary>Button 06 Pressed</summary>
        [ProgrammableOperation("Button 06 Press")]
        public void Button06Press()
        {
            // Raises Button 06 Pressed through adjustMode, subject to the same checks.
            adjustMode(6);
        }

        /// <summary>Button 07 Pressed</summary>
        [ProgrammableOperation("Button 07 Press")]
        public void Button07Press()
        {
            // Raises Button 07 Pressed through adjustMode, subject to the same checks.
            adjustMode(7);
        }

        /// <summary>Button 08 Pressed</summary>
        [ProgrammableOperation("Button 08 Press")]
        public void Button08Press()
        {
            // Raises Button 08 Pressed through adjustMode, subject to the same checks.
            adjustMode(8);
        }

        /// <summary>Button 09 Pressed</summary>
        [ProgrammableOperation("Button 09 Press")]
        public void Button09Press()
        {
            // Raises Button 09 Pressed through adjustMode, subject to the same checks.
            adjustMode(9);
        }

        /// <summary>Button 10 Pressed</summary>
        [ProgrammableOperation("Button 10 Press")]
        public void Button10Press()
        {
            // Raises Button 10 Pressed through adjustMode, subject to the same checks.
            adjustMode(10);
        }

        /// <summary>Last Button Pressed</summary>
        int _lastButton { get; set; }

        /// <summary>Adjust Mode Setting</summary>
        /// <param name="button">Button Selected</param>
        private void adjustMode(int button)
        {
            // The log line runs before the guard, so dropped presses are still recorded with the
            // license and enabled state.
            onConsole($"Button {button} B:{button} E:{_isEnabled} L:{_license.isLicensed}");

            // A press while unlicensed or disabled raises no event. Whether the button has text is
            // not checked, so a program can still trigger a hidden button while the tile is
            // enabled.
            if (!_license.isLicensed || !_isEnabled)
                return;

            // Each number from 1 to 10 maps to its own event, and any other number matches no case
            // and raises nothing.
            switch (button)
            {
                case 1:
                    // The null-conditional invoke skips the call when no handler is attached, so a
                    // press with no program bound does nothing.
                    Button01Pressed?.Invoke();
                    break;

                case 2:
                    Button02Pressed?.Invoke();
                    break;

                case 3:
                    Button03Pressed?.Invoke();
                    break;

                case 4:
                    Button04Pressed?.Invoke();
                    break;

                case 5:
                    Button05Pressed?.Invoke();
                    break;

                case 6:
                    Button06Pressed?.Invoke();
                    break;

                case 7:
                    Button07Pressed?.Invoke();
                    break;

                case 8:
                    Button08Pressed?.Invoke();
                    break;

                case 9:
                    Button09Pressed?.Invoke();
                    break;

                case 10:
                    // Button 10 is the highest index. Values above 10 fall out of the switch
                    // without an event.
                    Button10Pressed?.Invoke();
                    break;
            }
        }

        #endregion
        #region +++++++++++++++ String Processing

        /// <summary>On Strings from Driver</summary>
        /// <param name="key">JSON Parameter</param>
        /// <param name="value">JSON Value</param>
        protected override void onStrings(string key, string value)
        {
            // Base processing runs first, then this switch stores the tile's own keys. Keys that
            // match no case here are left to the base class alone.
            base.onStrings(key, value);

            // This method only stores values and does not call onUpdate itself. The tile shows
            // them at the next onUpdate, for example from Connect or an enable or disable call.
            switch (key)
            {
                case "button01Text":
                    // An empty value here hides button 1 at the next update, even if an icon is
                    // set.
                    _button1 = value;
                    break;

                case "button02Text":
                    _button2 = value;
                    break;

                case "button03Text":
                    _button3 = value;
                    break;

                case "button04Text":
                    _button4 = value;
                    break;

                case "button05Text":
                    _button5 = value;
                    break;

                case "button06Text":
                    _button6 = value;
                    break;

                case "button07Text":
                    _button7 = value;
                    break;

                case "button08Text":
                    _button8 = value;
                    break;

                case "button09Text":
                    _button9 = value;
                    break;

                case "button10Text":
                    _button10 = value;
                    break;

                case "button01Icon":
                    _icon1 = value;
                    break;

                case "button02Icon":
                    _icon2 = value;
                    break;

                case "button03Icon":
                    _icon3 = value;
                    break;

                case "button04Icon":
                    _icon4 = value;
                    break;

                case "button05Icon":
                    _icon5 = value;
                    break;

                case "button06Icon":
                    _icon6 = value;
                    break;

                case "button07Icon":
                    _icon7 = value;
                    break;

                case "button08Icon":
                    _icon8 = value;
                    break;

                case "button09Icon":
                    _icon9 = value;
                    break;

                case "button10Icon":
                    _icon10 = value;
                    break;

                // The header feeds both the header property and mainStatus while the tile is
                // enabled.
                case "pageHeader":
                    _header = value;
                    break;

                // The tile icon is written to mainIcon on every successful onUpdate.
                case "tileIcon":
                    _tileicon = value;
                    break;
            }
        }

        #endregion
        #endregion
        #region --------------- Initialization

        /// <summary>Extension Connected</summary>
        public override void Connect()
        {
            // Logs the start of connection before the license is linked or state is restored.
            onConsole("Connect");

            //------------

            Connected = true;

            // The license is linked before the enable or disable call below, because both return
            // early when unlicensed.
            _license.Link(_licenseKey);

            // _initializing must be false before the enable or disable call, because onUpdate
            // skips all writes while it is true.
            _initializing = false;
            _isInitialized = true;

            try
            {
                // With no saved setting the extension starts enabled. ButtonsEnable and ButtonsDisable
                // ignore a state that is already set, so the opposite state is set first.
                bool savedEnabled = getSetting<bool>("isEnabled", true);
                // Example: a saved true sets _isEnabled to false, so ButtonsEnable passes its
                // guard, raises Buttons Enabled and saves true again. A saved false sets it to
                // true, so ButtonsDisable passes its guard.
                _isEnabled = !savedEnabled;

                // Whichever operation runs also raises its programmable event during Connect, so
                // programs bound to those events react at startup.
                if (savedEnabled)
                    ButtonsEnable();
                else
                    ButtonsDisable();
                // Restores the saved value even when the call above returned early, for example
                // while unlicensed, so _isEnabled never stays inverted.
                _isEnabled = savedEnabled;

                // The saved PIN applies when one was stored; otherwise the Starting PIN Code does.
                _currentPin = getSetting<string>("currentPin", _initialPin);

                // A null or empty PIN turns PIN entry off, so only the controls are shown when
                // enabled.
                _enabledPin = !string.IsNullOrEmpty(_currentPin);

                // The sections are set again from the PIN state just loaded. When a PIN exists,
                // the keypad and check sections are shown and the controls are hidden; without a
                // PIN, only the controls are shown. A disabled tile shows none, as after Disable.
                displaySections(_isEnabled && _enabledPin, _isEnabled && _enabledPin, false, _isEnabled && !_enabledPin);

                // Commits the section flags and status computed from the restored enabled and PIN
                // state.
                onUpdate();
            }
            catch (Exception e)
            {
                // A failure while restoring state is logged here. Connected and the license link,
                // both set before the try block, are kept.
                onException("Connect", e);
            }
        }

        #endregion
        #region --------------- Screen Updates

        /// <summary>Not Licensed or Not Connected Needs Data Cleared from User</summary>
        /// <param name="message">Error List</param>
        protected override void onClear(string message)
        {
            ((PropertyValue<bool>)_properties["keypad"]).Value = false;

            ((PropertyValue<bool>)_properties["pin"]).Value = false;

            ((PropertyValue<bool>)_properties["save"]).Value = false;

            ((PropertyValue<bool>)_properties["V01"]).Value = false;

            ((PropertyValue<bool>)_properties["V02"]).Value = false;

            ((PropertyValue<bool>)_properties["V03"]).Value = false;

            ((PropertyValue<bool>)_properties["V04"]).Value = false;

            ((PropertyValue<bool>)_properties["V05"]).Value = false;

            ((PropertyValue<bool>)_properties["V06"]).Value = false;

            ((PropertyValue<bool>)_properties["V07"]).Value = false;

            ((PropertyValue<bool>)_properties["V08"]).Value = false;

            ((PropertyValue<bool>)_properties["V09"]).Value = false;

            ((PropertyValue<bool>)_properties["V10"]).Value = false;

            ((PropertyValue<string>)_properties["pinCode"]).Value = message;
        }

        /// <summary>Update Functions With Changes to Send to User Extension</summary>
        protected override void onUpdate()
        {
            // Any exception while writing properties is logged by onException, and Commit is then
            // skipped for this call.
            try
            {
                // Both log lines run before the guard, so the console shows why an update was
                // skipped.
                onConsole($"onUpdate {_initializing}:{_hasError}");

                onConsole($"onUpdate K:{_showPin} P:{_showCheck} S:{_showSave} C:{_showControls}");

                // Nothing is written while an error is flagged or during initialization, so the
                // properties keep their earlier values, such as the cleared ones from onClear.
                if (_hasError || _initializing) return;

                ((PropertyValue<bool>)_properties["keypad"]).Value = _showPin;

                ((PropertyValue<bool>)_properties["pin"]).Value = _showCheck;

                ((PropertyValue<bool>)_properties["save"]).Value = _showSave;

                ((PropertyValue<bool>)_properties["V01"]).Value = _showControls && !string.IsNullOrEmpty(_button1);

                ((PropertyValue<bool>)_properties["V02"]).Value = _showControls && !string.IsNullOrEmpty(_button2);

                ((PropertyValue<bool>)_properties["V03"]).Value = _showControls && !string.IsNullOrEmpty(_button3);

                ((PropertyValue<bool>)_properties["V04"]).Value = _showControls && !string.IsNullOrEmpty(_button4);

                ((PropertyValue<bool>)_properties["V05"]).Value = _showControls && !string.IsNullOrEmpty(_button5);

                ((PropertyValue<bool>)_properties["V06"]).Value = _showControls && !string.IsNullOrEmpty(_button6);

                ((PropertyValue<bool>)_properties["V07"]).Value = _showControls && !string.IsNullOrEmpty(_button7);

                ((PropertyValue<bool>)_properties["V08"]).Value = _showControls && !string.IsNullOrEmpty(_button8);

                ((PropertyValue<bool>)_properties["V09"]).Value = _showControls && !string.IsNullOrEmpty(_button9);

                ((PropertyValue<bool>)_properties["V10"]).Value = _showControls && !string.IsNullOrEmpty(_button10);

                // Example: with _showControls true, _icon4 set and _button4 empty, updateButton(4,
                // ...) writes I04 and an empty B04 and sets V04 to false. An icon alone never
                // shows a button.
                updateButton(1, _icon1, _button1);

                updateButton(2, _icon2, _button2);

                updateButton(3, _icon3, _button3);

                updateButton(4, _icon4, _button4);

                updateButton(5, _icon5, _button5);

                updateButton(6, _icon6, _button6);

                updateButton(7, _icon7, _button7);

                updateButton(8, _icon8, _button8);

                updateButton(9, _icon9, _button9);

                updateButton(10, _icon10, _button10);

                //--------------

                ((PropertyValue<string>)_properties["mainIcon"]).Value = _tileicon;

                ((PropertyValue<string>)_properties["secIcon"]).Value = _isEnabled ? "" : "icRemoteButtonYellow";

                ((PropertyValue<string>)_properties["mainStatus"]).Value = _isEnabled ? _header : "Disabled";

                ((PropertyValue<string>)_properties["header"]).Value = _header;

                // Sends the property values set above to the tile. Values set without a later
                // Commit stay unsent.
                Commit();
            }
            catch (Exception e)
            {
                // If an exception occurs before Commit, values written so far in this call are not
                // committed here.
                onException($"onUpdate", e);
            }
        }

        /// <summary>
        /// Writes the icon, text and visibility for one button index. mode is formatted to two
        /// digits, so 7 gives I07, B07 and V07. Visibility needs both the controls section shown
        /// and non-empty text.
        /// </summary>
        void updateButton(int mode, string icon, string text)
        {
            ((PropertyValue<string>)_properties[$"I{mode:00}"]).Value = icon;

            ((PropertyValue<string>)_properties[$"B{mode:00}"]).Value = text;

            ((PropertyValue<bool>)_properties[$"V{mode:00}"]).Value = _showControls && !string.IsNullOrEmpty(text);
        }

        #endregion
    }
}
