/*
 * Represents one pronunciation as a string of one-character BPA sound codes in Pronunciation, plus
 * an Emphasis string aligned with it position by position. In Emphasis, a stress digit 0, 1 or 2
 * marks a syllable and '-' marks any other sound; an optional inflection tag and lexeme link
 * complete the record. The rhyme methods read that alignment: GetRhymeStartIndex finds the last
 * stressed mark, GetRhymePattern cuts the pronunciation there, and IsPerfectRhyme compares two
 * phonologies backwards from their ends. GetInflectedPhonology appends sounds and marks together,
 * so the two strings keep equal length. Both loaders replace the lexeme with a placeholder
 * carrying only its ID.
 */
using System;
using System.IO;
using System.Xml;

namespace Brevity
{
    public class Phonology
    {
        private string _pronunciation;
        public string Pronunciation
        {
            get { return _pronunciation; }
            // Every assignment, including those made by the loaders and by GetInflectedPhonology,
            // goes through BrevityStringInterning.Intern before it is stored.
            set { _pronunciation = BrevityStringInterning.Intern(value); }
        }

        private string _emphasis;
        public string Emphasis
        {
            get { return _emphasis; }
            set { _emphasis = BrevityStringInterning.Intern(value); }
        }

        private string _inflectionType;
        public string InflectionType
        {
            get { return _inflectionType; }
            set { _inflectionType = BrevityStringInterning.Intern(value); }
        }

        /// <summary>
        /// The loaders set this to a placeholder holding only an ID. MakeCopy does not copy it, so
        /// copies and inflected forms start with no lexeme.
        /// </summary>
        public Lexeme Lexeme { get; set; }

        // The number of syllables of this Phonology, indicated by the "emphasis" marks
        public int SyllableCount
        {
            // Counts the marks that are not '-', one per syllable. For example, "1-0-" becomes
            // "10", giving 2. A null or empty Emphasis gives 0.
            get { return string.IsNullOrEmpty(Emphasis) ? 0 : Emphasis.Replace("-", "").Length; }
        }

        // True if this Phonology includes an inflection type
        public bool HasInflectionType
        {
            get { return !string.IsNullOrEmpty(InflectionType); }
        }

        // True if this Phonology is a root, or stem, waiting for other pronunciations or emphases to be appended to it
        public bool IsRoot
        {
            // The same test as HasInflectionType, negated: any phonology without an inflection tag
            // counts as a root.
            get { return (string.IsNullOrEmpty(InflectionType)); }
        }

        // True if this Phonology has a Lexeme
        public bool HasLexeme
        {
            get { return (Lexeme != null); }
        }

        public Phonology()
        {
        }

        public string GetPhonemesInIPA1FromBPA(string textBPA)
        {
            return "Nope";
        }

        public string GetPhonemesInIPA2FromBPA(string textBPA)
        {
            return "Nope";
        }

        public string GetPhonemesInBPAFromIPA1(string textIPA1)
        {
            return "Nope";
        }

        public string GetPhonemesInBPAFromIPA2(string textIPA2)
        {
            return "Nope";
        }

        public bool IsEqual(Phonology phonology2)
        {
            Phonology phonology1 = this;

            // The strings compare by value, so equal text matches across different instances.
            // phonology2 must not be null, because its properties are read directly.
            if (phonology1.Pronunciation != phonology2.Pronunciation)
            { return (false); }
            if (phonology1.Emphasis != phonology2.Emphasis)
            { return (false); }
            if (phonology1.InflectionType != phonology2.InflectionType)
            { return (false); }
            if (phonology1.Lexeme != phonology2.Lexeme)
            { return (false); }
            return (true);
        }

        public Phonology MakeCopy()
        {
            Phonology phonology1 = this;
            // The copy gets Pronunciation, Emphasis and InflectionType but no Lexeme. Each value
            // passes through the interning setters again.
            Phonology phonology2 = new Phonology();

            phonology2.Pronunciation = phonology1.Pronunciation;
            phonology2.Emphasis = phonology1.Emphasis;
            phonology2.InflectionType = phonology1.InflectionType;
            return (phonology2);
        }

