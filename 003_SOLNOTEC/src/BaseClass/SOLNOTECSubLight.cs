namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// One light channel. isShown defaults to true, but it only matters when isPresent is also
	/// true. level is read only when hasLevel is true, and scale converts between device units and
	/// the 0.0 to 1.0 range.
	/// </summary>
	public class SOLNOTECSubLight
	{
		/// <summary>
		///Is the sublight presnet on this device.
		///</summary>

		public bool isPresent { get; set; }

		/// <summary>
		///Is the sublight presnet and should be shown on this device.
		///</summary>

		public bool isShown { get; set; } = true;

		/// <summary>
		///Does the sublight have a level (useful if it is present of course).
		///</summary>

		public bool hasLevel { get; set; }

		/// <summary>
		///Is this sublight on.
		///</summary>

		public bool isOn { get; set; }

		/// <summary>
		///The current level of the sublight.
		///</summary>

		public double level { get; set; }

		/// <summary>
		///The scale for range adjustments if needed.
		///</summary>

		public SOLNOTECScale scale { get; set; } = new SOLNOTECScale();
	}
}
