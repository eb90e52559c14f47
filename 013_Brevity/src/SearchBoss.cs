using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Brevity
{
  //
  // A SearchBoss organizes the list of results for a search operation.
  // The search operation in general works like this:
  // 1. Add filters.
  // 2. Call the appropriate search method to create a novel result list.
  // 3. Perform secondary operations with the result list, such as sorting it.
  // 4. Remove filters.
  // 5. Clear the result list.
  // In practice, there's a lot more to the workflow than that, and search classes
  // have their own somewhat unique workflow.
  //
	public class SearchBoss
	{
    // FIELD VARIABLES
    // state variables
    public bool                       IsMultiThreaded;

    // calculated variables
    public List<SearchResult>         ResultList { get; set; }

    // relational variables
    public MediaFilter                StaticMediaFilter { get; set; }
    public MediaFilter                DynamicMediaFilter { get; set; }
    public MediaFilter                SecondaryMediaFilter { get; set; }
    public MediaSorter                DynamicMediaSorter { get; set; }
		public LanguageModel              ParentModel { get; set; }
		public LemmaBoss                  SearchLemmaBoss { get; private set; }

    // support variables
    public Language                   SearchLanguage { get; private set; }
    public Language                   Line1Language { get; private set; }
    public Language                   Line2Language { get; private set; }
    public Language                   PrimaryLanguage { get; private set; }
    public Language                   DefaultLanguage { get; set; }

    // derivative variables
    public bool                       AllowWildcardsAlways = true;
    public bool                       UseLowercaseSearch = true;

    // sister variables
    public string                     CurrentSearchTerm { get; set; }
    public SearchTypeEnum             CurrentSearchType { get; set; }
    public SearchSourceEnum           CurrentSearchSource { get; set; }
    public Regex                      CurrentSearchRegex { get; set; }
    public PartOfSpeech               CurrentTargetPOS { get; set; }
    public List<int>                  CurrentSearchIDList { get; set; }
		public string                     CurrentRawSearchTerm { get; set; }
		public SearchTypeEnum             CurrentRawSearchType { get; set; }
    public bool                       CurrentUsePhonologySearch { get; set; }
    public bool                       CurrentChangedCapitalization { get; set; }
    public string                     LiteralSearchTerm { get; set; }
    public SearchTypeEnum             LiteralSearchType { get; set; }
    public bool                       UseAffixSearch { get; set; }
    public bool                       UsePhonologySearch { get; set; } // applied to search terms
    public bool                       IncludeInflectedPhonologies { get; set; } // applied to results
    public Phonology                  RhymePhonology { get; set; }
    public List<string>               TertiaryOrderList { get; set; }
    public bool                       UseCapitalizationTweaking { get; set; }
    public bool                       UseSymbolatePreferences { get; set; }
    public bool                       ForceGlobalClear { get; set; }

    // multithreading hash tables
    public Dictionary<int, SearchResult>
                                      SymbolToResultDictionary { get; set; }
    public Dictionary<int, SearchResult>
                                      PartemeToResultDictionary { get; set; }
    public Dictionary<int, SearchResult>
                                      SenseToResultDictionary { get; set; }
    public Dictionary<int, SearchResult>
                                      AudioToResultDictionary { get; set; }
    public Dictionary<int, SearchResult>
                                      VideoToResultDictionary { get; set; }

    // options
    public bool                       UseRubiconExtensions { get; set; }

    // derived settings
    public bool                       HasLiteralSearchTerm {
                                        get {
                                          if(LiteralSearchTerm == null ||
                                             LiteralSearchTerm.Length <= 0)
                                            return(false);
                                          return(true);
                                        }
                                      }

    //
    // CONSTRUCTION
    //
		// Create a search boss instance.
    // Minimal units of search results are determined by the targetTokenType.
    //
    public SearchBoss(LanguageModel model, TokenTypeEnum tokenType,
                      Language defaultLanguage, bool isMultiThreaded)
		{
			ParentModel = model;
      DefaultLanguage = defaultLanguage;
      SearchLemmaBoss = defaultLanguage.LemmaBoss;
      IsMultiThreaded = isMultiThreaded;

      UseAffixSearch = true;
      UseCapitalizationTweaking = true;

			// make a new ResultList
			ResultList = new List<SearchResult>(200);

			// make filters and sorters
			CurrentSearchTerm = "";
			CurrentSearchType = SearchTypeEnum.LabelAnywhere;
      CurrentSearchSource = SearchSourceEnum.Raw;
			StaticMediaFilter = new MediaFilter(model);
			DynamicMediaFilter = new MediaFilter(model);
      SecondaryMediaFilter = new MediaFilter(model);
			DynamicMediaSorter = new MediaSorter(model);

      // default sorter
      if(tokenType == TokenTypeEnum.Symbol)
        DynamicMediaSorter.AddSortType(SortTypeEnum.SymbolID);
      else if(tokenType == TokenTypeEnum.Sense)
        DynamicMediaSorter.AddSortType(SortTypeEnum.SenseID);
      else if(tokenType == TokenTypeEnum.Parteme)
        DynamicMediaSorter.AddSortType(SortTypeEnum.PartemeID);
      else if(tokenType == TokenTypeEnum.Lexeme)
        DynamicMediaSorter.AddSortType(SortTypeEnum.LexemeID);
      else if(tokenType == TokenTypeEnum.Audio)
        DynamicMediaSorter.AddSortType(SortTypeEnum.AudioID);
      else if(tokenType == TokenTypeEnum.Video)
        DynamicMediaSorter.AddSortType(SortTypeEnum.VideoID);
      DynamicMediaSorter.AddSortType(SortTypeEnum.Alphabetic);

      // make hash tables
      if(IsMultiThreaded)
      {
        SymbolToResultDictionary = new Dictionary<int, SearchResult>();
        PartemeToResultDictionary = new Dictionary<int, SearchResult>();
        SenseToResultDictionary = new Dictionary<int, SearchResult>();
        AudioToResultDictionary = new Dictionary<int, SearchResult>();
        VideoToResultDictionary = new Dictionary<int, SearchResult>();
      }
		}

    //
    // EXTERNAL METHODS
    //
    // Preparation includes anything time-consuming that needs to be done
    // prior to interaction with the search boss. Within reason, fields with
    // slow getters should have their operation performed as part of the
    // preparation step. Distinct preparation steps can be added or removed
    // within reason.
    public void Prepare()
    {
      FilterTokensStatically();
    }

		//
		// In order to generate results, a search boss needs the object
		// structures it is referencing to remain relatively static until
    // its services are no longer needed.
    //
		// These methods perform the actual processing of a search request.
    // Some of these routines are optimized for speed, so they are somewhat
    // more redundant than their appearance would suggest.
    //   1. A clearing step.
    //   2. A filtering step.
    //   3. A scoring step.
    //   4. An ordering step.
    // It is not necessary to do all of these steps at once, and a search
    // routine can be reinvoked as long as not too much time has passed.
    //

    public void ClearResults()
    {
      // Multithreaded mode swaps in fresh dictionaries and never touches model flags.
      // Single-threaded mode either sweeps all model marks (ForceGlobalClear, cleared after one
      // use) or clears only the tokens referenced by current results, which is cheaper.
      if(IsMultiThreaded)
      {
        SymbolToResultDictionary = new Dictionary<int, SearchResult>();
        PartemeToResultDictionary = new Dictionary<int, SearchResult>();
        SenseToResultDictionary = new Dictionary<int, SearchResult>();
        AudioToResultDictionary = new Dictionary<int, SearchResult>();
        VideoToResultDictionary = new Dictionary<int, SearchResult>();
      }
      else if(ForceGlobalClear)
      {
        ClearAll();
        ForceGlobalClear = false;
      }
      else
      {
        foreach(SearchResult srch in ResultList)
          srch.Clear();
      }
      ResultList.Clear();
    }

    /// <summary>
    /// Multithreaded results keep no helpers on the shared model objects, so there is nothing to
    /// clear.
    /// </summary>
    public void ClearResultHelpers()
    {
      if(IsMultiThreaded)
        return;
      foreach(SearchResult srch in ResultList)
        srch.ClearHelpers();
    }

    /// <summary>
    /// Full single-threaded reset of every IsMarked flag and symbol BestResult link in the model.
    /// It must run whenever results were dropped without ClearResults, or AddResult will find stale
    /// marks.
    /// </summary>
    public void ClearAll()
    {
      if(IsMultiThreaded)
      {
        ClearResults();
        return;
      }
      foreach(Sense sense in ParentModel.SenseBoss)
        sense.IsMarked = false;
      foreach(Symbol symbol in ParentModel.SymbolBoss)
      {
        symbol.IsMarked = false;
        symbol.BestResult = null;
      }
      foreach(Audio audio in ParentModel.AudioBoss)
        audio.IsMarked = false;
      foreach(Video video in ParentModel.VideoBoss)
        video.IsMarked = false;
      if(SearchLemmaBoss != null)
      {
        foreach(Lexeme lexeme in SearchLemmaBoss.LexemeList)
        {
          lexeme.IsMarked = false;
          lexeme.ParentParteme.IsMarked = false;
        }
      }
    }

    /// <summary>
    /// Single-threaded only. It sets IsViable on every symbol, audio, video, sense, parteme and
    /// lexeme from the static filter, so the per-search filter methods can skip the static check.
    /// The flags stay changed until this runs again, so it must be called again after
    /// StaticMediaFilter changes. Inactive tokens always end up not viable.
    /// </summary>
    public void FilterTokensStatically()
    {
      // this is a method that, for single-threaded searches, performs filtering operations on all the media
      // tokens before the search methods are invoked. significant time savings can come from this
      // operation, however it also salts the IsViable flags on any tokens so affected, and there is no method
      // to easily reverse the effects for all the affected tokens with negligible effort. therefore this method
      // is only to be invoked by single-threaded searches.
      if(IsMultiThreaded)
        return;

      // symbol pass
      foreach(Symbol symbol in ParentModel.SymbolBoss.SymbolList)
      {
        if(!symbol.IsActive)
          symbol.IsViable = false;
        else
          symbol.IsViable = StaticMediaFilter.PassesSymbolFilter(symbol);
      }

      // audio pass
      foreach(Audio audio in ParentModel.AudioBoss.AudioList)
      {
        if(!audio.IsActive)
          audio.IsViable = false;
        else
          audio.IsViable = StaticMediaFilter.PassesAudioFilter(audio);
      }

      // video pass
      foreach(Video video in ParentModel.VideoBoss.VideoList)
      {
        if(!video.IsActive)
          video.IsViable = false;
        else
          video.IsViable = StaticMediaFilter.PassesVideoFilter(video);
      }

      // sense pass
      foreach(Sense sense in ParentModel.SenseBoss.SenseList)
      {
        sense.IsViable = false;
        if(sense.IsActive)
          if(StaticMediaFilter.PassesSenseFilter(sense))
            sense.IsViable = true;
      }

      // double-check sense filtering applied to symbols
      foreach(Symbol symbol in ParentModel.SymbolBoss.SymbolList)
      {
        if(symbol.IsViable)
        {
          // if it passes the filter and there are senses
          if(symbol.SenseCount > 0)
          {
            // quick double-check that the sense passed filtering
            symbol.IsViable = false;
            foreach(Sense sense in symbol.Senses)
            {
              if(sense.IsViable)
              {
                symbol.IsViable = true;
                break;
              }
            }
          }
        }
      }

      // partemes and lexemes
      if(SearchLemmaBoss != null)
      {
        // partemes
        foreach(Parteme parteme in SearchLemmaBoss.PartemeList)
        {
          parteme.IsViable = false;
          if(parteme.IsActive)
            if(StaticMediaFilter.PassesPartemeFilter(parteme))
              parteme.IsViable = true;
        }

        // lexemes
        foreach(Lexeme lexeme in SearchLemmaBoss.LexemeList)
        {
          lexeme.IsViable = false;
          if(lexeme.IsActive)
            if(StaticMediaFilter.PassesLexemeFilter(lexeme))
              lexeme.IsViable = true;
        }
      }
    }

    // this method invokes the filters to decide if the symbol should display for the current search settings
    public bool SymbolPassesFilters(Symbol symbol)
    {
      // rudimentary filter suppression in case of emergencies
      if(!symbol.IsActive || StaticMediaFilter.FailAllSymbols)
        return(false);
      foreach(Filter filter in StaticMediaFilter.SymbolFilterList)
        if(filter.TagType == TagTypeEnum.Library)
          filter.IsNegated = false;
        else
        {
          filter.IsNegated = true;
          foreach(FilterRule filterRule in filter.FilterRuleList)
            filterRule.IsNegated = false;
        }
      if(!StaticMediaFilter.PassesSymbolFilter(symbol))
        return(false);
      if(!DynamicMediaFilter.PassesSymbolFilter(symbol))
        return(false);
      if(SecondaryMediaFilter != null)
        if(!SecondaryMediaFilter.PassesSymbolFilter(symbol))
          return(false);
      return(true);
    }

    // this method invokes the filters to decide if the sense should display for the current search settings
    public bool SensePassesFilters(Sense sense)
    {
      // rudimentary filter suppression in case of emergencies
      if(!sense.IsSearchable)
        return(false);
      foreach(Filter filter in StaticMediaFilter.SymbolFilterList)
      {
        filter.IsNegated = true;
        foreach(FilterRule filterRule in filter.FilterRuleList)
          filterRule.IsNegated = false;
      }
      if(!StaticMediaFilter.PassesSenseFilter(sense))
        return(false);
      if(!DynamicMediaFilter.PassesSenseFilter(sense))
        return(false);
      if(SecondaryMediaFilter != null)
        if(!SecondaryMediaFilter.PassesSenseFilter(sense))
          return(false);
      return(true);
    }

    // this method invokes the filters to decide if the audio should display for the current search settings
    public bool AudioPassesFilters(Audio audio)
    {
      // rudimentary filter suppression in case of emergencies
      if(!audio.IsSearchable)
        return(false);
      // In single-threaded mode the static audio check is treated as done by
      // FilterTokensStatically, so it is only run here when multithreaded. The video and lexeme
      // versions follow the same rule.
      if(IsMultiThreaded)
        if(!StaticMediaFilter.PassesAudioFilter(audio))
          return(false);
      if(!DynamicMediaFilter.PassesAudioFilter(audio))
        return(false);
      if(SecondaryMediaFilter != null)
        if(!SecondaryMediaFilter.PassesAudioFilter(audio))
          return(false);
      return(true);
    }

    // this method invokes the filters to decide if the video should display for the current search settings
    public bool VideoPassesFilters(Video video)
    {
      // rudimentary filter suppression in case of emergencies
      if(!video.IsSearchable)
        return(false);
      if(IsMultiThreaded)
        if(!StaticMediaFilter.PassesVideoFilter(video))
          return(false);
      if(!DynamicMediaFilter.PassesVideoFilter(video))
        return(false);
      if(SecondaryMediaFilter != null)
        if(!SecondaryMediaFilter.PassesVideoFilter(video))
          return(false);
      return(true);
    }

    // this method invokes the filters to decide if the parteme should display for the current search settings
    public bool PartemePassesFilters(Parteme parteme)
    {
      // rudimentary filter suppression in case of emergencies
      if(!parteme.IsSearchable)
        return(false);
      if(!DynamicMediaFilter.PassesPartemeFilter(parteme))
        return(false);
      if(SecondaryMediaFilter != null)
        if(!SecondaryMediaFilter.PassesPartemeFilter(parteme))
          return(false);
      // Partemes must also match the part of speech set for the current entry. Root entries set it
      // to the root's POS, and PrepareSearchParameters resets it to All.
      if(!parteme.MatchesPOS(CurrentTargetPOS))
        return(false);
      return(true);
    }

    // this method invokes the filters to decide if the lexeme should display for the current search settings
    public bool LexemePassesFilters(Lexeme lexeme)
    {
      // rudimentary filter suppression in case of emergencies
      if(!lexeme.IsSearchable)
        return(false);
      if(IsMultiThreaded)
        if(!StaticMediaFilter.PassesLexemeFilter(lexeme))
          return(false);
      if(!DynamicMediaFilter.PassesLexemeFilter(lexeme))
        return(false);
      if(SecondaryMediaFilter != null)
        if(!SecondaryMediaFilter.PassesLexemeFilter(lexeme))
          return(false);
      return(true);
    }

    // this method decides whether to include the symbol based on the current filters and whether the label
    // contains the current search term within it.
    public bool SymbolPassesSearch(Symbol symbol)
    {
      // do a filter test
      if(!SymbolPassesFilters(symbol))
        return(false);

      // if there's no search term, accept this symbol
      if(CurrentSearchTerm.Length == 0)
        return(true);

      // quick search of label
  		if(ScoreLabel(symbol.SafetyLabel.ToLower(), CurrentSearchTerm,
                    CurrentSearchType, CurrentSearchRegex) <= 0)
        return(false);

      return(true);
    }

    //
    // This utility method takes a symbol, looks through the search labels for the best match, and adds
    // that best match into the search result list.
    //
    public bool SearchSymbolForSymbol(Symbol symbol)
    {
      // do a filter test
      if(!SymbolPassesFilters(symbol))
        return(false);

      float          rowScore = 1;
      string         bestLabel = null;
      bool           hasCapitalizationMismatch = false;

      // if there's a search term
      if(CurrentSearchTerm.Length > 0)
      {
        // find out if this symbol has search labels
        if(!symbol.HasSearchLabels(SearchLanguage))
          return(false);

        // find out what label the symbol prefers to show and if it's a perfect match
        rowScore = -1f;
        foreach(string label in symbol.GetSearchLabels(SearchLanguage))
        {
          bool perfectMatch = false;

          string searchLabel = label;
          // Labels are lowercased here only when the symbol has a capital and the boss's labels
          // are not already stored lowercase. This matches the lowercased search term.
          if(symbol.HasSearchCapital(SearchLanguage) && !ParentModel.SymbolBoss.AreSearchLabelsLowercase)
            searchLabel = label.ToLower();

          float score = ScoreLabel(searchLabel, CurrentSearchTerm,
                                   CurrentSearchType, CurrentSearchRegex);

          if(UseLowercaseSearch)
          {
            // if the score was high enough to be a perfect score
            if(score >= 4)
            {
              // penalize the result if the user requested capitalization and the label
              // isn't capitalized, or if the user requested lower-case and it's not
              if(symbol.HasSearchCapital(SearchLanguage) &&
                 String.CompareOrdinal(label, searchLabel) != 0)
              {
                // if the label is capitalized but the search wasn't, notify the user
                if(!CurrentChangedCapitalization)
                  perfectMatch = true;
                else if(UseCapitalizationTweaking)
                  score += 0.001f;
              }

              // if the search is capitalized but the label is lower-cased, notify the user
              else if(CurrentChangedCapitalization)
                perfectMatch = true;

              // otherwise give a small bonus for non-capitalized label and non-capitalized search
              else
              {
                if(UseCapitalizationTweaking)
                  score += 0.001f;
              }
            }

            // although this is not a perfect match, penalize if casing isn't consistent
            else if(symbol.HasSearchCapital(SearchLanguage))
            {
              if(!CurrentChangedCapitalization)
                perfectMatch = true;
            }

            // if the search is capitalized but the label is lower-cased, notify the user
            else if(CurrentChangedCapitalization)
              perfectMatch = true;
          }

          // select scores in descending order
          if(score > rowScore)
          {
            // select secondary label in preference order: Line1Language vs SearchLanguage
            if(SearchLanguage == Line1Language)
              bestLabel = label;
            else if(Line1Language != null)
              bestLabel = symbol.GetBestLabel(Line1Language);
            else
              bestLabel = "";

            rowScore = score;
            hasCapitalizationMismatch = perfectMatch;
          }
        }
      }

      // otherwise just get the best label from the prospective language
      else
      {
        // go through ID lists to give a negative result ranking, because ID lists
        // produce identical results, and ID lists still need to go through
        // filtering and sorting procedures
        if(CurrentSearchType == SearchTypeEnum.IDList)
        {
          if(Line1Language != null)
            bestLabel = symbol.GetBestLabel(Line1Language);
          else
            bestLabel = "";
          // ID-list symbols get the top score so they pass the rowScore >= 0 check. An empty term
          // with any other type keeps the default score of 1.
          rowScore = 5;
        }
        else
        {
          if(Line1Language != null)
            bestLabel = symbol.GetBestLabel(Line1Language);
          else
            bestLabel = "";
        }
      }

      // if the score is sufficient, do a row add
      if(rowScore >= 0)
      {
        // add second line
        if(Line2Language != null)
        {
          string line2 = symbol.GetBestLabel(Line2Language);
          if(!String.IsNullOrEmpty(line2))
            bestLabel = String.Format("{0}\r\n{1}", bestLabel, line2);
        }

        AddSymbolResult(symbol, null, null, rowScore, bestLabel, hasCapitalizationMismatch);
      }
      return(true);
    }

    //
    // This utility method takes a parteme, finds all symbols owned by the parteme, and adds
    // this collection as one search result.
    //
    public bool SearchPartemeForSymbols(Parteme parteme, bool useLower)
    {
      // quick pass for foreign parteme
      if(!parteme.HasSenses)
        return(false);

      // do a filter test
      if(!PartemePassesFilters(parteme))
        return(false);

      float          matchScore = 1;
      bool           hasCapitalizationMismatch = false;

      // quick search using phonology or search term
      if(CurrentUsePhonologySearch)
      {
        if(!parteme.HasPhonologies)
          return(false);
        matchScore = GetPartemePhonologyScore(parteme);
      }
      else if(CurrentSearchTerm.Length > 0)
      {
        // if the current token is capitalized, first do a lower-case test
        if(useLower && parteme.HasCapital)
          matchScore = ScoreLabel(parteme.SafetyLabel.ToLower(), CurrentSearchTerm,
                                  CurrentSearchType, CurrentSearchRegex);
        else
          matchScore = ScoreLabel(parteme.SafetyLabel, CurrentSearchTerm,
                                  CurrentSearchType, CurrentSearchRegex);

        // if the user specified capitalized terms, and the token has capitalized
        // terms, then notify the user
        if(useLower && matchScore >= 4)
        {
          // if the score was high enough to be a perfect score
          // penalize the result if the user requested capitalization and it's not present
          if(parteme.HasCapital)
          {
            // if the label is capitalized but the search wasn't, notify the user
            if(!CurrentChangedCapitalization)
              hasCapitalizationMismatch = true;
            else if(UseCapitalizationTweaking)
              matchScore += 0.001f;
          }

          // if the search is capitalized but the label is lower-cased, notify the user
          else if(CurrentChangedCapitalization)
            hasCapitalizationMismatch = true;

          // otherwise give a small bonus for non-capitalized label and non-capitalized search
          else if(UseCapitalizationTweaking)
            matchScore += 0.001f;
        }
      }
      // A negative score means the parteme did not match, and no lexemes are expanded.
      if(matchScore < 0)
        return(false);

      // foreach sense in the parteme
      foreach(Lexeme lexeme in parteme.Lexemes)
      {
        // quick check for translation zero case
        if(lexeme.Sense != null)
        {
          // do lexeme filter test
          if(LexemePassesFilters(lexeme))
          {
            // if heteronym, give lexeme phoneme score
            if(CurrentUsePhonologySearch && parteme.IsHeteronym)
            {
              // This overwrites matchScore for all later lexemes too. Each heteronym lexeme is
              // therefore scored by its own pronunciation.
              matchScore = GetLexemePhonologyScore(parteme, lexeme);
              if(matchScore < 0)
                continue;
            }

            // find sense and tagged senses
            Sense sense = lexeme.Sense;
            // The lexeme's sense comes first, followed by senses reached through link tags.
            // HasSymbol links add symbol senses. Gendered links add the other-gender sense, and
            // for a placeholder with no search-language lexemes also that placeholder's symbol
            // senses. The list can hold duplicates, and AddResult merges them.
            List<Sense> senseList = new List<Sense>();
            senseList.Add(sense);
            foreach(Tag tag in sense.GetTagListFromTagCore(ParentModel.TagBoss.LinkTagCore))
            {
              if(tag.TagRelation == TagRelationEnum.HasSymbol)
              {
                Sense linkedSense = ParentModel.GetSense(tag.LinkID);
                if(linkedSense != null)
                  senseList.Add(linkedSense);
              }

              // for nouns, look for gendered alternates and add if appropriate
              if(tag.TagRelation == TagRelationEnum.HasMasculine ||
                 tag.TagRelation == TagRelationEnum.HasFeminine)
              {
                Sense linkedSense = ParentModel.GetSense(tag.LinkID);
                if(linkedSense != null)
                {
                  // if there are no lexemes, it's a placeholder for and variant of the non-gendered
                  // meaning, and it should be included
                  if(linkedSense.GetLexemeCount(SearchLanguage) == 0)
                  {
                    senseList.Add(linkedSense);
                    foreach(Tag linkedTag in linkedSense.GetTagListFromTagCore(ParentModel.TagBoss.LinkTagCore))
                    {
                      if(linkedTag.TagRelation == TagRelationEnum.HasSymbol)
                      {
                        Sense linkedSymbolSense = ParentModel.GetSense(linkedTag.LinkID);
                        if(linkedSymbolSense != null)
                          senseList.Add(linkedSymbolSense);
                      }
                    }
                  }
                }
              }
              else if(tag.TagRelation == TagRelationEnum.MasculineOf ||
                      tag.TagRelation == TagRelationEnum.FeminineOf)
              {
                Sense linkedSense = ParentModel.GetSense(tag.LinkID);
                if(linkedSense != null)
                  senseList.Add(linkedSense);
              }
            }

            // do this for sense and all tagged senses
            foreach(Sense currentSense in senseList)
            {
              // do a filter test
              if(currentSense.SymbolCount == 0 || !SensePassesFilters(currentSense))
                continue;

              // foreach symbol
              foreach(Symbol symbol in currentSense.Symbols)
              {
                // do a filter test
                if(SymbolPassesFilters(symbol))
                {
                  // choose the lexeme to use as a reference, with preference for the linked sense
                  string secondLabel = parteme.SafetyLabel;
                  // Line 2 of the display repeats the lemma only when Line1 is the search
                  // language. Otherwise it shows the symbol's Line1 label for this sense, or
                  // nothing.
                  if(Line1Language != SearchLanguage)
                  {
                    if(Line1Language == null)
                      secondLabel = "";
                    else
                    {
                      secondLabel = symbol.GetBestLabel(currentSense, Line1Language, false);
                      if(secondLabel == null)
                        secondLabel = "";
                    }
                  }

                  // add second line
                  if(Line2Language != null)
                  {
                    string line2 = symbol.GetBestLabel(currentSense, Line2Language, false);
                    if(!String.IsNullOrEmpty(line2))
                      secondLabel = String.Format("{0}\r\n{1}", secondLabel, line2);
                  }

                  AddSymbolResult(symbol, currentSense, lexeme, matchScore,
                                  secondLabel, hasCapitalizationMismatch);
                }
              }
            }
          }
        }
      }
      return(true);
    }

    //
    // This utility method takes a parteme, finds all media tokens of the specified type
    // owned by the parteme, and adds this collection as one search result.
    //
    public bool SearchPartemeForMedia(Parteme parteme, TokenTypeEnum tokenType, bool useLower)
    {
      // quick pass for foreign parteme
      if(!parteme.HasSenses)
        return(false);

      // do a filter test
      if(!PartemePassesFilters(parteme))
        return(false);

      float          matchScore = 1;
      bool           hasCapitalizationMismatch = false;

      // quick search using phonology or search term
      if(CurrentUsePhonologySearch)
      {
        if(!parteme.HasPhonologies)
          return(false);
        matchScore = GetPartemePhonologyScore(parteme);
      }
      else if(CurrentSearchTerm.Length > 0)
      {
        // if the current token is capitalized, first do a lower-case test
        if(useLower && parteme.HasCapital)
          matchScore = ScoreLabel(parteme.SafetyLabel.ToLower(), CurrentSearchTerm,
                                  CurrentSearchType, CurrentSearchRegex);
        else
          matchScore = ScoreLabel(parteme.SafetyLabel, CurrentSearchTerm,
                                  CurrentSearchType, CurrentSearchRegex);

        // if the user specified capitalized terms, and the token has capitalized
        // terms, then notify the user
        if(useLower && matchScore >= 4)
        {
          // if the score was high enough to be a perfect score
          // penalize the result if the user requested capitalization and it's not present
          if(parteme.HasCapital)
          {
            // if the label is capitalized but the search wasn't, notify the user
            if(!CurrentChangedCapitalization)
              hasCapitalizationMismatch = true;
            else if(UseCapitalizationTweaking)
              matchScore += 0.001f;
          }

          // if the search is capitalized but the label is lower-cased, notify the user
          else if(CurrentChangedCapitalization)
            hasCapitalizationMismatch = true;

          // otherwise give a small bonus for non-capitalized label and non-capitalized search
          else if(UseCapitalizationTweaking)
            matchScore += 0.001f;
        }
      }
      if(matchScore < 0)
        return(false);

      // media specific, do parteme-generic media first
      if(tokenType == TokenTypeEnum.Audio)
      {
        foreach(Audio audio in parteme.GetLinkedTokenList(TagRelationEnum.HasPartemeAudio))
          if(AudioPassesFilters(audio))
            AddResult(TokenTypeEnum.Audio, null, parteme.DefaultLexemeSense, parteme.DefaultLexeme,
                      audio, null, matchScore, parteme.Lemma, hasCapitalizationMismatch);
      }
      else
      {
        foreach(Video video in parteme.GetLinkedTokenList(TagRelationEnum.HasPartemeVideo))
          if(VideoPassesFilters(video))
            AddResult(TokenTypeEnum.Video, null, parteme.DefaultLexemeSense, parteme.DefaultLexeme,
                      null, video, matchScore, parteme.Lemma, hasCapitalizationMismatch);
      }

      // foreach lexeme in the parteme
      foreach(Lexeme lexeme in parteme.Lexemes)
      {
        // quick check for translation zero case
        if(lexeme.Sense != null)
        {
          // do a filter test
          if(LexemePassesFilters(lexeme))
          {
            // if heteronym, give lexeme phoneme score
            if(CurrentUsePhonologySearch && parteme.IsHeteronym)
            {
              matchScore = GetLexemePhonologyScore(parteme, lexeme);
              if(matchScore < 0)
                continue;
            }

            // find sense and tagged senses
            Sense sense = lexeme.Sense;
            List<Sense> senseList = new List<Sense>();
            senseList.Add(sense);
            foreach(Tag tag in sense.GetTagListFromTagCore(ParentModel.TagBoss.LinkTagCore))
            {
              if(tag.TagRelation == TagRelationEnum.HasSymbol)
              {
                Sense linkedSense = ParentModel.GetSense(tag.LinkID);
                if(linkedSense != null)
                  senseList.Add(linkedSense);
              }

              // for nouns, look for gendered alternates and add if appropriate
              if(tag.TagRelation == TagRelationEnum.HasMasculine ||
                 tag.TagRelation == TagRelationEnum.HasFeminine)
              {
                Sense linkedSense = ParentModel.GetSense(tag.LinkID);
                if(linkedSense != null)
                {
                  // if there are no lexemes, it's a placeholder for and variant of the non-gendered
                  // meaning, and it should be included
                  if(linkedSense.GetLexemeCount(SearchLanguage) == 0)
                  {
                    senseList.Add(linkedSense);
                    foreach(Tag linkedTag in linkedSense.GetTagListFromTagCore(ParentModel.TagBoss.LinkTagCore))
                    {
                      if(linkedTag.TagRelation == TagRelationEnum.HasSymbol)
                      {
                        Sense linkedSymbolSense = ParentModel.GetSense(linkedTag.LinkID);
                        if(linkedSymbolSense != null)
                          senseList.Add(linkedSymbolSense);
                      }
                    }
                  }
                }
              }
              else if(tag.TagRelation == TagRelationEnum.MasculineOf ||
                      tag.TagRelation == TagRelationEnum.FeminineOf)
              {
                Sense linkedSense = ParentModel.GetSense(tag.LinkID);
                if(linkedSense != null)
                  senseList.Add(linkedSense);
              }
            }

            // do this for sense and all tagged senses
            foreach(Sense currentSense in senseList)
            {
              // media specific
              if(tokenType == TokenTypeEnum.Audio)
              {
                // do a filter test
                if(currentSense.AudioCount > 0 && SensePassesFilters(currentSense))
                {
                  // first add audios
                  foreach(Audio audio in currentSense.GetLinkedTokenList(TagRelationEnum.HasAudio))
                  {
                    if(AudioPassesFilters(audio))
                    {
                      string bestLabel = GetBestLabelFromSense(currentSense, parteme.Lemma);
                      AddAudioResult(audio, currentSense, matchScore, bestLabel, hasCapitalizationMismatch);
                    }
                  }
                }
              }
              else
              {
                // do a filter test
                if(currentSense.VideoCount > 0 && SensePassesFilters(currentSense))
                {
                  // first add videos
                  foreach(Video video in currentSense.GetLinkedTokenList(TagRelationEnum.HasVideo))
                  {
                    if(VideoPassesFilters(video))
                    {
                      string bestLabel = GetBestLabelFromSense(currentSense, parteme.Lemma);
                      AddVideoResult(video, currentSense, matchScore, bestLabel, hasCapitalizationMismatch);
                    }
                  }
                }
              }
            }
          }
        }
      }
      return(true);
    }

    //
    // This utility method takes a parteme, finds all senses owned by the parteme, and adds
    // this collection as one search result.
    //
    public bool SearchPartemeForSenses(Parteme parteme, bool useLower)
    {
      // quick pass for foreign parteme
      if(!parteme.HasSenses)
        return(false);

      // do a filter test
      if(!PartemePassesFilters(parteme))
        return(false);

      float          matchScore = 1;
      bool           hasCapitalizationMismatch = false;

      // quick search using phonology or search term
      if(CurrentUsePhonologySearch)
      {
        if(!parteme.HasPhonologies)
          return(false);
        matchScore = GetPartemePhonologyScore(parteme);
      }
      else if(CurrentSearchTerm.Length > 0)
      {
        // if the current token is capitalized, first do a lower-case test
        if(useLower && parteme.HasCapital)
          matchScore = ScoreLabel(parteme.SafetyLabel.ToLower(), CurrentSearchTerm,
                                  CurrentSearchType, CurrentSearchRegex);
        else
          matchScore = ScoreLabel(parteme.SafetyLabel, CurrentSearchTerm,
                                  CurrentSearchType, CurrentSearchRegex);

        // if the user specified capitalized terms, and the token has capitalized
        // terms, then notify the user
        if(useLower && matchScore >= 4)
        {
          // if the score was high enough to be a perfect score
          // penalize the result if the user requested capitalization and it's not present
          if(parteme.HasCapital)
          {
            // if the label is capitalized but the search wasn't, notify the user
            if(!CurrentChangedCapitalization)
              hasCapitalizationMismatch = true;
            else if(UseCapitalizationTweaking)
              matchScore += 0.001f;
          }

          // if the search is capitalized but the label is lower-cased, notify the user
          else if(CurrentChangedCapitalization)
            hasCapitalizationMismatch = true;

          // otherwise give a small bonus for non-capitalized label and non-capitalized search
          else if(UseCapitalizationTweaking)
            matchScore += 0.001f;
        }
      }
      if(matchScore < 0)
        return(false);

      // foreach sense in the parteme
      foreach(Lexeme lexeme in parteme.Lexemes)
      {
        // quick check for translation zero case
        if(lexeme.Sense != null)
        {
          // do a filter test
          if(LexemePassesFilters(lexeme))
          {
            // if heteronym, give lexeme phoneme score
            if(CurrentUsePhonologySearch && parteme.IsHeteronym)
            {
              matchScore = GetLexemePhonologyScore(parteme, lexeme);
              if(matchScore < 0)
                continue;
            }

            // find sense and tagged senses
            Sense sense = lexeme.Sense;
            List<Sense> senseList = new List<Sense>();
            senseList.Add(sense);
            foreach(Tag tag in sense.GetTagListFromTagCore(ParentModel.TagBoss.LinkTagCore))
            {
              if(tag.TagRelation == TagRelationEnum.HasSymbol)
              {
                Sense linkedSense = ParentModel.GetSense(tag.LinkID);
                if(linkedSense != null)
                  senseList.Add(linkedSense);
              }

              // for nouns, look for gendered alternates and add if appropriate
              if(tag.TagRelation == TagRelationEnum.HasMasculine ||
                 tag.TagRelation == TagRelationEnum.HasFeminine)
              {
                Sense linkedSense = ParentModel.GetSense(tag.LinkID);
                if(linkedSense != null)
                {
                  // it's a placeholder for and variant of the non-gendered meaning, but must be included
                  // as a link for senses which lack a non-gendered parent
                  senseList.Add(linkedSense);
                  foreach(Tag linkedTag in linkedSense.GetTagListFromTagCore(ParentModel.TagBoss.LinkTagCore))
                  {
                    if(linkedTag.TagRelation == TagRelationEnum.HasSymbol)
                    {
                      Sense linkedSymbolSense = ParentModel.GetSense(linkedTag.LinkID);
                      if(linkedSymbolSense != null)
                        senseList.Add(linkedSymbolSense);
                    }
                  }
                }
              }
            }

            // do this for sense and all tagged senses
            foreach(Sense currentSense in senseList)
            {
              // do a filter test
              if(SensePassesFilters(currentSense))
              {
                // media specific, add senses
                // first set the best label from preference order:
                // search->line1->line2
                string secondLabel = parteme.SafetyLabel;
                if(Line1Language != SearchLanguage)
                {
                  if(Line1Language == null)
                    secondLabel = "";
                  else
                  {
                    secondLabel = currentSense.GetBestLabel(Line1Language, false);
                    if(secondLabel == null)
                      secondLabel = "";
                  }
                }

                // add second line
                if(Line2Language != null)
                {
                  string line2 = currentSense.GetBestLabel(Line2Language, false);
                  if(!String.IsNullOrEmpty(line2))
                    secondLabel = String.Format("{0}\r\n{1}", secondLabel, line2);
                }

                AddSenseResult(currentSense, lexeme, matchScore,
                                secondLabel, hasCapitalizationMismatch);
              }
            }
          }
        }
      }
      return(true);
    }

    /// <summary>
    /// Builds a display label for a sense. When Line1 differs from the search language, the given
    /// label is replaced by the Line1 default lexeme, or the first generic lexeme label. A Line2
    /// label, when there is one, is added on a new line. Languages without senses contribute
    /// nothing, and the input label is kept.
    /// </summary>
    public string GetBestLabelFromSense(Sense sense, string bestLabel)
    {
      // the user can specify a line2, but not a line3, so secondary labels can contain
      // a third line of text, in whatever order the operation is most tolerant of
      if(Line1Language != SearchLanguage)
      {
        if(Line1Language != null && Line1Language.HasSenses)
        {
          if(sense.GetDefaultLexeme(Line1Language) != null)
            bestLabel = sense.GetDefaultLexeme(Line1Language).LemmaFromParteme;
          else
          {
            List<string> genericSenses = sense.GetLexemeLabelList(Line1Language, true);
            if(genericSenses.Count > 0)
              bestLabel = genericSenses[0];
          }
        }
      }
      if(Line2Language != null && Line2Language.HasSenses && Line2Language.HasSenses)
      {
        string line2 = "";
        if(sense.GetDefaultLexeme(Line2Language) != null)
          line2 = sense.GetDefaultLexeme(Line2Language).LemmaFromParteme;
        else
        {
          List<string> genericSenses = sense.GetLexemeLabelList(Line2Language, true);
          if(genericSenses.Count > 0)
            line2 = genericSenses[0];
        }
        if(line2.Length > 0)
          bestLabel = String.Format("{0}\r\n{1}", bestLabel, line2);
      }
      return(bestLabel);
    }

    /// <summary>
    /// Best score over the parteme's pronunciations. Inflected pronunciations count only with
    /// IncludeInflectedPhonologies. With a rhyme target set, a pronunciation counts only if it is a
    /// perfect rhyme. Returns -1 when nothing qualifies.
    /// </summary>
    public float GetPartemePhonologyScore(Parteme parteme)
    {
      float score = -1;

      // foreach phonology
      foreach(Phonology phonology in parteme.Phonologies)
      {
        // skip inflected phonologies and sense phonologies
        if(!phonology.HasInflectionType || IncludeInflectedPhonologies)
        {
          float phonologyScore = ScoreLabel(phonology.Pronunciation, CurrentSearchTerm,
                                            CurrentSearchType, CurrentSearchRegex);
          if(phonologyScore > score)
          {
            if(RhymePhonology == null ||
               RhymePhonology.IsPerfectRhyme(phonology, CurrentRawSearchTerm))
              score = phonologyScore;
          }
        }
      }
      return(score);
    }

    /// <summary>
    /// Same as the parteme version, but only pronunciations tied to this lexeme or to no lexeme
    /// count. This separates heteronym readings.
    /// </summary>
    public float GetLexemePhonologyScore(Parteme parteme, Lexeme lexeme)
    {
      float score = -1;

      // foreach phonology
      foreach(Phonology phonology in parteme.Phonologies)
      {
        // skip inflected phonologies and sense phonologies
        if(!phonology.HasInflectionType || IncludeInflectedPhonologies)
        {
          if(phonology.Lexeme == null || phonology.Lexeme == lexeme)
          {
            float phonologyScore = ScoreLabel(phonology.Pronunciation, CurrentSearchTerm,
                                              CurrentSearchType, CurrentSearchRegex);
            if(phonologyScore > score)
            {
              if(RhymePhonology == null ||
                 RhymePhonology.IsPerfectRhyme(phonology, CurrentRawSearchTerm))
                score = phonologyScore;
            }
          }
        }
      }
      return(score);
    }

    /// <summary>
    /// Reusable parteme score. It returns -1 when a phonology search hits a parteme with no
    /// phonologies, 5 for ID lists, and 1 when there is no term. hasCapitalizationMismatch is only
    /// ever set to true, so the caller must start it at false.
    /// </summary>
    public float GetPartemeScore(Parteme parteme, bool useLower, ref bool hasCapitalizationMismatch)
    {
      // quick search using phonology or search term
      if(CurrentUsePhonologySearch)
      {
        if(!parteme.HasPhonologies)
          return(-1);
        else
          return(GetPartemePhonologyScore(parteme));
      }
      else if(CurrentSearchTerm.Length > 0)
      {
        // if the current token is capitalized, first do a lower-case test
        float rowScore;
        if(useLower && parteme.HasCapital)
          rowScore = ScoreLabel(parteme.Lemma.ToLower(), CurrentSearchTerm,
                                CurrentSearchType, CurrentSearchRegex);
        else
          rowScore = ScoreLabel(parteme.Lemma, CurrentSearchTerm,
                                CurrentSearchType, CurrentSearchRegex);

        // if the user specified capitalized terms, and the token has capitalized
        // terms, then notify the user
        if(useLower && rowScore >= 4)
        {
          // if the score was high enough to be a perfect score
          // penalize the result if the user requested capitalization and it's not present
          if(parteme.HasCapital)
          {
            // if the label is capitalized but the search wasn't, notify the user
            if(!CurrentChangedCapitalization)
              hasCapitalizationMismatch = true;
            else if(UseCapitalizationTweaking)
              rowScore += 0.001f;
          }

          // if the search is capitalized but the label is lower-cased, notify the user
          else if(CurrentChangedCapitalization)
            hasCapitalizationMismatch = true;

          // otherwise give a small bonus for non-capitalized label and non-capitalized search
          else if(UseCapitalizationTweaking)
            rowScore += 0.001f;
        }
        return(rowScore);
      }
      else if(CurrentSearchType == SearchTypeEnum.IDList)
        return(5); // ID list matches share the top score
      else
        return(1); // element is in search list w/o search term
    }

    /// <summary>
    /// Adds one result per parteme that matches. The result carries the first viable sense and
    /// symbol, which may be null when none pass the filters. Unlike the other parteme searches,
    /// partemes without senses are not skipped here.
    /// </summary>
    public bool SearchPartemeForParteme(Parteme parteme, bool useLower)
    {
      // do a filter test
      if(!PartemePassesFilters(parteme))
        return(false);

      float          matchScore = -1;
      bool           hasCapitalizationMismatch = false;

      // quick search using phonology or search term
      if(CurrentUsePhonologySearch)
      {
        if(!parteme.HasPhonologies)
          return(false);
        matchScore = GetPartemePhonologyScore(parteme);
      }
      else if(CurrentSearchTerm.Length > 0)
      {
        // if the current token is capitalized, first do a lower-case test
        if(useLower && parteme.HasCapital)
          matchScore = ScoreLabel(parteme.Lemma.ToLower(), CurrentSearchTerm,
                                  CurrentSearchType, CurrentSearchRegex);
        else
          matchScore = ScoreLabel(parteme.Lemma, CurrentSearchTerm,
                                  CurrentSearchType, CurrentSearchRegex);

        // if the user specified capitalized terms, and the token has capitalized
        // terms, then notify the user
        if(useLower && matchScore >= 4)
        {
          // if the score was high enough to be a perfect score
          // penalize the result if the user requested capitalization and it's not present
          if(parteme.HasCapital)
          {
            // if the label is capitalized but the search wasn't, notify the user
            if(!CurrentChangedCapitalization)
              hasCapitalizationMismatch = true;
            else if(UseCapitalizationTweaking)
              matchScore += 0.001f;
          }

          // if the search is capitalized but the label is lower-cased, notify the user
          else if(CurrentChangedCapitalization)
            hasCapitalizationMismatch = true;

          // otherwise give a small bonus for non-capitalized label and non-capitalized search
          else if(UseCapitalizationTweaking)
            matchScore += 0.001f;
        }
      }

      // go through ID lists to give a negative result ranking, because ID lists
      // produce identical results, and ID lists still need to go through
      // filtering and sorting procedures
      else if(CurrentSearchType == SearchTypeEnum.IDList)
        matchScore = 5;
      else
        matchScore = 1;
      if(matchScore < 0)
        return(false);
      // In single-threaded mode the cached defaults depend on the IsViable flags from the last
      // FilterTokensStatically call.
      Sense sense = GetDefaultViableSense(parteme);
      Symbol symbol = GetDefaultViableSymbol(sense);
      AddPartemeResult(symbol, sense, parteme, matchScore, parteme.Lemma, hasCapitalizationMismatch);
      return(true);
    }

    //
    // This method decides whether to include the audio based on the current filters and whether the label
    // contains the current search term within it.
    //
    public bool SearchAudioForAudio(Audio audio)
    {
      if(!AudioPassesFilters(audio))
        return(false);

      float matchScore = 1;
      string bestLabel = null;

      // quick search using search term
      if(CurrentSearchTerm.Length > 0)
      {
        bestLabel = audio.SafetyLabel;
        matchScore = ScoreLabel(audio.SafetyLabel.ToLower(), CurrentSearchTerm,
                                CurrentSearchType, CurrentSearchRegex);
      }
      else if(CurrentSearchType == SearchTypeEnum.IDList)
      {
        bestLabel = audio.SafetyLabel;
        matchScore = 5;
      }
      else
        bestLabel = audio.SafetyLabel;

      if(matchScore >= 0)
        AddAudioResult(audio, null, matchScore, bestLabel, false);
      return(true);
    }

    public bool SearchVideoForVideo(Video video)
    {
      if(!VideoPassesFilters(video))
        return(false);

      float matchScore = 1;
      string bestLabel = null;

      // quick search using search term
      if(CurrentSearchTerm.Length > 0)
      {
        bestLabel = video.SafetyLabel;
        matchScore = ScoreLabel(video.SafetyLabel.ToLower(), CurrentSearchTerm,
                                CurrentSearchType, CurrentSearchRegex);
      }
      else if(CurrentSearchType == SearchTypeEnum.IDList)
      {
        bestLabel = video.SafetyLabel;
        matchScore = 5;
      }
      else
        bestLabel = video.SafetyLabel;

      if(matchScore >= 0)
        AddVideoResult(video, null, matchScore, bestLabel, false);
      return(true);
    }

    /// <summary>
    /// Multithreaded mode tests the filters directly, because the IsViable flags behind the cached
    /// default are only valid for single-threaded searches.
    /// </summary>
    private Symbol GetDefaultViableSymbol(Sense sense)
    {
      if(sense == null)
        return(null);
      if(IsMultiThreaded)
      {
        if(sense.SymbolCount == 0)
          return(null);
        foreach(Symbol symbol in sense.Symbols)
          if(SymbolPassesFilters(symbol))
            return(symbol);
        return(null);
      }
      else
        return(sense.DefaultViableSymbol);
    }

    private Sense GetDefaultViableSense(Parteme parteme)
    {
      if(parteme == null)
        return(null);
      if(IsMultiThreaded)
      {
        if(parteme.LexemeCount == 0)
          return(null);
        foreach(Lexeme lexeme in parteme.Lexemes)
          if(lexeme.Sense != null)
            if(SensePassesFilters(lexeme.Sense))
              return(lexeme.Sense);
        return(null);
      }
      else
        return(parteme.DefaultViableSense);
    }

    //
    // This method swaps the search token buffer out in order to apply tag filters
    // to the search token buffer in order to browse with a tag, and then restores
    // the search token buffer.
    //
    public void DoTokenBrowse(TagCore baseTagCore, TokenTypeEnum targetTokenType,
                              bool includeTokens, bool includeTags,
                              bool useRecursion)
    {
      if(baseTagCore == null)
        return;

      // clear result list
      PrepareSearchParameters("", SearchTypeEnum.Anything);
      ClearResults();

      // do tags first
      if(includeTags && baseTagCore.HasChildren)
      {
        ResultOriginEnum origin = ResultOriginEnum.CurrentCategoryMatch;
        if(!baseTagCore.IsCategory)
          origin = ResultOriginEnum.CurrentTagMatch;
        foreach(TagCore tagCore in baseTagCore.ChildList)
        {
          SearchResult srch = new SearchResult((Tag)tagCore);
          srch.MatchScore = 5;
          // PrimaryLanguage is set only by SetLanguages, so this needs a language set first.
          srch.BestString = tagCore.GetFullName(PrimaryLanguage.ISOName, DefaultLanguage.ISOName);
          srch.SearchSource = SearchSourceEnum.Raw;
          srch.ResultOrigin = origin;
          ResultList.Add(srch);
        }
      }

      // add results with filter
      if(includeTokens)
      {
        if(baseTagCore.TagClass.UsesReferences)
        {
          DoReferenceBrowse(baseTagCore, targetTokenType, useRecursion);
        }
        else
        {
          if(useRecursion)
            DynamicMediaFilter.AddFamilyTag(baseTagCore);
          else
            DynamicMediaFilter.AddExactTag(baseTagCore);
          foreach(Sense sense in ParentModel.SenseBoss)
          {
            if(targetTokenType == TokenTypeEnum.Symbol)
              SearchSenseForSymbols(sense);
            else if(targetTokenType == TokenTypeEnum.Sense)
              SearchSenseForSense(sense);
            else if(targetTokenType == TokenTypeEnum.Parteme)
              SearchSenseForPartemes(sense);
            else if(targetTokenType == TokenTypeEnum.Audio)
              SearchSenseForMedia(sense, TokenTypeEnum.Audio);
            else if(targetTokenType == TokenTypeEnum.Video)
              SearchSenseForMedia(sense, TokenTypeEnum.Video);
          }
          DynamicMediaFilter.ClearAll();
        }
      }

      // sort results
      DynamicMediaSorter.ScoreResults(ResultList, this);
      ResultList.Sort(DynamicMediaSorter.CompareResults);
    }

    /// <summary>
    /// Only sense references are followed, and only for symbol or parteme targets. Other target
    /// types return nothing on this path.
    /// </summary>
    private void DoReferenceBrowse(TagCore baseTagCore, TokenTypeEnum targetTokenType,
                                   bool useRecursion)
    {
      if(baseTagCore.HasReferences)
      {
        foreach(TagReference tagRefr in baseTagCore.ReferenceList)
        {
          if(tagRefr.ReferenceType == TagReferenceType.Sense)
          {
            if(targetTokenType == TokenTypeEnum.Symbol)
              SearchSenseForSymbols((Sense)tagRefr.TaggedObject);
            else if(targetTokenType == TokenTypeEnum.Parteme)
              SearchSenseForPartemes((Sense)tagRefr.TaggedObject);
          }
        }
      }

      if(baseTagCore.HasChildren && useRecursion)
        foreach(TagCore childTagCore in baseTagCore.ChildList)
          DoReferenceBrowse(childTagCore, targetTokenType, true);
    }

    /// <summary>
    /// Adds every non-root tag whose full name in SearchLanguage matches the current term. A null
    /// inclusion list allows every tag class. Results show the name in PrimaryLanguage.
    /// </summary>
    public void DoTagSearch(List<TagClass> tagClassInclusionList)
    {
      foreach(TagCore tagCore in ParentModel.TagBoss.GetTagCoreEnumeration())
      {
        // skip root tags
        if(tagCore.DefaultParent != null)
        {
          // filter tags
          if(tagClassInclusionList != null)
          {
            bool isIncluded = false;
            foreach(TagClass tagClass in tagClassInclusionList)
              if(tagCore.TagClass == tagClass)
              {
                isIncluded = true;
                break;
              }
            if(!isIncluded)
              continue;
          }

          //score the coretag
          string tagName = tagCore.GetFullName(SearchLanguage.ISOName, DefaultLanguage.ISOName);
          float tagScore = ScoreLabel(UseLowercaseSearch ? tagName.ToLower() : tagName, CurrentSearchTerm,
                                      CurrentSearchType, CurrentSearchRegex);

          // if the score was high enough
          if(tagScore >= 0)
          {
            SearchResult srch = new SearchResult((Tag)tagCore);
            srch.MatchScore = tagScore;
            srch.BestString = tagCore.GetFullName(PrimaryLanguage.ISOName, DefaultLanguage.ISOName);
            srch.SearchSource = CurrentSearchSource;
            if(tagCore.IsCategory)
              srch.ResultOrigin = ResultOriginEnum.CurrentCategoryMatch;
            else
              srch.ResultOrigin = ResultOriginEnum.CurrentTagMatch;
            ResultList.Add(srch);
          }
        }
      }
    }

    /// <summary>
    /// Runs the search once on the whole term, on the sentence split, or both. TermThenSentence
    /// retries with sentence splitting only when the plain term found nothing. A lemma-based symbol
    /// method is downgraded to direct symbol search when the search language has no senses, since
    /// there are no partemes to go through.
    /// </summary>
    public void DoTokenSearch(SearchMethodEnum searchMethod, bool includeTags,
                              SearchSequenceEnum searchSequence)
    {
      // special case: if there are no SearchLemmas, only senses may be searched
      if(searchMethod == SearchMethodEnum.SymbolsViaLemmas ||
         searchMethod == SearchMethodEnum.SymbolsViaLemmasAndSymbols)
        if(!SearchLanguage.HasSenses)
          searchMethod = SearchMethodEnum.SymbolsViaSymbols;

      // perform searches
      if(searchSequence == SearchSequenceEnum.TermOnly)
        DoTokenSearch(searchMethod, includeTags, false);
      else if(searchSequence == SearchSequenceEnum.TermThenSentence)
      {
        DoTokenSearch(searchMethod, includeTags, false);
        if(ResultList.Count == 0)
          DoTokenSearch(searchMethod, includeTags, true);
      }
      else if(searchSequence == SearchSequenceEnum.SentenceOnly)
        DoTokenSearch(searchMethod, includeTags, true);
    }

    /// <summary>
    /// Full search for one split mode. It clears results, decides the result token type from the
    /// method, expands the literal term into search entries, runs each entry, and finally sorts.
    /// Results from all entries go into one list and are merged by AddResult, so the earlier
    /// entries (the user's own term before affix roots) win ties.
    /// </summary>
    public void DoTokenSearch(SearchMethodEnum searchMethod, bool includeTags, bool useSentence)
    {
      // clear previous results
      ClearResults();

      // determine the token type
      TokenTypeEnum tokenType = TokenTypeEnum.Symbol;
      if(searchMethod == SearchMethodEnum.LexemesViaLemmas)
        tokenType = TokenTypeEnum.Lexeme;
      else if(searchMethod == SearchMethodEnum.PartemesViaLemmas ||
              searchMethod == SearchMethodEnum.PartemesViaSounds)
        tokenType = TokenTypeEnum.Parteme;
      else if(searchMethod == SearchMethodEnum.SensesViaSenses ||
              searchMethod == SearchMethodEnum.SensesViaLemmas ||
              searchMethod == SearchMethodEnum.SensesViaSymbols ||
              searchMethod == SearchMethodEnum.SensesViaSounds)
        tokenType = TokenTypeEnum.Sense;
      else if(searchMethod == SearchMethodEnum.AudiosViaAudios ||
              searchMethod == SearchMethodEnum.AudiosViaLemmas)
        tokenType = TokenTypeEnum.Audio;
      else if(searchMethod == SearchMethodEnum.VideosViaVideos ||
              searchMethod == SearchMethodEnum.VideosViaLemmas)
        tokenType = TokenTypeEnum.Video;

      // split enclitics
      string[] rawSearchTerms = SplitSearch(LiteralSearchTerm, useSentence);
      // A null split means sentence mode found no usable words, and nothing is searched. Results
      // were already cleared above.
      if(rawSearchTerms == null)
        return;

      //
      // Queue up a set of search terms according to whatever rules are in effect.
      // These rules can be affix searching, enclitic searching, phonology searching, etc.
      //
      // The queued searches will provide a uniformly-expressed search term, search type,
      // and search regex, and a uniform expected result type.
      //
      // Special adjustments:
      // Treatment of ID list is special: Be sure to change the token type or
      // results type appropriately.
      // Lexeme search is only conducted if no sense search is being performed.
      //
      List<SearchEntry> searchEntryList = GetSearchEntryList(rawSearchTerms);
      foreach(SearchEntry searchEntry in searchEntryList)
      {
        // do a query based on the kind of search being done
        SearchMethodEnum currentSearchMethod = searchMethod;
        // ID lists always search the token type directly by ID, whatever lemma or sound route was
        // requested, because the IDs refer to tokens of that type.
        if(searchEntry.SearchType == SearchTypeEnum.IDList)
        {
          if(tokenType == TokenTypeEnum.Symbol)
            currentSearchMethod = SearchMethodEnum.SymbolsViaSymbols;
          else if(tokenType == TokenTypeEnum.Sense)
            currentSearchMethod = SearchMethodEnum.SensesViaSenses;
          else if(tokenType == TokenTypeEnum.Parteme)
            currentSearchMethod = SearchMethodEnum.PartemesViaLemmas;
          else if(tokenType == TokenTypeEnum.Lexeme)
            currentSearchMethod = SearchMethodEnum.LexemesViaLemmas;
          else if(tokenType == TokenTypeEnum.Audio)
            currentSearchMethod = SearchMethodEnum.AudiosViaAudios;
          else if(tokenType == TokenTypeEnum.Video)
            currentSearchMethod = SearchMethodEnum.VideosViaVideos;
        }
        PrepareSearchSettings(searchEntry, tokenType);

        // symbolate prefers perfect results for a pair
        if(UseSymbolatePreferences)
          AddSymbolateResults(searchEntry);

        // do the actual search
        if(currentSearchMethod == SearchMethodEnum.SymbolsViaSymbols)
        {
          if(searchEntry.SearchType == SearchTypeEnum.IDList)
          {
            // Emptying the term sends SearchSymbolForSymbol into its no-term branch, which gives
            // the fixed ID-list score of 5.
            CurrentSearchTerm = "";
            foreach(int symbolID in searchEntry.SearchIDList)
            {
              Symbol symbol = ParentModel.GetSymbol(symbolID);
              if(symbol != null)
                SearchSymbolForSymbol(symbol);
            }
          }
          else
          {
            foreach(Symbol symbol in ParentModel.SymbolBoss.SymbolList)
              SearchSymbolForSymbol(symbol);
          }
        }
        else if(currentSearchMethod == SearchMethodEnum.SensesViaSenses)
        {
          foreach(Sense sense in ParentModel.SenseBoss)
            SearchSenseForSense(sense);
        }
        else if(currentSearchMethod == SearchMethodEnum.AudiosViaAudios)
        {
          foreach(Audio audio in ParentModel.AudioBoss.AudioList)
            SearchAudioForAudio(audio);
        }
        else if(currentSearchMethod == SearchMethodEnum.VideosViaVideos)
        {
          foreach(Video video in ParentModel.VideoBoss.VideoList)
            SearchVideoForVideo(video);
        }
        else if(currentSearchMethod == SearchMethodEnum.SymbolsViaLemmas ||
                currentSearchMethod == SearchMethodEnum.SymbolsViaSounds)
        {
          foreach(Parteme parteme in GetPartemeListForSearch(searchEntry))
            SearchPartemeForSymbols(parteme, true);
        }
        else if(currentSearchMethod == SearchMethodEnum.SensesViaLemmas ||
                currentSearchMethod == SearchMethodEnum.SensesViaSounds)
        {
          foreach(Parteme parteme in GetPartemeListForSearch(searchEntry))
            SearchPartemeForSenses(parteme, true);
        }
        else if(currentSearchMethod == SearchMethodEnum.AudiosViaLemmas)
        {
          foreach(Parteme parteme in GetPartemeListForSearch(searchEntry))
            SearchPartemeForMedia(parteme, TokenTypeEnum.Audio, true);
        }
        else if(currentSearchMethod == SearchMethodEnum.VideosViaLemmas)
        {
          foreach(Parteme parteme in GetPartemeListForSearch(searchEntry))
            SearchPartemeForMedia(parteme, TokenTypeEnum.Video, true);
        }
        else if(currentSearchMethod == SearchMethodEnum.PartemesViaLemmas ||
                currentSearchMethod == SearchMethodEnum.PartemesViaSounds)
        {
          foreach(Parteme parteme in GetPartemeListForSearch(searchEntry))
            SearchPartemeForParteme(parteme, true);
        }
        else
          throw new NotImplementedException("Unimplemented search mechanism");

        // also do tag search here and only do inside the first pass thru result loop
        if(includeTags &&
           searchEntry == searchEntryList[0] &&
           searchEntry.SearchType != SearchTypeEnum.IDList)
        {
          List<TagClass> tagClassInclusionList = new List<TagClass>();
          tagClassInclusionList.Add(ParentModel.TagBoss.CategoryTagClass);
          tagClassInclusionList.Add(ParentModel.TagBoss.GenericTagClass);
          DoTagSearch(tagClassInclusionList);
        }
      }

      // order matches by query sort order
      if(AllIDSearches(searchEntryList))
      {
        MediaSorter sorter = new MediaSorter(ParentModel);
        sorter.AddSortType(SortTypeEnum.SymbolID);
        ResultList.Sort(sorter.CompareResults);
      }

      // apply dynamic clause sorters to result list
      else
      {
        DynamicMediaSorter.ScoreResults(ResultList, this);
        ResultList.Sort(DynamicMediaSorter.CompareResults);
      }
    }

    /// <summary>
    /// An empty entry list is not an ID search, so it gets the normal dynamic sort.
    /// </summary>
    public bool AllIDSearches(List<SearchEntry> searchEntryList)
    {
      if(searchEntryList.Count == 0)
        return(false);
      foreach(SearchEntry searchEntry in searchEntryList)
        if(searchEntry.SearchType != SearchTypeEnum.IDList)
          return(false);
      return(true);
    }

    /// <summary>
    /// Returns the partemes to scan for one entry. LabelExact uses the lemma index, or the
    /// pre-resolved root parteme of an affix entry, while every other type scans the whole parteme
    /// list. With CurrentChangedCapitalization set, the user's original casing is looked up too, so
    /// a capitalized lemma such as "Paris" is still found after the term was lowercased. The
    /// returned list may be the boss's own list and must not be changed.
    /// </summary>
    public List<Parteme> GetPartemeListForSearch(SearchEntry searchEntry)
    {
      List<Parteme> partemeList = null;
      if(SearchLemmaBoss == null)
        return(new List<Parteme>());
      if(CurrentSearchType == SearchTypeEnum.LabelExact)
      {
        if(searchEntry.TargetParteme != null)
        {
          partemeList = new List<Parteme>(1);
          partemeList.Add(searchEntry.TargetParteme);
        }
        else if(searchEntry.UsePhonology)
          partemeList = SearchLemmaBoss.GetExactPartemeListFromPronunciation(searchEntry.SearchTerm);
        else
        {
          partemeList = SearchLemmaBoss.GetExactPartemeList(searchEntry.SearchTerm);
          if(CurrentChangedCapitalization)
            partemeList.AddRange(SearchLemmaBoss.GetExactPartemeList(searchEntry.LiteralSearchTerm));
        }
      }
      else
      {
        partemeList = SearchLemmaBoss.PartemeList;
      }
      return(partemeList);
    }

    /// <summary>
    /// Loads one entry into the Current* fields read by the scoring and filter code. It must run
    /// before each entry's search. For ID lists it also sets the dynamic ID filter for the result
    /// token type, so the filter methods limit results to those IDs.
    /// </summary>
    private void PrepareSearchSettings(SearchEntry searchEntry, TokenTypeEnum tokenType)
    {
      CurrentSearchTerm = searchEntry.SearchTerm;
      CurrentSearchType = searchEntry.SearchType;
      CurrentSearchRegex = searchEntry.SearchRegex;
      CurrentSearchSource = searchEntry.SearchSource;
      CurrentSearchIDList = searchEntry.SearchIDList;
      CurrentTargetPOS = searchEntry.TargetPOS;
      CurrentUsePhonologySearch = searchEntry.UsePhonology;
      CurrentChangedCapitalization = searchEntry.ChangedCapitalization;
      DynamicMediaFilter.ResetIDFilters();
      if(CurrentSearchType == SearchTypeEnum.IDList)
      {
        if(tokenType == TokenTypeEnum.Sense)
          DynamicMediaFilter.SetSenseIDList(CurrentSearchIDList);
        else if(tokenType == TokenTypeEnum.Symbol)
          DynamicMediaFilter.SetSymbolIDList(CurrentSearchIDList);
        else if(tokenType == TokenTypeEnum.Parteme)
          DynamicMediaFilter.SetPartemeIDList(CurrentSearchIDList);
        else if(tokenType == TokenTypeEnum.Lexeme)
          DynamicMediaFilter.SetLexemeIDList(CurrentSearchIDList);
        else if(tokenType == TokenTypeEnum.Audio)
          DynamicMediaFilter.SetAudioIDList(CurrentSearchIDList);
        else if(tokenType == TokenTypeEnum.Video)
          DynamicMediaFilter.SetVideoIDList(CurrentSearchIDList);
      }
    }

    //
    // Return a SearchEntry list that includes, in denumerable order, all searches
    // that should be performed. This usually just includes the single search term that
    // the user entered, however, if UseAffixSearch == true, then if the search term
    // is a valid prefixed or suffixed verison of the term, the prefixed or suffixed
    // versions of the search term are added to the return list.
    //
    // Searches are performed in this order ... enclitic normal, enclitic standardized,
    // root normal, root standardized, so searchers can give priority in result ordering
    // that is based on either normal or standardized order.
    //
    private List<SearchEntry> GetSearchEntryList(string[] rawSearchTerms)
    {
      // determine whether to use affixes
      bool useAffixes = UseAffixSearch;
      // Affix expansion needs either an inflector or lemma data to find roots.
      if(!SearchLanguage.HasInflector && !SearchLanguage.HasSenses)
        useAffixes = false;

      // process each entry in the enclitics list
      List<SearchEntry> searchEntryList = new List<SearchEntry>();
      for(int j = 0; j < rawSearchTerms.Length; j++)
      {
        // trim terms
        string rawSearchTerm = rawSearchTerms[j];
        if(rawSearchTerm != null)
          rawSearchTerm = rawSearchTerm.Trim();

        // show the tweaked search term
        PrepareSearchParameters(rawSearchTerm, LiteralSearchType);

        // add normal term
        SearchEntry searchEntry = new SearchEntry(CurrentSearchTerm, CurrentSearchType,
                                                  SearchSourceEnum.Raw, CurrentSearchIDList,
                                                  CurrentChangedCapitalization);
        searchEntry.LiteralSearchTerm = CurrentRawSearchTerm;
        searchEntry.SearchRegex = CurrentSearchRegex;
        searchEntry.UsePhonology = CurrentUsePhonologySearch;
        // A regex search type whose regex is null is dropped entirely, roots included.
        if(!SearchUsesRegularExpression(CurrentSearchType) || CurrentSearchRegex != null)
        {
          searchEntryList.Add(searchEntry);

          // add standardized roots
          if(useAffixes)
          {
            if(  CurrentSearchType == SearchTypeEnum.LabelAnywhere ||
                 CurrentSearchType == SearchTypeEnum.LabelExact ||
                 CurrentSearchType == SearchTypeEnum.LabelStart ||
                 CurrentSearchType == SearchTypeEnum.WordExact ||
                 CurrentSearchType == SearchTypeEnum.WordStart)
            {
              // make a search type appropriate for a single word -- root target tokens are currently only ParteView items
              SearchTypeEnum oneWordSearchType = CurrentSearchType;
              // Root entries stand for single words, so partial modes become exact ones.
              // LabelAnywhere and WordStart become WordExact, and LabelStart becomes LabelExact.
              // LabelExact and WordExact stay as they are.
              if(oneWordSearchType == SearchTypeEnum.LabelAnywhere)    oneWordSearchType = SearchTypeEnum.WordExact;
              if(oneWordSearchType == SearchTypeEnum.WordStart)        oneWordSearchType = SearchTypeEnum.WordExact;
              if(oneWordSearchType == SearchTypeEnum.LabelStart)       oneWordSearchType = SearchTypeEnum.LabelExact;

              // get roots based on lemmas
              if(CurrentUsePhonologySearch)
              {
                // prepare search options
                string rawPronunciation = CurrentRawSearchTerm;
                List<PartemePhonologyPair> partemePhonologyPairList = SearchLemmaBoss.GetRootPartemePhonologyPairListFromPronunciation(rawPronunciation, true);

                // add root affix searches
                if(partemePhonologyPairList != null && partemePhonologyPairList.Count > 0)
                {
                  foreach(PartemePhonologyPair partemePhonologyPair in partemePhonologyPairList)
                  {
                    Parteme parteme = partemePhonologyPair.Parteme;
                    searchEntry = new SearchEntry(partemePhonologyPair.Phonology.Pronunciation, oneWordSearchType,
                                                  SearchSourceEnum.Root);
                    searchEntry.TargetPOS = parteme.POS;
                    searchEntry.TargetParteme = parteme;
                    searchEntry.UsePhonology = true;
                    searchEntryList.Add(searchEntry);
                  }
                }
              }
              else
              {
                // prepare search options
                string rawLabel = CurrentRawSearchTerm.ToLower();

                // if language has senses, do the search and the lower-case search
                if(SearchLanguage.HasSenses)
                {
                  // do this once or twice depending on whether raw search term is lower-case
                  for(int i = 0; i < 2; i++)
                  {
                    if(i == 1)
                    {
                      if(String.CompareOrdinal(rawLabel, CurrentRawSearchTerm) == 0)
                        break;
                      rawLabel = CurrentRawSearchTerm;
                    }

                    // select between short words and long words for efficiency
                    List<Parteme> partemeList = null;
                    // Terms of three characters or fewer go only through the irregular-form
                    // lookup, and longer ones through the general root lookup.
                    if(rawLabel.Length > 3)
                      partemeList = SearchLemmaBoss.GetRootPartemeList(rawLabel, true);
                    else
                      partemeList = SearchLemmaBoss.GetRootPartemeListFromIrregular(rawLabel);

                    // if there are any results
                    if(partemeList != null && partemeList.Count > 0)
                    {
                      // add root affix searches
                      foreach(Parteme parteme in partemeList)
                      {
                        searchEntry = new SearchEntry(parteme.SafetyLabel, oneWordSearchType,
                                                      SearchSourceEnum.Root);
                        // lower-case transformation
                        if(UseLowercaseSearch)
                          if(parteme.SafetyLabel != parteme.SafetyLabel.ToLower())
                          {
                            searchEntry.SearchTerm = parteme.SafetyLabel.ToLower();
                            searchEntry.LiteralSearchTerm = parteme.SafetyLabel;
                            searchEntry.ChangedCapitalization = true;
                          }
                        searchEntry.TargetPOS = parteme.POS;
                        searchEntry.TargetParteme = parteme;
                        searchEntryList.Add(searchEntry);
                      }
                    }
                  }
                }

                // do Inflector instead
                else if(SearchLanguage.HasInflector)
                {
                  // verify inflection roots when the dictionary style matches the search type
                  Inflector.InflectionVerifier inflectionVerifier = null;
                  // Inflection roots are only checked against the dictionary when the dictionary's
                  // label or word style matches the one-word search type. Otherwise every
                  // candidate inflection is accepted.
                  if(ParentModel.SymbolBoss.SearchDictionaryStyle == DictionaryStyleEnum.Label &&
                     oneWordSearchType == SearchTypeEnum.LabelExact)
                    inflectionVerifier = new Inflector.InflectionVerifier(ParentModel.SymbolBoss.VerifyInflectionRoot);
                  else if(ParentModel.SymbolBoss.SearchDictionaryStyle == DictionaryStyleEnum.Word &&
                          oneWordSearchType == SearchTypeEnum.WordExact)
                    inflectionVerifier = new Inflector.InflectionVerifier(ParentModel.SymbolBoss.VerifyInflectionRoot);

                  List<Morph> morphedWordList = SearchLemmaBoss.Inflector.GetMatchingInflectionList(rawLabel, inflectionVerifier, null);
                  foreach(Morph morph in morphedWordList)
                  {
                    // actual search object
                    searchEntry = new SearchEntry(morph.MorphedWord, oneWordSearchType,
                                                  SearchSourceEnum.Root);

                    // lower-case transformation
                    if(UseLowercaseSearch)
                      if(morph.MorphedWord != morph.MorphedWord.ToLower())
                      {
                        searchEntry.SearchTerm = morph.MorphedWord.ToLower();
                        searchEntry.LiteralSearchTerm = morph.MorphedWord;
                        searchEntry.ChangedCapitalization = true;
                      }

                    // extra accouterments and enqueuing
                    searchEntry.TargetPOS = CultureBoss.POSFromVariant(morph.Inflection.TargetPOS);
                    searchEntryList.Add(searchEntry);
                  }
                }
              }
            }
          }
        }
      }

      // return the results
      return(searchEntryList);
    }

    /// <summary>
    /// These types score only through CurrentSearchRegex, and an entry of one of them is dropped
    /// when its regex is null.
    /// </summary>
    private bool SearchUsesRegularExpression(SearchTypeEnum searchType)
    {
      if( searchType == SearchTypeEnum.LabelWildcard ||
          searchType == SearchTypeEnum.WordWildcard ||
          searchType == SearchTypeEnum.LabelAlphacard ||
          searchType == SearchTypeEnum.WordAlphacard ||
          searchType == SearchTypeEnum.LabelExpression ||
          searchType == SearchTypeEnum.WordExpression)
      {
        return(true);
      }
      return(false);
    }

    public void AddSymbolateResults(SearchEntry searchEntry)
    {
    }

    /// <summary>
    /// Splits a sentence into search words. Fewer than two parsed entries counts as no sentence.
    /// Kept words must be nouns, verbs or adjectives with a root parteme, trying the lowercase form
    /// for capitalized words. In languages without senses, any word longer than two characters is
    /// kept. As a side effect all resulting entries become LabelExact.
    /// </summary>
    private string[] SplitSentence(string literalSearchTerm)
    {
      // split sentence into words
      List<string> entryList = SimpleParser.Instance.GetEntryList(literalSearchTerm, false);
      if(entryList == null || entryList.Count < 2)
        return(null);
      LiteralSearchType = SearchTypeEnum.LabelExact;

      // go through them again, eliminating nonwords and stopwords
      List<string> goodList = new List<string>();
      foreach(string entry in entryList)
        if(SimpleParser.Instance.IsWord(entry))
        {
          if(!SearchLanguage.HasSenses)
          {
            if(entry.Length > 2)
              goodList.Add(entry);
          }
          else
          {
            List<Parteme> partemeList;
            partemeList = SearchLemmaBoss.GetRootPartemeList(entry, false);
            if(partemeList == null || partemeList.Count == 0)
            {
              if(CultureBoss.IsCapitalized(entry))
                partemeList = SearchLemmaBoss.GetRootPartemeList(entry.ToLower(), false);
              if(partemeList == null || partemeList.Count == 0)
                continue;
            }
            foreach(Parteme parteme in partemeList)
            {
              if(parteme.POS == PartOfSpeech.Noun ||
                  parteme.POS == PartOfSpeech.Verb ||
                  parteme.POS == PartOfSpeech.Adjective)
              {
                // The same word appearing twice in the sentence is searched once.
                if(!goodList.Contains(entry))
                {
                  goodList.Add(entry);
                  break;
                }
              }
            }
          }
        }

      // return
      if(goodList.Count <= 0)
        return(null);
      return(goodList.ToArray());
    }

    private string[] SplitSearch(string literalSearchTerm, bool useSentence)
    {
      // splitting by '|' supersedes other methods
      string[] searchEntries = null;
      if(literalSearchTerm == null || !literalSearchTerm.Contains('|'))
      {
        if(useSentence && literalSearchTerm != null)
        {
          searchEntries = SplitSentence(literalSearchTerm);
          // A sentence split that gives back the whole term as its single word would only repeat
          // the plain search, so it counts as no split.
          if(searchEntries != null && searchEntries.Length == 1 && searchEntries[0] == literalSearchTerm)
            searchEntries = null;
        }
        else
        {
          searchEntries = new string[1];
          searchEntries[0] = literalSearchTerm;
        }
      }
      else
      {
        searchEntries = literalSearchTerm.Split(new Char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
        if(searchEntries != null && searchEntries.Length > 1)
        {
          List<string> IDList = new List<string>();
          List<string> otherList = new List<string>();
          foreach(string term in searchEntries)
          {
            string trimmedTerm = term.Trim();
            // A bare "#" or "@" is kept as an ordinary term.
            if(trimmedTerm.Length > 1)
              if(trimmedTerm[0] == '#' || trimmedTerm[0] == '@')
              {
                IDList.Add(trimmedTerm.Substring(1));
                continue;
              }
            otherList.Add(trimmedTerm);
          }
          if(IDList.Count > 0)
          {
            string tmpString = null;
            foreach(string entry in IDList)
            {
              if(tmpString == null)
                tmpString = String.Format("#{0}", entry);
              else
                tmpString = String.Format("{0} {1}", tmpString, entry);
            }
            searchEntries = new String[otherList.Count + 1];
            searchEntries[0] = tmpString;
            for(int i = 0; i < otherList.Count; i++)
              searchEntries[i + 1] = otherList[i];
          }
        }
      }
      return(searchEntries);
    }

    // this method decides whether to include the sense based on the current filters and whether the label
    // contains the current search term within it.
    public bool SensePassesSearch(Sense sense)
    {
      // do a filter test
      if(!SensePassesFilters(sense))
        return(false);

      // if there's no search term, accept this sense
      if(CurrentSearchTerm.Length == 0)
        return(true);

      // quick search for all terms
      if(ScoreLabel(sense.SafetyLabel.ToLower(), CurrentSearchTerm,
                    CurrentSearchType, CurrentSearchRegex) <= 0)
        return(false);
      return(true);
    }

    //
    // This utility method takes a sense, looks through the lemmas for the best match, and adds
    // that best match into the search result list.
    //
    public bool SearchSenseForSymbols(Sense sense)
    {
      bool useLower = true;

      // do a filter test
      if(!SensePassesFilters(sense))
        return(false);

      // check if there are any symbols for this sense
      if(sense.SymbolCount == 0)
        return(false);

      // find out what filtered symbol the sense prefers to show, and how tightly it matches the search term
      float          rowScore = 1;
      bool           hasCapitalizationMismatch = false;
      string         bestLabel = null;
      Lexeme         bestLexeme = null;

      // if there's a search term
      if(CurrentSearchTerm.Length > 0)
      {
        // must have senses
        if(sense.GetLexemeCount(SearchLanguage) == 0)
          return(false);

        // go through the shared lexemes
        rowScore = -1;
        float score = 0;
        foreach(Lexeme lexeme in sense.GetLexemes(SearchLanguage))
        {
          // perfect match check below this
          string label = lexeme.LemmaFromParteme;

          // capitalization conversion
          if(useLower && lexeme.ParentParteme.HasCapital)
            score = ScoreLabel(label.ToLower(), CurrentSearchTerm,
                               CurrentSearchType, CurrentSearchRegex);
          else
            score = ScoreLabel(label, CurrentSearchTerm,
                               CurrentSearchType, CurrentSearchRegex);

          if(useLower)
          {
            // if the score was high enough to be a perfect score
            if(score >= 4)
            {
              // penalize the result if the user requested capitalization and it's not present
              if(lexeme.ParentParteme.HasCapital)
              {
                // if there are any capitalized terms which aren't expected, spotlight a 'perfect' result
                // so the user can avoid them
                if(!CurrentChangedCapitalization)
                  hasCapitalizationMismatch = true;
                else if(UseCapitalizationTweaking)
                  score += 0.001f;
              }

              // if the search is capitalized but the label is lower-cased, notify the user
              else if(CurrentChangedCapitalization)
                hasCapitalizationMismatch = true;

              // otherwise give a small bonus for non-capitalized label and non-capitalized search
              else if(UseCapitalizationTweaking)
                score += 0.001f;
            }
          }

          // select scores in descending order
          if(score > rowScore)
          {
            bestLabel = label;
            rowScore = score;
            bestLexeme = lexeme;
          }
        }
      }

      // otherwise just get the default sense lexeme from the prospective language
      else
      {
        // determine legal lemma
        if(SearchLanguage.HasSenses)
        {
          // translation zero case
          if(sense.GetLexemeCount(SearchLanguage) == 0)
          {
            // linked senses take priority
            Sense linkedSense = (Sense)sense.GetLinkedToken(TagRelationEnum.SymbolOf);
            if(linkedSense != null && linkedSense.GetLexemeCount(SearchLanguage) > 0)
            {
              bestLexeme = linkedSense.GetDefaultLexeme(SearchLanguage);
              if(bestLexeme != null)
                bestLabel = bestLexeme.LemmaFromParteme;
            }
            else
            {
              bestLexeme = null;
              bestLabel = sense.SafetyLabel;
            }
          }
          else
          {
            bestLexeme = sense.GetDefaultLexeme(SearchLanguage);
            if(bestLexeme != null)
              bestLabel = bestLexeme.LemmaFromParteme;
          }
        }
        else
        {
          bestLexeme = null;
          bestLabel = "";
        }
        if(Line1Language == null)
          bestLabel = "";
      }

      // second add loop, foreach symbol
      foreach(Symbol symbol in sense.Symbols)
      {
        // do a filter test
        if(SymbolPassesFilters(symbol))
        {
          // choose the lexeme to use as a reference, with preference for the linked sense
          if(Line1Language != null)
            if(Line1Language != SearchLanguage || bestLexeme == null)
            {
              bestLabel = symbol.GetBestLabel(sense, Line1Language, false);
              if(bestLabel == null)
                bestLabel = "";
            }

          // add second line
          if(Line2Language != null)
          {
            string line2 = symbol.GetBestLabel(sense, Line2Language, false);
            if(!String.IsNullOrEmpty(line2))
              bestLabel = String.Format("{0}\r\n{1}", bestLabel, line2);
          }

          // store the result
          AddSymbolResult(symbol, sense, bestLexeme, rowScore, bestLabel,
                          hasCapitalizationMismatch);
        }
      }
      return(true);
    }

    //
    // This utility method takes a sense, looks through the media for the best match, and adds
    // that best match into the search result list.
    //
    public bool SearchSenseForMedia(Sense sense, TokenTypeEnum tokenType)
    {
      bool useLower = true;

      // do a filter test
      if(!SensePassesFilters(sense))
        return(false);

      // check if there are any media for this sense
      if(tokenType == TokenTypeEnum.Audio)
      {
        if(sense.AudioCount == 0)
          return(false);
      }
      else
      {
        if(sense.VideoCount == 0)
          return(false);
      }

      // find out what filtered symbol the sense prefers to show, and how tightly it matches the search term
      float          rowScore = 1;
      bool           hasCapitalizationMismatch = false;
      string         bestLabel = null;
      Lexeme         bestLexeme = null;

      // if there's a search term
      if(CurrentSearchTerm.Length > 0)
      {
        // must have senses
        if(sense.GetLexemeCount(SearchLanguage) == 0)
          return(false);

        // go through the shared lexemes
        rowScore = -1;
        float score = 0;
        foreach(Lexeme lexeme in sense.GetLexemes(SearchLanguage))
        {
          // perfect match check below this
          string label = lexeme.LemmaFromParteme;

          // capitalization conversion
          if(useLower && lexeme.ParentParteme.HasCapital)
            score = ScoreLabel(label.ToLower(), CurrentSearchTerm,
                               CurrentSearchType, CurrentSearchRegex);
          else
            score = ScoreLabel(label, CurrentSearchTerm,
                               CurrentSearchType, CurrentSearchRegex);

          if(useLower)
          {
            // if the score was high enough to be a perfect score
            if(score >= 4)
            {
              // penalize the result if the user requested capitalization and it's not present
              if(lexeme.ParentParteme.HasCapital)
              {
                // if there are any capitalized terms which aren't expected, spotlight a 'perfect' result
                // so the user can avoid them
                if(!CurrentChangedCapitalization)
                  hasCapitalizationMismatch = true;
                else if(UseCapitalizationTweaking)
                  score += 0.001f;
              }

              // if the search is capitalized but the label is lower-cased, notify the user
              else if(CurrentChangedCapitalization)
                hasCapitalizationMismatch = true;

              // otherwise give a small bonus for non-capitalized label and non-capitalized search
              else if(UseCapitalizationTweaking)
                score += 0.001f;
            }
          }

          // select scores in descending order
          if(score > rowScore)
          {
            bestLabel = label;
            rowScore = score;
            bestLexeme = lexeme;
          }
        }
      }

      // otherwise just get the default sense lexeme from the prospective language
      else
      {
        // determine legal lemma
        if(SearchLanguage.HasSenses)
        {
          // translation zero case
          if(sense.GetLexemeCount(SearchLanguage) == 0)
          {
            // linked senses take priority
            Sense linkedSense = (Sense)sense.GetLinkedToken(TagRelationEnum.SymbolOf);
            if(linkedSense != null && linkedSense.GetLexemeCount(SearchLanguage) > 0)
            {
              bestLexeme = linkedSense.GetDefaultLexeme(SearchLanguage);
              if(bestLexeme != null)
                bestLabel = bestLexeme.LemmaFromParteme;
            }
            else
            {
              bestLexeme = null;
              bestLabel = sense.SafetyLabel;
            }
          }
          else
          {
            bestLexeme = sense.GetDefaultLexeme(SearchLanguage);
            if(bestLexeme != null)
              bestLabel = bestLexeme.LemmaFromParteme;
          }
        }
        else
        {
          bestLexeme = null;
          bestLabel = "";
        }
        if(Line1Language == null)
          bestLabel = "";
      }

      // second add loop, foreach media
      IEnumerable<Token> pluralTokenList = null;
      if(tokenType == TokenTypeEnum.Audio)
        pluralTokenList = sense.GetLinkedTokenList(TagRelationEnum.HasAudio);
      else if(tokenType == TokenTypeEnum.Video)
        pluralTokenList = sense.GetLinkedTokenList(TagRelationEnum.HasVideo);
      foreach(Token token in pluralTokenList)
      {
        // do a filter test
        if  (  (tokenType == TokenTypeEnum.Audio && AudioPassesFilters((Audio)token))
            || (tokenType == TokenTypeEnum.Video && VideoPassesFilters((Video)token))
            )
        {
          // first set the best label from preference order: search->line1->line2
          string raw = null;
          if(bestLexeme != null)
            raw = bestLexeme.LemmaFromParteme;
          else
            raw = sense.SafetyLabel;
          bestLabel = GetBestLabelFromSense(sense, raw);

          // store the result
          if(tokenType == TokenTypeEnum.Audio)
            AddResult(tokenType, null, sense, bestLexeme, (Audio)token, null,
                      rowScore, bestLabel, hasCapitalizationMismatch);
          else if(tokenType == TokenTypeEnum.Video)
            AddResult(tokenType, null, sense, bestLexeme, null, (Video)token,
                      rowScore, bestLabel, hasCapitalizationMismatch);
        }
      }
      return(true);
    }

    //
    // This utility method takes a sense and adds each of its lexemes in the search language
    // to the search result list.
    //
    public bool SearchSenseForPartemes(Sense sense)
    {
      // do a filter test
      if(!SensePassesFilters(sense))
        return(false);

      // check if there are any lexemes for this sense
      Lexeme[] lexemes = sense.GetLexemes(SearchLanguage);
      if(lexemes == null || lexemes.Length == 0)
        return(false);

      // every lexeme shares the same score
      float          rowScore = 1;

      // add loop, foreach lexeme
      Symbol symbol = sense.DefaultViableSymbol;
      foreach(Lexeme lexeme in lexemes)
      {
        AddPartemeResult(symbol, sense, lexeme, rowScore, lexeme.LemmaFromParteme, false);
      }
      return(true);
    }

    private SearchResult AddAudioResult(Audio audio, Sense sense, float matchScore, string bestLabel,
                                        bool hasCapitalizationMismatch)
    {
      return(AddResult(TokenTypeEnum.Audio, null, sense, null, audio, null,
                       matchScore, bestLabel, hasCapitalizationMismatch));
    }

    private SearchResult AddVideoResult(Video video, Sense sense, float matchScore, string bestLabel,
                                        bool hasCapitalizationMismatch)
    {
      return(AddResult(TokenTypeEnum.Video, null, sense, null, null, video,
                       matchScore, bestLabel, hasCapitalizationMismatch));
    }

    private SearchResult AddSymbolResult(Symbol symbol, Sense sense, Lexeme lexeme,
                                         float matchScore, string bestLabel,
                                         bool hasCapitalizationMismatch)
    {
      return(AddResult(TokenTypeEnum.Symbol, symbol, sense, lexeme, null, null,
                       matchScore, bestLabel, hasCapitalizationMismatch));
    }

    private SearchResult AddSenseResult(Sense sense, Lexeme lexeme,
                                        float matchScore, string bestLabel,
                                        bool hasCapitalizationMismatch)
    {
      return(AddResult(TokenTypeEnum.Sense, null, sense, lexeme, null, null,
                       matchScore, bestLabel, hasCapitalizationMismatch));
    }

    private SearchResult AddPartemeResult(Symbol symbol, Sense sense, Lexeme lexeme,
                                          float matchScore, string bestLabel,
                                          bool hasCapitalizationMismatch)
    {
      return(AddResult(TokenTypeEnum.Parteme, symbol, sense, lexeme, null, null,
                       matchScore, bestLabel, hasCapitalizationMismatch));
    }

    /// <summary>
    /// Adds one result, or merges it into the existing result for the same key token so each
    /// symbol, sense, parteme, audio or video appears once. Multithreaded mode finds duplicates
    /// through the ID dictionaries. Single-threaded mode uses IsMarked flags on the model objects,
    /// so those flags must be reset between searches through the clear methods, or later searches
    /// see stale marks. A duplicate replaces the stored fields only when the sorter ranks the new
    /// candidate ahead of it, and the existing result object is returned either way.
    /// </summary>
    private SearchResult AddResult(TokenTypeEnum tokenType, Symbol symbol, Sense sense,
                                   Lexeme lexeme, Audio audio, Video video, float matchScore,
                                   string bestLabel, bool hasCapitalizationMismatch)
    {
      Parteme parteme = null;
      if(lexeme != null)
        parteme = lexeme.ParentParteme;

      // do an initial create and a pre-clone
      SearchResult srch = new SearchResult(symbol, sense, lexeme, audio, video);
      srch.MatchScore = matchScore;
      srch.BestString = bestLabel;
      srch.HasCapitalizationMismatch = hasCapitalizationMismatch;
      srch.SearchSource = CurrentSearchSource;

      // look for existing objects
      SearchResult newResult = null;
      if(tokenType == TokenTypeEnum.Symbol)
      {
        if(symbol != null)
        {
          if(IsMultiThreaded)
            SymbolToResultDictionary.TryGetValue(symbol.ID, out newResult);
          else if(symbol.IsMarked)
          {
            // Symbols keep a direct link to their result so the duplicate check avoids a list
            // scan. The scan is only a fallback when that link is missing.
            newResult = symbol.BestResult;
            if(newResult == null)
            {
              // should not happen
              foreach(SearchResult entry in ResultList)
                if(entry.Symbol == srch.Symbol)
                {
                  newResult = entry;
                  break;
                }
            }
          }
          else
            symbol.IsMarked = true;
          // A negative CompareResults means the new candidate sorts first. The winner's details
          // are copied into the result already in the list instead of swapping objects, so list
          // positions and dictionary entries stay valid.
          if(newResult != null && DynamicMediaSorter.CompareResults(srch, newResult) < 0)
          {
            newResult.MatchScore = matchScore;
            newResult.Sense = sense;
            newResult.Lexeme = lexeme;
            newResult.Audio = audio;
            newResult.Video = video;
            newResult.BestString = bestLabel;
            newResult.HasCapitalizationMismatch = hasCapitalizationMismatch;
          }
        }
      }
      else if(tokenType == TokenTypeEnum.Sense)
      {
        if(sense != null)
        {
          if(IsMultiThreaded)
            SenseToResultDictionary.TryGetValue(sense.ID, out newResult);
          else if(sense.IsMarked)
          {
            foreach(SearchResult entry in ResultList)
              if(entry.Sense == srch.Sense)
              {
                newResult = entry;
                break;
              }
          }
          else
            sense.IsMarked = true;
          if(newResult != null && DynamicMediaSorter.CompareResults(srch, newResult) < 0)
          {
            newResult.MatchScore = matchScore;
            newResult.Symbol = symbol;
            newResult.Lexeme = lexeme;
            newResult.BestString = bestLabel;
            newResult.HasCapitalizationMismatch = hasCapitalizationMismatch;
          }
        }
      }
      else if(tokenType == TokenTypeEnum.Parteme)
      {
        if(parteme != null)
        {
          // parteme results refer to the parteme itself
          srch.Lexeme = parteme;
          if(IsMultiThreaded)
            PartemeToResultDictionary.TryGetValue(parteme.ID, out newResult);
          else if(parteme.IsMarked)
          {
            foreach(SearchResult entry in ResultList)
              if(entry.Lexeme == srch.Lexeme)
              {
                newResult = entry;
                break;
              }
          }
          else
            parteme.IsMarked = true;
          if(newResult != null && DynamicMediaSorter.CompareResults(srch, newResult) < 0)
          {
            newResult.MatchScore = matchScore;
            newResult.Symbol = symbol;
            newResult.Sense = sense;
            newResult.Audio = audio;
            newResult.Video = video;
            newResult.BestString = bestLabel;
            newResult.HasCapitalizationMismatch = hasCapitalizationMismatch;
          }
        }
      }
      else if(tokenType == TokenTypeEnum.Audio)
      {
        if(audio != null)
        {
          if(IsMultiThreaded)
            AudioToResultDictionary.TryGetValue(audio.ID, out newResult);
          else if(audio.IsMarked)
          {
            // should not happen
            foreach(SearchResult entry in ResultList)
              if(entry.Audio == srch.Audio)
              {
                newResult = entry;
                break;
              }
          }
          else
            audio.IsMarked = true;
          if(newResult != null && DynamicMediaSorter.CompareResults(srch, newResult) < 0)
          {
            newResult.MatchScore = matchScore;
            newResult.Symbol = symbol;
            newResult.Sense = sense;
            newResult.Lexeme = lexeme;
            newResult.Video = video;
            newResult.BestString = bestLabel;
            newResult.HasCapitalizationMismatch = hasCapitalizationMismatch;
          }
        }
      }
      else if(tokenType == TokenTypeEnum.Video)
      {
        if(video != null)
        {
          if(IsMultiThreaded)
            VideoToResultDictionary.TryGetValue(video.ID, out newResult);
          else if(video.IsMarked)
          {
            // should not happen
            foreach(SearchResult entry in ResultList)
              if(entry.Video == srch.Video)
              {
                newResult = entry;
                break;
              }
          }
          else
            video.IsMarked = true;
          if(newResult != null && DynamicMediaSorter.CompareResults(srch, newResult) < 0)
          {
            newResult.MatchScore = matchScore;
            newResult.Symbol = symbol;
            newResult.Sense = sense;
            newResult.Lexeme = lexeme;
            newResult.Video = video;
            newResult.BestString = bestLabel;
            newResult.HasCapitalizationMismatch = hasCapitalizationMismatch;
          }
        }
      }

      // if result already existed, return it
      if(newResult != null)
        return(newResult);

      // add new result
      if(IsMultiThreaded)
      {
        if(tokenType == TokenTypeEnum.Symbol)
        {
          if(symbol != null)
            SymbolToResultDictionary[symbol.ID] = srch;
        }
        else if(tokenType == TokenTypeEnum.Sense)
        {
          if(sense != null)
            SenseToResultDictionary[sense.ID] = srch;
        }
        else if(tokenType == TokenTypeEnum.Parteme)
        {
          if(parteme != null)
            PartemeToResultDictionary[parteme.ID] = srch;
        }
        else if(tokenType == TokenTypeEnum.Audio)
        {
          if(audio != null)
            AudioToResultDictionary[audio.ID] = srch;
        }
        else if(tokenType == TokenTypeEnum.Video)
        {
          if(video != null)
            VideoToResultDictionary[video.ID] = srch;
        }
      }
      else
      {
        // Only symbols get a BestResult back-link in single-threaded mode. Other token types are
        // found again by scanning ResultList.
        if(symbol != null)
          symbol.BestResult = srch;
      }

      ResultList.Add(srch);
      return(srch);
    }

    //
    // This method decides whether to include the sense based on the current filters and whether the label
    // contains the current search term within it.
    //
    public bool SearchSenseForSense(Sense sense)
    {
      // do a filter test
      if(!SensePassesFilters(sense))
        return(false);

      float matchScore = 1;
      string bestLabel = null;

      // if quick search using search term
      if(CurrentSearchTerm.Length > 0)
      {
        bestLabel = sense.SafetyLabel;
        matchScore = ScoreLabel(sense.SafetyLabel.ToLower(), CurrentSearchTerm,
                                CurrentSearchType, CurrentSearchRegex);
        // The sense label is always tried first, and a simple label replaces its score only if
        // higher. bestLabel stays the sense label either way.
        string[] simpleLabels = sense.GetSimpleLabels(SearchLanguage);
        if(simpleLabels.Length > 0)
          foreach(string label in simpleLabels)
          {
            float score = ScoreLabel(label.ToLower(), CurrentSearchTerm,
                                     CurrentSearchType, CurrentSearchRegex);
            if(score > matchScore)
              matchScore = score;
          }
      }

      // go through ID lists to give a negative result ranking, because ID lists
      // produce identical results, and ID lists still need to go through
      // filtering and sorting procedures
      else if(CurrentSearchType == SearchTypeEnum.IDList)
        matchScore = 5;

      if(matchScore >= 0)
      {
        SearchResult newSrch = new SearchResult((Symbol)null, sense);
        newSrch.MatchScore = matchScore;
        // With no search term, the display label comes from the Line1 default lexeme when one
        // exists, and that lexeme is attached to the result.
        if(bestLabel == null)
        {
          Lexeme lexeme = sense.GetDefaultLexeme(Line1Language);
          if(lexeme == null)
            bestLabel = sense.SafetyLabel;
          else
          {
            bestLabel = lexeme.LemmaFromParteme;
            newSrch.Lexeme = lexeme;
          }
        }
        newSrch.BestString = bestLabel;
        newSrch.SearchSource = CurrentSearchSource;

        // find existing result, if possible
        bool addNewResult = false;
        if(IsMultiThreaded)
        {
          if(SenseToResultDictionary.ContainsKey(sense.ID))
          {
            foreach(SearchResult srch in ResultList)
              if( srch.Sense == newSrch.Sense &&
                  srch.Symbol == newSrch.Symbol &&
                  srch.BestString == newSrch.BestString)
              {
                if(newSrch.MatchScore > srch.MatchScore)
                  srch.MatchScore = matchScore;
                // Despite its name, addNewResult true means an equal result was found and nothing
                // is appended.
                addNewResult = true;
                break;
              }
          }
          else
            SenseToResultDictionary[sense.ID] = newSrch;
        }
        else
        {
          if(sense.IsMarked)
          {
            foreach(SearchResult srch in ResultList)
              if( srch.Sense == newSrch.Sense &&
                  srch.Symbol == newSrch.Symbol &&
                  srch.BestString == newSrch.BestString)
              {
                if(newSrch.MatchScore > srch.MatchScore)
                  srch.MatchScore = matchScore;
                addNewResult = true;
                break;
              }
          }
          else
            sense.IsMarked = true;
        }
        if(!addNewResult)
          ResultList.Add(newSrch);

        return(true);
      }
      return(false);
    }

    // reset just the sort order
    public void ResetSortOrder(SortTypeEnum primarySortType, TagClass primaryTagClass, bool isReversible)
    {
      // if reversible, check whether primary sort rule is already the same, and if so reverse it
      // if not reversible then invert the result of this operation
      SortRule oldSortRule = null;
      if(DynamicMediaSorter.SortRuleList.Count > 0)
        oldSortRule = DynamicMediaSorter.SortRuleList[0];
      DynamicMediaSorter.AddSortTypeIfNovel(SortTypeEnum.Alphabetic, null);
      DynamicMediaSorter.AddSortTypeIfNovel(SortTypeEnum.SymbolID, null);
      foreach(TagClass tagClass in ParentModel.TagBoss.TagClassList)
        if(tagClass.HasFocus(TagFocusEnum.Symbol))
          if(tagClass.IsInteresting)
          {
            if(tagClass.SupportsCompound)
              DynamicMediaSorter.AddSortTypeIfNovel(SortTypeEnum.TagClassPlus, tagClass);
            else
              DynamicMediaSorter.AddSortTypeIfNovel(SortTypeEnum.TagClass, tagClass);
          }
      if(isReversible)
      {
        if(oldSortRule != null)
          if(oldSortRule.SortType == primarySortType &&
             oldSortRule.TagCore == primaryTagClass)
            DynamicMediaSorter.ReverseSort();
      }

      // set the primary select term at the beginning of the list
      DynamicMediaSorter.PrioritizeSortRule(primarySortType, primaryTagClass);

      // reset scores
      DynamicMediaSorter.ScoreResults(ResultList, this);
      ResultList.Sort(DynamicMediaSorter.CompareResults);
    }

    //
    // The following two methods check whether a library tag is active in the static filter,
    // meaning it is handled apart from the rest of tag filters and always applies as either
    // an exclusion or an inclusion filter.
    //
    public bool IsLibraryPassedStatically(TagCore tagCore)
    {
      if(StaticMediaFilter.SymbolFilterList.Count == 0)
        return(false);
      foreach(Filter filter in StaticMediaFilter.SymbolFilterList)
        foreach(FilterRule filterRule in filter.FilterRuleList)
          if(filterRule.FilterType == FilterTypeEnum.FamilyTag)
            if(!filterRule.IsNegated && filterRule.TagCore == tagCore)
              return(true);
      return(false);
    }

    /// <summary>
    /// Removes the first non-negated family rule for this tag from the static filter. Returning
    /// right after the Remove avoids continuing the enumeration of a list that was just changed.
    /// </summary>
    public bool RemoveLibrary(TagCore tagCore)
    {
      // remove family tag from StaticMediaFilter so it no longer propagates to the symbols
      foreach(Filter filter in StaticMediaFilter.SymbolFilterList)
        foreach(FilterRule filterRule in filter.FilterRuleList)
          if(filterRule.FilterType == FilterTypeEnum.FamilyTag)
            if(!filterRule.IsNegated && filterRule.TagCore == tagCore)
            {
              filter.FilterRuleList.Remove(filterRule);
              return(true);
            }
      return(false);
    }

    public void PassLibrary(TagCore tagCore)
    {
      // add family tag to StaticMediaFilter so it propagates to the symbols when
      // the symbol boss tag active computer is invoked - the Filter entity should merge
      // this into a single filter instance when backing with file storage
      StaticMediaFilter.AddFamilyTag(tagCore);
    }

    /// <summary>
    /// Only for a rudimentary dynamic filter, which has at most one filter per tag class. Choosing
    /// a tag of a class that is already present swaps that filter's tag instead of adding a second
    /// one. Each filter must have at least one rule.
    /// </summary>
    public void AddSimpleFilterComponent(TagCore tagCore)
    {
      if(!DynamicMediaFilter.IsRudimentary)
        return;

      // if the class already exists and uses IsNegated, it's a different style of rule, so add anyway
      foreach(Filter filter in DynamicMediaFilter.SymbolFilterList)
      {
        FilterRule filterRule = filter.FilterRuleList[0];
        if(filterRule.TagCore.TagClass == tagCore.TagClass)
        {
          filterRule.TagCore = tagCore;
          return;
        }
      }

      // if the class is novel, add the filter
      DynamicMediaFilter.AddFamilyTag(tagCore);
      DynamicMediaFilter.MostRecentFilterRule.PassMissingTags = false;
    }

    /// <summary>
    /// Removing a class's filter requires resetting the pass-all flags that depended on it.
    /// </summary>
    public bool RemoveSimpleFilterComponent(TagCore tagCore)
    {
      if(!DynamicMediaFilter.IsRudimentary)
        return(false);

      // if this class exists, it will be unambiguously identified
      for(int i = 0; i < DynamicMediaFilter.SymbolFilterList.Count; i++)
        if(DynamicMediaFilter.SymbolFilterList[i].FilterRuleList[0].TagCore.TagClass == tagCore.TagClass)
        {
          DynamicMediaFilter.SymbolFilterList.RemoveAt(i);
          DynamicMediaFilter.ResetPassAllFlags();
          return(true);
        }

      // otherwise return false
      return(false);
    }

    /// <summary>
    /// Returns the best score and label in labels. An empty array gives -1 and an empty string, and
    /// the first label wins ties.
    /// </summary>
    public float ScoreLabels(string[] labels, string searchTerm, SearchTypeEnum searchType, Regex searchRegex,
                             out string bestLabel)
    {
      bestLabel = "";
      if(labels == null)
        return(-1);
      float bestScore = -1;
      float rowScore = -1;
      for(int i = 0; i < labels.Length; i++)
      {
        rowScore = ScoreLabel(labels[i], searchTerm, searchType, searchRegex);
        if(rowScore > bestScore)
        {
          bestScore = rowScore;
          bestLabel = labels[i];
        }
      }
      return(bestScore);
    }

    //
    // This method scores a label fragment based on a search term. It is a projector.
    // Term Length - Ordering - Constant - Variable
    // 1 meaning and the following label score can be explained
    //
		public static float ScoreLabel(string label, string searchTerm, SearchTypeEnum searchType, Regex searchRegex)
		{
      if(label == null || label.Length == 0)
        return(-1);
      float labelScore = -1;
      switch(searchType)
      {
        case SearchTypeEnum.Anything:
        case SearchTypeEnum.IDList:
          labelScore = 5;
          break;
        case SearchTypeEnum.LabelAnywhere:
          // Plain ordinal-sensitive substring search. The score then depends on where the first
          // occurrence falls, not on later and better-placed occurrences.
          int index = label.IndexOf(searchTerm);
          if(index >= 0)
            labelScore = GetFastMatchScore(label, searchTerm, index);
          break;
				case SearchTypeEnum.LabelStart:
          if(label.StartsWith(searchTerm))
            labelScore = GetFastMatchScore(label, searchTerm, 0);
					break;
				case SearchTypeEnum.LabelExact:
					if(label.Equals(searchTerm))
            labelScore = GetMatchScore(label, searchTerm, searchType);
					break;
				case SearchTypeEnum.LabelEnd:
					if(label.EndsWith(searchTerm))
            labelScore = GetMatchScore(label, searchTerm, searchType);
					break;
				case SearchTypeEnum.WordStart:
          index = label.IndexOf(searchTerm);
          // Walks forward through occurrences until one starts the label or follows a space or
          // hyphen. If none qualifies, index ends at -1 and the label is rejected.
          while(index >= 0)
          {
            if(index == 0 || label[index - 1] == ' ' || label[index - 1] == '-')
              break;
            index = label.IndexOf(searchTerm, index + 1);
          }
          if(index >= 0)
            labelScore = GetFastMatchScore(label, searchTerm, index);
          break;
				case SearchTypeEnum.WordExact:
          index = label.IndexOf(searchTerm);
          // A word-exact hit must start at the label start or after a space, and end at the label
          // end, before a space, or before punctuation. Example: "cat" matches "the cat." but not
          // "the catalog".
          while(index >= 0)
          {
            if(index == 0 || label[index - 1] == ' ')
            {
              int nextIndex = index + searchTerm.Length;
              if(nextIndex >= label.Length || label[nextIndex] == ' ' || Char.IsPunctuation(label[nextIndex]))
                break;
            }
            index = label.IndexOf(searchTerm, index + 1);
          }
          if(index >= 0)
            labelScore = GetFastMatchScore(label, searchTerm, index);
          break;
				case SearchTypeEnum.WordEnd:
          index = label.IndexOf(searchTerm);
          while(index >= 0)
          {
            int nextIndex = index + searchTerm.Length;
            if(nextIndex >= label.Length || label[nextIndex] == ' ' || Char.IsPunctuation(label[nextIndex]))
              break;
            index = label.IndexOf(searchTerm, index + 1);
          }
          if(index >= 0)
            labelScore = GetFastMatchScore(label, searchTerm, index);
					break;
				case SearchTypeEnum.LabelWildcard:
				case SearchTypeEnum.LabelExpression:
					if(searchRegex == null)
						throw new Exception("Missing searchRegex.");
					if(searchRegex.IsMatch(label))
            labelScore = 5;
					break;
				case SearchTypeEnum.WordWildcard:
				case SearchTypeEnum.WordExpression:
					if(searchRegex == null)
						throw new Exception("Missing searchRegex.");
          // Word-level regexes are tested per word, split on spaces and commas. So the anchored
          // "^...$" form from wildcard building must match one whole word, not the whole label.
          string[] terms = label.Split(new char[] { ' ', ',' });
          foreach(string term in terms)
            if(searchRegex.IsMatch(term))
            {
              labelScore = 5;
              break;
            }
					break;
      }
      return(labelScore);
    }

    //
    // This method scores a label fragment based on a search term. It is a projector.
    // Term Length - Ordering - Constant - Variable
    // 1 meaning and the following label score can be explained using an algebra:
    // Position of first match, Word length, Search term length
    // If first match is at the front of the label: +1
    // Ratio of (term position + 1) to word length
    // Ratio of term length to total label length
    // Careful since short labels could exhibit unexpected behavior
    //
    // It also assumes the label and search term are capitalization-adjusted
    // and the search term is a viable substitute for the label in full or in part.
    //
		public static float GetFastMatchScore(string label, string searchTerm, int index)
		{
      // Terms of one or two characters skip the word-boundary analysis. Example: term "ab" in
      // label "abc" at index 0 gives 2 + 2/3 = 2.667, and at index 1 it gives 2/3 = 0.667. Only an
      // exact whole-label hit reaches 5.
      if(searchTerm.Length < 3)
      {
        if(index == 0)
        {
          // if it has a match near the front but it's two characters, it's probably a mistake
          if(searchTerm.Length == label.Length)
            return(5);
          return(2 + (float)searchTerm.Length / label.Length);
        }
        return((float)searchTerm.Length / label.Length);
      }
      // Only matches at the start of the label or right after a space count as word starts. A
      // match after a hyphen falls through to the plain ratio at the bottom.
      if(index == 0 || label[index - 1] == ' ')
      {
        int endIndex = index + searchTerm.Length;
        if(endIndex > label.Length)
          endIndex = label.Length;
        // blankEnd is the end of the word that holds the match. When no space follows, it is the
        // end of the label. Searching from endIndex means a space inside the term cannot end the
        // word early.
        int blankEnd = label.IndexOf(' ', endIndex);
        if(blankEnd < 0)
          blankEnd = label.Length;
				// Whole-word hit. Example: "red" in "red apple" gives 4 + 3/9 = 4.333, and "apple"
				// in "red apple" gives 3 + 5/9 = 3.556.
				if(index + searchTerm.Length == blankEnd)
        {
          if(index == 0)
            return(4 + (float)searchTerm.Length / label.Length);
          return(3 + (float)searchTerm.Length / label.Length);
        }
        // Prefix of a word. 80% of the fraction comes from how much of that word is covered, and
        // 20% from how much of the whole label is covered. Example: "app" in "red apple" at index
        // 4 gives blankEnd 9, so 1 + 0.8*3/5 + 0.2*3/9 = 1.547.
        if(index == 0)
          return(2 + 0.8f * searchTerm.Length / (blankEnd - index)
                   + 0.2f * searchTerm.Length / label.Length);
				return(1 + 0.8f * searchTerm.Length / (blankEnd - index)
                 + 0.2f * searchTerm.Length / label.Length);
      }
      // A match inside a word gets only the coverage ratio, always below 1. Example: "ppl" in
      // "apple" gives 3/5 = 0.6.
      return((float)searchTerm.Length / label.Length);
    }

    //
    // This method scores a label fragment based on a search term. It is a direct
    // implementation of score assignment.
    //
		public static float GetMatchScore(string label, string searchTerm, SearchTypeEnum searchType)
		{
      // if either is null or empty return minimum score
      if(label == null || label.Length == 0)
        return(0);
      if(searchTerm == null || searchTerm.Length == 0)
        return(5);

			// if the strings have exactly the same amount of non-space characters
			// and there is no error, return the highest score
			if(searchTerm.Length == label.Length)
				return(5);

      // score the label, rate according to search type:
      switch(searchType)
      {
        case SearchTypeEnum.Anything:
        case SearchTypeEnum.IDList:
          return(1);
        case SearchTypeEnum.LabelAnywhere:
        case SearchTypeEnum.LabelStart:
        case SearchTypeEnum.WordStart:
          if(searchTerm.Length < 3)
          {
            // if it has a match near the front but it's two characters, it's probably a mistake
            if(label.StartsWith(searchTerm))
              return(2 + (float)searchTerm.Length / label.Length);
            return((float)searchTerm.Length / label.Length);
          }
          int searchIndex = 0;
          // For LabelStart the match is known to be at index 0. Other types look for the first
          // occurrence, and that result is passed straight on as an index.
          if(searchType != SearchTypeEnum.LabelStart)
            searchIndex = label.IndexOf(searchTerm);
          return(GetFastMatchScore(label, searchTerm, searchIndex));
        case SearchTypeEnum.LabelExact:
          return(5);
        case SearchTypeEnum.LabelEnd:
          // Suffix matches score only their coverage, always below 1. Example: "ple" on "apple"
          // gives 0.6. A suffix therefore never counts as perfect.
          return((float)searchTerm.Length / label.Length);
        case SearchTypeEnum.WordExact:
          // Example: "cat" with label "cat food" gives 4 + 3/8 = 4.375.
          if(label.StartsWith(searchTerm))
            return(4 + (float)searchTerm.Length / label.Length);
          return(3 + (float)searchTerm.Length / label.Length);
        case SearchTypeEnum.WordEnd:
          if(label.StartsWith(searchTerm))
            return(0.3f + (float)searchTerm.Length / label.Length);
          return((float)searchTerm.Length / label.Length);
				case SearchTypeEnum.LabelWildcard:
				case SearchTypeEnum.LabelExpression:
          return(5);
				case SearchTypeEnum.WordWildcard:
				case SearchTypeEnum.WordExpression:
          return(5);
      }
      return(0);
    }

    //
    // This method scores a parteme
    //
    public static float ScorePartemeSound(Parteme parteme, string searchTerm, SearchTypeEnum searchType, Regex searchRegex)
    {
      return(5);
    }

		//
    // This method prepares instance variables that keep track of the search parameters
    // currently in use. It automatically parses and interprets odd search strings
    // using a set of conventions commonly adopted by database and other software.
    //
		public void PrepareSearchParameters(string searchTerm, SearchTypeEnum searchType)
		{
      // trim any null strings to empty strings
			if(searchTerm == null)
        searchTerm = "";
			CurrentRawSearchTerm = searchTerm;
      CurrentRawSearchType = searchType;

      // replace search string with a lower-case equivalent string
      CurrentChangedCapitalization = false;
      if(UseLowercaseSearch && !UsePhonologySearch && searchTerm.Length > 0)
      {
        searchTerm = searchTerm.ToLower();
        if(String.CompareOrdinal(searchTerm, CurrentRawSearchTerm) != 0)
          CurrentChangedCapitalization = true;
      }
			CurrentSearchTerm = searchTerm;
			CurrentSearchType = searchType;
			CurrentSearchSource = SearchSourceEnum.Raw;
      CurrentSearchRegex = null;
      CurrentSearchIDList = null;
      CurrentTargetPOS = PartOfSpeech.All;
      CurrentUsePhonologySearch = UsePhonologySearch;
      // ID filters from any earlier entry must be cleared here. PrepareSearchSettings sets them
      // again only when this term turns out to be an ID list.
      DynamicMediaFilter.ResetIDFilters();

      // adjust based on wildcards
      TweakSearchType();
    }

    // interpret quoting, wildcard, expression and ID conventions in the current search term
    private void TweakSearchType()
    {
			switch (CurrentSearchType)
			{
				case(SearchTypeEnum.LabelAnywhere):
				case(SearchTypeEnum.LabelStart):
				case(SearchTypeEnum.LabelEnd):
				case(SearchTypeEnum.LabelExact):
					// Double quotes force an exact label match and single quotes force an exact
					// word match. Example: "\"red apple\"" becomes LabelExact on red apple. The
					// length check above 2 leaves a bare pair of quotes as a literal term.
					if (CurrentSearchTerm.Length > 2 && CurrentSearchTerm.StartsWith('"')
                                           && CurrentSearchTerm.EndsWith('"'))
					{
						CurrentSearchType = SearchTypeEnum.LabelExact;
            CurrentSearchTerm = CurrentSearchTerm.Substring(1, CurrentSearchTerm.Length - 2);
            CurrentRawSearchTerm = CurrentRawSearchTerm.Substring(1, CurrentRawSearchTerm.Length - 2);
					}
					else if(CurrentSearchTerm.Length > 2 && CurrentSearchTerm.StartsWith('\'')
                                                && CurrentSearchTerm.EndsWith('\''))
					{
						CurrentSearchType = SearchTypeEnum.WordExact;
            CurrentSearchTerm = CurrentSearchTerm.Substring(1, CurrentSearchTerm.Length - 2);
            CurrentRawSearchTerm = CurrentRawSearchTerm.Substring(1, CurrentRawSearchTerm.Length - 2);
          }
          break;
				case(SearchTypeEnum.WordStart):
				case(SearchTypeEnum.WordEnd):
				case(SearchTypeEnum.WordExact):
          // In word modes a pair of single quotes needs only length above 1, unlike double quotes.
          if((CurrentSearchTerm.Length > 2 && CurrentSearchTerm.StartsWith('"')
                                           && CurrentSearchTerm.EndsWith('"'))
            || (CurrentSearchTerm.Length > 1 && CurrentSearchTerm.StartsWith('\'') && CurrentSearchTerm.EndsWith('\'')))
          {
						CurrentSearchType = SearchTypeEnum.WordExact;
            CurrentSearchTerm = CurrentSearchTerm.Substring(1, CurrentSearchTerm.Length - 2);
            CurrentRawSearchTerm = CurrentRawSearchTerm.Substring(1, CurrentRawSearchTerm.Length - 2);
          }
          break;
      }
			if (AllowWildcardsAlways)
      {
				switch (CurrentSearchType)
				{
          case(SearchTypeEnum.LabelAnywhere):
          case(SearchTypeEnum.LabelStart):
          case(SearchTypeEnum.LabelEnd):
          case(SearchTypeEnum.LabelExact):
						// A leading % selects alphacard syntax. The term is rebuilt from the raw
						// term, which restores the user's original capitals, because the class
						// letters C, V and D are uppercase.
						if(CurrentSearchTerm.StartsWith('%') && CurrentSearchTerm.Length > 1)
						{
							CurrentSearchTerm = CurrentRawSearchTerm.Substring(1);
							CurrentRawSearchTerm = CurrentRawSearchTerm.Substring(1);
              // With the Rubicon option, the implied * of the original label mode is written out
              // explicitly before the term becomes an anchored alphacard pattern. Example:
              // LabelStart "%CV" becomes "CV*".
              if(UseRubiconExtensions)
              {
                if (CurrentSearchType == SearchTypeEnum.LabelAnywhere)
                {
                  if (CurrentSearchTerm[0] != '*')
                  {
                    CurrentSearchTerm = "*" + CurrentSearchTerm;
                    CurrentRawSearchTerm = "*" + CurrentRawSearchTerm;
                  }
                  if (CurrentSearchTerm[CurrentSearchTerm.Length - 1] != '*')
                  {
                    CurrentSearchTerm = CurrentSearchTerm + "*";
                    CurrentRawSearchTerm = CurrentRawSearchTerm + "*";
                  }
                }
                else if (CurrentSearchType == SearchTypeEnum.LabelStart)
                {
                  if (CurrentSearchTerm[CurrentSearchTerm.Length - 1] != '*')
                  {
                    CurrentSearchTerm = CurrentSearchTerm + "*";
                    CurrentRawSearchTerm = CurrentRawSearchTerm + "*";
                  }
                }
                else if (CurrentSearchType == SearchTypeEnum.LabelEnd)
                {
                  if (CurrentSearchTerm[0] != '*')
                  {
                    CurrentSearchTerm = "*" + CurrentSearchTerm;
                    CurrentRawSearchTerm = "*" + CurrentRawSearchTerm;
                  }
                }
              }
							CurrentSearchType = SearchTypeEnum.LabelAlphacard;
						}
            else if(CurrentSearchTerm.Length > 2 && CurrentSearchTerm.StartsWith('[') && CurrentSearchTerm.EndsWith(']'))
            {
              CurrentSearchType = SearchTypeEnum.LabelExpression;
              CurrentSearchTerm = CurrentSearchTerm.Substring(1, CurrentSearchTerm.Length - 2);
              CurrentRawSearchTerm = CurrentRawSearchTerm.Substring(1, CurrentRawSearchTerm.Length - 2);
            }
						else if(CurrentSearchTerm.Length > 2 && CurrentSearchTerm.StartsWith('{') && CurrentSearchTerm.EndsWith('}'))
						{
							CurrentSearchType = SearchTypeEnum.WordExpression;
              CurrentSearchTerm = CurrentSearchTerm.Substring(1, CurrentSearchTerm.Length - 2);
              CurrentRawSearchTerm = CurrentRawSearchTerm.Substring(1, CurrentRawSearchTerm.Length - 2);
            }
						else if(CurrentSearchTerm.Contains('*'))
            {
              if(CurrentSearchType == SearchTypeEnum.LabelStart
                 || CurrentSearchType == SearchTypeEnum.LabelExact)
              {
                // A single trailing * reduces to a plain prefix search. Example: "app*" becomes
                // LabelStart "app", which keeps the faster substring scoring.
                if(CurrentSearchTerm.IndexOf('*') == CurrentSearchTerm.Length - 1)
                {
                  CurrentSearchTerm = CurrentSearchTerm.Substring(0, CurrentSearchTerm.Length - 1);
							    CurrentSearchType = SearchTypeEnum.LabelStart;
                  break;
                }
              }
              if(CurrentSearchType == SearchTypeEnum.LabelEnd
                 || CurrentSearchType == SearchTypeEnum.LabelExact)
              {
                // LastIndexOf returning 0 means the only * is the first character. Example: "*ple"
                // becomes LabelEnd "ple".
                if(CurrentSearchTerm.LastIndexOf("*") == 0)
                {
                  CurrentSearchTerm = CurrentSearchTerm.Substring(1);
							    CurrentSearchType = SearchTypeEnum.LabelEnd;
                  break;
                }
              }
              // "*pp*" with no inner * becomes LabelAnywhere "pp". Any other mix of stars becomes
              // a full wildcard regex below.
              if(CurrentSearchType == SearchTypeEnum.LabelExact)
                if(CurrentSearchTerm.Length > 2
                   && CurrentSearchTerm[0] == '*'
                   && CurrentSearchTerm[CurrentSearchTerm.Length - 1] == '*'
                   && CurrentSearchTerm.Substring(1, CurrentSearchTerm.Length - 2).IndexOf("*") < 0)
                {
                  CurrentSearchTerm = CurrentSearchTerm.Substring(1, CurrentSearchTerm.Length - 2);
							    CurrentSearchType = SearchTypeEnum.LabelAnywhere;
                  break;
                }
              // Without the Rubicon option, a wildcard term is anchored at both ends. "a*e" then
              // means whole labels starting with a and ending with e. This option pads the implied
              // outer * so the term keeps the partial matching of its original mode.
              if(UseRubiconExtensions)
              {
                if (CurrentSearchType == SearchTypeEnum.LabelAnywhere)
                {
                  if (CurrentSearchTerm[0] != '*')
                    CurrentSearchTerm = "*" + CurrentSearchTerm;
                  if (CurrentSearchTerm[CurrentSearchTerm.Length - 1] != '*')
                    CurrentSearchTerm = CurrentSearchTerm + "*";
                }
                else if (CurrentSearchType == SearchTypeEnum.LabelStart)
                {
                  if (CurrentSearchTerm[CurrentSearchTerm.Length - 1] != '*')
                    CurrentSearchTerm = CurrentSearchTerm + "*";
                }
                else if (CurrentSearchType == SearchTypeEnum.LabelEnd)
                {
                  if (CurrentSearchTerm[0] != '*')
                    CurrentSearchTerm = "*" + CurrentSearchTerm;
                }
              }
							CurrentSearchType = SearchTypeEnum.LabelWildcard;
            }
            break;
          case(SearchTypeEnum.WordStart):
          case(SearchTypeEnum.WordEnd):
          case(SearchTypeEnum.WordExact):
						if(CurrentSearchTerm.StartsWith('%') && CurrentSearchTerm.Length > 1)
						{
							CurrentSearchType = SearchTypeEnum.WordAlphacard;
							CurrentSearchTerm = CurrentRawSearchTerm.Substring(1);
							CurrentRawSearchTerm = CurrentRawSearchTerm.Substring(1);
            }
						else if((CurrentSearchTerm.Length > 2 && CurrentSearchTerm.StartsWith('[') && CurrentSearchTerm.EndsWith(']'))
                   || (CurrentSearchTerm.Length > 1 && CurrentSearchTerm.StartsWith('{') && CurrentSearchTerm.EndsWith('}')))
						{
							CurrentSearchType = SearchTypeEnum.WordExpression;
              CurrentSearchTerm = CurrentSearchTerm.Substring(1, CurrentSearchTerm.Length - 2);
              CurrentRawSearchTerm = CurrentRawSearchTerm.Substring(1, CurrentRawSearchTerm.Length - 2);
            }
						else if((CurrentSearchTerm.Contains('*'))
                    || (CurrentSearchTerm.Contains('?') && CurrentSearchTerm[CurrentSearchTerm.Length - 1] != '?'))
            {
              if(CurrentSearchType == SearchTypeEnum.WordStart
                 || CurrentSearchType == SearchTypeEnum.WordExact)
              {
                if(CurrentSearchTerm.IndexOf('*') == CurrentSearchTerm.Length - 1)
                {
                  CurrentSearchTerm = CurrentSearchTerm.Substring(0, CurrentSearchTerm.Length - 1);
                  CurrentRawSearchTerm = CurrentRawSearchTerm.Substring(0, CurrentRawSearchTerm.Length - 1);
							    CurrentSearchType = SearchTypeEnum.WordStart;
                  break;
                }
              }
              if(CurrentSearchType == SearchTypeEnum.WordEnd
                 || CurrentSearchType == SearchTypeEnum.WordExact)
              {
                if(CurrentSearchTerm.LastIndexOf('*') == 0)
                {
                  CurrentSearchTerm = CurrentSearchTerm.Substring(1);
                  CurrentRawSearchTerm = CurrentRawSearchTerm.Substring(1);
							    CurrentSearchType = SearchTypeEnum.WordEnd;
                  break;
                }
              }
              // In word mode "*pp*" is relaxed to a label-anywhere substring search. Other star
              // patterns stay word-level wildcards.
              if(CurrentSearchType == SearchTypeEnum.WordExact)
                if(CurrentSearchTerm.Length > 2
                   && CurrentSearchTerm[0] == '*'
                   && CurrentSearchTerm[CurrentSearchTerm.Length - 1] == '*'
                   && CurrentSearchTerm.Substring(1, CurrentSearchTerm.Length - 2).IndexOf("*") < 0)
                {
                  CurrentSearchTerm = CurrentSearchTerm.Substring(1, CurrentSearchTerm.Length - 2);
                  CurrentRawSearchTerm = CurrentRawSearchTerm.Substring(1, CurrentRawSearchTerm.Length - 2);
							    CurrentSearchType = SearchTypeEnum.LabelAnywhere;
                }
                else
							    CurrentSearchType = SearchTypeEnum.WordWildcard;
            }
            break;
          default:
            break;
				}
			}
      switch(CurrentSearchType)
      {
				case(SearchTypeEnum.LabelWildcard):
				case(SearchTypeEnum.WordWildcard):
          // A wildcard type with no * or ? left degrades to the matching exact type. Without this,
          // ScoreLabel would throw on a null regex.
          if(CurrentSearchTerm.IndexOf('*') < 0 && CurrentSearchTerm.IndexOf('?') < 0)
          {
            if(CurrentSearchType == SearchTypeEnum.LabelWildcard)
              CurrentSearchType = SearchTypeEnum.LabelExact;
            else
              CurrentSearchType = SearchTypeEnum.WordExact;
          }
          else
          {
            // Escape first, then turn the escaped \* and \? back into regex tokens, so every other
            // character stays literal. Example: "a*e?" becomes ^a.*e.$.
            CurrentSearchRegex = new Regex("^" + Regex.Escape(CurrentSearchTerm)
							                                 .Replace("\\*", ".*")
                                               .Replace("\\?", ".") + "$");
          }
          break;
				case(SearchTypeEnum.LabelAlphacard):
				case(SearchTypeEnum.WordAlphacard):
          // An alphacard with no wildcard or class letter is a plain exact search. Otherwise it is
          // compiled and treated from then on as an ordinary wildcard type.
          if(CurrentSearchTerm.IndexOfAny(new char[] { '*', '?', 'C', 'V', 'D' }) < 0)
          {
            if(CurrentSearchType == SearchTypeEnum.LabelAlphacard)
              CurrentSearchType = SearchTypeEnum.LabelExact;
            else
              CurrentSearchType = SearchTypeEnum.WordExact;
          }
          else
          {
            CurrentSearchRegex = CreateAlphacardRegex(CurrentSearchTerm, SearchLanguage.IsEnglish);
            if(CurrentSearchType == SearchTypeEnum.LabelAlphacard)
              CurrentSearchType = SearchTypeEnum.LabelWildcard;
            else
              CurrentSearchType = SearchTypeEnum.WordWildcard;
          }
          break;
				case(SearchTypeEnum.LabelExpression):
				case(SearchTypeEnum.WordExpression):
					// An invalid user expression does not throw. The fallback pattern [\w] matches
					// any label with a word character, so a bad expression returns broad results
					// instead of none.
					try
					{
						CurrentSearchRegex = new Regex(CurrentSearchTerm);
					}
					catch
					{
						Console.WriteLine("Illegal regular expression");
						CurrentSearchRegex = new Regex("[\\w]");
					}
					break;
				default:
					// An empty term becomes Anything, which ScoreLabel scores 5 for every
					// non-empty label.
					if(CurrentSearchTerm.Length == 0)
						CurrentSearchType = SearchTypeEnum.Anything;
          else if(CurrentSearchTerm.Length > 1 && CurrentSearchTerm.StartsWith('#') 
                                               && Char.IsNumber(CurrentSearchTerm[1]))
					{
						string[] others = CurrentSearchTerm.Substring(1).Split(new char[] { '\t', ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            CurrentSearchIDList = new List<int>();
						foreach(string idString in others)
            {
              try
              {
                if(idString.Contains('-'))
                {
                  string[] rangeStrings = idString.Split('-');
                  if(rangeStrings.Length == 2)
                  {
                    int first = Convert.ToInt32(rangeStrings[0]);
                    int limit = Convert.ToInt32(rangeStrings[1]);
                    for(int i = first; i <= limit; i++)
                      CurrentSearchIDList.Add(i);
                  }
                }
                else if(idString.Contains('+'))
                {
                  string[] rangeStrings = idString.Split('+');
                  if(rangeStrings.Length == 2)
                  {
                    int first = Convert.ToInt32(rangeStrings[0]);
                    int last = first + Convert.ToInt32(rangeStrings[1]);
                    for(int i = first; i <= last; i++)
                      CurrentSearchIDList.Add(i);
                  }
                }
                else
                  CurrentSearchIDList.Add(Convert.ToInt32(idString));
              }
              catch
              {
              }
            }
            CurrentSearchType = SearchTypeEnum.IDList;
						CurrentSearchTerm = "";
          }
          else if(CurrentSearchTerm.Length > 1 && CurrentSearchTerm[0] == '@' 
                                               && Char.IsNumber(CurrentSearchTerm[1])
                                               && Regex.IsMatch(CurrentSearchTerm, @"^@[0-9]+(-[0-9]*)?$"))
					{
						string[] others = CurrentSearchTerm.Substring(1).Split('-');
            int first = Convert.ToInt32(others[0]);
            int limit = first;
            if(others.Length > 1)
            {
              if(others[1].Length > 0)
                limit = Convert.ToInt32(others[1]);
              else
                limit = ParentModel.SenseBoss.SenseList[ParentModel.SenseCount - 1].ID;
              if(limit < first)
                limit = first;
            }
            CurrentSearchIDList = new List<int>();
            for(int i = first; i <= limit; i++)
              CurrentSearchIDList.Add(i);
            // Unlike the # form, CurrentSearchTerm keeps its "@..." text here.
            CurrentSearchType = SearchTypeEnum.IDList;
          }
          break;
      }
    }

		public static Regex CreateAlphacardRegex(string alphacard, bool isEnglish)
		{
			// Alphacard letters: C stands for a consonant class, V for a vowel class, and DD for a
			// doubled consonant. Replacements run after escaping, which leaves letters alone, and
			// the pattern is anchored to the whole string. Example: "%CVC" matches any
			// three-letter consonant, vowel, consonant label. The non-English set adds accented
			// vowels and ß to the doubled set.
			string translatedSearchTerm = Regex.Escape(alphacard).Replace("\\*", ".*").Replace("\\?", ".");
			if(isEnglish)
				return(new Regex("^" + translatedSearchTerm.Replace("C", "[bcçdfghjklmnñpqrstvwxyz]")
					                                         .Replace("V", "[aeéiou]")
					                                         .Replace("DD", "(bb|cc|dd|ff|gg|hh|jj|kk|ll|mm|nn|pp|qq|rr|ss|tt|vv|ww|xx|zz)")
		                                             + "$"));
			else
				return(new Regex("^" + translatedSearchTerm.Replace("C", "[bcçdfghjklmnñpqrstvwxyz]")
					                                         .Replace("V", "[aáàâäåeéèêëiíìîïoóòôöuúùûü]")
					                                         .Replace("DD", "(bb|cc|dd|ff|gg|hh|jj|kk|ll|mm|nn|pp|qq|rr|ss|ß|tt|vv|ww|xx|zz)")
		                                             + "$"));
		}

    // shortcut
    public string GetCaseCorrectedLabel(string label)
    {
      string origString = LiteralSearchTerm.ToLower();
      if(UseLowercaseSearch && LiteralSearchTerm.Length > 1 && label.Length > 1 &&
        CurrentSearchRegex == null)
      {
        if(label.Equals(origString) || label.StartsWith(origString))
        {
          // for abbreviations other than Ok (so we resemble other sorting criteria)
          // make sure secondary label is capitalized if search term is capitalized
          if(Char.IsUpper(LiteralSearchTerm[0]) && !Char.IsUpper(LiteralSearchTerm[1]))
            label = Char.ToUpper(label[0]) + label.Substring(1);

          // for non-abbreviations, and Ok, if search term is all caps then label should be all caps
          else if(LiteralSearchTerm.Length > 2)
          {
            string otherString = LiteralSearchTerm.ToUpper();
            if(LiteralSearchTerm.Equals(otherString))
              label = label.ToUpper();
          }
        }
      }
      return(label);
    }

    /// <summary>
    /// PrimaryLanguage falls back to DefaultLanguage when there is no Line1. The search language's
    /// lemma boss replaces the constructor's default, and it may be null.
    /// </summary>
    private void SetLanguages(Language searchLanguage, Language line1Language, Language line2Language)
    {
      PrimaryLanguage = (line1Language != null) ? line1Language : DefaultLanguage;
      SearchLanguage = searchLanguage;
      SearchLemmaBoss = searchLanguage.LemmaBoss;
      Line1Language = line1Language;
      Line2Language = line2Language;
      DynamicMediaSorter.ActiveLanguage = ParentModel.CultureBoss.ActiveLanguage;
    }

    public void SetSearchLanguage(Language searchLanguage)
    {
      SetLanguages(searchLanguage, searchLanguage, null);
    }

    public void SetStandardSenseSort()
    {
      DynamicMediaSorter.ClearAll();
      DynamicMediaSorter.AddSortType(SortTypeEnum.Alphabetic);
    }

    public void SetStandardPartemeSort()
    {
      DynamicMediaSorter.ClearAll();
      DynamicMediaSorter.AddSortType(SortTypeEnum.Alphabetic);
      DynamicMediaSorter.AddSortType(SortTypeEnum.PartemeFrequency);
    }

    /// <summary>
    /// The order of AddSortType calls is the sort priority. Library style rules come after the
    /// basic rules, tertiary tag rules follow them, and the ID rules are the final tie-breakers.
    /// Tertiary rules with a generic focus are narrowed to symbols.
    /// </summary>
    public void SetStandardSort(List<string> styleList)
    {
      DynamicMediaSorter.ClearAll();
      // these are pretty standard as far as Brevity dictionaries go
      DynamicMediaSorter.AddSortType(SortTypeEnum.MatchPerfect);   // if the label starts with the search term, more likely intended result
      DynamicMediaSorter.AddSortType(SortTypeEnum.Origin);         // if it came from the symbol, or the tag, or the category
      DynamicMediaSorter.AddSortType(SortTypeEnum.MatchClass);     // if it's obviously what you meant
      DynamicMediaSorter.AddSortType(SortTypeEnum.Source);         // for native tongue to foreign tongue searching
      DynamicMediaSorter.AddSortType(SortTypeEnum.Alphabetic);     // display in alphabetical order
      DynamicMediaSorter.AddSortType(SortTypeEnum.PartemeInLemmaOrder); // display by lemma order
      DynamicMediaSorter.AddSortType(SortTypeEnum.LexemeInPartemeOrder); // display by lemma order
      DynamicMediaSorter.AddSortType(SortTypeEnum.SenseID);        // display in order of entry
      // time to do something interesting. Add the library sort criteria:
      // all mammals first, then pets, then folk, then other
      foreach(string style in styleList)
      {
        SortRule sortRule = new SortRule(SortTypeEnum.TagClassStyle);
        sortRule.Style = style;
        sortRule.TagCore = ParentModel.TagBoss.GetTagClass("Library");
        DynamicMediaSorter.AddSortRule(sortRule);
      }
      if(TertiaryOrderList != null)
        foreach(string entry in TertiaryOrderList)
        {
          SortRule tertiaryRule = DynamicMediaSorter.AddSortExactTag(entry);
          if(tertiaryRule != null && tertiaryRule.TagFocus == TagFocusEnum.Generic)
            tertiaryRule.TagFocus = TagFocusEnum.Symbol;
        }
      DynamicMediaSorter.AddSortType(SortTypeEnum.SymbolInSenseOrder); // display by grammar order
      DynamicMediaSorter.AddSortType(SortTypeEnum.SymbolID);       // display in order of entry
    }

    // fast version avoids tag focus querying and tag class instantiation everywhere
    public void SetStandardSort(List<TagCore> libraryTagCoreList)
    {
      DynamicMediaSorter.ClearAll();
      // these are pretty standard as far as Brevity dictionaries go
      DynamicMediaSorter.AddSortType(SortTypeEnum.MatchPerfect);   // if the label starts with the search term, more likely intended result
      DynamicMediaSorter.AddSortType(SortTypeEnum.Origin);         // if it came from the symbol, or the tag, or the category
      DynamicMediaSorter.AddSortType(SortTypeEnum.MatchClass);     // if it's obviously what you meant
      DynamicMediaSorter.AddSortType(SortTypeEnum.Source);         // for native tongue to foreign tongue searching
      DynamicMediaSorter.AddSortType(SortTypeEnum.Alphabetic);     // display in alphabetical order
      DynamicMediaSorter.AddSortType(SortTypeEnum.PartemeInLemmaOrder); // display by lemma order
      DynamicMediaSorter.AddSortType(SortTypeEnum.LexemeInPartemeOrder); // display by lemma order
      DynamicMediaSorter.AddSortType(SortTypeEnum.SenseID);        // display in order of entry
      // time to do something interesting.
      // this is worth repeating because it is generally the only complex sort component of Brevity dictionaries:
      // all mammals first, then pets, then folk, then other
      foreach(TagCore tagCore in libraryTagCoreList)
        DynamicMediaSorter.AddSortTag(tagCore, true);
      if(TertiaryOrderList != null)
        foreach(string entry in TertiaryOrderList)
        {
          SortRule tertiaryRule = DynamicMediaSorter.AddSortExactTag(entry);
          if(tertiaryRule != null && tertiaryRule.TagFocus == TagFocusEnum.Generic)
            tertiaryRule.TagFocus = TagFocusEnum.Symbol;
        }
      DynamicMediaSorter.AddSortType(SortTypeEnum.SymbolInSenseOrder); // display by grammar order
      DynamicMediaSorter.AddSortType(SortTypeEnum.SymbolID);       // display in order of entry
    }
  }
}
