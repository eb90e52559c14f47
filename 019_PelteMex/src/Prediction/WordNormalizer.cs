using System;
using System.Globalization;

namespace PelteMex.Prediction;

/// <summary>
/// Word-normalisation utility for the N-gram prediction loader.
///
/// <para>Display/keyboard entry: a word can carry sentence-boundary
/// punctuation from the keyboard (e.g. "People." with a trailing period from
/// the sentence-ending key on the AAC device). Stripping leading and trailing
/// punctuation here means "People." is stored and looked up as "people".</para>
///
/// <para>Apostrophes inside a word are preserved: "don't", "he's", "we've" are NOT stripped.
/// Only punctuation characters at word boundaries are removed.</para>
///
/// <para>Usage:</para>
/// <code>
///     var norm = WordNormalizer.Normalize("People.");   // → "people"
///     var norm = WordNormalizer.Normalize("(don")       // → "don"
///     var norm = WordNormalizer.Normalize("...")        // → null (just punctuation)
///     var norm = WordNormalizer.Normalize("hello")      // → "hello"
/// </code>
/// </summary>
public static class WordNormalizer
{
    /// <summary>
    /// Normalises a single word or phrase - trims leading and trailing punctuation
    /// and lower-cases the result.
    /// Apostrophes inside the word (don't, he's) are preserved.
    /// Returns null if the input is null, blank, or consists only of punctuation.
    /// </summary>
    public static string? Normalize(string? word)
    {
        // Null, empty and whitespace-only input all return null, which callers use to skip the
        // token.
        if (string.IsNullOrWhiteSpace(word)) return null;

        // Trim leading and trailing punctuation characters.
        var s = word.AsSpan();
        var start = 0;
        while (start <= s.Length - 1 && IsBoundaryPunctuation(s[start])) start++;
        var end = s.Length - 1;
        while (end >= start && IsBoundaryPunctuation(s[end])) end--;
        // end below start means every character was punctuation, e.g. "..." returns null.
        if (end < start) return null;

        // Lower-casing uses invariant culture so the result does not depend on the device's
        // language setting.
        return word.Substring(start, end - start + 1).ToLowerInvariant();
    }

    private static bool IsBoundaryPunctuation(char c)
    {
        // Punctuation categories stripped from the leading/trailing edges of a word:
        //   OpenPunctuation         - '(', '[', '{'
        //   ClosePunctuation        - ')', ']', '}'
        //   InitialQuotePunctuation - opening typographic quotes
        //   FinalQuotePunctuation   - closing typographic quotes
        //   OtherPunctuation        - '!', '?', ',', '.', ':', ';', '\'', '"', '&', '@',
        //                             '#', '*', '/', '\\', '%'
        // Apostrophes INSIDE words (don't) are preserved because only leading and
        // trailing positions are trimmed.
        var cat = CharUnicodeInfo.GetUnicodeCategory(c);
        // Symbol and dash categories are not listed, so characters such as '-' or '+' at the edges
        // are kept.
        return cat is UnicodeCategory.OpenPunctuation
            or UnicodeCategory.ClosePunctuation
            or UnicodeCategory.InitialQuotePunctuation
            or UnicodeCategory.FinalQuotePunctuation
            or UnicodeCategory.OtherPunctuation;
    }
}
