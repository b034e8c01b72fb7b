/*
 * Drives one owner entity as a bank of on/off toggles, ten unless the constructor is told
 * otherwise, alongside an optional enable/disable control and a pin-code lock. Each toggle is
 * created up front with its own join base. Link wires console, exception and press callbacks into
 * every toggle. The establish* methods register each helper with the owner, and two extra string
 * attributes supply the tile icon and page header. The generated UI puts every active toggle's
 * button on the main page, followed by one separate page per active toggle. As in updateUI,
 * initialisation runs whenever _owner.isInitialized is false, and the property casts expect their
 * entries to exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using SOLNOTEC.BaseClass;
using Crestron.DeviceDrivers.EntityModel.Attribute;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK.Device
{

    /// <summary>
    /// Device comprised of non-latching buttons.
    /// </summary>
    public class CPLLCSDKDeviceListRelays : ICPLLCDevice, ICPLLCDeviceExtension, IDisposable
    {
        /// <summary>
        /// Prefix for every console and exception message, formatted as "{Device}[{device name}]".
        /// </summary>
        private const string Device = "CPLLCSDKDeviceListRelays";

        /// <summary>
        /// Property changes are reported
        /// </summary>
        public Action<string> onConsole;

        /// <summary>
        /// exceptions are reported
        /// </summary>
        public Action<string, Exception> onException;

        /// <summary>
        /// Allows for additional attributes to be supplied
        /// </summary>
        public Action addAttributes;

        #region -- Support Variables --------------------------
        internal SOLNOTECListButtonsDevice _device { get; set; }

        internal ICPLLCOwner _owner { get; set; }

        /// <summary>
        /// Number of toggles built by the constructor. The list is not resized afterwards.
        /// </summary>
        internal int _number { get; set; }

        private CPLLCSDKExtensionUIEnableDisable _enabled { get; set; }

        private CPLLCSDKExtensionUIPinCode _pinCode { get; set; }

        /// <summary>
        /// Initialised inline, before the constructor body runs, so the list exists even if
        /// construction fails partway.
        /// </summary>
        private List<CPLLCSDKExtensionUIToggle> _toggles { get; set; } = new List<CPLLCSDKExtensionUIToggle>();
        #endregion ------------------------------------------

        #region -- Attribute Support --------------------------
        private const string cText = "Descriptive button text.  If button is not being used, leave blank";
        /// <summary>
        /// Help texts shown with the tile icon and page header prompts added in
        /// establishAttributes.
        /// </summary>
        private const string cTile = "Icon Used for the Tile";
        private const string cHeader = "Page Header Title Text";
        #endregion ---------------------------

        #region -- Attribute Input Names ----------------------
        /// <summary>
        /// Attribute keys written in establishAttributes and read back by handleInitialization.
        /// </summary>
        private const string ciTileIcon = "tileIcon";
        private const string ciPageHeader = "pageHeader";
        #endregion ---------------------------------------------

        #region -- Device Setup -----------------------------
        /// <summary>
        /// provides the toggle setup for link buttons
        /// </summary>
        /// <param name="owner">the device that is managed by this class</param>
        public CPLLCSDKDeviceListRelays(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, int number = 10)
        {
            try
            {
                _device = device;
                _owner = owner;
                _number = number;

                // the enable/disable button is optional
                if (_device.hasEnableDisable)
                {
                    _enabled = new CPLLCSDKExtensionUIEnableDisable(_owner);
                }

                // the pin code
                _pinCode = new CPLLCSDKExtensionUIPinCode(_owner, "Pin", 10);

                // Create fields that need to be available
                const int cJoinStart = 100;
                // Each toggle gets its own join base, starting at 100 and stepping by 10: toggle 1
                // gets 100, toggle 2 gets 110 and toggle 10 gets 190.
                int cJoin = cJoinStart;

                // Runs from 1 to _number inclusive, so a number of 0 or less creates no toggles.
                for (var i = 1; i < (_number + 1); i++)
                {
                    // Every toggle gets fresh On and Off button definitions, green and red, both
                    // with active set to true.
                    var bActive = new CPLLCSDKUIXButton() 
                    { 
                        active = true, icon = "icRemoteButtonGreen", text = "On", uiText = "On", uiFeedback = "On", 
                    };

                    var bInactive = new CPLLCSDKUIXButton() 
                    { 
                        active = true, icon = "icRemoteButtonRed", text = "Off", uiText = "Off", uiFeedback = "Off", 
                    };

                    // The "00" format pads the index, giving "Toggle 01" for 1 and "Toggle 10" for
                    // 10, while 100 stays "Toggle 100".
                    var cName = $"Toggle {i:00}";
                    var tgl = new CPLLCSDKExtensionUIToggle(_owner, cName, bActive, bInactive, cJoin, true);

                    _toggles.Add(tgl);
                    cJoin += 10;
                }
            }
            catch (Exception e)
            {
                onException?.Invoke($"{Device}[{_device.Name}]  Constructor", e);
            }
        }

        /// <summary>
        /// remove any additional devices created
        /// </summary>
        public void Dispose()
        {
            // Releases the enable/disable helper, the pin helper and each toggle in creation
            // order.
            _enabled?.Dispose();
            _pinCode?.Dispose();
            _toggles?.ForEach(x => { x.Dispose(); });
        }
        #endregion ---------------------------------------------

        #region -- Device Events -----------------------------
        private bool _lastPressed { get; set; }
        /// <summary>
        /// linking of devices and events happens here
        /// </summary>
        public void Link()
        {
            try
            {
                // Same wiring order as the other list device: enable/disable, then pin, then the
                // toggles.
                onConsole?.Invoke($"{Device}[{_device.Name}]  Link {_device.isTesting}");

                // enable/disable setup
                if (_enabled != null)
                {
                    if (_device.isTesting)
                    {
                        _enabled.onConsole += onConsole;
                    }
                    _enabled.onException += onException;

                    // Each enable/disable change rebuilds the full or the empty UI definition.
                    _enabled.onStateChanged += b =>
                    {
                        onConsole?.Invoke($"{Device}[{_device.Name}] enableDisable  onStateChanged {b}");
                        enableDisableUI(b);
                    };
                }
                else
                {
                    // With no enable/disable helper, the enabled UI is published once and stays.
                    enableDisableUI(true);
                }

                // pinCode setup
                if (_device.isTesting) { _pinCode.onConsole += onConsole;}
                _pinCode.onException += onException;
                // The pin helper is linked before its lock and unlock handlers are attached.
                _pinCode.Link(_device.isTesting);

                // Here lock and unlock only refresh hasPin; unlike the interlock device, no status
                // property changes.
                _pinCode.onPinLocked += () =>
                {
                    onConsole?.Invoke($"{Device}[{_device.Name}]  onPinLocked");
                    _device.hasPin = _pinCode.hasPinCode;
                };

                _pinCode.onPinUnLocked += () =>
                {
                    onConsole?.Invoke($"{Device}[{_device.Name}]  onPinUnLocked");
                    _device.hasPin = _pinCode.hasPinCode;
                };

                // Button Setup
                foreach (var tgl in _toggles)
                {
                    if (_device.isTesting) { tgl.onConsole += onConsole; }
                    tgl.onException += onException;

                    // Subscribes the pin helper's timerExtend directly, so a press on any toggle
                    // calls it. _pinCode is used without a null check here.
                    tgl.onButtonPressed += _pinCode.timerExtend;
                    // Each toggle is linked after its handlers are attached.
                    tgl.Link(_device.isTesting);
                }

            }
            catch (Exception e)
            {
                onException?.Invoke($"{Device}[{_device.Name}]  Link", e);
            }
        }
        #endregion ---------------------------------------------

        #region -- ICPLLCDevice Support --------------------
        /// <summary>
        /// licensing changes will trigger this update
        /// </summary>
        /// <param name="state">licensing state</param>
        public void licenseStateChanged(bool state)
        {
            ((SOLNOTECProperty<bool>)_owner.Properties["onlineIndicator:isOnline"]).Value = state;
        }

        /// <summary>
        /// establish the attributes needed by the device.  Some attributes will have a set value.
        /// This allows certain portions to hidden from the user save needing to repurpose attributes
        /// in other devices
        /// </summary>
        public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                onConsole?.Invoke($"{Device}[{_device.Name}] establishAttributes {_owner.isTesting}");
                _owner.beginExtension();
                _owner.nd.addStep("SOLNOTEC");

                _owner.standardPromptsExtension();
                // Both prompts default to an empty string; their values become mainIcon and
                // mainTitle in handleInitialization.
                _owner.nd.addString(ciTileIcon, "Tile Icon", cTile, "", true, false);
                _owner.nd.addString(ciPageHeader, "Page Header Text", cHeader, "", true, false);

                // Other features
                _enabled?.establishAttributes("enabled");
                _pinCode?.establishAttributes();

                // Each toggle adds its own attributes, in creation order.
                _toggles?.ForEach(x => { x.establishAttributes(); });

                // Caller-supplied attributes come after all built-in ones and before the extension
                // is closed.
                addAttributes?.Invoke();

                _owner.endExtension(func);
            }
            catch (Exception e)
            {
                onException?.Invoke($"{Device}[{_device.Name}] establishAttributes", e);
            }
        }

        /// <summary>
        /// retrieve volatile attribute data.  Useful for lists...
        /// </summary>
        public void RetrieveAttributes()
        {
            onConsole?.Invoke($"{Device}[{_device.Name}]  Retrieve Attributes");

            // Toggles first, then enable/disable and pin code.
            _toggles.ForEach(x => { x.retrieveAttributes(); });
            _enabled?.retrieveAttributes();
            _pinCode?.retrieveAttributes();
        }

        /// <summary>
        /// establishes the properties needed for this device.  SIMPL and User Interfaces (future) utilize 
        /// and consume these properties.
        /// </summary>
        public void establishProperties()
        {
            try
            {
                onConsole?.Invoke($"{Device}[{_device.Name}] establishProperties");

                // Establish the Base Properties
                _owner.Base.establishPropertiesMain();

                // Starts online; licenseStateChanged later updates this bool entry.
                _owner.Properties["onlineIndicator:isOnline"] = new SOLNOTECProperty<bool>(_owner.Entity, "onlineIndicator:isOnline") { Value = true };

                // Enable Disable UI Support
                _enabled?.establishProperties();

                // Pin Code Support
                _pinCode?.establishProperties();

                // add the toggle buttons
                _toggles?.ForEach(x => { x.establishProperties(); });
            }
            catch (Exception e)
            {
                onException?.Invoke($"{Device}[{_device.Name}] establishProperties", e);
            }
        }

        #region -- Auto Close ---------------------------------
        private long _autoClose { get; set; }
        private SOLNOTECTimer _timer { get; set; }
        #endregion ---------------------------

        /// <summary>
        /// retrieves the actions used by the device
        /// </summary>
        public void establishActions()
        {
            onConsole?.Invoke($"{Device}[{_device.Name}] establishActions");

            _enabled?.establishActions("Extension");
            _pinCode?.establishActions();

            // Only toggles whose Button.Value.active is true get actions. The same filter limits
            // events and UI below, so a toggle with active false is left out of all three.
            foreach (var tgl in _toggles.Where(t => t.Button.Value.active)) { tgl?.establishActions(); }
        }

        /// <summary>
        /// establishes the events that the device can publish
        /// </summary> 
        public void establishEvents()
        {
            onConsole?.Invoke($"{Device}[{_device.Name}] establishEvents");

            _enabled?.establishEvents("Extension");
            _pinCode?.establishEvents();

            // Uses the same active filter as actions, so events and actions cover the same
            // toggles.
            foreach (var tgl in _toggles.Where(t => t.Button.Value.active)) { tgl?.establishEvents(); }
        }

        /// <summary>
        /// the UI is required to determine if there is an auto close
        /// </summary>
        /// <returns></returns>
        public bool handleHasAuto()
        {
            // Reads "uiAutoEnabled" into hasAuto and "savedAutoClose" into _autoClose, and returns
            // hasAuto.
            _device.hasAuto = _owner.nd.getBool("uiAutoEnabled");
            _autoClose = _owner.nd.getLong("savedAutoClose");
            return _device.hasAuto;
        }

        /// <summary>
        /// Return value as to whether to use feedback
        /// </summary>
        /// <returns>Feedback use</returns>
        public bool handleUseFeedbackOnly()
        {
            // True if either the "uiFeedback" attribute or forceFeedback is set.
            _device.useOnlyFeedback = (_owner.nd.getBool("uiFeedback") || _device.forceFeedback);
            return _device.useOnlyFeedback;
        }

        /// <summary>
        /// Handle field changes...force re-initialization
        /// </summary>
        public void handleFields()
        {
            onConsole?.Invoke($"{Device}[{_device.Name}] handleFields  {_device.promptFields}");

            // Clearing isInitialized makes the next accepted updateUI call updateUIInitialize
            // again.
            if (_device.promptFields == false) { return; }

            _owner.isInitialized = false;
        }

        /// <summary>
        /// handles the extension device's initial actions
        /// </summary>
        public void handleInitialization()
        {
            try
            {
                // mainIcon and mainTitle are taken from the tile icon and page header attributes;
                // an empty entry gives an empty icon or title.
                onConsole?.Invoke($"{Device}[{_device.Name}] handleInitialization");

                ((SOLNOTECProperty<string>)_owner.Properties["mainIcon"]).Value = _owner.nd.getString(ciTileIcon);
                ((SOLNOTECProperty<string>)_owner.Properties["mainTitle"]).Value = _owner.nd.getString(ciPageHeader);
            }
            catch (Exception e)
            {
                onException?.Invoke($"{Device}[{_device.Name}] handleInitialization", e);
            }
        }
        #endregion ---------------------------------------------

        #region -- ICPLLCDeviceExtension support ------------
        /// <summary>
        /// Same four batched properties as the interlock device, but the enabled status is a blank,
        /// since no single selection stands for all toggles.
        /// </summary>
        public void enableDisableUI(bool state)
        {
            onConsole?.Invoke($"{Device}[{_device.Name}] enableDisableUI");

            var ui = state ?
                enableUI() :
                disableUI();

            var icon = state ? " " : "icRemoteButtonYellow";
            var status = state ? " " : "^Disabled";

            using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<string>)_owner.Properties["extension:uiDefinition"]).Value = ui;
                ((SOLNOTECProperty<string>)_owner.Properties["secIcon"]).Value = icon;
                ((SOLNOTECProperty<string>)_owner.Properties["mainStatus"]).Value = status;
                ((SOLNOTECProperty<string>)_owner.Properties["pinCode"]).Value = status;
            }

            // Writes the complete generated UI definition to the console after the properties are
            // set.
            onConsole?.Invoke($"****\n\n\r{ui}\n\n");
        }

        private string enableUI()
        {
            onConsole?.Invoke($"{Device}[{_device.Name}] enableUI");

            // A StringBuilder collects the output because the per-toggle sections come from loops.
            var sb = new StringBuilder();
            sb.Append(CPLLCSDKUIX.uiHeader(_device.hasHome, _device.hasRoom, _device.hasClick, _device.hasTileOnly, _device.hasPin) +

                CPLLCSDKUIX.uiPageBegin("MainPage", true) +
                _pinCode?.createUI() +
                CPLLCSDKUIX.uiControlGroupBegin("controls", 12));

            // Adds each active toggle's button to the main page's "controls" group.
            foreach (var tgl in _toggles.Where(t => t.Button.Value.active)) { sb.Append(tgl.Button.createUI(15, false, false)); }

            sb.Append(
                CPLLCSDKUIX.uiControlGroupEnd(12) +
                CPLLCSDKUIX.uiPageEnd());

            // Build blank menu for the PageDevices A UI
            foreach (var tgl in _toggles.Where(t => t.Button.Value.active))
            {
                // The toggle's uiPage is set to the button's navigation name, and the page added
                // next uses that same name with the button's uiText as its title, so each
                // main-page button matches its own page.
                tgl.uiPage = tgl.Button.Value.navigation;

                sb.Append(
                    CPLLCSDKUIX.uiPageBegin(tgl.Button.Value.navigation, tgl.Button.Value.uiText) +
                        tgl.createUI(12) +
                    CPLLCSDKUIX.uiPageEnd());
            }

            // The footer closes the definition after the last toggle page.
            sb.Append(CPLLCSDKUIX.uiFooter());
            return sb.ToString();
        }

        private string disableUI()
        {
            onConsole?.Invoke($"{Device}[{_device.Name}] disableUI");
            // The header carries only the home and room flags, and the main page is left empty
            // with no toggle pages.
            return CPLLCSDKUIX.uiHeader(_device.hasHome, _device.hasRoom) +
                CPLLCSDKUIX.uiPageBegin("MainPage", true) +
                CPLLCSDKUIX.uiPageEnd() +
                    CPLLCSDKUIX.uiFooter();
        }
        #endregion ---------------------------------------------

        #region -- ICPLLCDevice support ---------------------
        /// <summary>
        /// initializes the user interface properties
        /// </summary>
        public void updateUIInitialize()
        {
            onConsole?.Invoke($"{Device}[{_device.Name}] handleUIInitialize");

            // Enable/disable, pin and every toggle initialise inside one batch, including toggles
            // that are not active.
            using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                _enabled?.initializeUI();
                _pinCode?.initializeUI();
                _toggles.ForEach(x => { x.initializeUI(); });
            }

            // Marked initialised after the batch so later updates skip this step.
            _owner.isInitialized = true;
        }

        /// <summary>
        /// Used for host update
        /// </summary>
        public void updateUI()
        {
            try
            {
                onConsole?.Invoke($"{Device}[{_device.Name}] onUpdate HE:{_owner.Base._hasError} INZG:{_owner.initializing}  L:{_owner.isLicensed}  E:{_owner.isEnabled}  O:{_device.isOn}");

                // check if all is ok for an update...if not just leave
                if (_owner.Base._hasError || _owner.initializing || !_owner.isLicensed) { return; }

                // The first update that passes the error, initialising and licence checks runs
                // initialisation first.
                if (_owner.isInitialized == false)
                {
                    updateUIInitialize();
                }

                onConsole?.Invoke($"{Device}[{_device.Name}] onUpdate");

                // new batch started...allow alterations, allow magic, equals are required to force update
                using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
                {
                    // The pin helper and every toggle refresh in one batch, so their changes are
                    // published together.
                    _pinCode?.updateUI(true, true);
                    _toggles?.ForEach(x => { x.updateUI(true, true);});
                }
            }
            catch (Exception e)
            {
                onException?.Invoke($"{Device}[{_device.Name}] onUpdate", e);
            }
        }
        #endregion ---------------------------------------------
    }
}
