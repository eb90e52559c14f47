using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System;

namespace Brevity
{
	public class CultureBoss
	{
		public  LanguageModel ParentModel { get; set; }
		/// <summary>
		/// Indexed by (int)LanguageID and sized 45, so a registered ID whose numeric value is 45 or
		/// more makes AddLanguage throw IndexOutOfRangeException. Languages that share an ID share
		/// one slot, and a later registration replaces an earlier one.
		/// </summary>
		Language[] _languages;
		/// <summary>
		/// Keys are each ISO name plus any base name, so "en" and "en-US" reach the same language.
		/// The default comparer makes lookups case-sensitive.
		/// </summary>
		Dictionary<string, Language> _isoLanguageNameToLanguageDictionary;
		Dictionary<string, Language> _englishLanguageNameToLanguageDictionary;
		Language _currentLanguage;
		Language _line1Language;
		Language _line2Language;
		Language _searchLanguage;

		public Language CurrentLanguage
		{
			get
			{
				return _currentLanguage;
			}
			set
			{
				_currentLanguage = value;
				// The field is written before the reindex runs, so the new language is kept loaded
				// and the old one may be cleared; assigning the same value still reruns the whole
				// reindex.
				ReIndexInUseLanguages();
			}
		}

		public Language Line1Language
		{
			get
			{
				return _line1Language;
			}
			set
			{
				_line1Language = value;
				// ActiveLanguage's setter also writes through here.
				ReIndexInUseLanguages();
			}
		}

		public Language Line2Language
		{
			get
			{
				return _line2Language;
			}
			set
			{
				_line2Language = value;
				// May hold null; the reindex skips null slots through null-conditional calls.
				ReIndexInUseLanguages();
			}
		}

		public Language SearchLanguage
		{
			get
			{
				return _searchLanguage;
			}
			set
			{
				_searchLanguage = value;
				ReIndexInUseLanguages();
			}
		}

		/// <summary>
		/// Assigning this list directly leaves every SenseIndex unchanged; only SetSenseLanguages
		/// renumbers them.
		/// </summary>
		public List<Language> SenseLanguageList { get; set; }
		/// <summary>
		/// Assigning this list directly leaves every SymbolIndex unchanged; SetSymbolLanguages
		/// renumbers them.
		/// </summary>
		public List<Language> SymbolLanguageList { get; set; }

		public List<Language> LanguageList { get; private set; }

		/// <summary>
		/// File names are resolved under &lt;root&gt;/&lt;EnglishName&gt;/, e.g. German prediction
		/// data is Path.Combine(root, "German", "Prediction.Data").
		/// </summary>
		const string InflectorFile = "Inflector.Data";
		const string PhonologyInflectorFile = "PhonologyInflector.Data";
		const string SpellingFile = "Spelling.Data";
		const string PredictionFile = "Prediction.Data";
		const string SymbolateFile = "Symbolate.Data";
		const string LemmaFile = "Lemmas.xml";

		/// <summary>
		/// Both roots come from the same constructor argument, so shared and user lookups resolve
		/// under one folder.
		/// </summary>
		readonly string _sharedDataPath;
		readonly string _userDataPath;
		readonly ILogger _logger;

		public LanguageID CurrentLanguageID
		{
			// The getter throws when no current language is set. A setter ID with no registered
			// language sets CurrentLanguage to null, after which the getter throws.
			get => (CurrentLanguage ?? throw new InvalidOperationException("CurrentLanguage.ID is not set.")).ID;
			set => CurrentLanguage = GetLanguageFromLanguageID(value);
		}

		public Language ActiveLanguage
		{
			// Reads fall back to CurrentLanguage when Line1Language is null, but writes go only to
			// Line1Language, so setting null and reading back returns CurrentLanguage.
			get => Line1Language ?? CurrentLanguage;
			set => Line1Language = value;
		}

		public Language DefaultLanguage => CurrentLanguage;

		public Language PrimaryLanguage => Line1Language ?? CurrentLanguage;

		/// <summary>
		/// The English slot, whatever the four in-use slots hold.
		/// </summary>
		public Language NativeLanguage => GetLanguageFromLanguageID(LanguageID.English);

		public Language EffectiveSearchLanguage => SearchLanguage;

		/// <summary>
		/// Throws NullReferenceException if Line1Language and CurrentLanguage are both null.
		/// </summary>
		public bool IsEnglish => ActiveLanguage.IsEnglish;

		public CultureBoss(LanguageModel model, string languageResourcesPath, ILogger logger)
		{
			// Assigned before Initialize because every slot assignment inside it reads
			// ParentModel.PartemeLazyIndexing.
			ParentModel = model;
			_sharedDataPath = languageResourcesPath;
			_userDataPath = languageResourcesPath;
			_logger = logger;
			Initialize();
		}

