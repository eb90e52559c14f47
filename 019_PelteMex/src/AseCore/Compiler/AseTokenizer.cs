/*
 * Splits script text into tokens one at a time. GetToken skips leading white space and returns the
 * next word, number, quoted string, comment, line end or single-character delimiter, together with
 * the index where the next scan should start. Double-quoted strings may hold escape sequences led
 * by ESCAPE_CHARACTER; UnescapeString removes them and EscapeString produces them. The character
 * tests accept several non-ASCII code points besides the plain quote, dash and space characters.
 * No state is kept between calls, so callers carry the index from one call to the next.
 */
using System;

using PelteMex.AseCore.Ast;

namespace PelteMex.AseCore.Compiler
{
	public class AseToken
	{
		public AseTokenType Type;
		public string Value;

		public AseToken()
		{
		}
	}

	public class AseTokenizer
	{
		public const char ESCAPE_CHARACTER = '~';
		public const char EMPTY_PARAM_CHAR = (char)0xfe;

		struct Delimiter
		{
			public char C;
			public AseTokenType Type;
			public Delimiter(char c, AseTokenType type)
			{
				C = c; Type = type;
			}
		}
		/// <summary>
		/// Single-character tokens, searched in order by GetType after the IsDash check.
		/// </summary>
		static Delimiter[] _delimiters = new Delimiter[]
		{
			new Delimiter('!', AseTokenType.Not),
			new Delimiter('(', AseTokenType.LeftParen),
			new Delimiter(')', AseTokenType.RightParen),
			new Delimiter('^', AseTokenType.Exponent),
			new Delimiter('%', AseTokenType.Modulus),
			new Delimiter('*', AseTokenType.Multiply),
			new Delimiter('/', AseTokenType.Divide),
			new Delimiter('+', AseTokenType.Add),
			new Delimiter('-', AseTokenType.Subtract),
			new Delimiter('=', AseTokenType.Equal),
			new Delimiter('<', AseTokenType.LessThan),
			new Delimiter('>', AseTokenType.GreaterThan),
			new Delimiter('{', AseTokenType.LeftBrace),
			new Delimiter('}', AseTokenType.RightBrace),
			new Delimiter('[', AseTokenType.LeftBracket),
			new Delimiter(']', AseTokenType.RightBracket),
			new Delimiter(',', AseTokenType.Comma),
			new Delimiter(EMPTY_PARAM_CHAR, AseTokenType.EmptyParam)
		};

		/// <summary>
		/// Skips the rest of the current line and then every following line-break character, so a
		/// run of blank lines is consumed too. For ab, two CR LF pairs and cd, starting at 0, it
		/// returns 6.
		/// </summary>
		public static int EatRestOfLine(string inStr, int startIdx)
		{
			startIdx = EatToNewLine(inStr, startIdx);
			return EatNewLine(inStr, startIdx);
		}

