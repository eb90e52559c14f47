/*
 * Decides, for six kinds of item (symbols, senses, partemes, lexemes, audio and video), whether an
 * item passes a set of criteria: an inclusive ID range, an ID list and a list of Filter objects.
 * The Add methods send a rule or tag to the list for its token type and call GetFilter, which
 * either merges the rule into an existing Filter or appends a new one. They then record the most
 * recent filter and rule and call ResetPassAllFlags. Each Passes method returns early when its
 * PassAll flag is set, then checks the range, then the ID list, and then requires every filter to
 * pass. SaveToXML writes one child element for each kind that has any criteria, and LoadFromXML
 * reads them back, recomputing the flags last.
 */
using System.Xml;

namespace Brevity;

public class MediaFilter
{
	#region Constructors

	/// <summary>
	/// Creates all six filter lists empty so the Add, Passes and save methods never see a null
	/// list. The range fields start at zero, the ID lists at null and the PassAll flags at false. A
	/// new instance still passes everything, because each Passes method reaches its empty-list
	/// check and returns true.
	/// </summary>
	public MediaFilter( LanguageModel model )
	{
		ParentModel = model;
		SymbolFilterList = [];
		SenseFilterList = [];
		PartemeFilterList = [];
		LexemeFilterList = [];

		AudioFilterList = [];
		VideoFilterList = [];
	}


	#endregion

	#region Instance properties

	public LanguageModel ParentModel { get; set; }

	public List<Filter> SenseFilterList { get; set; }

	public List<Filter> SymbolFilterList { get; set; }

	public List<Filter> AudioFilterList { get; set; }

	public List<Filter> VideoFilterList { get; set; }

	public Dictionary<int, bool>? SymbolInclusionDictionary { get; set; }

	public Dictionary<int, bool>? SymbolExclusionDictionary { get; set; }

	public List<Filter> PartemeFilterList { get; set; }

	public List<Filter> LexemeFilterList { get; set; }

	/// <summary>
	/// Set by every successful Add path. AddMembershipTag and AddValueTag read the rule straight
	/// after adding a tag.
	/// </summary>
	public Filter? MostRecentFilter { get; set; }

	public FilterRule? MostRecentFilterRule { get; set; }

	/// <summary>
	/// Lower bound of an inclusive range. The Passes methods enforce the range only when the lower
	/// bound is nonzero, so a range of 0 to 50 is never applied.
	/// </summary>
	public int LowSenseID { get; set; }

	public int HighSenseID { get; set; }

	/// <summary>
	/// When not null, an item's ID must be in this list. Contains is a linear scan, so a check
	/// costs time in proportion to the list's length.
	/// </summary>
	public List<int>? SenseIDList { get; set; }

	public int LowSymbolID { get; set; }

	public int HighSymbolID { get; set; }

	public List<int>? SymbolIDList { get; set; }

	public int LowAudioID { get; set; }

	public int HighAudioID { get; set; }

	public List<int>? AudioIDList { get; set; }

	public int LowVideoID { get; set; }

	public int HighVideoID { get; set; }

	public List<int>? VideoIDList { get; set; }

	public int LowPartemeID { get; set; }

	public int HighPartemeID { get; set; }

	public List<int>? PartemeIDList { get; set; }

	public int LowLexemeID { get; set; }

	public int HighLexemeID { get; set; }

	public List<int>? LexemeIDList { get; set; }

	public bool PassAllSymbols { get; set; }

	public bool FailAllSymbols { get; set; }

	/// <summary>
	/// When true, PassesSenseFilter returns true at once and skips every other check.
	/// SetSenseIDRange and SetSenseIDList only ever clear this flag; ResetPassAllFlags recomputes
	/// it from all the sense criteria.
	/// </summary>
	public bool PassAllSenses { get; set; }

	public bool PassAllAudios { get; set; }

	public bool PassAllVideos { get; set; }

	public bool PassAllPartemes { get; set; }

	public bool PassAllLexemes { get; set; }

	/// <summary>
	/// Looks only at the symbol filters. It is true when there are none or when every symbol filter
	/// reports itself rudimentary, and it ignores the ID ranges, the ID lists and the other kinds.
	/// </summary>
	public bool IsRudimentary
	{
		get
		{
			if ( SymbolFilterList.Count == 0 )
				return true;
			else
			{
				foreach ( Filter f in SymbolFilterList )
				{
					if ( !f.IsRudimentary )
						return false;
				}
				return true;
			}
		}
	}

	#endregion

	#region Instance methods

