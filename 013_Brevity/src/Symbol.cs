/*
 * Symbol is a token that links to an array of Sense objects and caches search labels for each
 * language. The sense array grows or shrinks as a new array on each change, and AddSense and
 * RemoveSense can also update the sense's own list of symbols. XML and binary save and load write
 * sense IDs plus tags. On load, each ID is resolved through the LanguageModel, or becomes a
 * placeholder sense when resolution is skipped or the model has no senses. Label queries combine
 * labels from senses, lexemes and the symbol's own simple labels, and fall back to safety labels.
 * GetSearchLabels and HasSearchCapital return data only after SetSearchLabels has filled the
 * caches.
 */
using System.Xml;
using Brevity.Diagnostics;

namespace Brevity;
public class Symbol : Token, IComparable<Symbol>
{
    /// <summary>
    /// Indexed by Language.SymbolIndex, one slot per language passed to SetSearchLabels. It is set
    /// to null when no language produced labels.
    /// </summary>
    private string[][] _allSearchLabels;
    /// <summary>
    /// Parallel to _allSearchLabels. An entry is true when a label in that language contained
    /// uppercase, or changed when it was lowercased.
    /// </summary>
    private bool[] _hasSearchCapitals;

    public Sense[] Senses { get; set; }
    public string[] SoloSearchLabels { get; set; }
    public SearchResult BestResult { get; set; }

    public int SenseCount
    {
        get
        {
            return Senses == null ? 0 : Senses.Length;
        }
    }

    public Sense DefaultSense
    {
        get
        {
            return Senses == null || Senses.Length == 0 ? null : Senses[0];
        }
    }

    /// <summary>
    /// Returns the first sense whose IsViable is true, or null when there are no senses or none is
    /// viable.
    /// </summary>
    public Sense DefaultViableSense
    {
        get
        {
            if (SenseCount == 0)
                return null;
            foreach (Sense def in Senses)
            {
                if (def.IsViable)
                    return def;
            }
            return null;
        }
    }

    public bool HasAnyLibraryTag
    {
        get { return HasTagClass("Library"); }
    }
    public Symbol(int id) : this(id, null) { }
    public Symbol(int id, LanguageModel model)
    {
        ID = id;
        ParentModel = model;
    }

    /// <summary>
    /// Returns null rather than throwing when there are no senses or the index is past the end.
    /// </summary>
    public Sense GetSense(int index)
    {
        if (Senses == null || index >= Senses.Length)
            return null;
        return Senses[index];
    }

