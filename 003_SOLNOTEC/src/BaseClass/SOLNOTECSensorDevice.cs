namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// Defines a sensor device with optional capabilities: temperature, humidity,
	/// light level, light color temperature, pressure, photosensors, active timeout,
	/// air quality and power metering, on top of the relay functions.
	///</summary>

	public class SOLNOTECSensorDevice : SOLNOTECRelayDevice
	{
		/// <summary>Internal value used for bool.</summary>
		private bool _hasTemperature;

		/// <summary>Internal value used for double.</summary>
		private double _temperature;

		/// <summary>Internal value used for bool.</summary>
		private bool _isCelsius;

		/// <summary>Internal value used for bool.</summary>
		private bool _hasHumidity;

		/// <summary>Internal value used for long.</summary>
		private long _humidity;

		/// <summary>Internal value used for bool.</summary>
		private bool _hasAbsoluteHumidity;

		/// <summary>Internal value used for double.</summary>
		private double _absoluteHumidity;

		/// <summary>Internal value used for bool.</summary>
		private bool _hasLightLevel;

		/// <summary>Internal value used for long.</summary>
		private long _lightLevel;

		/// <summary>Internal value used for bool.</summary>
		private bool _hasRelativeLight;

		/// <summary>Internal value used for double.</summary>
		private double _relativeLight;

		/// <summary>Internal value used for bool.</summary>
		private bool _hasLightColorTemperature;

		/// <summary>Internal value used for long.</summary>
		private long _lightColorTemperature;

		/// <summary>Internal value used for bool.</summary>
		private bool _hasPressure;

		/// <summary>Internal value used for double.</summary>
		private double _pressure;

		/// <summary>Internal value used for string.</summary>
		private string _pressureUnits = string.Empty;

		/// <summary>Internal value used for bool.</summary>
		private bool _hasInternalPhotosensor;

		/// <summary>Internal value used for long.</summary>
		private long _internalPhotosensor;

		/// <summary>Internal value used for bool.</summary>
		private bool _hasExternalPhotosensor;

		/// <summary>Internal value used for long.</summary>
		private long _externalPhotosensor;

		/// <summary>Internal value used for bool.</summary>
		private bool _hasActiveTimeout;

		/// <summary>Internal value used for long.</summary>
		private long _activeTimeout;

		/// <summary>
		/// Available light level range.
		///</summary>
		private SOLNOTECRange _lightLevelRange = new SOLNOTECRange() { min = 0, max = 100000, step = 1 };

		/// <summary>
		/// Avalable color temprature range.
		///</summary>
		private SOLNOTECRange _colorTemperatureRange = new SOLNOTECRange() { min = 1000, max = 10000, step = 1 };

		/// <summary>
		/// Air Quality instance
		///</summary>
		private SOLNOTEC.BaseClass.SOLNOTECAirQuality _airQuality = new SOLNOTECAirQuality();

		/// <summary>
		/// Power Meter insance.
		///</summary>
		private SOLNOTECPowerMeter _powerMeter = new SOLNOTECPowerMeter();

		/// <summary>
		/// Device has a temperature sensor
		///</summary>

		public bool hasTemperature { get => _hasTemperature; set => _hasTemperature = value; }

		/// <summary>
		///Temperature outside
		///</summary>

		public double temperature { get => _temperature; set => _temperature = value; }

		/// <summary>
		/// Temperature is celsiuse
		///</summary>

		public bool isCelsius { get => _isCelsius; set => _isCelsius = value; }

		/// <summary>
		/// Humidity is present.
		///</summary>

		public bool hasHumidity { get => _hasHumidity; set => _hasHumidity = value; }

		/// <summary>
		///  Humidity it self
		///</summary>

		public long humidity { get => _humidity; set => _humidity = value; }

		/// <summary>
		/// Device can report absolute humidity.
		///</summary>

		public bool hasAbsoluteHumidity { get => _hasAbsoluteHumidity; set => _hasAbsoluteHumidity = value; }

		/// <summary>
		/// Absolute humidity value.
		///</summary>

		public double absoluteHumidity { get => _absoluteHumidity; set => _absoluteHumidity = value; }

		/// <summary>
		/// Device has ambient light sensor.
		///</summary>

		public bool hasLightLevel { get => _hasLightLevel; set => _hasLightLevel = value; }

		/// <summary>
		///Light level as reported by the sensor.
		///</summary>

		public long lightLevel { get => _lightLevel; set => _lightLevel = value; }

		/// <summary>
		///Range (or scale) of the ambisnt light sensor.
		///</summary>

		public SOLNOTECRange lightLevelRange { get => _lightLevelRange; set => _lightLevelRange = value; }

		/// <summary>
		/// The device has the ability to report a normalized light level (as oposed to lumens).. 
		///</summary>

		public bool hasRelativeLight { get => _hasRelativeLight; set => _hasRelativeLight = value; }

		/// <summary>
		/// A relative light value between 0.00000 and 1.00000
		///</summary>

		public double relativeLight { get => _relativeLight; set => _relativeLight = value; }

		/// <summary>
		/// The hardware reported the color temprature of te ambient light
		///</summary>

		public bool hasLightColorTemperature { get => _hasLightColorTemperature; set => _hasLightColorTemperature = value; }

		/// <summary>
		/// Light color temprature value.
		///</summary>

		public long lightColorTemperature { get => _lightColorTemperature; set => _lightColorTemperature = value; }

		/// <summary>
		/// Available ranged for the color temprature
		///</summary>

		public SOLNOTECRange colorTemperatureRange { get => _colorTemperatureRange; set => _colorTemperatureRange = value; }

		/// <summary>
		/// The device has a pressure sensor
		///</summary>

		public bool hasPressure { get => _hasPressure; set => _hasPressure = value; }

		/// <summary>
		/// Pressure from the device.
		///</summary>

		public double pressure { get => _pressure; set => _pressure = value; }

		/// <summary>
		/// Units of pressure measurement.
		///</summary>

		public string pressureUnits { get => _pressureUnits; set => _pressureUnits = value; }

		/// <summary>
		/// The device has an internal photosensor
		///</summary>

		public bool hasInternalPhotosensor { get => _hasInternalPhotosensor; set => _hasInternalPhotosensor = value; }

		/// <summary>
		/// Photosensor value.
		///</summary>

		public long internalPhotosensor { get => _internalPhotosensor; set => _internalPhotosensor = value; }

		/// <summary>
		/// The device has an external photosensor
		///</summary>

		public bool hasExternalPhotosensor { get => _hasExternalPhotosensor; set => _hasExternalPhotosensor = value; }

		/// <summary>
		/// External photosensor value.
		///</summary>

		public long externalPhotosensor { get => _externalPhotosensor; set => _externalPhotosensor = value; }

		/// <summary>
		/// Device has an active time out
		///</summary>

		public bool hasActiveTimeout { get => _hasActiveTimeout; set => _hasActiveTimeout = value; }

		/// <summary>
		/// Active time out value
		///</summary>

		public long activeTimeout { get => _activeTimeout; set => _activeTimeout = value; }

		/// <summary>
		/// Air quality instance.
		///</summary>

		public SOLNOTECAirQuality airQuality { get => _airQuality; set => _airQuality = value; }

		/// <summary>
		/// Power Meter Instance
		///</summary>

		public SOLNOTECPowerMeter powerMeter { get => _powerMeter; set => _powerMeter = value; }

		/// <summary>
		/// Tell powerMeter to reset energy calculation
		/// </summary>

		public virtual void setResetEnergy()
		{

		}
	}
}
