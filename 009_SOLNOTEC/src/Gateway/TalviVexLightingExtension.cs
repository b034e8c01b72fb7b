/*
 * Presents one TalviVex light channel, or a wildcard light, as a Crestron extension tile and as a
 * set of program-editor operations. The constructor sets the tile's identity, subscribes to the
 * gateway's debug and license events, and declares the user attributes and tile properties. Tile
 * button presses arrive in DoCommand and slider or list changes arrive in SetDriverPropertyValue;
 * both, like the programmable operations, check _isLicensed first. They then forward the request
 * to the owning PlatformGateway together with the shared CsDevice and call onUpdate, which redraws
 * every tile property from that device record. Connect loads the saved ramp and, for a wildcard,
 * copies its address and capabilities from a matching fixed device.
 */
using System;
using System.Collections.Generic;
using SOLNOTEC.TalviVex.Platform;
using SOLNOTEC.Device.TalviVex;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Exceptions;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
namespace SOLNOTEC.Gateway
{

	/// <summary>
	/// Reads all displayed state from the shared CsDevice and sends every device write through the
	/// owning gateway, so this class holds only UI choices such as the ramp, the preset selection
	/// and the RGBW flag.
	/// </summary>
	public class TalviVexLightingExtension : SOLNOTECGatewayExtension, ICSExtension, IPlatformExtension
	{
		/// <summary>
		/// Gateway that carries out every device command; the constructor stores the same object in
		/// _platform, so its debug and license events reach this tile.
		/// </summary>
		PlatformGateway _owner { get; set; }
	    /// <summary>
	    /// Device record shared with the gateway. Its capability flags decide which attributes,
	    /// operations and tile controls appear, and its live values (isOn, isCirc, H/S/I, R/G/B/W,
	    /// CCT) are what onUpdate shows.
	    /// </summary>
	    CsDevice _device { get; set; }

		/// <summary>
		/// One tile for a light channel (or a wildcard light), paired under the channel's Leading id, the key the
		/// gateway keeps it by.
		/// </summary>
		public TalviVexLightingExtension(PlatformGateway owner, CsDevice device)
		{
			_owner = owner;
			_device = device;
			_platform = owner;
			ID = device.Leading;
			// Falls back to the Leading id when the device has no name, so the tile title is never
			// null.
			Name = device.Name ?? device.Leading;
			Desc = "TalviVex Light";
			Manuf = "TalviVex";
			Model = device.isWildCard ? "TalviVex Wildcard Light" : "TalviVex Light";
			DeviceType = Crestron.RAD.Common.Enums.DeviceTypes.Gateway.ToString();
			_platform.onPlatformDebug += onDebug;
			_platform.onPlatformLicense += onLicense;
			establishAttributes();
			establishProperties();
		}

		/// <summary>
		/// Redraws the tile from the current device record and sends nothing to the gateway.
		/// </summary>
		public void onCSUpdate()
		{
			onUpdate();
		}
		private void establishAttributes()
		{
			establishAttributesScreen(false, true);
			establishAttributesClick(true);

            // Both branches register the same "useRGBW" key and differ only in the label: on a
            // CCT-capable color light it selects RGBW, and on a color light without CCT it selects
            // RGB. A non-color light gets no toggle, so _useRGBW stays false.
            if(_device.isColor && _device.isCCT)
    			AddUserAttribute(UserAttributeType.Full, "useRGBW", "Use RGBW ", "Checked if Color is to be RGBW instead of HSV", true, UserAttributeRequiredForConnectionType.Optional, UserAttributeDataType.Bool,"false");

            if (_device.isColor && !_device.isCCT)
                AddUserAttribute(UserAttributeType.Full, "useRGBW", "Use RGB ", "Checked if Color is to be RGB instead of HSV", true, UserAttributeRequiredForConnectionType.Optional, UserAttributeDataType.Bool, "false");

            // A wildcard has no fixed address; these three values are stored by onUShorts and
            // written into the device's Zone, Group and Node in Connect.
            if (_device.isWildCard)
            {
                AddUserAttribute(UserAttributeType.Full, "numZone", "Virtual Zone", "Virtual Zone", true, UserAttributeRequiredForConnectionType.Optional, UserAttributeDataType.UShort, "");
                AddUserAttribute(UserAttributeType.Full, "numGroup", "Virtual Group", "Virtual Group", true, UserAttributeRequiredForConnectionType.Optional, UserAttributeDataType.UShort, "");
                AddUserAttribute(UserAttributeType.Full, "numNode", "Virtual Node", "Virtual Node", true, UserAttributeRequiredForConnectionType.Optional, UserAttributeDataType.UShort, "");
            }

			_onlyTile = false;
			xmlVersion = "Light.xml";
		}