		/// <summary>
		/// Returns the index to resume from, or -1 when startIdx is out of range or only white
		/// space remains. Delimiter tokens come back with outStr null. For ab + 1 the calls give
		/// Word ab with 3, Add with 4, then Numeric 1 with 6, because white space after a word is
		/// skipped along with it.
		/// </summary>
		public static int GetToken(string inStr, int startIdx, out string outStr, out AseTokenType type)
		{
			bool isString = false;
			bool isNumeric = false;
			bool isEscaped = false;
			bool escapePending = false;

			outStr = null;
			type = AseTokenType.None;

			int length = inStr.Length;
			if (startIdx < 0 || startIdx >= length)
				return -1;

			startIdx = EatWhiteSpace(inStr, startIdx);
			if (startIdx >= length)
				return -1;

			char c = inStr[startIdx];
			// A token starting with a digit or '.' stays Numeric only while every later character
			// is one too, so 1.5 is Numeric and 12ab is a Word.
			if (IsNumeric(c))
				isNumeric = true;

			type = AseTokenType.Word;
			int endIdx = length;
			int i;
			for (i = startIdx; i < length; i++)
			{
				c = inStr[i];
				// An unescaped quote either opens a string at the token start, closes an open
				// string, or ends a word it follows. For "hi", the closing quote moves startIdx
				// past the opening one and endIdx past the closing one, so outStr is hi.
				if (IsDoubleQuote(c) && !escapePending)
				{
					if (isString)
					{
						// End of a string
						startIdx++;
						endIdx = i + 1;
						type = AseTokenType.String;
						break;
					}
					else
					{
						if (i > startIdx)
						{
							// Double quote encountered as terminator of word
							endIdx = i;
							break;
						}
						else
						{
							// Start of a string
							isString = !isString;
						}
					}

					continue;
				}

				// A newline ends a word or an unterminated string and is left unread. A newline at
				// the token start is returned as EOL with endIdx still on it, so calling again
				// from there yields EOL again; EatRestOfLine steps past it.
				if (IsNewLine(c))
				{
					if (i > startIdx)
					{
						// End of a word since new line encountered
						if (isString)
						{
							// Remove preceding double quote
							startIdx++;
							type = AseTokenType.String;
						}
						endIdx = i;
						break;
					}
					else
					{
						// A solo return
						endIdx = i;
						type = AseTokenType.EOL;
						break;
					}
				}

				// The escape character only counts inside a string. There it keeps the next quote
				// from closing the string and marks the token for unescaping, so a~"b inside
				// quotes comes out as a"b.
				if (c == ESCAPE_CHARACTER && !escapePending)
				{
					if (isString)
					{
						isEscaped = true;
						escapePending = true;
					}
				}
				else
				{
					escapePending = false;
				}

				if (!isString)
				{
					if (IsWhiteSpace(c))
					{
						// End of the word
						endIdx = EatWhiteSpace(inStr, i + 1);
						break;
					}
					else if (IsSingleQuote(c))
					{
						// A character accepted by IsSingleQuote starts a comment running to the
						// end of the line. If it follows a word, the word is returned first. The
						// comment text excludes the mark, the white space after it and the
						// newline.
						if (i > startIdx)
						{
							// End of the last word since a comment was encountered
							endIdx = i;
							break;
						}
						else
						{
							// Eat the comment
							startIdx = EatWhiteSpace(inStr, i + 1);
							i = EatToNewLine(inStr, i + 1);
							endIdx = i;
							type = AseTokenType.Comment;
							break;
						}
					}
					else
					{
						AseTokenType delimType = GetType(c);
						if (delimType != AseTokenType.None)
						{
							// A delimiter ends a word it follows and is read again on the next
							// call; at the token start it is returned alone.
							if (i > startIdx)
							{
								// End of the last word since a delimiter was hit in a word
								endIdx = i;
							}
							else
							{
								// Return a delimiter
								type = delimType;
								return i + 1;
							}

							break;
						}
						else if (isNumeric)
						{
							if (!IsNumeric(c))
								isNumeric = false;
						}
					}
				}
			}

			// The text runs from startIdx to where the scan stopped. i, not endIdx, bounds it, so
			// white space skipped after a word is not part of the text.
			if (i >= startIdx)
			{
				// Some text was found
				if (isString)
					type = AseTokenType.String;
				else if (isNumeric)
					type = AseTokenType.Numeric;

				if (type == AseTokenType.String && isEscaped)
					outStr = UnescapeString(inStr, startIdx, i - startIdx);
				else
					outStr = inStr.Substring(startIdx, i - startIdx);
			}
			else
			{
				if (type == AseTokenType.String)
				{
					outStr = "";
				}
				else if (type == AseTokenType.Word)
				{
					type = AseTokenType.None;
				}
			}

			return endIdx;
		}
		public static string EscapeString(string inStr, int startIdx, int length)
		{
			// Each character becomes at most two, so twice the input length always suffices.
			// Quotes and the escape character are prefixed with it, and CR and LF become r and n
			// after it, so a line feed turns into ~n.
			char[] output = new char[length * 2];
			int inIdx = startIdx;
			int outIdx = 0;

			for (int i = 0; i < length; i++)
			{
				char c = inStr[inIdx];

				char escChar = '\0';
				if (IsDoubleQuote(c))
					escChar = c;
				else if (c == ESCAPE_CHARACTER)
					escChar = c;
				else if (c == '\r')
					escChar = 'r';
				else if (c == '\n')
					escChar = 'n';

				if (escChar != '\0')
				{
					output[outIdx] = ESCAPE_CHARACTER;
					outIdx++;
					c = escChar;
				}

				output[outIdx] = c;
				outIdx++;
				inIdx++;
			}

			return new string(output, 0, outIdx);
		}
		public static string UnescapeString(string inStr, int startIdx, int length)
		{
			// Reverses EscapeString and also accepts R and N. An escape followed by any other
			// character drops both, and every character IsDoubleQuote accepts comes back as a
			// plain quote.
			char[] output = new char[length + 1];
			int inIdx = startIdx;
			int outIdx = 0;
			bool isEscaped = false;

			for (int i = 0; i < length; i++)
			{
				char c = inStr[inIdx];
				if (isEscaped)
				{
					if (IsDoubleQuote(c))
						output[outIdx++] = '\"';
					else if (c == ESCAPE_CHARACTER) 
						output[outIdx++] = ESCAPE_CHARACTER;
					else if (c == 'R' || c == 'r') 
						output[outIdx++] = '\r'; 
					else if (c == 'N' || c == 'n') 
						output[outIdx++] = '\n'; 
					isEscaped = false;
				}
				else if (c == ESCAPE_CHARACTER)
				{
					isEscaped = true;
				}
				else
				{
					output[outIdx++] = c;
					isEscaped = false;
				}

				inIdx++;
			}
			
			return new string(output, 0, outIdx);
		}
		private static AseTokenType GetType(char c)
		{
			// Every character IsDash accepts maps to Subtract before the delimiter table is
			// searched.
			if (IsDash(c))
				return AseTokenType.Subtract;

			foreach (Delimiter delim in _delimiters)
			{
				if (delim.C == c)
					return delim.Type;
			}

			return AseTokenType.None;
		}
		private static bool IsNewLine(char c)
		{
			return (c == '\r' || c == '\n');
		}
		private static bool IsSpace(char c)
		{
			return( c == ' ' || c == (char)0xa0 || c == (char)0x2002 || c == (char)0x2003);
		}
		private static bool IsWhiteSpace(char c)
		{
			return( IsSpace(c) || c == '\t' );
		}
		private static bool IsSingleQuote(char c)
		{
			return( c == '\'' ||
				c == '`' ||
				c == (char)0x2018 ||
				c == (char)0x2019 ||
				c == (char)0x2032 ||
				c == (char)0x0301 ||
				c == (char)0x0301
				);
		}
		private static bool IsDoubleQuote(char c)
		{
			return( c == '\"' ||
				c == (char)0x201c ||
				c == (char)0x201d ||
				c == (char)0x2033 ||
				c == (char)0x3003 );
		}
		private static bool IsDash(char c)
		{
			return( c == '-' ||
				c == (char)0x00ad ||	// Hyphen/soft hyphen
				c == (char)0x2010 ||	// Hyphen
				c == (char)0x2211 ||
				c == (char)0x2012 ||	// Cool other dash
				c == (char)0x2013 ||	// Another cool other dash
				c == (char)0x2214 ||
				c == (char)0x2043);	// A dash-like thing
		}
		private static bool IsNumeric(char c)
		{
			return ((c == '.') || (c >= '0' && c <= '9'));
		}
		private static int EatWhiteSpace(string inStr, int startIdx)
		{
			// Each Eat helper returns the index of the first character that does not match, or the
			// string length; a negative start is returned unchanged.
			if (startIdx < 0)
				return startIdx;

			for (int i = startIdx; i < inStr.Length; i++)
			{
				if (!IsWhiteSpace(inStr[i]))
					break;

				startIdx++;
			}

			return startIdx;
		}
		private static int EatNewLine(string inStr, int startIdx)
		{
			if (startIdx < 0)
				return startIdx;

			for (int i = startIdx; i < inStr.Length; i++)
			{
				if (!IsNewLine(inStr[i]))
					break;

				startIdx++;
			}

			return startIdx;
		}
		private static int EatToNewLine(string inStr, int startIdx)
		{
			if (startIdx < 0)
				return startIdx;

			for (int i = startIdx; i < inStr.Length; i++)
			{
				if (IsNewLine(inStr[i]))
					break;

				startIdx++;
			}

			return startIdx;
		}

	}
}
