/*
 * Wraps a System.DateTime in an AseType so that scripted actions can create, read, shift, compare,
 * clone, persist and format date-time values. The ActionAttr and ActionParam markers attach
 * description keys to each exposed member. All state lives in the single _dateTime field. Because
 * DateTime is immutable, every mutator replaces that field with a new value. Numeric arguments
 * arrive as double and are truncated to int wherever the DateTime API needs whole numbers, and
 * formatting goes through DateTimeString, which rewrites a user format before passing it to
 * DateTime.ToString.
 */
using System;
using System.Text;
using PelteMex.AseActionCommon;
using PelteMex.Core;
using System.Xml;
using System.Xml.XPath;

namespace PelteMex.AseCore.Engine
{
    [ActionAttr(null, "DateTimeClass_this_DescriptionKey", ActionCategory.DateTime)]
    public class AseDateTime : AseType, IComparable
    {
        /// <summary>
        /// This is the only state. It is public, so the copy constructor, CompareTo and the
        /// DateTime setter read it directly from other instances.
        /// </summary>
        public DateTime _dateTime;

        public AseDateTime(DateTime dateTime)
        {
            _dateTime = dateTime;
        }

        /// <summary>
        /// Copies the wrapped value, so the new instance and the source change independently
        /// afterwards; a null argument throws NullReferenceException.
        /// </summary>
        public AseDateTime(AseDateTime dateTime) : this(dateTime._dateTime)
        {
        }

        /// <summary>
        /// The int casts drop fractional parts, so day 3.9 becomes 3. Components that form no real
        /// date, such as month 13 or February 30, make the DateTime constructor throw
        /// ArgumentOutOfRangeException. The time part is midnight.
        /// </summary>
        public AseDateTime(double month, double day, double year) : this(new DateTime((int)year, (int)month, (int)day))
        {
        }

        /// <summary>
        /// Applies the same truncation and range checks as the date-only constructor, with hour
        /// 0-23 and minute and second 0-59.
        /// </summary>
        public AseDateTime(double month, double day, double year, double hour, double minute, double second)
            : this(new DateTime((int)year, (int)month, (int)day, (int)hour, (int)minute, (int)second))
        {
        }

        [ActionAttr(true)]
        public int CompareTo(object obj)
        {
            // Any argument that is not an AseDateTime, null included, counts as smaller, so this
            // instance sorts after it.
            var dateTime = obj as AseDateTime;
            if (dateTime == null)
            {
                return 1;
            }

            return _dateTime.CompareTo(dateTime._dateTime);
        }

        [ActionAttr(true)]
        public override string ToString()
        {
            // Uses the current culture's default pattern, so the text varies between machines;
            // persistence goes through Save instead.
            return _dateTime.ToString();
        }

        [ActionAttr(true)]
        public override AseType Clone()
        {
            // Goes through the copy constructor, giving an independent value.
            return new AseDateTime(this);
        }

        [ActionAttr(true)]
        public override bool Load(XPathNavigator node, string valStr)
        {
            // Only valStr is read and the node is ignored; success is reported without checking
            // the result of TextConverter.
            _dateTime = TextConverter.DateTime(valStr);
            return true;
        }

        [ActionAttr(true)]
        public override bool Save(XmlWriter writer, out string valStr, ref string className)
        {
            // Pairs with Load, which parses this text back through TextConverter. className is
            // left unchanged.
            valStr = TextConverter.ToString(_dateTime);
            return true;
        }

        #region CreateValue Functions

        [ActionAttr("NewDate_DescriptionKey")]
        public static AseDateTime NewDate(
            [ActionParam("NewDate_month_desc")] double month,
            [ActionParam("NewDate_day_desc")] double day,
            [ActionParam("NewDate_year_desc")] double year)
        {
            // Behaves like the three-argument constructor: components are truncated and the time
            // is midnight.
            return new AseDateTime(month, day, year);
        }

        [ActionAttr("NewTime_DescriptionKey")]
        public static AseDateTime NewTime(
            [ActionParam("NewTime_hour_desc")] double hour,
            [ActionParam("NewTime_minute_desc")] double minute,
            [ActionParam("NewTime_second_desc")] double second)
        {
            // The date comes from the local clock at the moment of the call, so two calls either
            // side of midnight land on different days.
            System.DateTime today = System.DateTime.Today;
            return new AseDateTime(today.Month, today.Day, today.Year, hour, minute, second);
        }

