/*
 * Presents one TalviVex motor unit as a gateway extension tile. The constructor copies identity
 * from a CsDevice, declares dealer attributes (only for wildcard units) and the tile's properties,
 * and hooks debug and license events from the owning PlatformGateway. Commands and property writes
 * from the tile arrive through DoCommand and SetDriverPropertyValue, which route them to the
 * programmable operations. Each operation checks the license, forwards to a set* call on the owner
 * for the whole device or one entry of Channels, then calls onUpdate to republish state. Connect
 * resolves a wildcard unit's zone, group and node from dealer values received in onUShorts and
 * borrows channel and bus data from a real device. The preset chosen through the presets property
 * is remembered for the later store and recall commands.
 */
using System;
using System.Collections.Generic;

using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.RAD.Common.Interfaces;

using SOLNOTEC.Device.TalviVex;
using SOLNOTEC.TalviVex.Platform;


namespace SOLNOTEC.Gateway
{
    /// <summary>
    /// The class declares none of _properties, the license and error flags, logging or Commit, so
    /// they come from the base class; this class decides which properties exist and how their
    /// values map onto motor channels.
    /// </summary>
    public class TalviVexMotorExtension : SOLNOTECGatewayExtension, ICSExtension, IPlatformExtension
    {

//-----------------------------------------------------------------------------
// Local Variables
//-----------------------------------------------------------------------------
		PlatformGateway _owner { get; set; }
		/// <summary>
		/// The device this tile controls. Its numChannels decides which per-channel operations and
		/// sliders are offered, and for a wildcard, Connect fills it in from another device.
		/// </summary>
		CsDevice _device { get; set; }

		/// <summary>
		/// One tile for a motor unit (or a single motor channel, or a wildcard motor), paired under its Leading id,
		/// the key the gateway keeps it by.
		/// </summary>
		public TalviVexMotorExtension(PlatformGateway owner, CsDevice device)
		{
			_owner = owner;
			_device = device;
			_platform = owner;
			// The gateway keys tiles by Leading, so the tile ID equals it; Name falls back to
			// Leading when the device has no name.
			ID = device.Leading;
			Name = device.Name ?? device.Leading;
			Desc = "TalviVex Motor";
			Manuf = "TalviVex";
			Model = device.isWildCard ? "TalviVex Wildcard Motor" : "TalviVex Motor";
			DeviceType = DeviceTypes.Gateway.ToString();
			// The handlers are attached to the owner gateway, since _platform is the same object
			// as _owner.
			_platform.onPlatformDebug += onDebug;
			_platform.onPlatformLicense += onLicense;
			// Attributes are set up before properties; the attribute step also fixes the tile
			// layout file Motor.xml.
			establishAttributes();
			establishProperties();
		}

        /// <summary>
        /// Lets outside callers force a tile refresh; it behaves the same as onUpdate.
        /// </summary>
        public void onCSUpdate() { this.onUpdate(); }


		//-----------------------------------------------------------------------------
        // Initialization
        //-----------------------------------------------------------------------------


		private void establishAttributes()
        {
            establishAttributesScreen(false, true);

			// Only wildcard units need dealer-supplied addressing. The three values come back
			// through onUShorts under the same keys and are applied in Connect.
			if (_device.isWildCard)
			{
                AddUserAttribute(UserAttributeType.Dealer, "numZone", "Virtual Zone", "Virtual Zone", true, UserAttributeRequiredForConnectionType.Never, UserAttributeDataType.PositiveInteger, "");
                AddUserAttribute(UserAttributeType.Dealer, "numGroup", "Virtual Group", "Virtual Group", true, UserAttributeRequiredForConnectionType.Never, UserAttributeDataType.PositiveInteger, "");
                AddUserAttribute(UserAttributeType.Dealer, "numNode", "Virtual Node", "Virtual Node", true, UserAttributeRequiredForConnectionType.Never, UserAttributeDataType.PositiveInteger, "");
			}

			_onlyTile = false;
			_onClick = false;
			xmlVersion = "Motor.xml";
        }

