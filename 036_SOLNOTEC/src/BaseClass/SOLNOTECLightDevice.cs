/*
 * Keeps a light's state on two scales. The device values I, H and S are paired with the SDK
 * doubles Isdk, Hsdk and Ssdk through the factors Iadj, Hadj and Sadj, and the ramp time TT is
 * paired with TTsdk through TTadj. Each setter updates its twin. Setting hue or saturation turns
 * Mode on, and setting T turns it off. Commands run in two steps: a non-virtual overload stores
 * the values and ramp, then calls a virtual no-argument method whose body is empty here, which a
 * derived device overrides to send them. Static helpers convert HSV to RGB and back and pack RGB
 * into a long.
 */
using System;

namespace SOLNOTEC.BaseClass
{

    /// <summary>
    /// Light Device Class
    /// </summary>
    public partial class SOLNOTECLightDevice : SOLNOTECBaseDevice
    {
        /// <summary>
        /// Category is filled by establishCategory from the capability flags, not kept in step on
        /// its own.
        /// </summary>
        public SOLNOTECLightCat Category { get; set; }

        /// <summary>
        /// Mode becomes true when H, S, Hsdk or Ssdk is set, and false when T is set. It reflects
        /// the last kind of value written.
        /// </summary>
        public bool Mode { get; set; }

        public bool hasPresets { get; set; }
        public bool hasIntRamp { get; set; }


        /// <summary>
        /// An SDK value is the device value divided by its factor, and the reverse multiplies. A
        /// factor of 0 turns the SDK value into infinity or NaN.
        /// </summary>
        public int Iadj { get; set; } = 1;
        public int Hadj { get; set; } = 1;
        public int Sadj { get; set; } = 1;

        /// <summary>
        /// These are the fallbacks that Warm and Cool use when set to 0.
        /// </summary>
        public int WDefault { get; set; } = 1700;
        public int CDefault { get; set; } = 7000;


        private short _I { get; set; }

        public short I
        {
            get => _I;
            set
            {
                _I = value;
                _Isdk = value / (double)Iadj;
            }

        }

        private double _Isdk { get; set; }

        public double Isdk
        {
            get => _Isdk;
            set
            {
                _Isdk = value;
                // The device value is rounded half to even. For example, with Iadj 10, Isdk 0.25
                // gives 2.5, which becomes I 2 while Isdk stays 0.25. The pair can differ by that
                // rounding.
                _I = (short)Math.Round(value * Iadj, MidpointRounding.ToEven);
            }
        }

        /// <summary>
        /// Unlike I, H and S, these channels have no linked setters. R and Rsdk are independent,
        /// and Radj and the other channel factors are only stored, starting at 0.
        /// </summary>
        public short R { get; set; }

        public double Rsdk { get; set; }

        public int Radj { get; set; }

        public short G { get; set; }

        public double Gsdk { get; set; }

        public int Gadj { get; set; }

        public short B { get; set; }

        public double Bsdk { get; set; }

        public int Badj { get; set; }

        public short W { get; set; }

        public double Wsdk { get; set; }

        public int Wadj { get; set; }

        public short C { get; set; }

        public double Csdk { get; set; }

        public int Cadj { get; set; }

        private short _H { get; set; }

        public short H
        {
            get => _H;
            set
            {
                _H = value;
                _Hsdk = value / (double)Hadj;
                // Any hue write puts the light in colour mode.
                Mode = true;
            }
        }

        public double _Hsdk { get; set; }

        public double Hsdk
        {
            get => _Hsdk;
            set
            {
                _Hsdk = value;
                // The same half-to-even rounding as Isdk applies. For example, with Hadj 1, Hsdk
                // 120.5 gives H 120.
                _H = (short)Math.Round(_Hsdk * Hadj, MidpointRounding.ToEven);
                Mode = true;
            }
        }


        /// <summary>
        /// Saturation starts full (S 100, Ssdk 1 on the SDK's 0.0 - 1.0 scale), so setting only a
        /// hue gives a full colour.
        /// </summary>
        private short _S { get; set; } = 100;

        public short S
        {
            get => _S;
            set
            {
                _S = value;
                _Ssdk = value / (double)Sadj;
                Mode = true;
            }

        }

        private double _Ssdk { get; set; } = 1;

        public double Ssdk
        {
            get => _Ssdk;
            set
            {
                _Ssdk = value;
                _S = (short)Math.Round(value * Sadj, MidpointRounding.ToEven);
                Mode = true;
            }

        }

        public bool hasCCTRamp { get; set; }

        /// <summary>
        /// T starts at 3000 and has no SDK twin. Setting it switches Mode off.
        /// </summary>
        private short _T { get; set; } = 3000;

        public short T
        {
            get => _T;
            set
            {
                _T = value;
                Mode = false;
            }
        }


