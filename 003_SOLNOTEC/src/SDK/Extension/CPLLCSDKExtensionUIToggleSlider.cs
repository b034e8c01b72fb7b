using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using System;
using System.Collections.Generic;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// Slider with an on/off toggle over a numeric range of type T. Only long and double get range,
    /// restore and property handling; for any other T the range is (0,0,0) and restore is skipped.
    /// </summary>
    public class CPLLCSDKExtensionUIToggleSlider<T> : CPLLCSDKExtensionUIBase
    {
        #region Constants
        private string _sliderType;
        private string _sliderUnits;
        private string _sliderScale;
        #endregion
        
        #region Events
        public Action<T> onSliderChanged;
        #endregion
        
        #region Variables
        /// <summary>
        /// One id is reserved by default; callers may change it through totalIDs.
        /// </summary>
        private int _totalIDs = 1;
        private T _sliderValue;
        private string _prSliderRange;
        private string _prSliderToggle;
        private string _prSliderValue;
        private string _prSliderVisible;
        private string _prSliderLabel;
        private string _prSliderSecondary;
        private string _prSliderEnable;
        private string _ioSliderSave;
        private string _acSliderGet;
        private string _acSliderSet;
        private string _acSliderToggle;
        private T _sliderMinValue;
        private T _sliderMaxValue;
        private T _sliderScaleValue; // Defines the amount added on Increases/Decreases
        #endregion
        
        #region Constructors
        public CPLLCSDKExtensionUIToggleSlider(
            ICPLLCOwner owner
            , string sliderType
            , string sliderUnits
            , int id
        )
            : base()
        {
            this.owner = owner;
            this._sliderType = sliderType;
            this._sliderUnits = sliderUnits;
            // The slider type doubles as the name, and all property, io and action names are built
            // from it.
            this.name = this._sliderType;
            this.idStart = id;

            // With a slider type of "Speed" this gives "prSpeedToggleSliderRange"; the other names
            // follow the same pattern.
            this.prSliderRange = String.Format("pr{0}ToggleSliderRange", name);
            this.prSliderToggle = String.Format("pr{0}ToggleSliderToggle", name);
            this.prSliderValue = String.Format("pr{0}ToggleSliderValue", name);
            this.prSliderVisible = String.Format("pr{0}ToggleSliderVisible", name);
            this.prSliderLabel = String.Format("pr{0}ToggleSliderLabel", name);
            this.prSliderSecondary = String.Format("pr{0}ToggleSliderSecondary", name);
            this.prSliderEnable = String.Format("pr{0}ToggleSliderEnable", name);
            this.ioSliderSave = String.Format("io{0}ToggleSliderSave", name);
            this.acSliderGet = String.Format("ac{0}ToggleSliderGet", name);
            this.acSliderSet = String.Format("ac{0}ToggleSliderSet", name);
            this.acSliderToggle = String.Format("ac{0}ToggleSliderToggle", name);
            // Resolve scaleValue
            this._sliderScale = _resolveScale(this._sliderUnits);
        }
        #endregion
        
        #region Accessors
        // Backing member variables
        private string _name { get => this._sliderType; set => this._sliderType = value; }
        private string _hintText { get => this._sliderUnits; set => this._sliderUnits = value; }

        /// <summary>
        /// Indicates if is ON or OFF
        /// </summary>
        public bool State => !EqualityComparer<T>.Default.Equals(this.Value, this._sliderMinValue);

        /// <summary>
        /// Accessor for Value and Feedback
        /// </summary>
        /// <value>
        /// Type-safe value of the feedback associated with this class.
        /// </value>
        public T Value { get => this._sliderValue; set => this._sliderValue = value; }

        /// <summary>
        /// Accessor for Total Number of Ids used by this Extension
        /// </summary>
        /// <value>
        /// Number of IDs consumed.
        /// </value>
        public int totalIDs { get { return this._totalIDs; } set { this._totalIDs = value; } }

        /// <summary>
        /// Accessor for the range.
        /// </summary>
        public string prSliderRange { get => this._prSliderRange; set => this._prSliderRange = value; }

        /// <summary>
        /// Accessor for the Toggle state.
        /// </summary>
        public string prSliderToggle { get => this._prSliderToggle; set => this._prSliderToggle = value; }

        /// <summary>
        /// Accessor for the feedback property
        /// </summary>
        /// <value>
        /// Crestron SIMPL# Property Name.
        /// </value>
        public string prSliderValue { get => this._prSliderValue; set => this._prSliderValue = value; }

        /// <summary>
        /// Accessor for Visible.
        /// </summary>
        /// <value>
        /// Crestron SIMPL# Property Name.
        /// </value>
        public string prSliderVisible { get => this._prSliderVisible; set => this._prSliderVisible = value; }

        /// <summary>
        /// Accessor for the label property
        /// </summary>
        /// <value>
        /// Crestron SIMPL# Property Name.
        /// </value>
        public string prSliderLabel { get => this._prSliderLabel; set => this._prSliderLabel = value; }

        /// <summary>
        /// Accessor for the secondary label property
        /// </summary>
        /// <value>
        /// Crestron SIMPL# Property Name.
        /// </value>
        public string prSliderSecondary { get => this._prSliderSecondary; set => this._prSliderSecondary = value; }

        /// <summary>
        /// Accessor for Enable.
        /// </summary>
        /// <value>
        /// Crestron SIMPL# Property Name.
        /// </value>
        public string prSliderEnable { get => this._prSliderEnable; set => this._prSliderEnable = value; }

        /// <summary>
        /// Accessor for the save io property
        /// </summary>
        /// <value>
        /// Crestron SIMPL# InputOutput Name.
        /// </value>
        public string ioSliderSave { get => this._ioSliderSave; set => this._ioSliderSave = value; }

        /// <summary>
        /// Accessor for the get action.
        /// </summary>
        /// <value>
        /// Crestron SIMPL# Action Name.
        /// </value>
        public string acSliderGet { get => this._acSliderGet; set => this._acSliderGet = value; }

        /// <summary>
        /// Accessor for the set action.
        /// </summary>
        /// <value>
        /// Crestron SIMPL# Action Name.
        /// </value>
        public string acSliderSet { get => this._acSliderSet; set => this._acSliderSet = value; }

        /// <summary>
        /// Accessor for the toggle action.
        /// </summary>
        /// <value>
        /// Crestron SIMPL# Action Name.
        /// </value>
        public string acSliderToggle { get => this._acSliderToggle; set => this._acSliderToggle = value; }

        /// <summary>
        /// Accessor for the minimum value
        /// </summary>
        private T _prSliderMinValue { get => this._sliderMinValue; set => this._sliderMinValue = value; }

        /// <summary>
        /// Accessor for the maximum value
        /// </summary>
        private T _prSliderMaxValue { get => this._sliderMaxValue; set => this._sliderMaxValue = value; }

        /// <summary>
        /// Accessor for the step value
        /// </summary>
        private T _prSliderScaleValue { get => this._sliderScaleValue; set => this._sliderScaleValue = value; }
        #endregion
        
        #region Methods
        public override void Dispose()
        {
            this.onConsole?.Invoke($"ðŸ†‚ðŸ…¸ðŸ…¼ðŸ…¿ðŸ…»ðŸ…´ ðŸ†ƒðŸ…¾ðŸ…¶ðŸ…¶ðŸ…»ðŸ…´ ðŸ†‚ðŸ…»ðŸ…¸ðŸ…³ðŸ…´ðŸ†{this._name} ðŸ…³ðŸ…¸ðŸ†‚ðŸ…¿ðŸ…¾ðŸ†‚ðŸ…´ð™³âš¡.ï¸ï¸");
        }

        /// <summary>
        /// Creates the attribute for NVRAM
        /// </summary>
        public void establishAttributes(T start)
        {
            // Seeds the stored value under the save name with the given start value.
            this.owner.nd.addData(this.ioSliderSave, start);
        }

        /// <summary>
        /// [OVERRIDE]
        /// Retrieves attributes from the device
        /// </summary>
        public override void retrieveAttributes()
        {
            this.onConsole?.Invoke($"ðŸ†‚ðŸ…¸ðŸ…¼ðŸ…¿ðŸ…»ðŸ…´ ðŸ†ƒðŸ…¾ðŸ…¶ðŸ…¶ðŸ…»ðŸ…´ ðŸ†‚ðŸ…»ðŸ…¸ðŸ…³ðŸ…´ðŸ†{this._name} ðŸ†ðŸ…´ðŸ†ƒðŸ†ðŸ…¸ðŸ…´ðŸ†…ðŸ…¸ðŸ…½ðŸ…¶ ðŸ…°ðŸ†ƒðŸ†ƒðŸ†ðŸ…¸ðŸ…±ðŸ†„ðŸ†ƒðŸ…´ðŸ†‚âš¡.ï¸ï¸");

            T type = this.Value;
            switch (type)
            {
                case Int64 _:
                    // ChangeType converts back to T; the switch has already ensured T's runtime
                    // type is long here.
                    this.Value = (T)Convert.ChangeType(this.owner.nd.getLong(this.ioSliderSave), typeof(T));
                    break;
                case Double _:
                    this.Value = (T)Convert.ChangeType(this.owner.nd.getDouble(this.ioSliderSave), typeof(T));
                    break;
            }
        }

        /// <summary>
        /// Directly sets the slider value.
        /// <param name="value">
        /// New value
        /// </param>
        /// </summary>
        public void setValue(T value)
        {
            _setValue(value, true);
        }

        /// <summary>
        /// Addes Properties to Device.
        /// </summary>
        public void establishProperties(T min, T max, T step)
        {
            this.onConsole?.Invoke($"ðŸ†‚ðŸ…¸ðŸ…¼ðŸ…¿ðŸ…»ðŸ…´ ðŸ†ƒðŸ…¾ðŸ…¶ðŸ…¶ðŸ…»ðŸ…´ ðŸ†‚ðŸ…»ðŸ…¸ðŸ…³ðŸ…´ðŸ†{this._name} ðŸ…¿ðŸ†ðŸ…¾ðŸ…¿ðŸ…´ðŸ†ðŸ†ƒðŸ…¸ðŸ…´ðŸ†‚ min={min} max={max} step={step}âš¡.ï¸ï¸");

            this._prSliderMinValue = min;
            this._prSliderMaxValue = max;
            this._prSliderScaleValue = step;

            // The fallback range of (0,0,0) is kept when T is neither long nor double.
            DriverEntityValueRange range = new DriverEntityValueRange(0, 0, 0);
            switch(min) {
                case Int64 _:
                    range = new DriverEntityValueRange(
                        (Double)(Int64)(Object)(min)
                        , (Double)(Int64)(Object)(max)
                        , (Double)(Int64)(Object)(step)
                    );
                    break;
                case Double _:
                    range = new DriverEntityValueRange(
                        (Double)(Object)(min)
                        , (Double)(Object)(max)
                        , (Double)(Object)(step)
                    );
                    break;
            };

            // The range property must exist before the value property below, which refers to it by
            // name.
            this.owner.Properties[this.prSliderRange] = new SOLNOTECProperty<DriverEntityValueRange>(
                    owner: this.owner
                    , name: this.prSliderRange
                    , isLogged: false
                );

            this.owner.Properties[this.prSliderRange].Value = range;

            this.owner.Properties[this.prSliderValue] = new SOLNOTECProperty<T>(
                    owner: this.owner
                    , name: this.prSliderValue
                    , range: this.prSliderRange
                    , isLogged: false
                );

            this.owner.Properties[this.prSliderToggle] = new SOLNOTECProperty<bool>(
                    owner: this.owner
                    , name: this.prSliderToggle
                    , isLogged: false
                );

            this.owner.Properties[this.prSliderEnable] = new SOLNOTECProperty<bool>(
                    owner: this.owner
                    , name: this.prSliderEnable
                    , isLogged: false
                );

            this.owner.Properties[this.prSliderVisible] = new SOLNOTECProperty<bool>(
                    owner: this.owner
                    , name: this.prSliderVisible
                    , isLogged: false
                );

            this.owner.Properties[this.prSliderLabel] = new SOLNOTECProperty<string>(
                    owner: this.owner
                    , name: this.prSliderLabel
                    , isLogged: false
                );

            this.owner.Properties[this.prSliderSecondary] = new SOLNOTECProperty<string>(
                    owner: this.owner
                    , name: this.prSliderSecondary
                    , isLogged: false
                );
        }

        /// <summary>
        /// Addes Actions to Device.
        /// </summary>
        public override void establishActions(bool useSQ = false)
        {
            this.onConsole?.Invoke($"ðŸ†‚ðŸ…¸ðŸ…¼ðŸ…¿ðŸ…»ðŸ…´ ðŸ†ƒðŸ…¾ðŸ…¶ðŸ…¶ðŸ…»ðŸ…´ ðŸ†‚ðŸ…»ðŸ…¸ðŸ…³ðŸ…´ðŸ†{this._name} ðŸ…°ðŸ…²ðŸ†ƒðŸ…¸ðŸ…¾ðŸ…½ðŸ†‚âš¡.ï¸ï¸");
            this.onConsole?.Invoke($"{this._acSliderGet} : {this._acSliderSet} : {this._acSliderToggle}");
            SOLNOTECAction.Remove(this.owner, this._acSliderGet);
            if (useSQ)
            {
                SOLNOTECAction.get<T>(
                    owner: this.owner
                    , name: this._acSliderGet
                    , description: $"{this._name} value."
                    , units: this._sliderUnits
                    , range: String.Empty
                    , property: this.prSliderRange
                ).onExecuted += this.acGetHandler;
            }

            SOLNOTECAction.Remove(this.owner, this._acSliderSet);
            SOLNOTECAction.Remove(this.owner, this._acSliderToggle);

            SOLNOTECAction.set<T>(
                    owner: this.owner
                    , name: this._acSliderSet
            ).onExecuted += this.acSetHandler;

            SOLNOTECAction.set<bool>(
                    owner: this.owner
                    , name: this._acSliderToggle
            ).onExecuted += this.acToggleHandler;
        }

        /// <summary>
        /// Processes a new value request
        /// </summary>
        private void _setValue(T value, bool updateExt)
        {
            // Check flags
            if (!this.owner.isLicensed || !this.owner.isEnabled) return;

            // Store value
            this.Value = value;

            // Update properties
            using (this.owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                this.owner.Properties[this.prSliderValue].Value = this.Value;
                this.owner.Properties[this.prSliderToggle].Value = this.State;
                // The secondary label carries the units suffix, for example "50%" for a value of
                // 50 with percent units.
                this.owner.Properties[this.prSliderSecondary].Value = String.Format("{0}{1}", this.Value, this._sliderScale);
                // Save to XIVA
                CPLLCIO.SaveValue(this.owner.Base.ConfigurationController, this.ioSliderSave, $"{this.Value}");

                // When updateExt is false the value is stored and published but listeners are not
                // notified.
                if (updateExt)
                    this.onSliderChanged?.Invoke(this.Value);
                
            }
        }

        /// <summary>
        /// Resolves the scale suffix from the units
        /// </summary>
        private string _resolveScale(string sliderType)
        {
            // Matching ignores case, so "Percent" and "PERCENT" both give "%". Any other unit
            // gives no suffix.
            switch (sliderType.ToLower())
            {
                case "percent":
                    return "%";
                default:
                    return String.Empty;

            }
        }

        /// <summary>
        /// Establishes the feedback and event callbacks.
        /// </summary>
        /// <remarks>
        /// Nothing to do.
        /// </remarks>
        public override void establishEvents()
        {
            this.onConsole?.Invoke($"ðŸ†‚ðŸ…¸ðŸ…¼ðŸ…¿ðŸ…»ðŸ…´ ðŸ†ƒðŸ…¾ðŸ…¶ðŸ…¶ðŸ…»ðŸ…´ ðŸ†‚ðŸ…»ðŸ…¸ðŸ…³ðŸ…´ðŸ†{this._name}ðŸ…´ðŸ†…ðŸ…´ðŸ…½ðŸ†ƒðŸ†‚âš¡.ï¸ï¸"); // Nothing to do
        }

        /// <summary>
        /// Creates the UI Elements for a SMW slider
        /// </summary>
        /// <param name="indent">
        /// Default = 15
        /// </param>
        /// <returns>
        /// String in SMW format, terminated with a new line.
        /// </returns>
        public override string createUI(int indent = 15)
        {
            this.onConsole?.Invoke($"ðŸ†‚ðŸ…¸ðŸ…¼ðŸ…¿ðŸ…»ðŸ…´ ðŸ†ƒðŸ…¾ðŸ…¶ðŸ…¶ðŸ…»ðŸ…´ ðŸ†‚ðŸ…»ðŸ…¸ðŸ…³ðŸ…´ðŸ†{this._name} ðŸ…²ðŸ†ðŸ…´ðŸ…°ðŸ†ƒðŸ…´ âš¡.ï¸ï¸");

            string button = String.Format("{0}Page", this.name);
            // The row is indented three more than requested; the default of 15 gives 18.
            string sUi = CPLLCSDKUIX.uiBeginOfLine(CPLLCSDKUIX.ToggleSlider, (indent + 3));
            sUi += CPLLCSDKUIX.uiId(button);
            sUi += CPLLCSDKUIX.uiLabel(this.prSliderLabel);
            sUi += CPLLCSDKUIX.uiSecondaryLabel(this.prSliderSecondary);
            sUi += CPLLCSDKUIX.uiToggleValue(this.prSliderToggle);
            sUi += CPLLCSDKUIX.uiSliderValue(this.prSliderValue);
            sUi += CPLLCSDKUIX.uiNewLine(40);
            sUi += CPLLCSDKUIX.uiVisible(this.prSliderVisible);
            sUi += CPLLCSDKUIX.uiEnabled(this.prSliderEnable);
            sUi += CPLLCSDKUIX.uiEndofLine(true);
            return sUi;
        }

        /// <summary>
        /// Initializes the UI Elements for a SMW slider.
        /// </summary>
        /// <param name="sliderLabel">
        /// Label of the Slider
        /// </param>
        /// <returns>
        /// None.
        /// </returns>
        public void initializeUI(string sliderLabel)
        {
            this.onConsole?.Invoke($"ðŸ†‚ðŸ…¸ðŸ…¼ðŸ…¿ðŸ…»ðŸ…´ ðŸ†ƒðŸ…¾ðŸ…¶ðŸ…¶ðŸ…»ðŸ…´ ðŸ†‚ðŸ…»ðŸ…¸ðŸ…³ðŸ…´ðŸ†{this._name} âš¡.ï¸ï¸{sliderLabel}");

            this.owner.Properties[this.prSliderLabel].Value = sliderLabel;
            // This label is set without the units suffix; the suffix appears only after the next
            // value change.
            this.owner.Properties[this.prSliderSecondary].Value = String.Format("{0}", this.Value);
            this.owner.Properties[this.prSliderValue].Value = this.Value;
            this.owner.Properties[this.prSliderToggle].Value = this.State;
        }

        /// <summary>
        /// Updates the UI Elements for a SMW slider.
        /// </summary>
        /// <param name="visible">
        /// Shows the slider. Default is true.
        /// </param>
        /// <param name="enabled">
        /// Enables the slider. Default is true.
        /// </param>
        /// <returns>
        /// None.
        /// </returns>
        public override void updateUI(bool visible = true, bool enabled = true)
        {
            this.onConsole?.Invoke($"ðŸ†‚ðŸ…¸ðŸ…¼ðŸ…¿ðŸ…»ðŸ…´ ðŸ†ƒðŸ…¾ðŸ…¶ðŸ…¶ðŸ…»ðŸ…´ ðŸ†‚ðŸ…»ðŸ…¸ðŸ…³ðŸ…´ðŸ† visible({visible}) enabled({enabled}) ðŸ†„ðŸ†ƒðŸ…¸ðŸ…» âš¡.ï¸ï¸");


            // Only the flags change here; value and labels are left untouched.
            this.owner.Properties[this.prSliderEnable].Value = enabled;
            this.owner.Properties[this.prSliderVisible].Value = visible;
        }


        /// <summary>
        /// Get handler.
        /// </summary>
        /// <param name="sUI">
        /// String containing UI tags
        /// </param>
        /// <param name="value">
        /// Dictionary containing the slider value keyed by name.
        /// </param>
        private void acGetHandler(string sUI, IDictionary<string, DriverEntityValue> value)
        {
	        try
	        {                
                this.onConsole?.Invoke($"ðŸ†‚ðŸ…¸ðŸ…¼ðŸ…¿ðŸ…»ðŸ…´ ðŸ†ƒðŸ…¾ðŸ…¶ðŸ…¶ðŸ…»ðŸ…´ ðŸ†‚ðŸ…»ðŸ…¸ðŸ…³ðŸ…´ðŸ†{this._name} ðŸ…¶ðŸ…´ðŸ†ƒ âš¡.ï¸ï¸");
                // The value is looked up under the slider name, not the argument key used by set
                // and toggle. A missing key or wrong type is caught and reported.
                this._setValue(value[this._name].GetValue<T>(), true);
            }
	        catch (Exception e)
	        {
	            this.onException($"ðŸ†‚ðŸ…¸ðŸ…¼ðŸ…¿ðŸ…»ðŸ…´ ðŸ†ƒðŸ…¾ðŸ…¶ðŸ…¶ðŸ…»ðŸ…´ ðŸ†‚ðŸ…»ðŸ…¸ðŸ…³ðŸ…´ðŸ†{this._name} ðŸ…³ðŸ†ðŸ…¸ðŸ†…ðŸ…´ðŸ† âš¡ï¸ï¸", e);
	        }
        }

        /// <summary>
        /// Set handler.
        /// </summary>
        /// <param name="sUI">
        /// String containing UI tags
        /// </param>
        /// <param name="value">
        /// Dictionary containing the slider value.
        /// </param>
        private void acSetHandler(string sUI, IDictionary<string, DriverEntityValue> value)
        {
            // This handler is not wrapped in try, so a missing argument or a type mismatch throws
            // to the caller.
            T r = value[SOLNOTECConfiguration.__XIVA_ENGINE_IO_ACTION_VALUE_ARGUMENT_ONE__].GetValue<T>();
            this.onConsole?.Invoke($"ðŸ†‚ðŸ…¸ðŸ…¼ðŸ…¿ðŸ…»ðŸ…´ ðŸ†ƒðŸ…¾ðŸ…¶ðŸ…¶ðŸ…»ðŸ…´ ðŸ†‚ðŸ…»ðŸ…¸ðŸ…³ðŸ…´ðŸ†{this._name} ðŸ†‚ðŸ…´ðŸ†ƒ{r} âš¡.ï¸ï¸");
            this._setValue(r, true);
        }

        /// <summary>
        /// Toggle handler.
        /// </summary>
        /// <param name="sUI">
        /// String containing UI tags
        /// </param>
        /// <param name="value">
        /// Dictionary containing the slider toggle value.
        /// </param>
        private void acToggleHandler(string sUI, IDictionary<string, DriverEntityValue> value)
        {
            Boolean r = value[SOLNOTECConfiguration.__XIVA_ENGINE_IO_ACTION_VALUE_ARGUMENT_ONE__].GetValue<Boolean>();
            this.onConsole?.Invoke($"ðŸ†‚ðŸ…¸ðŸ…¼ðŸ…¿ðŸ…»ðŸ…´ ðŸ†ƒðŸ…¾ðŸ…¶ðŸ…¶ðŸ…»ðŸ…´ ðŸ†‚ðŸ…»ðŸ…¸ðŸ…³ðŸ…´ðŸ†{this._name} ðŸ…¿ðŸ…¾ðŸ†ƒ{r} âš¡.ï¸ï¸");
            // Toggle moves the slider to an end of the range: on gives max, off gives min. Off
            // gives min, which State reads as off.
            this._setValue(r ? this._prSliderMaxValue : this._prSliderMinValue, true);
        }
        #endregion
    }
}