		public void Initialize()
		{
			// 45 is only the initial capacity; more languages than that are registered and the
			// list grows.
			LanguageList = new List<Language>(45);
			_isoLanguageNameToLanguageDictionary = [];
			_englishLanguageNameToLanguageDictionary = [];
			_languages = new Language[45];

			// Registration order fixes the order of LanguageList and the default SymbolIndex
			// values. Only en-US and es-MX get base names, so "en" and "es" lead to them rather
			// than to en-GB or es-ES.
			AddLanguage("en-US", "English", LanguageID.English, NounGenderEnum.None, "en");
			AddLanguage("es-MX", "Spanish", LanguageID.Spanish, NounGenderEnum.MasculineFeminine, "es");
			AddLanguage("de", "German", LanguageID.German, NounGenderEnum.MasculineFeminineNeuter);
			AddLanguage("fr", "French", LanguageID.French, NounGenderEnum.MasculineFeminine);
			AddLanguage("no", "Norwegian", LanguageID.Norwegian, NounGenderEnum.MasculineFeminineNeuter);
			AddLanguage("nl", "Dutch", LanguageID.Dutch, NounGenderEnum.MasculineFeminineNeuter);
			AddLanguage("pl", "Polish", LanguageID.Polish, NounGenderEnum.MasculineFeminineNeuter);
			AddLanguage("pt", "Portuguese", LanguageID.Portuguese, NounGenderEnum.MasculineFeminine);
			AddLanguage("sv", "Swedish", LanguageID.Swedish, NounGenderEnum.CommonNeuter);
			AddLanguage("it", "Italian", LanguageID.Italian, NounGenderEnum.MasculineFeminine);
			AddLanguage("da", "Danish", LanguageID.Danish, NounGenderEnum.CommonNeuter);
			AddLanguage("ca", "Catalan", LanguageID.Catalan, NounGenderEnum.MasculineFeminine);
			AddLanguage("en-GB", "English (UK)", LanguageID.English_UK, NounGenderEnum.None);
			AddLanguage("fi", "Finnish", LanguageID.Finnish, NounGenderEnum.None);
			AddLanguage("hmn", "Hmong", LanguageID.Hmong, NounGenderEnum.None);
			AddLanguage("en-AU", "English (Australia)", LanguageID.English_AU, NounGenderEnum.None);
			AddLanguage("hu", "Hungarian", LanguageID.Hungarian, NounGenderEnum.None);
			AddLanguage("ru", "Russian", LanguageID.Russian, NounGenderEnum.MasculineFeminineNeuter);
			AddLanguage("tr", "Turkish", LanguageID.Turkish, NounGenderEnum.None);
			AddLanguage("cs", "Czech", LanguageID.Czech, NounGenderEnum.MasculineFeminineNeuter);
			AddLanguage("ko", "Korean", LanguageID.Korean, NounGenderEnum.None);
			AddLanguage("he", "Hebrew", LanguageID.Hebrew, NounGenderEnum.MasculineFeminine);
			AddLanguage("ar", "Arabic", LanguageID.Arabic, NounGenderEnum.MasculineFeminine);
			AddLanguage("ja", "Japanese", LanguageID.Japanese, NounGenderEnum.None);
			AddLanguage("zh-CHS", "Chinese (Simplified)", LanguageID.Chinese_Simplified, NounGenderEnum.None);
			AddLanguage("vi", "Vietnamese", LanguageID.Vietnamese, NounGenderEnum.None);
			AddLanguage("zh-CHT", "Chinese (Cantonese)", LanguageID.Chinese_Cantonese, NounGenderEnum.None);
			AddLanguage("sw", "Swahili", LanguageID.Swahili, NounGenderEnum.Unknown);
			AddLanguage("pt-BR", "Portuguese (Brazil)", LanguageID.Portuguese_Brazil, NounGenderEnum.MasculineFeminine);
			AddLanguage("tl", "Tagalog", LanguageID.Tagalog, NounGenderEnum.Unknown);
			AddLanguage("fa", "Farsi", LanguageID.Farsi, NounGenderEnum.None);
			AddLanguage("el", "Greek", LanguageID.Greek, NounGenderEnum.MasculineFeminineNeuter);
			AddLanguage("uk", "Ukrainian", LanguageID.Ukrainian, NounGenderEnum.MasculineFeminineNeuter);
			AddLanguage("sk", "Slovak", LanguageID.Slovak, NounGenderEnum.MasculineFeminineNeuter);
			AddLanguage("hr", "Croatian", LanguageID.Croatian, NounGenderEnum.MasculineFeminineNeuter);
			AddLanguage("sr", "Serbian", LanguageID.Serbian, NounGenderEnum.MasculineFeminineNeuter);
			AddLanguage("af", "Afrikaans", LanguageID.Afrikaans, NounGenderEnum.None);
			AddLanguage("zu", "Zulu", LanguageID.Zulu, NounGenderEnum.Unknown);
			AddLanguage("es-ES", "Spanish (Castilian)", LanguageID.Spanish_Castilian, NounGenderEnum.MasculineFeminine);
			AddLanguage("en-NZ", "English (New Zealand)", LanguageID.English_NZ, NounGenderEnum.None);
			AddLanguage("hi", "Hindi", LanguageID.Hindi, NounGenderEnum.MasculineFeminine);
			AddLanguage("bn", "Bengali", LanguageID.Bengali, NounGenderEnum.None);
			AddLanguage("pa", "Punjabi", LanguageID.Punjabi, NounGenderEnum.MasculineFeminine);
			AddLanguage("ur", "Urdu", LanguageID.Urdu, NounGenderEnum.MasculineFeminine);
			// These entries share LanguageID.BadLanguage. They stay reachable by ISO and English
			// name, but GetLanguageFromLanguageID(BadLanguage) returns only the last one
			// registered, "us5".
			AddLanguage("is", "Icelandic", LanguageID.BadLanguage, NounGenderEnum.MasculineFeminineNeuter);
			AddLanguage("ja2", "Japanese 2", LanguageID.BadLanguage, NounGenderEnum.None);
			AddLanguage("ja3", "Japanese 3", LanguageID.BadLanguage, NounGenderEnum.None);
			AddLanguage("mt", "Maltese", LanguageID.BadLanguage, NounGenderEnum.MasculineFeminine);
			AddLanguage("th", "Thai", LanguageID.BadLanguage, NounGenderEnum.None);
			AddLanguage("bar", "Barcode", LanguageID.BadLanguage, NounGenderEnum.None);
			AddLanguage("us1", "User Language 1", LanguageID.BadLanguage, NounGenderEnum.Unknown);
			AddLanguage("us2", "User Language 2", LanguageID.BadLanguage, NounGenderEnum.Unknown);
			AddLanguage("us3", "User Language 3", LanguageID.BadLanguage, NounGenderEnum.Unknown);
			AddLanguage("us4", "User Language 4", LanguageID.BadLanguage, NounGenderEnum.Unknown);
			AddLanguage("us5", "User Language 5", LanguageID.BadLanguage, NounGenderEnum.Unknown);

			// Must run after registration; both look languages up by ISO name and return silently
			// on a miss.
			SetGermanInfo();
			SetSpanishInfo();

			// Each of the four assignments reruns ReIndexInUseLanguages while the remaining slots
			// still hold their previous values, possibly null.
			CurrentLanguage = GetLanguageFromISOLanguageName("en-US") ?? throw new InvalidOperationException("Failed to get startup language 'en-US'.");
			Line1Language = CurrentLanguage;
			Line2Language = null;
			SearchLanguage = CurrentLanguage;

			// Symbol languages start empty, so every SymbolIndex is -1.
			ClearSymbolLanguages();

			// en-US becomes the only sense language; Line1Language already holds en-US, so the
			// ActiveLanguage fallback in SetSenseLanguages does not fire.
			SetSenseLanguages();
		}

