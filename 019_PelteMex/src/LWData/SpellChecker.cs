using System;
using System.Collections.Generic;
using Brevity;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;

namespace PelteMex.LWData
{
    public class SpellChecker
    {
        private readonly ILanguageFileProvider _languageFileProvider;
        private Dictionary<string, string> _misspellingDictionary;
        private const int MaxSuggestionDistance = 2;

        public SpellChecker(ILanguageFileProvider languageFileProvider)
        {
            _languageFileProvider = languageFileProvider;
            // The misspelling map starts empty and LoadMisspellings adds nothing, so lookups fall
            // through to the neighbour suggestions.
            _misspellingDictionary = new Dictionary<string, string>(100);
            LoadMisspellings();
        }

        public void Close()
        {
            // After Close, CheckWordAndSuggest throws on a misspelled word, because the map is
            // null.
            _misspellingDictionary = null;
        }

        public bool CheckWord(Brevity.LemmaBoss lemmaBoss, string word)
        {
            if (word == null)
                return true;

            // Trim out leading and trailing punctuation and spaces.
            // Internal punctuation is OK.
            word = word.Trim(new[] {' ', '-', '\''});

            if (String.IsNullOrEmpty(word))
                return true;

            // This relies on lemmaBoss not being null, since it is dereferenced here.
            if (lemmaBoss.IsKnownWord(word))
                return true;

            // Leading/trailing punctuation (such as comma) can prevent a match
            // even when the core of the word is correct. So we formerly flagged these,
            // which is counter-intuitive when seen in context.
            // Words that have any non-alphabetic character are not checked
            // because this can lead to tons of false positives.
            if (IsNotReallyAWord(word))
                return true;

            // If a captalized word doesn't match, see if lowercase version matches
            if ((Char.IsUpper(word[0])) && lemmaBoss.IsKnownWord(word.ToLower()))
                return true;

            // Check hypenated words piece by piece
            if (word.Contains('-'))
            {
                string[] words = word.Split('-');
                foreach (string testWord in words)
                {
                    string tw = testWord.Trim();
                    if (tw != null && tw.Length > 0)
                    {
                        if (!CheckWord(lemmaBoss, tw))
                            return false;
                    }
                }
                return true;
            }

            // Only the part before the first apostrophe is checked, so "dog's" passes when "dog"
            // does.
            if (word.Contains('\''))
            {
                string[] words = word.Split('\'');
                return CheckWord(lemmaBoss, words[0]);
            }
            return false;
        }

        private bool IsNotReallyAWord(string word)
        {
            // Any digit or non-word character exempts the whole word from checking.
            for (int i = 0; i < word.Length; i++)
            {
                // Digits and non-word characters mean the word is not checked
                if (Char.IsDigit(word[i]) || !LWDataManager.IsWordCharacter(word[i]))
                    return true;
            }
            return false;
        }

        public bool CheckWordAndSuggest(LemmaBoss lemmaBoss, string word, out List<string> suggestionList)
        {
            if (CheckWord(lemmaBoss, word))
            {
                suggestionList = null;
                return true;
            }
            // Trimming only spaces here differs from CheckWord's trim, so the word used for
            // lookups can still have a leading hyphen or apostrophe.
            word = word.Trim();
            string misSpelling;
            if (_misspellingDictionary.TryGetValue(word, out misSpelling))
            {
                if (misSpelling != null)
                {
                    string[] words = misSpelling.Split(',');
                    suggestionList = new List<string>(words.Length);

                    // there is a list of corrections (words should be trimmed)
                    for(int i = 0; i < words.Length; i++)
                         suggestionList.Add(words[i].Trim());

                    return false;
                }
            }

            // Consider distances of 1 (close to be a typo) or 2 (far from a typo)
            for (int distance = 1; distance <= MaxSuggestionDistance; distance++)
            {
                // If it's capitalized, look first with it capitalized
                // but second as all lower case and assume that a match
                // there would be better than with incorrect capitalization.
                for (int capitalized = 0; capitalized < 2; capitalized++)
                {
                    string wordToTry = word;
                    if (capitalized == 1)
                    {
                        // For a lowercase word, the second pass is skipped, because it would
                        // repeat the first.
                        if (!char.IsUpper(word[0]))
                            break;
                        wordToTry = word.ToLower();
                    }

                    List<string> suggestionList2 = null;
                    suggestionList = lemmaBoss.GetWordListFromNeighbors(wordToTry, distance);
                    // This assumes both neighbour lists are not null. Inflected forms are added
                    // only when they are missing, so base forms stay first.
                    suggestionList2 = lemmaBoss.GetInflectedWordListFromNeighbors(wordToTry, distance);

                    if (suggestionList2.Count > 0)
                    {
                        foreach (string str in suggestionList2)
                        {
                            if (!suggestionList.Contains(str))
                                suggestionList.Add(str);
                        }
                    }

                    if (suggestionList.Count > 0)
                        return false;
                }
            }
            suggestionList = null;

            return false;
        }

        private void LoadMisspellings()
        {
        }
    }
}
