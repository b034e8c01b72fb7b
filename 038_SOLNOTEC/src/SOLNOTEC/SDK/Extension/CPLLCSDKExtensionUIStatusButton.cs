using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.BaseClass;
using System;

namespace SOLNOTEC.SDK.Extension
{
    /*
    * settings from inheritance
    * : _owner            settings from the driver
    */

    public class CPLLCSDKExtensionUIStatusButton : CPLLCSDKExtensionUIBase
    {
        /// <summary>
        /// common UI strings
        /// </summary>
        private const string UIX = "CPLLCSDKXUIStatusButton";

        /// <summary>
        /// Number of UI ID's required to implement this extension
        /// </summary>
        public const int totalIDs = 1;

        /// <summary>
        /// settings from the configuration
        /// </summary>
        public CPLLCSDKUIXButton Value { get; set; }

        /// <summary>
        /// delegate added to track the action button pressed
        /// </summary>
        public Action onButtonPressed;

        /// <summary>
        /// Standard ToString
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Value.ToString();
        }

        /// <summary>
        /// required standard contractor
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="device"></param>
        /// <param name="button"></param>
        /// <param name="id"></param>
        public CPLLCSDKExtensionUIStatusButton(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKUIXButton button, int id)
        {
            // Names built here are keyed on id formatted to three digits, so ids must be unique
            // per owner or a second tile overwrites the first one's properties, actions and
            // events.
            _owner = owner;
            _device = device;
            _type = _device.coverType;
            Value = button;
            _id = id;
            // The configured button object is renamed in place, so any other holder of the same
            // instance sees "sbNNN"; id 7 gives "sb007", and ids of 1000 or more get four digits.
            Value.id = string.Format("sb{0:000}", id);
        }

        /// <summary>
        /// dispose required by interface
        /// </summary>
        public override void Dispose()
        {
            onConsole?.Invoke("CPLLCSDKXUIStatusButton[" + _type + "] [" + Value.id + "] Dispose");
        }

        /// <summary>
        /// establishes the device specific attributes
        /// </summary>
        public void establishAttributes(string title, string help, string value = "", bool required = false)
        {
            onConsole?.Invoke(string.Format("{0}[{1}] [{2}] establishAttributes {3}", UIX, _type, Value.id, Value.noAttributes));
            // With noAttributes set no setting is registered, and retrieveAttributes below must
            // skip reading it too.
            if (Value.noAttributes) return;
            // The setting key is Value.id, so retrieveAttributes reads back the same key.
            _owner.nd.addString(Value.id, title, help, value, required, false);
        }

        /// <summary>  
        /// retreives the device specific attributes
        /// </summary>
        public override void retrieveAttributes()
        {
            onConsole?.Invoke(string.Format("{0}[{1}] [{2}] retrieveAttributes {3}", UIX, _type, Value.id, Value.noAttributes));
            if (Value.noAttributes) return;
            // Overwrites text and uiText from the setting; an empty or missing setting leaves the
            // tile inactive.
            Value.text = _owner.nd.getString(Value.id);
            Value.uiText = Value.text;
            Value.active = !string.IsNullOrEmpty(Value.text);
            onConsole?.Invoke(string.Format("{0}[{1}] [{2}] retrieveAttributes T:[{3}]  A:[{4}]", UIX, _type, Value.id, Value.text, Value.active));
        }

        /// <summary>
        /// Internal property name creation
        /// </summary>
        private string prLabel()
        {
            return string.Format("sb{0:000}L", _id);
        }

        /// <summary>
        /// Internal property name creation
        /// </summary>
        private string prStatus()
        {
            return string.Format("sb{0:000}S", _id);
        }

        /// <summary>
        /// Internal property name creation
        /// </summary>
        private string prStatusIcon()
        {
            return string.Format("sb{0:000}SI", _id);
        }

        /// <summary>
        /// Internal property name creation
        /// </summary>
        private string prButtonLabel()
        {
            return string.Format("sb{0:000}BL", _id);
        }

