/*
 * Holds one language model made of symbols, senses, audio, video, tags and one lemma store per
 * sense language, and moves all of it to and from XML or a versioned binary stream. The
 * constructor builds the culture store first and then a store for each other kind, each given this
 * model, and most members either delegate to those stores or walk the sense languages for their
 * lemma stores. Loading clears the model, reads the parts in a fixed order and leaves link
 * rebuilding to InitializeAfterLoad and UpdateReferences. Language add, purge and clear keep each
 * sense's per-language lexeme array aligned with the order of the sense language list.
 */
using System.Xml; using System.Xml.Schema; using System.Text; using System.Collections.Generic; using System; using System.IO; using System.Linq; using System.Runtime.Serialization; using System.Runtime.CompilerServices; using Microsoft.Extensions.Logging; using System.Diagnostics; using Brevity.Diagnostics;

namespace Brevity;

public class LanguageModel
{
    const int MinimumVersion = 12;

    /// <summary>
    /// The flag lives in the static BrevityStringInterning, so it is shared by every model, and
    /// turning it off also resets the interning store.
    /// </summary>
    public bool UseStringInterning
    {
		get => BrevityStringInterning.UseInterning;
		set
        {
			BrevityStringInterning.UseInterning = value;
			if (!value)
			{
				BrevityStringInterning.Reset();
			}
		}
    }

    public string Name { get; set; }
    public ILogger Logger { get; }
    public SymbolBoss SymbolBoss { get; set; }
    public SenseBoss SenseBoss { get; set; }
    public AudioBoss AudioBoss { get; set; }
    public VideoBoss VideoBoss { get; set; }
    public TagBoss TagBoss { get; set; }
    public CultureBoss CultureBoss { get; private init; }
    public bool InGlobalContext { get; set; }
    public DateTime Timestamp { get; set; }

    public List<Symbol> SymbolList { get => this.SymbolBoss.SymbolList; }
    public int SymbolCount { get => this.SymbolBoss.SymbolCount; }
    public bool HasSymbols { get => this.SymbolBoss.SymbolCount > 0; }

    public List<Sense> SenseList { get => this.SenseBoss.SenseList; }
    public int SenseCount { get => this.SenseBoss.SenseCount; }
    public bool HasSenses { get => this.SenseBoss.SenseCount > 0; }

    public List<Audio> AudioList { get => this.AudioBoss.AudioList; }
    public int AudioCount { get => this.AudioBoss.AudioCount; }
    public bool HasAudios { get => this.AudioBoss.AudioCount > 0; }
    
    public List<Video> VideoList { get => this.VideoBoss.VideoList; }
    public int VideoCount { get => this.VideoBoss.VideoCount; }
    public bool HasVideos { get => this.VideoBoss.VideoCount > 0; }

    public LemmaBoss ActiveLemmaBoss { get => this.CultureBoss.ActiveLanguage.LemmaBoss; }
    public LemmaBoss NativeLemmaBoss { get => this.CultureBoss.NativeLanguage.LemmaBoss; }

	private bool _partemeLazyLoading = false;
	/// <summary>
	/// Every assignment, even one that leaves the value unchanged, reindexes the languages in use.
	/// </summary>
	public bool PartemeLazyIndexing
    {
        get
        {
            return _partemeLazyLoading;
        }

        set
        {
            _partemeLazyLoading = value;
            this.CultureBoss.ReIndexInUseLanguages();            
        }
    }

    /// <summary>
    /// The culture store is built before the symbol, sense, audio, video and tag stores, and the
    /// model starts in the global context with a timestamp of the current time cut to whole
    /// seconds.
    /// </summary>
    public LanguageModel(string name, string languageResourcesPath, ILogger logger)
    {
        Logger = logger;
        this.CultureBoss = new CultureBoss(this, languageResourcesPath, logger);

        Name = name;
        this.SymbolBoss = new SymbolBoss(this);
        this.SenseBoss = new SenseBoss(this);
        this.AudioBoss = new AudioBoss(this);
        this.VideoBoss = new VideoBoss(this);
        this.TagBoss = new TagBoss(this);

        InGlobalContext = true;
        this.SetTimestamp(DateTime.Now);
    }