		public void AddLanguage(string isoLanguageName, string englishLanguageName, LanguageID languageID, NounGenderEnum nounGender)
		{
			AddLanguage(isoLanguageName, englishLanguageName, languageID, nounGender, null);
		}

		/// <summary>
		/// Dictionary.Add throws ArgumentException on a repeated ISO, base or English name. The
		/// language is already in LanguageList by then, so a failed call leaves it partly
		/// registered.
		/// </summary>
		public void AddLanguage(string isoLanguageName, string englishLanguageName, LanguageID languageID, NounGenderEnum nounGender, string? isoBaseLanguageName)
		{
			Language language = new(isoLanguageName, englishLanguageName, languageID, nounGender);
			LanguageList.Add(language);

			_isoLanguageNameToLanguageDictionary.Add(isoLanguageName, language);
			_englishLanguageNameToLanguageDictionary.Add(englishLanguageName, language);
			_languages[(int)languageID] = language;
			if (!string.IsNullOrEmpty(isoBaseLanguageName))
			{
				language.BaseISOName = isoBaseLanguageName;
				_isoLanguageNameToLanguageDictionary.Add(isoBaseLanguageName, language);
			}
		}

		/// <summary>
		/// Tries an exact, case-sensitive match first. With fallbackToBaseLanguage the name is
		/// parsed by CultureInfo and its two-letter code is tried instead: "de-AT" gives German,
		/// and "EN-CA" gives "en", the base key of en-US. An empty name returns null; a name
		/// CultureInfo rejects throws, is logged and yields null.
		/// </summary>
		public Language? GetLanguageFromISOLanguageName(string isoLanguageName, bool fallbackToBaseLanguage = false)
		{
			try
			{
				if (string.IsNullOrEmpty(isoLanguageName))
				{
					return null;
				}
				if (_isoLanguageNameToLanguageDictionary.TryGetValue(isoLanguageName, out var language))
				{
					return language;
				}
				if (fallbackToBaseLanguage)
				{
					CultureInfo currentCI = new CultureInfo(isoLanguageName);
					if (_isoLanguageNameToLanguageDictionary.TryGetValue(currentCI.TwoLetterISOLanguageName, out language))
					{
						return language;
					}
				}
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error Getting ISO language Name: {LanguageName}, Fallback: {Fallback}", isoLanguageName, fallbackToBaseLanguage);
				return null;
			}

			return null;
		}

