/*
 * Wraps an immutable string and indexes it by text element, as StringInfo.ParseCombiningCharacters
 * splits it, so a base letter with combining marks or a surrogate pair counts as one position. The
 * editing methods return new instances.
 */
using System;
using System.Globalization;

namespace PelteMex.Atom;
/// <summary>
/// Text string that facilitates element-based (not char based) access to Unicode text.
/// Example: A single text element can span a surrogate pair or carry combining marks.
/// </summary>
public class UnicodeText
{
    readonly private Lazy<int[]> _textUnicodeIndices;

    public UnicodeText(string text)
    {
        Text = text;
        // The element start offsets are computed on first use of Length or of an indexing method
        // and then reused.
        _textUnicodeIndices = new Lazy<int[]>(() => StringInfo.ParseCombiningCharacters(Text));
    }

    public string Text
    {
        get;
    }
    public int Length
    {
        get { return _textUnicodeIndices.Value.Length; }
    }
    public string Substring(int startIndex)
    {
        var textUnicodeIndices = _textUnicodeIndices.Value;
        return Text.Substring(textUnicodeIndices[startIndex]);
    }
    public string Substring(int startIndex, int length)
    {
        var textUnicodeIndices = _textUnicodeIndices.Value;
        var strStartIndex = textUnicodeIndices[startIndex];
        // A range that reaches or passes the last element is clamped to the end of the string.
        // Example: for a letter plus a combining accent followed by x, the offsets are [0,2], so
        // Substring(0,1) takes chars 0 up to offset 2, which is two chars.
        if ((startIndex + length) >= textUnicodeIndices.Length)
        {
            return Text.Substring(strStartIndex);
        }
        var strLength = textUnicodeIndices[startIndex + length] - strStartIndex;
        return Text.Substring(strStartIndex, strLength);
    }
    /// <summary>
    /// Same clamping as Substring; the element offsets are turned into char offsets before calling
    /// String.Remove.
    /// </summary>
    public UnicodeText Remove(int startIndex, int count)
    {
        var textUnicodeIndices = _textUnicodeIndices.Value;
        var strStartIndex = textUnicodeIndices[startIndex];
        if ((startIndex + count) >= textUnicodeIndices.Length)
        {
            return new UnicodeText(Text.Remove(strStartIndex));
        }
        var strCount = textUnicodeIndices[startIndex + count] - strStartIndex;
        return new UnicodeText(Text.Remove(strStartIndex, strCount));
    }
    public UnicodeText Insert(int startIndex, string value)
    {
        var textUnicodeIndices = _textUnicodeIndices.Value;
        return new UnicodeText(Text.Insert(textUnicodeIndices[startIndex], value));
    }
    public UnicodeText Concat(string value)
    {
        return new UnicodeText(Text + value);
    }

    /// <summary>
    /// Returns a whole text element as a string, which may hold more than one char.
    /// </summary>
    public string CharacterAt(int idx)
    {
        return this.Substring(idx, 1);
    }
}
