using System;

namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// Defines a scale that can be used to adjust the value ranges of
	/// switch and SOLNOTECSubLight instances. This allows for, for example,
	/// the value of a Light with a device range of 0 - 1000
	/// to be scaled to the 0.0 - 1.0 recommended by Crestron.
	///</summary>
	public class SOLNOTECScale
	{
		/// <summary>Internal value used for double</summary>

		private double _deviceMin = 0;
		/// <summary>Internal value used for double</summary>

		private double _deviceMax = 100;

		/// <summary>
		///Minimum Device value for a given range
		///</summary>

		public double deviceMin { get => _deviceMin; set => _deviceMin = value; }

		/// <summary>
		///Maximum Device value for a given range
		///</summary>

		public double deviceMax { get => _deviceMax; set => _deviceMax = value; }

		/// <summary>
		/// Convert a device value to the Crestron recommended 0.0000000 - 1.0000000 range.
		/// </summary>
		/// <param name="raw">Device level</param>
		/// <returns></returns>

		public double fromDevice(double raw)
		{
			// Equal bounds would divide by zero, so every value maps to 0.0.
			if (deviceMax == deviceMin) return 0.0;
			// For example, with a device range of 0 to 1000, a raw value of 250 gives 0.25. Values
			// outside the device range clamp to 0.0 or 1.0.
			var v = (raw - deviceMin) / (deviceMax - deviceMin);
			if (v < 0.0) return 0.0;
			if (v > 1.0) return 1.0;
			return v;
		}

		/// <summary>
		/// Convert a Crestron 0.0000000 - 1.0000000 range to the device value
		/// </summary>
		/// <param name="value">Crestron level 0.0 - 1.0000000</param>
		/// <returns></returns>

		public long toDevice(double value)
		{
			// Out-of-range input is clamped first, so the result always lies between deviceMin and
			// deviceMax.
			if (value < 0.0) value = 0.0;
			if (value > 1.0) value = 1.0;
			// For example, with a range of 0 to 255, an input of 0.5 gives 127.5, which rounds
			// away from zero to 128.
			return (long)Math.Round(deviceMin + (value * (deviceMax - deviceMin)), MidpointRounding.AwayFromZero);
		}
	}
}