		/// <summary>
		/// Case-sensitive exact match on names such as "Spanish (Castilian)"; a null name makes
		/// TryGetValue throw ArgumentNullException.
		/// </summary>
		public Language? GetLanguageFromEnglishLanguageName(string englishLanguageName)
		{
			if (_englishLanguageNameToLanguageDictionary.TryGetValue(englishLanguageName, out var language))
			{
				return language;
			}
			return null;
		}

		public Language? GetLanguageFromLanguageID(LanguageID languageID)
		{
			// Null for IDs whose slot was never filled.
			return _languages[(int)languageID];
		}

		/// <summary>
		/// Returns a new list on each call, without languages whose ID is LanguageID.Null. Ordinal
		/// sorting puts a shorter prefix first: "English", then "English (Australia)", then
		/// "English (New Zealand)".
		/// </summary>
		public List<Language> GetLanguageList()
		{
			List<Language> result = [];
			foreach (Language language in LanguageList)
			{
				if (language.ID != LanguageID.Null)
				{
					result.Add(language);
				}
			}

			result.Sort(new Comparison<Language>((language1, language2) => string.CompareOrdinal(language1.EnglishName, language2.EnglishName)));
			return result;
		}

		public string? GetSymbolatePath(Language language)
		{
			return GetUserPath(language, SymbolateFile);
		}

		public string? GetUserPath(Language? language, string name)
		{

			// A null language means CurrentLanguage; if that is also null, the next line throws
			// NullReferenceException.
			language ??= CurrentLanguage;

			string path = Path.Combine(_userDataPath, language.EnglishName);
			path = Path.Combine(path, name);

			// Unlike GetSharedPath, the file must exist here, so null means no user data for that
			// language.
			if (!File.Exists(path))
			{
				return null;
			}
			return path;
		}

		public string? GetPredictionPath(Language language)
		{
			return GetSharedPath(language, PredictionFile, true);
		}

		public string? GetSpellingPath(Language language)
		{
			return GetSharedPath(language, SpellingFile, true);
		}

		/// <summary>
		/// Of the named path getters, only this one lets the caller skip the existence check and
		/// get the path of a file not yet present.
		/// </summary>
		public string? GetLemmaPath(Language language, bool requireExistence)
		{
			return GetSharedPath(language, LemmaFile, requireExistence);
		}

		public string? GetInflectorPath(Language language)
		{
			return GetSharedPath(language, InflectorFile, true);
		}

		public string? GetPhonologyInflectorPath(Language language)
		{
			return GetSharedPath(language, PhonologyInflectorFile, true);
		}

		public string? GetSharedPath(Language language, string name, bool requireExistence)
		{
			language ??= CurrentLanguage;

			string path = Path.Combine(_sharedDataPath, language.EnglishName);
			path = Path.Combine(path, name);

			// When requireExistence is false, the path is returned whether or not the file exists.
			if (requireExistence && !File.Exists(path))
			{
				return null;
			}

			return path;
		}

		public static bool IsPartOfSpeechInflectable(PartOfSpeech pos)
		{

			// Only these three count; PluralNoun, ProperNoun and VerbTense return false.
			if (pos == PartOfSpeech.Verb || pos == PartOfSpeech.Noun || pos == PartOfSpeech.Adjective)
			{
				return true;
			}

			return false;
		}