    /// <summary>
    /// A null sense is ignored. With reciprocity, the sense is given this symbol, and false is
    /// passed so that the sense does not call back. A sense whose ID is already present replaces
    /// that entry in place. Otherwise the array is copied into one a slot longer: two senses become
    /// a length-3 array with the new sense at index 2.
    /// </summary>
    public void AddSense(Sense sense, bool ensureReciprocity)
    {
        if (sense == null)
            return;
        if (ensureReciprocity)
        {
            if (!sense.HasSymbol(this))
                sense.AddSymbol(this, false);
        }

        if (ReplaceSenseByID(sense))
            return;

        if (Senses == null)
        {
            Senses = new Sense[1];
        }
        else
        {
            var oldSenses = Senses;
            Senses = new Sense[Senses.Length + 1];
            Array.Copy(oldSenses, Senses, oldSenses.Length);
        }
        Senses[Senses.Length - 1] = sense;
    }
    /// <summary>
    /// Orders symbols by ID alone, ascending; labels and senses play no part.
    /// </summary>
    public int CompareTo(Symbol symbol)
    {
        if (ID < symbol.ID)
            return -1;
        if (ID > symbol.ID)
            return 1;
        return 0;
    }
    /// <summary>
    /// Writes the short or verbose element and attribute names, as the context selects. Senses
    /// become one comma-separated ID list, such as IDs 4 and 9 giving "4,9".
    /// </summary>
    public void SaveToXML(XmlWriter xw, SerializationContext context)
    {
        if (context.UseVerboseNames)
            xw.WriteStartElement("Symbol");
        else
            xw.WriteStartElement("S");
        SaveCommonToXML(xw, context);
        if (SenseCount > 0)
        {
            // When both skip flags are set, only flagged senses are listed, and the attribute is
            // left out if none are flagged.
            if (context.SkipUnflaggedTokens && context.SkipInternalUnflaggedTokens)
            {
                string sensesString = null;
                foreach (Sense sense in Senses)
                {
                    if (sense.IsFlagged)
                    {
                        if (sensesString == null)
                            sensesString = string.Format("{0}", sense.ID);
                        else
                            sensesString = string.Format("{0},{1}", sensesString, sense.ID);
                    }
                }
                if (sensesString != null)
                {
                    if (context.UseVerboseNames)
                        xw.WriteAttributeString("Senses", sensesString.ToString());
                    else
                        xw.WriteAttributeString("Ss", sensesString.ToString());
                }
            }
            else
            {
                int senseID = Senses[0].ID;
                string sensesString = senseID.ToString();
                for (int i = 1; i < Senses.Length; i++)
                    sensesString = string.Format("{0},{1}", sensesString, Senses[i].ID);
                if (context.UseVerboseNames)
                    xw.WriteAttributeString("Senses", sensesString.ToString());
                else
                    xw.WriteAttributeString("Ss", sensesString.ToString());
            }
        }
        if (TagCount > 0)
            TagBoss.SaveTagsGroupToXML(xw, Tags, context);
        xw.WriteEndElement();
    }
    /// <summary>
    /// Reads the attributes first, then child elements, until the symbol's end element. The Label
    /// attribute fills SafetyLabel, and Flags are ORed into the existing flags.
    /// </summary>
    public static Symbol LoadFromXML(XmlTextReader xr, LanguageModel model, SerializationContext context)
    {
        Symbol symbol = new Symbol(0);
        try
        {
            List<Sense> senseList = new List<Sense>();
            List<Tag> tagList = new List<Tag>();
            bool isClosed = xr.IsEmptyElement;
            string name;
            while (xr.MoveToNextAttribute())
            {
                name = xr.Name;
                switch (name)
                {
                    case "ID":
                        symbol.ID = Convert.ToInt32(xr.Value);
                        break;
                    case "Label":
                    case "L":
                        symbol.SafetyLabel = xr.Value;
                        break;
                    case "Flags":
                    case "F":
                        symbol.Flags = symbol.Flags | (TokenFlagsEnum)Convert.ToUInt32(xr.Value);
                        break;
                    case "Ss":
                    case "Senses":
                        {
                            var senses = xr.Value.Split(',');
                            for (int i = 0; i < senses.Length; i++)
                            {
                                string senseString = senses[i];
                                // When senses are not resolved, each ID becomes a placeholder
                                // sense carrying only the ID, so later code can tell it from a
                                // real model sense.
                                if (context.SkipSenseResolution || model.HasSenses == false)
                                {
                                    Sense sense = new Sense(Convert.ToInt32(senseString), model);
                                    sense.IsPlaceholder = true;
                                    senseList.Add(sense);
                                }
                                else
                                {
                                    Sense sense = model.GetSense(Convert.ToInt32(senseString));
                                    if (sense != null) // Silently drop references to bogus senses; they are almost certainly obsolete.
                                        senseList.Add(sense);
                                }
                            }
                        }
                        break;
                    case "Ts":
                    case "Tags":
                        {
                            var tags = xr.Value.Split(',');
                            for (int i = 0; i < tags.Length; i++)
                            {
                                string tagString = tags[i];
                                // Each comma-separated piece is a composite tag string that
                                // TagBoss parses on its own.
                                Tag tag = model.TagBoss.LoadTagFromXMLAttributeComposite(tagString, TagTypeEnum.Generic, context);
                                tagList.Add(tag);
                            }
                        }
                        break;
                }
            }
            // An empty element starts closed, so no child nodes are read. Otherwise reading stops
            // at the first end element or at the end of the stream.
            while (!isClosed)
            {
                if (xr.Read())
                {
                    switch (xr.NodeType)
                    {
                        case XmlNodeType.Element:
                            name = xr.Name;
                            switch (name)
                            {
                                case "Tags":
                                case "Ts":
                                    // A Tags group replaces symbol.Tags directly. Tags from
                                    // attributes and single Tag elements go to tagList and are
                                    // added after the loop.
                                    symbol.Tags = model.TagBoss.LoadTagsFromXML(xr, TagTypeEnum.Generic, context);
                                    break;
                                case "Tag":
                                case "T":
                                    Tag tag = model.TagBoss.LoadTagFromXML(xr, TagTypeEnum.Generic, context);
                                    tagList.Add(tag);
                                    break;
                            }
                            break;
                        case XmlNodeType.EndElement:
                            isClosed = true;
                            break;
                    }
                }
                else
                    break;
            }
            if (tagList.Count > 0)
                symbol.AddTagsBlindly(tagList);
            // Senses are assigned only when at least one was read or resolved; an empty list
            // leaves Senses null.
            if (senseList.Count > 0)
                symbol.Senses = senseList.ToArray();
        }
        catch (Exception ex)
        {
            // Rethrows with the symbol ID and the XML line number added. The ID is 0 if the
            // failure came before the ID attribute was read.
            string s = string.Format("Symbol: {0}\r\nXML Line: {1}", symbol.ID, xr.LineNumber);
            throw new Exception(s, ex);
        }
        return symbol;
    }
    /// <summary>
    /// The layout is the common token data, then a 16-bit sense count, then one 32-bit ID per
    /// sense, then the tags. LoadFromBinary reads exactly as many IDs as the count, so the count
    /// and the IDs written must agree.
    /// </summary>
    public void SaveToBinary(BinaryWriter bw, int version, SerializationContext context)
    {
        SaveCommonToBinary(bw, version, context);
        int senseCount = SenseCount;
        // With both skip flags set, the count covers flagged senses only.
        if (context.SkipUnflaggedTokens && context.SkipInternalUnflaggedTokens && senseCount > 0)
        {
            senseCount = 0;
            foreach (Sense sense in Senses)
            {
                if (sense.IsFlagged)
                    senseCount++;
            }
        }
        bw.Write((short)senseCount);
        if (senseCount > 0)
        { 
            // Every ID is written when either include flag is set; otherwise only flagged senses
            // are written.
            bool includeAll = context.IncludeUnflaggedTokens || context.IncludeInternalUnflaggedTokens;
            foreach (Sense sense in Senses)
            {
                if (includeAll || sense.IsFlagged)
                    bw.Write(sense.ID);
            }
        }
        TagBoss.SaveTagsToBinary(bw, version, Tags, context);
    }
    /// <summary>
    /// Mirrors SaveToBinary field for field. Each profiler scope is optional and is skipped when no
    /// profiler is set.
    /// </summary>
    public void LoadFromBinary(BinaryReader br, int version, SerializationContext context)
    {
        using (context.BinaryLoadProfiler?.Track("symbol.common"))
            LoadCommonFromBinary(br, version, context);

        int senseCount = br.ReadInt16();
        if (senseCount > 0)
        {
            using (context.BinaryLoadProfiler?.Track("symbol.senses"))
            {
                Senses = new Sense[senseCount];
                for (int i = 0; i < senseCount; i++)
                {
                    int senseID = br.ReadInt32();
                    // This uses the same placeholder rule as the XML loader: an unresolved ID
                    // becomes a placeholder sense bound to ParentModel.
                    if (context.SkipSenseResolution || ParentModel.HasSenses == false)
                    {
                        Senses[i] = new Sense(senseID, ParentModel);
                        Senses[i].IsPlaceholder = true;
                    }
                    else
                    {
                        Senses[i] = ParentModel.GetSense(senseID);
                    }
                }
            }
        }
        // Files before version 5 store two tag groups. The first is read as library tags and the
        // second as regular tags. The merged result puts the regular tags first and appends the
        // library tags, and either group may be null.
        if (version < 5)
        {
            using var scope = context.BinaryLoadProfiler?.Track("symbol.tags.legacy");
            var libTags = ParentModel.TagBoss.LoadTagsFromBinary(br, version, context);
            Tags = ParentModel.TagBoss.LoadTagsFromBinary(br, version, context);
            if (Tags == null)
            {
                Tags = libTags;
            }
            else
            {
                List<Tag> tagList = new List<Tag>(Tags);
                if (libTags != null)
                    tagList.AddRange(libTags);
                Tags = tagList.ToArray();
            }
        }
        else
        {
            using var scope = context.BinaryLoadProfiler?.Track("symbol.tags");
            Tags = ParentModel.TagBoss.LoadTagsFromBinary(br, version, context);
        }
    }

