/*
 * Wraps one owner entity around three helpers: an optional enable/disable control, a pin-code lock
 * and an interlocking list of buttons, and passes each lifecycle call from the owner down to them.
 * The constructor builds the helpers. Link wires their callbacks so that list selections, pin lock
 * changes and enable/disable changes are written into string-keyed entries of _owner.Properties.
 * The establish* methods register attributes, properties, actions and events with the owner.
 * updateUI then pushes state, running updateUIInitialize first whenever _owner.isInitialized is
 * false. The property casts in Link and enableDisableUI expect those entries to exist already with
 * the matching generic type, so establishProperties has to come before them.
 */
using System;
using System.Runtime.CompilerServices;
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
    public class CPLLCSDKDeviceListInterlock : ICPLLCDevice, ICPLLCDeviceExtension, IDisposable
    {
        /// <summary>
        /// Prefix used by every console and exception message in this class, formatted as
        /// "{Device}[{device name}]".
        /// </summary>
        private const string Device = "CPLLCSDKDeviceListButtons";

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
        /// <summary>
        /// Configuration and flag object. hasEnableDisable, isTesting, hasClick and usePress decide
        /// which helpers exist and how they are wired, and the pin callbacks write hasPin back into
        /// it.
        /// </summary>
        internal SOLNOTECListButtonsDevice _device { get; set; }

        /// <summary>
        /// Supplies the Properties dictionary, the Entity, the nd attribute helper and the Base
        /// change tracker used throughout.
        /// </summary>
        internal ICPLLCOwner _owner { get; set; }

        /// <summary>
        /// Null when the device has no enable/disable option, so every use here is null-conditional
        /// or guarded by a null check.
        /// </summary>
        private CPLLCSDKExtensionUIEnableDisable _enabled { get; set; }

        private CPLLCSDKExtensionUIPinCode _pinCode { get; set; }

        /// <summary>
        /// Built from the device's coverType plus two numeric arguments whose meaning belongs to
        /// the list extension. Its current label also feeds mainStatus and pinCode.
        /// </summary>
        private CPLLCSDKExtensionUIListInterlock _list { get; set; }
        #endregion ------------------------------------------

        #region -- Device Setup -----------------------------
        /// <summary>
        /// provides the toggle setup for link buttons
        /// </summary>
        /// <param name="owner">the device that is managed by this class</param>
        public CPLLCSDKDeviceListInterlock(ICPLLCOwner owner, SOLNOTECListButtonsDevice device)
        {
            // Helpers are created in the order enable/disable, pin code, list. A failure is
            // reported through onException instead of being thrown.
            try
            {
                _device = device;
                _owner = owner;

                // the enable/disable button is optional
                if (_device.hasEnableDisable)
                {
                    // Created only when the device asks for it. Otherwise Link publishes the
                    // enabled UI once and the device stays enabled.
                    _enabled = new CPLLCSDKExtensionUIEnableDisable(_owner);
                }

                // the pin code
                _pinCode = new CPLLCSDKExtensionUIPinCode(owner, "Pin", 10);

                // list
                _list = new CPLLCSDKExtensionUIListInterlock(_owner, _device.coverType, 21, 10);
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
            // Releases the enable/disable and list helpers; the null-conditional calls cover a
            // helper that was never created.
            _enabled?.Dispose();
            _list?.Dispose();
        }
        #endregion ---------------------------------------------

        #region -- Device Events -----------------------------
        private bool _lastPressed { get; set; }
        /// <summary>
        /// linking of devices and events happens here
        /// </summary>
        public void Link()
        {
            // Wiring order matters. enableDisableUI reads _list.getLabel(), so the list must
            // already exist, and each helper's Link runs before its handlers here are attached.
            try
            {
                onConsole?.Invoke($"{Device}[{_device.Name}]  Link {_device.isTesting}");

                // enable/disable setup
                if (_enabled != null)
                {
                    // Console output is forwarded only in testing mode, while exceptions are
                    // always forwarded.
                    if (_device.isTesting)
                    {
                        _enabled.onConsole += onConsole;
                    }
                    _enabled.onException += onException;

                    // Each state change rebuilds the whole UI definition: true gives the full
                    // page, false the empty disabled page.
                    _enabled.onStateChanged += b =>
                    {
                        onConsole?.Invoke($"{Device}[{_device.Name}] enableDisable  onStateChanged {b}");
                        enableDisableUI(b);
                    };
                }
                else
                {
                    // No enable/disable helper means the device is permanently enabled, so the
                    // full UI is built once here.
                    enableDisableUI( true);
                }

                // pinCode setup
                if (_device.isTesting) { _pinCode.onConsole += onConsole; }
                _pinCode.onException += onException;
                // Called before onPinLocked and onPinUnLocked are subscribed below, so pin events
                // raised during this call do not reach those handlers.
                _pinCode.Link(_device.isTesting);

                // PinCode is Cleared
                _pinCode.onPinLocked += () =>
                {
                    onConsole?.Invoke($"{Device}[{_device.Name}]  onPinLocked");

                    // Keeps hasPin in line with the pin helper. enableUI passes hasPin to the
                    // header, but the header only changes the next time enableDisableUI runs.
                    _device.hasPin = _pinCode.hasPinCode;

                    // Handing Buttons
                    _list?.resetUi();
                };

                // PinCode entered
                _pinCode.onPinUnLocked += () =>
                {
                    // On unlock, pinCode is set to the list's current label, so it shows the same
                    // text that mainStatus carries for the current selection.
                    onConsole?.Invoke($"{Device}[{_device.Name}]  onPinUnLocked");

                    ((SOLNOTECProperty<string>)_owner.Properties["pinCode"]).Value = _list?.getLabel();
                    _device.hasPin = _pinCode.hasPinCode;

                    // Handing Buttons
                    _list?.resetUi();
                };

                // Button Setup
                if (_device.isTesting) { _list.onConsole += onConsole; }
                // As with the pin helper, the list is linked before its press and state handlers
                // are attached.
                _list.onException += onException;
                _list.Link(_device.isTesting);

                // Each list press calls timerExtend on the pin helper.
                _list.onButtonPressed += () => { _pinCode?.timerExtend(); };

                // i is the icon and m the message for the new selection. All three properties are
                // written in one batch so they change together, and pinCode mirrors mainStatus.
                _list.onStateChanged += (i, m) =>
                {
                    onConsole?.Invoke($"{Device}[{_device.Name}]  List onStateChanged {i}:{m}");

                    using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
                    {
                        ((SOLNOTECProperty<string>)_owner.Properties["mainIcon"]).Value = i;
                        ((SOLNOTECProperty<string>)_owner.Properties["mainStatus"]).Value = m;
                        ((SOLNOTECProperty<string>)_owner.Properties["pinCode"]).Value = m;
                    }
                };
            }
            catch (Exception e)
            {
                // The whole wiring sits in one try, so a failure stops the remaining subscriptions
                // and is reported as "Link".
                onException?.Invoke($"{Device}[{_device.Name}]  Link", e);
            }
        }
        #endregion ---------------------------------------------

        #region -- ICPLLCDevice Support --------------------
        /// <summary>
        /// retrieve volatile attribute data.  Useful for lists...
        /// </summary>
        public void RetrieveAttributes()
        {
            onConsole?.Invoke($"{Device}[{_device.Name}]  Retrieve Attributes");

            // Order is list, enable/disable, then pin code, each skipped if null.
            _list?.retrieveAttributes();
            _enabled?.retrieveAttributes();
            _pinCode?.retrieveAttributes();
        }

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
                // beginExtension and endExtension bracket every attribute added in between, all
                // placed under the "SOLNOTEC" step.
                _owner.beginExtension();
                _owner.nd.addStep("SOLNOTEC");

                _owner.standardPromptsExtension();

                // Other features
                _enabled?.establishAttributes("enabled");
                _pinCode?.establishAttributes();

                // Establish List Attributes
                _list?.establishAttributes();

                // Caller-supplied attributes are added last, after the standard prompts and the
                // helpers' own attributes.
                addAttributes?.Invoke();

                // Closes the extension and hands over the caller's apply function.
                _owner.endExtension(func);
            }
            catch (Exception e)
            {
                onException?.Invoke($"{Device}[{_device.Name}] establishAttributes", e);
            }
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

                // isOnline starts true, and licenseStateChanged later overwrites it by casting
                // this same entry to a bool property.
                _owner.Properties["onlineIndicator:isOnline"] = new SOLNOTECProperty<bool>(_owner.Entity, "onlineIndicator:isOnline") { Value = true };

                // Enable Disable UI Support
                _enabled?.establishProperties();

                // Pin Code Support
                _pinCode?.establishProperties();

                // Establish List Properties 
                _list?.establishProperties();
            }
            catch (Exception e)
            {
                onException?.Invoke($"{Device}[{_device.Name}] establishProperties", e);
            }
        }

        #region -- Auto Close ---------------------------------
        /// <summary>
        /// Filled from the "savedAutoClose" attribute by handleHasAuto.
        /// </summary>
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
            _list?.establishActions();

            // The "toggle" action advances the list to its next button. It is registered after the
            // helpers' own actions.
            SOLNOTECAction.UI(_owner.Entity, _owner.Actions, "toggle").onExecuted += (a, v) =>
            {
                onConsole?.Invoke($"{Device}[{_device.Name}]  toggle {_device.hasClick}");

                // When the device has no click option the action is ignored and the selection
                // stays put.
                if (_device.hasClick == false) { return; }

                _list?.nextButton();
            };
        }

        /// <summary>
        /// establishes the events that the device can publish
        /// </summary> 
        public void establishEvents()
        {
            onConsole?.Invoke($"{Device}[{_device.Name}] establishEvents");

            _enabled?.establishEvents("Extension");
            _pinCode?.establishEvents();

            // usePress chooses the list's parameterless events; otherwise events are registered
            // according to hasActive and hasInactive.
            if (_device.usePress)
            {

                _list?.establishEvents();
            }
            else
            {
                _list?.establishEvents(_device.hasActive, _device.hasInactive);
            }
       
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
            // Feedback-only is true if either the "uiFeedback" attribute or forceFeedback is set,
            // so forceFeedback wins over an attribute value of false.
            _device.useOnlyFeedback = (_owner.nd.getBool("uiFeedback") || _device.forceFeedback);
            return _device.useOnlyFeedback;
        }

        /// <summary>
        /// Handle field changes...force re-initialization
        /// </summary>
        public void handleFields()
        {
            onConsole?.Invoke($"{Device}[{_device.Name}] handleFields  {_device.promptFields}");

            // Clearing isInitialized makes the next accepted updateUI run updateUIInitialize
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
                onConsole?.Invoke($"{Device}[{_device.Name}] handleInitialization");
                // Passes the list's current label back to setButton so the list applies its
                // present selection at start-up.
                _list.setButton(_list.getLabel());
            }
            catch (Exception e)
            {
                onException?.Invoke($"{Device}[{_device.Name}] handleInitialization", e);
            }
        }
        #endregion ---------------------------------------------

        #region -- ICPLLCDeviceExtension support ------------
        /// <summary>
        /// One call sets four properties in a single batch. Enabled gives the full UI, a blank
        /// secIcon, and mainStatus and pinCode set to the list label. Disabled gives the empty UI,
        /// the yellow icon, and "^Disabled" for both status entries.
        /// </summary>
        public void enableDisableUI(bool state)
        {
            onConsole?.Invoke($"{Device}[{_device.Name}] enableDisableUI");

            var ui = state ?
                enableUI() :
                disableUI();

            var icon = state ? " " : "icRemoteButtonYellow";
            var status = state ? _list.getLabel() : "^Disabled";

            using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<string>)_owner.Properties["extension:uiDefinition"]).Value = ui;
                ((SOLNOTECProperty<string>)_owner.Properties["secIcon"]).Value = icon;
                ((SOLNOTECProperty<string>)_owner.Properties["mainStatus"]).Value = status;
                ((SOLNOTECProperty<string>)_owner.Properties["pinCode"]).Value = status;
            }
        }

        /// <summary>
        /// Header flags, the main page, the pin UI, then a "controls" group holding the list UI. A
        /// null helper adds a null string, which C# concatenation treats as empty.
        /// </summary>
        private string enableUI()
        {
            onConsole?.Invoke($"{Device}[{_device.Name}] enableUI");
            return CPLLCSDKUIX.uiHeader(_device.hasHome, _device.hasRoom, _device.hasClick, _device.hasTileOnly, _device.hasPin) +
                CPLLCSDKUIX.uiPageBegin("MainPage", true) +
                _pinCode?.createUI() +
                CPLLCSDKUIX.uiControlGroupBegin("controls", 12) +
                    _list?.createUI(15) +
                CPLLCSDKUIX.uiControlGroupEnd(12) +
                CPLLCSDKUIX.uiPageEnd() +
                    CPLLCSDKUIX.uiFooter();
        }

        /// <summary>
        /// The header carries only the home and room flags, and the main page is left empty.
        /// </summary>
        private string disableUI()
        {
            onConsole?.Invoke($"{Device}[{_device.Name}] disableUI");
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

            // mainTitle comes from coverType, and the helpers initialise inside the same batch.
            using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<string>)_owner.Properties["mainTitle"]).Value = _device.coverType;

                _enabled?.initializeUI();
                _pinCode?.initializeUI();
                _list?.initializeUI();
            }

            // Set after the batch so later updateUI calls skip initialisation until handleFields
            // clears it.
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
                // initialisation before the normal refresh.
                if (_owner.isInitialized == false)
                {
                    updateUIInitialize();
                }

                onConsole?.Invoke($"{Device}[{_device.Name}] onUpdate");

                // new batch started...allow alterations, allow magic, equals are required to force update
                using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
                {
                    // Pin and list refresh inside one batch so their property changes are
                    // published together.
                    _pinCode?.updateUI(true, true);
                    _list?.updateUI(true, true);
                }
            }
            catch (Exception e)
            {
                // An exception from initialisation or refresh is reported as "onUpdate" and not
                // rethrown.
                onException?.Invoke($"{Device}[{_device.Name}] onUpdate", e);
            }
        }
        #endregion ---------------------------------------------
    }
}
