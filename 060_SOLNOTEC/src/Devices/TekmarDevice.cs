/*
 * Models one thermostat unit, keeping its setpoints and limits as raw bytes (the E properties) and
 * its setpoint and readings as raw shorts (the H properties), and converting each to °F or °C the
 * moment it is set, according to Scale. Setters for capability flags, Display, Mode and Demand
 * rebuild the derived UI state: mode and fan-mode lists, setpoint range definitions, the
 * temperature string, and the icon, message and feedback strings. Scale is read during every
 * conversion, so it must be set before the raw values it should apply to. Display should follow
 * the Min/Max limits, because it copies them into the range definitions. A demand timer raises
 * onTimerExpired after Minutes.
 */
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using SOLNOTEC.Support;
using System;
using System.Collections.Generic;

namespace SOLNOTEC.Devices
{
    public class TekmarDevice : IDisposable
    {
        /// <summary>
        /// Raised from the demand timer's timeout handler wired in startDemandTimer.
        /// </summary>
        public Action onTimerExpired;
        public Action<string> onConsole;
        public Action<string, Exception> onException;

        /// <summary>
        /// Raw setpoint in the H encoding. It backs SetPointH, which keeps SetPoint converted
        /// alongside it.
        /// </summary>
        private short _setPointH;

        public double Auto { get; set; } = 20;

        /// <summary>
        /// Available mode values offered to the UI. Both getMode and establishDisplayModes pick
        /// from these, so the labels stay consistent between them.
        /// </summary>
        private PropertyAvailableValue<string> oMode { get; set; } = new PropertyAvailableValue<string>("Off", DevicePropertyType.String, "Off", "Off");
        private PropertyAvailableValue<string> cMode { get; set; } = new PropertyAvailableValue<string>("Cool", DevicePropertyType.String, "Cool", "Cool");
        private PropertyAvailableValue<string> sMode { get; set; } = new PropertyAvailableValue<string>("Slab", DevicePropertyType.String, "Slab", "Slab");
        private PropertyAvailableValue<string> hMode { get; set; } = new PropertyAvailableValue<string>("Heat", DevicePropertyType.String, "Heat", "Heat");
        private PropertyAvailableValue<string> aMode { get; set; } = new PropertyAvailableValue<string>("Auto", DevicePropertyType.String, "Auto", "Auto");

        /// <summary>
        /// Replaced by a fresh list on every establishDisplayModes call, so earlier references to
        /// it stop updating.
        /// </summary>
        public List<string> Modes { get; set; } = new List<string>();


        /// <summary>
        /// Fan choices offered only when hasFanP is true.
        /// </summary>
        private PropertyAvailableValue<string> lSpeed { get; set; } = new PropertyAvailableValue<string>("On", DevicePropertyType.String, "On", "On");
        private PropertyAvailableValue<string> aSpeed { get; set; } = new PropertyAvailableValue<string>("Auto", DevicePropertyType.String, "Auto", "Auto");
       
        public List<string> FanModes { get; set; } = new List<string>();

        #region -- DEV ---
        /// <summary>
        /// Derived in establishDisplayMode: Auto sets both isHeat and isCool, and isAuto only for
        /// Auto.
        /// </summary>
        public bool isHeat;
        public bool isCool;
        public bool isAuto;
        #endregion
        /// <summary>
        /// Name is the zero-padded id, so id 7 becomes "0007". Assigning Mode runs
        /// establishDisplayMode, which sets the Off strings; the three assignments below then clear
        /// them to empty. Scale true means °F.
        /// </summary>
        public TekmarDevice(short id, bool scale)
        {
            //constructor called for units not yet registered            
            ID = id;
            Name = $"{id:0000}";
            Type = tkmDevice.unknown;
            Mode = tkmMode.Off;
            Scale = scale;

            displayIcon = "";
            displayMessage = "";
            displayFeedback = "";
        }

