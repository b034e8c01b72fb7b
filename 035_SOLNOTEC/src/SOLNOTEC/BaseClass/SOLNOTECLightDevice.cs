/*
 * Models a light whose level and colour are set either as whole-number values or as scaled values,
 * called the sdk side. The I, H and S setters keep both sides in sync through an adjustment
 * divisor, and the transition time does the same with a multiplier. Each public setX(value, ramp)
 * method stores the values and the transition time, then calls a parameterless virtual hook of the
 * same name that subclasses override; the base hooks are empty. Mode records whether
 * hue/saturation or colour temperature was written last. Static helpers convert between HSV and
 * RGB and pack or unpack 24-bit RGB.
 */
using System;
using System.Linq;
using Crestron.SimplSharp;

namespace SOLNOTEC.BaseClass
{
	public class SOLNOTECLightDevice : SOLNOTECBaseDevice
	{
		#region Memebers

		//Category
		SOLNOTECLightCat _category;

		//Type
		bool _mode;

		//Intensity
		Int16 _intensity;
		/// <summary>
		/// The paired scaled value equals _intensity divided by _intensityAdj. The default divisor
		/// of 1 makes the two sides equal until Iadj is changed.
		/// </summary>
		double _intensitySDK;
		Int32 _intensityAdj = 1;

		//Red
		Int16 _red;
		double _redSDK;
		/// <summary>
		/// Unlike intensity, hue and saturation, the R, G, B, W and C triples are not linked by
		/// their setters. Each field changes only when written directly.
		/// </summary>
		Int32 _redAdj;

		//Green
		Int16 _green;
		double _greenSDK;
		Int32 _greenAdj;

		//Blue
		Int16 _blue;
		double _blueSDK;
		Int32 _blueAdj;

		//White
		Int16 _white;
		double _whiteSDK;
		Int32 _whiteAdj;

		//C
		Int16 _c;
		double _cSDK;
		Int32 _cAdj;

		//Hue
		Int16 _hue;
		double _hueSDK;
		Int32 _hueAdj = 1;
		
		//Saturation
		Int16 _saturation = 100;
		/// <summary>
		/// Saturation starts at 100, and its divisor at 1, so Ssdk equals S unless Sadj is set.
		/// </summary>
		Int32 _saturationAdj = 1;
		double _saturationSDK;
		
		//ColorTemperature
		Int16 _colorTemperature = 3000;
		/// <summary>
		/// These bounds are stored only. The T setter does not clamp against them.
		/// </summary>
		Int32 _warm = 3000;
		Int32 _cool = 7500;

		//TransitionTime
		Int64 _transitionTime;
		Int64 _transitionTimeSDK;
		/// <summary>
		/// TT is multiplied by this to get TTsdk. TTsdk is divided by it using integer division to
		/// get TT.
		/// </summary>
		Int64 _transitionTimeAdj = 1;
		
		//XYCoordinates
		double _x;
		double _y;
		#endregion

		#region Features
		bool _isDimmable; 
		bool _isColor; 
		bool _isCCT; 
		bool _isHS; 
		bool _isRGB; 
		bool _isRGBW; 
		bool _isXY; 
		#endregion

		public SOLNOTECLightDevice()
		{
			
		}
		#region Public


