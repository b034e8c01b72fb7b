/*
 * Drives a device with close, open and stop controls through a set of UI helper objects that all
 * share one owner. The constructor builds the three buttons and the screen, PIN-code, tri-state
 * and optional enable/disable helpers. Link wires the helpers' events back to this class, and the
 * establish* methods register attributes, properties, actions and events with the owner in turn.
 * UI state is pushed by writing string properties on the owner inside batched updates.
 * Enable/disable changes swap between the full control page and an empty hidden page, PIN lock
 * changes reset the tri-state UI, and tri-state feedback is copied into the motion, name and icon
 * properties.
 */
using System;
using Crestron.SimplSharp;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using SOLNOTEC.SDK.Extension;
using System.Text;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// The helpers are created once in the constructor and released in Dispose. enableDisable stays
    /// null when the device lacks enable/disable support, so its uses are null-conditional and Link
    /// falls back to showing the control UI directly.
    /// </summary>
    public class CPLLCSDKDeviceTriState : ICPLLCDevice, ICPLLCDeviceExtension, IDisposable
    {
        /// <summary>
        /// Debug text sink. Assign it before calling Link: Link adds the delegate's value at that
        /// moment to each helper, and only when Device.isTesting is set, so a later reassignment
        /// here does not reach the helpers.
        /// </summary>
        public Action<string> onConsole;

        /// <summary>
        /// Error sink. Like onConsole, it is copied into every helper during Link, but regardless
        /// of testing mode.
        /// </summary>
        public Action<string, Exception> onException;

        /// <summary>
        /// Optional hook called inside establishAttributes, after the helpers' attributes and
        /// before owner.endExtension, so any extra attributes land in the same extension block.
        /// </summary>
        public Action addAttributes;

        internal SOLNOTECTriStateDevice Device { get; set; }                                                                                   // Main device

        /// <summary>
        /// Shared owner whose Properties dictionary, Base change tracker and begin/end calls are
        /// used by this class and by every helper it creates.
        /// </summary>
        internal ICPLLCOwner owner { get; set; }                                                                                            // shared resources.

        private CPLLCSDKExtensionUIScreen uiClosed { get; set; }                                                                            // UI for closed

        private CPLLCSDKExtensionUIEnableDisable enableDisable { get; set; }                                                                // UI/Auto for Enable/Disable

        private CPLLCSDKExtensionUIPinCode pinCode { get; set; }                                                                            // PinCode UI/Auto

        private CPLLCSDKExtensionUITriState tristate { get; set; }                                                                          // move control UI/Auto.

        private bool isUI { get; set; }

        private long tileTime { get; set; }

        private SOLNOTECTimer tileTimer { get; set; }

        /// <summary>
        /// Driver to deal with device.
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="device"></param>
        public CPLLCSDKDeviceTriState(ICPLLCOwner owner, SOLNOTECTriStateDevice device)
        {
            try
            {
                this.Device = device;
                this.owner = owner;
                // this.Device is assigned first because the button factories read it; all three
                // buttons are handed to the tri-state helper below.
                CPLLCSDKUIXButton closeU = CPLLCSDKUIX.closeButton(this.Device);
                CPLLCSDKUIXButton openU = CPLLCSDKUIX.openButton(this.Device);
                CPLLCSDKUIXButton stopU = CPLLCSDKUIX.stopButton(this.Device);

                // A null enableDisable is what makes Link show the control UI at once instead of
                // waiting for a state change.
                if (this.Device.hasEnableDisable)
                {
                    enableDisable = new CPLLCSDKExtensionUIEnableDisable(owner);
                }
                uiClosed = new CPLLCSDKExtensionUIScreen(owner, this.Device, 10);

                pinCode = new CPLLCSDKExtensionUIPinCode(owner, this.Device, 20);

                tristate = new CPLLCSDKExtensionUITriState(owner, this.Device, closeU, openU, stopU, 100);
            }
             catch (Exception ex)
            {
                onException?.Invoke($"{CPLLCIO.extra}{Device.Name} Create driver failed.", ex);
            }
        }

        /// <summary>
        /// Clean up
        /// </summary>
        public void Dispose()
        {
            onConsole?.Invoke($"{CPLLCIO.extra}{Device.Name} Dispose");
            // Helpers are disposed null-conditionally, so one that was never created is skipped,
            // such as enableDisable on devices without that support.
            enableDisable?.Dispose();                                                                                               // Auto - disables self.
            uiClosed?.Dispose();                                                                                                    // Auto - disables self.
            pinCode?.Dispose();                                                                                                     // Auto - disables self.
            tristate?.Dispose();                                                                                                    // Auto - disables self.
        }

        /// <summary>
        /// Create event handlers.
        /// </summary>
        public void Link()
        {
            try
            {
                onConsole?.Invoke($"{CPLLCIO.extra}{Device.Name} Link isTesting[{Device.isTesting}]");

                // With an enable/disable helper, the page is built when its onStateChanged fires.
                // Without one, the device is treated as enabled and the full UI is built right
                // away.
                if (enableDisable != null)
                {
                    if (Device.isTesting)
                    {
                        enableDisable.onConsole += onConsole; ;
                    }
                    enableDisable.onException += onException;
                    enableDisable.onStateChanged += stateChanged;
                }
                else
                {
                    // This writes the sp_ui, sp_state, sp_name and sp_iconName properties on the
                    // owner, so those must already exist; any exception lands in the catch below.
                    enableDisableUI(true);
                }
                // Note: DO NOT override - can cause race condition.
                // UI.
                if (Device.isTesting)
                {
                    uiClosed.onConsole += onConsole;
                }
                uiClosed.onException += onException;
                if (Device.isTesting)
                {
                    pinCode.onConsole += onConsole;
                }
                pinCode.onException += onException;
                // Each helper gets onException in every mode but onConsole only in testing mode;
                // handlers are added with += so other subscribers stay attached.
                pinCode.Link(Device.isTesting);
                pinCode.onPinLocked += pinCodeLock;
                pinCode.onPinUnLocked += pinCodeUnLock;
                if (Device.isTesting)
                {
                    tristate.onConsole += onConsole;
                }
                tristate.onException += onException;
                tristate.Link(Device.isTesting);
                // Every button press extends the PIN-code timer through buttonPressed; state
                // changes carry a prompt and a height string into buttonStateChanged.
                tristate.onButtonPressed += buttonPressed;
                tristate.onStateChanged += buttonStateChanged;
            }
            catch (Exception ex)
            {
                onException?.Invoke($"{CPLLCIO.extra}{Device.Name} Failed to link controls.", ex);
            }
        }

        /// <summary>
        /// Writes into the bool sp_hasLicense property that establishProperties creates, so that
        /// method must have run first.
        /// </summary>
        public void licenseStateChanged(bool state)
        {
            onConsole?.Invoke($"{CPLLCIO.extra}{Device.Name} licenseChanged[{state}]");
            ((SOLNOTECProperty<bool>)this.owner.Properties[CPLLCIO.sp_hasLicense]).Value = state;
        }

        public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                onConsole?.Invoke($"{CPLLCIO.extra}{Device.Name} establishAttributes isTesting[{owner.isTesting}]");
                // All attribute registration sits between beginExtension(true) and
                // endExtension(func); func is only passed through to endExtension.
                owner.beginExtension(true);
                // Always establish these.

                enableDisable?.establishAttributes(CPLLCIO.attEnableDisable);
                uiClosed?.establishAttributes();
                pinCode?.establishAttributes();
                tristate?.establishAttributes();
                addAttributes?.Invoke();

                owner.endExtension(func);
            }
            catch (Exception ex)
            {
                onException?.Invoke($"{CPLLCIO.extra}{Device.Name} Failed to establish attributes.", ex);
            }
        }

        public void establishProperties()
        {
            try
            {
                owner.Base.establishPropertiesMain();
                // The licence flag starts as true, so the device counts as licensed until
                // licenseStateChanged writes false.
                owner.Properties[CPLLCIO.sp_hasLicense] = new SOLNOTECProperty<bool>(owner.Entity, CPLLCIO.sp_hasLicense, null, null, null, null, false, true, false) { Value = true };

                enableDisable?.establishProperties();
                pinCode?.establishProperties();
                // uiClosed registers its actions here, not in establishActions, and it has no
                // properties step.
                uiClosed?.establishActions();

                tristate?.establishProperties();
            }
            catch (Exception ex)
            {
                onException?.Invoke($"{CPLLCIO.extra}{Device.Name} Failed to establish properties.", ex);
            }
        }

        public void RetrieveAttributes()
        {
            onConsole?.Invoke($"{CPLLCIO.extra}{Device.Name} RetrieveAttributes");

            // Asks each helper to read its stored attribute values back from the configuration.
            pinCode?.retrieveAttributes();
            uiClosed?.retrieveAttributes();
            tristate.retrieveAttributes();
            enableDisable?.retrieveAttributes();
        }

        public void establishActions()
        {
            onConsole?.Invoke($"{CPLLCIO.extra}{Device.Name} establishActions");

            // Opens the owner's action section with an empty name before the helpers add theirs;
            // the enable/disable actions use the shared attEnableDisable key, as in
            // establishAttributes.
            owner.beginActions(string.Empty);

            //// Enable/Disable.
            enableDisable?.establishActions(CPLLCIO.attEnableDisable);
            pinCode?.establishActions();
            tristate?.establishActions();
        }

        public void establishEvents()
        {
            onConsole?.Invoke($"{CPLLCIO.extra}{Device.Name} establishEvents");

            // Same pattern as establishActions: the owner's event section is opened with an empty
            // name, then the helpers register their events.
            owner.beginEvents(string.Empty);

            // Events, if required.
            enableDisable?.establishEvents(CPLLCIO.attEnableDisable);
            pinCode?.establishEvents(true);
            tristate?.establishEvents();
        }

        public void handleInitialization()
        {

            try
            {
                // Only logs; no initialization work is done here.
                onConsole?.Invoke($"{CPLLCIO.extra}{Device.Name} handleInitialization");
            }
            catch (Exception ex)
            {
                onException?.Invoke($"{CPLLCIO.extra}{Device.Name} handleInitialization", ex);
            }

        }

        /// <summary>
        /// Shows the control UI when enabled, otherwise the hidden UI.
        /// </summary>
        /// <param name="state"></param>
        public void enableDisableUI(bool state)
        {
            onConsole?.Invoke($"{CPLLCIO.extra}{Device.Name} enableDisableUI");
            // All values are picked by state. Enabled gives the full icon page, an empty state
            // string and the tri-state feedback as both name and icon name. Disabled gives the
            // empty hide page and sp_hide in the other three slots. The four writes share one
            // batched update so they are reported together.
            string ui = state ? getIconUI() : createHideUI();
            string enabled = state ? String.Empty : CPLLCIO.sp_hide;
            string name = state ? tristate.getFB() : CPLLCIO.sp_hide;
            using (owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<string>)this.owner.Properties[CPLLCIO.sp_ui]).Value = ui;
                ((SOLNOTECProperty<string>)this.owner.Properties[CPLLCIO.sp_state]).Value = enabled;
                ((SOLNOTECProperty<string>)this.owner.Properties[CPLLCIO.sp_name]).Value = name;
                ((SOLNOTECProperty<string>)this.owner.Properties[CPLLCIO.sp_iconName]).Value = name;
            }
            onConsole?.Invoke($"{CPLLCIO.slash} enableDisableUi state[{ui}]{CPLLCIO.slashR}");
        }

        private string getIconUI()
        {
            onConsole?.Invoke($"{CPLLCIO.extra}{Device.Name} getIconUi");
            StringBuilder sb = new StringBuilder();

            // The header takes the click, tile-only and PIN flags as well, so Device.hasPin, which
            // is updated on PIN lock and unlock, affects the next page built here.
            sb.Append(CPLLCSDKUIX.uiHeader(Device.hasHome, Device.hasRoom, Device.hasClick, Device.hasTileOnly, Device.hasPin));              // <= Automatic header
            sb.Append(CPLLCSDKUIX.uiPageBegin(CPLLCIO.sp_uiRoot, true));                                                                    // <= Configurable - UI/Simpl
            // When a helper is missing, the null-conditional call yields null, and
            // StringBuilder.Append adds nothing for a null string.
            sb.Append(pinCode?.createUI());
            sb.Append(CPLLCSDKUIX.uiControlGroupBegin(CPLLCIO.sp_uiControl, 12));                                                           // <= You decide where to anchor you screen.
            sb.Append(tristate?.createUi(15));
            // The begin/end calls must stay paired, and the control group end takes the same 12 as
            // its begin.
            sb.Append(CPLLCSDKUIX.uiControlGroupEnd(12));
            sb.Append(CPLLCSDKUIX.uiPageEnd());                                                                                             // <= Mandatory page end.
            sb.Append(CPLLCSDKUIX.uiFooter());                                                                                              // <= Addendum page - used to float actions to the desired locations.

            return sb.ToString();
        }

        private string createHideUI()
        {
            onConsole?.Invoke($"{CPLLCIO.extra}{Device.Name} createHideUi");

            // Same frame as getIconUI with nothing between page begin and end, and a header built
            // from the home and room flags only.
            string ui = CPLLCSDKUIX.uiHeader(Device.hasHome, Device.hasRoom) +
                                                                         CPLLCSDKUIX.uiPageBegin(CPLLCIO.sp_uiRoot, true) +
                                                                         CPLLCSDKUIX.uiPageEnd() +
                                                                         CPLLCSDKUIX.uiFooter();                                                                                                                //<= Automatic footer
            return ui;
        }

        /// <summary>
        /// Update UI - DEVICE or AUTO.
        /// </summary>
        public void updateUIInitialize()
        {
            onConsole?.Invoke($"{CPLLCIO.extra}{Device.Name} icon {Device.iconClose}{CPLLCIO.equals}{Device.uiClose}");
            onConsole?.Invoke($"{CPLLCIO.extra}{Device.Name} icon {Device.iconOpen}{CPLLCIO.equals}{Device.uiOpen}");

            // Sets the cover type and lets each helper push its first values in one batch. The
            // owner is then marked initialized, so updateUI skips this while isInitialized stays
            // true.
            using (owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<string>)this.owner.Properties[CPLLCIO.sp_coverType]).Value = Device.coverType;
                enableDisable?.initializeUI();
                tristate?.initializeUI();
                pinCode?.initializeUI();
            }
            owner.isInitialized = true;
        }

        public void updateUI()
        {
            try
            {
                onConsole?.Invoke($"{CPLLCIO.extra}{Device.Name} owner.hasError[{owner.Base._hasError}] owner.isInitializing[{owner.initializing}] owner.isLicensed[{owner.isLicensed}] owner.isEnabled[{owner.isEnabled}] isOn[{Device.isOn}]");

                // Nothing is written while the owner reports an error, is still initializing or is
                // unlicensed. The first call that gets past these checks also runs
                // updateUIInitialize before the regular refresh.
                if (owner.Base._hasError || owner.initializing || !owner.isLicensed)
                {
                    return;
                }

                if (!owner.isInitialized)
                {
                    updateUIInitialize();
                }

                onConsole?.Invoke($"{CPLLCIO.extra}{Device.Name} updateUI feedback {Device.uiCloseFeedback}{CPLLCIO.equals}{Device.uiOpenFeedback}");

                using (owner.Base.PropertyChangeTracker.StartBatchedUpdate())
                {
                    pinCode?.updateUI(true, true);
                    tristate?.updateUI(true, true);
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke($"{CPLLCIO.extra}{Device.Name} Failed to update UI.", ex);
            }
        }

        /// <summary>
        /// Watch the enable/disable status here.
        /// </summary>
        private void stateChanged(bool state)
        {
            onConsole?.Invoke($"{CPLLCIO.extra}{Device.Name} stateChanged To[{state}]");
            // Handler for enableDisable.onStateChanged: true rebuilds the control page, false
            // replaces it with the hidden page.
            enableDisableUI(state);
        }

        private void pinCodeLock()
        {
            onConsole?.Invoke($"{CPLLCIO.extra}{Device.Name} pinCodelock");
            // Copies the helper's current PIN state into the device so that the next header built
            // by getIconUI reflects it, then resets the tri-state UI.
            Device.hasPin = pinCode.hasPinCode;
            tristate?.resetUi();

        }

        private void pinCodeUnLock()
        {
            onConsole?.Invoke($"{CPLLCIO.extra}{Device.Name} pinCodeUnlock");
            ((SOLNOTECProperty<string>)owner.Properties[CPLLCIO.sp_iconName]).Value = tristate.getFB();
            Device.hasPin = pinCode.hasPinCode;
            tristate?.resetUi();
        }

        private void buttonPressed()
        {
            onConsole?.Invoke($"{CPLLCIO.extra}{Device.Name} buttonPressed");
            // Called on every tri-state button press.
            pinCode?.timerExtend();
        }

        private void buttonStateChanged(string prompt, string height)
        {
            onConsole?.Invoke($"{CPLLCIO.extra}{Device.Name} buttonStateChange {prompt}{CPLLCIO.equals}{height}");
            // The same height string goes into both the icon name and the name, matching what
            // enableDisableUI writes from tristate.getFB when enabled.
            using (owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<string>)owner.Properties[CPLLCIO.sp_motionStatus]).Value = prompt;
                ((SOLNOTECProperty<string>)owner.Properties[CPLLCIO.sp_iconName]).Value = height;
                ((SOLNOTECProperty<string>)owner.Properties[CPLLCIO.sp_name]).Value = height;
            }
        }
    }
}