    /// <summary>
    /// Pads the ID to five digits, so ID 42 with label "run" prints as "00042 run".
    /// </summary>
    public override string ToString()
    {
        return string.Format("{0:00000} {1}", ID, SafetyLabel);
    }

    /// <summary>
    /// A value tag whose value is "!NULL!" marks a tag for deletion. Its core is removed from this
    /// symbol, and the tag is removed from the incoming symbol so the token import does not copy it
    /// back. Incoming senses are then merged.
    /// </summary>
    public void ImportNewSymbolInfo(Symbol symbol, List<Tag> tagExclusionList, List<Tag> tagInclusionList)
    {
        if (symbol.TagCount > 0)
        {
            List<Tag> droppedTagList = new List<Tag>();
            foreach (Tag tag in symbol.Tags)
            {
                if (tag is ValueTag && tag.Value == "!NULL!")
                    droppedTagList.Add(tag);
            }
            foreach (Tag tag in droppedTagList)
            {
                RemoveTagCore(tag.TagCore);
                symbol.RemoveLiteralTag(tag);
            }
        }
        ImportNewTokenInfo(symbol, tagExclusionList, tagInclusionList);
        // Merge senses
        if (symbol.Senses != null)
        {
            // With no senses of its own, this symbol takes the incoming array instance itself.
            // Otherwise incoming senses are appended when List.Contains does not already find
            // them.
            if (Senses == null)
                Senses = symbol.Senses;
            else
            {
                List<Sense> senseList = new List<Sense>(Senses);
                foreach (var sense in symbol.Senses)
                {
                    if (!senseList.Contains(sense))
                        senseList.Add(sense);
                }
                Senses = senseList.ToArray();
            }
        }
    }

