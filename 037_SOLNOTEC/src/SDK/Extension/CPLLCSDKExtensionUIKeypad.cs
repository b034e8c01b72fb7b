/*
 * Builds a numeric keypad widget for the driver UI and keeps the characters typed on it in Value.
 * The constructor derives property, command and event names from the space-stripped keypad type.
 * establishProperties registers the visibility and enable properties, and establishActions
 * registers one action whose key-number parameter is handled by SetKeypadValue. Each press edits
 * Value only when the owner is licensed, and then raises onValueChanged with the whole string.
 */
extern alias ext;
using ext;
using Crestron.DeviceDrivers.EntityModel.Data;
using System;
using static ext.SOLNOTECEnum;

namespace SOLNOTEC.SDK.Extension
{
    // ===========================================================
    // CPLLCSDKExtensionUIKeypad
    // ===========================================================
    public class CPLLCSDKExtensionUIKeypad : CPLLCSDKExtensionUIBase
    {
        /// <summary>
        /// Raised after every handled key with the full accumulated string, not only the key that
        /// was pressed.
        /// </summary>
        public Action<string> onValueChanged;
        string KeypadType { get; set; }
        public string prVisible { get; set; }
        public string prEnable { get; set; }
        public string caCommand { get; set; }
        public string caUiCommand { get; set; }
        public string ceEvent { get; set; }
        /// <summary>
        /// Accumulated keypad text. It starts as null, and both the append branch and the backspace
        /// branch treat null as empty.
        /// </summary>
        public string Value { get; set; }
        // ------------------------------------------------------------
        public CPLLCSDKExtensionUIKeypad(ICPLLCOwner owner, string keypadType, Boolean isNeeded = true)
        {
            Owner = owner;
            this.isNeeded = isNeeded;
            this.KeypadType = keypadType;

            // ---------------------------------------------------------------
            string name = CPLLCSDKUIX.uiRemoveSpaces(KeypadType);
            prVisible = kProp + name + kVisible;
            prEnable = kProp + name + kEnable;
            // The command names use the lower-cased name, while the property names keep the
            // original case.
            caUiCommand = kCommand + name.ToLower();
            // createUI puts this lower-cased name into the widget's command parameter, and
            // establishActions registers the action under it.
            caCommand = kProp + name.ToLower();
            ceEvent = kEvent+ name;

        }
        // --------------------------------------------------------------
        public override void establishProperties()
        {
            onConsole?.Invoke($"[{this.KeypadType}] establishProperties(isNeeded={isNeeded})");
            // Only the enable property depends on isNeeded; the visibility property is registered
            // in either case, though updateUI writes to neither when the keypad is not needed.
            if (isNeeded)
                Owner.Properties[prEnable] = new SOLNOTECProperty<Boolean>(Owner.Entity, prEnable);
            Owner.Properties[prVisible] = new SOLNOTECProperty<Boolean>(Owner.Entity, prVisible);
        }
        // ---------------------------------------------------------------
        public override void establishActions()
        {
            onConsole?.Invoke($"[{this.KeypadType}] establishActions({isNeeded})");
            if (!isNeeded) return;
            // ------------------------------------------------
            SOLNOTECAction.Remove(Owner.Entity, Owner.Actions, caUiCommand);
            Owner.Actions[kKeypad] = new SOLNOTECAction(Owner.Entity, caCommand, caCommand);
            // This single Int64 parameter carries the pressed key number that SetKeypadValue
            // reads.
            Owner.Actions[kKeypad].AddParameter<Int64>(kKeypadId, null, null, null, false, false, null);
            Owner.Actions[kKeypad].Create(false, false);
            Owner.Actions[kKeypad].onExecuted += SetKeypadValue;
        }
        // ---------------------------------------------------------------
        public override void establishEvents(Boolean useEvent = true)
        {
            onConsole?.Invoke($"[{this.KeypadType}] establishEvents(isNeeded={isNeeded})");
            if (!isNeeded) return;
        }
        // ---------------------------------------------------------------
        public string createUI(string text1, string text2, Int32 keypadNumber, Int32 indent = 15)
        {
            onConsole?.Invoke($"[{this.KeypadType}.createUI] (keypadNumber/indent)  -->({keypadNumber}/{indent})");
            //
            string t1 = string.IsNullOrEmpty(text1) ? "false" : "true";
            string t2 = string.IsNullOrEmpty(text2) ? "false" : "true";
            //
            return
            CPLLCSDKUIX.uiBeginOfLine("<bean:dynamic beanId=\"uiTitleKeypad\" type=\"widget\" ", indent) +
                CPLLCSDKUIX.uiId($"SOLNOTECKeypad_{keypadNumber}") +
                "dynamicParams=\"command(" + caCommand + ")\"" +
                //
                CPLLCSDKUIX.uiVisible(prVisible) +
                CPLLCSDKUIX.uiEnabled(prEnable) +
                CPLLCSDKUIX.uiEndofLine(false) +
                CPLLCSDKUIX.uiBeginOfLine(indent + 9) + "<hd_params hasText1=\"" + t1 + "\" text1=\"" + text1 + "\"" + CPLLCSDKUIX.uiEndofLine(false) +
                CPLLCSDKUIX.uiBeginOfLine(indent + 9) + "<hd_params hasText2=\"" + t2 + "\" text2=\"" + text2 + "\"" + CPLLCSDKUIX.uiEndofLine(true);

        }
        // ---------------------------------------------------------------
        public override void initializeUI()
        {
            // Only logs; no property receives an initial value here.
            onConsole?.Invoke($"[{this.KeypadType}.UI] <<add when needed>> (text1/text2/keypadNumber/indent) isNeeded={isNeeded} -->");
        }
        // ---------------------------------------------------------------
        public override void updateUI(Boolean visible = true, Boolean enable = true)
        {
            onConsole?.Invoke($"[{this.KeypadType}.UI] isNeeded={isNeeded}/visible={visible}/enabled={enable}");
            if (!isNeeded) return;
            ((SOLNOTECProperty<Boolean>)Owner.Properties[prVisible]).Value = visible;
            ((SOLNOTECProperty<Boolean>)Owner.Properties[prEnable]).Value = enable;
        }
        // ---------------------------------------------------------------
        void SetKeypadValue(string action, System.Collections.Generic.IDictionary<string, DriverEntityValue> pms)
        {
            try
            {
                Int64 key = pms[kKeypadId].GetValue<Int64>();
                onConsole.Invoke($"[{this.KeypadType}.press] Key={key} isLicensed={Owner.isLicensed}");
                // When the owner is unlicensed, Value stays untouched and no change is raised.
                if (!Owner.isLicensed) return;
                //
                switch (key)
                {
                    case 10: // Clear Key |#| => Clear out all address and characters
                        Value = string.Empty;
                        break;
                    case 11: // Empty Key |*| => Back Space
                        // Drops the last character: a Value of "123" becomes "12".
                        Value = string.IsNullOrEmpty(Value) ? string.Empty : Value.Substring(0, Value.Length -1);
                        break;
                    default: // Number Keys 0-9
                        // The key is formatted as hexadecimal, so keys 0 to 9 append the same
                        // digit: a Value of "12" with key 5 becomes "125".
                        Value = Value + $"{key:X}";
                        break;
                }
                onValueChanged?.Invoke(Value);
            }
            catch (Exception ex)
            {
                onException.Invoke($"[{this.KeypadType}.press])", ex);
            }
        }
    }
}