        private void establishProperties()
        {
			onConsole("TalviVexMotorExtenson establishProperties");

            // onUpdate also writes mainIcon, secIcon, mainStatus and mainTitle, which are not
            // created in this method.
            establishPropertiesMain();

            // Position sliders run from 0 to 100 in steps of 1. A write from the tile reaches
            // SetDriverPropertyValue and moves the matching channel.
            _properties["motor1"] = CreateProperty<Int16>(new PropertyDefinition("motor1", "", DevicePropertyType.Int16, 0, 100, 1));
            _properties["motor2"] = CreateProperty<Int16>(new PropertyDefinition("motor2", "", DevicePropertyType.Int16, 0, 100, 1));
            _properties["motor3"] = CreateProperty<Int16>(new PropertyDefinition("motor3", "", DevicePropertyType.Int16, 0, 100, 1));
            _properties["motor4"] = CreateProperty<Int16>(new PropertyDefinition("motor4", "", DevicePropertyType.Int16, 0, 100, 1));

            _properties["oni"] = CreateProperty<string>(new PropertyDefinition("oni", "", DevicePropertyType.String));
            _properties["offi"] = CreateProperty<string>(new PropertyDefinition("offi", "", DevicePropertyType.String));
            _properties["openi"] = CreateProperty<string>(new PropertyDefinition("openi", "", DevicePropertyType.String));
            _properties["closei"] = CreateProperty<string>(new PropertyDefinition("closei", "", DevicePropertyType.String));

            // Slider labels, filled from each channel's Name in onUpdate.
            _properties["motor1l"] = CreateProperty<string>(new PropertyDefinition("motor1l", "", DevicePropertyType.String));
            _properties["motor2l"] = CreateProperty<string>(new PropertyDefinition("motor2l", "", DevicePropertyType.String));
            _properties["motor3l"] = CreateProperty<string>(new PropertyDefinition("motor3l", "", DevicePropertyType.String));
            _properties["motor4l"] = CreateProperty<string>(new PropertyDefinition("motor4l", "", DevicePropertyType.String));

            // Visibility flags, set from numChannels in onUpdate and reset to false in onClear.
            _properties["buttonv"] = CreateProperty<bool>(new PropertyDefinition("buttonv", "", DevicePropertyType.Bool));
            _properties["button3v"] = CreateProperty<bool>(new PropertyDefinition("button3v", "", DevicePropertyType.Bool));
            _properties["motor1v"] = CreateProperty<bool>(new PropertyDefinition("motor1v", "", DevicePropertyType.Bool));
            _properties["motor2v"] = CreateProperty<bool>(new PropertyDefinition("motor2v", "", DevicePropertyType.Bool));
            _properties["motor3v"] = CreateProperty<bool>(new PropertyDefinition("motor3v", "", DevicePropertyType.Bool));
            _properties["motor4v"] = CreateProperty<bool>(new PropertyDefinition("motor4v", "", DevicePropertyType.Bool));

			var presetProperties = new List<IPropertyAvailableValue>();
            // Builds 24 choices: i = 1 gives the value "01" shown as "Preset1", and i = 24 gives
            // "24". SetDriverPropertyValue later parses the two-digit value into the preset index.
            for (int i = 1; i < 25; i++)
            {
                var preset = new PropertyAvailableValue<string>(string.Format("{0:00}", i), DevicePropertyType.String, string.Format("Preset{0}", i), string.Format("Preset{0}", i));
                presetProperties.Add(preset);
            }
            _properties["presets"] = CreateProperty<string>( new PropertyDefinition("presets", "", DevicePropertyType.String, presetProperties));

        }


		//-----------------------------------------------------------------------------
        // Do
        //-----------------------------------------------------------------------------


       
        // Commands
        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            try
            {
				onConsole("TalviVexMotorExtenson  DoCommand C:" + command + " P:" + (parameters.Length > 0 ? parameters[0] : ""));
				// When unlicensed, the command is refused with a Failed result before any motor is
				// touched.
				if (!_isLicensed) return new OperationResult(OperationResultCode.Failed, "License Expired");

                switch (command)
                {
/////////////////////////////////////////
//  Programmable Commands              //
/////////////////////////////////////////
                    case "store":
                        // Store and recall use the preset last chosen through the presets
                        // property. Until one is chosen the index is 0, below the 1 to 24 range
                        // that Recall and Store declare for programming.
                        Store(_currentPresetIndex);
                        break;
                    case "recall":
                        Recall(_currentPresetIndex);
                        break;

                    case "retract":
                        Retract();
                        break;
                    case "stop":
                        Stop();
                        break;
                    case "extend":
                        Extend();
                        break;

                    // retractm and extractm act on the third channel only. Any command string that
                    // matches no case falls through and still returns Success.
                    case "retractm":
                        RetractM();
                        break;
                    case "extractm":
                        ExtendM();
                        break;
                }
            }

