using System;
using System.Linq;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.Support;
using SOLNOTEC.Extension;
using SOLNOTEC.BaseClass;
using static SOLNOTEC.BaseClass.SOLNOTECBaseRPC;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// <c>CPLLCSDKExtensionUIPinCode</c> Class to be used with an interface extension to show the UI for changing the pin code
    /// </summary>
    public class CPLLCSDKExtensionUIPinCode : CPLLCSDKExtensionUIBase
    {
        const string UIX = "CPLLCSDKXUIPinCode";
         
        protected SOLNOTECTimer _pinTimer { get; set; }

        private string atActual { get; set; }
        private string atInitial { get; set; }
        private string atSeconds { get; set; }

        private CPLLCSDKExtensionUIKeypad _keypad { get; set; }

        private CPLLCSDKExtensionUIButton _change { get; set; }
        private CPLLCSDKExtensionUIButton _check { get; set; }
        private CPLLCSDKExtensionUIButton _cancel { get; set; }
        private CPLLCSDKExtensionUIButton _save { get; set; }

        private string _pinCurrent { get; set; }
        private string _pinInitial { get; set; }
        private string _pinEntered { get; set; } 

        private long _pinSeconds { get; set; }

        public string prPCVisible { get; set; }
        public string prPCCVisible { get; set; }
        public string prPCUVisible { get; set; }

        public Action onPinUnLocked;
        public Action onPinLocked;

        /// <summary>
        /// <c>hasPinCode</c> Flag to determine if the device has a pin code to control follow feedback
        /// </summary>
        public bool hasPinCode { get; set; }

        private const string cPin = @"Enter initial numeric PIN code.  Leave blank to disable PIN." + "\r\r" + 
                                    @"If a pin has been set, the Tile Clickable and Only Display Tile settings will be ignored.";
        private const string cPinSeconds = @"Number of seconds before the Pin code expires and needs to be reentered";

        /// <summary>
        /// <c>totalIDs</c> overrided for multiple pin instances
        /// </summary>
        public int totalIDs { get; set; } = 5;

        /// <summary>
        /// <c>CPLLCSDKExtensionUIPinCode</c> Constructor
        /// </summary>
        /// <param name="owner">Reference to the extension's owner.  Typically the device</param>
        /// <param name="device">Crestron backplane to request services from.</param>
        /// <param name="id">Optional id.  Must be unique from all other extensions created.  Needed for multiple like extensions</param>
        public CPLLCSDKExtensionUIPinCode(ICPLLCOwner owner, SOLNOTECBaseDevice device, int id)
            : base()
        {
            this._owner = owner;
            this._device = device;

            // _type is only used to tag console messages in this class.
            this._type = this._device.coverType;
            this._id = id;


            // Property names embed the id zero-padded to three digits, so id 7 gives "pin007V",
            // "pin007CV" and "pin007UV"; these must match the names used in createUI and
            // establishProperties.
            prPCVisible = string.Format("pin{0:000}V", _id);
            prPCCVisible = string.Format("pin{0:000}CV", _id);
            prPCUVisible = string.Format("pin{0:000}UV", _id);

            // Attribute keys put the padded id first, so id 7 gives "007pnInitial", "007pnSeconds"
            // and "007pnActual".
            atInitial = string.Format("{0:000}pnInitial", _id);
            atSeconds = string.Format("{0:000}pnSeconds", _id);
            atActual = string.Format("{0:000}pnActual", _id);

            _keypad = new CPLLCSDKExtensionUIKeypad(_owner, _device, _id) { Name = "pin" };

            // The four buttons take ids one to four above the keypad's id; for id 7 they get 8, 9,
            // 10 and 11, which is why multiple pin instances need ids spaced apart, with totalIDs
            // defaulting to 5.
            _change = new CPLLCSDKExtensionUIButton(_owner, _device, new CPLLCSDKUIXButton(), ++_id) { Name = "pinChange" };
            _check  = new CPLLCSDKExtensionUIButton(_owner, _device, new CPLLCSDKUIXButton(), ++_id) { Name = "pinCheck" }; 
            _cancel = new CPLLCSDKExtensionUIButton(_owner, _device, new CPLLCSDKUIXButton(), ++_id) { Name = "pinCancel" };
            _save   = new CPLLCSDKExtensionUIButton(_owner, _device, new CPLLCSDKUIXButton(), ++_id) { Name = "pinSave" };

            this._isInitialized = false;
        } // CPLLCSDKExtensionUIPinCode

        /// <summary>
        /// <c>Dispose</c> Clean up memory for unmanaged elements
        /// </summary>
        public override void Dispose()
        {
            onConsole?.Invoke("CPLLCSDKXUIPinCode[" + _type + "] Dispose");
           
            _pinTimer?.Dispose();

        } //Dispose

        /// <summary>
        /// <c>Link</c> SIMPL+ call to link the UI to a Crestron SymbolActions
        /// </summary>
        public override void Link(Boolean isTesting = false)
        {
            onConsole?.Invoke(string.Format("{0}[{1}] Link {2}", UIX, _type, isTesting));

            if (isTesting) _keypad.onConsole += onConsole;
            _keypad.onException += onException;
            // Every keypad change is stored as the entered pin and copied to the owner's "pinCode"
            // property, so that property must exist before Link runs.
            _keypad.onValueChanged += (s) =>
            {
                _pinEntered = s;
                onConsole?.Invoke("CPLLCSDKXUIPinCode[" + _type + "] change");
                ((SOLNOTECProperty<string>)_owner.Properties["pinCode"]).Value = _pinEntered;
            };

            if (isTesting) _change.onConsole += onConsole;
            _change.onException += onException;
            _change.onButtonPressed += () =>
            {
                onConsole?.Invoke("CPLLCSDKXUIPinCode[" + _type + "] change");

                // Changing the pin requires the current pin first; only a match swaps the
                // change/check buttons for the cancel/save buttons, and a mismatch leaves the
                // panel as it is.
                if (string.Equals(_pinEntered, _pinCurrent, StringComparison.CurrentCultureIgnoreCase))
                    using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
                    {
                        ((SOLNOTECProperty<bool>)_owner.Properties[prPCCVisible]).Value = false;
                        ((SOLNOTECProperty<bool>)_owner.Properties[prPCUVisible]).Value = true;
                    }
            };

            if (isTesting) _check.onConsole += onConsole;
            _check.onException += onException;
            _check.onButtonPressed += () =>
            {
                onConsole?.Invoke("CPLLCSDKXUIPinCode[" + _type + "] check");

                // A matching pin unlocks the controls and starts the lock timer through
                // hidePinCode.
                if (string.Equals(_pinEntered, _pinCurrent, StringComparison.CurrentCultureIgnoreCase)) hidePinCode();
            };

            if (isTesting) _cancel.onConsole += onConsole;
            _cancel.onException += onException;
            _cancel.onButtonPressed += () =>
            {
                onConsole?.Invoke("CPLLCSDKXUIPinCode[" + _type + "] cancel");

                // Cancel only swaps the button groups back; the entered digits stay until the
                // panel is next shown or hidden.
                using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
                {
                    ((SOLNOTECProperty<bool>)_owner.Properties[prPCCVisible]).Value = true;
                    ((SOLNOTECProperty<bool>)_owner.Properties[prPCUVisible]).Value = false;
                }
            };

            if (isTesting) _save.onConsole += onConsole;
            _save.onException += onException;
            _save.onButtonPressed += () =>
            {
                onConsole?.Invoke("CPLLCSDKXUIPinCode[" + _type + "] save");

                // Save takes whatever is entered as the new pin without comparing it to anything,
                // persists it under the actual-pin key so it outlives a restart, then unlocks.
                _pinCurrent = _pinEntered;
                // Because the saved pin is read back before the initial pin, a saved value takes
                // priority over the configured starting pin.
                CPLLCIO.SaveValue(_owner.Base.ConfigurationController, atActual, _pinCurrent);
                hidePinCode();
            };
        } //Link

        /// <summary>
        /// <c>showPinCode</c> Set some properties to display the pin code properly
        /// </summary>
        public void showPinCode()
        {
            // Locks the device: clears any entered digits, shows the keypad with the change/check
            // buttons, and hides the device controls.
            onConsole?.Invoke($"{UIX}[{_pinTimer}] showPinCode");

            _pinEntered = "";
            _keypad.Value = _pinEntered;

            using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                ((SOLNOTECProperty<string>)_owner.Properties["pinCode"]).Value = _pinEntered;
                ((SOLNOTECProperty<bool>)_owner.Properties[prPCVisible]).Value = true;

                ((SOLNOTECProperty<bool>)_owner.Properties[prPCCVisible]).Value = true;
                ((SOLNOTECProperty<bool>)_owner.Properties[prPCUVisible]).Value = false;

                ((SOLNOTECProperty<bool>)_owner.Properties["controls"]).Value = false;

                // The locked callback runs inside the batch, before the batched property changes
                // are sent; the event is triggered only after the batch closes.
                onPinLocked?.Invoke();
            }

            // Events exist only when establishEvents has run, so this is skipped otherwise.
            if (_hasEvents) _owner.Events["pinLocked"].Trigger();
        } //showPinCode

        /// <summary>
        /// <c>hidePinCode</c> Set some properties to hide the pin code controls
        /// </summary>
        public void hidePinCode()
        {
            // Unlocks the device: clears the entry, hides the whole pin panel and shows the device
            // controls.
            onConsole?.Invoke($"{UIX}[{_pinTimer}] hidePinCode");
            
            _pinEntered = "";
            _keypad.Value = _pinEntered;
            using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                ((SOLNOTECProperty<string>)_owner.Properties["pinCode"]).Value = _pinEntered;

                ((SOLNOTECProperty<bool>)_owner.Properties[prPCVisible]).Value = false;

                ((SOLNOTECProperty<bool>)_owner.Properties[prPCCVisible]).Value = false;
                ((SOLNOTECProperty<bool>)_owner.Properties[prPCUVisible]).Value = false;

                ((SOLNOTECProperty<bool>)_owner.Properties["controls"]).Value = true;
                
                onPinUnLocked?.Invoke();
            }

            if (_hasEvents) _owner.Events["pinUnlocked"].Trigger();

            // Every unlock restarts the lock timer; timerStart does nothing when no pin is
            // configured.
            timerStart();
        } //hidePinCode

        /// <summary>
        /// <c>establishAttributes</c> prepare the serialization of the attributes
        /// </summary>
        public override void establishAttributes()
        {
            onConsole?.Invoke($"{UIX}[{this._type}] establishAttributes  {_device.hasUi}:{_device.promptPin}");

            // The actual-pin value is always registered, even when no pin prompt is shown, so a
            // saved pin can still be read back.
            _owner.nd.addData<string>(this.atActual, "");

            // Without a UI or a pin prompt, no starting pin is asked for, which leaves hasPinCode
            // false and the panel unlocked.
            if (!_device.hasUi || !_device.promptPin) return;

            // The starting pin may be required depending on the device's forcePin setting.
            _owner.nd.addString(this.atInitial, "Starting Pin Code", cPin, "", _device.forcePin, false);
            _owner.nd.addNumber(this.atSeconds, "Seconds Pin Active", cPinSeconds, 10, true, false);
        } //establishAttributes

        /// <summary>
        /// <c>retrieveAttributes</c> load the existing property values
        /// </summary>
        public override void retrieveAttributes()
        {
            onConsole?.Invoke($"{UIX}[{this._type}] retrieveAttributes  {_device.hasUi}:{_device.promptPin}");

            _pinCurrent = _owner.nd.getString(this.atActual);

            _pinInitial = _owner.nd.getString(this.atInitial);
            _pinSeconds = _owner.nd.getLong(this.atSeconds);

            // Only the configured starting pin decides whether locking is used; a pin saved later
            // does not turn locking on by itself.
            hasPinCode = !string.IsNullOrEmpty(_pinInitial);

            // An empty saved pin falls back to the starting pin.
            if (string.IsNullOrEmpty(_pinCurrent)) _pinCurrent = _pinInitial;
            onConsole?.Invoke($"{UIX}[{this._type}] retrieveAttributes {hasPinCode}");

        } //retrieveAttributes

        /// <summary>
        /// True only between timerStart and the timer elapsing, so timerExtend cannot start a timer
        /// while locked.
        /// </summary>
        private bool _running { get; set; }

        /// <summary>
        /// <c>timerStart</c> Start a timer that when it expires control is returned to the pin code
        /// </summary>
        public void timerStart()
        {
            onConsole?.Invoke($"{UIX}[{this._type}] timerStart {hasPinCode}");
       
            if (!hasPinCode) return;
            
            // The previous timer is disposed first so that only one expiry can lock the panel.
            _pinTimer?.Dispose();
            // _pinSeconds is a long narrowed to int for the timer.
            _pinTimer = new SOLNOTECTimer(timerStop, (int)_pinSeconds);

            _running = true;
        } // timerStart

        /// <summary>
        /// <c>timerExtend</c> Extend the time to the designed value
        /// </summary>
        public void timerExtend()
        {
            onConsole?.Invoke($"{UIX}[{this._type}] timerExtend {hasPinCode}:{_running}");
          
            // Extending only resets the countdown to the full configured time while unlocked; a
            // locked panel is left alone.
            if (!hasPinCode || !_running) return;
            
            _pinTimer?.Dispose();
            _pinTimer = new SOLNOTECTimer(timerStop, (int)_pinSeconds);
        } // timerExtend

        /// <summary>
        /// <c>timerStop</c> Called when the pin timer elapses to return control to the pin code
        /// </summary>
        public void timerStop()
        {
            onConsole?.Invoke($"CPLLCSDKXUIPinCode[" + _type + "] timerStop");
            _running = false;

             // Disposes the timer that has just fired before locking the panel again.
             _pinTimer?.Dispose();

            showPinCode();
        } //timerStop

        /// <summary>
        /// <c>establishProperties</c> establish the additional programmatic property values
        /// </summary>
        public override void establishProperties()
        {
            onConsole?.Invoke("CPLLCSDKXUIPinCode[" + _type + "] establishProperties");

            // The three visibility properties must be created before Link, showPinCode or
            // hidePinCode write to them.
            _owner.Properties[prPCVisible] = new SOLNOTECProperty<bool>(_owner, prPCVisible, null, null, null, null, false, true, false, null);
            _owner.Properties[prPCCVisible] = new SOLNOTECProperty<bool>(_owner, prPCCVisible, null, null, null, null, false, true, false, null);
            _owner.Properties[prPCUVisible] = new SOLNOTECProperty<bool>(_owner, prPCUVisible, null, null, null, null, false, true, false, null);

            _keypad.establishProperties();

            _change.establishProperties();
            _check.establishProperties();
            _cancel.establishProperties();
            _save.establishProperties();
        } //establishProperties

        /// <summary>
        /// <c>establishActions</c> method to create actions and associate them with an extension
        /// </summary>
        public override void establishActions()
        {
            onConsole?.Invoke("CPLLCSDKXUIPinCode[" + _type + "] establishActionsPinCode");

            _keypad.establishActions();

            _change.establishActions(false, false, false);
            _check.establishActions(false, false, false);
            _cancel.establishActions(false, false, false);
            _save.establishActions(false, false, false);
        } // establishActions

        /// <summary>
        /// <c>displaySection</c> Specific method used only by Pin Code to determine which sections are shown
        /// </summary>
        public virtual void displaySection(Boolean pin, Boolean check, Boolean save, Boolean controls)
        {
            onConsole?.Invoke($"CPLLCSDKExtensionUIPinCode[{_type}] displaySection P:{pin} C:{check} S:{save} CTRLS:{controls}");

            this._owner.Base.showPin = pin;
            this._owner.Base.showCheck = check;
            this._owner.Base.showSave = save;
            this._owner.Base.showControls = controls;
        } //displaySection

        /// <summary>
        /// <c>establishEvents</c> method to create the list of events available from an extension
        /// </summary>
        public void establishEvents(string name="Pin")
        {
            onConsole?.Invoke("CPLLCSDKXUIPinCode[" + _type + "] establishEvents");

            // Events are added only once per owner, so a second pin instance on the same owner
            // shares the first instance's events and leaves its own _hasEvents false.
            if (_owner.Events.Keys.Contains("pinLocked")) return;

            _owner.Events["pinLocked"] = new SOLNOTECEvent(_owner, "pinLocked", name + " Locked", true);
            _owner.Events["pinUnlocked"] = new SOLNOTECEvent(_owner, "pinUnlocked", name + " UnLocked", true);

            this._hasEvents = true;
        } //establishEvents

        /// <summary>
        /// <c>createUI</c> Method to create the UI for the pin code controls
        /// </summary>
        /// <returns>String containing the XML structure of the UI controls</returns>
        public string createUI()
        {
            onConsole?.Invoke("CPLLCSDKXUIPinCode[" + _type + "] createUi");

            // Both button groups share the keypad's control group, whose visibility hides all of
            // them together; each group has its own flag so only one pair is visible at a time.
            return (CPLLCSDKUIX.uiControlGroupBegin(prPCVisible, 12) +

                                _keypad.createUI("^Clear","^Back", 15) +

                                CPLLCSDKUIX.uiButtonGroupBegin(prPCCVisible, 15) +
                                    _change.createUI(18) +
                                    _check.createUI(18) +
                                CPLLCSDKUIX.uiButtonGroupEnd(15) +

                                CPLLCSDKUIX.uiButtonGroupBegin(prPCUVisible, 15) +
                                     _cancel.createUI(18) +
                                     _save.createUI(18) +
                                CPLLCSDKUIX.uiButtonGroupEnd(15) +
                                       
                            CPLLCSDKUIX.uiControlGroupEnd(12));
        } //createUI

        /// <summary>
        /// <c>initializesUI</c> One time initialization of the pin code controls in the UI, need properties established
        /// </summary>
        public override void initializeUI()
        {
            onConsole?.Invoke($"{UIX}[{this._type}] initializeUI {hasPinCode}");

            // Initial state follows the configured pin: locked when there is a starting pin,
            // otherwise unlocked with the controls shown.
            if (hasPinCode) showPinCode(); else hidePinCode();

            _keypad.initializeUI();

            _change.initializeUI("^ChangePin", "icSettings");
            _check.initializeUI("^CheckPin", "icCheckmark");
            _cancel.initializeUI("^Cancel", "icCheckboxOff");
            _save.initializeUI("^Save", "icCheckboxOn");

            this._isInitialized = true;
        } //initializeUI

        /// <summary>
        /// <c>updateUI</c> Update the keypad and buttons of the pin code controls
        /// </summary>
        /// <param name="visible">Parent visibility</param>
        /// <param name="enabled">Parent enabled or disabled</param>
        public override void updateUI(Boolean visible = true, Boolean enabled = true)
        {
            onConsole?.Invoke($"{UIX}[{_pinTimer}] updateUI {visible}:{enabled}:{this._isInitialized}");

            // A first update initializes the panel, which also locks or unlocks it.
            if (!this._isInitialized) initializeUI();

            // Children always get visible and enabled; the parent flags are only logged.
            _keypad?.updateUI(true, true);

            _change?.updateUI(true, true);

            _check?.updateUI(true, true);
            _cancel?.updateUI(true, true);
            _save?.updateUI(true, true);

        } //updateUI




    } //CPLLCSDKExtensionUIPinCode
} //SOLNOTEC.SDK.Extension