		public SOLNOTECLightCat Category
		{
			get { return this._category; }
			set { _category = value; }
		}
		public bool Mode
		{
			get { return _mode; }
			set { _mode = value; }
		}
		public Int16 I
		{
			get { return _intensity; }
			set
			{
				_intensity = value;
				_intensitySDK = ((double)value) / ((double)Iadj);
			}
		}
		public double Isdk
		{
			get { return _intensitySDK; }
			set
			{
				_intensitySDK = value;
				// Rounds back to the integer side. With Iadj 100, an Isdk of 0.456 becomes I =
				// Math.Round(45.6) = 46, so the two sides can differ slightly.
				_intensity = (Int16)Math.Round(value * Iadj);
			}
		}
		public Int32 Iadj
		{
			get { return _intensityAdj; }
			set { _intensityAdj = value; }
		}
		public Int16 R
		{
			get { return _red; }
			set { _red = value; }
		}
		public double Rsdk
		{
			get { return _redSDK; }
			set { _redSDK = value; }
		}
		public Int32 Radj
		{
			get { return _redAdj; }
			set { _redAdj = value; }
		}
		public Int16 G
		{
			get { return _green; }
			set { _green = value; }
		}
		public double Gsdk
		{
			get { return _greenSDK; }
			set { _greenSDK = value; }
		}
		public Int32 Gadj
		{
			get { return _greenAdj; }
			set { _greenAdj = value; }
		}
		public Int16 B
		{
			get { return _blue; }
			set { _blue = value; }
		}
		public double Bsdk
		{
			get { return _blueSDK; }
			set { _blueSDK = value; }
		}
		public Int32 Badj
		{
			get { return _blueAdj; }
			set { _blueAdj = value; }
		}
		public Int16 W
		{
			get { return _white; }
			set { _white = value; }
		}
		public double Wsdk
		{
			get { return _whiteSDK; }
			set { _whiteSDK = value; }
		}
		public Int32 Wadj
		{
			get { return _whiteAdj; }
			set { _whiteAdj = value; }
		}
		public Int16 C
		{
			get { return _c; }
			set { _c = value; }
		}
		public double Csdk
		{
			get { return _cSDK; }
			set { _cSDK = value; }
		}
		public Int32 Cadj
		{
			get { return _cAdj; }
			set { _cAdj = value; }
		}
		public Int16 H
		{
			get { return _hue; }
			// Writing hue, as with the saturation setters, sets Mode to true. Writing T sets it to
			// false, so Mode shows which colour model was written last.
			set { _hue = value; _Hsdk = ((double)value) / ((double)Hadj); Mode = true; }
		}
		/// <summary>
		/// Public raw access to the scaled hue. Unlike Hsdk, writing it leaves H and Mode
		/// untouched.
		/// </summary>
		public double _Hsdk
		{
			get { return _hueSDK; }
			set { _hueSDK = value; }
		}
		public double Hsdk
		{
			get { return _Hsdk; }
			set
			{
				_Hsdk = value;
				_hue = (Int16)Math.Round(_Hsdk * Hadj);
				Mode = true;
			}
		}
		public Int32 Hadj
		{
			get { return _hueAdj; }
			set { _hueAdj = value; }
		}
		public Int16 S
		{
			get { return _saturation; }
			set { _saturation = value; _saturationSDK = ((double)value) / ((double)Sadj); Mode = true; }
		}
		public double Ssdk
		{
			get { return _saturationSDK; }
			set
			{
				_saturationSDK = value; _saturation = (Int16)Math.Round(value * Sadj); Mode = true;
			}
		}
		public Int32 Sadj
		{
			get { return _saturationAdj; }
			set { _saturationAdj = value; }
		}
		public Int16 T
		{
			get { return _colorTemperature; }
			set { _colorTemperature = value; Mode = false; }
		}
		public Int32 Warm
		{
			get { return _warm; }
			set { _warm = value; }
		}
		public Int32 Cool
		{
			get { return _cool; }
			set { _cool = value; }
		}
		public Int64 TT
		{
			get { return _transitionTime; }
			// Example with TTadj 100: TT of 3 gives TTsdk 300.
			set { _transitionTime = value; _transitionTimeSDK = value * TTadj; }
		}
		public Int64 TTsdk
		{
			get { return _transitionTimeSDK; }
			set
			{
				// Integer division truncates. With TTadj 100, a TTsdk of 250 gives TT 2, not 2.5.
				_transitionTimeSDK = value; _transitionTime = value / TTadj;
			}
		}
		public Int64 TTadj
		{
			get { return _transitionTimeAdj; }
			set { _transitionTimeAdj = value; }
		}
		public double X
		{
			get { return _x; }
			set { _x = value; }
		}
		public double Y
		{
			get { return _y; }
			set { _y = value; }
		}

		#region Features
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

		#endregion

		/// <summary>
		/// Later checks overwrite earlier ones, so colour wins over dimmable. For example, isColor
		/// and isCCT both true give colorHSVTunable whatever isDimmable is. isCCT alone with
		/// isDimmable false stays switched.
		/// </summary>
		public virtual void establishCategory()
		{
			if (!isDimmable)
			{
				Category = SOLNOTECLightCat.switched;
			}
			if (isDimmable)
			{
				Category = SOLNOTECLightCat.dimmable;
			}
			if (isDimmable && isCCT)
			{
				Category = SOLNOTECLightCat.dimmableTunable;
			}
			if (isColor)
			{
				Category = SOLNOTECLightCat.colorHSV;
			}
			if (isColor && isCCT)
			{
				Category = SOLNOTECLightCat.colorHSVTunable;
			}
		}

		#region CALLS
		#region INTENSITY