        public int GetRhymeStartIndex()
        {
            // Prefers the last '1' and falls back to the last '0' only when there is no '1'. A '2'
            // is never chosen, and -1 comes back when neither digit appears. For example, about as
            // "əbWt" with "0-1-" gives 2. Emphasis must not be null.
            int rhymeStart = Emphasis.LastIndexOf("1");
            if (rhymeStart < 0)
            {
                rhymeStart = Emphasis.LastIndexOf("0");
            }
            return (rhymeStart);
        }

        public string GetRhymePattern()
        {
            if (String.IsNullOrEmpty(Emphasis) == true)
            { return (null); }

            // Because the two strings are aligned, the Emphasis index cuts Pronunciation at the
            // same sound. For "əbWt" with "0-1-", the start is 2 and the pattern is "Wt". A string
            // with no '1' or '0' gives null.
            int rhymeStart = GetRhymeStartIndex();
            if (rhymeStart < 0)
            { return (null); }

            return (Pronunciation.Substring(rhymeStart));
        }

        public bool IsPerfectRhyme(Phonology phonology, string rhymePattern)
        {
            // A reference check: a phonology never rhymes with itself, though an equal copy can.
            if (this == phonology)
            { return (false); }

            int chars = 0;
            if (rhymePattern != null)
            {
                // An empty rhymePattern throws here, since its first character is read. Only null
                // selects the default window below.
                if (rhymePattern[0] == '*')
                {
                    //"*ub" is a rhyme pattern for words that end in an -ub (tub, scrub, hub, club, grub, etc)
                    //the asterisk means that the word should have only one syllable
                    chars = rhymePattern.Length - 1;
                }
                else
                {
                    chars = rhymePattern.Length;
                }
            }
            else
            {
                // Without a pattern, the window runs from the rhyme start to the end. For "0-1-",
                // the start is 2, so 4 - 2 = 2 positions. A start of -1 gives Length + 1, and the
                // index checks in the loop stop the loop at the start of the string.
                chars = Emphasis.Length - GetRhymeStartIndex();
            }

            // Both indexes start at the last position and move left together, so the two words are
            // compared aligned at their ends.
            int index0 = Emphasis.Length - 1;
            int index1 = phonology.Emphasis.Length - 1;

            // Check the Emphasis values going backwards
            for (int i = 0; (i < chars) && (index0 >= 0) && (index1 >= 0); i++)
            {
                // If mapping different emphases to one another
                if (Emphasis[index0--] != phonology.Emphasis[index1--])
                {
                    // The post-decrements above already moved both indexes, so + 1 reads again the
                    // pair that differed.
                    char ch0 = Emphasis[index0 + 1];
                    char ch1 = phonology.Emphasis[index1 + 1];

                    // If next emphasis should match, but doesn't...
                    if (ch0 == '1')
                    {
                        // A '1' here may pair with the other word's '2' only when this word has no
                        // '2' anywhere. For example, "1-0-" against "2-0-" passes every position
                        // and returns true once index0 runs out.
                        if ((ch1 != '2') || (Emphasis.IndexOf('2') >= 0))
                        { return (false); }
                        continue;
                    }
                    else if ((ch0 == '2') && (ch1 == '1'))
                    {
                        // The reverse pairing, this word's '2' against the other's '1', is
                        // accepted only when the other word has no '2' of its own. Every other
                        // mismatch, such as 0 against 1, fails.
                        if (phonology.Emphasis.IndexOf('2') < 0)
                        {
                            continue;
                        }
                        return (false);
                    }

                    // Anything else is a mismatch
                    return (false);
                }
            }

            // If we reached the beginning of the first Phonology, the rhyme is perfect
            if (index0 < 0)
            { return (true); }

            // If we reached the start of the second, but not the start of the first...
            if (index1 < 0)
            { return (true); }

            // Check the pronunciation going backwards
            while ((index0 >= 0) && (index1 >= 0))
            {
                // Within the window, only stress marks were compared. This loop walks the sounds
                // before the window and relies on Pronunciation and Emphasis having equal length.
                // For example, "kæt" and "hæt", both marked "-1-", stop the window at index 0,
                // where k and h differ.
                char ch0 = Pronunciation[index0];
                char ch1 = phonology.Pronunciation[index1];
                if (ch0 != ch1)
                {
                    // A first difference at a '-' position of the other word, such as k against h,
                    // counts as a rhyme. A difference at one of its syllable positions does not.
                    if (phonology.Emphasis[index1] == '-')
                    {
                        return (true);
                    }
                    return (false);
                }
                index0--;
                index1--;
            }

            // If we ran out of the first Phonology, this is not a match
            if (index0 < 0)
            {
                // For example, "kæt" against "skæt": k matches k, index0 drops to -1, and the
                // result is false. With the two swapped, index1 runs out first and the method
                // returns true below.
                return (false);
            }

            return (true);
        }