		public static PartOfSpeech POSFromVariant(string variant)
		{
			// Exact tags are matched first, then prefix tests run in a fixed order. "NNP" is
			// tested before "NN", so "NNP" and "NNPS" give Other while "NNAS" gives Noun and
			// "VBD13S" gives Verb. RB, CNTR, AUX and PN match only exactly, so "RBR" gives Other.
			// A null variant matches no case and throws NullReferenceException at the first
			// StartsWith.
			switch (variant)
			{
				case "VB"://Base form of verb, or infinitive
					return PartOfSpeech.Verb;
				case "VBZ"://Third person singular present verb
					return PartOfSpeech.Verb;
				case "VBD"://Past tense verb
					return PartOfSpeech.Verb;
				case "VBN"://Past participle verb
					return PartOfSpeech.Verb;
				case "VBG"://Gerund, present participle verb
					return PartOfSpeech.Verb;

				case "NN"://Singular noun
					return PartOfSpeech.Noun;
				case "NNS"://Plural noun
					return PartOfSpeech.Noun;
				case "NNV"://Singular noun, accepts verb variants
					return PartOfSpeech.Noun;
				case "NNSV"://Plural noun, accepts verb variants
					return PartOfSpeech.Noun;
				case "JJ"://Common adjective
					return PartOfSpeech.Adjective;
				case "JJR"://Comparative adjective
					return PartOfSpeech.Adjective;
				case "JJS"://Superlative adjective
					return PartOfSpeech.Adjective;
				case "RB":
					return PartOfSpeech.Adverb;
				case "CNTR":
					return PartOfSpeech.Contraction;
				case "AUX":
					return PartOfSpeech.Auxiliary;
				case "PN":
					return PartOfSpeech.Pronoun;
				case "NUM":
					return PartOfSpeech.Number;
				case "ART":
					return PartOfSpeech.Article;
			}
			if (variant.StartsWith("NNP"))
			{
				return PartOfSpeech.Other;
			}
			if (variant.StartsWith("VB"))
			{
				return PartOfSpeech.Verb;
			}
			if (variant.StartsWith("NN"))
			{
				return PartOfSpeech.Noun;
			}
			if (variant.StartsWith("JJ"))
			{
				return PartOfSpeech.Adjective;
			}
			if (variant.StartsWith("NUM"))
			{
				return PartOfSpeech.Number;
			}
			if (variant.StartsWith("ART"))
			{
				return PartOfSpeech.Article;
			}
			return PartOfSpeech.Other;
		}
		public static bool IsBaseVariant(string variant)
		{
			// A case-sensitive exact match on these eight tags only; any tag with a suffix returns
			// false.
			return variant == "VB" || variant == "JJ" || variant == "NN" || variant == "AUX" ||
				variant == "PN" || variant == "RB" || variant == "NUM" || variant == "ART";
		}

		public static string? BaseVariantOf(PartOfSpeech pos)
		{
			// ProperNoun maps to "NN" like Noun. Parts of speech without a case here, including
			// Adverb and Auxiliary, return null.
			switch (pos)
			{
				case PartOfSpeech.Noun:
					return "NN";
				case PartOfSpeech.ProperNoun:
					return "NN";
				case PartOfSpeech.Verb:
					return "VB";
				case PartOfSpeech.Adjective:
					return "JJ";
				case PartOfSpeech.Pronoun:
					return "PN";
				case PartOfSpeech.Article:
					return "ART";
				case PartOfSpeech.Number:
					return "NUM";
				default:
					return null;
			}
		}
		public static string? GetClawTagFromPOS(PartOfSpeech pos)
		{
			// Differs from BaseVariantOf only in giving "NNS" for PluralNoun. VerbTense and every
			// unlisted value return null.
			switch (pos)
			{
				case PartOfSpeech.Noun:
					return "NN";
				case PartOfSpeech.PluralNoun:
					return "NNS";
				case PartOfSpeech.ProperNoun:
					return "NN";
				case PartOfSpeech.Verb:
					return "VB";
				case PartOfSpeech.Adjective:
					return "JJ";
				case PartOfSpeech.Pronoun:
					return "PN";
				case PartOfSpeech.Article:
					return "ART";
				case PartOfSpeech.Number:
					return "NUM";
				case PartOfSpeech.VerbTense:
					return null;
				default:
					return null;
			}
		}


