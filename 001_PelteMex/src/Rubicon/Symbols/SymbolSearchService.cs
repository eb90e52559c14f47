using System;
using System.Collections.Generic;
using System.Linq;

using Brevity;


using PelteMex.Interfaces;
using PelteMex.LWData;
using PelteMex.Rubicon.Rubicon;
using SearchEntry = PelteMex.LWData.SearchEntry;
using SearchResultType = PelteMex.LWData.SearchResultType;

namespace PelteMex.Rubicon.Symbols;

/// <summary>
/// Symbol search filter options.
/// </summary>
public class SymbolSearchFilterOptions
{
    /// <summary>
    /// bColor, Color, Black and White color schemes are supported.
    /// </summary>
    public SymbolColorScheme ColorScheme { get; set; }

    /// <summary>
    /// Filter by language ID such as English - N American
    /// </summary>
    public LanguageID? Language { get; set; }
    
    /// <summary>
    /// Used by text, rhyme and sounds-like searches. A text search with null options uses Symphony.
    /// </summary>
    public SearchTypeEnum SearchType { get; set; }
}

/// <summary>
/// Symbol search language.
/// </summary>
public class SymbolSearchLanguage
{
    /// <summary>
    /// ISO language code.
    /// </summary>
    public string isoLanguageCode { get; set; }

    /// <summary>
    /// Language ID.
    /// </summary>
    public LanguageID LanguageId { get; set; }

    /// <summary>
    /// Display name for search language to be shown in the UI
    /// </summary>
    public string DisplayName { get; set; }
}

/// <summary>
/// Symbol search result.
/// </summary>
public class SymbolSearchResult
{
    /// <summary>
    /// Search result identifier. Should be pass to SymbolsService.GetActionImageFromId to get symbol image information.
    /// </summary>
    public string Id { get; set; }

    /// <summary>
    /// Search Symbol Result name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Result type.
    /// </summary>
    public SearchResultType Type { get; set; }
}

/// <summary>
/// Symbol Searching Service.
/// </summary>
public class SymbolSearchService
{
    /// <summary>
    /// One helper built for Symphony is shared by every call to the private Search method.
    /// </summary>
    private readonly SearchHelper _searchHelper;
    
    public SymbolSearchService()
    {
        _searchHelper = new SearchHelper(SearchType.Symphony);
    }

    /// <summary>
    /// Return Default search results.
    /// </summary>
    /// <param name="filterOptions">Filter Options.</param>
    /// <returns>List of Symbol Search Results.</returns>
    public List<SymbolSearchResult> GetDefaultResults(SymbolSearchFilterOptions filterOptions)
    {
        // A cursor entry with no text produces the default result set.
        var entry = new SearchEntry(SearchEntryType.Cursor);
        return Search(entry, filterOptions, SearchHelper.CheckMatch, SearchHelper.ScoreText);
    }

    /// <summary>
    /// Search Symbols by the search term
    /// </summary>
    /// <param name="searchTerm">Search term.</param>
    /// <param name="filterOptions">Filter Options.</param>
    /// <returns>List of Symbol Search Results.</returns>
    public List<SymbolSearchResult> Search(string searchTerm, SymbolSearchFilterOptions filterOptions)
    {
        // A blank or whitespace-only term returns an empty list without searching.
        if (string.IsNullOrWhiteSpace(searchTerm))
            return new List<SymbolSearchResult>();

        // Falls back to the Symphony search type when no filter options are given.
        var entry = new SearchEntry(
            searchTerm,
            false,
            false,
            filterOptions?.SearchType ?? SearchTypeEnum.Symphony);
        return Search(entry, filterOptions, SearchHelper.CheckMatch,
            SearchHelper.ScoreText);
    }