        public void SaveToXML(XmlWriter xw, SerializationContext context)
        {
            if (context.UseVerboseNames == true)
            {
                xw.WriteStartElement("Phonology");
                xw.WriteAttributeString("Pronunciation", this.Pronunciation);
                xw.WriteAttributeString("Emphasis", this.Emphasis);
                if (this.HasInflectionType == true)
                { xw.WriteAttributeString("InflectionType", this.InflectionType); }
                if (this.HasLexeme == true)
                { xw.WriteAttributeString("Lexeme", this.Lexeme.ID.ToString()); }
                xw.WriteEndElement();
            }
            else
            {
                xw.WriteStartElement("G");
                xw.WriteAttributeString("P", Pronunciation);
                xw.WriteAttributeString("E", Emphasis);
                if (HasInflectionType == true)
                { xw.WriteAttributeString("I", InflectionType); }
                if (HasLexeme == true)
                { xw.WriteAttributeString("L", Lexeme.ID.ToString()); }
                xw.WriteEndElement();
            }
        }

        public static Phonology LoadFromXML(XmlTextReader xr)
        {
            Phonology phonology = new Phonology();

            try
            {
                // Reads each attribute of the current element and accepts both long and short
                // names, so files written in either mode load. Unknown names are skipped. A
                // missing attribute leaves its property at its default.
                while (xr.MoveToNextAttribute() == true)
                {
                    // Original names
                    switch (xr.Name)
                    {
                        case "Pronunciation":
                        case "P": phonology.Pronunciation = xr.Value; break;
                        case "Emphasis":
                        case "E": phonology.Emphasis = xr.Value; break;
                        case "InflectionType":
                        case "I": phonology.InflectionType = xr.Value; break;
                        case "Lexeme":
                        case "L":
                            // Only the ID is known here, so a Lexeme is built with null as its
                            // second argument and flagged IsPlaceholder. A non-numeric value makes
                            // Convert.ToInt32 throw into the catch below.
                            int ID = Convert.ToInt32(xr.Value);
                            phonology.Lexeme = new Lexeme(ID, null);
                            phonology.Lexeme.IsPlaceholder = true;
                            break;
                    }
                }
            }
            catch
            {
                // Any failure is replaced by a new Exception that names the pronunciation read so
                // far and the reader's current line number.
                string msg = string.Format("Phonology: {0}\r\nXML Line: {1}", phonology.Pronunciation, xr.LineNumber);
                throw new Exception(msg);
            }

            return (phonology);
        }

        public void SaveToBinary(BinaryWriter bw, int version)
        {
            // This field order is the contract with LoadFromBinary: Pronunciation, Emphasis, then
            // a flag and InflectionType, then a flag and the Lexeme ID. Pronunciation and Emphasis
            // are written without a flag, and BinaryWriter.Write(string) rejects null, so neither
            // may be null.
            bw.Write(this.Pronunciation);
            bw.Write(this.Emphasis);
            if (this.HasInflectionType == true)
            {
                bw.Write(true);
                bw.Write(this.InflectionType);
            }
            else
            { bw.Write(false); }

            if (this.Lexeme == null)
            {
                bw.Write(false);
            }
            else
            {
                bw.Write(true);
                // Only the ID is stored. LoadFromBinary reads it back with ReadInt32.
                bw.Write(this.Lexeme.ID);
            }
        }

