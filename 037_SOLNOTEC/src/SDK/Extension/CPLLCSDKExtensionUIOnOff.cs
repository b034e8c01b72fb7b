/*
 * Presents an on/off choice as a pair of buttons and keeps the resulting Boolean in Value, which
 * is stored as the text "On" or "Off". The constructor creates both buttons from the same type
 * name, and the lifecycle methods here forward to them. Link must be called before button presses
 * reach SetState. The state changes through the On button, the Off button, or a driver action that
 * toggles it. Each of these paths goes through SetState, which saves the state, fires the matching
 * button's event and refreshes both buttons in one batched update.
 */
extern alias ext;
using ext;
using Crestron.DeviceDrivers.EntityModel.Data;
using System;
using static ext.SOLNOTECEnum;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIOnOff
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        /// <summary>
        /// Raised by SetState with the new state, before that state is saved.
        /// </summary>
        public Action<Boolean> onStateChanged;

        private ICPLLCOwner Owner;
        private Boolean isNeeded;
        private Boolean useEnabled;

        string onoffType { get; set; }
        /// <summary>
        /// Button labels. Only initializeUI sets them, and updateUI passes them on, so they are
        /// still null if updateUI runs first.
        /// </summary>
        string on { get; set; }
        string off { get; set; }
        /// <summary>
        /// Storage key for the saved state, built in the constructor from the space-stripped type.
        /// </summary>
        public string ioOnOffSave { get; set; }
        public Boolean Value { get; set; }

        // -------------------------------------------------------------------
        private CPLLCSDKExtensionUIButton buttonOn; CPLLCSDKExtensionUIButton ButtonOn { get => buttonOn; set => buttonOn = value; }
        private CPLLCSDKExtensionUIButton buttonOff; CPLLCSDKExtensionUIButton ButtonOff { get => buttonOff; set => buttonOff = value; }
        // ------------------------------------------------------------------
        public CPLLCSDKExtensionUIOnOff(ICPLLCOwner owner, String onoffType, Boolean isNeeded = true, Boolean useEnabled = true)
        {
            // ------------------------------------------------------------------------------
            // Store Initialized values
            this.Owner = owner; this.isNeeded = isNeeded; this.onoffType = onoffType; this.useEnabled = useEnabled;
            // ------------------------------------------------------------------------------
            // Create UI Objects
            // ------------------------------------------------------------------------------
            // IO data nonVol
            this.ioOnOffSave = kIo + CPLLCSDKUIX.uiRemoveSpaces(this.onoffType) + kOnoffValue;
            //Class onoff button object        
            ButtonOn = new CPLLCSDKExtensionUIButton(this.Owner, onoffType + kOn, this.isNeeded);
            // Both buttons get the same isNeeded flag, so they are either both present or both
            // absent.
            ButtonOff = new CPLLCSDKExtensionUIButton(this.Owner, onoffType + kOff, this.isNeeded);
        }
        // --------------------------------------------------------------
        // Link  and set state
        // --------------------------------------------------------------
        public void Link(Boolean isTesting = true)
        {
            onConsole?.Invoke($"[{kOnOff}.buttonLink] OnOffType/isNeeded:{this.onoffType}/{this.isNeeded}");
            // On
            if (isTesting)
                ButtonOn.onConsole += onConsole;
            // The exception and press handlers are attached in both modes; only console forwarding
            // depends on isTesting.
            ButtonOn.onException += onException;
            // Delegates add up, so calling Link twice attaches each handler twice and SetState
            // then runs twice per press.
            ButtonOn.onButtonPressed += isOn;

            // Off
            if (isTesting)
                ButtonOff.onConsole += onConsole;
            ButtonOff.onException += onException;
            ButtonOff.onButtonPressed += isOff;
        }
        // --------------------------------------------------------------
        private void SetState(Boolean state)
        {
            try
            {
                onConsole?.Invoke($"[{kOnOff}.SetState] OnOffType/isNeeded:{this.onoffType}/{this.isNeeded}; state={state})");
                Value = state;
                onStateChanged?.Invoke(Value);
                // Saved as "On" or "Off", and retrieveAttributes treats only the exact text "On"
                // as true.
                CPLLCIO.SaveValue(Owner.Base.ConfigurationController, ioOnOffSave, Value ? "On" : "Off");

                // Only the button that matches the new state fires its event.
                if (Value)
                    ButtonOn.triggerEvent();
                else
                    ButtonOff.triggerEvent();
                // Update UI
                using (Owner.Base.PropertyChangeTracker.StartBatchedUpdate(primaryPropertyChanged: false))
                {
                    // The batch groups the style, visibility and enable writes for both buttons
                    // into one update; updateUI returns early when the pair is not needed.
                    updateUI();
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke($"[{kOnOff}.SetState] ", ex);
            }
        }
        // --------------------------------------------------------------
        // Create Button Properties
        public void establishProperties()
        {
            onConsole?.Invoke($"[{kOnOff}.establishProperties] OnOffType/isNeeded:{this.onoffType}/{this.isNeeded}");
            if (!isNeeded) return;
            //
            ButtonOn.establishProperties();
            ButtonOff.establishProperties();
        }
        // --------------------------------------------------------------
        // Create Attributes
        public void establishAttributes(string value = "off")
        {
            onConsole?.Invoke($"[{kOnOff}.createAttributes] OnOffType/isNeeded:{this.onoffType}/{this.isNeeded} Value:{value}");
            // The default "off" is lower-case, and retrieveAttributes still reads it as false
            // because it compares only with "On". Any other text, such as "on", also reads as
            // false.
            Owner.nd.addData<String>(ioOnOffSave, value);
        }
        // --------------------------------------------------------------
        // Retrieve Attributes
        public void retrieveAttributes()
        {
            // Anything other than the exact text "On", including a missing value, gives false.
            Value = Owner.nd.getString(ioOnOffSave) == "On";
            onConsole?.Invoke($"[{kOnOff}.retrieveAttributes] OnOffType/isNeeded:{this.onoffType}/{this.isNeeded} state:{Value}");
        }
        // --------------------------------------------------------------
        // Establish Actions
        public void establishActions(String on = "On", String off = "Off")
        {
            onConsole?.Invoke($"[{kOnOff}.establishActions] OnOffType/isNeeded:{this.onoffType}/{this.isNeeded} ---");
            if (!isNeeded) return;
            //
            ButtonOn.establishActions();
            ButtonOff.establishActions();
            // Create action to accept driver command
            string name = CPLLCSDKUIX.uiRemoveSpaces(this.onoffType);
            // Driver commands arrive under this key. Their handler ignores the parameters and just
            // toggles the state.
            string actionKey = kIo + name + kOnOff;
            var action = SOLNOTECAction.SQ(Owner.Entity, Owner.Actions, actionKey, this.onoffType + kActFirmware);
            action.onExecuted += isOnOff;
        }
        // --------------------------------------------------------------
        // Establish Events
        public void establishEvents(String on = "On", String off = "Off")
        {
            onConsole?.Invoke($"[{kOnOff}.establishEvents] OnOffType/isNeeded:{this.onoffType}/{this.isNeeded}, on/off:{on}/{off}");
            if (!isNeeded) return;
            ButtonOn.establishEvents();
            ButtonOff.establishEvents();
        }
        // --------------------------------------------------------------
        // UI Elements
        // --------------------------------------------------------------
        public String createUi(Int32 buttonNumber, Int32 indent)
        {
            // Wraps both buttons in one group. The Off button takes the next number, so a
            // buttonNumber of 4 gives the On button 4 and the Off button 5, and the pair uses two
            // consecutive numbers.
            return
                 CPLLCSDKUIX.uiButtonGroupBegin(indent) + // <bean:button
                 ButtonOn.createUI(buttonNumber, indent + 3, true, true) + // ex: ((comp9).[V2.0n1_HD-RX-A-KIT].0xf0:vid.UI.SetState(1))
                 ButtonOff.createUI(++buttonNumber, indent + 3, true, true) + // ex: ((comp9).[V2.0n1_HD-RX-A-KIT].0xf0:vid.UI.SetState(0))
                 CPLLCSDKUIX.uiButtonGroupEnd(indent);  // </bean:button.group
        }
        // --------------------------------------------------------------
        // Initialize UI
        // --------------------------------------------------------------
        public void initializeUI(String on = "On", String off = "Off")
        {

            onConsole?.Invoke($"[{kOnOff}.initUI] OnOffType/isNeeded:{this.onoffType}/{this.isNeeded} on/off:{on}/{off}");
            // Restore State
            retrieveAttributes();
            // 
            this.on = on;
            // These labels are kept for later updateUI calls.
            this.off = off;

            // The saved state is restored first, so the selected style lands on the right button.
            // With a saved "On", the On button starts selected and the Off button starts normal.
            ButtonOn.initializeUI(Value ? kSelectedButton : kNormalButton, this.on);
            ButtonOff.initializeUI(Value ? kNormalButton : kSelectedButton, this.off);
        }
        // --------------------------------------------------------------
        // Update UI
        // --------------------------------------------------------------
        public void updateUI(Boolean visible = true, Boolean enabled = true)
        {
            onConsole?.Invoke($"[{kOnOff}.updateUI] OnOffType/isNeeded:{this.onoffType}/{this.isNeeded} state={this.Value}");
            if (!isNeeded) return;
            // The selected button is disabled and the other one enabled. With Value true, the On
            // button gets the selected style and is disabled, while the Off button gets the normal
            // style and is enabled.
            ButtonOn.updateUI(on, Value ? kSelectedButton : kNormalButton, visible, !Value);
            ButtonOff.updateUI(off, Value ? kNormalButton : kSelectedButton, visible, Value);
        }
        // --------------------------------------------------------------------------------------------------
        // Action/Control
        // --------------------------------------------------------------------------------------------------
        void isOn()
        {
            SetState(true);
        }
        // --------------------------------------------------------------------------------------------------
        void isOff()
        {
            SetState(false);
        }
        // --------------------------------------------------------------------------------------------------
        void isOnOff(string action, System.Collections.Generic.IDictionary<string, DriverEntityValue> pms)
        {
            // Toggles, so repeated driver actions alternate between on and off.
            SetState(!Value);
        }
    }
}
