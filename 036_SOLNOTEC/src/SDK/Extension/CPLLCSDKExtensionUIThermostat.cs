/*
 * Drives a thermostat tile for one HVAC device. It keeps heat, cool and auto setpoints and a mode
 * in fields typed T, which the code handles as either long or double, and mirrors them into owner
 * properties whose keys carry the zero-padded id. Setup runs through establishProperties, which
 * sets the ranges and the units text that establishActions, createUI and initializeUI later read.
 * Device state comes in through updateDeviceValues or retrieveAttributes, both ending in setMode,
 * and goes out to the UI through updateUI. Actions change setpoints through handlers that store,
 * persist and announce them. Each long/double branch tests the runtime type of the boxed
 * _setPointHeat, so any other T matches no case.
 */
using System;
using System.Collections.Generic;

using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.Attributes;
using Crestron.DeviceDrivers.SDK.Enums;
using Crestron.DeviceDrivers.SDK.Exceptions;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.DeviceBase;
using Crestron.DeviceDrivers.SDK.Extensions;
using Crestron.DeviceDrivers.EntityModel.Data;

using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension {
	public class CPLLCSDKExtensionUIThermostat<T>:CPLLCSDKExtensionUIBase, IThermostat {
		
		#region Constants
		const string UIX = "CPLLCSDKXUIThermostat";
		const string adjSetpoint = "Setpoint";
		/// <summary>
		/// These strings are both the prompt label of a get action and the key under which its
		/// entered value arrives; the action handlers read the value back by the same constant.
		/// </summary>
		const string adjHeatSetpoint = "Set Heat Setpoint";
		const string adjCoolSetpoint = "Set Cool Setpoint";
		const string adjAutoSetpoint = "Set Auto Setpoint";
		#endregion
		
		#region Public Properties
		// in the code below we assume that T is either long or double
		
		public Action onHeatSetpointChanged { get; set; } 
		/// <summary>
		/// The setpoint callbacks are raised inside the batched property update, after a handler
		/// has stored and saved the new value; none is raised while the owner is unlicensed or
		/// disabled.
		/// </summary>
		public Action onCoolSetpointChanged {get; set;}
		public Action onAutoSetpointChanged {get; set;}
		public Action onSetpointChanged {get; set;}
		
		/// <summary>
		/// Raised by setMode with the lowercased mode unless its trigger argument is false, as in
		/// updateDeviceValues.
		/// </summary>
		public Action<string> onModeChanged {get; set;}
		
		#endregion
		
		#region Interface Implementation
		string _units {get; set;}
		string _iconLeft {get; set;}
		string _iconCenter {get; set;}
		string _iconLabel {get; set;}
		
		public T Min {get; set;}
		public T Max {get; set;}
		public T Step {get; set;}
		/// <summary>
		/// Value holds the setpoint that applies to the current mode, set by setMode and by each
		/// setpoint handler; getDouble and getLong convert it, and initializeUI shows it, while
		/// updateUI shows currentTemp in the same slot.
		/// </summary>
		public T Value {get; set;}
		public T currentTemp {get; set;}
		
		public string getIcon() { return _iconCenter;}
		public string getLabel() { return _iconLabel;}
		
		public double getDouble() { return Convert.ToDouble(Value); }
		public long getLong() { return Convert.ToInt64(Value);}
		
		public int totalIDs {get; set;} = 1;
		#endregion
		
		#region Local Variables
		
		/// <summary>
		/// Refers to the same object as the base _device, kept with its HVAC type so the targets,
		/// modes and single-setpoint flag can be read.
		/// </summary>
		CPLLCHVACDevice _localDevice { get; set;}
		/// <summary>
		/// _setPointHeat also serves as the type probe for every long/double switch; even before
		/// any assignment, its default of zero boxes to the right type.
		/// </summary>
		T _setPointHeat {get; set; }
		T _setPointCool {get; set; }
		T _setPointAuto {get; set; }
		/// <summary>
		/// Always stored lowercased by setMode.
		/// </summary>
		string _setPointMode {get; set; }
		
		

		#endregion
		
		#region Constructors
		/// <summary>
		/// The id passed here feeds every property, action, event and storage key built below.
		/// </summary>
		public CPLLCSDKExtensionUIThermostat(ICPLLCOwner owner, CPLLCHVACDevice device, int id ) {
			#pragma warning disable
			this._owner = owner;
			this._device = device;
			this._id = id;
			this._localDevice = device;
		}
		public override void Dispose() {
			#pragma warning restore
			onConsole?.Invoke("CPLLCSDKExtensionUIThermostat["+_device.coverType+"] Dispose");
		}
		#endregion
		
		
		#region Persistent Data
		/// <summary>
		/// Storage keys pad the id to three digits, e.g. id 7 gives "007thHeatSave".
		/// </summary>
		string saveHeat() { return string.Format("{0:000}thHeatSave", _id);}
		string saveCool() { return string.Format("{0:000}thCoolSave", _id);}
		string saveAuto() { return string.Format("{0:000}thAutoSave", _id);}
		string saveMode() { return string.Format("{0:000}thModeSave", _id);}
		
		/// <summary>
		/// Snapshots the device's three targets and its mode into the owner's nd store under the
		/// save keys. For a long thermostat the doubles are cast, which truncates toward zero, so a
		/// target of 21.7 is stored as 21.
		/// </summary>
		public override void establishAttributes() {
			double newHeat = _localDevice.targetTempHeat;
			double newCool = _localDevice.targetTempCool;
			double newAuto = _localDevice.targetTempAuto;
			string newMode = _localDevice.currentMode;
			onConsole?.Invoke(String.Format("{0}[{1}] establishAttributes H:{2} C:{3} A:{4} M:{5}",UIX,_device.coverType,newHeat,newCool,newAuto,newMode) );
			//handle long vs double
			switch (_setPointHeat) {
				case long dummy:
					onConsole?.Invoke(String.Format("{0}[{1}] long {2}:{3}:{4} &&&&&&&&&&&&&&&&&&&&&&&&&",UIX,_device.coverType,newHeat,newCool,newAuto) );
				_owner.nd.addData<long>(saveHeat(),(long)newHeat);
					_owner.nd.addData<long>(saveCool(),(long)newCool);
					_owner.nd.addData<long>(saveAuto(),(long)newAuto);
					break;
				case double dummy:
					onConsole?.Invoke(String.Format("{0}[{1}] double {2}:{3}:{4} &&&&&&&&&&&&&&&&&&&&&&&&&&",UIX,_device.coverType,newHeat,newCool,newAuto) );
					_owner.nd.addData<double>(saveHeat(),newHeat);
					_owner.nd.addData<double>(saveCool(),newCool);
					_owner.nd.addData<double>(saveAuto(),newAuto);
					break;
			}
			
			_owner.nd.addData<string>(saveMode(),newMode);
		}
		
		/// <summary>
		/// Reloads setpoints and mode from the nd store when the device's useSaveState is set,
		/// otherwise straight from the device.
		/// </summary>
		public override void retrieveAttributes() {
			onConsole?.Invoke("CPLLCSDKXUIThermostat["+_device.coverType+"] retrieveAttributes");
			string newMode = _device.useSaveState ? _owner.nd.getString(saveMode()) : _localDevice?.currentMode;
			switch (_setPointHeat) {
				case long dummy:
				// Same truncating casts as in establishAttributes, applied to the device's double
				// targets.
				long heat = _device.useSaveState ? _owner.nd.getLong(saveHeat()) : (long)_localDevice?.targetTempHeat;
					long cool = _device.useSaveState ? _owner.nd.getLong(saveCool()) : (long)_localDevice?.targetTempCool;
					long auto = _device.useSaveState ? _owner.nd.getLong(saveAuto()) : (long)_localDevice?.targetTempAuto;
					_setPointHeat = (T)Convert.ChangeType(heat, typeof(T));
					_setPointCool = (T)Convert.ChangeType(cool, typeof(T));
					_setPointAuto = (T)Convert.ChangeType(auto, typeof(T));
					break;
				case double dummy:
					double? _heat = _device.useSaveState ? _owner.nd.getDouble(saveHeat()) : (double?)_localDevice?.targetTempHeat;
					double? _cool = _device.useSaveState ? _owner.nd.getDouble(saveCool()) : (double?)_localDevice?.targetTempCool;
					double? _auto = _device.useSaveState ? _owner.nd.getDouble(saveAuto()) : (double?)_localDevice?.targetTempAuto;
					_setPointHeat = (T)Convert.ChangeType(_heat, typeof(T));
					_setPointCool = (T)Convert.ChangeType(_cool, typeof(T));
					_setPointAuto = (T)Convert.ChangeType(_auto, typeof(T));
					break;
			}
			// Default trigger is true, so the mode callback and the on/off events follow the
			// reload, along with icons, enabled flags, Value and the saved mode.
			setMode(newMode);
		}
		#endregion
		
		#region UI Properties
		// these are the properties that will show up in the level 3 UI in user programming
		string thermoRangeH() { return string.Format("{0:000}thRH", _id);}
		/// <summary>
		/// Property keys follow the same padded pattern, e.g. id 12 gives "012thRC"; createUI binds
		/// to these exact keys, so renaming one means changing both places.
		/// </summary>
		string thermoRangeC() { return string.Format("{0:000}thRC", _id);}
		string thermoHeat() { return string.Format("{0:000}thHeat", _id);}
		string thermoCool() { return string.Format("{0:000}thCool", _id);}
		string thermoAuto() { return string.Format("{0:000}thAuto", _id);}
		string thermoValue() { return string.Format("{0:000}thValue", _id);}
		string thermoVisible() { return string.Format("{0:000}thVisible", _id);}
		string thermoLabel() { return string.Format("{0:000}thLabel", _id);}
		string enabledHeat() { return string.Format("{0:000}thEnabledHeat", _id);}
		string enabledCool() { return string.Format("{0:000}thEnabledCool", _id);}
		string enabledAuto() { return string.Format("{0:000}thEnabledAuto", _id);}
		string iconLeft() { return string.Format("{0:000}thIconLeft", _id);}
		string iconMode() { return string.Format("{0:000}thIconMode", _id);}
		string title() { return string.Format("{0:000}thTitle", _id);}
		
		public void establishProperties(double min, double max, double step) {
			onConsole?.Invoke(String.Format("{0}[{1}] establishProperties {2}:{3}:{4}",UIX,_device.coverType,min,max,step) );
			_owner.Properties[thermoRangeH()] = new SOLNOTECProperty<DriverEntityValueRange>(_owner,thermoRangeH());
			_owner.Properties[thermoRangeC()] = new SOLNOTECProperty<DriverEntityValueRange>(_owner,thermoRangeC());
			// Must follow the two range registrations above, because it casts and writes into
			// those entries.
			changeTemperatureRange(min,max,step);
			
			
			_owner.Properties[iconLeft()] = new SOLNOTECProperty<string>(_owner,iconLeft());
			_owner.Properties[iconMode()] = new SOLNOTECProperty<string>(_owner,iconMode());
			_owner.Properties[title()] = new SOLNOTECProperty<string>(_owner,title());
			
			// Heat, auto and the current value share the heat range; only cool uses the shifted
			// cool range.
			_owner.Properties[thermoHeat()] = new SOLNOTECProperty<T>(_owner,thermoHeat(),thermoRangeH());
			_owner.Properties[thermoCool()] = new SOLNOTECProperty<T>(_owner,thermoCool(),thermoRangeC());
			_owner.Properties[thermoAuto()] = new SOLNOTECProperty<T>(_owner,thermoAuto(),thermoRangeH());
			_owner.Properties[enabledHeat()] = new SOLNOTECProperty<bool>(_owner,enabledHeat());
			_owner.Properties[enabledCool()] = new SOLNOTECProperty<bool>(_owner,enabledCool());
			_owner.Properties[enabledAuto()] = new SOLNOTECProperty<bool>(_owner,enabledAuto());
			
			_owner.Properties[thermoValue()] = new SOLNOTECProperty<T>(_owner,thermoValue(),thermoRangeH());
			_owner.Properties[thermoVisible()] = new SOLNOTECProperty<bool>(_owner,thermoVisible());
			_owner.Properties[thermoLabel()] = new SOLNOTECProperty<string>(_owner,thermoLabel());
		}
		
		/// <summary>
		/// The cool range is the heat range shifted up by one, e.g. min 60, max 90, step 1 gives
		/// heat 60 to 90 and cool 61 to 91. This is the only place _units is assigned: Fahrenheit
		/// for long, Celsius for double.
		/// </summary>
		private void changeTemperatureRange(double min, double max, double step) {
			DriverEntityValueRange rangeH = new DriverEntityValueRange(0,0,0);
			DriverEntityValueRange rangeC = new DriverEntityValueRange(0,0,0);
			switch (_setPointHeat) {
				case long dummy:
					// Casting truncates, so a min of 60.9 becomes 60.
					long _min = (long)min;
					long _max = (long)max;
					long _step = (long)step;
					rangeH = new DriverEntityValueRange(_min,_max,_step);
					rangeC = new DriverEntityValueRange(_min+1,_max+1,_step);
					_units = "Fahrenheit";
					break;
				case double dummy:
					double _mindouble = min;
					double _maxdouble = max;
					double _stepdouble = step;
					rangeH = new DriverEntityValueRange(_mindouble,_maxdouble,_stepdouble);
					rangeC = new DriverEntityValueRange(_mindouble+1,_maxdouble+1,_stepdouble);
					_units = "Celsius";
					break;
			}
			((SOLNOTECProperty<DriverEntityValueRange>)(_owner.Properties[thermoRangeH()])).Value =  rangeH;
			((SOLNOTECProperty<DriverEntityValueRange>)(_owner.Properties[thermoRangeC()])).Value =  rangeC;
		}
		#endregion
		
		#region UI Control³ Actions
		
		string actionGet() { return string.Format("{0:000}thGet",_id);}
		/// <summary>
		/// Action keys put get or set before the padded id, e.g. id 3 gives "get003thHeat".
		/// </summary>
		string actionGetHeat() { return string.Format("get{0:000}thHeat",_id);}
		string actionSetHeat() { return string.Format("set{0:000}thHeat",_id);}
		string actionGetCool() { return string.Format("get{0:000}thCool",_id);}
		string actionSetCool() { return string.Format("set{0:000}thCool",_id);}
		string actionGetAuto() { return string.Format("get{0:000}thAuto",_id);}
		string actionSetAuto() { return string.Format("set{0:000}thAuto",_id);}
		
		/// <summary>
		/// Each action is removed before it is added, so calling this again replaces rather than
		/// stacks handlers. Get actions prompt for a value and are added only for modes the device
		/// lists; set actions read a parameter named "value" and are registered for all three
		/// setpoints.
		/// </summary>
		public override void establishActions()
		{
			
			onConsole?.Invoke("CPLLCSDKXUIThermostat["+_device.coverType+"] establishActions");
			#pragma warning disable CS0688
			SOLNOTECAction.Remove(_owner,actionGetHeat());
			// Separate heat and cool prompts are offered only when the device has that mode and
			// does not use a single setpoint.
			if (_localDevice.modes.ContainsKey("Heat") && !_localDevice.useSingleSetPoint) {
				SOLNOTECAction.get<T>(_owner,actionGetHeat(),adjHeatSetpoint,adjHeatSetpoint,_units,thermoRangeH()).onExecuted += (string a, IDictionary<string,DriverEntityValue> v) =>
				{
					onConsole?.Invoke("CPLLCSDKXUIThermostat["+_device.coverType+"] actionGetHeat");
					T heat = v[adjHeatSetpoint].GetValue<T>();
					handleHeatSetpoint(heat);
				};
			}
			SOLNOTECAction.Remove(_owner,actionGetCool());
			if (_localDevice.modes.ContainsKey("Cool") && !_localDevice.useSingleSetPoint) {
				SOLNOTECAction.get<T>(_owner,actionGetCool(),adjCoolSetpoint,adjCoolSetpoint,_units,thermoRangeC()).onExecuted += (string a, IDictionary<string,DriverEntityValue> v) =>
				{
					onConsole?.Invoke("CPLLCSDKXUIThermostat["+_device.coverType+"] actionGetCool");
					T cool = v[adjCoolSetpoint].GetValue<T>();
					handleCoolSetpoint(cool);
				};
			}
			SOLNOTECAction.Remove(_owner,actionGetAuto());
			// The auto prompt doubles as the sole setpoint prompt when useSingleSetPoint is set.
			if (_localDevice.modes.ContainsKey("Auto") || _localDevice.useSingleSetPoint) {
				// With a single setpoint the label becomes "Set  Setpoint" with an empty middle,
				// but the value key stays adjAutoSetpoint, which is what the handler reads.
				string adj = "Set " + (_localDevice.useSingleSetPoint ? "" : "Auto") + " Setpoint";
				SOLNOTECAction.get<T>(_owner,actionGetAuto(),adj,adjAutoSetpoint,_units,thermoRangeH()).onExecuted += (string a, IDictionary<string,DriverEntityValue> v) =>
				{
					onConsole?.Invoke("CPLLCSDKXUIThermostat["+_device.coverType+"] actionGetAuto");
					T auto = v[adjAutoSetpoint].GetValue<T>();
					handleAutoSetpoint(auto);
				};
			}

			SOLNOTECAction.Remove(_owner,actionSetHeat());
			SOLNOTECAction.set<T>(_owner,actionSetHeat()).onExecuted += (string a, IDictionary<string,DriverEntityValue> v) => {
				handleHeatSetpoint(v["value"].GetValue<T>());
			};
			SOLNOTECAction.Remove(_owner,actionSetCool());
			SOLNOTECAction.set<T>(_owner,actionSetCool()).onExecuted += (string a, IDictionary<string,DriverEntityValue> v) => {
				handleCoolSetpoint(v["value"].GetValue<T>());
			};			
			SOLNOTECAction.Remove(_owner,actionSetAuto());
			SOLNOTECAction.set<T>(_owner,actionSetAuto()).onExecuted += (string a, IDictionary<string,DriverEntityValue> v) => {
				handleAutoSetpoint(v["value"].GetValue<T>());
			};			
		}
		
		/// <summary>
		/// Shared by the get and set heat actions. After logging, it stops unless the owner is
		/// licensed and enabled, then caches the value, makes it the current Value and saves its
		/// text form under the heat save key through the configuration controller.
		/// </summary>
		void handleHeatSetpoint(T value) {
			onConsole?.Invoke(String.Format("{0}[{1}] setHeat {2}",UIX,_device.coverType,value));
			if (!_owner.isLicensed || !_owner.isEnabled) return;
			_setPointHeat = value;
			Value = _setPointHeat;
			CPLLCIO.SaveValue(_owner.Base.ConfigurationController,saveHeat(),String.Format("{0}",_setPointHeat));
			// The property write and the callback run inside one batch, so the callback's own
			// property writes, if any, are grouped with the new setpoint.
			using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
			{
				((SOLNOTECProperty<T>)_owner.Properties[thermoHeat()]).Value = _setPointHeat;
				onHeatSetpointChanged?.Invoke();
			}
		}
		
		/// <summary>
		/// Same steps as the heat handler, for the cool setpoint and its save key, property and
		/// callback.
		/// </summary>
		void handleCoolSetpoint(T value) {
			onConsole?.Invoke(String.Format("{0}[{1}] setCool {2}",UIX,_device.coverType,value));
			if (!_owner.isLicensed || !_owner.isEnabled) return;
			_setPointCool = value;
			Value = _setPointCool;
			CPLLCIO.SaveValue(_owner.Base.ConfigurationController,saveCool(),String.Format("{0}",_setPointCool));
			using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
			{
				((SOLNOTECProperty<T>)_owner.Properties[thermoCool()]).Value = _setPointCool;
				onCoolSetpointChanged?.Invoke();
			}
		}

		/// <summary>
		/// Same steps as the heat handler, for the auto setpoint, which also serves as the single
		/// setpoint.
		/// </summary>
		void handleAutoSetpoint(T value) {
			onConsole?.Invoke(String.Format("{0}[{1}] setAuto {2}",UIX,_device.coverType,value));
			if (!_owner.isLicensed || !_owner.isEnabled) return;
			_setPointAuto = value;
			Value = _setPointAuto;
			CPLLCIO.SaveValue(_owner.Base.ConfigurationController,saveAuto(),String.Format("{0}",_setPointAuto));
			using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
			{
				((SOLNOTECProperty<T>)_owner.Properties[thermoAuto()]).Value = _setPointAuto;
				onAutoSetpointChanged?.Invoke();
			}
		}
		
		#endregion
		
		#region UI Control³ Events
		
		/// <summary>
		/// Event keys wrap the padded id, e.g. id 3 gives "ce003on".
		/// </summary>
		string ceIsOn() { return string.Format("ce{0:000}on",_id); }
		string ceIsOff() { return string.Format("ce{0:000}off",_id); }
		
		
		
		/// <summary>
		/// Replaces both events and sets _eventsExist, which the trigger methods need before they
		/// fire.
		/// </summary>
		public override void establishEvents() {
		
			onConsole?.Invoke("CPLLCSDKExtensionUIThermostat["+_device.coverType+"] establishEvents");
			
			
			SOLNOTECEvent.Remove(_owner, ceIsOn());
			_owner.Events[ceIsOn()] = new SOLNOTECEvent(_owner,ceIsOn(),"is On");
			SOLNOTECEvent.Remove(_owner, ceIsOff());
			_owner.Events[ceIsOff()] = new SOLNOTECEvent(_owner,ceIsOff(),"is Off");
			_eventsExist = true;
		}
		/// <summary>
		/// Last reported state, 2 for on and 3 for off; it starts at 0, so the first report of
		/// either state fires.
		/// </summary>
		int _lastTrigger { get; set;}
		bool _eventsExist {get; set;}
		void triggerOn() {
			onConsole?.Invoke("CPLLCSDKXUIThermostat["+_device.coverType+"] triggerOn");
			// Fires only when the state changes. The state is recorded even while events do not
			// exist yet, so reporting that same state again after establishEvents does not fire.
			if (_lastTrigger != 2 && _eventsExist) {
				_owner.Events[ceIsOn()].Trigger();
			}
			_lastTrigger=2; }
		void triggerOff() { 
			onConsole?.Invoke("CPLLCSDKXUIThermostat["+_device.coverType+"] triggerOff");
			if (_lastTrigger != 3 && _eventsExist) {
				_owner.Events[ceIsOff()].Trigger(); 
			}
			_lastTrigger=3; }
		
		
		#endregion
		
		#region UI Generation
		/// <summary>
		/// Each braced attribute names an owner property key, so its value comes from the
		/// properties set elsewhere; temperatureunits is instead written in as the literal _units
		/// text when the markup is built. A hidden button with its own "bu" id follows the
		/// thermostat element.
		/// </summary>
		public override string createUI(int indent) {
		
		
			onConsole?.Invoke("CPLLCSDKXUIThermostat["+_device.coverType+"] createUi U:["+_units+"]");
			
			return 
				CPLLCSDKUIX.uiBeginOfLine("thermostat", indent) + CPLLCSDKUIX.uiId(string.Format("th{0:000}", _id)) 
				+ "toplefticon=\"{"+iconLeft() +"}\""
				+ "  title=\"{"+title()+"}\" "
				+ CPLLCSDKUIX.uiEndofLine(false)
					+CPLLCSDKUIX.uiBeginOfLine(indent + 3)
						+ "setpointheat=\"{"+thermoHeat()+"}\""
						+ " heatmodeenabled=\"{"+enabledHeat()+"}\""
						+ CPLLCSDKUIX.uiEndofLine(false)
					+CPLLCSDKUIX.uiBeginOfLine(indent + 3)
						+ "setpointcool=\"{"+thermoCool()+"}\""
						+ " coolmodeenabled=\"{"+enabledCool()+"}\""
						+ CPLLCSDKUIX.uiEndofLine(false)
					+CPLLCSDKUIX.uiBeginOfLine(indent + 3)
						+ "setpointauto=\"{"+thermoAuto()+"}\""
						+ " automodeenabled=\"{"+enabledAuto()+"}\""

				+ CPLLCSDKUIX.uiEndofLine(false)
				+CPLLCSDKUIX.uiBeginOfLine(indent + 3) 
					+ "currenttemperature=\"{"+thermoValue()+"}\""
					+ " currenttemperaturelabel=\"{"+thermoLabel()+"}\""
					+ " temperatureunits=\"" + _units + "\""
				+ CPLLCSDKUIX.uiEndofLine(false)
				+CPLLCSDKUIX.uiBeginOfLine(indent + 3) 
					+ "modeicon=\"{"+iconMode()+"}\""
					+ " visible=\"{"+thermoVisible()+"}\""
					+ CPLLCSDKUIX.uiEndofLine(true)
				+ CPLLCSDKUIX.uiBeginOfLine("button", indent)
				    + CPLLCSDKUIX.uiId(string.Format("bu{0:000}", _id))
				    + "icon=\"icRemoteButtonRed\" label=\"Test\" visible=\"false\" "
				    + CPLLCSDKUIX.uiEndofLine(true)

	;
		}
		#endregion
		
		#region Control Methods
		/// <summary>
		/// Lowercases the mode, picks the centre icon and label, sets Value to the setpoint the
		/// mode uses, and sets which setpoints are editable. Afterwards it saves the mode, raises
		/// onModeChanged when trigger is true, and reports on or off. Unknown modes keep their
		/// original text as the label and enable no setpoint.
		/// </summary>
		public void setMode(string mode, bool trigger = true) {
			onConsole?.Invoke("CPLLCSDKXUIThermostat["+_device.coverType+"] setMode ["+mode+"]");
			_setPointMode = mode.ToLower();
			switch (_setPointMode) {
				case "off":
					_iconCenter = "icClimateDisabled";
					_iconLabel = "Off";
					enableMode();
					break;
				case "heat":
					_iconCenter = "icHeatingRegular";
					_iconLabel = "^Heat";
					// With a single setpoint the auto setpoint stands in for heat or cool.
					Value = _localDevice.useSingleSetPoint ? _setPointAuto : _setPointHeat;
					enableMode(true);
					break;
				case "cool":
					_iconCenter = "icCoolingRegular";
					_iconLabel = "^Cool";
					Value = _localDevice.useSingleSetPoint ? _setPointAuto : _setPointCool;
					enableMode(cool:true);
					break;
				case "fan":
					_iconCenter = "icFanOn";
					_iconLabel = "^Fan";
					enableMode();
					break;
				case "dry":
					_iconCenter = "icHumidifying";
					_iconLabel = "^Dehumidifying";
					// Dry mode shows the heat setpoint and enables heat, the same as heat mode.
					Value = _localDevice.useSingleSetPoint ? _setPointAuto : _setPointHeat;
					enableMode(true);
					break;
				case "auto":
					_iconCenter = "icClimateRegular";
					_iconLabel = "Auto";
					Value = _setPointAuto;
					enableMode(auto:true);
					break;
				// Dual mode needs cool above heat. If heat is not below cool, cool is set one above
				// heat and saved. For example, heat 20 and cool 18 become heat 20 and cool 21.
				case "dual":
					//check if out of range
					switch (_setPointHeat) {
						// Unboxing through object is valid here because the case has just shown
						// that T is long.
						case long dummy:
							long htspoint = (long)(object)_setPointHeat;
							long ctspoint = (long)(object)_setPointCool;
							if (htspoint >= ctspoint) {
								ctspoint = htspoint + 1;
								_setPointCool = (T)Convert.ChangeType(ctspoint, typeof(T));
								CPLLCIO.SaveValue(_owner.Base.ConfigurationController,saveCool(),String.Format("{0}",_setPointCool));
								((SOLNOTECProperty<T>)_owner.Properties[thermoCool()]).Value = _setPointCool;
							}
							break;
						case double dummy:
							double htdpoint = (double)(object)_setPointHeat;
							double ctdpoint = (double)(object)_setPointCool;
							if (htdpoint >= ctdpoint) {
								ctdpoint = htdpoint + 1;
								_setPointCool = (T)Convert.ChangeType(ctdpoint, typeof(T));
								CPLLCIO.SaveValue(_owner.Base.ConfigurationController,saveCool(),String.Format("{0}",_setPointCool));
								((SOLNOTECProperty<T>)_owner.Properties[thermoCool()]).Value = _setPointCool;
							}
							break;
					}
					_iconCenter = "icClimateRegular";
					_iconLabel = "Dual";
					// Heat and cool are both editable in dual mode.
					enableMode(true,true);
					break;
				default:
					_iconCenter = "icClimateRegular";
					_iconLabel = mode;
					enableMode();
					break;
			}
			
			// The mode is saved whatever the trigger flag is.
			CPLLCIO.SaveValue(_owner.Base.ConfigurationController,saveMode(),_setPointMode??"");
			if (trigger) onModeChanged?.Invoke(_setPointMode);
			// Every mode other than off counts as on, including fan and unknown modes.
			if (_setPointMode == "off") triggerOff(); else triggerOn();
		}
		
		/// <summary>
		/// With a single setpoint, heat and cool are never editable and auto turns on whenever any
		/// flag is passed: heat mode gives heat false, cool false, auto true. With no flags, as for
		/// off, fan and unknown modes, all three are false.
		/// </summary>
		private void enableMode(bool heat = false, bool cool = false, bool auto = false) {
			onConsole?.Invoke(String.Format("{0}[{1}] enableMode {2}:{3}:{4}",UIX,_device.coverType,heat,cool, auto) );
			bool _heat = heat;
			if (_localDevice.useSingleSetPoint) _heat = false;
			bool _cool = cool;
			if (_localDevice.useSingleSetPoint) _cool = false;
			bool _auto = false;
			if (heat | cool | auto) _auto = auto || _localDevice.useSingleSetPoint;
			
			((SOLNOTECProperty<bool>)_owner.Properties[enabledHeat()]).Value = _heat;
			((SOLNOTECProperty<bool>)_owner.Properties[enabledCool()]).Value = _cool;
			((SOLNOTECProperty<bool>)_owner.Properties[enabledAuto()]).Value = _auto;
		}
		#endregion
		
		#region Presentation Methods
		/// <summary>
		/// Seeds the properties once. The label gets the units text and the value slot gets Value,
		/// the active setpoint; updateUI later overwrites both with the mode label and the measured
		/// temperature.
		/// </summary>
		public override void initializeUI() {
			onConsole?.Invoke(String.Format("{0}[{1}] initializeUI {2} {3}",UIX,_device.coverType,_units,Value));
			((SOLNOTECProperty<string>)_owner.Properties[thermoLabel()]).Value = _units;
			((SOLNOTECProperty<T>)_owner.Properties[thermoValue()]).Value = Value;
			((SOLNOTECProperty<T>)_owner.Properties[thermoHeat()]).Value = _setPointHeat;
			((SOLNOTECProperty<T>)_owner.Properties[thermoCool()]).Value = _setPointCool;
			((SOLNOTECProperty<T>)_owner.Properties[thermoAuto()]).Value = _setPointAuto;
			_isInitialized = true;
		}

		/// <summary>
		/// Copies the measured temperature and the targets from the device. For long, ChangeType
		/// rounds to the nearest whole number with ties to even, so 21.6 becomes 22, unlike the
		/// truncating casts elsewhere.
		/// </summary>
		public override void updateDeviceValues() {
			onConsole?.Invoke(String.Format("{0}[{1}] updateDeviceValues  ***{2}***",UIX,_device.coverType,_localDevice.targetTempAuto) );
			currentTemp = (T)Convert.ChangeType(_localDevice.currentTemp, typeof(T));
			_setPointAuto = (T)Convert.ChangeType(_localDevice.targetTempAuto, typeof(T));
			_setPointHeat = (T)Convert.ChangeType(_localDevice.targetTempHeat, typeof(T));
			_setPointCool = (T)Convert.ChangeType(_localDevice.targetTempCool, typeof(T));
			// Trigger false suppresses onModeChanged, but the on/off events can still fire, and
			// dual mode can still move and save the cool setpoint.
			setMode(_localDevice.currentMode,false);

		}

		/// <summary>
		/// Initializes lazily on the first call, then pushes visibility, the measured temperature,
		/// the setpoints, and the icon and label chosen by setMode.
		/// </summary>
		public override void updateUI(bool visible = true, bool enabled = true) {
			onConsole?.Invoke(String.Format("{0}[{1}] updateUI {2}:{3}",UIX,_device.coverType,Value,visible) );
			if (!_isInitialized) initializeUI();
			((SOLNOTECProperty<bool>)_owner.Properties[thermoVisible()]).Value = visible;
			((SOLNOTECProperty<T>)_owner.Properties[thermoValue()]).Value = currentTemp;
			((SOLNOTECProperty<T>)_owner.Properties[thermoHeat()]).Value = _setPointHeat;
			((SOLNOTECProperty<T>)_owner.Properties[thermoCool()]).Value = _setPointCool;
			((SOLNOTECProperty<T>)_owner.Properties[thermoAuto()]).Value = _setPointAuto;
			// The icon goes to both the top-left and mode slots, and the label to both the label
			// and the title.
			string _icon = getIcon();
			string _label = getLabel();
			((SOLNOTECProperty<string>)_owner.Properties[iconLeft()]).Value = _icon;
			((SOLNOTECProperty<string>)_owner.Properties[iconMode()]).Value = _icon;
			((SOLNOTECProperty<string>)_owner.Properties[thermoLabel()]).Value = _label;
			((SOLNOTECProperty<string>)_owner.Properties[title()]).Value = _label;
			((SOLNOTECProperty<string>)_owner.Properties["mainIcon"]).Value = _icon;
			((SOLNOTECProperty<string>)_owner.Properties["mainStatus"]).Value = _label;
			((SOLNOTECProperty<string>)_owner.Properties["pinCode"]).Value = _label;
		}
		#endregion
		
	}
}