        private int _W { get; set; } = 1700;
        public int Warm
        {
            get => _W;
            // A 0 write falls back to the default. With the defaults, setting Warm to 0 stores
            // 1700. Cool works the same way with 7000.
            set =>_W = (value == 0) ? WDefault : value;
        }

        private int _C { get; set; } = 7000;
        public int Cool
        {
            get => _C;
            set => _C = (value == 0) ? CDefault : value;
        }

        private long _TT { get; set; }

        public long TT
        {
            get => _TT;
            set
            {
                _TT = value;
                // For example, with TTadj 1000, TT 2 gives TTsdk 2000.
                _TTsdk = value * TTadj;
            }
        }


        private long _TTsdk { get; set; }

        public long TTsdk
        {
            get => _TTsdk;
            set
            {
                _TTsdk = value;
                // This uses integer division. TTsdk 2500 with TTadj 1000 gives TT 2, losing the
                // remainder. A TTadj of 0 throws DivideByZeroException here, though not in the TT
                // setter.
                _TT = value / TTadj;
            }
        }

        public long TTadj { get; set; } = 1;

        /// <summary>
        /// X and Y are doubles but setXY fills them from Int16 arguments.
        /// </summary>
        public double X { get; set; }

        public double Y { get; set; }



        public bool isDimmable { get; set; }

        public bool isColor { get; set; }

        public bool isCCT { get; set; }

        public bool isHS { get; set; }

        public bool isRGB { get; set; }

        public bool isRGBW { get; set; }

        public bool isXY { get; set; }



        #region Methods

        /// <summary>
        /// The checks run in order, and later matches overwrite earlier ones, so colour wins over
        /// dimmable. For example, isDimmable false with isColor and isCCT true ends as
        /// colorHSVTunable. A light that is dimmable and CCT without colour ends as
        /// dimmableTunable.
        /// </summary>
        public virtual void establishCategory()
        {
            if (isDimmable == false) Category = SOLNOTECLightCat.switched;
            if (isDimmable == true) Category = SOLNOTECLightCat.dimmable;
            if (isDimmable == true && isCCT == true) Category = SOLNOTECLightCat.dimmableTunable;
            if (isColor == true) Category = SOLNOTECLightCat.colorHSV;
            if (isColor == true && isCCT == true) Category = SOLNOTECLightCat.colorHSVTunable;
        }

        /// <summary>
        /// Each non-virtual setter stores its value and the ramp through the property setters, so
        /// the SDK twins and TTsdk are current before the virtual sender runs.
        /// </summary>
        public void setI(short i, long ramp)
        {
            I = i;
            TT = ramp;
            setI();
        }

        public virtual void setI()
        {
        }

        public virtual void setRecall(short value)
        {
        }

        public virtual void setStore(short value)
        {
        }

        public void setR(short r, long ramp)
        {
            R = r;
            TT = ramp;
            setR();
        }

        public virtual void setR()
        {
        }

        public void setG(short g, long ramp)
        {
            G = g;
            TT = ramp;
            setG();
        }

        public virtual void setG()
        {
        }

        public void setB(short b, long ramp)
        {
            B = b;
            TT = ramp;
            setB();
        }

        public virtual void setB()
        {
        }

        public void setW(short w, long ramp)
        {
            W = w;
            TT = ramp;
            setW();
        }

        public virtual void setW()
        {
        }

        public void setH(short h, long ramp)
        {
            H = h;
            TT = ramp;
            setH();
        }

        public virtual void setH()
        {
        }

        public void setS(short s, long ramp)
        {
            S = s;
            TT = ramp;
            setS();
        }

        public virtual void setS()
        {
        }

        public void setT(short t, long ramp)
        {
            T = t;
            TT = ramp;
            setT();
        }

        public virtual void setT()
        {
        }

        public void setOn(long ramp)
        {
            TT = ramp;
            setOn();
        }

        public virtual void setOn()
        {
        }