		public static PartOfSpeech MapPOSTagNameToEnumeration(string? posTagName)
		{
			// Several names collapse onto one value: "Mixed", "Negative" and "Other" give Other,
			// and "Noun + Verb" gives Noun. Both "VerbTense" and "Verb (Tense)" give VerbTense. A
			// null or unlisted name gives Unknown.
			switch (posTagName)
			{
				case "Adjective":
					return PartOfSpeech.Adjective;
				case "Adverb":
					return PartOfSpeech.Adverb;
				case "Article":
					return PartOfSpeech.Article;
				case "Auxiliary":
					return PartOfSpeech.Auxiliary;
				case "Conjunction":
					return PartOfSpeech.Conjunction;
				case "Function":
					return PartOfSpeech.Function;
				case "Interjection":
					return PartOfSpeech.Interjection;
				case "Letter":
					return PartOfSpeech.Letter;
				case "Mixed":
					return PartOfSpeech.Other;
				case "Negative":
					return PartOfSpeech.Other;
				case "Noun":
					return PartOfSpeech.Noun;
				case "Noun (Plural)":
					return PartOfSpeech.PluralNoun;
				case "Noun (Proper)":
					return PartOfSpeech.ProperNoun;
				case "Noun + Verb":
					return PartOfSpeech.Noun;
				case "Number":
					return PartOfSpeech.Number;
				case "Other":
					return PartOfSpeech.Other;
				case "Phrase":
					return PartOfSpeech.Phrase;
				case "Preposition":
					return PartOfSpeech.Preposition;
				case "Pronoun":
					return PartOfSpeech.Pronoun;
				case "Sentence":
					return PartOfSpeech.Sentence;
				case "Song":
					return PartOfSpeech.Song;
				case "Verb":
					return PartOfSpeech.Verb;
				case "VerbTense":
				case "Verb (Tense)":
					return PartOfSpeech.VerbTense;
				default:
					return PartOfSpeech.Unknown;
			}
		}

		public void ReIndexInUseLanguages()
		{
			// Without lazy indexing, every language reloads on every call. With it, each language
			// outside the four slots is cleared and each slot is reloaded, so a language filling
			// two slots reloads twice.
			if (!ParentModel.PartemeLazyIndexing)
			{
				foreach (Language language in LanguageList)
				{
					language?.LemmaBoss?.ReloadPartemeIndexes();
				}
				return;
			}

			foreach (Language language in LanguageList)
			{
				// Reference comparison; a null slot equals no registered language.
				if (language!=CurrentLanguage && language != SearchLanguage && language != Line1Language && language != Line2Language)
				{
					language?.LemmaBoss?.ClearPartemeIndexes();
				}
			}
			CurrentLanguage?.LemmaBoss?.ReloadPartemeIndexes();
			SearchLanguage?.LemmaBoss?.ReloadPartemeIndexes();
			Line1Language?.LemmaBoss?.ReloadPartemeIndexes();
			Line2Language?.LemmaBoss?.ReloadPartemeIndexes();

		}

		public static string MapEnumerationToPOSTagName(PartOfSpeech pos)
		{
			// Not an exact inverse of MapPOSTagNameToEnumeration: Contraction gives "Other", which
			// maps back to Other, while Unknown gives "???", which maps back to Unknown through
			// the default case.
			switch (pos)
			{
				case PartOfSpeech.Unknown:
					return "???";
				case PartOfSpeech.Noun:
					return "Noun";
				case PartOfSpeech.PluralNoun:
					return "Noun (Plural)";
				case PartOfSpeech.ProperNoun:
					return "Noun (Proper)";
				case PartOfSpeech.Verb:
					return "Verb";
				case PartOfSpeech.VerbTense:
					return "Verb (Tense)";
				case PartOfSpeech.Adjective:
					return "Adjective";
				case PartOfSpeech.Adverb:
					return "Adverb";
				case PartOfSpeech.Article:
					return "Article";
				case PartOfSpeech.Auxiliary:
					return "Auxiliary";
				case PartOfSpeech.Preposition:
					return "Preposition";
				case PartOfSpeech.Conjunction:
					return "Conjunction";
				case PartOfSpeech.Number:
					return "Number";
				case PartOfSpeech.Pronoun:
					return "Pronoun";
				case PartOfSpeech.Interjection:
					return "Interjection";
				case PartOfSpeech.Contraction:
					return "Other";
				case PartOfSpeech.Other:
					return "Other";
				case PartOfSpeech.Phrase:
					return "Phrase";
				case PartOfSpeech.Sentence:
					return "Sentence";
				case PartOfSpeech.Song:
					return "Song";
				case PartOfSpeech.Abbreviation:
					return "Other";
				case PartOfSpeech.Letter:
					return "Letter";
				case PartOfSpeech.Function:
					return "Function";
				case PartOfSpeech.Prefix:
					return "Other";
				case PartOfSpeech.Suffix:
					return "Other";
				case PartOfSpeech.ActualWord:
					return "Other";
				case PartOfSpeech.Multiple:
					return "Other";
				case PartOfSpeech.All:
					return "Other";
				default:
					return "Other";
			}

		}