		private void establishProperties()
		{

            onConsole("TalviVexLightingExtenson establishProperties");
            // The base main properties come first. Every control below uses a range of 0 to 240,
            // except cct, whose 1700 to 7000 range matches the CCT operation's Min and Max.
            establishPropertiesMain();

            // -- attribute
            _properties["hue"] = CreateProperty<Int16>(new PropertyDefinition("hue", "", DevicePropertyType.RangeInt, 0, 240, +1));
            _properties["sat"] = CreateProperty<Int16>(new PropertyDefinition("sat", "", DevicePropertyType.RangeInt, 0, 240, +1));
            _properties["int"] = CreateProperty<Int16>(new PropertyDefinition("int", "", DevicePropertyType.RangeInt, 0, 240, +1));

            _properties["red"] = CreateProperty<Int16>(new PropertyDefinition("red", "", DevicePropertyType.RangeInt, 0, 240, +1));
            _properties["green"] = CreateProperty<Int16>(new PropertyDefinition("green", "", DevicePropertyType.RangeInt, 0, 240, +1));
            _properties["blue"] = CreateProperty<Int16>(new PropertyDefinition("blue", "", DevicePropertyType.RangeInt, 0, 240, +1));
            _properties["white"] = CreateProperty<Int16>(new PropertyDefinition("white", "", DevicePropertyType.RangeInt, 0, 240, +1));
            _properties["cct"] = CreateProperty<Int16>(new PropertyDefinition("cct", "", DevicePropertyType.RangeInt, 1700, 7000, +1));

            // The tile slider allows 0 to 240 seconds, while the programmable operations accept
            // ramps up to 64800 seconds.
            _properties["ramp"] = CreateProperty<Int16>(new PropertyDefinition("ramp", "", DevicePropertyType.RangeInt, 0, 240, +1));

            // Checkbox icon names for the on/off and circadian on/off rows; onUpdate sets them
            // from isOn and isCirc.
            _properties["oni"] = CreateProperty<string>(new PropertyDefinition("oni", "", DevicePropertyType.String));
            _properties["offi"] = CreateProperty<string>(new PropertyDefinition("offi", "", DevicePropertyType.String));
            _properties["coni"] = CreateProperty<string>(new PropertyDefinition("coni", "", DevicePropertyType.String));
            _properties["coffi"] = CreateProperty<string>(new PropertyDefinition("coffi", "", DevicePropertyType.String));

            // -- visibility
            _properties["buttonv"] = CreateProperty<bool>(new PropertyDefinition("buttonv", "", DevicePropertyType.Boolean));
            // Visibility flags are computed in onUpdate. onClear sets buttonv, colorv, solarv,
            // intv, rgbwv and cctv to false.
            _properties["solarv"] = CreateProperty<bool>(new PropertyDefinition("solarv", "", DevicePropertyType.Boolean));
            _properties["colorv"] = CreateProperty<bool>(new PropertyDefinition("colorv", "", DevicePropertyType.Boolean));
            _properties["intv"] = CreateProperty<bool>(new PropertyDefinition("intv", "", DevicePropertyType.Boolean));
            _properties["rgbwv"] = CreateProperty<bool>(new PropertyDefinition("rgbwv", "", DevicePropertyType.Boolean));
            _properties["whitev"] = CreateProperty<bool>(new PropertyDefinition("whitev", "", DevicePropertyType.Boolean));
            _properties["cctv"] = CreateProperty<bool>(new PropertyDefinition("cctv", "", DevicePropertyType.Boolean));

            var presetProperties = new List<IPropertyAvailableValue>();
            // Builds 24 entries, j = 1 to 24, which matches the Min of 1 and Max of 24 on Store
            // and Recall.
            for (var j = 1; j < 25; j++)
            {
                // The value is formatted with two digits, so j = 7 gives "07" alongside "Preset7".
                // When an entry is chosen, SetDriverPropertyValue converts "07" back to the index
                // 7.
                PropertyAvailableValue<string> myStringProperty = new PropertyAvailableValue<string>(
                    String.Format("{0:00}", j),
                    DevicePropertyType.String,
                    String.Format("Preset{0}", j),
                    String.Format("Preset{0}", j));
                presetProperties.Add(myStringProperty);
            }
            _properties["presets"] = CreateProperty<string>(new PropertyDefinition("presets", "", DevicePropertyType.String, presetProperties));

		}

