namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// Defines a ranged value as a double, with a minimum, maximum and step size.
	///</summary>
	public class SOLNOTECRange
	{
		/// <summary>Internal value used double</summary>

		private double _min;
		/// <summary>Internal value used double</summary>
		private double _value;

		/// <summary>Internal value used double</summary>

		private double _max = 100;
		/// <summary>Internal value used double</summary>
		private double _step = 1;

		/// <summary>
		///Minimum value in all self controlled ranges
		///</summary>

		public double min { get => _min; set => _min = value; }

		/// <summary>
		///Maximum value in all self controlled ranges
		///</summary>

		public double max { get => _max; set => _max = value; }

		/// <summary>
		///Step size for setting or changing value
		///</summary>

		public double step { get => _step; set => _step = value; }

		/// <summary>
		///Current value any self controlled range
		///</summary>

		public double value { get => _value; set => _value = value; }

		/// <summary>
		/// Returns a string of all elements of this struct. (for debug)
		/// </summary>
		/// <returns></returns>

		public override string ToString()
		{
			// The class itself never clamps value to min and max or rounds it to step, so this
			// output can show a value outside its range. Callers must enforce the limits.
			return string.Format("Min={0} Max={1} Step={2} Value={3}", min, max, step, value);
		}
	}
}
