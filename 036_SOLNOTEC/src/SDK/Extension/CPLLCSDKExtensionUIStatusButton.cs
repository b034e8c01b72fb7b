/*
 * Drives one status-and-button row for a device, with every key derived from a numeric id as "sb"
 * plus three digits. A setup pass goes through several steps: establishAttributes and
 * retrieveAttributes add and read a string setting through owner.nd, establishProperties creates
 * the row's properties, and establishActions and establishEvents register the press handlers and
 * the event. createUI returns the row markup from CPLLCSDKUIX helpers, and that markup names the
 * same property keys. initializeUI and updateUI later write values into those properties. The
 * setup steps record flags that later calls read, so the order of calls decides whether presses
 * fire events and whether visibility is written.
 */
extern alias SimplSharpNewtonsoft;

using System;
using SOLNOTEC.BaseClass;
using SimplSharpNewtonsoft::Newtonsoft.Json;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIStatusButton : CPLLCSDKExtensionUIBase
    {
        private const string UIX = "CPLLCSDKXUIStatusButton";

        public const int totalIDs = 1;

        public CPLLCSDKUIXButton Value { get; set; }

        public override string ToString() { return (Value.ToString()); }

        /// <summary>
        /// The button's id is overwritten with the padded key, so id 12 gives "sb012". This is the
        /// same string that caCommand and ceEvent build.
        /// </summary>
        public CPLLCSDKExtensionUIStatusButton(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKUIXButton button, int id)
        {
            _owner = owner;
            _device = device;
            _type = _device.coverType;
            Value = button;
            _id = id;
            Value.id = string.Format("sb{0:000}", id);
        }

        public override void Dispose()
        {
            onConsole?.Invoke(UIX + "[" + _type + "] [" + Value.id + "] Dispose");
        }

        public void establishAttributes(string title, string help, string value = "", bool required = false)
        {
            onConsole?.Invoke(string.Format("{0}[{1}] [{2}] establishAttributes {3}", UIX, _type, Value.id , Value.noAttributes));
            // Rows marked noAttributes have no setting. For them retrieveAttributes also leaves
            // text, uiText and active unchanged.
            if (Value.noAttributes)
            {
                return;
            }
            _owner.nd.addString(Value.id, title, help, value, required, false);
        }

        public override void retrieveAttributes()
        {
            onConsole?.Invoke(string.Format("{0}[{1}] [{2}] retrieveAttributes {3}", UIX, _type,Value.id, Value.noAttributes));
            if (Value.noAttributes)
            {
                return;
            }
            // A setting that is empty or missing leaves active false. Any non-empty text makes the
            // row active.
            Value.text = _owner.nd.getString(Value.id);
            Value.uiText = Value.text;
            Value.active = !string.IsNullOrEmpty(Value.text);
            onConsole?.Invoke(string.Format("{0}[{1}] [{2}] retrieveAttributes T:[{3}]  A:[{4}]", UIX, _type , Value.id , Value.text , Value.active));
        }

        /// <summary>
        /// The property keys add a suffix to the row key: id 3 gives "sb003L", "sb003S", "sb003SI"
        /// and so on.
        /// </summary>
        private string prLabel() { return string.Format("sb{0:000}L", _id); }
        private string prStatus() { return string.Format("sb{0:000}S", _id); }
        private string prStatusIcon() { return string.Format("sb{0:000}SI", _id); }
        private string prButtonLabel() { return string.Format("sb{0:000}BL", _id); }
        private string prButtonAction() { return string.Format("sb{0:000}BA", _id); }
        private string prActionP() { return string.Format("sb{0:000}AP", _id); }
        private string prNavigation() { return string.Format("sb{0:000}N", _id); }
        private string prNavigationP() { return string.Format("sb{0:000}NP", _id); }
        private string prVisible() { return string.Format("sb{0:000}V", _id); }
        private string prEnable() { return string.Format("sb{0:000}E", _id); }

        public override void establishProperties()
        {
            onConsole?.Invoke("CPLLCSDKXUIStatusButton[" + _type + "] [" + Value.id + "] establishProperties");
            _owner.Properties[prLabel()] = new SOLNOTECProperty<string>(_owner.Entity, prLabel());
            _owner.Properties[prStatus()] = new SOLNOTECProperty<string>(_owner.Entity, prStatus());
            _owner.Properties[prEnable()] = new SOLNOTECProperty<bool>(_owner.Entity, prEnable(), null, null, null, null, false, true);
            _owner.Properties[prVisible()] = new SOLNOTECProperty<bool>(_owner.Entity, prVisible(), null, null, null, null, false, true);
            // Each optional property is created under the same condition that createUI uses to
            // emit the fragment naming it. This way every key in the markup has a property behind
            // it.
            if (Value.hasStatusIcon)
            {
                _owner.Properties[prStatusIcon()] = new SOLNOTECProperty<string>(_owner.Entity, prStatusIcon());
            }
            _owner.Properties[prButtonLabel()] = new SOLNOTECProperty<string>(_owner.Entity, prButtonLabel());
            if (Value.hasAction)
            {
                _owner.Properties[prButtonAction()] = new SOLNOTECProperty<string>(_owner.Entity, prButtonAction());
                if (!string.IsNullOrEmpty(Value.actionParameters))
                {
                    _owner.Properties[prActionP()] = new SOLNOTECProperty<string>(_owner.Entity, prActionP());
                }
            }
            if (Value.hasNavigation)
            {
                _owner.Properties[prNavigation()] = new SOLNOTECProperty<string>(_owner.Entity, prNavigation());
                if (!string.IsNullOrEmpty(Value.navigationParameters))
                {
                    _owner.Properties[prNavigationP()] = new SOLNOTECProperty<string>(_owner.Entity, prNavigationP());
                }
            }
        }

        /// <summary>
        /// caCommand gives the same string as ceEvent and Value.id, for example "sb003", but
        /// actions and events are kept in separate tables.
        /// </summary>
        private string caCommand() { return string.Format("sb{0:000}", _id); }
        private string caUiCommand() { return string.Format("setSb{0:000}", _id); }

        public void establishActions(bool usePress = true, bool hasActions = true, bool ignoreType = false)
        {
            onConsole?.Invoke(string.Format("{0}[{1}] [{2}] establishActions  {3}", UIX, _type , Value.id, hasActions));
            _hasActions = hasActions;
            // The name depends on Value.text, so call retrieveAttributes first. For example, cover
            // type "Shade" and text "Open" give "ShadeOpenPress". With ignoreType the name is
            // "OpenPress", and without usePress it is "ShadeOpen".
            string actionName = (ignoreType ? "" : _device.coverType) + Value.text + (usePress ? "Press" : "");
            onConsole?.Invoke("CPLLCSDKXUIStatusButton[" + _type + "] [" + Value.id + "] establishActions  " + actionName);
            // Each action is removed before it is added again, so calling this again renames it
            // instead of stacking a second handler.
            SOLNOTECAction.Remove(_owner, caUiCommand());
            if (_hasActions)
            {
                SOLNOTECAction.SQ(_owner, caUiCommand(), actionName).onExecuted += (a, v) => {
                    onConsole?.Invoke("CPLLCSDKXUIStatusButton[" + _type + "] [" + Value.id + "] SQ buttonPressed");
                    buttonPressed();
                };
            }
            // The UI command is registered even when hasActions is false, so the row's own button
            // still reaches buttonPressed.
            SOLNOTECAction.Remove(_owner, caCommand());
            SOLNOTECAction.UI(_owner, caCommand()).onExecuted += (a, v) => {
                onConsole?.Invoke("CPLLCSDKXUIStatusButton[" + _type + "] [" + Value.id + "]UI  buttonPressed");
                buttonPressed();
            };
        }

        public Action onButtonPressed;

        /// <summary>
        /// Presses are dropped while the owner is unlicensed or disabled. Otherwise onButtonPressed
        /// runs first. The event fires only if establishEvents was called with both useEvents and
        /// triggerEvent true, because both flags start false.
        /// </summary>
        private void buttonPressed()
        {
            onConsole?.Invoke(string.Format("{0}[{1}] [{2}] buttonPressed {3}:{4}",UIX, _type, Value.id, _hasEvents, _triggerEvent));
            if (!(_owner.isLicensed && _owner.isEnabled))
            {
                return;
            }
            onButtonPressed?.Invoke();
            if (_hasEvents && _triggerEvent)
            {
                // The event is looked up by Value.id, which the constructor set to the same string
                // as ceEvent().
                _owner.Events[Value.id].Trigger();
            }
        }

        private string ceEvent() { return string.Format("sb{0:000}", _id); }

        public void establishEvents(bool usePress = true, bool useEvents = true, bool triggerEvent = true)
        {
            onConsole?.Invoke(string.Format("{0}[{1}] [{2}] establishEvents {3}:{4}:{5}", UIX, _type, Value.id, usePress, useEvents, triggerEvent));
            _hasEvents = useEvents;
            _triggerEvent = triggerEvent;
            // Removing first clears an event from an earlier call, so passing useEvents false
            // leaves no event behind.
            SOLNOTECEvent.Remove(_owner, ceEvent());
            if (_hasEvents)
            {
                string feedback = CPLLCSDKUIX.cleanIt(Value.uiFeedback);
                // For example, cover type "Shade" and feedback "Open" give "Shade Open Pressed"
                // when usePress is true and "Shade is Open" when it is false.
                string eventLabel = _device.coverType + (usePress ? "" : " is") + " " + feedback + (usePress ? " Pressed" : "");
                _owner.Events[Value.id] = new SOLNOTECEvent(_owner.Entity, ceEvent(), eventLabel, true);
            }
        }

        /// <summary>
        /// Unlike buttonPressed, this ignores the useEvents and triggerEvent flags and checks only
        /// the licence and enable state. It needs the event to have been created by
        /// establishEvents.
        /// </summary>
        public void triggerEvent()
        {
            onConsole?.Invoke("CPLLCSDKXUIStatusButton[" + _type + "] [" + Value.id + "] triggerEvent");
            if (!(_owner.isLicensed && _owner.isEnabled))
            {
                return;
            }
            _owner.Events[ceEvent()].Trigger();
        }

        private bool _hasVisible { get; set; }
        private bool _hasEnable { get; set; }

        /// <summary>
        /// Stores hasVisible and hasEnable for updateUI, which writes visibility and enable state
        /// only for the fragments included here. Fragments are joined in a fixed order, and the
        /// optional ones are left out as empty strings.
        /// </summary>
        public string createUI(int indent, bool hasVisible = true, bool hasEnable = true)
        {
            onConsole?.Invoke(string.Format("{0}[{1}] [{2}] createUi {3:00}:{4}  {5}:{6}", UIX, _type, Value.id, _id, indent, Value.hasAction, Value.hasNavigation));
            _hasVisible = hasVisible;
            _hasEnable = hasEnable;
            string icon = Value.hasStatusIcon ? CPLLCSDKUIX.uiStatusIcon(prStatusIcon()) : "";
            string action = Value.hasAction ?
                CPLLCSDKUIX.uiButtonAction(prButtonAction()) +
                    (string.IsNullOrEmpty(Value.actionParameters) ? "" :
                        CPLLCSDKUIX.uiActionParameters(prActionP()))
              : "";
            string navigation = Value.hasNavigation ?
                CPLLCSDKUIX.uiNavigation(prNavigation())+
                (string.IsNullOrEmpty(Value.navigationParameters)? "" :
                        CPLLCSDKUIX.uiNavigationParameters(prNavigationP()))
                : "";
            return CPLLCSDKUIX.uiBeginOfLine("statusandbutton", indent) +
                            CPLLCSDKUIX.uiId(Value.id) +
                            CPLLCSDKUIX.uiLabel(prLabel()) +
                            CPLLCSDKUIX.uiStatus(prStatus()) +
                            CPLLCSDKUIX.uiButtonLabel(prButtonLabel()) +
                            icon +
                            action +
                            navigation +
                            (hasVisible ? CPLLCSDKUIX.uiVisible(prVisible()) : "") +
                            (hasEnable ? CPLLCSDKUIX.uiEnabled(prEnable()) : "") +
                            CPLLCSDKUIX.uiEndofLine(true);
        }

        /// <summary>
        /// The status property is given Value.icon, not a text value.
        /// </summary>
        public override void initializeUI()
        {
            onConsole?.Invoke("CPLLCSDKXUIStatusButton[" + _type + "] [" + Value.id + "] initializeUI " + Value.uiText + ":" + Value.icon);
            ((SOLNOTECProperty<string>)_owner.Properties[prLabel()]).Value = Value.uiText;
            ((SOLNOTECProperty<string>)_owner.Properties[prStatus()]).Value = Value.icon;
        }

        public override void initializeUI(string label, string icon)
        {
            onConsole?.Invoke("CPLLCSDKXUIStatusButton[" + _type + "] [" + Value.id + "] initializeUI " + label + ":" + icon);
            ((SOLNOTECProperty<string>)_owner.Properties[prLabel()]).Value = label;
            ((SOLNOTECProperty<string>)_owner.Properties[prStatus()]).Value = icon;
        }

        public void initializeUI(string label)
        {
            onConsole?.Invoke("CPLLCSDKXUIStatusButton[" + _type + "] [" + Value.id + "] initializeUI " + label);
            ((SOLNOTECProperty<string>)_owner.Properties[prLabel()]).Value = label;
        }

        /// <summary>
        /// Visibility and enable are written first through the overload. The status icon is written
        /// only when hasStatusIcon is set, because only then does establishProperties create that
        /// property.
        /// </summary>
        public void updateUI(string label, string status, string icon, string button, bool visible = true, bool enable = true)
        {
            onConsole?.Invoke("CPLLCSDKXUIStatusButton[" + _type + "] [" + Value.id + "] updateUI " + label + ":" + status + ":" + icon + ":" + button);
            updateUI(visible, enable);
            ((SOLNOTECProperty<string>)_owner.Properties[prLabel()]).Value = label;
            ((SOLNOTECProperty<string>)_owner.Properties[prStatus()]).Value = status;
            if (Value.hasStatusIcon)
            {
                ((SOLNOTECProperty<string>)_owner.Properties[prStatusIcon()]).Value = icon;
            }
            ((SOLNOTECProperty<string>)_owner.Properties[prButtonLabel()]).Value = button;
        }

        /// <summary>
        /// Both flags are false until createUI has run, so before that this writes nothing.
        /// </summary>
        public override void updateUI(bool visible = true, bool enable= true)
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