    /// <summary>
    /// Each sense language's lemma store is cleared and then set to null, so code that reads
    /// LemmaBoss without a null check needs it rebuilt, as LoadFromXML does per Lemmas element.
    /// </summary>
    public void Clear(bool clearCulture, bool clearTags)
    {
        this.SymbolBoss.Clear();
        this.SenseBoss.Clear();
        this.AudioBoss.Clear();
        this.VideoBoss.Clear();

        foreach (Language language in this.CultureBoss.SenseLanguageList)
        {
            if (language.LemmaBoss != null)
            {
                language.LemmaBoss.Clear();
                language.LemmaBoss = null;
            }
        }

        if (clearCulture)
            this.CultureBoss.Initialize();

        if (clearTags)
            this.TagBoss.Reset();

        // Clearing always puts the model back in the global context.
        InGlobalContext = true;
    }

    public void RemoveFromGlobalContext()
    {
        InGlobalContext = false;
    }

    public void RestoreToGlobalContext()
    {
        InGlobalContext = true;
    }

    /// <summary>
    /// Rebuilds the back links between loaded items, then resets tag indices last; every sense
    /// language must have a lemma store here because none is checked for null.
    /// </summary>
    public void InitializeAfterLoad()
    {
        this.SymbolBoss.ReciprocateSymbolToSenseLinks();
        this.AudioBoss.ReciprocateAudioLinks();
        this.VideoBoss.ReciprocateVideoLinks();
        foreach (Language language in this.CultureBoss.SenseLanguageList)
        {
            language.LemmaBoss.ReciprocateLexemeToSenseLinks();
        }
        this.TagBoss.ResetTagIndices();
    }

    public void UpdateReferences()
    {
        // Does nothing unless the tag store works with references; senses are updated before
        // symbols, audio and video.
        if (!this.TagBoss.UseReferences)
            return;
            
        this.SenseBoss.UpdateReferences();
        this.SymbolBoss.UpdateReferences();
        this.AudioBoss.UpdateReferences();
        this.VideoBoss.UpdateReferences();
    }

    public void SaveToXML(string basePath, bool useSingleFile, int version, SerializationContext context)
    {
        string symbolsPath,sensesPath, audiosPath, videosPath;
        if (useSingleFile)
        {
            XmlWriterSettings settings = context.GetXMLWriterSettings();

            using (XmlWriter xmlWriter = XmlWriter.Create(basePath, settings))
            {
                xmlWriter.WriteStartElement("LanguageModel");

                if (context.IncludeTagDefinitions)
                    this.TagBoss.SaveTagDefinitionsToXML(xmlWriter, context);

                this.SenseBoss.SaveToXML(xmlWriter, version, context);
                this.SymbolBoss.SaveToXML(xmlWriter, version, context);

                // In the single-file form audio and video are written only from version 15 on.
                if (version >= 15)
                {
                    this.AudioBoss.SaveToXML(xmlWriter, version, context);
                    this.VideoBoss.SaveToXML(xmlWriter, version, context);
                }

                foreach (Language language in this.CultureBoss.SenseLanguageList)
                {
                    language.LemmaBoss.SaveToXML(xmlWriter, version, context);
                }
            }
        }

        // Turns basePath into a template holding [name]: a folder C:\out becomes
        // C:\out\[name].xml, and a file C:\out\model.xml becomes C:\out\[name] model.xml, from
        // which the symbol part is written to C:\out\Symbols model.xml.
        if (Directory.Exists(basePath))
        {
            basePath = Path.Combine(basePath, "[name].xml");
        }
        else if (!basePath.Contains("[name]"))
        {
            basePath = Path.Combine(Path.GetDirectoryName(basePath), "[name] " + Path.GetFileName(basePath));
        }

        if (context.IncludeTagDefinitions)
        {
            string tagBasePath = basePath.Replace("[name]", "Tags");
            this.TagBoss.SaveTagDefinitionsToXML(tagBasePath, context);
        }

        symbolsPath = basePath.Replace("[name]", "Symbols");
        this.SymbolBoss.SaveToXML(symbolsPath, version, context);
        sensesPath = basePath.Replace("[name]", "Senses");
        this.SenseBoss.SaveToXML(sensesPath, version, context);
        // Unlike the single-file form, the per-part files for audio and video are written whatever
        // the version.
        audiosPath = basePath.Replace("[name]", "Audios");
        this.AudioBoss.SaveToXML(audiosPath, version, context);
        videosPath = basePath.Replace("[name]", "Videos");
        this.VideoBoss.SaveToXML(videosPath, version, context);

        foreach (Language language in this.CultureBoss.SenseLanguageList)
        {
            // Each lemma file is named by the language's English name, so C:\out\[name].xml gives
            // a file such as Lemmas French.xml per sense language.
            string baseFileName = String.Format("Lemmas {0}", language.EnglishName);
            string lemmasPath = basePath.Replace("[name]", baseFileName);
            language.LemmaBoss.SaveToXML(lemmasPath, version, context);
        }
    }

