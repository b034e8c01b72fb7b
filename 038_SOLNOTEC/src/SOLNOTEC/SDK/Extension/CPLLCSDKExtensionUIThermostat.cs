/*
 * Drives one thermostat tile of a driver UI for an HVAC device, generic over the setpoint type T.
 * Its only handled cases are long, shown as Fahrenheit, and double, shown as Celsius; each branch
 * on type tests the boxed runtime value of _setPointHeat. Setpoints come from the device in
 * updateDeviceValues or from the owner's store in retrieveAttributes, change through actions that
 * call the handle methods, and are pushed to keyed owner properties that the markup from createUI
 * binds to. establishProperties must run before establishActions, createUI and the UI updates,
 * since it creates the properties they cast and sets _units. setMode derives the icon, label,
 * enabled adjusters and on/off events from a mode string.
 */
using Crestron.DeviceDrivers.EntityModel.Data;

using SOLNOTEC.BaseClass;

using System;
using System.Collections.Generic;

namespace SOLNOTEC.SDK.Extension
{
	/// <summary>
	/// Builds on the shared UI extension base, which supplies _owner, _device, _id, onConsole and
	/// _isInitialized used throughout.
	/// </summary>
	public class CPLLCSDKExtensionUIThermostat<T> : CPLLCSDKExtensionUIBase, IThermostat
	{
		/// <summary>
		/// Prefix for console log lines, though some messages spell the class name out instead.
		/// </summary>
		private const string UIX = "CPLLCSDKXUIThermostat";
		private const string adjSetpoint = "Setpoint";
		private const string adjHeatSetpoint = "Set Heat Setpoint";
		private const string adjCoolSetpoint = "Set Cool Setpoint";
		private const string adjAutoSetpoint = "Set Auto Setpoint";

		/// <summary>
		/// The setpoint callbacks run after a setpoint is accepted, inside the batched property
		/// update of the matching handle method.
		/// </summary>
		public Action onHeatSetpointChanged { get; set; }
		public Action onCoolSetpointChanged { get; set; }
		public Action onAutoSetpointChanged { get; set; }
		public Action onSetpointChanged { get; set; }
		/// <summary>
		/// Receives the lower-cased mode from setMode, unless setMode is called with trigger set to
		/// false.
		/// </summary>
		public Action<string> onModeChanged { get; set; }

		/// <summary>
		/// Last event fired: 0 before any, 2 after on, 3 after off, so repeated calls for the same
		/// state fire the event only once.
		/// </summary>
		private int _lastTrigger { get; set; }
		/// <summary>
		/// Set by establishEvents; until then the trigger methods only record _lastTrigger.
		/// </summary>
		private bool _eventsExist { get; set; }

        /// <summary>
        /// Set by changeTemperatureRange and read by the action definitions, the markup's
        /// temperatureunits and the initial current-temperature label.
        /// </summary>
        private string _units { get; set; }

		private string _iconLeft { get; set; }
		private string _iconCenter { get; set; }
		private string _iconLabel { get; set; }

		public T Min { get; set; }
		public T Max { get; set; }
		public T Step { get; set; }
		/// <summary>
		/// Follows the setpoint of the active mode and is rewritten by setMode and the handle
		/// methods, whereas currentTemp holds the measured temperature from the device.
		/// </summary>
		public T Value { get; set; }
        public T currentTemp { get; set; }

        /// <summary>
        /// The same object as _device, kept under its HVAC type to reach targets, modes,
        /// currentMode and useSingleSetPoint.
        /// </summary>
        private CPLLCHVACDevice _localDevice { get; set; }

		/// <summary>
		/// Besides holding the setpoint, this field's runtime type picks the long or double branch
		/// in every type switch; with T as long or double its default value already matches, so the
		/// switches work before any value is loaded.
		/// </summary>
		private T _setPointHeat { get; set; }
		private T _setPointCool { get; set; }
		private T _setPointAuto { get; set; }

		/// <summary>
		/// Lower-cased mode last passed to setMode.
		/// </summary>
		private string _setPointMode { get; set; }
		public string getIcon() { return _iconCenter; }
		public string getLabel() { return _iconLabel; }
		/// <summary>
		/// A long Value converts to double exactly, while a double Value converts to Int64 by
		/// rounding to nearest with ties to even, so 2.5 gives 2.
		/// </summary>
		public Double getDouble() { return Convert.ToDouble(Value); }
		public Int64 getLong() { return Convert.ToInt64(Value); }


		public int totalIDs { get; set; } = 1;