        /// <summary>
        /// Handles tile button commands. An unlicensed driver gets an Error result. "showDetail"
        /// and unknown commands do nothing but still return Success, and a thrown exception is
        /// logged through onException before Success is returned.
        /// </summary>
        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            try
            {
                // Only the first parameter is logged, or an empty string when there is none. A
                // null array throws here, and the catch below handles it.
                onConsole("TalviVexLightingExtenson  DoCommand C:" + command + " P:" + ((parameters.Length>0)?parameters[0]:""));

                if (!_isLicensed)
                    return new OperationResult(OperationResultCode.Error, "License Expired");

                switch (command)
                {
                    case "toggle":

                        // The direction comes from the device's cached isOn, so a toggle depends
                        // on the gateway having kept that flag current. Both directions use the
                        // stored default ramp.
                        if (_device.isOn) Off(_ramp); else On(_ramp);

                        break;

                    case "showDetail":
                        break;

                    case "store":

                        // Uses the preset last picked from the "presets" list. Until one is
                        // picked, _currentPresetIndex is 0, which is below Store's Min of 1, and 0
                        // is passed on unchanged.
                        Store(_currentPresetIndex);

                        break;

                    case "recall":

                        // Same preset index as "store", recalled with the stored default ramp.
                        Recall(_currentPresetIndex, _ramp);

                        break;

                    case "on":

                        On(_ramp);

                        break;

                    case "off":
               				
                        Off(_ramp);

                        break;

                    case "con":

                        CircadianOn();

                        break;

                    case "coff":

                        CircadianOff();

                        break;

                }
            }
            catch (Exception e)
            {
                onException("TalviVexLightingExtenson  DoCommand" , e);
            }
            // Also reached after a caught exception, so callers receive Success even when the
            // command threw.
            return new OperationResult(OperationResultCode.Success);
        }

        /// <summary>
        /// Both are set together from the preset list: onUpdate shows the string, and Store and
        /// Recall use the number.
        /// </summary>
        string _currentPreset { get; set; }
        int _currentPresetIndex { get; set; }

