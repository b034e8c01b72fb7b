/*
 * Keeps a two-button on/off control whose On and Off definitions are wrapped in button objects
 * with ids id and id + 1. Presses and the toggle action all end in setState. setState stores
 * Value, reports it through onStateChanged, saves "on" or "off" under ioOnOffSave, fires the
 * matching button's event and refreshes both buttons inside a batched property update.
 * retrieveAttributes reads the saved text back, and initializeUI calls it before setting each
 * button's Enabled or Disabled feedback.
 */
using System;
using System.Collections.Generic;

using SOLNOTEC.Support;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;

using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel.Data;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIOnOff : CPLLCSDKExtensionUIBase
    {
        /// <summary>
        /// Receives the new Value after it is set and before it is saved.
        /// </summary>
        public Action<bool> onStateChanged;

        private bool useEnabled = false;
        private string controlName;
        private CPLLCSDKUIXButton _on;
        private CPLLCSDKUIXButton _off;

        //Sub Name
        private string _ioOnOffSave;

        //Save States
        private bool _value;

        //Buttons
        private CPLLCSDKExtensionUIButton _buttonOn;
        private CPLLCSDKExtensionUIButton _buttonOff;
        /// <summary>
        /// setButtonOn and setButtonOff are overloaded by argument type. The first calls store the
        /// button definitions, and the later calls store the button objects that wrap them.
        /// </summary>
        public CPLLCSDKExtensionUIOnOff(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKUIXButton on, CPLLCSDKUIXButton off, int id, bool useEnabled = true)
        {
            //Assign Variables
            this.owner = owner;
            this.device = device;

            //Get Control Type
            setControlName(this.device.coverType);

            //Get Buttons
            setButtonOn(on);
            setButtonOff(off);

            //If its false, if the state changes, don't show enabled
            this.useEnabled = useEnabled;

            //Hookup Save IO            
            this.ioOnOffSave = "~Process-" + CPLLCSDKUIX.uiRemoveSpaces(getControlName()) + "_OnOffSave~";

            //Create Buttons
            setButtonOn(new CPLLCSDKExtensionUIButton(this.owner, this.device, getButtonOn(), id));
            // Pre-increment, so Off gets the id after On.
            setButtonOff(new CPLLCSDKExtensionUIButton(this.owner, this.device, getButtonOff(), ++id));
        }

        #region GETTER SETTER FUNCTIONS
        private bool getUseEnabled() { return useEnabled; }
        private void setUseEnabled(bool b) { useEnabled = b; }
        private string getControlName() { return controlName; }
        private void setControlName(string b) { controlName = b; }

        //Buttons
        private CPLLCSDKUIXButton getButtonOn() { return _on; }
        private void setButtonOn(CPLLCSDKUIXButton b) { _on = b; }

        private CPLLCSDKUIXButton getButtonOff() { return _off; }
        private void setButtonOff(CPLLCSDKUIXButton b) { _off = b; }

        //Owner Name|Control-Title
        public string ioOnOffSave { get { return _ioOnOffSave; } set { _ioOnOffSave = value; } }
        public bool Value { get { return _value; } set { _value = value; } }

        private CPLLCSDKExtensionUIButton getButtonOnObject() { return _buttonOn; }
        private void setButtonOn(CPLLCSDKExtensionUIButton b) { _buttonOn = b; }

        private CPLLCSDKExtensionUIButton getButtonOffObject() { return _buttonOff; }
        private void setButtonOff(CPLLCSDKExtensionUIButton b) { _buttonOff = b; }
        #endregion

        #region LINK
        /// <summary>
        /// isTesting defaults to true here, so console forwarding is wired unless the caller passes
        /// false. Repeated calls subscribe the handlers again.
        /// </summary>
        public override void Link(bool isTesting = true)
        {
            this.onConsole?.Invoke($"___CONTROL___[{getControlName()}]: LINK [TESTING-{isTesting}]\n");

            //Assign ON Link
            if (isTesting)
                getButtonOnObject().onConsole += this.onConsole;
            getButtonOnObject().onException += this.onException;
            getButtonOnObject().onButtonPressed += this.buttonOn;

            //Assign OFF Link
            if (isTesting)
                getButtonOffObject().onConsole += this.onConsole;
            getButtonOffObject().onException += this.onException;
            getButtonOffObject().onButtonPressed += this.buttonOff;
        }
        #endregion

        #region BUTTON FUNCTIONS
        /// <summary>
        /// Runs the full sequence even when state equals Value, so a repeated press saves and fires
        /// the event again. The order is value, callback, save, event, then UI. An exception at any
        /// step skips the rest and goes to onException.
        /// </summary>
        private void setState(bool state)
        {
            try
            {
                this.onConsole?.Invoke($"___CONTROL___[{getControlName()}]: setState[STATE-{state}]\n");
                Value = state;
                this.onStateChanged?.Invoke(this.Value);

                //Save IO
                CPLLCIO.SaveValue(owner.Base.ConfigurationController, ioOnOffSave, Value ? "on" : "off");

                //Send Events
                if (Value)
                    getButtonOnObject().triggerEvent();
                else
                    getButtonOffObject().triggerEvent();

                //Wait till batches are Send so
                using (owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
                {
                    //Update UI
                    updateUI(true, true);
                }
            }
            catch (Exception e)
            {
                this.onException?.Invoke("___CONTROL___[" + getControlName() + "]:ERROR, setState", e);
            }
        }
        #endregion

        #region PROPERTIES
        public override void establishProperties()
        {
            this.onConsole?.Invoke($"___CONTROL___[{getControlName()}]: establishSubProperties\n");

            getButtonOnObject().establishProperties();
            getButtonOffObject().establishProperties();
        }
        #endregion

        #region ATTRIBUTES
        //Create Attributes
        public void establishAttributes(string value = "off")
        {
            // Not an override: the caller supplies the initial saved text, which defaults to
            // "off". retrieveAttributes later treats anything but "on" as off.
            this.onConsole?.Invoke($"___CONTROL___[{getControlName()}]: establishAttributes[{value}]\n");

            owner.nd.addData<string>(ioOnOffSave, value);
        }

        //Retrieve Attributes
        public override void retrieveAttributes()
        {
            Value = (owner.nd.getString(ioOnOffSave) == "on");

            this.onConsole?.Invoke($"___CONTROL___[{getControlName()}]: retrieveAttributes[VALUE-{Value}]\n");
        }
        #endregion

        #region ACTIONS
        public override void establishActions()
        {
            this.onConsole?.Invoke($"___CONTROL___[{getControlName()}]: establishActions\n");

            getButtonOnObject().establishActions(false, true, false);
            getButtonOffObject().establishActions(false, true, false);

            // Shares the spaceless controlName with ioOnOffSave, and running it flips Value
            // through actionTrigger.
            string name = "~Process-" + CPLLCSDKUIX.uiRemoveSpaces(getControlName()) + "-toggle";
            SOLNOTECAction action = SOLNOTECAction.SQ(owner, name, getControlName() + " Trigger");
            action.onExecuted += this.actionTrigger;
        }
        #endregion

        #region EVENTS
        public override void establishEvents()
        {
            this.onConsole?.Invoke($"___CONTROL___[{getControlName()}]: establishEvents\n");

            getButtonOnObject().establishEvents(true, true, true);
            getButtonOffObject().establishEvents(true, true, true);
        }
        #endregion

        #region UI
        /// <summary>
        /// Lower-case name, so this is not an override of createUI. It emits On then Off, indented
        /// 3 past the group.
        /// </summary>
        public string createUi(int indent)
        {
            //Start Group
            string feedback = CPLLCSDKUIX.uiButtonGroupBegin(indent);

            //Build Buttons
            feedback += getButtonOnObject().createUI(indent + 3, true, true);
            feedback += getButtonOffObject().createUI(indent + 3, true, true);

            //End Group
            feedback += CPLLCSDKUIX.uiButtonGroupEnd(indent);
            return feedback;
        }
        /// <summary>
        /// Reloads Value from the saved attribute first, so the initial feedback matches it.
        /// Example: Value true gives On "Enabled" and Off "Disabled".
        /// </summary>
        public override void initializeUI()
        {
            this.onConsole?.Invoke($"___CONTROL___[{getControlName()}]: initializeUI\n");

            //Reassign Save State
            retrieveAttributes();

            //INITIALIZE Buttons
            getButtonOnObject().initializeUI(getButtonOn().text, this.Value ? "Enabled" : "Disabled");
            getButtonOffObject().initializeUI(getButtonOff().text, this.Value ? "Disabled" : "Enabled");
        }
        public override void updateUI(bool visible = true, bool enabled = true)
        {
            //UPDATE BUTTONS
            this.onConsole?.Invoke($"___CONTROL___[{getControlName()}]: updateUI[VALUE-{Value}]\n");
            // The last flag is !Value for On and Value for Off, so when the control is on only Off
            // gets true. visible passes through unchanged.
            getButtonOnObject().updateUI(getButtonOn().text, this.Value ? "Enabled" : "Disabled", visible, !Value);
            getButtonOffObject().updateUI(getButtonOff().text, this.Value ? "Disabled" : "Enabled", visible, Value);
        }
        #endregion

        #region EVENT FUNCTIONS
        private void buttonOn()
        {
            //Button On Pressed
            setState(true);
        }

        private void buttonOff()
        {
            //Button Off Pressed
            setState(false);
        }
        #endregion

        #region ACTION FUNCTIONS
        /// <summary>
        /// Toggles from the current Value, so repeated triggers alternate between on and off.
        /// </summary>
        private void actionTrigger(string action, IDictionary<string, DriverEntityValue> parameters)
        {
            //Action Triggered
            setState(!Value);
        }
        #endregion
    }
}