    /// <summary>
    /// Search Symbols with rhyming parts.
    /// </summary>
    /// <param name="searchTerm">Search term.</param>
    /// <param name="filterOptions">Filter Options.</param>
    /// <returns>List of Symbol Search Results.</returns>
    public List<SymbolSearchResult> SearchForRhymes(string searchTerm, SymbolSearchFilterOptions filterOptions)
    {
        // Use Parteme phonology to find rhymes by getting the rhyme pattern from the search term
        // getting all phonologies from the parteme and searching for the rhyme patterns
        // return the list of symbols
        SearchBoss searchBoss = LWDataManager.LanguageManager.LocalSearchBoss;
        // An empty term, or no loaded SearchBoss, gives an empty list. filterOptions must not be
        // null here, because its Language and SearchType are read directly.
        if (string.IsNullOrEmpty(searchTerm) || searchBoss is null)
            return new List<SymbolSearchResult>();

        // The search language stays changed after this call. Only the private Search method
        // restores it.
        SetSearchLanguage(filterOptions.Language);

        // Phonology search is switched on so that rhyme patterns match phonologies. It is switched
        // off again before results are processed.
        searchBoss.UsePhonologySearch = true;
        searchBoss.UseLowercaseSearch = true;
        
        // The term is lowercased to match the lowercase search setting above.
        List<Parteme> partemes = searchBoss.SearchLemmaBoss.GetExactPartemeList(searchTerm.ToLower());
        List<Brevity.SearchResult> searchResults = new List<Brevity.SearchResult>();
        
        // Only root phonologies of partemes that have phonologies are used. Each one runs its own
        // search and results are appended, so the same symbol can appear more than once.
        foreach (Parteme parteme in partemes.Where(p => p.HasPhonologies))
        {
            foreach (Phonology root in parteme.Phonologies.Where(p => p.IsRoot))
            {
                // Type and term are set on the shared SearchBoss before every run.
                searchBoss.LiteralSearchType = filterOptions.SearchType;
                searchBoss.LiteralSearchTerm = root.GetRhymePattern();
                searchBoss.DoTokenSearch(SearchMethodEnum.SymbolsViaSounds, false, SearchSequenceEnum.TermOnly);
                // Results are collected right after each run, before the next run changes the
                // shared SearchBoss.
                searchResults.AddRange(searchBoss.ResultList);
            }
        }
       
        // Reset so that later searches through the shared SearchBoss are not phonology based.
        searchBoss.UsePhonologySearch = false;
        return ProcessBrevitySearchSearchResults(searchResults,filterOptions);
    }
    
    /// <summary>
    /// Search Symbols with similar sounding parts.
    /// </summary>
    /// <param name="searchTerm">Search term.</param>
    /// <param name="filterOptions">Filter Options.</param>
    /// <returns>List of Symbol Search Results.</returns>
    public List<SymbolSearchResult> SearchForSoundsLike(string searchTerm, SymbolSearchFilterOptions filterOptions)
    {
        // Same flow as the rhyme search, with the term itself as the literal and a single run.
        SearchBoss searchBoss = LWDataManager.LanguageManager.LocalSearchBoss;
        if (string.IsNullOrEmpty(searchTerm) || searchBoss is null)
            return new List<SymbolSearchResult>();

        SetSearchLanguage(filterOptions.Language);
        searchBoss.UsePhonologySearch = true;
        searchBoss.UseLowercaseSearch = true;
        searchBoss.LiteralSearchType = filterOptions.SearchType;
        searchBoss.LiteralSearchTerm = searchTerm;
        searchBoss.DoTokenSearch(SearchMethodEnum.SymbolsViaSounds, false, SearchSequenceEnum.TermOnly);
        searchBoss.UsePhonologySearch = false;
        return ProcessBrevitySearchSearchResults(searchBoss.ResultList,filterOptions);
    }

    /// <summary>
    /// Get the Exact Parteme string for a search term.
    /// </summary>
    /// <param name="searchTerm">Search term to get the exact parteme string for.</param>
    /// <returns>String of exact parteme. </returns>
    public string GetExactPartemeString(string searchTerm, SymbolSearchFilterOptions filterOptions)
    {
        // There is no null or empty check here. searchTerm, filterOptions and a loaded SearchBoss
        // must all be present.
        SearchBoss searchBoss = LWDataManager.LanguageManager.LocalSearchBoss;
        SetSearchLanguage(filterOptions.Language);
        
        Parteme parteme = searchBoss.SearchLemmaBoss.GetExactParteme(searchTerm.ToLower());
        // Null when there is no parteme or it has no phonologies. Otherwise returns the simple
        // string of the first phonology.
        return !parteme?.HasPhonologies == true ? null : parteme?.Phonologies?.First()?.ToSimpleString();
    }

