/*
 * Splits text into a flat list of entries, with words kept whole and delimiters and punctuation
 * marks as separate entries. GetEntryList breaks the text at whitespace and passes each piece to
 * ParseEntry. ParseEntry peels leading and trailing delimiters and marks off one at a time,
 * recursing on what remains, and appends the pieces in reading order. IsWord decides when a piece
 * needs no splitting, and it reads ActiveLanguage, the only state, which Initialize sets and every
 * caller shares through the single Instance. For example "(hello)." becomes "(", "hello", ")",
 * ".".
 */
using System;
using System.Collections.Generic;

namespace Brevity;

public class SimpleParser
    {
    /// <summary>
    /// Created once at type initialization; Instance always returns this object, so a language set
    /// through Initialize applies to every caller.
    /// </summary>
    private static readonly SimpleParser _instance = new SimpleParser();

    public Language? ActiveLanguage;

    public static SimpleParser Instance 
        { 
        get { return _instance; } 
        }

    /// <summary>
    /// Private so Instance is the only way to reach the parser; with no language set, IsWord
    /// applies English rules.
    /// </summary>
    private SimpleParser()
        {
        ActiveLanguage = null;
        }

    public void Initialize(Language activeLanguage)
        {
        ActiveLanguage = activeLanguage;
        }

    /// <summary>
    /// Shorthand with unfinished-input handling off and splitContractions false.
    /// </summary>
    public List<string> GetEntryList(string cleanedText, bool isSentence)
        {
        return GetEntryList(cleanedText, isSentence, false, false);
        }
    public List<string> GetEntryList(string cleanedText, bool isSentence, bool isUnfinished, bool splitContractions) // splitContractions - should happen before language-specific processing
        {
        List<string> entryList = new List<string>();

        // Empty pieces are dropped, so runs of whitespace add no empty entries and blank input
        // returns an empty list.
        string[] entryArray = cleanedText.Split([' ', '\t', '\n', '\r'], StringSplitOptions.RemoveEmptyEntries);

        if (entryArray.Length == 0)
            {
            return entryList;
            }

        for (int idx = 0; idx < entryArray.Length; idx++)
            {
            // Only the last piece can carry the unfinished flag; every earlier piece gets false.
            bool isTerminalEntry = (idx == (entryArray.Length - 1));
            ParseEntry(entryList, entryArray[idx], isTerminalEntry, isTerminalEntry & isUnfinished, splitContractions);
            }

        return entryList;
        }

    public void ParseEntry(List<string> entryList, string text, bool isTerminalEntry, bool isUnfinishedEntry, bool splitContractions)
        {
        // Any single character, punctuation included, stays whole. This also ends the recursion
        // when peeling leaves one character, as when "''" gives "'" and "'".
        if (text.Length == 1)
            {
            entryList.Add(text); // it doesn't matter what it is - it's 1 char
            return;
            }

        if (IsWord(text))
            {
            entryList.Add(text);
            return;
            }

        char ch1 = text[0];
        char ch2 = text[text.Length - 1];

        // Single Quotes
        if (ch1 == '\'' && ch2 == '\'' && text.Length > 2)
            {
            // A piece wrapped in single quotes is split on both sides before the opening-delimiter
            // test, so "'dogs'" yields "'", "dogs", "'" rather than "'" and the possessive-looking
            // word "dogs'".
            entryList.Add(text.Substring(0, 1));
            ParseEntry(entryList, text.Substring(1, text.Length - 2), false, false, splitContractions);
            entryList.Add(text.Substring(text.Length - 1, 1));
            return;
            }

        // Opening Delimiters
        if (ch1 == '(' || ch1 == '\"' || ch1 == '{' || ch1 == '[' || ch1 == '\'' || ch1 == '¿' || ch1 == '«')
            {
            entryList.Add(text.Substring(0, 1));
            // Flags pass through unchanged because the remainder still ends where the whole piece
            // ends.
            ParseEntry(entryList, text.Substring(1), isTerminalEntry, isUnfinishedEntry, splitContractions);
            return;
            }
        // A double opening angle mark is split off only when text follows it; "<<" alone falls
        // through and is added as one entry.
        if (text.Length > 2 && ch1 == '<' && text[1] == '<')
            {
            entryList.Add(text.Substring(0, 2));
            ParseEntry(entryList, text.Substring(2), isTerminalEntry, isUnfinishedEntry, splitContractions);
            return;
            }

        // Closing Delimiters
        if (ch2 == ')' || ch2 == '\"' || ch2 == '}' || ch2 == ']' || ch2 == '»' || ch2 == '\'')
            {
            // This branch is reached only for the last piece of unfinished input, and there a
            // trailing quote stays attached, so "(abc'" gives "(" and "abc'".
            if (isUnfinishedEntry && ch2 == '\'')
                {
                // this might just be the permissive entry for searches - the text will be part of the next request
                entryList.Add(text); // the character might just be typed, but we want this to abut the text after the user either types more text or presses the Search button
                return;
                }
            // The inner part is parsed with both flags false because it no longer ends the piece.
            ParseEntry(entryList, text.Substring(0, text.Length - 1), false, false, splitContractions);
            entryList.Add(text.Substring(text.Length - 1, 1));
            return;
            }
        if (text.Length > 2 && ch2 == '>' && text[text.Length - 2] == '>')
            {
            ParseEntry(entryList, text.Substring(0, text.Length - 2), false, false, splitContractions);
            entryList.Add(text.Substring(text.Length - 2, 2));
            return;
            }

        // Ellipsis
        if (text.EndsWith("..."))
            {
            // Exactly "..." adds only the ellipsis; "wait..." gives "wait" and "...", and "...."
            // gives "." and "...".
            if (text.Length > 3)
                {
                ParseEntry(entryList, text.Substring(0, text.Length - 3), false, false, splitContractions);
                }
            entryList.Add("...");
            return;
            }

        // Other Trailing Punctuations
        if (ch2 == '.' && IsLetter(text[text.Length - 2]) && isTerminalEntry == false && IsAbbreviation(text))
            {
            entryList.Add(text);    // Abbreviation with a word + period
            return;
            }
        // Peels one mark per call from the right, so "end?!" gives "end", "?", "!".
        if (ch2 == '.' || ch2 == '!' || ch2 == '?' || ch2 == ':' || ch2 == ',' || ch2 == ';')
            {
            ParseEntry(entryList, text.Substring(0, text.Length - 1), false, false, splitContractions);
            entryList.Add(text.Substring(text.Length - 1, 1));
            return;
            }

        // Anything left with no delimiter or trailing mark, such as "3.14" or "a/b", is added
        // whole.
        entryList.Add(text);
        }

    public bool IsLetter(char ch)
        {
        return Char.IsLetter(ch);
        }

    /// <summary>
    /// True only when every character is a letter, apart from hyphens and apostrophes in allowed
    /// places. A hyphen or inner apostrophe needs letters on both sides ("well-known", "don't"),
    /// and neither may start the entry. A final apostrophe passes only after 's' when
    /// ActiveLanguage is null or English ("dogs'"). Digits fail, and null or empty input returns
    /// false.
    /// </summary>
    public bool IsWord(string entry)
        {
        if (entry == null || entry.Length == 0)
            {
            return false;
            }

        for (int p = 0; p < entry.Length; p++)
            {
            char ch = entry[p];
            if (IsLetter(ch) == false)
                {
                if (ch == '\'')
                    {
                    if (p == 0)
                        {
                        return false;
                        }
                    else if (p == (entry.Length - 1))
                        {
                        if (IsLetter(entry[p - 1]) == false)
                            {
                            return false;
                            }

                        if (ActiveLanguage == null || ActiveLanguage.IsEnglish) // default to English rules
                            {
                            if (entry[p - 1] != 's') // possessive yes, but only if 's'
                                {
                                return false;
                                }
                            }
                        else
                            {
                            // For any other language a trailing apostrophe always fails the word
                            // test.
                            return false;
                            }
                        }
                    else
                        {
                        if (IsLetter(entry[p - 1]) == false || IsLetter(entry[p + 1]) == false)
                            {
                            return false;
                            }
                        }
                    }
                else if (ch == '-')
                    {
                    if (p == 0 || p == (entry.Length - 1))
                        {
                        return false;
                        }
                    else
                        {
                        if (IsLetter(entry[p - 1]) == false || IsLetter(entry[p + 1]) == false)
                            {
                            return false;
                            }
                        }
                    }
                else
                    {
                    return false;
                    }
                }
            }

        return true;
        }

    public bool IsAbbreviation(string text)
        {
        return false;
        }
    }
