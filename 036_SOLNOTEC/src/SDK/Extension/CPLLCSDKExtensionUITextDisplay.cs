/*
 * A text display element for an owner object. The constructor derives property keys from the
 * numeric id. establishProperties registers typed properties under those keys in the owner's
 * Properties table, and createUI builds one markup line that refers to the same keys. initializeUI
 * and updateUI then write values into those properties. establishProperties must run before any
 * initializeUI or updateUI call, because those methods cast whatever the key lookup returns. The
 * lines count decides which of the up to three line properties exist and get written.
 */
using Crestron.SimplSharp;
using System;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUITextDisplay: CPLLCSDKExtensionUIBase
    {
        private const string UIX = "CPLLCSDKXUIDisplayText";

        public const int totalIDs = 1;
        public Action onButtonPressed;
        public string prID { get; set; }
        public string prText { get; set; }
        public string prLine1 { get; set; }
        public string prLine2 { get; set; }
        public string prLine3 { get; set; }
        public string prVisible { get; set; }
        public string prEnable { get; set; }
        private int _lines { get; set; }
        private Boolean _hasVisible { get; set; } = true;
        private Boolean _hasEnable { get; set; } = true;

        public CPLLCSDKExtensionUITextDisplay(ICPLLCOwner owner, int id, int lines = 0)
        {
            _owner = owner;
            _id = id;
            // Zero or a negative value means no line properties, and any value above 3 acts like
            // 3.
            _lines = lines;
            // Keys are "dt" plus the id padded to three digits, plus a suffix: id 7 gives "dt007",
            // "dt007L", "dt007V", "dt007E" and "dt0071" to "dt0073". An id above 999 prints all
            // its digits.
            prID = string.Format(@"dt{0:000}", id);
            prText = string.Format(@"dt{0:000}L", id);
            prVisible = string.Format(@"dt{0:000}V", id);
            prEnable = string.Format(@"dt{0:000}E", id);
            prLine1 = string.Format(@"dt{0:000}1", id);
            prLine2 = string.Format(@"dt{0:000}2", id);
            prLine3 = string.Format(@"dt{0:000}3", id);
        }

        public override void Dispose()
        {
            onConsole?.Invoke("CPLLCSDKXUIDisplayText Dispose");
        }

        public override void establishProperties()
        {
            onConsole?.Invoke("CPLLCSDKXUIDisplayText  establishProperties");
            _owner.Properties[prText] = new SOLNOTECProperty<string>(_owner.Entity, prText);
            // Enable and visible are registered whatever flags createUI later receives.
            _owner.Properties[prEnable] = new SOLNOTECProperty<Boolean>(_owner.Entity, prEnable);
            _owner.Properties[prVisible] = new SOLNOTECProperty<Boolean>(_owner.Entity, prVisible);

            // Each line property is registered only when _lines exceeds its index. createUI and
            // initializeUI use the same tests, so the casts never look up a key that was not
            // added.
            if (_lines > 0) { _owner.Properties[prLine1] = new SOLNOTECProperty<string>(_owner.Entity, prLine1); }
            if (_lines > 1) { _owner.Properties[prLine2] = new SOLNOTECProperty<string>(_owner.Entity, prLine2); }
            if (_lines > 2) { _owner.Properties[prLine3] = new SOLNOTECProperty<string>(_owner.Entity, prLine3); }
        }

        public void establishActions(Boolean usePress = true, Boolean hasActions = true, Boolean ignoreType = false)
        {
            onConsole?.Invoke("CPLLCSDKXUIDisplayText establishActions");
        }

        public void establishEvents(Boolean usePress = true, Boolean useEvents = true, Boolean triggerEvent = true)
        {
            // Only logs the three flags through onConsole; no events are registered here.
            onConsole?.Invoke(string.Format("{0} establishEvents {1}:{2}:{3}", UIX, usePress, useEvents, triggerEvent));
        }

        public string createUI(int indent, Boolean hasVisible = true, Boolean hasEnable = true)
        {
            onConsole?.Invoke(string.Format(@"{0}createUi {1:00}:{2}", UIX, _id, indent));
            // These flags stay in effect after createUI returns. updateUI checks _hasEnable, so
            // passing hasEnable false here stops later writes to the enable property. If createUI
            // is never called, both flags keep their default of true.
            _hasEnable = hasEnable;
            _hasVisible = hasVisible;
            return CPLLCSDKUIX.uiBeginOfLine("textdisplay", indent) +
                    CPLLCSDKUIX.uiId(prID) +
                    CPLLCSDKUIX.uititle(prText) +
                    (_lines > 0 ? CPLLCSDKUIX.uiLine1Label(prLine1) : "") +
                    (_lines > 1 ? CPLLCSDKUIX.uiLine2Label(prLine2) : "") +
                    (_lines > 2 ? CPLLCSDKUIX.uiLine3Labe(prLine3) : "") +
                    (_hasVisible ? CPLLCSDKUIX.uiVisible(prVisible) : "") +
                    (_hasEnable ? CPLLCSDKUIX.uiEnabled(prEnable) : "") +
                    CPLLCSDKUIX.uiEndofLine(true);
        }

        public void initializeUI(string label, string line1, string line2 = "", string line3 = "")
        {
            ((SOLNOTECProperty<string>)_owner.Properties[prText]).Value = label;
            // Arguments beyond the line count are dropped: with _lines 1, line2 and line3 are
            // ignored.
            if (_lines > 0) { ((SOLNOTECProperty<string>)_owner.Properties[prLine1]).Value = line1; }
            if (_lines > 1) { ((SOLNOTECProperty<string>)_owner.Properties[prLine2]).Value = line2; }
            if (_lines > 2) { ((SOLNOTECProperty<string>)_owner.Properties[prLine3]).Value = line3; }
        }

        public override void initializeUI(string label, string icon)
        {
            // Only the label is stored; the icon appears only in the log message.
            onConsole?.Invoke("CPLLCSDKXUIDisplayText initializeUI " + label + ":" + icon);
            ((SOLNOTECProperty<string>)_owner.Properties[prText]).Value = label;
        }

        public void initializeUI(string label)
        {
            onConsole?.Invoke("CPLLCSDKXUIDisplayText initializeUI " + label);
            ((SOLNOTECProperty<string>)_owner.Properties[prText]).Value = label;
        }

        public void updateUI(string label, string icon, Boolean visible = true, Boolean enable = true)
        {
            onConsole?.Invoke("CPLLCSDKXUIDisplayText updateUI " + label + ":" + icon);
            // Visibility and enable are written before the label.
            updateUI(visible, enable);
            ((SOLNOTECProperty<string>)_owner.Properties[prText]).Value = label;
        }

        public override void updateUI(Boolean visible = true, Boolean enable = true)
        {
            onConsole?.Invoke(string.Format(@"{0} updateUI {1}:{2}", UIX, visible, enable));
            ((SOLNOTECProperty<Boolean>)_owner.Properties[prVisible]).Value = visible;
            // Visible is written on every call without checking _hasVisible, but enable is written
            // only when createUI allowed it.
            if (_hasEnable) { ((SOLNOTECProperty<Boolean>)_owner.Properties[prEnable]).Value = enable; }
        }
    }
}
