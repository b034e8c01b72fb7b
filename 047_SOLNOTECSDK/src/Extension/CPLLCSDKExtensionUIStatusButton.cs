/*
 * Wraps one CPLLCSDKUIXButton as a status button line of a driver UI. It keeps the button text in
 * NVRAM, registers entity properties, a press action, a refresh action and an event on the owner,
 * and emits the "button(sc)" UI line bound to those properties. Every property, action and event
 * key is the device's coverType plus a fixed suffix, so the keys depend on the device rather than
 * on id. The setters in initializeUI and updateUI cast entries that establishProperties creates,
 * and updateUI(bool, bool) reads flags that createUI sets. Either registered action ends in
 * UIPressed, which calls onButtonPressed and can trigger the stored event.
 */
using Crestron.DeviceDrivers.EntityModel.Data;
using System;
using System.Collections.Generic;

using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIStatusButton : CPLLCSDKExtensionUIBase
    {
        #region Constants

        public const int totalIDs = 1;

        #endregion

        #region Events

        /// <summary>
        /// Invoked from UIPressed once the licence and enable checks pass, before any event is
        /// triggered; with no handler attached it is skipped.
        /// </summary>
        public Action onButtonPressed;

        #endregion

        #region Variables

        private CPLLCSDKUIXButton button;
        /// <summary>
        /// Set only by createUI; while false, updateUI(bool, bool) leaves the visible property
        /// untouched, matching a UI line that carries no visible binding.
        /// </summary>
        private bool hasVisible;
        /// <summary>
        /// Set only by createUI; while false, updateUI(bool, bool) leaves the enable property
        /// untouched.
        /// </summary>
        private bool hasEnable;

        #endregion

        #region Constructor and Destructor

        public CPLLCSDKExtensionUIStatusButton(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKUIXButton button, int id)
        {
            this.owner = owner;
            this.device = device;
            // Every key below is built from name, e.g. coverType "blind" gives
            // "blind_propertyLabel", "blind_actionPress" and "blind_event".
            this.name = device.coverType;

            // The passed button's id is overwritten just below, so any id set by the caller is
            // lost.
            this.Value = button;
            this.index = id;
            // The id becomes "status_button_3" for id 3; it is also the NVRAM attribute key.
            this.Value.id = string.Format("status_button_{0}", id);
        }

        #endregion

        #region Methods

        // Value
        public CPLLCSDKUIXButton Value { get => this.button; set => this.button = value; }

        // ToString
        public override string ToString()
        {
            return this.Value.ToString();
        }

        // Dispose
        public override void Dispose()
        {
            onConsole?.Invoke("SOLNOTEC[" + this.nameLong + "].extension[" + this.Value.id + "].Dispose");
        }

        //extends attributes
        public void establishAttributes(string title, string help, string value = "", bool required = false)
        {
            onConsole?.Invoke(string.Format("SOLNOTEC[{1}].establishAttributes[{2}].{0} - hasAttributes[{3}]",
                "extension", this.nameLong, this.Value.id, Value.noAttributes));

            // Buttons flagged noAttributes get no NVRAM entry, and retrieveAttributes returns
            // early for them as well.
            if (Value.noAttributes) return;

            // The attribute is keyed by the button id, the same key retrieveAttributes reads back.
            this.owner.NVRAM.addString(Value.id, title, help, value, required, false);
        }

        public override void retrieveAttributes()
        {
            onConsole?.Invoke(string.Format("SOLNOTEC[{1}].retrieveAttribute[{2}].{0} - hasAttributes[{3}]",
                "extension", this.nameLong, this.Value.id, Value.noAttributes));

            if (Value.noAttributes) return;

            // The stored text becomes both the title and the UI label, and an empty entry marks
            // the button inactive, e.g. "" gives active false and "Open" gives true.
            Value.text = this.owner.NVRAM.getString(Value.id);

            Value.uiText = Value.text;

            Value.active = !string.IsNullOrEmpty(Value.text);

            onConsole?.Invoke(string.Format("SOLNOTEC[{1}].retrieveAttribute[{2}].{0} - Title[{3}], Active[{4}]",
                "extension", this.nameLong, this.Value.id, Value.text, Value.active));
        }

        // properties
        private string propertyLabel
        {
            // Each name is the device name plus a suffix, e.g. "blind_propertyStatus";
            // establishProperties, createUI and the setters all go through these getters, which
            // keeps their keys in step.
            get { return string.Format("{0}_propertyLabel", this.name); }
        }

        private string propertyStatus
        {
            get { return string.Format("{0}_propertyStatus", this.name); }
        }

        private string propertyStatusIcon
        {
            get { return string.Format("{0}_propertyStatusIcon", this.name); }
        }

        private string propertyButtonLabel
        {
            get { return string.Format("{0}_propertyButtonLabel", this.name); }
        }

        private string propertyActionText
        {
            get { return string.Format("{0}_actionText", this.name); }
        }

        private string propertyActionParameters
        {
            get { return string.Format("{0}_actionParameters", this.name); }
        }

        private string propertyNavigationText
        {
            get { return string.Format("{0}_navigationText", this.name); }
        }

        private string propertyNavigationParameters
        {
            get { return string.Format("{0}_navigationParameters", this.name); }
        }

        private string propertyVisible
        {
            get { return string.Format("{0}_propertyVisible", this.name); }
        }

        private string propertyEnable
        {
            get { return string.Format("{0}_propertyEnable", this.name); }
        }

        // properties
        public override void establishProperties()
        {
            onConsole?.Invoke("SOLNOTEC[" + this.nameLong + "].extension[" + this.Value.id + "].establishProperties");

            // properties - label, status, icon, if button is used
            this.owner.Properties[this.propertyLabel] = new SOLNOTECProperty<string>(this.owner.Entity, this.propertyLabel);

            // Label, status, enable, visible and button label are always created; icon, action and
            // navigation entries only when the button flags ask for them, the same conditions
            // createUI uses for its bindings.
            this.owner.Properties[this.propertyStatus] = new SOLNOTECProperty<string>(this.owner.Entity, this.propertyStatus);

            // Visible and enable are bool properties, and updateUI(bool, bool) casts them back to
            // SOLNOTECProperty<bool>, so the type here must match.
            this.owner.Properties[this.propertyEnable] = new SOLNOTECProperty<bool>(this.owner.Entity, this.propertyEnable);
            this.owner.Properties[this.propertyVisible] = new SOLNOTECProperty<bool>(this.owner.Entity, this.propertyVisible);

            // The icon entry exists only with hasStatusIcon, which is why updateUI guards its icon
            // write with the same flag.
            if (Value.hasStatusIcon) this.owner.Properties[this.propertyStatusIcon] = new SOLNOTECProperty<string>(this.owner.Entity, this.propertyStatusIcon);

            this.owner.Properties[this.propertyButtonLabel] = new SOLNOTECProperty<string>(this.owner.Entity, this.propertyButtonLabel);

            if (Value.hasAction)
            {
                this.owner.Properties[this.propertyActionText] = new SOLNOTECProperty<string>(this.owner.Entity, this.propertyActionText);

                // Parameter properties are added only when the parameter text is non-empty, the
                // same test createUI applies before binding them.
                if (!string.IsNullOrEmpty(Value.actionParameters))
                {
                    this.owner.Properties[this.propertyActionParameters] = new SOLNOTECProperty<string>(this.owner.Entity, this.propertyActionParameters);
                }
            }

            if (Value.hasNavigation)
            {
                this.owner.Properties[this.propertyNavigationText] = new SOLNOTECProperty<string>(this.owner.Entity, this.propertyNavigationText);

                if (!string.IsNullOrEmpty(Value.navigationParameters))
                {
                    this.owner.Properties[this.propertyNavigationParameters] = new SOLNOTECProperty<string>(this.owner.Entity, this.propertyNavigationParameters);
                }
            }

        }

        // actions
        private string actionUIRefresh
        {
            get { return string.Format("{0}_actionUIRefresh", this.name); }
        }

        private string actionPress
        {
            get { return string.Format("{0}_actionPress", this.name); }
        }

        // actions
        public void establishActions(bool usePress = true, bool hasActions = true, bool ignoreType = false)
        {
            onConsole?.Invoke(string.Format("SOLNOTEC[{1}].establishActions[{2}].{0} - Parameter[{3}]",
                "extension", this.nameLong, this.Value.id, hasActions));

            // Stores the flag on the base class; when false the press action is removed below and
            // not registered again.
            hasAction = hasActions;

            // E.g. coverType "blind", text "Open", usePress true and ignoreType false give
            // "blindOpen=1"; ignoreType drops the prefix and usePress false drops "=1".
            string pressValue = (ignoreType ? string.Empty : this.device.coverType) + this.Value.text + (usePress ? "=1" : string.Empty);

            // notify
            onConsole?.Invoke("SOLNOTEC[" + this.nameLong + "].extension[" + this.Value.id + "].establishActions - pressValue = " + pressValue);

            // The old press action is cleared before registering, so running this again does not
            // attach sendToUI twice.
            SOLNOTECAction.Remove(this.owner.Entity, this.owner.Actions, this.actionPress);

            if (hasAction)
            {
                SOLNOTECAction.SQ(this.owner.Entity, this.owner.Actions, this.actionPress, pressValue).onExecuted += sendToUI;
            }

            SOLNOTECAction.Remove(this.owner.Entity, this.owner.Actions, this.actionUIRefresh);

            // The refresh action is registered whatever hasActions says, and its handler is the
            // updateUI overload that takes action arguments.
            SOLNOTECAction.UI(this.owner.Entity, this.owner.Actions, this.actionUIRefresh).onExecuted += updateUI;
        }

        private void UIPressed()
        {
            onConsole?.Invoke(string.Format("SOLNOTEC[{1}].UIPressed[{2}].{0} - hasEvent[{3}], doTriggered[{4}]",
                "extension", this.nameLong, this.Value.id, hasEvent, doTriggered));

            // Unless the owner is both licensed and enabled, neither the callback nor the event
            // fires.
            if (!this.owner.isLicensed || !this.owner.isEnabled) return;

            onButtonPressed?.Invoke();

            if (hasEvent && doTriggered)
            {
                // Events are stored under eventUI, the same key triggerEvent looks them up under.
                this.owner.Events[this.eventUI].Trigger();
            }
        }

        // events
        private string eventUI
        {
            get { return string.Format("{0}_event", this.name); }
        }

        public void establishEvents(bool usePress = true, bool useEvents = true, bool triggerEvent = true)
        {
            onConsole?.Invoke(string.Format("SOLNOTEC[{1}].establishEvents[{2}].{0} - Param[{3}, {4}, {5}]",
                "extension", this.nameLong, this.Value.id, usePress, useEvents, triggerEvent));

            this.hasEvent = useEvents;
            // cover - R = [UI_Refresher[UI_IDPlaceHolder]]

            this.doTriggered = triggerEvent;

            // After a call with useEvents false no event remains under eventUI; UIPressed checks
            // hasEvent before it looks one up.
            SOLNOTECEvent.Remove(this.owner.Entity, this.owner.Events, this.eventUI);

            if (hasEvent)
            {
                string LFeedback = CPLLCSDKUIX.cleanIt(Value.uiFeedback);

                // With usePress true and cleaned feedback F this gives "blind - R =
                // [UI_Refresher[F]]=1"; with usePress false the type gets "=0" and nothing follows
                // F.
                string eventValue = this.device.coverType + (usePress ? string.Empty : "=0") + @" - R = [UI_Refresher[" + LFeedback + (usePress ? "]]=1" : string.Empty);

                this.owner.Events[this.eventUI] = new SOLNOTECEvent(this.owner.Entity, this.eventUI, eventValue, true);
            }
        }

        public void triggerEvent()
        {
            onConsole?.Invoke("SOLNOTEC[" + this.nameLong + "].extension[" + this.Value.id + "].triggerEvent");

            // Looks the event up directly under eventUI, so establishEvents must have stored one
            // with useEvents true first.
            this.owner.Events[this.eventUI].Trigger();
        }

        //
        // UI Generation only
        //

        public string createUI(int indent, bool hasVisible = true, bool hasEnable = true)
        {
            onConsole?.Invoke(string.Format("SOLNOTEC[{1}].createUI[{2}].{0} - name[{3}], indent[{4}], hasAction[{5}], hasNavigation[{6}]",
                "extension", this.nameLong, this.Value.id, this.name, indent, Value.hasAction, Value.hasNavigation));

            // Records which bindings the line carries, so updateUI(bool, bool) writes only the
            // properties the UI binds.
            this.hasVisible = hasVisible;
            this.hasEnable = hasEnable;

            string stringUIStatusIcon = Value.hasStatusIcon ? CPLLCSDKUIX.uiStatusIcon(this.propertyStatusIcon) : string.Empty;
            // Parameter bindings are added only when their text is non-empty, matching
            // establishProperties.
            string stringUIButtonAction = Value.hasAction ? CPLLCSDKUIX.uiButtonAction(this.propertyActionText) + (string.IsNullOrEmpty(Value.actionParameters) ? string.Empty : CPLLCSDKUIX.uiActionParameters(this.propertyActionParameters)) : string.Empty;
            string stringUIButtonNavigation = Value.hasNavigation ? CPLLCSDKUIX.uiNavigation(this.propertyNavigationText) + (string.IsNullOrEmpty(Value.navigationParameters) ? string.Empty : CPLLCSDKUIX.uiNavigationParameters(this.propertyNavigationParameters)) : string.Empty;

            // Fragments go in a fixed order: id, label, status, button label, then optional icon,
            // action, navigation, visible and enable, closed by the end-of-line marker.
            return (
                CPLLCSDKUIX.uiBeginOfLine("button(sc)", indent) +
                CPLLCSDKUIX.uiId(this.Value.id) +
                CPLLCSDKUIX.uiLabel(this.propertyLabel) +
                CPLLCSDKUIX.uiStatus(this.propertyStatus) +
                CPLLCSDKUIX.uiButtonLabel(this.propertyButtonLabel) +
                stringUIStatusIcon +
                stringUIButtonAction +
                stringUIButtonNavigation +
                (hasVisible ? CPLLCSDKUIX.uiVisible(this.propertyVisible) : string.Empty) +
                (hasEnable ? CPLLCSDKUIX.uiEnabled(this.propertyEnable) : string.Empty) + 
                CPLLCSDKUIX.uiEndofLine(true)
                );
        }

        /// <summary>
        /// Label takes uiText and status takes icon; both entries are created by
        /// establishProperties, which must have run first.
        /// </summary>
        public override void initializeUI()
        {
            onConsole?.Invoke("SOLNOTEC[" + this.nameLong + "].extension[" + this.Value.id + "].initializeUI - " + Value.uiText + ", " + Value.icon);

            ((SOLNOTECProperty<string>)this.owner.Properties[this.propertyLabel]).Value = Value.uiText;
            ((SOLNOTECProperty<string>)this.owner.Properties[this.propertyStatus]).Value = Value.icon;
        }

        /// <summary>
        /// Same as the parameterless form, but the caller supplies the label and status values.
        /// </summary>
        public override void initializeUI(string label, string icon)
        {
            onConsole?.Invoke("SOLNOTEC[" + this.nameLong + "].extension[" + this.Value.id + "].initializeUI - " + label + ", " + icon);

            ((SOLNOTECProperty<string>)this.owner.Properties[this.propertyLabel]).Value = label;
            ((SOLNOTECProperty<string>)this.owner.Properties[this.propertyStatus]).Value = icon;
        }

        public void initializeUI(string label)
        {
            onConsole?.Invoke("SOLNOTEC[" + this.nameLong + "].extension[" + this.Value.id + "].initializeUI - " + label);

            ((SOLNOTECProperty<string>)this.owner.Properties[this.propertyLabel]).Value = label;
        }

        /// <summary>
        /// Visibility and enable are set first, then the texts; the icon is written only with
        /// hasStatusIcon, since only then does its property exist.
        /// </summary>
        public void updateUI(string label, string status, string icon, string button, bool visible = true, bool enable = true)
        {
            // notify
            onConsole?.Invoke("SOLNOTEC[" + this.nameLong + "].extension[" + this.Value.id + "].updateUI - " + label + ", " + status + ", " + icon + ", " + button);

            this.updateUI(visible, enable);

            ((SOLNOTECProperty<string>)this.owner.Properties[this.propertyLabel]).Value = label;
            ((SOLNOTECProperty<string>)this.owner.Properties[this.propertyStatus]).Value = status;
            if (Value.hasStatusIcon) ((SOLNOTECProperty<string>)this.owner.Properties[this.propertyStatusIcon]).Value = icon;
            ((SOLNOTECProperty<string>)this.owner.Properties[this.propertyButtonLabel]).Value = button;
        }

        public override void updateUI(bool visible = true, bool enable = true)
        {
            onConsole?.Invoke(string.Format("SOLNOTEC[{1}].updateUI[{2}].{0} - visible[{3}], enable[{4}]",
                "extension", this.nameLong, this.Value.id, visible, enable));

            // Both flags come from createUI and stay false until it runs, so nothing is written
            // before then.
            if (hasVisible) ((SOLNOTECProperty<bool>)this.owner.Properties[this.propertyVisible]).Value = visible;
            if (hasEnable) ((SOLNOTECProperty<bool>)this.owner.Properties[this.propertyEnable]).Value = enable;
 
        }
        /// <summary>
        /// Press action handler; the arguments are ignored and the press goes through UIPressed.
        /// </summary>
        private void sendToUI(string p, IDictionary<string, DriverEntityValue> v)
        {
            // notifiy
            onConsole?.Invoke("SOLNOTEC[" + this.nameLong + "].extension[" + this.Value.id + "].sendToUI");

            UIPressed();
        }

        /// <summary>
        /// Refresh action handler; it also goes to UIPressed, so a refresh runs the same licence
        /// check, callback and event as a press.
        /// </summary>
        private void updateUI(string p, IDictionary<string, DriverEntityValue> v)
        {
            // notify
            onConsole?.Invoke("SOLNOTEC[" + this.nameLong + "].extension[" + this.Value.id + "].updateUI");

            UIPressed();
        }

        #endregion
    }
}
