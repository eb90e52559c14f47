using System;

namespace Brevity;

/// <summary>Identifies the browse method used to expand and localize a result set.</summary>
public enum BrowseMethodEnum
{
	/// <summary>
	/// Values are implicit, so this first member is 0 and is what an uninitialized field or
	/// default(BrowseMethodEnum) holds.
	/// </summary>
	SymbolsViaSenses,
	/// <summary>
	/// Inserting a member anywhere above the end renumbers every later member. This matters
	/// wherever the numeric value is persisted or compared.
	/// </summary>
	SymbolsViaSensesAndSymbols,
	/// <summary>
	/// SymbolsViaSymbols is 2 here but 0 in SearchMethodEnum. Converting between the two enums must
	/// go by name, never by casting the integer.
	/// </summary>
	SymbolsViaSymbols,
	/// <summary>
	/// Lexemes, partemes and lemmas here are all reached through senses. There is no symbol-seeded
	/// route for them in this enum.
	/// </summary>
	LexemesViaSenses,
	PartemesViaSenses,
	LemmaViaSenses,
	/// <summary>
	/// SensesViaSenses is the last member, at 6. A range check such as "value &lt;=
	/// SensesViaSenses" depends on it staying last.
	/// </summary>
	SensesViaSenses
}
/// <summary>Indicates whether a token should be loaded from disk.</summary>
/// <param name="token">The token being considered.</param>
/// <returns>True if the token should be loaded, false otherwise.</returns>
public delegate bool CheckStatus(Token token);
/// <summary>Controls how dictionary-style lexeme export places lemma, part of speech, labels, and audio markers.</summary>
public enum DictionaryStyleEnum
{
	/// <summary>No dictionary-style decoration.</summary>
	None,
	/// <summary>Use the legacy label placement.</summary>
	Label,
	/// <summary>Use the legacy word placement.</summary>
	Word,
	/// <summary>Use the current dictionary layout.</summary>
	Default
}
/// <summary>Identifies which client query seeds a grab/takeover operation.</summary>
public enum FilterGrabEnum
{
	/// <summary>No specific grab source was requested.</summary>
	New,
	/// <summary>Seed from search text against tags' class members and labels.</summary>
	RecentTagClass,
	/// <summary>Seed from search text against tags' type members and labels.</summary>
	RecentTagType,
	/// <summary>Seed from search text against Tag labels.</summary>
	Recent,
	/// <summary>Same as New: the rule starts a new filter.</summary>
	Unknown = New,
	/// <summary>Same as New: the rule starts a new filter.</summary>
	NoGrab = New
}
/// <summary>Identifies which kind of filter should be created or replaced.</summary>
public enum FilterTypeEnum
{
	/// <summary>Exact tag filter.</summary>
	ExactTag,
	/// <summary>Tag family filter.</summary>
	FamilyTag,
	/// <summary>Membership filter.</summary>
	MembershipTag,
	/// <summary>Value filter.</summary>
	ValueTag,
	/// <summary>Exact relation filter.</summary>
	ExactRelationTag,
	/// <summary>Relation family filter.</summary>
	FamilyRelationTag,
	/// <summary>Sense identifier filter.</summary>
	SenseID,
	/// <summary>Symbol identifier filter.</summary>
	SymbolID,
	/// <summary>Mixed filter.</summary>
	Mixed,
	/// <summary>Search text filter.</summary>
	Search,
	/// <summary>Symbol-family tag filter.</summary>
	SymbolFamilyTag,
	/// <summary>Sense-family tag filter.</summary>
	SenseFamilyTag,
	/// <summary>Filter for availability of symbol or parteme via IsCanonical flag.</summary>
	IsCanonical,
	/// <summary>Filter for availability of sense or lexeme via Irregular flag.</summary>
	Irregular,
	/// <summary>Filter for availability of noun symbol or parteme via POS flag.</summary>
	POS,
	/// <summary>Filter for availability of sense or lexeme corresponding to Alphacard positions.</summary>
	Alphacard,
	/// <summary>Filter for use in conjunction with CustomQuery.</summary>
	Custom
}
/// <summary>Identifies grammatical gender.</summary>
/// <remarks>Masculine/Feminine and Neuter are the primary options.</remarks>
public enum Gender
{
	/// <summary>Inapplicable.</summary>
	Inapplicable,
	/// <summary>Unknown gender.</summary>
	Unknown,
	/// <summary>Masculine gender.</summary>
	Masculine,
	/// <summary>Feminine gender.</summary>
	Feminine,
	/// <summary>Masculine or Feminine gender. May also be used as neuter.</summary>
	MasculineOrFeminine,
	/// <summary>Neuter gender.</summary>
	Neuter,
	/// <summary>Common gender. May also be used as neuter.</summary>
	Common,
	/// <summary>Animate gender.</summary>
	Animate,
	/// <summary>Inanimate gender.</summary>
	Inanimate,
	/// <summary>Reciprocal gender for verbs.</summary>
	Reciprocal
}
/// <summary>Identifies supported language versions.</summary>
/// <remarks>Enum values are stable across builds and cannot be reordered.</remarks>
public enum LanguageID
{
	/// <summary>Invalid language.</summary>
	BadLanguage,
	/// <summary>English</summary>
	English,
	/// <summary>Spanish</summary>
	Spanish,
	/// <summary>German</summary>
	German,
	/// <summary>French</summary>
	French,
	/// <summary>Norwegian</summary>
	Norwegian,
	/// <summary>Dutch</summary>
	Dutch,
	/// <summary>Polish</summary>
	Polish,
	/// <summary>Portuguese</summary>
	Portuguese,
	/// <summary>Swedish</summary>
	Swedish,
	/// <summary>Italian</summary>
	Italian,
	/// <summary>Danish</summary>
	Danish,
	/// <summary>Catalan</summary>
	Catalan,
	/// <summary>English_UK</summary>
	English_UK,
	/// <summary>Finnish</summary>
	Finnish,
	/// <summary>Hmong</summary>
	Hmong,
	/// <summary>English_AU</summary>
	English_AU,
	/// <summary>Hungarian</summary>
	Hungarian,
	/// <summary>Russian</summary>
	Russian,
	/// <summary>Turkish</summary>
	Turkish,
	/// <summary>Czech</summary>
	Czech,
	/// <summary>Korean</summary>
	Korean,
	/// <summary>Hebrew</summary>
	Hebrew,
	/// <summary>Arabic</summary>
	Arabic,
	/// <summary>Japanese</summary>
	Japanese,
	/// <summary>Chinese_Simplified</summary>
	Chinese_Simplified,
	/// <summary>Vietnamese</summary>
	Vietnamese,
	/// <summary>Chinese_Cantonese</summary>
	Chinese_Cantonese,
	/// <summary>Swahili</summary>
	Swahili,
	/// <summary>Portuguese_Brazil</summary>
	Portuguese_Brazil,
	/// <summary>Tagalog</summary>
	Tagalog,
	/// <summary>Farsi</summary>
	Farsi,
	/// <summary>Greek</summary>
	Greek,
	/// <summary>Ukrainian</summary>
	Ukrainian,
	/// <summary>Slovak</summary>
	Slovak,
	/// <summary>Croatian</summary>
	Croatian,
	/// <summary>Serbian</summary>
	Serbian,
	/// <summary>Afrikaans</summary>
	Afrikaans,
	/// <summary>Zulu</summary>
	Zulu,
	/// <summary>Spanish_Castilian</summary>
	Spanish_Castilian,
	/// <summary>English_NZ</summary>
	English_NZ,
	/// <summary>Hindi</summary>
	Hindi,
	/// <summary>Bengali</summary>
	Bengali,
	/// <summary>Punjabi</summary>
	Punjabi,
	/// <summary>Urdu</summary>
	Urdu,
	/// <summary>Position marker used to calculate number of languages.</summary>
	Max,
	/// <summary>No language ID; after Max, so Max still counts the IDs.</summary>
	Null
}
/// <summary>Controls how lexemes are exported relative to the browse method result set.</summary>
public enum LexemeExportEnum
{
	/// <summary>No lexemes are exported.</summary>
	None,
	/// <summary>All represented languages are exported.</summary>
	All,
	/// <summary>Only the English language is exported.</summary>
	EnglishOnly
}
/// <summary>Identifies the browse-queue noun gender partitioning strategy.</summary>
public enum NounGenderEnum
{
	/// <summary>Unknown gender.</summary>
	Unknown,
	/// <summary>No gender.</summary>
	None,
	/// <summary>Masculine or feminine gender.</summary>
	MasculineFeminine,
	/// <summary>Masculine, feminine, or neuter gender.</summary>
	MasculineFeminineNeuter,
	/// <summary>Common or neuter gender.</summary>
	CommonNeuter,
	/// <summary>Same as Unknown.</summary>
	Undefined = Unknown
}
/// <summary>Identifies a libray verb's grammatical part of speech.</summary>
[Flags]
public enum PartOfSpeech : uint
{
	/// <summary>Unknown.</summary>
	Unknown = 1u,
	/// <summary>Noun.</summary>
	Noun = 2u,
	/// <summary>Verb.</summary>
	Verb = 4u,
	/// <summary>Adjective.</summary>
	Adjective = 8u,
	/// <summary>Adverb.</summary>
	Adverb = 16u,
	/// <summary>Article.</summary>
	Article = 32u,
	/// <summary>Auxiliary.</summary>
	Auxiliary = 64u,
	/// <summary>Preposition.</summary>
	Preposition = 128u,
	/// <summary>Conjunction.</summary>
	Conjunction = 256u,
	/// <summary>Number.</summary>
	Number = 512u,
	/// <summary>Pronoun.</summary>
	Pronoun = 1024u,
	/// <summary>Interjection.</summary>
	Interjection = 2048u,
	/// <summary>Contraction.</summary>
	Contraction = 4096u,
	/// <summary>Other.</summary>
	Other = 8192u,
	/// <summary>Proper Noun.</summary>
	ProperNoun = 16384u,
	/// <summary>Plural Noun.</summary>
	PluralNoun = 32768u,
	/// <summary>Abbreviation.</summary>
	Abbreviation = 65536u,
	/// <summary>Phrase.</summary>
	Phrase = 131072u,
	/// <summary>Sentence.</summary>
	Sentence = 262144u,
	/// <summary>Song.</summary>
	Song = 524288u,
	/// <summary>Prefix.</summary>
	Prefix = 1048576u,
	/// <summary>Suffix.</summary>
	Suffix = 2097152u,
	/// <summary>Letter.</summary>
	Letter = 4194304u,
	/// <summary>Function.</summary>
	Function = 8388608u,
	/// <summary>Verb Tense; excluded from <see cref="ActualWord"/> and <see cref="All"/>.</summary>
	VerbTense = 16777216u,
	/// <summary>Multiple parts of speech.</summary>
	Multiple = 268435455u,
	/// <summary>All actual words (all parts of speech except for Unknown, Phrase, Sentence, and Song).</summary>
	ActualWord = 16842750u,
	/// <summary>All parts of speech (including VerbTense).</summary>
	All = 4294967295u,
	/// <summary>Punctuation, emoticons and symbols: entries the word predictions leave out.</summary>
	Punctuation = 33554432u,
	Emoticon = 67108864u,
	Symbol = 134217728u
}
/// <summary>Controls how a symbol's verb tense qualifier annotations are formatted for display or export.</summary>
/// <remarks>This is a bit-flag enumeration. Values can be combined and compared with bitwise operations.</remarks>
[Flags]
public enum QualifierEnum : uint
{
	/// <summary>Unknown or uninitialized qualifier state.</summary>
	Unknown = 0u,
	/// <summary>No explicit qualifier state.</summary>
	None = 1u,
	/// <summary>Masculine gender qualifier.</summary>
	Masculine = 2u,
	/// <summary>Feminine gender qualifier.</summary>
	Feminine = 4u,
	/// <summary>Common gender qualifier.</summary>
	Common = 8u,
	/// <summary>Neuter gender qualifier.</summary>
	Neuter = 16u,
	/// <summary>Animate qualifier.</summary>
	Animate = 32u,
	/// <summary>Inanimate qualifier.</summary>
	Inanimate = 64u,
	/// <summary>Reciprocal qualifier.</summary>
	Reciprocal = 128u,
	/// <summary>Combined gender-qualifier mask.</summary>
	Gendered = 30u,
	/// <summary>First auxiliary helper qualifier.</summary>
	Helper1 = 256u,
	/// <summary>Second auxiliary helper qualifier.</summary>
	Helper2 = 512u,
	/// <summary>Third auxiliary helper qualifier.</summary>
	Helper3 = 1024u,
	/// <summary>Combined helper qualifier mask.</summary>
	Helpered = 1792u,
	/// <summary>First grouping qualifier.</summary>
	Group1 = 4096u,
	/// <summary>Second grouping qualifier.</summary>
	Group2 = 8192u,
	/// <summary>Third grouping qualifier.</summary>
	Group3 = 16384u,
	/// <summary>Fourth grouping qualifier.</summary>
	Group4 = 32768u,
	/// <summary>Fifth grouping qualifier.</summary>
	Group5 = 65536u,
	/// <summary>Sixth grouping qualifier.</summary>
	Group6 = 131072u,
	/// <summary>Seventh grouping qualifier.</summary>
	Group7 = 262144u,
	/// <summary>Eighth grouping qualifier.</summary>
	Group8 = 524288u,
	/// <summary>Ninth grouping qualifier.</summary>
	Group9 = 1048576u,
	/// <summary>Tenth grouping qualifier.</summary>
	Group10 = 2097152u,
	/// <summary>Eleventh grouping qualifier.</summary>
	Group11 = 4194304u,
	/// <summary>Twelfth grouping qualifier.</summary>
	Group12 = 8388608u,
	/// <summary>Thirteenth grouping qualifier.</summary>
	Group13 = 16777216u,
	/// <summary>Fourteenth grouping qualifier.</summary>
	Group14 = 33554432u,
	/// <summary>Fifteenth grouping qualifier.</summary>
	Group15 = 67108864u,
	/// <summary>Combined grouping qualifier mask.</summary>
	Grouped = 134213632u,
	/// <summary>Mask that accepts any qualifier state.</summary>
	Anything = 4294967295u
}
/// <summary>Identifies how a browse result relates to search text.</summary>
public enum ResultFlagEnum
{
	/// <summary>No special result flag.</summary>
	NoFlags,
	/// <summary>The result was explicitly marked.</summary>
	Marked,
	/// <summary>Capitalization disagreement.</summary>
	CapitalizationMismatch
}
/// <summary>Identifies how a browse result relates to search text.</summary>
public enum ResultOriginEnum
{
	/// <summary>Indeterminate origin.</summary>
	Unknown,
	/// <summary>Match derived from symbol or parteme label.</summary>
	SymbolateMatch,
	/// <summary>Match derived from symbolate sense.</summary>
	NameMatch,
	/// <summary>Match derived from sense or lexeme content.</summary>
	ContentMatch,
	/// <summary>Match derived from speculative tag.</summary>
	SpeculativeTagMatch,
	/// <summary>Match derived from current category.</summary>
	CurrentCategoryMatch,
	/// <summary>Match derived from current tag.</summary>
	CurrentTagMatch
}
/// <summary>Identifies the browse method.</summary>
public enum SearchMethodEnum
{
	/// <summary>Symbols via symbols. More specifically resulting symbol list is obtained with symbol's symbol labels.</summary>
	SymbolsViaSymbols,
	/// <summary>Symbols via lemmas. More specifically resulting symbol list is obtained with lemma for senseVerb or sense lemma.</summary>
	SymbolsViaLemmas,
	/// <summary>Symbols via lemmas AND symbols.</summary>
	SymbolsViaLemmasAndSymbols,
	/// <summary>Senses via senses. More specifically resulting sense list is obtained with sense's labels.</summary>
	SensesViaSenses,
	/// <summary>Senses via lemma. More specifically resulting sense list is obtained with lemma for senseVerb or sense lemma.</summary>
	SensesViaLemmas,
	/// <summary>Senses via symbols. More specifically resulting sense list is obtained with lemma for symbol symbol labels.</summary>
	SensesViaSymbols,
	/// <summary>Lexemes via lemmas.</summary>
	LexemesViaLemmas,
	/// <summary>Partemes via lemmas.</summary>
	PartemesViaLemmas,
	/// <summary>Audios via audios.</summary>
	AudiosViaAudios,
	/// <summary>Audios via lemmas.</summary>
	AudiosViaLemmas,
	/// <summary>Videos via videos.</summary>
	VideosViaVideos,
	/// <summary>Videos via lemmas.</summary>
	VideosViaLemmas,
	/// <summary>Symbols via sounds.</summary>
	SymbolsViaSounds,
	/// <summary>Senses via sounds.</summary>
	SensesViaSounds,
	/// <summary>Partemes via sounds.</summary>
	PartemesViaSounds
}
/// <summary>Declares type of search result.</summary>
/// <remarks>In choosing one of the none methods as a result item, the expectation is that any alternative method on the item provides reasonable behavior for a concrete item.</remarks>
public enum SearchResultType
{
	/// <summary>No item; must be last result.</summary>
	NoneItem,
	/// <summary>Unknown result type. Should never be encountered.</summary>
	Unknown,
	/// <summary>Result is a folder of some kind.</summary>
	Folder,
	/// <summary>Result is a tag proper.</summary>
	Tag,
	/// <summary>Result is a symbol.</summary>
	Symbol,
	/// <summary>Result is a sense.</summary>
	Sense,
	/// <summary>Result is a parteme.</summary>
	Parteme,
	/// <summary>Result is a lexeme.</summary>
	Lexeme,
	/// <summary>Result is an audio file.</summary>
	Audio,
	/// <summary>Result is a video file.</summary>
	Video
}
/// <summary>Identifies the sequence of term searching and sentence searching.</summary>
public enum SearchSequenceEnum
{
	/// <summary>Search terms, but not sentences.</summary>
	TermOnly,
	/// <summary>Search the current terms, then sentences.</summary>
	TermThenSentence,
	/// <summary>Search sentences, but not terms.</summary>
	SentenceOnly
}
/// <summary>Identifies the sequence of search stages attempted.</summary>
public enum SearchSourceEnum
{
	/// <summary>Symbolate.</summary>
	Symbolate,
	/// <summary>RawOrdered.</summary>
	RawOrdered,
	/// <summary>Raw.</summary>
	Raw,
	/// <summary>SynonymOrdered.</summary>
	SynonymOrdered,
	/// <summary>Synonym.</summary>
	Synonym,
	/// <summary>RootOrdered.</summary>
	RootOrdered,
	/// <summary>Root.</summary>
	Root,
	/// <summary>SynonymRootOrdered.</summary>
	SynonymRootOrdered,
	/// <summary>SynonymRoot.</summary>
	SynonymRoot
}
/// <summary>Identifies the type of tag/sense/symbol search.</summary>
public enum SearchTypeEnum
{
	/// <summary>Search anywhere in label.</summary>
	LabelAnywhere,
	/// <summary>Search at start of label.</summary>
	LabelStart,
	/// <summary>Search as exact label.</summary>
	LabelExact,
	/// <summary>Search at end of label.</summary>
	LabelEnd,
	/// <summary>Search as label wild card.</summary>
	LabelWildcard,
	/// <summary>Search as label expression.</summary>
	LabelExpression,
	/// <summary>Search at start of word.</summary>
	WordStart,
	/// <summary>Search as exact word.</summary>
	WordExact,
	/// <summary>Search at end of word.</summary>
	WordEnd,
	/// <summary>Search as word wild card.</summary>
	WordWildcard,
	/// <summary>Search as word expression.</summary>
	WordExpression,
	/// <summary>Search as label alphacard.</summary>
	LabelAlphacard,
	/// <summary>Search as word alphacard.</summary>
	WordAlphacard,
	/// <summary>Search for <em>anything</em> (behavior unspecified).</summary>
	Anything,
	/// <summary>Text contains space-separated list of symbol identifiers.</summary>
	IDList,
	/// <summary>The symbol search the symbol service uses by default: the symbol search's own default.</summary>
	Symphony = LabelAnywhere,
	/// <summary>Text is a consonant/vowel pattern such as "cvcv".</summary>
	ConsonantVowelPattern = IDList + 2
}
/// <summary>Controls the preferred ordering of secondary sense labels.</summary>
public enum SenseLabelSortEnum
{
	/// <summary>Use explicit sense label order.</summary>
	UseSenseOrder,
	/// <summary>Use legacy qualifier options.</summary>
	UseLegacyInfo,
	/// <summary>Use alphabetic ordering.</summary>
	UseAlphabetic
}
/// <summary>Provides a function pointer to a function that compares search results.</summary>
/// <param name="result1">A search result.</param>
/// <param name="result2">A search result.</param>
/// <returns>A sorting value where a negative result indicates result1 before result2, zero indicates no order change, and a positive result indicates result2 before result1.</returns>
public delegate int SortCompare(SearchResult result1, SearchResult result2);
/// <summary>Identifies sort style.</summary>
public enum SortTypeEnum
{
	/// <summary>Sort by tag class.</summary>
	TagClass,
	/// <summary>Sort by tag class and tag type.</summary>
	TagClassPlus,
	/// <summary>Sort by TagClass.Tag.</summary>
	ExactTagCore,
	/// <summary>Sort by TagClass.Tag followed by TagType.</summary>
	ExactTagCorePlus,
	/// <summary>Sort by complete exact tag.</summary>
	ExactTag,
	/// <summary>Sort by tag family to one specific depth.</summary>
	FamilyTagCore,
	/// <summary>Sort by tag family to one specific depth and tag type.</summary>
	FamilyTagCorePlus,
	/// <summary>Sort by result match score.</summary>
	MatchScore,
	/// <summary>Sort by perfect-match and match score.</summary>
	MatchPerfect,
	/// <summary>Sort by search class.</summary>
	MatchClass,
	/// <summary>Sort by symbol ID.</summary>
	SymbolID,
	/// <summary>Sort by sense ID.</summary>
	SenseID,
	/// <summary>Sort by parteme ID.</summary>
	PartemeID,
	/// <summary>Sort by lexeme ID.</summary>
	LexemeID,
	/// <summary>Sort by audio ID.</summary>
	AudioID,
	/// <summary>Sort by video ID.</summary>
	VideoID,
	/// <summary>Sort by alphabetic order.</summary>
	Alphabetic,
	/// <summary>Sort by alphabetic value order.</summary>
	AlphabeticValue,
	/// <summary>Sort by numeric value.</summary>
	NumericValue,
	/// <summary>Sort by membership.</summary>
	Membership,
	/// <summary>Sort by relation.</summary>
	Relation,
	/// <summary>Sort by library.</summary>
	Library,
	/// <summary>Sort by category.</summary>
	Category,
	/// <summary>Sort by part of speech.</summary>
	POS,
	/// <summary>Sort by parteme part a speech.</summary>
	PartemePOS,
	/// <summary>Sort by matched sources.</summary>
	Source,
	/// <summary>Sort by sense rating.</summary>
	Rating,
	/// <summary>Sort by symbol count.</summary>
	SymbolCount,
	/// <summary>Sort by sense count.</summary>
	SenseCount,
	/// <summary>Sort by audio count.</summary>
	AudioCount,
	/// <summary>Sort by parteme audio count.</summary>
	PartemeAudioCount,
	/// <summary>Sort by video count.</summary>
	VideoCount,
	/// <summary>Sort by sense lexeme count.</summary>
	SenseLexemeCount,
	/// <summary>Sort by parteme lexeme count.</summary>
	PartemeLexemeCount,
	/// <summary>Sort by sense description.</summary>
	SenseDescription,
	/// <summary>Sort by symbol's sense ID.</summary>
	SymbolSenseID,
	/// <summary>Sort by parteme's parent sense's ID.</summary>
	PartemeSenseID,
	/// <summary>Sort by lexeme's parent sense's ID.</summary>
	LexemeSenseID,
	/// <summary>Sort by audio's sense ID.</summary>
	AudioSenseID,
	/// <summary>Sort by video's sense ID.</summary>
	VideoSenseID,
	/// <summary>Sort by sense's symbol ID.</summary>
	SenseSymbolID,
	/// <summary>Sort by sense's audio ID.</summary>
	SenseAudioID,
	/// <summary>Sort by sense's video ID.</summary>
	SenseVideoID,
	/// <summary>Sort by parteme's audio ID.</summary>
	PartemeAudioID,
	/// <summary>Sort by parteme's lexeme ID.</summary>
	PartemeLexemeID,
	/// <summary>Sort by sense's parteme ID.</summary>
	SensePartemeID,
	/// <summary>Sort by sense's lexeme ID.</summary>
	SenseLexemeID,
	/// <summary>Sort by lexeme's parteme ID.</summary>
	LexemePartemeID,
	/// <summary>Sort by audio parteme ID.</summary>
	AudioPartemeID,
	/// <summary>Sort by number of Tags for a symbol.</summary>
	SymbolTagCount,
	/// <summary>Sort by number of Tags for a sense.</summary>
	SenseTagCount,
	/// <summary>Sort by number of Tags for a parteme.</summary>
	PartemeTagCount,
	/// <summary>Sort by number of Tags for an audio.</summary>
	AudioTagCount,
	/// <summary>Sort by number of Tags for a video.</summary>
	VideoTagCount,
	/// <summary>Sort by origin of browse results.</summary>
	Origin,
	/// <summary>Sort by capitalization agreement.</summary>
	CapitalizationAgreement,
	/// <summary>Sort symbols in preferred sense order.</summary>
	SymbolInSenseOrder,
	/// <summary>Sort lexemes in preferred parteme order.</summary>
	LexemeInPartemeOrder,
	/// <summary>Sort partemes in preferred lemma order.</summary>
	PartemeInLemmaOrder,
	/// <summary>Sort lexemes by item frequency.</summary>
	LexemeFrequency,
	/// <summary>Sort partemes by item frequency.</summary>
	PartemeFrequency,
	/// <summary>Sort by which tag display class is preferred.</summary>
	TagClassStyle,
	/// <summary>Sort by tag family to one specific depth and tag type for symbol match.</summary>
	SymbolFamilyTagCorePlus,
	/// <summary>Sort by tag family to one specific depth and tag type for sense match.</summary>
	SenseFamilyTagCorePlus,
	/// <summary>Sort by whether a parteme is a canonical representation.</summary>
	PartemeIsCanonical,
	/// <summary>Sort by canonical parteme's lexeme ID.</summary>
	CanonicalLexemeID,
	/// <summary>Sort by whether a sense/lexeme is irregular.</summary>
	Irregular,
	/// <summary>Sort by phonology tag.</summary>
	Phonology,
	/// <summary>Sort by syllable count tag.</summary>
	SyllableCount,
	/// <summary>Sort by sense labels.</summary>
	SenseLabels,
	/// <summary>Sort by qualifier.</summary>
	Qualifier,
	/// <summary>Sort order given by explicit custom operator (i.e. RemoveStoplistDuplicates).</summary>
	Custom,
	/// <summary>Ancestor tag core.</summary>
	AncestorTagCore,
	/// <summary>Ancestor tag core plus.</summary>
	AncestorTagCorePlus
}
/// <summary>Identifies how a dictionary should be stored on disk.</summary>
public enum StorageMethodEnum
{
	/// <summary>Unknown storage method.</summary>
	Unknown,
	/// <summary>Classic binary.</summary>
	ClassicBinary,
	/// <summary>Minimal binary.</summary>
	MinimalBinary,
	/// <summary>Classic XML.</summary>
	ClassicXML,
	/// <summary>Verbose XML.</summary>
	VerboseXML,
	/// <summary>Readable XML.</summary>
	ReadableXML,
	/// <summary>Minimal XML.</summary>
	MinimalXML
}
/// <summary>Identifies whether a Tag serves as a classification tag, membership tag, value tag, or relation tag.</summary>
public enum TagFlavorEnum
{
	/// <summary>No Other flavor.</summary>
	Normal = 1,
	/// <summary>Membership flavor.</summary>
	Membership,
	/// <summary>Value flavor.</summary>
	Value,
	/// <summary>Relation flavor.</summary>
	Relation,
	/// <summary>Link flavor.</summary>
	Link
}
/// <summary>Identifies which kinds of tag associations should be included in results.</summary>
[Flags]
public enum TagFocusEnum
{
	/// <summary>Include sense tags.</summary>
	Sense = 1,
	/// <summary>Include symbol tags.</summary>
	Symbol = 2,
	/// <summary>Include parteme tags.</summary>
	Parteme = 4,
	/// <summary>Include tag tags.</summary>
	Tag = 8,
	/// <summary>Include audio tags.</summary>
	Audio = 16,
	/// <summary>Include video tags.</summary>
	Video = 32,
	/// <summary>Include lexeme tags.</summary>
	Lexeme = 64,
	/// <summary>Ignore association type.</summary>
	Generic = 0xFFFF
}
/// <summary>Identifies the kind of short/long name to retrieve.</summary>
public enum TagNameTypeEnum
{
	/// <summary>Full name.</summary>
	Full,
	/// <summary>Short name.</summary>
	Short,
	/// <summary>Brief name.</summary>
	Brief,
	/// <summary>Static name (fixed width).</summary>
	Static,
	/// <summary>Series 5 name (five letters or less with single uppercase letter at start).</summary>
	Series5
}
/// <summary>Identifies the kind of reference intended.</summary>
/// <remarks>In cases where none is specified or the type is indeterminate the most complex outcome is utilized.</remarks>
public enum TagReferenceType
{
	/// <summary>No specific type determined.</summary>
	Unknown,
	/// <summary>Tag.SymbolID references a symbol that tags a symbol.</summary>
	Symbol,
	/// <summary>Tag.SenseID references a symbol or parteme.</summary>
	Sense,
	/// <summary>Tag.SenseID references a sense or lexeme.</summary>
	Parteme,
	/// <summary>Tag.SenseID references a sense or lexeme.</summary>
	Lexeme,
	/// <summary>Tag.SenseID references a symbol, parteme, lexeme, or audio.</summary>
	Audio,
	/// <summary>Tag.SenseID references a symbol, parteme, lexeme, or video.</summary>
	Video
}
/// <summary>Identifies the naming category of a tag relation.</summary>
public enum TagRelationClassEnum
{
	/// <summary>Unknown TagRelationClassEnum.</summary>
	Unknown,
	/// <summary>Categorical TagRelationClassEnum.</summary>
	Categorical,
	/// <summary>No relation class: unfiltered, every relation is accepted.</summary>
	None
}
/// <summary>Identifies a semantic relationship represented by a Tag's flavor of branding.</summary>
public enum TagRelationEnum
{
	/// <summary>No relation.</summary>
	None,
	/// <summary>Unknown or indeterminate relation type.</summary>
	Unknown,
	/// <summary>Indicates a which kind of symbol is being represented.</summary>
	KindOf,
	/// <summary>Indicates which symbol something is a symbol of.</summary>
	SymbolOf,
	/// <summary>Indicates which overall thing another thing is a part of.</summary>
	PartOf,
	/// <summary>Indicates which symbol something is an instance of.</summary>
	InstanceOf,
	/// <summary>Indicates a symbol is a member of something.</summary>
	MemberOf,
	/// <summary>Indicates a which entity is the user or doer of something.</summary>
	DoneBy,
	/// <summary>Indicates where the user or doer of something is found or where it operates.</summary>
	DoneIn,
	/// <summary>Indicates which symbol something is used by.</summary>
	UsedBy,
	/// <summary>Indicates where the use of something is found or where it persists.</summary>
	UsedIn,
	/// <summary>Indicates where something is found.</summary>
	FoundIn,
	/// <summary>Indicates a generic grouping of something.</summary>
	RelatedTo,
	/// <summary>Similar to.</summary>
	SimilarTo,
	/// <summary>Indicates a suggestion of something related.</summary>
	SeeAlso,
	/// <summary>Indicates plural of something.</summary>
	PluralOf,
	/// <summary>Indicates singular of something.</summary>
	SingularOf,
	/// <summary>Indicates something is tethered to something else.</summary>
	TetheredTo,
	/// <summary>Indicates synonymous something.</summary>
	Synonym,
	/// <summary>Indicates antonymous something.</summary>
	Antonym,
	/// <summary>Indicates pertaining something.</summary>
	Pertainym,
	/// <summary>Indicates an attribute of something.</summary>
	AttributeOf,
	/// <summary>Indicates a measure of something.</summary>
	MeasureOf,
	/// <summary>
	/// Is has no "...Of" counterpart among the members above. Every other member in this block is
	/// named as the reverse of an earlier relation.
	/// </summary>
	Is,
	/// <summary>
	/// HasKind (24) is named as the counterpart of KindOf (2). The order of this block follows the
	/// forward list above, but with Is inserted first, so the gap between a pair is not a constant
	/// offset.
	/// </summary>
	HasKind,
	HasSymbol,
	HasPart,
	HasInstance,
	HasMember,
	/// <summary>
	/// Does is named as the counterpart of DoneBy. Its name does not follow the "Has..." pattern,
	/// so code that derives one name from the other by prefixing "Has" will not find it.
	/// </summary>
	Does,
	/// <summary>
	/// HasDoneIn, HasUsedIn and HasFoundIn pair with DoneIn, UsedIn and FoundIn. UsedBy pairs with
	/// Uses, not with a "Has..." name.
	/// </summary>
	HasDoneIn,
	Uses,
	HasUsedIn,
	HasFoundIn,
	HasAttribute,
	/// <summary>
	/// RelatedTo, SimilarTo, SeeAlso, PluralOf, SingularOf, TetheredTo, Synonym, Antonym and
	/// Pertainym get no reverse member in this block. Any lookup from a relation to its reverse has
	/// to handle them without one.
	/// </summary>
	HasMeasure,
	/// <summary>Variant of same thing.</summary>
	FormVariant,
	/// <summary>Skin variant of something.</summary>
	SkinVariant,
	/// <summary>Gender variant of something.</summary>
	GenderVariant,
	/// <summary>Age variant of something.</summary>
	AgeVariant,
	/// <summary>Culture variant of something.</summary>
	CultureVariant,
	/// <summary>Language variant of something.</summary>
	LanguageVariant,
	/// <summary>Library variant of something.</summary>
	LibraryVariant,
	/// <summary>Duplicate of something.</summary>
	Duplicate,
	/// <summary>Verb tense of something.</summary>
	TenseOf,
	/// <summary>Verb infinitive of something.</summary>
	InfinitiveOf,
	/// <summary>Masculine noun of something.</summary>
	MasculineOf,
	/// <summary>Masculine noun for something.</summary>
	HasMasculine,
	/// <summary>Feminine noun of something.</summary>
	FeminineOf,
	/// <summary>Feminine noun for something.</summary>
	HasFeminine,
	/// <summary>Audio of something.</summary>
	AudioOf,
	/// <summary>Audio for something.</summary>
	HasAudio,
	/// <summary>Audio of lexeme.</summary>
	AudioOfParteme,
	/// <summary>Audio for lexeme.</summary>
	HasPartemeAudio,
	/// <summary>Video of lexeme.</summary>
	VideoOf,
	/// <summary>Video for parteme.</summary>
	HasVideo,
	/// <summary>Video for lexeme.</summary>
	HasPartemeVideo,
	/// <summary>Audio of something.</summary>
	VideoOfParteme,
	/// <summary>Symbol refers to.</summary>
	RefersTo,
	/// <summary>Audio of the referent.</summary>
	AudioReferent,
	/// <summary>Video visualizes the referent.</summary>
	VisualizesReferent,
	/// <summary>Recording of (audio or video); declared after both media ranges.</summary>
	RecordingOf
}
/// <summary>Identifies the type of Tag to be managed.</summary>
public enum TagTypeEnum
{
	/// <summary>Generic type.</summary>
	Generic,
	/// <summary>Tags that specify a category.</summary>
	Category,
	/// <summary>Tags that specify a library.</summary>
	Library,
	/// <summary>Special code-like tags.</summary>
	Special,
	/// <summary>No tag type.</summary>
	None,
	/// <summary>Mixed tag types.</summary>
	Mixed,
	/// <summary>Any tag type.</summary>
	Any
}
/// <summary>Identifies how a token, token reference, or context participates in browsing and editing workflows.</summary>
/// <remarks>This is a bit-flag enumeration. Multiple flags may be combined to describe one state value.</remarks>
[Flags]
public enum TokenFlagsEnum
{
	/// <summary>
	/// This is a [Flags] enum with no zero member. "No flags set" is the value 0 and has no name,
	/// so printing it gives "0".
	/// </summary>
	Marked = 1,
	/// <summary>
	/// Viable (2) and Active (4) are single bits that can also be tested on their own, apart from
	/// Searchable.
	/// </summary>
	Viable = 2,
	Active = 4,
	/// <summary>
	/// Searchable is a mask, not a bit: 6 = Viable (2) | Active (4). HasFlag(Searchable) or "(f
	/// &amp; Searchable) == Searchable" is true only when both bits are set. "(f &amp; Searchable)
	/// != 0" is true when either one is set.
	/// </summary>
	Searchable = 6,
	/// <summary>
	/// From here on each member is a distinct power of two, from 8 up to 8192. The next free bit is
	/// 16384.
	/// </summary>
	Outdated = 8,
	/// <summary>
	/// HasSearchCapital (16) and HasCapital (256) are separate bits, so each can be set or cleared
	/// without touching the other.
	/// </summary>
	HasSearchCapital = 16,
	Disabled = 32,
	Flagged = 64,
	Placeholder = 128,
	HasCapital = 256,
	IsNormalized = 512,
	IsEditable = 1024,
	/// <summary>
	/// IsCanonical is bit 2048, while FilterTypeEnum.IsCanonical and
	/// SortTypeEnum.PartemeIsCanonical are ordinals in other enums. Compare only through the
	/// matching enum, never by cast.
	/// </summary>
	IsCanonical = 2048,
	IsLocked = 4096,
	/// <summary>
	/// IsHeteronym is 8192, the highest bit in use. The underlying type is int, so new bits can go
	/// up to 1 &lt;&lt; 30 before reaching the sign bit.
	/// </summary>
	IsHeteronym = 8192
}
/// <summary>Identifies the type of Token.</summary>
public enum TokenTypeEnum
{
	/// <summary>
	/// Unknown is 0, so an uninitialized TokenTypeEnum field or default(TokenTypeEnum) reads as
	/// Unknown.
	/// </summary>
	Unknown,
	/// <summary>
	/// The order of Symbol, Sense, Parteme and Lexeme differs from TagFocusEnum, where Symbol is 2
	/// and Sense is 1. Their values are unrelated, so one type must not be cast to the other.
	/// </summary>
	Symbol,
	Sense,
	Parteme,
	Lexeme,
	/// <summary>
	/// Media sits between Lexeme and the specific media kinds: Media 5, Audio 6, Video 7. Code that
	/// treats "value &gt;= Media" as "any media" relies on Audio and Video staying after it.
	/// </summary>
	Media,
	Audio,
	/// <summary>
	/// Video is at 7. Appending new types after the last member keeps every existing value
	/// unchanged, but inserting one earlier renumbers Audio and Video.
	/// </summary>
	Video,
	/// <summary>No token type: filters nothing, so every relation is accepted.</summary>
	None
}
/// <summary>Controls whether and how tooltip text is built for localized items.</summary>
public enum ToolTipEnum
{
	/// <summary>Do not build tooltip text.</summary>
	None,
	/// <summary>Build brief tooltip text.</summary>
	Succinct,
	/// <summary>Build verbose tooltip text including sentences, comments, tags, symbolates, senses, locations, frequencies, and installation locations.</summary>
	Verbose
}
