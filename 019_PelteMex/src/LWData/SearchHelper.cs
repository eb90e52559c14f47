/*
 * Builds search result lists for a browse-and-search UI from a static registry of search
 * providers. Providers are registered globally by SearchType. Each instance copies into its own
 * list the providers whose type bits overlap the type it was built with. DoSearch re-filters that
 * list when it meets a top-level or browser entry, then routes the entry to browsing, folder
 * listing, tag lookup or text matching. Text matches from every selected provider go into one
 * shared list, scored through the supplied delegate (ScoreText or ScoreMultiword), ordered by
 * CompareResults and cut back to the result cap.
 */
using System;
using System.Collections.Generic;
using Brevity;
using PelteMex.Interfaces;
using ProjectSys;

namespace PelteMex.LWData
{
	public class SearchHelper
	{
		/// <summary>
		/// The provider list is filled from the registry here, so providers registered later are
		/// seen only after DoSearch refilters it for a top-level or browser entry.
		/// </summary>
		public SearchHelper(SearchType searchType)
		{
			this._searchProviderList = new List<SearchProvider>();
			this._searchType = searchType;
			this.InitSearchList(this._searchType);
		}

		/// <summary>
		/// The registry is keyed by the provider's SearchType, so registering a second provider
		/// with the same type replaces the first; a null provider is ignored. The registry is
		/// static and shared by every SearchHelper.
		/// </summary>
		public static void RegisterAvailableSearchProvider(SearchProvider searchInfo)
		{
			if (searchInfo == null)
			{
				return;
			}
			if (SearchHelper._registeredSearchProviders.ContainsKey(searchInfo.SearchType))
			{
				SearchHelper._registeredSearchProviders[searchInfo.SearchType] = searchInfo;
				return;
			}
			SearchHelper._registeredSearchProviders.Add(searchInfo.SearchType, searchInfo);
		}

		/// <summary>
		/// Removing a type that isn't registered does nothing. Instances already built keep the
		/// provider in their lists until those lists are refilled.
		/// </summary>
		public static void UnRegisterAvailableSearchProvider(SearchType type)
		{
			if (SearchHelper._registeredSearchProviders.ContainsKey(type))
			{
				SearchHelper._registeredSearchProviders.Remove(type);
			}
		}

		/// <summary>
		/// Maps each listed result kind to its tag kind one-for-one; any kind not listed, such as
		/// Browser or Tag, gives BadTag.
		/// </summary>
		public static TagRefType TagTypeFromSearchType(SearchResultType searchType)
		{
			if (searchType == SearchResultType.Symbol)
			{
				return TagRefType.SymbolTag;
			}
			if (searchType == SearchResultType.Page)
			{
				return TagRefType.PageTag;
			}
			if (searchType == SearchResultType.Vocabulary)
			{
				return TagRefType.VocabularyTag;
			}
			if (searchType == SearchResultType.MyPhrase)
			{
				return TagRefType.MyPhrasesTag;
			}
			if (searchType == SearchResultType.Audio)
			{
				return TagRefType.AudioTag;
			}
			if (searchType == SearchResultType.Video)
			{
				return TagRefType.VideoTag;
			}
			if (searchType == SearchResultType.Text)
			{
				return TagRefType.TextTag;
			}
			if (searchType == SearchResultType.Ebook)
			{
				return TagRefType.EbookTag;
			}
			if (searchType == SearchResultType.Action)
			{
				return TagRefType.ActionTag;
			}
			if (searchType == SearchResultType.Macro)
			{
				return TagRefType.MacroTag;
			}
			if (searchType == SearchResultType.Project)
			{
				return TagRefType.ProjectTag;
			}
			return TagRefType.BadTag;
		}

