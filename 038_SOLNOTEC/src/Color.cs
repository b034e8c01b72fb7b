using System;

/// <summary>
/// Color Defined
/// Color Defined
/// Color Defined
/// Color Defined
/// </summary>
public class Color
{
    /// <summary>
    /// Define hue
    /// </summary>
    private double h;
    /// <summary>
    /// Define saturation
    /// </summary>
    private double s;
    /// <summary>
    /// Define value
    /// </summary>
    private double v;

    /// <summary>
    /// Define red
    /// </summary>
    private int r;
    /// <summary>
    /// Define green
    /// </summary>
    private int g;
    /// <summary>
    /// Define blue
    /// </summary>
    private int b;
    /// <summary>
    /// Define white
    /// </summary>
    private int w;

    /// <summary>
    /// DEFINE CONSTRUCTOR BELOW
    /// </summary>
    public Color(double h, double s, double v)
    {
        this.h = h;
        this.s = s;
        this.v = v;

        CalculateRGBW();
    }

    /// <summary>
    /// DEFINE CONSTRUCTOR BELOW
    /// </summary>
    public Color(int r, int g, int b)
    {
        this.r = r;
        this.g = g;
        this.b = b;
        
        CalculateHSV();
        CalculateRGBW();
    }

    /// <summary>
    /// DEFINE THE FOLLOWING SET HSV AND RGB VIA SETTINGS
    /// </summary>

    public void SetHSV(double h, double s, double v)
    {
        this.h = h;
        this.s = s;
        this.v = v;

        CalculateRGBW();
    }
    public void SetRGB(int r, int g, int b)
    {
        this.r = r;
        this.g = g;
        this.b = b;

        CalculateHSV();
        CalculateRGBW();
    }

    private void CalculateHSV()
    {
        // Each channel is scaled from 0..255 to 0..1 so the HSV results come out in 0..1.
        double normalizedR = r / (double)255;
        double normalizedG = g / (double)255;
        double normalizedB = b / (double)255;

        double max = Math.Max(normalizedR, Math.Max(normalizedG, normalizedB));
        double min = Math.Min(normalizedR, Math.Min(normalizedG, normalizedB));

        double delta = max - min;

        if(delta == 0)
        {
            h = 0;
        }
        else if(max == normalizedR)
        {
            // Red is largest here, so the hue falls in sector 0 (red); C# % keeps the sign, so
            // magenta-leaning colours give a negative value before the divide by six.
            h = ((normalizedG - normalizedB) / delta) % 6;
        }
        else if(max == normalizedG)
        {
            h = ((normalizedB - normalizedR) / delta) + 2;
        }
        else if(max == normalizedB)
        {
            h = ((normalizedR - normalizedG) / delta) + 4;
        }

        // Sector units run 0..6, so dividing by six brings h into 0..1; for example pure green
        // gives 2/6, about 0.333.
        h /= (double)6;

        // Black has max 0, and saturation would be a divide by zero, so it is forced to 0.
        if(max == 0)
        {
            s = 0;
        }
        else
        {
            s = delta / max;
        }

        v = max;
    }

    /// <summary>
    /// Rebuilds r, g and b from h, s and v with the HSV formula, and w from the smallest of
    /// the incoming channels.
    /// </summary>
    private void CalculateRGBW()
    {
        Func<double, double, double, double> hueToRgb = (p, q, t) =>
        {
            // Offsets of plus or minus one third can push t outside 0..1, so it is wrapped back
            // once.
            if (t < 0d)
            {
                t += 1d;
            }
            if (t > 1d)
            {
                t -= 1d;
            }
            if (t < 1d / 6)
            {
                return p + (q - p) * 6 * t;
            }
            if (t < 1d / 2)
            {
                return q;
            }
            if (t < 2d/3)
            {
                return p + (q - p) * (2d/3 - t) * 6;
            }
            return p;
        };

        double normalizedR = r / (double)255;
        double normalizedG = g / (double)255;
        double normalizedB = b / (double)255;

        // estimate white portion based on saturated color RGB 
        double min = Math.Min(normalizedR, Math.Min(normalizedG, normalizedB));

        // The white part is the shared minimum; for example (255, 128, 0) gives w = 0, and (200,
        // 200, 200) gives w = 200.
        w = (int)((255d*min));

        // A grey input has no hue, so all of its light goes to w and the coloured channels are set
        // to zero.
        if (s == 0)
        {
            normalizedB = 0;
            normalizedG = 0;
            normalizedR = 0;
        }
        else                  
        {
            double q = v;
            double p = v * (1 - s);
            normalizedR = hueToRgb(p, q, h + 1d/3);
            normalizedG = hueToRgb(p, q, h);
            normalizedB = hueToRgb(p, q, h - 1d/3);
        }

        // Casting to int truncates, so 0.999 * 255 becomes 254 and not 255.
        r = (int)((255d*normalizedR));
        g = (int)((255d*normalizedG));
        b = (int)((255d*normalizedB));
    }
}