    /// <summary>
    /// With reciprocity, this symbol is also removed from the sense's list of symbols, with false
    /// passed so the sense does not call back.
    /// </summary>
    public void RemoveSense(Sense sense, bool ensureReciprocity)
    {
        if (Senses != null && Senses.Length > 0)
            Senses = Senses.Remove(sense);
        if (ensureReciprocity)
        {
            if (sense.Symbols != null && sense.Symbols.Length > 0)
                sense.RemoveSymbol(this, false);
        }
    }

    /// <summary>
    /// Senses is cleared before the back references are removed, and each sense is told with false
    /// so it does not call back into this symbol.
    /// </summary>
    public void RemoveSenses()
    {
        if (Senses != null && Senses.Length > 0)
        {
            var senses = Senses;
            Senses = null;
            foreach (Sense sense in senses.Where(s => s.Symbols != null && s.Symbols.Length > 0))
                sense.RemoveSymbol(this, false);
        }
    }
    /// <summary>
    /// Replaces the first sense whose ID matches and returns true. AddSense relies on this to keep
    /// IDs unique.
    /// </summary>
    public bool ReplaceSenseByID(Sense targetSense)
    {
        Int32 count = SenseCount;
        if (count == 0)
            return false;
        for (Int32 i = 0; i < count; i++)
        {
            if (Senses[i].ID == targetSense.ID)
            {
                Senses[i] = targetSense;
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Matches with the == operator on Sense, whereas HasSenseByID matches on ID only.
    /// </summary>
    public bool HasSense(Sense targetSense)
    {
        Int32 count = SenseCount;
        if (count == 0)
            return false;
        foreach (Sense sense in Senses)
        {
            if (sense == targetSense)
                return true;
        }
        return false;
    }
    public bool HasSenseByID(Int32 targetSenseID)
    {
        Int32 count = SenseCount;
        if (count == 0)
            return false;
        foreach (Sense sense in Senses)
        {
            if (sense.ID == targetSenseID)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Swaps only the first entry that matches oldSense by ==, and returns whether a swap happened.
    /// </summary>
    public bool ReplaceSense(Sense oldSense, Sense newSense)
    {
        Int32 count = SenseCount;
        if (count == 0)
            return false;
        for (Int32 i = 0; i < count; i++)
        {
            if (Senses[i] == oldSense)
            {
                Senses[i] = newSense;
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// The copy gets the same ID and model. CopyFromSymbol gives it fresh placeholder senses rather
    /// than sharing this symbol's Sense objects.
    /// </summary>
    public Symbol MakeCopy()
    {
        Symbol copy = new Symbol(ID, ParentModel);
        copy.CopyFromSymbol(this, true);
        return copy;
    }
    /// <summary>
    /// Each source sense becomes a new placeholder with the same ID. When copySenses is false or
    /// the source has no senses, Senses is set to null.
    /// </summary>
    public void CopyFromSymbol(Symbol sourceSymbol, bool copySenses)
    {
        Symbol symbol = this;
        symbol.CopyFromToken(sourceSymbol);
        if (sourceSymbol.SenseCount > 0 && copySenses)
        {
            symbol.Senses = new Sense[sourceSymbol.Senses.Length];
            for (Int32 i = 0; i < sourceSymbol.Senses.Length; i++)
            {
                symbol.Senses[i] = new Sense(sourceSymbol.Senses[i].ID, ParentModel);
                symbol.Senses[i].IsPlaceholder = true;
            }
        }
        else
        {
            symbol.Senses = null;
        }
    }

    public string GetSenseLabels(string separator, Language language)
    {
        return GetSenseLabels(separator, SenseLabelSortEnum.UseSenseOrder, language);
    }

    public string GetSenseLabels(string separator, SenseLabelSortEnum senseLabelSortType, Language language)
    {
        return string.Join(separator, GetAmalgamatedLabelList(senseLabelSortType, language));
    }

    public bool HasSearchLabels()
    {
        return _allSearchLabels != null;
    }
    /// <summary>
    /// A negative SymbolIndex means the language had no slot when the caches were built, so it
    /// reports no labels.
    /// </summary>
    public bool HasSearchLabels(Language language)
    {
        if (language.SymbolIndex < 0 || _allSearchLabels == null)
            return false;
        return  _allSearchLabels[language.SymbolIndex] != null;
    }
    public bool HasSearchCapital(Language language)
    {
        if (language.SymbolIndex < 0)
            return false;
        return _hasSearchCapitals[language.SymbolIndex];
    }
    public string[] GetSearchLabels(Language language)
    {
        if (language.SymbolIndex < 0 || _allSearchLabels == null)
            return null;
        return _allSearchLabels[language.SymbolIndex];
    }
    /// <summary>
    /// Clears both caches, then allocates one slot per language in the list. The label index
    /// supplies a rented composite label string per language for this symbol's tags, and it is
    /// disposed when the using block ends. Returns whether any language had a non-empty string.
    /// </summary>
    internal bool SetSearchLabels(List<Language> languageList, bool makeLower, LanguageLabelIndex languageLabelIndex, BinaryLoadProfiler? profiler)
    {
        _allSearchLabels = null;
        _hasSearchCapitals = null;
        if (languageList == null || languageList.Count == 0)
            return false;
        _allSearchLabels = new string[languageList.Count][];
        _hasSearchCapitals = new bool[languageList.Count];

        bool hasAnyLabels = false;
        using (var rented = languageLabelIndex.GetCompositeLabelsByLanguage(Tags))
        {
            foreach (var lang in languageList)
            {
                string labelsString = rented[lang.SymbolIndex];
                if (!string.IsNullOrEmpty(labelsString))
                {
                    hasAnyLabels = true;
                    string[] rawLabels;
                    using (profiler?.Track("split"))
                        rawLabels = labelsString.Split("@@@", 100, StringSplitOptions.RemoveEmptyEntries);
                    if (rawLabels.Length > 0)
                    {
                        string[] labels = new string[rawLabels.Length];
                        bool needsLevelTwo = false;
                        // With makeLower, "Cat@@@cat" becomes ["cat","cat"], and the capital flag
                        // is true because "cat" differs from "Cat". Without it, labels are
                        // interned and the flag comes from HasUpper.
                        if (makeLower)
                        {
                            using var normalizeScope = profiler?.Track("makeLower");
                            for (int i = 0; i < rawLabels.Length; i++)
                            {
                                labels[i] = rawLabels[i].ToLower();
                                if (!needsLevelTwo && string.CompareOrdinal(labels[i], rawLabels[i]) != 0)
                                    needsLevelTwo = true;
                            }
                        }
                        else
                        {
                            using var internScope = profiler?.Track("internAndCompare");
                            for (int i = 0; i < rawLabels.Length; i++)
                            {
                                string rawLabel = rawLabels[i];
                                labels[i] = BrevityStringInterning.Intern(rawLabel);
                                if (!needsLevelTwo && rawLabel.HasUpper())
                                    needsLevelTwo = true;
                            }
                        }

                        _allSearchLabels[lang.SymbolIndex] = labels;
                        _hasSearchCapitals[lang.SymbolIndex] = needsLevelTwo;
                    }
                }
            }

            // _hasSearchCapitals stays allocated here; only the label array is dropped.
            if (!hasAnyLabels) // Things are faster without allocating a useless array of nulls.
                _allSearchLabels = null;

            return hasAnyLabels;
        }
    }

    /// <summary>
    /// Builds the single-language label set from the symbol's own simple labels.
    /// HasSoloSearchCapital is true when lowercasing changes any label, whichever branch runs.
    /// Returns false and clears SoloSearchLabels when there are none.
    /// </summary>
    public bool SetSoloSearchLabels(Language language, bool makeLower)
    {
        HasSoloSearchCapital = false;
        var legacyLabels = GetSimpleLabels(language);
        bool hasLabels = legacyLabels.Length > 0;
        if (hasLabels)
        {
            if (makeLower)
            {
                SoloSearchLabels = new string[legacyLabels.Length];
                for (int i = 0; i < legacyLabels.Length; i++)
                {
                    SoloSearchLabels[i] = legacyLabels[i].ToLower();
                    if (!HasSoloSearchCapital && string.CompareOrdinal(SoloSearchLabels[i], legacyLabels[i]) != 0)
                        HasSoloSearchCapital = true;
                }
            }
            else
            {
                SoloSearchLabels = legacyLabels.ToArray();
                HasSoloSearchCapital = legacyLabels.Any(label => string.CompareOrdinal(label, label.ToLower()) != 0);
            }
        }
        else
        {
            SoloSearchLabels = null;
        }
        return hasLabels;
    }

    /// <summary>
    /// True only when the symbol has senses and every sense yields at least one label for this
    /// symbol and language.
    /// </summary>
    public override bool HasAllAmalgamatedSenseLabels(Language language)
    {
        if (SenseCount == 0)
            return false;
        foreach (var sense in Senses)
        {
            if (sense.GetAmalgamatedLabelList(this, language).Count == 0)
                return false;
        }
        return true;
    }

    /// <summary>
    /// True when at least one sense yields a label. A symbol without senses returns false.
    /// </summary>
    public override bool HasSomeAmalgamatedSenseLabels(Language language)
    {
        if (SenseCount == 0)
            return false;
        foreach (var sense in Senses)
        {
            if (sense.GetAmalgamatedLabelList(this, language).Count > 0)
                return true;
        }
        return false;
    }

    public override List<string> GetAmalgamatedLabelList(Language language)
    {
        if (SenseCount == 0)
            return new List<string>();

        return GetAmalgamatedLabelList(SenseLabelSortEnum.UseSenseOrder, language, false);
    }

    public override List<string> GetAmalgamatedLabelList(SenseLabelSortEnum senseLabelSortType, Language language)
    {
        if (SenseCount == 0)
            return new List<string>();
        else
            return GetAmalgamatedLabelList(senseLabelSortType, language, false);
    }
    /// <summary>
    /// Collects each sense's simple labels in sense order. Each sense's labels are checked only
    /// against labels already added from earlier senses, because ToArray runs before AddRange.
    /// Legacy labels are appended when asked for, and then the sort mode is applied.
    /// </summary>
    public List<string> GetAmalgamatedLabelList(SenseLabelSortEnum senseLabelSortType, Language language, bool addLegacyLabels)
	{
        List<string> labelList = new List<string>();

        if (SenseCount == 0)
            return labelList;

        foreach (var sense in Senses)
        {
            var senseLabels = sense.GetSimpleLabels(language).Where(label => labelList.Contains(label) == false).ToArray();
            labelList.AddRange(senseLabels);
        }

        if (addLegacyLabels)
        {
            var legacyLabels = GetSimpleLabels(language);
            if (legacyLabels.Length > 0)
                labelList.AddRange(legacyLabels.Where(legacyLabel => labelList.Contains(legacyLabel) == false));
        }

        // UseLegacyInfo moves the symbol's own labels that are in the list to the front, in legacy
        // order. For example, list [a,b,c] with legacy [c,x] becomes [c,a,b]. With no legacy
        // labels, SafetyLabel moves to the front if it is present and not already first.
        if (senseLabelSortType == SenseLabelSortEnum.UseLegacyInfo)
        {
            List<string> priorityLabelList = new List<string>();
            var legacyLabels = GetSimpleLabels(language);
            if (legacyLabels.Length > 0)
            {
                foreach (var legacyLabel in legacyLabels)
                {
                    if (labelList.Contains(legacyLabel))
                        priorityLabelList.Add(legacyLabel);
                }
            }
            else if (labelList.Contains(SafetyLabel) && labelList[0] != SafetyLabel)
            {
                priorityLabelList.Add(SafetyLabel);
            }
            if (priorityLabelList.Count > 0)
            {
                foreach (var label in labelList)
                {
                    if (!priorityLabelList.Contains(label))
                        priorityLabelList.Add(label);
                }
                labelList = priorityLabelList;
            }
        }
        else if (senseLabelSortType == SenseLabelSortEnum.UseAlphabetic)
        {
            // An ordinal sort compares character codes, so "B" sorts before "a".
            labelList.Sort((s1, s2) => string.CompareOrdinal(s1, s2));
        }
        return labelList;
    }
    public List<Tag> GetAmalgamatedTagList(string compositeName)
    {
        return GetAmalgamatedTagList(ParentModel.TagBoss.GetTagClass(compositeName));
    }
    /// <summary>
    /// The sense array is passed as a Token array, and the result gathers the tags of this class
    /// across all senses.
    /// </summary>
    public List<Tag> GetAmalgamatedTagList(TagClass tagClass)
    {
        Token[] subTokens = Senses;
        return Token.GetAmalgamatedTagList(subTokens, tagClass);
    }

    public List<Tag> GetAmalgamatedCategoryList()
    {
        return GetAmalgamatedTagList(ParentModel.TagBoss.CategoryTagClass);
    }
    public List<Tag> GetAmalgamatedPOSList()
    {
        return GetAmalgamatedTagList(ParentModel.TagBoss.GetTagClass("POS"));
    }
    /// <summary>
    /// Adds every tag core named "???" whose class has Symbol focus and is not the Style class.
    /// </summary>
    public void AddUnknownTags()
    {
        foreach (var pair in ParentModel.TagBoss.TagDictionary)
        {
            TagCore tagCore = pair.Value;
            if (tagCore.TagClass.HasFocus(TagFocusEnum.Symbol))
            {
                if (tagCore.TagClass.Name != "Style" && tagCore.Name == "???")
                    AddTag(tagCore);
            }
        }
    }
    public string GetBestLabel(Language language)
    {
        return GetBestLabel(null, language, false);
    }
    /// <summary>
    /// For a language with senses, it uses the given sense or the default sense. It tries that
    /// sense's default lexeme lemma, then its first lexeme label, then its SafetyLabel. Otherwise
    /// it takes the first simple label of the symbol. SafetyLabel is used only when allowed or the
    /// language is English, and null is returned otherwise.
    /// </summary>
    public string GetBestLabel(Sense defaultSense, Language language, bool allowSafetyLabel)
    {
        if (language.HasSenses)
        {
            if (defaultSense == null)
                defaultSense = DefaultSense;
            if (defaultSense != null)
            {
                if (defaultSense.GetDefaultLexeme(language) != null)
                    return defaultSense.GetDefaultLexeme(language).LemmaFromParteme;
                List<string>  labelList = defaultSense.GetLexemeLabelList(language, true);
                if (labelList.Count > 0)
                    return labelList[0];
                return defaultSense.SafetyLabel;
            }
        }
        var labels = GetSimpleLabels(language);
        if (labels != null && labels.Length > 0)
            return labels[0];
        if (allowSafetyLabel || language.IsEnglish)
            return SafetyLabel;
        else
            return null;
    }

    public Lexeme GetBestLexeme(string label, Language language)
    {
        if (SenseCount == 0)
            return null;

        if (!language.HasSenses)
            return null;

        // An empty label skips the search and takes the default sense's default lexeme.
        if (string.IsNullOrEmpty(label) && DefaultSense != null)
            return DefaultSense.GetDefaultLexeme(language);

        // An exact ordinal match on a lemma or inflected form returns at once. The first
        // case-insensitive match is kept as a fallback, so "paris" finds the lexeme "Paris" only
        // if no exact "paris" exists.
        Lexeme trueMatchButDifferentCase = null;
        foreach (var sense in Senses)
        {
            Lexeme[] lexemes = sense.GetLexemes(language);
            if (lexemes != null && lexemes.Length > 0)
            {
                foreach (var lexeme in lexemes)
                {
                    if (string.CompareOrdinal(lexeme.LemmaFromParteme, label) == 0)
                        return lexeme;

                    if (trueMatchButDifferentCase == null && string.Compare(lexeme.LemmaFromParteme, label, ignoreCase: true) == 0)
                        trueMatchButDifferentCase = lexeme;

                    if (language.HasInflector)
                    {
                        var inflectedFormList = language.LemmaBoss.GetAllInflectedForms(lexeme.ParentParteme);
                        if (inflectedFormList != null && inflectedFormList.Count > 0)
                        {
                            foreach (var inflectedForm in inflectedFormList)
                            {
                                if (string.CompareOrdinal(inflectedForm, label) == 0)
                                        return lexeme;

                                if (trueMatchButDifferentCase == null && string.Compare(inflectedForm, label, ignoreCase: true) == 0)
                                    trueMatchButDifferentCase = lexeme;
                            }
                        }
                    }
                }
            }
        }

        if (trueMatchButDifferentCase != null)
            return trueMatchButDifferentCase;
        else
            return DefaultSense.GetDefaultLexeme(language);
    }
    /// <summary>
    /// For native languages, the given sense's labels come first. Other senses are added when
    /// allowed, or when the given sense gave nothing. Legacy labels not already present are
    /// appended for any language. A native language that still has no labels gets one safety label,
    /// taken from the given sense, then the default sense, then the symbol.
    /// </summary>
    public List<string> GetLabelList(Sense defaultSense, Language language, bool allowOtherSenses)
    {
        List<string> labelList = new List<string>();
        if (language.IsNative)
        {
            if (defaultSense != null)
                defaultSense.SupplementLabelList(labelList, language);
            if (labelList.Count == 0) // Even if we aren't told to allow other senses, if we didn't get anything from the default sense, we really have to do this.
                allowOtherSenses = true;
            if (labelList.Count == 0)
                allowOtherSenses = true;
            if (allowOtherSenses && SenseCount > 0)
            {
                foreach (var sense in Senses)
                {
                    if (sense != defaultSense)
                        sense.SupplementLabelList(labelList, language);
                }
            }
        }
        // Add the legacy stuff.  It might contain some things that haven't been promoted to Lexeme or Parteme
        var legacyLabels = GetSimpleLabels(language).Where(label => labelList.Contains(label) == false);
        labelList.AddRange(legacyLabels);
        if (labelList.Count == 0 && language.IsNative)
        {
            if (defaultSense != null)
                labelList.Add(defaultSense.SafetyLabel);
            else if (DefaultSense != null)
                labelList.Add(DefaultSense.SafetyLabel);
            else
                labelList.Add(SafetyLabel);
        }
        return labelList;
    }

    public bool HasAnyLabels(Sense defaultSense, Language language, bool allowOtherSenses)
    {
        var labelList = GetLabelList(defaultSense, language, allowOtherSenses);
        return labelList.Count > 0;
    }

    public bool HasMultipleLabels(Sense defaultSense, Language language, bool allowOtherSenses)
    {
        var labelList = GetLabelList(defaultSense, language, allowOtherSenses);
        return labelList.Count > 1;
    }

    /// <summary>
    /// Cycles through the labels, always including other senses whatever allowOtherSenses says. For
    /// [a,b,c], "c" wraps to "a". An unknown label, or a list shorter than two, returns
    /// currentLabel unchanged.
    /// </summary>
    public string GetNextLabel(string currentLabel, Sense defaultSense, Language language, bool allowOtherSenses)
    {
        var labelList = GetLabelList(defaultSense, language, true);
        if (labelList.Count < 2)
            return currentLabel;
        // Find the current label in the list
        
        for (int i = 0; i < labelList.Count; i++)
        {
            if (string.Compare(labelList[i], currentLabel)==0)
            {
                if (i + 1 == labelList.Count)
                    return labelList[0];
                else
                    return labelList[i + 1];
            }
        }
        return currentLabel;
    }
    /// <summary>
    /// Sets the flag on the symbol and on every sense. In each listed language, it also sets the
    /// flag on each lexeme of those senses and on the lexeme's parent parteme.
    /// </summary>
    public void FlagRelatedTokens(bool isFlagged, List<Language> senseLanguageList)
    {
        IsFlagged = isFlagged;
        if (SenseCount == 0)
            return;
        foreach (var sense in Senses)
        {
            sense.IsFlagged = isFlagged;
            foreach (Language language in senseLanguageList)
            {
                var lexemeList = sense.GetLexemes(language);
                if (lexemeList != null && lexemeList.Length > 0)
                {
                    foreach (var lexeme in lexemeList)
                    {
                        lexeme.IsFlagged = isFlagged;
                        lexeme.ParentParteme.IsFlagged = isFlagged;
                    }
                }
            }
        }
    }
}
