using System;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;
using PelteMex.AseActionCommon;
using PelteMex.Core;

namespace PelteMex.AseCore.Engine;

/// <summary>
/// This class is used as a wrapper for the Color class so we can change its state.
/// </summary>
[ActionAttr(null, "ColorClass_this_DescriptionKey", ActionCategory.Color)]
public class AseColor : AseType, IComparable
{
    /// <summary>
    /// The only state; the property setters replace it with a new Color rather than changing it in
    /// place.
    /// </summary>
    public Color _color;

    public AseColor()
    {
    }

    public AseColor(Color color)
    {
        _color = color;
    }

    public AseColor(AseColor color)
    {
        _color = color._color;
    }

    public AseColor(double red, double green, double blue)
        : this()
    {
        // Each channel is a percentage that ToByte clamps to 0–100, and the three-argument
        // FromArgb gives full alpha, so the result is opaque. Example: red 50 becomes 50 * 255 /
        // 100 = 127.5, which is truncated to 127.
        _color = System.Drawing.Color.FromArgb(ToByte(red), ToByte(green), ToByte(blue));
    }

    public AseColor(double red, double green, double blue, double opacity)
        : this()
    {
        // Opacity goes into the alpha slot, which FromArgb takes first; opacity 0 gives a fully
        // transparent color.
        _color = System.Drawing.Color.FromArgb(ToByte(opacity), ToByte(red), ToByte(green), ToByte(blue));
    }

    public AseColor(string colorName)
    {
        _color = System.Drawing.Color.FromName(colorName);
        // For a name it does not recognize, Color.FromName gives a color whose packed ARGB is 0,
        // and such a result is replaced with opaque black.
        if (_color.ToArgb() == 0)
            _color = System.Drawing.Color.Black;
    }

    [ActionAttr(true)]
    public int CompareTo(Object obj)
    {
        // Null, or anything that is not an AseColor, sorts after every color. Colors order by hue
        // first; grays have hue 0, so they sort among the reds.
        AseColor col = obj as AseColor;
        if (col == null)
            return 1;

        if (_color == col._color)
            return 0;

        if (_color.GetHue() < col._color.GetHue())
            return -1;

        if (_color.GetHue() > col._color.GetHue())
            return 1;

        // Colors of equal hue fall back to the packed ARGB value, which is a signed int with alpha
        // in the top byte. Colors with alpha 128 or more therefore compare below those with less.
        return _color.ToArgb().CompareTo(col._color.ToArgb());
    }

    [ActionAttr(true)]
    public override string ToString()
    {
        // Channels print as percentages rounded to whole numbers: a red byte of 128 shows as 50,
        // from 50.196.
        return string.Format("R: {0:F0}  G: {1:F0}  B: {2:F0}  A: {3:F0}", ToDouble(_color.R),
            ToDouble(_color.G),
            ToDouble(_color.B),
            ToDouble(_color.A));
    }

    [ActionAttr(true)]
    public override AseType Clone()
    {
        return new AseColor(this);
    }

    [ActionAttr(true)]
    public override bool Load(XPathNavigator node, string valStr)
    {
        // The text is parsed by TextConverter.Color, and success is reported unconditionally.
        _color = TextConverter.Color(valStr);
        return true;
    }

    [ActionAttr(true)]
    public override bool Save(XmlWriter writer, out string valStr, ref string className)
    {
        // Nothing is written to writer; the value goes back through valStr for the caller to
        // store, and className is left as passed.
        valStr = TextConverter.ToString(_color);
        return true;
    }

    [ActionAttr("NewColor0_DescriptionKey")]
    public static AseColor NewColor()
    {
        // Opaque black, unlike the parameterless constructor, which leaves _color as default
        // Color: all zero and so fully transparent.
        AseColor color = new AseColor(System.Drawing.Color.Black);
        return color;
    }

    [ActionAttr("NewColor3_DescriptionKey")]
    public static AseColor NewColor([ActionParam("NewColor3_red_desc")] double red, [ActionParam("NewColor3_green_desc")] double green,[ActionParam("NewColor3_blue_desc")] double blue)
    {
        AseColor color = new AseColor(red, green, blue);
        return color;
    }

    [ActionAttr(ActionFlags.RubiconParam, "NewColor4_DescriptionKey")]
    public static AseColor NewColor([ActionParam("NewColor4_red_desc")] double red,[ActionParam("NewColor4_green_desc")] double green, [ActionParam("NewColor4_blue_desc")] double blue, [ActionParam("NewColor4_opacity_desc")] double opacity)
    {
        AseColor color = new AseColor(red, green, blue, opacity);
        return color;
    }