        [ActionAttr("NewDateTime0_DescriptionKey")]
        public static AseDateTime NewDateTime()
        {
            // Local time including fractional seconds, unlike the six-argument forms, which start
            // on a whole second.
            return new AseDateTime(System.DateTime.Now);
        }

        [ActionAttr("NewDateTime1_DescriptionKey")]
        public static AseDateTime NewDateTime([ActionParam("NewDateTime1_dateTime_desc")] AseDateTime dateTime)
        {
            // Returns a copy rather than the argument itself.
            return new AseDateTime(dateTime);
        }

        [ActionAttr("NewDateTime6_DescriptionKey")]
        public static AseDateTime NewDateTime(
            [ActionParam("NewDateTime6_month_desc")] double month,
            [ActionParam("NewDateTime6_day_desc")] double day,
            [ActionParam("NewDateTime6_year_desc")] double year,
            [ActionParam("NewDateTime6_hour_desc")] double hour,
            [ActionParam("NewDateTime6_minute_desc")] double minute,
            [ActionParam("NewDateTime6_second_desc")] double second)
        {
            return new AseDateTime(month, day, year, hour, minute, second);
        }

        public static implicit operator DateTime(AseDateTime dateTime)
        {
            // Lets an AseDateTime be passed wherever a DateTime is expected; a null reference
            // throws here.
            return dateTime._dateTime;
        }

        [ActionAttr("Now_DescriptionKey")]
        public static AseDateTime Now()
        {
            return NewDateTime();
        }

        #endregion CreateValue Functions

        #region GetSetValue Functions

        public double Hour
        {
            [ActionAttr("GetHour_DescriptionKey")]
            [ActionParam("GetHour_object_desc")]
            get
            {
                return _dateTime.Hour;
            }
            [ActionAttr("SetHour_DescriptionKey")]
            [ActionParam("SetHour_object_desc")]
            [param: ActionParam("SetHour_value_desc")]
            set
            {
                // Shifts the value by the difference rather than rebuilding it, so the other
                // fields stay put. A fractional value carries into the minutes: 10:00 set to 14.5
                // adds 4.5 hours, giving 14:30. Values outside 0-23 roll into a neighbouring day:
                // 25 at 10:00 adds 15 hours and gives 01:00 the next day.
                _dateTime = _dateTime.AddHours(value - _dateTime.Hour);
            }
        }

        public double Minute
        {
            [ActionAttr("GetMinute_DescriptionKey")]
            [ActionParam("GetMinute_object_desc")]
            get
            {
                return _dateTime.Minute;
            }
            [ActionAttr("SetMinute_DescriptionKey")]
            [ActionParam("SetMinute_object_desc")]
            [param: ActionParam("SetMinute_value_desc")]
            set
            {
                // Uses the same delta approach as Hour: setting 70 at minute 5 adds 65 minutes and
                // lands on minute 10 of the next hour.
                _dateTime = _dateTime.AddMinutes(value - _dateTime.Minute);
            }
        }

        public double Second
        {
            [ActionAttr("GetSecond_DescriptionKey")]
            [ActionParam("GetSecond_object_desc")]
            get
            {
                return _dateTime.Second;
            }
            [ActionAttr("SetSecond_DescriptionKey")]
            [ActionParam("SetSecond_object_desc")]
            [param: ActionParam("SetSecond_value_desc")]
            set
            {
                // Uses the same delta approach; a fractional value leaves a fractional second in
                // the time.
                _dateTime = _dateTime.AddSeconds(value - _dateTime.Second);
            }
        }

        public double Month
        {
            [ActionAttr("GetMonth_DescriptionKey")]
            [ActionParam("GetMonth_object_desc")]
            get
            {
                return _dateTime.Month;
            }
            [ActionAttr("SetMonth_DescriptionKey")]
            [ActionParam("SetMonth_object_desc")]
            [param: ActionParam("SetMonth_value_desc")]
            set
            {
                // The value is truncated and applied with AddMonths, which clamps the day to the
                // length of the target month, so January 31 set to month 2 becomes February 28 or
                // 29. Month 14 rolls into the next year.
                _dateTime = _dateTime.AddMonths((int)value - _dateTime.Month);
            }
        }

        public double Day
        {
            [ActionAttr("GetDay_DescriptionKey")]
            [ActionParam("GetDay_object_desc")]
            get
            {
                return _dateTime.Day;
            }
            [ActionAttr("SetDay_DescriptionKey")]
            [ActionParam("SetDay_object_desc")]
            [param: ActionParam("SetDay_value_desc")]
            set
            {
                // AddDays does not clamp, so setting day 35 on the 1st of a 30-day month adds 34
                // days and gives the 5th of the next month.
                _dateTime = _dateTime.AddDays(value - _dateTime.Day);
            }
        }