        /// <summary>
        /// Seeds default values through the setters, so each converted double follows the current
        /// Scale. The E values take Celsius inputs: 21 for the setpoints, and Fahrenheit limits
        /// passed through FtoC first, such as 95 for the heat maximum. SetPointH takes 70 directly.
        /// Display is not touched here, so the range definitions pick up these limits only when
        /// Display is next assigned.
        /// </summary>
        public void EstablishDisplay()
        {
            try
            {
                onConsole?.Invoke($"Tekmar Device EstablishDisplay");

                HeatE = TekmartHA482.degE(21);
                CoolE = TekmartHA482.degE(21);
                SlabE = TekmartHA482.degE(21);

                SetPointH = TekmartHA482.degH(70);

                HeatEMax = TekmartHA482.degE(TekmartHA482.FtoC(95));
                HeatEMin = TekmartHA482.degE(TekmartHA482.FtoC(40));
                CoolEMax = TekmartHA482.degE(TekmartHA482.FtoC(100));
                CoolEMin = TekmartHA482.degE(TekmartHA482.FtoC(50));
                SlabEMax = TekmartHA482.degE(TekmartHA482.FtoC(122));
                SlabEMin = TekmartHA482.degE(TekmartHA482.FtoC(40));
       
            }
            catch (Exception e) { onException?.Invoke("Tekmar Device EstablishDisplay", e); }
        }

        /// <summary>
        /// Renames the unit to "&lt;type&gt; 0007" style. hasHum becomes true only for th553 and
        /// th557, and is reset to false for every other type.
        /// </summary>
        public void UpdateDevice(tkmDevice type)
        {
            onConsole?.Invoke($"Tekmar Dvice UpdateDevice\t{ID:0000} {type}"); 
            Type = type;
            Name = $"{Type} {ID:0000}";
            hasHum = (type == tkmDevice.th553 || type == tkmDevice.th557);
        }

        /// <summary>
        /// Minutes is stored first because startDemandTimer reads it. Zero means no timer.
        /// </summary>
        public void DemandTimer(int minutes)
        {
            Minutes = minutes;
            startDemandTimer();
        }

        /// <summary>
        /// A zero Minutes returns before disposal, so a timer that is already running keeps going.
        /// Otherwise any previous timer is disposed first, so that only one timeout handler fires.
        /// Minutes * 60 is passed, so 15 minutes gives 900.
        /// </summary>
        public void startDemandTimer()
        {
            if (Minutes == 0) return;
            demandTimer?.Dispose();
            demandTimer = new SOLNOTECTimer(Minutes * 60, false);
            demandTimer.onTimedout += () => { onTimerExpired?.Invoke(); };
        }
        /// <summary>
        /// Disposes the timer but keeps the reference. A later start or Dispose disposes the same
        /// instance again.
        /// </summary>
        public void stopDemandTimer()
        {
            demandTimer?.Dispose();
        }
        public override string ToString()
        {
            // The second "T" and the "F" fields print the raw H shorts, not the converted Temp and
            // Floor.
            return string.Format("ID:{0:0000} T:{1} M:{2} H:{3} C:{4} S:{5} SP:{6} T:{7} F:{8} D:{9}", ID, Type, Mode, HeatE, CoolE, SlabE, SetPointH, _tempH, _floorH, Display);
        }
        #region --- Tekmar Device Implementation ---
        public short ID { get; set; }

        public string Name { get; set; }

        public tkmDevice Type { get; set; }

        public tkmUI UI { get; set; }
        public double Heat { get; set; }
        public double HeatMin { get; set; }
        public double HeatMax { get; set; }
        public double Cool { get; set; }
        public double CoolMin { get; set; }
        public double CoolMax { get; set; }
        public double Slab { get; set; }
        public double SlabMin { get; set; }
        public double SlabMax { get; set; }

        public double SetPoint { get; set; }

        public int Fan { get; set; }

        public tkmSBState SetBack { get; set; }
        public tkmSBEvents Events { get; set; }