		/// <summary>
		/// A null entry gives null. So does a Tag entry whose record is neither a TagCore nor a
		/// TagRecord, or an entry type with no case here. Order matters: a Browser entry narrows
		/// the provider list to that browser's type, and the narrowing stays for later Folder, Tag
		/// and Search entries on this instance until a TopLevel entry resets it.
		/// </summary>
		public List<SearchResult> DoSearch(SearchEntry entry, IsSearchMatchDelegate searchMatch, ScoreTextDelegate scoreText, Comparison<SearchResult> compareResults)
		{
			if (entry == null)
			{
				return null;
			}
			List<SearchResult> result = null;
			switch (entry.Type)
			{
			case SearchEntryType.TopLevel:
				// Resets the list to the constructor's type, undoing any earlier browser
				// narrowing.
				this.InitSearchList(this._searchType);
				if (this._searchType == SearchType.All)
				{
					// With all types selected, the top level shows one entry per browser instead
					// of folders.
					result = this.GetBrowsers(compareResults);
				}
				else
				{
					// GetDirectories gives results only when exactly one provider is selected;
					// otherwise its list is empty and the code falls through to GetTags.
					result = this.GetDirectories(null, true, entry.RecurseReferences, compareResults);
					if (result == null || result.Count == 0)
					{
						result = this.GetTags(compareResults);
					}
				}
				break;
			case SearchEntryType.Browser:
				// Narrows the list to providers whose type overlaps the chosen browser's type.
				this.InitSearchList(entry.SearchProvider.SearchType);
				result = this.GetDirectories(null, true, entry.RecurseReferences, compareResults);
				if (result == null || result.Count == 0)
				{
					result = this.GetTags(compareResults);
				}
				break;
			case SearchEntryType.Folder:
				result = this.GetDirectories(entry.Record, true, entry.RecurseReferences, compareResults);
				break;
			case SearchEntryType.Tag:
			{
				// A tag entry can carry either a TagCore or a TagRecord; a TagRecord is looked up
				// by its Id.
				TagCore tagCore = entry.Record as TagCore;
				if (tagCore != null)
				{
					result = this.GetObjectsWithTag(tagCore, entry.PartOfSpeech);
				}
				else
				{
					TagRecord tagRecord = entry.Record as TagRecord;
					if (tagRecord != null)
					{
						result = this.GetObjectsWithTag(tagRecord.Id, entry.PartOfSpeech);
					}
				}
				break;
			}
			case SearchEntryType.Search:
				if (this._searchProviderList.Count > 1)
				{
					result = this.GetSearchMatches(entry, searchMatch, scoreText, compareResults);
				}
				else
				{
					result = this.GetSearchMatches(entry, searchMatch, scoreText, compareResults);
				}
				break;
			}
			return result;
		}

		/// <summary>
		/// Only providers with ShowInBrowser produce an entry, and each result wraps the provider
		/// itself with its Name as display text. Duplicates aren't checked, so two selected
		/// providers with equal names give two entries.
		/// </summary>
		public List<SearchResult> GetBrowsers(Comparison<SearchResult> CompareResults)
		{
			List<SearchResult> list = new List<SearchResult>();
			foreach (SearchProvider searchProvider in this._searchProviderList)
			{
				if (searchProvider.ShowInBrowser)
				{
					SearchResult searchResult = new SearchResult(searchProvider, SearchResultType.Browser);
					searchResult.BestString = searchProvider.Name;
					SearchHelper.AddResult(list, searchResult, false, CompareResults);
				}
			}
			list.Sort(CompareResults);
			return list;
		}

		/// <summary>
		/// An empty provider list gives an empty result. Every provider adds to the same list, so
		/// matches from different providers are ranked together by one sort.
		/// </summary>
		public List<SearchResult> GetSearchMatches(SearchEntry searchEntry, IsSearchMatchDelegate IsSearchMatch, ScoreTextDelegate ScoreText, Comparison<SearchResult> CompareResults)
		{
			List<SearchResult> list = new List<SearchResult>();
			if (this._searchProviderList.Count == 0)
			{
				return list;
			}
			// The private overload reads _localSearchType to decide how the language manager
			// searches. The field is saved here and restored in finally, so it is right again even
			// when that overload throws.
			SearchType localSearchType = this._localSearchType;
			try
			{
				foreach (SearchProvider searchProvider in this._searchProviderList)
				{
					this._localSearchType = searchProvider.SearchType;
					this.GetSearchMatches(searchProvider.Manager, list, searchEntry, IsSearchMatch, ScoreText, CompareResults);
				}
			}
			finally
			{
				this._localSearchType = localSearchType;
			}
			// When the first selected provider is the language manager, the sort is skipped and
			// results stay in the order they were added.
			if (this._searchProviderList[0].Manager != LWDataManager.LanguageManager)
			{
				list.Sort(CompareResults);
			}
			// Above MaxResultCount, count minus MaxResultCount entries are removed starting at
			// index 999, leaving MaxResultCount entries.
			if (list.Count > MaxResultCount)
			{
				list.RemoveRange(999, list.Count - MaxResultCount);
			}
			return list;
		}