        public void LoadFromBinary(BinaryReader br, int version)
        {
            Pronunciation = br.ReadString();
            Emphasis = br.ReadString();
            // Reads the flags in the order SaveToBinary wrote them. When a flag is false, the
            // matching property is left untouched, so loading into an instance that is already
            // used keeps its earlier InflectionType or Lexeme.
            if (br.ReadBoolean() == true)
            { InflectionType = br.ReadString(); }

            if (br.ReadBoolean() == true)
            {
                int ID = br.ReadInt32();
                // As in LoadFromXML, the lexeme becomes a placeholder that holds only its ID.
                Lexeme = new Lexeme(ID, null);
                Lexeme.IsPlaceholder = true;
            }
        }

        public override string ToString()
        {
            // Dashes in Emphasis are shown as x, so "kæt" with "-1-" prints as "kæt : x1x", and a
            // lexeme adds "(L=id)". Emphasis must not be null.
            if (HasInflectionType == true)
            {
                if (HasLexeme == true)
                {
                    return string.Format("{0} : {1} ({2}) (L={3})", this.Pronunciation, this.Emphasis.Replace("-", "x"), this.InflectionType, this.Lexeme.ID);
                }
                else
                {
                    return string.Format("{0} : {1} ({2})", this.Pronunciation, this.Emphasis.Replace("-", "x"), this.InflectionType);
                }
            }
            else
            {
                if (HasLexeme == true)
                {
                    return string.Format("{0} : {1} (L={2})", this.Pronunciation, this.Emphasis.Replace("-", "x"), this.Lexeme.ID);
                }
                else
                {
                    return string.Format("{0} : {1}", this.Pronunciation, this.Emphasis.Replace("-", "x"));
                }
            }
        }

        public string ToSimpleString()
        {
            if (HasInflectionType == true)
            {
                // Leaves out emphasis and lexeme, giving for example "kæts (NNS)", or just the
                // pronunciation for a root.
                return string.Format("{0} ({1})", this.Pronunciation, this.InflectionType);
            }
            else
            {
                return this.Pronunciation;
            }
        }

        public static Phonology[] NormalizePhonologies(Phonology[] phonologies)
        {
            // Sorts the given array in place and returns that same array. A null array or one with
            // fewer than two elements comes back unchanged.
            if (phonologies == null)
            { return (phonologies); }
            if (phonologies.Length < 2)
            { return (phonologies); }

            Array.Sort(phonologies, CompareByInflectionType);
            return (phonologies);
        }

        public static int CompareByInflectionType(Phonology phonology1, Phonology phonology2)
        {
            // An element compared with itself returns 0 before any field is read. Both arguments
            // must be non-null.
            if (phonology1 == phonology2) { return (0); }

            string inflectionType1 = phonology1.InflectionType;
            string inflectionType2 = phonology2.InflectionType;
            // Untagged phonologies sort first. Tagged ones sort by tag using culture-sensitive
            // string.Compare, then by lexeme: none before any, then ascending ID. Every pair still
            // tied falls through to pronunciation, then emphasis, then hash code. Two untagged
            // phonologies skip the lexeme step.
            if (inflectionType1 == null)
            {
                if (inflectionType2 != null) { return (-1); }
            }
            else
            {
                if (inflectionType2 == null)
                {
                    if (inflectionType1 != null) { return (1); }
                }
                else
                {
                    int result = string.Compare(inflectionType1, inflectionType2);
                    if (result != 0) { return (result); }

                    if (phonology1.Lexeme == null)
                    {
                        if (phonology2.Lexeme != null) { return (-1); }
                    }
                    else if ((phonology2.Lexeme == null) && (phonology1.Lexeme != null)) { return (1); }

                    if ((phonology1.Lexeme != null) && (phonology2.Lexeme != null))
                    {
                        if (phonology1.Lexeme.ID < phonology2.Lexeme.ID) { return (-1); }
                        if (phonology1.Lexeme.ID > phonology2.Lexeme.ID) { return (1); }
                    }
                }
            }

            int pronunciationDifference = string.Compare(phonology1.Pronunciation, phonology2.Pronunciation);
            if (pronunciationDifference != 0) { return (pronunciationDifference); }

            int emphasisDifference = string.Compare(phonology1.Emphasis, phonology2.Emphasis);
            if (emphasisDifference != 0) { return (emphasisDifference); }

            // The last resort when all fields tie. Two distinct instances are never reported
            // equal, since this returns -1 or 1.
            if (phonology1.GetHashCode() < phonology2.GetHashCode()) { return (-1); }
            return (1);
        }

