using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.BaseClass
{
	///<summary>
	/// SOLNOTEC.BaseClass.SOLNOTECSwitchDevice represents a driver capable of switching an
	/// electrical load on and off, optionally with intensity (dimming), intensity
	/// ramping and a fade time.
	///
	/// Created with a given SOLNOTECSwitchCat to determine how to treat a load type.
	/// </summary>

	public class SOLNOTECSwitchDevice : SOLNOTECBaseDevice
	{
		/// <summary>Internal value used for SOLNOTECSwitchCat.</summary>
		private SOLNOTECSwitchCat _Category;

		/// <summary>Internal value used for bool.</summary>
		private bool _isDimmable;

		/// <summary>Internal value used for bool.</summary>
		private bool _hasIntRamp;

		/// <summary>Internal value used for double.</summary>
		private double _I;

		/// <summary>Internal value used for SOLNOTECScale.</summary>
		private SOLNOTECScale _IScale = new SOLNOTECScale();

		/// <summary>Internal value used for long.</summary>
		private long _TT;

		/// <summary>Internal value used for long.</summary>
		private long _TTunitMs = 1;

		/// <summary>
		/// Category of the switch. (Boolean, Momentary, Dimmer).
		/// This determines how the switch is intended by Crestron to behave.
		///</summary>

		public SOLNOTECSwitchCat Category { get => _Category; set => _Category = value; }

		/// <summary>
		/// Does this switch support intensity.
		///</summary>

		public bool isDimmable { get => _isDimmable; set => _isDimmable = value; }

		/// <summary>
		/// Device supports setIntUp/setIntDown for continous Ramp. (like a motor).
		///</summary>

		public bool hasIntRamp { get => _hasIntRamp; set => _hasIntRamp = value; }

		/// <summary>
		///Intensity valu of the device (0.0) - (1.0)
		///</summary>

		public double I { get => _I; set => _I = value; }

		/// <summary>
		///Scale information for device intensity Range to the (0.0) - (1.0)
		///</summary>

		public SOLNOTECScale IScale { get => _IScale; set => _IScale = value; }

		/// <summary>
		///Target Fade Time in ms
		///</summary>

		public long TT { get => _TT; set => _TT = value; }

		/// <summary>
		///Milliseconds per device time unit (1000 for seconds). A value of 0 or less leaves TT unconverted.
		///</summary>

		public long TTunitMs { get => _TTunitMs; set => _TTunitMs = value; }

		/// <summary>
		/// Get TT in device units
		///</summary>

		public long TTdevice
		{
			get
			{
				// Integer division truncates, so a TT of 2500 ms with a unit of 1000 gives 2.
				if (TTunitMs > 0) return TT / TTunitMs;
				return TT;
			}
			set
			{
				// A device value of 3 with a unit of 1000 stores 3000 ms. With a unit of 0 or
				// less, the value is stored as it is.
				TT = TTunitMs <= 0 ? value : value * TTunitMs;
			}
		}

		/// <summary>
		/// Turn the device on during a fade with TT in ms time
		/// </summary>
		/// <param name="fade">TT value to store in ms</param>

		public void setOn(long fade)
		{
			onConsole?.Invoke(string.Format("{0}.setOn( {1} )", Name, fade));
			// TT is stored before the command so that setOn reads the new fade time.
			TT = fade;
			setOn();
			return;
		}

		/// <summary>
		/// Turn the device off during a fade with TT in ms time
		/// </summary>
		/// <param name="fade">TT value to store in ms</param>

		public void setOff(long fade)
		{
			onConsole?.Invoke(string.Format("{0}.setOff( {1} )", Name, fade));
			// TT is stored before the command so that setOff reads the new fade time.
			TT = fade;
			setOff();
			return;
		}

		/// <summary>
		/// Set the intensity during a fade with TT in ms time
		/// </summary>
		/// <param name="i">intensity (0.0 - 1.00)</param>
		/// <param name="fade">TT value to store in ms</param>

		public void setI(double i, long fade)
		{
			onConsole?.Invoke(string.Format("{0}.setI( {1}, {2} )", Name, i, fade));
			I = i;
			TT = fade;
			setI();
		}

		/// <summary>
		/// Turn the device on immediately at most recent TT value
		/// </summary>

		public virtual void setOn()
		{
		}

		/// <summary>
		/// Turn the device off immediately at most recent TT value
		/// </summary>

		public virtual void setOff()
		{
		}

		/// <summary>
		/// Set the inestisity immediatly at most recent TT value
		/// </summary>

		public virtual void setI()
		{
		}

		/// <summary>
		/// Set the device int to ramp up during device until setIntStop is called
		/// </summary>

		public virtual void setIntUp()
		{
		}

		/// <summary>
		/// Set the device int to ramp down during device until setIntStop is called
		/// </summary>

		public virtual void setIntDown()
		{
		}

		/// <summary>
		/// Stop an actively ramping intensity
		/// </summary>

		public virtual void setIntStop()
		{
		}
	}
}