			catch (Exception Exception)
            {
                // Exceptions from an operation are logged through onException and not rethrown, so
                // the method still reaches the Success result.
                onException("TalviVexMotorExtenson  DoCommand", Exception);
            }

			return new OperationResult(OperationResultCode.Success);
        }

        /// <summary>
        /// The raw selected preset string, written back to the presets property on each onUpdate;
        /// it is null until a preset is chosen.
        /// </summary>
        private string _currentPreset { get; set; }
        private int _currentPresetIndex { get; set; }


        // Set Values
        protected override IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value)
        {
			onConsole(string.Format("TalviVexMotorExtenson  SDPV {0}:{1}", propertyKey, value));
				
			if (!_isLicensed) return new OperationResult(OperationResultCode.Failed, "License Expired");

            // Slider values arrive as T and are converted to Int16 before moving a channel. Keys
            // other than those below are accepted and ignored.
            switch (propertyKey)
			{
                case "motor1":
                    Position1(System.Convert.ToInt16(value));
                    break;
                case "motor2":
                    Position2(System.Convert.ToInt16(value));
                    break;
                case "motor3":
                    Position3(System.Convert.ToInt16(value));
                    break;
                case "motor4":
                    Position4(System.Convert.ToInt16(value));
                    break;

                // Example: choosing Preset5 sends "05", which is stored as the string and parsed
                // to index 5. Nothing is sent to the motor until a store or recall command
                // arrives.
                case "presets":
                    _currentPreset = System.Convert.ToString(value);
                    _currentPresetIndex = System.Convert.ToInt16(_currentPreset);
                    break;
			}

            return new OperationResult(OperationResultCode.Success);
        }