	/// <summary>
	/// This method tunnels through all the filters and builds a single
	/// list of all the TagNames they use.
	/// </summary>
	public List<string> GetTagNameList()
	{
		// Names are appended in the order sense, symbol, parteme, lexeme, audio, video. Duplicates
		// across filters are kept.
		List<string> tagNameList = [];
		foreach ( Filter f in SenseFilterList )
		{
			tagNameList.AddRange( f.GetTagNameList() );
		}
		foreach ( Filter f in SymbolFilterList )
		{
			tagNameList.AddRange( f.GetTagNameList() );
		}
		foreach ( Filter f in PartemeFilterList )
		{
			tagNameList.AddRange( f.GetTagNameList() );
		}
		foreach ( Filter f in LexemeFilterList )
		{
			tagNameList.AddRange( f.GetTagNameList() );
		}

		foreach ( Filter f in this.AudioFilterList )
		{
			tagNameList.AddRange( f.GetTagNameList() );
		}
		foreach ( Filter f in this.VideoFilterList )
		{
			tagNameList.AddRange( f.GetTagNameList() );
		}

		return tagNameList;
	}

	/// <summary>
	/// Clears the ID lists as well. Unlike ResetIDFilters it forces every PassAll flag to true
	/// directly rather than recomputing them.
	/// </summary>
	public void ClearAll()
	{
		SenseFilterList.Clear();
		SymbolFilterList.Clear();
		PartemeFilterList.Clear();
		LexemeFilterList.Clear();

		AudioFilterList.Clear();
		VideoFilterList.Clear();

		LowSenseID = HighSenseID = 0;
		LowSymbolID = HighSymbolID = 0;
		LowPartemeID = HighPartemeID = 0;
		LowLexemeID = HighLexemeID = 0;

		LowAudioID = HighAudioID = 0;
		LowVideoID = HighVideoID = 0;

		SenseIDList = null;
		SymbolIDList = null;
		PartemeIDList = null;
		LexemeIDList = null;
		AudioIDList = null;
		VideoIDList = null;

		// All criteria were just emptied, so these are the same values ResetPassAllFlags would
		// compute.
		PassAllSymbols = true;
		PassAllSenses = true;
		PassAllPartemes = true;
		PassAllLexemes = true;

		PassAllAudios = true;
		PassAllVideos = true;

		MostRecentFilter = null;
		MostRecentFilterRule = null;
	}

	/// <summary>
	/// Starts every flag at true, then clears a flag when its kind has a nonzero range bound, a
	/// nonempty filter list or any non-null ID list. The Add methods and both loaders call this so
	/// the flags match the current criteria.
	/// </summary>
	public void ResetPassAllFlags()
	{
		PassAllSymbols = true;
		PassAllSenses = true;
		PassAllPartemes = true;
		PassAllLexemes = true;

		PassAllAudios = true;
		PassAllVideos = true;

		if ( LowSenseID > 0 || HighSenseID > 0 )
		{
			PassAllSenses = false;
		}
		else if ( SenseFilterList.Count > 0 )
		{
			PassAllSenses = false;
		}
		else if ( SenseIDList != null )
		{
			PassAllSenses = false;
		}

		if ( LowSymbolID > 0 || HighSymbolID > 0 )
		{
			PassAllSymbols = false;
		}
		else if ( SymbolFilterList.Count > 0 )
		{
			PassAllSymbols = false;
		}
		else if ( SymbolIDList != null )
		{
			PassAllSymbols = false;
		}

		if ( LowAudioID > 0 || HighAudioID > 0 )
		{
			PassAllAudios = false;
		}
		else if ( AudioFilterList.Count > 0 )
		{
			PassAllAudios = false;
		}
		else if ( AudioIDList != null )
		{
			PassAllAudios = false;
		}
		if ( LowVideoID > 0 || HighVideoID > 0 )
		{
			PassAllVideos = false;
		}
		else if ( VideoFilterList.Count > 0 )
		{
			PassAllVideos = false;
		}
		else if ( VideoIDList != null )
		{
			PassAllVideos = false;
		}

		if ( LowPartemeID > 0 || HighPartemeID > 0 )
		{
			PassAllPartemes = false;
		}
		else if ( PartemeFilterList.Count > 0 )
		{
			PassAllPartemes = false;
		}
		else if ( PartemeIDList != null )
		{
			PassAllPartemes = false;
		}

		if ( LowLexemeID > 0 || HighLexemeID > 0 )
		{
			PassAllLexemes = false;
		}
		else if ( LexemeFilterList.Count > 0 )
		{
			PassAllLexemes = false;
		}
		else if ( LexemeIDList != null )
		{
			PassAllLexemes = false;
		}
	}

