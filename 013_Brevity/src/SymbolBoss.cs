/*
 * Keeps a language model's symbols in one list sorted by ID, which every ID lookup depends on.
 * Loaders append without ordering and then sort. AddSymbol re-sorts only when an ID arrives out of
 * order. SetAllSearchLabels builds each symbol's labels in parallel batches and then drops symbols
 * that produced none. SetSoloSearchLabels builds labels for one language and, optionally, a
 * dictionary from label, or from each word of a label, to symbols; VerifyInflectionRoot queries
 * that dictionary. XML and binary save and load share one layout of a header, optional tag keys,
 * then the symbols.
 */
using System.Xml;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Brevity.Diagnostics;
using static System.Environment;
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;

namespace Brevity;
public class SymbolBoss : TokenBoss
{
  public List<Symbol> SymbolList { get; set; }
  /// <summary>
  /// IDs from this value upward count as custom IDs; HighestCustomID uses it to tell them apart
  /// from built-in IDs.
  /// </summary>
  public const int LowestCustomID = 10000000;
  public DictionaryStyleEnum SearchDictionaryStyle { get; set; }
  public Dictionary< string, List<Symbol >>? SoloSearchDictionary { get; set; }
  public bool AreSearchLabelsLowercase { get; set; }
  public Language? SoloSearchLanguage { get; set; }


  /// <summary>
  /// Only ever set to null here; SetAllSearchLabels clears it so no stale dictionary outlives a
  /// relabel.
  /// </summary>
  private Dictionary< string, List<Symbol >>[]? _allSearchDictionaries;

  public int SymbolCount => SymbolList.Count;

  public override int TokenCount => SymbolCount;

  public int MarkedSymbolCount
  {
    get
    {
      int count = 0;
      foreach (Symbol symbol in this)
      {
        if (symbol.IsMarked)
        {
          count++;
        }
      }
      return count;
    }
  }
  public bool HasSoloSearchDictionary
  {
    get
    {
      return SoloSearchDictionary != null;
    }
  }

  /// <summary>
  /// Reads the last element, so it is correct only while SymbolList is sorted by ID; an empty list
  /// gives 0.
  /// </summary>
  public int HighestID
  {
    get
    {
      if (SymbolCount == 0)
      {
        return 0;
      }
      else
      {
        return SymbolList[SymbolCount - 1].ID;
      }
    }
  }

  /// <summary>
  /// With no custom symbols this is 9999999, so adding 1 gives LowestCustomID as the first custom
  /// ID. Once a custom symbol exists, the highest ID itself is returned.
  /// </summary>
  public int HighestCustomID
  {
    get
    {
      if (HighestID >= LowestCustomID)
      {
        return HighestID;
      }
      else
      {
        return LowestCustomID - 1;
      }
    }
  }

  // Constructors

  public SymbolBoss(LanguageModel parentModel)
  {
    ParentModel = parentModel;
    SymbolList = new List<Symbol>(10000);
    SoloSearchDictionary = null;
    SearchDictionaryStyle = DictionaryStyleEnum.None;
    _allSearchDictionaries = null;
  }

  public IEnumerator<Symbol> GetEnumerator()
  {
    foreach (Symbol symbol in SymbolList)
    {
      yield return symbol;
    }
  }

  public override IEnumerator<Token?> GetTokenEnumerator()
  {
    foreach (Symbol symbol in SymbolList)
    {
      yield return symbol;
    }
  }

  public override List<Token?> GetTokenList()
  {
    List<Token?> tokenList = new List<Token?>(SymbolCount);
    foreach (Symbol symbol in SymbolList)
    {
      tokenList.Add(symbol);
    }
    return tokenList;
  }

