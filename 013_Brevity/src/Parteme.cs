/*
 * Represents one dictionary-style entry that owns its lexemes, its irregular inflections and its
 * per-inflection pronunciations, and offers lookup, editing, merging, normalizing and XML and
 * binary serialization over them. The three collections are plain arrays that may be null. Add and
 * remove calls replace an array with a new one instead of resizing it in place, and several
 * lookups return the first match, so array order carries meaning. Loading registers each lexeme
 * with the supplied LemmaBoss as it is read. Phonology entries may point at lexemes by ID only, so
 * ResolvePhonologyLexemes has to run after the lexemes exist, and ImportNewPartemeInfo unindexes
 * and reindexes the LemmaBoss around its edits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Brevity.Diagnostics;
using Microsoft.Extensions.Logging;

namespace Brevity
{
    /// <summary>
    /// A parteme (Spanish <i>parte de mensaje</i>) is a basic part of well-formed speech. It
    /// is everything that would be denoted by a dictionary entry. Often, a P-Tag (PartemeTag)
    /// is used to denote a parteme boundary.
    /// </summary>
    public class Parteme : Lexeme
    {
        /// <summary>
        /// May be null or empty. AddLexeme and RemoveLexeme assign a new array, so a reference
        /// taken earlier keeps the old contents. Index 0 is what DefaultLexeme returns, and
        /// Normalize moves the first sense-less lexeme to the end.
        /// </summary>
        public Lexeme[] Lexemes { get; set; }
        /// <summary>
        /// Order matters here: GetIrregular, GetLiteralIrregular, HasAllowedIrregular and
        /// HasDisallowedIrregular all stop at the first match, and PrioritizeIrregular works by
        /// reordering this array.
        /// </summary>
        public Irregular[] Irregulars { get; set; }
        /// <summary>
        /// Each entry may name a Lexeme. Entries whose InflectionType is null are the root
        /// pronunciations that IsRootPronunciation checks.
        /// </summary>
        public Phonology[] Phonologies { get; set; }

        /// <summary>
        /// Tested bitwise in MatchesPOS, so one value can carry more than one part-of-speech bit.
        /// </summary>
        public PartOfSpeech POS { get; set; }

        /// <summary>
        /// Treated as bit flags by HasGender and MatchesQualifier, and written out as an unsigned
        /// integer.
        /// </summary>
        public QualifierEnum Qualifier { get; set; }

        public bool HasLexemes { get { return Lexemes != null && Lexemes.Length != 0; } }
        /// <summary>
        /// Differs from HasLexemes: lexemes may all be present without senses, in which case this
        /// is false.
        /// </summary>
        public bool HasSenses
        {
            get
            {
                if (Lexemes is null || Lexemes.Length == 0)
                    return false;

                foreach (Lexeme lexeme in Lexemes)
                {
                    if (lexeme.Sense != null)
                        return true;
                }

                return false;
            }
        }

        public int LexemeCount { get { if (Lexemes != null) return Lexemes.Length; else return 0; } }
        /// <summary>
        /// Returns the first lexeme whatever its viability; DefaultViableLexeme and
        /// DefaultViableSense filter instead.
        /// </summary>
        public Lexeme DefaultLexeme { get { if (LexemeCount > 0) return Lexemes[0]; else return null; } }
        public Sense? DefaultLexemeSense { get { if (LexemeCount > 0) return Lexemes[0].Sense; else return null; } }
        /// <summary>
        /// Scans in array order and returns the first lexeme whose IsViable is set, or null if none
        /// is.
        /// </summary>
        public Lexeme? DefaultViableLexeme
        {
            get
            {
                if (LexemeCount == 0)
                    return null;

                foreach (Lexeme lexeme  in Lexemes)
                {
                    if (lexeme.IsViable)
                        return lexeme;
                }

                return null;
            }
        }
        /// <summary>
        /// Both the lexeme and its sense must be viable. A viable lexeme with a non-viable sense is
        /// skipped and the scan goes on to the next lexeme.
        /// </summary>
        public Sense? DefaultViableSense
        {
            get
            {
                if (LexemeCount == 0)
                    return null;

                foreach (Lexeme lexeme in Lexemes)
                {
                    if (lexeme.IsViable && lexeme.Sense != null && lexeme.Sense.IsViable)
                        return lexeme.Sense;
                }

                return null;
            }
        }
        /// <summary>
        /// Returns the DefaultSymbol of the first lexeme whose sense has one. Lexemes without a
        /// sense, or whose sense has no default symbol, are passed over.
        /// </summary>
        public Symbol? DefaultSymbol
        {
            get
            {
                if (LexemeCount == 0)
                    return null;

                foreach (Lexeme lexeme in Lexemes)
                {
                    if (lexeme.Sense != null && lexeme.Sense.DefaultSymbol != null)
                        return lexeme.Sense.DefaultSymbol;
                }

                return null;
            }
        }
        /// <summary>
        /// Requires both the IsCanonical flag and no sense. A canonical lexeme that has a sense
        /// does not qualify.
        /// </summary>
        public Lexeme? CanonicalLexeme
        {
            get
            {
                if (LexemeCount == 0)
                    return null;

                foreach (Lexeme lexeme in Lexemes)
                {
                    if (lexeme.IsCanonical && lexeme.Sense == null)
                        return lexeme;
                }

                return null;
            }
        }
        /// <summary>
        /// Ignores IsCanonical and returns the first lexeme with no sense. Normalize uses this to
        /// decide which lexeme goes last.
        /// </summary>
        public Lexeme? ImplicitlyCanonicalLexeme
        {
            get
            {
                if (LexemeCount == 0)
                    return null;

                foreach (Lexeme lexeme in Lexemes)
                {
                    if (lexeme.Sense == null)
                        return lexeme;
                }

                return null;
            }
        }

        public bool HasIrregulars { get { return Irregulars != null && Irregulars.Length != 0; } }
        public int IrregularCount { get { if (Irregulars != null) return Irregulars.Length; else return 0; } }

        public bool HasPhonologies { get { return Phonologies != null && Phonologies.Length != 0; } }
        public int PhonologyCount { get { if (Phonologies != null) return Phonologies.Length; else return 0; } }

        /// <summary>
        /// Compares the enum numerically, so any value above None counts as a qualifier.
        /// </summary>
        public bool HasAnyQualifier { get { return Qualifier > QualifierEnum.None; } }
        public bool HasGender { get { return (Qualifier & QualifierEnum.Gendered) != 0; } }

        /// <summary>
        /// Rebuilds the linked token list on every call. DefaultAudio casts the first linked token,
        /// so tokens under HasPartemeAudio must really be Audio, or the explicit cast throws
        /// InvalidCastException.
        /// </summary>
        public int AudioCount { get { return GetLinkedTokenList(TagRelationEnum.HasPartemeAudio).Count; } }
        public Audio? DefaultAudio
        {
            get
            {
                List<Token> matchingTokens = GetLinkedTokenList(TagRelationEnum.HasPartemeAudio);
                if (matchingTokens.Count > 0)
                    return (Audio)matchingTokens[0];

                return null;
            }
        }

        /// <summary>
        /// Same pattern as audio: the first token linked by HasPartemeVideo is cast to Video.
        /// </summary>
        public int VideoCount { get { return GetLinkedTokenList(TagRelationEnum.HasPartemeVideo).Count; } }
        public Video? DefaultVideo
        {
            get
            {
                List<Token> matchingTokens = GetLinkedTokenList(TagRelationEnum.HasPartemeVideo);
                if (matchingTokens.Count > 0)
                    return (Video)matchingTokens[0];

                return null;
            }
        }

        /// <summary>
        /// Lemma is just another name for SafetyLabel; setting either changes both. The XML
        /// attributes Label and L load into it.
        /// </summary>
        public string Lemma { get { return SafetyLabel; } set { SafetyLabel = value; } }

        /// <summary>
        /// A parteme counts as its own parent parteme, so code reaching ParentParteme from a Lexeme
        /// reference works the same whether the object is a plain lexeme or this parteme.
        /// </summary>
        public Parteme(int ID, LanguageModel model) : base(ID, model)
        {
            ParentParteme = this;
            Qualifier = QualifierEnum.None;
        }

        /// <summary>
        /// Keeps the same ID and model and passes copySenses as true. Irregulars and phonologies
        /// become deep copies, but lexemes come back only as ID placeholders.
        /// </summary>
        public Parteme MakeCopy()
        {
            Parteme parteme = new Parteme(this.ID, this.ParentModel);
            parteme.CopyFromParteme(this, true);
            return parteme;
        }

        /// <summary>
        /// Irregulars and phonologies are copied one by one through their own MakeCopy. When the
        /// source has none of a kind, this object's existing array for that kind is left unchanged
        /// rather than cleared.
        /// </summary>
        public void CopyFromParteme(Parteme sourceParteme, bool copySenses)
        {
            // Runs the base Lexeme copy first, then overwrites the parteme-level fields below.
            this.CopyFromLexeme(sourceParteme, copySenses);

            this.POS = sourceParteme.POS;
            this.Qualifier = sourceParteme.Qualifier;

            if (sourceParteme.IrregularCount > 0)
            {
                this.Irregulars = new Irregular[sourceParteme.IrregularCount];
                for (int i = 0; i < sourceParteme.IrregularCount; i++)
                {
                    this.Irregulars[i] = sourceParteme.Irregulars[i].MakeCopy();
                }
            }

            if (sourceParteme.PhonologyCount > 0)
            {
                this.Phonologies = new Phonology[sourceParteme.PhonologyCount];
                for (int i = 0; i < sourceParteme.PhonologyCount; i++)
                {
                    this.Phonologies[i] = sourceParteme.Phonologies[i].MakeCopy();
                }
            }

            if (sourceParteme.LexemeCount > 0)
            {
                this.Lexemes = new Lexeme[sourceParteme.LexemeCount];
                for (int i = 0; i < sourceParteme.LexemeCount; i++)
                {
                    // Only the ID is carried over. IsPlaceholder marks each of these as an
                    // unresolved reference rather than a loaded lexeme.
                    this.Lexemes[i] = new Lexeme(sourceParteme.Lexemes[i].ID, ParentModel);
                    this.Lexemes[i].IsPlaceholder = true;
                }
            }

            // CopyFromLexeme was given the source parteme, so this resets the copy to be its own
            // parent parteme whatever the base copy assigned.
            this.ParentParteme = this;
        }

        /// <summary>
        /// Appends at the end by copying into an array one longer, with no duplicate check. Setting
        /// ParentParteme repoints the lexeme, even if it was already listed under another parteme.
        /// </summary>
        public void AddLexeme(Lexeme lexeme)
        {
            if (Lexemes == null)
            {
                Lexemes = new Lexeme[1];
                Lexemes[0] = lexeme;
            }
            else
            {
                Lexeme[] newLexemes = new Lexeme[1 + Lexemes.Length];
                Array.Copy(Lexemes, 0, newLexemes, 0, Lexemes.Length);
                newLexemes[Lexemes.Length] = lexeme;
                Lexemes = newLexemes;
            }

            lexeme.ParentParteme = this;
        }

        /// <summary>
        /// Finds the lexeme with Array.IndexOf and returns false if it is absent. It does not clear
        /// the lexeme's ParentParteme.
        /// </summary>
        public bool RemoveLexeme(Lexeme lexeme)
        {
            if (!HasLexemes)
                return false;

            int index = Array.IndexOf(Lexemes, lexeme);
            if (index < 0)
                return false;

            // For a normalized parent, the lexeme's share is taken off the parent total, which is
            // never allowed below 1. Example: parent 10 and lexeme 4 gives 6; parent 3 and lexeme
            // 5 would give -2, which becomes 1.
            if (lexeme.ParentParteme != null && lexeme.ParentParteme.IsNormalized)
            {
                lexeme.ParentParteme.Frequency -= lexeme.Frequency;
                if (lexeme.ParentParteme.Frequency <= 0)
                    lexeme.ParentParteme.Frequency = 1;
            }

            // RemoveAt returns a new array and is assigned back, matching how AddLexeme replaces
            // the array.
            Lexemes = Lexemes.RemoveAt(index);
            return true;
        }

        /// <summary>
        /// Appends without a duplicate check and without touching any LemmaBoss index.
        /// ImportNewPartemeInfo unindexes before and reindexes after its calls to this.
        /// </summary>
        public void AddIrregular(Irregular irregular)
        {
            if (Irregulars == null)
            {
                Irregulars = new Irregular[1];
                Irregulars[0] = irregular;
                return;
            }

            Irregular[] newIrregulars = new Irregular[1 + Irregulars.Length];
            Array.Copy(Irregulars, 0, newIrregulars, 0, Irregulars.Length);
            newIrregulars[Irregulars.Length] = irregular;
            Irregulars = newIrregulars;
        }

        /// <summary>
        /// Matches by the reference found through Array.IndexOf and removes only that one entry.
        /// </summary>
        public bool RemoveIrregular(Irregular irregular)
        {
            if (irregular == null)
                return false;

            if (IrregularCount == 0)
                return false;

            int index = Array.IndexOf(Irregulars, irregular);
            if (index < 0)
                return false;

            Irregulars = Irregulars.RemoveAt(index);
            return true;
        }

        public bool RemoveIrregular(string inflectionType)
        {
            // Remove all irregulars for following inflection type

            Irregular irregular = GetLiteralIrregular(inflectionType);
            if (irregular == null)
                return false;

            while (irregular != null)
            {
                int index = Array.IndexOf(Irregulars, irregular);
                if (index >= 0)
                    Irregulars = Irregulars.RemoveAt(index);

                irregular = GetLiteralIrregular(inflectionType);
            }

            return true;
        }

        public bool RemoveIrregular(string inflectedWord, string inflectionType)
        {
            // Needs an exact match on both word and type, and removes only the first such entry.
            Irregular irregular = GetIrregular(inflectedWord, inflectionType);
            if (irregular == null)
                return false;

            int index = Array.IndexOf(Irregulars, irregular);
            if (index >= 0)
                Irregulars = Irregulars.RemoveAt(index);

            return true;
        }

        /// <summary>
        /// Moves the named irregular into the slot now held by the first irregular of the same
        /// literal type, so it becomes first of its type while entries of other types stay where
        /// they are.
        /// </summary>
        public bool PrioritizeIrregular(string inflectedWord, string inflectionType)
        {
            // Kept in array order, so element 0 is the entry that lookups by this type currently
            // return first.
            List<Irregular> irregularList = GetLiteralIrregularList(inflectionType);
            if (irregularList.Count == 0)
                return false;

            Irregular irregular = GetIrregular(inflectedWord, inflectionType);
            if (irregular == null)
                return false;

            int irregularIndex = irregularList.IndexOf(irregular);
            if (irregularIndex < 0)
                return false;

            // Already first of its type, so the order is left alone and the call still counts as
            // success.
            if (irregularIndex == 0)
                return true;

            // Now we know it's in the list somewhere. Let's find top one
            // in parteme's total irregular list

            List<Irregular> newIrregulars = new List<Irregular>(Irregulars);

            // Example: [A past, B present, C past] with C chosen. The first past entry, A, sits at
            // 0. Removing C gives [A, B], and inserting at 0 gives [C, A, B]. The chosen entry
            // always lies after irregularList[0], so removing it first does not shift newIndex.
            int newIndex = newIrregulars.IndexOf(irregularList[0]);
            if (newIndex < 0)
                return false;

            newIrregulars.Remove(irregular);
            newIrregulars.Insert(newIndex, irregular);

            Irregulars = newIrregulars.ToArray();

            return true;
        }

        

        /// <summary>
        /// Compares InflectionType with exact string equality, unlike GetIrregular(string), which
        /// goes through Irregular.MatchesInflectionType.
        /// </summary>
        public Irregular GetLiteralIrregular(string inflectionType)
        {
            if (!HasIrregulars)
                return null;

            foreach (Irregular irregular in Irregulars)
            {
                if (irregular.InflectionType == inflectionType)
                    return irregular;
            }

            return null;
        }

        

        /// <summary>
        /// Returns the first entry accepted by Irregular.MatchesInflectionType, so its result can
        /// differ from GetLiteralIrregular for the same argument.
        /// </summary>
        public Irregular GetIrregular(string inflectionType)
        {
            if (!HasIrregulars)
                return null;

            foreach (Irregular irregular in Irregulars)
            {
                if (irregular.MatchesInflectionType(inflectionType))
                    return irregular;
            }

            return null;
        }

        public Phonology GetLiteralPhonology(string inflectionType)
        {
            return GetLiteralPhonology(inflectionType, null);
        }

        /// <summary>
        /// A null lexeme means any lexeme; otherwise the phonology's Lexeme must be that same
        /// reference. A null inflectionType matches only entries whose type is also null.
        /// </summary>
        public Phonology GetLiteralPhonology(string inflectionType, Lexeme lexeme)
        {
            if (!HasPhonologies)
                return null;

            foreach (Phonology phonology in Phonologies)
            {
                if (phonology.InflectionType == inflectionType)
                {
                    if (lexeme == null || phonology.Lexeme == lexeme)
                        return phonology;
                }
            }

            return null;
        }

        public List<Phonology> GetLiteralPhonologyList(string inflectionType)
        {
            return GetLiteralPhonologyList(inflectionType, null);
        }

        /// <summary>
        /// Returns an empty list, never null, when nothing matches, so callers can loop over it
        /// directly.
        /// </summary>
        public List<Phonology> GetLiteralPhonologyList(string inflectionType, Lexeme lexeme)
        {
            List<Phonology> phonologies = new List<Phonology>();
            if (!HasPhonologies)
                return phonologies;

            foreach (var phonology in Phonologies)
            {
                if (phonology.InflectionType == inflectionType)
                {
                    if (lexeme == null || phonology.Lexeme == lexeme)
                        phonologies.Add(phonology);
                }
            }

            return phonologies;
        }

        public bool IsRootPronunciation(string pronunciation)
        {
            return IsRootPronunciation(pronunciation, null);
        }

        /// <summary>
        /// Passing null as the inflection type selects the root entries. Pronunciations are
        /// compared with exact string equality.
        /// </summary>
        public bool IsRootPronunciation(string pronunciation, Lexeme lexeme)
        {
            List<Phonology> rootTranscriptions = GetLiteralPhonologyList(null, lexeme);

            foreach (Phonology transcription in rootTranscriptions)
                if (transcription.Pronunciation == pronunciation)
                    return true;

            return false;
        }

        /// <summary>
        /// Appends without resolving the entry's Lexeme; ImportNewPartemeInfo calls
        /// ResolvePhonologyLexemes after adding.
        /// </summary>
        public void AddPhonology(Phonology phonology)
        {
            if (Phonologies == null)
            {
                Phonologies = new Phonology[1];
                Phonologies[0] = phonology;
                return;
            }

            Phonology[] newPhonologies = new Phonology[1 + Phonologies.Length];
            Array.Copy(Phonologies, 0, newPhonologies, 0, Phonologies.Length);
            newPhonologies[Phonologies.Length] = phonology;
            Phonologies = newPhonologies;
        }

        // For editing Spanish models, where inflections are tied to individual lexemes - there can be mulitple irregular
        // entries with identical InflectionTypes, but only one with exactly the right InflectedWord, and we want
        // to find that guy
        public Irregular GetIrregular(string inflectedWord, string inflectionType)
        {
            // Both fields use exact string equality, with no MatchesInflectionType widening.
            if (!HasIrregulars)
                return null;

            foreach (Irregular irregular in Irregulars)
            {
                if (irregular.InflectionType == inflectionType && irregular.InflectedWord == inflectedWord)
                    return irregular;
            }

            return null;
        }

        /// <summary>
        /// Decided by the first matching irregular alone, and later matches are ignored. If the
        /// first match is disallowed this returns false even when a later one is allowed. With no
        /// match at all, both this and HasDisallowedIrregular return false.
        /// </summary>
        public bool HasAllowedIrregular(string inflectionType)
        {
            if (!HasIrregulars)
                return false;

            foreach (Irregular irregular in Irregulars)
            {
                if (irregular.MatchesInflectionType(inflectionType))
                {
                    return !irregular.IsDisallowed;
                }
            }

            return false;
        }

        public bool HasDisallowedIrregular(string inflectionType)
        {
            if (!HasIrregulars)
                return false;

            foreach (Irregular irregular in Irregulars)
            {
                if (irregular.MatchesInflectionType(inflectionType))
                {
                    return irregular.IsDisallowed;
                }
            }

            return false;
        }

        /// <summary>
        /// Compares only InflectionType and InflectedWord, which is looser than the IsEqual test
        /// ImportNewPartemeInfo uses. modelIrregular is dereferenced, so it must not be null.
        /// </summary>
        public Irregular FindMatchingIrregular(Irregular modelIrregular)
        {
            if (!HasIrregulars)
                return null;

            foreach (Irregular irregular in Irregulars)
            {
                if (irregular.InflectionType == modelIrregular.InflectionType &&
                    irregular.InflectedWord == modelIrregular.InflectedWord)
                    return irregular;
            }

            return null;
        }

        /// <summary>
        /// Very similar to GetIrregular, but also handles case where StemReplacements exist.
        /// If those are non-null, they should match the StemReplacements of the model you're trying to match against.
        /// Used primarily for Spanish sound change flags.
        /// </summary>
        public List<Irregular> GetIrregularList(string inflectionType)
        {
            // Results keep array order, and the list is empty rather than null when nothing
            // matches.
            List<Irregular> irregulars = new List<Irregular>();

            if (!HasIrregulars)
                return irregulars;

            foreach (Irregular irregular in Irregulars)
            {
                if (irregular.MatchesInflectionType(inflectionType))
                    irregulars.Add(irregular);
            }

            return irregulars;
        }

        /// <summary>
        /// Collects entries with exactly this InflectedWord across all inflection types.
        /// </summary>
        public List<Irregular> GetIrregularListForInflectedWord(string inflectedWord)
        {
            List<Irregular> irregulars = new List<Irregular>();

            if (!HasIrregulars)
                return irregulars;

            foreach (Irregular irregular in Irregulars)
            {
                if (irregular.InflectedWord == inflectedWord)
                    irregulars.Add(irregular);
            }

            return irregulars;
        }

        /// <summary>
        /// Exact-type counterpart of GetIrregularList; PrioritizeIrregular and ImportNewPartemeInfo
        /// rely on its array-order result.
        /// </summary>
        public List<Irregular> GetLiteralIrregularList(string inflectionType)
        {
            List<Irregular> irregulars = new List<Irregular>();

            if (!HasIrregulars)
                return irregulars;

            foreach (Irregular irregular in Irregulars)
            {
                if (irregular.InflectionType == inflectionType)
                    irregulars.Add(irregular);
            }

            return irregulars;
        }

        /// <summary>
        /// Writes one element with short or verbose names depending on context. Children go in this
        /// order: irregulars, phonologies, lexemes, tags. LoadFromXML accepts either naming and any
        /// child order.
        /// </summary>
        public void SaveToXML(XmlWriter xw, SerializationContext context)
        {
            if (context.UseVerboseNames)
                xw.WriteStartElement("Parteme");
            else
                xw.WriteStartElement("P");

            SaveCommonToXML(xw, context);

            // A count of 1 is left out, so on load a missing count keeps whatever Frequency the
            // new Parteme starts with.
            if (Frequency != 1)
            {
                if (context.UseVerboseNames)
                    xw.WriteAttributeString("Count", Frequency.ToString());
                else
                    xw.WriteAttributeString("C", Frequency.ToString());
            }

            // Always written, as the enum's ToString text, which LoadFromXML turns back with
            // Enum.Parse.
            if (context.UseVerboseNames)
                xw.WriteAttributeString("POS", POS.ToString());
            else
                xw.WriteAttributeString("P", POS.ToString());

            if (Qualifier != QualifierEnum.None)
            {
                if (context.UseVerboseNames)
                    xw.WriteAttributeString("Qualifier", ((uint)Qualifier).ToString());
                else
                    xw.WriteAttributeString("Q", ((uint)Qualifier).ToString());
            }

            // The compact Lexemes attribute is used only when combining is allowed and no included
            // lexeme has tags, because the attribute form has nowhere to put tags. One tagged
            // lexeme sends all of them to child elements.
            bool useLexemeAttribute = false;
            if (context.CombineLexemesWithinPartemes && HasLexemes)
            {
                useLexemeAttribute = true;
                foreach (Lexeme lexeme in Lexemes)
                {
                    if (context.IncludeUnflaggedTokens || lexeme.IsFlagged)
                    {
                        if (lexeme.TagCount > 0)
                        {
                            useLexemeAttribute = false;
                            break;
                        }
                    }
                }

                if (useLexemeAttribute)
                {
                    List<string> lexemeStrings = new();
                    foreach (Lexeme lexeme in Lexemes)
                    {
                        if (context.IncludeUnflaggedTokens || lexeme.IsFlagged)
                        {
                            // Composite form is ID|SenseID|Flags|Frequency, dropping trailing
                            // fields that hold defaults. Examples: ID 7, sense 12, no flags,
                            // frequency 3 gives "7|12||3"; ID 7, no sense, flags 2 gives "7||2";
                            // ID 7, sense 12 gives "7|12"; ID 7 alone gives "7". Entries are
                            // joined with commas.
                            if (lexeme.Frequency != Lexeme.DefaultFrequency)
                                lexemeStrings.Add(lexeme.ID + "|" + (lexeme.Sense != null ? lexeme.Sense.ID.ToString() : "") + "|" + (lexeme.ImmutableFlags == 0 ? "" : lexeme.ImmutableFlags.ToString()) + "|" + lexeme.Frequency);
                            else if (lexeme.ImmutableFlags != 0)
                                lexemeStrings.Add(lexeme.ID + "|" + (lexeme.Sense != null ? lexeme.Sense.ID.ToString() : "") + "|" + lexeme.ImmutableFlags);
                            else if (lexeme.Sense != null)
                                lexemeStrings.Add(lexeme.ID + "|" + lexeme.Sense.ID);
                            else
                                lexemeStrings.Add(lexeme.ID.ToString());
                        }
                    }

                    if (context.UseVerboseNames)
                        xw.WriteAttributeString("Lexemes", String.Join(",", lexemeStrings));
                    else
                        xw.WriteAttributeString("Ls", String.Join(",", lexemeStrings));
                }
            }

            if (HasIrregulars)
            {
                foreach (Irregular irregular in Irregulars)
                    irregular.SaveToXML(xw, context);
            }

            if (HasPhonologies)
            {
                foreach (Phonology phonology in Phonologies)
                    phonology.SaveToXML(xw, context);
            }

            // Lexeme elements are skipped when they already went into the compact attribute or
            // when the context asks to leave lexemes out.
            if (HasLexemes && !context.SkipLexemeList && !useLexemeAttribute)
            {
                foreach(Lexeme lexeme in Lexemes)
                {
                    if (context.IncludeUnflaggedTokens || lexeme.IsFlagged)
                        lexeme.SaveToXML(xw, context);
                }
            }

            // These are the parteme's own tags, written after all the children of the other kinds.
            if (TagCount > 0)
                TagBoss.SaveTagsGroupToXML(xw, Tags, context);

            xw.WriteEndElement();
        }

        /// <summary>
        /// Expects the reader on the parteme's start element. It reads attributes, then child
        /// elements up to the matching end element. Collected lists become arrays only at the end
        /// and only when non-empty. Any failure is rethrown with the parteme ID and XML line
        /// number.
        /// </summary>
        public static Parteme LoadFromXML(XmlTextReader xr, LemmaBoss lemmaBoss, SerializationContext context)
        {
            Parteme parteme = new Parteme(0, lemmaBoss.ParentModel);

            List<Tag> tagList = new List<Tag>();

            bool isEmptyelement = xr.IsEmptyElement;
            try
            {
                // Load Attributes
                List<Lexeme> lexemes = new List<Lexeme>();
                List<Irregular> irregulars = null;
                List<Phonology> phonologies = null;

                // Must be read while still on the element node; once MoveToNextAttribute runs, the
                // reader sits on attribute nodes.
                isEmptyelement = xr.IsEmptyElement;
                while (xr.MoveToNextAttribute())
                {
                    switch (xr.Name)
                    {
                        case "ID":
                            parteme.ID = Convert.ToInt32(xr.Value);
                            break;
                        case "Label":
                        case "L":
                            parteme.Lemma = xr.Value;
                            break;
                        // This one is old and not so very useful in boiling down our data, but we'll support it for backwards compatibility
                        case "Ls":
                        case "Lexemes":
                            String[] lexemeStrings = xr.Value.Split(',');
                            for (int i = 0; i < lexemeStrings.Length; i++)
                            {
                                // Each comma-separated piece is parsed into its own lexeme, linked
                                // back to this parteme and registered with the LemmaBoss straight
                                // away.
                                var lexeme = Lexeme.LoadFromXMLAttributeComposite(lexemeStrings[i], lemmaBoss.ParentModel, context);
                                lexeme.ParentParteme = parteme;
                                lexemes.Add(lexeme);
                                lemmaBoss.AddLexemeBlindly(lexeme);
                            }

                            break;
                        case "Flags":
                        case "F":
                            // ORs the value into the existing flags instead of replacing them, so
                            // flags already set are kept.
                            parteme.Flags = (TokenFlagsEnum)((uint)parteme.Flags | Convert.ToUInt32(xr.Value));
                            break;
                        case "Count":
                        case "C":
                            parteme.Frequency = Convert.ToInt32(xr.Value);
                            break;
                        case "POS":
                        case "P":
                            parteme.POS = (PartOfSpeech)Enum.Parse(typeof(PartOfSpeech), xr.Value);
                            break;
                        case "Qualifier":
                        case "Q":
                            parteme.Qualifier = (QualifierEnum)Convert.ToUInt32(xr.Value);
                            break;
                        // This one is old and not so very useful in boiling down our data, but we'll support it for backwards compatibility
                        case "Ts":
                        case "Tags":
                            String[] tagStrings = xr.Value.Split(',');
                            for (int i = 0; i < tagStrings.Length; i++)
                            {
                                var tagString = tagStrings[i];
                                // Composite tags are only collected here; they are added to the
                                // parteme after the children are read.
                                var tag = lemmaBoss.ParentModel.TagBoss.LoadTagFromXMLAttributeComposite(tagString, TagTypeEnum.Generic, context);
                                tagList.Add(tag);
                            }

                            break;
                            
                    }
                }

                // Load child tags
                while (isEmptyelement == false && xr.Read())
                {
                    switch (xr.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (xr.Name)
                            {
                                case "Lexeme":
                                case "L":
                                    {
                                        Lexeme lexeme = Lexeme.LoadFromXML(xr, lemmaBoss.ParentModel, context);
                                        lexeme.ParentParteme = parteme;
                                        lexemes.Add(lexeme);
                                        lemmaBoss.AddLexemeBlindly(lexeme);
                                    }
                                    break;
                                case "Irregular":
                                case "I":
                                    if (irregulars == null)
                                        irregulars = new List<Irregular>();

                                    Irregular irregular = Irregular.LoadFromXML(xr);
                                    irregulars.Add(irregular);
                                    break;
                                case "Phonology":
                                case "G":
                                    if (phonologies == null)
                                        phonologies = new List<Phonology>();

                                    Phonology phonology = Phonology.LoadFromXML(xr);
                                    phonologies.Add(phonology);
                                    break;

                                case "Tags":
                                case "Ts":
                                    // A Tags group replaces parteme.Tags outright, while single
                                    // Tag elements go into tagList and are merged later through
                                    // AddTagsBlindly.
                                    parteme.Tags = lemmaBoss.ParentModel.TagBoss.LoadTagsFromXML(xr, TagTypeEnum.Generic, context);
                                    break;
                                case "Tag":
                                case "T":
                                    {
                                        Tag tag = lemmaBoss.ParentModel.TagBoss.LoadTagFromXML(xr, TagTypeEnum.Generic, context);
                                        tagList.Add(tag);
                                    }

                                    break;

                                // This is super hacky and icky but unfortunately it's the way it has to work given the current file structure
                                case "Sense":
                                case "S":
                                    // Only the ID attribute of the sense element is used; the
                                    // sense object is looked up from the model. A second ID on the
                                    // same parteme throws.
                                    while (xr.MoveToNextAttribute())
                                    {
                                        if (xr.Name == "ID")
                                        {
                                            if (parteme.Sense != null)
                                                throw new Exception("Attempting to add multiple senses for a parteme.");

                                            var sense = lemmaBoss.ParentModel.GetSense(Convert.ToInt32(xr.Value));
                                            parteme.Sense = sense;
                                        }
                                    }

                                    break;

                                default:
                                    // Unknown elements are skipped with DiscardFromXML when no
                                    // context is given, and rejected when one is.
                                    if (context == null)
                                        parteme.DiscardFromXML(xr);
                                    else
                                        throw new Exception("Illegal XML");
                                    break;
                            }

                            break;

                        case XmlNodeType.EndElement:
                            // End of element
                            isEmptyelement = true;
                            break;
                    }
                }

                // Deferred assignment: the collections become visible on the parteme only after
                // every child has been read.
                if (tagList.Count > 0)
                    parteme.AddTagsBlindly(tagList);

                if (irregulars != null && irregulars.Count > 0)
                    parteme.Irregulars = irregulars.ToArray();

                if (phonologies != null && phonologies.Count > 0)
                    parteme.Phonologies = phonologies.ToArray();

                if (lexemes.Count > 0)
                    parteme.Lexemes = lexemes.ToArray();
            }
            catch (Exception ex)
            {
                // (Code doesn't reach here unless a parsing exception occurs in this parteme)
                // Something went wrong. We'll catch where we are, add some Brevity-specific
                // information, and rethrow to have a slightly more skillful message up the chain
                string errorMessage = String.Format("Parteme: {0}\r\nXML Line: {1}", parteme.ID, xr.LineNumber);
                // Wraps the original exception as the inner exception, so its stack and message
                // stay available up the chain.
                throw new Exception(errorMessage, ex);
            }

            if (parteme.HasPhonologies && context != null) // No need to resolve on model load
                parteme.ResolvePhonologyLexemes(lemmaBoss);

            return parteme;
        }

        /// <summary>
        /// Field order and version gates must mirror LoadFromBinary exactly: Qualifier from version
        /// 13, phonologies from 16, and the legacy sense block below 14. Counts are written as
        /// 16-bit values.
        /// </summary>
        public void SaveToBinary(BinaryWriter bw, int version, SerializationContext context)
        {
            SaveCommonToBinary(bw, version, context);

            bw.Write((uint)this.POS);
            if (version >= 13)
                bw.Write((uint)this.Qualifier);
            bw.Write(this.Frequency);

            bw.Write((short)this.IrregularCount);
            if (this.HasIrregulars)
            {
                foreach (var irregular in this.Irregulars)
                {
                    irregular.SaveToBinary(bw, version);
                }
            }

            if (version >= 16)
            {
                bw.Write((short)this.PhonologyCount);
                if (this.HasPhonologies)
                {
                    foreach (Phonology phonology in this.Phonologies)
                    {
                        phonology.SaveToBinary(bw, version);
                    }
                }
            }

            // Writes an empty lexeme count so the layout stays readable by LoadFromBinary.
            if (context.SkipLexemeList)
            {
                bw.Write((short)0);
            }
            else
            {
                int lexemeCount = LexemeCount;
                // The count goes before the entries, so flagged lexemes are counted in one pass
                // and written in a second pass under the same filter.
                if (context.SkipUnflaggedTokens && lexemeCount > 0)
                {
                    lexemeCount = 0;
                    foreach (Lexeme lexeme in Lexemes)
                    {
                        if (lexeme.IsFlagged)
                            lexemeCount++;
                    }                    
                }

                bw.Write((short)lexemeCount);

                if (lexemeCount > 0)
                {
                    foreach (Lexeme lexeme in this.Lexemes)
                    {
                        if (context.SkipUnflaggedTokens == false || lexeme.IsFlagged)
                            lexeme.SaveToBinary(bw, version, context);
                    }
                }
            }

            // We no longer allow multiple senses per parteme but we have to do this for compatibility

            if (version < 14)
            {
                // Legacy layout: a count of 0 or 1, followed by the sense ID only when the count
                // is 1.
                if (this.Sense == null)
                {
                    bw.Write((short)0);
                }
                else
                {
                    bw.Write((short)1);
                }

                if (this.Sense != null)
                    bw.Write(this.Sense.ID);
            }

            // Tags always come last.
            TagBoss.SaveTagsToBinary(bw, version, Tags, context);
        }

        /// <summary>
        /// Reads what SaveToBinary wrote, for the same version. Lexemes are registered with the
        /// LemmaBoss as they load, and phonology lexemes are resolved only once all lexemes exist.
        /// </summary>
        public void LoadFromBinary(BinaryReader br, int version, LemmaBoss lemmaBoss, SerializationContext context)
        {
            using (context.BinaryLoadProfiler?.Track("parteme.common"))
                LoadCommonFromBinary(br, version, context);
            POS = (PartOfSpeech)br.ReadUInt32();
            if (version >= 13)
                Qualifier = (QualifierEnum)br.ReadUInt32();
            Frequency = br.ReadInt32();

            // Read as signed 16-bit, so any value of zero or below leaves Irregulars untouched.
            int irregularCount = br.ReadInt16();
            if (irregularCount > 0)
            {
                using (context.BinaryLoadProfiler?.Track("parteme.irregulars"))
                {
                    this.Irregulars = new Irregular[irregularCount];
                    for (int i = 0; i < irregularCount; i++)
                    {
                        // Created empty and then filled entirely from the stream.
                        Irregular irregular = new Irregular(null, null);
                        irregular.LoadFromBinary(br, version);
                        this.Irregulars[i] = irregular;
                    }
                }
            }

            // Earliest DBs don't have phonology-by-inflection support, and now lexemes ahve their own pronunciations anyway,
            // so phonology never really took off.
            if (version >= 16)
            {
                int phonologyCount = br.ReadInt16();
                if (phonologyCount > 0)
                {
                    using (context.BinaryLoadProfiler?.Track("parteme.phonologies"))
                    {
                        this.Phonologies = new Phonology[phonologyCount];
                        for (int i = 0; i < phonologyCount; i++)
                        {
                            Phonology phonology = new Phonology();
                            phonology.LoadFromBinary(br, version);
                            this.Phonologies[i] = phonology;
                        }
                    }
                }
            }

            int lexemeCount = br.ReadInt16();
            if (lexemeCount > 0)
            {
                using (context.BinaryLoadProfiler?.Track("parteme.lexemes"))
                {
                    this.Lexemes = new Lexeme[lexemeCount];
                    for (int i = 0; i < lexemeCount; i++)
                    {
                        Lexeme lexeme = new Lexeme(0, ParentModel);
                        // The parent is set before LoadFromBinary runs.
                        lexeme.ParentParteme = this;
                        lexeme.LoadFromBinary(br, version, context);

                        lemmaBoss.AddLexemeBlindly(lexeme);

                        this.Lexemes[i] = lexeme;
                    }
                }
            }

            // We no longer allow multiple senses per parteme but we have to do this for compatibility
            if (version < 14)
            {
                using (context.BinaryLoadProfiler?.Track("parteme.legacy-sense"))
                {
                    // A legacy stream with more than one sense is rejected rather than keeping
                    // only one.
                    var senseCount = br.ReadInt16();
                    if (senseCount > 1)
                        throw new InvalidOperationException("Attempting to load multiple senses for a parteme.");

                    if (senseCount == 1)
                    {
                        var senseID = br.ReadInt32();
                        this.Sense = ParentModel.GetSense(senseID);
                    }
                }
            }

            using (context.BinaryLoadProfiler?.Track("parteme.tags"))
                Tags = ParentModel.TagBoss.LoadTagsFromBinary(br, version, context);

            // Phonologies may name lexemes by ID, so they are resolved only after the lexeme array
            // above is filled.
            if (HasPhonologies)
            {
                using (context.BinaryLoadProfiler?.Track("parteme.resolve"))
                    ResolvePhonologyLexemes(lemmaBoss);
            }
        }

        /// <summary>
        /// Merges another parteme into this one. Token-level data comes first. Then each incoming
        /// irregular or phonology is added unless an IsEqual entry of the same literal inflection
        /// type already exists. Added objects are shared with newParteme by reference, not copied.
        /// </summary>
        public void ImportNewPartemeInfo(Parteme newParteme, List<Tag> tagExclusionList, List<Tag> tagInclusionList, LemmaBoss lemmaBoss)
        {
            Parteme parteme = this;

            ImportNewTokenInfo(newParteme, tagExclusionList, tagInclusionList);

            if (newParteme.HasIrregulars)
            {
                // The index is cleared only if there were entries, but it is rebuilt whenever any
                // were imported.
                if (parteme.HasIrregulars)
                    lemmaBoss.UnindexPartemeIrregulars(parteme, true);

                foreach (Irregular modelIrregular in newParteme.Irregulars)
                {
                    // Find at least one matching irregular with the same InflectionType
                    //
                    // It is *possible* for multiple irregulars (of the same InflectionType) to exist for
                    // a given inflection type if they have different StemReplacements. However, we don't
                    // alter generic irregulars or check them as part of sound-change-flag-checking!=
                    //
                    // See some stuff below about InflectionTypes and irregulars in Language.cs
                    bool matchingIrregularFound = false;
                    List<Irregular> irregulars = parteme.GetLiteralIrregularList(modelIrregular.InflectionType);
                    if (irregulars != null && irregulars.Count > 0)
                    {
                        foreach (Irregular irregular in irregulars)
                        {
                            if (modelIrregular.IsEqual(irregular))
                            {
                                matchingIrregularFound = true;
                                break;
                            }
                        }
                    }

                    if (!matchingIrregularFound)
                        parteme.AddIrregular(modelIrregular);
                }

                lemmaBoss.IndexPartemeIrregulars(parteme);
            }


            if (newParteme.HasPhonologies)
            {
                if (parteme.HasPhonologies)
                    lemmaBoss.UnindexPartemePhonologies(parteme, true);

                foreach (Phonology modelPhonology in newParteme.Phonologies)
                {
                    bool matchingPhonologyFound = false;
                    var phonologies = parteme.GetLiteralPhonologyList(modelPhonology.InflectionType);
                    if (phonologies != null && phonologies.Count > 0)
                    {
                        foreach (Phonology phon in phonologies)
                        {
                            if (modelPhonology.IsEqual(phon))
                            {
                                matchingPhonologyFound = true;
                                break;
                            }
                        }
                    }

                    if (!matchingPhonologyFound)
                        parteme.AddPhonology(modelPhonology);
                }

                // Newly added phonologies may still carry placeholder lexemes, so they are
                // resolved before the parteme is indexed again.
                parteme.ResolvePhonologyLexemes(lemmaBoss);
                lemmaBoss.IndexPartemePhonologies(parteme);
            }
        }

        /// <summary>
        /// Replaces each placeholder Lexeme on a phonology with this parteme's lexeme of the same
        /// ID. A miss logs a warning and leaves the reference null. Any placeholder processed,
        /// found or not, sets IsHeteronym.
        /// </summary>
        public void ResolvePhonologyLexemes(LemmaBoss lemmaBoss)
        {
            if (!HasPhonologies)
                return;

            foreach (Phonology transcription in Phonologies)
            {
                if (transcription.Lexeme != null && transcription.Lexeme.IsPlaceholder)
                {
                    transcription.Lexeme = GetLexemeFromID(transcription.Lexeme.ID);
                    if (transcription.Lexeme == null)
                        lemmaBoss.ParentModel.Logger.LogWarning("Couldn't find matching phonology lexeme for {Parteme}: {Phonology}", $"{Type} {Lemma}-{POS}", transcription.ToString());

                    SetFlag(TokenFlagsEnum.IsHeteronym, true);
                }
            }
        }

        /// <summary>
        /// True when the two values share at least one bit, so a parteme carrying two
        /// part-of-speech bits matches a query for either one.
        /// </summary>
        public bool MatchesPOS(PartOfSpeech pos)
        {
            return (this.POS & pos) != 0;
        }

        /// <summary>
        /// Anything matches every parteme. Equality is tested before the bit test, so identical
        /// values match even when their bitwise AND is zero.
        /// </summary>
        public bool MatchesQualifier(QualifierEnum qualifier)
        {
            if (qualifier == QualifierEnum.Anything)
                return true;

            if (qualifier == this.Qualifier)
                return true;

            return (this.Qualifier & qualifier) != 0;
        }

        /// <summary>
        /// Returns this lexeme's share of the parteme frequency, never 0. A single lexeme gets the
        /// whole Frequency. A normalized parteme uses the lexeme's own value, or 1 if that is 0.
        /// </summary>
        public int GetRawLexemeFrequency(Lexeme targetLexeme)
        {
            if (LexemeCount == 1)
                return Frequency;

            if (IsNormalized)
            {
                if (targetLexeme.Frequency != 0)
                    return targetLexeme.Frequency;

                return 1;
            }

            int totalLexemeFrequency = 0;
            foreach (Lexeme lexeme in Lexemes)
                totalLexemeFrequency += lexeme.Frequency;

            // If the lexeme values already add up to the parteme total, they are used as they
            // stand.
            if (totalLexemeFrequency == Frequency)
                return targetLexeme.Frequency;

            int rawLexemeFrequency = 0;
            // Example: Frequency 100 with lexemes 3 and 1 gives 100 * 3 / 4 = 75 for the first. If
            // all lexeme values are 0 with three lexemes, each gets 100 / 3 = 33 by integer
            // division.
            if (totalLexemeFrequency == 0)
                rawLexemeFrequency = Frequency / LexemeCount;
            else
                rawLexemeFrequency = Frequency * targetLexeme.Frequency / totalLexemeFrequency;

            // Integer division can round down to 0, and that case is raised to 1.
            if (rawLexemeFrequency != 0)
                return rawLexemeFrequency;

            return 1;
        }

        /// <summary>
        /// Returns the first lexeme with the ID, or null. ResolvePhonologyLexemes relies on this to
        /// swap out placeholders.
        /// </summary>
        public Lexeme GetLexemeFromID(int lexemeID)
        {
            if (LexemeCount == 0)
                return null;

            foreach (Lexeme lexeme in Lexemes)
            {
                if (lexeme.ID == lexemeID)
                    return lexeme;
            }

            return null;
        }

        /// <summary>
        /// Matches on the sense ID; GetLexemeFromSense below compares the sense reference instead.
        /// </summary>
        public Lexeme GetLexemeFromSenseID(int senseID)
        {
            if (LexemeCount == 0)
                return null;

            foreach (Lexeme lexeme in Lexemes)
            {
                if (lexeme.Sense != null && lexeme.Sense.ID == senseID)
                    return lexeme;
            }

            return null;
        }

        public Lexeme GetLexemeFromSense(Sense sense)
        {
            if (LexemeCount == 0)
                return null;

            foreach (Lexeme lexeme in Lexemes)
            {
                if (lexeme.Sense == sense)
                    return lexeme;
            }

            return null;
        }

        public bool HasLexemeByID(int localLexemeID)
        {
            if (LexemeCount == 0)
                return false;

            foreach (Lexeme lexeme in Lexemes)
            {
                if (lexeme.ID == localLexemeID)
                    return true;
            }

            return false;
        }

        public void SortLexemes()
        {
            if (LexemeCount == 0)
                return;

            // Array.Sort is not stable, so lexemes the comparer ranks equal may change relative
            // order.
            Array.Sort(Lexemes, Lexeme.CompareByFrequencyThenSymbolIDThenSenseID);
        }

        /// <summary>
        /// Tidies irregulars and phonologies when there are two or more, moves the first sense-less
        /// lexeme to the end, normalizes every lexeme, and finishes with the base Lexeme
        /// normalization.
        /// </summary>
        public void Normalize(Language language)
        {
            if (IrregularCount > 1)
                Irregulars = Irregular.NormalizeIrregulars(Irregulars);

            if (PhonologyCount > 1)
                Phonologies = Phonology.NormalizePhonologies(Phonologies);

            if (LexemeCount > 1)
            {
                Lexeme? implicitlyCanonicalLexeme = ImplicitlyCanonicalLexeme;
                if (implicitlyCanonicalLexeme != null)
                {
                    int defaultLexemeIndex = Array.IndexOf(Lexemes, implicitlyCanonicalLexeme);
                    // Skipped when that lexeme is already last. Example: [A with sense, B without,
                    // C with sense] becomes [A, C, B].
                    if (defaultLexemeIndex >= 0 && defaultLexemeIndex < Lexemes.Length - 1)
                    {
                        Lexeme[] newLexemes = Lexemes.RemoveAt(defaultLexemeIndex);
                        Lexemes = [.. newLexemes, implicitlyCanonicalLexeme];
                    }
                }
            }

            if (LexemeCount > 0)
            {
                foreach (Lexeme lexeme in Lexemes)
                    lexeme.Normalize();
            }
            else if (LexemeCount == 0)
            {
                // We could make these too, but we can't do it without a balanced frequency. Not the end of the world
                // to allow these, but unclear if actually needed. Only type people don't need lexemes for is Hyphen,
                // which just prints raw text of the default lemma, and Unique, which is *used* to create senses...
                Console.WriteLine($"{language.EnglishName} {this.Lemma}");
            }

            base.Normalize();
        }
    }
}