	/// <summary>
	/// Appends an already built filter as a new entry, without merging it into an existing one.
	/// Unknown maps to the sense list, and any other unlisted token type leaves list null, so the
	/// Add call throws.
	/// </summary>
	public void AddFilter( Filter filter, TokenTypeEnum tokenType )
	{
		List<Filter> list = null;
		if ( tokenType == TokenTypeEnum.Symbol )
		{
			list = SymbolFilterList;
		}
		else if ( tokenType == TokenTypeEnum.Sense )
		{
			list = SenseFilterList;
		}
		else if ( tokenType == TokenTypeEnum.Parteme )
		{
			list = PartemeFilterList;
		}
		else if ( tokenType == TokenTypeEnum.Lexeme )
		{
			list = LexemeFilterList;
		}
		else if ( tokenType == TokenTypeEnum.Audio )
		{
			list = this.AudioFilterList;
		}
		else if ( tokenType == TokenTypeEnum.Video )
		{
			list = this.VideoFilterList;
		}
		else if ( tokenType == TokenTypeEnum.Unknown )
		{
			list = SenseFilterList;
		}

		list!.Add( filter );
		// Reads the filter's own last rule, so later calls that change MostRecentFilterRule act on
		// that rule.
		MostRecentFilterRule = filter.LastFilterRule;
		MostRecentFilter = filter;
		ResetPassAllFlags();
	}

	/// <summary>
	/// Resolves the list the same way AddFilter does, but hands the rule to GetFilter, which may
	/// merge it into an existing filter.
	/// </summary>
	public Filter AddFilterRule(
		FilterRule filterRule,
		FilterGrabEnum filterGrab,
		TokenTypeEnum tokenType )
	{
		List<Filter> filterList = null;
		if ( tokenType == TokenTypeEnum.Symbol )
		{
			filterList = SymbolFilterList;
		}
		else if ( tokenType == TokenTypeEnum.Sense )
		{
			filterList = SenseFilterList;
		}
		else if ( tokenType == TokenTypeEnum.Parteme )
		{
			filterList = PartemeFilterList;
		}
		else if ( tokenType == TokenTypeEnum.Lexeme )
		{
			filterList = LexemeFilterList;
		}
		else if ( tokenType == TokenTypeEnum.Audio )
		{
			filterList = this.AudioFilterList;
		}
		else if ( tokenType == TokenTypeEnum.Video )
		{
			filterList = this.VideoFilterList;
		}
		else if ( tokenType == TokenTypeEnum.Unknown )
		{
			filterList = SenseFilterList;
		}

		Filter filter = GetFilter( filterList!, filterRule, filterGrab );
		MostRecentFilterRule = filterRule;
		MostRecentFilter = filter;
		ResetPassAllFlags();

		return filter;
	}

	/// <summary>
	/// Passes only the rule, grab mode and token type on to the overload above.
	/// </summary>
	public Filter AddFilterRule(
		FilterRule filterRule,
		FilterTypeEnum filterType,
		FilterGrabEnum filterGrab,
		TokenTypeEnum tokenType,
		bool isNegated,
		bool isInclusive )
	{
		return AddFilterRule( filterRule, filterGrab, tokenType );
	}

	/// <summary>
	/// The main tag entry point; every string and TagCore overload below ends here.
	/// </summary>
	public Filter AddTag(
		TagCore tagCore,
		FilterTypeEnum filterType,
		FilterGrabEnum filterGrab,
		TokenTypeEnum tokenType,
		bool isNegated,
		bool isInclusive )
	{
		// The rule is created with a null parent filter because the filter is only known after
		// GetFilter chooses it; the parent is set further down.
		FilterRule filterRule = new FilterRule( tagCore, null! );
		// An inclusive tag makes the rule pass items that lack the tag.
		filterRule.PassMissingTags = isInclusive;
		filterRule.IsNegated = isNegated;
		filterRule.FilterType = filterType;

		List<Filter> tokenFilterList = null!;
		if ( tokenType == TokenTypeEnum.Symbol )
		{
			tokenFilterList = SymbolFilterList;
		}
		else if ( tokenType == TokenTypeEnum.Sense )
		{
			tokenFilterList = SenseFilterList;
		}
		else if ( tokenType == TokenTypeEnum.Parteme )
		{
			tokenFilterList = PartemeFilterList;
		}
		else if ( tokenType == TokenTypeEnum.Lexeme )
		{
			tokenFilterList = LexemeFilterList;
		}
		else if ( tokenType == TokenTypeEnum.Audio )
		{
			tokenFilterList = this.AudioFilterList;
		}
		else if ( tokenType == TokenTypeEnum.Video )
		{
			tokenFilterList = this.VideoFilterList;
		}
		else if ( tokenType == TokenTypeEnum.Unknown )
		{
			// For Unknown, the tag class decides: a class with sense focus goes to the sense list,
			// and any other class goes to the symbol list.
			if ( tagCore.TagClass.HasFocus( TagFocusEnum.Sense ) )
			{
				tokenFilterList = SenseFilterList;
			}
			else
			{
				tokenFilterList = SymbolFilterList;
			}
		}
		else
		{
			// Token types without a branch throw, so no state changes before the failure.
			throw new NotImplementedException();
		}
		Filter filter = GetFilter( tokenFilterList, filterRule, filterGrab );
		// Linking the rule back to its filter must follow GetFilter, since GetFilter may return an
		// existing filter rather than a new one.
		filterRule.ParentFilter = filter;
		MostRecentFilterRule = filterRule;
		MostRecentFilter = filter;
		ResetPassAllFlags();

		return filter;
	}