  /// <summary>
  /// Replaces every symbol's search labels for all model languages and removes symbols whose
  /// labeling fails. Returns the run's figures. SymbolsWithoutLabels is the input count minus the
  /// count PruneSymbolList kept, i.e. the number removed.
  /// </summary>
  public SymbolBoss.SearchLabelStats SetAllSearchLabels(bool makeLower, DictionaryStyleEnum dictionaryStyle, IProgress<double>? progress)
  {
    AreSearchLabelsLowercase = makeLower;

    // Default is treated as None, so no search dictionary style is recorded unless one is asked
    // for explicitly.
    if (dictionaryStyle == DictionaryStyleEnum.Default)
    {
      dictionaryStyle = DictionaryStyleEnum.None;
    }

    SearchDictionaryStyle = dictionaryStyle;

    if (_allSearchDictionaries != null)
    {
      _allSearchDictionaries = null;
    }

    var removeFlags = new bool[SymbolList.Count];
    int symbolCount = SymbolList.Count;
    var symbolLanguages = ParentModel.CultureBoss.SymbolLanguageList;
    // Parallelism leaves one core free but stays within 2 to 5. With 8 processors it is 5; with 2
    // processors the clamp raises 1 to 2.
    var options = new ParallelOptions
    {
        MaxDegreeOfParallelism = Math.Clamp(ProcessorCount - 1, 2, 5)
    };

    // Batch work items and reuse the label-building state inside each batch to
    // avoid per-symbol task scheduling and repeated helper allocations.
    int batchSize = (symbolCount + options.MaxDegreeOfParallelism - 1) / options.MaxDegreeOfParallelism;
    // For example, 1000 symbols over 5 workers gives batches of (1000 + 4) / 5 = 200.
    bool reportProgress = progress != null;
    bool profileEnabled = ParentModel.Logger.IsEnabled(LogLevel.Trace);
    BinaryLoadProfiler? profiler = profileEnabled ? new BinaryLoadProfiler() : null;
    int processedCount = 0;
    var languageLabelIndex = new LanguageLabelIndex(symbolLanguages, ParentModel);
    // Progress is reported about three times per batch; a batch of 200 reports after every 67
    // symbols. An empty SymbolList has no batches: Partitioner.Create throws for an empty range.
    int reportInterval = (batchSize + 2) / 3;

    // Batches finish concurrently, so the shared counter is advanced with Interlocked.Add. The
    // reported fraction is the completed total over symbolCount, reaching 1.0 when every batch has
    // reported its remainder.
    void ReportCompleted(int completed)
    {
        int current = Interlocked.Add(ref processedCount, completed);
        progress!.Report((double)current / symbolCount);
    }

    if (symbolCount > 0)
    Parallel.ForEach(
        Partitioner.Create(0, symbolCount, batchSize),
        options,
        range =>
        {
            int completedInBatch = 0;

            for (int index = range.Item1; index < range.Item2; index++)
            {
                // Each index belongs to exactly one batch, so removeFlags is written without
                // locking. Removal waits until after the loop because compacting the list while
                // other batches index into it would shift their elements.
                if (!SymbolList[index].SetSearchLabels(symbolLanguages, makeLower, languageLabelIndex, profiler))
                {
                    removeFlags[index] = true;
                }

                completedInBatch++;

                if (reportProgress && completedInBatch >= reportInterval)
                {
                    ReportCompleted(completedInBatch);
                    completedInBatch = 0;
                }
            }

            // Flushes the tail of the batch, e.g. the last 65 of a 200-symbol batch at interval
            // 67, so the total reaches symbolCount.
            if (reportProgress && completedInBatch > 0)
            {
                ReportCompleted(completedInBatch);
            }
        });

    if (profileEnabled && profiler != null)
    {
      ParentModel.Logger.LogDebug("SetAllSearchLabels timings: {Summary}", profiler.ToSummary());
    }

    // Pruning runs sequentially after all batches, once every flag is final.
    int symbolRemoveCounter = PruneSymbolList(removeFlags, symbolCount);

    return new SymbolBoss.SearchLabelStats
    {
      SymbolsCount = symbolCount,
      SymbolsWithoutLabels = symbolCount - symbolRemoveCounter,
      MaxDegreeOfParallelism = options.MaxDegreeOfParallelism,
      BatchSize = batchSize,
      Languages = symbolLanguages.Count
    };
  }

