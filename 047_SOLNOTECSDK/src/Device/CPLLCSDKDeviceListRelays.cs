/*
 * Presents a device with a list of relays to the Crestron SDK as one on/off toggle per relay, a
 * pin code element, and an enable/disable control when the device has one. The constructor builds
 * these parts, and Link wires their console, exception and state events to this class. The
 * establish and retrieve methods each pass the same call on to the enable/disable control, the pin
 * code and every toggle in turn. updateUI does nothing until the owner is licensed, error-free and
 * not initializing, and runs updateUIInitialize once per initialization cycle. enableDisableUI
 * writes the main page HTML and the navigation visibility properties as one batched update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK.Device
{
    public class CPLLCSDKDeviceListRelays : ICPLLCDevice, ICPLLCDeviceExtension, IDisposable
    {
        #region V1.0.1 Start
        /// <summary>
        /// Link adds the delegate held here at that moment to each child, so it must be assigned
        /// before Link is called; reassigning it later does not reach the children.
        /// </summary>
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        #endregion

        /// <summary>
        /// Invoked near the end of establishAttributes, after the built-in items and before
        /// endExtension, so any items it adds land in the same extension.
        /// </summary>
        public Action addAttributes;
        #region V1.0.2 Start
        SOLNOTECListButtonsDevice device;
        ICPLLCOwner owner;
        /// <summary>
        /// Number of relay toggles the constructor creates.
        /// </summary>
        int number;
        CPLLCSDKExtensionUIEnableDisable enableDisable;
        CPLLCSDKExtensionUIPinCode pinCode;
        /// <summary>
        /// Holds the toggles in order Relay 1 to Relay n; every lifecycle method iterates over it.
        /// </summary>
        List<CPLLCSDKExtensionUIToggle> buttons = new List<CPLLCSDKExtensionUIToggle>();
        #endregion

        #region V1.0.4 Start
        /// <summary>
        /// Creates 10 relays unless another count is given; a count of zero or less leaves the
        /// toggle list empty.
        /// </summary>
        public CPLLCSDKDeviceListRelays(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, int number = 10)
        {
            try
            {

                this.device = device;
                this.owner = owner;
                this.number = number;

                #region V1.0.2 Start
                // base
                if (this.device.hasEnableDisable)
                {
                    // Left null when the device has no enable/disable feature; Link then shows the
                    // enabled UI at once, and every other use goes through a null-conditional.
                    this.enableDisable = new CPLLCSDKExtensionUIEnableDisable(this.owner);
                }
                this.pinCode = new CPLLCSDKExtensionUIPinCode(this.owner, this.device, 10);
                #endregion

                #region V1.0.4 Start
               
                #region V1.0.2 Start
                
                // Seeds the fifth toggle argument at 100 and adds 10 per relay, so relay 1 gets
                // 100, relay 2 gets 110, and relay 10 gets 190.
                int c = 100;
                for (int i = 1; i < this.number + 1; i++)
                {
                    CPLLCSDKUIXButton onButton = new CPLLCSDKUIXButton
                    {
                        active = true,
                        icon = "Lightbulb On",
                        text = "Turn On",
                        uiText = "Turn On",
                        uiFeedback =  "Turn On"
                    };

                    CPLLCSDKUIXButton offButton = new CPLLCSDKUIXButton
                    {
                        active = true,
                        icon = "Lightbulb off",
                        text = "Turn Off",
                        uiText = "Turn Off",
                        uiFeedback = "Turn Off"
                    };


                    // The display name is 1-based, from "Relay 1" to "Relay {number}".
                    CPLLCSDKExtensionUIToggle toggle = new CPLLCSDKExtensionUIToggle(owner, this.device, onButton, offButton, c, true) { Name = string.Format("Relay {0}", i) };
                    this.buttons.Add(toggle);
                    c = c + 10;
                }
                
                #endregion

                #endregion

            }
            catch (Exception e)
            {
                this.onException?.Invoke("SDK: " + this.device.Name + " Contructor", e);
            }
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Releases the child elements; enableDisable may be null, so it is disposed through a
        /// null-conditional.
        /// </summary>
        public void Dispose()
        {
            // base
            this.enableDisable?.Dispose();
            
            // extension
            this.pinCode?.Dispose();
            
            // local
            this.buttons?.ForEach(b => b.Dispose());
        }
        #endregion


        bool establishedAttributes;
        /// <summary>
        /// Filled from the "Timer Completion" value by handleHasAuto.
        /// </summary>
        long timerDelay;
        SOLNOTECTimer timer;
        #region Link
        /// <summary>
        /// Adds handlers with += and has no guard, so calling it twice subscribes every handler
        /// twice.
        /// </summary>
        public void Link()
        {
            try
            {
                #region V1.0.1 Start
                this.onConsole?.Invoke(string.Format("{0} {1} - hasTesting {2}", "Preparing", this.device.Name, this.device.isTesting));
                #endregion
                // base elements
                // EnableDisable
                if (this.enableDisable != null)
                {
                    #region V1.0.1 Start
                    // Console output from a child is forwarded only in testing mode, but
                    // exceptions are always forwarded.
                    if (this.device.isTesting)
                    {
                        this.enableDisable.onConsole += this.onConsole;
                    }
                    this.enableDisable.onException += this.onException;
                    #endregion
                    // Each change of the enable/disable state rebuilds the main UI through
                    // EnableDisableChanged.
                    this.enableDisable.onStateChanged += EnableDisableChanged;
                }
                else
                {
                    // With no enable/disable control, nothing would otherwise set the main HTML,
                    // so the enabled UI is rendered here.
                    this.enableDisableUI(true);
                }

                #region PinCode Link 
                if (this.device.isTesting)
                {
                    this.pinCode.onConsole += this.onConsole;
                }
                this.pinCode.onException += this.onException;
                // The pin code is linked before its lock and unlock handlers are attached.
                this.pinCode.Link(this.device.isTesting);
                this.pinCode.onPinLocked += this.onPinLocked;
                this.pinCode.onPinUnLocked += this.onPinUnLocked;
                #endregion


                // extension element
                #region V1.0.2 Start
                foreach (var button in this.buttons)
                {
                    #region V1.0.1 Start
                    if (this.device.isTesting)
                    {
                        button.onConsole += this.onConsole;
                    }
                    #endregion
                    button.onException += this.onException;

                    // add remove timer extend
                    button.onButtonPressed += this.pinCode.timerExtend;

                    button.Link(this.device.isTesting);
                }
                #endregion
            }
            catch (Exception ex)
            {
                this.onException?.Invoke("SDK: " + this.device.Name + " Link", ex);
            }
        }
        #endregion

        #region LicenseStateChanged
        /// <summary>
        /// Casts the stored property to a bool property, so establishProperties must have
        /// registered IS_LICENSED first.
        /// </summary>
        public void licenseStateChanged(bool state)
        {
            ((SOLNOTECProperty<bool>)(this.owner.Properties[SOLNOTECConstants.IS_LICENSED])).Value = state;
        }
        #endregion

        #region Attributes
        /// <summary>
        /// Every configuration item is added between owner.beginExtension and owner.endExtension,
        /// which receives func to apply the values.
        /// </summary>
        public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                #region V1.0.1 Start
                this.onConsole?.Invoke(string.Format("{0} {1} - isTesting {2}", "Preparing", this.device.Name, this.owner.isTesting));
                #endregion
                // config panel
                this.owner.beginExtension(false);

                #region V1.0.2 Start
                // base elements

                // extension section
                owner.nd.addStep("Initialization");
                this.owner.standardPromptsExtension();
                // Read back under the same "Building" and "Room" keys by handleInitialization.
                owner.nd.addString("Building", "Building", "Building Name", string.Empty, true, false);
                owner.nd.addString("Room", "Room", "Room Name", string.Empty, true, false);

                // base elements
                this.enableDisable?.establishAttributes("Initialization");

                // extension elements
                this.pinCode?.establishAttributes();

                // local element
                this.buttons?.ForEach(a => a.establishAttributes());
                #endregion

                // other
                addAttributes?.Invoke();

                this.owner.endExtension(func);
            }
            catch (Exception ex)
            {
                this.onException?.Invoke("SDK: " + this.device.Name + " establishAttributes", ex);
            }
        }

        /// <summary>
        /// Has no try/catch, unlike the other establish methods, so an exception from any child
        /// reaches the caller.
        /// </summary>
        public void RetrieveAttributes()
        {
            #region V1.0.1 Start
            this.onConsole?.Invoke("SDK: " + this.device.Name + " RetrieveAttributes");
            #endregion
            #region V1.0.2 Start
            // base
            this.buttons.ForEach(a => a.RetrieveAttributes());
            this.enableDisable?.retrieveAttributes();

            // extension
            this.pinCode?.retrieveAttributes();
            #endregion
        }

        /// <summary>
        /// The owner's base properties are created before the child properties.
        /// </summary>
        public void establishProperties()
        {
            
            try
            {
                
                #region V1.0.1 Start
                this.onConsole?.Invoke("SDK: " + this.device.Name + " ExtablishProperties");
                #endregion

                #region V1.0.2 Start
                // base
                this.owner.Base.establishPropertiesMain();

                // local
                this.owner.Properties[SOLNOTECConstants.IS_LICENSED] = new SOLNOTECProperty<bool>(this.owner.Entity,
                SOLNOTECConstants.IS_LICENSED, null, null, null, null, false, true, false) { Value = true };

                // base
                this.enableDisable?.establishProperties();

                // extension
                this.pinCode?.establishProperties();

                // local
                this.buttons?.ForEach(a => a.establishProperties());
                #endregion
            }
            catch (Exception e)
            {
                this.onException?.Invoke("SDK: " + this.device.Name + " ExtablishProperties", e);
            }
        }
        #endregion

        #region Actions & Event & Handler
        /// <summary>
        /// Action names for the enable/disable control combine BASE_NAMEACTION and
        /// BASE_ENABLE_DISABLE, separated by a space.
        /// </summary>
        public void establishActions()
        {
            this.onConsole?.Invoke("SDK: " + this.device.Name + "  ExtablishActions");
            // base elements
            this.enableDisable?.establishActions(SOLNOTECConstants.BASE_NAMEACTION + " " + SOLNOTECConstants.BASE_ENABLE_DISABLE);
            this.pinCode?.establishActions();
            // Null toggles are filtered out before each one registers its actions.
            foreach (var a in this.buttons.Where(a => a != null)) { a?.establishActions(); }
        }

        public void establishEvents()
        {
            this.onConsole?.Invoke("SDK: " + this.device.Name + "  ExtablishEvents");
            // base elements
            this.enableDisable?.establishEvents(SOLNOTECConstants.BASE_NAMEACTION + " " + SOLNOTECConstants.BASE_ENABLE_DISABLE);
            // Pin code events take their name from the extension event prefix, so they are kept
            // apart from the base enable/disable events.
            this.pinCode?.establishEvents(SOLNOTECConstants.EXTENSION_NAMEEVENT + " " + SOLNOTECConstants.EXTENSION_EVENT_PINCODE);
            foreach (var a in this.buttons.Where(a => a != null)) { a?.establishEvents(); }
        }


        #region V1.0.2 Start
        /// <summary>
        /// Stores the "Auto Off/On" setting on the device, keeps "Timer Completion" in timerDelay,
        /// and returns the auto flag.
        /// </summary>
        public bool handleHasAuto()
        {
            this.device.hasAuto = this.owner.nd.getBool("Auto Off/On");
            this.timerDelay = this.owner.nd.getLong("Timer Completion");
            return this.device.hasAuto;
        }

        public bool handleUseFeedbackOnly()
        {
            // forceFeedback overrides the configured value: when it is true, feedback-only mode is
            // on whatever "Use Feedback Only" holds.
            this.device.useOnlyFeedback = this.owner.nd.getBool("Use Feedback Only") || this.device.forceFeedback;
            return this.device.useOnlyFeedback;
        }

        /// <summary>
        /// Does nothing unless the device prompts for fields; otherwise it clears isInitialized, so
        /// the next updateUI runs updateUIInitialize again.
        /// </summary>
        public void handleFields()
        {
            #region V1.0.1 Start
            this.onConsole?.Invoke(string.Format("{0} {1} - hasFields {2}", "Preparing", this.device.Name, this.device.promptFields));
            #endregion

            if (!this.device.promptFields) { return; }
            else
            {
                this.owner.isInitialized = false;
            }
        }

        /// <summary>
        /// Copies the Building and Room configuration strings into the owner's BUILDING_NAME and
        /// ROOM_NAME properties, which must already exist for the casts to succeed.
        /// </summary>
        public void handleInitialization()
        {
            
            try
            {
                #region V1.0.1 Start
                this.onConsole?.Invoke("SDK: " + this.device.Name + " handleInitialization");
                #endregion
                ((SOLNOTECProperty<string>)(this.owner.Properties[SOLNOTECConstants.BUILDING_NAME])).Value = this.owner.nd.getString("Building");
                ((SOLNOTECProperty<string>)(this.owner.Properties[SOLNOTECConstants.ROOM_NAME])).Value = this.owner.nd.getString("Room");
            }
            catch (Exception e)
            {
                this.onException?.Invoke("SDK: " + this.device.Name + " handleInitialization", e);
            }
        }
        #endregion

        #region UI
        public void enableDisableUI(bool state)
        {
            #region V1.0.1 Start
            this.onConsole?.Invoke("SDK: " + this.device.Name + " enableDisableUI");
            #endregion
            // true gives the full control page with visible navigation buttons (empty visibility
            // string); false gives an empty page and hides the home and room buttons.
            string enableDisable = state ? this.ui() : this.uiDisabled();
            string homeButton = state ? string.Empty : SOLNOTECConstants.UI_DYNAMIC_VISIBLE_HIDDEN;
            string roomButton = state ? string.Empty : SOLNOTECConstants.UI_DYNAMIC_VISIBLE_HIDDEN;
            // Batching lets the HTML and the three visibility values go out together rather than
            // as four separate changes.
            using (this.owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                ((SOLNOTECProperty<string>)this.owner.Properties[SOLNOTECConstants.HTML_UI_MAIN]).Value = enableDisable;
                ((SOLNOTECProperty<string>)this.owner.Properties[SOLNOTECConstants.UI_BUTTON_HOME_VISIBLE]).Value = homeButton;
                ((SOLNOTECProperty<string>)this.owner.Properties[SOLNOTECConstants.UI_BUTTON_HOME_ROOM]).Value = roomButton;
                ((SOLNOTECProperty<string>)this.owner.Properties[SOLNOTECConstants.UI_BUTTON_ROOM_VISIBLE]).Value = roomButton;
            }

            this.onConsole?.Invoke("SDK: " + enableDisable + " : UIState");
        }
        /// <summary>
        /// Builds the full HTML. The Initialization page holds the pin code popups and one control
        /// per active button-type toggle, and a child page follows for each of those same toggles.
        /// </summary>
        private string ui()
        {
            #region V1.0.1 Start
            this.onConsole?.Invoke("SDK: " + this.device.Name + " UI");
            #endregion
            StringBuilder sb = new StringBuilder();
            sb.Append(
                // static
                CPLLCSDKUIX.uiHeader(this.device.hasHome, this.device.hasRoom, this.device.hasClick, this.device.hasTileOnly, this.device.hasPin) +
                CPLLCSDKUIX.uiPageBegin("Initialization", true) +
                /// popups
                this.pinCode?.createUI() +
                /// control begin
                CPLLCSDKUIX.uiControlGroupBegin("MOMENTUARY CONTROL", 12));
            /// per relay content
            foreach (var item in this.buttons.Where(a => a.Button.Value.active && a.Button.Value.ui == CPLLCSDKUIXButtonType.Button)) { sb.Append(item.Button.createUI(15, false, false)); }

            sb.Append(
                    CPLLCSDKUIX.uiControlGroupEnd(12) +
                CPLLCSDKUIX.uiPageEnd());

            /// per child pages
            foreach (var item in this.buttons.Where(a => a.Button.Value.active && a.Button.Value.ui == CPLLCSDKUIXButtonType.Button))
            {

                // Records the navigation target on the toggle so it knows which page it belongs
                // to.
                item.uiPage = item.Button.Value.navigation;
                sb.Append(
                    CPLLCSDKUIX.uiPageBegin(item.Button.Value.navigation, item.Button.Value.uiText) +
                    item.createUI(12) +
                    CPLLCSDKUIX.uiPageEnd());
            }

            sb.Append(CPLLCSDKUIX.uiFooter());

            return sb.ToString();
        }

        /// <summary>
        /// Builds a header and an empty Initialization page, with no pin code or relay controls.
        /// </summary>
        private string uiDisabled()
        {
            #region V1.0.1 Start
            this.onConsole?.Invoke("SDK: " + this.device.Name + " UIDisabled");
            #endregion
            return
                // static
                CPLLCSDKUIX.uiHeader(this.device.hasHome, this.device.hasRoom) +
                CPLLCSDKUIX.uiPageBegin("Initialization", true) +
                CPLLCSDKUIX.uiPageEnd() +
                CPLLCSDKUIX.uiFooter();
        }

        /// <summary>
        /// Initializes every child inside one batched update, then sets isInitialized so updateUI
        /// skips this until handleFields clears the flag.
        /// </summary>
        public void updateUIInitialize()
        {
            #region V1.0.1 Start
            this.onConsole?.Invoke("SDK: " + this.device.Name + " updateUIInitialize");
            #endregion
            using (this.owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                this.enableDisable?.initializeUI();

                this.pinCode?.initializeUI();

                this.buttons.ForEach(a => a.initializeUI());
            }

            this.owner.isInitialized = true;
        }

        public void updateUI()
        {
            try
            {
                #region V1.0.1 Start
                this.onConsole?.Invoke(string.Format("{0} {1}, Error {2}, initializing {3}, isLicesed {4}, isEnabled {5}, isOn {6}",
                    "Preparing", this.device.Name, this.owner.Base._hasError, this.owner.initializing, this.owner.isLicensed, this.owner.isEnabled, this.device.isOn));
                #endregion
                // Returns without any output while the owner has an error, is initializing, or is
                // unlicensed.
                if (this.owner.Base._hasError || this.owner.initializing || !this.owner.isLicensed) { return; }

                // On the first update after initialization is reset, the children are initialized
                // before their regular update.
                if (!this.owner.isInitialized)
                {
                    this.updateUIInitialize();
                }

                this.onConsole?.Invoke("SDK: " + this.device.Name + " updateUI UpdateStart");

                using (this.owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
                {
                    // extension
                    this.pinCode?.updateUI(true, true);

                    // Every toggle refreshes its own state after the pin code, inside the same
                    // batch.
                    this.buttons?.ForEach(a => a.updateUI());
                }
            }
            catch (Exception e)
            {
                this.onException?.Invoke("SDK: " + this.device.Name + " updateUI UpdateStart", e);
            }
        }
        #endregion




        #region V1.0.2 Start
        /// <summary>
        /// Handles enable/disable state changes and rebuilds the main UI for the new state.
        /// </summary>
        void EnableDisableChanged(bool b)
        {
            this.onConsole?.Invoke(string.Format("{0} {1} - enableDisable {2}", "Preparing", this.device.Name, b));
            this.enableDisableUI(b);
        }

        void onPinLocked()
        {
            this.onConsole?.Invoke("SDK: " + this.device.Name + " onPinLocked");
            // Copies whether a pin code exists into hasPin, which ui() passes to the header the
            // next time the main page is built.
            this.device.hasPin = this.pinCode.hasPinCode;
        }
        void onPinUnLocked()
        {
            this.onConsole?.Invoke("SDK: " + this.device.Name + " onPinUnLocked");
            // Same as onPinLocked: only the device's hasPin flag changes, so the UI is not rebuilt
            // here.
            this.device.hasPin = this.pinCode.hasPinCode;
        }


        #endregion

        #endregion
    }
}