    /// <summary>
    /// Returns without change when the file is missing; otherwise the tag key dictionary is cleared
    /// before any element is read.
    /// </summary>
    public void LoadFromXML(string path, SerializationContext context)
    {
        if (!File.Exists(path))
            return;

        this.TagBoss.ClearKeyDictionary();

        XmlTextReader reader = new XmlTextReader(path);
        // With no resolver the reader does not fetch external resources that the XML refers to.
        reader.XmlResolver = null;
        int defaultLemmaIndex = 0;

        while (reader.Read())
        {
            if (reader.NodeType == XmlNodeType.Element)
            {
                switch (reader.Name)
                {
                    case "Senses":
                        this.SenseBoss.LoadFromXML(reader, context);
                        break;
                    case "Symbols":
                        this.SymbolBoss.LoadFromXML(reader, context);
                        break;
                    case "Audios":
                        this.AudioBoss.LoadFromXML(reader, context);
                        break;
                    case "Videos":
                        this.VideoBoss.LoadFromXML(reader, context);
                        break;
                    case "Lemmas":
                        // Lemmas elements are matched to sense languages by position: the first
                        // goes to the first language in SenseLanguageList, and one more element
                        // than there are languages makes the list indexer throw.
                        Language language = this.CultureBoss.SenseLanguageList[defaultLemmaIndex++];
                        language.LemmaBoss = new LemmaBoss(language, this);
                        language.LemmaBoss.LoadFromXML(reader, context);
                        break;
                }
            }
        }
        reader.Close();
    }

    public void SaveToBinary(string languagePath, SerializationContext context)
    {
        // Writes in format version 15, the newest layout this code branches on.
        SaveToBinary(languagePath, 15, context);
    }

    public void SaveToBinary(string languagePath, int version, SerializationContext context)
    {
        // The writer encodes strings with the context's StringEncoding, so the reader side must
        // decode with a matching encoding.
        FileStream fileStream = File.Create(languagePath);
        BinaryWriter bw = new BinaryWriter(fileStream, context.StringEncoding);
        this.SaveToBinary(bw, version, context);
        bw.Close();
        fileStream.Close();
    }