    /// <summary>
    /// Search that assumes that searchTerm will be in the form of "cvcv"
    /// </summary>
    /// <param name="pattern">Pattern to search.</param>
    /// <param name="filterOptions">Filter Options.</param>
    /// <returns>List of Symbol Search Results.</returns>
    public List<SymbolSearchResult> SearchForConsonantVowelPatterns(string pattern, SymbolSearchFilterOptions filterOptions)
    {
        // Consonant Vowel Pattern Search 
        if (string.IsNullOrEmpty(pattern))
            return new List<SymbolSearchResult>();

        // Lowercasing is off, so the pattern is matched with the case it was given.
        SearchEntry entry = new SearchEntry(pattern, SearchTypeEnum.ConsonantVowelPattern)
        {
            UseLowercaseSearch = false
        };

        return Search(entry, filterOptions, SearchHelper.CheckMatch,
            SearchHelper.ScoreText);
    }

    /// <summary>
    /// Search Symbols by Search Result.
    /// </summary>
    /// <param name="searchResult">Search Result to search for.</param>
    /// <param name="filterOptions">Filter Options.</param>
    /// <returns>List of Symbol Search Results.</returns>
    public List<SymbolSearchResult> SearchBySearchResult(SymbolSearchResult searchResult, SymbolSearchFilterOptions filterOptions = null)
    {
        // The result Id is resolved as a tag. The flag tells the entry whether the result came
        // from Boardmaker. filterOptions may be null.
        SearchEntry entry = new SearchEntry(LWDataManager.LanguageManager.TagBoss.GetTagCore(searchResult.Id),
            searchResult.Type == SearchResultType.Tag, false);
        return Search(entry, filterOptions, SearchHelper.CheckMatch,
            SearchHelper.ScoreText);
    }

    /// <summary>
    /// Converts engine results from rhyme and sounds-like searches. filterOptions must not be null,
    /// because ColorScheme is read from it directly.
    /// </summary>
    private List<SymbolSearchResult> ProcessBrevitySearchSearchResults(List<Brevity.SearchResult> searchResults, SymbolSearchFilterOptions filterOptions)
    {
        // UseMonoFlag is shared state on the language manager. It is saved here and restored in
        // finally, so one search's colour choice does not carry over.
        bool oldUseMonoFlag = LWDataManager.LanguageManager.UseMonoFlag;

        try
        {
            // Only BlackAndWhite turns mono on. Color and BColor leave it off.
            LWDataManager.LanguageManager.UseMonoFlag = filterOptions?.ColorScheme == SymbolColorScheme.BlackAndWhite;

            List<SymbolSearchResult> resultList = new List<SymbolSearchResult>();
            foreach (Brevity.SearchResult r in searchResults)
            {
                // Symbol results need a searchable global symbol, and symbols that are not found
                // are dropped. Tag results skip this check.
                if (r.Symbol != null)
                {
                    // Filter out unsearchable results
                    var globalSymbol = LWDataManager.LanguageManager.GlobalSymbolBoss.GetSymbol(r.Symbol.ID);
                    if (!(globalSymbol?.IsSearchable ?? false))
                        continue;
                }

                // Symbols use the adjusted identifier. Tags use their composite name, which may be
                // null.
                string id = r.Symbol != null
                    ? LWDataManager.LanguageManager.GetAdjustedSymbolIdentifier(r.Symbol.ID)
                    : r.Tag?.TagCore?.GetCompositeName();
                // BColor checks the colour record. Every other scheme checks the mono record.
                bool hasSymbolRecord =
                    filterOptions.ColorScheme == SymbolColorScheme.BColor
                        ? LWDataManager.LanguageManager.HasSymbolRecord(id)
                        : LWDataManager.LanguageManager.HasMonoSymbolRecord(id);
              
                // Every result, tag results included, needs an id and a record in the chosen
                // scheme.
                if (id != null && hasSymbolRecord)
                {
                    resultList.Add(new SymbolSearchResult
                    {
                        Id = id,
                        Name = r.BestString,
                        Type = r.Symbol != null ? SearchResultType.Symbol : SearchResultType.Tag
                    });
                }

            }

            return resultList;
        }
        finally
        {
            LWDataManager.LanguageManager.UseMonoFlag = oldUseMonoFlag;
        }
    }

