/*
 * Drives a two-state relay shown as a pair of On and Off buttons. Two CPLLCSDKUIXButton
 * descriptors are each wrapped in a CPLLCSDKExtensionUIButton, using ids id and id + 1. Button
 * presses, the sequence and UI actions, handleToggle and setRelay all end in updateRelayAll. That
 * method records the new Value and saves it to configuration, or, for feedback-only controls, only
 * marks the relay as waiting. It then refreshes the owner's properties and fires the matching On
 * or Off command. retrieveAttributes reads keys that establishAttributes adds, and no command is
 * sent until establishEvents has run.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

using Crestron.SimplSharp;
using Crestron.DeviceDrivers.SDK.EntityModel;

using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIRelay : CPLLCSDKExtensionUIBase
    {
        // On + Off + Always

        public const int totalIDs = 2;

        /// <summary>
        /// Raised after every state or waiting change in updateRelayAll, inside the batched
        /// property update.
        /// </summary>
        public Action onStateChanged;
        /// <summary>
        /// Raised by button presses, the sequence toggle and handleToggle before the state is
        /// applied; setRelay does not raise it.
        /// </summary>
        public Action onButtonPressed;

        private CPLLCSDKUIXButton _On = null;
        public CPLLCSDKUIXButton On
        {
            get { return _On; }
            set { _On = value; }
        }

        private CPLLCSDKUIXButton _Off = null;
        public CPLLCSDKUIXButton Off
        {
            get { return _Off; }
            set { _Off = value; }
        }

        /// <summary>
        /// When true, handleOn and handleOff send their command even if the same channel was the
        /// last one sent.
        /// </summary>
        private bool _hasAlways = false;
        private bool hasAlways
        {
            get { return _hasAlways; }
            set { _hasAlways = value; }
        }

        /// <summary>
        /// Confirmed relay state; within this class it is set only by saveValue and
        /// retrieveAttributes, so it does not change while waiting for feedback.
        /// </summary>
        public bool Value { get; set; }

        public override string Name
        {
            get { return base.Name; }
            // Renames both inner buttons too, so it needs On_Button and Off_Button to exist
            // already.
            set
            {
                base.Name = value;
                On_Button.Name = value;
                Off_Button.Name = value;
            }
        }

        private string _ioSave = "";
        private string ioSave
        {
            get { return _ioSave; }
            set { _ioSave = value; }
        }

        private string _ioUiPageFB = "";
        private string ioUiPageFB
        {
            get { return _ioUiPageFB; }
            set { _ioUiPageFB = value; }
        }

        private bool _hasUiPageFB = false;
        private bool hasUiPageFB
        {
            get { return _hasUiPageFB; }
            set { _hasUiPageFB = value; }
        }

        public string uiPage
        {
            // Derives the feedback property name with CPLLCSDKUIX.uiPageSubTitle and sets
            // hasUiPageFB. After that, initializeUI writes getFB() into that property, and
            // updateUI does too when useUiPageFB is set.
            set
            {
                ioSave = value;
                ioUiPageFB = CPLLCSDKUIX.uiPageSubTitle(value);
                hasUiPageFB = true;
            }
        }

        private CPLLCSDKExtensionUIButton _On_Button = null;
        private CPLLCSDKExtensionUIButton On_Button
        {
            get { return _On_Button; }
            set { _On_Button = value; }
        }

        private CPLLCSDKExtensionUIButton _Off_Button = null;
        private CPLLCSDKExtensionUIButton Off_Button
        {
            get { return _Off_Button; }
            set { _Off_Button = value; }
        }


        /// <summary>
        /// True while a feedback-only control awaits confirmation; it swaps in the moving icon and
        /// text and disables both buttons in updateUI.
        /// </summary>
        public bool isWaiting
        {
            get; set;
        }
        

        public string getLabel()
        {
            return Value ? On.uiText : Off.uiText;
        }
        public string getIcon()
        {
            // While waiting, the Moving icon replaces both state icons.
            return isWaiting ? CPLLCSDKUIX.Moving : Value ? On.icon : Off.icon;
        }
        public string getFB()
        {
            // While waiting, the text is the target state's feedback between MovingSTART and
            // MovingEND, and the target is the opposite of Value. For example, with Value false
            // and an On press pending, the result is MovingSTART + On.uiFeedback + MovingEND.
            return isWaiting ? CPLLCSDKUIX.MovingSTART + (Value? Off.uiFeedback: On.uiFeedback) + CPLLCSDKUIX.MovingEND : Value ? On.uiFeedback : Off.uiFeedback;
        }

        /// <summary>
        /// Because the Off button takes id + 1, the caller must leave totalIDs (two) consecutive
        /// ids free starting at id.
        /// </summary>
        public CPLLCSDKExtensionUIRelay(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKUIXButton on, CPLLCSDKUIXButton off, int id, bool isList = false, bool alwaysTrigger = false)
        {
            // Constructor

            OWNER = owner;
            DEVICE = device;
            coverType = Control.coverType;

            On = on;
            Off = off;

            this.id = id;
            this.isList = isList;
            hasAlways = alwaysTrigger;

            // Both descriptors are flagged noAttributes before the button wrappers are built from
            // them.
            On.noAttributes = true;
            Off.noAttributes = true;

            On_Button = new CPLLCSDKExtensionUIButton(OWNER, Control, On, id);
            Off_Button = new CPLLCSDKExtensionUIButton(OWNER, Control, Off, id + 1);

        }

        public override void Dispose()
        {
            // Destructor

            onConsole?.Invoke(CFG.cfgType + Name + CFG.cfgFAIL);

            On_Button?.Dispose();
            Off_Button?.Dispose();

        }

        /// <summary>
        /// Each call adds the handlers again, so calling Link twice makes every press run twice.
        /// Console output is forwarded to the buttons only when testing; exceptions are always
        /// forwarded.
        /// </summary>
        public override void Link(bool isTesting = false)
        {
            // Link core

            onConsole?.Invoke(CFG.cfgType + Name + CFG.cfgLINKING);

            if (isTesting)
            {
                On_Button.onConsole += onConsole;
            }
            On_Button.onException += onException;
            On_Button.onButtonPressed += On_ButtonPressed;

            if (isTesting)
            {
                Off_Button.onConsole += onConsole;
            }
            Off_Button.onException += onException;
            Off_Button.onButtonPressed += Off_ButtonPressed;

        }

        /// <summary>
        /// Pass isFeedback true to confirm a state on a feedback-only control; with false, such a
        /// control only enters the waiting state.
        /// </summary>
        public void setRelay(bool state, bool isFeedback = false)
        {
            onConsole?.Invoke(string.Format(CFG.cpRELAY_SET, CFG.cfgType, Name, state, isFeedback));
            updateRelayAll(state, isFeedback);
        }

        /// <summary>
        /// Toggles from the confirmed Value. A second toggle while still waiting therefore targets
        /// the same state again.
        /// </summary>
        public void handleToggle()
        {
            onConsole?.Invoke(string.Format(CFG.cpRELAY_TOGGLE, CFG.cfgType, Name, Value));
            onButtonPressed?.Invoke();
            updateRelayAll(!Value);
        }

        /// <summary>
        /// isFeedback is only logged here, because updateRelayAll runs with its default false.
        /// Button and sequence presses on a feedback-only control therefore only enter the waiting
        /// state.
        /// </summary>
        private void updateRelay(bool state, bool isFeedback)
        {
            onConsole?.Invoke(string.Format(CFG.cpRELAY_UPDATED, CFG.cfgType, Name, state, isFeedback));
            onButtonPressed?.Invoke();

            updateRelayAll(state);
        }
        private void updateRelayAll(bool state, bool isFeedback = false)
        {
            // Used to update relay and actual console (does not actually change value on device, use Handle Toggle instead)

            try
            {
                onConsole?.Invoke(string.Format(CFG.cpRELAY_UPDATING, CFG.cfgType, Name, state, isFeedback, Control.useOnlyFeedback, OWNER.isEnabled, OWNER.isLicensed));

                // A disabled or unlicensed owner gets no state change, no UI refresh and no
                // command.
                if (!OWNER.isEnabled || !OWNER.isLicensed) { return; }

                using (OWNER.Base.PropertyChangeTracker.StartBatchedUpdate(false))
                {
                    // When the control uses only feedback and this call is not feedback, the value
                    // is neither saved nor changed; the UI shows the waiting state until a call
                    // with isFeedback true confirms the new state.
                    if (Control.useOnlyFeedback == true && isFeedback == false)
                    {
                        isWaiting = true;
                        updateUI();
                        onStateChanged?.Invoke();
                    }
                    else
                    {
                        isWaiting = false;
                        saveValue(state);
                        updateUI();
                        onStateChanged?.Invoke();
                    }
                }
                // Runs after the batch closes and in both branches, so a feedback-only control
                // still sends its On or Off command while it is waiting.
                if (state) { handleOn(); }
                else { handleOff(); }

            }
            catch (Exception ex) { onException?.Invoke(CFG.cfgType + Name + CFG.edUIRLYUPD, ex); }

        }

        /// <summary>
        /// Stores the state as CFG.cTRUE or CFG.cFALSE under attrSvd(); retrieveAttributes compares
        /// the stored text against cTRUE.
        /// </summary>
        private void saveValue(bool state)
        {
            // Follow all the rules

            onConsole?.Invoke(string.Format(CFG.cpRELAY_SAVE, CFG.cfgType, Name, state));

            Value = state;

            CPLLCIO.SaveValue(OWNER.Base.ConfigurationController, attrSvd(), Value ? CFG.cTRUE : CFG.cFALSE);
        }

        /// <summary>
        /// Holds 0 until the first command, then 1 after On and 2 after Off; starting at 0 lets the
        /// first On or Off command through.
        /// </summary>
        private int channelSent = 0;

        private void handleOn()
        {
            // Fire On commands

            onConsole?.Invoke(CFG.cfgType + Name + CFG.cpRELAY_ON);

            // The On command fires only when the last channel sent was not On (or hasAlways is
            // set) and events are established, so without hasAlways repeated On updates send one
            // command; before establishEvents nothing is sent, yet channelSent is still set.
            if ((hasAlways || channelSent != 1) && hasChanges) { On_Button.triggerEvent(); }

            channelSent = 1;
        }

        private void handleOff()
        {
            // Fire Off commands

            onConsole?.Invoke(CFG.cfgType + Name + CFG.cpRELAY_OFF);

            // Mirrors handleOn: the Off command is suppressed while Off was the last channel sent
            // (unless hasAlways is set) or before events are established.
            if ((hasAlways || channelSent != 2) && hasChanges) { Off_Button.triggerEvent(); }

            channelSent = 2;
        }

        public override void establishProperties()
        {
            // Establish Properties
            onConsole?.Invoke(CFG.cfgType + Name + CFG.edPR);

            On_Button.establishProperties();
            Off_Button.establishProperties();

        }

        #region PROP

        /// <summary>
        /// Property keys for the per-state icon, label and feedback fields, built from id and the
        /// state name "ON" or "OFF".
        /// </summary>
        private string prIcon(string state)
        {
            return string.Format(CFG.prICON, id, state);
        }
        private string prLabel(string state)
        {
            return string.Format(CFG.prLABEL, id, state);
        }
        private string prFB(string state)
        {
            return string.Format(CFG.prFB, id, state);
        }
        #endregion

        #region NDATA

        /// <summary>
        /// Key of the saved relay state in the owner's data.
        /// </summary>
        private string attrSvd()
        {
            return string.Format(CFG.ioRLYSVD, id);
        }

        /// <summary>
        /// Key of the UI page title field, used only when useUiPageFB is false.
        /// </summary>
        private string attrFB()
        {
            return string.Format(CFG.cpio_BUTTON_FB, id);
        }

        #endregion

        /// <summary>
        /// The saved-state entry is always added, with cFALSE as its default. The title and six
        /// per-state fields are added only when promptFields is set, and each state's feedback
        /// field defaults to that state's uiText.
        /// </summary>
        public override void establishAttributes()
        {
            // Establish instance's attributes
            onConsole?.Invoke(CFG.cfgType + Name + CFG.erSAVEDVALUESX);
            OWNER.nd.addData<string>(attrSvd(), CFG.cFALSE);
            if (!Control.promptFields) { return; }

            // Add items

            if (!useUiPageFB)
            {
                string eui = CPLLCIO.checkTranslation(Control.uiTitle);

                onConsole?.Invoke(CFG.cfgType + Name + CFG.erUIPAGESEXXX + Control.uiTitle + CFG.replaceX + eui);

                OWNER.nd.addString(attrFB(), CFG.erUIPAGES, CFG.erUIPAGESEX, eui, true, false);
            }

            OWNER.nd.addString(prIcon("ON"), Name + CFG.prOPT + On.uiText + CFG.prONIC, CFG.prONICEX + On.uiText, On.icon, true, false);
            OWNER.nd.addString(prLabel("ON"), Name + CFG.prOPT + On.uiText + CFG.prONNA, CFG.prONNAEX + On.uiText + CFG.prONNAEXEX, On.uiText, true, false);
            OWNER.nd.addString(prFB("ON"), Name + CFG.prOPT + On.uiText + CFG.prONFB, CFG.prONFBEX + On.uiText, On.uiText, true, false);

            OWNER.nd.addString(prIcon("OFF"), Name + CFG.prOPT + Off.uiText + CFG.prONIC, CFG.prONICEX + Off.uiText, Off.icon, true, false);
            OWNER.nd.addString(prLabel("OFF"), Name + CFG.prOPT + Off.uiText + CFG.prONNA, CFG.prONNAEX + Off.uiText + CFG.prONNAEXEX, Off.uiText, true, false);
            OWNER.nd.addString(prFB("OFF"), Name + CFG.prOPT + Off.uiText + CFG.prONFB, CFG.prONFBEX + Off.uiText, Off.uiText, true, false);

        }


        /// <summary>
        /// Any stored text other than cTRUE reads as false. Value is loaded even when promptFields
        /// is off.
        /// </summary>
        public override void retrieveAttributes()
        {
            // Retrieve stored attribute 
            Value = OWNER.nd.getString(attrSvd()) == CFG.cTRUE;

            onConsole?.Invoke(string.Format(CFG.cpRELAY_RETRIEVED, CFG.cfgType, Name, Value, Control.promptFields));
            if (!Control.promptFields) { return; }

            if (!useUiPageFB)
            {
                Control.uiTitle = OWNER.nd.getString(attrFB());
            }

            On.icon = OWNER.nd.getString(prIcon("ON"));
            On.uiText = OWNER.nd.getString(prLabel("ON"));
            On.uiFeedback = OWNER.nd.getString(prFB("ON"));
            // Moving text follows the loaded feedback, and text mirrors uiText below.
            On.uiMoving = On.uiFeedback;

            Off.icon = OWNER.nd.getString(prIcon("OFF"));
            Off.uiText = OWNER.nd.getString(prLabel("OFF"));
            Off.uiFeedback = OWNER.nd.getString(prFB("OFF"));
            Off.uiMoving = Off.uiFeedback;

            On.text = On.uiText;
            Off.text = Off.uiText;

            onConsole?.Invoke(CFG.cfgType + Name + CFG.inREL + On.text + CFG.inREL2 + Off.text + CFG.inREL3);
        }

        /// <summary>
        /// The sequence action name includes id and is registered only when hasActions is set. The
        /// UI action always uses the fixed name CFG.sqRLY_UI.
        /// </summary>
        public override void establishActions()
        {
            // Establish Actions

            onConsole?.Invoke(string.Format(CFG.edSQ, CFG.cfgType, Name, Control.hasActions));

            On_Button?.establishActions(false, Control.hasActions, false);
            Off_Button?.establishActions(false, Control.hasActions, false);

            if (Control.hasActions)
            {
                string sqName = string.Format(CFG.sqRLY, id);
                SOLNOTECAction.SQ(OWNER, sqName, Name + CFG.sqRLY_DESC).onExecuted += sqToggleExecuted;
            }
            SOLNOTECAction.UI(OWNER, CFG.sqRLY_UI).onExecuted += uiToggleExecuted;

        }

        #region CHANGES

        private bool _hasChanges = false;
        /// <summary>
        /// Stays false until establishEvents, which keeps handleOn and handleOff from sending
        /// commands during setup.
        /// </summary>
        private bool hasChanges
        {
            get { return _hasChanges; }
            set { _hasChanges = value; }
        }

        #endregion

        #region EVENTS
        public override void establishEvents()
        {

            onConsole?.Invoke(CFG.cfgType + Name + CFG.edEV + On.uiFeedback + CFG.prONNAEAX + Off.uiFeedback);
            
            On_Button?.establishEvents(false, true, true);
            Off_Button?.establishEvents(false, true, true);
            
            // Set after both buttons have their events, so commands can only be sent from then on.
            hasChanges = true;
        }
        #endregion

        #region UI

        /// <summary>
        /// Places the two button definitions in one button group, each indented three further than
        /// the group markers.
        /// </summary>
        public override string createUI(int indent)
        {
            return
                CPLLCSDKUIX.uiButtonGroupBegin(indent) +
                          On_Button.createUI(indent + 3, true, true) +
                          Off_Button.createUI(indent + 3, true, true) +
                    CPLLCSDKUIX.uiButtonGroupEnd(indent);
        }

        /// <summary>
        /// Writes the page title, initializes both buttons, and writes the page feedback if uiPage
        /// was set. It then sets doneInit so that updateUI does not call it again.
        /// </summary>
        public override void initializeUI()
        {
            onConsole?.Invoke(CFG.cfgType + Name + CFG.erCH + On.text + CFG.prONNAEAX + Off.text);

            ((SOLNOTECProperty<string>)OWNER.Properties[CFG.prUIPAGE]).Value = Control.uiTitle;

            On_Button.initializeUI();
            Off_Button.initializeUI();

            if (hasUiPageFB) { ((SOLNOTECProperty<string>)OWNER.Properties[ioUiPageFB]).Value = getFB(); }

            doneInit = true;
        }

        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke(string.Format(CFG.cpRELAY_UPDATE_UI_FB, CFG.cfgType, Name, Value, Control.uiTitle));

            if (!doneInit) { initializeUI(); }

            // The second argument is true only for the button that would change the state. With
            // Value true and no wait, On gets false and Off gets true; while waiting, both get
            // false.
            On_Button.updateUI(On.active, !isWaiting && !Value);
            Off_Button.updateUI(Off.active, !isWaiting &&  Value );
            
            // With useUiPageFB, the page feedback property is written (only if uiPage was set);
            // otherwise the page title is written.
            if (useUiPageFB)
            {
                if (hasUiPageFB) { ((SOLNOTECProperty<string>)OWNER.Properties[ioUiPageFB]).Value = getFB(); }
            }
            else
            {
                ((SOLNOTECProperty<string>)OWNER.Properties[CFG.prUIPAGE]).Value = Control.uiTitle;
            }

            ((SOLNOTECProperty<string>)OWNER.Properties[CFG.prBBICON]).Value = getIcon();
            ((SOLNOTECProperty<string>)OWNER.Properties[CFG.prBBLABEL]).Value = getFB();
            ((SOLNOTECProperty<string>)OWNER.Properties[CFG.prBBFB]).Value = getFB();

        }

        #endregion
        private void On_ButtonPressed()
        {
            // On_Button is pressed

            onConsole?.Invoke(CFG.cfgType + Name + CFG.cpio_RELAY_ON_PRESSED);

            updateRelay(true, false);
        }

        private void Off_ButtonPressed()
        {
            // Off_Button is pressed

            onConsole?.Invoke(CFG.cfgType + Name + CFG.cpio_RELAY_OFF_PRESSED);

            updateRelay(false, false);
        }

        /// <summary>
        /// Toggles through updateRelay, so, unlike uiToggleExecuted, it ignores hasClick and
        /// eatClick.
        /// </summary>
        private void sqToggleExecuted(string id, IDictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue> values)
        {
            updateRelay(!Value, false);
        }

        private void uiToggleExecuted(string id, IDictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue> values)
        {
            onConsole?.Invoke(string.Format(CFG.cpRELAY_RETRIEVE, CFG.cfgType, Name, Control.hasClick));
            // Clicks are ignored when the control has no click or when eatClick is set.
            if (!Control.hasClick || Control.eatClick) { return; }
            handleToggle();
        }
    }
}