		/// <summary>
		/// Every public setter follows this order: store the values, store the ramp in TT, then
		/// call the virtual hook. Overrides can therefore read the new values and TT from
		/// properties.
		/// </summary>
		public void setI(Int16 i, Int64 ramp)
		{
			//set intensity
			I = i;

			//set transition time
			TT = ramp;

			//delegate call to child
			setI();
		}
		public virtual void setI()
		{
		}
		#endregion

		#region SCENES

		public virtual void setRecall(Int16 value)
		{

		}
		public virtual void setStore(Int16 value)
		{

		}
		#endregion
		
		#region RED
		public void setR(Int16 r, Int64 ramp)
		{
			//Send level to red
			R = r;

			//Set Transition time
			TT = ramp;

			//delegate call to child
			setR();
		}
		public virtual void setR()
		{
		}
		#endregion

		#region GREEN
		public void setG(Int16 g, Int64 ramp)
		{
			//Send level to green
			G = g;

			//Set Transition time
			TT = ramp;

			//delegate call to child
			setG();
		}
		public virtual void setG()
		{
		}
		#endregion

		#region BLUE
		public void setB(Int16 b, Int64 ramp)
		{
			//Send level to blue
			B = b;

			//Set Transition time
			TT = ramp;

			//delegate call to child
			setB();
		}
		public virtual void setB()
		{
		}
		#endregion

		#region WHITE
		public void setW(Int16 w, Int64 ramp)
		{
			//Send level to white
			W = w;

			//Set Transition time
			TT = ramp;

			//delegate call to child
			setW();
		}
		public virtual void setW()
		{
		}
		#endregion

		#region HUE
		public void setH(Int16 h, Int64 ramp)
		{
			//Send level to hue
			H = h;

			//Set Transition time
			TT = ramp;

			//delegate call to child
			setH();
		}
		public virtual void setH()
		{
		}
		#endregion

		#region SATURATION
		public void setS(Int16 s, Int64 ramp)
		{
			//Send level to saturation
			S = s;

			//Set Transition time
			TT = ramp;

			//delegate call to child
			setS();
		}
		public virtual void setS()
		{
		}
		#endregion

		#region TEMPERATURE
		public void setT(Int16 t, Int64 ramp)
		{
			//Send warm cool value
			T = t;

			//Set Transition time
			TT = ramp;

			//delegate call to child
			setT();
		}
		public virtual void setT()
		{
		}
		#endregion
	
		#region ON OFF 
		public void setOn(Int64 ramp)
		{
			//Set Transition time
			TT = ramp;

			//delegate call to child
			setOn();
		}
		public virtual void setOn()
		{
		}

		public void setOff(Int64 ramp)
		{
			//Set Transition time
			TT = ramp;

			//delegate call to child
			setOff();
		}
		public virtual void setOff()
		{
		}

		public virtual void setCircOn()
		{
		}

		public virtual void setCircOff()
		{
		}
		#endregion

		#region HUE SATURATION VALUE
		/// <summary>
		/// The double overload writes through the scaled setters, which round into H, S and I. The
		/// Int16 overload below writes the integer side, which computes the scaled values. Both set
		/// Mode to true.
		/// </summary>
		public void setHSV(double h, double s, double v, Int64 ramp)
		{
			//Pass hue
			Hsdk = h;

			//Pass Saturation
			Ssdk = s;

			//Pass Intensity
			Isdk = v;

			//Set Transition time
			TT = ramp;

			//delegate call to child
			setHSV();
		}

		public void setHSV(Int16 h, Int16 s, Int16 v, Int64 ramp)
		{
			//Pass hue
			H = h;

			//Pass Saturation
			S = s;

			//Pass Intensity
			I = v;

			//Set Transition time
			TT = ramp;

			//delegate call to child
			setHSV();
		}

		public virtual void setHSV()
		{
		}
		#endregion

		#region RGB
		public void setRGB(Int16 r, Int16 g, Int16 b, Int64 ramp)
		{
			//Pass Red
			R = r;

			//Pass Green
			G = g;

			//Pass Blue
			B = b;

			//Set Transition time
			TT = ramp;

			//delegate call to child
			setRGB();
		}

		public virtual void setRGB()
		{
		}
		#endregion

		#region RGBW
		public void setRGBW(Int16 r, Int16 g, Int16 b, Int16 w, Int64 ramp)
		{
			//Pass Red
			R = r;

			//Pass Green
			G = g;

			//Pass Blue
			B = b;

			//Pass White
			W = w;

			//Set Transition time
			TT = ramp;

			//delegate call to child
			setRGBW();
		}
		
		public virtual void setRGBW()
		{
		}
		#endregion

