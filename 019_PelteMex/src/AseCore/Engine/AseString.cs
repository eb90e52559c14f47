using System;
using PelteMex.AseActionCommon;
using PelteMex.AseCore.Ast;
using PelteMex.Core;

namespace PelteMex.AseCore.Engine
{
	[ActionAttr(null, "StringClass_this_DescriptionKey", ActionCategory.String)]
	public struct AseString
	{
		///<summary>
		/// Maps a value to the specified range.
		///</summary>
		[ActionAttr(true)]
		public static int BoundValue(double value, int lowerBound, int upperBound)
		{
			// Clamps before casting, and the cast truncates toward zero. With bounds [0, 5], 2.9
			// gives 2, -3 gives 0 and 8 gives 5.
			return (int)Math.Max(lowerBound, Math.Min(value, upperBound));
		}

		///<summary>
		/// Extracts the initial contiguous portion of a string, starting at the first character.
		///</summary>
		[ActionAttr("Left_DescriptionKey")]
		public static string Left(
			///<summary>
			/// Original string to extract the substring from.
			///</summary>
			[ActionParam("Left_value_desc")] string value,
			///<summary>
			/// Number of characters in the substring. Bounded by [0, length-of-string].
			///</summary>
			[ActionParam("Left_length_desc")] double length)
		{
			if (value == null) { return null; }
			// Bounding the length keeps Substring in range, so Left("hello", 10) returns "hello".
			return value.Substring(0, BoundValue(length, 0, value.Length));
		}

		///<summary>
		/// Extracts the final contiguous portion of a string, starting at the last character.
		///</summary>
		[ActionAttr("Right_DescriptionKey")]
		public static string Right(
			///<summary>
			/// Original string to extract the substring from.
			///</summary>
			[ActionParam("Right_value_desc")] string value,
			///<summary>
			/// Number of characters in the substring. Bounded by [0, length-of-string].
			///</summary>
			[ActionParam("Right_length_desc")] double length)
		{
			if (value == null) { return null; }
			int actualLength = BoundValue(length, 0, value.Length);
			// The start index is the length minus the bounded count. Right("hello", 3) starts at
			// index 2 and returns "llo".
			return value.Substring(value.Length - actualLength, actualLength);
		}

		///<summary>
		/// Extracts a specified number of characters from a string, starting at a specified position.
		///</summary>
		[ActionAttr("Mid_DescriptionKey")]
		public static string Mid(
			///<summary>
			/// Original string to extract the substring from.
			///</summary>
			[ActionParam("Mid_value_desc")] string value,
			///<summary>
			/// <para>
			/// Position in the string that marks the first character of the substring.
			/// <STEPBREAK>
			/// Position must be a positive integer 1 or larger. Position can be larger than length of string, in which case an empty string will be returned.
			/// </para>
			///</summary>
			[ActionParam("Mid_start_desc")] double start,
			///<summary>
			/// <para>
			/// Number of characters in the substring.
			/// <STEPBREAK>
			/// Length can be larger than actual remaining characters, in which case the rest of the characters will be returned. Bounded by [0, length-of-string - start].
			/// </para>
			///</summary>
			[ActionParam("Mid_length_desc")] double length)
		{
			if (value == null) { return null; }
			int valueLength = value.Length;
			// Start is 1-based. Capping start-1 at the length makes a start past the end return an
			// empty string.
			int actualStart = (int)Math.Min(start-1, valueLength);
			// The count is bounded by the characters left after start. Mid("hello", 2, 10) uses
			// index 1 and count 4, giving "ello".
			valueLength = BoundValue(length, 0, valueLength - actualStart);
			return value.Substring(actualStart, valueLength);
		}

		///<summary>
		/// Returns the length of a string.
		///</summary>
		[ActionAttr("StringLength_DescriptionKey")]
		public static double StringLength(
			///<summary>
			/// String to measure.
			///</summary>
			[ActionParam("StringLength_value_desc")] string value)
		{
			// A null string counts as length 0.
			return value != null ? value.Length : 0;
		}

		///<summary>
		/// Converts a string to lower case.
		///</summary>
		[ActionAttr("ToLower_DescriptionKey")]
		public static string ToLower(
			///<summary>
			/// Original string to convert the case.
			/// <para>The value cannot be null.</para>
			///</summary>
			[ActionParam("ToLower_value_desc")] string value)
		{
			return value.ToLower();
		}

		///<summary>
		/// Converts a string to upper case.
		///</summary>
		[ActionAttr("ToUpper_DescriptionKey")]
		public static string ToUpper(
			///<summary>
			/// Original string to convert the case.
			/// <para>The value cannot be null.</para>
			///</summary>
			[ActionParam("ToUpper_value_desc")] string value)
		{
			return value.ToUpper();
		}

		///<summary>
		/// Converts a string to a number.
		///</summary>
		[ActionAttr("ToNumber_DescriptionKey")]
		public static double ToNumber(
			[ActionParam("ToNumber_value_desc")] string value)
		{
			double result;
			// Parsing uses the invariant culture, so "1,234.5" reads as 1234.5 in any locale.
			// NumberStyles.Number allows thousands separators, signs and surrounding white space.
			if (double.TryParse(value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out result))
			{
				return result;
			}
			// Unparsable input returns 0, the same result as a parsed "0".
			return 0;
		}
		
		///<summary>
		/// Splits a string to a list with the given delimiter.
		///</summary>
		[ActionAttr("SplitString_DescriptionKey")]
		public static AseListVar SplitString([ActionParam("SplitString_value_desc")] string value, [ActionParam("SplitString_delimiter_desc")] string delimiter)
		{
			// Empty pieces are dropped. "a,,b" split on "," gives two items, and an empty string
			// gives an empty list.
			object[] splitValues = value.Split(new[] { delimiter }, StringSplitOptions.RemoveEmptyEntries);
			return new AseListVar(splitValues);
		}

		///<summary>
		/// Indicates whether a specified string is null or an empty string.
		///</summary>
		[ActionAttr("IsNullOrEmpty_DescriptionKey")]
		public static bool IsNullOrEmpty(
			///<summary>
			/// <para>
			/// string to check.
			/// </para>
			///</summary>
			[ActionParam("IsNullOrEmpty_value_desc")] string value)
		{
			return string.IsNullOrEmpty(value);
		}
	}
}
