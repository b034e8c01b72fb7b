using SOLNOTEC.BaseClass;
using System;

namespace SOLNOTEC.SDK.Extension
{
    /*
    * settings from inheritance
    * : _owner            settings from the driver
    */

    public class CPLLCSDKExtensionUIStatusNavigation : CPLLCSDKExtensionUIBase
    {
        /// <summary>
        /// common UI strings
        /// </summary>
        private const string UIX = "CPLLCSDKXUIStatusNavigation";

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
        public CPLLCSDKExtensionUIStatusNavigation(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKUIXButton button, int id)
        {
            _owner = owner;
            _device = device;
            _type = _device.coverType;
            Value = button;
            _id = id;
            // Renames the shared button object in place to "snNNN", for example id 7 gives
            // "sn007".
            Value.id = string.Format("sn{0:000}", id);
        }

        /// <summary>
        /// dispose required by interface
        /// </summary>
        public override void Dispose()
        {
            onConsole?.Invoke("CPLLCSDKXUIStatusNavigation[" + _type + "] [" + Value.id + "] Dispose");
        }

        /// <summary>
        /// establishes the device specific attributes
        /// </summary>
        public void establishAttributes(string title, string help, string value = "", bool required = false)
        {
            onConsole?.Invoke(string.Format("{0}[{1}] [{2}] establishAttributes {3}", UIX, _type, Value.id, Value.noAttributes));
            if (Value.noAttributes) return;
            _owner.nd.addString(Value.id, title, help, value, required, false);
        }

        /// <summary>  
        /// retreives the device specific attributes
        /// </summary>
        public override void retrieveAttributes()
        {
            onConsole?.Invoke(string.Format("{0}[{1}] [{2}] retrieveAttributes {3}", UIX, _type, Value.id, Value.noAttributes));
            if (Value.noAttributes) return;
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
            return string.Format("sn{0:000}L", _id);
        }

        /// <summary>
        /// Internal property name creation
        /// </summary>
        private string prStatus()
        {
            return string.Format("sn{0:000}S", _id);
        }

        /// <summary>
        /// Internal property name creation
        /// </summary>
        private string prStatusIcon()
        {
            return string.Format("sn{0:000}SI", _id);
        }

        /// <summary>
        /// Internal property name creation
        /// </summary>
        private string prNavigation()
        {
            return string.Format("sn{0:000}N", _id);
        }

        /// <summary>
        /// Internal property name creation
        /// </summary>
        private string prNavigationP()
        {
            return string.Format("sn{0:000}NP", _id);
        }

        /// <summary>
        /// Internal property name creation
        /// </summary>
        private string prVisible()
        {
            return string.Format("sn{0:000}V", _id);
        }

        /// <summary>
        /// Internal property name creation
        /// </summary>
        private string prEnable()
        {
            return string.Format("sn{0:000}E", _id);
        }

        /// <summary>
        /// required virtual implementation
        /// </summary>
        public override void establishProperties()
        {
            onConsole?.Invoke("CPLLCSDKXUIStatusNavigation[" + _type + "] [" + Value.id + "] establishProperties");
            _owner.Properties[prLabel()] = new SOLNOTECProperty<string>(_owner.Entity, prLabel());
            _owner.Properties[prStatus()] = new SOLNOTECProperty<string>(_owner.Entity, prStatus());
            // Unlike the button tile, the status icon is always registered, because createUI
            // always emits it.
            _owner.Properties[prStatusIcon()] = new SOLNOTECProperty<string>(_owner.Entity, prStatusIcon());
            _owner.Properties[prEnable()] = new SOLNOTECProperty<bool>(_owner.Entity, prEnable());
            _owner.Properties[prVisible()] = new SOLNOTECProperty<bool>(_owner.Entity, prVisible());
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
            // Action and event names use the "sb" prefix while properties use "sn", so the same
            // numeric id on a status button tile and a navigation tile would collide on these
            // names.
            return string.Format("sb{0:000}", _id);
        }

        /// <summary>
        /// Internal action name creation
        /// </summary>
        private string caUiCommand()
        {
            return "setSb" + string.Format("{0:000}", _id);
        }