	public Filter AddTag( TagCore tagCore, FilterTypeEnum filterType,
		FilterGrabEnum filterGrab, TokenTypeEnum tokenType )
	{
		return AddTag( tagCore, filterType, filterGrab, tokenType, false, false );
	}

	public Filter? AddTag( string compositeName, FilterTypeEnum filterType,
		FilterGrabEnum filterGrab, TokenTypeEnum tokenType, bool isNegated,
		bool isInclusive )
	{
		// When the composite name resolves to no tag, the method returns null and leaves every
		// list and the most recent fields unchanged.
		TagCore tagCore = ParentModel.TagBoss.GetTagCore( compositeName );
		if ( tagCore != null )
		{
			return AddTag( tagCore, filterType, filterGrab, tokenType, isNegated,
				isInclusive );
		}

		return null;
	}

	public Filter? AddTag( string compositeName, FilterTypeEnum filterType,
		FilterGrabEnum filterGrab, TokenTypeEnum tokenType )
	{
		return AddTag( compositeName, filterType, filterGrab, tokenType, false, false );
	}

	public Filter? AddFamilyTag( string compositeName )
	{
		return AddTag( compositeName, FilterTypeEnum.FamilyTag,
			FilterGrabEnum.RecentTagClass, TokenTypeEnum.Unknown );
	}

	public Filter? AddFamilyTag( string compositeName, TokenTypeEnum tokenType )
	{
		return AddTag( compositeName, FilterTypeEnum.FamilyTag,
			FilterGrabEnum.RecentTagClass, tokenType );
	}

	public Filter? AddFamilyTag( string compositeName, FilterGrabEnum filterGrab,
		TokenTypeEnum tokenType )
	{
		return AddTag( compositeName, FilterTypeEnum.FamilyTag, filterGrab, tokenType );
	}

	public Filter? AddExactTag( string compositeName )
	{
		return AddTag( compositeName, FilterTypeEnum.ExactTag,
			FilterGrabEnum.RecentTagClass, TokenTypeEnum.Unknown );
	}

	public Filter? AddExactTag( string compositeName, TokenTypeEnum tokenType )
	{
		return AddTag( compositeName, FilterTypeEnum.ExactTag,
			FilterGrabEnum.RecentTagClass, tokenType );
	}

	/// <summary>
	/// The threshold is set after AddTag because only then does MostRecentFilterRule point at the
	/// new rule. The null check keeps an unknown name from writing to an older rule.
	/// </summary>
	public Filter? AddMembershipTag( string compositeName, float membershipThreshold )
	{
		Filter? filter = AddTag( compositeName, FilterTypeEnum.MembershipTag,
			FilterGrabEnum.RecentTagClass, TokenTypeEnum.Unknown );
		if ( filter != null )
			MostRecentFilterRule!.MembershipThreshold = membershipThreshold;

		return filter;
	}

	/// <summary>
	/// Same order as AddMembershipTag: the value is written onto the rule that AddTag has just
	/// recorded.
	/// </summary>
	public Filter? AddValueTag( string compositeName, string value )
	{
		Filter? filter = AddTag( compositeName, FilterTypeEnum.ValueTag,
			FilterGrabEnum.RecentTagClass, TokenTypeEnum.Unknown );
		if ( filter != null )
			MostRecentFilterRule!.Value = value;

		return filter;
	}

	/// <summary>
	/// Behaves the same as AddExactTag(TagCore), since both use ExactTag, RecentTagClass and
	/// Unknown.
	/// </summary>
	public Filter AddTag( TagCore tagCore )
	{
		return AddTag( tagCore, FilterTypeEnum.ExactTag, FilterGrabEnum.RecentTagClass,
			TokenTypeEnum.Unknown );
	}

	public Filter AddFamilyTag( TagCore tagCore )
	{
		return AddTag( tagCore, FilterTypeEnum.FamilyTag, FilterGrabEnum.RecentTagClass,
			TokenTypeEnum.Unknown );
	}

	public Filter AddExactTag( TagCore tagCore )
	{
		return AddTag( tagCore, FilterTypeEnum.ExactTag, FilterGrabEnum.RecentTagClass,
			TokenTypeEnum.Unknown );
	}

