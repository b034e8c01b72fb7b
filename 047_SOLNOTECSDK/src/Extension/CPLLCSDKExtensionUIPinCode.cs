/*
 * Gates a driver's user interface behind a PIN. A keypad and four buttons are built as child
 * extensions with consecutive IDs. Their value and press events go to handlers that compare the
 * typed entry with the stored pin. Owner boolean properties named from this extension's ID switch
 * between the locked keypad panel, a check/save button group and an edit/cancel group. Setup
 * follows the base lifecycle: establishAttributes and retrieveAttributes load the pin, password
 * and timeout; the establish methods register owner state; Link wires the handlers; and
 * initializeUI chooses the locked or unlocked view. Unlocking starts a timer whose expiry locks
 * the view again.
 */
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using System;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIPinCode : CPLLCSDKExtensionUIBase
    {
        //E V E N T S

        public Action onPinUnLocked;
        public Action onPinLocked;

        //Attribute Keys

        private string akey_pin = string.Empty;
        /// <summary>
        /// With akey_pin, these hold attribute names set once in the constructor: akey_pin for the
        /// saved pin, akey_password for the system pin entered in settings, and akey_timeout for
        /// the relock timeout.
        /// </summary>
        private string akey_password = string.Empty;
        private string akey_timeout = string.Empty;

        //Devices

        private CPLLCSDKExtensionUIKeypad _uiXKeypad;
        /// <summary>
        /// Child controls created in the constructor and wired to the handlers in Link; with the
        /// keypad they make up the five IDs counted by totalIDs.
        /// </summary>
        private CPLLCSDKExtensionUIButton _uiXButtonCheck;
        private CPLLCSDKExtensionUIButton _uiXButtonSave;
        private CPLLCSDKExtensionUIButton _uiXButtonEdit;
        private CPLLCSDKExtensionUIButton _uiXButtonStop;

        //Local Variables

        private string _pin = string.Empty;
        /// <summary>
        /// With _pin above, these hold the value the entry is compared against, the configured
        /// system pin, the text typed so far and the timeout passed to the relock timer.
        /// </summary>
        private string _password = string.Empty;
        private string _viewed = string.Empty;
        private long _timeout;

        //properties

        public string prPCVisible { get; set; }
        /// <summary>
        /// Owner property names built from the constructor's id; for example, id 20 gives
        /// UISwitchVisible20, UICheckVisible20 and UIEditVisible20, which gate the whole pin panel,
        /// the check/save group and the edit/cancel group.
        /// </summary>
        public string prPCCVisible { get; set; }
        public string prPCUVisible { get; set; }

        /// <summary>
        /// True only when retrieveAttributes found a non-empty system password; it decides whether
        /// initializeUI locks and whether timerStart and timerExtend do anything.
        /// </summary>
        public bool hasPinCode { get; set; }

        /// <summary>
        /// True from timerStart until timerStop, so timerExtend restarts only a running countdown.
        /// </summary>
        private bool _pinTimerState = false;
        /// <summary>
        /// Set by a matching CHECK press and cleared by showPinCode, hidePinCode and handle_edit;
        /// handle_stop saves a new pin only while it is true.
        /// </summary>
        private bool _pinChecked = false;
        /// <summary>
        /// The keypad and four buttons take IDs id through id+4, hence 5.
        /// </summary>
        public int totalIDs { get; set; } = 5;

        //C O N S T R U C T O R S 

        public CPLLCSDKExtensionUIPinCode(ICPLLCOwner owner, SOLNOTECBaseDevice device, int id)
            {
            //constructor

            Owner(owner);
            Device(device);
            CoverType(device.coverType);
            ID(id);

            // These names are built before ID is advanced below, so they carry the id passed in,
            // not the last button's.
            prPCVisible = String.Format("UISwitchVisible{0:0}", ID());
            prPCCVisible = String.Format("UICheckVisible{0:0}", ID());
            prPCUVisible = String.Format("UIEditVisible{0:0}", ID());

            // The system pin is stored under Keypad{id}, the timeout under CheckButton{id} and the
            // saved pin under SaveButton{id}.
            passwordKey(String.Format("Keypad{0:0}", ID()));
            timeoutKey(String.Format("CheckButton{0:0}", ID()));
            key(String.Format("SaveButton{0:0}", ID()));

            // Each child takes the current ID, and the ID is then incremented; with id 20 the
            // keypad is 20, check 21, save 22, edit 23 and stop 24, and ID() ends at 24.
            uiXKeypad = new CPLLCSDKExtensionUIKeypad(Owner(), Device(), ID())
                {Name = "Pin_Code-Keypad"};
            ID(ID() + 1);
            uiXButtonCheck = new CPLLCSDKExtensionUIButton(Owner(), Device(), new CPLLCSDKUIXButton(), ID())
                {Name = "Pin_Code-Check_"};
            ID(ID() + 1);
            uiXButtonSave = new CPLLCSDKExtensionUIButton(Owner(), Device(), new CPLLCSDKUIXButton(), ID())
                {Name = "Pin_Code_Save_"};
            ID(ID() + 1);
            uiXButtonEdit = new CPLLCSDKExtensionUIButton(Owner(), Device(), new CPLLCSDKUIXButton(), ID())
                {Name = "Pin_Code_Edit_"};
            ID(ID() + 1);
            uiXButtonStop = new CPLLCSDKExtensionUIButton(Owner(), Device(), new CPLLCSDKUIXButton(), ID())
                {Name = "Pin_Code_Stop_"};

            // Left false so the first updateUI call runs initializeUI.
            Initialized(false);
        }


        /// <summary>
        /// Relock timer; it is disposed and replaced on each start or extend, and disposed on
        /// timerStop and Dispose.
        /// </summary>
        protected SOLNOTECTimer _pinTimer { get; set; }

        private String key()
        {
            return akey_pin;
        }

        private void key(String key)
        {
            akey_pin = key;
        }

        private String passwordKey()
        {
            return akey_password;
        }

        private void passwordKey(String key)
        {
            akey_password = key;
        }

        private String timeoutKey()
        {
            return akey_timeout;
        }

        private void timeoutKey(String key)
        {
            akey_timeout = key;
        }


        private CPLLCSDKExtensionUIKeypad uiXKeypad
        {
            get => _uiXKeypad;
            set => _uiXKeypad = value;
        }

        private CPLLCSDKExtensionUIButton uiXButtonCheck
        {
            get => _uiXButtonCheck;
            set => _uiXButtonCheck = value;
        }

        private CPLLCSDKExtensionUIButton uiXButtonSave
        {
            get => _uiXButtonSave;
            set => _uiXButtonSave = value;
        }


        private CPLLCSDKExtensionUIButton uiXButtonEdit
        {
            get => _uiXButtonEdit;
            set => _uiXButtonEdit = value;
        }

        private CPLLCSDKExtensionUIButton uiXButtonStop
        {
            get => _uiXButtonStop;
            set => _uiXButtonStop = value;
        }

        private string pin
        {
            get => _pin;
            set => _pin = value;
        }

        private string password
        {
            get => _password;
            set => _password = value;
        }

        private string viewed
        {
            get => _viewed;
            set => _viewed = value;
        }

        private long timeout
        {
            get => _timeout;
            set => _timeout = value;
        }

        //M E T H O D S


        public override void Dispose()
        {
            //dispose

            onConsole?.Invoke("Dispose() - " + Title() + " destructor");

            _pinTimer?.Dispose();
        }

        /// <summary>
        /// Each child's exception callback and button or value handler is always attached, while
        /// console output is forwarded only when testing; since these are += subscriptions, a
        /// second call would attach every handler twice.
        /// </summary>
        public override void Link(bool isTesting = false)
        {
            //link

            onConsole?.Invoke("Link() - " + Title() + " [Testing = " + isTesting + "]");

            
            if (isTesting)
            {
                uiXKeypad.onConsole += onConsole;
            }
            
            uiXKeypad.onException += onException;
            uiXKeypad.onValueChanged += handle_value;
            
            
            if (isTesting)
            {
                uiXButtonCheck.onConsole += onConsole;
            }
            
            uiXButtonCheck.onException += onException;
            uiXButtonCheck.onButtonPressed += handle_check;
            
            
            if (isTesting)
            {
                uiXButtonSave.onConsole += onConsole;
            }
            
            uiXButtonSave.onException += onException;
            uiXButtonSave.onButtonPressed += handle_save;

            
            if (isTesting)
            {
                uiXButtonEdit.onConsole += onConsole;
            }
            
            uiXButtonEdit.onException += onException;
            uiXButtonEdit.onButtonPressed += handle_edit;

            
            if (isTesting)
            {
                uiXButtonStop.onConsole += onConsole;
            }
            
            uiXButtonStop.onException += onException;
            uiXButtonStop.onButtonPressed += handle_stop;
        }

        /// <summary>
        /// Locks the UI: clears the typed entry and the checked flag, then in one batch shows the
        /// panel with the check/save group and hides edit/cancel and showSwitchVisible. Also runs
        /// when the relock timer expires via timerStop.
        /// </summary>
        public void showPinCode()
        {
            //display pincode

            onConsole?.Invoke("displayPinCode() - [PC = " + _pinTimer + "]");

            _pinChecked = false;
            viewed = string.Empty;
            uiXKeypad.Value = viewed;

            // textPincodeEntry is cleared inside the same batch as the visibility changes, so the
            // entry display and panel state change together.
            using (Owner().Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                ((SOLNOTECProperty<string>) Owner().Properties["textPincodeEntry"]).Value = viewed;
                ((SOLNOTECProperty<bool>) Owner().Properties[prPCVisible]).Value = true;
                ((SOLNOTECProperty<bool>) Owner().Properties[prPCCVisible]).Value = true;
                ((SOLNOTECProperty<bool>) Owner().Properties[prPCUVisible]).Value = false;
                ((SOLNOTECProperty<bool>) Owner().Properties["showSwitchVisible"]).Value = false;

                onPinLocked?.Invoke();
            }

            if (EventsEstablished())
            {
                // Triggered only after establishEvents has run, because EventsEstablished is set
                // there.
                Owner().Events["uiPinLocked"].Trigger();
            }
        }

        /// <summary>
        /// Unlocks the UI: applies the same entry reset as showPinCode, hides all three pin groups
        /// and shows showSwitchVisible, raises uiPinHidden when events exist, then starts the
        /// relock countdown.
        /// </summary>
        public void hidePinCode()
        {
            //hide pincode

            onConsole?.Invoke("hidePinCode() - [PC = " + _pinTimer + "]");

            _pinChecked = false;
            viewed = string.Empty;
            uiXKeypad.Value = viewed;

            using (Owner().Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                ((SOLNOTECProperty<string>) Owner().Properties["textPincodeEntry"]).Value = viewed;
                ((SOLNOTECProperty<bool>) Owner().Properties[prPCVisible]).Value = false;
                ((SOLNOTECProperty<bool>) Owner().Properties[prPCCVisible]).Value = false;
                ((SOLNOTECProperty<bool>) Owner().Properties[prPCUVisible]).Value = false;
                ((SOLNOTECProperty<bool>) Owner().Properties["showSwitchVisible"]).Value = true;

                onPinUnLocked?.Invoke();
            }

            if (EventsEstablished())
            {
                Owner().Events["uiPinHidden"].Trigger();
            }

            // timerStart returns at once when hasPinCode is false, so without a system password
            // the view stays unlocked with no countdown.
            timerStart();
        }

        public override void establishAttributes()
        {
            //establish attributes

            onConsole?.Invoke("establishAttributes() - " + Title() + " [UI = " + Device().hasUi + "] [PP = " + Device().promptPin + "]");

            // The saved-pin entry is always registered, even when the settings below are skipped,
            // so retrieveAttributes can always read it.
            Owner().nd.addData(key(), string.Empty);

            //for extenders only

            if (!Device().hasUi || !Device().promptPin)
            {
                // Devices without a UI, or without promptPin, get no system pin or timeout
                // settings.
                return;
            }

            // forcePin is passed through to the system pin field, and the timeout field defaults
            // to 10.
            Owner().nd.addString(passwordKey(), "Enter System Pin:", "SystemPin", string.Empty, Device().forcePin, false);
            Owner().nd.addNumber(timeoutKey(), "Pin Reset Timeout (sec):", "Time | ID=10", 10, true, false);
        }

        public override void retrieveAttributes()
        {
            //retrieve atributes

            onConsole?.Invoke("retrieveAttributes() - " + Title() + " [UI = " + Device().hasUi + "] [PP = " + Device().promptPin + "]");

            pin = Owner().nd.getString(key());
            password = Owner().nd.getString(passwordKey());
            timeout = Owner().nd.getLong(timeoutKey());

            // hasPinCode follows the configured password, not the saved pin.
            hasPinCode = !string.IsNullOrEmpty(this.password);

            // With nothing saved yet, the password becomes the pin; for example, password 1234
            // with an empty SaveButton key makes 1234 the entry that unlocks. After handle_stop
            // saves a new pin, that saved value wins.
            if (string.IsNullOrEmpty(pin))
            {
                pin = this.password;
            }

            onConsole?.Invoke("retrieveAttributes() - " + Title() + " [Has Pin = " + hasPinCode + "]");
        }

        /// <summary>
        /// Disposes any previous timer, starts one that calls timerStop after the timeout, and
        /// marks the countdown as running.
        /// </summary>
        public void timerStart()
        {
            //timer start

            onConsole?.Invoke("startPinCode() - " + Title() + " [Has PC = " + hasPinCode + "]");

            if (!hasPinCode)
            {
                return;
            }

            _pinTimer?.Dispose();
            _pinTimer = new SOLNOTECTimer(timerStop, (int) timeout, false, false);

            _pinTimerState = true;
        }

        /// <summary>
        /// Restarts the countdown at the full timeout, but only while one is running; it never
        /// starts a countdown from the locked state.
        /// </summary>
        public void timerExtend()
        {
            //timer extend

            onConsole?.Invoke("extendPinCode() - " + Title() + " [Has PC = " + hasPinCode + "] [Extend Only = " + _pinTimerState + "]");

            if (!hasPinCode || !_pinTimerState)
            {
                return;
            }

            _pinTimer?.Dispose();
            _pinTimer = new SOLNOTECTimer(timerStop, (int) timeout, false, false);
        }

        /// <summary>
        /// Timer callback: clears the running flag, releases the timer and relocks through
        /// showPinCode.
        /// </summary>
        public void timerStop()
        {
            //timer stop

            onConsole?.Invoke("stopPinCode() - " + Title() + " [Pin Timer Stop]");

            _pinTimerState = false;
            _pinTimer?.Dispose();
            showPinCode();
        }

        /// <summary>
        /// The three visibility properties must exist before showPinCode, hidePinCode or the
        /// handlers run, since those cast these entries to SOLNOTECProperty&lt;bool&gt;.
        /// </summary>
        public override void establishProperties()
        {
            //establish properties

            onConsole?.Invoke("establishProperties() - " + Title() + " [Establish Extender Properites]");

            Owner().Properties[prPCVisible] = new SOLNOTECProperty<bool>(Owner().Entity, prPCVisible, null);
            Owner().Properties[prPCCVisible] = new SOLNOTECProperty<bool>(Owner().Entity, prPCCVisible, null);
            Owner().Properties[prPCUVisible] = new SOLNOTECProperty<bool>(Owner().Entity, prPCUVisible, null);

            uiXKeypad.establishProperties();
            uiXButtonCheck.establishProperties();
            uiXButtonSave.establishProperties();
            uiXButtonEdit.establishProperties();
            uiXButtonStop.establishProperties();
        }

        /// <summary>
        /// The four buttons are set up with all three flags false, while the keypad uses its own
        /// defaults.
        /// </summary>
        public override void establishActions()
        {
            //establish actions

            onConsole?.Invoke("establishActions() - " + Title() + " [Establish Extender Actions]");

            uiXKeypad.establishActions();
            uiXButtonCheck.establishActions(false, false, false);
            uiXButtonSave.establishActions(false, false, false);
            uiXButtonEdit.establishActions(false, false, false);
            uiXButtonStop.establishActions(false, false, false);
        }

        /// <summary>
        /// Copies the four flags straight onto the owner base's showPin, showCheck, showSave and
        /// showControls.
        /// </summary>
        public virtual void displaySection(bool pin, bool check, bool save, bool controls)
        {
            onConsole?.Invoke(
                "displaySection() - " + Title() + " [Display = " + pin + " | " + check + " | " + save + " | " +
                controls + "]");

            Owner().Base.showPin = pin;
            Owner().Base.showCheck = check;
            Owner().Base.showSave = save;
            Owner().Base.showControls = controls;
        }

        /// <summary>
        /// Registers uiPinLocked and uiPinHidden once; a later call returns early because
        /// uiPinLocked exists, so the first name given stays in the descriptions.
        /// </summary>
        public void establishEvents(String name = "Pin")
        {
            //establish events

            onConsole?.Invoke("establishEvents() - " + Title() + " [Establish Extender Events]");

            if (Owner().Events.ContainsKey("uiPinLocked"))
            {
                return; //events already registered!
            }

            Owner().Events["uiPinLocked"] = new SOLNOTECEvent(Owner().Entity, "uiPinLocked", name + " has been locked", true);
            Owner().Events["uiPinHidden"] = new SOLNOTECEvent(Owner().Entity, "uiPinHidden", name + " has been hidden", true);

            EventsEstablished(true);
        }

        /// <summary>
        /// Builds markup as nested groups: the panel gated by prPCVisible at indent 12 holds the
        /// keypad at 15 and two button groups at 15, gated by prPCCVisible (check, save) and
        /// prPCUVisible (edit, stop); each button sits at 18, and every begin call is closed by an
        /// end call at the same indent.
        /// </summary>
        public string createUI()
        {
            onConsole?.Invoke("createUi() - " + Title() + " [Extender UI Management]");

            string ui = CPLLCSDKUIX.uiControlGroupBegin(prPCVisible, 12);
            {
                ui += uiXKeypad.createUI("Enter Pin", "III", 15);

                ui += CPLLCSDKUIX.uiButtonGroupBegin(prPCCVisible, 15);
                {
                    ui += uiXButtonCheck.createUI(18, false, false);
                    ui += uiXButtonSave.createUI(18, false, false);
                }
                ui += CPLLCSDKUIX.uiButtonGroupEnd(15);

                ui += CPLLCSDKUIX.uiButtonGroupBegin(prPCUVisible, 15);
                {
                    ui += uiXButtonEdit.createUI(18, false, false);
                    ui += uiXButtonStop.createUI(18, false, false);
                }
                ui += CPLLCSDKUIX.uiButtonGroupEnd(15);
            }
            ui += CPLLCSDKUIX.uiControlGroupEnd(12);

            return ui;
        }

        /// <summary>
        /// retrieveAttributes must run first, because hasPinCode picks locking or unlocking here;
        /// the unlocked path also starts the relock countdown.
        /// </summary>
        public override void initializeUI()
        {
            //initialize UI

            onConsole?.Invoke("initializeUi() - " + Title() + " [Extender UI Initialization] [PC = " + hasPinCode + "]");

            if (hasPinCode)
            {
                showPinCode();
            }
            else
            {
                hidePinCode();
            }

            uiXKeypad.initializeUI();
            uiXButtonCheck.initializeUI("CHECK", "CHECK");
            uiXButtonSave.initializeUI("SAVE", "SAVE");
            uiXButtonEdit.initializeUI("EDIT", "SAVE/CHECK");
            uiXButtonStop.initializeUI("CANCEL", "SAVE/CHECK");

            Initialized(true);
        }

        /// <summary>
        /// Runs initializeUI lazily the first time; visible and enabled are not passed on to the
        /// children.
        /// </summary>
        public override void updateUI(bool visible = true, bool enabled = true)
        {
            //update UI

            onConsole?.Invoke("updateUi() - [PC = " + _pinTimer + "] [Visible = " + visible + "] [Enabled = " + enabled + "] [Initialized = " + Initialized() + "]");
            if (!Initialized())
            {
                initializeUI();
            }

            uiXKeypad?.updateUI();
            uiXButtonCheck?.updateUI();
            uiXButtonSave?.updateUI();
            uiXButtonEdit?.updateUI();
            uiXButtonStop?.updateUI();
        }

        //Handlers

        private void handle_value(string value)
        {
            //input value

            viewed = value;

            // Each keypad change is copied into textPincodeEntry, so the shown entry and viewed
            // stay equal; this does not clear _pinChecked.
            onConsole?.Invoke("handle_value() - " + Title());

            ((SOLNOTECProperty<string>) Owner().Properties["textPincodeEntry"]).Value = viewed;
        }

        /// <summary>
        /// Compares the entry with pin, ignoring case under the current culture; a mismatch changes
        /// nothing. A match marks the pin checked and swaps the check/save group for edit/stop.
        /// </summary>
        private void handle_check()
        {
            //value check

            onConsole?.Invoke("handle_check() - " + Title());

            if (!string.Equals(viewed, pin, StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }

            _pinChecked = true;

            using (Owner().Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                ((SOLNOTECProperty<bool>) Owner().Properties[prPCCVisible]).Value = false;
                ((SOLNOTECProperty<bool>) Owner().Properties[prPCUVisible]).Value = true;
            }
        }

        /// <summary>
        /// A matching entry unlocks directly through hidePinCode without setting _pinChecked.
        /// </summary>
        private void handle_save()
        {
            //value save

            onConsole?.Invoke("handle_save() - " + Title());

            if (!string.Equals(viewed, pin, StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }

            hidePinCode();
        }

        /// <summary>
        /// Returns to the check/save group and clears the checked flag, so the stop button cannot
        /// save until CHECK matches again.
        /// </summary>
        private void handle_edit()
        {
            //value edit

            onConsole?.Invoke("handle_edit() - " + Title());

            _pinChecked = false;

            using (Owner().Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                ((SOLNOTECProperty<bool>) Owner().Properties[prPCCVisible]).Value = true;
                ((SOLNOTECProperty<bool>) Owner().Properties[prPCUVisible]).Value = false;
            }
        }

        /// <summary>
        /// Works only after a successful CHECK. The keypad stays visible, so the current entry
        /// becomes the new pin, is saved under the SaveButton key through the configuration
        /// controller, and the view unlocks. For example, with pin 1234, typing 1234, pressing
        /// CHECK, then typing 5678 and pressing stop stores 5678 for later comparisons.
        /// </summary>
        private void handle_stop()
        {
            //value stop

            onConsole?.Invoke("handle_stop() - " + Title());

            if (!_pinChecked)
            {
                return;
            }

            pin = viewed;

            CPLLCIO.SaveValue(Owner().Base.ConfigurationController, key(), this.pin);

            hidePinCode();
        }
    }
}
