/*
 * Wraps one button so a device driver can use it. It registers the button's stored text, its
 * display properties, the press action and the optional press event on the parent device, and it
 * writes the JSON line that lays the button out. All of these are keyed by names built from the
 * numeric id. A press from either registered action runs one shared handler. That handler does
 * nothing unless the parent device is licensed and enabled, and it can fire the registered event.
 * The display methods cast entries that establishProperties creates, so establishProperties must
 * run before them.
 */
using System;
using System.Collections.Generic;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIButton : CPLLCSDKExtensionUIBase
    {
        /// <summary>
        /// Number of ids one button takes up in the parent's id numbering.
        /// </summary>
        public const int totalIDs = 1;
        public Action onButtonPressed = null;

        CPLLCSDKUIXButton _Value = null;
        string _prIcon = string.Empty;
        string _prText = string.Empty;
        string _prVisible = string.Empty;
        string _prEnable = string.Empty;
        string _caCommand = string.Empty;
        string _caUiCommand = string.Empty;
        string _ceEvent = string.Empty;

        /// <summary>
        /// These four flags gate the optional parts of the JSON written by createUI. createUI
        /// resets all four on every call, and updateUI reads hasEnable, so a call to createUI with
        /// hasEnable false stops updateUI from writing the enable property.
        /// </summary>
        bool hasVisiblity = true;
        bool hasEnable = true;
        bool _hasNavigation = false;
        bool _hasAction = true;

        /// <summary>
        /// The id is formatted with two digits, so for id 3 the keys become "pr03Icon", "pr03Text",
        /// "pr03Visible", "pr03Enable" and "ca03UIAction". caCommand, ceEvent and the button's id
        /// all become "ce03Event".
        /// </summary>
        public CPLLCSDKExtensionUIButton(ICPLLCOwner owner, SOLNOTEC.BaseClass.SOLNOTECBaseDevice device, CPLLCSDKUIXButton button, int id)
        {
            parent(owner);
            parent(device);
            parent(owner.coverType);

            Value = button;

            parent(id);
            prIcon = string.Format("pr{0:00}Icon", id);
            prText = string.Format("pr{0:00}Text", id);
            prVisible = string.Format("pr{0:00}Visible", id);
            prEnable = string.Format("pr{0:00}Enable", id);
            caCommand = string.Format("ce{0:00}Event", id);
            caUiCommand = string.Format("ca{0:00}UIAction", id);
            ceEvent = string.Format("ce{0:00}Event", id);
            Value.id = string.Format("ce{0:00}Event", id);
        }

        public CPLLCSDKUIXButton Value { get => _Value; set => _Value = value; }

        public string prIcon { get => _prIcon; set => _prIcon = value; }
        public string prText { get => _prText; set => _prText = value; }
        public string prVisible { get => _prVisible; set => _prVisible = value; }
        public string prEnable { get => _prEnable; set => _prEnable = value; }

        public string caCommand { get => _caCommand; set => _caCommand = value; }
        public string caUiCommand { get => _caUiCommand; set => _caUiCommand = value; }

        public string ceEvent { get => _ceEvent; set => _ceEvent = value; }

        public override string ToString()
        {
            return Value.ToString();
        }

        #region Core

        public override void Dispose()
        {
            // Only writes a log line; it releases no registrations.
            onConsole?.Invoke("[" + baseName() + "] " + typeName() + " (id: " + Value.id + ") disposed.");
        }

        /// <summary>
        /// Adds a string attribute keyed by the button id, with the given title, help, default
        /// value and required flag. Buttons flagged noAttributes add nothing.
        /// </summary>
        public void establishAttributes(string title, string help, string value = "", bool required = false)
        {
            onConsole?.Invoke(string.Format("[{0}] {1} (id: {2}) .. extension attributes created (attributes: {3})", "establishAttributes", baseName(), Value.id, Value.noAttributes));
            if (Value.noAttributes)
                return;

            parent().nd.addString(Value.id, title, help, value, required);
        }

        public override void retrieveAttributes()
        {
            onConsole?.Invoke(string.Format("[{0}] {1} (id: {2}) .. extension attributes retrieved (attributes: {3})", "retrieveAttributes", baseName(), Value.id, Value.noAttributes));
            if (Value.noAttributes)
                return;

            // The stored text becomes both the label and the command text used by
            // establishActions. An empty or missing value leaves the button inactive.
            Value.text = parent().nd.getString(Value.id);
            Value.uiText = Value.text;
            Value.active = !string.IsNullOrEmpty(Value.text);
            
            onConsole?.Invoke(string.Format("[{0}] {1} (id: {2}) .. attributes set (value: {3}, active: {4})", "retrieveAttributes", baseName(), Value.id, Value.text, Value.active));

        }

        public override void establishProperties()
        {
            onConsole?.Invoke("[" + baseName() + "] " + typeName() + " (id: " + Value.id + ") .. extension properties created");

            // Icon starts at the button's icon and text starts empty; initializeUI or updateUI
            // later replaces the text. Visible and enable get no value here and wait for updateUI.
            parent().Properties[prIcon] = new SOLNOTECProperty<string>(parent(), prIcon, null);
            ((SOLNOTECProperty<string>)parent().Properties[prIcon]).Value = Value.icon;

            parent().Properties[prText] = new SOLNOTECProperty<string>(parent(), prText, null);
            ((SOLNOTECProperty<string>)parent().Properties[prText]).Value = string.Empty;

            parent().Properties[prEnable] = new SOLNOTECProperty<bool>(parent(), prEnable, null);
            parent().Properties[prVisible] = new SOLNOTECProperty<bool>(parent(), prVisible, null);
        }

        public void establishActions(bool usePress = true, bool hasActions = true, bool ignoreType = false)
        {
            onConsole?.Invoke(string.Format("[{0}] {1} (id: {2}) .. extension actions created (command: {3}, uiCommand: {4}, actions: {5})", "establishActions", baseName(), Value.id, caCommand, caUiCommand, hasActions));

            // Any earlier action under the same key is removed before it is registered again, so
            // repeated calls do not stack handlers.
            this.hasActions(hasActions);

            SOLNOTECAction.Remove(parent(), caUiCommand);

            if (hasActions)
            {
                // Builds the action command from cover type, stored text and an optional suffix.
                // For example, cover type "A" and text "Open" give "AOpenPress", or just "Open"
                // when ignoreType is set and usePress is false. retrieveAttributes must have run
                // first, or the text is empty.
                string command = (ignoreType ? string.Empty : owner().coverType) + Value.text + (usePress ? "Press" : string.Empty);

                onConsole?.Invoke("[" + baseName() + "] " + typeName() + " (id: " + Value.id + ") .. extension uiCommand created (command: " + command);
                SOLNOTECAction.SQ(parent(), caUiCommand, command).onExecuted += uiCommand;
            }

            SOLNOTECAction.Remove(parent(), caCommand);
            // This action is always registered, even when hasActions is false, so the button can
            // still be pressed through caCommand.
            SOLNOTECAction.UI(parent(), caCommand).onExecuted += command;
        }

        /// <summary>
        /// Shared press handler for both registered actions.
        /// </summary>
        void uiCommand()
        {
            onConsole?.Invoke(string.Format("[{0}] {1} (id: {2}) .. uiCommand triggered (event: {3}, feedback: {4})", "establishEvents", baseName(), Value.id, hasEvent(), hasFeedback()));

            if (!parent().isLicensed || !parent().isEnabled)
                return;

            onButtonPressed?.Invoke();

            // Fires the event only when establishEvents enabled both events and feedback. The
            // event is looked up under the button id, which is the key establishEvents used.
            if (hasEvent() && hasFeedback())
                parent().Events[Value.id].Trigger();
        }

        public void establishEvents(bool usePress = true, bool useEvents = true, bool triggerEvent = true)
        {
            onConsole?.Invoke(string.Format("[{0}] {1} (id: {2}) .. extension events and feedbacks created (press: {3}, event: {4}, feedback: {5})", "establishEvents", baseName(), Value.id, usePress, useEvents, triggerEvent));

            hasEvent(useEvents);
            hasFeedback(triggerEvent);

            // Any earlier event under this key is removed first. When useEvents is false, no event
            // is created again, and triggerEvent then has nothing to find.
            SOLNOTECEvent.Remove(parent(), ceEvent);

            if (useEvents)
            {
                string uiFeedback = CPLLCSDKUIX.cleanIt(Value.uiFeedback);
                // Builds the event name from the cover type, the type name, the cleaned feedback
                // text and the "Press" suffix. With usePress false it puts "On" before the type
                // name and leaves out "Press".
                string name = owner().coverType + (usePress ? string.Empty : "On") + typeName() + uiFeedback + (usePress ? "Press" : string.Empty);

                parent().Events[Value.id] = new SOLNOTECEvent(parent(), ceEvent, name, true);
            }
        }

        public void triggerEvent()
        {
            onConsole?.Invoke("[" + baseName() + "] " + typeName() + " (id: " + Value.id + ") .. event triggered");
            // Looked up by ceEvent, which the constructor sets to the same string as the button
            // id.
            parent().Events[ceEvent].Trigger();
        }

        #endregion

        #region Client UI (User Interface)

        Boolean hasVisible()
        {
            return this.hasVisiblity;
        }

        void hasVisible(Boolean b)
        {
            this.hasVisiblity = b;
        }

        Boolean hasActive()
        {
            return this.hasEnable;
        }

        void hasActive(Boolean b)
        {
            this.hasEnable = b;
        }

        Boolean hasNavigation()
        {
            return this._hasNavigation;
        }

        void hasNavigation(Boolean b)
        {
            this._hasNavigation = b;
        }

        Boolean hasAction()
        {
            return this._hasAction;
        }

        void hasAction(Boolean b)
        {
            this._hasAction = b;
        }

        /// <summary>
        /// Writes one "buttons" JSON entry. Id, icon and label are always included. Action and
        /// navigation depend on the button's own flags, and visible and enabled depend on the
        /// arguments. The flags are stored so that later updateUI calls follow the same layout.
        /// </summary>
        public string createUI(int indent, bool hasVisible = true, bool hasEnable = true)
        {
            onConsole?.Invoke(string.Format("[{0}] {1} (id: {2}) .. JSON UI (cleanText: {3}, indent: {4}, action: {5}, navigation: {6})", "createUI", baseName(), Value.id, id(), indent, Value.hasAction, Value.hasNavigation));

            hasActive(hasEnable);
            this.hasVisible(hasVisible);
            hasNavigation(Value.hasNavigation);
            hasAction(Value.hasAction);

            return CPLLCSDKUIX.uiBeginOfLine("buttons", indent) + CPLLCSDKUIX.uiId(Value.id) + CPLLCSDKUIX.uiIcon(prIcon) + CPLLCSDKUIX.uiLabel(prText) + (hasAction() ? CPLLCSDKUIX.uiAction(Value.id) : string.Empty) + (this.hasVisible() ? CPLLCSDKUIX.uiVisible(prVisible) : string.Empty) + (hasActive() ? CPLLCSDKUIX.uiEnabled(prEnable) : string.Empty) + (hasNavigation() ? CPLLCSDKUIX.uiNavigation(Value.navigation) : string.Empty) + CPLLCSDKUIX.uiEndofLine(true);
        }

        public override void initializeUI()
        {
            onConsole?.Invoke("[" + baseName() + "] " + typeName() + " (id: " + Value.id + ") .. UI  initiialized (text: " + Value.uiText + ", icon:" + Value.icon);

            ((SOLNOTECProperty<string>)parent().Properties[prText]).Value = Value.uiText;
            ((SOLNOTECProperty<string>)parent().Properties[prIcon]).Value = Value.icon;
        }

        public override void initializeUI(string label, string icon)
        {
            onConsole?.Invoke("[" + baseName() + "] " + typeName() + " (id: " + Value.id + ") .. UI  initiialized (text: " + label + ", icon:" + icon);

            ((SOLNOTECProperty<string>)parent().Properties[prText]).Value = label;
            ((SOLNOTECProperty<string>)parent().Properties[prIcon]).Value = icon;
        }

        public void initializeUI(string label)
        {
            onConsole?.Invoke("[" + baseName() + "] " + typeName() + " (id: " + Value.id + ") .. UI  initiialized (text: " + label);

            ((SOLNOTECProperty<string>)parent().Properties[prText]).Value = label;
        }

        /// <summary>
        /// Visibility and enable are written first, then the icon and the label.
        /// </summary>
        public void updateUI(string label, string icon, bool visible = true, bool enable = true)
        {
            onConsole?.Invoke("[" + baseName() + "] " + typeName() + " (id: " + Value.id + ") .. UI  updated (text: " + label + ", icon:" + icon);

            updateUI(visible, enable);
            ((SOLNOTECProperty<string>)parent().Properties[prIcon]).Value = icon;
            ((SOLNOTECProperty<string>)parent().Properties[prText]).Value = label;
        }

        public override void updateUI(bool visible = true, bool enable = true)
        {
            onConsole?.Invoke(string.Format("[{0}] {1} (id: {2}) .. UI  updated (visible: {3}, enable:{4})", "updateUI", baseName(), Value.id, visible, enable));

            ((SOLNOTECProperty<bool>)parent().Properties[prVisible]).Value = visible;
            // The enable property is written only while the last createUI call left enable in the
            // layout; the visible property is always written.
            if (hasActive())
                ((SOLNOTECProperty<bool>)parent().Properties[prEnable]).Value = enable;
        }

        /// <summary>
        /// Both action callbacks ignore their arguments and route to the same press handler.
        /// </summary>
        void command(string action, IDictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue> driverValue)
        {
            onConsole?.Invoke("[" + baseName() + "] " + typeName() + " (id: " + Value.id + ") .. command called");

            uiCommand();
        }

        void uiCommand(string action, IDictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue> driverValue)
        {
            onConsole?.Invoke("[" + baseName() + "] " + typeName() + " (id: " + Value.id + ") .. uiCommand called");

            uiCommand();
        }
        #endregion
    }
}
