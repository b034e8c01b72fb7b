namespace SOLNOTEC.SDK.Extension
{
    using SOLNOTEC.BaseClass;
    using Crestron.DeviceDrivers.EntityModel.Data;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Defines the <see cref="CPLLCSDKExtensionUIHVAC" />
    /// </summary>
    public class CPLLCSDKExtensionUIHVAC : CPLLCSDKExtensionUIBase
    {
        /// <summary>
        /// Defines the totalIDs
        /// </summary>
        public const int totalIDs = 5;

        /// <summary>
        /// Gets or sets the onStateChanged
        /// </summary>
        public Action<string, string> onStateChanged;

        /// <summary>
        /// Gets or sets the onButtonPressed
        /// </summary>
        public Action onButtonPressed;

        /// <summary>
        /// Defines the _fbDropdown
        /// </summary>
        private string _fbDropdown;

        /// <summary>
        /// Defines the _fbFan
        /// </summary>
        private string _fbFan;

        /// <summary>
        /// Defines the _prompts
        /// </summary>
        private CPLLCSDKExtensionUIPrompts _prompts;

        /// <summary>
        /// Defines the _temp
        /// </summary>
        private IThermostat _temp;

        /// <summary>
        /// Defines the _dropdownMode
        /// </summary>
        private CPLLCSDKExtensionUIDropDown _dropdownMode;

        /// <summary>
        /// Defines the _dropdownFan
        /// </summary>
        private CPLLCSDKExtensionUIDropDown _dropdownFan;

        /// <summary>
        /// Defines the _dropdownSwing
        /// </summary>
        private CPLLCSDKExtensionUIDropDown _dropdownSwing;

        /// <summary>
        /// Defines the _dropdownSmart
        /// </summary>
        private CPLLCSDKExtensionUIDropDown _dropdownSmart;

        /// <summary>
        /// Defines the _dropdownSync
        /// </summary>
        private CPLLCSDKExtensionUIButton _dropdownSync;

        /// <summary>
        /// Defines the _device
        /// </summary>
        private CPLLCHVACDevice _device;

        /// <summary>
        /// Defines the _rawModes
        /// </summary>
        private List<string> _rawModes;

        /// <summary>
        /// Defines the _rawModesMatch
        /// </summary>
        private List<string> _rawModesMatch;

        /// <summary>
        /// Defines the _rawFanModes
        /// </summary>
        private List<string> _rawFanModes;

        /// <summary>
        /// Defines the _rawFanModesMatch
        /// </summary>
        private List<string> _rawFanModesMatch;

        /// <summary>
        /// Initializes a new instance of the <see cref="CPLLCSDKExtensionUIHVAC"/> class.
        /// </summary>
        /// <param name="owner">The owner<see cref="ICPLLCOwner"/></param>
        /// <param name="device">The device<see cref="CPLLCHVACDevice"/></param>
        /// <param name="id">The id<see cref="int"/></param>
        /// <param name="isList">The isList<see cref="bool"/></param>
        public CPLLCSDKExtensionUIHVAC(ICPLLCOwner owner, CPLLCHVACDevice device, int id, bool isList = false)
        {
            // To avoid repetitive calls to Owner for PassthruMethodX, it is initialize right away.
            _ = Owner(owner);

            // Reference to the the device types.
            _ = base.Device(device);

            // To definitively test the template system.
            _ = CoverType(base.Device().coverType);

            // This avoids the primary call to Owner for the root of each object.
            _ = ID(id);
            // Each sub-control takes the next free ID block, so the order of construction below
            // fixes every ID. Reordering or adding a control shifts the IDs of all those after it.
            _ = IsList(isList);

            // The base class and this class each keep their own device reference. This sets the
            // typed HVAC copy, which every Device() call in this class reads.
            Device(device);

            // Call Subclasses
            Prompts(new CPLLCSDKExtensionUIPrompts(Owner(), Device(), id));

            // Invoke HVAC - Thermostat
            if (Device().displayTherm)
            {
                // Centigrade devices get a double-valued thermostat and others a long-valued one.
                // OnTempChanged and its siblings later read the matching getter, getDouble or
                // getLong.
                if (Device().isCentigrade)
                {
                    Thermostat(new CPLLCSDKExtensionUIThermostat<double>(Owner(), Device(), id));
                }
                else
                {
                    Thermostat(new CPLLCSDKExtensionUIThermostat<long>(Owner(), Device(), id));
                }

                // Advance the ID past the thermostat's block. For example, a start id of 100 with
                // a thermostat totalIDs of 5 leaves 105 for the mode dropdown.
                id += Thermostat().totalIDs;
            }

            // Invoke HVAC - Drop Downs
            if (Device().displayModes)
            {
                // A control is only built when its display flag is set. Every later use goes
                // through a null-conditional call or the same flag, so an absent control is
                // skipped.
                DropdownMode(new CPLLCSDKExtensionUIDropDown(Owner(), Device(), HVACConstants.modeStr, id));
                // Each dropdown reserves its own totalIDs block. Skipping a hidden control means
                // the IDs that follow move down.
                id += DropdownMode().totalIDs;
            }

            if (Device().displayFan)
            {
                DropdownFan(new CPLLCSDKExtensionUIDropDown(Owner(), Device(), HVACConstants.fanStr, id));
                id += DropdownFan().totalIDs;
            }

            // Not all devices have swing mode.
            if (Device().displaySwing)
            {
                // This passes the constructor argument rather than Device(). Both refer to the
                // same object here.
                DropdownSwing(new CPLLCSDKExtensionUIDropDown(Owner(), device, HVACConstants.swingStr, id));
                id += DropdownSwing().totalIDs;
            }

            // Not all devices have smart mode.
            if (Device().displaySmart)
            {
                DropdownSmart(new CPLLCSDKExtensionUIDropDown(Owner(), device, HVACConstants.smartStr, id));
                id += DropdownSmart().totalIDs;
            }

            // Custom Button
            if (Device().displaySync)
            {
                // The sync button is built from a fixed description. Its feedback "Synced" and
                // icon "Active" are the same values passed to initializeUI later.
                SDKUIObjects.CPLLCSDKUIXButton button = new SDKUIObjects.CPLLCSDKUIXButton()
                {
                    active = true,
                    icon = "Active",
                    text = "Sync Device",
                    uiFeedback = "Synced",
                    uiText = "Sync Device",
                    noAttributes = true,
                };
                DropdownSync(new CPLLCSDKExtensionUIButton(Owner(), Device(), button, id));
                // The sync button takes a single ID, not a totalIDs block.
                id++;
            }
        }

        /// <summary>
        /// The FBDropdown
        /// </summary>
        /// <returns>The <see cref="string"/></returns>
        private string FBDropdown()
        {
            return _fbDropdown;
        }

        /// <summary>
        /// The FBDropdown
        /// </summary>
        /// <param name="fbDropdown">The fbDropdown<see cref="string"/></param>
        private void FBDropdown(string fbDropdown)
        {
            _fbDropdown = fbDropdown;
        }

        /// <summary>
        /// The FBFan
        /// </summary>
        /// <returns>The <see cref="string"/></returns>
        private string FBFan()
        {
            return _fbFan;
        }

        /// <summary>
        /// The FBFan
        /// </summary>
        /// <param name="fbFan">The fbFan<see cref="string"/></param>
        private void FBFan(string fbFan)
        {
            _fbFan = fbFan;
        }

        /// <summary>
        /// The getFB
        /// </summary>
        /// <returns>The <see cref="string"/></returns>
        public string getFB()
        {
            // This returns the thermostat label and throws if displayTherm was false, because no
            // thermostat was built.
            return Thermostat().getLabel();
        }

        /// <summary>
        /// The getLabel
        /// </summary>
        /// <returns>The <see cref="string"/></returns>
        public string getLabel()
        {
            return Thermostat().getLabel();
        }

        /// <summary>
        /// Gets or sets the Name
        /// </summary>
        public override string Name
        {
            get
            {
                return DeviceName();
            }

            set
            {
                _ = DeviceName(value);
            }
        }

        /// <summary>
        /// The Prompts
        /// </summary>
        /// <returns>The <see cref="CPLLCSDKExtensionUIPrompts"/></returns>
        private CPLLCSDKExtensionUIPrompts Prompts()
        {
            return _prompts;
        }

        /// <summary>
        /// The Prompts
        /// </summary>
        /// <param name="prompts">The prompts<see cref="CPLLCSDKExtensionUIPrompts"/></param>
        private void Prompts(CPLLCSDKExtensionUIPrompts prompts)
        {
            _prompts = prompts;
        }

        /// <summary>
        /// The Thermostat
        /// </summary>
        /// <returns>The <see cref="IThermostat"/></returns>
        private IThermostat Thermostat()
        {
            return _temp;
        }

        /// <summary>
        /// The Thermostat
        /// </summary>
        /// <param name="thermostat">The thermostat<see cref="IThermostat"/></param>
        private void Thermostat(IThermostat thermostat)
        {
            _temp = thermostat;
        }

        /// <summary>
        /// The DropdownMode
        /// </summary>
        /// <returns>The <see cref="CPLLCSDKExtensionUIDropDown"/></returns>
        private CPLLCSDKExtensionUIDropDown DropdownMode()
        {
            return _dropdownMode;
        }

        /// <summary>
        /// The DropdownMode
        /// </summary>
        /// <param name="dropdownMode">The dropdownMode<see cref="CPLLCSDKExtensionUIDropDown"/></param>
        private void DropdownMode(CPLLCSDKExtensionUIDropDown dropdownMode)
        {
            _dropdownMode = dropdownMode;
        }

        /// <summary>
        /// The DropdownFan
        /// </summary>
        /// <returns>The <see cref="CPLLCSDKExtensionUIDropDown"/></returns>
        private CPLLCSDKExtensionUIDropDown DropdownFan()
        {
            return _dropdownFan;
        }

        /// <summary>
        /// The DropdownFan
        /// </summary>
        /// <param name="dropdownFan">The dropdownFan<see cref="CPLLCSDKExtensionUIDropDown"/></param>
        private void DropdownFan(CPLLCSDKExtensionUIDropDown dropdownFan)
        {
            _dropdownFan = dropdownFan;
        }

        /// <summary>
        /// The DropdownSwing
        /// </summary>
        /// <returns>The <see cref="CPLLCSDKExtensionUIDropDown"/></returns>
        private CPLLCSDKExtensionUIDropDown DropdownSwing()
        {
            return _dropdownSwing;
        }

        /// <summary>
        /// The DropdownSwing
        /// </summary>
        /// <param name="dropdownSwing">The dropdownSwing<see cref="CPLLCSDKExtensionUIDropDown"/></param>
        private void DropdownSwing(CPLLCSDKExtensionUIDropDown dropdownSwing)
        {
            _dropdownSwing = dropdownSwing;
        }

        /// <summary>
        /// The DropdownSmart
        /// </summary>
        /// <returns>The <see cref="CPLLCSDKExtensionUIDropDown"/></returns>
        private CPLLCSDKExtensionUIDropDown DropdownSmart()
        {
            return _dropdownSmart;
        }

        /// <summary>
        /// The DropdownSmart
        /// </summary>
        /// <param name="dropdownSmart">The dropdownSmart<see cref="CPLLCSDKExtensionUIDropDown"/></param>
        private void DropdownSmart(CPLLCSDKExtensionUIDropDown dropdownSmart)
        {
            _dropdownSmart = dropdownSmart;
        }

        /// <summary>
        /// The DropdownSync
        /// </summary>
        /// <returns>The <see cref="CPLLCSDKExtensionUIButton"/></returns>
        private CPLLCSDKExtensionUIButton DropdownSync()
        {
            return _dropdownSync;
        }

        /// <summary>
        /// The DropdownSync
        /// </summary>
        /// <param name="dropdownSync">The dropdownSync<see cref="CPLLCSDKExtensionUIButton"/></param>
        private void DropdownSync(CPLLCSDKExtensionUIButton dropdownSync)
        {
            _dropdownSync = dropdownSync;
        }

        /// <summary>
        /// The Device
        /// </summary>
        /// <returns>The <see cref="CPLLCHVACDevice"/></returns>
        private CPLLCHVACDevice Device()
        {
            return _device;
        }

        /// <summary>
        /// The Device
        /// </summary>
        /// <param name="device">The device<see cref="CPLLCHVACDevice"/></param>
        private void Device(CPLLCHVACDevice device)
        {
            _device = device;
        }

        /// <summary>
        /// The RawModes
        /// </summary>
        /// <returns>The <see cref="List{string}"/></returns>
        private List<string> RawModes()
        {
            return _rawModes;
        }

        /// <summary>
        /// The RawModes
        /// </summary>
        /// <param name="rawModes">The rawModes<see cref="List{string}"/></param>
        private void RawModes(List<string> rawModes)
        {
            _rawModes = rawModes;
        }

        /// <summary>
        /// The RawModesMatch
        /// </summary>
        /// <returns>The <see cref="List{string}"/></returns>
        private List<string> RawModesMatch()
        {
            return _rawModesMatch;
        }

        /// <summary>
        /// The RawModesMatch
        /// </summary>
        /// <param name="rawModesMatch">The rawModesMatch<see cref="List{string}"/></param>
        private void RawModesMatch(List<string> rawModesMatch)
        {
            _rawModesMatch = rawModesMatch;
        }

        /// <summary>
        /// The RawFanModes
        /// </summary>
        /// <returns>The <see cref="List{string}"/></returns>
        private List<string> RawFanModes()
        {
            return _rawFanModes;
        }

        /// <summary>
        /// The RawFanModes
        /// </summary>
        /// <param name="rawFanModes">The rawFanModes<see cref="List{string}"/></param>
        private void RawFanModes(List<string> rawFanModes)
        {
            _rawFanModes = rawFanModes;
        }

        /// <summary>
        /// The RawFanModesMatch
        /// </summary>
        /// <returns>The <see cref="List{string}"/></returns>
        private List<string> RawFanModesMatch()
        {
            return _rawFanModesMatch;
        }

        /// <summary>
        /// The RawFanModesMatch
        /// </summary>
        /// <param name="rawFanModesMatch">The rawFanModesMatch<see cref="List{string}"/></param>
        private void RawFanModesMatch(List<string> rawFanModesMatch)
        {
            _rawFanModesMatch = rawFanModesMatch;
        }

        /// <summary>
        /// The Dispose
        /// </summary>
        public override void Dispose()
        {
            // Only the prompts, thermostat, mode and fan children are disposed here.
            onConsole?.Invoke("SOLNOTEC:: [" + Name + "] Instance disposing.");

            Prompts()?.Dispose();
            Thermostat()?.Dispose();
            DropdownMode()?.Dispose();
            DropdownFan()?.Dispose();
        }

        /// <summary>
        /// The Link
        /// </summary>
        /// <param name="isTesting">The isTesting<see cref="bool"/></param>
        public override void Link(bool isTesting = false)
        {
            // The isTesting flag only decides whether console output is forwarded to the children.
            // Exception forwarding is always wired.
            onConsole?.Invoke(string.Format("SOLNOTEC:: [{0}:Link] Entity [{1}]; isTesting [{2}]", GetType().Name, Name, isTesting));

            if (isTesting)
            {
                // Prompts are always constructed, so this is not null-guarded the way the optional
                // controls are.
                Prompts().onConsole += onConsole;
            }

            Prompts().onException += onException;

            // Handlers are only attached under the same display flag that gated construction.
            // Without the guard, a missing control would throw a NullReferenceException.
            if (Device().displayTherm)
            {
                if (isTesting)
                {
                    Thermostat().onConsole += onConsole;
                }

                Thermostat().onException += onException;

                // There are four setpoint events. Each one forwards only the setpoint it names to
                // the device.
                Thermostat().onSetpointChanged += OnTempChanged;
                Thermostat().onHeatSetpointChanged += OnHeatTempChanged;
                Thermostat().onCoolSetpointChanged += OnCoolTempChanged;
                Thermostat().onAutoSetpointChanged += OnAutoTempChanged;
            }

            if (Device().displayModes)
            {
                if (isTesting)
                {
                    DropdownMode().onConsole += onConsole;
                }

                DropdownMode().onException += onException;

                // Selecting a mode updates the thermostat's mode locally. The device command is
                // sent separately, through onDeviceUpdate.
                DropdownMode().onDropDownSelected += SetDropdownHVAC;
                DropdownMode().onDeviceUpdate += SendInternalHVAC;
            }

            if (Device().displayFan)
            {
                if (isTesting)
                {
                    DropdownFan().onConsole += onConsole;
                }

                DropdownFan().onException += onException;

                // Fan selection only raises onButtonPressed. The fan command itself goes out
                // through SendInternalFan.
                DropdownFan().onDropDownSelected += OnButtonPressed;
                DropdownFan().onDeviceUpdate += SendInternalFan;
            }

            if (Device().displaySwing)
            {
                if (isTesting)
                {
                    // Swing, smart and sync use their fields directly, but they are guarded by the
                    // same display flags as construction.
                    _dropdownSwing.onConsole += onConsole;
                }

                _dropdownSwing.onException += onException;

                _dropdownSwing.onDropDownSelected += OnSwingSelected;
                _dropdownSwing.onDeviceUpdate += SendInternalSwing;
            }

            if (Device().displaySmart)
            {
                if (isTesting)
                {
                    _dropdownSmart.onConsole += onConsole;
                }

                _dropdownSmart.onException += onException;

                _dropdownSmart.onDropDownSelected += OnSmartSelected;
                _dropdownSmart.onDeviceUpdate += SendInternalSmart;
            }

            if (Device().displaySync)
            {
                if (isTesting)
                {
                    _dropdownSync.onConsole += onConsole;
                }

                _dropdownSync.onException += onException;

                _dropdownSync.onButtonPressed += OnButtonPressed;
            }
        }

        /// <summary>
        /// The establishAttributes
        /// </summary>
        public override void establishAttributes()
        {
            // Every dropdown, including fan, swing and smart, is given the Modes label.
            onConsole?.Invoke(string.Format("SOLNOTEC:: [{0}:EstablishAttributes] Entity [{1}]; HasUIAttributes [{2}]", GetType().Name, Name, Device().hasUi));

            // Null-conditional calls skip controls that were not built, so each step tolerates any
            // combination of display flags.
            Thermostat()?.establishAttributes();
            DropdownMode()?.establishAttributes(Constants.Label.Modes);
            DropdownFan()?.establishAttributes(Constants.Label.Modes);
            DropdownSwing()?.establishAttributes(Constants.Label.Modes);
            DropdownSmart()?.establishAttributes(Constants.Label.Modes);
            DropdownSync()?.establishAttributes();
        }

        /// <summary>
        /// The retrieveAttributes
        /// </summary>
        public override void retrieveAttributes()
        {
            onConsole?.Invoke(string.Format("SOLNOTEC:: [{0}:RetrieveAttributes] Entity [{1}]; UIAttribute [{2}]", GetType().Name, Name, UIAttribute()));

            Thermostat()?.retrieveAttributes();
            DropdownMode()?.retrieveAttributes(Device().currentMode);
            DropdownFan()?.retrieveAttributes(Device().currentFanMode);
            DropdownSwing()?.retrieveAttributes(Device().currentSwing);
            DropdownSmart()?.retrieveAttributes(Device().currentSmart);
            DropdownSync()?.retrieveAttributes();
        }

        /// <summary>
        /// The establishProperties
        /// </summary>
        public override void establishProperties()
        {
            onConsole?.Invoke("SOLNOTEC:: [" + Name + "] Establish Properties.");

            // Setpoint bounds and step come from the device. The dropdown option lists are the
            // device's dictionary keys, in dictionary order.
            Thermostat()?.establishProperties(Device().min, Device().max, Device().step);
            DropdownMode()?.establishProperties(Device().modes.Keys.ToList());
            DropdownFan()?.establishProperties(Device().fanModes.Keys.ToList());
            DropdownSwing()?.establishProperties(Device().swingModes.Keys.ToList());
            DropdownSmart()?.establishProperties(Device().smartModes.Keys.ToList());
            DropdownSync()?.establishProperties();
        }

        /// <summary>
        /// The establishActions
        /// </summary>
        public override void establishActions()
        {
            onConsole?.Invoke(string.Format("SOLNOTEC:: [{0}:EstablishActions] Entity [{1}]; UIAttribute [{2}]", GetType().Name, Name, UIAttribute()));

            Thermostat()?.establishActions();
            DropdownMode()?.establishActions(true);
            DropdownFan()?.establishActions(true);
            DropdownSwing()?.establishActions(true);
            DropdownSmart()?.establishActions(true);
            // The sync button differs from the dropdowns by the flags passed here and to
            // establishEvents.
            DropdownSync()?.establishActions(false, true, true);
        }

        /// <summary>
        /// The establishEvents
        /// </summary>
        public override void establishEvents()
        {
            onConsole?.Invoke("SOLNOTEC:: [" + Name + "] Establish Events.");

            Thermostat()?.establishEvents();
            DropdownMode()?.establishEvents();
            DropdownFan()?.establishEvents();
            DropdownSwing()?.establishEvents();
            DropdownSmart()?.establishEvents();
            DropdownSync()?.establishEvents(false, false, true);
            // Properties are flagged as present only after every child has registered its events.
            HasProperties(true);
        }

        /// <summary>
        /// The createUI
        /// </summary>
        /// <param name="indent">The indent<see cref="int"/></param>
        /// <returns>The <see cref="string"/></returns>
        public override string createUI(int indent)
        {
            onConsole?.Invoke(string.Format("SOLNOTEC:: [{0}:CreateUI] Entity [{1}]; ident [{2}]; hasIcon [{3}]", GetType().Name, Name, indent, Device().hasAuto));
            // The layout puts the thermostat first, then one button group with mode and fan, and a
            // second group with swing and smart. The sync button comes last. Dropdowns are
            // indented 3 deeper than their group. A missing child adds nothing, because
            // concatenating null gives an empty string.
            return Thermostat()?.createUI(indent) + SDKUIObjects.CPLLCSDKUIX.uiButtonGroupBegin(indent) + DropdownMode()?.createUI(indent + 3) + DropdownFan()?.createUI(indent + 3) + SDKUIObjects.CPLLCSDKUIX.uiButtonGroupEnd(indent) + SDKUIObjects.CPLLCSDKUIX.uiButtonGroupBegin(indent) + DropdownSwing()?.createUI(indent + 3) + DropdownSmart()?.createUI(indent + 3) + SDKUIObjects.CPLLCSDKUIX.uiButtonGroupEnd(indent) + DropdownSync()?.createUI(indent, true, true);
        }

        /// <summary>
        /// The initializeUI
        /// </summary>
        public override void initializeUI()
        {
            onConsole?.Invoke("SOLNOTEC:: [" + Name + "] Initializing UI FeedBack.");

            Thermostat()?.initializeUI();
            DropdownMode()?.initializeUI();
            DropdownFan()?.initializeUI();
            DropdownSwing()?.initializeUI();
            DropdownSmart()?.initializeUI();
            // These must match the button's initial uiFeedback and icon set in the constructor.
            DropdownSync()?.initializeUI("Synced", "Active");
            IsInitialized(true);
        }

        /// <summary>
        /// The updateDeviceValues
        /// </summary>
        public override void updateDeviceValues()
        {
            onConsole?.Invoke("SOLNOTEC:: [" + Name + "] Inital values from Device.");
            Thermostat()?.updateDeviceValues();
            DropdownMode()?.updateDeviceValues(Device().currentMode);
            DropdownFan()?.updateDeviceValues(Device().currentFanMode);
            DropdownSwing()?.updateDeviceValues(Device().currentSwing);
            DropdownSmart()?.updateDeviceValues(Device().currentSmart);
        }

        /// <summary>
        /// Updates the UI per ICPLLCOwner.
        /// </summary>
        /// <param name="visible">The visible<see cref="bool"/></param>
        /// <param name="enabled">The enabled<see cref="bool"/></param>
        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke("SOLNOTEC:: [" + Name + "] Update the UI.");
            // Lazy initialization means the first updateUI also sets the initial UI feedback.
            if (!IsInitialized())
            {
                initializeUI();
            }

            // Batching means the property changes from every child are published together rather
            // than one at a time.
            using (Owner().Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                Thermostat()?.updateUI();
                DropdownMode()?.updateUI();
                DropdownFan()?.updateUI();
                DropdownSwing()?.updateUI();
                DropdownSmart()?.updateUI();
                DropdownSync()?.updateUI();
            }
        }

        /// <summary>
        /// The OnTempChanged
        /// </summary>
        private void OnTempChanged()
        {
            onConsole?.Invoke("SOLNOTEC:: [" + Name + "] Temp Changed.");

            // onButtonPressed fires even when isDevice is false, so listeners are notified without
            // any device command.
            onButtonPressed?.Invoke();

            if (Device().isDevice)
            {
                // The value type must match the thermostat built in the constructor, double for
                // centigrade and long otherwise.
                Device().setTargetTemp(Device().isCentigrade ? Thermostat().getDouble() : Thermostat().getLong());
            }
        }

        /// <summary>
        /// The OnHeatTempChanged
        /// </summary>
        private void OnHeatTempChanged()
        {
            onConsole?.Invoke("SOLNOTEC:: [" + Name + "] Temp Changed.");

            onButtonPressed?.Invoke();

            if (Device().isDevice)
            {
                Device().setHeatTemp(Device().isCentigrade ? Thermostat().getDouble() : Thermostat().getLong());
            }
        }

        /// <summary>
        /// The OnCoolTempChanged
        /// </summary>
        private void OnCoolTempChanged()
        {
            onConsole?.Invoke("SOLNOTEC:: [" + Name + "] Temp Changed.");

            onButtonPressed?.Invoke();

            if (Device().isDevice)
            {
                Device().setCoolTemp(Device().isCentigrade ? Thermostat().getDouble() : Thermostat().getLong());
            }
        }

        /// <summary>
        /// The OnAutoTempChanged
        /// </summary>
        private void OnAutoTempChanged()
        {
            onConsole?.Invoke("SOLNOTEC:: [" + Name + "] Temp Changed.");

            onButtonPressed?.Invoke();

            if (Device().isDevice)
            {
                Device().setAutoTemp(Device().isCentigrade ? Thermostat().getDouble() : Thermostat().getLong());
            }
        }

        /// <summary>
        /// The SetDropdownHVAC
        /// </summary>
        /// <param name="str">The str<see cref="string"/></param>
        private void SetDropdownHVAC(string str)
        {
            try
            {
                onConsole?.Invoke(string.Format("SOLNOTEC:: [{0}:SetDropdownHVAC] Entity [{1}]; Value [{2}]; isDevice [{3}]", GetType().Name, Name, str, Device().isDevice));

                // Only the local thermostat mode and UI change here. No device command is sent
                // from this handler.
                Thermostat()?.setMode(str);
                Thermostat()?.updateUI();
                onButtonPressed?.Invoke();
            }
            catch (Exception ex)
            {
                // Any failure from the thermostat is reported through onException instead of
                // propagating to the caller.
                onException?.Invoke("SOLNOTEC:: [" + Name + "] [" + str + "] Feedback to FusionOperator failed.", ex);
            }
        }

        /// <summary>
        /// The SendInternalHVAC
        /// </summary>
        /// <param name="str">The str<see cref="string"/></param>
        private void SendInternalHVAC(string str)
        {
            onConsole?.Invoke("SOLNOTEC:: [" + Name + "] Device Updating: " + str);
            Device().sendModeCommand(str);
        }

        /// <summary>
        /// The OnButtonPressed
        /// </summary>
        /// <param name="str">The str<see cref="string"/></param>
        private void OnButtonPressed(string str)
        {
            onConsole?.Invoke("SOLNOTEC:: [" + Name + "] Input value changing to: " + str);
            onButtonPressed?.Invoke();
        }

        /// <summary>
        /// The SendInternalFan
        /// </summary>
        /// <param name="str">The str<see cref="string"/></param>
        private void SendInternalFan(string str)
        {
            onConsole?.Invoke("SOLNOTEC:: [" + Name + "] Device Updating: " + str);
            Device().sendFanCommand(str);
        }

        /// <summary>
        /// The OnSwingSelected
        /// </summary>
        /// <param name="str">The str<see cref="string"/></param>
        private void OnSwingSelected(string str)
        {
            onConsole?.Invoke("SOLNOTEC:: [" + Name + "] Swing value changing to: " + str);
            onButtonPressed?.Invoke();
        }

        /// <summary>
        /// The SendInternalSwing
        /// </summary>
        /// <param name="str">The str<see cref="string"/></param>
        private void SendInternalSwing(string str)
        {
            onConsole?.Invoke("SOLNOTEC:: [" + Name + "] Device Updating: " + str);
            Device().sendSwingCommand(str);
        }

        /// <summary>
        /// The OnSmartSelected
        /// </summary>
        /// <param name="str">The str<see cref="string"/></param>
        private void OnSmartSelected(string str)
        {
            onConsole?.Invoke("SOLNOTEC:: [" + Name + "] Smart value changing to: " + str);
            onButtonPressed?.Invoke();
        }

        /// <summary>
        /// The SendInternalSmart
        /// </summary>
        /// <param name="str">The str<see cref="string"/></param>
        private void SendInternalSmart(string str)
        {
            onConsole?.Invoke("SOLNOTEC:: [" + Name + "] Device Updating: " + str);
            Device().sendSmartCommand(str);
        }

        /// <summary>
        /// The OnButtonPressed
        /// </summary>
        private void OnButtonPressed()
        {
            onConsole?.Invoke("SOLNOTEC:: [" + Name + "] Button Pressed.");
            onButtonPressed?.Invoke();

            // The press is announced to listeners before the isDevice check. Only a device
            // instance triggers sync.
            if (!Device().isDevice)
            {
                return;
            }

            Device().sync();
        }
    }
}