        /// <summary>
        /// Internal property name creation
        /// </summary>
        private string prButtonAction()
        {
            return string.Format("sb{0:000}BA", _id);
        }

        /// <summary>
        /// Internal property name creation
        /// </summary>
        private string prActionP()
        {
            return string.Format("sb{0:000}AP", _id);
        }

        /// <summary>
        /// Internal property name creation
        /// </summary>
        private string prNavigation()
        {
            return string.Format("sb{0:000}N", _id);
        }

        /// <summary>
        /// Internal property name creation
        /// </summary>
        private string prNavigationP()
        {
            return string.Format("sb{0:000}NP", _id);
        }

        /// <summary>
        /// Internal property name creation
        /// </summary>
        private string prVisible()
        {
            return string.Format("sb{0:000}V", _id);
        }

        /// <summary>
        /// Internal property name creation
        /// </summary>
        private string prEnable()
        {
            return string.Format("sb{0:000}E", _id);
        }

        /// <summary>
        /// required virtual implementation
        /// </summary>
        public override void establishProperties()
        {
            onConsole?.Invoke("CPLLCSDKXUIStatusButton[" + _type + "] [" + Value.id + "] establishProperties");
            // Only the status icon, action and navigation properties are optional; createUI must
            // emit exactly the same optional set or the layout names a property that was never
            // registered.
            _owner.Properties[prLabel()] = new SOLNOTECProperty<string>(_owner.Entity, prLabel());
            _owner.Properties[prStatus()] = new SOLNOTECProperty<string>(_owner.Entity, prStatus());
            _owner.Properties[prEnable()] = new SOLNOTECProperty<bool>(_owner.Entity, prEnable());
            _owner.Properties[prVisible()] = new SOLNOTECProperty<bool>(_owner.Entity, prVisible());
            if (Value.hasStatusIcon)
            {
                _owner.Properties[prStatusIcon()] = new SOLNOTECProperty<string>(_owner.Entity, prStatusIcon());
            }
            _owner.Properties[prButtonLabel()] = new SOLNOTECProperty<string>(_owner.Entity, prButtonLabel());
            if (Value.hasAction)
            {
                _owner.Properties[prButtonAction()] = new SOLNOTECProperty<string>(_owner.Entity, prButtonAction());
                // The parameter property exists only when parameters were configured, matching the
                // check in createUI.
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
        /// Internal action name creation
        /// </summary>
        private string caCommand()
        {
            return string.Format("sb{0:000}", _id);
        }

        /// <summary>
        /// Internal action name creation
        /// </summary>
        private string caUiCommand()
        {
            // Shares its three-digit id with caCommand, so "sb007" and "setSb007" are registered
            // as a pair and removed together.
            return "setSb" + string.Format("{0:000}", _id);
        }

        /// <summary>
        /// establish actions callable from the driver
        /// must me in the form type + text + press unless ignoreType is true
        /// </summary>
        /// <param name="usePress">turning this off means the button will need to be defined in the driver</param>
        /// <param name="hasActions">turning this off means this extension will define no actions</param>
        /// <param name="ignoreType">if the text does not start with type then turn this on</param>
        public void establishActions(bool usePress = true, bool hasActions = true, bool ignoreType = false)
        {
            onConsole?.Invoke(string.Format("{0}[{1}] [{2}] establishActions  {3}", UIX, _type, Value.id, hasActions));
            _hasActions = hasActions;
            // The script action text is the device type, the configured text and "Press"; for
            // example type "Blind", text "Open" gives "BlindOpenPress".
            string s = (ignoreType ? "" : _device.coverType) + Value.text + (usePress ? "Press" : "");
            onConsole?.Invoke("CPLLCSDKXUIStatusButton[" + _type + "] [" + Value.id + "] establishActions  " + s);
            // Removing before adding lets establishActions run more than once without duplicating
            // the registration, and with hasActions off it clears a previous script action.
            SOLNOTECAction.Remove(_owner.Entity, _owner.Actions, caUiCommand());
            if (_hasActions)
            {
                SOLNOTECAction.SQ(_owner.Entity, _owner.Actions, caUiCommand(), s).onExecuted += (a, v) =>
                {
                    onConsole?.Invoke("CPLLCSDKXUIStatusButton[" + _type + "] [" + Value.id + "] SQ buttonPressed");
                    buttonPressed();
                };
            }
            SOLNOTECAction.Remove(_owner.Entity, _owner.Actions, caCommand());
            // The UI action is always registered, even with hasActions off, because the layout
            // button fires it.
            SOLNOTECAction.UI(_owner.Entity, _owner.Actions, caCommand()).onExecuted += (a, v) =>
            {
                onConsole?.Invoke("CPLLCSDKXUIStatusButton[" + _type + "] [" + Value.id + "]UI  buttonPressed");
                buttonPressed();
            };
        }

        /// <summary>
        /// internal handling for a button pressed event
        /// </summary>
        private void buttonPressed()
        {
            onConsole?.Invoke(string.Format("{0}[{1}] [{2}] buttonPressed {3}:{4}", UIX, _type, Value.id, _hasEvents, _triggerEvent));
            // Presses are dropped while the owner is unlicensed or disabled, so neither the
            // delegate nor the event fires.
            if (!_owner.isLicensed || !_owner.isEnabled) return;
            onButtonPressed?.Invoke();
            // The event is looked up by Value.id, which equals ceEvent() here, so establishEvents
            // with useEvents on must have run first.
            if (_hasEvents && _triggerEvent) _owner.Events[Value.id].Trigger();
        }

        /// <summary>
        /// Internal event name creation
        /// </summary>
        private string ceEvent()
        {
            return string.Format("sb{0:000}", _id);
        }

        /// <summary>
        /// establish events that trigger communication out
        /// </summary>
        /// <param name="usePress">turning this off means that the auto generated description needs to be overwritten</param>
        /// <param name="useEvents">turning this off means this extention will not define any events</param>
        public void establishEvents(bool usePress = true, bool useEvents = true, bool triggerEvent = true)
        {
            onConsole?.Invoke(string.Format("{0}[{1}] [{2}] establishEvents {3}:{4}:{5}", UIX, _type, Value.id, usePress, useEvents, triggerEvent));
            _hasEvents = useEvents;
            _triggerEvent = triggerEvent;
            SOLNOTECEvent.Remove(_owner.Entity, _owner.Events, ceEvent());
            if (_hasEvents)
            {
                string s = CPLLCSDKUIX.cleanIt(Value.uiFeedback);
                // With usePress the description reads "type text Pressed"; without it "type is
                // text".
                string eventDescription = _device.coverType + (usePress ? "" : " is") + " " + s + (usePress ? " Pressed" : "");
                _owner.Events[Value.id] = new SOLNOTECEvent(_owner.Entity, ceEvent(), eventDescription, true);
            }
        }

        /// <summary>
        /// trigger the event manually
        /// </summary>
        public void triggerEvent()
        {
            onConsole?.Invoke("CPLLCSDKXUIStatusButton[" + _type + "] [" + Value.id + "] triggerEvent");
            // Fires even when events are turned off, so it relies on establishEvents having
            // created the event.
            _owner.Events[ceEvent()].Trigger();
        }

        /// <summary>
        /// to determine whether to generate the visible text
        /// </summary>
        private bool _hasVisible { get; set; }

        /// <summary>
        /// to determine whether to generate the enable text
        /// </summary>
        private bool _hasEnable { get; set; }

        /// <summary>
        /// Create the UI
        /// </summary>
        /// <param name="hasVisible">set to false to generate an always visible item</param>
        /// <param name="hasEnable">set to false to generate an always enabled item</param>
        /// <returns>cresnet capable ui text with doesn't support dynamic lists</returns>
        public string createUI(int indent, bool hasVisible = true, bool hasEnable = true)
        {
            onConsole?.Invoke(string.Format("{0}[{1}] [{2}] createUi {3:00}:{4}  {5}:{6}", UIX, _type, Value.id, _id, indent, Value.hasAction, Value.hasNavigation));
            // Remembered so updateUI writes visibility and enable only when createUI emitted those
            // properties.
            _hasVisible = hasVisible;
            _hasEnable = hasEnable;
            // Each optional fragment is empty when its feature is off, keeping the layout in step
            // with establishProperties.
            string s = Value.hasStatusIcon ? CPLLCSDKUIX.uiStatusIcon(prStatusIcon()) : "";
            string b = Value.hasAction ? (
                CPLLCSDKUIX.uiButtonAction(prButtonAction()) + (string.IsNullOrEmpty(Value.actionParameters) ? "" : CPLLCSDKUIX.uiActionParameters(prActionP()))
                ) : "";
            string n = Value.hasNavigation ? (
                CPLLCSDKUIX.uiNavigation(prNavigation()) + (string.IsNullOrEmpty(Value.navigationParameters) ? "" : CPLLCSDKUIX.uiNavigationParameters(prNavigationP()))
                ) : "";

            return (
                CPLLCSDKUIX.uiBeginOfLine("statusandbutton", indent) +
                CPLLCSDKUIX.uiId(Value.id) +
                CPLLCSDKUIX.uiLabel(prLabel()) +
                CPLLCSDKUIX.uiStatus(prStatus()) +
                CPLLCSDKUIX.uiButtonLabel(prButtonLabel()) +
                s +
                b +
                n +
                (hasVisible ? CPLLCSDKUIX.uiVisible(prVisible()) : "") +
                (hasEnable ? CPLLCSDKUIX.uiEnabled(prEnable()) : "") +
                CPLLCSDKUIX.uiEndofLine(true)
                );
        }

        /// <summary>
        /// initializes the UI to defaults on connection
        /// </summary>
        public override void initializeUI()
        {
            onConsole?.Invoke("CPLLCSDKXUIStatusButton[" + _type + "] [" + Value.id + "] initializeUI " + Value.uiText + ":" + Value.icon);
            ((SOLNOTECProperty<string>)_owner.Properties[prLabel()]).Value = Value.uiText;
            ((SOLNOTECProperty<string>)_owner.Properties[prStatus()]).Value = Value.icon;
        }

        /// <summary>
        /// initializes the UI to defaults on connection
        /// </summary>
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
        /// updates the UI during program
        /// </summary>
        /// <param name="label">overridden label</param>
        public void updateUI(string label, string status, string icon, string button, bool visible = true, bool enable = true)
        {
            onConsole?.Invoke("CPLLCSDKXUIStatusButton[" + _type + "] [" + Value.id + "] updateUI " + label + ":" + status + ":" + icon + ":" + button);
            // Visibility and enable are applied first, and only for the properties chosen in
            // createUI.
            updateUI(visible, enable);
            ((SOLNOTECProperty<string>)_owner.Properties[prLabel()]).Value = label;
            ((SOLNOTECProperty<string>)_owner.Properties[prStatus()]).Value = status;
            // The icon argument is ignored when no status icon property was registered.
            if (Value.hasStatusIcon) ((SOLNOTECProperty<string>)_owner.Properties[prStatusIcon()]).Value = icon;
            ((SOLNOTECProperty<string>)_owner.Properties[prButtonLabel()]).Value = button;
        }

        /// <summary>
        /// updates the UI during program with label unmodified
        /// </summary>
        public override void updateUI(bool visible = true, bool enable = true)
        {
            onConsole?.Invoke(string.Format("{0}[{1}] [{2}] updateUI {3}:{4}", UIX, _type, Value.id, visible, enable));
            if (_hasVisible) ((SOLNOTECProperty<bool>)_owner.Properties[prVisible()]).Value = visible;
            if (_hasEnable) ((SOLNOTECProperty<bool>)_owner.Properties[prEnable()]).Value = enable;
        }
    }
}