        public double Year
        {
            [ActionAttr("GetYear_DescriptionKey")]
            [ActionParam("GetYear_object_desc")]
            get
            {
                return _dateTime.Year;
            }
            [ActionAttr("SetYear_DescriptionKey")]
            [ActionParam("SetYear_object_desc")]
            [param: ActionParam("SetYear_value_desc")]
            set
            {
                // The value is truncated and applied with AddYears, so February 29 set to a
                // non-leap year becomes February 28.
                _dateTime = _dateTime.AddYears((int)value - _dateTime.Year);
            }
        }

        [ActionAttr("GetDayOfWeek_DescriptionKey")]
        public double DayOfWeek
        {
            [ActionParam("GetDayOfWeek_object_desc")]
            get
            {
                // System.DayOfWeek counts Sunday as 0, so adding 1 gives Sunday 1 through Saturday
                // 7.
                return (int)_dateTime.DayOfWeek + 1;
            }
        }

        [ActionAttr("GetDayOfYear_DescriptionKey")]
        public double DayOfYear
        {
            [ActionParam("GetDayOfYear_object_desc")]
            get
            {
                // Runs from 1 for January 1 up to 365 or 366.
                return _dateTime.DayOfYear;
            }
        }

        public AseDateTime DateTime
        {
            [ActionAttr("GetDateTime_DescriptionKey")]
            [ActionParam("GetDateTime_object_desc")]
            get
            {
                // Returns this same instance rather than a copy, so changes made through the
                // result also change this object.
                return this;
            }
            [ActionAttr("SetDateTime_DescriptionKey")]
            [ActionParam("SetDateTime_object_desc")]
            [param: ActionParam("SetDateTime_value_desc")]
            set
            {
                // Copies the other instance's value, so the two stay independent afterwards; a
                // null value throws.
                _dateTime = value._dateTime;
            }
        }

        #endregion GetSetValue Functions

        #region Action Functions

        [ActionAttr("AddHours_DescriptionKey")]
        [ActionParam("AddHours_object_desc")]
        public void AddHours([ActionParam("AddHours_value_desc")] double value)
        {
            // Negative values move backwards, and a result outside the DateTime range throws
            // ArgumentOutOfRangeException.
            _dateTime = _dateTime.AddHours(value);
        }

        [ActionAttr("AddMinutes_DescriptionKey")]
        [ActionParam("AddMinutes_object_desc")]
        public void AddMinutes([ActionParam("AddMinutes_value_desc")] double value)
        {
            _dateTime = _dateTime.AddMinutes(value);
        }

        [ActionAttr("AddSeconds_DescriptionKey")]
        [ActionParam("AddSeconds_object_desc")]
        public void AddSeconds([ActionParam("AddSeconds_value_desc")] double value)
        {
            _dateTime = _dateTime.AddSeconds(value);
        }

        [ActionAttr("AddMonths_DescriptionKey")]
        [ActionParam("AddMonths_object_desc")]
        public void AddMonths([ActionParam("AddMonths_value_desc")] double value)
        {
            // The value is truncated, so 1.9 adds one month, and the day is clamped as in the
            // Month setter.
            _dateTime = _dateTime.AddMonths((int)value);
        }

        [ActionAttr("AddDays_DescriptionKey")]
        [ActionParam("AddDays_object_desc")]
        public void AddDays([ActionParam("AddDays_value_desc")] double value)
        {
            // Fractional days carry into the time, so 0.5 adds twelve hours.
            _dateTime = _dateTime.AddDays(value);
        }

        [ActionAttr("AddYears_DescriptionKey")]
        [ActionParam("AddYears_object_desc")]
        public void AddYears([ActionParam("AddYears_value_desc")] double value)
        {
            // Truncated like AddMonths, so February 29 plus one year becomes February 28.
            _dateTime = _dateTime.AddYears((int)value);
        }

        [ActionAttr("LongDateString_DescriptionKey")]
        [ActionParam("LongDateString_object_desc")]
        public string LongDateString()
        {
            // Uses the long date pattern of the current culture; the three string helpers below
            // depend on the culture in the same way.
            return _dateTime.ToLongDateString();
        }

        [ActionAttr("LongTimeString_DescriptionKey")]
        [ActionParam("LongTimeString_object_desc")]
        public string LongTimeString()
        {
            return _dateTime.ToLongTimeString();
        }

