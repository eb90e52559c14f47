/*
 * Converts colors to and from hex text with alpha last, as #RRGGBBAA; parsing also accepts
 * six-digit #RRGGBB, which gives an opaque color.
 */
using System.Drawing;
using System.Globalization;

namespace Common.NetStandard
{
    public static class ColorConverter
    {
        public static string ToColorString(Color color)
        {
            return $"#{color.R:X2}{color.G:X2}{color.B:X2}{color.A:X2}";
        }

        public static string? ToColorString(Color? color)
        {
            return color == null ? null : ToColorString(color.Value);
        }

        public static Color? FromColorString(string s)			
        {
            if (string.IsNullOrEmpty(s))
                return null;

            s = s.Replace("#", "");

            const NumberStyles style = NumberStyles.HexNumber;

            if(int.TryParse(s, style, CultureInfo.InvariantCulture, out int val))
            {
                if (s.Length == 6)
                    return Color.FromArgb(val >> 16 & 255, val >> 8 & 255, val & 255);
                
                // Eight digits are read in the order ToColorString writes them: "#11223344" gives
                // red 0x11 from the top byte and alpha 0x44 from the low byte.
                if (s.Length == 8)
                    return Color.FromArgb(val & 255, val >> 24 & 255, val >> 16 & 255, val >> 8 & 255);
            }
            
            // Text that isn't hex, or any other digit count, gives null.
            return null;
        }
    }
}
