/*
 * Drives one status-and-navigation row: a label, a status text, a status icon and an optional
 * navigation target, with keys built as "sn" plus a three-digit id. Setup mirrors the button row:
 * a string setting is added and read back through owner.nd, properties are created, and an event
 * is registered. createUI then returns markup that names those property keys. establishActions
 * only stores its flag, and no action handlers are registered here. createUI records which
 * visibility and enable properties the markup uses, and updateUI writes only those.
 */
extern alias SimplSharpNewtonsoft;

using System;
using SOLNOTEC.BaseClass;
using SimplSharpNewtonsoft::Newtonsoft.Json;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIStatusNavigation : CPLLCSDKExtensionUIBase
    {
        private const string UIX = "CPLLCSDKXUIStatusNavigation";
        public const int totalIDs = 1;

        public CPLLCSDKUIXButton Value { get; set; }

        public override string ToString() { return (Value.ToString()); }

        public CPLLCSDKExtensionUIStatusNavigation(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKUIXButton button, int id)
        {
            _owner = owner;
            _device = device;
            _type = _device.coverType;
            Value = button;
            _id = id;
            // Setting and event keys use the "sn" prefix, for example "sn007", as does the ceEvent
            // name below, so the event's own name is its key in Events.
            Value.id = string.Format("sn{0:000}", id);
        }

        public override void Dispose()
        {
            onConsole?.Invoke(UIX + "[" + _type + "] [" + Value.id + "] Dispose");
        }

        /// <summary>
        /// Adds a string setting keyed by Value.id with the given title, help, default value and
        /// required flag, unless the row is marked noAttributes.
        /// </summary>
        public void establishAttributes(string title, string help, string value = "", bool required = false)
        {
            onConsole?.Invoke(string.Format("{0}[{1}] [{2}] establishAttributes {3}", UIX, _type, Value.id, Value.noAttributes));
            if (Value.noAttributes)
            {
                return;
            }
            _owner.nd.addString(Value.id, title, help, value, required, false);
        }

        public override void retrieveAttributes()
        {
            onConsole?.Invoke(string.Format("{0}[{1}] [{2}] retrieveAttributes {3}", UIX, _type, Value.id, Value.noAttributes));
            if (Value.noAttributes)
            {
                return;
            }
            // An empty or missing setting leaves active false, and any text makes it true. uiText
            // starts as a copy of that text.
            Value.text = _owner.nd.getString(Value.id);
            Value.uiText = Value.text;
            Value.active = !string.IsNullOrEmpty(Value.text);
            onConsole?.Invoke(string.Format("{0}[{1}] [{2}] retrieveAttributes T:[{3}]  A:[{4}]", UIX, _type, Value.id, Value.text, Value.active));
        }

        /// <summary>
        /// For example, id 4 gives "sn004L", "sn004S", "sn004SI", "sn004N" and so on.
        /// </summary>
        private string prLabel() { return string.Format("sn{0:000}L", _id); }
        private string prStatus() { return string.Format("sn{0:000}S", _id); }
        private string prStatusIcon() { return string.Format("sn{0:000}SI", _id); }
        private string prNavigation() { return string.Format("sn{0:000}N", _id); }
        private string prNavigationP() { return string.Format("sn{0:000}NP", _id); }
        private string prVisible() { return string.Format("sn{0:000}V", _id); }
        private string prEnable() { return string.Format("sn{0:000}E", _id); }

        public override void establishProperties()
        {
            onConsole?.Invoke("CPLLCSDKXUIStatusNavigation[" + _type + "] [" + Value.id + "] establishProperties");
            _owner.Properties[prLabel()] = new SOLNOTECProperty<string>(_owner.Entity, prLabel());
            _owner.Properties[prStatus()] = new SOLNOTECProperty<string>(_owner.Entity, prStatus());
            // The status icon property is always created, unlike on the button row, because
            // createUI and both initializeUI overloads always refer to it.
            _owner.Properties[prStatusIcon()] = new SOLNOTECProperty<string>(_owner.Entity, prStatusIcon());
            _owner.Properties[prEnable()] = new SOLNOTECProperty<bool>(_owner.Entity, prEnable(), null, null, null, null, false, true);
            _owner.Properties[prVisible()] = new SOLNOTECProperty<bool>(_owner.Entity, prVisible(), null, null, null, null, false, true);
            // The navigation properties follow the same conditions createUI uses, so every key in
            // the markup exists as a property.
            if (Value.hasNavigation)
            {
                _owner.Properties[prNavigation()] = new SOLNOTECProperty<string>(_owner.Entity, prNavigation());
                if (!string.IsNullOrEmpty(Value.navigationParameters))
                {
                    _owner.Properties[prNavigationP()] = new SOLNOTECProperty<string>(_owner.Entity, prNavigationP());
                }
            }
        }

        private string caCommand() { return string.Format("sb{0:000}", _id); }
        private string caUiCommand() { return string.Format("setSb{0:000}", _id); }

        public void establishActions(bool usePress = true, bool hasActions = true, bool ignoreType = false)
        {
            onConsole?.Invoke(string.Format("{0}[{1}] [{2}] establishActions  {3}", UIX, _type, Value.id, hasActions));
            // Only the flag is stored. No action is removed or added for this row.
            _hasActions = hasActions;
        }

        public Action onButtonPressed;

        private string ceEvent() { return string.Format("sn{0:000}", _id); }

        public void establishEvents(bool usePress = true, bool useEvents = true, bool triggerEvent = true)
        {
            onConsole?.Invoke(string.Format("{0}[{1}] [{2}] establishEvents {3}:{4}:{5}", UIX, _type, Value.id, usePress, useEvents, triggerEvent));
            _hasEvents = useEvents;
            _triggerEvent = triggerEvent;
            // Removing first drops any event from an earlier call, so useEvents false leaves the
            // row without an event.
            SOLNOTECEvent.Remove(_owner, ceEvent());
            if (_hasEvents)
            {
                string feedback = CPLLCSDKUIX.cleanIt(Value.uiFeedback);
                // For example, cover type "Shade" and feedback "Open" give "Shade Open Pressed",
                // or "Shade is Open" without usePress.
                string eventLabel = _device.coverType + (usePress ? "" : " is") + " " + feedback + (usePress ? " Pressed" : "");
                _owner.Events[Value.id] = new SOLNOTECEvent(_owner.Entity, ceEvent(), eventLabel, true);
            }
        }

        private bool _hasVisible { get; set; }
        private bool _hasEnable { get; set; }

        /// <summary>
        /// Stores hasVisible and hasEnable for updateUI. The status icon fragment is always
        /// emitted, and navigation parameters are emitted only when navigation is present and the
        /// parameters are non-empty.
        /// </summary>
        public string createUI(int indent, bool hasVisible = true, bool hasEnable = true)
        {
            onConsole?.Invoke(string.Format("{0}[{1}] [{2}] createUi {3:00}:{4}  {5}:{6}", UIX, _type, Value.id, _id, indent, Value.hasAction, Value.hasNavigation));
            _hasVisible = hasVisible;
            _hasEnable = hasEnable;
            string navigation = Value.hasNavigation ?
                CPLLCSDKUIX.uiNavigation(prNavigation()) +
                (string.IsNullOrEmpty(Value.navigationParameters) ? "" :
                        CPLLCSDKUIX.uiNavigationParameters(prNavigationP()))
                : "";
            return CPLLCSDKUIX.uiBeginOfLine("statusandnavigation", indent) +
                            CPLLCSDKUIX.uiId(Value.id) +
                            CPLLCSDKUIX.uiLabel(prLabel()) +
                            CPLLCSDKUIX.uiStatus(prStatus()) +
                            CPLLCSDKUIX.uiStatusIcon(prStatusIcon()) +
                            navigation +
                            (hasVisible ? CPLLCSDKUIX.uiVisible(prVisible()) : "") +
                            (hasEnable ? CPLLCSDKUIX.uiEnabled(prEnable()) : "") +
                            CPLLCSDKUIX.uiEndofLine(true);
        }

        /// <summary>
        /// Status gets the feedback text and the status icon gets Value.icon. This is unlike the
        /// button row, which puts the icon into its status.
        /// </summary>
        public override void initializeUI()
        {
            onConsole?.Invoke("CPLLCSDKXUIStatusNavigation[" + _type + "] [" + Value.id + "] initializeUI " + Value.uiText + ":" + Value.icon);
            ((SOLNOTECProperty<string>)_owner.Properties[prLabel()]).Value = Value.uiText;
            ((SOLNOTECProperty<string>)_owner.Properties[prStatus()]).Value = Value.uiFeedback;
            ((SOLNOTECProperty<string>)_owner.Properties[prStatusIcon()]).Value = Value.icon;
        }

        public void initializeUI(string label, string text, string icon)
        {
            onConsole?.Invoke("CPLLCSDKXUIStatusNavigation[" + _type + "] [" + Value.id + "] initializeUI " + label + ":" + text + ":" + icon);
            ((SOLNOTECProperty<string>)_owner.Properties[prLabel()]).Value = label;
            ((SOLNOTECProperty<string>)_owner.Properties[prStatus()]).Value = text;
            ((SOLNOTECProperty<string>)_owner.Properties[prStatusIcon()]).Value = icon;
        }

        public void initializeUI(string label)
        {
            onConsole?.Invoke("CPLLCSDKXUIStatusNavigation[" + _type + "] [" + Value.id + "] initializeUI " + label);
            ((SOLNOTECProperty<string>)_owner.Properties[prLabel()]).Value = label;
        }

        /// <summary>
        /// Any failure in the logging, in the visibility and enable writes or in the property
        /// writes is passed to onException instead of being thrown. Writes made before the failure
        /// stay in place.
        /// </summary>
        public void updateUI(string label, string text, string icon, bool visible = true, bool enable = true)
        {
            try
            {
                onConsole?.Invoke("CPLLCSDKXUIStatusNavigation[" + _type + "] [" + Value.id + "] updateUI " + label + ":" + text + ":" + icon);
                updateUI(visible, enable);
                ((SOLNOTECProperty<string>)_owner.Properties[prStatusIcon()]).Value = icon;
                ((SOLNOTECProperty<string>)_owner.Properties[prStatus()]).Value = text;
                ((SOLNOTECProperty<string>)_owner.Properties[prLabel()]).Value = label;
            }
            catch (Exception ex)
            {
                onException?.Invoke("CPLLCSDKXUIStatusNavigation[" + _type + "] [" + Value.id + "] updateUI", ex);
            }
        }

        /// <summary>
        /// Both flags stay false until createUI records them, so before that this writes nothing.
        /// </summary>
        public override void updateUI(bool visible = true, bool enable = true)
        {
            onConsole?.Invoke(string.Format("{0}[{1}] [{2}] updateUI {3}:{4}", UIX, _type, Value.id, visible, enable));
            if (_hasVisible)
            {
                ((SOLNOTECProperty<bool>)_owner.Properties[prVisible()]).Value = visible;
            }
            if (_hasEnable)
            {
                ((SOLNOTECProperty<bool>)_owner.Properties[prEnable()]).Value = enable;
            }
        }

    }
}
