/*
 * Drives a configurable list of on/off toggles (ten unless another count is passed), optionally
 * gated by an enable/disable switch and guarded by a pin code, all held on a host owner object.
 * The constructor builds the helper objects. Link wires their callbacks and events, and the
 * establish* methods register each helper's attributes, properties, actions and events in turn.
 * The handle* methods read saved configuration back into the device and the owner's properties.
 * The UI definition string is rebuilt by enableDisableUI, while updateUI pushes live state in
 * batched updates. The owner's isInitialized flag is cleared by handleFields and set again by
 * updateUIInitialize, so the next updateUI re-initializes the UI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Crestron.DeviceDrivers.SDK.EntityModel;               // EDK Base

using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// Composes one enable/disable helper, one pin-code helper and a list of toggle helpers, and
    /// forwards every lifecycle call from the owner to each of them.
    /// </summary>
    public class CPLLCSDKDeviceListRelays
        : ICPLLCDevice
        , ICPLLCDeviceExtension
        , IDisposable
    {
        /// <summary>
        /// Prefix used by the messages that are built with string.Format; other messages spell the
        /// class name out inline.
        /// </summary>
        private const string Device = "CPLLCSDKDeviceListRelays";

        /// <summary>
        /// Device settings object shared with every helper: flags such as isTesting, hasPin,
        /// hasAuto and useOnlyFeedback are read and written here.
        /// </summary>
        internal SOLNOTECListButtonsDevice _device { get; set; }
        internal ICPLLCOwner _owner { get; set; }
        /// <summary>
        /// Number of toggles to create; copied from the constructor argument.
        /// </summary>
        internal int _number { get; set; }

        public Action<string> onConsole;
        public Action<string, System.Exception> onException;
        /// <summary>
        /// Optional hook run inside establishAttributes, after all helper attributes and before
        /// endExtension, so extra attributes land in the same extension block.
        /// </summary>
        public Action addAttributes;

        /// <summary>
        /// Stays null when the device has no enable/disable option, which is why every use goes
        /// through a null check.
        /// </summary>
        private CPLLCSDKExtensionUIEnableDisable _enabled { get; set; }
        private CPLLCSDKExtensionUIPinCode _pinCode { get; set; }
        private List<CPLLCSDKExtensionUIToggle> _toggles { get; set; } = new List<CPLLCSDKExtensionUIToggle>();

        private bool _lastPressed { get; set; }

        #region Constructor and Destructor

        public CPLLCSDKDeviceListRelays(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, int number = 10)
        {
            try
            {
                _device = device;
                _owner = owner;
                _number = number;

                // The enable/disable helper exists only when the device asks for it; without it,
                // Link shows the enabled UI straight away.
                if (_device.hasEnableDisable)
                {
                    _enabled = new CPLLCSDKExtensionUIEnableDisable(_owner);
                }

                _pinCode = new CPLLCSDKExtensionUIPinCode(_owner, _device, 10);

                // Toggle ids start at 100 and step by 10, so ten toggles get ids 100, 110, … 190.
                Int32 id = 100;

                // Runs for ix = 1 to _number inclusive; a count of zero or less creates no
                // toggles.
                for (int ix = 1; ix < (_number + 1); ix++)
                {
                    var onButton = new CPLLCSDKUIXButton
                    {
                        active = true,
                        icon = "icRemoteButtonGreen",
                        text = "On",
                        uiText = "On",
                        uiFeedback = "On"
                    };
                    var offButton = new CPLLCSDKUIXButton
                    {
                        active = true,
                        icon = "icRemoteButtonRed",
                        text = "Off",
                        uiText = "Off",
                        uiFeedback = "Off"
                    };

                    // The {0:00} format pads the index to two digits, so the names run "Toggle 01"
                    // to "Toggle 10"; an index of 100 or more prints as is.
                    var newToggle = new CPLLCSDKExtensionUIToggle(_owner, _device, onButton, offButton, id, true)
                    {
                        Name = string.Format("Toggle {0:00}", ix)
                    };

                    _toggles.Add(newToggle);
                    id += 10;
                }
            }
            catch (System.Exception ex)
            {
                onException?.Invoke("CPLLCSDKDeviceListRelays[" + _device.Name + "]  Constructor", ex);
            }
        }

        /// <summary>
        /// Releases each helper; _enabled may be null, so it uses a null check.
        /// </summary>
        public void Dispose()
        {
            _enabled?.Dispose();
            _pinCode?.Dispose();

            _toggles?.ForEach(item => item.Dispose());
        }
        #endregion

        #region ICPLLCDevice
        /// <summary>
        /// Must run after onConsole and onException are assigned. The += lines add the delegate
        /// values held at that moment, so later reassignments do not reach the helpers. Calling
        /// Link twice would subscribe every handler twice.
        /// </summary>
        public void Link()
        {
            try
            {
                onConsole?.Invoke(string.Format("{0}[{1}]  Link {2}", Device, _device.Name, _device.isTesting));

                #region Link the Enable/Disable
                if (_enabled != null)
                {
                    if (_device.isTesting) _enabled.onConsole += onConsole;
                    _enabled.onException += onException;

                    // Each change of the enable state regenerates the whole UI definition through
                    // enableDisableUI.
                    _enabled.onStateChanged += (b) =>
                    {
                        onConsole?.Invoke(string.Format("{0}[{1}] enableDisable  onStateChanged {2}",
                            Device, _device.Name, b));

                        // Write to the UI
                        enableDisableUI(b);
                    };
                }
                else
                {
                    // With no enable/disable helper the device is always enabled, so the full UI
                    // is written once here.
                    enableDisableUI(true);
                }
                #endregion

                #region Link the Pin Code
                if (_device.isTesting) _pinCode.onConsole += onConsole;
                _pinCode.onException += onException;
                _pinCode.Link(_device.isTesting);
                _pinCode.onPinLocked += () =>
                {
                    onConsole?.Invoke("CPLLCSDKDeviceListRelays[" + _device.Name + "]  onPinLocked");

                    // After each lock or unlock, hasPin is refreshed from the helper so the next
                    // header built by enableUI reflects it.
                    _device.hasPin = _pinCode.hasPinCode;
                };
                _pinCode.onPinUnLocked += () =>
                {
                    onConsole?.Invoke("CPLLCSDKDeviceListRelays[" + _device.Name + "]  onPinUnLocked");

                    _device.hasPin = _pinCode.hasPinCode;
                };
                #endregion

                #region Link the Toggles
                foreach (var item in _toggles)
                {
                    if (_device.isTesting) item.onConsole += onConsole;
                    item.onException += onException;
                    // Every toggle press calls the pin-code helper's timerExtend, so pressing any
                    // toggle extends the pin timer.
                    item.onButtonPressed += _pinCode.timerExtend;

                    item.Link(_device.isTesting);
                }
                #endregion
            }
            catch (System.Exception ex)
            {
                onException?.Invoke("CPLLCSDKDeviceListRelays[" + _device.Name + "]  Link", ex);
            }
        }

        /// <summary>
        /// Writes the license state into the online indicator. This relies on the property entry
        /// created in establishProperties, and the cast requires it to be a bool property.
        /// </summary>
        public void licenseStateChanged(bool state)
        {
            ((SOLNOTECProperty<bool>)_owner.Properties["onlineIndicator:isOnline"]).Value = state;
        }

        #region Attributes
        /// <summary>
        /// Builds the configuration prompts between beginExtension and endExtension: first the tile
        /// icon and page header strings, then each helper's attributes, then any extra ones from
        /// addAttributes. func is handed to endExtension to apply the values.
        /// </summary>
        public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                onConsole?.Invoke(string.Format("{0}[{1}] establishAttributes {2}",
                    Device, _device.Name, _owner.isTesting));

                _owner.beginExtension(false, true);
                _owner.nd.addStep("SOLNOTEC");
                _owner.standardPromptsExtension();

                // Establish the Tile and Page Titles
                _owner.nd.addString(ciTileIcon, "Tile Icon", cTile, "", true, false);
                _owner.nd.addString(ciPageHeader, "Page Header Text", cHeader, "", true, false);

                _enabled?.establishAttributes("enabled");
                _pinCode?.establishAttributes();
                _toggles?.ForEach(item => item.establishAttributes());

                // Establish any additional
                addAttributes?.Invoke();

                _owner.endExtension(func);
            }
            catch (System.Exception ex)
            {
                onException?.Invoke("CPLLCSDKDeviceListRelays[" + _device.Name + "] establishAttributes", ex);
            }
        }

        private const string cText = "Descriptive button text.  If button is not being used, leave blank";
        private const string cTile = "Icon Used for the Tile";
        private const string cHeader = "Page Header Title Text";

        /// <summary>
        /// Keys shared with handleInitialization, which reads the entered values back under the
        /// same names.
        /// </summary>
        private const string ciTileIcon = "tileIcon";
        private const string ciPageHeader = "pageHeader";

        /// <summary>
        /// Pulls the saved configuration into each helper; unlike establishAttributes, this has no
        /// exception guard.
        /// </summary>
        public void RetrieveAttributes()
        {
            onConsole?.Invoke("CPLLCSDKDeviceListRelays[" + _device.Name + "]  Retrieve Attributes");

            _toggles.ForEach(item => item.retrieveAttributes());

            // Ask the Enable/Disable class if there is one
            _enabled?.retrieveAttributes();

            // Ask the Pin Code class if there is one
            _pinCode?.retrieveAttributes();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Base properties must be created first. The onlineIndicator:isOnline entry created here,
        /// starting true, is the one licenseStateChanged later overwrites.
        /// </summary>
        public void establishProperties()
        {
            try
            {
                onConsole?.Invoke("CPLLCSDKDeviceListRelays[" + _device.Name + "] establishProperties");

                _owner.Base.establishPropertiesMain();

                // Required for Symbol - Compliance
                _owner.Properties["onlineIndicator:isOnline"] =
                    (new SOLNOTECProperty<bool>(_owner, "onlineIndicator:isOnline") { Value = true });

                // Ask the Enable/Disable class if there is one
                _enabled?.establishProperties();

                // Ask the Pin Code class if there is one
                _pinCode?.establishProperties();

                _toggles?.ForEach(item => item.establishProperties());
            }
            catch (System.Exception ex)
            {
                onException?.Invoke("CPLLCSDKDeviceListRelays[" + _device.Name + "] establishProperties", ex);
            }
        }
        #endregion

        #region Actions
        private long _autoClose { get; set; }
        private SOLNOTECTimer _timer { get; set; }

        public void establishActions()
        {
            onConsole?.Invoke("CPLLCSDKDeviceListRelays[" + _device.Name + "] establishActions");

            _enabled?.establishActions("Extension");
            _pinCode?.establishActions();

            // Only toggles whose button is active get actions; establishEvents and enableUI use
            // the same filter, so all three stay consistent.
            foreach (var item in _toggles.Where(t => t.Button.Value.active == true))
                item?.establishActions();
        }
        #endregion

        #region Events
        public void establishEvents()
        {
            onConsole?.Invoke("CPLLCSDKDeviceListRelays[" + _device.Name + "] establishEvents");

            _enabled?.establishEvents("Extension");
            _pinCode?.establishEvents("Pin");

            foreach (var item in _toggles.Where(t => t.Button.Value.active == true))
                item?.establishEvents();
        }
        #endregion
        #endregion

        #region ICPLLCDeviceExtension
        /// <summary>
        /// Caches the saved auto-close value in _autoClose as a side effect and returns the auto
        /// flag it stored on the device.
        /// </summary>
        public bool handleHasAuto()
        {
            _device.hasAuto = _owner.nd.getBool("uiAutoEnabled");
            _autoClose = _owner.nd.getLong("savedAutoClose");

            return _device.hasAuto;
        }

        public bool handleUseFeedbackOnly()
        {
            // Feedback-only mode is on if the configuration enables it or the device forces it;
            // forceFeedback overrides a false setting.
            _device.useOnlyFeedback = ((_owner.nd.getBool("uiFeedback")) || _device.forceFeedback);

            return _device.useOnlyFeedback;
        }

        /// <summary>
        /// When fields are being prompted, clears isInitialized so the next updateUI runs
        /// updateUIInitialize again.
        /// </summary>
        public void handleFields()
        {
            onConsole?.Invoke(string.Format("{0}[{1}] handleFields  {2}", Device, _device.Name, _device.promptFields));

            if (!_device.promptFields) return;
            _owner.isInitialized = false;
        }

        /// <summary>
        /// Copies the configured tile icon and page header into the mainIcon and mainTitle
        /// properties.
        /// </summary>
        public void handleInitialization()
        {
            try
            {
                onConsole?.Invoke("CPLLCSDKDeviceListRelays[" + _device.Name + "] handleInitialization");

                ((SOLNOTECProperty<string>)_owner.Properties["mainIcon"]).Value = _owner.nd.getString(ciTileIcon);
                ((SOLNOTECProperty<string>)_owner.Properties["mainTitle"]).Value = _owner.nd.getString(ciPageHeader);
            }
            catch (System.Exception ex)
            {
                onException?.Invoke("CPLLCSDKDeviceListRelays[" + _device.Name + "] handleInitialization", ex);
            }
        }
        #endregion

        /// <summary>
        /// Builds either the full or the empty UI and writes it along with the status fields in one
        /// batch. When disabled, the secondary icon turns yellow and both mainStatus and pinCode
        /// show "^Disabled"; when enabled, all three are cleared to empty strings.
        /// </summary>
        public void enableDisableUI(bool state)
        {
            onConsole?.Invoke("CPLLCSDKDeviceListRelays[" + _device.Name + "] enableDisableUI");

            string myUI = ((state == true) ? enableUI() : disableUI());
            string myIcon = ((state) ? "" : "icRemoteButtonYellow");
            string myStatus = ((state) ? "" : "^Disabled");

            using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<string>)_owner.Properties["extension:uiDefinition"]).Value = myUI;
                ((SOLNOTECProperty<string>)_owner.Properties["secIcon"]).Value = myIcon;
                ((SOLNOTECProperty<string>)_owner.Properties["mainStatus"]).Value = myStatus;
                ((SOLNOTECProperty<string>)_owner.Properties["pinCode"]).Value = myStatus;
            }

            onConsole?.Invoke("****\n\n\r" + myUI + "\n\n");
        }

        /// <summary>
        /// Builds the enabled UI from a main page followed by one sub-page per active toggle. The
        /// main page holds the header, the pin-code UI (if any) and a control group with one button
        /// per active toggle.
        /// </summary>
        private string enableUI()
        {
            onConsole?.Invoke("CPLLCSDKDeviceListRelays[" + _device.Name + "] enableUI");

            var uiDefine = new StringBuilder();

            // The pin-code UI goes before the controls group; with a null helper the ?. yields
            // null, which string concatenation treats as empty.
            uiDefine.Append(
                CPLLCSDKUIX.uiHeader(_device.hasHome, _device.hasRoom, _device.hasClick, _device.hasTileOnly, _device.hasPin) +
                CPLLCSDKUIX.uiPageBegin("MainPage", true) +
                _pinCode?.createUI() +
                CPLLCSDKUIX.uiControlGroupBegin("controls", 12));

            foreach (var item in _toggles.Where(t => t.Button.Value.active == true))
                uiDefine.Append(item.Button.createUI(15, false, false));

            uiDefine.Append(
                CPLLCSDKUIX.uiControlGroupEnd(12) +
                CPLLCSDKUIX.uiPageEnd());

            foreach (var item in _toggles.Where(t => t.Button.Value.active == true))
            {
                // Each toggle records its button's navigation name as its page, matching the
                // sub-page id emitted just below.
                item.uiPage = item.Button.Value.navigation;

                uiDefine.Append(
                    CPLLCSDKUIX.uiPageBegin(item.Button.Value.navigation, item.Button.Value.uiText) +
                    item.createUI(12) +
                    CPLLCSDKUIX.uiPageEnd());
            }

            uiDefine.Append(CPLLCSDKUIX.uiFooter());

            return uiDefine.ToString();
        }

        /// <summary>
        /// The disabled UI is a header and an empty main page, with none of the click, tile, pin or
        /// toggle content.
        /// </summary>
        private string disableUI()
        {
            onConsole?.Invoke("CPLLCSDKDeviceListRelays[" + _device.Name + "] disableUI");

            return (
                CPLLCSDKUIX.uiHeader(_device.hasHome, _device.hasRoom) +
                CPLLCSDKUIX.uiPageBegin("MainPage", true) +
                CPLLCSDKUIX.uiPageEnd() +
                CPLLCSDKUIX.uiFooter());
        }

        #region Update the UI
        public void update()
        {
        }

        /// <summary>
        /// Initializes every helper in one batched update, then marks the owner initialized so
        /// updateUI does not repeat this.
        /// </summary>
        public void updateUIInitialize()
        {
            onConsole?.Invoke("CPLLCSDKDeviceListRelays[" + _device.Name + "] handleUIInitialize");

            using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                _enabled?.initializeUI();
                _pinCode?.initializeUI();
                _toggles.ForEach(item => item.initializeUI());
            }

            _owner.isInitialized = true;
        }

        public void updateUI()
        {
            try
            {
                onConsole?.Invoke(String.Format("{0}[{1}] onUpdate HE:{2} INZG:{3}  L:{4}  E:{5}  O:{6}",
                    CPLLCSDKDeviceListRelays.Device, _device.Name, _owner.Base._hasError, _owner.initializing,
                    _owner.isLicensed, _owner.isEnabled, _device.isOn));

                // Nothing is pushed while the base reports an error, while initializing, or while
                // unlicensed.
                if (_owner.Base._hasError || _owner.initializing || !_owner.isLicensed) return;
                // The first successful update, or the first after handleFields cleared the flag,
                // initializes the UI before any regular update.
                if (!_owner.isInitialized) updateUIInitialize();

                onConsole?.Invoke("CPLLCSDKDeviceListRelays[" + _device.Name + "] onUpdate");

                // Batches the pin-code and toggle updates into a single property change set.
                using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
                {
                    _pinCode?.updateUI(true, true);

                    _toggles?.ForEach(item => item.updateUI(true, true));
                }
            }
            catch (System.Exception ex)
            {
                onException?.Invoke("CPLLCSDKDeviceListRelays[" + _device.Name + "] onUpdate", ex);
            }
        }
        #endregion
    }
}
