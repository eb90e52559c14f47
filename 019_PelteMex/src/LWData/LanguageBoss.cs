/*
 * Loads the language model, the symbol image libraries and the stored symbol preferences, and
 * answers symbol, vocabulary and tag searches as an ISearchable provider. Initialize must run its
 * steps in order: the model and the shared LocalSearchBoss first, then the .library files, the
 * language check, and finally the preferences, because each step reads what the one before it
 * built. Preference setters store private strings and call UpdateSymbolPreferences, which rebuilds
 * the search boss's static filter, tertiary order and standard sort. BatchSymbolPreferenceUpdates
 * folds several such calls into one rebuild. Search helpers reuse the one LocalSearchBoss, setting
 * term, type and language before each search and converting its ResultList afterwards.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using Common.NetStandard.Diagnostics;
using PelteMex.AtlasCore.NetStandard;
using PelteMex.AtlasCore.NetStandard.BrevitySearch;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using Microsoft.Extensions.Logging;
using PelteMex.Atom.Render;
using PelteMex.Interfaces;
using Brevity;

namespace PelteMex.LWData;

public class LanguageBoss : ISearchable
{
    private readonly ILogger _logger;
    private readonly IPathConfig _pathConfig;

    /// <summary>
    /// Fallback list, used when no SymbolLibrarySettings preference is stored. Entries are
    /// separated by '|' and carry no "1-" or "0-" prefix, so GetLibrarySettings turns each of them
    /// into an enabled "Library:" key.
    /// </summary>
    private const string DefaultLibrarySettings = "PCS\\Core|PCS\\1998|PCS\\Sexuality|PCS\\2000|PCS\\2002|PCS\\2004|PCS\\2006|PCS\\2008|PCS\\2012|PCS\\Adult\\Animals & Outdoors|PCS\\Adult\\At Home|PCS\\Adult\\At School|PCS\\Adult\\Civics, Politics & Military|PCS\\Adult\\Clock Faces|PCS\\Adult\\Community & Home|PCS\\Adult\\Food & Drink|PCS\\Adult\\Games & Entertainment|PCS\\Adult\\Health & Body|PCS\\Adult\\History|PCS\\Adult\\Language Elements|PCS\\Adult\\Leisure|PCS\\Adult\\Outdoors & Travel|PCS\\Adult\\People & Health|PCS\\Adult\\People, Feelings & Actions|PCS\\Adult\\Religion, Holidays & Celebrations|PCS\\Scenes\\Adult|PCS\\Adult\\ThinLine: 2016 Addendum|PCS\\Adult\\School|PCS\\Adult\\Science|PCS\\Adult\\Social Interaction|PCS\\Supplemental\\Adult|Special\\Gadget Illustrations|Special\\System Symbols|PCS\\Supplemental\\Classic|PCS\\Sign Language\\Mini Collection|PCS\\Scenes\\Classic|PCS\\Adult\\2015 Addendum|Illustration\\Aphasia Cohort";
    /// <summary>
    /// Opened libraries, replaced as a whole by LoadSymbolData. Record lookups query them in array
    /// order and take the first hit. The array starts empty, so Close and the preference rebuild do
    /// nothing over it before loading.
    /// </summary>
    private SymbolDataManager[] _symbolManagerList;
    /// <summary>
    /// Symbolate preference files, opened lazily, one per language ID, and kept open until Close.
    /// </summary>
    private readonly Dictionary<LanguageID, SymbolatePrefs> _symbolatePrefs;
    private BrevityBase _brevityBase;

    public LanguageBoss(ILogger logger, IPathConfig pathConfig)
    {
        _logger = logger;
        _pathConfig = pathConfig;
        _symbolManagerList = [];
        _symbolatePrefs = [];
        _symbolOrderForm = "Form:Person";
        _symbolOrderGender = "Gender:Male";
        _symbolOrderAge = "Age:Child";
        _symbolOrderSkin = "Skin:Light";
    }

    /// <summary>
    /// Every model-derived property below goes through this one, so reading any of them before
    /// Initialize has loaded the model throws InvalidOperationException.
    /// </summary>
    public LanguageModel Model => _brevityBase?.Model ?? throw new InvalidOperationException("Language Model Not Loaded");
    public SymbolBoss GlobalSymbolBoss => Model.SymbolBoss;
    public SenseBoss GlobalSenseBoss => Model.SenseBoss;
    public TagBoss TagBoss => Model.TagBoss;
    public CultureBoss CultureBoss => Model.CultureBoss;
    public LemmaBoss CurrentLemmaBoss => CultureBoss.CurrentLanguage?.LemmaBoss;
    public LemmaBoss Line1LemmaBoss => CultureBoss?.Line1Language?.LemmaBoss;
    /// <summary>
    /// Returns null rather than throwing when no model is loaded. Otherwise the line-1 language's
    /// lemma boss wins over the current language's.
    /// </summary>
    public LemmaBoss ActiveLemmaBoss => !IsModelLoaded? null : (Line1LemmaBoss ?? CurrentLemmaBoss);
    /// <summary>
    /// Created in LoadBrevityData and shared by every search method. Its term, type, language and
    /// filters persist between calls, so each caller sets what it needs before searching.
    /// </summary>
    public SearchBoss LocalSearchBoss { get; private set; }
    public bool UseMonoFlag { get; set; }
    public MaturityFilter MaturityFilter { get; set; }
    private bool IsModelLoaded => _brevityBase?.Model != null;

    public SymbolatePrefs EffectiveSymbolatePrefs
    {
        get
        {
            // Opens and caches the active language's preferences on first access, so the
            // dictionary lookup below finds its key.
            LoadSymbolatePrefs();
            return _symbolatePrefs[CultureBoss.ActiveLanguage.ID];
        }
    }

    /// <summary>
    /// The order of the steps matters. UpdateLanguage and InitializeSymbolPreferences need the
    /// Model and LocalSearchBoss built by LoadBrevityData, and the preference rebuild iterates the
    /// libraries that LoadSymbolData opens. Exceptions from any step reach the caller.
    /// </summary>
    internal async Task Initialize(StartupProgress startupProgress)
    {
        var startTimestamp = Stopwatch.GetTimestamp();

        await LoadBrevityData(startupProgress).ConfigureAwait(false);

        // Give the symbol library load its own child scope so the progress UI shows
        // that this portion is actively doing work.
        using (await startupProgress.CreateChild("Loading language model library...").ConfigureAwait(false))
        {
            LoadSymbolData();
        }

        using (await startupProgress.CreateChild("Loading language model update...").ConfigureAwait(false))
        {
            UpdateLanguage();
        }

        using (await startupProgress.CreateChild("Loading language model preferences...").ConfigureAwait(false))
        {
            InitializeSymbolPreferences();
        }

        _logger.LogDebug("LanguageBoss initialized in {ElapsedMs:F2} ms.", Stopwatch.GetElapsedTime(startTimestamp).TotalMilliseconds);
    }

    private async Task LoadBrevityData(StartupProgress startupProgress)
    {
        // A fresh BrevityBase is built on each call, and Model throws until its Init has
        // completed.
        _brevityBase = new BrevityBase(_logger, _pathConfig);
        await _brevityBase.Init(startupProgress).ConfigureAwait(false);

        using var child = await startupProgress.CreateChild("Loading Brevity Language registrations...").ConfigureAwait(false);
        // Unregistering first keeps a repeated initialization from leaving two providers for one
        // search type. Both providers route their searches back to this instance.
        SearchHelper.UnRegisterAvailableSearchProvider(SearchType.Symbol);
        SearchHelper.UnRegisterAvailableSearchProvider(SearchType.Vocabulary);
        SearchHelper.RegisterAvailableSearchProvider(new SearchProvider(this, SearchType.Symbol, "Symbol Manager"));
        SearchHelper.RegisterAvailableSearchProvider(new SearchProvider(this, SearchType.Vocabulary, "Vocabulary Manager"));
        // The search boss is bound to the current language at construction, and again explicitly
        // on the next line.
        LocalSearchBoss = new SearchBoss(Model, TokenTypeEnum.Symbol, CultureBoss.CurrentLanguage, false);
        LocalSearchBoss.SetSearchLanguage(CultureBoss.CurrentLanguage);
    }

    public void LoadSymbolData()
    {
        var startTimestamp = Stopwatch.GetTimestamp();
        // Path.ChangeExtension("*", ".library") yields the pattern "*.library". Only the top level
        // of the folder is searched.
        var symbolLibraryList = Directory.EnumerateFiles(_pathConfig.SymbolLibraryFolderPath, Path.ChangeExtension("*", ".library")).ToList();
        var loadedManagers = new ConcurrentBag<SymbolDataManager>();

        // Up to four libraries open at once. A ConcurrentBag collects them because the callbacks
        // run on several threads.
        Parallel.ForEach(symbolLibraryList, new ParallelOptions { MaxDegreeOfParallelism = 4 }, symbolLibrary =>
        {
            var manager = new SymbolDataManager(_logger);
            try
            {
                manager.OpenReadOnly(symbolLibrary);
                loadedManagers.Add(manager);
            }
            catch (Exception e)
            {
                // A library that fails to open is disposed and logged, and loading continues with
                // the remaining files.
                manager.Dispose();
                _logger.LogWarning(e, "Failed to open symbol library {SymbolLibrary}", symbolLibrary);
            }
        });

        // Array order follows the bag's enumeration, not the order of the file listing.
        _symbolManagerList = loadedManagers.ToArray();

        // Startup fails here only when the folder held no library or every library failed to open.
        if (_symbolManagerList.Length == 0)
        {
            throw new InvalidOperationException("No symbol libraries could be loaded. Please update or reinstall the application!");
        }

        _logger.LogDebug("SymbolData loaded: {Count} libraries in {ElapsedMs:F2} ms.", _symbolManagerList.Length, Stopwatch.GetElapsedTime(startTimestamp).TotalMilliseconds);
    }

    public List<string> GetFamilyList(bool includeReadOnly = true)
    {
        var rawStyleList = _symbolManagerList
            .Where(library => includeReadOnly || !library.IsReadOnly)
            .Select(library => library.FamilyName)
            .Distinct().ToList();

        if (rawStyleList.Contains("Custom"))
        {
            rawStyleList.Remove("Custom");
            rawStyleList.Insert(0, "Custom");
        }

        if (rawStyleList.Contains("System"))
        {
            rawStyleList.Remove("System");
            rawStyleList.Add("System");
        }

        var cookedStyleList = new List<string>();

        if (!string.IsNullOrEmpty(_symbolOrderFamilies))
        {
            // Empty pieces from doubled separators are dropped, and preference names that no
            // loaded library supplies are ignored.
            foreach (var style in _symbolOrderFamilies.Split(new[] { "@@@" }, StringSplitOptions.RemoveEmptyEntries).Where(style => rawStyleList.Contains(style)))
            {
                cookedStyleList.Add(style);
                rawStyleList.Remove(style);
            }
        }

        cookedStyleList.AddRange(rawStyleList);

        return cookedStyleList;
    }

    public List<SymbolDataManager> GetLibraryList(bool includeReadOnly = true)
    {
        var newList = new List<SymbolDataManager>();

        foreach (var library in _symbolManagerList)
        {
            if (includeReadOnly || !library.IsReadOnly)
            {
                newList.Add(library);
            }
        }

        return newList;
    }

    /// <summary>
    /// Turns the stored library list into "Library:&lt;name&gt;" keys with enabled flags. An entry
    /// may start with "1-" (on) or "0-" (off), and an entry without a prefix is on. Example:
    /// "1-Core|0-Extra|Misc" gives Library:Core true, Library:Extra false and Library:Misc true. A
    /// repeated name keeps the flag of its first occurrence.
    /// </summary>
    public Dictionary<string, bool> GetLibrarySettings()
    {
        // Null settings fall back to DefaultLibrarySettings. An empty string, however, splits into
        // no entries, which enables no library at all.
        var librarySettings = (_symbolLibrarySettings?.Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries)) ?? DefaultLibrarySettings.Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
        var libraryFlags = new Dictionary<string, bool>();

        foreach (var setting in librarySettings)
        {
            // The prefix test needs at least two characters, so a one-character entry is taken as
            // a plain, enabled name.
            var hasPrefixFlag = setting is { Length: >= 2 } && (setting[0] == '1' || setting[0] == '0') && setting[1] == '-';
            var value = hasPrefixFlag ? setting[2..] : setting;
            var onFlag = !hasPrefixFlag || setting[0] == '1';
            var keyValue = "Library:" + value;
            if (!libraryFlags.ContainsKey(keyValue))
            {
                libraryFlags.Add(keyValue, onFlag);
            }
        }

        return libraryFlags;
    }

    /// <summary>
    /// Returns the first library whose LibraryName matches exactly, or null when none does.
    /// </summary>
    public SymbolDataManager GetLibrary(string libraryName)
    {
        foreach (var library in _symbolManagerList.Where(library => library.LibraryName == libraryName))
        {
            return library;
        }
        return null;
    }

    /// <summary>
    /// Reads each stored preference and routes it through the public setters, so startup values get
    /// the same normalization as later changes.
    /// </summary>
    private void InitializeSymbolPreferences()
    {
        var startTimestamp = Stopwatch.GetTimestamp();

        try
        {
            // The batch stays open for the whole try block, so the four order setters cause one
            // UpdateSymbolPreferences call at scope end instead of four. That single rebuild
            // already sees the mono flag, maturity filter and family order read further down.
            // Disposal happens inside the try, so a failing rebuild is wrapped as well.
            using var batch = BatchSymbolPreferenceUpdates();

            //Init Library Settings
            _symbolLibrarySettings = LWDataManager.Settings.GetString("SymbolLibrarySettings", null);

            //Init OrderPrefs
            var preferenceString = LWDataManager.Settings.GetString("SymbolOrderForm", "Form:Person");
            // The library list above is stored directly, with null meaning the default list. Each
            // order value goes through its setter, which only marks an update as pending while the
            // batch is open.
            SetSymbolOrderForm(preferenceString);

            preferenceString = LWDataManager.Settings.GetString("SymbolOrderGender", "Gender:Male");
            SetSymbolOrderGender(preferenceString);

            preferenceString = LWDataManager.Settings.GetString("SymbolOrderSkin", "Skin:Light");
            SetSymbolOrderSkin(preferenceString);

            preferenceString = LWDataManager.Settings.GetString("SymbolOrderAge", "Age:Child");
            SetSymbolOrderAge(preferenceString);

            //Pick a scanning mode
            UseMonoFlag = LWDataManager.Settings.GetBoolean("SymbolUseMono", false);

            //Grab and set the Maturity Preferences
            MaturityFilter = LWDataManager.Settings.GetEnum("SymbolMaturityFilter", MaturityFilter.HideWords);

            // Read last, but still before the batched rebuild at scope end, so GetFamilyList in
            // ResetStandardSort already uses it.
            _symbolOrderFamilies = LWDataManager.Settings.GetString("SymbolOrderFamilies");
        }
        catch (Exception e)
        {
            // Any failure, including one from the batched rebuild, surfaces as
            // LanguageLoadingException with the original exception as its inner exception.
            throw new LanguageLoadingException("Failed to load SymbolPreferences!", e);
        }

        _logger.LogDebug("SymbolPreferences loaded in {ElapsedMs:F2} ms.", Stopwatch.GetElapsedTime(startTimestamp).TotalMilliseconds);
    }


    /// <summary>
    /// Depth of the open batch scopes. While it is above zero, UpdateSymbolPreferences only records
    /// the pending flag.
    /// </summary>
    private int _suppressSymbolPreferenceUpdates;
    /// <summary>
    /// Set when an update was requested during a batch, so that the outermost scope runs exactly
    /// one rebuild on exit.
    /// </summary>
    private bool _symbolPreferenceUpdatePending;

    /// <summary>
    /// Defers symbol preference recomputation until the returned scope is disposed.
    /// </summary>
    public BatchedUpdate BatchSymbolPreferenceUpdates()
    {
        // Example: two nested scopes raise the count to 2. Disposing the inner scope drops it to 1
        // and does nothing. Disposing the outer one reaches 0 and rebuilds, but only if a setter
        // ran in the meantime.
        _suppressSymbolPreferenceUpdates++;
        return new BatchedUpdate(() =>
        {
            _suppressSymbolPreferenceUpdates--;
            if (_suppressSymbolPreferenceUpdates == 0 && _symbolPreferenceUpdatePending)
            {
                _symbolPreferenceUpdatePending = false;
                UpdateSymbolPreferences();
            }
        });
    }

    /// <summary>
    /// These setters store the value as given and rebuild at once, unless a batch is open.
    /// </summary>
    public void SetSymbolLibraryList(string symbolLibraryList)
    {
        _symbolLibrarySettings = symbolLibraryList;
        UpdateSymbolPreferences();
    }

    public void SetSymbolOrderFamilies(string symbolOrderFamilies)
    {
        _symbolOrderFamilies = symbolOrderFamilies;
        UpdateSymbolPreferences();
    }

    public void SetSymbolOrderForm(string form)
    {
        // Null or empty falls back to the default, and a bare value gets the category prefix. For
        // example, "X" becomes "Form:X", which UpdateSymbolOrderList then leaves out.
        form = string.IsNullOrEmpty(form) ? "Form:Person" : form;
        _symbolOrderForm = form.StartsWith("Form:") ? form : "Form:" + form;
        UpdateSymbolPreferences();
    }

    public void SetSymbolOrderGender(string gender)
    {
        // Example: "Female" becomes "Gender:Female", while "Gender:Female" is kept as it is.
        gender = string.IsNullOrEmpty(gender) ? "Gender:Male" : gender;
        _symbolOrderGender = gender.StartsWith("Gender:") ? gender : "Gender:" + gender;
        UpdateSymbolPreferences();
    }

    public void SetSymbolOrderAge(string age)
    {
        age = string.IsNullOrEmpty(age) ? "Age:Child" : age;
        _symbolOrderAge = age.StartsWith("Age:") ? age : "Age:" + age;
        UpdateSymbolPreferences();
    }

    public void SetSymbolOrderSkin(string skin)
    {
        skin = string.IsNullOrEmpty(skin) ? "Skin:Light" : skin;
        _symbolOrderSkin = skin.StartsWith("Skin:") ? skin : "Skin:" + skin;
        UpdateSymbolPreferences();
    }

    /// <summary>
    /// Raw preference strings. After their setters have run, the four order fields always carry
    /// their category prefix.
    /// </summary>
    private string _symbolLibrarySettings;
    private string _symbolOrderFamilies;
    private string _symbolOrderForm;
    private string _symbolOrderGender;
    private string _symbolOrderAge;
    private string _symbolOrderSkin;

    /// <summary>
    /// Builds the tertiary sort order in the fixed sequence form, gender, skin, age, skipping any
    /// field set to its "X" value. Example: Form:X, Gender:Female, Skin:Light and Age:Child give
    /// [Gender:Female, Skin:Light, Age:Child].
    /// </summary>
    public void UpdateSymbolOrderList()
    {
        var preferenceOrder = new List<string>();
        if (_symbolOrderForm != "Form:X")
        {
            preferenceOrder.Add(_symbolOrderForm);
        }
        if (_symbolOrderGender != "Gender:X")
        {
            preferenceOrder.Add(_symbolOrderGender);
        }
        if (_symbolOrderSkin != "Skin:X")
        {
            preferenceOrder.Add(_symbolOrderSkin);
        }
        if (_symbolOrderAge != "Age:X")
        {
            preferenceOrder.Add(_symbolOrderAge);
        }

        LocalSearchBoss.TertiaryOrderList = preferenceOrder;
    }

    public void UpdateSymbolPreferences()
    {
        // Inside a batch the rebuild is only recorded. The outermost scope's disposal calls back
        // here once.
        if (_suppressSymbolPreferenceUpdates > 0)
        {
            _symbolPreferenceUpdatePending = true;
            return;
        }

        var startTimestamp = Stopwatch.GetTimestamp();
        // The static filter is rebuilt from scratch each time, so libraries that were switched off
        // drop out of it.
        LocalSearchBoss.StaticMediaFilter.ClearAll();

        var tagCoreList = new List<TagCore>();

        var librarySettings = GetLibrarySettings();
        foreach (var symbolLibrary in _symbolManagerList)
        {
            var compositeList = symbolLibrary.CompositeNameList;
            // A composite name survives only if GetLibrarySettings holds it as a key with a true
            // flag. Names outside the "Library:<name>" key form, or absent from the settings, are
            // dropped.
            var keepCompositeList = compositeList.Where(cn => librarySettings.ContainsKey(cn) && librarySettings[cn]);
            foreach (var compositeName in keepCompositeList)
            {
                // Missing tag cores are created on the fly, and each one gets its library's family
                // name as Style.
                var tc = TagBoss.GetTagCore(compositeName) ?? TagBoss.CreateTagCore(compositeName);
                tc.Style = symbolLibrary.FamilyName;
                tagCoreList.Add(tc);
            }
        }

        // With nothing enabled, the filter fails every symbol instead of letting every symbol
        // through.
        LocalSearchBoss.StaticMediaFilter.FailAllSymbols = tagCoreList.Count == 0;

        if (tagCoreList.Count > 0)
        {
            foreach (var tagCore in tagCoreList)
            {
                // Tags that have children filter by whole family, and leaf tags filter by exact
                // match.
                if (tagCore.HasChildren)
                {
                    LocalSearchBoss.StaticMediaFilter.AddFamilyTag(tagCore);
                }
                else
                {
                    LocalSearchBoss.StaticMediaFilter.AddExactTag(tagCore);
                }
            }
        }

        // HideWords hides both explicit and mature content, while HideExplicit hides only explicit
        // content. Any other value adds neither tag. Each warning tag is added once for symbols
        // and once for senses.
        if (MaturityFilter is MaturityFilter.HideExplicit or MaturityFilter.HideWords)
        {
            LocalSearchBoss.StaticMediaFilter.AddTag("Warning:Explicit", FilterTypeEnum.ExactTag, FilterGrabEnum.NoGrab, TokenTypeEnum.Symbol, true, false);
            LocalSearchBoss.StaticMediaFilter.AddTag("Warning:Explicit", FilterTypeEnum.ExactTag, FilterGrabEnum.NoGrab, TokenTypeEnum.Sense, true, false);
        }

        if (MaturityFilter == MaturityFilter.HideWords)
        {
            LocalSearchBoss.StaticMediaFilter.AddTag("Warning:Mature", FilterTypeEnum.ExactTag, FilterGrabEnum.NoGrab, TokenTypeEnum.Symbol, true, false);
            LocalSearchBoss.StaticMediaFilter.AddTag("Warning:Mature", FilterTypeEnum.ExactTag, FilterGrabEnum.NoGrab, TokenTypeEnum.Sense, true, false);
        }

        // Applies the filter to the tokens, then refreshes the tertiary order and the family sort
        // from the current fields.
        LocalSearchBoss.FilterTokensStatically();
        UpdateSymbolOrderList();
        ResetStandardSort();
        _logger.LogDebug("UpdateSymbolPreferences done in {ElapsedMs:F2} ms.", Stopwatch.GetElapsedTime(startTimestamp).TotalMilliseconds);
    }

    /// <summary>
    /// Restores the family-based standard sort. Searches that switch to a parteme or sense sort
    /// call this afterwards.
    /// </summary>
    public void ResetStandardSort()
    {
        var familyList = GetFamilyList(true);
        LocalSearchBoss.SetStandardSort(familyList);
    }

    /// <summary>
    /// Matches tag cores by their full name in the current search language. The name is lowercased
    /// with the invariant culture before the caller's predicate sees it. Tags with no name in that
    /// language are skipped.
    /// </summary>
    public List<TagCore> GetMatchingTagCoreList(IsSearchMatchDelegate isSearchMatch, SearchEntry searchEntry)
    {
        var matches = TagBoss.TagDictionary.Values
            .Select(tagCore => new
            {
                TagCore = tagCore,
                SearchValue = tagCore.GetFullName(CultureBoss.SearchLanguage.ISOName)?.ToLowerInvariant()
            })
            .Where(tuple => !string.IsNullOrEmpty(tuple.SearchValue) && isSearchMatch(tuple.SearchValue, searchEntry))
            .Select(tuple => tuple.TagCore)
            .ToList();

        return matches;
    }

    public void UpdateLanguage()
    {
        try
        {
            var startTimestamp = Stopwatch.GetTimestamp();

            // Only en-US is accepted as the current language. The exception raised here is itself
            // wrapped in LanguageLoadingException by the catch below.
            if (CultureBoss.CurrentLanguage.ISOName != "en-US")
            {
                throw new InvalidOperationException("The program currently only supports en-US as primary language.");
            }

            LoadSymbolatePrefs();

            // Resolves the search language. A language with its own senses clears the solo search
            // labels. A language without senses gets solo labels, but only when it differs from
            // the present solo language.
            var language = Model.CultureBoss.GetLanguageFromISOLanguageName(CultureBoss.SearchLanguage.ISOName, false);

            if (language.HasSenses)
            {
                GlobalSymbolBoss.SetSoloSearchLabels(null, false, DictionaryStyleEnum.None);
            }
            else if (GlobalSymbolBoss.SoloSearchLanguage?.ISOName != language.ISOName)
            {
                GlobalSymbolBoss.SetSoloSearchLabels(language, false, DictionaryStyleEnum.None);
            }

            // Reindexes the in-use languages, then points the shared search boss at the search
            // language.
            CultureBoss.ReIndexInUseLanguages();

            LocalSearchBoss.SetSearchLanguage(CultureBoss.SearchLanguage);

            _logger.LogDebug("Update Language done in {ElapsedMs:F2} ms.", Stopwatch.GetElapsedTime(startTimestamp).TotalMilliseconds);
        }
        catch (Exception e)
        {
            throw new LanguageLoadingException("Failed to Update Language!", e);
        }
    }

    public class LanguageLoadingException(string message, Exception innerException) : Exception(message, innerException);

    /// <summary>
    /// Strips the prefix and the mono suffix, then returns the first record any library holds for
    /// that id. It returns null for an empty id or when no library has the record.
    /// </summary>
    private SymbolDataRecord GetSymbolRecord(string identifier)
    {
        identifier = CleanIdentifier(identifier);
        if (string.IsNullOrEmpty(identifier))
        {
            return null;
        }
        foreach (var symbolManager in _symbolManagerList)
        {
            var record = symbolManager.GetSymbolRecord(identifier);
            if (record != null)
            {
                return record;
            }
        }
        return null;
    }


    /// <summary>
    /// When this is set, the record and image queries below are answered by the delegate alone, and
    /// the local libraries are not consulted.
    /// </summary>
    internal ILanguageModelDelegate LanguageModelDelegate { get; set; }


    /// <summary>
    /// With a delegate set, the answer comes from its HasSymbolRecord. Otherwise the record must
    /// exist and carry a mono image.
    /// </summary>
    public bool HasMonoSymbolRecord(string identifier)
    {
        if (LanguageModelDelegate != null)
        {
            return LanguageModelDelegate.HasSymbolRecord(identifier);
        }

        var record = GetSymbolRecord(identifier);
        return record is { HasMonoImage: true };
    }

    public bool HasSymbolRecord(string identifier)
    {
        if (LanguageModelDelegate != null)
        {
            return LanguageModelDelegate.HasSymbolRecord(identifier);
        }

        return GetSymbolRecord(identifier) != null;
    }

    /// <summary>
    /// Suffix on an identifier that asks for the mono frames. CleanIdentifier strips it before any
    /// lookup.
    /// </summary>
    public const string MonoMarker = ".BW";

    public IImage GetImage(string identifier, int index)
    {
        if (LanguageModelDelegate != null)
        {
            return LanguageModelDelegate.GetImage(identifier, index);
        }

        // The marker is read before GetSymbolRecord, because the cleaning done in that lookup
        // removes it.
        var hasMonoMarker = IdentifierHasMonoMarker(identifier);

        var record = GetSymbolRecord(identifier);
        if (record == null)
        {
            return null;
        }

        // Mono requests shift the index past the colour frames. Example: with MonoFrameOffset 2,
        // identifier "7.BW" and index 0, stream 2 is requested; if AltStreamCount is 2, that is
        // out of range and null is returned. A record without a mono image ignores the marker, and
        // index 0 stays 0.
        if (hasMonoMarker && record.HasMonoImage)
        {
            index += record.MonoFrameOffset;
        }

        // An index at or beyond the stream count gives null instead of an exception.
        if (record.AltStreamCount <= index)
        {
            return null;
        }

        var image = record.LoadImage(index);

        return image;
    }

    public IImage GetImage(string identifier)
    {
        return GetImage(identifier, 0);
    }

    public IImage[] GetImages(string identifier)
    {
        if (LanguageModelDelegate != null)
        {
            return LanguageModelDelegate.GetImages(identifier);
        }

        var hasMonoMarker = IdentifierHasMonoMarker(identifier);

        var record = GetSymbolRecord(identifier);

        // No record, or a record with no streams, yields null rather than an empty array.
        if (record == null || record.AltStreamCount == 0) { return null; }

        var frameCount = record.FrameCount;
        var frameOffset = 0;

        // Frames are chosen as follows. Without a mono image, FrameCount frames are taken from 0.
        // With a mono image and the marker, MonoFrameCount frames are taken from MonoFrameOffset.
        // With a mono image but no marker, ColorFrameCount frames are taken from 0. Example: with
        // ColorFrameCount 2, MonoFrameOffset 2 and MonoFrameCount 2, "7.BW" loads streams 2 and 3,
        // and "7" loads streams 0 and 1.
        if (record.HasMonoImage)
        {
            if (hasMonoMarker)
            {
                frameCount = record.MonoFrameCount;
                frameOffset = record.MonoFrameOffset;
            }
            else  //any ambiguous chance of dealing with colour is dealt with here too 
            {
                frameCount = record.ColorFrameCount;
                frameOffset = 0;
            }
        }

        var animations = new IImage[frameCount];

        for (var index = 0; index < frameCount; index++)
        {
            animations[index] = record.LoadImage(frameOffset + index);
        }

        return animations;
    }

    /// <summary>
    /// Copies the same frame range that GetImages would load into the given record as alt streams.
    /// Returns false for a null record, a missing symbol record, or a record with no streams. It
    /// also stops at the first AddAltStream that returns a negative value, and streams added before
    /// that point stay in the record.
    /// </summary>
    public bool AddImageStreamsToRecord(string identifier, DataManager.DataRecord record)
    {
        var hasMonoMarker = IdentifierHasMonoMarker(identifier);

        if (record == null) { return false; }

        var symRecord = GetSymbolRecord(identifier);

        if (symRecord == null || symRecord.AltStreamCount == 0) { return false; }

        var frameCount = symRecord.FrameCount;
        var frameOffset = 0;

        if (symRecord.HasMonoImage)
        {
            if (hasMonoMarker)
            {
                frameCount = symRecord.MonoFrameCount;
                frameOffset = symRecord.MonoFrameOffset;
            }
            else  //any ambiguous chance of dealing with colour is dealt with here too 
            {
                frameCount = symRecord.ColorFrameCount;
                frameOffset = 0;
            }
        }

        for (var index = 0; index < frameCount; index++)
        {
            if (record.AddAltStream(symRecord.AltStreams[frameOffset + index]) < 0)
            {
                return false;
            }
        }

        return true;
    }

    private static bool IdentifierHasMonoMarker(string identifier)
    {
        return !string.IsNullOrEmpty(identifier) && identifier.EndsWith(MonoMarker);
    }

    public string GetAdjustedIdentifier(Symbol symbol)
    {
        return GetAdjustedSymbolIdentifier(symbol.ID);
    }

    /// <summary>
    /// Appends the mono suffix when the UseMonoFlag read through LWDataManager.LanguageManager is
    /// set, so 42 becomes "42.BW"; otherwise it becomes "42".
    /// </summary>
    public string GetAdjustedSymbolIdentifier(int symbolId)
    {
        if (LWDataManager.LanguageManager.UseMonoFlag)
        {
            return symbolId + MonoMarker;
        }

        return symbolId.ToString();

    }

    /// <summary>
    /// Disposes every library and closes every opened preference file. Neither collection is
    /// emptied here.
    /// </summary>
    public void Close()
    {
        foreach (var symbolManager in _symbolManagerList)
        {
            symbolManager.Dispose();
        }

        CloseSymbolatePrefs();
    }

    /// <summary>
    /// Opens the active language's symbolate prefs once and caches them by language ID. Later calls
    /// for the same language return immediately.
    /// </summary>
    private void LoadSymbolatePrefs()
    {
        if (_symbolatePrefs.ContainsKey(CultureBoss.ActiveLanguage.ID)) { return; }

        var symDPrefs = new SymbolatePrefs();
        var prefPath = CultureBoss.GetSymbolatePath(CultureBoss.ActiveLanguage);
        symDPrefs.Open(prefPath);
        _symbolatePrefs.Add(CultureBoss.ActiveLanguage.ID, symDPrefs);
    }

    private void CloseSymbolatePrefs()
    {
        foreach (var level in _symbolatePrefs.Values)
        {
            level.Close();
        }
    }

    public TagRefType GetTagRefType()
    {
        return TagRefType.SymbolTag;
    }

    public object GetRootDirectory()
    {
        // The browse root is the tag core "MJ", or null when TagBoss has no tag by that name.
        return TagBoss.GetTagCore("MJ");
    }

    private void GetSymbolMatches(List<SearchResult> resultList, SearchEntry searchEntry)
    {
        // Without an override, the search matches labels anywhere.
        LocalSearchBoss.LiteralSearchType = searchEntry.SearchTypeOverride ?? SearchTypeEnum.LabelAnywhere;
        LocalSearchBoss.LiteralSearchTerm = searchEntry.LiteralSearchTerm;
        LocalSearchBoss.SetSearchLanguage(CultureBoss.EffectiveSearchLanguage);
        LocalSearchBoss.UseLowercaseSearch = searchEntry.UseLowercaseSearch;
        // Symbolate preferences apply to this search only and are switched off after it. The
        // static filter is rebuilt first so that the current settings hold, though an open batch
        // defers that rebuild.
        LocalSearchBoss.UseSymbolatePreferences = true;

        UpdateSymbolPreferences();
        LocalSearchBoss.DoTokenSearch(SearchMethodEnum.SymbolsViaLemmas, true, SearchSequenceEnum.TermOnly);
        LocalSearchBoss.UseSymbolatePreferences = false;

        // Results that do not convert come back as null and are dropped.
        resultList.AddRange(LocalSearchBoss.ResultList
            .Select(brevityResult => ConvertBrevityResultToAtlasResult(brevityResult, TokenTypeEnum.Symbol))
            .Where(brevityResult => brevityResult != null));
    }

    public void GetPartemeMatches(List<SearchResult> resultList, SearchEntry searchEntry)
    {
        LocalSearchBoss.LiteralSearchType = SearchTypeEnum.LabelAnywhere;
        LocalSearchBoss.LiteralSearchTerm = searchEntry.LiteralSearchTerm;
        LocalSearchBoss.SetSearchLanguage(CultureBoss.EffectiveSearchLanguage);
        // The parteme sort is active only for this search. ResetStandardSort runs right after it,
        // before the already computed ResultList is read.
        LocalSearchBoss.SetStandardPartemeSort();

        LocalSearchBoss.DoTokenSearch(SearchMethodEnum.PartemesViaLemmas, true, SearchSequenceEnum.TermOnly);
        ResetStandardSort();
        foreach (var brevityResult in LocalSearchBoss.ResultList)
        {
            var atlasResult = ConvertBrevityResultToAtlasResult(brevityResult, TokenTypeEnum.Lexeme);
            if (atlasResult != null)
            {
                resultList.Add(atlasResult);
            }
        }
        // Relabels runs of results that share a lemma. It scans the whole list, including entries
        // the caller added before this call.
        AdjustPartemeResults(resultList);
    }

    /// <summary>
    /// Only symbol matches are produced here. The match, score and comparison delegates are not
    /// used.
    /// </summary>
    public void GetMatches(List<SearchResult> resultList, SearchEntry searchEntry, IsSearchMatchDelegate isSearchMatch, ScoreTextDelegate scoreText, Comparison<SearchResult> compareResults)
    {
        GetSymbolMatches(resultList, searchEntry);
    }

    public void GetDirectories(List<SearchResult> resultList, object startDir, bool getFiles, bool recurseFiles, Comparison<SearchResult> compareResults)
    {
        // A startDir that is not a TagCore becomes null, which makes the browse start from the
        // category root.
        GetFolderResults(TokenTypeEnum.Symbol, resultList, startDir as TagCore, getFiles, recurseFiles);
    }

    public void GetFolderResults(TokenTypeEnum tokenType, List<SearchResult> resultList, TagCore parentTagCore, bool getReferences, bool recurseReferences)
    {
        LocalSearchBoss.SetSearchLanguage(CultureBoss.EffectiveSearchLanguage);

        // Without a parent tag, browsing starts at the category tag class.
        parentTagCore ??= TagBoss.CategoryTagClass;
        LocalSearchBoss.DoTokenBrowse(parentTagCore, tokenType, getReferences, true, recurseReferences);
        foreach (var brevityResult in LocalSearchBoss.ResultList)
        {
            var atlasResult = ConvertBrevityResultToAtlasResult(brevityResult, tokenType);
            if (atlasResult != null)
            {
                resultList.Add(atlasResult);
            }
        }

        if (tokenType == TokenTypeEnum.Lexeme)
        {
            AdjustPartemeResults(resultList);
        }
    }

    /// <summary>
    /// For every run of adjacent results whose lexemes share LemmaFromParteme, sets each BestString
    /// to "lemma (POS tag name)". Example: run/verb, run/noun, walk become "run (&lt;verb
    /// tag&gt;)", "run (&lt;noun tag&gt;)", and walk stays unchanged. A result without a lexeme
    /// ends a run, and every member of a run needs ResultParteme set.
    /// </summary>
    private static void AdjustPartemeResults(List<SearchResult> resultList)
    {
        for (var x = 0; x < resultList.Count - 1; x++)
        {
            var lexeme = resultList[x].ResultLexeme;
            if (lexeme != null && resultList[x + 1].ResultLexeme != null && string.CompareOrdinal(lexeme.LemmaFromParteme, resultList[x + 1].ResultLexeme.LemmaFromParteme) == 0)
            {
                for (var y = x; y < resultList.Count; y++)
                {
                    if (resultList[y].ResultLexeme == null || string.CompareOrdinal(lexeme.LemmaFromParteme, resultList[y].ResultLexeme.LemmaFromParteme) != 0)
                    {
                        break;
                    }
                    resultList[y].BestString = string.Format("{0} ({1})", lexeme.LemmaFromParteme, CultureBoss.MapEnumerationToPOSTagName(resultList[y].ResultParteme.POS));
                }
            }
        }
    }

    /// <summary>
    /// Tag results become Folder entries when the match is the current category, and Tag entries
    /// otherwise, with the tag's composite name as their ID. Other results need a token type, and
    /// Unknown is inferred from whether Symbol or Lexeme is set. The Symbol type builds a Symbol
    /// result, while Lexeme or Parteme builds a Vocabulary result that keeps the symbol as
    /// ForceSymbol. Any other case returns null, which the callers filter out.
    /// </summary>
    private static SearchResult ConvertBrevityResultToAtlasResult(Brevity.SearchResult brevityResult, TokenTypeEnum tokenType)
    {
        SearchResult atlasResult = null;

        if (brevityResult.Tag != null)
        {
            var tc = brevityResult.Tag.TagCore;
            if (brevityResult.ResultOrigin == Brevity.ResultOriginEnum.CurrentCategoryMatch)
            {
                atlasResult = new SearchResult(tc, SearchResultType.Folder);
            }
            else
            {
                atlasResult = new SearchResult(tc, SearchResultType.Tag);
            }

            atlasResult.ResultOrigin = PelteMex.LWData.ResultOriginEnum.CurrentTagMatch;
            atlasResult.BestString = brevityResult.BestString;
            atlasResult.ID = tc.GetCompositeName();
        }
        else
        {
            if (tokenType == TokenTypeEnum.Unknown)
            {
                if (brevityResult.Symbol != null)
                {
                    tokenType = TokenTypeEnum.Symbol;
                }
                else if (brevityResult.Lexeme != null)
                {
                    tokenType = TokenTypeEnum.Lexeme;
                }
            }

            if (tokenType == TokenTypeEnum.Symbol)
            {
                atlasResult = new SearchResult(brevityResult.Symbol, SearchResultType.Symbol)
                {
                    ResultSense = brevityResult.Sense,
                    ResultLexeme = brevityResult.Lexeme,
                    ResultOrigin = PelteMex.LWData.ResultOriginEnum.ContentMatch,
                    BestString = brevityResult.BestString,
                    ID = brevityResult.Symbol.ID.ToString(),
                    MatchScore = brevityResult.MatchScore
                };
            }
            else if (tokenType == TokenTypeEnum.Lexeme || tokenType == TokenTypeEnum.Parteme)
            {
                atlasResult = new SearchResult(brevityResult.Lexeme, SearchResultType.Vocabulary)
                {
                    ResultSense = brevityResult.Sense,
                    ResultLexeme = brevityResult.Lexeme,
                    ForceSymbol = brevityResult.Symbol,
                    ResultOrigin = PelteMex.LWData.ResultOriginEnum.ContentMatch,
                    BestString = brevityResult.BestString,
                    ID = brevityResult.Lexeme.ID.ToString(),
                    MatchScore = brevityResult.MatchScore
                };
            }
        }

        return atlasResult;
    }

    /// <summary>
    /// Restricts searches to one library's composite names. Returns false when no search boss
    /// exists or the library name is unknown. A null or empty name clears the filter and returns
    /// true. Callers clear the dynamic filter again after their search, so the restriction does not
    /// leak into later searches.
    /// </summary>
    public bool SetDynamicLibraryFilter(string superLibraryName)
    {
        if (LocalSearchBoss == null)
        {
            return false;
        }

        if (string.IsNullOrEmpty(superLibraryName))
        {
            LocalSearchBoss.DynamicMediaFilter.ClearAll();
        }
        else
        {
            var library = GetLibrary(superLibraryName);
            if (library == null) { return false; }

            foreach (var compositeName in library.CompositeNameList)
            {
                LocalSearchBoss.DynamicMediaFilter.AddFamilyTag(compositeName);
            }
        }
        return true;
    }

    public SymbolReference GetExactSymbolRef(string label)
    {
        var refList = GetExactSymbolRefList(label);

        // Returns the first exact-label reference, or null when there is none.
        return refList.Count == 0 ? null : refList[0];
    }

    public List<SymbolReference> GetExactSymbolRefList(string label)
    {
        // Runs an exact, lowercased label search in the active language. It returns an empty list,
        // never null, and clears the dynamic filter afterwards.
        if (LocalSearchBoss == null)
        {
            return [];
        }

        LocalSearchBoss.LiteralSearchTerm = label;
        LocalSearchBoss.LiteralSearchType = SearchTypeEnum.LabelExact;
        LocalSearchBoss.UseLowercaseSearch = true;
        LocalSearchBoss.SetSearchLanguage(CultureBoss.ActiveLanguage);

        LocalSearchBoss.DoTokenSearch(SearchMethodEnum.SymbolsViaLemmas, false, SearchSequenceEnum.TermOnly);
        LocalSearchBoss.DynamicMediaFilter.ClearAll();

        return LocalSearchBoss.ResultList.Count == 0 ? [] : LocalSearchBoss.ResultList.Select(result => new SymbolReference(result.Symbol, result.Sense, true)).ToList();
    }

    public List<SymbolReference> GetSymbolRefListFromExactLabel(string label, bool exactMatch, string superLibraryName)
    {
        // Unlike GetExactSymbolRefList, this returns null both for an unknown library and when
        // nothing matches.
        if (!SetDynamicLibraryFilter(superLibraryName)) { return null; }

        LocalSearchBoss.LiteralSearchTerm = label;
        LocalSearchBoss.UseLowercaseSearch = true;
        LocalSearchBoss.SetSearchLanguage(CultureBoss.ActiveLanguage);
        // When exactMatch is set, the whole label must match. Otherwise WordExact matching is
        // used.
        if (exactMatch)
        {
            LocalSearchBoss.LiteralSearchType = SearchTypeEnum.LabelExact;
        }
        else
        {
            LocalSearchBoss.LiteralSearchType = SearchTypeEnum.WordExact;
        }

        LocalSearchBoss.DoTokenSearch(SearchMethodEnum.SymbolsViaLemmas, false, SearchSequenceEnum.TermOnly);
        LocalSearchBoss.DynamicMediaFilter.ClearAll();

        if (LocalSearchBoss.ResultList.Count == 0)
        {
            return null;
        }

        var refList = new List<SymbolReference>();
        foreach (var result in LocalSearchBoss.ResultList)
        {
            refList.Add(new SymbolReference(result.Symbol, result.Sense, true));
        }

        return refList;
    }

    public List<Symbol> GetSymbolListFromTag(string tagName, string superLibraryName)
    {
        if (!SetDynamicLibraryFilter(superLibraryName)) { return null; }

        TagCore tc = null;

        // A name containing ':' is looked up as a full tag. A bare name is searched first under
        // the generic tag class, then under the category tag class.
        if (tagName.Contains(':'))
        {
            tc = TagBoss.GetTagCore(tagName);
        }
        else
        {
            tc = TagBoss.GenericTagClass.GetDescendant(tagName) ?? TagBoss.CategoryTagClass.GetDescendant(tagName);
        }

        if (tc == null)
        {
            // The dynamic filter is cleared on this early return as well, so no library
            // restriction outlives the call.
            LocalSearchBoss.DynamicMediaFilter.ClearAll();
            return null;
        }
        LocalSearchBoss.DoTokenBrowse(tc, TokenTypeEnum.Symbol, true, false, true);
        LocalSearchBoss.DynamicMediaFilter.ClearAll();

        if (LocalSearchBoss.ResultList.Count == 0)
        {
            return null;
        }

        var symList = new List<Symbol>();
        foreach (var result in LocalSearchBoss.ResultList)
        {
            symList.Add(result.Symbol);
        }

        return symList;
    }

    /// <summary>
    /// Returns an empty list, never null, when the tag is missing or no search boss exists. The
    /// sense sort is active only for the browse, and only lexemes that are Parteme instances are
    /// kept.
    /// </summary>
    public List<Parteme> GetPartemeListFromTag(string tagName)
    {
        var partemeList = new List<Parteme>();

        TagCore tc;

        if (tagName.Contains(':'))
        {
            tc = TagBoss.GetTagCore(tagName);
        }
        else
        {
            tc = TagBoss.GenericTagClass?.GetDescendant(tagName) ?? TagBoss.CategoryTagClass?.GetDescendant(tagName);
        }

        if (tc == null || LocalSearchBoss == null)
        {
            return partemeList;
        }

        LocalSearchBoss.SetStandardSenseSort();
        LocalSearchBoss.DoTokenBrowse(tc, TokenTypeEnum.Lexeme, true, false, true);
        ResetStandardSort();

        var lexList = LocalSearchBoss.ResultList.Select(result => result.Lexeme).ToList();
        if (lexList.Count > 0)
        {
            partemeList.AddRange(lexList.OfType<Parteme>());
        }

        return partemeList;
    }

    /// <summary>
    /// Reduces an identifier to its bare id. A "::" after position 0 returns everything after it at
    /// once, skipping the other steps. Otherwise the ".BW" suffix is removed, then a "SYM:" prefix.
    /// Examples: "lib::12" becomes "12", "SYM:12.BW" becomes "12", and "12" stays "12". A "::" at
    /// index 0 is not treated as a separator.
    /// </summary>
    public static string CleanIdentifier(string identifier)
    {
        if (string.IsNullOrEmpty(identifier)) { return identifier; }
        var atIndex = identifier.IndexOf("::");
        if (atIndex > 0)
        {
            return identifier[(atIndex + 2)..];
        }
        if (identifier.EndsWith(MonoMarker))
        {
            identifier = identifier[..^MonoMarker.Length];
        }
        if (identifier.StartsWith("SYM:"))
        {
            return identifier[4..];
        }

        return identifier;
    }

    /// <summary>
    /// Returns null when the cleaned identifier is not all digits or when no model is loaded. A
    /// digit string beyond the int range makes Convert.ToInt32 throw OverflowException.
    /// </summary>
    public Symbol GetSymbol(string identifier)
    {
        identifier = CleanIdentifier(identifier);
        if (IsPositiveInteger(identifier))
        {
            var symbolId = Convert.ToInt32(identifier);
            if (!IsModelLoaded) { return null; }
            return GlobalSymbolBoss.GetSymbol(symbolId);
        }
        return null;
    }

    /// <summary>
    /// True only for a non-empty string whose characters all satisfy char.IsNumber. For example,
    /// "42" gives true, while "4a" and "" give false.
    /// </summary>
    private static bool IsPositiveInteger(string entry)
    {
        if (string.IsNullOrEmpty(entry))
        {
            return false;
        }

        for (var myIndex = 0; myIndex < entry.Length; myIndex++)
        {
            if (!char.IsNumber(entry[myIndex]))
            {
                return false;
            }
        }

        return true;
    }

    public Sense GetSense(string identifier)
    {
        // Parses without checking: non-numeric text makes Convert.ToInt32 throw FormatException,
        // and a null string converts to 0.
        var senseId = Convert.ToInt32(identifier);
        return GlobalSenseBoss.GetSense(senseId);
    }
}
