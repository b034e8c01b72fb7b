using System;
using System.Collections.Generic;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// Shower model. isRunning is false only in the off and IDLE modes. Temperatures follow
	/// useFahrenheit, and the default target range of 60 to 120 with a value of 100 suits
	/// Fahrenheit. activePreset is -1 when no preset is active; otherwise it indexes presets, which
	/// setOn also takes by index. The command methods do nothing here, so subclasses must send
	/// them.
	/// </summary>
	public class SOLNOTECShowerDevice : SOLNOTEC.BaseClass.SOLNOTECBaseDevice
	{
		/// <summary>Internal value used for SOLNOTECShowerMode.</summary>
		private SOLNOTECShowerMode _mode;

		/// <summary>Internal value used for bool.</summary>
		private bool _useFahrenheit = true;

		/// <summary>Internal value used for double.</summary>
		private double _currentTemp;

		/// <summary>Internal value used for SOLNOTECRange.</summary>
		private SOLNOTECRange _targetTemp = new SOLNOTECRange()
		{
			min = 60,
			max = 120,
			step = 1,
			value = 100
		};

		/// <summary>Internal value used for the list of presets.</summary>
		private List<string> _presets = new List<string>();

		/// <summary>Internal value used for int.</summary>
		private int _activePreset = -1;

		/// <summary>Internal value used for string.</summary>
		private string _activeName = string.Empty;

		/// <summary>Internal value used for bool.</summary>
		private bool _hasTimer;

		/// <summary>Internal value used for int.</summary>
		private int _timeRemaining;

		/// <summary>
		/// Current Mode
		///</summary>

		public SOLNOTECShowerMode mode { get => _mode; set => _mode = value; }

		/// <summary>
		/// Is the shower running
		///</summary>

		public bool isRunning => (mode != SOLNOTECShowerMode.off && mode != SOLNOTECShowerMode.IDLE);

		/// <summary>
		/// User Fahrenheit
		///</summary>

		public bool useFahrenheit { get => _useFahrenheit; set => _useFahrenheit = value; }

		/// <summary>
		/// Current Temp in F or C
		///</summary>

		public double currentTemp { get => _currentTemp; set => _currentTemp = value; }

		/// <summary>
		/// Target temp in F or C
		///</summary>

		public SOLNOTECRange targetTemp { get => _targetTemp; set => _targetTemp = value; }

		/// <summary>
		/// Avalailable presets
		///</summary>

		public List<string> presets { get => _presets; set => _presets = value; }

		/// <summary>
		/// Current preset running
		///</summary>

		public int activePreset { get => _activePreset; set => _activePreset = value; }

		/// <summary>
		/// The user name for this preset
		///</summary>

		public string activeName { get => _activeName; set => _activeName = value; }

		/// <summary>
		/// Device has a timer.
		///</summary>

		public bool hasTimer { get => _hasTimer; set => _hasTimer = value; }

		/// <summary>
		/// Time remining in seconds on the timer
		///</summary>

		public int timeRemaining { get => _timeRemaining; set => _timeRemaining = value; }

		/// <summary>
		/// Start/Run a preset
		/// </summary>
		/// <param name="preset">Index of preset to start</param>

		public virtual void setOn(int preset)
		{
		}

		/// <summary>
		/// Turn the device off
		/// </summary>

		public virtual void setOff()
		{
		}

		/// <summary>
		/// Change the target temp
		/// </summary>
		/// <param name="temp">Target temprature (F or C) based on device report</param>

		public virtual void setTargetTemp(double temp)
		{
		}
	}
}
