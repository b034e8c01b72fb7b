namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// A relay device with three sublights: base, up and down. Each starts as a new instance, so
	/// the properties are not null unless a caller replaces them. The light methods do nothing
	/// here; subclasses give them meaning, and a level passed to them is in the 0.0 to 1.0 range.
	/// </summary>
	public class SOLNOTECRelayLightsDevice : SOLNOTECRelayDevice
	{
		/// <summary>Internal value used for SOLNOTECSubLight</summary>

		private SOLNOTECSubLight _light = new SOLNOTECSubLight();
		/// <summary>Internal value used for SOLNOTECSubLight</summary>

		private SOLNOTECSubLight _upLight = new SOLNOTECSubLight();
		/// <summary>Internal value used for SOLNOTECSubLight</summary>
		private SOLNOTECSubLight _downLight = new SOLNOTECSubLight();

		/// <summary>
		/// Base Light instance.
		///</summary>

		public SOLNOTECSubLight light { get => _light; set => _light = value; }

		/// <summary>
		/// Up Light Instance
		///</summary>

		public SOLNOTECSubLight upLight { get => _upLight; set => _upLight = value; }

		/// <summary>
		/// Down Light Instance
		///</summary>

		public SOLNOTECSubLight downLight { get => _downLight; set => _downLight = value; }

		/// <summary>
		/// Set a given light on (to a specific target)(Add).
		/// </summary>
		/// <param name="target">Light structure to target</param>

		public virtual void setLightOn(SOLNOTECSubLight target)
		{
		}

		/// <summary>
		/// Set a given light off (to a specific target)(Add).
		/// </summary>
		/// <param name="target">Light structure to target</param>

		public virtual void setLightOff(SOLNOTECSubLight target)
		{
		}

		/// <summary>
		/// Set a given level for a given light (to a specific target)(Add).
		/// </summary>
		/// <param name="target">Light structure to target</param>
		/// <param name="level">Level (decimal 0.0 - 1.0000000) </param>

		public virtual void setLightLevel(SOLNOTECSubLight target, double level)
		{
		}
	}
}
