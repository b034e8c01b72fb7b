/*
 * Models a controllable light as pairs of values. Each pair has an integer control value and a
 * double SDK value linked by an integer adjustment factor. The brightness, hue, saturation and
 * ramp-time setters keep both members of a pair in step. Some setters also update isOn or Mode.
 * Each public setX(value, ramp) method stores the values through these properties, stores the
 * ramp, and then calls a parameterless virtual hook that subclasses override to act on the stored
 * state. establishCategory turns the capability flags into a category.
 */
using Crestron;

namespace SOLNOTEC.BaseClass
{
	public class SOLNOTECLightDevice : SOLNOTECBaseDevice
	{
		/// <summary>
		/// Left at the enum's default until establishCategory runs or a caller sets Category.
		/// </summary>
		private SOLNOTECLightCat category;
		/// <summary>
		/// True after a hue or saturation write and false after a colour-temperature write, so it
		/// records which colour model was set last.
		/// </summary>
		private bool mode = false;
		private short _I = 0;
		private double _Isdk = 0;
		/// <summary>
		/// The I, H, S and TT factors start at 1, so each pair starts as a one-to-one mapping. The
		/// R, G, B, W and C factors start at 0 and are never used in any conversion.
		/// </summary>
		private int _Iadj = 1;
		private short _R = 0;
		private double _Rsdk = 0;
		private int _Radj = 0;
		private short _G = 0;
		private double _Gsdk = 0;
		private int _Gadj = 0;
		private short _B = 0;
		private double _Bsdk = 0;
		private int _Badj = 0;
		private short _W = 0;
		private double _Wsdk = 0;
		private int _Wadj = 0;
		private short _C = 0;
		private double _Csdk = 0;
		private int _Cadj = 0;
		private short _H = 0;
		private double _HsdkValue = 0;
		private int _Hadj = 1;
		private short _S = 0;
		private double _Ssdk = 0;
		private int _Sadj = 1;
		private short _T = 0;
		private int _Warm = 0;
		private int _Cool = 0;
		private long _TT = 0;
		private long _TTsdk = 0;
		private long _TTadj = 1;
		private double _X = 0;
		private double _Y = 0;
		private bool _isDimmable = false;
		private bool _isColor = false;
		private bool _isCCT = false;
		private bool _isHS = false;
		private bool _isRGB = false;
		private bool _isRGBW = false;
		private bool _isXY = false;
		private bool _isWildcard = false;

		public SOLNOTECLightDevice()
		{
		
		}

		public SOLNOTECLightCat Category
		{
			get { return category; }
			set { category = value; }
		}

		public bool Mode
		{
			get { return mode; }
			set { mode = value; }
		}
		
		// I : brightness
		public short I
		{
			get { return _I; }
			set 
			{ 
				_I = value; 
				_Isdk = (double)value/(double)Iadj; 
				this.isOn = _I != 0;
			}
		}
		public double Isdk
		{
			get { return _Isdk; }
			set 
			{ 
				_Isdk = value;
				_I = (short)(value * Iadj);
				this.isOn = _I != 0;
			}
		}
		public int Iadj
		{
			get { return _Iadj; }
			set { _Iadj = value; }
		}

		// R : color red
		public short R
		{
			get { return _R; }
			set { _R = value; }
		}
		public double Rsdk
		{
			get { return _Rsdk; }
			set { _Rsdk = value; }
		}
		public int Radj
		{
			get { return _Radj; }
			set { _Radj = value; }
		}

		// G : color green
		public short G
		{
			get { return _G; }
			set { _G = value; }
		}
		public double Gsdk
		{
			get { return _Gsdk; }
			set { _Gsdk = value; }
		}
		public int Gadj
		{
			get { return _Gadj; }
			set { _Gadj = value; }
		}

		// B : color blue
		public short B
		{
			get { return _B; }
			set { _B = value; }
		}
		public double Bsdk
		{
			get { return _Bsdk; }
			set { _Bsdk = value; }
		}
		public int Badj
		{
			get { return _Badj; }
			set { _Badj = value; }
		}

		// W : color white
		public short W
		{
			get { return _W; }
			set { _W = value; }
		}
		public double Wsdk
		{
			get { return _Wsdk; }
			set { _Wsdk = value; }
		}
		public int Wadj
		{
			get { return _Wadj; }
			set { _Wadj = value; }
		}

		// C : color warm/cool
		public short C
		{
			get { return _C; }
			set { _C = value; }
		}
		public double Csdk
		{
			get { return _Csdk; }
			set { _Csdk = value; }
		}
		public int Cadj
		{
			get { return _Cadj; }
			set { _Cadj = value; }
		}

		// H : hue
		public short H
		{
			get { return _H; }
			set 
			{
				// Writes through the _Hsdk property, which is backed by _HsdkValue, so H and Hsdk
				// stay linked. Any hue write sets Mode to true.
				_H = value;
				_Hsdk = (double)value/(double)Hadj;
				this.Mode = true;
			}
		}
		/// <summary>
		/// A public pass-through to _HsdkValue that has no side effects. Both the H and Hsdk
		/// setters write through it.
		/// </summary>
		public double _Hsdk
		{
			get { return _HsdkValue; }
			set { _HsdkValue = value; }
		}
		public double Hsdk
		{
			get { return _Hsdk; }
			set 
			{ 
				// The reverse of the H setter. It truncates value times Hadj into a short and also
				// sets Mode.
				_Hsdk = value;
				_H = (short)(value * Hadj); 
				this.Mode = true;
			}
		}
		public int Hadj
		{
			get { return _Hadj; }
			set { _Hadj = value; }
		}

