/*
 * Wraps one UI button descriptor so it can be set up, shown and pressed through the owner's shared
 * attribute, property, action and event tables. The constructor derives every key from the numeric
 * id, and later calls look entries up by those keys. So establishProperties must run before
 * initializeUI or updateUI, and establishEvents with events on must run before triggerEvent.
 * establishAttributes and retrieveAttributes store and load the button's text, and createUI emits
 * the markup line that binds to the properties. Both registered actions end in pressButton, which
 * checks licence and enabled state, runs onButtonPressed and may fire the button's event.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.BaseClass;
namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIButton : CPLLCSDKExtensionUIBase
    {
        public const int totalIDs = 1;
        /// <summary>
        /// Called by pressButton before the button's event is triggered, and only while the owner
        /// is licensed and enabled.
        /// </summary>
        public Action onButtonPressed;
        private CPLLCSDKUIXButton _Value;
        private string _prIcon;
        private string _prText;
        private string _prVisible;
        private string _prEnable;
        private string _caCommand;
        private string _caUiCommand;
        private string _ceEvent;
        /// <summary>
        /// Rendering flags read by createUI and updateUI. createUI overwrites all four on each
        /// call, so these defaults apply only until it first runs.
        /// </summary>
        private bool _hasVisible = true;
        private bool _hasEnable = true;
        private bool _hasAction = true;
        private bool _hasNavigation = false;

        public CPLLCSDKExtensionUIButton(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKUIXButton button, int id)
        {
            SOLNOTECOwner = owner;
            SOLNOTECDevice = device;
            SOLNOTECType = SOLNOTECDevice.coverType;
            Value = button;

            ceID = id;

            // Every key is built from id. For id 3 this gives ux_3_icon, ux_3_text, ux_3_visible
            // and ux_3_enable for properties, ux_3 and ux_clip_3 for the two actions, and ux_3 for
            // the event key.
            this.prIcon = string.Format(@"ux_{0}_icon", id);
            this.prText = string.Format(@"ux_{0}_text", id);
            this.prVisible = string.Format(@"ux_{0}_visible", id);
            this.prEnable = string.Format(@"ux_{0}_enable", id);

            this.caCommand = string.Format(@"ux_{0}", id);
            this.caUiCommand = string.Format(@"ux_clip_{0}", id);

            this.ceEvent = string.Format(@"ux_{0}", id);

            // Value.id is given the same string as ceEvent. This lets establishEvents store the
            // event under Value.id while pressButton and triggerEvent read it back under either
            // key. Changing one of these two formats would split them. Value.id is also the
            // attribute key.
            this.Value.id =  string.Format(@"ux_{0}", id);
        }

        public CPLLCSDKUIXButton Value
        {
            get { return _Value; }
            set { _Value = value; }
        }
        public string prIcon
        {
            get { return _prIcon; }
            set { _prIcon = value; }
        }
        public string prText
        {
            get { return _prText; }
            set { _prText = value; }
        }
        public string prVisible
        {
            get { return _prVisible; }
            set { _prVisible = value; }
        }
        public string prEnable
        {
            get { return _prEnable; }
            set { _prEnable = value; }
        }
        public string caCommand
        {
            get { return _caCommand; }
            set { _caCommand = value; }
        }
        public string caUiCommand
        {
            get { return _caUiCommand; }
            set { _caUiCommand = value; }
        }
        public string ceEvent
        {
            get { return _ceEvent; }
            set { _ceEvent = value; }
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        /// <summary>
        /// Only logs; no action, event or property is removed here.
        /// </summary>
        public override void Dispose()
        {
            onConsole?.Invoke(@"CPLLCSDKExtensionUIButton [" + SOLNOTECType + @"] Source : SOLNOTEC.SDK.UIX.Extension::button::" + Value.id + @"::Disposed");
        }

        /// <summary>
        /// Registers one string attribute under Value.id that holds the button's text, with value
        /// as its default. When the descriptor sets noAttributes nothing is registered, and
        /// retrieveAttributes then skips the lookup as well.
        /// </summary>
        public void establishAttributes(string title, string help, string value = @"", bool required = false)
        {
            onConsole?.Invoke(string.Format(@"{0}::{1}::{2}::SDK::UX::Ui::{3}::AddAttributes()", consoleTag(), SOLNOTECType, Value.id, Value.noAttributes));
            if (Value.noAttributes) return;
            SOLNOTECOwner.nd.addString(Value.id, title, help, value, required, default(bool));
        }

        /// <summary>
        /// Reads the stored text back under Value.id into both text and uiText. A blank or null
        /// entry leaves active false, and any non-empty text such as On makes it true.
        /// </summary>
        public override void retrieveAttributes()
        {
            onConsole?.Invoke(string.Format(@"{0}::{1}::{2}::SDK::UX::Ui::{3}::RetrieveAttributes()", consoleTag(), SOLNOTECType, Value.id, Value.noAttributes));
            if (Value.noAttributes) return;
            Value.text = SOLNOTECOwner.nd.getString(Value.id);
            Value.uiText = Value.text;
            Value.active = !string.IsNullOrEmpty(Value.text);
            onConsole?.Invoke(string.Format(@"{0}::{1}::{2}::SDK::UX::Ui::RetrieveAttributes::{3}::{4}", consoleTag(), SOLNOTECType, Value.id, Value.text, Value.active));
        }

        /// <summary>
        /// Creates the four properties under the keys derived in the constructor. initializeUI and
        /// updateUI cast these entries back to string and bool, so the types used here must stay
        /// paired with those casts.
        /// </summary>
        public override void establishProperties()
        {
            onConsole?.Invoke(@"CPLLCSDKExtensionUIButton [" + SOLNOTECType + @"] Source : SOLNOTEC.SDK.UIX.Extension::button::" + Value.id + @"::establishProperties");
            SOLNOTECOwner.Properties[prIcon] = new SOLNOTECProperty<string>(SOLNOTECOwner.Entity, prIcon);
            SOLNOTECOwner.Properties[prText] = new SOLNOTECProperty<string>(SOLNOTECOwner.Entity, prText);
            SOLNOTECOwner.Properties[prEnable] = new SOLNOTECProperty<bool>(SOLNOTECOwner.Entity, prEnable);
            SOLNOTECOwner.Properties[prVisible] = new SOLNOTECProperty<bool>(SOLNOTECOwner.Entity, prVisible);
        }

        /// <summary>
        /// Registers two actions that both lead to pressButton. The UI action under caCommand is
        /// registered on every call; the SQ action under caUiCommand only when hasActions is true.
        /// </summary>
        public void establishActions(bool usePress = true, bool hasActions = true, bool ignoreType = false)
        {
            onConsole?.Invoke(string.Format(@"{0}::{1}::{2}::SDK::UX::Extension::establishActions::{3}::{4}::{5}", consoleTag(), SOLNOTECType, Value.id, caCommand, caUiCommand, hasActions));
            _hasActions = hasActions;

            // The type and text are joined with no separator. coverType Lights and text On give
            // LightsOn::button::pressed; with ignoreType the result is On::button::pressed; with
            // usePress false it is LightsOn. Value.text is filled by retrieveAttributes, so that
            // call should come first.
            string description = (ignoreType ? string.Empty : SOLNOTECDevice.coverType) + Value.text + (usePress ? @"::button::pressed" : string.Empty);
            
            onConsole?.Invoke(@"CPLLCSDKExtensionUIButton [" + SOLNOTECType + @"] Source : SOLNOTEC.SDK.UIX.Extension::button::" + Value.id + @"::establishActions::" + description);

            // Each key is removed before it is registered again. With hasActions false the removal
            // still runs, which drops the SQ action entirely.
            SOLNOTECAction.Remove(SOLNOTECOwner.Entity, SOLNOTECOwner.Actions, caUiCommand);
            if (_hasActions) SOLNOTECAction.SQ(SOLNOTECOwner.Entity, SOLNOTECOwner.Actions, caUiCommand, description).onExecuted += uiCommandExecuted;

            SOLNOTECAction.Remove(SOLNOTECOwner.Entity, SOLNOTECOwner.Actions, caCommand);
            SOLNOTECAction.UI(SOLNOTECOwner.Entity, SOLNOTECOwner.Actions, caCommand).onExecuted += commandExecuted;
        }

        /// <summary>
        /// Shared end point of both action handlers. It does nothing while the owner is unlicensed
        /// or disabled. Otherwise it runs the callback, then triggers the event only when
        /// establishEvents turned on both events and triggering.
        /// </summary>
        private void pressButton()
        {
            onConsole?.Invoke(string.Format(@"{0}::{1}::{2}::SDK::UIX::establishActions::cr::{3}::{4}", consoleTag(), SOLNOTECType, Value.id, _hasEvent, _hasTrigger));
            if (!SOLNOTECOwner.isLicensed || !SOLNOTECOwner.isEnabled) return;

            if (onButtonPressed != null)
                onButtonPressed();

            if (_hasEvent && _hasTrigger)
                SOLNOTECOwner.Events[Value.id].Trigger();
        }

        /// <summary>
        /// Stores the two flags that pressButton reads and clears any event under ceEvent. A new
        /// event is created only when useEvents is true.
        /// </summary>
        public void establishEvents(bool usePress = true, bool useEvents = true, bool triggerEvent = true)
        {
            onConsole?.Invoke(string.Format(@"{0}::{1}::{2}::SDK::UIX::Extension::establishEvents::button::{3}::{4}::{5}", consoleTag(), SOLNOTECType, Value.id, usePress, useEvents, triggerEvent));
            _hasEvent = useEvents;
            _hasTrigger = triggerEvent;
            SOLNOTECEvent.Remove(SOLNOTECOwner.Entity, SOLNOTECOwner.Events, ceEvent);
            if (_hasEvent)
            {
                string feedback = CPLLCSDKUIX.cleanIt(Value.uiFeedback);
                // With coverType Lights and cleaned feedback On, a press gives
                // Lights::On::button::pressed; with usePress false it gives Lights::release::On.
                string description = SOLNOTECDevice.coverType + (usePress ? string.Empty : @"::release") + @"::" + feedback + (usePress ? @"::button::pressed" : string.Empty);
                SOLNOTECOwner.Events[Value.id] = new SOLNOTECEvent(SOLNOTECOwner.Entity, ceEvent, description);
            }
        }

        /// <summary>
        /// Triggers regardless of licence, enabled state or the flags from establishEvents. It
        /// needs an event stored under ceEvent, which only establishEvents with useEvents true
        /// creates.
        /// </summary>
        public void triggerEvent()
        {
            onConsole?.Invoke(@"CPLLCSDKExtensionUIButton [" + SOLNOTECType + @"] Source : SOLNOTEC.SDK.UIX.Extension::button::" + Value.id + @"::triggerEvent");
            SOLNOTECOwner.Events[ceEvent].Trigger();
        }

        private bool getHasVisible()
        {
            return _hasVisible;
        }

        private void setHasVisible(bool b)
        {
            _hasVisible = b;
        }

        private bool getHasEnable()
        {
            return _hasEnable;
        }

        private void setHasEnable(bool b)
        {
            _hasEnable = b;
        }

        private bool getHasNavigation()
        {
            return _hasNavigation;
        }

        private void setHasNavigation(bool b)
        {
            _hasNavigation = b;
        }

        private bool getHasAction()
        {
            return _hasAction;
        }

        private void setHasAction(bool b)
        {
            _hasAction = b;
        }

        /// <summary>
        /// Records the visible and enable flags from the arguments and the action and navigation
        /// flags from the descriptor, then builds one button markup line. Icon and label are bound
        /// by property key, not by value. The action, visible, enable and navigation parts appear
        /// only when their flag is set. The enable flag recorded here also decides whether updateUI
        /// writes the enable property.
        /// </summary>
        public string createUI(int indent, bool hasVisible = true, bool hasEnable = true)
        {
            onConsole?.Invoke(string.Format(@"{0}::{1}::{2}::SDK::UIX::Extension::createUI::button::{3}::{4}::{5}::{6}", consoleTag(), SOLNOTECType, Value.id, ceDeviceType, indent, Value.hasAction, Value.hasNavigation));
            setHasEnable(hasEnable);
            setHasVisible(hasVisible);
            setHasNavigation(Value.hasNavigation);
            setHasAction(Value.hasAction);
            return  
                CPLLCSDKUIX.uiBeginOfLine(@"button", indent) +
                CPLLCSDKUIX.uiId(Value.id) + 
                CPLLCSDKUIX.uiIcon(prIcon) +
                CPLLCSDKUIX.uiLabel(prText) +
                (getHasAction() ? CPLLCSDKUIX.uiAction(Value.id) : string.Empty) +
                (getHasVisible() ? CPLLCSDKUIX.uiVisible(prVisible) : string.Empty) +
                (getHasEnable() ? CPLLCSDKUIX.uiEnabled(prEnable) : string.Empty) +
                (getHasNavigation() ? CPLLCSDKUIX.uiNavigation(Value.navigation) : string.Empty) +
                CPLLCSDKUIX.uiEndofLine();
        }

        /// <summary>
        /// Pushes the descriptor's uiText and icon into the text and icon properties. uiText is set
        /// by retrieveAttributes, so running this earlier shows whatever uiText held before that.
        /// </summary>
        public override void initializeUI()
        {
            onConsole?.Invoke(@"CPLLCSDKExtensionUIButton [" + SOLNOTECType + @"] Source : SOLNOTEC.SDK.UIX.Extension::button::" + Value.id + @"::initializeUI::" + Value.uiText + @"::" + Value.icon);
            ((SOLNOTECProperty<string>)SOLNOTECOwner.Properties[prText]).Value = Value.uiText;
            ((SOLNOTECProperty<string>)SOLNOTECOwner.Properties[prIcon]).Value = Value.icon;
        }

        public override void initializeUI(string label, string icon)
        {
            onConsole?.Invoke(@"CPLLCSDKExtensionUIButton [" + SOLNOTECType + @"] Source : SOLNOTEC.SDK.UIX.Extension::button::" + Value.id + @"::initializeUI::" + label + @"::" + icon);
            ((SOLNOTECProperty<string>)SOLNOTECOwner.Properties[prText]).Value = label;
            ((SOLNOTECProperty<string>)SOLNOTECOwner.Properties[prIcon]).Value = icon;
        }

        /// <summary>
        /// Changes only the label; the icon property keeps its current value.
        /// </summary>
        public void initializeUI(string label)
        {
            onConsole?.Invoke(@"CPLLCSDKExtensionUIButton [" + SOLNOTECType + @"] Source : SOLNOTEC.SDK.UIX.Extension::button::" + Value.id + @"::initializeUI::" + label);
            ((SOLNOTECProperty<string>)SOLNOTECOwner.Properties[prText]).Value = label;
        }

        /// <summary>
        /// Applies visible and enable first through the bool overload, then writes icon and label.
        /// </summary>
        public void updateUI(string label, string icon, bool visible = true, bool enable = true)
        {
            onConsole?.Invoke(@"CPLLCSDKExtensionUIButton [" + SOLNOTECType + @"] Source : SOLNOTEC.SDK.UIX.Extension::button::" + Value.id + @"::updateUI::" + label + @"::" + icon);
            updateUI(visible, enable);
            ((SOLNOTECProperty<string>)SOLNOTECOwner.Properties[prIcon]).Value = icon;
            ((SOLNOTECProperty<string>)SOLNOTECOwner.Properties[prText]).Value = label;
        }

        /// <summary>
        /// Visible is always written. Enable is written only when the last createUI call kept the
        /// enable binding, or before any createUI call, since the flag starts true.
        /// </summary>
        public override void updateUI(bool visible = true, bool enable = true)
        {
            onConsole?.Invoke(string.Format(@"{0}::{1}::{2}::SDK::UIX::Extension::updateUI::button::{3}::{4}", consoleTag(), SOLNOTECType, Value.id, visible, enable));
            ((SOLNOTECProperty<bool>)SOLNOTECOwner.Properties[prVisible]).Value = visible;
            if (getHasEnable())
                ((SOLNOTECProperty<bool>)SOLNOTECOwner.Properties[prEnable]).Value = enable;
        }

        /// <summary>
        /// Handler for the SQ action. Both handlers ignore the action arguments and go straight to
        /// pressButton.
        /// </summary>
        private void uiCommandExecuted(string t, IDictionary<string, DriverEntityValue> u)
        {
            onConsole?.Invoke(@"CPLLCSDKExtensionUIButton [" + SOLNOTECType + @"] Source : SOLNOTEC.SDK.UIX.Extension::button::" + Value.id + @"::establishActions");
            pressButton();
        }

        private void commandExecuted(string t, IDictionary<string, DriverEntityValue> u)
        {
            onConsole?.Invoke(@"CPLLCSDKExtensionUIButton [" + SOLNOTECType + @"] Source : SOLNOTEC.SDK.UIX.Extension::button::" + Value.id + @"::establishActions::hasAction");
            pressButton();
        }
    }
}