        public Phonology GetInflectedPhonology(string inflectionType)
        {
            // Starts from a copy, so the result has no Lexeme. An unknown tag returns that copy
            // with only InflectionType changed. Every branch below extends both strings by the
            // same length.
            Phonology inflected = this.MakeCopy();
            inflected.InflectionType = inflectionType;

            switch (inflectionType)
            {
                // For example, walk "wɔk" with "-1-" becomes "wɔkɪŋ" with "-1-0-", and the new ɪ
                // gets the syllable mark 0.
                case "VBG"://ing
                    inflected.Pronunciation = inflected.Pronunciation + "ɪŋ";
                    inflected.Emphasis = inflected.Emphasis + "0-";
                    break;
                case "VBD":
                case "VBN"://en
                    // Picks the ending from the last sound, so Pronunciation must not be empty.
                    // After f, C, s, ʃ, k or p, a t is added, so walk becomes "wɔkt" with "-1--".
                    char suffixStart0 = this.Pronunciation[this.Pronunciation.Length - 1];
                    switch (suffixStart0)
                    {
                        case 'f':

                        // Irregulars: These sounds cannot take a [d], so use [t]
                        case 'C':
                        case 's':
                        case 'ʃ':
                        case 'k':
                        case 'p':
                            inflected.Pronunciation = inflected.Pronunciation + "t";
                            inflected.Emphasis = inflected.Emphasis + "-";
                            break;

                        // Regulars: These sounds take [d] instead of [t], and possibly [ɪ] also
                        default:
                            // After d or t, a syllable is added: want "wɑnt" becomes "wɑntɪd",
                            // with "0-" appended. Any other last sound just gets d, so plan "plæn"
                            // becomes "plænd".
                            if ((suffixStart0 == 'd') || (suffixStart0 == 't'))
                            {
                                // Can't take another [t]/[d], so add an [ɪ] first
                                inflected.Pronunciation = inflected.Pronunciation + "ɪd";
                                inflected.Emphasis = inflected.Emphasis + "0-";
                            }
                            else
                            {
                                inflected.Pronunciation = inflected.Pronunciation + "d";
                                inflected.Emphasis = inflected.Emphasis + "-";
                            }
                            break;
                    }
                    break;
                case "VBZ":
                case "NNS":
                case "NNV":
                    // Also reads the last sound. After C, s, z, ʃ or j, a syllable is added, so
                    // bus "bʌs" with "-1-" becomes "bʌsɪz" with "-1-0-".
                    char suffixStart1 = this.Pronunciation[this.Pronunciation.Length - 1];
                    switch (suffixStart1)
                    {
                        // Irregulars: The ["s", "ʃ", "ʒ", "tʃ", "dʒ", "z"] sounds cannot take an [s], so use [ɪz]
                        case 'C':case 's':case 'z':case 'ʃ':case 'j':
                            inflected.Pronunciation = inflected.Pronunciation + "ɪz";
                            inflected.Emphasis = inflected.Emphasis + "0-";
                            break;

                        default:
                            // A final Yr is rewritten rather than extended: the r and its mark are
                            // dropped, and ɝz with "0-" is added. So fire "fYr" with "-1-" becomes
                            // "fYɝz" with "-10-".
                            if (this.Pronunciation.EndsWith("Yr"))
                            {
                                inflected.Pronunciation = this.Pronunciation.Substring(0, this.Pronunciation.Length - 1);
                                inflected.Pronunciation = inflected.Pronunciation + "ɝz";
                                inflected.Emphasis = this.Emphasis.Substring(0, this.Emphasis.Length - 1);
                                inflected.Emphasis = inflected.Emphasis + "0-";
                            }
                            else
                            {
                                // For example, cat "kæt" becomes "kæts", while dog "dɑg", like any
                                // final vowel, takes z and becomes "dɑgz".
                                switch (suffixStart1)
                                {
                                    case 'f':case 'k':case 'p':case 't':case 'θ':
                                        // Voiceless sounds take [s], everything else takes [z]
                                        inflected.Pronunciation = inflected.Pronunciation + "s";
                                        inflected.Emphasis = inflected.Emphasis + "-";
                                        break;
                                    default:
                                        inflected.Pronunciation = inflected.Pronunciation + "z";
                                        inflected.Emphasis = inflected.Emphasis + "-";
                                        break;
                                }
                            }
                            break;
                    }
                    break;

                //er
                case "JJR":
                    // Adds ɝ as one unstressed syllable with mark 0.
                    inflected.Pronunciation = inflected.Pronunciation + "ɝ";
                    inflected.Emphasis = inflected.Emphasis + "0";
                    break;

                //est
                case "JJS":
                    // Adds three sounds with marks 0, -, -, keeping the two lengths equal.
                    inflected.Pronunciation = inflected.Pronunciation + "ʌst";
                    inflected.Emphasis = inflected.Emphasis + "0--";
                    break;

                //ly
                case "RB":
                    // A word already ending in l gets only i with mark 0. Any other word gets li
                    // with marks "-0".
                    if (this.Pronunciation[this.Pronunciation.Length - 1] == 'l')
                    {
                        inflected.Pronunciation = inflected.Pronunciation + "i";
                        inflected.Emphasis = inflected.Emphasis + "0";
                    }
                    else
                    {
                        inflected.Pronunciation = inflected.Pronunciation + "li";
                        inflected.Emphasis = inflected.Emphasis + "-0";
                    }
                    break;
            }
            return (inflected);
        }

