/*
 * Wraps one CPLLCSDKUIXButton as a navigation status line of a driver UI. It keeps the button text
 * in NVRAM, registers label, text, icon, visibility, enable and optional navigation properties,
 * can store a refresh event, and emits a "button(acl)" line bound to those properties. All keys
 * are the device's coverType plus a fixed suffix. It registers no actions and has no press path;
 * establishActions only records the flag. The initializeUI and updateUI setters cast entries
 * created by establishProperties, and updateUI(bool, bool) checks flags that createUI sets.
 */
using Crestron.DeviceDrivers.EntityModel.Data;
using System;
using System.Collections.Generic;

using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIStatusNavigation : CPLLCSDKExtensionUIBase
    {
        #region Constants

        public const int totalIDs = 1;

        #endregion

        #region Events
        public Action onButtonPressed;
        #endregion

        #region Variables
        private CPLLCSDKUIXButton button;
        /// <summary>
        /// Set only by createUI; updateUI(bool, bool) writes the visible property only while this
        /// is true.
        /// </summary>
        private bool hasVisible;
        private bool hasEnable;
        #endregion

        #region Constructor and Destructor
        public CPLLCSDKExtensionUIStatusNavigation(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKUIXButton button, int id)
        {
            this.owner = owner;
            this.device = device;
            // E.g. coverType "blind" yields keys such as "blind_propertyText" and "blind_event".
            this.name = device.coverType;

            this.Value = button;
            this.index = id;
            // For id 2 the id becomes "status_navigation_2", which is also the NVRAM attribute
            // key.
            this.Value.id = string.Format("status_navigation_{0}", id);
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
                "navButton", this.nameLong, this.Value.id, Value.noAttributes));

            // With noAttributes set no NVRAM entry is made, and retrieveAttributes leaves the text
            // unchanged.
            if (Value.noAttributes) return;

            this.owner.NVRAM.addString(Value.id, title, help, value, required, false);
        }

        public override void retrieveAttributes()
        {
            onConsole?.Invoke(string.Format("SOLNOTEC[{1}].retrieveAttribute[{2}].{0} - hasAttributes[{3}]",
                "navButton", this.nameLong, this.Value.id, Value.noAttributes));

            if (Value.noAttributes) return;

            // Reads back the string stored under the id; an empty result marks the button
            // inactive, e.g. "Home" gives active true.
            Value.text = this.owner.NVRAM.getString(Value.id);

            Value.uiText = Value.text;

            Value.active = !string.IsNullOrEmpty(Value.text);

            onConsole?.Invoke(string.Format("SOLNOTEC[{1}].retrieveAttribute[{2}].{0} - Title[{3}], Active[{4}]",
                "navButton", this.nameLong, this.Value.id, Value.text, Value.active));
        }

        // properties
        private string propertyLabel
        {
            get { return string.Format("{0}_propertyLabel", this.name); }
        }

        private string propertyText
        {
            get { return string.Format("{0}_propertyText", this.name); }
        }

        private string propertyIcon
        {
            get { return string.Format("{0}_propertyIcon", this.name); }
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

            // properties - label, status, button
            this.owner.Properties[this.propertyLabel] = new SOLNOTECProperty<string>(this.owner.Entity, this.propertyLabel);

            // Text and icon are always created here, so createUI binds the icon without a flag
            // check and updateUI writes it unguarded.
            this.owner.Properties[this.propertyText] = new SOLNOTECProperty<string>(this.owner.Entity, this.propertyText);

            this.owner.Properties[this.propertyIcon] = new SOLNOTECProperty<string>(this.owner.Entity, this.propertyIcon);

            // These are bool properties; updateUI(bool, bool) casts them to
            // SOLNOTECProperty<bool>.
            this.owner.Properties[this.propertyEnable] = new SOLNOTECProperty<bool>(this.owner.Entity, this.propertyEnable);
            this.owner.Properties[this.propertyVisible] = new SOLNOTECProperty<bool>(this.owner.Entity, this.propertyVisible);

            if (Value.hasNavigation)
            {
                this.owner.Properties[this.propertyNavigationText] = new SOLNOTECProperty<string>(this.owner.Entity, this.propertyNavigationText);

                // The parameters property is created only when parameter text is non-empty, the
                // same test createUI uses.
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
                "navButton", this.nameLong, this.Value.id, hasActions));

            // Only the flag is stored; this class registers no action.
            hasAction = hasActions;
        }

        // events
        private string eventUI
        {
            get { return string.Format("{0}_event", this.name); }
        }

        public void establishEvents(bool usePress = true, bool useEvents = true, bool triggerEvent = true)
        {
            onConsole?.Invoke(string.Format("SOLNOTEC[{1}].establishEvents[{2}].{0} - Param[{3}, {4}, {5}]",
                "navButton", this.nameLong, this.Value.id, usePress, useEvents, triggerEvent));

            this.hasEvent = useEvents;
            // cover - R = [UI_Refresher[UI_IDPlaceHolder]]

            this.doTriggered = triggerEvent;

            // Removing first replaces any event from an earlier call, and with useEvents false
            // none remains.
            SOLNOTECEvent.Remove(this.owner.Entity, this.owner.Events, this.eventUI);

            if (hasEvent)
            {
                string LFeedback = CPLLCSDKUIX.cleanIt(Value.uiFeedback);

                // With usePress true and cleaned feedback F this gives "blind - R =
                // [UI_Refresher[F]]=1"; with usePress false it gives "blind=0 - R =
                // [UI_Refresher[F]]".
                string eventValue = this.device.coverType + (usePress ? string.Empty : "=0") + @" - R = [UI_Refresher[" + LFeedback + (usePress ? "]]=1" : "]]");

                // Stored under eventUI, the same key a later establishEvents removes it by.
                this.owner.Events[this.eventUI] = new SOLNOTECEvent(this.owner.Entity, this.eventUI, eventValue, true);
            }
        }

        //
        // UI Generation only
        //

        public string createUI(int indent, bool hasVisible = true, bool hasEnable = true)
        {
            onConsole?.Invoke(string.Format("SOLNOTEC[{1}].createUI[{2}].{0} - name[{3}], indent[{4}], hasAction[{5}], hasNavigation[{6}]",
                "navButton", this.nameLong, this.Value.id, this.name, indent, Value.hasAction, Value.hasNavigation));

            this.hasVisible = hasVisible;
            this.hasEnable = hasEnable;

            // Navigation bindings appear only with hasNavigation, and parameter bindings only when
            // their text is non-empty, as in establishProperties.
            string stringUIButtonNavigation = Value.hasNavigation ? CPLLCSDKUIX.uiNavigation(this.propertyNavigationText) + (string.IsNullOrEmpty(Value.navigationParameters) ? string.Empty : CPLLCSDKUIX.uiNavigationParameters(this.propertyNavigationParameters)) : string.Empty;

            // This line has no button label binding and always binds the icon, since that property
            // is always created.
            return (
                CPLLCSDKUIX.uiBeginOfLine("button(acl)", indent) +
                CPLLCSDKUIX.uiId(this.Value.id) +
                CPLLCSDKUIX.uiLabel(this.propertyLabel) +
                CPLLCSDKUIX.uiStatus(this.propertyText) +
                CPLLCSDKUIX.uiStatusIcon(this.propertyIcon) +
                stringUIButtonNavigation +
                (hasVisible ? CPLLCSDKUIX.uiVisible(this.propertyVisible) : string.Empty) +
                (hasEnable ? CPLLCSDKUIX.uiEnabled(this.propertyEnable) : string.Empty) + 
                CPLLCSDKUIX.uiEndofLine(true)
                );
        }

        /// <summary>
        /// Label takes uiText, text takes uiFeedback and icon takes icon; all three entries come
        /// from establishProperties.
        /// </summary>
        public override void initializeUI()
        {
            onConsole?.Invoke("SOLNOTEC[" + this.nameLong + "].extension[" + this.Value.id + "].initializeUI - " + Value.uiText + ", " + Value.icon);

            ((SOLNOTECProperty<string>)this.owner.Properties[this.propertyLabel]).Value = Value.uiText;
            ((SOLNOTECProperty<string>)this.owner.Properties[this.propertyText]).Value = Value.uiFeedback;
            ((SOLNOTECProperty<string>)this.owner.Properties[this.propertyIcon]).Value = Value.icon;
        }

        /// <summary>
        /// Caller values replace uiText, uiFeedback and icon for the three always-present
        /// properties.
        /// </summary>
        public void initializeUI(string label, string text, string icon)
        {
            onConsole?.Invoke("SOLNOTEC[" + this.nameLong + "].extension[" + this.Value.id + "].initializeUI - " + label + ", " + text + ", " + icon);

            ((SOLNOTECProperty<string>)this.owner.Properties[this.propertyLabel]).Value = label;
            ((SOLNOTECProperty<string>)this.owner.Properties[this.propertyText]).Value = text;
            ((SOLNOTECProperty<string>)this.owner.Properties[this.propertyIcon]).Value = icon;
        }

        public void initializeUI(string label)
        {
            onConsole?.Invoke("SOLNOTEC[" + this.nameLong + "].extension[" + this.Value.id + "].initializeUI - " + label);

            ((SOLNOTECProperty<string>)this.owner.Properties[this.propertyLabel]).Value = label;
        }

        /// <summary>
        /// Any exception from the writes is caught and handed to onException instead of reaching
        /// the caller.
        /// </summary>
        public void updateUI(string label, string text, string icon, bool visible = true, bool enable = true)
        {
            // notify
            try
            {
                onConsole?.Invoke("SOLNOTEC[" + this.nameLong + "].extension[" + this.Value.id + "].updateUI - " + label + ", " + text + ", " + icon);

                // Visibility and enable are applied before icon, text and label.
                this.updateUI(visible, enable);

                ((SOLNOTECProperty<string>)this.owner.Properties[this.propertyIcon]).Value = icon;
                ((SOLNOTECProperty<string>)this.owner.Properties[this.propertyText]).Value = text;
                ((SOLNOTECProperty<string>)this.owner.Properties[this.propertyLabel]).Value = label;
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTEC[" + this.nameLong + "].extension[" + this.Value.id + "].updateUI", e);
            }
        }

        public override void updateUI(bool visible = true, bool enable = true)
        {
            onConsole?.Invoke(string.Format("SOLNOTEC[{1}].updateUI[{2}].{0} - visible[{3}], enable[{4}]",
                "navButton", this.nameLong, this.Value.id, visible, enable));

            // Both flags come from createUI and stay false until it runs, so nothing is written
            // before then.
            if (hasVisible) ((SOLNOTECProperty<bool>)this.owner.Properties[this.propertyVisible]).Value = visible;
            if (hasEnable) ((SOLNOTECProperty<bool>)this.owner.Properties[this.propertyEnable]).Value = enable;

        }
        #endregion
    }
}
