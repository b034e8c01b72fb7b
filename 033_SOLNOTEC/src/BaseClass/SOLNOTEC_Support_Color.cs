/*
 * Converts colours between HSV and 8-bit RGB. HSV is expressed as a hue in degrees with saturation
 * and value from 0 to 1. Both conversions are static and pure. They work through chroma (max minus
 * min) and a hue sector of 60 degrees each, so a round trip returns close to the starting colour,
 * subject to rounding to bytes.
 */
using System;

namespace SOLNOTEC.BaseClass
{
	public static class ColorConverter
	{
		public static RGBColor HSVToRGB(HSVColor hsvColor)
		{
			// Chroma is the spread between the strongest and weakest channel. intermediate is the
			// size of the second-strongest channel within the current sector. For example, H=90,
			// S=1 and V=1 give chroma 1, hPrime 1.5, intermediate 0.5 and colorMatch 0.
			double chroma = hsvColor.V * hsvColor.S;
			double hPrime = (hsvColor.H / 60.0) % 2;
			double intermediate = chroma * (1 - Math.Abs(hPrime - 1));
			double colorMatch = hsvColor.V - chroma;

			double rPrime, gPrime, bPrime;

			// Picks the 60-degree sector. For H=90 this gives (0.5, 1, 0), which becomes bytes
			// (128, 255, 0). Any hue below 0 or at 360 and above falls into the final branch.
			if (hsvColor.H >= 0 && hsvColor.H < 60) { rPrime = chroma; gPrime = intermediate; bPrime = 0; }
			else if (hsvColor.H >= 60 && hsvColor.H < 120) { rPrime = intermediate; gPrime = chroma; bPrime = 0; }
			else if (hsvColor.H >= 120 && hsvColor.H < 180) { rPrime = 0; gPrime = chroma; bPrime = intermediate; }
			else if (hsvColor.H >= 180 && hsvColor.H < 240) { rPrime = 0; gPrime = intermediate; bPrime = chroma; }
			else if (hsvColor.H >= 240 && hsvColor.H < 300) { rPrime = intermediate; gPrime = 0; bPrime = chroma; }
			else { rPrime = chroma; gPrime = 0; bPrime = intermediate; }

			// colorMatch lifts every channel to the minimum level. Math.Round defaults to rounding
			// halves to even, so 127.5 becomes 128.
			byte red = (byte)Math.Round((rPrime + colorMatch) * 255);
			byte green = (byte)Math.Round((gPrime + colorMatch) * 255);
			byte blue = (byte)Math.Round((bPrime + colorMatch) * 255);

			return new RGBColor(red, green, blue);
		}

		public static HSVColor RGBToHSV(RGBColor rgbColor)
		{
			double rPrime = rgbColor.R / 255.0;
			double gPrime = rgbColor.G / 255.0;
			double bPrime = rgbColor.B / 255.0;

			double max = Math.Max(Math.Max(rPrime, gPrime), bPrime);
			double min = Math.Min(Math.Min(rPrime, gPrime), bPrime);
			double chroma = max - min;

			double hue;
			double saturation;
			double value;

			// The hue comes from whichever channel is largest. For example, RGB (255, 128, 0) has
			// r as the maximum and gives hue 60 × 0.502, about 30.1, with saturation 1 and value
			// 1.
			if (chroma == 0) { hue = 0; }
			else if (max == rPrime) { hue = 60 * ((gPrime - bPrime) / chroma % 6); }
			else if (max == gPrime) { hue = 60 * ((bPrime - rPrime) / chroma + 2); }
			else { hue = 60 * ((rPrime - gPrime) / chroma + 4); }

			// C#'s % keeps the sign of its left operand, so the red branch can give a negative
			// hue. RGB (255, 0, 128) gives about -30.1, and adding 360 turns that into about
			// 329.9.
			if (hue < 0) { hue += 360; }

			// Pure black has max 0, so saturation is set to 0 rather than dividing by zero.
			saturation = max == 0 ? 0 : chroma / max;
			value = max;

			return new HSVColor(hue, saturation, value);
		}
	}

	public struct HSVColor
	{
		public double H; // Hue in the range [0, 360)
		public double S; // Saturation in the range [0, 1]
		public double V; // Value (Brightness) in the range [0, 1]

		public HSVColor(double h, double s, double v)
		{
			H = h;
			S = s;
			V = v;
		}
	}

	public struct RGBColor
	{
		public byte R; // Red in the range [0, 255]
		public byte G; // Green in the range [0, 255]
		public byte B; // Blue in the range [0, 255]

		public RGBColor(byte r, byte g, byte b)
		{
			R = r;
			G = g;
			B = b;
		}
	}
}