    [ActionAttr("NewColor1_DescriptionKey")]
    public static AseColor NewColor([ActionParam("NewColor1_colorName_desc")] string colorName)
    {
        AseColor color = new AseColor(colorName);
        return color;
    }

    public static implicit operator Color(AseColor color)
    {
        // A null AseColor throws NullReferenceException here, because the field is read directly.
        return color._color;
    }

    public double RedValue
    {
        [ActionAttr("GetRedValue_DescriptionKey")][ActionParam("GetRedValue_object_desc")]get { return ToDouble(_color.R); }
        // Alpha and the other two channels are kept. The new value is clamped and truncated by
        // ToByte, so a get after a set can differ slightly: setting 50 reads back as 127 * 100 /
        // 255 ≈ 49.8.
        [ActionAttr("SetRedValue_DescriptionKey")][ActionParam("SetRedValue_object_desc")][param: ActionParam("SetRedValue_value_desc")]set { _color = System.Drawing.Color.FromArgb(_color.A, ToByte(value), _color.G, _color.B); }
    }

    public double GreenValue
    {
        [ActionAttr("GetGreenValue_DescriptionKey")][ActionParam("GetGreenValue_object_desc")]get { return ToDouble(_color.G); }
        [ActionAttr("SetGreenValue_DescriptionKey")][ActionParam("SetGreenValue_object_desc")][param: ActionParam("SetGreenValue_value_desc")]set { _color = System.Drawing.Color.FromArgb(_color.A, _color.R, ToByte(value), _color.B); }
    }

    public double BlueValue
    {
        [ActionAttr("GetBlueValue_DescriptionKey")][ActionParam("GetBlueValue_object_desc")]get { return ToDouble(_color.B); }
        [ActionAttr("SetBlueValue_DescriptionKey")][ActionParam("SetBlueValue_object_desc")][param: ActionParam("SetBlueValue_value_desc")]set { _color = System.Drawing.Color.FromArgb(_color.A, _color.R, _color.G, ToByte(value)); }
    }

    public double Opacity
    {
        [ActionAttr("GetOpacity_DescriptionKey")][ActionParam("GetOpacity_object_desc")]get { return ToDouble(_color.A); }
        [ActionAttr("SetOpacity_DescriptionKey")][ActionParam("SetOpacity_object_desc")][param: ActionParam("SetOpacity_value_desc")]set { _color = System.Drawing.Color.FromArgb(ToByte(value), _color.R, _color.G, _color.B); }
    }

    public double Hue
    {
        // Returns degrees from 0 up to 360 straight from ColorHSB, not a percentage like the other
        // properties.
        [ActionAttr("GetHue_DescriptionKey")][ActionParam("GetHue_object_desc")]get { ColorHSB colorHSB = new ColorHSB(_color); return colorHSB.H; }
        [ActionAttr("SetHue_DescriptionKey")][ActionParam("SetHue_object_desc")][param: ActionParam("SetHue_value_desc")]set 
        { 
            ColorHSB colorHSB = new ColorHSB(_color);
            // Clamped to 0–360; ToColor takes the sector index modulo 6, so 360 lands in the same
            // sector as 0. On a gray (saturation 0) the hue has no effect, because ToColor ignores
            // H there.
            if (value < 0) 
                value = 0;
            else if (value > 360)
            value = 360;
            colorHSB.H = (float)value; 
            _color = colorHSB.ToColor(); 
        }
    }

    public double Saturation
    {
        [ActionAttr("GetSaturation_DescriptionKey")][ActionParam("GetSaturation_object_desc")]get { ColorHSB colorHSB = new ColorHSB(_color); return ToDouble(colorHSB.S); }
        [ActionAttr("SetSaturation_DescriptionKey")][ActionParam("SetSaturation_object_desc")][param: ActionParam("SetSaturation_value_desc")]set { ColorHSB colorHSB = new ColorHSB(_color); colorHSB.S = ToFloat(value); _color = colorHSB.ToColor(); }

    }

    public double Brightness
    {
        [ActionAttr("GetBrightness_DescriptionKey")][ActionParam("GetBrightness_object_desc")]get { ColorHSB colorHSB = new ColorHSB(_color); return ToDouble(colorHSB.B); }
        [ActionAttr("SetBrightness_DescriptionKey")][ActionParam("SetBrightness_object_desc")][param: ActionParam("SetBrightness_value_desc")]set { ColorHSB colorHSB = new ColorHSB(_color); colorHSB.B = ToFloat(value); _color = colorHSB.ToColor(); }
    }

    /// <summary>
    /// Clamps a percentage to 0–100, then scales it to 0–255 with truncation: 100 gives 255, and
    /// 0.3 gives 0 (0.765 truncated).
    /// </summary>
    private byte ToByte(double value)
    {
        if (value > 100)
            value = 100;
        else if (value < 0)
            value = 0;
        return (byte)(value * 255.0 / 100.0);
    }