		////////////////////////////////////////////
		////////////// GERMAN INFO /////////////////
		////////////////////////////////////////////
		public void SetGermanInfo()
		{
			// A miss on "de" skips every substitution without error.
			Language? language = GetLanguageFromISOLanguageName("de");
			if (language == null)
			{
				return;
			}

			// Several pairs send two different tags to one shared tag, e.g. "VBD1P" and "VBD3P"
			// both go to "VBD13P". Some targets, such as "NNP", also appear as sources.
			language.AddInflectionSubstitution("ARTSMN", "ART");
			language.AddInflectionSubstitution("NNNS", "NN");
			language.AddInflectionSubstitution("NNS", "NN");
			language.AddInflectionSubstitution("NNP", "NNPN");
			language.AddInflectionSubstitution("NNGP", "NNP");
			language.AddInflectionSubstitution("NNAP", "NNP");
			language.AddInflectionSubstitution("NNDS", "NNAS");
			language.AddInflectionSubstitution("VBD1P", "VBD13P");
			language.AddInflectionSubstitution("VBD3P", "VBD13P");
			language.AddInflectionSubstitution("VBD1PJ", "VBD13PJ");
			language.AddInflectionSubstitution("VBD3PJ", "VBD13PJ");
			language.AddInflectionSubstitution("VBD1S", "VBD13S");
			language.AddInflectionSubstitution("VBD3S", "VBD13S");
			language.AddInflectionSubstitution("VBD1SJ", "VBD13SJ");
			language.AddInflectionSubstitution("VBD3SJ", "VBD13SJ");
			language.AddInflectionSubstitution("VBN1P", "VBN13P");
			language.AddInflectionSubstitution("VBN3P", "VBN13P");
			language.AddInflectionSubstitution("VBN1PJ", "VBN13PJ");
			language.AddInflectionSubstitution("VBN3PJ", "VBN13PJ");
			language.AddInflectionSubstitution("VBN1SJ", "VBN13SJ");
			language.AddInflectionSubstitution("VBN3SJ", "VBN13SJ");
		}

		////////////////////////////////////////////
		////////////// SPANISH INFO ////////////////
		////////////////////////////////////////////
		public void SetSpanishInfo()
		{
			// "es-MX" is the same object the base key "es" reaches. Spanish (Castilian),
			// registered as "es-ES", is a separate Language and gets none of these pairs.
			Language? language = GetLanguageFromISOLanguageName("es-MX");
			if (language == null)
			{
				return;
			}

			language.AddInflectionSubstitution("VBDI1S", "VBDI13S");
			language.AddInflectionSubstitution("VBDI3S", "VBDI13S");
			language.AddInflectionSubstitution("VBC1S", "VBC13S");
			language.AddInflectionSubstitution("VBC3S", "VBC13S");
			language.AddInflectionSubstitution("VBN1SJ", "VBN13SJ");
			language.AddInflectionSubstitution("VBN3SJ", "VBN13SJ");
			language.AddInflectionSubstitution("VBD1SJRA", "VBD13SJRA");
			language.AddInflectionSubstitution("VBD3SJRA", "VBD13SJRA");
		}

		////////////////////////////////////
		////////////// UTILITY /////////////
		////////////////////////////////////
		public static bool IsCapitalized(string word)
		{
			// Tests only the first character, so "Élan" gives true and null or "" gives false.
			if (string.IsNullOrEmpty(word))
			{
				return false;
			}
			return char.IsUpper(word[0]);
		}

		public static bool IsPositiveInteger(string entry)
		{
			// Any non-empty run of characters char.IsNumber accepts passes, including Unicode
			// numerals such as "²". "0" and "007" give true, "-1" and "1.5" give false, and length
			// is not checked, so a value beyond int range still passes.
			if (string.IsNullOrEmpty(entry))
			{
				return false;
			}
			for (int i = 0; i < entry.Length; i++)
			{
				if (!char.IsNumber(entry[i]))
				{
					return false;
				}
			}
			return true;
		}

		/////////////////////////////////////////////////////////
		/////////////// Sense and Symbol Languages //////////////
		/////////////////////////////////////////////////////////

		public int GetSenseLanguageIndex(Language language)
		{
			// -1 for a language outside SenseLanguageList, since SetSenseLanguages resets every
			// index before renumbering.
			return language.SenseIndex;
		}