	/// <summary>
	/// Picks the filter that receives the rule, adding a new filter to the list when none fits. It
	/// is the only place in this class where rules are merged into existing filters.
	/// </summary>
	public Filter GetFilter( List<Filter> filterList, FilterRule filterRule,
		FilterGrabEnum filterGrab )
	{
		Filter filter = null;
		// An empty list or an Unknown grab always gives a new filter holding just this rule.
		if ( filterList.Count == 0 || filterGrab == FilterGrabEnum.Unknown )
		{
			filter = new Filter( filterRule );
			filterList.Add( filter );

			return filter;
		}

		// Recent adds the rule to the last filter in the list, whatever tag that filter uses.
		if ( filterGrab == FilterGrabEnum.Recent )
		{
			filter = filterList[ ^1 ];
			filter.AddFilterRule( filterRule );

			return filter;
		}

		// Scans from the front, so the first filter whose tag type matches wins. Example: for
		// [A(type T, class C1), B(type T, class C2)] and a rule with class C2, RecentTagType picks
		// A and RecentTagClass picks B. A rule with no TagCore skips the scan.
		if ( filterRule.TagCore != null )
		{
			TagCore tagCore = filterRule.TagCore;
			foreach ( Filter scanFilter in filterList )
			{
				if ( tagCore.TagClass.TagType == scanFilter.TagType )
				{
					if ( filterGrab == FilterGrabEnum.RecentTagType
						|| tagCore.TagClass == scanFilter.TagClass )
					{
						scanFilter.AddFilterRule( filterRule );

						return scanFilter;
					}
				}
			}
		}

		// No filter matched, so the rule starts a new filter at the end of the list.
		filter = new Filter( filterRule );
		filterList.Add( filter );

		return filter;
	}

	/// <summary>
	/// Stores both bounds as given and clears the flag when either bound is positive. A call of (0,
	/// 0) leaves the flag as it was; ResetIDFilters follows with ResetPassAllFlags to recompute it.
	/// </summary>
	public void SetSenseIDRange( int lowSenseID, int highSenseID )
	{
		LowSenseID = lowSenseID;
		HighSenseID = highSenseID;
		if ( LowSenseID > 0 || HighSenseID > 0 )
		{
			PassAllSenses = false;
		}
	}

	public void SetSymbolIDRange( int lowSymbolID, int highSymbolID )
	{
		LowSymbolID = lowSymbolID;
		HighSymbolID = highSymbolID;
		if ( LowSymbolID > 0 || HighSymbolID > 0 )
		{
			PassAllSymbols = false;
		}
	}

	public void SetAudioIDRange( int lowAudioID, int highAudioID )
	{
		LowAudioID = lowAudioID;
		HighAudioID = highAudioID;
		if ( LowAudioID > 0 || HighAudioID > 0 )
		{
			PassAllAudios = false;
		}
	}

	public void SetVideoIDRange( int lowVideoID, int highVideoID )
	{
		LowVideoID = lowVideoID;
		HighVideoID = highVideoID;
		if ( LowVideoID > 0 || HighVideoID > 0 )
		{
			PassAllVideos = false;
		}
	}

	public void SetPartemeIDRange( int lowPartemeID, int highPartemeID )
	{
		LowPartemeID = lowPartemeID;
		HighPartemeID = highPartemeID;
		if ( LowPartemeID > 0 || HighPartemeID > 0 )
		{
			PassAllPartemes = false;
		}
	}

	public void SetLexemeIDRange( int lowLexemeID, int highLexemeID )
	{
		LowLexemeID = lowLexemeID;
		HighLexemeID = highLexemeID;
		if ( LowLexemeID > 0 || HighLexemeID > 0 )
		{
			PassAllLexemes = false;
		}
	}

	/// <summary>
	/// A null or empty list is stored but leaves the flag unchanged.
	/// </summary>
	public void SetSenseIDList( List<int> senseIDList )
	{
		SenseIDList = senseIDList;
		if ( senseIDList != null && senseIDList.Count > 0 )
		{
			PassAllSenses = false;
		}
	}

	public void SetSymbolIDList( List<int> symbolIDList )
	{
		SymbolIDList = symbolIDList;
		if ( symbolIDList != null && symbolIDList.Count > 0 )
		{
			PassAllSymbols = false;
		}
	}

	public void SetAudioIDList( List<int> audioIDList )
	{
		AudioIDList = audioIDList;
		if ( audioIDList != null && audioIDList.Count > 0 )
		{
			PassAllAudios = false;
		}
	}

	public void SetVideoIDList( List<int> videoIDList )
	{
		VideoIDList = videoIDList;
		if ( videoIDList != null && videoIDList.Count > 0 )
		{
			PassAllVideos = false;
		}
	}

	public void SetPartemeIDList( List<int> partemeIDList )
	{
		PartemeIDList = partemeIDList;
		if ( partemeIDList != null && partemeIDList.Count > 0 )
		{
			PassAllPartemes = false;
		}
	}

	public void SetLexemeIDList( List<int> lexemeIDList )
	{
		LexemeIDList = lexemeIDList;
		if ( lexemeIDList != null && lexemeIDList.Count > 0 )
		{
			PassAllLexemes = false;
		}
	}

