/*
 * Provides the low-level pieces of the board binary format. It loads a board from a path or
 * stream, reads and writes length-prefixed code-page strings, stores booleans as single bytes,
 * converts colours by swapping their red and blue bytes, and maps Windows charset ids to code
 * pages. Every string conversion goes through GetTitanEncoding, which falls back to UTF-8 when a
 * code page can't be obtained.
 */
using System;
using System.Text;
using IO = System.IO;

namespace PelteMex.TitanConverter
{
    public class TitanHelper
    {
        public const char VariableMarkerStart = '{';
        public const int VariableMarkerStartLength = 1;
        public const char VariableMarkerEnd = '}';
        public const int VariableMarkerEndLength = 1;
        public const string VariableMarkerDivider = "::";
        public const string SystemVariablePrefix = "sv";
        // use this string as variable param to have resulting TBL explode a word
        public const string ExplodeWordMarker = @"<#>";

        /// <summary>
        /// The provider supplies legacy Windows code pages on .NET Core, with Encoding.GetEncoding
        /// as the second try; any exception yields UTF-8.
        /// </summary>
        public static Encoding GetTitanEncoding(int codepage)
        {
            try
            {
                var enc = CodePagesEncodingProvider.Instance.GetEncoding(codepage);
                if (enc != null) return enc;
                return Encoding.GetEncoding(codepage);
            }
            catch
            {
                return Encoding.UTF8;
            }
        }
        public const int CodePage = 1252;

        /// <summary>
        /// The comparison type sits in bits 8–11: (flags &amp; mask) &gt;&gt; 8 turns 0x305 into 3,
        /// and 0x305 &amp; unmask clears those bits to 0x005.
        /// </summary>
        public const uint ComparisonTypeMask = 0xf00;        // and with this to get comparison type in high nibble
        public const uint ComparisonTypeUnmask = 0xffffF0ff;  // and with this to clear the comparison type
        public const int ComparisonTypeShifter = 8;

        public const int UnitsPerInch = 100000;

        /// <summary>
        /// FlagBit1 and UseClearQueueBit share the value 1.
        /// </summary>
        public const uint FlagBit1 = 1;
        public const uint UseTextBit = 2;
        public const uint AppendSpaceBit = 4;
        public const uint UseClearQueueBit = 1;

        /// <summary>
        /// Returns null for a missing file, an unsupported version or a failed read, since every
        /// exception is caught. FullPath is set on success, so Name and Folder work.
        /// </summary>
        public static TitanBoard LoadBoard(string boardPath)
        {
            try
            {
                if (!IO.File.Exists(boardPath))
                    throw new Exception("Unable to open indicated Titan board");

                using (var fs = IO.File.OpenRead(boardPath))
                {
                    var result = LoadBoard(fs);
                    if (result == null)
                        return null;

                    result.FullPath = boardPath;
                    return result;
                }
            }
            catch (Exception exc)
            {
                return null;
            }
        }

        public static TitanBoard? LoadBoard(IO.Stream fs)
        {
            // Strings are decoded with an explicit code page, not the reader's Unicode encoding.
            // Disposing the reader also closes the stream.
            using (var br = new IO.BinaryReader(fs, System.Text.Encoding.Unicode))
            {
                var version = br.ReadInt16();
                // Only versions 104 to 119 are accepted; any other returns null before the board
                // is read.
                if (version < 104 || version > 119)
                    return null;
                var result = new TitanBoard();
                try
                {
                    result.Read(br, version);
                }
                catch
                {
                    result = null;
                }
                return result;
            }
        }

        public static string ReadString(IO.BinaryReader br)
        {
            return ReadString(br, CodePage);
        }

        /// <summary>
        /// The data is length-prefixed, and one trailing zero byte is dropped. For example, length
        /// 6 with "Hello\0" gives "Hello"; a length of 0 or less gives "".
        /// </summary>
        public static string ReadString(IO.BinaryReader br, int codePage)
        {
            string result = "";
            var length = br.ReadInt32();

            if (length > 0)
            {
                var resultBytes = ReadCountedBytes(br, length);
                if (resultBytes[length - 1] == 0)
                    length--;

                result = GetTitanEncoding(codePage).GetString(resultBytes, 0, length);
            }
            return result;
        }

        /// <summary>
        /// Returns null rather than an empty array when the length is 0.
        /// </summary>
        public static byte[]? ReadStringData(IO.BinaryReader br)
        {
            var length = br.ReadInt32();
            if (length == 0)
                return null;

            return ReadCountedBytes(br, length);
        }