        /// <summary>
        /// establish actions callable from the driver
        /// </summary>
        /// <param name="usePress">turning this off means the button will need to be defined in the driver</param>
        /// <param name="hasActions">turning this off means this extension will define no actions</param>
        /// <param name="ignoreType">if the text does not start with type then turn this on</param>
        public void establishActions(bool usePress = true, bool hasActions = true, bool ignoreType = false)
        {
            onConsole?.Invoke(string.Format("{0}[{1}] [{2}] establishActions  {3}", UIX, _type, Value.id, hasActions));
            // Only records the flag; this tile defines no actions.
            _hasActions = hasActions;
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
        /// <param name="triggerEvent">this exists for backwards compatibility for the button that replaces the navigation</param>
        public void establishEvents(bool usePress = true, bool useEvents = true, bool triggerEvent = true)
        {
            onConsole?.Invoke(string.Format("{0}[{1}] [{2}] establishEvents {3}:{4}:{5}", UIX, _type, Value.id, usePress, useEvents, triggerEvent));
            _hasEvents = useEvents;
            _triggerEvent = triggerEvent;
            // Removing first makes repeated calls replace the event instead of duplicating it.
            SOLNOTECEvent.Remove(_owner.Entity, _owner.Events, ceEvent());
            if (_hasEvents)
            {
                string s = CPLLCSDKUIX.cleanIt(Value.uiFeedback);
                string eventDescription = _device.coverType + (usePress ? "" : " is") + " " + s + (usePress ? " Pressed" : "");
                // Stored under Value.id ("snNNN") while registered as ceEvent() ("sbNNN"), so
                // lookups by either key see different names.
                _owner.Events[Value.id] = new SOLNOTECEvent(_owner.Entity, ceEvent(), eventDescription, true);
            }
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
            _hasVisible = hasVisible;
            _hasEnable = hasEnable;
            string n = Value.hasNavigation ? (
                CPLLCSDKUIX.uiNavigation(prNavigation()) + (string.IsNullOrEmpty(Value.navigationParameters) ? "" : CPLLCSDKUIX.uiNavigationParameters(prNavigationP()))
                ) : "";

            return (
                CPLLCSDKUIX.uiBeginOfLine("statusandnavigation", indent) +
                CPLLCSDKUIX.uiId(Value.id) +
                CPLLCSDKUIX.uiLabel(prLabel()) +
                CPLLCSDKUIX.uiStatus(prStatus()) +
                CPLLCSDKUIX.uiStatusIcon(prStatusIcon()) +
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
            onConsole?.Invoke("CPLLCSDKXUIStatusNavigation[" + _type + "] [" + Value.id + "] initializeUI " + Value.uiText + ":" + Value.icon);
            ((SOLNOTECProperty<string>)_owner.Properties[prLabel()]).Value = Value.uiText;
            ((SOLNOTECProperty<string>)_owner.Properties[prStatus()]).Value = Value.uiFeedback;
            ((SOLNOTECProperty<string>)_owner.Properties[prStatusIcon()]).Value = Value.icon;
        }

        /// <summary>
        /// initializes the UI to defaults on connection
        /// </summary>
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
        /// updates the UI during program
        /// </summary>
        /// <param name="label">overridden label</param>
        public void updateUI(string label, string text, string icon, bool visible = true, bool enable = true)
        {
            try
            {
                onConsole?.Invoke("CPLLCSDKXUIStatusNavigation[" + _type + "] [" + Value.id + "] updateUI " + label + ":" + text + ":" + icon);
                // Any failure, such as a property not yet registered, is passed to onException
                // instead of propagating.
                updateUI(visible, enable);
                ((SOLNOTECProperty<string>)_owner.Properties[prStatusIcon()]).Value = icon;
                ((SOLNOTECProperty<string>)_owner.Properties[prStatus()]).Value = text;
                ((SOLNOTECProperty<string>)_owner.Properties[prLabel()]).Value = label;
            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCSDKXUIStatusNavigation[" + _type + "] [" + Value.id + "] updateUI", e);
            }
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
