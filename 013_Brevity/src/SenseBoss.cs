using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Brevity;

/// <summary>
/// Holds every Sense of the parent model in one list kept sorted by ID, so that GetSense can use a
/// binary search and HighestID can read the last entry.
/// </summary>
public class SenseBoss : TokenBoss
    {
    #region Constants

    /// <summary>
    /// New senses made by the parameterless AddSense never get an ID below this floor. On an empty
    /// list the first one gets exactly 60000.
    /// </summary>
    public const int MinimumHighestID = 60000;
    public const int MinimumRequestID = 30000;

    // Used only for import - not for saving/loading
    public const int LowestCustomID = 10000000;

    #endregion
    #region Properties

    public List<Sense> SenseList { get; set; }

    public int HighestSpecifiedID { get; set; }

    #endregion
    #region Virtual Properties

    public override int TokenCount
        {
        get
            {
            return SenseCount;
            }
        }

    #endregion
    #region Synthetic Properties

    public int SenseCount
        {
        get { return SenseList.Count; }
        }

    /// <summary>
    /// This relies on SenseList being sorted by ID. If the list falls out of order, new IDs can
    /// collide with existing ones.
    /// </summary>
    public int HighestID
        {
        get
            {
            if (SenseCount == 0) return 0;
            return SenseList[SenseCount - 1].ID;
            }
        }

    /// <summary>
    /// Returns the current highest ID once it has reached the custom range. Otherwise it returns
    /// 9999999, so that adding one gives the first custom ID, 10000000.
    /// </summary>
    public int HighestCustomID
        {
        get
            {
            if (HighestID >= LowestCustomID) return HighestID;
            return (LowestCustomID - 1);
            }
        }

    #endregion
    #region Constructors

    public SenseBoss(LanguageModel parentModel)
        {
        this.ParentModel = parentModel;
        SenseList = new List<Sense>(20000);
        }

    #endregion
    #region Enumeration

    public IEnumerator<Sense> GetEnumerator()
        {
        foreach (Sense sense in SenseList)
            {
            yield return sense;
            }
        }

    public override IEnumerator<Token> GetTokenEnumerator()
        {
        foreach (Sense sense in SenseList)
            {
            yield return sense;
            }
        }

    #endregion
    #region Primary Methods

    public override List<Token> GetTokenList()
        {
        List<Token> tokenList = new List<Token>(SenseCount);

        foreach (Sense sense in SenseList)
            {
            tokenList.Add(sense);
            }

        return tokenList;
        }

    public Sense GetSense(int senseID)
        {
        // The binary search is only correct while SenseList stays sorted by ID, which AddSense and
        // the load paths maintain.
        return SenseList.BinaryIdSearch(senseID);
        }

    public override Token GetToken(int tokenID)
        {
        return GetSense(tokenID);
        }

    /// <summary>
    /// A negative ID means the sense has none yet, so it gets HighestID + 1 and is appended in
    /// order. A caller-set ID is appended, and the list is re-sorted only when it lands below its
    /// predecessor.
    /// </summary>
    public void AddSense(Sense sense) // existing sense
        {
        if (sense.ID < 0) // if no ID
            {
            sense.ID = HighestID + 1;
            SenseList.Add(sense);
            }
        else
            {
            SenseList.Add(sense);
            // Only the last pair is compared. This is enough because the list was already sorted
            // before the append.
            if (SenseList.Count > 1 && SenseList[SenseList.Count - 2].ID > sense.ID)
                {
                SenseList.Sort(); // force sort if last two not in sequence    
                }
            }

        sense.ParentModel = ParentModel;
        }

    /// <summary>
    /// Skips the order check and the re-sort. Callers must sort afterwards, as both load paths do
    /// with SenseList.Sort().
    /// </summary>
    public void AddSenseBlindly(Sense sense) // existing sense
        {
        SenseList.Add(sense); // you just loaded these from serialized form, so they must be sorted already   
        sense.ParentModel = ParentModel;
        }

    /// <summary>
    /// Creates a fresh sense with a new ID and copies tags and symbols from modelSense. Lexemes are
    /// rebuilt only for English, through the English LemmaBoss, and only when createLexemes is set.
    /// </summary>
    public Sense AddSenseFromModel(Sense modelSense, bool createLexemes)
        {
        Sense sense = AddSense();

        sense.CopyFromToken(modelSense);

        if (modelSense.TagCount > 0)
            {
            sense.CopyTagsFromToken(modelSense);
            }

        // symbols
        if (modelSense.Symbols != null)
            {
            // The array is cloned so the two senses do not share one Symbol array. The Symbol
            // objects themselves stay shared.
            sense.Symbols = (Symbol[])modelSense.Symbols.Clone();

            if (sense.SymbolCount > 0)
                {
                foreach (Symbol symbol in sense.Symbols) // link symbol to sense as well
                    {
                    // Passing false means the sense-to-symbol link already exists here, so only
                    // the symbol's side is added.
                    symbol.AddSense(sense, false);
                    }
                }
            }

        if (createLexemes == false)
            {
            // that's all from model
            return sense;
            }

        // lexemes
        foreach (Language language in ParentModel.CultureBoss.SenseLanguageList)
            {
            if (language.IsEnglish == false)
                {
                continue;
                }

            Lexeme[] modelLexemeArray = modelSense.GetLexemes(language);

            if (modelLexemeArray == null || modelLexemeArray.Length == 0)
                {
                continue;
                }

            Lexeme[] lexemeArray = new Lexeme[modelLexemeArray.Length];

            for (int idx = 0; idx < modelLexemeArray.Length; idx++)
                {
                Lexeme modelLexeme = modelLexemeArray[idx];
                // This finds or creates the lexeme in the target language's LemmaBoss from the
                // model's lemma, POS and qualifier, rather than reusing the model's Lexeme object.
                Lexeme lexeme = language.LemmaBoss.AddLexeme(modelLexeme.LemmaFromParteme, modelLexeme.ParentParteme.POS, modelLexeme.ParentParteme.Qualifier);
                lexeme.AddSense(sense, false, language); // link lexeme to sense as well
                lexemeArray[idx] = lexeme;
                }

            sense.SetLexemes(lexemeArray, language);
            }
        
        return sense;
        }


    public Sense AddSense(List<Symbol> symbolList, List<Lexeme> lexemeList, Language language)
        {
        Sense sense = AddSense(); // implicit language is English    

        if (symbolList != null)
            {
            foreach (Symbol symbol in symbolList)
                {
                sense.AddSymbol(symbol, true);
                }
            }

        if (lexemeList != null)
            {
            foreach (Lexeme lexeme in lexemeList)
                {
                sense.AddLexeme(lexeme, true, language);
                }
            }

        return sense;
        }

    public Sense AddSense() 
        {
        // Because the ID is always -1 here, the branch below always runs.
        Sense sense = new Sense(-1, ParentModel);
        if (sense.ID < 0) // if no ID
            {
            // Example: if HighestID is 12, the new ID is 60000. If HighestID is 60005, the new ID
            // is 60006.
            if (HighestID < MinimumHighestID)
                {
                sense.ID = MinimumHighestID;
                }
            else
                {
                sense.ID = HighestID + 1;
                }

            SenseList.Add(sense);
            }

        return sense;
        }

    /// <summary>
    /// Only drops the list entry. Tags, links and backlinks that point to this sense are left in
    /// place.
    /// </summary>
    public void RemoveSense(Sense sense) // < CAN'T USE WITHOUT A PROXY LINK FOR TAGS, ETC.
        {
        SenseList.Remove(sense);
        }

    /// <summary>
    /// Removes the sense and then repoints every Link tag aimed at it to proxySense. When
    /// proxySense is null, those Link tags are deleted instead.
    /// </summary>
    public void RemoveSense(Sense sense, Sense proxySense)
        {
        // List.BinarySearch depends on both the list order and Sense's comparison.
        int idx = SenseList.BinarySearch(sense);
        if (idx < 0) // not found
            {
            return;
            }

        SenseList.RemoveAt(idx);
        

        // isolate removes backlinks and removes TagSetProxies from other senses
        sense.Isolate(proxySense); // disconnects relations fully, including those going to this Sense

        // find all Links to removed sense and switch to point to proxySense
        TagClass linkTagClass = ParentModel.TagBoss.GetTagClass("Link");
        foreach (Sense testSense in SenseList)
            {
            foreach (Tag tag in testSense.GetTagListFromTagClass(linkTagClass))
                {
                if (tag.LinkID == sense.ID)
                    {
                    if (proxySense != null) // if another sense was provided
                        {
                        LinkTag linkTag = new LinkTag(tag.TagCore, proxySense.ID, tag.TagRelation);
                        // If the sense already holds an identical link to the proxy, retargeting
                        // would create a duplicate, so the old tag is dropped instead.
                        if (testSense.GetTagFromExactTag(linkTag) != null) // if destination link already exists, remove current tag to avoid collision
                            {
                            testSense.RemoveExactTag(tag);
                            }
                        else
                            {
                            tag.LinkID = proxySense.ID;
                            }
                        }
                    else // if not distributing the sense content
                        {
                        testSense.RemoveExactTag(tag);
                        }
                    }
                }
            }
        }

    #endregion
    #region Reifying Lexemes and Symbols // Lexemes and Symbols were probably generated by Senses, but the reverse links aren't there by default - Sense must always link to Lemme; Lemma can *only* link to Sense and Symbol
    // these operations assume that the active Senses have already been cloned from somewhere else, and that you are setting lexemes based on those ones 

    public void ReciprocateSenseToSymbolLinks() 
        {
        foreach (Sense sense in SenseList)
            {
            if (sense.SymbolCount > 0)
                {
                foreach (Symbol symbol in sense.Symbols)
                    {
                    symbol.AddSense(sense, false); // second tells it to reciprocate, which it does - if undo is enabled an operation would be recorded
                    }
                }
            }
        }

    public void ReciprocateSenseToLexemeLinks() 
        {
        foreach (Sense sense in SenseList)
            {
            foreach (Language senseLanguage in ParentModel.CultureBoss.SenseLanguageList)
                {
                Lexeme[] lexemeArray = sense.GetLexemes(senseLanguage);
                if (lexemeArray != null)
                    {
                    foreach (Lexeme lexeme in lexemeArray) 
                        {
                        lexeme.AddSense(sense, false, senseLanguage); // second tells it to reciprocate, which it does - if undo is enabled an operation would be recorded
                        }
                    }
                }
            }
        }

    #endregion

    #region References And Links
    
    /// <summary>
    /// Does nothing when references are turned off or the list is empty.
    /// </summary>
    public override void UpdateReferences()
        {
        if (!ParentModel.TagBoss.UseReferences)
            {
            return;
            }

        if (SenseCount == 0)
            {
            return;
            }
        foreach (Sense sense in SenseList)
            {
            sense.AddReferences(TagReferenceType.Sense);
            }
        }

    /// <summary>
    /// Merges every sense in the list into the first one and removes the others. A null list
    /// returns null, and a single-element list returns that element unchanged. An empty list
    /// throws.
    /// </summary>
    public Sense CombineSenses(List<Sense> senseList)
        {
        // assume senses is n > 0 complete list from superMatrimoniaList, other than the first one, 
        if (senseList == null)
            {
            return null;
            }
        if (senseList.Count < 2)
            {
            return senseList[0]; // if just one in list, we don't need to delete anything, return what we have
            }

        // first clear references in antecedent senses to other senses
        foreach (Sense currentSense in senseList)
            {
            // we should avoid colissions at this point, because senses will have distinct lexemes, so delete anything that references these senses, since they will be removed
            // we can exclusively clear Links, because other sense linkage relations should remain if the sense is graph-connected
            foreach (Tag tag in currentSense.GetTagListFromTagClass(ParentModel.TagBoss.GetTagClass("Link")))
                {
                // Link tags between senses of the same merge group are deleted first. After the
                // merge they would point at removed senses, or at the primary sense itself.
                foreach(Sense potentialSense in senseList)
                    {
                    if (potentialSense.ID == tag.LinkID) // the tag is pointing to a sense in what will be the removed list, so it must be removed too
                        {     
                        currentSense.RemoveLiteralTag(tag); // this time use RemoveLiteral, since it could point to a clashing link
                        // The inner loop stops once the tag is removed, so it is never removed
                        // twice.
                        break; // avoid enumeration collection exception - already removed
                        }
                    }
                }
            }

        Sense primarySense = senseList[0];

        for (int idx = 1; idx < senseList.Count; idx++)
            {
            Sense secondarySense = senseList[idx];

            // merge sense symbols
            if (secondarySense.SymbolCount > 0)
                {
                foreach (Symbol symbol in secondarySense.Symbols)
                    {
                    primarySense.AddSymbol(symbol, true);
                    }
                }

            // get secondary languages
            foreach (Language senseLanguage in ParentModel.CultureBoss.SenseLanguageList)
                {
                Lexeme[] lexemeArray = secondarySense.GetLexemes(senseLanguage);
                if (lexemeArray != null && lexemeArray.Length > 0)
                    {
                    foreach (Lexeme lexeme in lexemeArray) // any link tags are either links from a shared sense to one being combined, or links to a deleted sense
                        {
                        // If the primary sense already has this parteme in this language, the
                        // lexeme is skipped, and it stays with the secondary sense when that sense
                        // is removed.
                        if (primarySense.HasParteme(lexeme.ParentParteme, senseLanguage))
                            {
                            continue; // primary collision avoidance measure
                            }

                        // make certain not to leave lexeme references (since the source lexeme will be removed)
                        secondarySense.RemoveLexemeReference(lexeme, senseLanguage); // < removing the sense reference from the lexemes like this will leave anything linked to it dangling (such as symbols); stripping tag vestiges away below fixes this

                        lexeme.Sense = null; // clear sense property

                        primarySense.AddLexeme(lexeme, true, senseLanguage); // reciprocate here, to set lexeme.Sense later, in case we're stoping at the first lexeme (useful for migration between senses)
                        }
                    }

                // migrate labels - later we will clear them, since addLexeme already sets them if canonical lexeme
                string parentSenseLabel = secondarySense.GetLabels("@@@", senseLanguage);
                primarySense.AddLabels(parentSenseLabel, senseLanguage);
                }

            // merge remaining tags
            if (secondarySense.TagCount > 0)
                {
                foreach (Tag tag in secondarySense.Tags)
                    {
                    // note no need to mess with labels - if we have added labels for another Sense, there must be equivalent labels in this one (failing preemptive standardization, which doesn't hurt);
                    // check if exact duplicates exist in primary sense
                    if (tag.TagCore.TagClass != ParentModel.TagBoss.GetTagClass("Label") &&  (primarySense.GetTagFromExactTag(tag)) == null)
                        {
                        primarySense.AddTag(tag); // copy tags that don't exist already - if duplicates exist, leave the old ones in place
                        }
                    }
                }


            // This must run after the merge, so that remaining Link tags elsewhere get repointed
            // to primarySense.
            RemoveSense(secondarySense, primarySense); // < removes it from the list and calls secondarySense.Isolate(proxySense), which breaks other relations (including backlinks) and removes TagSetProxies in other senses (tag links);
            }

        return primarySense;
        }

    #endregion
    #region IO Operations

    #region XML // load and save methods here operate from the LanguageModel sense boss instance response to XML layer interaction - they are called by LanguageModel.SaveToXML
    /// <summary>
    /// The writer settings come from the context. This means the indentation and the UTF-16 output
    /// encoding follow GetXMLWriterSettings.
    /// </summary>
    public override void SaveToXML(string path, int version, SerializationContext context)
        {
        XmlWriterSettings settings = context.GetXMLWriterSettings();
        using (XmlWriter xw = XmlWriter.Create(path, settings))
            {
            SaveToXML(xw, version, context);
            }
        }

    public override void SaveToXML(XmlWriter xw, int version, SerializationContext context)
        {
        // Labels are disabled only for the duration of this write and enabled again at the end. An
        // exception in between leaves them disabled.
        if (context.OmitSenseLabels)
            {
            DisableSenseLabels();
            }

        xw.WriteStartElement("Senses");
        xw.WriteAttributeString("Storage", context.StorageMethod.ToString());

        if (context.IncludeHighestID)
            {
            if (SenseCount == 0)
                {
                xw.WriteAttributeString("HighestSenseID", "0");
                }
            else
                {
                // The last list entry is taken as the highest ID, which assumes sorted order.
                xw.WriteAttributeString("HighestSenseID", SenseList[SenseList.Count - 1].ID.ToString());
                }
            }

        // save sense language list
        if (version >= 11) // new sense language list
            {
            // With LexemeExportEnum.None, no ISOs attribute is written.
            if (context.LexemeExportType == LexemeExportEnum.All)
                {
                string[] languagekArray = new string[ParentModel.CultureBoss.SenseLanguageList.Count];
                for (int idx = 0; idx < languagekArray.Length; idx++)
                    {
                    languagekArray[idx] = ParentModel.CultureBoss.SenseLanguageList[idx].ISOName;
                    }
                xw.WriteAttributeString("ISOs", String.Join(",", languagekArray));
                }
            else if (context.LexemeExportType == LexemeExportEnum.EnglishOnly)
                {
                xw.WriteAttributeString("ISOs", "en-US");
                }
            }

        if (context.UseKeysForTags)
            {
            ParentModel.TagBoss.SaveKeysToXML(xw, context);
            }

        foreach (Sense sense in SenseList)
            {
            // Unflagged and unmarked filters apply one after another, so a sense must pass both
            // checks to be written.
            if (context.IncludeUnflaggedTokens == false && sense.IsFlagged == false)
                {
                continue;
                }

            if (context.IncludeUnmarkedTokens == false && sense.IsMarked == false)
                {
                continue;
                }

            sense.SaveToXML(xw, context);
            }

        xw.WriteEndElement();

        if (context.OmitSenseLabels)
            {
            EnableSenseLabels();
            }
        }

    public override void Load(string path, SerializationContext context) // whether binary or xml
        {
        // Any extension other than .xml is treated as binary.
        string extension = Path.GetExtension(path).ToLower();
        if (extension == ".xml")
            {
            LoadFromXML(path, context);
            }
        else
            {
            LoadFromBinary(path, 0, context);
            }
        }

    public override void LoadFromXML(string path, SerializationContext context)
        {
        if (File.Exists(path) == false)
            {
            return;
            }

        XmlTextReader xr = new XmlTextReader(path);
        xr.XmlResolver = null;

        LoadFromXML(xr, context);

        xr.Close();
        }

    public void LoadFromXML(XmlTextReader xr, SerializationContext context)
        {
        // The empty-element state is read before attributes are consumed, because moving through
        // attributes changes the reader's position.
        bool isEmptyElement = xr.IsEmptyElement;

        // Tag keys from an earlier load are cleared so Lookup entries in this file cannot mix with
        // old keys.
        ParentModel.TagBoss.ClearKeyDictionary();

        LoadAttributesFromXML(xr, context);

        // The first EndElement reached at this level ends the loop. Sense.LoadFromXML must
        // therefore consume each sense's own end tag.
        while (xr.Read() && isEmptyElement == false)
            {
            switch (xr.NodeType)
                {
                case XmlNodeType.Element:
                    switch (xr.Name)
                        {
                        case "Senses": // outer element
                            LoadAttributesFromXML(xr, context);
                            break;
                        case "S":
                        case "Sense":
                            AddSenseBlindly(Sense.LoadFromXML(xr, ParentModel, context));
                            break;
                        case "L":
                        case "Lookup":
                            ParentModel.TagBoss.LoadKeyFromXML(xr);
                            break;
                        }
                    break;
                case XmlNodeType.EndElement:
                    isEmptyElement = true;
                    break;
                }
            }

        SenseList.TrimExcess();

        // sort senses if not in order
        SenseList.Sort();

        UpdateReferences(); // make back links

        if (context.OmitSenseLabels)
            {
            // Labels are re-enabled because a save with OmitSenseLabels disabled them.
            EnableSenseLabels(); // reenable labels in case they wanted to export again without labels
            }
        }

    /// <summary>
    /// Short and long attribute names are both accepted. Enum.Parse and Convert.ToInt32 throw on
    /// unrecognized values.
    /// </summary>
    public void LoadAttributesFromXML(XmlTextReader xr, SerializationContext context) // instance method, may read information used in fileload event
        {
        while (xr.MoveToNextAttribute()) // Read the attributes.
            {
            switch (xr.Name)
                {
                case "S":
                case "Storage":
                    context.StorageMethod = Enum.Parse<StorageMethodEnum>(xr.Value);
                    break;
                case "HSID": // highest sense ID
                case "HighestSenseID":
                    HighestSpecifiedID = Convert.ToInt32(xr.Value);
                    break;
                case "ISOs": // languages to load - does not include English
                    string[] languageISOArray = xr.Value.Split(',');

                    ParentModel.CultureBoss.SetSenseLanguages(languageISOArray);
                    break;
                }
            }
        }
    #endregion

    #region Binary

    /// <summary>
    /// Streams are closed by hand, not by using blocks, so an exception during the write leaves the
    /// file open.
    /// </summary>
    public override void SaveToBinary(string path, int version, SerializationContext context)
        {
        FileStream fileStream = File.Create(path);
        BinaryWriter binaryWriter = new BinaryWriter(fileStream, context.StringEncoding);
        SaveToBinary(binaryWriter, version, context);
        binaryWriter.Close();
        fileStream.Close();
        }

    public override void SaveToBinary(BinaryWriter bw, int version, SerializationContext context)
        {
        if (context.OmitSenseLabels)
            {
            DisableSenseLabels();
            }

        // Field order here must match LoadFromBinary exactly: version, count, language list
        // (version 11 or later), key flag and keys, then the senses.
        bw.Write(version);

        int exportCount = SenseList.Count;
        // The count must equal the number of senses written below. Both places apply the same
        // flagged filter, because IncludeUnflaggedTokens is the inverse of SkipUnflaggedTokens.
        if (context.SkipUnflaggedTokens)
            {
            exportCount = 0;
            foreach (Sense sense in SenseList)
                {
                if (sense.IsFlagged)
                    {
                    exportCount++;
                    }
                }
            }
        bw.Write(exportCount);

        // save sense language list - used to determine what languages Lexemes are in
        if (version >= 11) // isolang
            {
            if (context.LexemeExportType == LexemeExportEnum.All)
                {
                bw.Write(ParentModel.CultureBoss.SenseLanguageList.Count);
                foreach (Language senseLanguage in ParentModel.CultureBoss.SenseLanguageList)
                    {
                    bw.Write(senseLanguage.ISOName);
                    }
                }
            else if (context.LexemeExportType == LexemeExportEnum.EnglishOnly)
                {
                bw.Write(1); // just English
                bw.Write("en-US");
                }
            else // LexemeExportEnum.None
                {
                // A zero count makes the loader fall back to the default English sense language.
                bw.Write(0);
                // but do not save list (we still need the language for each sense so the Lexemes can figure out what language each of their values is)
                }
            }

        bw.Write(context.UseKeysForTags);
        if (context.UseKeysForTags)
            {
            ParentModel.TagBoss.SaveKeysToBinary(bw, version);
            }

        foreach (Sense sense in SenseList)
            {
            if (context.IncludeUnflaggedTokens || sense.IsFlagged)
                {
                sense.SaveToBinary(bw, version, context);
                }
            }

        if (context.OmitSenseLabels)
            {
            EnableSenseLabels(); // reenable labels in case they wanted to export again without labels
            }
        }

    public override void LoadFromBinary(string path, int minimumVersion, SerializationContext context)
        {
        using (FileStream stream = File.OpenRead(path))
            {
            using (BinaryReader binaryReader = new BinaryReader(stream))
                {
                LoadFromBinary(binaryReader, minimumVersion, context);
                return;
                }
            }
        }

    public override void LoadFromBinary(BinaryReader br, int minimumVersion, SerializationContext context)
        {
        // get version
        int version;
        version = br.ReadInt32();

        // Returns with nothing loaded. The caller gets no exception, and SenseList stays as it
        // was.
        if (version < minimumVersion)
            {
            Console.WriteLine("Symbol file version number below minimum");
            return;
            }

        int senseCount = br.ReadInt32();

        if (version >= 11)
            {
            // load sense language list
            int ISOCount = br.ReadInt32();
            if (ISOCount == 0)
                {
                ParentModel.CultureBoss.SetSenseLanguages(); // if there is nothing there, set the default English language as default
                }
            else
                {
                string[] senseLanguages = new string[ISOCount];
                for (int idx  = 0; idx < ISOCount; idx++)
                    {
                    senseLanguages[idx] = br.ReadString();
                    }
                ParentModel.CultureBoss.SetSenseLanguages(senseLanguages);
                }
            }
        else
            {
            ParentModel.CultureBoss.SetSenseLanguages(); // default to English for early load files
            }

        // read shared keys if necessary
        bool hasSharedTagKeys = br.ReadBoolean();
        ParentModel.TagBoss.ClearKeyDictionary(); // make sure there is nothing preexisting
        if (hasSharedTagKeys)
            {
            ParentModel.TagBoss.LoadKeysFromBinary(br, version);
            }

        // load senses
        SenseList.Capacity = senseCount;
        for (int idx = 0; idx < senseCount; idx++)
            {
            Sense sense = new Sense(0, ParentModel);
            sense.LoadFromBinary(br, version, context);
            AddSenseBlindly(sense); // don't cross link yet
            }

        SenseList.TrimExcess();

        // sort senses if not in order
        SenseList.Sort();
        }

    #endregion

    /// <summary>
    /// Only merges data into senses that already exist with the same ID. Senses in the file with
    /// unknown IDs are ignored.
    /// </summary>
    public override void ImportFromXML(string path, List<Tag> tagExclusionList, List<Tag> tagInclusionList, bool onlyMarkedTokens, SerializationContext context)
        {
        if (File.Exists(path) == false)
            {
            return;
            }

        XmlTextReader xr = new XmlTextReader(path);
        xr.XmlResolver = null;

        while (xr.Read())
            {
            if (xr.NodeType == XmlNodeType.Element && xr.Name == "Sense")
                {
                Sense sense = Sense.LoadFromXML(xr, ParentModel, context);
                Sense targetSense = GetSense(sense.ID); // should be a sense from the host instance
                if (targetSense != null)
                    {
                    if (onlyMarkedTokens == false || targetSense.IsMarked)
                        {
                        targetSense.ImportNewSenseInfo(sense, tagExclusionList, tagInclusionList);
                        }
                    }
                }
            }

        xr.Close();
        }


    #endregion
    #region Serialization Normalization Tasks

    /// <summary>
    /// Replaces placeholder symbols and lexemes with the real objects looked up by ID. Entries that
    /// cannot be found become null, and when removeMissing is set they are dropped.
    /// </summary>
    public override void ResolvePlaceholders(bool checkMarkedOnly, bool removeMissing)
        {
        // point Symbol children in Sense and Symbol objects to relevant Symbol

        SymbolBoss symbolBoss = ParentModel.SymbolBoss;

        foreach (Sense sense in SenseList)
            {
            if (checkMarkedOnly && sense.IsMarked == false)
                {
                continue;
                }

            // The mark is cleared on every sense that gets processed, so a later call with
            // checkMarkedOnly skips it.
            sense.IsMarked = false; // clear mark, ready for next session

            // symbols
            if (sense.SymbolCount > 0)
                {
                int missingCount = 0;
                for (int idx = 0; idx < sense.Symbols.Length; idx++)
                    {
                    if (sense.Symbols[idx].IsPlaceholder)
                        {
                        sense.Symbols[idx] = symbolBoss.GetSymbol(sense.Symbols[idx].ID);
                        if (sense.Symbols[idx] == null)
                            {
                            missingCount++;
                            }
                        }
                    }

                // The non-short-circuit & gives the same result here as &&, because both operands
                // are plain bools.
                if (missingCount > 0 & removeMissing)
                    {
                    List<Symbol> symbolList = new List<Symbol>(sense.Symbols);
                    // Remove deletes one null per call, so the loop repeats until none are left.
                    while (symbolList.Remove(null))
                        {
                        }

                    if (symbolList.Count == 0)
                        {
                        // An empty array becomes null, matching the null checks used for senses
                        // without symbols.
                        sense.Symbols = null;
                        }
                    else
                        {
                        sense.Symbols = symbolList.ToArray();
                        }
                    }
                }

            // lexemes
            foreach (Language senseLanguage in ParentModel.CultureBoss.SenseLanguageList)
                {
                Lexeme[] lexemeArray = sense.GetLexemes(senseLanguage);
                if (lexemeArray != null && lexemeArray.Length > 0)
                    {
                    int missingCount = 0;
                    for (int idx = 0; idx < lexemeArray.Length; idx++)
                        {
                        if (lexemeArray[idx].IsPlaceholder)
                            {
                            // Writing into lexemeArray updates the sense directly only if
                            // GetLexemes returns the sense's own array. The removeMissing branch
                            // stores the result explicitly in either case.
                            lexemeArray[idx] = senseLanguage.LemmaBoss.GetLexeme(lexemeArray[idx].ID);
                            if (lexemeArray[idx] == null)
                                {
                                missingCount++;
                                }
                            }
                        }

                    if (missingCount > 0 & removeMissing)
                        {
                        List<Lexeme> lexemeList = new List<Lexeme>(lexemeArray);
                        while (lexemeList.Remove(null))
                            {
                            }

                        if (lexemeList.Count == 0)
                            {
                            sense.SetLexemes(null, senseLanguage);
                            }
                        else
                            {
                            sense.SetLexemes(lexemeList.ToArray(), senseLanguage);
                            }
                        }
                    }
                }
            }

        HasPlaceholders = false;
        }

    public override void Clear()
        {
        SenseList.Clear();
        }

    public override void Normalize()
        {
        foreach (Sense sense in SenseList)
            {
            sense.Normalize();
            }
        }

    #endregion
    #region Sense Labels

    public bool HasSenseLabels()
        {
        TagClass labelTagClass = ParentModel.TagBoss.GetTagClass("Label");

        foreach (Sense sense in SenseList)
            {
            // Stub senses that hold a SymbolOf link are ignored, so only ordinary senses count as
            // having labels.
            if (sense.HasTagClass(labelTagClass) && sense.GetLinkedToken(TagRelationEnum.SymbolOf) == null) // only get from normal senses, not symbol relation stub senses
                {
                return true;
                }
            }

        return false;
        }

    /// <summary>
    /// Disabling works per TagCore, so it affects every sense at once without removing any tags.
    /// </summary>
    public void DisableSenseLabels()
        {
        foreach (TagCore tagCore in ParentModel.TagBoss.GetTagClass("Label").ChildList)
            {
            tagCore.IsDisabled = true;
            }
        }

    public void EnableSenseLabels()
        {
        foreach (TagCore tagCore in ParentModel.TagBoss.GetTagClass("Label").ChildList)
            {
            tagCore.IsDisabled = false;
            }
        }


    public void RemoveSenseLabels()
        {
        TagClass labelTagClass = ParentModel.TagBoss.GetTagClass("Label");

        foreach(Sense sense in SenseList)
            {
            if (sense.GetLinkedToken(TagRelationEnum.SymbolOf) == null) // only get from normal senses, not symbol relation stub senses
                {
                sense.RemoveTagClass(labelTagClass);
                }
            }
        }

    #endregion
    #region Sense Label Reconstruction

    public void ReconstructSenseLabels(Language language) // note: this function is flawed since Label ordering is not guarenteed based on url ordering in the string - can't just make this assumption
        {
        // this tool takes the existing Lexeme assignments and ORs them together
        // this a database mutation operation, and is most appropriate for a new Sense (non RAM) dataset - old Sense labels are not removed first automatically

        foreach (Sense sense in SenseList)
            {
            if (sense.GetLinkedToken(TagRelationEnum.SymbolOf) == null) // only get from normal senses, not symbol relation stub senses
                {
                sense.SetLabelsFromLexemes(language);
                }
            }
        }

    /// <summary>
    /// When assumeBlankSlate is true, one composite label per language is appended with no
    /// duplicate check, so existing labels of that language stay alongside it. Otherwise each
    /// language goes through SetLabelsFromLexemes.
    /// </summary>
    public void ReconstructSenseLabels(bool assumeBlankSlate) // note: this function is flawed since Label ordering is not guarenteed based on url ordering in the string - can't just make this assumption
        {
        // this tool takes the existing Lexeme assignments and ORs them together
        // this a database mutation operation, and is most appropriate for a new Sense (non RAM) dataset - old Sense labels are not removed first automatically
        // this version is faster because it doesn't enumerate existing labels
        // note that the symbols will remain labeled (with parent lexeme labels), but will need a manual label reconstruction to reflect the actual sense to symbol backlink relations

        // create dictionary of TagCores
        Dictionary<Language, TagCore> tagCoreDictionary = new Dictionary<Language, TagCore>();
        foreach (Language language in ParentModel.CultureBoss.SenseLanguageList)
            {
            string labelString = $"Label:{language.ISOName}";
            TagCore tagCore = ParentModel.TagBoss.GetTagCore(labelString);

            // Dictionary.Add throws if SenseLanguageList has the same Language twice.
            tagCoreDictionary.Add(language, tagCore);

            }

        foreach (Sense sense in SenseList)
            {
            if (sense.GetLinkedToken(TagRelationEnum.SymbolOf) == null) // only get from normal senses, not symbol relation stub senses
                {
                if (assumeBlankSlate)
                    {
                    List<Tag> tagList = new List<Tag>(sense.Tags); // clone (copy) current tag list
                    foreach (Language language in ParentModel.CultureBoss.SenseLanguageList)
                        { // add labels as if they never existed before (we're not checking for labels of that language)
                        string compositeLabel = sense.GetCompositeLabelFromLexemes(language);
                        if (compositeLabel != null)
                            {
                            Tag tag = new ValueTag(tagCoreDictionary[language], compositeLabel);
                            tagList.Add(tag);
                            }
                        }

                    // The count is never zero if the sense already had tags or any label was
                    // added. An empty sense keeps its original Tags.
                    if (tagList.Count > 0)
                        {
                        // replace tags with updated tag list
                        sense.Tags = tagList.ToArray();
                        }
                    }
                else
                    {
                    foreach (Language language in ParentModel.CultureBoss.SenseLanguageList)
                        { // validate existing labels for each language (slower, but doesn't create duplicates where there were existing matching labels)
                        sense.SetLabelsFromLexemes(language);
                        }
                    }
                }
            }
        }

    #endregion
}