  /// <summary>
  /// Compacts SymbolList in place and keeps the order of survivors, so the ID sort survives. Flags
  /// [keep, drop, keep] move element 2 to slot 1, strip the senses of element 1, and trim one slot.
  /// Returns the number kept.
  /// </summary>
  private int PruneSymbolList(bool[] removeFlags, int symbolCount)
  {
    // Remove symbols whose SearchLabels are empty (unpopulated) on any language
    int symbolRemoveCounter = 0;
    for (int index = 0; index < symbolCount; index++)
    {
      var symbol = SymbolList[index];
      if (removeFlags[index])
      {
        // A dropped symbol has its senses removed before it leaves the list.
        symbol.RemoveSenses();
      }
      else
      {
        if (symbolRemoveCounter != index)
        {
          SymbolList[symbolRemoveCounter] = symbol;
        }
        symbolRemoveCounter++;
      }
    }

    if (symbolRemoveCounter < symbolCount)
    {
      SymbolList.RemoveRange(symbolRemoveCounter, symbolCount - symbolRemoveCounter);
    }

    return symbolRemoveCounter;
  }

  /// <summary>
  /// Builds search labels for a single language. A null language clears every symbol's solo labels
  /// and forces style None. Style None stops after labeling and builds no dictionary; any other
  /// style also indexes each label.
  /// </summary>
  public void SetSoloSearchLabels(Language? language, bool makeLower, DictionaryStyleEnum dictionaryStyle)
  {
    AreSearchLabelsLowercase = makeLower;
    SoloSearchLanguage = language;

    if (dictionaryStyle == DictionaryStyleEnum.Default)
    {
      dictionaryStyle = DictionaryStyleEnum.None;
    }
    SearchDictionaryStyle = dictionaryStyle;

    // The old dictionary is discarded first, so an early return leaves no dictionary from a
    // previous language.
    if (SoloSearchDictionary != null)
    {
      SoloSearchDictionary = null;
    }

    if (language == null)
    {
      foreach (Symbol symbol in this)
      {
        symbol.SoloSearchLabels = null;
      }
      SearchDictionaryStyle = DictionaryStyleEnum.None;
      return;
    }

    foreach (Symbol symbol in this)
    {
      symbol.SetSoloSearchLabels(language, makeLower);
    }

    if (dictionaryStyle == DictionaryStyleEnum.None)
    {
      return;
    }

    List<Symbol>? toReferenceList;
    SoloSearchDictionary = new Dictionary<string, List<Symbol>>();

    foreach (Symbol symbol in this)
    {
      if (symbol.SoloSearchLabels != null)
      {
        foreach (string searchLabel in symbol.SoloSearchLabels)
        {
          string normalizedSearchLabel = searchLabel;
          // A symbol with capitals contributes a lowercased key when labels were not lowercased.
          // The dictionary is then looked up by lowercase text either way.
          if (symbol.HasSoloSearchCapital && this.AreSearchLabelsLowercase == false)
          {
            normalizedSearchLabel = searchLabel.ToLower();
          }
          if (this.SoloSearchDictionary.TryGetValue(normalizedSearchLabel, out toReferenceList) == false)
          {
            toReferenceList = new List<Symbol>();
            this.SoloSearchDictionary.Add(normalizedSearchLabel, toReferenceList);
          }
          toReferenceList.Add(symbol);

          // Word style also indexes each word of a multi-entry label. A two-word label reaches its
          // symbol through the whole label and through each word that IsWord accepts.
          if (dictionaryStyle == DictionaryStyleEnum.Word)
          {
            List<string>? entryList = SimpleParser.Instance.GetEntryList(normalizedSearchLabel, false);
            if (entryList != null && entryList.Count > 1)
            {
              foreach (string word in entryList)
              {
                if (SimpleParser.Instance.IsWord(word))
                {
                  if (this.SoloSearchDictionary.TryGetValue(word, out toReferenceList) == false)
                  {
                    toReferenceList = new List<Symbol>();
                    this.SoloSearchDictionary.Add(word, toReferenceList);
                  }
                  toReferenceList.Add(symbol);
                }
              }
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// Returns true only when a solo dictionary exists and has morphedWord as a key. The other
  /// arguments do not affect the result. The key must match the dictionary's casing, lowercase for
  /// labels that had capitals.
  /// </summary>
  public bool VerifyInflectionRoot(Inflection inflection, Affix affix, string originalWord, string morphedWord)
  {
    if (SearchDictionaryStyle == DictionaryStyleEnum.None || SoloSearchDictionary == null)
    {
      return false;
    }

    if (SoloSearchDictionary.ContainsKey(morphedWord))
    {
      return true;
    }
    return false;
  }

  public Symbol? GetSymbol(int symbolID)
  {
    return TokenListExtensions.BinaryIdSearch(SymbolList, symbolID);
  }

  public override Token? GetToken(int tokenID)
  {
    return GetSymbol(tokenID);
  }

  /// <summary>
  /// Finds the symbol right after symbolID in list order. An ID that is not in the list gives null
  /// rather than the next higher symbol, and so does the last element. The probe Symbol is compared
  /// by the same default ordering Sort uses.
  /// </summary>
  public Symbol? GetNextSymbol(int symbolID)
  {
    Symbol target = new Symbol(symbolID, null);
    int ixSymbol = SymbolList.BinarySearch(target);
    if (ixSymbol < 0)
    {
      return null;
    }

    if (ixSymbol < (SymbolList.Count - 1))
    {
      return SymbolList[ixSymbol + 1];
    }
    return null;
  }

  public Symbol? GetPreviousSymbol(int symbolID)
  {
    Symbol target = new Symbol(symbolID, null);
    int ixSymbol = SymbolList.BinarySearch(target);
    // A negative index (not found) and index 0 (first element) both mean there is no predecessor.
    if (ixSymbol < 1)
    {
      return null;
    }
    else
    {
      return SymbolList[ixSymbol - 1];
    }
  }

  /// <summary>
  /// Appending in ascending ID order keeps the list sorted at no cost. A lower ID than the current
  /// last one triggers a full re-sort.
  /// </summary>
  public void AddSymbol(Symbol symbol)
  {
    SymbolList.Add(symbol);
    symbol.ParentModel = ParentModel;
    if (SymbolList.Count > 1)
    {
      if (SymbolList[SymbolList.Count - 2].ID > symbol.ID)
      {
        SymbolList.Sort();
      }
    }
  }

  /// <summary>
  /// Skips the order check. The loaders call this per symbol and sort once at the end.
  /// </summary>
  public void AddSymbolBlindly(Symbol symbol)
  {
    SymbolList.Add(symbol);
    symbol.ParentModel = ParentModel;
  }

  public void RemoveSymbol(Symbol symbol)
  {
    SymbolList.Remove(symbol);
  }

  /// <summary>
  /// Makes each sense point back at every symbol that lists it, so the links run both ways.
  /// </summary>
  public void ReciprocateSymbolToSenseLinks()
  {
    foreach (Symbol symbol in SymbolList)
    {
      if (symbol.Senses != null)
      {
        foreach (Sense sense in symbol.Senses)
        {
          sense.AddSymbol(symbol, false);
        }
      }
    }
  }

  public override void UpdateReferences()
  {
    if (ParentModel.TagBoss.UseReferences == false)
    {
      return;
    }

    if (SymbolCount == 0)
    {
      return;
    }

    foreach (Symbol symbol in SymbolList)
    {
      symbol.AddReferences(TagReferenceType.Symbol);
    }
  }

  // Serialization

  public override void SaveToXML(string path, int version, SerializationContext context)
  {
    XmlWriterSettings xws = context.GetXMLWriterSettings();

    using (XmlWriter xw = XmlWriter.Create(path, xws))
    {
      SaveToXML(xw, version, context);
    }
  }

  /// <summary>
  /// Element name Symbols with a Storage attribute. Tag keys come first when UseKeysForTags is set.
  /// A symbol is written only if it passes both the flagged and the marked filters.
  /// </summary>
  public override void SaveToXML(XmlWriter xw, int version, SerializationContext context)
  {
    xw.WriteStartElement("Symbols");
    xw.WriteAttributeString("Storage", context.StorageMethod.ToString());

    if (context.UseKeysForTags == true)
    {
      ParentModel.TagBoss.SaveKeysToXML(xw, context);
    }

    foreach (Symbol symbol in SymbolList)
    {
      if (context.IncludeUnflaggedTokens == true || symbol.IsFlagged == true)
      {
        if (context.IncludeUnmarkedTokens == true || symbol.IsMarked == true)
        {
          symbol.SaveToXML(xw, context);
        }
      }
    }
    xw.WriteEndElement();
  }

  /// <summary>
  /// The extension is compared after lowercasing, so .XML also loads as XML. Any other extension is
  /// read as binary with no minimum version.
  /// </summary>
  public override void Load(string path, SerializationContext context)
  {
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
    // Stops the reader from fetching external resources referenced by the document.
    xr.XmlResolver = null;
    LoadFromXML(xr, context);
    xr.Close();
  }

  /// <summary>
  /// Reads from the reader's current element. The tag key dictionary is cleared first, so the keys
  /// in the file replace earlier ones. Reading stops at the first end element the loop meets; the
  /// list is then trimmed, sorted and given references.
  /// </summary>
  public void LoadFromXML(XmlTextReader xr, SerializationContext context)
  {
    bool done = xr.IsEmptyElement;
    ParentModel.TagBoss.ClearKeyDictionary();

    LoadAttributesFromXML(xr, context);
    while (xr.Read() && done == false)
    {
      switch (xr.NodeType)
      {
        case XmlNodeType.Element:
          {
            switch (xr.Name)
            {
              case "Symbols":
                LoadAttributesFromXML(xr, context);
                break;
              case "Symbol":
              case "S":
                // Both long and short element names are accepted, matching the alternatives
                // LoadAttributesFromXML accepts for Storage.
                AddSymbolBlindly(Symbol.LoadFromXML(xr, ParentModel, context));
                break;
              case "Lookup":
              case "L":
                ParentModel.TagBoss.LoadKeyFromXML(xr);
                break;
            }
            break;
          }
        case XmlNodeType.EndElement:
          {
            done = true;
            break;
          }
      }
    }
    SymbolList.TrimExcess();
    SymbolList.Sort();
    UpdateReferences();

    // an extra sanity check
    for (int index = 1; index < SymbolList.Count; index++)
    {
      if (SymbolList[index].ID == SymbolList[index - 1].ID)
      {
        Console.WriteLine("Duplicate Symbol ID " + SymbolList[index].ID.ToString());
        return;
      }
    }
  }

  public void LoadAttributesFromXML(XmlTextReader xr, SerializationContext context)
  {
    while (xr.MoveToNextAttribute())
    {
      string attribName = xr.Name;

      switch (attribName)
      {
        case "Storage":
        case "S":
          // Enum.Parse throws if the attribute holds a name StorageMethodEnum lacks.
          context.StorageMethod = (StorageMethodEnum)Enum.Parse(typeof(StorageMethodEnum), xr.Value);
          break;
      }
    }
  }

  public override void SaveToBinary(string path, int version, SerializationContext context)
  {
    FileStream fs = File.Create(path);
    BinaryWriter bw = new BinaryWriter(fs, context.StringEncoding);
    SaveToBinary(bw, version, context);
    bw.Close();
    fs.Close();
  }

  /// <summary>
  /// Writes version, symbol count, the tag key flag, the optional tag keys, then each symbol, the
  /// order LoadFromBinary reads back. The count is the number the loader will read, so with
  /// SkipUnflaggedTokens it counts flagged symbols only.
  /// </summary>
  public override void SaveToBinary(BinaryWriter bw, int version, SerializationContext context)
  {
    bw.Write(version);
    int symbolCount = SymbolList.Count;
    if (context.SkipUnflaggedTokens == true)
    {
      symbolCount = 0;
      foreach (Symbol symbol in SymbolList)
      {
        if (symbol.IsFlagged == true)
        {
          symbolCount++;
        }
      }
    }
    bw.Write(symbolCount);
    bw.Write(context.UseKeysForTags);
    if (context.UseKeysForTags == true)
    {
      ParentModel.TagBoss.SaveKeysToBinary(bw, version);
    }

    foreach (Symbol symbol in SymbolList)
    {
      if (context.IncludeUnflaggedTokens == true || symbol.IsFlagged == true)
      {
        symbol.SaveToBinary(bw, version, context);
      }
    }
  }

  public override void LoadFromBinary(string path, int minimumVersion, SerializationContext context)
  {
    using (FileStream fs = File.OpenRead(path))
    {
      using (BinaryReader br = new BinaryReader(fs))
      {
        LoadFromBinary(br, minimumVersion, context);
      }
    }
  }

  /// <summary>
  /// A version below minimumVersion is reported and the method returns before reading further,
  /// leaving the list untouched. Otherwise the tag keys are reloaded, count symbols are read and
  /// appended, and the list is sorted. Timing is measured only when Trace logging is on.
  /// </summary>
  public override void LoadFromBinary(BinaryReader br, int minimumVersion, SerializationContext context)
  {
    bool profileEnabled = ParentModel.Logger.IsEnabled(LogLevel.Trace);
    long startTimestamp = profileEnabled ? Stopwatch.GetTimestamp() : 0L;
    int version = br.ReadInt32();

    if (version < minimumVersion)
    {
      Console.WriteLine("Symbol file version number below minimum");
      return;
    }

    int count = br.ReadInt32();
    bool useTagKeys = br.ReadBoolean();
    ParentModel.TagBoss.ClearKeyDictionary();
    if (useTagKeys == true)
    {
      ParentModel.TagBoss.LoadKeysFromBinary(br, version);
    }

    // Reserves room for all count symbols up front, so the appends do not regrow the list.
    SymbolList.Capacity = count;
    for (int index = 0; index < count; index++)
    {
      Symbol symbol = new Symbol(0, ParentModel);
      symbol.LoadFromBinary(br, version, context);
      AddSymbolBlindly(symbol);
    }
    SymbolList.TrimExcess();
    SymbolList.Sort();

    if (profileEnabled)
    {
      TimeSpan elapsed = Stopwatch.GetElapsedTime(startTimestamp);
      ParentModel.Logger.LogTrace(
        "SymbolBoss.LoadFromBinary completed in {ElapsedMs:0.00} ms ({SymbolCount:N0} symbols)",
        elapsed.TotalMilliseconds, count);
    }
  }

  /// <summary>
  /// Merges tag data from XML into symbols the model already has, found by ID. With
  /// canAddNewToLanguageModel false, XML symbols with unknown IDs are ignored. When
  /// onlyMarkedTokens is set, only marked existing symbols take the import.
  /// </summary>
  public override void ImportFromXML(string path, List<Tag>? tagExclusionList, List<Tag>? tagInclusionList, bool onlyMarkedTokens, SerializationContext context)
  {
    if (context == null)
    {
      context = new SerializationContext();
    }

    if (File.Exists(path) == false)
    {
      Console.WriteLine("Cannot find XML file " + path);
      return;
    }

    bool canAddNewToLanguageModel = false;

    XmlTextReader xmlTextReader = new XmlTextReader(path);
    xmlTextReader.XmlResolver = null;
    while (xmlTextReader.Read())
    {
      if (xmlTextReader.NodeType == XmlNodeType.Element)
      {
        string name = xmlTextReader.Name;
        if (name == "Symbol" || name == "S")
        {
          Symbol xmlSymbol = Symbol.LoadFromXML(xmlTextReader, this.ParentModel, context);
          Symbol? clmSymbol = GetSymbol(xmlSymbol.ID);
          if (clmSymbol == null)
          {
            if (canAddNewToLanguageModel)
            {
              this.AddSymbol(xmlSymbol);
            }
          }
          else if (!onlyMarkedTokens || clmSymbol.IsMarked)
          {
            clmSymbol.ImportNewSymbolInfo(xmlSymbol, tagExclusionList, tagInclusionList);
          }
        }
      }
    }
    xmlTextReader.Close();
  }

  public void ExportToXML(string path, List<Tag>? tagInclusionList)
  {
  }

  /// <summary>
  /// Swaps placeholder senses for real ones from SenseBoss by ID and clears IsMarked on each symbol
  /// it visits. For example, [placeholder 5, real, placeholder 9] with 9 unknown becomes [sense 5,
  /// real, null]. With removeMissing it becomes [sense 5, real], and Senses becomes null if nothing
  /// remains.
  /// </summary>
  public override void ResolvePlaceholders(bool checkMarkedOnly, bool removeMissing)
  {
    SenseBoss senseData = ParentModel.SenseBoss;

    foreach (Symbol symbol in SymbolList)
    {
      if (checkMarkedOnly == false || symbol.IsMarked == true)
      {
        symbol.IsMarked = false;
        Sense[]? senses = symbol.Senses;
        if (senses != null && senses.Length > 0)
        {
          int missingCount = 0;
          for (int index = 0; index < senses.Length; index++)
          {
            if (senses[index]!.IsPlaceholder == true)
            {
              senses[index] = senseData.GetSense(senses[index]!.ID);
              if (senses[index] == null)
              {
                missingCount++;
              }
            }
          }

          if (missingCount > 0 & removeMissing == true)
          {
            // We have some missing links but we are supposed to remove missing links
            var matches = new List<Sense>(senses);
            while (matches.Remove((Sense)null)) { };

            if (matches.Count == 0)
            {
              symbol.Senses = null;
            }
            else
            {
              symbol.Senses = matches.ToArray();
            }
          }
        }
      }
    }
    HasPlaceholders = false;
  }

  public override void Clear()
  {
    SymbolList.Clear();
  }

  public override void Normalize()
  {
    foreach (Symbol symbol in SymbolList)
    {
      symbol.Normalize();
    }
  }

  /// <summary>
  /// Strips the tag class named Legacy from every symbol.
  /// </summary>
  public void PurgeLegacyLabels()
  {
    TagClass legacy = ParentModel.TagBoss.GetTagClass("Legacy");
    foreach (Symbol symbol in SymbolList)
    {
      symbol.RemoveTagClass(legacy);
    }
  }

  /// <summary>
  /// Moves each mark to the flag and clears the mark. This includes unmarked symbols, whose flag
  /// becomes false. CopyFlaggedToMarked does the reverse.
  /// </summary>
  public void CopyMarkedToFlagged()
  {
    foreach (Symbol symbol in SymbolList)
    {
      symbol.IsFlagged = symbol.IsMarked;
      symbol.IsMarked = false;
    }
  }

  public void CopyFlaggedToMarked()
  {
    foreach (Symbol symbol in SymbolList)
    {
      symbol.IsMarked = symbol.IsFlagged;
      symbol.IsFlagged = false;
    }
  }

  /// <summary>
  /// Figures returned by SetAllSearchLabels: the input count, the number of symbols pruned, the
  /// parallelism and batch size used, and the language count.
  /// </summary>
  public record SearchLabelStats
  {
    public int SymbolsCount { get; init; }
    public int SymbolsWithoutLabels { get; init; }
    public int MaxDegreeOfParallelism { get; init; }
    public int Languages { get; init; }
    public int BatchSize { get; init; }
  }
}