        public int HumRel { get; set; }
        public int HumMax { get; set; }
        public int HumMin { get; set; }

        public bool hasHum { get; set; }
        public string Version { get; set; }
        public SOLNOTECTimer demandTimer { get; set; }

        public int Minutes { get; set; }

        public bool showFan { get; set; }
        public bool showHumidity { get; set; }
        public bool hasModes { get; set; }
        public bool hasFanModes { get; set; }

        public double currentTemp { get; set; }
        public string displayTemp { get; set; }
        public string displayIcon { get; set; }
        public string displayMessage { get; set; }
        public string displayFeedback { get; set; }

        public PropertyDefinition displayHeat { get; set; }
        public PropertyDefinition displayCool { get; set; }
        public PropertyDefinition displaySlab { get; set; }
        public PropertyDefinition displayAuto { get; set; }

        public PropertyDefinition displayModes { get; set; }
        public PropertyDefinition displayFanModes { get; set; }
        /// <summary>
        /// Builds a new definition on every read, using the same rules as establishDisplayModes.
        /// Auto needs both cooling and real heat; slab heat alone does not count toward it.
        /// </summary>
        public PropertyDefinition getMode
        {
            get
            {
                List<IPropertyAvailableValue> modes = new List<IPropertyAvailableValue> { oMode };
                if (hasHeat || hasSlab)    modes.Add(hMode);
                if (hasCool)               modes.Add(cMode);
                if (hasCool && hasHeat)    modes.Add(aMode);
                return new PropertyDefinition("modes", "", DevicePropertyType.String, modes);
            }
        }
        /// <summary>
        /// Always starts with Off. Unlike Modes, this list never contains Auto.
        /// </summary>
        public List<string> getModeNames
        {
            get
            {
                List<string> names = new List<string>() { "Off" };
                if (hasHeat || hasSlab) names.Add("Heat");
                if (hasCool)            names.Add("Cool");
                return names;
            }
        }

        private bool _hasHeat {get;set;}
        /// <summary>
        /// Each assignment rebuilds both mode lists, so setting the three flags one after another
        /// rebuilds three times. Only the last rebuild reflects all of them.
        /// </summary>
        public bool hasHeat 
        {
            get => _hasHeat; 
            set
            {
                _hasHeat = value;
                establishDisplayModes();
            }
        }

        private bool _hasCool { get; set; }
        public bool hasCool
        {
            get => _hasCool;
            set
            {
                _hasCool = value;
                establishDisplayModes();
            }
        }

        private bool _hasSlab { get; set; }
        public bool hasSlab
        {
            get => _hasSlab;
            set
            {
                _hasSlab = value;
                establishDisplayModes();
            }
        }


        /// <summary>
        /// Example: hasSlab and hasCool true with hasHeat false gives Off, Heat and Cool, with no
        /// Auto, because Auto tests hasHeat itself. Modes never holds "Off", while the definition
        /// always starts with oMode. hasModes is set true on every run, even when only Off is
        /// offered.
        /// </summary>
        void establishDisplayModes()
        {
            Modes = new List<string>();
            List<IPropertyAvailableValue> modes = new List<IPropertyAvailableValue> { oMode };
            if (hasHeat || hasSlab)
            {
                modes.Add(hMode);
                Modes.Add("Heat");
            }
            if (hasCool)
            {
                modes.Add(cMode);
                Modes.Add("Cool");
            }
            if (hasHeat && hasCool)
            {
                modes.Add(aMode);
                Modes.Add("Auto");
            }
            hasModes = true;
            displayModes = new PropertyDefinition("modes", "", DevicePropertyType.String, modes);
        }

