/*
 * Collects an ordered sequence of prompt items; each MyPromptItem carries a type tag plus a text
 * or an integer value. Each Append method adds one item in call order. Silence lengths and
 * speech-style values are checked first, and a failed check throws ArgumentException instead of
 * appending. Context values are stored as strings from ContextTypeToString. Readers walk the
 * result with the indexer, Length and FindItemOfType, and the copy constructor takes an inclusive
 * slice of another builder.
 */
using System;
using System.Collections.Generic;

namespace PelteMex.Core
{
    /// <summary>
    /// The two-argument constructors fill the unused value with an empty string or 0.
    /// </summary>
    public class MyPromptItem
    {
        public MyPromptItemType ItemType;
        public string TextValue;
        public int IntValue;
        public MyPromptItem(MyPromptItemType iType, string text, int iVal)
        {
            this.ItemType = iType;
            this.TextValue = text;
            this.IntValue = iVal;
        }
        public MyPromptItem(MyPromptItemType iType, string text)
            : this(iType, text, 0)
        {
        }
        public MyPromptItem(MyPromptItemType iType, int iVal)
            : this(iType, "", iVal)
        {
        }
    }
    public class MyPromptBuilder
    {
        private System.Collections.Generic.List<MyPromptItem> items;

        /// <summary>
        /// Returns null for any index outside 0 to Count - 1 instead of throwing.
        /// </summary>
        public MyPromptItem this[int index]
        {
            get
            {
                if (this.items == null ||
                     index < 0 ||
                     index >= this.items.Count)
                {
                    return null;
                }
                else
                {
                    return this.items[index];
                }
            }
        }

        public int Length
        {
            get
            {
                return (this.items != null) ? this.items.Count : 0;
            }
        }

        public MyPromptBuilder()
        {
            this.items = new System.Collections.Generic.List<MyPromptItem>();
        }

        /// <summary>
        /// Copies indexes startIdx through endIdx inclusive; (src, 1, 3) copies three items. The
        /// same MyPromptItem instances are shared with src, an out-of-range index adds a null entry
        /// through src's indexer, and endIdx below startIdx copies nothing.
        /// </summary>
        public MyPromptBuilder(MyPromptBuilder toCopy, int startIdx, int endIdx)
            : this()
        {
            for (int i = startIdx; i <= endIdx; i++)
            {
                this.items.Add(toCopy[i]);
            }
        }

        public void AppendText(string text)
        {
            this.items.Add(new MyPromptItem(MyPromptItemType.Text, text));
        }

        public void AppendBookmark(string mark)
        {
            this.items.Add(new MyPromptItem(MyPromptItemType.Bookmark, mark));
        }

        public void AppendPhonemes(string phonemes)
        {
            this.items.Add(new MyPromptItem(MyPromptItemType.Phonemes, phonemes));
        }

        public void AppendSound(string filename)
        {
            this.items.Add(new MyPromptItem(MyPromptItemType.SoundFile, filename));
        }

        /// <summary>
        /// Zero is accepted; only negative lengths throw.
        /// </summary>
        public void AppendSilence(int msecs)
        {
            if (msecs < 0)
            {
                throw new ArgumentException("Bad argument to MyPromptBuilder.AppendSilence");
            }
            this.items.Add(new MyPromptItem(MyPromptItemType.Silence, msecs));
        }

        /// <summary>
        /// ValidateSpeechStyle gets a null text here, so a Voice item always fails through this
        /// overload.
        /// </summary>
        public void AppendSpeechStyle(MyPromptItemType iType, int iVal)
        {
            if (!this.ValidateSpeechStyle(iType, iVal, null))
            {
                throw new ArgumentException("Bad argument to MyPromptBuilder.AppendSpeechStyle(int)");
            }
            this.items.Add(new MyPromptItem(iType, iVal));
        }

        /// <summary>
        /// The integer passed for validation is 0, so Volume, Speed or Pitch pass through this
        /// overload and are stored with IntValue 0.
        /// </summary>
        public void AppendSpeechStyle(MyPromptItemType iType, string textVal)
        {
            if (!this.ValidateSpeechStyle(iType, 0, textVal))
            {
                throw new ArgumentException("Bad argument to MyPromptBuilder.AppendSpeechStyle(string)");
            }
            this.items.Add(new MyPromptItem(iType, textVal));
        }

        public void AppendSpeechEffect(string effect)
        {
            this.items.Add(new MyPromptItem(MyPromptItemType.SpeechEffect, effect));
        }

        /// <summary>
        /// Ranges are inclusive: Volume 0 to 100, and Speed and Pitch -20 to 20. A Voice needs
        /// non-empty text, and any other type passes unchecked.
        /// </summary>
        private bool ValidateSpeechStyle(MyPromptItemType iType, int intVal, string textVal)
        {
            switch (iType)
            {
                case MyPromptItemType.Voice:
                    if (textVal == null || textVal.Length == 0)
                    {
                        return false;
                    }
                    break;
                case MyPromptItemType.Volume:
                    if (intVal < 0 || intVal > 100)
                    {
                        return false;
                    }
                    break;
                case MyPromptItemType.Speed:
                    if (intVal < -20 || intVal > 20)
                    {
                        return false;
                    }
                    break;
                case MyPromptItemType.Pitch:
                    if (intVal < -20 || intVal > 20)
                    {
                        return false;
                    }
                    break;
            }
            return true;
        }

        /// <summary>
        /// The context is kept as text, so readers see the string form and not the enum value.
        /// </summary>
        public void AppendSpeechContext(MPIContextType cType)
        {
            this.items.Add(new MyPromptItem(MyPromptItemType.Context, ContextTypeToString(cType)));
        }

        /// <summary>
        /// E_mail_address gets a hyphenated spelling and none becomes an empty string; every other
        /// value uses its enum name from ToString.
        /// </summary>
        private string ContextTypeToString(MPIContextType cType)
        {
            switch (cType)
            {
                case MPIContextType.E_mail_address:
                    return "E-mail_address";
                case MPIContextType.none:
                    return "";
                default:
                    return cType.ToString();
            }
        }

        // Empty out the list.
        public void Clear()
        {
            this.items.Clear();
        }

        /// <summary>
        /// Linear scan from startIdx that returns -1 when no later item matches; to find every
        /// match, call it again with the previous result plus one.
        /// </summary>
        public int FindItemOfType(int startIdx, MyPromptItemType iType)
        {
            for (int i = startIdx; i < this.items.Count; i++)
            {
                if (this.items[i].ItemType == iType)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