		// S : saturation
		public short S
		{
			get { return _S; }
			set 
			{ 
				// Follows the same pattern as hue. Ssdk is S divided by Sadj, and writing either
				// one sets Mode to true.
				_S = value; 
				_Ssdk = (double)value/(double)Sadj;
				this.Mode = true;
			}
		}
		public double Ssdk
		{
			get { return _Ssdk; }
			set 
			{ 
				_Ssdk = value;
				_S = (short)(value * Sadj);
				this.Mode = true;
			}
		}
		public int Sadj
		{
			get { return _Sadj; }
			set { _Sadj = value; }
		}

		// T : cct
		public short T
		{
			get { return _T; }
			set 
			{ 
				// A colour-temperature write sets Mode to false. Warm and Cool are plain stores
				// that this setter does not change.
				_T = value; 
				this.Mode = false;
			}
		}

		public int Warm
		{
			get { return _Warm; }
			set { _Warm = value; }
		}

		public int Cool
		{
			get { return _Cool; }
			set { _Cool = value; }
		}

		// TT : ramp time
		public long TT
		{
			get { return _TT; }
			set 
			{ 
				// TTsdk is TT times TTadj. For example, with TTadj 1000, a ramp of 2 gives TTsdk
				// 2000.
				_TT = value; 
				_TTsdk = value * TTadj;
			}
		}
		public long TTsdk
		{
			get { return _TTsdk; }
			set
			{
				// Uses integer division, so with TTadj 1000 a TTsdk of 2500 gives a TT of 2. TTadj
				// must not be zero here, because long division by zero throws.
				_TTsdk = value;
				_TT = value / TTadj;
			}
		}
		public long TTadj
		{
			get { return _TTadj; }
			set { _TTadj = value; }
		}

		// X : color x
		public double X
		{
			get { return _X; }
			set { _X = value; }
		}

		// Y : color y
		public double Y
		{
			get { return _Y; }
			set { _Y = value; }
		}

		// Capabilities

		public bool isDimmable
		{
			get { return _isDimmable; }
			set { _isDimmable = value; }
		}
		public bool isColor
		{
			get { return _isColor; }
			set { _isColor = value; }
		}
		public bool isCCT
		{
			get { return _isCCT; }
			set { _isCCT = value; }
		}
		public bool isHS
		{
			get { return _isHS; }
			set { _isHS = value; }
		}
		public bool isRGB
		{
			get { return _isRGB; }
			set { _isRGB = value; }
		}
		public bool isRGBW
		{
			get { return _isRGBW; }
			set { _isRGBW = value; }
		}
		public bool isXY
		{
			get { return _isXY; }
			set { _isXY = value; }
		}
		public bool isWildcard
		{
			get { return _isWildcard; }
			set { _isWildcard = value; }
		}

		/// <summary>
		/// The checks run in order, so the last one that matches wins. isColor overrides dimmable,
		/// and isColor together with isCCT gives colorHSVTunable whatever isDimmable is. The isHS,
		/// isRGB, isRGBW, isXY and isWildcard flags play no part.
		/// </summary>
		public virtual void establishCategory()
		{
			if (!isDimmable) { category = SOLNOTECLightCat.switched; }
			if (isDimmable) { category = SOLNOTECLightCat.dimmable; }
			if (isDimmable && isCCT) { category = SOLNOTECLightCat.dimmableTunable; }
			if (isColor) { category = SOLNOTECLightCat.colorHSV; }
			if (isColor && isCCT) { category = SOLNOTECLightCat.colorHSVTunable; }
		}

		public void setI(short i, long ramp ) { I = i; TT = ramp; setI(); }
		public virtual void setI() { }
		public virtual void setRecall(short value) { }
		public virtual void setStore(short value) { }

		public void setR(short r, long ramp ) { R = r; TT = ramp; setR(); }
		public virtual void setR() { }

		public void setG( short g, long ramp ) { G = g; TT = ramp; setG(); }
		public virtual void setG() { }

		public void setB(short b, long ramp ) { B = b; TT = ramp; setB(); }
		public virtual void setB() { }

		public void setW( short w, long ramp ) { W = w; TT = ramp; setW(); }
		public virtual void setW() { }

		public void setH( short h, long ramp ) { H = h; TT = ramp; setH(); }
		public virtual void setH() { }

		public void setS( short s, long ramp ) { S = s; TT = ramp; setS(); }
		public virtual void setS() { }

		public void setT( short t, long ramp ) { T = t; TT = ramp; setT(); }
		public virtual void setT() { }

		/// <summary>
		/// Only the ramp time is stored before the hook runs. The on/off state itself is left to
		/// the override.
		/// </summary>
		public void setOn( long ramp ) { TT = ramp; setOn(); }
		public virtual void setOn() { }

		public void setOff( long ramp ) { TT = ramp; setOff(); }
		public virtual void setOff() { }

		public virtual void setCircOn() { }
		public virtual void setCircOff() { }

		public void setHSV( short h, short s, short v, long ramp ) { H = h; S = s; I = v; TT = ramp; setHSV(); }
		public virtual void setHSV() { }

		public void setRGB( short r, short g, short b, long ramp ) { R = r; G = g; B = b; TT = ramp; setRGB(); }
		public virtual void setRGB() { }

		public void setRGBW( short r, short g, short b, short w, long ramp ) { R = r; G = g; B = b; W = w; TT = ramp; setRGBW(); }
		public virtual void setRGBW() { }

		/// <summary>
		/// The short arguments widen to double for X and Y.
		/// </summary>
		public void setXY( short x, short y, long ramp ) { X = x; Y = y; TT = ramp; setXY(); }
		public virtual void setXY() { }

		public void setTV( short t, short v, long ramp ) { T = t; I = v; TT = ramp; setTV(); }
		public virtual void setTV() { }

	}
}