        private bool _hasFanP { get; set; }
        public bool hasFanP
        {
            get => _hasFanP;
            set
            {
                _hasFanP = value;
                establishDisplayFanModes();
            }
        }
        /// <summary>
        /// With hasFanP false the definition has no values, yet hasFanModes is still set true. The
        /// definition lists On before Auto, while FanModes lists Auto before On.
        /// </summary>
        void establishDisplayFanModes()
        {
            FanModes = new List<string>();
            List<IPropertyAvailableValue> modes = new List<IPropertyAvailableValue>();

            if (hasFanP)
            {
                modes.Add(lSpeed);
                modes.Add(aSpeed);
                FanModes.Add("Auto");
                FanModes.Add("On");
            }

            hasFanModes = true;
            displayFanModes = new PropertyDefinition("fanModes", "", DevicePropertyType.String, modes);
        }

        private bool _scale;
        /// <summary>
        /// The setter only stores the flag. Converted values and range definitions keep their old
        /// units until their raw values or Display are set again.
        /// </summary>
        public bool Scale
        {
            get => _scale;
            set
            {
                _scale = value;               
            }
        }
        /// <summary>
        /// When Display is Floor, the heat range uses the slab limits. The cool minimum is kept
        /// above the heat minimum: heat 40 with cool 50 keeps 50, and heat 55 with cool 50 gives
        /// 56. The auto range runs from the cool minimum up to the heat maximum.
        /// </summary>
        void establishDisplayScale()
        {
            onConsole?.Invoke("********************************************************");
            onConsole?.Invoke("********************************************************");
            onConsole?.Invoke($"establishDisplayScale {_scale}  H:{HeatMin}:{HeatMax}  C:{CoolMin}:{CoolMax}  S:{SlabMin}:{SlabMax}:{Display}");
            double mnh = Display == tkmDisplay.Floor ? SlabMin : HeatMin;
            double mxh = Display == tkmDisplay.Floor ? SlabMax : HeatMax;

            double mnc = mnh >= CoolMin ? mnh + 1 : CoolMin;

            onConsole?.Invoke($"hmin:{mnh}  cmin:{mnc}");


            if (_scale)
            {//degF
                // In Fahrenheit the limits are cast to ushort, which drops fractions (40.9 becomes
                // 40). The step is whole degrees.
                displayHeat = new PropertyDefinition("heatS", "", DevicePropertyType.UnsignedInt, (ushort)mnh, (ushort)mxh, 1);
                displayCool = new PropertyDefinition("coolS", "", DevicePropertyType.UnsignedInt, (ushort)mnc, (ushort)CoolMax, 1);
                displaySlab = new PropertyDefinition("slabS", "", DevicePropertyType.UnsignedInt, (ushort)SlabMin, (ushort)SlabMax, 1);
                displayAuto = new PropertyDefinition("autoS", "", DevicePropertyType.UnsignedInt, (ushort)CoolMin, (ushort)mxh, 1);
            }
            else
            {//degC
                // Celsius keeps fractional limits with half-degree steps.
                displayHeat = new PropertyDefinition("heatS", "", DevicePropertyType.DoubleWithHardLimits, mnh, mxh, 0.5);
                displayCool = new PropertyDefinition("coolS", "", DevicePropertyType.DoubleWithHardLimits, mnc, CoolMax, 0.5);
                displaySlab = new PropertyDefinition("slabS", "", DevicePropertyType.DoubleWithHardLimits, SlabMin, SlabMax, 0.5);
                displayAuto = new PropertyDefinition("autoS", "", DevicePropertyType.DoubleWithHardLimits, CoolMin, mxh, 0.5);
            }
        }

        private tkmDisplay _display { get; set; }
        /// <summary>
        /// Rebuilds the range definitions but not currentTemp or displayTemp. Those switch between
        /// floor and air only when FloorH or TempH is next written.
        /// </summary>
        public tkmDisplay Display
        {
            get => _display;
            set
            {
                _display = value;
                establishDisplayScale();
            }
        }

        private byte _heatE { get; set; }
        /// <summary>
        /// Every E setter below stores the raw byte and then converts it through scaledE into the
        /// matching double, using Scale as it is at that moment.
        /// </summary>
        public byte HeatE
        {
            get => _heatE;
            set
            {
                _heatE = value;
                Heat = scaledE(_heatE);
            }
        }

