/*
 * Builds one HVAC control from optional parts: a thermostat, drop-downs for mode, fan, swing and
 * smart mode, and a sync button. The constructor creates each part only when the device's matching
 * display flag is set. Each lifecycle method passes the call on to the parts that exist, using
 * null-conditional calls so absent parts are skipped. These methods are establish attributes,
 * properties, actions and events, createUI, initializeUI, updateDeviceValues and updateUI. Link
 * subscribes handlers in this class to the parts' events, and those handlers raise onButtonPressed
 * and push setpoints or mode commands to the HVAC device.
 */
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.SimplSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIHVAC : CPLLCSDKExtensionUIBase
    {
        public const int totalIDs = 5;

        public Action<string, string> onStateChanged;
        /// <summary>
        /// Raised by the setpoint handlers, the four Selected handlers and the sync handler before
        /// any device check, so listeners hear of a press even when nothing is sent to a device;
        /// the Update handlers do not raise it.
        /// </summary>
        public Action onButtonPressed;

        private string _hvacFB;
        private string _hvacName;
        private CPLLCSDKExtensionUIPrompts _prompts;
        private IThermostat _thermostat;
        /// <summary>
        /// Each of the four drop-downs stays null when its display flag on the device is off, which
        /// is why most calls below use ?.
        /// </summary>
        private CPLLCSDKExtensionUIDropDown _modes;
        private CPLLCSDKExtensionUIDropDown _fanModes;
        private CPLLCSDKExtensionUIDropDown _swingMode;
        private CPLLCSDKExtensionUIDropDown _smartMode;
        private CPLLCSDKExtensionUIButton _sync;

        private CPLLCHVACDevice _hvacDevice;
        private List<string> _swingFB;
        private List<string> _fanModeFB;
        private List<string> _modeFB;
        private List<string> _smartModeFB;

        /// <summary>
        /// Parts take consecutive ID blocks starting at id, in the fixed order thermostat, modes,
        /// fan, swing, smart, sync, and each adds its own totalIDs to tempId so the next part
        /// starts after it. For example, with id 10, a thermostat reporting 4 IDs and drop-downs
        /// reporting 2 each, modes starts at 14, fanModes at 16 and swingMode at 18. A part that is
        /// skipped takes no IDs, so the parts after it move down.
        /// </summary>
        public CPLLCSDKExtensionUIHVAC(ICPLLCOwner owner, CPLLCHVACDevice device, int id, bool isList = false)
        {
            this.owner = owner;
            this.device = device;
            coverType = this.device.coverType;
            this.id = id;
            this.isList = isList;
            hvacDevice = device;
            // prompts is built with the same id as the first part and does not advance tempId.
            prompts = new CPLLCSDKExtensionUIPrompts(this.owner, this.device, this.id, false);

            int tempId = id;
            if (hvacDevice.displayTherm)
            {
                // Centigrade devices get a double-valued thermostat and others a long-valued one;
                // the setpoint handlers read the value back with getDouble or getLong, chosen by
                // the same flag.
                if (hvacDevice.isCentigrade)
                {
                    thermostat = new CPLLCSDKExtensionUIThermostat<double>(this.owner, hvacDevice, tempId);
                }
                else
                {
                    thermostat = new CPLLCSDKExtensionUIThermostat<long>(this.owner, hvacDevice, tempId);
                }

                tempId += thermostat.totalIDs;
            }

            if (hvacDevice.displayModes)
            {
                modes = new CPLLCSDKExtensionUIDropDown(this.owner, this.device, "modes", tempId);
                tempId += modes.totalIDs;
            }

            if (hvacDevice.displayFan)
            {
                fanModes = new CPLLCSDKExtensionUIDropDown(this.owner, this.device, "fanModes", tempId);
                tempId += fanModes.totalIDs;
            }

            if (hvacDevice.displaySwing)
            {
                swingMode = new CPLLCSDKExtensionUIDropDown(this.owner, device, "swingModes", tempId);
                tempId += swingMode.totalIDs;
            }

            if (hvacDevice.displaySmart)
            {
                smartMode = new CPLLCSDKExtensionUIDropDown(this.owner, device, "smartModes", tempId);
                tempId += smartMode.totalIDs;
            }

            if (hvacDevice.displaySync)
            {
                // The sync button is built with noAttributes set and "Syncing" as its feedback
                // text, and it takes a single ID from tempId.
                var syncButton = new CPLLCSDKUIXButton()
                {
                    active = true,
                    icon = "Sync",
                    text = "Sync",
                    uiFeedback = "Syncing",
                    uiText = "Sync",
                    noAttributes = true
                };

                sync = (new CPLLCSDKExtensionUIButton(this.owner, this.device, syncButton, tempId));
                tempId++;
            }
        }

        private string hvacFB { get =>  _hvacFB;  set =>  _hvacFB = value; }
        private string hvacName { get =>  _hvacName;  set =>  _hvacName = value; }

        /// <summary>
        /// The getter reads the device's name, while the setter assigns to the owner's Name.
        /// </summary>
        public override string Name
        {
            get => device.Name;
            set => owner.Name = value;
        }

        private CPLLCSDKExtensionUIPrompts prompts { get =>  this._prompts;  set =>  this._prompts = value; }
        private IThermostat thermostat { get =>  this._thermostat;  set =>  this._thermostat = value; }
        private CPLLCSDKExtensionUIDropDown modes { get =>  this._modes;  set =>  this._modes = value; }
        private CPLLCSDKExtensionUIDropDown fanModes { get =>  this._fanModes;  set =>  this._fanModes = value; }
        private CPLLCSDKExtensionUIDropDown swingMode { get =>  this._swingMode;  set =>  this._swingMode = value; }
        private CPLLCSDKExtensionUIDropDown smartMode { get =>  this._smartMode;  set =>  this._smartMode = value; }
        private CPLLCSDKExtensionUIButton sync { get =>  this._sync;  set =>  this._sync = value; }

        private CPLLCHVACDevice hvacDevice { get =>  this._hvacDevice;  set =>  this._hvacDevice = value; }
        private List<string> swingFB { get =>  this._swingFB;  set =>  this._swingFB = value; }
        private List<string> fanModeFB { get =>  this._fanModeFB;  set =>  this._fanModeFB = value; }
        private List<string> modeFB { get =>  this._modeFB;  set =>  this._modeFB = value; }
        private List<string> smartModeFB { get =>  this._smartModeFB;  set =>  this._smartModeFB = value; }

        /// <summary>
        /// Needs displayTherm, as getFB below does too: with that flag off, thermostat is null and
        /// the call throws NullReferenceException.
        /// </summary>
        public string getLabel()
        {
            return thermostat.getLabel();
        }

        public string getFB()
        {
            return thermostat.getLabel();
        }

        /// <summary>
        /// Each part is disposed through ?. because parts whose display flag was off were never
        /// created.
        /// </summary>
        public override void Dispose()
        {
            onConsole?.Invoke("\t\t" + Name + "\tHVAC::Dispose");
            prompts?.Dispose();
            thermostat?.Dispose();
            modes?.Dispose();
            fanModes?.Dispose();
        }

        /// <summary>
        /// Console output is passed to the parts only when isTesting is true, while exceptions are
        /// always passed on. Handlers are added with +=, so each further call to Link adds another
        /// subscription, and a handler then runs once for each call made.
        /// </summary>
        public override void Link(bool isTesting = false)
        {
            onConsole?.Invoke(string.Format("{0}\t{1}\tHVAC::Link: Testing mode is {2}", "\t\t", Name, isTesting));
            if (isTesting)
            {
                prompts.onConsole += onConsole;
            }
            prompts.onException += onException;

            // These blocks call the parts without ?. and rely on the display flags matching those
            // seen by the constructor; if a flag changed after construction, the part could be
            // null here and the call would throw.
            if (hvacDevice.displayTherm)
            {
                if (isTesting)
                {
                    thermostat.onConsole += onConsole;
                }

                thermostat.onException += onException;

                // Each setpoint kind has its own handler, which reads the thermostat's current
                // value and passes it to the matching setter on the device.
                thermostat.onSetpointChanged += OnSetpointChange;
                thermostat.onHeatSetpointChanged += OnHeatChanged;
                thermostat.onCoolSetpointChanged += OnCoolChanged;
                thermostat.onAutoSetpointChanged += OnAutoChanged;
            }

            if (hvacDevice.displayModes)
            {
                if (isTesting)
                {
                    modes.onConsole += onConsole;
                }

                modes.onException += onException;
                // Selection only raises onButtonPressed, and for modes it also updates the
                // thermostat; the command to the device is sent when onDeviceUpdate fires, through
                // OnModeUpdate.
                modes.onDropDownSelected += OnModeSelected;
                modes.onDeviceUpdate += OnModeUpdate;
            }

            if (hvacDevice.displayFan)
            {
                if (isTesting)
                {
                    fanModes.onConsole += onConsole;
                }

                fanModes.onException += onException;
                fanModes.onDropDownSelected += OnFanModeSelected;
                fanModes.onDeviceUpdate += OnFanModeUpdate;
            }

            if (hvacDevice.displaySwing)
            {
                if (isTesting)
                {
                    swingMode.onConsole += onConsole;
                }

                swingMode.onException += onException;
                swingMode.onDropDownSelected += OnSwingModeSelected;
                swingMode.onDeviceUpdate += OnSwingModeUpdate;
            }

            if (hvacDevice.displaySmart)
            {
                if (isTesting)
                {
                    smartMode.onConsole += onConsole;
                }

                smartMode.onException += onException;
                smartMode.onDropDownSelected += OnSmartModeSelected;
                smartMode.onDeviceUpdate += OnSmartModeUpdate;
            }

            if (hvacDevice.displaySync)
            {
                if (isTesting)
                {
                    sync.onConsole += onConsole;
                }

                sync.onException += onException;
                sync.onButtonPressed += OnSyncButtonPress;
            }
        }

        public override void establishAttributes()
        {
            onConsole?.Invoke(string.Format("{0}\t{1}\tHVAC::establishAttributes\tHas UI is {2}", "\t\t", Name, device.hasUi));
            thermostat?.establishAttributes();
            // The four drop-downs are registered under the same "Hvac Control" label.
            modes?.establishAttributes("Hvac Control");
            fanModes?.establishAttributes("Hvac Control");
            swingMode?.establishAttributes("Hvac Control");
            smartMode?.establishAttributes("Hvac Control");
            sync?.establishAttributes();
        }

        public override void retrieveAttributes()
        {
            onConsole?.Invoke(string.Format("{0}\t{1}\tHVAC::retrieveAttributes\tisDevice is {2}", "\t\t", Name, isDevice));
            thermostat?.retrieveAttributes();
            // Each drop-down is seeded with the device's current value for that setting, so its
            // initial selection matches the device.
            modes?.retrieveAttributes(hvacDevice.currentMode);
            fanModes?.retrieveAttributes(hvacDevice.currentFanMode);
            swingMode?.retrieveAttributes(hvacDevice.currentSwing);
            smartMode?.retrieveAttributes(hvacDevice.currentSmart);
            sync?.retrieveAttributes();
        }

        public override void establishProperties()
        {
            onConsole?.Invoke("\t\t" + Name + "\tHVAC::establishProperties");
            // The thermostat range comes from the device's min, max and step. Each drop-down's
            // options are the keys of the matching dictionary on the device, not its values.
            thermostat?.establishProperties(hvacDevice.min, hvacDevice.max, hvacDevice.step);
            modes?.establishProperties(hvacDevice.modes.Keys.ToList());
            fanModes?.establishProperties(hvacDevice.fanModes.Keys.ToList());
            swingMode?.establishProperties(hvacDevice.swingModes.Keys.ToList());
            smartMode?.establishProperties(hvacDevice.smartModes.Keys.ToList());
            sync?.establishProperties();
        }

        public override void establishActions()
        {
            onConsole?.Invoke(string.Format("{0}\t{1}\tHVAC::establishActions\tisDevice is {2}", "\t\t", Name, isDevice));
            thermostat?.establishActions();
            modes?.establishActions();
            fanModes?.establishActions();
            swingMode?.establishActions();
            smartMode?.establishActions();
            sync?.establishActions(false);
        }

        public override void establishEvents()
        {
            onConsole?.Invoke("\t\t" + Name + "\tHVAC::establishEvents");
            thermostat?.establishEvents();
            modes?.establishEvents();
            fanModes?.establishEvents();
            swingMode?.establishEvents();
            smartMode?.establishEvents();
            sync?.establishEvents(false);
            // Set only after every existing part has registered its events.
            isEventsEstablished = true;
        }

        public override string createUI(int indent)
        {
            onConsole?.Invoke(string.Format("{0}\t{1}\tHVAC::createUI: indent = {2}\tHasAuto = {3}", "\t\t", Name, indent, device.hasAuto));
            // Absent parts yield null, which string concatenation treats as empty, so they add no
            // markup. The group begin and end markers are still written even when both drop-downs
            // of a group are absent. Mode and fan share the first group and swing and smart the
            // second, each indented 3 past its group.
            return thermostat?.createUI(indent) +
                CPLLCSDKUIX.uiButtonGroupBegin(indent) +
                modes?.createUI(indent + 3) +
                fanModes?.createUI(indent + 3) +
                CPLLCSDKUIX.uiButtonGroupEnd(indent) +
                CPLLCSDKUIX.uiButtonGroupBegin(indent) +
                swingMode?.createUI(indent + 3) +
                smartMode?.createUI(indent + 3) +
                CPLLCSDKUIX.uiButtonGroupEnd(indent) +
                sync?.createUI(indent);
        }

        public override void initializeUI()
        {
            onConsole?.Invoke("\t\t" + Name + "\tHVAC::initializeUI");
            thermostat?.initializeUI();
            modes?.initializeUI();
            fanModes?.initializeUI();
            swingMode?.initializeUI();
            smartMode?.initializeUI();
            sync?.initializeUI("Syncing", "Sync");
            // updateUI checks this flag, so it runs initializeUI only when it has not yet been
            // run.
            isuiInitialized = true;
        }

        public override void updateDeviceValues()
        {
            onConsole?.Invoke("\t\t" + Name + "\tHVAC::updateDeviceValues");
            thermostat?.updateDeviceValues();
            // Drop-downs are refreshed from the device's current values; the sync button has no
            // device value and is not refreshed here.
            modes?.updateDeviceValues(hvacDevice.currentMode);
            fanModes?.updateDeviceValues(hvacDevice.currentFanMode);
            swingMode?.updateDeviceValues(hvacDevice.currentSwing);
            smartMode?.updateDeviceValues(hvacDevice.currentSmart);
        }

        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke("\t\t" + Name + "\tHVAC::updateUI");

            if (!isuiInitialized)
            {
                initializeUI();
            }

            // All part updates go into one batched property update, and the using block closes the
            // batch even if a part throws.
            using (owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                thermostat?.updateUI();
                modes?.updateUI();
                fanModes?.updateUI();
                swingMode?.updateUI();
                smartMode?.updateUI();
                sync?.updateUI();
            }
        }

        #region Actions

        // Therm
        private void OnSetpointChange()
        {
            onConsole?.Invoke("\t\t" + Name + "\tHVAC::OnSetpointChange");
            onButtonPressed?.Invoke();
            // With no real device attached, the press has already been reported above and nothing
            // is sent.
            if (!hvacDevice.isDevice)
            {
                return;
            }
            // The value is read with the getter that matches the thermostat type chosen in the
            // constructor: double for centigrade, long otherwise.
            hvacDevice.setTargetTemp((hvacDevice.isCentigrade ? thermostat.getDouble() : thermostat.getLong()));
        }

        private void OnHeatChanged()
        {
            onConsole?.Invoke("\t\t" + Name + "\tHVAC::OnHeatChanged");
            onButtonPressed?.Invoke();

            if (!hvacDevice.isDevice)
            {
                return;
            }
            // Same sequence as OnSetpointChange, but the value goes to the heat setpoint; the cool
            // and auto handlers below follow it for their own setpoints.
            hvacDevice.setHeatTemp((hvacDevice.isCentigrade ? thermostat.getDouble() : thermostat.getLong()));
        }

        private void OnCoolChanged()
        {
            onConsole?.Invoke("\t\t" + Name + "\tHVAC::OnCoolChanged");
            onButtonPressed?.Invoke();
            if (!hvacDevice.isDevice)
            {
                return;
            }
            hvacDevice.setCoolTemp((hvacDevice.isCentigrade ? thermostat.getDouble() : thermostat.getLong()));
        }

        private void OnAutoChanged()
        {
            onConsole?.Invoke("\t\t" + Name + "\tHVAC::OnAutoChanged");
            onButtonPressed?.Invoke();
            if (!hvacDevice.isDevice)
            {
                return;
            }
            hvacDevice.setAutoTemp((hvacDevice.isCentigrade ? thermostat.getDouble() : thermostat.getLong()));
        }

        // mode
        private void OnModeSelected(string mode)
        {
            try
            {
                onConsole?.Invoke(string.Format("{0}\t{1}\tHVAC::OnModeSelected: mode = {2}\tisDevice is {3}", "\t\t", Name, mode, device.isDevice));
                // The chosen mode is passed to the thermostat, which is then redrawn; with no
                // thermostat both calls are skipped.
                thermostat?.setMode(mode);
                thermostat?.updateUI();
                onButtonPressed?.Invoke();
            }
            catch (Exception exception)
            {
                // Errors from the thermostat calls or from onButtonPressed listeners are reported
                // through onException rather than thrown.
                onException?.Invoke("\t\t" + Name + "\tHVAC::OnModeSelected: mode = " + mode + "\tRunTime Error", exception);
            }
        }

        private void OnModeUpdate(string mode)
        {
            onConsole?.Invoke("\t\t" + Name + "\tHVAC::OnModeUpdate: mode = " + mode);
            // Runs when the modes drop-down reports a device update and passes the mode name
            // unchanged to the device.
            hvacDevice.sendModeCommand(mode);
        }

        // fan mode

        private void OnFanModeSelected(string mode)
        {
            onConsole?.Invoke("\t\t" + Name + "\tHVAC::OnFanModeSelected: mode = " + mode);
            // Fan, swing and smart selections only report the press; their commands go out from
            // the matching Update handler.
            onButtonPressed?.Invoke();
        }

        private void OnFanModeUpdate(string mode)
        {
            onConsole?.Invoke("\t\t" + Name + "\tHVAC::OnFanModeUpdate: mode = " + mode);
            hvacDevice.sendFanCommand(mode);
        }

        // swing

        private void OnSwingModeSelected(string mode)
        {
            onConsole?.Invoke("\t\t" + Name + "\tHVAC::OnSwingModeSelected: mode = " + mode);
            onButtonPressed?.Invoke();
        }

        private void OnSwingModeUpdate(string mode)
        {
            onConsole?.Invoke("\t\t" + Name + "\tHVAC::OnSwingModeUpdate: mode = " + mode);
            hvacDevice.sendSwingCommand(mode);
        }

        private void OnSmartModeSelected(string mode)
        {
            onConsole?.Invoke("\t\t" + Name + "\tHVAC::OnSmartModeSelected: mode = " + mode);
            onButtonPressed?.Invoke();
        }

        private void OnSmartModeUpdate(string mode)
        {
            onConsole?.Invoke("\t\t" + Name + "\tHVAC::OnSmartModeUpdate: mode = " + mode);
            hvacDevice.sendSmartCommand(mode);
        }

        private void OnSyncButtonPress()
        {
            onConsole?.Invoke("\t\t" + Name + "\tHVAC::OnSyncButtonPress");
            onButtonPressed?.Invoke();
            // device and hvacDevice refer to the same object, so this is the same check the
            // setpoint handlers make.
            if (!device.isDevice)
            {
                return;
            }
            hvacDevice.sync();
        }

        #endregion
    }
} 