        public static bool isConsonant(char ch)
        {
            // Accepts 24 single-character BPA consonant codes, including C and j for the church
            // and judge sounds and y for the yes sound. Any other character, such as a digit or
            // '-', gives false.
            switch (ch)
            {
                case 'b':
                case 'C':
                case 'd':
                case 'ð':
                case 'f':
                case 'g':
                case 'h':
                case 'j':
                case 'k':
                case 'l':
                case 'm':
                case 'n':
                case 'ŋ':
                case 'p':
                case 'r':
                case 's':
                case 'ʃ':
                case 't':
                case 'θ':
                case 'v':
                case 'w':
                case 'y':
                case 'z':
                case 'ʒ':
                    return (true);
                default:
                    return (false);
            }
        }

        public static bool isVowel(char ch)
        {
            // Accepts 17 vowel characters, among them the diphthong codes W, Y and O and the
            // r-coloured ɝ and ɚ. No character is accepted by both isVowel and isConsonant.
            switch (ch)
            {
                case 'ɪ':
                case 'ʌ':
                case 'i':
                case 'ɝ':
                case 'ɛ':
                case 'æ':
                case 'ɑ':
                case 'ə':
                case 'ɔ':
                case 'e':
                case 'W':
                case 'Y':
                case 'ɚ':
                case 'ʊ':
                case 'u':
                case 'O':
                case 'o':
                    return (true);
                default:
                    return (false);
            }
        }

        public static bool isSuffixVowel(char ch)
        {
            // Accepts six characters, ɪ, ʌ, i, ɝ, ɛ and æ, each of which isVowel also accepts.
            switch (ch)
            {
                case 'ɪ':
                case 'ʌ':
                case 'i':
                case 'ɝ':
                case 'ɛ':
                case 'æ':
                    return (true);
                default:
                    return (false);
            }
        }
    }
}