    /// <summary>
    /// Shared path for default, text, pattern and result searches. If filterOptions is null, colour
    /// counts as BColor and the current search language is kept.
    /// </summary>
    private List<SymbolSearchResult> Search(SearchEntry entry, SymbolSearchFilterOptions filterOptions,
        IsSearchMatchDelegate searchMatchDelegate,
        ScoreTextDelegate scoreText)
    {
        bool oldUseMonoFlag = LWDataManager.LanguageManager.UseMonoFlag;

        // Saved before any change so that finally can restore it. If no language was set, nothing
        // is restored, because SetSearchLanguage ignores null.
        LanguageID? oldSearchLanguage = LWDataManager.LanguageManager.CultureBoss.SearchLanguage?.ID;

        try
        {
            LWDataManager.LanguageManager.UseMonoFlag = filterOptions?.ColorScheme == SymbolColorScheme.BlackAndWhite;

            SetSearchLanguage(filterOptions?.Language);
            
            // The list below keeps the order in which DoSearch returns results.
            List<PelteMex.LWData.SearchResult> searchResults = _searchHelper.DoSearch(entry,
                searchMatchDelegate,
                scoreText,
                SearchHelper.CompareResults);
            var resultList = new List<SymbolSearchResult>(searchResults.Count);
            foreach (PelteMex.LWData.SearchResult r in searchResults)
            {
                string id = r.ResultSymbol != null ? LWDataManager.LanguageManager.GetAdjustedIdentifier(r.ResultSymbol) : r.ID;
                // Null filter options count as BColor here.
                bool isSymbolResult = filterOptions == null || filterOptions.ColorScheme == SymbolColorScheme.BColor
                    ? LWDataManager.LanguageManager.HasSymbolRecord(id)
                    : LWDataManager.LanguageManager.HasMonoSymbolRecord(id);
              
                // Only LanguageWeaver results need a record in the chosen scheme. Other result
                // types pass with any non-null id.
                if (id != null && (r.ResultType != SearchResultType.Symbol || isSymbolResult))
                {
                    resultList.Add(new SymbolSearchResult
                    {
                        Id = id,
                        Name = r.BestString,
                        Type = r.ResultType
                    });
                }
            }

            return resultList;
        }
        finally
        {
            LWDataManager.LanguageManager.UseMonoFlag = oldUseMonoFlag;
            SetSearchLanguage(oldSearchLanguage);
        }
    }
    
    /// <summary>
    /// Null means keep the current language. UpdateLanguage runs only when the language actually
    /// changes.
    /// </summary>
    private void SetSearchLanguage(LanguageID? languageId)
    {
        if(languageId == null)
            return;
        
        if(languageId != LWDataManager.LanguageManager.CultureBoss.SearchLanguage?.ID)
        {
            LWDataManager.LanguageManager.CultureBoss.SearchLanguage = 
                LWDataManager.LanguageManager.CultureBoss.GetLanguageFromLanguageID((LanguageID)languageId);

            LWDataManager.LanguageManager.UpdateLanguage();
        }
    }

    /// <summary>
    /// Returns one entry per language in SenseLanguageList. DisplayName is the English name of the
    /// language.
    /// </summary>
    public List<SymbolSearchLanguage> GetSupportedSearchLanguages(){
        List<SymbolSearchLanguage> languages = new List<SymbolSearchLanguage>();
        
        foreach (Language lang in LWDataManager.LanguageManager.CultureBoss.SenseLanguageList)
            languages.Add(new SymbolSearchLanguage(){LanguageId = lang.ID, isoLanguageCode =lang.ISOName, DisplayName =lang.EnglishName});
        
        return languages;
    }
}