		public List<SearchResult> GetTags(Comparison<SearchResult> CompareResults)
		{
			List<SearchResult> list = new List<SearchResult>();
			list.Sort(CompareResults);
			return list;
		}

		public List<SearchResult> GetObjectsWithTag(TagCore TagCore, PartOfSpeech pos)
		{
			return this.GetObjectsWithTags(new TagCore[]
			{
				TagCore
			}, false, pos);
		}

		/// <summary>
		/// Only the first selected provider decides the lookup, which always uses tagCores[0].
		/// Symbol and vocabulary providers get folder results of their token type from the language
		/// manager; any other provider gets a directory listing from it.
		/// </summary>
		public List<SearchResult> GetObjectsWithTags(TagCore[] tagCores, bool matchAll, PartOfSpeech pos)
		{
			List<SearchResult> list = new List<SearchResult>();
			SearchProvider searchProvider = this._searchProviderList[0];
			if (searchProvider == null)
			{
				return list;
			}
			if (searchProvider.SearchType == SearchType.Symbol)
			{
				LWDataManager.LanguageManager.GetFolderResults(TokenTypeEnum.Symbol, list, tagCores[0], true, false);
			}
			else if (searchProvider.SearchType == SearchType.Vocabulary)
			{
				LWDataManager.LanguageManager.GetFolderResults(TokenTypeEnum.Lexeme, list, tagCores[0], true, false);
			}
			else
			{
				LWDataManager.LanguageManager.GetDirectories(list, tagCores[0], true, false, new Comparison<SearchResult>(SearchHelper.CompareResults));
			}
			if (list.Count > MaxResultCount)
			{
				list.RemoveRange(999, list.Count - MaxResultCount);
			}
			return list;
		}

		public List<SearchResult> GetObjectsWithTag(string tagLabel, PartOfSpeech pos)
		{
			return this.GetObjectsWithTags(new string[]
			{
				tagLabel
			}, false, pos);
		}

		/// <summary>
		/// Every selected provider adds into one list. The list is then sorted with CompareResults
		/// unless the first provider is the language manager.
		/// </summary>
		public List<SearchResult> GetObjectsWithTags(string[] tagLabels, bool matchAll, PartOfSpeech pos)
		{
			List<SearchResult> list = new List<SearchResult>();
			foreach (SearchProvider searchProvider in this._searchProviderList)
			{
				this.GetObjectsWithTags(searchProvider.Manager, list, tagLabels, matchAll, pos);
			}
			if (this._searchProviderList[0].Manager != LWDataManager.LanguageManager)
			{
				list.Sort(new Comparison<SearchResult>(SearchHelper.CompareResults));
			}
			if (list.Count > MaxResultCount)
			{
				list.RemoveRange(999, list.Count - MaxResultCount);
			}
			return list;
		}

		/// <summary>
		/// The folder listing works with a single provider only; with none or several selected it
		/// returns an empty list. A null directoryRecord lists the top level. For symbol and
		/// vocabulary providers, a record that isn't a TagCore also reaches the language manager as
		/// null.
		/// </summary>
		public List<SearchResult> GetDirectories(object directoryRecord, bool getReferences, bool recurseReferences, Comparison<SearchResult> CompareResults)
		{
			List<SearchResult> list = new List<SearchResult>();
			if (this._searchProviderList.Count != 1)
			{
				return list;
			}
			SearchProvider searchProvider = this._searchProviderList[0];
			if (searchProvider == null)
			{
				return list;
			}
			if (searchProvider.SearchType == SearchType.Symbol)
			{
				LWDataManager.LanguageManager.GetFolderResults(TokenTypeEnum.Symbol, list, directoryRecord as TagCore, getReferences, recurseReferences);
			}
			else if (searchProvider.SearchType == SearchType.Vocabulary)
			{
				LWDataManager.LanguageManager.GetFolderResults(TokenTypeEnum.Lexeme, list, directoryRecord as TagCore, getReferences, recurseReferences);
			}
			else
			{
				searchProvider.Manager.GetDirectories(list, directoryRecord, getReferences, recurseReferences, CompareResults);
			}
			if (searchProvider.Manager != LWDataManager.LanguageManager)
			{
				list.Sort(CompareResults);
			}
			if (list.Count > MaxResultCount)
			{
				list.RemoveRange(999, list.Count - MaxResultCount);
			}
			return list;
		}

