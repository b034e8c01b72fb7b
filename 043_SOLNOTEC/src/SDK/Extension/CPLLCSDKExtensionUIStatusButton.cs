/*
 * Builds one STATUS_BUTTON entry for a driver UI and wires it into the owner's property, action
 * and event tables. The constructor pads the numeric id into the button's string id, which keys
 * the device attribute, both actions and the event, while property keys use the bare id instead. A
 * typical order is establishAttributes, retrieveAttributes, establishProperties, establishActions,
 * establishEvents, then createUI to emit the definition line, then initializeUI and updateUI to
 * write values. Either registered action leads to eventExecuted, which calls onButtonPressed and
 * may trigger the stored event, but only while the owner is licensed and enabled.
 */
using System;
using System.Collections.Generic;

using SOLNOTEC.BaseClass;

using Crestron.DeviceDrivers.EntityModel.Data;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// Status Button
    /// </summary>
    public class CPLLCSDKExtensionUIStatusButton : CPLLCSDKExtensionUIBase
    {
        public const int totalIDs = 1;

        /// <summary>
        /// Raised from eventExecuted when either action runs, and only while the owner is licensed
        /// and enabled. It fires whether or not events are in use.
        /// </summary>
        public Action onButtonPressed;

        private CPLLCSDKUIXButton _Value;

        /// <summary>
        /// Set by createUI and read by updateUI(bool, bool). Both start false, so the visible and
        /// enable properties are not written until createUI has run with them true.
        /// </summary>
        private bool hasVisible;
        private bool hasEnable;

        /// <summary>
        /// SOLNOTEC SDK Extension Constructor
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="device"></param>
        /// <param name="button"></param>
        /// <param name="id"></param>
        public CPLLCSDKExtensionUIStatusButton(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKUIXButton button, int id)
        {
            this.owner = owner;
            this.device = device;
            this.type = this.device.coverType;
            this.Value = button;
            this.id = id;
            // Value.id is the zero-padded form, e.g. id 7 gives "07". It keys the device string
            // attribute, the event entry and the change action, while property keys use the
            // unpadded id.
            this.Value.id = string.Format("{0:00}", id);
        }

        public CPLLCSDKUIXButton Value
        {
            get
            {
                return _Value;
            }

            set
            {
                _Value = value;
            }
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public override void Dispose()
        {
            // Only logs. It does not remove the actions, event or properties this object
            // registered on the owner.
            onConsole?.Invoke("STATUS_BUTTON " + type + "[" + this.Value.id + "] Dispose");
        }

        #region Attributes

        /// <summary>
        /// Registers a string attribute on the device under Value.id unless the button is marked
        /// noAttributes. retrieveAttributes later reads the same key back.
        /// </summary>
        public void establishAttributes(string title, string help, string value = "", Boolean required = false)
        {
            onConsole?.Invoke(string.Format("{0}[{1}.{2}] establishAttributes. noAttributes = {3}",
                "STATUS_BUTTON", type, this.Value.id, this.Value.noAttributes));

            if (this.Value.noAttributes) return;

            owner.Device.addString(Value.id, title, help, value, required);
        }

        /// <summary>
        /// Loads the configured text from the device attribute. An empty text leaves the button
        /// inactive, e.g. "" gives active false and "Lights" gives active true. With noAttributes
        /// set nothing is read, so text, uiText and active keep their earlier values.
        /// </summary>
        public override void retrieveAttributes()
        {
            onConsole?.Invoke(string.Format("{0}[{1}.{2}] retrieveAttributes. noAttributes = {3}",
                "STATUS_BUTTON", type, this.Value.id, this.Value.noAttributes));

            if (this.Value.noAttributes) return;

            this.Value.text = this.owner.Device.getString(this.Value.id);
            // uiText starts equal to text. initializeUI() later publishes uiText as the label.
            this.Value.uiText = this.Value.text;
            this.Value.active = !string.IsNullOrEmpty(this.Value.text);

            onConsole?.Invoke(string.Format("{0}[{1}.{2}] retrieveAttributes. text = {3}, active = {4}",
                "STATUS_BUTTON", type, this.Value.id, this.Value.text, this.Value.active));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Property keys use the id without padding, e.g. id 7 gives "7%b_Label". Every ui* key
        /// below follows the same pattern with a different suffix.
        /// </summary>
        private string uiLabel
        {
            get
            {
                return string.Format("{0}%b_Label", id);
            }
        }

        private string uiStatus
        {
            get
            {
                return string.Format("{0}%b_Status", id);
            }
        }

        private string uiButton
        {
            get
            {
                return string.Format("{0}%b_Button", id);
            }
        }

        private string uiIcon
        {
            get
            {
                return string.Format("{0}%b_Icon", id);
            }
        }

        private string uiNavigation
        {
            get
            {
                return string.Format("{0}%b_Navigation", id);
            }
        }

        private string uiNavigationParameters
        {
            get
            {
                return string.Format("{0}%b_NavigationParameters", id);
            }
        }

        private string uiVisible
        {
            get
            {
                return string.Format("{0}%b_Visible", id);
            }
        }

        private string uiEnable
        {
            get
            {
                return string.Format("{0}%b_Enable", id);
            }
        }

        private string uiAction
        {
            get
            {
                return string.Format("{0}%b_Action", id);
            }
        }
        private string uiActionParameters
        {
            get
            {
                return string.Format("{0}%b_ActionParameters", id);
            }
        }

        /// <summary>
        /// Registers the owner properties that createUI references. It must run before initializeUI
        /// or updateUI, which look these entries up by key and cast them.
        /// </summary>
        public override void establishProperties()
        {
            onConsole?.Invoke("STATUS_BUTTON " + type + "[" + this.Value.id + "] establishProperties");

            owner.Properties[uiLabel] = new SOLNOTECProperty<string>(owner, uiLabel);
            owner.Properties[uiStatus] = new SOLNOTECProperty<string>(owner, uiStatus);

            owner.Properties[uiEnable] = new SOLNOTECProperty<bool>(owner, uiEnable);
            owner.Properties[uiVisible] = new SOLNOTECProperty<bool>(owner, uiVisible);

            // The icon property exists only with hasStatusIcon. This matches the guarded icon
            // write in updateUI and the optional icon part in createUI.
            if (this.Value.hasStatusIcon)
                owner.Properties[uiIcon] = new SOLNOTECProperty<string>(owner, uiIcon);

            owner.Properties[uiButton] = new SOLNOTECProperty<string>(owner, uiButton);

            // Action and navigation properties follow hasAction and hasNavigation. Their parameter
            // properties are added only for a non-empty parameter string, the same test createUI
            // uses before emitting them.
            if (this.Value.hasAction)
            {
                owner.Properties[uiAction] = new SOLNOTECProperty<string>(owner, uiAction);

                if(!string.IsNullOrEmpty(this.Value.actionParameters))
                    owner.Properties[uiActionParameters] = new SOLNOTECProperty<string>(owner, uiActionParameters);
            }

            if (this.Value.hasNavigation)
            {
                owner.Properties[uiNavigation] = new SOLNOTECProperty<string>(owner, uiNavigation);

                if (!string.IsNullOrEmpty(this.Value.navigationParameters))
                    owner.Properties[uiNavigationParameters] = new SOLNOTECProperty<string>(owner, uiNavigationParameters);
            }
        }

        #endregion

        #region Actions

        /// <summary>
        /// The change action uses the padded id string, e.g. "07" for id 7; the reload action adds
        /// a suffix, e.g. "07Reload", so the two never collide.
        /// </summary>
        private string actionUIChangeID
        {
            get
            {
                return string.Format("{0:00}", id);
            }
        }

        private string actionUIReloadID
        {
            get
            {
                return string.Format("{0:00}Reload", id);
            }
        }

        /// <summary>
        /// Registers up to two owner actions. An SQ action, named from the cover type, the button
        /// text and an optional ShortPress suffix, is added only when hasActions is true. A UI
        /// change action is always added. Both handlers lead to eventExecuted.
        /// </summary>
        public void establishActions(bool usePress = true, bool hasActions = true, bool ignoreType = false)
        {
            onConsole?.Invoke(string.Format("{0}[{1}.{2}] establishActions. hasActions = {3}",
                "STATUS_BUTTON", this.type, this.Value.id, hasActions));

            this.hasActions = hasActions;

            // With ignoreType the cover type prefix is dropped, e.g. text "Scene1" with usePress
            // gives "Scene1ShortPress"; otherwise the name is coverType + "Scene1ShortPress". The
            // text comes from retrieveAttributes, so that call has to come first for the name to
            // include it.
            var type = ignoreType ? string.Empty : device.coverType;
            var name = type + this.Value.text + (usePress ? "ShortPress" : string.Empty);

            onConsole?.Invoke("STATUS_BUTTON " + this.type + "[" + this.Value.id + "] establishActions. " + name);

            // Each action id is passed to Remove before its action is created, so a repeated
            // establishActions call re-creates the actions under the same ids. The reload id is
            // removed even when hasActions is false.
            SOLNOTECAction.Remove(owner, actionUIReloadID);

            if (this.hasActions)
            {
                var reloadAction = SOLNOTECAction.SQ(owner, actionUIReloadID, name);
                reloadAction.onExecuted += ActionExecuted;
            }

            SOLNOTECAction.Remove(owner, actionUIChangeID);

            // Registered regardless of hasActions, so UI changes still reach eventExecuted when
            // the SQ action is off.
            var changeAction = SOLNOTECAction.UI(owner, actionUIChangeID);
            changeAction.onExecuted += UIChangeExecuted;
        }

        #endregion

        #region Events

        /// <summary>
        /// Shared by both action handlers. Nothing happens unless the owner is licensed and
        /// enabled.
        /// </summary>
        private void eventExecuted()
        {
            onConsole?.Invoke(string.Format("{0}[{1}.{2}] eventExecuted. useEvents = {3}, triggerEvent = {4}",
                "STATUS_BUTTON", type, this.Value.id, this.useEvents, this.triggerEvents));

            if(owner.isLicensed && owner.isEnabled)
            {
                onButtonPressed?.Invoke();

                // Looks the event up by Value.id, the key establishEvents stored it under. It
                // fires only when establishEvents ran with both useEvents and triggerEvent true.
                if (this.useEvents && this.triggerEvents) owner.Events[this.Value.id].Trigger();
            }
        }

        private string eventExecutedID
        {
            get
            {
                return string.Format("{0:00}", id);
            }
        }

        /// <summary>
        /// Stores the event flags. When useEvents is true it registers an event whose text combines
        /// the cover type, the cleaned uiFeedback and the press mode, e.g. feedback "Open" gives
        /// coverType + ".Open.Pressed" with usePress, or coverType + ".Release.Open" without it.
        /// </summary>
        public void establishEvents(bool usePress = true, bool useEvents = true, bool triggerEvent = true)
        {
            onConsole?.Invoke(string.Format("{0}[{1}.{2}] establishEvents. usePress = {3}, useEvents = {4}, triggerEvent = {5}",
                "STATUS_BUTTON", type, this.Value.id, usePress, useEvents, triggerEvent));

            this.useEvents = useEvents;
            this.triggerEvents = triggerEvent;

            // Remove is called whether or not useEvents is true.
            SOLNOTECEvent.Remove(owner, eventExecutedID);

            if (this.useEvents)
            {
                var feedback = CPLLCSDKUIX.cleanIt(Value.uiFeedback);

                var eventText = device.coverType
                    + (usePress ? string.Empty : ".Release")
                    + "." + feedback
                    + (usePress ? ".Pressed" : string.Empty);

                // Stored under Value.id, which equals eventExecutedID ("07" for id 7), so
                // triggerEvent and eventExecuted reach the same entry.
                owner.Events[Value.id] = new SOLNOTECEvent(owner, eventExecutedID, eventText);
            }
        }

        /// <summary>
        /// Triggers the stored event directly and skips the license, enable and triggerEvents
        /// checks in eventExecuted. establishEvents must have run with useEvents true for the entry
        /// to exist.
        /// </summary>
        public void triggerEvent()
        {
            onConsole?.Invoke("STATUS_BUTTON " + type + "[" + this.Value.id + "] triggerEvent");

            owner.Events[eventExecutedID].Trigger();
        }

        #endregion

        #region UI

        private bool establishVisible()
        {
            return hasVisible;
        }

        private void establishVisible(bool b)
        {
            hasVisible = b;
        }

        private bool establishStatus()
        {
            return hasEnable;
        }

        private void establishStatus(bool b)
        {
            hasEnable = b;
        }

        /// <summary>
        /// Records hasVisible and hasEnable for later updateUI calls. It returns one STATUS_BUTTON
        /// line containing id, label, status and button label, then the optional icon, action and
        /// navigation parts, then the visible and enabled bindings when requested.
        /// </summary>
        public string createUI(int indent, bool hasVisible = true, bool hasEnable = true)
        {
            onConsole?.Invoke(string.Format("{0}[{1}.{2}.{3}] createUI. indent = {4}, hasAction = {5}, hasNavigation = {6}",
                "STATUS_BUTTON", type, this.Value.id, id, indent, Value.hasAction, Value.hasNavigation));

            this.establishVisible(hasVisible);
            this.establishStatus(hasEnable);

            var statusIcon = this.Value.hasStatusIcon ? CPLLCSDKUIX.uiStatusIcon(uiIcon) : string.Empty;

            // Action parameters are appended only when actionParameters is non-empty. Navigation
            // parameters below follow the same rule.
            var action = this.Value.hasAction ? CPLLCSDKUIX.uiButtonAction(uiAction)
                + (string.IsNullOrEmpty(this.Value.actionParameters) ? string.Empty
                : CPLLCSDKUIX.uiActionParameters(uiActionParameters)) : string.Empty;

            var navigation = this.Value.hasNavigation ? CPLLCSDKUIX.uiNavigation(uiNavigation)
                + (string.IsNullOrEmpty(this.Value.navigationParameters) ? string.Empty
                : CPLLCSDKUIX.uiNavigationParameters(uiNavigationParameters)) : string.Empty;

            return CPLLCSDKUIX.uiBeginOfLine("STATUS_BUTTON", indent) +

                CPLLCSDKUIX.uiId(this.Value.id) +

                CPLLCSDKUIX.uiLabel(uiLabel) +
                CPLLCSDKUIX.uiStatus(uiStatus) +
                CPLLCSDKUIX.uiButtonLabel(uiButton) +

                statusIcon + action + navigation +

                (hasVisible ? CPLLCSDKUIX.uiVisible(uiVisible) : string.Empty) +
                (hasEnable ? CPLLCSDKUIX.uiEnabled(uiEnable) : string.Empty) +

                CPLLCSDKUIX.uiEndofLine(true);
        }

        /// <summary>
        /// The label receives uiText and the status property receives Value.icon, not the feedback
        /// text.
        /// </summary>
        public override void initializeUI()
        {
            onConsole?.Invoke("STATUS_BUTTON " + type + "[" + this.Value.id + "] initializeUI. Text = " + Value.uiText + "; " + Value.icon);

            ((SOLNOTECProperty<string>)owner.Properties[uiLabel]).Value = this.Value.uiText;
            ((SOLNOTECProperty<string>)owner.Properties[uiStatus]).Value = this.Value.icon;
        }

        public override void initializeUI(string label, string icon)
        {
            onConsole?.Invoke("STATUS_BUTTON " + type + "[" + this.Value.id + "] initializeUI. Text = " + label + "; " + icon);

            ((SOLNOTECProperty<string>)owner.Properties[uiLabel]).Value = label;
            ((SOLNOTECProperty<string>)owner.Properties[uiStatus]).Value = icon;
        }

        public void initializeUI(string label)
        {
            onConsole?.Invoke("STATUS_BUTTON " + type + "[" + this.Value.id + "] initializeUI. Text = " + label);

            ((SOLNOTECProperty<string>)owner.Properties[uiLabel]).Value = label;
        }

        /// <summary>
        /// Writes visibility and enable first through updateUI(bool, bool). It then writes label,
        /// status and button label, plus the icon only when hasStatusIcon registered that property.
        /// </summary>
        public void updateUI(string label, string status, string icon, string button, bool visible = true, bool enable = true)
        {
            onConsole?.Invoke("STATUS_BUTTON " + type + "[" + this.Value.id + "] updateUI. Label = " + label + "; " + status + "; " + icon + "; " + button);

            this.updateUI(visible, enable);
            ((SOLNOTECProperty<string>)owner.Properties[uiLabel]).Value = label;
            ((SOLNOTECProperty<string>)owner.Properties[uiStatus]).Value = status;

            if (this.Value.hasStatusIcon) ((SOLNOTECProperty<string>)owner.Properties[uiIcon]).Value = icon;
            ((SOLNOTECProperty<string>)owner.Properties[uiButton]).Value = button;
        }

        /// <summary>
        /// Each flag is written only if createUI emitted the matching binding for this button.
        /// </summary>
        public override void updateUI(bool visible = true, bool enable = true)
        {
            onConsole?.Invoke(string.Format("{0}[{1}.{2}] updateUI. visible = {3}, enable = {4}",
                "STATUS_BUTTON", type, this.Value.id, visible, enable));

            if (establishVisible())
                ((SOLNOTECProperty<bool>)owner.Properties[uiVisible]).Value = visible;

            if (establishStatus())
                ((SOLNOTECProperty<bool>)owner.Properties[uiEnable]).Value = enable;
        }

        #endregion

        #region Actions

        /// <summary>
        /// Handler for the SQ action. It ignores the action name and parameters.
        /// </summary>
        private void ActionExecuted(string action, IDictionary<string, DriverEntityValue> parameters)
        {
            onConsole?.Invoke("STATUS_BUTTON " + type + "[" + this.Value.id + "] ActionExecuted");

            eventExecuted();
        }

        /// <summary>
        /// Handler for the UI change action. Like ActionExecuted, it ignores its arguments and
        /// defers to eventExecuted.
        /// </summary>
        private void UIChangeExecuted(string action, IDictionary<string, DriverEntityValue> parameters)
        {
            onConsole?.Invoke("STATUS_BUTTON " + type + "[" + this.Value.id + "] UIChangeExecuted");

            eventExecuted();
        }
        #endregion
    }
}
