using System.IO;

namespace DataManager
{
    public static class ReadWriteHelper
    {
		/// <summary>
		/// Number of bytes Guid.ToByteArray produces and the Guid(byte[]) constructor requires.
		/// </summary>
		public const int GUID_BYTES_SIZE = 16; // if this value ever changes, verify nothing else breaks (particularly anywhere that passes this as maxLen param)

		/// <summary>
		/// Reads exactly maxLen chars in the reader's encoding and trims padding; a read failure
		/// yields an empty string.
		/// </summary>
		public static string ReadFixedString(BinaryReader reader, int maxLen)
		{
			char[] charArray = null;

			try {
				charArray = reader.ReadChars(maxLen);
			} catch  {
				return string.Empty;
			}

            return CharArrayToString(charArray);
		}

		/// <summary>
		/// Writes str truncated or space-padded to exactly maxLen chars; returns false instead of
		/// throwing on failure.
		/// </summary>
		public static bool WriteFixedString(BinaryWriter writer, string str, int maxLen)
		{
			try {
				writer.Write(StringToCharArray(str, maxLen));
			} catch  {
				return false;
			}

			return true;
		}

		/// <summary>
		/// A short read at end of stream returns fewer than 16 bytes, so that case also yields
		/// Guid.Empty.
		/// </summary>
		public static System.Guid ReadGuid(BinaryReader reader)
		{
			byte[] byteArray = null;

			try	{
				byteArray = reader.ReadBytes(ReadWriteHelper.GUID_BYTES_SIZE);
			}
			catch
			{
				return System.Guid.Empty;
			}

			if (byteArray != null && byteArray.Length == ReadWriteHelper.GUID_BYTES_SIZE)
				return new System.Guid(byteArray);

			return System.Guid.Empty;
		}

		public static bool WriteGuid(BinaryWriter writer, System.Guid guid)
		{
			try	{
				writer.Write(guid.ToByteArray());
			}
			catch
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Estimates the BinaryWriter size of a string as two bytes per char plus a 7-bit encoded
		/// length prefix, e.g. 100 chars gives 200 + 2 = 202.
		/// </summary>
		public static int StringFileSize(string str)
		{
			if (str == null)
				return 0;	// we actually write a zero for null strings; string length field is 7-bit encoded

			int length = str.Length*2;

			if(length <= 127)			// 7-bit encoded size fits in single 7-bit value
				length += 1;
			else if(length <= 16383)	// 7-bit encoded size fits in two 7-bit values
				length += 2;
			else if(length <= 2097151)	// 7-bit encoded size fits in three 7-bit values
				length += 3;
			else						// 7-bit encoded size fits in four 7-bit values
				length += 4;

			return length;                
		}

		private static string CharArrayToString(char[] array)
		{
			var str = new string(array);
			// Trim also removes any leading or trailing spaces that were part of the stored text.
			return str.Trim();
		}

		/// <summary>
		/// Throws on a null str; WriteFixedString turns that into a false result.
		/// </summary>
		private static char[] StringToCharArray(string str, int maxLen)
		{
			string theStr;
			int strLen = str.Length;

			if (strLen > maxLen)
				theStr = str.Substring(0, maxLen);
			else if (strLen < maxLen)
				theStr = str.PadRight(maxLen);
			else
				theStr = str;

			return theStr.ToCharArray();
		}
    }
}