        /// <summary>
        /// On seekable streams, a length beyond the remaining bytes throws EndOfStreamException
        /// before any buffer is allocated.
        /// </summary>
        private static byte[] ReadCountedBytes(IO.BinaryReader br, int length)
        {
            var stream = br.BaseStream;
            if (stream.CanSeek && length > stream.Length - stream.Position)
                throw new IO.EndOfStreamException();
            return br.ReadBytes(length);
        }

        public static string ReadPointerString(IO.BinaryReader br)
        {
            return ReadString(br);
        }

        /// <summary>
        /// Writes no terminator. WritePointerString below adds a zero byte and counts it, so "Hi"
        /// becomes 2,'H','i' here but 3,'H','i',0 there; ReadString drops that zero, so both forms
        /// read back the same.
        /// </summary>
        public static void WriteString(IO.BinaryWriter bw, string text)
        {
            if (text == null || text.Length == 0)
            {
                bw.Write(0);
                return;
            }

            var resultBytes = GetTitanEncoding(CodePage).GetBytes(text);
            bw.Write(resultBytes.Length);
            bw.Write(resultBytes);
        }

        public static void WritePointerString(IO.BinaryWriter bw, string text)
        {
            if (text == null || text.Length == 0)
            {
                bw.Write(0);
                return;
            }

            var resultBytes = GetTitanEncoding(CodePage).GetBytes(text);
            bw.Write(resultBytes.Length + 1);
            bw.Write(resultBytes);
            bw.Write((byte)0);
        }

        public static void WriteBoolean(IO.BinaryWriter bw, bool flag)
        {
            var bFlag = (byte)(flag ? 1 : 0);
            bw.Write(bFlag);
        }

        /// <summary>
        /// Swaps the lowest and third bytes and drops the top byte, so 0x00112233 is written as
        /// 0x00332211.
        /// </summary>
        public static void WriteColor(IO.BinaryWriter bw, uint uiOldColor)
        {
            var uiNewColor = new uint();
            uiNewColor |= ((uiOldColor & 0x000000FF) << 16);
            uiNewColor |= (uiOldColor & 0x0000FF00);
            uiNewColor |= ((uiOldColor & 0x00FF0000) >> 16);
            bw.Write(uiNewColor);
        }

        public static uint ReadColor(IO.BinaryReader br)
        {
            var uiOldColor = br.ReadUInt32();
            // Reverses the swap and sets the top byte to 0xFF, so a stored 0x00332211 reads as
            // 0xFF112233.
            return (0xFF000000) | ((uiOldColor & 0x000000FF) << 16) | (uiOldColor & 0x0000FF00) | ((uiOldColor & 0x00FF0000) >> 16);
        }

        /// <summary>
        /// Decodes up to the first zero byte, or the whole array if there is none; null or empty
        /// input gives "".
        /// </summary>
        public static string? GetUnicodeFromMultiByte(byte[]? multibyteText, int codePage)
        {
            if (multibyteText == null || multibyteText.Length == 0)
                return "";

            var terminator = Array.IndexOf(multibyteText, (byte)0);
            if (terminator < 0)
                terminator = multibyteText.Length;

            return GetTitanEncoding(codePage).GetString(multibyteText, 0, terminator);
        }

        /// <summary>
        /// Returns null rather than an empty array for null or empty text.
        /// </summary>
        public static byte[]? GetMultiByteFromUnicode(string text, int codePage)
        {
            if (string.IsNullOrEmpty(text))
                return null;

            return GetTitanEncoding(codePage).GetBytes(text);
        }

        public static int GetCodePageFromCharSet(byte charSet)
        {
            // http://msdn.microsoft.com/en-us/library/dd317756%28v=vs.85%29.aspx
            switch (charSet)
            {
                case 0x00: /* ANSI_CHARSET */
                    return CodePage;
                case 0x80: /* SHIFTJIS_CHARSET */
                    return 932;
                case 0x81: /* HANGEUL_CHARSET */
                    return 949;
                case 0x86: /* GB2312_CHARSET */
                    return 936;
                case 0x88: /* CHINESEBIG5_CHARSET */
                    return 950;
                case 0xA1: /* GREEK_CHARSET */
                    return 1253;
                case 0xA2: /* TURKISH_CHARSET */
                    return 1254;
                case 0xA3: /* VIETNAMESE_CHARSET */
                    return 1258;
                case 0xB1: /* HEBREW_CHARSET */
                    return 1255;
                case 0xB2: /* ARABIC_CHARSET */
                    return 1256;
                case 0xBA: /* BALTIC_CHARSET */
                    return 1257;
                case 0xCC: /* RUSSIAN_CHARSET */
                    return 1251;
                case 0xEE: /* EASTEUROPE_CHARSET */
                    return 1250;
                case 0xB3: /* Johab Charset */
                    return 1361;
                default:
                    return CodePage;
            }
        }
    }
}