    /// <summary>
    /// Overload resolution picks this byte version for Color channels and the float version for
    /// ColorHSB fractions.
    /// </summary>
    private double ToDouble(byte value)
    {
        return (value * 100.0 / 255.0);
    }

    private float ToFloat(double value)
    {
        if (value > 100)
            value = 100;
        else if (value < 0)
            value = 0;
        return (float)value / 100.0f;
    }

    private double ToDouble(float value)
    {
        return (value * 100.0f);
    }

    /// <summary>
    /// Hue-saturation-brightness form of a color: H in degrees, S and B as fractions 0–1, and A the
    /// alpha byte, copied unchanged.
    /// </summary>
    private class ColorHSB
    {
        public float H, S, B;
        public int A;

        /// <summary>
        /// Constructs an HSB structure from a Color.
        /// </summary>
        public ColorHSB(Color color)
        {
            float r = color.R;
            float g = color.G;
            float b = color.B;
            // Brightness is the largest channel and saturation is the spread over it. Example:
            // (255, 128, 0) gives max 255, min 0 and delta 255; red is max, so H = 60/255 * 128 ≈
            // 30.1, S = 1 and B = 1.
            float max = Math.Max(r, g);
            max = Math.Max(max, b);
            float min = Math.Min(r, g);
            min = Math.Min(min, b);
            float delta = max - min;
            H = 0.0f;
            // Grays have max equal to min and keep H at 0, so the division by delta only happens
            // when delta is nonzero.
            if (max != min)
            {
                float factor = 60.0f / delta;
                if (r == max)
                {
                    // C# % keeps the sign, so (255, 0, 128) gives H ≈ -30.1, and the wrap below
                    // adds 360 to give about 329.9.
                    H = (factor * (g - b)) % 360;
                }
                else if (g == max)
                {
                    H = factor * (b - r) + 120;
                }
                else
                {
                    H = factor * (r - g) + 240;
                }
            }

            if (H < 0)
            {
                H += 360;
            }
            else if (H == 360)
            {
                H = 0;
            }
            // Black has max 0, so saturation is set to 0 instead of dividing by zero.
            S = (max == 0) ? 0 : (delta / max);
            B = (float)max / 255.0f;
            A = color.A;
        }

        /// <summary>
        /// Return a Color that corresponds to this HSB structure.
        /// </summary>
        public Color ToColor()
        {
            // Saturation 0 means a gray whose three channels all equal the brightness scaled to
            // 0–255.
            if (S <= 0f)
            {
                // Need to convert B value to RGB color value.
                return System.Drawing.Color.FromArgb(A, (int)(255.0f * B), (int)(255.0f * B), (int)(255.0f * B));
            }
            // The hue circle splits into six 60-degree sectors. fFraction is the position within
            // the sector, p is the floor level, and q and t are the falling and rising levels.
            // Example: H 30, S 1, B 1 gives sector 0, fFraction 0.5, p 0 and t 0.5, so the result
            // is (255, 127, 0).
            float hDiv = H / 60f;
            int primaryColor = (int)hDiv;
            int primaryColorFashion = primaryColor % 6;
            float fFraction = hDiv - primaryColor;
            float p = B * (1.0f - S);
            float q = B * (1.0f - fFraction * S);
            float t = B * (1 - (1 - fFraction) * S);

            if (primaryColorFashion == 0)
            {
                // Each sector fixes which channel sits at full brightness B, which sits at p, and
                // which is rising (t) or falling (q). The casts truncate, so a round trip through
                // ColorHSB can lower a channel by one.
                return System.Drawing.Color.FromArgb(A, (int)(255.0f * B), (int)(255.0f * t), (int)(255.0f * p));
            }
            else if (primaryColorFashion == 1)
            {
                return System.Drawing.Color.FromArgb(A, (int)(255.0f * q), (int)(255.0f * B), (int)(255.0f * p));
            }
            else if (primaryColorFashion == 2)
            {
                return System.Drawing.Color.FromArgb(A, (int)(255.0f * p), (int)(255.0f * B), (int)(255.0f * t));
            }
            else if (primaryColorFashion == 3)
            {
                return System.Drawing.Color.FromArgb(A, (int)(255.0f * p), (int)(255.0f * q), (int)(255.0f * B));
            }
            else if (primaryColorFashion == 4)
            {
                return System.Drawing.Color.FromArgb(A, (int)(255.0f * t), (int)(255.0f * p), (int)(255.0f * B));
            }
            else
            {
                return System.Drawing.Color.FromArgb(A, (int)(255.0f * B), (int)(255.0f * p), (int)(255.0f * q));
            }
        }
    }
}
