using System;
//====================================================================================
//====================================================================================

namespace PelteMex.LWData
{
	public enum HeritageObjectType
	{
		/// <summary>
		/// The values sit in the 2000 range, alongside SymbolObjectType. Unknown 2000 is shared
		/// with that enum, so the enum type must be known to interpret a stored number.
		/// </summary>
		Unknown = 2000,
		Recording = 2030,
		RecordingCluster = 2031,
		Lemma = 2032,
		LemmaCluster = 2033,
	}
    /// <summary>
    /// What the user prefers out of selections.
    /// </summary>
    /// <remarks>This only affects whether symbols are displayed in color or mono. 
    /// In the user configuration "ColorPreference" setting this is a settable enum
    /// 0-2 where 0 indicates only color if it exists; 1 indicates only mono; and 2 indicates mono first, then color.</remarks>
    public enum ColorPreferenceEnum
    {
        /// <summary>
        /// Per the remarks, values 0 to 2 are what the ColorPreference setting stores, so the order
        /// must not change.
        /// </summary>
        Color,
        MonoOnly,
        MonoThenColor,
        None = Color        // no preference: the colour image
    }
	/*************************************************************************
	* Image cache defines
	*************************************************************************/
	public enum ImageCacheObjectType
	{
		/// <summary>
		/// The 3000 range keeps these apart from the project (1000) and symbol (2000) object type
		/// ranges.
		/// </summary>
		ImageCacheRecord = 3000,
		ImageCacheFolder = 3001,
	}
	/*************************************************************************
	* Search defines
	*************************************************************************/
	public enum MaturityFilter
	{
		All = 0,
		HideExplicit = 1,
		HideWords = 2,
		NotSet = -1
	}
	public enum SearchEntryType
	{
		/// <summary>
		/// TopLevel is pinned to 0 and the rest follow in order.
		/// </summary>
		TopLevel = 0,
		Folder,
		Tag,
		Search,         // general
		Browser,
		Custom,
		// other names: the default (top) results, and a text search
		Cursor = TopLevel,
		SymbolRoot = TopLevel,
		TextSearch = Search,
	}
	public enum SearchResultType
	{
		/// <summary>
		/// NoneItem (0) means no type is set, while Unknown (1) means a type that is set but not
		/// recognized.
		/// </summary>
		NoneItem = 0,           // no type
		Unknown,
		Folder,
		Tag,
		Symbol,
		Page,
		MyPhrase,
		Vocabulary,
		SlotFillerString,
		SlotFillerSearch,
		SlotFillerSlot,
		Audio,
		Video,
		Text,
		Ebook,
		Action,
		Macro,
		Browser,
		Remote,
		Project,
	}
	public enum ResultOriginEnum
	{
		Unknown = 0,
		/// <summary>
		/// Results found by several means keep the first of these that applies, per the member
		/// notes.
		/// </summary>
		NameMatch,              // found via name match (and possibly other means)
		ContentMatch,           // found via content match (and possibly other means)
		SpeculativeTagMatch,
		CurrentTagMatch,
	}
	public enum SymbolImageType
	{
		// the order of these first three must NOT be changed because they correspond to original SYMREC._cImgType data
		WMF = 0,
		/// <summary>
		/// Values follow the fixed WMF/EMF/JPG order of stored records. New formats are only ever
		/// appended, since the stored bytes depend on these numbers.
		/// </summary>
		EMF,
		JPG,
		BAML,
		PNG,                    // new for 6.2
		Unknown,
		UnknownAllowAnimations, // image import experimental type creates anim gif
		GIF,                    // animated gifs - new for 6.2
		SVG,                    // new for 6.3
	};
	public enum SymbolObjectType
	{
		/// <summary>
		/// The record and folder values are stored with objects, so they must not be renumbered.
		/// </summary>
		Unknown = 2000,        // bad type
		SymbolRecord = 2035,
		SymbolFolder = 2036,
		CustomLanguageRecord = 2037,
		LanguageRecord = 2038,
	}
	/// <summary>Symbol tag sources. This description is obsolete now that all tags are in the same wordbase list instead of one for built-in tags and another for user tags.
	/// Since it throws off the user when they see the references, but they can't find them, we're changing it to Core. The user-generated ones have always been that way. The core ones
	/// are only core in that they have been provided by the Peltemex.</summary>
	public enum TagSourceEnum
	{
		/// <summary>
		/// UserGenerated is 0, so a default tag source is user-generated.
		/// </summary>
		UserGenerated,		// user added tag
		Core,				// from the system's wordbase file
	}
	/// <summary>Specifies which pronunciations to get from language models when symbolating.</summary>
	public enum SymbolateWordType
	{
		/// <summary>
		/// WordsOnList and WordsNotOnList depend on the word list supplied with the request.
		/// </summary>
		All = 0,                // all types
		Nouns,                  // nouns and pronouns
		Verbs,                  // verbs, infinitive and conjugations of "be" verb
		Adjectives,             // adjectives, comparatives and superlatives (not used currently - infinitive forms only; no comparatives or superlatives in dictionary anymore?)
		ContentWords,           // nouns, verbs, adjectives (what the iComs do)
		WordsOnList,            // represents the Symbolate word list
		WordsNotOnList,         // represents the inverted Symbolate word list
		NonCommonWords,         // words not in the dictionary all
	}
	/*************************************************************************
	* TagRefType enum
	*************************************************************************/
	/// <summary>
	/// Specifies the type of object a tag reference points to.
	/// </summary>
	public enum TagRefType
	{
		/// <summary>
		/// BadTag is 0, so a default TagRefType is invalid rather than symbol.
		/// </summary>
		BadTag = 0,
		SymbolTag,
		VocabularyTag,
		MyPhrasesTag,
		PageTag,
		FileTag,
		ContactTag,
		VideoTag,
		AudioTag,
		TextTag,
		EbookTag,
		ImageTag,
		ActionTag,
		MacroTag,
		ProjectTag,
		// kinds of the second copy of this enum, which stood beside TagReference
		AuthorTag,
		TemplateTag,
		SystemTemplateTag,
		SystemTag,
	}
    /*************************************************************************
	* TokenType enum
	*************************************************************************/
    public enum TokenType
    {
        /// <summary>
        /// NoMoreTokens is 0, so a zeroed token type reads as end of input.
        /// </summary>
        NoMoreTokens = 0,
        BadToken,
        String,
        Number,
        Atom,
        Equals,
        Semicolon,
        Colon,
        Comma,
        Period,
        EOF = NoMoreTokens
    }
}
