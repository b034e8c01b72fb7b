using System;
using System.Collections.Generic;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// Represents the <see cref="CPLLCSDKExtensionSwitch"/>
    /// </summary>
    public class CPLLCSDKExtensionSwitch
    {
        /// <summary>
        /// Gets or sets the on console action
        /// </summary>
        public Action<string> onConsole;

        /// <summary>
        /// Gets or sets the on exception action
        /// </summary>
        public Action<string, Exception> onException;

        /// <summary>
        /// Represents the <see cref="_owner"/>
        /// </summary>
        private ICPLLCOwner _owner;

        /// <summary>
        /// Represents the <see cref="_switchType"/>
        /// </summary>
        private string _switchType;

        /// <summary>
        /// Represents the <see cref="_func"/>
        /// </summary>
        private handleSwitch _func;

        /// <summary>
        /// Represents the <see cref="_needsSwitch"/>
        /// </summary>
        private bool _needsSwitch;

        /// <summary>
        /// Represents the <see cref="_prIconToggle"/>
        /// </summary>
        private string _prIconToggle;

        /// <summary>
        /// Represents the <see cref="_prLabelToggle"/>
        /// </summary>
        private string _prLabelToggle;

        /// <summary>
        /// Represents the <see cref="_prVisibleToggle"/>
        /// </summary>
        private string _prVisibleToggle;

        /// <summary>
        /// Represents the <see cref="_acTurnOn"/>
        /// </summary>
        private string _acTurnOn;

        /// <summary>
        /// Represents the <see cref="_acTurnOff"/>
        /// </summary>
        private string _acTurnOff;

        /// <summary>
        /// Represents the <see cref="_acToggle"/>
        /// </summary>
        private string _acToggle;

        /// <summary>
        /// Represents the <see cref="_acUiToggle"/>
        /// </summary>
        private string _acUiToggle;

        /// <summary>
        /// Represents the <see cref="_evTurnOn"/>
        /// </summary>
        private string _evTurnOn;

        /// <summary>
        /// Represents the <see cref="_evTurnOff"/>
        /// </summary>
        private string _evTurnOff;

        /// <summary>
        /// Initializes a new instance of the <see cref="CPLLCSDKExtensionSwitch"/> class.
        /// </summary>
        /// <param name="owner"> The owner <see cref="ICPLLCOwner"/> </param>
        /// <param name="switchType"> The switchType <see cref="string"/> </param>
        /// <param name="needsSwitch"> The needsSwitch <see cref="bool"/> </param>
        /// <param name="currentState"> The currentState <see cref="bool"/> </param>
        /// <param name="func"> The func <see cref="handleSwitch"/> </param>
        public CPLLCSDKExtensionSwitch(ICPLLCOwner owner, string switchType, bool needsSwitch, bool currentState, Extension.handleSwitch func)
        {
            this._owner = owner;
            this._switchType = switchType;
            this._func = func;
            this._needsSwitch = needsSwitch;
            // currentState holds the last value the callback returned. The toggle handlers invert
            // it, so it must match the device at construction.
            this.currentState = currentState;

            // Properties
            this.prIconToggle = "toggle:" + this._switchType + ":prIconToggle";
            this.prLabelToggle = "toggle:" + this._switchType + ":prLabelToggle";
            this.prVisibleToggle = "toggle:" + this._switchType + ":prVisibleToggle";

            // Actions
            this.acOn = "toggle:" + this._switchType + ":acTurnOn";
            this.acOff = "toggle:" + this._switchType + ":acTurnOff";
            this.acToggle = "toggle:" + this._switchType + ":acToggle";
            this.acUiToggle = "toggle:" + this._switchType.ToLower() + ":acToggle";

            // Events
            this.evOn = "toggle:" + this._switchType.ToLower() + ":evTurnOn";
            this.evOff = "toggle:" + this._switchType.ToLower() + ":evTurnOff";
        }

        /// <summary>
        /// Gets or sets the prIconToggle <see cref="string"/>
        /// </summary>
        public string prIconToggle
        {
            get { return this._prIconToggle; }
            set { this._prIconToggle = value; }
        }

        /// <summary>
        /// Gets or sets the prLabelToggle<see cref="string"/>
        /// </summary>
        public string prLabelToggle
        {
            get { return this._prLabelToggle; }
            set { this._prLabelToggle = value; }
        }

        /// <summary>
        /// Gets or sets the prVisibleToggle <see cref="string"/>
        /// </summary>
        public string prVisibleToggle
        {
            get { return this._prVisibleToggle; }
            set { this._prVisibleToggle = value; }
        }

        /// <summary>
        /// Gets or sets the acTurnOn <see cref="string"/>
        /// </summary>
        public string acOn
        {
            get { return this._acTurnOn; }
            set { this._acTurnOn = value; }
        }

        /// <summary>
        /// Gets or sets the acTurnOff <see cref="string"/>
        /// </summary>
        public string acOff
        {
            get { return this._acTurnOff; }
            set { this._acTurnOff = value; }
        }

        /// <summary>
        /// Gets or sets the acToggle <see cref="string"/>
        /// </summary>
        public string acToggle
        {
            get { return this._acToggle; }
            set { this._acToggle = value; }
        }

        /// <summary>
        /// Gets or sets the acUiToggle <see cref="string"/>
        /// </summary>
        public string acUiToggle
        {
            get { return this._acUiToggle; }
            set { this._acUiToggle = value; }
        }

        /// <summary>
        /// Gets or sets the evTurnOn <see cref="string"/>
        /// </summary>
        public string evOn
        {
            get { return this._evTurnOn; }
            set { this._evTurnOn = value; }
        }

        /// <summary>
        /// Gets or sets the evTurnOff <see cref="string"/>
        /// </summary>
        public string evOff
        {
            get { return this._evTurnOff; }
            set { this._evTurnOff = value; }
        }

        /// <summary>
        /// Establish the switch Properties
        /// </summary>
        public void establishSwitchProperties()
        {
            onConsole?.Invoke("---- CPLLCSDKExtensionSwitch Establish SwitchProperties ----");
            // #1 Create property - Get Properties
            if (this._needsSwitch == true)
            {
                this._owner.Properties[this.prIconToggle] = new SOLNOTEC.BaseClass.SOLNOTECProperty<string>(_owner.Entity,
                    this.prIconToggle, null, null, null, null, false, true, false);
                this._owner.Properties[this.prLabelToggle] = new SOLNOTEC.BaseClass.SOLNOTECProperty<string>(_owner.Entity,
                    this.prLabelToggle, null, null, null, null, false, true, false);
                this._owner.Properties[this.prVisibleToggle] = new SOLNOTEC.BaseClass.SOLNOTECProperty<bool>(_owner.Entity,
                    this.prVisibleToggle, null, null, null, null, false, true, false);
            }
        }

        /// <summary>
        /// Gets or sets the currentState <see cref="bool"/>
        /// </summary>
        private bool currentState { get; set; }

        /// <summary>
        /// Establish the switch actions
        /// </summary>
        public void establishSwitchActions()
        {
            onConsole?.Invoke("---- CPLLCSDKExtensionSwitch Establish SwitchActions ----");
            // #2 Register Actions ----> TouchPanel
            if (this._needsSwitch == true)
            {
                // The presence of acOn stands for all three panel actions, so a second call adds
                // no further onExecuted handlers.
                if (!this._owner.Actions.ContainsKey(this.acOn))
                {
                    SOLNOTEC.BaseClass.SOLNOTECAction.SQ(_owner.Entity, _owner.Actions, acOn, this._switchType + "acTurnOn")
                        .onExecuted += this.handleAcOn;
                    SOLNOTEC.BaseClass.SOLNOTECAction.SQ(_owner.Entity, _owner.Actions, acOff, this._switchType + "acTurnOff")
                        .onExecuted += this.handleAcOff;

                    SOLNOTEC.BaseClass.SOLNOTECAction.SQ(_owner.Entity, _owner.Actions, acToggle, this._switchType + "acToggle")
                        .onExecuted += this.handleAcToggle;
                }

                // #2 Register Actions ----> Hidden Page Actions
                if (!this._owner.Actions.ContainsKey(this.acUiToggle))
                {
                    SOLNOTEC.BaseClass.SOLNOTECAction.UI(_owner.Entity, _owner.Actions, this.acUiToggle).onExecuted += this.handleUiAcToggle;
                }
            }

        }

        /// <summary>
        /// Establish the switch Events
        /// </summary>
        public void establishSwitchEvents()
        {
            this.onConsole?.Invoke(string.Format("evOn: (isNeeded: ({0}), Event Exists: ({1}))", this._needsSwitch, this._owner.Events.ContainsKey(this.evOff)));
            // #3 Event Action Registration ---->
            if (this._needsSwitch == false || this._owner.Events.ContainsKey(this.evOff))
            {
                return;
            }
            if (this._owner.Events.ContainsKey(this.evOff))
            {
                return;
            }
            // The SDK-facing names carry the state as text, for example "Light-false-evTurnOff".
            this._owner.Events[this.evOff] = new SOLNOTEC.BaseClass.SOLNOTECEvent(_owner.Entity,
                        this.evOff, this._switchType + "-false-evTurnOff",
                        true);
            this._owner.Events[this.evOn] = new SOLNOTEC.BaseClass.SOLNOTECEvent(_owner.Entity,
                        this.evOn, this._switchType + "-true-evTurnOn",
                        true);
        }

        /// <summary>
        /// Gets or sets the currentSwitchState <see cref="int"/>
        /// </summary>
        private int currentSwitchState { get; set; }

        /// <summary>
        /// Handle the desired states based on the state of the controller.
        /// </summary>
        public void switchEventOn()
        {

            if (this.currentSwitchState != 1)
            {
                // This throws if establishSwitchEvents did not run, for example when no switch is
                // needed.
                this._owner.Events[this.evOn].Trigger();
            }

            this.currentSwitchState = 1;
        }

        /// <summary>
        /// Handle the desired states based on the state of the controller.
        /// </summary>
        public void switchEventOff()
        {

            if (this.currentSwitchState != 2)
            {
                this._owner.Events[this.evOff].Trigger();
            }

            this.currentSwitchState = 2;
        }

        /// <summary>
        /// Initiliaze the UI.
        /// </summary>
        public void initializeUI()
        {
            this.onConsole?.Invoke("---- CPLLCSDKExtensionSwitch initializeUI " + this._switchType);
            if (this._needsSwitch == true)
            {
                ((SOLNOTEC.BaseClass.SOLNOTECProperty<bool>)this._owner.Properties[this.prVisibleToggle]).Value = this._needsSwitch;
                ((SOLNOTEC.BaseClass.SOLNOTECProperty<string>)this._owner.Properties[this.prLabelToggle]).Value = this._switchType ?? string.Empty;
            }
        }

        /// <summary>
        /// Refresh the UI
        /// </summary>
        public void updateUI()
        {
            this.onConsole?.Invoke("---- CPLLCSDKExtensionSwitch updateUI prIconToggle: " + this.currentState);
            if (this._needsSwitch == true)
            {
                ((SOLNOTEC.BaseClass.SOLNOTECProperty<string>)this._owner.Properties[this.prIconToggle]).Value = this.currentState ? "On" : "Off";
            }
        }

        /// <summary>
        /// Handle the AcOn Action
        /// </summary>
        /// <param name="value"> The value in a <see cref="string"/> </param>
        /// <param name="e"> The e in a <see cref="IDictionary{string, DriverEntityValue}"/> </param>
        void handleAcOn(string value, IDictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue> e)
        {
            // The state is taken from the callback's return, so a refused command leaves the
            // stored state matching the device.
            this.currentState = this._func(true);
        }

        /// <summary>
        /// Handle the AcOff Action
        /// </summary>
        /// <param name="value"> The value in a <see cref="string"/> </param>
        /// <param name="e"> The e in a <see cref="IDictionary{string, DriverEntityValue}"/> </param>
        void handleAcOff(string value, IDictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue> e)
        {
            this.currentState = this._func(false);
        }

        /// <summary>
        /// Handle the AcToggle Action
        /// </summary>
        /// <param name="value"> The value in a <see cref="string"/> </param>
        /// <param name="e"> The e in a <see cref="IDictionary{string, DriverEntityValue}"/> </param>
        void handleAcToggle(string value, IDictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue> e)
        {
            // The toggle is computed from the stored state rather than a fresh reading of the
            // device.
            this.currentState = this._func(!this.currentState);
        }

        /// <summary>
        /// Handle the UiAcToggle Action
        /// </summary>
        /// <param name="value"> The value in a <see cref="string"/> </param>
        /// <param name="e"> The e in a <see cref="IDictionary{string, DriverEntityValue}"/> </param>
        void handleUiAcToggle(string value, IDictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue> e)
        {
            this.currentState = this._func(!this.currentState);
        }
    }
}