        private byte _heatEMin { get; set; }
        public byte HeatEMin
        {
            get => _heatEMin;
            set
            {
                _heatEMin = value;
                HeatMin = scaledE(_heatEMin);

            }
        }

        private byte _heatEMax { get; set; }
        public byte HeatEMax
        {
            get => _heatEMax;
            set
            {
                _heatEMax = value;
                HeatMax = scaledE(_heatEMax);
            }
        }


        private byte _coolE { get; set; }
        public byte CoolE
        {
            get => _coolE;
            set
            {
                _coolE = value;
                Cool = scaledE(_coolE);
            }
        }
        private byte _coolEMin { get; set; }
        public byte CoolEMin
        {
            get => _coolEMin;
            set
            {
                _coolEMin = value;
                CoolMin = scaledE(_coolEMin);
            }
        }
        private byte _coolEMax { get; set; }
        public byte CoolEMax
        {
            get => _coolEMax;
            set
            {
                _coolEMax = value;
                CoolMax = scaledE(_coolEMax);
            }
        }


        private byte _slabE { get; set; }
        public byte SlabE
        {
            get => _slabE;
            set
            {
                _slabE = value;
                Slab = scaledE(_slabE);
            }
        }
        private byte _slabEMin { get; set; }
        public byte SlabEMin
        {
            get => _slabEMin;
            set
            {
                _slabEMin = value;
                SlabMin = scaledE(_slabEMin);
            }
        }
        private byte _slabEMax { get; set; }
        public byte SlabEMax
        {
            get => _slabEMax;
            set
            {
                _slabEMax = value;
                SlabMax = scaledE(_slabEMax);
            }
        }

        /// <summary>
        /// Converted through scaledH, the Fahrenheit-based path, unlike the E setpoints.
        /// </summary>
        public short SetPointH
        {
            get => _setPointH;
            set 
            { 
                _setPointH = value;
                SetPoint = scaledH(_setPointH);
            
            }
        }
        double _floor { get; set; }
        double _temp { get; set; }


        short _floorH { get; set; }
        /// <summary>
        /// Write-only: the raw value can be read only through ToString, and the converted value
        /// through Floor. Each write also refreshes the display temperature.
        /// </summary>
        public short FloorH
        {
            set
            {
                _floorH = value;
                _floor = scaledH(_floorH);
                establishDisplayTemp();
            }
        }

        public double Floor
        {
            get => _floor;
        }

        short _tempH { get; set; }
        /// <summary>
        /// Same flow as FloorH, feeding Temp instead.
        /// </summary>
        public short TempH
        {
            set
            {
                _tempH = value;
                _temp = scaledH(_tempH);
                establishDisplayTemp();
            }
        }

        public double Temp
        {
            get => _temp;
        }
        /// <summary>
        /// The floor reading is shown when Display is Floor, and the air reading otherwise.
        /// Fahrenheit rounds to whole degrees with at least two digits (5.2 gives "05°F"); Celsius
        /// shows one decimal (21.46 gives "21.5°C").
        /// </summary>
        void establishDisplayTemp()
        {
            currentTemp = Display == tkmDisplay.Floor ? _floor : _temp;
            displayTemp = Scale ? $"{currentTemp:00}°F" : $"{currentTemp:0.0}°C";
            onConsole?.Invoke($"Tekmar Device establishDisplayTemp {currentTemp}:{displayTemp}");
        }

        private tkmMode _mode { get; set; }
        /// <summary>
        /// Every assignment rebuilds the icon and text, even if the mode has not changed.
        /// </summary>
        public tkmMode Mode
        {
            get => _mode;
            set
            {
                _mode = value;
                establishDisplayMode();
            }
        }

