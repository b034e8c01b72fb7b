/*
 * Presents one boolean state as a pair of ON/OFF child button elements with ids id and id + 1, and
 * keeps that state in Value, saved under the ControlID.ioState key. User presses, toggles,
 * state-manager requests and UI clicks all funnel into SendStateChange. It ignores changes while
 * the owner is disabled or unlicensed, and it batches the property writes. It then fires the child
 * button event for the requested state, by default only when that state differs from the last one
 * fired. On a feedback-only device a request leaves Value unchanged and shows a waiting state
 * until setRelay is called with isFeedback true.
 */
using SOLNOTEC.BaseClass;
using Crestron.DeviceDrivers.EntityModel.Data;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIRelay : CPLLCSDKExtensionUIBase
    {
        // ---------------------------------------------------------------------------------------------
        // Public Constants
        // ---------------------------------------------------------------------------------------------

        public const int totalIDs = 2;

        // ---------------------------------------------------------------------------------------------
        // Public Delegate Event Properties
        // ---------------------------------------------------------------------------------------------
        public Action onStateChanged = null;
        public Action onButtonPressed = null;


        // ---------------------------------------------------------------------------------------------
        // Constructors
        // ---------------------------------------------------------------------------------------------
        public CPLLCSDKExtensionUIRelay(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKUIXButton on, CPLLCSDKUIXButton off, int id, bool isList = false, bool alwaysTrigger = false)
        {
            // Owner and Device must be set before the child buttons are built, because both
            // children receive them.
            Owner = owner;
            Device = device;
            CoverType = Device.coverType;

            On = on;
            Off = off;

            // DataTypeId keeps the given id, and the OFF button gets id + 1, matching totalIDs =
            // 2. For example, id 10 gives ON 10 and OFF 11.
            DataTypeId = id;
            IsList = isList;
            AlwaysTrigger = alwaysTrigger;

            // The relay registers the icon, label and feedback attributes for both buttons itself
            // in establishAttributes. Both definitions are flagged noAttributes before the
            // children are built from them.
            On.noAttributes = true;
            Off.noAttributes = true;

            // Create the ON button
            whenTrue = new CPLLCSDKExtensionUIButton(Owner, Device, On, id);

            // Create the OFF button
            whenFalse = new CPLLCSDKExtensionUIButton(Owner, Device, Off, id += 1);
        }



        // ---------------------------------------------------------------------------------------------
        // Public Read/Write Properties
        // ---------------------------------------------------------------------------------------------
        // "On" Button
        private CPLLCSDKUIXButton _on;
        public CPLLCSDKUIXButton On { get { return _on; } set { _on = value; } }

        // "Off" Button
        private CPLLCSDKUIXButton _off;
        public CPLLCSDKUIXButton Off { get { return _off; } set { _off = value; } }

        // Should the relay always trigger?
        private bool _alwaysTrigger;
        /// <summary>
        /// When true, OnFinishedPress and OnFinishedRelease fire the button event even if the same
        /// state was the last one fired.
        /// </summary>
        private bool AlwaysTrigger { get { return _alwaysTrigger; } set { _alwaysTrigger = value; } }

        // The current value of this relay (true - On; false = Off)
        private bool _value;
        /// <summary>
        /// Within this class, Value is changed only by SetValue and retrieveAttributes. On
        /// feedback-only devices it therefore changes only when feedback arrives, not when a
        /// request is made.
        /// </summary>
        public bool Value { get { return _value; } set { _value = value; } }

        /// <summary>
        /// Setting the name also renames both child buttons, so all three carry the same name.
        /// </summary>
        public override string Name
        {
            get { return ControlName; }

            set
            {
                ControlName = value;

                whenTrue.Name = value;
                whenFalse.Name = value;
            }
        }

        private string _subId;
        private string Subid { get { return _subId; } set { _subId = value; } }

        private string _weight;
        private string Weight { get { return _weight; } set { _weight = value; } }

        private bool _hasWeight;
        private bool HasWeight { get { return _hasWeight; } set { _hasWeight = value; } }

        /// <summary>
        /// This property is write-only. It stores the page id and turns it into the property key
        /// Weight through uiPageSubTitle. Once it is set, HasWeight makes initializeUI, and
        /// updateUI for list relays, write the feedback text to that key.
        /// </summary>
        public string uiPage
        {
            set
            {
                Subid = value;
                Weight = CPLLCSDKUIX.uiPageSubTitle(value);
                HasWeight = true;
            }
        }

        private CPLLCSDKExtensionUIButton _whenTrue;
        private CPLLCSDKExtensionUIButton whenTrue { get { return _whenTrue; } set { _whenTrue = value; } }

        private CPLLCSDKExtensionUIButton _whenFalse;
        private CPLLCSDKExtensionUIButton whenFalse { get { return _whenFalse; } set { _whenFalse = value; } }

        private bool _isWaiting;
        /// <summary>
        /// Set true by a request on a feedback-only device and cleared by the next applied state.
        /// It drives the sync icon, the "Setting State to" text and the disabling of both buttons.
        /// </summary>
        public bool isWaiting { get { return _isWaiting; } set { _isWaiting = value; } }




        // ---------------------------------------------------------------------------------------------
        // Public Members
        // ---------------------------------------------------------------------------------------------
        public string getLabel()
        {
            // Returns the label of the current state: On.uiText when Value is true, Off.uiText
            // otherwise.
            return Value ? On.uiText : Off.uiText;
        }

        public string getIcon()
        {
            // While a request is pending, the sync icon replaces the icon of either state.
            return isWaiting ? "fa5s.sync" : Value ? On.icon : Off.icon;
        }

        public string getFB()
        {
            // While waiting, the text names the target state, which is the opposite of Value. With
            // Value false it reads "Setting State to " + On.uiFeedback + "...". Otherwise it is
            // the current state's feedback.
            return isWaiting ? "Setting State to " + (Value ? Off.uiFeedback : On.uiFeedback) + "..." : Value ? On.uiFeedback : Off.uiFeedback;
        }

        // ---------------------------------------------------------------------------------------------
        // Overridden Base Class Public Members
        // ---------------------------------------------------------------------------------------------

        // **EVENT*************************************************************************************
        // PURPOSE: To dispose of this UI element and release all resources consumed
        // CALLED BY: This Device at Device Deconstruction
        // ---------------------------------------------------------------------------------------------
        public override void Dispose()
        {
            onConsole?.Invoke("[" + ControlName + "_UIRL] Disposing UI Relay");

            // Disposes the two child buttons built in the constructor.
            whenTrue?.Dispose();
            whenFalse?.Dispose();
        }

        // **EVENT*************************************************************************************
        // PURPOSE: To link the events of the ON and OFF buttons with this relay
        // ---------------------------------------------------------------------------------------------
        public override void Link(bool isTesting = false)
        {
            // Console output is forwarded to the children only when testing, while exceptions and
            // presses are always wired. Each call adds the handlers again with +=, so a second
            // call would make one press run UpdateRelay twice.
            onConsole?.Invoke("[" + ControlName + "_UIRL] Relay UI Linking");

            // Prepare the console assignmnent
            if (isTesting)
            {
                whenTrue.onConsole += onConsole;
            }

            // Assign an Exception Handler Delegate
            whenTrue.onException += this.onException;

            // Subscribe to the Button Pressed Event
            whenTrue.onButtonPressed += OnUIButtonTrue;



            // Prepare the console assignmnent
            if (isTesting)
            {
                whenFalse.onConsole += onConsole;
            }

            // Assign an Exception Handler Delegate
            whenFalse.onException += this.onException;

            // Subscribe to the Button Pressed Event
            whenFalse.onButtonPressed += OnUIButtonFalse;
        }

        // ---------------------------------------------------------------------------------------------
        // Public Data Management Members
        // ---------------------------------------------------------------------------------------------

        // **EVENT*************************************************************************************
        // PURPOSE: To set the relay to the value provided:
        // ---------------------------------------------------------------------------------------------
        public void setRelay(bool state, bool isFeedback = false)
        {
            // This is the path for device feedback. With isFeedback true, SendStateChange applies
            // the state even on a feedback-only device and clears the waiting state.
            onConsole?.Invoke($"[_UIRL] {ControlName} State: {state}, IsFeedback {isFeedback}");
            SendStateChange(state, isFeedback);
        }

        public void handleToggle()
        {
            onConsole?.Invoke($"[_UIRL] {ControlName} Toggling Current: {Value}");
            // onButtonPressed fires before the change is sent, even if SendStateChange then
            // ignores it because the owner is disabled or unlicensed.
            onButtonPressed?.Invoke();
            SendStateChange(!Value, false);
        }

        /// <summary>
        /// Shared by both child button handlers and SQStateChange. Here e is only logged, and the
        /// change is always sent as a request (isFeedback false), so on a feedback-only device it
        /// only starts the waiting state.
        /// </summary>
        private void UpdateRelay(bool b, bool e)
        {
            onConsole?.Invoke($"[_UIRL] {ControlName} Updating State to {b}, isFeedback = {e}");
            onButtonPressed?.Invoke();
            SendStateChange(b, false);
        }



        private void SendStateChange(bool b, bool e)
        {
            try
            {
                onConsole?.Invoke($"[_SC] {ControlName} - State: {b} - isFeedback: {e} - Type is {Device.useOnlyFeedback} - Enabled: {Owner.isEnabled} Licensed {Owner.isLicensed}");

                // Ignore the state if the module is not enabled and licensed
                if (!Owner.isEnabled || !Owner.isLicensed)
                {
                    // Returning here skips everything, including the button events and the Trigger
                    // update, so a change made while disabled is not replayed later.
                    return;
                }

                // Make this a batch 
                using (var batch = Owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
                {
                    // A request on a feedback-only device leaves Value unchanged and only marks it
                    // waiting, so updateUI disables both buttons and shows the sync icon.
                    // Feedback, or any change on other devices, stores and saves b and clears the
                    // waiting flag. Both branches run inside the batched update.
                    if (Device.useOnlyFeedback && !e)
                    {
                        isWaiting = true;
                        updateUI();

                        onStateChanged?.Invoke();
                    }
                    else
                    {
                        isWaiting = false;
                        SetValue(b);

                        updateUI();

                        onStateChanged?.Invoke();
                    }
                }

                // The button event follows the requested b, not Value. On a feedback-only device
                // it fires for the request, and the matching feedback is then suppressed because
                // Trigger already holds that state.
                if (b)
                {
                    OnFinishedPress();
                }
                else
                {
                    OnFinishedRelease();
                }
            }
            catch (Exception ex)
            {
                // Any exception during the change, including one from the invoked handlers, goes
                // to onException rather than to the caller.
                onException?.Invoke("[" + ControlName + "_SC] SCO ", ex);
            }
        }

        private void SetValue(bool b)
        {
            onConsole?.Invoke($"[_SV] {ControlName} - SetValue: {b}");
            Value = b;

            // The state is saved as the text "true" or "false", which retrieveAttributes compares
            // against "true".
            CPLLCIO.SaveValue(Owner.Base.ConfigurationController, getStateKey(), Value ? "true" : "false");
        }


        /// <summary>
        /// Trigger is 0 until the first event, so the first press or release always passes the
        /// repeat check.
        /// </summary>
        private int _trigger;
        private int Trigger { get { return _trigger; } set { _trigger = value; } }

        /// <summary>
        /// Trigger records the last event fired (1 = press, 2 = release), so a repeated state only
        /// fires its button event once unless AlwaysTrigger is set. WasClicked is set only in
        /// establishEvents, so nothing fires before the events exist.
        /// </summary>
        private void OnFinishedPress()
        {
            onConsole?.Invoke("[" + ControlName + "_OFP] Button finished press process");

            if ((AlwaysTrigger || Trigger != 1) && WasClicked) whenTrue.triggerEvent();
            Trigger = 1;
        }

        private void OnFinishedRelease()
        {
            onConsole?.Invoke("[" + ControlName + "_OFR] Button finished release process");

            if ((AlwaysTrigger || Trigger != 2) && WasClicked) whenFalse.triggerEvent();
            Trigger = 2;
        }


        // ---------------------------------------------------------------------------------------------
        // Public Extensible Core Functionality Services
        // ---------------------------------------------------------------------------------------------

        // **EVENT*************************************************************************************
        // PURPOSE: To establish the Default Device Driver Properties for this Device Type
        // ---------------------------------------------------------------------------------------------
        public override void establishProperties()
        {
            onConsole?.Invoke("[" + ControlName + "_UIRL] Relay UI Establishing Properties");

            // Establish all child button properties
            whenTrue.establishProperties();
            whenFalse.establishProperties();
        }


        /// <summary>
        /// All configuration keys hang off ControlID. For ControlID X, the ON icon key is
        /// X.true.uiIcon and the OFF label key is X.false.uiText.
        /// </summary>
        private string getStateKey()
        {
            return $"{ControlID}.ioState";
        }

        private string getTitleKey()
        {
            return $"{ControlID}.uiTitle";
        }

        private string getIconKey(string b)
        {
            return $"{ControlID}.{b}.uiIcon";
        }

        private string getTextKey(string b)
        {
            return $"{ControlID}.{b}.uiText";
        }

        private string getFeedbackKey(string b)
        {
            return $"{ControlID}.{b}.uiFeedback";
        }

        // **EVENT*************************************************************************************
        // PURPOSE: To establish the Default Device Driver Attributes for this Device Type
        // ---------------------------------------------------------------------------------------------
        public override void establishAttributes()
        {
            onConsole?.Invoke("[" + ControlName + "_UIRL] Relay UI Establishing Attributes");

            // The state key is always registered with the default "false", even when no fields are
            // prompted, so retrieveAttributes can always read a saved state.
            Owner.nd.addData<string>(getStateKey(), "false");

            // Without promptFields, no title or button texts are registered, and the button
            // definitions keep the values they were constructed with.
            if (!Device.promptFields) return;

            // List relays get no title field; updateUI writes their header text to the Weight key
            // instead.
            if (!IsList)
            {
                string checkString = CPLLCIO.checkTranslation(Device.uiTitle);

                onConsole?.Invoke("[" + ControlName + "_UIRL]" + " - " + Device.uiTitle + " - " + checkString);

                Owner.nd.addString(getTitleKey(), "Title", "UI Label Title", checkString, true, false);
            }


            Owner.nd.addString(getIconKey("true"), $"{ControlName} - {On.uiText} Icon", $"Icon - {On.uiText}", On.icon, true, false);
            Owner.nd.addString(getTextKey("true"), $"{ControlName} - {On.uiText} Label", $"Label - {On.uiText}", On.uiText, true, false);
            // The feedback fields default to the button's label text, not to its existing
            // uiFeedback.
            Owner.nd.addString(getFeedbackKey("true"), $"{ControlName} - {On.uiText} Feedback", $"Feedback - {On.uiText}", On.uiText, true, false);

            Owner.nd.addString(getIconKey("false"), $"{ControlName} - {Off.uiText} Icon", $"Icon - {Off.uiText}", Off.icon, true, false);
            Owner.nd.addString(getTextKey("false"), $"{ControlName} - {Off.uiText} Label", $"Label - {Off.uiText}", Off.uiText, true, false);
            Owner.nd.addString(getFeedbackKey("false"), $"{ControlName} - {Off.uiText} Feedback", $"Feedback - {Off.uiText}", Off.uiText, true, false);
        }

        // **EVENT*************************************************************************************
        // PURPOSE: To retrieve the specific Device Driver Properties after they've been edited
        // ---------------------------------------------------------------------------------------------
        public override void retrieveAttributes()
        {
            // Any saved text other than exactly "true" gives false.
            Value = Owner.nd.getString(getStateKey()) == "true";

            onConsole?.Invoke($"[_UIRL] {ControlName} Impeding for Estimated State {Value}, Size of Properties {Device.promptFields}");


            // Mirrors establishAttributes, so fields that were never registered are not read back.
            if (!Device.promptFields)
            {
                return;
            }

            if (!IsList)
            {
                Device.uiTitle = Owner.nd.getString(getTitleKey());
            }

            On.icon = Owner.nd.getString(getIconKey("true"));
            On.uiText = Owner.nd.getString(getTextKey("true"));
            On.uiFeedback = Owner.nd.getString(getFeedbackKey("true"));
            // The moving text is copied from the feedback text, and the plain text from the label
            // below, so each pair stays in step after editing.
            On.uiMoving = On.uiFeedback;


            Off.icon = Owner.nd.getString(getIconKey("false"));
            Off.uiText = Owner.nd.getString(getTextKey("false"));
            Off.uiFeedback = Owner.nd.getString(getFeedbackKey("false"));
            Off.uiMoving = Off.uiFeedback;

            On.text = On.uiText;
            Off.text = Off.uiText;

            onConsole?.Invoke("[" + ControlName + "_UIRL] Retrieved On Text: '" + On.text + "', Off Text: '" + Off.text + "'");
        }

        // **EVENT*************************************************************************************
        // PURPOSE: To establish the Device Driver Actions for this device type
        // ---------------------------------------------------------------------------------------------
        public override void establishActions()
        {
            onConsole?.Invoke($"[_UIRL] {ControlName} Establishing {Device.hasActions} Actions ");

            // Establish all the child button actions
            whenTrue?.establishActions(false, Device.hasActions, false);
            whenFalse?.establishActions(false, Device.hasActions, false);

            // Children receive Device.hasActions, and the relay's own state action, named by
            // ControlID, is added only under the same flag.
            if (Device.hasActions)
            {
                string btnID = string.Format("{0}", ControlID);

                // This action ignores its parameters and always toggles; see SQStateChange.
                var nb = SOLNOTECAction.SQ(Owner.Entity, Owner.Actions, btnID, ControlName + " State");

                nb.onExecuted += SQStateChange;
            }


            // The ui_triggered action is registered regardless of hasActions, and Clicked decides
            // whether a click does anything.
            var action = SOLNOTECAction.UI(Owner.Entity, Owner.Actions, "ui_triggered");

            action.onExecuted += Clicked;
        }

        private bool _wasClicked;
        private bool WasClicked { get { return _wasClicked; } set { _wasClicked = value; } }

        // **EVENT*************************************************************************************
        // PURPOSE: To establish the Device Driver Events for this device type
        // ---------------------------------------------------------------------------------------------
        public override void establishEvents()
        {
            onConsole?.Invoke("[" + ControlName + "_UIRL] Establishing Relay UI Events for On Feedback '" + On.uiFeedback + "' and Off Feedback '" + Off.uiFeedback);

            // Establish all the child button events
            whenTrue?.establishEvents(false, true, true);
            // Trigger is still recorded for changes made before this point. If the first later
            // change repeats that state, its button event is skipped.
            whenFalse?.establishEvents(false, true, true);

            WasClicked = true;
        }

        // ---------------------------------------------------------------------------------------------
        // Public User Interface Core Functionality Services
        // ---------------------------------------------------------------------------------------------

        // **EVENT*************************************************************************************
        // PURPOSE: To create the user interface definition of the relay buttons
        // ---------------------------------------------------------------------------------------------
        public override string createUI(int indent)
        {
            // Both buttons sit inside one button group, indented 3 deeper than the group lines.
            var ui = CPLLCSDKUIX.uiButtonGroupBegin(indent);

            // Add ON Command Functions            
            ui += whenTrue.createUI(indent + 3, true, true);
            ui += whenFalse.createUI(indent + 3, true, true);

            ui += CPLLCSDKUIX.uiButtonGroupEnd(indent);

            return ui;
        }

        // **EVENT*************************************************************************************
        // PURPOSE: To establish the initial values shown on the UI
        // ---------------------------------------------------------------------------------------------
        public override void initializeUI()
        {
            onConsole?.Invoke("[" + ControlName + "_UIRL] Establishing Relay UI Initializations - On: '" + On.text + "' Off: '" + Off.text);

            // establishAttributes skips the title key for list relays, so only non-list relays
            // write it here.
            if (!IsList)
            {
                ((SOLNOTECProperty<string>)Owner.Properties[getTitleKey()]).Value = Device.uiTitle;
            }

            // Establish all the child button UI Initializations
            whenTrue.initializeUI();
            whenFalse.initializeUI();

            // Runs only when uiPage was set; the page key then receives the current feedback text.
            if (HasWeight)
            {
                ((SOLNOTECProperty<string>)Owner.Properties[Weight]).Value = getFB();
            }


            // Marks initialization so that updateUI calls initializeUI only once.
            IsUIInitlaized = true;
        }

        // **EVENT*************************************************************************************
        // PURPOSE: To update the Dynamic Display Values on the UI
        // ---------------------------------------------------------------------------------------------
        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke($"[_UIRL] {ControlName} - Update Value: {Value}, Title: {Device.uiTitle}");

            // Initializes lazily on the first update, so updateUI works without a prior
            // initializeUI call.
            if (!IsUIInitlaized)
            {
                initializeUI();
            }

            // A button is enabled only when it would change the state and no request is pending.
            // With Value true and not waiting, ON is disabled and OFF is enabled; while waiting,
            // both are disabled. Each button's visibility comes from its active flag.
            whenTrue.updateUI(On.active, !isWaiting && !Value);
            whenFalse.updateUI(Off.active, !isWaiting && Value);

            // List relays write the feedback text to the page key only when uiPage was set. Other
            // relays refresh the title property instead.
            if (IsList)
            {
                if (HasWeight)
                {
                    ((SOLNOTECProperty<string>)Owner.Properties[Weight]).Value = getFB();
                }
            }
            else
            {
                ((SOLNOTECProperty<string>)Owner.Properties[getTitleKey()]).Value = Device.uiTitle;
            }

            ((SOLNOTECProperty<string>)Owner.Properties[getIconID()]).Value = getIcon();
            ((SOLNOTECProperty<string>)Owner.Properties[getButtonBYM()]).Value = getFB();
            ((SOLNOTECProperty<string>)Owner.Properties[getButtonFBK()]).Value = getFB();
        }

        // ---------------------------------------------------------------------------------------------
        // Private Members
        // ---------------------------------------------------------------------------------------------
        private void OnUIButtonTrue()
        {
            onConsole?.Invoke("[" + ControlName + "_UIBT] OnButtonTrue");
            UpdateRelay(true, false);
        }

        private void OnUIButtonFalse()
        {
            onConsole?.Invoke("[" + ControlName + "_UIBF] OnButtonFalse");
            UpdateRelay(false, false);
        }

        // ---------------------------------------------------------------------------------------------
        // Private Events
        // ---------------------------------------------------------------------------------------------

        // **EVENT*************************************************************************************
        // PURPOSE: To allow the State Manager to request that the relay toggles its value
        // CALLED BY: establishActions()
        // ---------------------------------------------------------------------------------------------

        private void SQStateChange(string btnID, IDictionary<string, DriverEntityValue> btnValue)
        {
            // Ignores btnID and btnValue; every execution toggles from the current Value.
            UpdateRelay(!Value, false);
        }


        // **EVENT=UIAC********************************************************************************
        // PURPOSE: To toggle the relay when the UI is clicked
        // CALLED BY: establishActions()
        // ---------------------------------------------------------------------------------------------

        private void Clicked(string action, IDictionary<string, DriverEntityValue> parameters)
        {
            // Clicks are dropped unless the device handles clicks and is not set to eatClick.
            onConsole?.Invoke($"[_UIRL] {ControlName} Clicked - Has Click: {Device.hasClick}");

            // Exit if clicks are not handled
            if (!Device.hasClick || Device.eatClick)
            {
                return;
            }


            // handleToggle raises onButtonPressed and then requests the opposite of Value.
            handleToggle();
        }
    }
}
