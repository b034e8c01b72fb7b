/*
 * Holds a switch's category, intensity and dimmable flag, with empty virtual on, off and level
 * commands for subclasses to override.
 */
using System;
using Crestron.SimplSharp;

namespace SOLNOTEC.BaseClass
{
	public class SOLNOTECSwitchDevice : SOLNOTECBaseDevice
	{
		#region Members
		SOLNOTECSwitchCat _category;
		Int16 _I;
		double _Isdk;
		int _Iadj;
        bool _isDimmable;
        #endregion

		public SOLNOTECSwitchDevice()
		{

		}
		#region Public

		public SOLNOTECSwitchCat Category
		{
			get { return this._category; }
			set { _category = value; }
		}
		public Int16 I
		{
			get { return this._I; }
			set { _I = value; }
		}
		public double Isdk
		{
			get { return this._Isdk; }
			set { _Isdk = value; }
		}
		public int Iadj
		{
			get { return this._Iadj; }
			set { _Iadj = value; }
		}
		public bool isDimmable
        {
			get { return this._isDimmable; }
			set { _isDimmable = value; }
		}


		/// <summary>
		/// The ramp defaults to 0 when omitted. The base methods ignore both ramp and value.
		/// </summary>
		public virtual void setOn(Int32 ramp = 0)
		{
		}
		public virtual void setOff(Int32 ramp = 0)
		{
		}
		public virtual void setI(Int16 value, Int32 ramp = 0)
		{
		}

		#endregion
	}
}