        /// <summary>
        /// Handles slider and list changes from the tile. Each value goes through Convert.ToInt16,
        /// which throws on non-numeric or out-of-range input, and nothing here catches it. Choosing
        /// a preset only records the selection; nothing reaches the device until a store or recall
        /// command arrives.
        /// </summary>
        protected override IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value)
        {
            onConsole(String.Format("TalviVexLightingExtenson  SDPV {0}:{1}", propertyKey, value));

            if (!_isLicensed)
                return new OperationResult(OperationResultCode.Error, "License Expired");

            switch (propertyKey)
            {
                case "hue":
                    Hue(Convert.ToInt16(value));
                    break;
                case "sat":
                    Sat(Convert.ToInt16(value));
                    break;
                case "int":
                    // Intensity and CCT use the stored ramp. The single-channel helpers called by
                    // the other cases pass a ramp of 0 to the gateway.
                    Intensity(Convert.ToInt16(value), _ramp);
                    break;
                case "red":
                    Red(Convert.ToInt16(value));
                    break;
                case "green":
                    Green(Convert.ToInt16(value));
                    break;
                case "blue":
                    Blue(Convert.ToInt16(value));
                    break;
                case "white":
                    White(Convert.ToInt16(value));
                    break;

                case "cct":
                    CCT(Convert.ToInt16(value), _ramp);
                    break;


                case "ramp":
                    // The slider value becomes the default ramp for later commands and is
                    // persisted; it is not sent to the device.
                    Ramp(Convert.ToInt16(value));
                    break;

                case "presets":
                    // Choosing "07" stores "07" and the index 7. For a non-numeric value,
                    // _currentPreset is already set when the next line throws.
                    _currentPreset = Convert.ToString(value);
                    _currentPresetIndex = Convert.ToInt16(_currentPreset);
                    break;
            }

        	return new OperationResult(OperationResultCode.Success);
        }

        #region Used for program editor

        /// <summary>
        /// The IsSupported attributes name these predicates. For a color light exactly one of
        /// useHSV, useRGBW and useRGB is true, chosen by the useRGBW attribute and isCCT. A
        /// non-color light gets only useInt. useCCT and useSolar are independent of the rest.
        /// </summary>
        public bool useHSV()
        {
            return (!_useRGBW && _device.isColor);
        }


        public bool useRGBW()
        {
            return (_useRGBW && _device.isColor && _device.isCCT);
        }

        public bool useRGB()
        {
            return (_useRGBW && _device.isColor && !_device.isCCT);
        }


        /// <summary>
        /// Only non-color lights get the editor's Intensity operation, but onUpdate also shows the
        /// tile's intensity control for color lights in HSV mode.
        /// </summary>
        public bool useInt()
        {
            return (!_device.isColor);
        }

        public bool useCCT()
        {
            return _device.isCCT;
        }

        public bool useSolar()
        {
            return _device.isSolar;
        }


        #endregion


        #region Driver Operations

        /// <summary>
        /// Each operation returns silently when unlicensed, otherwise sends one gateway call for
        /// _device and then redraws. The unchecked UInt16 casts hold the editor's 0 to 64800 second
        /// range, since that range stays below 65535.
        /// </summary>
        [ProgrammableOperation("On")]
        public void On(
            [Display("Ramp Seconds"),
            Unit(Unit.Seconds),
            Default(2),
            Min(0),
            Max(64800)] int seconds)
        {
            onConsole(String.Format("TalviVexLightingExtenson On L:{0}", _isLicensed));
            if (!_isLicensed) return;
            _owner.setOn(_device, (UInt16)seconds);
            
            // Redraws right after the call, so the tile shows whatever isOn value the gateway has
            // set by then.
            onUpdate();
        }

        [ProgrammableOperation("Off")]
        public void Off(
            [Display("Ramp Seconds"),
            Unit(Unit.Seconds),
            Default(2),
            Min(0),
            Max(64800)] int seconds)
        {
            onConsole(String.Format("TalviVexLightingExtenson Off L:{0}", _isLicensed));
            if (!_isLicensed) return;
            _owner.setOff(_device, (UInt16)seconds);
            
            onUpdate();
        }

        /// <summary>
        /// Offered only when the device reports isSolar; it takes no ramp. The gateway's isCirc
        /// flag drives the coni and coffi icons.
        /// </summary>
        [ProgrammableOperation("Circadian On"), IsSupported("TalviVexLightingExtension", "useSolar")]
        public void CircadianOn()
        {
            onConsole(String.Format("TalviVexLightingExtenson CircadianOn L:{0}", _isLicensed));
            if (!_isLicensed) return;
            _owner.setCircOn(_device);
           
            onUpdate();
        }

        [ProgrammableOperation("Circadian Off"), IsSupported("TalviVexLightingExtension", "useSolar")]
        public void CircadianOff()
        {
            onConsole(String.Format("TalviVexLightingExtenson CircadianOff L:{0}", _isLicensed));
            if (!_isLicensed) return;
            _owner.setCircOff(_device);
            
            onUpdate();
        }

        [ProgrammableOperation("Recall")]
        public void Recall(
            [Display("Preset"),
            Unit(Unit.NoUnits),
            Default(1),
            Min(1),
            Max(24)] int recall,
            [Display("Ramp Seconds"),
            Unit(Unit.Seconds),
            Default(2),
            Min(0),
            Max(64800)] int seconds)
        {
            onConsole(String.Format("TalviVexLightingExtenson Recall: {0} {1} L:{2}", recall, seconds, _isLicensed));
            if (!_isLicensed) return;
            // The preset, 1 to 24 in the editor, is cast to Int16 for the gateway.
            _owner.setRecall(_device, (Int16)recall, (UInt16)seconds);
            
            onUpdate();
        }

        [ProgrammableOperation("Store")]
        public void Store(
            [Display("Preset"),
            Unit(Unit.NoUnits),
            Default(1),
            Min(1),
            Max(24)] int save)
        {
            onConsole(String.Format("TalviVexLightingExtenson Save: {0} L:{1}", save, _isLicensed));
            if (!_isLicensed) return;
            // Store has no ramp parameter of its own and forwards the stored default ramp.
            _owner.setStore(_device, (Int16)save, _ramp);
            
            onUpdate();
        }

        [ProgrammableOperation("CCT"), IsSupported("TalviVexLightingExtension", "useCCT")]
        public void CCT(
            [Display("CCT"),
            Unit(Unit.NoUnits),
            Default(3500),
            Min(1700),
            Max(7000)] int cct,
            [Display("Ramp Seconds"),
            Unit(Unit.Seconds),
            Default(2),
            Min(0),
            Max(64800)] int seconds)
        {
            onConsole(String.Format("TalviVexLightingExtenson CCT: {0} {1} L:{2}", cct, seconds, _isLicensed));
            if (!_isLicensed) return;
            // Int16 comfortably holds the 1700 to 7000 range.
            _owner.setCCT(_device, (Int16) cct, (UInt16) seconds);
            
            onUpdate();
        }
        
        
        [ProgrammableOperation("HSV"), IsSupported("TalviVexLightingExtension", "useHSV")]
        public void HSV(
                [Display("Hue"),
                Unit(Unit.NoUnits),
                Default(120),
                Min(0),
                Max(240)] int hue,

                [Display("Saturation"),
                Unit(Unit.NoUnits),
                Default(120),
                Min(0),
                Max(240)] int saturation,

                [Display("Intensity"),
                Unit(Unit.NoUnits),
                Default(120),
                Min(0),
                Max(240)] int intensity,

                [Display("Ramp Seconds"),
                Unit(Unit.Seconds),
                Default(2),
                Min(0),
                Max(64800)] int seconds)
        {
            onConsole(String.Format("TalviVexLightingExtenson HSV: {0}:{1}:{2}:{3} L:{4}", hue, saturation, intensity, seconds, _isLicensed));
            if (!_isLicensed) return;
            // The ramp is passed whole, so the Max of 64800 seconds reaches the device.
            _owner.setHSV(_device, (Int16)hue, (Int16)saturation, (Int16)intensity, seconds);
            
            onUpdate();
        }

        [ProgrammableOperation("RGBW"), IsSupported("TalviVexLightingExtension", "useRGBW")]
        public void RGBW(
                [Display("Red"),
                Unit(Unit.NoUnits),
                Default(120),
                Min(0),
                Max(240)] int red,

                [Display("Green"),
                Unit(Unit.NoUnits),
                Default(120),
                Min(0),
                Max(240)] int green,

                [Display("Blue"),
                Unit(Unit.NoUnits),
                Default(120),
                Min(0),
                Max(240)] int blue,

                [Display("White"),
                Unit(Unit.NoUnits),
                Default(120),
                Min(0),
                Max(240)] int white,

                [Display("Ramp Seconds"),
                Unit(Unit.Seconds),
                Default(2),
                Min(0),
                Max(64800)] int seconds)
        {
            onConsole(String.Format("TalviVexLightingExtenson RGBW: {0}:{1}:{2}:{3}:{4} L:{5}", red, green, blue, white, seconds, _isLicensed));
            if (!_isLicensed) return;
            // As in HSV, the ramp is passed as an int without a cast.
            _owner.setRGBW(_device, (Int16)red, (Int16)green, (Int16)blue, (Int16)white, seconds);
            
            onUpdate();
        }

        /// <summary>
        /// Uses the same gateway call as RGBW with white fixed at 0, and the log line reads RGBW
        /// with a white value of 0.
        /// </summary>
        [ProgrammableOperation("RGB"), IsSupported("TalviVexLightingExtension", "useRGB")]
        public void RGB(
                [Display("Red"),
                Unit(Unit.NoUnits),
                Default(120),
                Min(0),
                Max(240)] int red,

                [Display("Green"),
                Unit(Unit.NoUnits),
                Default(120),
                Min(0),
                Max(240)] int green,

                [Display("Blue"),
                Unit(Unit.NoUnits),
                Default(120),
                Min(0),
                Max(240)] int blue,

                [Display("Ramp Seconds"),
                Unit(Unit.Seconds),
                Default(2),
                Min(0),
                Max(64800)] int seconds)
        {
            onConsole(String.Format("TalviVexLightingExtenson RGBW: {0}:{1}:{2}:{3}:{4} L:{5}", red, green, blue, 0, seconds, _isLicensed));
            if (!_isLicensed) return;
            _owner.setRGBW(_device, (Int16)red, (Int16)green, (Int16)blue, (Int16)0, seconds);

            onUpdate();
        }

        /// <summary>
        /// seconds defaults to 0 for callers that omit it. The tile path in SetDriverPropertyValue
        /// passes the stored ramp, and its slider can send an intensity of 0, which the editor's
        /// Min of 1 does not allow.
        /// </summary>
        [ProgrammableOperation("Intensity"), IsSupported("TalviVexLightingExtension", "useInt")]
        public void Intensity(
                [Display("Intensity"),
                Unit(Unit.NoUnits),
                Default(120),
                Min(1),
                Max(240)]  int intensity,

                [Display("Ramp Seconds"),
                Unit(Unit.Seconds),
                Default(2),
                Min(0),
                Max(64800)] int seconds = 0)
        {
            onConsole(String.Format("TalviVexLightingExtenson Intensity: {0} L:{1}", intensity, _isLicensed));
            if (!_isLicensed) return;
            _owner.setInt(_device, (Int16)intensity, (UInt16)seconds);
            
            onUpdate();
        }

        /// <summary>
        /// Stores the default ramp and saves it under "Ramp"; Connect reads it back and uses 2 when
        /// nothing has been saved. No device command is sent.
        /// </summary>
        void Ramp(int ramp)
        {
            onConsole(String.Format("TalviVexLightingExtenson Ramp: {0} L:{1}", ramp, _isLicensed));
            if (!_isLicensed) return;
            _ramp = (ushort)ramp;
            SaveSetting("Ramp", _ramp);

            onUpdate();
        }

        /// <summary>
        /// This and the other single-channel helpers are private and reached only from
        /// SetDriverPropertyValue. Each sends one value with a ramp of 0 seconds, so a slider move
        /// is applied at once.
        /// </summary>
        void Hue(
                [Display("Hue"),
                Unit(Unit.NoUnits),
                Default(120),
                Min(1),
                Max(240)] int hue)
        {
            onConsole(String.Format("TalviVexLightingExtenson Hue: {0} L:{1}", hue, _isLicensed));
            if (!_isLicensed) return;
            _owner.setHue(_device, (Int16)hue, 0);
            
            onUpdate();
        }

        void Sat(
                [Display("Saturation"),
                Unit(Unit.NoUnits),
                Default(120),
                Min(1),
                Max(240)] int sat)
        {
            onConsole(String.Format("TalviVexLightingExtenson Saturation: {0} L:{1}", sat, _isLicensed));
            if (!_isLicensed) return;
            _owner.setSat(_device, (Int16)sat, 0);
            
            onUpdate();
        }

        void Red(
                [Display("Red"),
                Unit(Unit.NoUnits),
                Default(120),
                Min(1),
                Max(240)] int red)
        {
            onConsole(String.Format("TalviVexLightingExtenson Red: {0} L:{1}", red, _isLicensed));
            if (!_isLicensed) return;
            _owner.setRed(_device, (Int16)red, 0);
            
            onUpdate();
        }

        void Green(
                [Display("Green"),
                Unit(Unit.NoUnits),
                Default(120),
                Min(1),
                Max(240)] int green)
        {
            onConsole(String.Format("TalviVexLightingExtenson Green: {0} L:{1}", green, _isLicensed));
            if (!_isLicensed) return;
            _owner.setGreen(_device, (Int16)green, 0);
            
            onUpdate();
        }

        void Blue(
                [Display("Blue"),
                Unit(Unit.NoUnits),
                Default(120),
                Min(1),
                Max(240)] int blue)
        {
            onConsole(String.Format("TalviVexLightingExtenson Blue: {0} L:{1}", blue, _isLicensed));
            if (!_isLicensed) return;
            _owner.setBlue(_device, (Int16)blue, 0);
            
            onUpdate();
        }

        void White(
                [Display("White"),
                Unit(Unit.NoUnits),
                Default(120),
                Min(1),
                Max(240)] int white)
        {
            onConsole(String.Format("TalviVexLightingExtenson White: {0} L:{1}", white, _isLicensed));
            if (!_isLicensed) return;
            _owner.setWhite(_device, (Int16)white, 0);
            
            onUpdate();
        }

        #endregion

		#region Driver Attributes

	    /// <summary>
	    /// Set by onBools from the user attribute and copied into _device.isRGBW only in Connect. A
	    /// later change updates the tile and editor predicates but not the device flag until the
	    /// next Connect.
	    /// </summary>
	    bool _useRGBW { get; set; }
        protected override void onBools(string key, bool value)
        {
            // The base handler runs first, so the base class still sees every key before this
            // class picks out "useRGBW".
            base.onBools(key, value);

	        switch (key)
			{
                case "useRGBW":
                    _useRGBW = value;
                    break;
			}
        }

        /// <summary>
        /// These three are used only for wildcards, in Connect.
        /// </summary>
        UInt16 _numZone { get; set; }
        UInt16 _numGroup { get; set; }
        UInt16 _numNode { get; set; }
        /// <summary>
        /// Default ramp for tile commands and Store. It is 0 until Connect loads the saved value,
        /// so commands before Connect use a ramp of 0.
        /// </summary>
        UInt16 _ramp { get; set; }

	    protected override void onUShorts(string key, UInt16 value)
	    {
            base.onUShorts(key, value);

	        switch (key)
	        {
	            case "numZone":
	                _numZone = value;
	                break;
	            case "numGroup":
	                _numGroup = value;
	                break;
	            case "numNode":
	                _numNode = value;
	                break;

	        }
        }
	    #endregion

		#region Initialization

		/// <summary>
		/// The attribute values must already have arrived, because this method copies _useRGBW and
		/// the virtual zone, group and node into the device. onEnd is called last, after the device
		/// is fully configured.
		/// </summary>
		public override void Connect()
		{
			onConsole("TalviVexLightingExtenson connect");
			
			Connected = true;

			_device.isRGBW = _useRGBW;

			// Uses 2 seconds when no "Ramp" setting has been saved.
			_ramp = getSetting<UInt16>("Ramp", 2);

		    if (_device.isWildCard)
		    {
                _device.Zone = _numZone;
                _device.Group = _numGroup;
                _device.Node = _numNode;

                // Picks the first non-wildcard device in list order whose zgn is smaller than this
                // wildcard's, or null. For example, with list zgn values 300 then 100 and a
                // wildcard of 200, 300 fails and 100 is chosen.
                CsDevice master = _owner.Devices.Find(x => !x.isWildCard && _device.zgn>x.zgn);

		        if (master != null)
		        {
		            onConsole("TalviVexLightingExtenson Wildcard " + master.Name);
		            // Copies the master's channels, bus, device, capability and state flags so the
		            // wildcard is driven and shown like it. The attributes were declared in the
		            // constructor from the wildcard's own flags, so these copies change the
		            // predicates and tile visibility but not which attributes were offered.
		            _device.Channels = master.Channels;
		            _device.Bus = master.Bus;
                    _device.Device = master.Device;

                    _device.isColor = master.isColor;
		            _device.isCCT = master.isCCT;
		            // Overwrites the isRGBW value that was set from _useRGBW at the start of
		            // Connect.
		            _device.isRGBW = master.isRGBW;

		            _device.isOn = master.isOn;
		            _device.isCirc = master.isCirc;

		        }
		    }

            onEnd();
		}

        /// <summary>
        /// Hides the controls but leaves whitev and every value property unchanged.
        /// </summary>
        protected override void onClear(string message)
        {
            _properties["buttonv"].Value = false;
            _properties["colorv"].Value = false;
            _properties["solarv"].Value = false;
            _properties["intv"].Value = false;
            _properties["rgbwv"].Value = false;
            _properties["cctv"].Value = false;
            
        }

        /// <summary>
        /// Does nothing while initializing, after an error or when unlicensed. Otherwise it
        /// rewrites every tile property from the device and calls Commit once, after all of them
        /// are assigned. Exceptions are logged, not rethrown.
        /// </summary>
        protected override void onUpdate()
        {
            try
            {
                onConsole(String.Format("TalviVexLightingExtenson onUpdate I:{0} X:{1} L:{2}", _initializing, _hasError, _isLicensed));

                if (!_initializing && !_hasError && _isLicensed)
                {
                    onConsole(String.Format("TalviVexLightingExtenson onUpdate CV:{0} CCT:{1}", _device.isColor, _device.isCCT));
                    _properties["mainIcon"].Value = (_device.isOn) ? "icLightsOnRegular" : "icLightsOffRegular";
                    _properties["secIcon"].Value = "";
                    _properties["mainStatus"].Value = _device.Name;
                    _properties["mainTitle"].Value = _device.Name;

                    _properties["buttonv"].Value = true;

                    _properties["oni"].Value = (_device.isOn) ? "icCheckboxOn" : "icCheckboxOff";
                    _properties["offi"].Value = (!_device.isOn) ? "icCheckboxOn" : "icCheckboxOff";

                    _properties["coni"].Value = (_device.isCirc) ? "icCheckboxOn" : "icCheckboxOff";
                    _properties["coffi"].Value = (!_device.isCirc) ? "icCheckboxOn" : "icCheckboxOff";


                    // For a color CCT light with useRGBW checked, colorv, intv and cctv are false
                    // while rgbwv and whitev are true. With it unchecked, the result flips:
                    // colorv, intv and cctv are true, and rgbwv and whitev are false. A non-color
                    // light shows intv and, if isCCT is set, cctv.
                    _properties["colorv"].Value = _device.isColor && !_useRGBW;
                    _properties["solarv"].Value = _device.isSolar;
                    _properties["intv"].Value = (_device.isColor && !_useRGBW) || !_device.isColor;
                    _properties["rgbwv"].Value = _useRGBW;
                    _properties["whitev"].Value = useRGBW();
                    _properties["cctv"].Value = _device.isCCT && !_useRGBW;
                    _properties["hue"].Value = _device.H;
                    _properties["sat"].Value = _device.S;
                    _properties["int"].Value = _device.I;

                    _properties["red"].Value = _device.R;
                    _properties["green"].Value = _device.G;
                    _properties["blue"].Value = _device.B;
                    _properties["white"].Value = _device.W;
                    _properties["cct"].Value = _device.CCT;

                    _properties["ramp"].Value = (Int16)_ramp;
                    // Stays null until a preset has been chosen from the list.
                    _properties["presets"].Value = _currentPreset;
                    
                    Commit();
                }
            }
            catch (Exception e)
            {
                onException("TalviVexLightingExtenson onUpdate", e);
            }
        }

		#endregion
    }

}