		#region XY
		/// <summary>
		/// The Int16 arguments are widened into the double X and Y properties.
		/// </summary>
		public void setXY( Int16 x, Int16 y, Int64 ramp)
		{
			//Pass X
			X = x;

			//Pass Y
			Y = y;

			//Set Transition time
			TT = ramp;

			//delegate call to child
			setXY();
		}

		public virtual void setXY()
		{
		}
		#endregion
		
		#region T V

		/// <summary>
		/// Writing T sets Mode to false before intensity is set, marking a colour-temperature
		/// command.
		/// </summary>
		public void setTV(Int16 t, Int16 v, Int64 ramp)
		{
			//Send warm cool value
			T = t;
			I = v;

			//Set Transition time
			TT = ramp;

			//delegate call to child
			setTV();		
		}

		public virtual void setTV()
		{
		}
		#endregion
		#endregion

		#region STATIC
		public static void HSVtoRGB(SOLNOTECLightDevice light)
		{
			double v = (double)light.I / 100;
			double chroma, x, m, r, g, b;
			double saturation = (double)light.S / 100;

			chroma = v * saturation;

			x = chroma * (1 - Math.Abs((((double)light.H / 60) % 2) -1));

			m = v - chroma;

			// A hue outside 0–359, negative or 360 and above, falls through to the final else
			// branch.
			if (light.H >= 0 && light.H < 60)
			{
				r = chroma; g = x; b = 0;
			}
			else if(light.H >= 60 && light.H < 120)
			{
				r = x; g = chroma; b = 0;
			}
			else if(light.H >= 120 && light.H < 180)
			{
				r = 0;g = chroma; b = x;
			}
			else if(light.H >= 180 && light.H < 240)
			{
				r = 0; g = x; b = chroma;
			}
			else if(light.H >= 240 && light.H <300)
			{
				r = x; g = 0; b = chroma;
			}
			else
			{
				r = chroma; g = 0; b = x;
			}

			light.R = (byte)Math.Round((r + m) * 255);
			light.G = (byte)Math.Round((g + m) * 255);
			light.B = (byte)Math.Round((b + m) * 255);
			return;
		}

		public static void RGBtoHSV(SOLNOTECLightDevice light)
		{
			double redPrime = (double)light.R / 255;
			double greenPrime = (double)light.G / 255;
			double bluePrime = (double)light.B / 255;
			double cmax, cmin;

			cmax = Math.Max(redPrime, Math.Max(greenPrime, bluePrime));
			cmin = Math.Min(redPrime, Math.Min(greenPrime, bluePrime));
			var degree = cmax - cmin;

			light.H = 0;
			// If cmax is 0, which means black, saturation is set to 0 to avoid dividing by zero.
			light.S = (Int16)(((cmax == 0) ? 0 : (degree / cmax)) * 100);
			light.I = (Int16)(cmax * 100);

			if (degree != 0)
			{
				if (cmax == redPrime)
				{
					light.H = (Int16)(60 * (((greenPrime - bluePrime) / degree) % 6));
				}

				else if (cmax == greenPrime)
				{
					light.H = (Int16)(60 * (((bluePrime - redPrime) / degree) + 2));

				}

				else if (cmax == bluePrime)
				{
					light.H = (Int16)(60 * (((redPrime - greenPrime) / degree) + 4));
				}
			}

			// The red branch can go negative when blue exceeds green. R 255, G 0, B 128 gives −30,
			// which this step turns into 330.
			if (light.H < 0 )
			{
				light.H = (Int16)(light.H + 360);
			}
		}

		/// <summary>
		/// Masks each byte of a 0xRRGGBB value. For example 0xFF8000 gives R 255, G 128, B 0.
		/// </summary>
		public static void extractRGB(SOLNOTECLightDevice light, Int64 color)
		{
			light.R = (Int16)(((color) & 0xFF0000) >> 16);
			light.G = (Int16)(((color) & 0x00FF00) >> 8);
			light.B = (Int16)((color) & 0x0000FF);
		}

		/// <summary>
		/// Reverses extractRGB. R 255, G 128, B 0 gives (255&lt;&lt;16)+(128&lt;&lt;8)+0 =
		/// 0xFF8000.
		/// </summary>
		public static Int64 createRGB(SOLNOTECLightDevice light)
		{
			return (light.R << 16) + (light.G << 8) + light.B;
		}

		#endregion

		public void isOnHasChanged()
		{
			bool wasOn = this.isOn;
			this.isOn = this.I != 0 ? true : false;
			this.hasChanged = (wasOn == this.isOn) ? false : true;
		}

		#endregion
	}
}
