/*
 * Provides a digit keypad control that collects pressed digits into a string. The constructor
 * derives the visibility, enable, command and event names from base_id. establishProperties
 * registers the two bool properties that updateUI later sets. establishActions registers a
 * "keypadInput" action with a long "digit" parameter handled by OnKeypadPress. createUI returns
 * the markup for the keypad and its two labels, and each accepted press edits Value and raises
 * onValueChanged.
 */
using System;
using System.Collections.Generic;
using SOLNOTEC.BaseClass;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.SimplSharp;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIKeypad : CPLLCSDKExtensionUIBase
    {
        public const int totalIDs = 1;
        /// <summary>
        /// Receives the whole collected string after each accepted press, not just the digit
        /// pressed.
        /// </summary>
        public Action<string> onValueChanged;
        private string base_PrVisible;
        private string base_PrEnable;
        private string base_CaCommand;
        private string base_CaUiCommand;
        private string base_CeEvent;
        /// <summary>
        /// Starts as null; the first appended digit becomes the whole value, since concatenating
        /// null with a string treats null as empty.
        /// </summary>
        private string value;

        public CPLLCSDKExtensionUIKeypad(ICPLLCOwner owner, SOLNOTECBaseDevice device, int id)
        {
            this.owner = owner;
            this.device = device;
            coverType = this.device.coverType;
            this.id = id;
            // Visibility and enable take base_id with a V or E suffix; the command, UI command and
            // event share base_id itself.
            prVisible = $"{base_id}V";
            prEnable = $"{base_id}E";
            caUiCommand = $"{base_id}";
            caCommand = $"{base_id}";
            ceEvent = $"{base_id}";
        }

        public string prVisible { get =>  base_PrVisible;  set =>  base_PrVisible = value; }
        public string prEnable { get =>  base_PrEnable;  set =>  base_PrEnable = value; }
        public string caCommand { get =>  base_CaCommand;  set =>  base_CaCommand = value; }
        public string caUiCommand { get =>  base_CaUiCommand;  set =>  base_CaUiCommand = value; }
        public string ceEvent { get =>  base_CeEvent;  set =>  base_CeEvent = value; }
        public string Value { get =>  value;  set =>  this.value = value; }

        public override void establishProperties()
        {
            onConsole?.Invoke("\t\t" + Name + "\tKeypad::establishProperties");
            // updateUI casts these entries to SOLNOTECProperty<bool>, so this method must run
            // before updateUI or its lookups fail.
            owner.Properties[prEnable] = new SOLNOTECProperty<bool>(owner, prEnable, null, null, null, null, false, true, false);
            owner.Properties[prVisible] = new SOLNOTECProperty<bool>(owner, prVisible, null, null, null, null, false, true, false);
        }

        public override void establishActions()
        {
            onConsole?.Invoke("\t\t" + Name + "\tKeypad::establishActions");
            // Removes any action already registered under caUiCommand, which equals caCommand,
            // before the new action is created under that name.
            SOLNOTECAction.Remove(owner, caUiCommand);
            owner.Actions["keypadInput"] = new SOLNOTECAction(owner, caCommand, caCommand);
            // The digit parameter is declared as long, matching how OnKeypadPress reads it.
            owner.Actions["keypadInput"].AddParameter<long>("digit");
            owner.Actions["keypadInput"].Create();
            owner.Actions["keypadInput"].onExecuted += OnKeypadPress;
        }

        /// <summary>
        /// Registers no events; the keypad reports input only through the action handler.
        /// </summary>
        public override void establishEvents(bool useEvent = true)
        {
            onConsole?.Invoke("\t\t" + Name + "\tKeypad::establishEvents");
        }

        #region UI Work

        public string createUI(string text1, string text2, int indent = 15)
        {
            onConsole?.Invoke(string.Format("{0}\t{1}\tKeypad::createUI: Extension UI ID is {2}\tindent = {3}", "\t\t", Name, base_id, indent));
            // Each label picks one of two markup prefixes depending on whether its text is empty;
            // the text is still written, as an empty quoted string when empty.
            string text1Form = (string.IsNullOrEmpty(text1) ? "xB,$00" : "xS,");
            string text2Form = (string.IsNullOrEmpty(text2) ? "xB,$00" : "xS,");
            // Emits three lines: the keypad with its ID, command binding and visibility and enable
            // properties, then the left and right label lines indented 9 further (24 with the
            // default indent of 15). Only the last line passes true to uiEndofLine.
            return CPLLCSDKUIX.uiBeginOfLine("xK", indent) + CPLLCSDKUIX.uiId(string.Format("{0}", base_id)) + ",$00,\"" + caCommand + ':' + "[*]\"" + CPLLCSDKUIX.uiVisible(prVisible) + CPLLCSDKUIX.uiEnabled(prEnable) +
                CPLLCSDKUIX.uiEndofLine(false) + CPLLCSDKUIX.uiBeginOfLine(indent + 9) + "xML,$01," + text1Form + '"' + text1 + '"' + ':' + "[*]\"" + CPLLCSDKUIX.uiEndofLine(false) +
                CPLLCSDKUIX.uiBeginOfLine(indent + 9) + "xMR,$01," + text2Form + '"' + text2 + '"' + ':' + "[*]\"" + CPLLCSDKUIX.uiEndofLine(true);
        }

        public override void initializeUI()
        {
            onConsole?.Invoke("\t\t" + Name + "\tKeypad::initializeUI");
        }

        public override void updateUI(bool visible = true, bool enable = true)
        {
            onConsole?.Invoke(string.Format("{0}\t{1}\tKeypad::updateUI: visible = {2}\tenable = {3}", "\t\t", Name, visible, enable));
            ((SOLNOTECProperty<bool>)owner.Properties[prVisible]).Value = visible;
            ((SOLNOTECProperty<bool>)owner.Properties[prEnable]).Value = enable;
        }

        #endregion

        #region Actions

        private void OnKeypadPress(string actionId, IDictionary<string, DriverEntityValue> parameters)
        {
            try
            {
                // A missing "digit" entry throws KeyNotFoundException, which is caught below and
                // reported through onException.
                long num = parameters["digit"].GetValue<long>();
                onConsole?.Invoke(string.Format("{0}\t{1}\tKeypad::OnKeypadPress: digit = {2}\tisLicensed is {3}", "\t\t", Name, num, owner.isLicensed));
                // When unlicensed, the press is dropped: Value is left unchanged and
                // onValueChanged is not raised.
                if (!owner.isLicensed)
                {
                    return;
                }
                // 10 clears, 11 removes the last character, and any other number is appended as
                // decimal text. For example, starting from "12", pressing 3 gives "123", then 11
                // gives "12", then 10 gives "". A value such as 25 would append two characters.
                switch (num)
                {
                    case 10:
                        Value = string.Empty;
                        break;

                    case 11:
                        // The null-or-empty check keeps Substring from being called with length -1
                        // when there is nothing to remove.
                        Value = (string.IsNullOrEmpty(Value) ? string.Empty : Value.Substring(0, Value.Length - 1));
                        break;

                    default:
                        Value = Value + $"{num}";
                        break;
                }
                onValueChanged?.Invoke(Value);
            }
            catch (Exception exception)
            {
                onException?.Invoke("\t\t" + Name + "\tKeypad::OnKeypadPress\tRunTime Error", exception);
            }
        }

        #endregion
    }
} 
