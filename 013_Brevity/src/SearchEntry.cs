/*
 * Holds the settings of one search: the term, its type and source, and optional filters such as a
 * part of speech, a parteme and a list of IDs. The short constructor chains to the full one with
 * no ID list and no capitalization change.
 */
using System.Text.RegularExpressions;

namespace Brevity
{
	public class SearchEntry
	{
		public string? SearchTerm { get; set; }

		public string? LiteralSearchTerm { get; set; }

		public Regex? SearchRegex { get; set; }

		public SearchTypeEnum SearchType { get; set; }
		public SearchSourceEnum SearchSource { get; set; }

		public PartOfSpeech TargetPOS { get; set; }
		public Parteme? TargetParteme { get; set; }
		public List<int>? SearchIDList { get; set; }
		public bool ChangedCapitalization { get; set; }
		public bool UsePhonology { get; set; }

		public SearchEntry(string searchTerm, SearchTypeEnum searchType, SearchSourceEnum searchSource)
			: this(searchTerm, searchType, searchSource, null, false)
		{ }

		public SearchEntry(string searchTerm, SearchTypeEnum searchType, SearchSourceEnum searchSource, List<int>? searchIDList, bool changedCapitalization)
		{
			SearchTerm = searchTerm;
			SearchType = searchType;
			SearchSource = searchSource;
			SearchIDList = searchIDList;
			ChangedCapitalization = changedCapitalization;

			// Both constructors reach this step, so every new entry starts with no part-of-speech
			// filter and phonology off. Either can be changed afterwards through its setter.
			TargetPOS = PartOfSpeech.All;
			UsePhonology = false;
		}
	}
}