//-----------------------------------------------------------------------------
// Operations
//-----------------------------------------------------------------------------
        #region Programmable Logic Operations

		public bool useP3b() { return _device.numChannels == 3; }

		/// <summary>
		/// These are referenced by name from the IsSupported attributes below, so renaming one
		/// breaks that link. useP3b holds only at exactly three channels, useP1 from two channels,
		/// useP2 from three, and useP3 and useP4 only above three. A single-channel unit gets no
		/// per-channel operations.
		/// </summary>
		public bool useP1() { return _device.numChannels > 1; }
		public bool useP2() { return _device.numChannels > 2; }
		public bool useP3() { return _device.numChannels > 3; }
		public bool useP4() { return _device.numChannels > 3; }


		[ProgrammableOperation("Recall")]
        public void Recall([Display("Preset")][UnitAttribute(Unit.Custom)][DefaultAttribute(1)][Min(1)][Max(24)] int recall)
        {
            onConsole(string.Format("TalviVexMotorExtenson Recall: {0} L:{1}", recall, _isLicensed));
			if (!_isLicensed) return;

			// The preset number is narrowed to short for the gateway; the declared range 1 to 24
			// fits without loss.
			_owner.setRecall(_device, (short) recall, 0);
            // Republishes the tile after the request, showing whatever the device object holds at
            // that moment.
            onUpdate();
        }

		[ProgrammableOperation("Store")]
        public void Store([Display("Preset")][UnitAttribute(Unit.Custom)][DefaultAttribute(1)][Min(1)][Max(24)] int save)
        {
            onConsole(string.Format("TalviVexMotorExtenson Save: {0} L:{1}", save, _isLicensed));
			if (!_isLicensed) return;

			_owner.setStore(_device, (short) save, 0);
            onUpdate();
        }



		[ProgrammableOperation("Retract")]
        public void Retract()
        {
            onConsole(string.Format("TalviVexMotorExtenson Retract L:{0}", _isLicensed));
			if (!_isLicensed) return;

            // Acts on the whole device rather than one channel.
            _owner.setRetract(_device);
            onUpdate();
        }

		[ProgrammableOperation("Stop")]
        public void Stop()
        {
            onConsole(string.Format("TalviVexMotorExtenson Stop L:{0}", _isLicensed));
			if (!_isLicensed) return;

            _owner.setStop(_device);
            onUpdate();
        }

		[ProgrammableOperation("Extend")]
        public void Extend()
        {
            onConsole(string.Format("TalviVexMotorExtenson Extend L:{0}", _isLicensed));
			if (!_isLicensed) return;

            _owner.setExtend(_device);
            onUpdate();
        }


		/// <summary>
		/// Offered only when the unit has exactly three channels. In that case the third channel
		/// has no position slider and is driven by these two operations instead.
		/// </summary>
		[ProgrammableOperation("Retract Motor 3"), IsSupported("TalviVexMotorExtension", "useP3b")]
        public void RetractM()
        {
            onConsole(string.Format("TalviVexMotorExtenson Retract Motor 3 L:{0}", _isLicensed));
			if (!_isLicensed) return;

            // Index 2 is the third motor channel.
            _owner.setRetract(_device.Channels[2]);
            onUpdate();
        }

		[ProgrammableOperation("Extend Motor 3"), IsSupported("TalviVexMotorExtension", "useP3b")]
        public void ExtendM()
        {
            onConsole(string.Format("TalviVexMotorExtenson Extend Motor 3 L:{0}", _isLicensed));
			if (!_isLicensed) return;

            _owner.setExtend(_device.Channels[2]);
            onUpdate();
        }


		/// <summary>
		/// Channels are zero-based: Position Motor 1 drives Channels[0], through to Position Motor
		/// 4 on Channels[3]. The values 20, 40, 60 and 80 are only the defaults offered when
		/// programming.
		/// </summary>
		[ProgrammableOperation("Position Motor 1"), IsSupported("TalviVexMotorExtension", "useP1")]
        public void Position1([Display("Position")][UnitAttribute(Unit.Custom)][DefaultAttribute(20)][Min(0)][Max(100)] int position)
        {
            onConsole(string.Format("TalviVexLightingExtenson Position 1: {0} L:{1}", position, _isLicensed));
			if (!_isLicensed) return;

            // The int is narrowed to short; the declared range 0 to 100 fits.
            _owner.setPosition(_device.Channels[0], (short)position);
            onUpdate();
        }
		[ProgrammableOperation("Position Motor 2"), IsSupported("TalviVexMotorExtension", "useP2")]
        public void Position2([Display("Position")][UnitAttribute(Unit.Custom)][DefaultAttribute(40)][Min(0)][Max(100)] int position)
        {
            onConsole(string.Format("TalviVexLightingExtenson Position 2: {0} L:{1}", position, _isLicensed));
			if (!_isLicensed) return;

            _owner.setPosition(_device.Channels[1], (short)position);
            onUpdate();
        }
		[ProgrammableOperation("Position Motor 3"), IsSupported("TalviVexMotorExtension", "useP3")]
        public void Position3([Display("Position")][UnitAttribute(Unit.Custom)][DefaultAttribute(60)][Min(0)][Max(100)] int position)
        {
            onConsole(string.Format("TalviVexLightingExtenson Position 3: {0} L:{1}", position, _isLicensed));
			if (!_isLicensed) return;

            _owner.setPosition(_device.Channels[2], (short)position);
            onUpdate();
        }
		[ProgrammableOperation("Position Motor 4"), IsSupported("TalviVexMotorExtension", "useP4")]
        public void Position4([Display("Position")][UnitAttribute(Unit.Custom)][DefaultAttribute(80)][Min(0)][Max(100)] int position)
        {
            onConsole(string.Format("TalviVexLightingExtenson Position 4: {0} L:{1}", position, _isLicensed));
			if (!_isLicensed) return;

            _owner.setPosition(_device.Channels[3], (short)position);
            onUpdate();
        }

        #endregion


		//-----------------------------------------------------------------------------
        // Connect
        //-----------------------------------------------------------------------------
        private UInt16 _numZone {get;set;}
        private UInt16 _numGroup {get;set;}
        private UInt16 _numNode {get;set;}

        /// <summary>
        /// Receives dealer attribute values. The base handler runs first, then the three virtual
        /// addressing keys are kept for Connect. Each stays 0 until the dealer sets it.
        /// </summary>
        protected override void onUShorts(string key, UInt16 value)
		{
			base.onUShorts(key, value);
            switch (key)
            {
                case "numZone": _numZone = value; break;
                case "numGroup": _numGroup = value; break;
                case "numNode": _numNode = value; break;
            }
		}

        public override void Connect()
        {
			onConsole("TalviVexMotorExtenson connect");
			// Marks the tile connected up front; a non-wildcard unit needs no further setup here.
			Connected = true;

			if (_device.isWildCard)
			{
				// Dealer values overwrite the wildcard's address before the lookup, because the
				// comparison below uses its zgn.
				_device.Zone = _numZone;
				_device.Group = _numGroup;
				_device.Node = _numNode;

				// List.Find returns the first non-wildcard device, in list order, whose zgn is
				// below the wildcard's, or null if none qualifies, so the result depends on the
				// order of owner.Devices. Example: with real devices of zgn 50 and 20 listed in
				// that order and a wildcard of zgn 60, the device with 50 is chosen.
				var master = _owner.Devices.Find(x => !x.isWildCard && _device.zgn > x.zgn);
				if (master != null)
				{
					onConsole("TalviVexLightingExtenson Wildcard " + master.Name);
					// The wildcard takes the master's channel set and bus addressing, so channel
					// operations on this tile then use the channel list taken from the master.
					_device.Channels = master.Channels;
					_device.Bus = master.Bus;
					_device.Device = master.Device;
					_device.isColor = master.isColor;
					_device.isCCT = master.isCCT;
					_device.isRGBW = master.isRGBW;
					_device.isOn = master.isOn;
					_device.isCirc = master.isCirc;
				}
			}

			// Ends the connect step through the base class on both the wildcard and the normal
			// path.
			onEnd();
        }


