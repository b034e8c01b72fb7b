using SOLNOTEC.BaseClass;

namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// Snow-melt model. The meltGroup default range is 1 to 12, starting at 1. The start, stop and
	/// group methods do nothing here, so subclasses must implement them.
	/// </summary>
	public class SOLNOTECSnowMeltDevice : SOLNOTEC.BaseClass.SOLNOTECBaseDevice
	{
		/// <summary>Internal value used for SOLNOTECSnowMeltMode.</summary>
		private SOLNOTECSnowMeltMode _mode;

		/// <summary>Internal value used for bool.</summary>
		private bool _hasStartStop = true;

		/// <summary>Internal value used for bool.</summary>
		private bool _useFahrenheit = true;

		/// <summary>Internal value used for bool.</summary>
		private bool _hasSlabTemp;

		/// <summary>Internal value used for double.</summary>
		private double _slabTemp;

		/// <summary>Internal value used for bool.</summary>
		private bool _hasOutdoorTemp;

		/// <summary>Internal value used for double.</summary>
		private double _outdoorTemp;

		/// <summary>Internal value used for bool.</summary>
		private bool _hasMeltGroup;

		/// <summary>Internal value used for SOLNOTECRange.</summary>
		private SOLNOTECRange _meltGroup = new SOLNOTECRange()
		{
			min = 1,
			max = 12,
			step = 1,
			value = 1
		};

		/// <summary>
		///Current mode of the device.
		///</summary>

		public SOLNOTECSnowMeltMode mode { get => _mode; set => _mode = value; }

		/// <summary>
		/// Device is melting.
		///</summary>

		public bool isMelting => (mode == SOLNOTECSnowMeltMode.melting);

		/// <summary>
		/// The device counts as enabled in both the idle and melting modes; every other mode counts
		/// as disabled.
		/// </summary>
		public bool isEnabled => (mode == SOLNOTECSnowMeltMode.idle || mode == SOLNOTECSnowMeltMode.melting);

		/// <summary>
		/// HasStartStop
		///</summary>

		public bool hasStartStop { get => _hasStartStop; set => _hasStartStop = value; }

		/// <summary>
		/// Use Fahrenheit (or celcius if false).
		///</summary>

		public bool useFahrenheit { get => _useFahrenheit; set => _useFahrenheit = value; }

		/// <summary>
		/// Has slab temp
		///</summary>

		public bool hasSlabTemp { get => _hasSlabTemp; set => _hasSlabTemp = value; }

		/// <summary>
		/// Read only when hasSlabTemp is true; the unit follows useFahrenheit.
		/// </summary>
		public double slabTemp { get => _slabTemp; set => _slabTemp = value; }

		/// <summary>
		/// Says whether outdoorTemp carries a real reading.
		/// </summary>
		public bool hasOutdoorTemp { get => _hasOutdoorTemp; set => _hasOutdoorTemp = value; }

		/// <summary>
		/// Read only when hasOutdoorTemp is true; the unit follows useFahrenheit.
		/// </summary>
		public double outdoorTemp { get => _outdoorTemp; set => _outdoorTemp = value; }

		/// <summary>
		/// Has melt group
		///</summary>

		public bool hasMeltGroup { get => _hasMeltGroup; set => _hasMeltGroup = value; }

		/// <summary>
		/// Only meaningful when hasMeltGroup is true.
		/// </summary>
		public SOLNOTECRange meltGroup { get => _meltGroup; set => _meltGroup = value; }

		/// <summary>
		/// Temperatures without a reading print as a placeholder instead of 0.
		/// </summary>
		public override string ToString()
		{
			return $"[ID=\"{ID}\", Name=\"{Name}\", Mode={mode}, Slab-Temp={(hasSlabTemp ? $"{slabTemp}" : "n//a")}, Outdoor-Temp={(hasOutdoorTemp ? $"{outdoorTemp}" : "n//a")}]";
		}

		/// <summary>
		/// Start melt
		/// </summary>

		public virtual void setStart()
		{
		}

		/// <summary>
		/// Stop melt
		/// </summary>

		public virtual void setStop()
		{
		}

		/// <summary>
		/// Change the melt group
		/// </summary>
		/// <param name="group">New group</param>

		public virtual void setMeltGroup(int group)
		{
		}
	}
}