    public void SaveToBinary(System.IO.BinaryWriter bw, int version, SerializationContext context)
    {
        // The header is an int version and then the timestamp as a string, which
        // LoadTimestampFromBinary reads before the ticks further on.
        bw.Write(version);
        // Saving resets Timestamp to the current time, so the stored value and the property both
        // change on every save.
        this.SetTimestamp(DateTime.Now);
        bw.Write(this.Timestamp.ToString());

        // From version 12 a flag says whether tag definitions follow, which the loader needs to
        // know what to read next.
        if (version >= 12)
        {
            bw.Write(context.IncludeTagDefinitions);
            if (context.IncludeTagDefinitions)
                this.TagBoss.SaveTagDefinitionsToBinary(bw, version, context);
        }

        // From version 9 the exact ticks follow, then a count of library composite names and each
        // name; a null or empty list is written as a count of 0.
        if (version >= 9)
        {
            bw.Write(this.Timestamp.Ticks);
            if (context.LibraryCompositeNameList == null || context.LibraryCompositeNameList.Count == 0)
            {
                bw.Write(0);
            }
            else
            {
                bw.Write(context.LibraryCompositeNameList.Count);
                foreach (string libraryCompositeName in context.LibraryCompositeNameList)
                    bw.Write(libraryCompositeName);
            }
        }

        this.SenseBoss.SaveToBinary(bw, version, context);
        this.SymbolBoss.SaveToBinary(bw, version, context);

        // The parts after the header come in a fixed order, senses, symbols, then audio and video
        // from version 15, which the loader reads in the same order.
        if (version >= 15)
        {
            this.AudioBoss.SaveToBinary(bw, version, context);
            this.VideoBoss.SaveToBinary(bw, version, context);
        }

        // From version 11 a language count precedes one lemma store per sense language; older
        // layouts hold only the native language's lemmas.
        if (version >= 11)
        {
            bw.Write(this.CultureBoss.SenseLanguageList.Count);
            foreach (Language language in this.CultureBoss.SenseLanguageList)
            {
                language.LemmaBoss.SaveToBinary(bw, version, context);
            }
        }
        else
        {
            this.CultureBoss.NativeLanguage.LemmaBoss.SaveToBinary(bw, version, context);
        }
    }

    public void LoadFromBinary(string languagePath, SerializationContext context,IProgress<double> progress)
    {
        // Files older than version 12 are refused by the default overload.
        LoadFromBinary(languagePath, MinimumVersion, context, progress);
    }

    public void LoadFromBinary(string languagePath, int minimumVersion, SerializationContext context, IProgress<double> progress)
    {
        using FileStream fileStream = new FileStream(languagePath, FileMode.Open, FileAccess.Read, FileShare.Read, bufferSize: 4 << 20, FileOptions.SequentialScan);
        using BinaryReader br = new BinaryReader(fileStream);
        LoadFromBinary(br, minimumVersion, context, progress);
    }