        private tkmDemand _demand { get; set; }
        /// <summary>
        /// Demand changes only the message wording, so it triggers the same rebuild as Mode.
        /// </summary>
        public tkmDemand Demand
        {
            get => _demand;
            set 
            { 
                _demand = value;
                establishDisplayMode();
            }
        }
        /// <summary>
        /// Uses the last computed displayTemp. Before any temperature is written, that is null, so
        /// the feedback ends at the "|". A mode or demand value not matched below leaves the
        /// previous strings in place.
        /// </summary>
        void establishDisplayMode()
        {

            onConsole?.Invoke($"Tekmar Device {ID:0000} establishDisplayMode {_mode}");
            isHeat = (_mode == tkmMode.Heat || _mode == tkmMode.Auto);
            isCool = (_mode == tkmMode.Cool || _mode == tkmMode.Auto);
            isAuto = (_mode == tkmMode.Auto);


            switch (_mode)
            {
                case tkmMode.Off:
                    displayIcon = "icClimateDisabled";
                    displayMessage = "^Off";
                    displayFeedback = "^TOff|" + displayTemp;
                    break;
                case tkmMode.Cool:
                    displayIcon = "icCoolingRegular";
                    displayMessage = Demand == tkmDemand.Cool ? "^Cooling" : "^Cool";
                    displayFeedback = Demand == tkmDemand.Cool ? "^TCooling|" + displayTemp : "^TCool|" + displayTemp;
                    break;
                case tkmMode.Heat:
                    displayIcon = "icFireOn";

                    // Slab wording depends on hasSlab alone, so a unit with both heat and slab
                    // reports slab heating.
                    if (hasSlab)
                    {
                        displayMessage = Demand == tkmDemand.Heat ? "^SlabHeating" : "^SlabHeat";
                        displayFeedback = Demand == tkmDemand.Heat ? "^TSlabHeating|" + displayTemp : "^TSlabHeat|" + displayTemp;
                    }
                    else
                    {
                        displayMessage = Demand == tkmDemand.Heat ? "^Heating" : "^Heat";
                        displayFeedback = Demand == tkmDemand.Heat ? "^THeating|" + displayTemp : "^THeat|" + displayTemp;
                    }
                    break;
                case tkmMode.Auto:
                    displayIcon = "icGenericDeviceOn";
                    switch (Demand)
                    {
                        case tkmDemand.None:
                            displayMessage = "^Auto";
                            displayFeedback = "^TAuto|" + displayTemp;
                            break;
                        case tkmDemand.Heat:
                            displayMessage = "^AutoHeating";
                            displayFeedback = "^TAutoHeating|" + displayTemp;
                            break;
                        case tkmDemand.Cool:
                            displayMessage = "^AutoCooling";
                            displayFeedback = "^TAutoCooling|" + displayTemp;
                            break;
                    }
                    break;
                case tkmMode.Vent:
                    displayIcon = "icFanOn";
                    displayMessage = "^Vent";
                    // Vent feedback carries no temperature, unlike every other mode.
                    displayFeedback = "^Vent";
                    break;
            }
        }

        #endregion
        #region -- Helper Methods ---

        /// <summary>
        /// Raw E values are converted to Celsius first, and then to Fahrenheit only when Scale is
        /// true.
        /// </summary>
        double scaledE(byte degE)
        {
            return Scale ? TekmartHA482.CtoF(TekmartHA482.degC(degE)) : TekmartHA482.degC(degE);
        }

        /// <summary>
        /// Raw H values are converted to Fahrenheit first, and then to Celsius only when Scale is
        /// false, so the two encodings use opposite base units.
        /// </summary>
        double scaledH(short degH)
        {
            return Scale ? TekmartHA482.degF(degH) : TekmartHA482.FtoC(TekmartHA482.degF(degH));
        }

        #endregion
        #region IDisposable Support

        /// <summary>
        /// Releases only the demand timer. The callbacks stay attached.
        /// </summary>
        public void Dispose() { demandTimer?.Dispose(); }

        #endregion
    }
}
