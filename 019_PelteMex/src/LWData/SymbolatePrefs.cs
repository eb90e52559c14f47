/*
 * Keeps, for each word, an ordered list of preferred symbol IDs, loaded from and saved to a text
 * file of "word|id1,id2" lines. It also keeps per-word overrides in memory that are never saved.
 * Open must run first, since it creates both maps and reads the settings. SetPreferences marks the
 * store dirty, and Flush or Close rewrites the file only when it is dirty. Lookups check the
 * word's override first, then its preference list, keeping only IDs that resolve to a valid or
 * blank symbol.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ProjectSys;

namespace PelteMex.LWData
{
    public class SymbolatePrefs
    {
        /// <summary>
        /// Word to symbol IDs in preference order; the only data written to the file.
        /// </summary>
        private Dictionary<string, List<string>> _wordSymMap;
        /// <summary>
        /// Word to one symbol ID that takes precedence over _wordSymMap; held in memory only.
        /// </summary>
        private Dictionary<string, string> _wordSymOverrides;
        private string _filename;
        public bool SaveDefaultOnly { get; set; }
        public bool SupplementWithSearch { get; set; }

        /// <summary>
        /// Treated as a blank symbol, like an empty ID.
        /// </summary>
        private const string BlankSymbolId = "::";
        /// <summary>
        /// Set by SetPreferences; cleared after loading and after every flush attempt.
        /// </summary>
        private bool _isDirty = false;

        public void Open(string filename)
        {
            _wordSymMap = new Dictionary<string, List<string>>();
            _wordSymOverrides = new Dictionary<string, string>();
            _filename = filename;

            // Both settings default to true when not stored.
            SaveDefaultOnly = LWDataManager.Settings.GetBoolean(@"SymbolateSaveDefaultOnly", true);
            SupplementWithSearch = LWDataManager.Settings.GetBoolean(@"SymbolateSupplementWithSearch", true);
            if (filename != null && File.Exists(filename))
                LoadSymbolPreferences(filename);
            _isDirty = false;
        }

        private void LoadSymbolPreferences(string filename)
        {
            StreamReader reader = null;

            try
            {
                // The true argument lets the reader detect the encoding from a byte order mark, so
                // the UTF-16 files written by Flush load back correctly.
                reader = new StreamReader(filename, true);

                // Done each line
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] parts = line.Split('|');
                    // Reading stops at the first line without exactly one '|', keeping the entries
                    // read so far.
                    if (parts == null || parts.Length != 2)
                        break;

                    string word = parts[0].Trim();

                    string[] symbols = parts[1].Split(',');
                    List<string> symbolList = new List<string>();
                    for (int i = 0; i < symbols.Length; i++)
                    {
                        string s = symbols[i].Trim();
                        symbolList.Add(s);
                    }

                    // Loading goes through SetPreferences, so a word listed on two lines keeps its
                    // last line.
                    SetPreferences(word, symbolList);
                }
            }
            catch (IOException)
            {
                // Failing to read or create the preferences file acts simply as if
                // there are no saved preferences yet. It's not a show-stopper.
                _wordSymMap.Clear();
            }
            finally
            {
                if (reader != null)
                    reader.Close();
                // Cleared because SetPreferences set it for every loaded line, and loading alone
                // is not a change.
                _isDirty = false;
            }
        }

        /// <summary>
        /// Replaces any list for the word with the given list object itself. The store is marked
        /// dirty even when nothing changed.
        /// </summary>
        public void SetPreferences(string word, List<string> symbolIDList)
        {
            _isDirty = true;

            List<string> o;
            if (_wordSymMap.TryGetValue(word, out o))
            {
                _wordSymMap.Remove(word);
            }
            _wordSymMap.Add(word, symbolIDList);
        }

        public bool Flush()
        {
            return Flush(_filename);
        }

        /// <summary>
        /// Returns true without writing when the store isn't dirty. Otherwise the whole file is
        /// rewritten in UTF-16, one line per word, and a null symbol ID leaves an empty slot
        /// between commas. For example, word "dog" with IDs a and b is written as "dog|a,b".
        /// </summary>
        private bool Flush(string filename)
        {
            if (!_isDirty)
                return true;

            StreamWriter writer = null;
            try
            {
                // With no file name there is nowhere to save. A bare or rooted-only path leaves
                // dir empty or null, and no directory is created for it.
                if (filename == null)
                    return false;
                string dir = Path.GetDirectoryName(filename);
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                writer = new StreamWriter(filename, false, Encoding.Unicode);
                if (writer == null)
                    return false;

                foreach (KeyValuePair<string, List<string>> kvp in _wordSymMap)
                {
                    List<string> symbols = kvp.Value;
                    string symbolList = "";
                    foreach (string symbol in symbols)
                    {
                        if (symbolList.Length > 0)
                            symbolList += ",";
                        if (symbol != null)
                            symbolList += symbol;
                    }

                    writer.WriteLine(kvp.Key + '|' + symbolList);
                }
                return true;
            }
            catch (IOException)
            {
                // Failing to read or create the preferences file acts simply as if
                // the preference changes were never made. It's not a show-stopper.
                return false;
            }
            finally
            {
                if (writer != null)
                    writer.Close();
                // Cleared even on failure, so a later Flush or Close won't retry the failed write
                // unless new changes are made.
                _isDirty = false;
            }
        }

        public void Close()
        {
            Flush(_filename);
        }

        /// <summary>
        /// Null, empty and "::" give a blank reference without any lookup. Any other ID gives a
        /// reference only when HasValidOrBlankSymbol holds, otherwise null.
        /// </summary>
        public SymbolReference GetValidSymbolRef(string symbolID, MpsMediaCacheManager cacheManager)
        {
            // A blank symbol shouldn't be reported as invalid
            if (String.IsNullOrEmpty(symbolID) || symbolID == BlankSymbolId)
            {
                // return a reference to a blank symbol
                return new SymbolReference();
            }
            SymbolReference symbolRef = new SymbolReference(symbolID, 0, cacheManager);
            if (symbolRef.HasValidOrBlankSymbol)
                return symbolRef;
            return null;
        }

        /// <summary>
        /// A non-empty override that resolves returns a one-item list and hides the word's
        /// preferences. With no preference entry the result is null; with an entry whose IDs all
        /// fail, the result is an empty list.
        /// </summary>
        public List<SymbolReference> GetSymbolRefListFromPrefs(string word, MpsMediaCacheManager cacheManager)
        {
            string overrideSymbolID;
            if (_wordSymOverrides.TryGetValue(word, out overrideSymbolID) && !string.IsNullOrEmpty(overrideSymbolID))
            {
                SymbolReference symbolRef = GetValidSymbolRef(overrideSymbolID, cacheManager);
                if (symbolRef != null)
                {
                    List<SymbolReference> symbolList = new List<SymbolReference>(1);
                    symbolList.Add(symbolRef);
                    return symbolList;
                }
            }

            List<string> tokenList;
            if (!_wordSymMap.TryGetValue(word, out tokenList) || tokenList == null || tokenList.Count == 0)
                return null;

            List<SymbolReference> symbolList2 = new List<SymbolReference>(tokenList.Count);
            foreach (string symbolID in tokenList)
            {
                SymbolReference symbolRef = GetValidSymbolRef(symbolID, cacheManager);
                if (symbolRef != null)
                {
                    symbolList2.Add(symbolRef);
                }
            }
            return symbolList2;
        }

        /// <summary>
        /// Return the first valid symbol in the list of preferences for the given word.
        /// </summary>
        /// <remarks>A valid symbol may be a blank symbol.</remarks>
        public SymbolReference GetSymbolRefFromPrefs(string word, MpsMediaCacheManager cacheManager)
        {
            string overrideSymbolID;
            // Unlike the list lookup, an empty or null override isn't skipped here:
            // GetValidSymbolRef turns it into a blank reference, which is returned.
            if (_wordSymOverrides.TryGetValue(word, out overrideSymbolID))
            {
                SymbolReference symbolRef = GetValidSymbolRef(overrideSymbolID, cacheManager);
                if (symbolRef != null)
                    return symbolRef;
            }

            List<string> tokenList;

            if (!_wordSymMap.TryGetValue(word, out tokenList) || tokenList == null || tokenList.Count == 0)
                return null;

            foreach (string symbolID in tokenList)
            {
                SymbolReference symbolRef = GetValidSymbolRef(symbolID, cacheManager);
                if (symbolRef != null)
                {
                    // Found one
                    return symbolRef;
                }
            }
            return null;
        }

        public void ClearOverrides()
        {
            _wordSymOverrides.Clear();
        }

        /// <summary>
        /// Replaces any earlier override for the word. Overrides don't mark the store dirty and
        /// aren't written to the file.
        /// </summary>
        public void AddOverride(string word, string symbolID)
        {
            string o;
            if (_wordSymOverrides.TryGetValue(word, out o))
            {
                _wordSymOverrides.Remove(word);
            }
            _wordSymOverrides.Add(word, symbolID);
        }
    }
}
