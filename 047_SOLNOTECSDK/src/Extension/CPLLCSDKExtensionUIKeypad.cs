namespace SOLNOTEC.SDK.Extension
{
    using SOLNOTEC.BaseClass;
    using Crestron.DeviceDrivers.EntityModel.Data;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Defines the <see cref="CPLLCSDKExtensionUIKeypad" />
    /// </summary>
    public class CPLLCSDKExtensionUIKeypad : CPLLCSDKExtensionUIBase
    {
        /// <summary>
        /// Defines the totalIDs
        /// </summary>
        public const int totalIDs = 1;

        /// <summary>
        /// Defines the onValueChanged
        /// </summary>
        public Action<string> onValueChanged;

        /// <summary>
        /// Defines the <see cref="prVisible" />
        /// </summary>
        private string _prVisible;

        /// <summary>
        /// Defines the <see cref="prEnable" />
        /// </summary>
        private string _prEnable;

        /// <summary>
        /// Defines the <see cref="caCommand" />
        /// </summary>
        private string _caCommand;

        /// <summary>
        /// Defines the <see cref="caUiCommand" />
        /// </summary>
        private string _caUiCommand;

        /// <summary>
        /// Defines the <see cref="ceEvent" />
        /// </summary>
        private string _ceEvent;

        /// <summary>
        /// Defines the <see cref="Value" />
        /// </summary>
        private string _value;

        /// <summary>
        /// Initializes a new instance of the <see cref="CPLLCSDKExtensionUIKeypad"/> class.
        /// </summary>
        /// <param name="owner">The owner<see cref="ICPLLCOwner"/></param>
        /// <param name="device">The device<see cref="SOLNOTECBaseDevice"/></param>
        /// <param name="id">The id<see cref="int"/></param>
        public CPLLCSDKExtensionUIKeypad(ICPLLCOwner owner, SOLNOTECBaseDevice device, int id)
        {
            // To avoid repetitive calls to Owner for PassthruMethodX, it is initialize right away.
            _ = Owner(owner);

            // Reference to the the device types.
            _ = Device(device);

            // To definitively test the template system.
            _ = CoverType(Device().coverType);

            // This avoids the primary call to Owner for the root of each object.
            _ = ID(id);

            // Base prVisible and prEnable; ie. Light1.prVisible
            prVisible = string.Format("{0}.prVisible", IDName());
            // Each name is prefixed with IDName(). For example, an IDName of Light1 yields
            // Light1.prEnable.
            prEnable = string.Format("{0}.prEnable", IDName());

            // Decalre base Action and Event.
            caUiCommand = string.Format("{0}.caShowKeyPad", IDName());
            // caUiCommand is only used to remove a prior action. caCommand is the action actually
            // registered and referenced by the UI markup.
            caCommand = string.Format("{0}.caKeyPad", IDName());
            ceEvent = string.Format("{0}.ceValueChanged", IDName());
        }

        /// <summary>
        /// Gets or sets the prVisible
        /// </summary>
        public string prVisible { get => _prVisible; set => _prVisible = value; }

        /// <summary>
        /// Gets or sets the prEnable
        /// </summary>
        public string prEnable { get => _prEnable; set => _prEnable = value; }

        /// <summary>
        /// Gets or sets the caCommand
        /// </summary>
        public string caCommand { get => _caCommand; set => _caCommand = value; }

        /// <summary>
        /// Gets or sets the caUiCommand
        /// </summary>
        public string caUiCommand { get => _caUiCommand; set => _caUiCommand = value; }

        /// <summary>
        /// Gets or sets the ceEvent
        /// </summary>
        public string ceEvent { get => _ceEvent; set => _ceEvent = value; }

        /// <summary>
        /// Gets or sets the Value
        /// </summary>
        public string Value { get => _value; set => _value = value; }

        /// <summary>
        /// The establishProperties
        /// </summary>
        public override void establishProperties()
        {
            onConsole?.Invoke("SOLNOTEC:: [" + Name + "] Establish Properties.");
            // Both properties are bool-typed. updateUI casts them back to SOLNOTECProperty<bool>,
            // so changing the type here breaks that cast.
            _ = Owner().Properties[prEnable] = new SOLNOTECProperty<bool>(Owner().Entity, prEnable, null, null, null, null, false, true);
            _ = Owner().Properties[prVisible] = new SOLNOTECProperty<bool>(Owner().Entity, prVisible, null, null, null, null, false, true);
        }

        /// <summary>
        /// The establishActions
        /// </summary>
        public override void establishActions()
        {
            onConsole?.Invoke("SOLNOTEC:: [" + Name + "] Establish Actions.");

            // Reset Base Action.
            SOLNOTECAction.Remove(Owner().Entity, Owner().Actions, caUiCommand);

            // Base-Action Only.  One-Way
            Owner().Actions[Constants.DigitalKey.caKeypad] = new SOLNOTECAction(Owner().Entity, caCommand, caCommand);
            // The parameter is declared as long, matching how OnKeypadAction reads it.
            _ = Owner().Actions[Constants.DigitalKey.caKeypad].AddParameter<long>(Constants.DigitalKey.pmKeyPad);
            _ = Owner().Actions[Constants.DigitalKey.caKeypad].Create();
            // Removing the old action before recreating it means repeated establishActions calls
            // do not leave a stale action behind.
            Owner().Actions[Constants.DigitalKey.caKeypad].onExecuted += OnKeypadAction;
        }

        /// <summary>
        /// The establishEvents
        /// </summary>
        /// <param name="useEvent">The useEvent<see cref="bool"/></param>
        public override void establishEvents(bool useEvent = true)
        {
            onConsole?.Invoke("SOLNOTEC:: [" + Name + "] Establish Events.");
        }

        /// <summary>
        /// The createUI
        /// </summary>
        /// <param name="text1">The text1<see cref="string"/></param>
        /// <param name="text2">The text2<see cref="string"/></param>
        /// <param name="indent">The indent<see cref="int"/></param>
        /// <returns>The <see cref="string"/></returns>
        public string createUI(string text1, string text2, int indent = 15)
        {
            onConsole?.Invoke(string.Format("SOLNOTEC:: [{0}:CreateUI] Entity [{1}]; UIAttribute [{2}]; ident [{3}]", GetType().Name, Name, IDName(), indent));

            // With "text" empty strings get set to "<empty/>"
            string fbText1 = string.IsNullOrEmpty(text1) ? "<empty/>" : "Text";
            string fbText2 = string.IsNullOrEmpty(text2) ? "<empty/>" : "Text";

            // This line reads prVisible and prEnable, so establishProperties must have registered
            // them before updateUI runs.
            return SDKUIObjects.CPLLCSDKUIX.uiBeginOfLine("Keypad", indent) + SDKUIObjects.CPLLCSDKUIX.uiId(string.Format("{0}", IDName())) + " uSmartObjectAction=\"" + caCommand + "\"" + SDKUIObjects.CPLLCSDKUIX.uiVisible(prVisible) + SDKUIObjects.CPLLCSDKUIX.uiEnabled(prEnable) + SDKUIObjects.CPLLCSDKUIX.uiEndofLine() +
                SDKUIObjects.CPLLCSDKUIX.uiBeginOfLine(indent + 9) + " text=\"" + fbText1 + "\" action=\"" + text1 + "\"" + SDKUIObjects.CPLLCSDKUIX.uiEndofLine() +
                SDKUIObjects.CPLLCSDKUIX.uiBeginOfLine(indent + 9) + " text=\"" + fbText2 + "\" action=\"" + text2 + "\"" + SDKUIObjects.CPLLCSDKUIX.uiEndofLine(true);
        }

        /// <summary>
        /// The initializeUI
        /// </summary>
        public override void initializeUI()
        {
            onConsole?.Invoke("SOLNOTEC:: [" + Name + "] Initializing UI FeedBack.");
        }

        /// <summary>
        /// Updates the UI per ICPLLCProperty.
        /// </summary>
        /// <param name="visible">The visible<see cref="bool"/></param>
        /// <param name="enable">The enable<see cref="bool"/></param>
        public override void updateUI(bool visible = true, bool enable = true)
        {
            onConsole?.Invoke(string.Format("SOLNOTEC:: [{0}:UpdateUI] Entity [{1}]; Visible [{2}]; Enable [{3}]", GetType().Name, Name, visible, enable));

            ((SOLNOTECProperty<bool>)Owner().Properties[prVisible]).Value = visible;
            ((SOLNOTECProperty<bool>)Owner().Properties[prEnable]).Value = enable;
        }

        /// <summary>
        /// The OnKeypadAction
        /// </summary>
        /// <param name="str">The str<see cref="string"/></param>
        /// <param name="prs">The prs<see cref="IDictionary{string, DriverEntityValue}"/></param>
        private void OnKeypadAction(string str, IDictionary<string, DriverEntityValue> prs)
        {
            try
            {
                long value = prs[Constants.DigitalKey.pmKeyPad].GetValue<long>();
                onConsole?.Invoke(string.Format("SOLNOTEC:: [{0}:OnKeypadAction] Entity [{1}]; Value [{2}]; isLicensed [{3}]", GetType().Name, Name, value, Owner().isLicensed));

                // Without a license the key press is logged but ignored, and onValueChanged does
                // not fire.
                if (!Owner().isLicensed)
                {
                    return;
                }

                // Key codes 10 and 11 mean clear and backspace. Every other value is appended as
                // its decimal text.
                if (value == 10)
                {
                    // Clear the entry.
                    Value = string.Empty;
                }
                else if (value == 11)
                {
                    // Remove the last digit.
                    Value = string.IsNullOrEmpty(Value) ? string.Empty : Value.Substring(0, Value.Length - 1);
                }
                else
                {
                    // Appending to a null Value works because string concatenation treats null as
                    // empty. For example, null then 4 then 2 gives "42".
                    Value += string.Format("{0}", value);
                }

                // Listeners get the full entry text after every accepted key, including clear and
                // backspace.
                onValueChanged?.Invoke(Value);
            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTEC:: [" + Name + "] Feedback to CresnetBridge failed.", ex);
            }
        }
    }
}