    private void LoadFromBinary(BinaryReader br, int minimumVersion, SerializationContext context, IProgress<double> progress)
    {
        // The profiler is created only when Trace logging is enabled, and the summary it builds is
        // logged at Debug level.
        bool enableLoadProfile = Logger.IsEnabled(LogLevel.Trace);
        int lemmaBossCount = 0;
        context.BinaryLoadProfiler = enableLoadProfile ? new BinaryLoadProfiler() : null;

        // The model is cleared before the version is checked, so a file below the minimum leaves
        // the model empty after the warning; tags are reset only when the context will load tag
        // definitions.
        Clear(true, context.LoadTagDefinitions);
        int version = br.ReadInt32();
        if (version < minimumVersion)
        {
            this.Logger.LogWarning("Language file version number below minimum");
            return;
        }
        // The timestamp string is read only to move past it; the exact time comes from the ticks
        // further on.
        string timestamp = br.ReadString();

        if (version >= 12)
        {
            bool hasTagDefinitions = br.ReadBoolean();
            if (hasTagDefinitions)
            {
                // Tag definitions have no length prefix here, so when the file holds them and the
                // context does not want them the load has to stop.
                if (!context.LoadTagDefinitions)
                    throw new NotImplementedException("We don't have a way to skip tag definition loading");

                this.TagBoss.LoadTagDefinitionsFromBinary(br, context);
            }
        }

        if (version >= 9)
        {
            long ticks = br.ReadInt64();
            this.SetTimestamp(new DateTime(ticks));
            int libraryCompositeCount = br.ReadInt32();
            // Capacity is set before the names are added so the list grows once to the stored
            // count.
            context.LibraryCompositeNameList.Capacity = libraryCompositeCount;
            for (int i=0; i < libraryCompositeCount; i++)
            {
                context.LibraryCompositeNameList.Add(br.ReadString());
            }
        }
        // Progress runs 0.05 after the header, 0.2 after senses, 0.55 after symbols and 0.6 after
        // audio and video.
        progress.Report(0.05);

        this.SenseBoss.LoadFromBinary(br, 1, context);
        progress.Report(0.2);
        this.SymbolBoss.LoadFromBinary(br, 1, context);
        progress.Report(0.55);

        if (version >= 15)
        {
            this.AudioBoss.LoadFromBinary(br, 15, context);
            this.VideoBoss.LoadFromBinary(br, 15, context);
        }
        progress.Report(0.6);

        if (version >= 11)
        {
            int numberOfLanguages = br.ReadInt32();
            lemmaBossCount = numberOfLanguages;
            for (int lngIndex = 0;lngIndex < numberOfLanguages; lngIndex++)
            {
                LemmaBoss language = new LemmaBoss(null, this);
                using BinaryLoadProfiler.Scope? scope = context.BinaryLoadProfiler?.Track("lemmaBoss");
                language.LoadFromBinary(br, 1, context);
                // Progress is reported after every other lemma store: with four, after index 0 it
                // is 0.6 + 0.4 * 1 / 4 = 0.7 and after index 2 it is 0.9.
                if (lngIndex % 2 == 0)
                {
                    progress.Report(0.6 + 0.4 * (lngIndex + 1) / numberOfLanguages);
                }
            }
        }
        else
        {
            LemmaBoss language = new LemmaBoss(this.CultureBoss.NativeLanguage, this);
            lemmaBossCount = 1;
            language.LoadFromBinary(br, 1, context);
        }

        // Clearing the profiler from the context after logging keeps a later load from adding to
        // this load's figures.
        if (enableLoadProfile && context.BinaryLoadProfiler != null)
        {
            TimeSpan totalElapsed = Stopwatch.GetElapsedTime(context.BinaryLoadProfiler.TotalStart);
            Logger.LogDebug(
                "LanguageModel.LoadFromBinary completed in {ElapsedMs:0.00} ms (version {Version}, lemma bosses {LemmaBosses}). Aggregates: {Summary}",
                totalElapsed.TotalMilliseconds,
                version,
                lemmaBossCount,
                context.BinaryLoadProfiler.ToSummary());
            context.BinaryLoadProfiler = null;
        }
    }
    /// <summary>
    /// Reads only the header that SaveToBinary writes, without loading the model.
    /// </summary>
    static public DateTime LoadTimestampFromBinary(string languagePath)
    {
        using var fileStream = File.OpenRead(languagePath);
        using var br = new BinaryReader(fileStream);
        int version = br.ReadInt32();
        string timestamp = br.ReadString();
        // The ticks follow the string directly when no tag definitions were written, and they
        // do not depend on culture.
        if (version >= 9 && (version < 12 || !br.ReadBoolean()))
        {
            long ticks = br.ReadInt64();
            br.Close();
            return new DateTime(ticks);
        }
        br.Close();
        // Otherwise the timestamp string, written with DateTime.ToString under the current culture,
        // is parsed, and parsing it under a different culture can fail or give a different date.
        return Convert.ToDateTime(timestamp);
    }

    public void SetTimestamp()
    {
        SetTimestamp(DateTime.Now);
    }

