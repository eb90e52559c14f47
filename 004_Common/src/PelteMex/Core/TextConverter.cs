/*
 * Converts typed values to and from strings, so that points, sizes, rectangles, padding, colors,
 * font descriptions, date-times, string lists, primitives and enums can be stored as text and read
 * back. Each ToString overload writes one format, and the parse method of the same type reads it
 * back, returning a caller-supplied default on empty or malformed input instead of throwing. The
 * cached Type fields drive two dispatchers, ToString(object, Type) and Parse(string, Type,
 * object), which pick an overload by exact type match and treat enums separately. The two text
 * helpers at the top are independent of the rest.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;

using Common.Base.DataTypes;

using CommonRefactor.Base.DataTypes;

using PelteMex.Atom;

namespace PelteMex.Core
{
    public class TextConverter
    {
        /// <summary>Returns  human-readable string from a camel cased string</summary>
        public static string DeCamelCase(string camelCasedString)
        {
            // Null or empty input gives null, not an empty string.
            if (string.IsNullOrEmpty(camelCasedString)) return null;

            // A space goes before every capital letter, then double spaces are collapsed and the
            // ends trimmed: "BackColor" becomes " Back Color" and then "Back Color"; "Back Color"
            // becomes "Back  Color" and then "Back Color".
            return Regex.Replace(camelCasedString, "([A-Z])", " $1", RegexOptions.Compiled).Replace("  ", " ").Trim();
        }


        /// <summary>Since ampersand is a special character in HTML and SVG, if it appears standalone, it won't be displayed, this method corrects that</summary>
        public static string HtmlAmpersand(string str)
        {
            // Null or empty input gives null.
            if (string.IsNullOrEmpty(str)) return null;

            // Every ampersand is replaced, including ones that already start an entity, so "&amp;"
            // comes out as "&amp;amp;".
            return Regex.Replace(str, "(&)", "&amp;", RegexOptions.Compiled);
        }
        
        // ==========================================================================================

        static Type T_Point = typeof(Point);
        /// <summary>
        /// These cached types are compared with == in both dispatchers, so only the exact type
        /// matches; a derived or nullable type falls through.
        /// </summary>
        static Type T_PointF = typeof(PointF);
        static Type T_Size = typeof(Size);
        static Type T_SizeF = typeof(SizeF);
        static Type T_Rectangle = typeof(Rectangle);
        static Type T_RectangleF = typeof(RectangleF);
        static Type T_Color = typeof(Color);
        /// <summary>
        /// The font entry matches FontDescr, not System.Drawing.Font.
        /// </summary>
        static Type T_Font = typeof(FontDescr);
        static Type T_DateTime = typeof(DateTime);
        /// <summary>
        /// Only exactly List&lt;string&gt; matches; other string collections fall through to the
        /// empty or null result.
        /// </summary>
        static Type T_StringList = typeof(List<string>);
        static Type T_Bool = typeof(bool);
        static Type T_Int = typeof(int);
        static Type T_Float = typeof(float);
        static Type T_Double = typeof(double);
        /// <summary>
        /// System.Enum itself; concrete enum types are matched in the dispatchers through
        /// IsSubclassOf.
        /// </summary>
        static Type T_Enum = typeof(Enum);

        // --- 'ToString' methods ----------------------------------------------------------

        /// <summary>Serialize point into string</summary>
        public static string ToString(Point val)
        {
            // Produces "x;y", for example "3;-4"; the semicolon is the separator that the Point
            // parser splits on.
            return val.X.ToString() + ";" + val.Y.ToString();
        }

        /// <summary>Serialize point into string</summary>
        public static string ToString(PointF val)
        {
            // The floats are formatted with the current culture, as the PointF parser reads them,
            // so a comma decimal separator cannot clash with the semicolon.
            return val.X.ToString() + ";" + val.Y.ToString();
        }

        /// <summary>Serialize size into string</summary>
        public static string ToString(Size val)
        {
            // Width comes first, then height, matching the Size parser's index order.
            return val.Width.ToString() + ";" + val.Height.ToString();
        }

        /// <summary>Serialize size into string</summary>
        public static string ToString(SizeF val)
        {
            return val.Width.ToString() + ";" + val.Height.ToString();
        }

        /// <summary>Serialize rectangle into string</summary>
        public static string ToString(Rectangle val)
        {
            // The order is X;Y;Width;Height, for example "10;20;300;40", the same order the
            // Rectangle parser reads.
            return val.X.ToString() + ";" + val.Y.ToString() + ";" + val.Width.ToString() + ";" + val.Height.ToString();
        }

        /// <summary>Serialize rectangle into string</summary>
        public static string ToString(RectangleF val)
        {
            return val.X.ToString() + ";" + val.Y.ToString() + ";" + val.Width.ToString() + ";" + val.Height.ToString();
        }

        /// <summary>Serialize padding into string</summary>
        public static string ToString(AtlasPadding val)
        {
            // The order is Left;Right;Top;Bottom, which is the order the Padding parser reads the
            // four parts in.
            return val.Left + ";" + val.Right + ";" + val.Top + ";" + val.Bottom;
        }

        /// <summary>Convert Color type to a string value (eg. #ffffffff)</summary>
        public static string ToString(Color val) => $"#{val.A:X2}{val.R:X2}{val.G:X2}{val.B:X2}";

        /// <summary>Serialize font description into string</summary>
        public static string ToString(FontDescr val)
        {
            // A null font is written as an empty string, and the Font parser turns an empty string
            // back into its default.
            if (val == null) return "";

            // Written as "PtSize;Name;Style" and read back through FontDescr.SafelyParse.
            return val.PtSize + ";" + val.Name + ";" + val.Style;
        }

        /// <summary>Convert DateTime value to string value (ticks)</summary>
        public static string ToString(DateTime val)
        {
            // Only the tick count is stored, so the DateTimeKind is lost; parsing builds the value
            // with new DateTime(ticks), which has Kind Unspecified.
            return val.Ticks.ToString();
        }

        /// <summary>Store string list in one string</summary>
        public static string ToString(List<string> list)
        {
            // A null list is written as "", which StringList parses back to null.
            if (list == null) return "";

            string res = "";
            bool first = true;
            foreach (string str in list)
            {
                // Items are joined with commas and no escaping. On parsing, ["a", "", "b"] gives
                // "a,,b" and comes back as ["a", "b"], and an item that contains a comma splits in
                // two.
                if (!first)
                    res += ",";
                else
                    first = false;

                res += str;
            }
            return res;
        }

        /// <summary>Convert value of the given type to a string value</summary>
        public static string ToString(object val, Type t)
        {
            // The value is cast to the matched type, so a val of another type throws
            // InvalidCastException, and a null val throws for every value-type branch.
            if (t == T_Point) return ToString((Point)val);
            if (t == T_PointF) return ToString((PointF)val);
            if (t == T_Size) return ToString((Size)val);
            if (t == T_SizeF) return ToString((SizeF)val);
            if (t == T_Rectangle) return ToString((Rectangle)val);
            if (t == T_RectangleF) return ToString((RectangleF)val);
            if (t == T_Color) return ToString((Color)val);
            if (t == T_Font) return ToString((FontDescr)val);
            if (t == T_DateTime) return ToString((DateTime)val);
            if (t == T_StringList) return ToString((List<string>)val);
            // This gives "True" or "False", which bool.TryParse in Bool accepts back.
            if (t == T_Bool) return ((bool)val).ToString();
            if (t == T_Int) return ((int)val).ToString();
            // The invariant culture always gives a dot decimal separator, such as "1.5", which is
            // what Float and Double parse.
            if (t == T_Float) return ((float)val).ToString(CultureInfo.InvariantCulture);
            if (t == T_Double) return ((double)val).ToString(CultureInfo.InvariantCulture);
            // A combination of flags is written as its comma-separated member names.
            if (t == T_Enum || t.IsSubclassOf(T_Enum)) return val.ToString();

            // Unsupported types give an empty string rather than throwing.
            return "";
        }

        // --- 'Parse' methods ----------------------------------------------------------

        /// <summary>Convert string to boolean value</summary>
        public static bool Bool(string val, bool defaultValue)
        {
            // "yes" and "no" are accepted in any case before the standard parse, which itself
            // accepts "true" and "false" in any case.
            if (string.Equals(val, "yes", StringComparison.OrdinalIgnoreCase)) return true;
            if (string.Equals(val, "no", StringComparison.OrdinalIgnoreCase)) return false;

            bool res;
            // A null or unrecognised string, such as "1", gives the default.
            if (!bool.TryParse(val, out res))
                res = defaultValue;

            return res;
        }

        /// <summary>Convert string to int value</summary>
        public static int Int(string val, int defaultValue)
        {
            int res;
            // The current culture is used here; null, non-numeric or out-of-range text, such as
            // "3000000000", gives the default.
            if (!int.TryParse(val, out res))
                res = defaultValue;

            return res;
        }

        /// <summary>Convert string to float value</summary>
        public static float Float(string val, float defaultValue)
        {
            float res;
            // Float and Double read with the invariant culture, so "1.5" parses the same way on
            // every machine. Exponent notation is accepted as well.
            if (!float.TryParse(val, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out res))
                res = defaultValue;

            return res;
        }

        /// <summary>Convert string to double value</summary>
        public static double Double(string val, double defaultValue)
        {
            double res;
            // Parsed the same way as Float, with the invariant culture and exponent notation
            // allowed.
            if (!double.TryParse(val, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out res))
                res = defaultValue;

            return res;
        }

        /// <summary>Convert string to enum value</summary>
        public static object Enum(Type enumType, string val, object defaultValue)
        {
            // Empty input gives the default without calling TryParse.
            if (string.IsNullOrEmpty(val)) return defaultValue;

            object res;
            // Enum.TryParse matches names case-sensitively and also accepts numeric strings and
            // comma-separated flag names such as "Bold, Italic", so a number with no named member
            // still parses.
            if (!System.Enum.TryParse(enumType, val, out res))
                res = defaultValue;

            return res;
        }

        /// <summary>Convert string to enum value</summary>
        public static TEnum Enum<TEnum>(string val, TEnum defaultValue) where TEnum : struct, Enum
        {
            TEnum res;
            // There is no separate empty check here: TryParse fails on null or empty text, so the
            // default is returned anyway.
            if (!System.Enum.TryParse<TEnum>(val, out res))
                res = defaultValue;

            return res;
        }

        /// <summary>Parse point from string</summary>
        public static Point Point(string val)
        {
            // The default is a Point at (0, 0).
            return Point(val, new Point());
        }

        /// <summary>Parse point from string</summary>
        public static Point Point(string val, Point defaultValue)
        {
            if (val != null && val.Length > 0)
            {
                // Because empty entries are removed, "3;;4" still gives two parts, while "1;2;3"
                // has three and returns the default.
                string[] vals = val.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                if (vals.Length == 2)
                {
                    // A part that is non-numeric or outside the int range makes int.Parse throw,
                    // and the default is returned instead.
                    try
                    {
                        int x = int.Parse(vals[0]);
                        int y = int.Parse(vals[1]);
                        return new Point(x, y);
                    }
                    catch
                    {
                        return defaultValue;
                    }
                }
            }

            return defaultValue;
        }

        /// <summary>Parse point from string</summary>
        public static PointF PointF(string val)
        {
            return PointF(val, new PointF());
        }

        /// <summary>Parse point from string</summary>
        public static PointF PointF(string val, PointF defaultValue)
        {
            if (val != null && val.Length > 0)
            {
                string[] vals = val.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                if (vals.Length == 2)
                {
                    try
                    {
                        // float.Parse uses the current culture, unlike Float, and so matches
                        // ToString(PointF).
                        float x = float.Parse(vals[0]);
                        float y = float.Parse(vals[1]);
                        return new PointF(x, y);
                    }
                    catch
                    {
                        return defaultValue;
                    }
                }
            }

            return defaultValue;
        }

        /// <summary>Parse size from string</summary>
        public static Size Size(string val)
        {
            return Size(val, new Size());
        }

        /// <summary>Parse size from string</summary>
        public static Size Size(string val, Size defaultValue)
        {
            if (val != null && val.Length > 0)
            {
                string[] vals = val.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                // Exactly two parts are needed, read as width then height.
                if (vals.Length == 2)
                {
                    try
                    {
                        int width = int.Parse(vals[0]);
                        int height = int.Parse(vals[1]);
                        return new Size(width, height);
                    }
                    catch
                    {
                        return defaultValue;
                    }
                }
            }

            return defaultValue;
        }

        /// <summary>Parse size from string</summary>
        public static SizeF SizeF(string val)
        {
            return SizeF(val, new SizeF());
        }

        /// <summary>Parse size from string</summary>
        public static SizeF SizeF(string val, SizeF defaultValue)
        {
            if (val != null && val.Length > 0)
            {
                string[] vals = val.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                if (vals.Length == 2)
                {
                    try
                    {
                        float width = float.Parse(vals[0]);
                        float height = float.Parse(vals[1]);
                        return new SizeF(width, height);
                    }
                    catch
                    {
                        return defaultValue;
                    }
                }
            }

            return defaultValue;
        }

        /// <summary>Parse rectangle from string</summary>
        public static Rectangle Rectangle(string val)
        {
            return Rectangle(val, new Rectangle());
        }

        /// <summary>Parse rectangle from string</summary>
        public static Rectangle Rectangle(string val, Rectangle defaultValue)
        {
            if (val != null && val.Length > 0)
            {
                string[] vals = val.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                // Exactly four parts are needed, read as x, y, width, height.
                if (vals.Length == 4)
                {
                    try
                    {
                        int x = int.Parse(vals[0]);
                        int y = int.Parse(vals[1]);
                        int width = int.Parse(vals[2]);
                        int height = int.Parse(vals[3]);
                        return new Rectangle(x, y, width, height);
                    }
                    catch
                    {
                        return defaultValue;
                    }
                }
            }

            return defaultValue;
        }

        /// <summary>Parse rectangle from string</summary>
        public static RectangleF RectangleF(string val)
        {
            return RectangleF(val, new RectangleF());
        }

        /// <summary>Parse rectangle from string</summary>
        public static RectangleF RectangleF(string val, RectangleF defaultValue)
        {
            if (val != null && val.Length > 0)
            {
                string[] vals = val.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                // Exactly four parts are needed, parsed with the current culture as in the
                // ToString(RectangleF) output.
                if (vals.Length == 4)
                {
                    try
                    {
                        float x = float.Parse(vals[0]);
                        float y = float.Parse(vals[1]);
                        float width = float.Parse(vals[2]);
                        float height = float.Parse(vals[3]);
                        return new RectangleF(x, y, width, height);
                    }
                    catch
                    {
                        return defaultValue;
                    }
                }
            }

            return defaultValue;
        }

        /// <summary>Parse padding from string</summary>
        public static AtlasPadding Padding(string val)
        {
            return Padding(val, new AtlasPadding());
        }

        /// <summary>Parse padding from string</summary>
        public static AtlasPadding Padding(string val, AtlasPadding defaultValue)
        {
            if (val != null && val.Length > 0)
            {
                string[] vals = val.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                // Exactly four parts are needed, read in the order ToString(AtlasPadding) writes
                // them: left, right, top, bottom.
                if (vals.Length == 4)
                {
                    try
                    {
                        int left = int.Parse(vals[0]);
                        int right = int.Parse(vals[1]);
                        int top = int.Parse(vals[2]);
                        int bottom = int.Parse(vals[3]);
                        // The constructor is called with the arguments in the order left, top,
                        // right, bottom, which differs from the order they are read in.
                        return new AtlasPadding(left, top, right, bottom);
                    }
                    catch
                    {
                        return defaultValue;
                    }
                }
            }

            return defaultValue;
        }

        /// <summary>Parse color from string (we expect a string that is stored in hex format</summary>
        public static Color Color(string val)
        {
            // When no default is given, the color is white.
            return Color(val, System.Drawing.Color.White);
        }

        /// <summary>Parse color from string (we expect a string that is stored in hex format</summary>
        public static Color Color(string val, Color defaultValue)
        {
            // Color.Empty acts as a "nothing parsed" marker; the only other value it can take is
            // defaultValue, set when an exception is caught.
            Color result = System.Drawing.Color.Empty;
            try
            {
                int value;
                // Eight hex digits are read as ARGB: "#FF0080C0" gives A=255, R=0, G=128, B=192,
                // and "FFFFFFFF" parses to -1, which is opaque white. Six digits such as "0080C0"
                // leave the alpha at 0, so the color is fully transparent.
                if (int.TryParse(val.Replace("#", ""), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
                    return System.Drawing.Color.FromArgb(value);
            }
            catch
            {
                // A null val throws on Replace and ends up here, giving the default.
                result = defaultValue;
            }

            // When the hex parse fails, result is still Empty, so the default is returned.
            return (result != System.Drawing.Color.Empty) ? result : defaultValue;
        }

        /// <summary>Parse font description from string</summary>
        public static FontDescr Font(string val)
        {
            // The default font is Arial, 10 points, regular.
            return TextConverter.Font(val, new FontDescr("arial", 10f, AtomFontStyle.Regular));
        }

        /// <summary>Parse font description from string</summary>
        /// <param name="defaultValue">Value returned when the string is empty</param>
        public static FontDescr Font(string val, FontDescr defaultValue)
        {
            // Only an empty or null string gives defaultValue; any other string goes to
            // FontDescr.SafelyParse with "arial" as its second argument, and defaultValue is not
            // used on that path.
            if (string.IsNullOrEmpty(val)) return defaultValue;

            return FontDescr.SafelyParse(val, "arial");
        }

        /// <summary>We store time as long number, so we use this method to parse the string value and return as DateTime</summary>
        public static DateTime DateTime(string val)
        {
            // The default DateTime has zero ticks, which is DateTime.MinValue.
            return DateTime(val, new DateTime());
        }

        /// <summary>We store time as long number, so we use this method to parse the string value and return as DateTime</summary>
        public static DateTime DateTime(string val, DateTime defaultValue)
        {
            try
            {
                long ticks;
                // A tick count outside the DateTime range, such as "-1", makes the constructor
                // throw; the empty catch then lets the method return the default.
                if (long.TryParse(val, out ticks))
                    return new DateTime(ticks);
            }
            catch { }

            return defaultValue;
        }

        /// <summary>Parse list of strings from comma-separated string</summary>
        public static List<string> StringList(string val)
        {
            // With no default given, input that has no items returns null.
            return StringList(val, (List<string>)null);
        }

        /// <summary>Parse list of strings from comma-separated string</summary>
        public static List<string> StringList(string val, List<string> defaultValue)
        {
            // Null or empty input returns null, not defaultValue; only input made entirely of
            // commas, such as ",,,", reaches the defaultValue branch below.
            if (val == null || val.Length == 0) return null;

            // Empty entries are dropped, so "a,,b" gives ["a", "b"].
            string[] strVals = val.Split(',', StringSplitOptions.RemoveEmptyEntries);
            if (strVals == null || strVals.Length == 0) return defaultValue;

            List<string> res = new List<string>(strVals.Length);
            for (int i = 0; i < strVals.Length; i++)
                if (strVals[i].Length > 0) res.Add(strVals[i]);

            return res;
        }

        /// <summary>Convert string to type value</summary>
        public static object Parse(string val, Type t, object defaultValue)
        {
            // defaultValue is cast to the target type, so it must be a boxed value of that exact
            // type; a null default throws for every value-type branch.
            if (t == T_Point) return Point(val, (Point)defaultValue);
            if (t == T_PointF) return PointF(val, (PointF)defaultValue);
            if (t == T_Size) return Size(val, (Size)defaultValue);
            if (t == T_SizeF) return SizeF(val, (SizeF)defaultValue);
            if (t == T_Rectangle) return Rectangle(val, (Rectangle)defaultValue);
            if (t == T_RectangleF) return RectangleF(val, (RectangleF)defaultValue);
            if (t == T_Color) return Color(val, (Color)defaultValue);
            if (t == T_Font) return Font(val, (FontDescr)defaultValue);
            if (t == T_DateTime) return DateTime(val, (DateTime)defaultValue);
            if (t == T_StringList) return StringList(val, (List<string>)defaultValue);
            if (t == T_Bool) return Bool(val, (bool)defaultValue);
            if (t == T_Int) return Int(val, (int)defaultValue);
            if (t == T_Float) return Float(val, (float)defaultValue);
            if (t == T_Double) return Double(val, (double)defaultValue);
            // The enum branch returns the parsed value as an object of type t, or defaultValue
            // when parsing fails.
            if (t == T_Enum || t.IsSubclassOf(T_Enum)) return Enum(t, val, defaultValue);

            // Unsupported types give null whatever the default.
            return null;
        }

    }
}
