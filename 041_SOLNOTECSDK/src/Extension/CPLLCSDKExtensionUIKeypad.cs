/*
 * A numeric keypad that builds up a string in Value from key presses. The constructor derives
 * property and action names from the numeric id. establishProperties creates the visible and
 * enable properties. establishActions registers a command taking a long "args" whose handler edits
 * Value and raises onValueChanged. createUI emits the keypad element with two optional function
 * buttons. updateUI casts the properties, so establishProperties must run first.
 */
using System;
using System.Collections.Generic;

using Crestron.DeviceDrivers.EntityModel.Interfaces;

using Crestron.DeviceDrivers.EntityModel.Networking;
using Crestron.DeviceDrivers.EntityModel.Data;

using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.EntityModel;


namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIKeypad : CPLLCSDKExtensionUIBase
    {
        const string UIX = "CPLLCSDKXUIKeypad";
        string _keypadType { get; set; }

        private int _id { get; set; }

        public string prVisible { get; set; }
        public string prEnable { get; set; }

        public string caCommand { get; set; }
        public string caUiCommand { get; set; }
        public string ceEvent { get; set; }

        public string Value { get; set; }

        public System.Action<string> onValueChanged;

        public CPLLCSDKExtensionUIKeypad(ICPLLCOwner owner, string keypadType, int id)
        {
             
            _owner = owner;
            _keypadType = keypadType;
            _id = id;

            // The id is padded to three digits: id 4 gives "kp004V", "kp004E", "kp004" and
            // "setKp004".
            prVisible = $"kp{_id:000}V";
            prEnable = $"kp{_id:000}E";

            caUiCommand = $"setKp{_id:000}";
            caCommand = $"kp{_id:000}";
            ceEvent = $"ce_id:000";

           
        }

 
        public override void establishProperties()
        {
            onConsole?.Invoke("CPLLCSDKXUIKeypad[" + _keypadType + "] establishProperties");

             _owner.Properties[prEnable] = new SOLNOTECProperty<bool>(_owner.Entity, prEnable);
            _owner.Properties[prVisible] = new SOLNOTECProperty<bool>(_owner.Entity, prVisible);
        }


        public override void establishActions()
        {
            onConsole?.Invoke("CPLLCSDKXUIKeypad[" + _keypadType + "] establishActions");


            // set actions 
            SOLNOTECAction.Remove(_owner.Entity,_owner.Actions, caCommand);

            // The action is built by hand so it can carry a long parameter; the parameter is added
            // before Create is called.
            _owner.Actions[caCommand] = new SOLNOTECAction(
                 _owner.Entity,
                 caCommand,
                 caCommand);

            _owner.Actions[caCommand].AddParameter<long>("args");
            _owner.Actions[caCommand].Create();

            _owner.Actions[caCommand].onExecuted += (a, v) =>
            {
                try
                {


                    long key = v["args"].GetValue<long>();
                    onConsole?.Invoke($"{UIX}[{_keypadType}] keypress {key} {_owner.isLicensed}");

                    // While unlicensed, a key press is ignored and Value is left unchanged.
                    if (!_owner.isLicensed)
                        return;


                    // normal 0-9

                    switch (key)
                    {


                        // With Value "12": key 5 gives "125", key 11 gives "12" again, and key 10
                        // gives "". Key 11 on an empty Value stays "". Any other number, including
                        // a negative or multi-digit one, is appended as its full decimal text.
                        case 10:
                            Value = "";
                            break;

                        case 11:
                            Value = (string.IsNullOrEmpty(Value)) ? "" : Value.Substring(0, Value.Length - 1);
                            break;

                        default:
                            Value += $"{key}";
                            break;

                    }



                    // Listeners receive the whole current string after every accepted key press,
                    // not just the key.
                    onValueChanged?.Invoke(Value);
                    

                }
                catch (Exception e)
                { 
                    onException.Invoke($"CPLLCSDKXUIKeypad[{_keypadType}] keypress", e);
                }
            };
        }

        public override void establishEvents(bool useEvent = true)
        {
            onConsole?.Invoke($"{UIX}{_keypadType}] establishEvents");
        }
            

        public string createUI(string text1, string text2, int indent = 15)
        {
            onConsole?.Invoke($"{UIX}[{_keypadType}] createUi {_id}:{indent}");

            // A function button is enabled only when its label is non-empty; the label text itself
            // is inserted unchanged.
            string b1 = string.IsNullOrEmpty(text1) ? "#false" : "#true";
            string b2 = string.IsNullOrEmpty(text2) ? "#false" : "#true";


            // The first line ends without "/>", so the two continuation lines add attributes to
            // the same element, and only the last closes it. With indent 15, the continuation
            // lines start at 24 spaces.
            return CPLLCSDKUIX.uiBeginOfLine("keypad", indent) +
                             CPLLCSDKUIX.uiId($"kp{_id:00}") +
                             "buttonpressaction=\"command:" + caCommand + "\" " +
                             CPLLCSDKUIX.uiVisible(prVisible) + CPLLCSDKUIX.uiEnabled(prEnable) + CPLLCSDKUIX.uiEndofLine(false) +
                             CPLLCSDKUIX.uiBeginOfLine(indent + 9) +
                            "functionbutton1enabled=\"" + b1 + "\" functionbutton1label=\"" + text1 + "\" " + CPLLCSDKUIX.uiEndofLine(false) +
                             CPLLCSDKUIX.uiBeginOfLine(indent + 9) +
                            "functionbutton2enabled=\"" + b2 + "\" functionbutton2label=\"" + text2 + "\" " + CPLLCSDKUIX.uiEndofLine();

        }
        public override void initializeUI()
        {
            onConsole?.Invoke($"{UIX}[" + _keypadType + "] initializeUI");

        }

        public override void updateUI(bool visible = true, bool enable = true)
        {
            onConsole?.Invoke($"{UIX}[{_keypadType}] updateUI {visible}:{enable}");

             ((SOLNOTECProperty<bool>)_owner.Properties[prVisible]).Value = visible;
             ((SOLNOTECProperty<bool>) _owner.Properties[prEnable]).Value = enable;

        }
        
    }
}