		/// <summary>
		/// The device is kept twice: as _device for logging and the save-state choice, and as
		/// _localDevice for its thermostat members.
		/// </summary>
		public CPLLCSDKExtensionUIThermostat(ICPLLCOwner owner, CPLLCHVACDevice device, int id)
		{
			_owner = owner;
			_device = device;
			_id = id;
			_localDevice = device;
		}
		/// <summary>
		/// Releases nothing; it only logs.
		/// </summary>
		public override void Dispose()
		{
            //*********************
            //	DEBUG

            this.onConsole?.Invoke($"CPLLCSDKExtensionUIThermostat[{_device.coverType}] Dispose");
        }
        //---------------------------------------------------------------
        //	StoreIndex
        //---------------------------------------------------------------
        private string saveHeat()
        {
            // Keys for the owner's nd store; _id is padded to three digits, so id 7 gives
            // "007thHeatSave".
            return $"{_id:000}thHeatSave";
        }
        private string saveCool()
        {
            return $"{_id:000}thCoolSave";
        }
        private string saveAuto()
        {
            return $"{_id:000}thAutoSave";
        }
        private string saveMode()
        {
            return $"{_id:000}thModeSave";
        }
        //---------------------------------------------------------------
        //	Attributes
        //---------------------------------------------------------------
        public override void establishAttributes()
        {
			//*********************
			//	INDEX

			double tempHeat = _localDevice.targetTempHeat;
			double tempCool = _localDevice.targetTempCool;
			double tempAuto = _localDevice.targetTempAuto;

			string newMode = _localDevice.currentMode;

            this.onConsole?.Invoke($"{UIX}[{_device.coverType}] establishAttributes H:{tempHeat} C:{tempCool} A:{tempAuto} M:{newMode}");

			//*********************
			//	STORE
			switch (this._setPointHeat)
			{
				// The long branch truncates each target with a cast, so 21.7 is stored as 21; the
				// double branch stores the values unchanged.
				case long _:
                    {
                        this.onConsole?.Invoke($"{UIX}[{_device.coverType}] long {tempHeat}:{tempCool}:{tempAuto} &&&&&&&&&&&&&&&&&&&&&&&&&");
						_owner.nd.addData<long>(this.saveHeat(), (long)tempHeat);
						_owner.nd.addData<long>(this.saveCool(), (long)tempCool);
						_owner.nd.addData<long>(this.saveAuto(), (long)tempAuto);
					}
					break;
				case double _:
                    {
                        this.onConsole?.Invoke($"{UIX}[{_device.coverType}] double {tempHeat}:{tempCool}:{tempAuto} &&&&&&&&&&&&&&&&&&&&&&&&&&");
						_owner.nd.addData<double>(this.saveHeat(), tempHeat);
						_owner.nd.addData<double>(this.saveCool(), tempCool);
						_owner.nd.addData<double>(this.saveAuto(), tempAuto);
					}
					break;
			}
            // The mode is stored in every case; if T matches neither branch, no setpoints are
            // stored.
            _owner.nd.addData<string>(this.saveMode(), newMode);

        }
        //---------------------------------------------------------------
        public override void retrieveAttributes()
        {
			//*********************
			//	DEBUG
			this.onConsole?.Invoke($"{UIX}[{_device.coverType}] retrieveAttributes");

			// useSaveState picks the values written by establishAttributes; otherwise the live
			// device values are read.
			string newMode = _device.useSaveState ? _owner.nd.getString(this.saveMode()) : _localDevice?.currentMode;

			switch (this._setPointHeat)
			{
				case long _:
					{
						// Casting the device target to long truncates it, matching what
						// establishAttributes stores.
						var tempHeat = _device.useSaveState ? _owner.nd.getLong(this.saveHeat()) : ((long)_localDevice?.targetTempHeat);
						var tempCool = _device.useSaveState ? _owner.nd.getLong(this.saveCool()) : ((long)_localDevice?.targetTempCool);
						var tempAuto = _device.useSaveState ? _owner.nd.getLong(this.saveAuto()) : ((long)_localDevice?.targetTempAuto);

						// ChangeType turns the value back into T without loss, because T's runtime
						// type is the one this branch matched.
						_setPointHeat = (T)Convert.ChangeType(tempHeat, typeof(T));
						_setPointCool = (T)Convert.ChangeType(tempCool, typeof(T));
						_setPointAuto = (T)Convert.ChangeType(tempAuto, typeof(T));
					}
					break;
				case double _:
					{
						var tempHeat = _device.useSaveState ? _owner.nd.getDouble(this.saveHeat()) : _localDevice?.targetTempHeat;
						var tempCool = _device.useSaveState ? _owner.nd.getDouble(this.saveCool()) : _localDevice?.targetTempCool;
						var tempAuto = _device.useSaveState ? _owner.nd.getDouble(this.saveAuto()) : _localDevice?.targetTempAuto;

						_setPointHeat = (T)Convert.ChangeType(tempHeat, typeof(T));
						_setPointCool = (T)Convert.ChangeType(tempCool, typeof(T));
						_setPointAuto = (T)Convert.ChangeType(tempAuto, typeof(T));
					}
					break;
			}
			// setMode refreshes Value, icons and enabled adjusters from the loaded setpoints and
			// fires onModeChanged and the on/off event.
			setMode(newMode);

		}
        //---------------------------------------------------------------
        //	Properties
        //---------------------------------------------------------------
        private string thermoRangeH()
		{
			// Property keys share the three-digit id prefix; they are both the names registered
			// with the owner and the brace placeholders in the createUI markup.
			return $"{_id:000}thRH";
		}
		private string thermoRangeC()
		{
			return $"{_id:000}thRC";
		}
		private string thermoHeat()
		{
			return $"{_id:000}thHeat";
		}
		private string thermoCool()
		{
			return $"{_id:000}thCool";
		}
		private string thermoAuto()
		{
			return $"{_id:000}thAuto";
		}
		private string thermoValue()
		{
			return $"{_id:000}thValue";
		}
		private string thermoVisible()
		{
			return $"{_id:000}thVisible";
		}
		private string thermoLabel()
		{
			return $"{_id:000}thLabel";
		}
		private string enabledHeat()
		{
			return $"{_id:000}thEnabledHeat";
		}
		private string enabledCool()
		{
			return $"{_id:000}thEnabledCool";
		}
		private string enabledAuto()
		{
			return $"{_id:000}thEnabledAuto";
		}
		private string iconLeft()
		{
			return $"{_id:000}thIconLeft";
		}
		private string iconMode()
		{
			return $"{_id:000}thIconMode";
		}
		private string title()
		{
			return $"{_id:000}thTitle";
		}
        public void establishProperties(double min, double max, double step)
        {
            this.onConsole?.Invoke($"{UIX}[{_device.coverType}] establishProperties {min}:{max}:{step}");
            // The range properties must exist before changeTemperatureRange casts and writes them.
            _owner.Properties[thermoRangeH()] = new SOLNOTECProperty<DriverEntityValueRange>(_owner.Entity, thermoRangeH());
			_owner.Properties[thermoRangeC()] = new SOLNOTECProperty<DriverEntityValueRange>(_owner.Entity, thermoRangeC());

			// This also sets _units, which the actions and the markup read later.
			changeTemperatureRange(min, max, step);

			_owner.Properties[iconLeft()] = new SOLNOTECProperty<string>(_owner.Entity, iconLeft());
			_owner.Properties[iconMode()] = new SOLNOTECProperty<string>(_owner.Entity, iconMode());

			_owner.Properties[title()] = new SOLNOTECProperty<string>(_owner.Entity,title());
			// Heat, auto and the current-temperature value use the heat range; only cool uses the
			// shifted cool range.
			_owner.Properties[thermoHeat()] = new SOLNOTECProperty<T>(_owner.Entity, thermoHeat(), thermoRangeH());
			_owner.Properties[thermoCool()] = new SOLNOTECProperty<T>(_owner.Entity, thermoCool(), thermoRangeC());
			_owner.Properties[thermoAuto()] = new SOLNOTECProperty<T>(_owner.Entity, thermoAuto(), thermoRangeH());

			_owner.Properties[enabledHeat()] = new SOLNOTECProperty<bool>(_owner.Entity, enabledHeat());
			_owner.Properties[enabledCool()] = new SOLNOTECProperty<bool>(_owner.Entity, enabledCool());
			_owner.Properties[enabledAuto()] = new SOLNOTECProperty<bool>(_owner.Entity, enabledAuto());

			_owner.Properties[thermoValue()] = new SOLNOTECProperty<T>(_owner.Entity, thermoValue(), thermoRangeH());
			_owner.Properties[thermoVisible()] = new SOLNOTECProperty<bool>(_owner.Entity, thermoVisible());
			_owner.Properties[thermoLabel()] = new SOLNOTECProperty<string>(_owner.Entity, thermoLabel());
        }
        /// <summary>
        /// Builds the heat and cool ranges, with cool shifted one unit up: min 60, max 90, step 1
        /// give heat 60 to 90 and cool 61 to 91. A long T truncates the bounds and sets Fahrenheit,
        /// and a double T keeps them and sets Celsius. If T matches neither, both ranges stay 0, 0,
        /// 0 and _units is left unchanged.
        /// </summary>
        private void changeTemperatureRange(double min, double max, double step)
		{
			DriverEntityValueRange rh = new DriverEntityValueRange(0,0,0);
			DriverEntityValueRange rc = new DriverEntityValueRange(0, 0, 0);

			switch (this._setPointHeat)
			{
				case long _:
					{
						long _min = (long)min;
						long _max = (long)max;
						long _step = (long)step;
						rh = new DriverEntityValueRange(_min, _max, _step);
						rc = new DriverEntityValueRange(_min+1, _max+1, _step);

						_units = "Fahrenheit";
					}
					break;
				case double _:
					{
						double _min = min;
						double _max = max;
						double _step = step;
						rh = new DriverEntityValueRange(_min, _max, _step);
						rc = new DriverEntityValueRange(_min + 1, _max + 1, _step);

						_units = "Celsius";
					}
					break;
			}

			((SOLNOTECProperty<DriverEntityValueRange>)_owner.Properties[thermoRangeH()]).Value = rh;
			((SOLNOTECProperty<DriverEntityValueRange>)_owner.Properties[thermoRangeC()]).Value = rc;
		}
		//---------------------------------------------------------------
		//	Actions
		//---------------------------------------------------------------
		private string actionGet()
		{
			return $"{_id:000}thGet";
		
		}
		private string actionGetHeat()
		{
			// Get and set action ids put the word first, so id 7 gives "get007thHeat" and
			// "set007thHeat".
			return $"get{_id:000}thHeat";
		}
		private string actionSetHeat()
		{
			return $"set{_id:000}thHeat";
		}
		private string actionGetCool()
		{
			return $"get{_id:000}thCool";
		}
		private string actionSetCool()
		{
			return $"set{_id:000}thCool";
		}
		private string actionGetAuto()
		{
			return $"get{_id:000}thAuto";
		}
		private string actionSetAuto()
		{
			return $"set{_id:000}thAuto";
		}
		/// <summary>
		/// Each action is removed by id before it is added, so a repeated call re-creates it, and a
		/// get action whose mode is no longer listed stays removed.
		/// </summary>
		public override	void establishActions()
		{
			//*********************
			//	DEBUG
			this.onConsole?.Invoke($"{UIX}[{_device.coverType}] establishActions");

			//*********************
			//	ACTION
			SOLNOTECAction.Remove(_owner.Entity, _owner.Actions, this.actionGetHeat());
			// Separate heat and cool adjusters exist only on devices with two setpoints that list
			// that mode; single-setpoint devices use the auto adjuster alone.
			if (this._localDevice.modes.ContainsKey("Heat") && !this._localDevice.useSingleSetPoint)
			{
				SOLNOTECAction.get<T>(_owner.Entity, _owner.Actions, 
				   this.actionGetHeat()
				 , adjHeatSetpoint
				 , adjHeatSetpoint
				 , this._units
				 , this.thermoRangeH()
				)
					.onExecuted +=
						(a, v) =>
						{
							//*****************
							//	DEBUG
							this.onConsole?.Invoke($"{UIX}[{_device.coverType}] actionGetHeat");

							//*****************
							//	TARGET
							T tempHeat = v[adjHeatSetpoint].GetValue<T>();
							// The value is read under the same key the action was defined with.
							this.handleHeatSetpoint(tempHeat);
						};
			}
			SOLNOTECAction.Remove(_owner.Entity, _owner.Actions, this.actionGetCool());
			if (this._localDevice.modes.ContainsKey("Cool") && !this._localDevice.useSingleSetPoint)
			{
				SOLNOTECAction.get<T>(_owner.Entity, _owner.Actions, 
				   this.actionGetCool()
				 , adjCoolSetpoint
				 , adjCoolSetpoint
				 , this._units
				 , this.thermoRangeC()
				)
					.onExecuted +=
						(a, v) =>
						{
							//****************
							//	DEBUG
							this.onConsole?.Invoke($"{UIX}[{_device.coverType}] actionGetCool");

							//*************
							//	TARGET
							T tempCool = v[adjCoolSetpoint].GetValue<T>();
							this.handleCoolSetpoint(tempCool);
						};
			}
			SOLNOTECAction.Remove(_owner.Entity, _owner.Actions, this.actionGetAuto());
			// Offered for an Auto mode or for any single-setpoint device, where this one setpoint
			// serves every mode.
			if (this._localDevice.modes.ContainsKey("Auto") || this._localDevice.useSingleSetPoint)
			{
				// On a single-setpoint device the label drops the word Auto, while the parameter
				// key stays adjAutoSetpoint so the handler below still finds it.
				string adjLabel = "Set " + (_localDevice.useSingleSetPoint?"":"Auto") + " Setpoint";
				SOLNOTECAction.get<T>(_owner.Entity, _owner.Actions, 
				   this.actionGetAuto()
				 , adjLabel
				 , adjAutoSetpoint
				 , this._units
				 , this.thermoRangeH()
				)
					.onExecuted +=
						(a, v) =>
						{
							//****************
							//	DEBUG
							this.onConsole?.Invoke($"{UIX}[{_device.coverType}] actionGetAuto");
							//*****************
							//	TEMP
							T tempAuto = v[adjAutoSetpoint].GetValue<T>();
							this.handleAutoSetpoint(tempAuto);
						};
			}
			SOLNOTECAction.Remove(_owner.Entity, _owner.Actions, this.actionSetHeat());
			// Set actions are registered for all three setpoints whatever the modes, and each
			// reads its value from the "value" parameter.
			SOLNOTECAction.set<T>(_owner.Entity, 
				_owner.Actions, 
				this.actionSetHeat()
			).onExecuted +=
				(a, v) =>
				{
					this.handleHeatSetpoint(v["value"].GetValue<T>());
				};
			SOLNOTECAction.Remove(_owner.Entity, _owner.Actions, this.actionSetCool());
			SOLNOTECAction.set<T>(_owner.Entity, 
				_owner.Actions, 
				this.actionSetCool()
			).onExecuted +=
				(a, v) =>
				{
					this.handleCoolSetpoint(v["value"].GetValue<T>());
				};
			SOLNOTECAction.Remove(_owner.Entity, _owner.Actions, this.actionSetAuto());
			SOLNOTECAction.set<T>(_owner.Entity, 
				_owner.Actions, 
				this.actionSetAuto()
			).onExecuted +=
				(a, v) =>
				{
					this.handleAutoSetpoint(v["value"].GetValue<T>());
				};
		}
        //---------------------------------------------------------------
        private void handleHeatSetpoint(T value)
		{
			//*****************
			//	DEBUG
			this.onConsole?.Invoke($"{UIX}[{_device.coverType}] setHeat {value}");
			
			// Requests are logged but dropped while the owner is unlicensed or disabled; nothing
			// is stored or pushed.
			if(!_owner.isLicensed || !_owner.isEnabled) { return; } 

			_setPointHeat = value;
			// Value follows the last adjusted setpoint, whichever mode is active.
			this.Value = this._setPointHeat;

			// Saved as text through the configuration controller, apart from the nd store that
			// establishAttributes writes.
			CPLLCIO.SaveValue(_owner.Base.ConfigurationController, this.saveHeat(), $"{this._setPointHeat}");

            // The callback runs inside the batch, so any property changes it makes go out together
            // with the new setpoint.
            using (this._owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<T>)_owner.Properties[this.thermoHeat()]).Value = _setPointHeat;
                //	ADDITIONAL ACTION
                this.onHeatSetpointChanged?.Invoke();
            }
		}
		//-------------------------
		private void handleCoolSetpoint(T value)
		{
			//***************
			//	DEBUG
			this.onConsole?.Invoke($"{UIX}[{_device.coverType}] setCool {value}");

			if(!_owner.isLicensed || !_owner.isEnabled) { return; } 

			_setPointCool = value;
			this.Value = _setPointCool;

			CPLLCIO.SaveValue(_owner.Base.ConfigurationController, this.saveCool(), $"{this._setPointCool}");

            using (this._owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<T>)_owner.Properties[this.thermoCool()]).Value = _setPointCool;
                //	ADDITIONAL ACTION
                this.onCoolSetpointChanged?.Invoke();
            }
        }
        //-------------------------
        private void handleAutoSetpoint(T value)
		{
			this.onConsole?.Invoke($"{UIX}[{_device.coverType}] setAuto {value}");
			if(!_owner.isLicensed || !_owner.isEnabled) { return; } 

			_setPointAuto = value;
			this.Value = _setPointAuto;

			CPLLCIO.SaveValue(_owner.Base.ConfigurationController, this.saveAuto(), $"{this._setPointAuto}");

            using (this._owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<T>)_owner.Properties[this.thermoAuto()]).Value = _setPointAuto;
                //	ADDITIONAL ACTION
                this.onAutoSetpointChanged?.Invoke();
            }
        }
		//---------------------------------------------------------------
		//	Events
		//---------------------------------------------------------------
		private string ceIsOn()
		{
			// Event ids, for example "ce007on" for id 7.
			return $"ce{_id:000}on";

		}
		private string ceIsOff()
		{
			return $"ce{_id:000}off";
		}
		public override	void establishEvents()
		{
			//*********************
			//	DEBUG
			this.onConsole?.Invoke($"CPLLCSDKExtensionUIThermostat[{_device.coverType}] establishEvents");

			// Any earlier event with the same id is removed before the new one is stored.
			SOLNOTECEvent.Remove(_owner.Entity, _owner.Events, this.ceIsOn());
			_owner.Events[this.ceIsOn()] = new SOLNOTECEvent(_owner.Entity, this.ceIsOn(), "is On");

			SOLNOTECEvent.Remove(_owner.Entity, _owner.Events, this.ceIsOff());
			_owner.Events[this.ceIsOff()] = new SOLNOTECEvent(_owner.Entity, this.ceIsOff(), "is Off");
			
			_eventsExist = true;
		}
        //---------------------------------------------------------------
        private void triggerOn()
		{
			//*****************
			//	DEBUG
			this.onConsole?.Invoke($"{UIX}[{_device.coverType}] triggerOn");

			// Fires only on a change of state once events exist; _lastTrigger is updated either
			// way, so an on state reached before establishEvents fires "is On" only after an off
			// state has come between.
			if( (this._lastTrigger != 2) && this._eventsExist )
			{
				_owner.Events[this.ceIsOn()].Trigger();
			}
			this._lastTrigger = 2;
		}
		//-------------------------
		private void triggerOff()
		{
			//*****************
			//	DEBUG
			this.onConsole?.Invoke($"{UIX}[{_device.coverType}] triggerOff");

			if( (this._lastTrigger != 3) && this._eventsExist )
			{
				_owner.Events[this.ceIsOff()].Trigger();
			}
			this._lastTrigger = 3;
		}
        //---------------------------------------------------------------
        //	User Interface
        //---------------------------------------------------------------
        public override String createUI(int indent)
        {
            //*************
            //	DEBUG
            this.onConsole?.Invoke($"{UIX}[{_device.coverType}] createUi U:[{this._units}]");

            // Each brace placeholder names an owner property created by establishProperties; only
            // the units are written as literal text, so they must be set before this runs. The
            // last thermostat line closes the element, and a hidden test button follows it.
            return
				CPLLCSDKUIX.uiBeginOfLine("thermostat", indent)
                + CPLLCSDKUIX.uiId($"th{_id:000}")
                + "toplefticon=\"{" + this.iconLeft() + "}\"  title=\"{" + this.title() + "}\" "
                + CPLLCSDKUIX.uiEndofLine(false)
                // -----
                + CPLLCSDKUIX.uiBeginOfLine(indent + 3)
                + "setpointheat=\"{" + this.thermoHeat() + "}\" heatmodeenabled=\"{" + this.enabledHeat() + "}\""
                + CPLLCSDKUIX.uiEndofLine(false)
                // -----
                + CPLLCSDKUIX.uiBeginOfLine(indent + 3)
                + "setpointcool=\"{" + this.thermoCool() + "}\" coolmodeenabled=\"{" + this.enabledCool() + "}\""
                + CPLLCSDKUIX.uiEndofLine(false)
                // -----
                + CPLLCSDKUIX.uiBeginOfLine(indent + 3)
                + "setpointauto=\"{" + this.thermoAuto() + "}\" automodeenabled=\"{" + this.enabledAuto() + "}\""
                + CPLLCSDKUIX.uiEndofLine(false)
                // -----
                + CPLLCSDKUIX.uiBeginOfLine(indent + 3)
                + "currenttemperature=\"{" + this.thermoValue() + "}\" currenttemperaturelabel=\"{" + this.thermoLabel() + "}\" temperatureunits=\""+this._units+"\""
                + CPLLCSDKUIX.uiEndofLine(false)
                // -----
                + CPLLCSDKUIX.uiBeginOfLine(indent + 3)
                + "modeicon=\"{" + this.iconMode() + "}\" visible=\"{" + this.thermoVisible() + "}\""
                + CPLLCSDKUIX.uiEndofLine(true)
                // -----
                + CPLLCSDKUIX.uiBeginOfLine("button", indent)
                + CPLLCSDKUIX.uiId($"bu{_id:000}")
                + "icon=\"icRemoteButtonRed\" label=\"Test\" visible=\"false\" "
                + CPLLCSDKUIX.uiEndofLine(true);
        }
        //---------------------------------------------------------------
        //	Interface
        //---------------------------------------------------------------
        public void setMode( String mode, bool trigger = true)
		{
			//*****************
			//	DEBUG
			this.onConsole?.Invoke($"{UIX}[{_device.coverType}] setMode [{mode}]");

			// Stored lower-case, so matching ignores case, while the default branch still shows
			// the mode in its given casing.
			_setPointMode = mode.ToLower();
			switch (_setPointMode)
			{
				case "off":
					_iconCenter = "icClimateDisabled";
					_iconLabel = "Off";
					enableMode();
					break;
				case "heat":
					_iconCenter = "icHeatingRegular";
					_iconLabel = "^Heat";
					// On a single-setpoint device, heat and cool both show the auto setpoint.
					Value = _localDevice.useSingleSetPoint ? _setPointAuto : _setPointHeat;
					enableMode(heat: true);
					break;
				case "cool":
					_iconCenter = "icCoolingRegular";
					_iconLabel = "^Cool";
					Value = _localDevice.useSingleSetPoint ? _setPointAuto : _setPointCool;
					enableMode(cool: true);
					break;
				case "fan":
					_iconCenter = "icFanOn";
					_iconLabel = "^Fan";
						// Off, fan and unknown modes leave Value as it was and disable every
						// adjuster.
						enableMode();
					break;
				case "dry":
					_iconCenter = "icHumidifying";
					_iconLabel = "^Dehumidifying";
					// Dry reuses the heat setpoint and the heat adjuster.
					Value = _localDevice.useSingleSetPoint ? _setPointAuto : _setPointHeat;
					enableMode(heat: true);
					break;
				case "dual":
                    {
                        switch (this._setPointHeat)
                        {
                            case long _:
                                // The value is unboxed through object because T cannot be cast to
                                // long directly; this branch runs only when T is long.
                                long _tempHeat = (long)(object)_setPointHeat;
                                long _tempCool = (long)(object)_setPointCool;
								
                                // In Dual mode, cool must stay above heat. When heat is equal or
                                // higher, cool is set one unit above heat. For example, heat 24
                                // and cool 22 becomes cool 25. The new value is saved and pushed,
                                // but heat is left alone.
                                if (_tempHeat >= _tempCool)
                                {
									_tempCool = _tempHeat + 1;
                                    this._setPointCool = (T)(object)_tempCool;
                                    CPLLCIO.SaveValue(this._owner.Base.ConfigurationController, saveCool(), $"{this._setPointCool}");
                                    ((SOLNOTECProperty<T>)this._owner.Properties[this.thermoCool()]).Value = this._setPointCool;
                                }
                                break;
                            case double _:
                                // The same rule for double: heat 22.5 and cool 22.5 become cool
                                // 23.5.
                                double _curHeat = (double)(object)this._setPointHeat;
                                double _curCool = (double)(object)this._setPointCool;
                                if (_curHeat >= _curCool)
                                {
                                    _curCool = _curHeat + 1;
                                    this._setPointCool = (T)(object)_curCool;
                                    CPLLCIO.SaveValue(this._owner.Base.ConfigurationController, this.saveCool(), $"{this._setPointCool}");
                                    ((SOLNOTECProperty<T>)this._owner.Properties[this.thermoCool()]).Value = this._setPointCool;
                                }
                                break;
                        }

                        this._iconCenter = "icClimateRegular";
                        this._iconLabel = "Dual";
                        // Heat and cool adjusters are requested; on a single-setpoint device
                        // enableMode turns this into auto only.
                        this.enableMode(true, true, false);
                    }
                    break;
                case "auto":
					_iconCenter = "icClimateRegular";
					_iconLabel = "Auto";
					this.Value = this._setPointAuto;
					this.enableMode(auto: true);
					break;
				default:
					_iconCenter = "icClimateRegular";
					_iconLabel = mode;
					enableMode();
					break;
			}
			//*************
			//	STORE
			CPLLCIO.SaveValue(_owner.Base.ConfigurationController, this.saveMode(), this._setPointMode ?? "");

			//*************
			//	Post store if there is new info.
			if (trigger) { 
				// With trigger set to false, as updateDeviceValues uses it, only this callback is
				// skipped; the on/off events below still fire on a change.
				this.onModeChanged?.Invoke(this._setPointMode);
			}
			
			// Every mode other than off counts as on.
			if (_setPointMode == "off")
			{
				triggerOff();
			}
			else
			{
				triggerOn();
			}

		}
        /// <summary>
        /// A single-setpoint device never enables heat or cool and enables auto whenever any
        /// adjuster is requested. For example, heat true on such a device gives false, false, true,
        /// while with no adjuster requested, as for off or fan, all three stay false.
        /// </summary>
        private void enableMode( bool heat = false, bool cool = false, bool auto = false)
		{
			//*****************
			//	DEBUG
			this.onConsole?.Invoke($"{UIX}[{_device.coverType}] enableMode {heat}:{cool}:{auto}");

			bool _heat = heat;
			bool _cool = cool;
			bool _auto = false;
			if (_localDevice.useSingleSetPoint)
			{
				_heat = false;
				_cool = false;
			}
			if (heat || cool || auto)
			{
				_auto = auto || this._localDevice.useSingleSetPoint;
			}
			
			((SOLNOTECProperty<bool>)_owner.Properties[this.enabledHeat()]).Value = _heat;
			((SOLNOTECProperty<bool>)_owner.Properties[this.enabledCool()]).Value = _cool;
			((SOLNOTECProperty<bool>)_owner.Properties[this.enabledAuto()]).Value = _auto;
        }

		//---------------------------------------------------------------
		public override void initializeUI()
		{
			//***************
			//	DEBUG
			this.onConsole?.Invoke($"{UIX}[{_device.coverType}] initializeUI {this._units} {this.Value}");

			((SOLNOTECProperty<string>)this._owner.Properties[this.thermoLabel()]).Value = this._units;
			((SOLNOTECProperty<T>)this._owner.Properties[this.thermoValue()]).Value = this.Value;

			((SOLNOTECProperty<T>)this._owner.Properties[this.thermoHeat()]).Value = this._setPointHeat;
			((SOLNOTECProperty<T>)this._owner.Properties[this.thermoCool()]).Value = this._setPointCool;
			((SOLNOTECProperty<T>)this._owner.Properties[this.thermoAuto()]).Value = this._setPointAuto;

			// The label starts as the units and the value as Value, and updateUI later overwrites
			// both with the mode label and currentTemp; the flag keeps updateUI from running this
			// again.
			this._isInitialized = true;
		}
		//-------------------------
		public override void updateDeviceValues()
		{
            this.onConsole?.Invoke("&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&");
			//*****************
			//	DEBUG
			this.onConsole?.Invoke($"{UIX}[{_device.coverType}] updateDeviceValues  ***{this._localDevice.targetTempAuto}***"	);

			//*********************
			//	UPDATE
			this.currentTemp = (T)Convert.ChangeType(this._localDevice.currentTemp, typeof(T));
			// ChangeType to long rounds to nearest with ties to even, so 21.5 gives 22 and 22.5
			// gives 22, unlike the truncating casts in establishAttributes and retrieveAttributes.
			this._setPointAuto = (T)Convert.ChangeType(this._localDevice.targetTempAuto, typeof(T));
			this._setPointHeat = (T)Convert.ChangeType(this._localDevice.targetTempHeat, typeof(T));
			this._setPointCool = (T)Convert.ChangeType(this._localDevice.targetTempCool, typeof(T));

			// Refreshes the mode state from the device without calling onModeChanged.
			setMode(this._localDevice.currentMode, false);
		}
		//-------------------------
		public override void updateUI(bool visible = true, bool enabled = true)
		{
			//*****************
			//	DEBUG
			this.onConsole?.Invoke($"{UIX}[{_device.coverType}] updateUI {Value}:{visible}");

            // The first update runs initializeUI, so callers need not call it first.
            if (!this._isInitialized) { this.initializeUI(); }

			((SOLNOTECProperty<bool>)this._owner.Properties[this.thermoVisible()]).Value = visible;

			((SOLNOTECProperty<T>)this._owner.Properties[this.thermoValue()]).Value = this.currentTemp;

			((SOLNOTECProperty<T>)this._owner.Properties[this.thermoHeat()]).Value = this._setPointHeat;
			((SOLNOTECProperty<T>)this._owner.Properties[this.thermoCool()]).Value = this._setPointCool;
			((SOLNOTECProperty<T>)this._owner.Properties[this.thermoAuto()]).Value = this._setPointAuto;

			// Icon and label are those last set by setMode and are null before it has run. They
			// also go to the owner's shared mainIcon, mainStatus and pinCode properties, which
			// establishProperties does not create, so the owner's Properties must already hold
			// them as string properties.
			String icon = this.getIcon();
			String label = this.getLabel();

			((SOLNOTECProperty<string>)this._owner.Properties[this.iconLeft()]).Value = icon;
			((SOLNOTECProperty<string>)this._owner.Properties[this.iconMode()]).Value = icon;
			((SOLNOTECProperty<string>)this._owner.Properties[this.thermoLabel()]).Value = label;

			((SOLNOTECProperty<string>)this._owner.Properties[this.title()]).Value = label;

			//********
			//	secondary views
			((SOLNOTECProperty<string>)this._owner.Properties["mainIcon"]).Value = icon;
			((SOLNOTECProperty<string>)this._owner.Properties["mainStatus"]).Value = label;

			((SOLNOTECProperty<string>)this._owner.Properties["pinCode"]).Value = label;
		}
	}
}
