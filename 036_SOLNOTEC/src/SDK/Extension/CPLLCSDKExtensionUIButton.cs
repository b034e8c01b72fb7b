/*
 * Describes a UI button and binds it to the owner's properties, actions and events.
 * CPLLCSDKUIXButton is a plain description (texts, icon, navigation, flags) that the extension
 * edits in place. CPLLCSDKExtensionUIButton derives all its ids from one number in the
 * constructor. establishProperties must run before any initializeUI or updateUI call, because
 * those calls write into the properties it creates. A press from either registered action goes
 * through buttonPressed. That method does nothing unless the owner is licensed and enabled;
 * otherwise it raises onButtonPressed and, when events were established, the owner's event.
 */
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.Base;
using SOLNOTEC.BaseClass;
using System;
using Crestron.SimplSharp;
using System.Collections.Generic;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKUIXButton
    {
        public int index { get; set; }
        public string id { get; set; } = "";
        public string icon { get; set; } = "";
        public bool active { get; set; } 
        public string text { get; set; } = "";

        public string uiText { get; set; } = "";
        public string uiFeedback { get; set; } = "";
        public string uiMoving { get; set; } = "";

        public bool hasAction { get; set; } = true;
        public string actionParameters { get; set; } = "";
        public bool hasNavigation { get; set; }
        public string navigation { get; set; } = "";
        public string navigationParameters { get; set; } = "";
        /// <summary>
        /// When set, establishAttributes and retrieveAttributes return at once and keep the texts
        /// given in code.
        /// </summary>
        public bool noAttributes { get; set; }
        public bool hasStatusIcon { get; set; }

        public override string ToString()
        {
            // Fixed-width line for logs, e.g. index 4 prints as "004", the icon is left-aligned in
            // 15 characters, text in 10 and active in 5.
            return string.Format("{0:000} ID:[{1}] I:[{2,-15}] T:[{3,-10}] A:[{4,-5}] N:[{5}] HA:[{6}]", index, id, icon, text, active,navigation,hasAction);
        }
    }

    public class CPLLCSDKExtensionUIButton : CPLLCSDKExtensionUIBase
    {
        const string UIX = "CPLLCSDKXUIButton";

        #region On Action
        public Action onButtonPressed;
        #endregion

        #region Event Qualifiers

        /// <summary>
        /// The description is held by reference and changed in place, such as its id and texts.
        /// </summary>
        public CPLLCSDKUIXButton Value { get; set; }

        public const int totalIDs = 1;

        public string prIcon { get; set; }
        public string prText { get; set; }

        public string prVisible { get; set; }
        public string prEnable { get; set; }

        public string caCommand { get; set; }
        public string caUiCommand { get; set; }

        public string ceEvent { get; set; }

        #endregion

        #region Overrides
        public override string ToString()
        {
            return Value.ToString();
        }
        /// <summary>
        /// Flags recorded by createUI; updateUI uses _hasEnable to write the enable property only
        /// when the layout bound it.
        /// </summary>
        private bool _hasVisible { get; set; } = true;
        private bool _hasEnable { get; set; } = true;
        private bool _hasAction { get; set; } = true;

        #endregion

        #region Constructor

        public CPLLCSDKExtensionUIButton(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKUIXButton button,int id)
        {
            _owner = owner;
            _device = device;
            _type = button.text;
            Value = button;

            _id = id;

            // All ids come from one number, e.g. id 12 gives "bu012I", "bu012L", "bu012V",
            // "bu012E", command "bu012", UI command "setBu012", and event and button id "bu012".
            prIcon = $"bu{id:000}I";
            prText = $"bu{id:000}L";
            prVisible = $"bu{id:000}V";
            prEnable = $"bu{id:000}E";

            caCommand = $"bu{id:000}";
            caUiCommand = $"setBu{id:000}";

            ceEvent = $"bu{id:000}";

            // The description's id is overwritten, so the attribute key, UI id and event key all
            // use the same "bu" id.
            Value.id = $"bu{id:000}";

        }

        #endregion

        #region Overrides

        public override void Dispose()
        {
            onConsole?.Invoke($"CPLLCSDKXUIButton[{_type}] [{Value.id}] Dispose");
        }

        #endregion

        #region Attributes           

        public void establishAttributes(string title,string help,string value="", bool required= false)
        {
            onConsole?.Invoke($"{UIX}[{_type}] [{Value.text}] establishAttributes {Value.noAttributes}");
            if (Value.noAttributes) { return; }
            _owner.nd.addString(Value.id,title,help,value,required);
        }

        public override void retrieveAttributes()
        {
            onConsole?.Invoke($"{UIX}[{_type}] [{Value.text}] retrieveAttributes {Value.noAttributes}");
            if (Value.noAttributes) { return; }
            // Text is read back from the attribute; an empty or null value marks the button
            // inactive, e.g. "" gives active false.
            Value.text = _owner.nd.getString(Value.id);
            Value.uiText = Value.text;
            Value.active = !string.IsNullOrEmpty(Value.text);
            onConsole?.Invoke($"{UIX}[{_type}] [{Value.id}] retrieveAttributes T:[{Value.text}]  A:[{Value.active}]");
        }

        #endregion

        #region Properties

        public override void establishProperties()
        {
            onConsole?.Invoke($"CPLLCSDKXUIButton[{_type}] [{Value.id}] establishProperties");
            // The icon property starts with the description's icon, and the label starts empty
            // until initializeUI writes uiText; enable and visible are created with no value set
            // here.
            _owner.Properties[prIcon] = new SOLNOTECProperty<string>(_owner, prIcon, null, null, null, null, false, true, false, null);
            ((SOLNOTECProperty<string>)_owner.Properties[prIcon]).Value = Value.icon;
            _owner.Properties[prText] = new SOLNOTECProperty<string>(_owner, prText, null, null, null, null, false, true, false, null);
            ((SOLNOTECProperty<string>)_owner.Properties[prText]).Value = "";

            _owner.Properties[prEnable] = new SOLNOTECProperty<bool>(_owner, prEnable, null, null, null, null, false, true, false, null);
            _owner.Properties[prVisible] = new SOLNOTECProperty<bool>(_owner, prVisible, null, null, null, null, false, true, false, null);
        }

        #endregion

        #region Actions

        public void establishActions(bool usePress=true,bool hasActions=true,bool ignoreType=false)
        {
            onConsole?.Invoke($"{UIX}[{_type}] [{Value.id}] establishActions  {caCommand}:{caUiCommand}:{hasActions}");

            _hasActions = hasActions;
            // Each action is removed before it is added again, so repeated calls do not register
            // duplicate handlers; with hasActions false the named action stays removed.
            SOLNOTECAction.Remove(_owner, caUiCommand);
            if (hasActions)
            {
                onConsole?.Invoke($"[{_type}] {_device.coverType} {Value.text} {usePress}");

                // Name example: _type "Shade", text "Open", usePress true and ignoreType false
                // give "Shade OpenPress".
                string actionName = $"{(ignoreType?"":_type)} {Value.text}{(usePress?"Press":"")}";

                onConsole?.Invoke($"CPLLCSDKXUIButton[{_type}] [{Value.id}] establishActions  {actionName}");

                SOLNOTECAction.SQ(_owner, caUiCommand, actionName).onExecuted += (a, v) =>
                {
                    // Exceptions from press handlers are reported instead of escaping the action.
                    try
                    {
                        onConsole?.Invoke($"CPLLCSDKXUIButton[{_type}] [{Value.id}] SQ buttonPressed");
                        buttonPressed();
                    }
                    catch (Exception ex)
                    {
                        onException?.Invoke($"CPLLCSDKXUIButton[{_type}] [{Value.id}]UI buttonPressed", ex);
                    }
                };
            }

            SOLNOTECAction.Remove(_owner, caCommand);

            // The UI action is registered whatever hasActions is, so the on-screen button works
            // even without named actions.
            SOLNOTECAction.UI(_owner,caCommand).onExecuted += (a, v) =>
             {
                 onConsole?.Invoke($"CPLLCSDKXUIButton[{_type}] [{Value.id}]UI  buttonPressed");
                 buttonPressed();
             };
        }

        private void buttonPressed()
        {
          onConsole?.Invoke($"{UIX}[{_type}] [{Value.id}] buttonPressed {_owner.isLicensed}:{_owner.isEnabled}");
            // Presses are ignored while the owner is unlicensed or disabled, so neither the
            // callback nor the event fires.
            if (!_owner.isLicensed || !_owner.isEnabled) { return; }            
            onButtonPressed?.Invoke();
            triggerEvent();
        }

        #endregion

        #region Events

        public void establishEvents(bool usePress=true,bool useEvents = true,bool triggerEvent=true)
        {
            onConsole?.Invoke($"{UIX}[{_type}] [{Value.id}] establishEvents {usePress}:{useEvents}:{triggerEvent}");

            _hasEvents = useEvents;
            _triggerEvent = triggerEvent;

            // The event is removed first and added again only when useEvents is true.
            SOLNOTECEvent.Remove(_owner, ceEvent);

            if (useEvents)
            {
                string feedback = CPLLCSDKUIX.cleanIt(Value.uiFeedback);
                // Label example: _type "Shade" with cleaned feedback "Open" gives "Shade Open
                // Pressed" when usePress is true and "Shade is Open" when it is false.
                string eventLabel = $"{_type}{(usePress?"":" is")} {feedback}{(usePress?" Pressed":"")}";
                 // Stored under Value.id, which equals ceEvent, so triggerEvent and Remove refer
                 // to the same entry.
                 _owner.Events[Value.id] = new SOLNOTECEvent(_owner, ceEvent, eventLabel, true);
            }
        }

        public void triggerEvent()
        {
            onConsole?.Invoke($"{UIX}[{_type}] [{Value.id}] triggerEvent {_hasEvents}:{_triggerEvent}");

            // Checked again here because triggerEvent is public and can be called without a press.
            if (!_owner.isLicensed || !_owner.isEnabled) { return; }

            // Both flags come from the last establishEvents call; before that call both are false,
            // so nothing fires.
            if (_hasEvents && _triggerEvent)
            {
                _owner.Events[Value.id].Trigger();
            }
        }

        #endregion

        #region UI

        private bool _hasNavigation { get; set; }

        public string createUI(int indent,bool hasVisible=true,bool hasEnable = true)
        {
           onConsole?.Invoke($"{UIX}[{_type}] [{Value.id}] createUi {_id:00}:{indent}  {Value.hasAction}:{Value.hasNavigation}");
            _hasEnable = hasEnable;
            _hasVisible = hasVisible;
            _hasNavigation = Value.hasNavigation;
            _hasAction = Value.hasAction;

            // Optional parts are left out when their flag is false, e.g. with hasEnable false the
            // line has no enabled binding.
            return CPLLCSDKUIX.uiBeginOfLine("button", indent) + 
                CPLLCSDKUIX.uiId(Value.id) + 
                CPLLCSDKUIX.uiIcon(prIcon) + 
                CPLLCSDKUIX.uiLabel(prText) + 
                (_hasAction? CPLLCSDKUIX.uiAction(Value.id):"")+ 
                (_hasVisible? CPLLCSDKUIX.uiVisible(prVisible):"") +
                (_hasEnable? CPLLCSDKUIX.uiEnabled(prEnable):"") +
                (_hasNavigation? CPLLCSDKUIX.uiNavigation(Value.navigation): "") +
                CPLLCSDKUIX.uiEndofLine(true);
        }

        /// <summary>
        /// Writes the prepared texts into properties that establishProperties must already have
        /// created.
        /// </summary>
        public override void initializeUI()
        {
            onConsole?.Invoke($"CPLLCSDKXUIButton[{_type}] [{Value.id}] initializeUI {Value.uiText}:{Value.icon}");
            ((SOLNOTECProperty<string>)_owner.Properties[prText]).Value = Value.uiText;
            ((SOLNOTECProperty<string>)_owner.Properties[prIcon]).Value = Value.icon;
        }

        public override void initializeUI(string label, string icon)
        {
            onConsole?.Invoke($"CPLLCSDKXUIButton[{_type}] [{Value.id}] initializeUI {label}:{icon}");
            ((SOLNOTECProperty<string>)_owner.Properties[prText]).Value = label;
            ((SOLNOTECProperty<string>)_owner.Properties[prIcon]).Value = icon;
        }

        public void initializeUI(string label)
        {
            onConsole?.Invoke($"CPLLCSDKXUIButton[{_type}] [{Value.id}] initializeUI {label}");
            ((SOLNOTECProperty<string>)_owner.Properties[prText]).Value = label;
        }

        #region UPDATEINTERFACE

        public void updateUI(string label, string icon,bool visible=true,bool enable = true)
        {
            onConsole?.Invoke($"CPLLCSDKXUIButton[{_type}] [{Value.id}] updateUI {label}:{icon}");
            // Visibility and enable are written before the icon and label.
            updateUI(visible,enable);
            ((SOLNOTECProperty<string>)_owner.Properties[prIcon]).Value = icon;
            ((SOLNOTECProperty<string>)_owner.Properties[prText]).Value = label;
        }

        public override void updateUI(bool visible=true,bool enable = true)
        {
            onConsole?.Invoke($"{UIX}[{_type}] [{Value.id}] updateUI {visible}:{enable}");

            ((SOLNOTECProperty<bool>)_owner.Properties[prVisible]).Value = visible;
            // Enable is written only when createUI bound it; visibility is always written.
            if(_hasEnable)
            {
              ((SOLNOTECProperty<bool>)_owner.Properties[prEnable]).Value = enable;
            }
        }




        #endregion

        #endregion
    }
}
