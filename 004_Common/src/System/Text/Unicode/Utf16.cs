using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace System.Text.Unicode
{
    [ExcludeFromCodeCoverage]
    [DebuggerNonUserCode]
    static class Utf16
    {
        /// <summary>
        /// Check that all Utf16 chars in the string are proper surrogate pairs.
        /// </summary>
        /// <returns>
        /// -1 if all UTF16 sequences are properly formed, otherwise returns the offset of first bad data.
        /// </returns>
        public static int IndexOfInvalidSubsequence(ReadOnlySpan<char> value)
        {
            // UTF16-char  = UTF16-1 / UTF16-2
            // UTF16-1     = %x0000-D7FF / %xE000-FFFF
            // UTF16-2     = %xD800-DBFF %xDC00-DFFF
            //
            // This encoding can be represented in a state machine as follows.
            //
            //                   +-----+
            //                   |  0  |<---+
            //                   +-----+    |
            //                      |       |
            //           +----------+       |
            //           |                  |
            //           v                  |
            //        +-----+               |
            //        |  1  |               |
            //        +-----+               |
            //           |                  |
            //           |                  |
            //           |                  |
            //           | (high surrogate) | (low surrogate or BMP scalar value)
            //           |                  |
            //           |                  |
            //           v                  |
            //        +-----+               |
            //        |  2  |---------------+
            //        +-----+
            //
            // By following the state machine through we see that well-formed sequences always terminate
            // in state 0.Ill - formed sequences can be identified because they will (a) terminate in
            // state 1 or state 2 or (b) transition between states illegally (e.g., state 0 -> state 2).

            for (int i = 0; i < value.Length; i++)
            {
                char cur = value[i];

                // A high surrogate is valid only when a low surrogate follows it directly. The
                // pair is consumed together, so the low half is never looked at on its own.
                if (char.IsHighSurrogate(cur))
                {
                    // check next char

                    if ((i + 1) >= value.Length || !char.IsLowSurrogate(value[i + 1]))
                    {
                        return i; // unpaired, or low surrogate not next
                    }
                    i++;
                }
                else if (char.IsLowSurrogate(cur))
                {
                    // A low surrogate reached here has no high surrogate before it.
                    return i; // unpaired
                }
            }

            return -1; // success
        }

        /// <summary>
        /// Empty input is valid.
        /// </summary>
        public static bool IsValid(ReadOnlySpan<char> value)
        {
            return (IndexOfInvalidSubsequence(value) < 0);
        }
    }
}