		public void SetSenseLanguages()
		{
			SetSenseLanguages((Language[]?)null);
		}

		public void SetSenseLanguages(Language[]? languages)
		{
			// Null or empty input gives en-US alone. A language listed twice keeps its later
			// position as SenseIndex. A null element throws after the list was replaced and partly
			// filled, with the old SenseIndex values still in place.
			SenseLanguageList = [];
			if (languages == null || languages.Length == 0)
			{
				SenseLanguageList.Add(GetLanguageFromISOLanguageName("en-US"));
			}
			else
			{
				foreach (Language language in languages)
				{
					if (language == null)
					{
						throw new Exception("Cannot set null language");
					}
					SenseLanguageList.Add(language);

				}
			}

			// Always use the order in which these are initialized.
			foreach (Language language in LanguageList)
			{
				language.SenseIndex = -1;
			}

			for (int i = 0; i < SenseLanguageList.Count; i++)
			{
				SenseLanguageList[i].SenseIndex = i;
			}

			// If the active language (Line1Language, or CurrentLanguage when that is null) is
			// missing or unlisted, the first sense language is written to Line1Language, which
			// reruns ReIndexInUseLanguages.
			if (ActiveLanguage == null || ActiveLanguage.SenseIndex < 0)
			{
				ActiveLanguage = SenseLanguageList[0];
			}
		}

		public void SetSenseLanguages(string[] isoLanguageNames)
		{
			// Names resolve by exact ISO or base-name key with no culture fallback. The first
			// unknown or empty name throws before any state changes; a null array throws
			// NullReferenceException.
			Language[] languages = new Language[isoLanguageNames.Length];
			for (int i = 0; i < isoLanguageNames.Length; i++)
			{
				languages[i] = GetLanguageFromISOLanguageName(isoLanguageNames[i]);
				if (languages[i] == null)
				{
					throw new Exception("Unknown ISO language " + isoLanguageNames[i]);
				}
			}

			SetSenseLanguages(languages);
		}

		public Language? GetSenseLanguage(string isoLanguageName)
		{
		    // Linear search by exact ISOName.
		    foreach (Language language in SenseLanguageList)
			{
				if (language.ISOName == isoLanguageName)
				{
					return language;
				}
			}
			return null;
		}

		public Language? GetSenseLanguage(int index)
		{
			// Only the upper bound is checked; a negative index reaches the list indexer, which
			// throws ArgumentOutOfRangeException.
			if (index < SenseLanguageList.Count)
			{
				return SenseLanguageList[index];
			}

		    return null;
		}

		///////////////////////////////////////////////////////////
		//////////////Symbol Language managemnet //////////////////
		///////////////////////////////////////////////////////////
		public void ClearSymbolLanguages()
		{
			foreach(Language language in LanguageList)
			{
				language.SymbolIndex = -1;
			}
			SymbolLanguageList = [];
		}

		public void SetSymbolLanguage(Language? language)
		{
			// Null empties the symbol list, whereas SetSymbolLanguages(null) fills it with every
			// language. A non-null language becomes the only symbol language, with SymbolIndex 0.
			if (language is null)
			{
				ClearSymbolLanguages();
				return;
			}
			Language[] lang = new Language[1];
			lang[0] = language;
			SetSymbolLanguages(lang);
		}

		public void SetSymbolLanguages(Language[]? languages)
		{
			ClearSymbolLanguages();

			// Null or empty input selects every language in registration order, so en-US gets 0,
			// es-MX 1 and German 2. A null element throws after earlier elements were added,
			// leaving them listed with SymbolIndex -1; a duplicate keeps its last position.
			if (languages == null || languages.Length == 0)
			{
				SymbolLanguageList.AddRange(LanguageList);
			}
			else
			{
				foreach (Language language in languages)
				{
					if (language == null)
					{
						throw new Exception("Cannot set null language");
					}
					SymbolLanguageList.Add(language);
				}
			}
			for (int i = 0; i < SymbolLanguageList.Count; i++)
			{
				SymbolLanguageList[i].SymbolIndex = i;
			}
		}

		public void SetSymbolLanguages(string[] isoLanguageNames)
		{
			// The first unknown name throws before the current symbol list is touched.
			Language[] languages = new Language[isoLanguageNames.Length];
			for (int i = 0; i < isoLanguageNames.Length; i++)
			{
				languages[i] = GetLanguageFromISOLanguageName(isoLanguageNames[i]);
				if (languages[i] == null)
				{
					throw new Exception("Unknown ISO language " + isoLanguageNames[i]);
				}
			}

			SetSymbolLanguages(languages);
		}
	}
}