    public void SetTimestamp(DateTime dateTime)
    {
        // Cuts the time to whole seconds and leaves Kind Unspecified: 10:15:30.750 becomes
        // 10:15:30, so stored ticks and the property agree after a save and reload.
        this.Timestamp = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second);
    }

    public List<Symbol> CreateSymbolListCopy()
    {
        // Each copy method presizes its list and copies item by item with MakeCopy, keeping the
        // source order.
        List<Symbol> copyOfList = new List<Symbol>(this.SymbolBoss.SymbolCount);
        foreach (Symbol symbol in this.SymbolBoss.SymbolList)
        {
            copyOfList.Add(symbol.MakeCopy());
        }
        return copyOfList;
    }

    public List<Sense> CreateSenseListCopy()
    {
        List<Sense> copyOfList = new List<Sense>(this.SenseBoss.SenseCount);
        foreach (Sense sense in this.SenseBoss.SenseList)
        {
            copyOfList.Add(sense.MakeCopy());
        }
        return copyOfList;
    }

    public List<Audio> CreateAudioListCopy()
    {
        List<Audio> copyOfList = new List<Audio>(this.AudioBoss.AudioCount);
        foreach (Audio audio in this.AudioBoss.AudioList)
        {
            copyOfList.Add(audio.MakeCopy());
        }
        return copyOfList;
    }

    public List<Video> CreateVideoListCopy()
    {
        List<Video> copyOfList = new List<Video>(this.VideoBoss.VideoCount);
        foreach (Video video in this.VideoBoss.VideoList)
        {
            copyOfList.Add(video.MakeCopy());
        }
        return copyOfList;
    }

    public List<Lexeme> CreateLexemeListCopy(LemmaBoss lemmaBoss)
    {
        List<Lexeme> copyOfList = new List<Lexeme>(lemmaBoss.LexemeCount);
        foreach (Lexeme lexeme in lemmaBoss.LexemeList)
        {
            copyOfList.Add(lexeme.MakeCopy());
        }
        return copyOfList;
    }

    public List<Parteme> CreatePartemeListCopy(LemmaBoss lemmaBoss)
    {
        // Partemes have no count property here, so the list's own Count sizes the copy.
        List<Parteme> copyList = lemmaBoss.PartemeList;
        List<Parteme> copyOfList = new List<Parteme>(copyList.Count);
        foreach (Parteme parteme in copyList)
        {
            copyOfList.Add(parteme.MakeCopy());
        }
        return copyOfList;
    }

    public void Normalize()
    {
        // Tags are normalized before the item stores, and lemma stores that are null after a clear
        // are skipped.
        this.TagBoss.Normalize();
        this.SymbolBoss.Normalize();
        this.SenseBoss.Normalize();
        this.AudioBoss.Normalize();
        this.VideoBoss.Normalize();

        foreach (Language language in this.CultureBoss.SenseLanguageList)
        {
            if (language.LemmaBoss != null)
                language.LemmaBoss.Normalize();
        }
    }

    public Symbol GetSymbol(int symbolID)
    {
        return this.SymbolBoss.GetSymbol(symbolID);
    }

    public Sense GetSense(int senseID)
    {
        return this.SenseBoss.GetSense(senseID);
    }

    public Audio GetAudio(int audioID)
    {
        return this.AudioBoss.GetAudio(audioID);
    }

    public Video GetVideo(int videoID)
    {
        return this.VideoBoss.GetVideo(videoID);
    }

    public Parteme GetPartemeFromActiveLanguage(int partemeID)
    {
        return GetParteme(this.CultureBoss.ActiveLanguage, partemeID);
    }

    public Parteme GetParteme(Language language, int partemeID)
    {
        // A null language or a language without a lemma store gives null rather than an exception.
        if (language == null || language.LemmaBoss == null)
            return null;
        return language.LemmaBoss.GetParteme(partemeID);
    }

    public Parteme GetParteme(Parteme referenceParteme, int partemeID)
    {
        // The ID is looked up in the same lemma store that holds the reference parteme, so IDs are
        // only meaningful within one language.
        return GetParteme(GetLanguageFromParteme(referenceParteme), partemeID);
    }

    public Lexeme GetLexemeFromActiveLanguage(int lexemeID)
    {
        return GetLexeme(this.CultureBoss.ActiveLanguage, lexemeID);
    }

    public Lexeme GetLexeme(Language language, int lexemeID)
    {
        if (language == null || language.LemmaBoss == null)
            return null;
        return language.LemmaBoss.GetLexeme(lexemeID);
    }

    public Lexeme GetLexeme(Lexeme referenceLexeme, int lexemeID)
    {
        return GetLexeme(GetLanguageFromLexeme(referenceLexeme), lexemeID);
    }

    public void AddLanguage(Language newLanguage)
    {
        // A language with a non-negative SenseIndex is taken as already a sense language and left
        // alone.
        if (newLanguage.SenseIndex >= 0) return;
        int sensesLanguageCount = this.CultureBoss.SenseLanguageList.Count;
        foreach (Sense sense in SenseBoss)
        {
            if (sense.LexemesInLanguagesCount == 0) continue;
            // The new language is appended to the end of the language list below, so its slot is
            // the new last index: with three languages each array grows to four and index 3 holds
            // null; senses with no lexeme array stay empty.
            sense.LexemesInLanguages = [.. sense.LexemesInLanguages, null]; //Extend the array with a null (empty)
        }

        List<string> languageList = new List<string>(CultureBoss.SenseLanguageList.Count + 1);
        foreach (Language language in this.CultureBoss.SenseLanguageList)
            languageList.Add(language.ISOName);
        languageList.Add(newLanguage.ISOName);
        // The active language is assigned again after the language list is rebuilt so that it
        // stays what it was before the call.
        Language originalActiveLanguage = this.CultureBoss.ActiveLanguage;
        this.CultureBoss.SetSenseLanguages(languageList.ToArray());
        this.CultureBoss.ActiveLanguage = originalActiveLanguage;
    }

    public void PurgeLanguage(Language oldLanguage)
    {
        int languageIndex = this.CultureBoss.GetSenseLanguageIndex(oldLanguage);
        if (languageIndex < 0) throw new Exception("Attempting to purge language for which there are no lemmas.");
        // The checks run before any sense is changed: the language must be a sense language, not
        // the only one and not the active one.
        if (this.CultureBoss.SenseLanguageList.Count == 1) throw new Exception("Can't purge last remaining language.");
        if (this.CultureBoss.ActiveLanguage == oldLanguage) throw new Exception("Can't purge the active language.");
        int sensesLanguageCount = this.CultureBoss.SenseLanguageList.Count;
        foreach (Sense sense in SenseBoss)
        {
            if (sense.LexemesInLanguagesCount == 0) continue;
            // Every sense with lexemes must have one slot per sense language, or removing by index
            // would shift the wrong language.
            if (sense.LexemesInLanguagesCount != sensesLanguageCount) throw new Exception("Sense with incorrect number of languages.");
            List<Lexeme[]> lexemeList = new List<Lexeme[]>(sense.LexemesInLanguages);
            // With languages a, b, c and b purged at index 1, an array [la, lb, lc] becomes [la,
            // lc], matching the remaining list a, c built below.
            lexemeList.RemoveAt(languageIndex);
            sense.LexemesInLanguages = lexemeList.ToArray();
            sense.SetLabels(null, oldLanguage);
            //We don't remove the link to sense from the lemma
        }

        // The remaining ISO names keep their old order so they line up with the shortened lexeme
        // arrays.
        List<string> languageList = new List<string>();
        foreach (Language language in this.CultureBoss.SenseLanguageList)
        {
            if (language != oldLanguage)
                languageList.Add(language.ISOName);
        }
        this.CultureBoss.SetSenseLanguages(languageList.ToArray());
    }

    /// <summary>
    /// Unlike a purge, the language keeps its place in the list and its slot in every array, which
    /// only becomes null, and its lemma store is emptied but kept.
    /// </summary>
    public void ClearLanguage(Language oldLanguage)
    {
        int languageIndex = this.CultureBoss.GetSenseLanguageIndex(oldLanguage);
        if (languageIndex < 0) throw new Exception("Attempting to clear language for which there are no lemmas.");
        if (this.CultureBoss.SenseLanguageList.Count == 1) throw new Exception("Can't clear last remaining language.");
        if (this.CultureBoss.ActiveLanguage == oldLanguage) throw new Exception("Can't clear the active language.");
        foreach (Sense sense in SenseBoss)
        {
            if (sense.LexemesInLanguagesCount == 0) continue;
            sense.LexemesInLanguages[languageIndex] = null;
            sense.SetLabels(null, oldLanguage);
        }
        oldLanguage.LemmaBoss.Clear();
    }

    public Language GetLanguageFromParteme(Parteme parteme)
    {
        LemmaBoss lemmaBoss = GetLemmaBossFromParteme(parteme);
        return lemmaBoss != null ? lemmaBoss.Language : null;
    }

    /// <summary>
    /// Looks in the native lemma store first, then the active one if it differs, then the rest; a
    /// store matches only when its lookup by ID returns this very object, so a parteme with the
    /// same ID elsewhere is not enough.
    /// </summary>
    public LemmaBoss GetLemmaBossFromParteme(Parteme parteme)
    {
        if (parteme == null)
            return null;
        if (this.NativeLemmaBoss.GetParteme(parteme.ID) == parteme)
            return NativeLemmaBoss;
        else if (this.ActiveLemmaBoss != this.NativeLemmaBoss && this.ActiveLemmaBoss != null && this.ActiveLemmaBoss.GetParteme(parteme.ID) == parteme)
            return this.ActiveLemmaBoss;
        else
        {
            foreach (Language language in this.CultureBoss.SenseLanguageList)
            {
                if (language.LemmaBoss != this.NativeLemmaBoss && language.LemmaBoss != this.ActiveLemmaBoss
                    && language.LemmaBoss != null && language.LemmaBoss.GetParteme(parteme.ID) == parteme)
                {
                    return language.LemmaBoss;
                }
            }
        }

        // Null means no sense language holds this parteme object.
        return null;
    }

    public Language GetLanguageFromLexeme(Lexeme lexeme)
    {
        LemmaBoss lemmaBoss = this.GetLemmaBossFromLexeme(lexeme);
        return lemmaBoss != null ? lemmaBoss.Language : null;
    }

    public LemmaBoss GetLemmaBossFromLexeme(Lexeme lexeme)
    {
        if (lexeme == null)
            return null;
        // A lexeme's language is found through the parteme that owns it.
        return this.GetLemmaBossFromParteme(lexeme.ParentParteme);
    }

    /// <summary>
    /// Only stores that report placeholders are asked to resolve them; each sense language must
    /// have a lemma store because it is not checked for null.
    /// </summary>
    public void ResolvePlaceholders(bool checkMarkedOnly, bool removeMissing)
    {
        if (this.SymbolBoss.HasPlaceholders)
            this.SymbolBoss.ResolvePlaceholders(checkMarkedOnly, removeMissing);
        if (this.SenseBoss.HasPlaceholders)
            this.SenseBoss.ResolvePlaceholders(checkMarkedOnly, removeMissing);
        if (this.AudioBoss.HasPlaceholders)
            this.AudioBoss.ResolvePlaceholders(checkMarkedOnly, removeMissing);
        if (this.VideoBoss.HasPlaceholders)
            this.VideoBoss.ResolvePlaceholders(checkMarkedOnly, removeMissing);

        foreach (Language language in this.CultureBoss.SenseLanguageList)
        {
            if (language.LemmaBoss.HasPlaceholders)
                language.LemmaBoss.ResolvePlaceholders(checkMarkedOnly, removeMissing);
        }
    }
}