		/// <summary>
		/// SearchType is used as bit flags: a registered provider joins when its key shares any bit
		/// with type, so a combined value selects several providers.
		/// </summary>
		private void InitSearchList(SearchType type)
		{
			this._localSearchType = type;
			this._searchProviderList.Clear();
			foreach (KeyValuePair<SearchType, SearchProvider> keyValuePair in SearchHelper._registeredSearchProviders)
			{
				if ((type & keyValuePair.Key) != 0)
				{
					this._searchProviderList.Add(keyValuePair.Value);
				}
			}
		}

		/// <summary>
		/// A non-language manager first adds its own matches. Then, unless the entry suppresses
		/// tags, each matching tag that has at least one symbol-tagged object is added as a
		/// speculative tag result.
		/// </summary>
		private void GetSearchMatches(ISearchable search, List<SearchResult> resultList, SearchEntry searchEntry, IsSearchMatchDelegate IsSearchMatch, ScoreTextDelegate ScoreText, Comparison<SearchResult> CompareResults)
		{
			// The language manager handles only Symbol and Vocabulary searches, and the check uses
			// the search type of the provider being searched. Any other type throws.
			if (search == LWDataManager.LanguageManager)
			{
				if (this._localSearchType == SearchType.Symbol)
				{
					search.GetMatches(resultList, searchEntry, IsSearchMatch, ScoreText, CompareResults);
					return;
				}
				if (this._localSearchType == SearchType.Vocabulary)
				{
					LWDataManager.LanguageManager.GetPartemeMatches(resultList, searchEntry);
					return;
				}
				throw new Exception("Illegal search type for LanguageManager");
			}
			else
			{
				search.GetMatches(resultList, searchEntry, IsSearchMatch, ScoreText, CompareResults);
				if (searchEntry.SuppressTags)
				{
					return;
				}
				List<TagCore> matchingTagCoreList = LWDataManager.LanguageManager.GetMatchingTagCoreList(IsSearchMatch, searchEntry);
				if (matchingTagCoreList == null || matchingTagCoreList.Count == 0)
				{
					return;
				}
				TagReferenceType tagReferenceType = TagReferenceType.Symbol;
				foreach (TagCore tagCore in matchingTagCoreList)
				{
					if (tagCore.HasTaggedObjectOfType(tagReferenceType))
					{
						SearchResult searchResult = new SearchResult(tagCore, SearchResultType.Tag);
						searchResult.ResultOrigin = ResultOriginEnum.SpeculativeTagMatch;
						searchResult.BestString = tagCore.Name;
						searchResult.ID = tagCore.GetCompositeName();
						// The score is computed on the lowercased name, while the name as typed is
						// passed so ScoreText can apply its case tie-break.
						searchResult.MatchScore = (double)ScoreText.Invoke(searchResult.BestString.ToLower(), searchResult.BestString, searchEntry.SearchTerm, searchEntry.LiteralSearchTerm);
						SearchHelper.AddResult(resultList, searchResult, false, CompareResults);
					}
				}
				return;
			}
		}

		private void GetObjectsWithTags(ISearchable search, List<SearchResult> resultList, string[] tagIDs, bool matchAll, PartOfSpeech pos)
		{
		}

		/// <summary>
		/// Duplicates are found by comparing ResultObject by reference. On a duplicate, the stored
		/// result is replaced only when it sorts after the new one (CompareResults above zero).
		/// Whichever result stays is returned, and the list doesn't grow.
		/// </summary>
		public static SearchResult AddResult(List<SearchResult> resultList, SearchResult newResult, bool checkForDuplicates, Comparison<SearchResult> CompareResults)
		{
			if (checkForDuplicates)
			{
				for (int i = 0; i < resultList.Count; i++)
				{
					SearchResult searchResult = resultList[i];
					if (searchResult.ResultObject == newResult.ResultObject)
					{
						if (CompareResults(searchResult, newResult) > 0)
						{
							resultList[i] = newResult;
						}
						return resultList[i];
					}
				}
			}
			resultList.Add(newResult);
			return newResult;
		}

