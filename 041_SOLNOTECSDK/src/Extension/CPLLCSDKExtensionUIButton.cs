/*
 * Describes one on-screen button and binds it to the driver entity. CPLLCSDKUIXButton holds the
 * display texts, icon and flags. CPLLCSDKExtensionUIButton derives every property, action and
 * event name from one numeric id and registers them on the owner. establishProperties must run
 * before any initializeUI or updateUI, which write those properties. createUI produces the markup
 * line and records which bindings it used, and updateUI honours that record. Presses from the UI
 * action and from the optional sequence action both end in buttonPressed, which raises
 * onButtonPressed and, when enabled, the button's event.
 */
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using System;
using System.Collections.Generic;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// Plain record of a button's texts and flags; the extension overwrites id and, from stored
    /// attributes, text, uiText and active.
    /// </summary>
    public class CPLLCSDKUIXButton
    {
        public string id { get; set; } = "";
        public string icon { get; set; } = "";
        public string text { get; set; } = "";
        public string uiText { get; set; } = "";
        public string uiFeedback { get; set; } = "";
        public string uiMoving { get; set; } = "";
        public bool hasAction { get; set; } = true;
        public int index { get; set; }
        public string navigation { get; set; } = "";
        public bool active { get; set; }
        public bool hasNavigation { get; set; }
        public bool noAttributes { get; set; }
        public string actionParameters { get; set; } = "";
        public string navigationParameters { get; set; } = "";
        public bool hasStatusIcon { get; set; }

        public override string ToString()
        {
            // Fixed-width fields line records up in console listings; for example, index 7 prints
            // as 007.
            return $"{index:000} ID:[{id}] I:[{icon,-15}] T:[{text,-10}] A:[{active,-5}] N:[{navigation}] HA:[{hasAction}]";
        }
    }
    public class CPLLCSDKExtensionUIButton : CPLLCSDKExtensionUIBase
    {
        const string UIX = "CPLLCSDKXUIButton";

        string _noun { get; set; }
        /// <summary>
        /// The record passed in; its fields drive attributes, labels, markup flags and event text.
        /// </summary>
        public CPLLCSDKUIXButton Value { get; set; }
        int _id { get; set; }
        public string Name { get { return _noun; } set { _noun = value; } }

        public string prIcon { get; set; }
        public string prText { get; set; }
        public string prVisible { get; set; }
        public string prEnable { get; set; }

        public string caCommand { get; set; }
        public string caUiCommand { get; set; }

        public string ceEvent { get; set; }

        /// <summary>
        /// Updated by createUI; _hasEnable decides whether updateUI writes the enable property.
        /// </summary>
        bool _hasVisible { get; set; } = true;
        bool _hasEnable { get; set; } = true;
        bool _hasAction { get; set; } = true;

        public int totalIDs { get; set; } = 1;

        public override string ToString()
        {
            return Value.ToString();
        }
        public Action onButtonPressed;
        /// <summary>
        /// All property, action and event names derive from the id with three digits, e.g. id 7
        /// gives "bu007I", "bu007L", "bu007V", "bu007E", "bu007" and "setBu007"; ids must be unique
        /// per owner.
        /// </summary>
        /// <summary>
        /// As 036's blocks (open/close/stop) make it: the button's own text names it.
        /// </summary>
        public CPLLCSDKExtensionUIButton(ICPLLCOwner owner, SOLNOTEC.BaseClass.SOLNOTECBaseDevice device, CPLLCSDKUIXButton button, int id)
            : this(owner, button.text, button, id)
        {
        }

        /// <summary>
        /// The passed record is shared, not copied. Its id is set to the bu-number, which is also
        /// ceEvent, so Events looked up by Value.id and by ceEvent reach the same entry.
        /// </summary>
        public CPLLCSDKExtensionUIButton(ICPLLCOwner owner, string noun, CPLLCSDKUIXButton button, int id)
        {
            _owner = owner;
            _noun = noun;
            Value = button;
            _id = id;

            prIcon = string.Format("bu{0:000}I", id);
            prText = string.Format("bu{0:000}L", id);
            prVisible = string.Format("bu{0:000}V", id);
            prEnable = string.Format("bu{0:000}E", id);

            caCommand = string.Format("bu{0:000}", id);
            caUiCommand = string.Format("setBu{0:000}", id);

            ceEvent = string.Format("bu{0:000}", id);

            Value.id = string.Format("bu{0:000}", id);
        }
        #region Overrides = Attributes
        /// <summary>
        /// Adds a string attribute keyed by the button id; a record flagged noAttributes, such as
        /// the auto-close combined button, is skipped.
        /// </summary>
        public void establishAttributes(string title, string help, string value = "", bool required = false)
        {
            onConsole?.Invoke($"{UIX}[{_noun}] [{Value.id}] establishAttributes {Value.noAttributes}");
            if (Value.noAttributes)
                return;

            _owner.nd.addString(Value.id, title, help, value, required);
        }
        /// <summary>
        /// Reads the stored text back into both labels; a null or empty value marks the button
        /// inactive, any other text active.
        /// </summary>
        public override void retrieveAttributes()
        {
            onConsole?.Invoke($"{UIX}[{_noun}] [{Value.id}] retrieveAttributes {Value.noAttributes}");
            if (Value.noAttributes)
                return;

            Value.text = _owner.nd.getString(Value.id);
            Value.uiText = Value.text;
            Value.active = !string.IsNullOrEmpty(Value.text);
            onConsole?.Invoke($"{UIX}[{_noun}] [{Value.id}] retrieveAttributes T:[{Value.text}]  A:[{Value.active}]");
        }
        #endregion
        #region Overrides - Properties
        /// <summary>
        /// Creates the two string and two bool properties that createUI binds to and that the
        /// initialize and update methods write.
        /// </summary>
        public override void establishProperties()
        {
            onConsole?.Invoke($"CPLLCSDKXUIButton[{_noun}] [{Value.id}] establishProperties");
            _owner.Properties[prIcon] = new SOLNOTECProperty<string>(_owner.Entity, prIcon);
            _owner.Properties[prText] = new SOLNOTECProperty<string>(_owner.Entity, prText);
            _owner.Properties[prEnable] = new SOLNOTECProperty<bool>(_owner.Entity, prEnable);
            _owner.Properties[prVisible] = new SOLNOTECProperty<bool>(_owner.Entity, prVisible);
        }
        #endregion
        #region Overrides - Actions
        public void establishActions(bool usePress = true, bool hasActions = true)
        {
            onConsole?.Invoke($"{UIX}[{_noun}] [{Value.id}] establishActions  {caCommand}:{caUiCommand}:{hasActions}");
            _hasActions = hasActions;

            // For example, noun Door and text Open give "Door Open Press"; usePress false drops "
            // Press".
            string command = _noun + " " + Value.text + (usePress ? " Press" : "");
            onConsole?.Invoke($"CPLLCSDKXUIButton[{_noun}] [{Value.id}] establishActions  {command}");

            // Removal runs whether or not hasActions is set, before any new registration under
            // caUiCommand.
            SOLNOTECAction.Remove(_owner.Entity, _owner.Actions, caUiCommand);
            if (_hasActions)
            {
                SOLNOTECAction.SQ(_owner.Entity, _owner.Actions, caUiCommand, command).onExecuted += (a, v) =>
                    {
                        onConsole?.Invoke($"CPLLCSDKXUIButton[{_noun}] [{Value.id}] SQ buttonPressed");
                        buttonPressed();
                    };
            }
            SOLNOTECAction.Remove(_owner.Entity, _owner.Actions, caCommand);
            // The UI action is always registered; its id matches the uiAction binding that
            // createUI writes, so on-screen presses arrive here.
            SOLNOTECAction.UI(_owner.Entity, _owner.Actions, caCommand).onExecuted += (a, v) =>
            {
                onConsole?.Invoke($"CPLLCSDKXUIButton[{_noun}] [{Value.id}]UI  buttonPressed");
                buttonPressed();
            };
        }

        /// <summary>
        /// The callback runs first; the event fires only when establishEvents enabled both events
        /// and triggering.
        /// </summary>
        void buttonPressed()
        {
            onConsole?.Invoke($"{UIX}[{_noun}] [{Value.id}] buttonPressed {_hasEvents}:{_triggerEvent}");
            onButtonPressed?.Invoke();

            if (_hasEvents && _triggerEvent)
                _owner.Events[Value.id].Trigger();
        }
        public void establishEvents(bool usePress = true, bool useEvents = true, bool triggerEvent = true)
        {
            onConsole?.Invoke($"{UIX}[{_noun}] [{Value.id}] establishEvents {usePress}:{useEvents}:{triggerEvent}");
            _hasEvents = useEvents;
            _triggerEvent = triggerEvent;

            SOLNOTECEvent.Remove(_owner.Entity, _owner.Events, ceEvent);
            if (_hasEvents)
            {
                // For example, noun Door and feedback Closed give "Door Closed Pressed" with
                // usePress, or "Door is Closed" without it.
                string ev = _noun + (usePress ? "" : " is") + " "+  Value.uiFeedback + (usePress ? " Pressed" : "");
                _owner.Events[Value.id] = new SOLNOTECEvent(_owner.Entity, ceEvent, ev);
            }
        }
        /// <summary>
        /// Fires the event directly, bypassing onButtonPressed and the _triggerEvent flag; it
        /// relies on the event created by establishEvents.
        /// </summary>
        public void triggerEvent()
        {
            onConsole?.Invoke($"CPLLCSDKXUIButton[{_noun}] [{Value.id}] triggerEvent");
            _owner.Events[ceEvent].Trigger();
        }
        #endregion
        #region Overrides - UI
        bool _hasNavigation { get; set; }
        /// <summary>
        /// Each binding is optional: action and navigation follow the record's flags, visible and
        /// enabled follow the arguments, and the choices are kept for updateUI.
        /// </summary>
        public string createUI(int indent, bool hasVisible = true, bool hasEnable = true)
        {
            onConsole?.Invoke($"{UIX}[{_noun}] [{Value.id}] createUi {_id:00}:{indent}  {Value.hasAction}:{Value.hasNavigation}");
            _hasEnable = hasEnable;
            _hasVisible = hasVisible;
            _hasNavigation = Value.hasNavigation;
            _hasAction = Value.hasAction;

            return CPLLCSDKUIX.uiBeginOfLine("button", indent) +
                   CPLLCSDKUIX.uiId(Value.id) +
                   CPLLCSDKUIX.uiIcon(prIcon) +
                   CPLLCSDKUIX.uiLabel(prText) +
                   (_hasAction ? CPLLCSDKUIX.uiAction(Value.id) : "") +
                   (_hasVisible ? CPLLCSDKUIX.uiVisible(prVisible) : "") +
                   (_hasEnable ? CPLLCSDKUIX.uiEnabled(prEnable) : "") +
                   (_hasNavigation ? CPLLCSDKUIX.uiNavigation(Value.navigation) : "") +
                   CPLLCSDKUIX.uiEndofLine();
        }
        /// <summary>
        /// Pushes the record's uiText and icon, as left by retrieveAttributes or the owner, to the
        /// label and icon properties.
        /// </summary>
        public override void initializeUI()
        {
            onConsole?.Invoke($"CPLLCSDKXUIButton[{_noun}] [{Value.id}] initializeUI {Value.uiText}:{Value.icon}");
            ((SOLNOTECProperty<string>)_owner.Properties[prText]).Value = Value.uiText;
            ((SOLNOTECProperty<string>)_owner.Properties[prIcon]).Value = Value.icon;
        }
        /// <summary>
        /// Sets label and icon from the arguments instead of the record, leaving Value unchanged.
        /// </summary>
        public override void initializeUI(string label, string icon)
        {
            onConsole?.Invoke($"CPLLCSDKXUIButton[{_noun}] [{Value.id}] initializeUI {label}:{icon}");
            ((SOLNOTECProperty<string>)_owner.Properties[prText]).Value = label;
            ((SOLNOTECProperty<string>)_owner.Properties[prIcon]).Value = icon;
        }
        /// <summary>
        /// Changes only the label, leaving the icon as it was.
        /// </summary>
        public void initializeUI(string label)
        {
            onConsole?.Invoke($"CPLLCSDKXUIButton[{_noun}] [{Value.id}] initializeUI {label}");
            ((SOLNOTECProperty<string>)_owner.Properties[prText]).Value = label;
        }
        /// <summary>
        /// Visibility and enable are written before the icon and label.
        /// </summary>
        public void updateUI(string label, string icon, bool visible = true, bool enable = true)
        {
            onConsole?.Invoke($"CPLLCSDKXUIButton[{_noun}] [{Value.id}] updateUI {label}:{icon}");
            updateUI(visible, enable);
            ((SOLNOTECProperty<string>)_owner.Properties[prIcon]).Value = icon;
            ((SOLNOTECProperty<string>)_owner.Properties[prText]).Value = label;
        }
        public override void updateUI(bool visible = true, bool enable = true)
        {
            onConsole?.Invoke($"{UIX}[{_noun}] [{Value.id}] updateUI {visible}:{enable}");
            ((SOLNOTECProperty<bool>)_owner.Properties[prVisible]).Value = visible;
            // When createUI left out the enabled binding, the enable property is not touched.
            if (_hasEnable)
                ((SOLNOTECProperty<bool>)_owner.Properties[prEnable]).Value = enable;
        }
        #endregion
    }
}