        [ActionAttr("ShortDateString_DescriptionKey")]
        [ActionParam("ShortDateString_object_desc")]
        public string ShortDateString()
        {
            return _dateTime.ToShortDateString();
        }

        [ActionAttr("ShortTimeString_DescriptionKey")]
        [ActionParam("ShortTimeString_object_desc")]
        public string ShortTimeString()
        {
            return _dateTime.ToShortTimeString();
        }

        [ActionAttr(null, "DateTimeString_DescriptionKey")]
        [ActionParam("DateTimeString_object_desc")]
        public string DateTimeString([ActionParam("DateTimeString_format_desc")] string format)
        {
            // format must not be null, because its Length is read before any check.
            int formatLength = format.Length;

            // format reference
			///////////////////////////////////////////////////////////////////////////////////////////////////////////
			// %yy / yy				String. Displays year as two-digit number.
			// %yyyy / yyyy			String. Displays year as four-digit number.
			// %M / M				String. Displays month as number.
			// %MM / MM				String. Displays month as two-digit number with leading zeros.
			// %MMM / MMM			String. Displays abbreviated month name.
			// %MMMM / MMMM			String. Displays full month name.
			// %d / d				String. Displays day of month as number.
			// %dd / dd				String. Displays day of month as two-digit number.
			// %h / h				String. Displays hour on 12-hour clock as number.
			// %hh / hh				String. Displays hour on 12-hour clock as two-digit number with leading zeros.
			// %H / H				String. Displays hour on 24-hour clock as number.
			// %HH / HH				String. Displays hour on 24-hour clock as two-digit number with leading zeros.
			// %m / m				String. Displays minute as number.
			// %mm / mm				String. Displays minute as two-digit number with leading zeros.
			// %s / s				String. Displays second as number.
			// %ss / ss				String. Displays second as two-digit number with leading zeros.
			// %t / t				String. Displays AM/PM indicator as A or P.
			// %tt / tt				String. Displays AM/PM indicator as AM or PM.

			// format check - do various replacements to prepare string for DateTime.ToString

			// create string builder
			StringBuilder sb = new StringBuilder((formatLength * 2)); // create a string builder which is double the original string length

			// variables used in loop
			int i, j;
			// Holds the length of the current run of identical specifier letters; 0 means no run
			// is open.
			int count = 0;
			// Holds the letter of the open run, or the zero character when no run is open.
			char lastChar = (char)0;
			char c;
			// These letters are treated as date-time specifiers. Any other character is copied
			// through unchanged and ends the current run.
			char[] validChars = new char[] { 'y', 'M', 'd', 'h', 'H', 'm', 's', 't' };
			int validCharsLength = validChars.Length;

			// iterate through format
			for (i = 0; i < formatLength; ++i)
			{
				// get this character
				c = format[i];

				// Extends the open run, so "yyyy" becomes a single run of length 4.
				if (c == lastChar)
				{
					++count;
					continue;
				}

				// A different character closes the run, which is written out before c is handled.
				if (count > 0)
				{
					if (count == 1)
					{
						// A lone specifier gets a leading '%' so that DateTime.ToString reads it
						// as a custom specifier. On its own, "d" would be the standard short-date
						// format and "M" the month-day pattern.
						sb.Append('%').Append(lastChar);
					}
					else
					{
						// A run of two or more letters, such as "MM" or "tt", is written back
						// unchanged.
						sb.Append(lastChar, count);
					}
				}

				// check to see if c is a valid character
				for (j = 0; j < validCharsLength; ++j)
				{
					if (c == validChars[j])
					{
						break;
					}
				}

				// j reaches validCharsLength only when the inner loop found no match.
				if (j < validCharsLength) // c is a valid character
				{
					count = 1;
					lastChar = c;
				}
				else // c is not a valid character
				{
					count = 0;
					lastChar = (char)0;
					// Literal characters such as spaces are emitted at once. '/' and ':' still act
					// as culture separators inside DateTime.ToString.
					sb.Append(c);
				}
			}

			// take care of left overs
			if (count > 0)
			{
				// The loop flushes a run only when a different character follows it, so a run at
				// the end of the string is written here.
				if (count == 1)
				{
					sb.Append('%').Append(lastChar);
				}
				else
				{
					sb.Append(lastChar, count);
				}
			}

			// For example, "M/d/yy" becomes "%M/%d/yy" and "Hm" becomes "%H%m".
			format = sb.ToString(); // use the validated string

			// Formats with the current culture.
			return _dateTime.ToString(format);
        }

        #endregion Action Functions
    }
}