		/// <summary>
		/// Tries the name first, then each comma-separated tag, then the creator and the
		/// description; the first match wins. A null searchEntry gives false, and a null propList
		/// means only the name is checked.
		/// </summary>
		public static bool IsFolderRecordMatch(string name, ContentPropertyList propList, SearchEntry searchEntry, IsSearchMatchDelegate IsSearchMatch)
		{
			if (searchEntry == null)
			{
				return false;
			}
			if (IsSearchMatch(name, searchEntry))
			{
				return true;
			}
			if (propList != null)
			{
				string[] tags = propList[ContentPropertyList.Type.Tags].Split(new char[]
				{
					','
				});
				if (tags != null && tags.Length != 0)
				{
					foreach (string tag in tags)
					{
						if (IsSearchMatch(tag, searchEntry))
						{
							return true;
						}
					}
				}
				if (IsSearchMatch(propList[ContentPropertyList.Type.CreatedBy], searchEntry))
				{
					return true;
				}
				if (IsSearchMatch(propList[ContentPropertyList.Type.Description], searchEntry))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Plain terms are matched against the lowercased text without lowercasing SearchTerm, so
		/// the term must already be lower case. Regex entries apply SearchRegex to the text
		/// unchanged.
		/// </summary>
		public static bool CheckMatch(string text, SearchEntry searchEntry)
		{
			if (searchEntry.IsRegex)
			{
				return searchEntry.SearchRegex.IsMatch(text);
			}
			return text.ToLower().Contains(searchEntry.SearchTerm);
		}

		/// <summary>
		/// Every space-separated word must occur somewhere in the text, in any order and any case.
		/// For example, "red car" matches "A Red Sports Car" but not "A red bike".
		/// </summary>
		public static bool CheckMultiword(string text, SearchEntry searchEntry)
		{
			if (searchEntry.IsRegex)
			{
				return searchEntry.SearchRegex.IsMatch(text);
			}
			string[] words = searchEntry.SearchTerm.Split(new char[]
			{
				' '
			});
			string lowerText = text.ToLowerInvariant();
			for (int i = 0; i < words.Length; i++)
			{
				if (!lowerText.Contains(words[i].Trim().ToLowerInvariant()))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Orders best first. Scores of 5 or more, whole-text matches from ScoreTextFast, come
		/// before all others. Then lower ResultOrigin wins, then lower ResultType. Within one
		/// origin and type come higher score (if the origin uses scores), then non-null BestString,
		/// then BestString text order. Remaining ties are split by hash code, so two distinct
		/// results never compare as 0.
		/// </summary>
		public static int CompareResults(SearchResult result1, SearchResult result2)
		{
			if (result1 == result2)
			{
				return 0;
			}
			if (result1.MatchScore >= 5.0 && result2.MatchScore < 5.0)
			{
				return -1;
			}
			if (result1.MatchScore < 5.0 && result2.MatchScore >= 5.0)
			{
				return 1;
			}
			if (result1.ResultOrigin == result2.ResultOrigin)
			{
				if (result1.ResultType == result2.ResultType)
				{
					if (result1.UsesMatchScore)
					{
						if (result1.MatchScore > result2.MatchScore)
						{
							return -1;
						}
						if (result1.MatchScore < result2.MatchScore)
						{
							return 1;
						}
					}
					if (result1.BestString != null && result2.BestString == null)
					{
						return -1;
					}
					if (result1.BestString == null && result2.BestString != null)
					{
						return 1;
					}
					int textOrder = string.Compare(result1.BestString, result2.BestString);
					if (textOrder != 0)
					{
						return textOrder;
					}
				}
				else
				{
					if (result1.ResultType < result2.ResultType)
					{
						return -1;
					}
					if (result1.ResultType > result2.ResultType)
					{
						return 1;
					}
				}
			}
			else
			{
				if (result1.ResultOrigin < result2.ResultOrigin)
				{
					return -1;
				}
				if (result1.ResultOrigin > result2.ResultOrigin)
				{
					return 1;
				}
			}
			if (result1.GetHashCode() >= result2.GetHashCode())
			{
				return 1;
			}
			return -1;
		}

		/// <summary>
		/// Expects text and searchTerm lowercased, with literalText and literalSearchTerm keeping
		/// their case; no occurrence scores 0. A prefix match whose first character has the same
		/// case in both literal strings gets 0.001 more. For example, "cat" against term "cat"
		/// scores 5.001 when literal "Cat" meets term "Cat", but 5.0 for literal "cat".
		/// </summary>
		public static float ScoreText(string text, string literalText, string searchTerm, string literalSearchTerm)
		{
			int matchIndex = text.IndexOf(searchTerm);
			if (matchIndex < 0)
			{
				return 0f;
			}
			float score = SearchHelper.ScoreTextFast(text, matchIndex, searchTerm);
			if (matchIndex == 0 && searchTerm.Length > 0 && literalText[0] == literalSearchTerm[0])
			{
				score += 0.001f;
			}
			return score;
		}

		/// <summary>
		/// Scores each space-separated word alone, trimmed and lowercased, and keeps the best
		/// score, so one strongly matching word outweighs the rest.
		/// </summary>
		public static float ScoreMultiword(string text, string literalText, string searchTerm, string literalSearchTerm)
		{
			string[] words = searchTerm.Split(new char[]
			{
				' '
			});
			float bestScore = 0f;
			for (int i = 0; i < words.Length; i++)
			{
				string literalWord = words[i].Trim();
				string word = literalWord.ToLowerInvariant();
				float score = SearchHelper.ScoreText(text, literalText, word, literalWord);
				if (score > bestScore)
				{
					bestScore = score;
				}
			}
			return bestScore;
		}

		/// <summary>
		/// index must be the position of searchTerm in text. Short terms (under three characters)
		/// score 5 when they equal the whole text, 2 plus a length ratio as a prefix, and the ratio
		/// elsewhere. Longer terms score 4 or 3 plus the ratio as a whole first or later word, so a
		/// whole-text match reaches 5. A word prefix scores 2 or 1 plus a weighted fraction, and a
		/// match inside a word scores the ratio. For example, "foo" in "cat food" gives 1 + 0.8*3/4
		/// + 0.2*3/8 = 1.675, while "cat" gives 4 + 3/8 = 4.375.
		/// </summary>
		public static float ScoreTextFast(string text, int index, string searchTerm)
		{
			if (searchTerm.Length < 3)
			{
				if (index == 0)
				{
					if (searchTerm.Length == text.Length)
					{
						return 5f;
					}
					return 2f + (float)searchTerm.Length / (float)text.Length;
				}
				else
				{
					return (float)searchTerm.Length / (float)text.Length;
				}
			}
			else if (index == 0 || text[index - 1] == ' ')
			{
				// wordEnd marks the end of the word that contains the match.
				int wordEnd = text.IndexOf(' ', index + searchTerm.Length);
				// With no later space, the word runs to the end of the text.
				if (wordEnd < 0)
				{
					wordEnd = text.Length;
				}
				if (index + searchTerm.Length == wordEnd)
				{
					if (index == 0)
					{
						return 4f + (float)searchTerm.Length / (float)text.Length;
					}
					return 3f + (float)searchTerm.Length / (float)text.Length;
				}
				else if (index == 0)
				{
					return 2f + 0.8f * (float)searchTerm.Length / (float)(wordEnd - index) + 0.2f * (float)searchTerm.Length / (float)text.Length;
				}
				else
				{
					return 1f + 0.8f * (float)searchTerm.Length / (float)(wordEnd - index) + 0.2f * (float)searchTerm.Length / (float)text.Length;
				}
			}
			else
			{
				return (float)searchTerm.Length / (float)text.Length;
			}
		}

		public const int ReplaceGutsThreshold = 100;

		/// <summary>
		/// Result cap applied by the listing and search methods.
		/// </summary>
		private const int MaxResultCount = 1000;

		private SearchType _searchType;

		/// <summary>
		/// Type of the provider currently being searched; set for each provider while matches are
		/// gathered and read by the private GetSearchMatches.
		/// </summary>
		private SearchType _localSearchType;

		/// <summary>
		/// Providers selected from the registry for the current type; rebuilt by InitSearchList.
		/// </summary>
		private List<SearchProvider> _searchProviderList;

		private static Dictionary<SearchType, SearchProvider> _registeredSearchProviders = new Dictionary<SearchType, SearchProvider>();
	}
}