        public void setOff(long ramp)
        {
            TT = ramp;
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

        public void setHSV(double h, double s, double v, long ramp)
        {
            Hsdk = h;
            Ssdk = s;
            Isdk = v;
            TT = ramp;
            setHSV();
        }

        /// <summary>
        /// Argument order is hue, saturation, value, and v lands in I.
        /// </summary>
        public void setHSV(short h, short s, short v, long ramp)
        {
            H = h;
            S = s;
            I = v;
            TT = ramp;
            setHSV();
        }

        public virtual void setHSV()
        {

        }

        public void setRGB(short r, short g, short b, long ramp)
        {
            R = r;
            G = g;
            B = b;
            TT = ramp;
            setRGB();
        }

        public virtual void setRGB()
        {

        }

        public void setRGBW(short r, short g, short b, short w, long ramp)
        {
            R = r;
            G = g;
            B = b;
            W = w;
            TT = ramp;
            setRGBW();
        }

        public virtual void setRGBW()
        {

        }

        /// <summary>
        /// The Int16 values widen to the double X and Y properties.
        /// </summary>
        public void setXY(Int16 x, Int16 y, long ramp)
        {
            X = x;
            Y = y;
            TT = ramp;
            setXY();
        }

        public virtual void setXY()
        {

        }

        public void setTV(Int16 t, Int16 v, long ramp)
        {
            T = t;
            I = v;
            TT = ramp;
            setTV();
        }

        public virtual void setTV()
        {

        }

        public virtual void setCCTUp()
        {

        }

        public virtual void setCCTDown()
        {

        }

        public virtual void setCCTStop()
        {

        }

        public virtual void setIntUp()
        {

        }

        public virtual void setIntDown()
        {

        }

        public virtual void setIntStop()
        {

        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Converts HSV to RGB
        /// </summary>
        /// <param name="light"></param>
        public static void HSVtoRGB(SOLNOTECLightDevice light)
        {
            double value = light.I / 100.0;
            double saturation = light.S / 100.0;
            double chroma = value * saturation;
            double secondary = chroma * (1.0 - Math.Abs(light.H / 60.0 % 2 - 1.0));
            double offset = value - chroma;
            double red;
            double green;
            double blue;
            // A hue below 0 or at 360 or above matches none of the ranges and falls into the last
            // branch, treated like 300–360.
            if (light.H >= 0 && light.H < 60)
            {
                red = chroma;
                green = secondary;
                blue = 0.0;
            }
            else if (light.H >= 60 && light.H < 120)
            {
                red = secondary;
                green = chroma;
                blue = 0.0;
            }
            else if (light.H >= 120 && light.H < 180)
            {
                red = 0.0;
                green = chroma;
                blue = secondary;
            }
            else if (light.H >= 180 && light.H < 240)
            {
                red = 0.0;
                green = secondary;
                blue = chroma;
            }
            else if (light.H >= 240 && light.H < 300)
            {
                red = secondary;
                green = 0.0;
                blue = chroma;
            }
            else
            {
                red = chroma;
                green = 0.0;
                blue = secondary;
            }
            light.R = (byte)Math.Round((red + offset) * 255.0);
            light.G = (byte)Math.Round((green + offset) * 255.0);
            light.B = (byte)Math.Round((blue + offset) * 255.0);
        }

        public static void RGBtoHSV(SOLNOTECLightDevice light)
        {
            // R, G and B are read as 0 to 255.
            double red = light.R / (double)byte.MaxValue;
            double green = light.G / (double)byte.MaxValue;
            double blue = light.B / (double)byte.MaxValue;
            double max = Math.Max(red, Math.Max(green, blue));
            double min = Math.Min(red, Math.Min(green, blue));
            double delta = max - min;
            light.H = 0;
            light.S = (short)((max == 0 ? 0.0 : delta / max) * 100.0);
            light.I = (short)(max * 100.0);
            if (delta != 0)
            {
                // Example: R 255, G 0, B 128 gives max red and (0 − 0.502) % 6 = −0.502. That
                // becomes H −30, which the wrap below turns into 330.
                if (max == red)
                    light.H = (short)(60.0 * ((green - blue) / delta % 6.0));
                else if (max == green)
                    light.H = (short)(60.0 * ((blue - red) / delta + 2.0));
                else if (max == blue)
                    light.H = (short)(60.0 * ((red - green) / delta + 4.0));
            }
            // C# % keeps the sign of the dividend, so a red-dominant colour with more blue than
            // green comes out negative and needs 360 added.
            if (light.H < 0)
                light.H = (short)(light.H + 360);
        }

        public static void extractRGB(SOLNOTECLightDevice light, long color)
        {
            // Takes bits 16–23 as red, 8–15 as green and 0–7 as blue. For example, color 65535
            // gives R 0, G 255, B 255.
            light.R = (short)((color & 16711680L) >> 16);
            light.G = (short)((color & 65280L) >> 8);
            light.B = (short)(color & 255L);
        }

        public static long createRGB(SOLNOTECLightDevice light)
        {
            // This is the reverse of extractRGB. For example, R 1, G 2, B 3 gives 65536 + 512 + 3
            // = 66051. It round-trips only while each channel is 0 to 255.
            return (long)((int)light.R << 16) + ((int)light.G << 8) + (int)light.B;
        }

        #endregion

        public void isOnHasChanged()
        {
            bool thisOn = isOn;
            if (I == 0)
                isOn = false;
            else
                isOn = true;
            if (thisOn != isOn)
                hasChanged = true;
            else
                hasChanged = false;
        }
    }
}
