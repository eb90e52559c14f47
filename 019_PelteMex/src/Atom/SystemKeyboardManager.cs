using System.ComponentModel;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.LWData;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace PelteMex.Atom
{
    public partial class SystemKeyboardManager : IDisposable
    {
        #region Data
        /// <summary>
        /// Bit set of the latched modifiers; every lookup in FindInsertKeyAction compares a mapping
        /// against this whole value, so Shift alone and Shift with CapsLock select different
        /// mappings.
        /// </summary>
        private ModifierKeys _modifierState;
        private Page _currentSysKeyboard;
        private MainWindow _mainWindow;

        /// <summary>
        /// character using in QuoteCharacter pattern
        /// </summary>
        private const char QuoteCharacter = '~';
        /// <summary>
        /// pattern for InsertKey parsing
        /// </summary>
        /// <remarks>
        /// Description for '(?<=\binsertkey\(\").+(?=\"\))x' ignore case:
        ///		Match an InsertKey invocation.  When found, returns just the argument string.
        ///		Example: given 'InsertKey('abc~'()x<three doublequote marks>', it will
        ///		return just abc~'()x
        /// </remarks>
        private const string InsertKeyPattern = "(?<=\\binsertkey\\(\").+(?=\"\\))";

        #endregion Data

        private SystemKeyboardManager() { }

        public SystemKeyboardManager(MainWindow mainWindow)
        {
            if (mainWindow == null)
            {
                throw new ArgumentNullException("value", "Creating SystemKeyboardManager with null MainWindow");
            }

            _mainWindow = mainWindow;
            _modifierState = ModifierKeys.None;
            _currentSysKeyboard = null;
        }

        ~SystemKeyboardManager()
        {
            Dispose(false);
        }

        #region Public Functions
        public Task<string> GetString(string prompt, string seed, bool includeFormatting)
        {
            return GetStringInternal(prompt, seed, includeFormatting, false);
        }
        
        public Task<string> GetStringWithSysKeyboard(string prompt, string seed, bool includeFormatting)
        {
            return GetStringInternal(prompt, seed, includeFormatting, true);
        }

        private async Task<string> GetStringInternal(string prompt, string seed, bool includeFormatting, bool ifNotSysDialog)
        {
            string str = null;

            // Determine whether to show the system keyboard or a system dialog
            if (_mainWindow.UseKeyboardPageForInput(ifNotSysDialog, true) && HasSystemKeyboard(out var pageID))
            {
                return OpenSystemKeyboard(pageID, prompt, seed, includeFormatting, false);
            }
            else using (IStringPicker sp = _mainWindow.AppMngr.AppUI.GetSystemDialog<IStringPicker>(_mainWindow))
            {
                if (sp != null)
                {
                    sp.InitializeDialog(prompt, seed, false);
                    // Cancel or any result other than Ok yields null, as does a missing dialog.
                    str = await sp.ShowDlg() == PelteMex.Interfaces.DialogReturn.Ok ? sp.Text : null;
                }
            }

            return str;
        }

        /// <summary>
        /// Open a system keyboard
        /// </summary>
        /// <param name="pageID">constructor ID of the keyboard page to show</param>
        /// <param name="prompt">text to prompt user with</param>
        /// <param name="seed">initial text</param>
        /// <param name="includeFormatting">true to preserve formatting</param>
        /// <param name="useAsPassword">false to display normal text, true to display '*'s instead</param>
        /// <returns>the input string or null</returns>
        public string OpenSystemKeyboard(int pageID, string prompt, string seed, bool includeFormatting, bool useAsPassword)
        {
            return null;
        }

        /// <summary>
        /// Is a system keyboard open somewhere?
        /// </summary>
        /// <returns>true/false open?</returns>
        public bool IsSystemKeyboardOpen()
        {
            return _currentSysKeyboard != null;
        }

        public bool IsCurrentSystemKeyboard(Page page)
        {
            return ((page != null) && (page == _currentSysKeyboard));
        }
        #endregion

        #region Modifier Key State Managment
        /// <summary>
        /// Turn off logical affect of one key
        /// </summary>
        /// <param name="modKey">ModifierKey to disable</param>
        public void DisableModifier(ModifierKeys modKey)
        {
            // The masked test makes clearing an already-off modifier harmless; the recompute still
            // runs.
            if ((_modifierState & modKey) != 0)
            {
                _modifierState &= ~modKey;
            }
            _mainWindow.RecomputeEmbeddedCode();
        }

        /// <summary>
        /// Turn on a modified key slot unless it's already on
        /// </summary>
        /// <param name="modKey">ModifierKey to turn on</param>
        public void EnableModifier(ModifierKeys modKey)
        {
            if ((_modifierState & modKey) == 0)
            {
                _modifierState |= modKey;
            }
            _mainWindow.RecomputeEmbeddedCode();
        }

        /// <summary>
        /// Flip a modified key's state
        /// </summary>
        /// <param name="value">modifier to flip</param>
        public void ToggleModifier(ModifierKeys value)
        {
            if ((_modifierState & value) != 0)
            {
                _modifierState &= ~value;
            }
            else
            {
                _modifierState |= value;
            }
            _mainWindow.RecomputeEmbeddedCode();
        }

        private void TurnOffModifier(ModifierKeys modKey)
        {
            if ((_modifierState & modKey) != 0)
            {
                _modifierState &= ~modKey;
            }
        }

        /// <summary>
        /// Get logical state of all keys
        /// </summary>
        public ModifierKeys ModifierKeyState()
        {
            return _modifierState;
        }
        
        public string ModifierKeyDescription()
        {
            var result = "";
            if ((_modifierState & ModifierKeys.Alt) != 0)
            {
                result += "Alt";
            }
            if ((_modifierState & ModifierKeys.AltGr) != 0)
            {
                if (result.Length > 0)
                {
                    result += "&";
                }
                result += "AltGr";
            }
            if ((_modifierState & ModifierKeys.CapsLock) != 0)
            {
                if (result.Length > 0)
                {
                    result += "&";
                }
                result += "Caps";
            }
            if ((_modifierState & ModifierKeys.Control) != 0)
            {
                if (result.Length > 0)
                {
                    result += "&";
                }
                result += "Ctrl";
            }
            if ((_modifierState & ModifierKeys.Shift) != 0)
            {
                if (result.Length > 0)
                {
                    result += "&";
                }
                result += "Shift";
            }

            // "Normal" stands for no modifier set; ParseModifierType accepts it only if
            // ModifierKeys defines a member of that name.
            if (result.Length==0)
            {
                result = "Normal";
            }

            return result;
        }

        #endregion

        #region Key Code Management

        /// <summary>
        /// Find the key that would be produced by pressing this atom at the current modifier settings
        /// </summary>
        /// <param name="atom">atom to look at</param>
        /// <returns>key to output when pressing atom</returns>
        public string GetKeyLabelFromAtom(Atom atom)
        {
            // Walks up the parent chain, so a key button without its own InsertKey takes the label
            // from the nearest ancestor that has one; with no such ancestor the result is "".
            for (; atom != null; atom = atom.Parent)
            {
                // Get the InsertKey action in this atom's Selected event, if it has one
                string action = atom.Events[ScriptEventType.Selected];
                if (action != null && FindInsertKeyAction(action, out var result))
                {
                    return result;
                }
            }

            return "";
        }

        /// <summary>
        /// clears any latching modifier keys after a key is output
        /// </summary>
        public void AfterKeyInsert()
        {
            // CapsLock is left on because it locks rather than latches, while Alt, AltGr, Control
            // and Shift last for one key only.
            TurnOffModifier(ModifierKeys.Alt);
            TurnOffModifier(ModifierKeys.AltGr);
            TurnOffModifier(ModifierKeys.Control);
            TurnOffModifier(ModifierKeys.Shift);
            // Recomputes once after all four are cleared; TurnOffModifier skips the recompute so
            // the work is not repeated per key.
            _mainWindow.RecomputeEmbeddedCode();
        }

        /// <summary>
        /// Parse an action's InsertKey code and get its fallback key string
        /// </summary>
        /// <param name="action">action string to modify</param>
        /// <param name="key">result string without modification strings</param>
        /// <returns>true/false if action string was recognized and modified</returns>
        private bool FindInsertKeyAction(string action, out string key)
        {
            key = "";
            if (action == null || !action.Contains("InsertKey"))
            {
                return false;
            }

            var kmm = GetModKeysFromAction(action);
            if (kmm != null)
            {
                foreach (var mapping in kmm)
                {
                    // The match is exact equality, not a subset test; when no mapping equals the
                    // current state, key stays "" and the method still returns true.
                    if (mapping.ModKeys == _modifierState)
                    {
                        key = mapping.Keys;
                        break;
                    }
                }
            }
            // True means an InsertKey action was found even when no mapping matched, which ends
            // the parent walk in GetKeyLabelFromAtom with an empty label.
            return true;
        }

        /// <summary>
        /// Get ModKeysMappings from some action with an InsertKey command
        /// </summary>
        /// <param name="action">action string to extract from</param>
        /// <returns>mapping of modkeys to output string, or NULL if not found</returns>
        private static List<KeyModifierMapping> GetModKeysFromAction(string action)
        {
            // Match never returns null, so an action without a matching invocation gives an empty
            // value, which ParseModifierKeys turns into null.
            var m = InsertKeyRegex.Match(action);
            if (m == null)
            {
                return null;
            }

            var str = m.Value;
            if (str == null)
            {
                return null;
            }

            // Inside the argument a doubled quote character stands for one literal quote
            // character, so "~~" collapses to "~" before the split; other "~x" pairs stay for
            // SplitWithQuotes to unescape.
            str = str.Replace("~~", "~");
            return ParseModifierKeys(str);
        }

        /// <summary>
        /// pattern for InsertKey parsing
        /// </summary>
        /// <remarks>
        /// Description for '(?<=\binsertkey\(\").+(?=\"\))x' ignore case:
        ///		Match an InsertKey invocation.  When found, returns just the argument string.
        ///		Example: given 'InsertKey('abc~'()x<three doublequote marks>', it will
        ///		return just abc~'()x
        /// </remarks>
        [GeneratedRegex(InsertKeyPattern, RegexOptions.IgnoreCase)]
        private static partial Regex InsertKeyRegex { get; }

        /// <summary>
        /// See if we have a system keyboard layout defined in settings, and return page ID
        /// </summary>
        /// <param name="pageID">ourputs the page ID if result is true</param>
        /// <returns>True if one was defined</returns>
        public bool HasSystemKeyboard(out int pageID)
        {
            // A negative or missing setting means no keyboard page is configured; -1 is the
            // default.
            pageID = LWDataManager.Settings.GetInteger("SystemKeyboard", -1);
            return pageID >= 0;
        }

        #endregion

        #region ModKeyMapping String I/O
        public static List<KeyModifierMapping> ParseModifierKeys(string kmmStr)
        {
            if ((kmmStr == null) || (kmmStr.Length == 0))
            {
                return null;
            }

            // Splits the "mods:keys" entries on commas that are not escaped; for example
            // "Shift:A,Normal:a" gives two entries, while "~," keeps a literal comma inside the
            // keys.
            var str = SplitWithQuotes(kmmStr, ',');
            if (str.Length == 0)
            {
                return null;
            }

            var kmms = new List<KeyModifierMapping>();
            for (var i = 0; i < str.Length; i++)
            {
                var kmm = ParseModifierKey(str[i]);
                if (kmm != null)
                {
                    kmms.Add(kmm);
                }
            }
            if (kmms.Count == 0)
            {
                return null;
            }

            return kmms;
        }

        private static KeyModifierMapping ParseModifierKey(string str)
        {
            // Only the first colon splits, so "Shift::" gives modifiers "Shift" and keys ":".
            var words = SplitOnChar(str, ':');
            if (words.Length != 2)
            {
                return null;
            }

            var keys = words[1];
            // An entry with no output keys is dropped instead of mapping the modifiers to an empty
            // string.
            if (keys.Length == 0)
            {
                return null;
            }

            if (!ParseModifierType(words[0], out var type))
            {
                return null;
            }

            var kmm = new KeyModifierMapping(type, keys);
            return kmm;
        }
        
        private static string[] SplitWithQuotes(string str, char ch)
        {
            if (str == null)
            {
                str = "";
            }

            // Count pieces
            var count = 1;
            var quoting = false;
            for (var i = 0; i < str.Length; i++)
            {
                // In the counting pass a quote character escapes the next character, so an escaped
                // separator does not start a new piece.
                if (quoting)
                {
                    quoting = false;
                }
                else
                {
                    if (str[i] == QuoteCharacter)
                    {
                        quoting = true;
                    }
                    else if (str[i] == ch)
                    {
                        count++;
                    }
                }
            }

            // Move pieces to string array
            var strArray = new string[count];
            var index = 0;
            var s = "";
            for (var i = 0; i < str.Length; i++)
            {
                if (str[i] == QuoteCharacter)
                {
                    // Skips the quote character and keeps the character after it; a trailing quote
                    // character with nothing after it is dropped.
                    i++;
                    if (i < str.Length)
                    {
                        var c = str[i];
                        s = s + c;
                    }
                }
                else if (str[i] == ch)
                {
                    strArray[index++] = s;
                    s = "";
                }
                else
                {
                    var c = str[i];
                    s = s + c;
                }
            }

            // Count off the rest
            while (index < count)
            {
                strArray[index++] = s;
                s = "";
            }

            return strArray;
        }

        private static string[] SplitOnChar(string str, char ch)
        {
            if (str == null)
            {
                str = "";
            }

            var index = str.IndexOf(ch);
            var strLength = index >= 0 ? 2 : 1;
            var newStrArray = new string[strLength];
            if (index < 0)
            {
                newStrArray[0] = str;
            }
            else
            {
                newStrArray[0] = index == 0 ? "" : str.Substring(0, index);
                newStrArray[1] = index == (str.Length - 1) ? "" : str.Substring(index + 1, str.Length - (index + 1));
            }
            return newStrArray;
        }
        
        private static bool ParseModifierType(string str, out ModifierKeys mods)
        {
            mods = ModifierKeys.None;
            // Modifier names are joined with '&', the same form ModifierKeyDescription writes, and
            // each name must be a defined ModifierKeys member.
            var words = str.Trim().Split('&');
            if (words.Length == 0)
            {
                return false;
            }

            for (var i = 0; i < words.Length; i++)
            {
                var word = words[i].Trim();
                // One unknown name rejects the whole entry rather than ignoring that name.
                if (!Enum.IsDefined(typeof(ModifierKeys), word))
                {
                    return false;
                }

                mods |= (ModifierKeys)TextConverter.Enum(typeof(ModifierKeys), word, ModifierKeys.None);
            }

            return true;
        }
        #endregion

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            // The open keyboard page is closed and released only on explicit Dispose; the
            // finalizer path leaves managed objects alone.
            if (disposing)
            {
                if (_currentSysKeyboard != null)
                {
                    _currentSysKeyboard.Close();
                    _currentSysKeyboard.Dispose();
                    _currentSysKeyboard = null;
                }
            }
        }
        #endregion
    }

    [Serializable]
    public class KeyModifierMapping
    {
        #region Properties
        public ModifierKeys ModKeys { get; set; }
        public string Keys { get; set; }
        #endregion

        public KeyModifierMapping(ModifierKeys mods, string keys)
        {
            ModKeys = mods;
            Keys = keys;
        }
    }
}
