/*
 * Runs a PIN lock panel made of a keypad and four buttons, whose visibility is driven by three
 * boolean properties, plus a timer that locks the panel again after a timeout. The constructor
 * builds property names from the pin type, Link subscribes the handlers to the child controls, and
 * the establish methods register the properties, actions and lock/unlock events that showPinCode
 * and hidePinCode later write to. initializeUI runs retrieveAttributes once, which loads the
 * stored and default pins and picks the locked or unlocked state. Keypad input collects in
 * neCurrentPinCode and is compared with poCurrentPinCode on validate or clear. A verified save
 * persists the new pin and unlocks, and hidePinCode arms the timer whose expiry calls showPinCode.
 */
using System;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// SOLNOTEC SDK Extension UI for a Action Action use as a class to present to the UI
    /// </summary>
    public class CPLLCSDKExtensionUIPinCode : CPLLCSDKExtensionUIBase
    {
        /// <summary>
        /// Raised by hidePinCode inside its batched update; onPinLocked is raised the same way by
        /// showPinCode.
        /// </summary>
        public Action onPinUnLocked;
        public Action onPinLocked;
        /// <summary>
        /// Used with its spaces intact in event descriptions and console text, and passed through
        /// uiRemoveSpaces to build property names.
        /// </summary>
        private string pinType { get; set; }

        #region others

        /// <summary>
        /// Gets and Sets the pin close timer
        /// </summary>
        protected SOLNOTECTimer _pinTimer { get; set; }


        /// <summary>
        /// Key for the stored pin, read through owner.nd and written through CPLLCIO.SaveValue;
        /// built from sPropName, the processed pin type and "Save".
        /// </summary>
        public string ioPinSave { get; set; }

        #endregion others

        #region Keypads

        /// <summary>
        /// Its value changes reach pinValueChanged through the handler attached in Link.
        /// </summary>
        private CPLLCSDKExtensionUIKeypad ioSecurityPinCode { get; set; }

        #endregion Keypads

        #region Buttons

        /// <summary>
        /// Wired to pinValidateAction and shown in the group bound to prPCCVisible.
        /// </summary>
        private CPLLCSDKExtensionUIButton acButtonPinValidate { get; set; }

        /// <summary>
        /// Wired to pinCheckAction, which unlocks on a matching entry without saving; it sits in
        /// the same group as the validate button.
        /// </summary>
        private CPLLCSDKExtensionUIButton ioButtonPinCheck { get; set; }

        /// <summary>
        /// Wired to pinUpdateAction and shown in the group bound to prPCUVisible.
        /// </summary>
        private CPLLCSDKExtensionUIButton ioButtonPinUpdate { get; set; }

        /// <summary>
        /// Wired to pinVisibilityAction, which saves the keypad entry as the new pin.
        /// </summary>
        private CPLLCSDKExtensionUIButton acButtonPinVisibility { get; set; }

        #endregion Buttons

        #region Properties

        /// <summary>
        /// Pin that entries are compared against: loaded from ioPinSave, set to coPinCode when that
        /// is empty, and replaced on a verified save.
        /// </summary>
        private string poCurrentPinCode { get; set; }

        /// <summary>
        /// Default pin from cp123DefaultPinCode; a non-empty value is the only thing that turns the
        /// lock on.
        /// </summary>
        private string coPinCode { get; set; }

        /// <summary>
        /// Latest keypad entry; every show or hide clears it.
        /// </summary>
        private string neCurrentPinCode { get; set; }

        /// <summary>
        /// Passed unchanged to the SOLNOTECTimer that timerStart creates.
        /// </summary>
        private long pinCloseTimeout { get; set; }

        /// <summary>
        /// True when a default pin exists; timerStart does nothing while it is false.
        /// </summary>
        private bool pinShow { get; set; }

        /// <summary>
        /// Set only by a matching validate, required by pinVisibilityAction, and cleared by show,
        /// hide, update and save.
        /// </summary>
        private bool pinVerified { get; set; }

        /// <summary>
        /// Drives the outer control group in createUi that holds the keypad and both button groups.
        /// </summary>
        public string prPCVisible { get; set; }

        /// <summary>
        /// Drives the group holding the validate and clear buttons.
        /// </summary>
        public string prPCCVisible { get; set; }

        /// <summary>
        /// Drives the group holding the update and visibility buttons.
        /// </summary>
        public string prPCUVisible { get; set; }

        #endregion Properties

        /// <param name="owner"> container driver place </param>
        /// <param name="pinType"> Pin Code type name </param>
        /// <param name="isNeeded"> Action Control Needed Flag </param>
        public CPLLCSDKExtensionUIPinCode(ICPLLCOwner owner, string pinType, bool isNeeded)
        {
            this.owner = owner;
            access = isNeeded;
            this.pinType = pinType;
            // Only the processed name goes into property keys, so two pin types that give the same
            // processed name would share keys.
            var pinCodeName = CPLLCSDKUIX.uiRemoveSpaces(this.pinType);

            #region others

            prPCVisible = sPropName + pinCodeName + "Visible";
            prPCCVisible = sPropName + pinCodeName + "CVisible";
            prPCUVisible = sPropName + pinCodeName + "UVisible";

            ioPinSave = sPropName + pinCodeName + "Save";

            #endregion others

            #region Keypads

            // The keypad takes the bare sPropName, while the buttons below add a suffix to it.
            ioSecurityPinCode = new CPLLCSDKExtensionUIKeypad(owner, sPropName, access);

            #endregion Keypads

            #region Buttons

            acButtonPinValidate = new CPLLCSDKExtensionUIButton(owner, sPropName + sCheck, isNeeded);
            ioButtonPinCheck = new CPLLCSDKExtensionUIButton(owner, sPropName + sClear, isNeeded);
            ioButtonPinUpdate = new CPLLCSDKExtensionUIButton(owner, sPropName + sChange, isNeeded);
            acButtonPinVisibility = new CPLLCSDKExtensionUIButton(owner, sPropName + sVisibility, isNeeded);

            #endregion Buttons
        }

        /// <summary>
        /// Action links the KeyPad and Buttons items
        /// </summary>
        public override void Link(bool isTesting = false)
        {
            #region Keypads

            // Console output is forwarded only while testing; exceptions and value changes are
            // always subscribed.
            if (isTesting)
            {
                ioSecurityPinCode.onConsole += onConsole;
            }
            ioSecurityPinCode.onException += onException;
            ioSecurityPinCode.onValueChanged += pinValueChanged;

            #endregion Keypads

            #region Buttons

            if (isTesting)
            {
                acButtonPinValidate.onConsole += onConsole;
            }
            acButtonPinValidate.onException += onException;
            acButtonPinValidate.onButtonPressed += pinValidateAction;

            if (isTesting)
            {
                ioButtonPinCheck.onConsole += onConsole;
            }
            ioButtonPinCheck.onException += onException;
            ioButtonPinCheck.onButtonPressed += pinCheckAction;

            if (isTesting)
            {
                ioButtonPinUpdate.onConsole += onConsole;
            }
            ioButtonPinUpdate.onException += onException;
            ioButtonPinUpdate.onButtonPressed += pinUpdateAction;

            if (isTesting)
            {
                acButtonPinVisibility.onConsole += onConsole;
            }
            acButtonPinVisibility.onException += onException;
            acButtonPinVisibility.onButtonPressed += pinVisibilityAction;

            #endregion Buttons
        }

        /// <summary>
        /// Shows the Pin Code UI
        /// </summary>
        public void showPinCode()
        {
            // Clearing the entry and the verification means a relock always starts from an empty
            // keypad.
            onConsole?.Invoke($"{message} showPinCode timer {this._pinTimer}");
            neCurrentPinCode = string.Empty;
            pinVerified = false;

            ioSecurityPinCode.Value = neCurrentPinCode;
            // The batch publishes the visibility changes together: the outer group and the
            // validate/clear group appear, and the update group is hidden.
            using (owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<string>)owner.Properties["cp123PinCode"]).Value = neCurrentPinCode;
                ((SOLNOTECProperty<bool>)owner.Properties[prPCVisible]).Value = true;
                ((SOLNOTECProperty<bool>)owner.Properties[prPCCVisible]).Value = true;
                ((SOLNOTECProperty<bool>)owner.Properties[prPCUVisible]).Value = false;
                onPinLocked?.Invoke();
            }

            // Triggered after the batch closes, and relies on establishEvents having created the
            // event.
            owner.Events["cp123PinLocked"].Trigger();
        }

        /// <summary>
        /// Hides the Pin Code UI
        /// </summary>
        public void hidePinCode()
        {
            onConsole?.Invoke($"{message} hidePinCode timer {this._pinTimer}");
            // Hiding also discards any partial entry, so a later relock never shows old digits.
            neCurrentPinCode = string.Empty;
            pinVerified = false;

            ioSecurityPinCode.Value = neCurrentPinCode;
            // All three groups are hidden together, which leaves the panel unlocked.
            using (owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<string>)owner.Properties["cp123PinCode"]).Value = neCurrentPinCode;
                ((SOLNOTECProperty<bool>)owner.Properties[prPCVisible]).Value = false;
                ((SOLNOTECProperty<bool>)owner.Properties[prPCCVisible]).Value = false;
                ((SOLNOTECProperty<bool>)owner.Properties[prPCUVisible]).Value = false;
                onPinUnLocked?.Invoke();
            }

            owner.Events["cp123PinUnlocked"].Trigger();

            // Arms the relock timer after the unlock event; timerStart ignores the call when no
            // default pin exists.
            timerStart();
        }

        /// <summary>
        /// Establishes the SQ Attributes from the value passed
        /// </summary>
        /// <param name="value"> string attribute value</param>
        public void establishAttributes(string value)
        {
            onConsole?.Invoke($"{message} establish Attributes -> pinType {this.pinType} access {access}");
            // Writes the given pin into owner.nd under ioPinSave, where retrieveAttributes reads
            // it back.
            owner.nd.addData<string>(ioPinSave, value);
        }

        /// <summary>
        /// retrieveAttributes associated with this class
        /// </summary>
        public override void retrieveAttributes()
        {
            onConsole?.Invoke($"{message} retrieve Attributes -> pinType {this.pinType} access {access}");

            poCurrentPinCode = owner.nd.getString(ioPinSave);
            coPinCode = owner.nd.getString("cp123DefaultPinCode");
            pinCloseTimeout = owner.nd.getLong("cp123PinCloseTimeout");
            // The lock state depends only on the default pin: an empty default gives hidePinCode
            // and no timer, while a default such as "1234" starts the panel locked.
            pinShow = !string.IsNullOrEmpty(coPinCode);

            // Show or hide runs before the fallback below, so the fallback only changes which pin
            // later entries must match.
            if(pinShow == true)
                showPinCode();
            else
                hidePinCode();
            // With nothing saved and a default of "1234", entries are checked against "1234" until
            // a new pin is saved.
            if (string.IsNullOrEmpty(poCurrentPinCode))
                poCurrentPinCode = coPinCode;

            onConsole?.Invoke($"{message} retrieve Attributes -> pinType {this.pinType} access {access} visible {pinShow}");
        }

        /// <summary>
        /// Interval reached flag
        /// </summary>
        private bool timerReached { get; set; }

        /// <summary>
        /// Starts the pin close timer when a pin code is in use
        /// </summary>
        public void timerStart()
        {
            // Console output is optional, so onConsole may be unset when the panel is hidden.
            onConsole?.Invoke($" -> SOLNOTECExtensionUIPinCode -> timerStart -> pinShow {this.pinShow}");
            // Without a default pin no timer is created, so an unlocked panel stays unlocked.
            if (this.pinShow == true)
            {
                // timerReached marks an armed timer; a second hide before expiry does not restart
                // it, so the first timeout still applies. timerStop resets the flag.
                if (this.timerReached == false) {
                    // Any earlier timer is disposed before its reference is replaced.
                    this._pinTimer?.Dispose();
                    this._pinTimer = new SOLNOTECTimer(this.pinCloseTimeout, false);
                    // Expiry routes to timerStop, which locks the panel again.
                    this._pinTimer.onTimedout += timerStop;
                    this.timerReached = true;
                }
            }
        }

        /// <summary>
        /// Stops the pin close timer and shows the Pin Code UI
        /// </summary>
        public void timerStop()
        {
            // Disposes the expired timer and locks the panel, then clears the flag so the next
            // hide can arm a new timer.
            this._pinTimer?.Dispose();
            this.showPinCode();
            this.timerReached = false;
        }

        #region Properties

        /// <summary>
        /// Establishes the Action Properties from the extension
        /// </summary>
        public override void establishProperties()
        {
            onConsole?.Invoke($"{message} establish Properties {pinType} -> accessAllowed {access}");
            // Without access, none of the visibility properties or child-control properties are
            // registered.
            if (access == false)
                return;

            // All three visibility flags are registered as bool properties; showPinCode,
            // hidePinCode and the button handlers write to them.
            owner.Properties[prPCVisible] = new SOLNOTECProperty<bool>(owner.Entity, prPCVisible, null, null, null, null, false, true);
            owner.Properties[prPCCVisible] = new SOLNOTECProperty<bool>(owner.Entity, prPCCVisible, null, null, null, null, false, true);
            owner.Properties[prPCUVisible] = new SOLNOTECProperty<bool>(owner.Entity, prPCUVisible, null, null, null, null, false, true);

            #region Keypads

            ioSecurityPinCode.establishProperties();

            #endregion Keypads

            #region Buttons

            acButtonPinValidate.establishProperties();
            ioButtonPinCheck.establishProperties();
            ioButtonPinUpdate.establishProperties();
            acButtonPinVisibility.establishProperties();

            #endregion Buttons
        }

        #endregion Properties

        #region Actions

        /// <summary>
        /// Establishes the Action Actions from the extension
        /// </summary>
        public override void establishActions()
        {
            onConsole?.Invoke($"{message} establish Actions {pinType} -> accessAllowed {access}");
            if (access == false)
                return;

            #region Keypads

            ioSecurityPinCode.establishActions();

            #endregion Keypads

            #region Buttons

            acButtonPinValidate.establishActions(false);
            ioButtonPinCheck.establishActions(false);
            ioButtonPinUpdate.establishActions(false);
            acButtonPinVisibility.establishActions(false);

            #endregion Buttons
        }

        /// <summary>
        /// Establishes the Block Display
        /// </summary>
        public virtual void displaySection(bool pin, bool check, bool save, bool controls)
        {
            onConsole?.Invoke($"{pinType} establish Display pin {pin} check {check} save {save} controls {controls}");

            // Writes the four section flags straight onto owner.Base, without the property batch
            // used elsewhere.
            owner.Base.showPin = pin;
            owner.Base.showCheck = check;
            owner.Base.showSave = save;
            owner.Base.showControls = controls;
        }

        #endregion Actions

        #region Events

        /// <summary>
        /// Establishes the Action Events from the extension
        /// </summary>
        public override void establishEvents()
        {
            onConsole?.Invoke(sConsoleLine + pinType + " button press established events");
            if (access == false)
                return;

            // Both events are created together and only when the lock event is absent, so repeated
            // calls keep the existing pair.
            if (!owner.Events.ContainsKey("cp123PinLocked"))
            {
                owner.Events["cp123PinLocked"] = new SOLNOTECEvent(owner.Entity, "cp123PinLocked", pinType + " locked", true);
                owner.Events["cp123PinUnlocked"] = new SOLNOTECEvent(owner.Entity, "cp123PinUnlocked", pinType + " unlocked", true);
            }
        }

        #endregion Events

        #region UI

        /// <summary>
        /// createUi associated with this class
        /// </summary>
        /// <param name="buttonNumber"> first button number </param>
        /// <returns> xml text value </returns>
        public string createUi(int buttonNumber)
        {
            onConsole?.Invoke(sConsoleLine + pinType + " button create ui");
            // Builds a nested layout: an outer group on prPCVisible with the keypad, then a
            // prPCCVisible group (validate, clear) and a prPCUVisible group (update, visibility).
            // Opening and closing calls use matching sizes.
            var html = CPLLCSDKUIX.uiControlGroupBegin(prPCVisible, 12);
            html = html + ioSecurityPinCode.createUI("Pin Code", "Enter Pin Code ....", 10, 15);
            html = html + CPLLCSDKUIX.uiButtonGroupBegin(prPCCVisible, 15);
            // Post-increment numbers the buttons in order: a starting value of 5 gives 5, 6, 7 and
            // 8.
            html = html + acButtonPinValidate.createUI(buttonNumber++, 18);
            html = html + ioButtonPinCheck.createUI(buttonNumber++, 18);
            html = html + CPLLCSDKUIX.uiButtonGroupEnd(15);
            html = html + CPLLCSDKUIX.uiButtonGroupBegin(prPCUVisible, 15);
            html = html + ioButtonPinUpdate.createUI(buttonNumber++, 18);
            html = html + acButtonPinVisibility.createUI(buttonNumber++, 18);
            html = html + CPLLCSDKUIX.uiButtonGroupEnd(15);
            html = html + CPLLCSDKUIX.uiControlGroupEnd(12);
            return html;
        }

        /// <summary>
        /// Initializes the Value of the UI interface
        /// </summary>
        public override void initializeUI()
        {
            onConsole?.Invoke($"{message} Initialize UI {pinType} {ui}");

            // The ui flag makes the one-time setup run once; retrieveAttributes runs first, so the
            // lock state is set before the button labels.
            if (ui == false)
            {
                retrieveAttributes();
                ioSecurityPinCode.initializeUI();
                acButtonPinValidate.initializeUI("account_circle 18px", "Verified");
                ioButtonPinCheck.initializeUI("error 18px", "Clear");
                ioButtonPinUpdate.initializeUI("check_circle 18px", "Change");
                acButtonPinVisibility.initializeUI("remove_red_eye 18px", "Visible");
                ui = true;
            }
        }

        /// <summary>
        /// updateUI associated with this class
        /// </summary>
        /// <param name="visible"> true if visible on console</param>
        /// <param name="enabled"> true if enabled on console </param>
        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke($"{message} updateUI keypad {_pinTimer} visible {visible} enabled {enabled}");
            if (access == false)
                return;

            // updateUI initializes lazily, so it can be called before initializeUI.
            if (ui == false)
            {
                initializeUI();
            }
            ioSecurityPinCode?.updateUI();
            acButtonPinValidate?.updateUI();
            ioButtonPinCheck?.updateUI();
            ioButtonPinUpdate?.updateUI();
            acButtonPinVisibility?.updateUI();
        }

        #endregion UI

        /// <summary>
        /// action executed when the enter pin is pressed
        /// </summary>
        /// <param name="pinCode"> Target Pin </param>
        private void pinValueChanged(string pinCode)
        {
            // The entry is stored for later comparison and mirrored to the cp123PinCode property
            // on each change.
            neCurrentPinCode = pinCode;
            onConsole?.Invoke(sConsoleLine + pinType + " button change");

            ((SOLNOTECProperty<string>)owner.Properties["cp123PinCode"]).Value = neCurrentPinCode;
        }

        /// <summary>
        /// action executed when the pin validate button is pressed
        /// </summary>
        private void pinValidateAction()
        {
            onConsole?.Invoke(
                $"{sConsoleLine}{pinType} button change verified");
            // Requires an exact ordinal match with the stored pin; a mismatch returns and leaves
            // the panel as it is.
            if (!string.Equals(neCurrentPinCode, poCurrentPinCode, StringComparison.Ordinal)) return;
            // A match marks the pin verified and swaps the validate/clear group for the
            // update/visibility group.
            pinVerified = true;
            using (owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<bool>)owner.Properties[prPCCVisible]).Value = false;
                ((SOLNOTECProperty<bool>)owner.Properties[prPCUVisible]).Value = true;
            }
        }

        /// <summary>
        /// action executed when the pin clear button is pressed
        /// </summary>
        private void pinCheckAction()
        {
            onConsole?.Invoke(
                $"{sConsoleLine}{pinType} button change clear");
            // Uses the same exact match as validate, but unlocks directly without setting
            // pinVerified or saving.
            if (!string.Equals(neCurrentPinCode, poCurrentPinCode, StringComparison.Ordinal)) return;
            hidePinCode();
        }

        /// <summary>
        /// action executed when the pin update button is pressed
        /// </summary>
        private void pinUpdateAction()
        {
            onConsole?.Invoke(
                $"{sConsoleLine}{pinType} button change update");
            // Drops verification and swaps the groups back, so a save needs a fresh validate.
            pinVerified = false;
            using (owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<bool>)owner.Properties[prPCCVisible]).Value = true;
                ((SOLNOTECProperty<bool>)owner.Properties[prPCUVisible]).Value = false;
            }
        }

        /// <summary>
        /// action executed when the pin save button is pressed
        /// </summary>
        private void pinVisibilityAction()
        {
            onConsole?.Invoke(
                $"{sConsoleLine}{pinType} button change saved");
            // The save needs a prior validate. The new pin is whatever the keypad holds now:
            // validating with "1234", typing "5678" and pressing saves "5678".
            if (!pinVerified) return;
            pinVerified = false;
            poCurrentPinCode = neCurrentPinCode;
            // Persists the new pin to configuration under ioPinSave, then unlocks through
            // hidePinCode, which also arms the relock timer.
            CPLLCIO.SaveValue(owner.Base.ConfigurationController, ioPinSave, poCurrentPinCode);
            hidePinCode();
        }
    }
}