//-----------------------------------------------------------------------------
// Update
//-----------------------------------------------------------------------------
		protected override void onClear(string message)
        {
			((PropertyValue<bool>)_properties["buttonv"]).Value = false;
			((PropertyValue<bool>)_properties["motor1v"]).Value = false;
			((PropertyValue<bool>)_properties["motor2v"]).Value = false;
			((PropertyValue<bool>)_properties["motor3v"]).Value = false;
			((PropertyValue<bool>)_properties["motor4v"]).Value = false;
        }


		/// <summary>
		/// Republishes the whole tile from the device object; it runs after every operation and
		/// through onCSUpdate.
		/// </summary>
		protected override void onUpdate()
		{
            try
            {
				onConsole(string.Format("TalviVexMotorExtenson onUpdate I:{0} X:{1} L:{2}", _initializing, _hasError, _isLicensed));
				// Skips publishing while initializing, after an error, or without a license, which
				// leaves the last shown values in place.
				if (_initializing || _hasError || !_isLicensed) return;
				onConsole(string.Format("TalviVexMotorExtenson onUpdate O:{0} P:{1}", _device.isOpened, _device.Position));

				((PropertyValue<string>)_properties["mainIcon"]).Value = "icList";
				((PropertyValue<string>)_properties["secIcon"]).Value = "";

				((PropertyValue<string>)_properties["mainStatus"]).Value = _device.Name;
				((PropertyValue<string>)_properties["mainTitle"]).Value = _device.Name;

				((PropertyValue<bool>)_properties["buttonv"]).Value = true;
                ((PropertyValue<bool>)_properties["button3v"]).Value = _device.numChannels == 3;
                ((PropertyValue<bool>)_properties["motor1v"]).Value = _device.numChannels > 1;
                ((PropertyValue<bool>)_properties["motor2v"]).Value = _device.numChannels > 1;
                ((PropertyValue<bool>)_properties["motor3v"]).Value = _device.numChannels > 3;
                ((PropertyValue<bool>)_properties["motor4v"]).Value = _device.numChannels > 3;

				// Channels[0] and Channels[1] are read once there are at least two channels,
				// Channels[2] once there are three. Channel 4 is read only when there are more than three.
				if (_device.numChannels > 1)
				{
                    ((PropertyValue<string>)_properties["motor1l"]).Value = _device.Channels[0].Name;
					((PropertyValue<Int16>)_properties["motor1"]).Value = _device.Channels[0].Position;
                    ((PropertyValue<string>)_properties["motor2l"]).Value = _device.Channels[1].Name;
                    ((PropertyValue<Int16>)_properties["motor2"]).Value = _device.Channels[1].Position;
                    // With exactly three channels the third label is set but its position is not,
                    // matching motor3v being false. That channel is moved with Retract Motor 3 and
                    // Extend Motor 3 instead.
                    if (_device.numChannels > 2) ((PropertyValue<string>)_properties["motor3l"]).Value = _device.Channels[2].Name;
                    if (_device.numChannels > 3) ((PropertyValue<Int16>)_properties["motor3"]).Value = _device.Channels[2].Position;
					if (_device.numChannels > 3)
					{
						((PropertyValue<Int16>)_properties["motor4"]).Value = _device.Channels[3].Position;
						((PropertyValue<string>)_properties["motor4l"]).Value = _device.Channels[3].Name;
					}
				}

				((PropertyValue<string>)_properties["presets"]).Value = _currentPreset;

				// Commit sends all the values set above to the tile in one step.
				Commit();
			}

			catch (Exception Exception)
			{
				// Failures while reading channels or properties are logged and not rethrown.
				onException("TalviVexMotorExtenson onUpdate", Exception);
			}
		}
    }
}
