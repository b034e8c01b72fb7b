/*
 * Holds the state of an HVAC unit: current temperature, which modes and fan options it offers,
 * setpoints for heat, cool and slab with their limits, humidity limits and fan speed. Each
 * property is a plain stored value that callers or subclasses read and write directly. The mode,
 * fan and setpoint commands are empty virtual methods, so calling them on this class does nothing.
 * A subclass overrides them to act on the unit and keeps these properties up to date.
 */
using System;
using Crestron.SimplSharp;

namespace SOLNOTEC.BaseClass
{
	public class CPLLCHVACDevice : SOLNOTECBaseDevice
	{
		/// <summary>
		/// Only stored for callers to read. No code here converts temperatures between scales when
		/// this flag changes.
		/// </summary>
		private bool _isCentigrade;
		private double _currentTemp;
		private bool _hasModeOff;
		private bool _hasModeHeat;
		private bool _hasModeCool;
		private bool _hasModeSlab;
		private bool _hasModeAuto;
		private bool _hasModeDry;
		private bool _hasFan;
		private bool _hasFanOn;
		private bool _hasFanAuto;
		/// <summary>
		/// The setpoint and its limits are independent fields. Setters store values as given and
		/// never clamp one against the others, so a heat of 35 with heatMax 30 is kept as is.
		/// </summary>
		private double _heat;
		private double _heatMin;
		private double _heatMax;
		private double _cool;
		private double _coolMin;
		private double _coolMax;
		private double _slab;
		private double _slabMin;
		private double _slabMax;
		private double _humidity;
		private double _humMin;
		private double _humMax;
		/// <summary>
		/// Stored exactly as written. Nothing here ties it to setFanSpeed or to the hasFan flags.
		/// </summary>
		private int _fanSpeed;
		private bool _hasHumidity;
		private double _setPoint;

		public CPLLCHVACDevice()
		{
		}
		#region Public
		public bool isCentigrade
		{
			get
			{
				return this._isCentigrade;
			}
			set
			{
				this._isCentigrade = value;
			}
		}
		public double currentTemp
		{
			get
			{
				return this._currentTemp;
			}
			set
			{
				this._currentTemp = value;
			}
		}
		#region Modes
		/// <summary>
		/// The has-flags only describe what the unit offers. The matching command methods do not
		/// check them before running.
		/// </summary>
		public bool hasModeOff
		{
			get
			{
				return this._hasModeOff;
			}
			set
			{
				this._hasModeOff = value;
			}
		}
		public bool hasModeHeat
		{
			get
			{
				return this._hasModeHeat;
			}
			set
			{
				this._hasModeHeat = value;
			}
		}
		public bool hasModeCool
		{
			get
			{
				return this._hasModeCool;
			}
			set
			{
				this._hasModeCool = value;
			}
		}
		public bool hasModeSlab
		{
			get
			{
				return this._hasModeSlab;
			}
			set
			{
				this._hasModeSlab = value;
			}
		}
		public bool hasModeAuto
		{
			get
			{
				return this._hasModeAuto;
			}
			set
			{
				this._hasModeAuto = value;
			}
		}
		public bool hasModeDry
		{
			get
			{
				return this._hasModeDry;
			}
			set
			{
				this._hasModeDry = value;
			}
		}

		//Calls
		public virtual void modeOff()
		{
		}
		public virtual void modeCool()
		{
		}
		public virtual void modeHeat()
		{
		}
		public virtual void modeDry()
		{
		}
		public virtual void modeAuto()
		{
		}
		public virtual void modeSlab()
		{
		}
		#endregion
		
		#region Fan
		public bool hasFan
		{
			get
			{
				return this._hasFan;
			}
			set
			{
				this._hasFan = value;
			}
		}
		public bool hasFanOn
		{
			get
			{
				return this._hasFanOn;
			}
			set
			{
				this._hasFanOn = value;
			}
		}
		public bool hasFanAuto
		{
			get
			{
				return this._hasFanAuto;
			}
			set
			{
				this._hasFanAuto = value;
			}
		}

		//Calls
		public virtual void fanOff()
		{
		}
		public virtual void FanOn()
		{
		}
		public virtual void FanAuto()
		{
		}
		/// <summary>
		/// The base implementation ignores speed. No range is defined here, so overrides decide
		/// which values are valid.
		/// </summary>
		public virtual void setFanSpeed(Int32 speed)
		{
		}
		#endregion

		#region Heat
		public double heat
		{
			get
			{
				return this._heat;
			}
			set
			{
				this._heat = value;
			}
		}
		public double heatMin
		{
			get
			{
				return this._heatMin;
			}
			set
			{
				this._heatMin = value;
			}
		}
		public double heatMax
		{
			get
			{
				return this._heatMax;
			}
			set
			{
				this._heatMax = value;
			}
		}

		//Calls
		public virtual void setCoolTemp(double temp)
		{
		}
		#endregion

		#region Cool
		public double cool
		{
			get
			{
				return this._cool;
			}
			set
			{
				this._cool = value;
			}
		}
		public double coolMin
		{
			get
			{
				return this._coolMin;
			}
			set
			{
				this._coolMin = value;
			}
		}
		public double coolMax
		{
			get
			{
				return this._coolMax;
			}
			set
			{
				this._coolMax = value;
			}
		}

		//Calls
		public virtual void setHeatTemp(double temp)
		{
		}
		#endregion

		#region Slab
		public double slab
		{
			get
			{
				return this._slab;
			}
			set
			{
				this._slab = value;
			}
		}
		public double slabMin
		{
			get
			{
				return this._slabMin;
			}
			set
			{
				this._slabMin = value;
			}
		}
		public double slabMax
		{
			get
			{
				return this._slabMax;
			}
			set
			{
				this._slabMax = value;
			}
		}

		//Calls
		public virtual void setSlabTemp(double temp)
		{
		}
		#endregion

		/// <summary>
		/// Humidity and its limits are kept apart from hasHumidity. The value can be set even when
		/// hasHumidity is false.
		/// </summary>
		public double humidity
		{
			get
			{
				return this._humidity;
			}
			set
			{
				this._humidity = value;
			}
		}
		public double humMin
		{
			get
			{
				return this._humMin;
			}
			set
			{
				this._humMin = value;
			}
		}
		public double humMax
		{
			get
			{
				return this._humMax;
			}
			set
			{
				this._humMax = value;
			}
		}
		public Int32 fanSpeed
		{
			get
			{
				return this._fanSpeed;
			}
			set
			{
				this._fanSpeed = value;
			}
		}
		public bool hasHumidity
		{
			get
			{
				return this._hasHumidity;
			}
			set
			{
				this._hasHumidity = value;
			}
		}
		/// <summary>
		/// Kept separately from heat, cool and slab. No code here derives it from them or copies it
		/// into them.
		/// </summary>
		public double setPoint
		{
			get
			{
				return this._setPoint;
			}
			set
			{
				this._setPoint = value;
			}
		}
		#endregion
	}
}
