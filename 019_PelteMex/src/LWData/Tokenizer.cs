/*
 * Reads a small text format one token at a time from a BinaryReader, or writes pieces of that
 * format to a BinaryWriter. An instance works in one direction only, and the other stream stays
 * null. GetToken skips whitespace and // comments. It then returns a quoted string, a punctuation
 * mark, a signed integer or an atom, leaving the text in Token and any integer in Number. NextChar
 * and the one-character pushback in prevChar let a scan read one character too far and hand it to
 * the next call, with '\0' standing for end of input.
 */
using System;
using System.IO;

namespace PelteMex.LWData
{
    public class Tokenizer
    {
        private BinaryReader br;

        private BinaryWriter bw;

        /// <summary>
        /// Single pushed-back character. '\0' means the slot is empty, so a real NUL in the input
        /// cannot be pushed back and ends tokenizing as if the input were over.
        /// </summary>
        private char prevChar;

        private int number;

        private string token;

        /// <summary>
        /// Starts at 1 for a reader and rises on each '\n' taken from the stream. Pushed-back
        /// characters are not counted again, and a CRLF line end counts once.
        /// </summary>
        private int lineNumber;

        public int Number
        {
            get
            {
                return number;
            }
        }

        public string Token
        {
            get
            {
                return token;
            }
        }

        public int LineNumber
        {
            get
            {
                return lineNumber;
            }
        }

        /// <summary>
        /// Atoms are runs of letters, digits and underscores as judged by char.IsLetterOrDigit, so
        /// non-ASCII letters also count.
        /// </summary>
        public bool IsAtomChar(char ch)
        {
            if (char.IsLetterOrDigit(ch))
            {
                return true;
            }
            return ch == '_';
        }

        public Tokenizer(BinaryReader binRead)
        {
            br = binRead;
            bw = null;
            prevChar = '\0';
            lineNumber = 1;
        }

        public Tokenizer(BinaryWriter binWrite)
        {
            br = null;
            bw = binWrite;
        }

        /// <summary>
        /// Writes two raw bytes ahead of any text. It returns false without writing when the
        /// instance was built for reading.
        /// </summary>
        public bool WriteUnicodeID()
        {
            if (bw == null)
            {
                return false;
            }
            bw.Write(byte.MaxValue);
            bw.Write((byte)254);
            return true;
        }

        public TokenType GetToken()
        {
            // Punctuation tokens leave Token empty.
            token = "";
            char c = SkipWhiteSpaceOrComment();
            if (c == '\0')
            {
                return TokenType.NoMoreTokens;
            }
            switch (c)
            {
                // A backslash makes the next character literal, so a backslash before a quote
                // yields the quote. Reaching end of input before the closing quote gives BadToken.
                case '"':
                    token = "";
                    while ((c = NextChar()) != '"')
                    {
                        if (c == '\\')
                        {
                            c = NextChar();
                        }
                        if (c == '\0')
                        {
                            return TokenType.BadToken;
                        }
                        token += c;
                    }
                    return TokenType.String;
                case '=':
                    return TokenType.Equals;
                case ',':
                    return TokenType.Comma;
                case ';':
                    return TokenType.Semicolon;
                case ':':
                    return TokenType.Colon;
                case '.':
                    return TokenType.Period;
                default:
                    {
                        // A leading '-' belongs to the number only if a digit follows directly.
                        // Example: "-42;" collects "42", pushes ';' back and returns Number with
                        // -42; the next call returns Semicolon.
                        bool negative = false;
                        if (c == '-')
                        {
                            negative = true;
                            c = NextChar();
                        }
                        if (char.IsDigit(c))
                        {
                            while (char.IsDigit(c))
                            {
                                token += c;
                                c = NextChar();
                            }
                            // The first non-digit was read one step too far, so it is handed back
                            // to the next call. A digit run beyond int range makes int.Parse throw
                            // OverflowException out of GetToken.
                            prevChar = c;
                            number = int.Parse(token);
                            if (negative)
                            {
                                number = -number;
                            }
                            return TokenType.Number;
                        }
                        // For a '-' with no digit after it, the following character is pushed back
                        // and '-' itself is tested. '-' is not an atom character, so the result is
                        // BadToken.
                        if (negative)
                        {
                            prevChar = c;
                            c = '-';
                        }
                        // Any other character, such as '{', gives BadToken and is consumed rather
                        // than pushed back.
                        if (!IsAtomChar(c))
                        {
                            return TokenType.BadToken;
                        }
                        do
                        {
                            token += c;
                            c = NextChar();
                        }
                        while (IsAtomChar(c));
                        prevChar = c;
                        return TokenType.Atom;
                    }
            }
        }

        /// <summary>
        /// The Write methods send chars through the BinaryWriter, so the bytes follow that writer's
        /// encoding. An IOException becomes a false return.
        /// </summary>
        public bool Write(string str)
        {
            try
            {
                bw.Write(str.ToCharArray());
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        public bool Write(int val)
        {
            try
            {
                bw.Write(val.ToString().ToCharArray());
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// Adds the quotes but does not escape the content, which is why StringSetting.SaveValue
        /// escapes before writing.
        /// </summary>
        public bool WriteAsString(string str)
        {
            try
            {
                bw.Write("\"".ToCharArray());
                bw.Write(str.ToCharArray());
                bw.Write("\"".ToCharArray());
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        public bool NewLine()
        {
            try
            {
                // Ends lines with CRLF. The reader counts lines only on '\n', so each line end
                // written adds exactly one line.
                bw.Write("\r\n".ToCharArray());
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the first character that is not whitespace, U+FEFF or U+FFFF and not inside a //
        /// comment, or '\0' at end of input.
        /// </summary>
        private char SkipWhiteSpaceOrComment()
        {
            char c;
            while ((c = NextChar()) != 0)
            {
                // PeekChar reads the stream directly, which holds the right next character because
                // c was the last one taken from it or from the pushback slot. A comment is
                // consumed through its '\n', which then counts as whitespace, so the loop goes on.
                if (c == '/' && br.PeekChar() == 47)
                {
                    while ((c = NextChar()) != '\n')
                    {
                        if (c == '\0')
                        {
                            return '\0';
                        }
                    }
                }
                if (!char.IsWhiteSpace(c) && c != '\ufeff' && c != '\uffff')
                {
                    break;
                }
            }
            return c;
        }

        private char NextChar()
        {
            if (prevChar != 0)
            {
                char result = prevChar;
                prevChar = '\0';
                return result;
            }
            try
            {
                // PeekChar returning -1 marks the end. The catch turns an EndOfStreamException
                // from ReadChar into the same '\0' marker.
                if (br.PeekChar() == -1)
                {
                    return '\0';
                }
                char c = br.ReadChar();
                if (c == '\n')
                {
                    lineNumber++;
                }
                return c;
            }
            catch (EndOfStreamException)
            {
                return '\0';
            }
        }
    }
}
