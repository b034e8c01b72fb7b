using System;

namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// Holds optional power readings, where each has* flag says whether its value has meaning.
	/// Values whose flag is false stay at 0 and should not be shown.
	/// </summary>
	public class SOLNOTECPowerMeter
	{
		/// <summary>Internal value used for bool.</summary>
		private bool _hasVoltage;

		/// <summary>Internal value used for double.</summary>
		private double _voltage;

		/// <summary>Internal value used for bool.</summary>
		private bool _hasAmperage;

		/// <summary>Internal value used for double.</summary>
		private double _amperage;

		/// <summary>Internal value used for bool.</summary>
		private bool _hasPower;

		/// <summary>Internal value used for double.</summary>
		private double _power;

		/// <summary>Internal value used for bool.</summary>
		private bool _hasEnergy;

		/// <summary>Internal value used for double.</summary>
		private double _energy;

		/// <summary>Internal value used for bool.</summary>
		private bool _hasFrequency;

		/// <summary>Internal value used for double.</summary>
		private double _frequency;

		/// <summary>Internal value used for bool.</summary>
		private bool _canResetEnergy;

		/// <summary>
		/// Device Voltage
		///</summary>

		public bool hasVoltage { get => _hasVoltage; set => _hasVoltage = value; }

		/// <summary>
		/// Read only when hasVoltage is true.
		/// </summary>
		public double voltage { get => _voltage; set => _voltage = value; }

		/// <summary>
		/// Device Amperage
		///</summary>

		public bool hasAmperage { get => _hasAmperage; set => _hasAmperage = value; }

		/// <summary>
		/// Read only when hasAmperage is true.
		/// </summary>
		public double amperage { get => _amperage; set => _amperage = value; }

		/// <summary>
		/// Device Power
		///</summary>

		public bool hasPower { get => _hasPower; set => _hasPower = value; }

		/// <summary>
		/// Read only when hasPower is true.
		/// </summary>
		public double power { get => _power; set => _power = value; }

		/// <summary>
		/// Device Energy
		///</summary>

		public bool hasEnergy { get => _hasEnergy; set => _hasEnergy = value; }

		/// <summary>
		/// Read only when hasEnergy is true; canResetEnergy and onResetEnergy cover clearing it.
		/// </summary>
		public double energy { get => _energy; set => _energy = value; }

		/// <summary>
		/// Device Frquency
		///</summary>

		public bool hasFrequency { get => _hasFrequency; set => _hasFrequency = value; }

		/// <summary>
		/// Read only when hasFrequency is true.
		/// </summary>
		public double frequency { get => _frequency; set => _frequency = value; }

		/// <summary>
		/// Reset Engery
		///</summary>

		public bool canResetEnergy { get => _canResetEnergy; set => _canResetEnergy = value; }

		/// <summary>
		/// Returns True if the current device has power metering
		/// </summary>

		public bool isPresent => (hasVoltage || hasAmperage || hasPower || hasEnergy || hasFrequency);

		/// <summary>
		/// Event to be called when resetEnergy is called
		/// </summary>

		public Action onResetEnergy;
	}
}