	/// <summary>
	/// The Set calls with zeros do not turn flags back on, so the final ResetPassAllFlags is
	/// needed. That call still keeps a flag false when its kind has filters.
	/// </summary>
	public void ResetIDFilters()
	{
		SetSenseIDRange( 0, 0 );
		SenseIDList = null;
		SetSymbolIDRange( 0, 0 );
		SymbolIDList = null;
		SetPartemeIDRange( 0, 0 );
		PartemeIDList = null;
		SetLexemeIDRange( 0, 0 );
		LexemeIDList = null;

		this.SetAudioIDRange( 0, 0 );
		this.AudioIDList = null;
		this.SetVideoIDRange( 0, 0 );
		this.VideoIDList = null;

		ResetPassAllFlags();
	}

	/// <summary>
	/// Checks run cheapest first: flag, range, ID list, then each filter. The first failure returns
	/// false. Example: with range 10 to 20, an item with ID 25 fails before any list or filter is
	/// consulted.
	/// </summary>
	public bool PassesSenseFilter( Sense sense )
	{
		if ( PassAllSenses )
		{
			return true;
		}
		if ( LowSenseID != 0 )
		{
			if ( sense.ID < LowSenseID || sense.ID > HighSenseID )
			{
				return false;
			}
		}

		if ( SenseIDList != null )
		{
			if ( !SenseIDList.Contains( sense.ID ) )
			{
				return false;
			}
		}

		// Reached only when the range and ID list were satisfied or absent; with no filters left
		// to test, the item passes.
		if ( SenseFilterList.Count == 0 )
		{
			return true;
		}

		// Filters combine as AND: one failing filter rejects the item.
		foreach ( Filter filter in SenseFilterList )
		{
			if ( !filter.PassesFilter( sense ) )
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Same order and rules as PassesSenseFilter, applied to symbol IDs and the symbol filters.
	/// </summary>
	public bool PassesSymbolFilter( Symbol symbol )
	{
		if ( PassAllSymbols )
		{
			return true;
		}
		if ( LowSymbolID != 0 )
		{
			if ( symbol.ID < LowSymbolID || symbol.ID > HighSymbolID )
			{
				return false;
			}
		}

		if ( SymbolIDList != null )
		{
			if ( !SymbolIDList.Contains( symbol.ID ) )
			{
				return false;
			}
		}

		if ( SymbolFilterList.Count == 0 )
		{
			return true;
		}

		foreach ( Filter filter in SymbolFilterList )
		{
			if ( !filter.PassesFilter( symbol ) )
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Same order and rules as PassesSenseFilter, applied to audio IDs and the audio filters.
	/// </summary>
	public bool PassesAudioFilter( Audio audio )
	{
		if ( PassAllAudios )
		{
			return true;
		}
		if ( LowAudioID != 0 )
		{
			if ( audio.ID < this.LowAudioID || audio.ID > this.HighAudioID )
			{
				return false;
			}
		}

		if ( AudioIDList != null )
		{
			if ( !AudioIDList.Contains( audio.ID ) )
			{
				return false;
			}
		}

		if ( AudioFilterList.Count == 0 )
		{
			return true;
		}

		foreach ( Filter filter in AudioFilterList )
		{
			if ( !filter.PassesFilter( audio ) )
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Same order and rules as PassesSenseFilter, applied to video IDs and the video filters.
	/// </summary>
	public bool PassesVideoFilter( Video video )
	{
		if ( PassAllVideos )
		{
			return true;
		}
		if ( LowVideoID != 0 )
		{
			if ( video.ID < this.LowVideoID || video.ID > this.HighVideoID )
			{
				return false;
			}
		}

		if ( VideoIDList != null )
		{
			if ( !VideoIDList.Contains( video.ID ) )
			{
				return false;
			}
		}

		if ( VideoFilterList.Count == 0 )
		{
			return true;
		}

		foreach ( Filter filter in VideoFilterList )
		{
			if ( !filter.PassesFilter( video ) )
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Same order and rules as PassesSenseFilter, applied to parteme IDs and the parteme filters.
	/// </summary>
	public bool PassesPartemeFilter( Parteme parteme )
	{
		if ( PassAllPartemes )
		{
			return true;
		}
		if ( LowPartemeID != 0 )
		{
			if ( parteme.ID < LowPartemeID || parteme.ID > HighPartemeID )
			{
				return false;
			}
		}

		if ( PartemeIDList != null )
		{
			if ( !PartemeIDList.Contains( parteme.ID ) )
			{
				return false;
			}
		}

		if ( PartemeFilterList.Count == 0 )
		{
			return true;
		}

		foreach ( Filter filter in PartemeFilterList )
		{
			if ( !filter.PassesFilter( parteme ) )
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Same order and rules as PassesSenseFilter, applied to lexeme IDs and the lexeme filters.
	/// </summary>
	public bool PassesLexemeFilter( Lexeme lexeme )
	{
		if ( PassAllLexemes )
		{
			return true;
		}
		if ( LowLexemeID != 0 )
		{
			if ( lexeme.ID < LowLexemeID || lexeme.ID > HighLexemeID )
			{
				return false;
			}
		}

		if ( LexemeIDList != null )
		{
			if ( !LexemeIDList.Contains( lexeme.ID ) )
			{
				return false;
			}
		}

		if ( LexemeFilterList.Count == 0 )
		{
			return true;
		}

		foreach ( Filter filter in LexemeFilterList )
		{
			if ( !filter.PassesFilter( lexeme ) )
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Adds each name as a family tag with Unknown token type and RecentTagClass grab. Names that
	/// do not resolve to a tag are skipped without notice.
	/// </summary>
	public void AddSimpleFilterList( List<string> simplePassList )
	{
		if ( simplePassList == null || simplePassList.Count == 0 )
		{
			return;
		}

		foreach ( string stemName in simplePassList )
		{
			AddFamilyTag( stemName );
		}
	}


	#endregion

	#region Persistence methods

	/// <summary>
	/// The PassAll flags are not written; LoadFromXML rebuilds them from what is saved.
	/// </summary>
	public void SaveToXML( XmlWriter xw )
	{
		xw.WriteStartElement( "MediaFilter" );

		SaveExtendedFilterListToXML( SymbolFilterList, LowSymbolID, HighSymbolID,
			SymbolIDList, "SymbolFilter", xw );
		SaveExtendedFilterListToXML( SenseFilterList, LowSenseID, HighSenseID,
			SenseIDList, "SenseFilter", xw );
		SaveExtendedFilterListToXML( PartemeFilterList, LowPartemeID, HighPartemeID,
			PartemeIDList, "PartemeFilter", xw );
		SaveExtendedFilterListToXML( LexemeFilterList, LowLexemeID, HighLexemeID,
			LexemeIDList, "LexemeFilter", xw );

		this.SaveExtendedFilterListToXML( this.AudioFilterList, this.LowAudioID,
			this.HighAudioID, this.AudioIDList, "AudioFilter", xw );
		this.SaveExtendedFilterListToXML( this.VideoFilterList, this.LowVideoID,
			this.HighVideoID, this.VideoIDList, "VideoFilter", xw );

		xw.WriteEndElement();
	}

	public void SaveExtendedFilterListToXML( List<Filter> filterList, int lowID,
		int highID, List<int>? idList, string elementName, XmlWriter xw )
	{
		// A kind with no filters, a zero range and no IDs writes no element, so the loader leaves
		// that kind at its defaults.
		if ( ( filterList == null || filterList.Count == 0 )
			&& ( lowID == 0 && highID == 0 )
			&& ( idList == null || idList.Count == 0 ) )
		{
			return;
		}

		xw.WriteStartElement( elementName );
		// Zero bounds are left out, and the loader reads a missing bound as zero.
		if ( lowID != 0 )
		{
			xw.WriteAttributeString( "LowID", lowID.ToString() );
		}
		if ( highID != 0 )
		{
			xw.WriteAttributeString( "HighID", highID.ToString() );
		}
		if ( idList != null && idList.Count > 0 )
		{
			List<string> idStringList = new List<string>( idList.Count );
			foreach ( int id in idList )
			{
				idStringList.Add( id.ToString() );
			}
			// IDs are joined with commas: the list [3, 7, 9] becomes "3,7,9".
			xw.WriteAttributeString( "IDs", string.Join( ",", idStringList.ToArray() ) );
		}

		if ( filterList != null )
		{
			foreach ( Filter filter in filterList )
			{
				filter.SaveToXML( xw );
			}
		}
		xw.WriteEndElement();
	}

	/// <summary>
	/// Returns the first MediaFilter element found anywhere in the file, or null if there is none.
	/// The reader is closed on both return paths.
	/// </summary>
	public static MediaFilter? LoadFromXML( string path, LanguageModel model )
	{
		XmlTextReader xr = new XmlTextReader( path );
		// With a null resolver, the reader does not fetch external DTDs or entities that the file
		// references.
		xr.XmlResolver = null;
		while ( xr.Read() )
		{
			if ( xr.NodeType == XmlNodeType.Element )
			{
				if ( xr.Name == "MediaFilter" )
				{
					MediaFilter mediaFilter = LoadFromXML( xr, model );
					xr.Close();

					return mediaFilter;
				}
			}
		}
		xr.Close();

		return null;
	}

	/// <summary>
	/// Expects the reader to sit on the MediaFilter start tag. Each child loader consumes up to its
	/// own end tag, so the next end tag seen here is the MediaFilter's and ends the loop.
	/// </summary>
	public static MediaFilter LoadFromXML( XmlTextReader xr, LanguageModel model )
	{
		MediaFilter mediaFilter = new MediaFilter( model );
		// A self-closing MediaFilter has no end tag, so the loop is skipped and an empty filter is
		// returned.
		bool readToEndElement = xr.IsEmptyElement;
		while ( !readToEndElement && xr.Read() )
		{
			switch ( xr.NodeType )
			{
				case XmlNodeType.Element:
					switch ( xr.Name )
					{
						case "SymbolFilter":
							mediaFilter.LoadExtendedFilterListFromXML( xr,
								TokenTypeEnum.Symbol );
							break;

						case "SenseFilter":
							mediaFilter.LoadExtendedFilterListFromXML( xr,
								TokenTypeEnum.Sense );
							break;

						case "PartemeFilter":
							mediaFilter.LoadExtendedFilterListFromXML( xr,
								TokenTypeEnum.Parteme );
							break;

						case "LexemeFilter":
							mediaFilter.LoadExtendedFilterListFromXML( xr,
								TokenTypeEnum.Lexeme );
							break;

						case "AudioFilter":
							mediaFilter.LoadExtendedFilterListFromXML( xr,
								TokenTypeEnum.Audio );
							break;

						case "VideoFilter":
							mediaFilter.LoadExtendedFilterListFromXML( xr,
								TokenTypeEnum.Video );
							break;
					}
					break;

				case XmlNodeType.EndElement:
					readToEndElement = true;
					break;
			}
		}

		// The child loaders assign fields directly without touching the flags, so they are
		// recomputed here.
		mediaFilter.ResetPassAllFlags();

		return mediaFilter;
	}

	/// <summary>
	/// Reads one kind's element and replaces that kind's range, ID list and filter list; it does
	/// not append. A second element for the same kind overwrites the first.
	/// </summary>
	void LoadExtendedFilterListFromXML( XmlTextReader xr, TokenTypeEnum tokenType )
	{
		int lowID = 0, highID = 0;
		List<int>? idList = null;
		List<Filter>? filterList = null;
		// Captured before the attribute loop, because once the reader moves onto an attribute,
		// IsEmptyElement no longer describes the element.
		bool isEmptyElement = xr.IsEmptyElement;

		while ( xr.MoveToNextAttribute() )
		{
			string attributeName = xr.Name;
			switch ( attributeName )
			{
				case "LowID":
					// Convert.ToInt32 throws on text that is not a number, which stops the whole
					// load.
					lowID = Convert.ToInt32( xr.Value );
					break;

				case "HighID":
					highID = Convert.ToInt32( xr.Value );
					break;

				case "IDs":
					// Empty entries are dropped, so "3,,7" gives [3, 7] and an attribute of only
					// commas leaves the list null.
					string[] idStringList = xr.Value.Split( ',',
						StringSplitOptions.RemoveEmptyEntries );
					if ( idStringList == null || idStringList.Length == 0 )
						break;
					idList = new List<int>( idStringList.Length );
					foreach ( string idString in idStringList )
					{
						idList.Add( Convert.ToInt32( idString ) );
					}
					break;
			}
		}

		bool readToEndElement = isEmptyElement;
		// Reads child Filter elements until the element's own end tag. This relies on
		// Filter.LoadFromXML consuming each Filter up to its closing tag.
		while ( !readToEndElement && xr.Read() )
		{
			switch ( xr.NodeType )
			{
				case XmlNodeType.Element:
					if ( xr.Name == "Filter" )
					{
						// A filter that loads as null is skipped rather than stored.
						Filter? filter = Filter.LoadFromXML( xr, ParentModel.TagBoss );
						if ( filter != null )
						{
							if ( filterList == null )
							{
								filterList = [];
							}
							filterList.Add( filter );
						}
					}
					break;

				case XmlNodeType.EndElement:
					readToEndElement = true;
					break;

				default:
					break;
			}
		}

		switch ( tokenType )
		{
			case TokenTypeEnum.Symbol:
				LowSymbolID = lowID;
				HighSymbolID = highID;
				SymbolIDList = idList;
				// A missing filter list becomes an empty list so later Add and Passes calls never
				// see null.
				SymbolFilterList = filterList ?? [];
				break;

			case TokenTypeEnum.Sense:
				LowSenseID = lowID;
				HighSenseID = highID;
				SenseIDList = idList;
				SenseFilterList = filterList ?? [];
				break;

			case TokenTypeEnum.Parteme:
				LowPartemeID = lowID;
				HighPartemeID = highID;
				PartemeIDList = idList;
				PartemeFilterList = filterList ?? [];
				break;

			case TokenTypeEnum.Lexeme:
				LowLexemeID = lowID;
				HighLexemeID = highID;
				LexemeIDList = idList;
				LexemeFilterList = filterList ?? [];
				break;

			case TokenTypeEnum.Audio:
				this.LowAudioID = lowID;
				this.HighAudioID = highID;
				this.AudioIDList = idList;
				this.AudioFilterList = filterList ?? [];
				break;

			case TokenTypeEnum.Video:
				this.LowVideoID = lowID;
				this.HighVideoID = highID;
				this.VideoIDList = idList;
				this.VideoFilterList = filterList ?? [];
				break;
		}
	}
	#endregion
}
