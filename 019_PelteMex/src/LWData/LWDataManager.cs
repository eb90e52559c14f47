/*
 * Holds process-wide language and user-data state in static fields and answers which symbol
 * references to offer for a word. Open must run first: it stores the logger, path config and
 * settings, loads files through a load, recover and retry helper, builds the spell checker, and
 * then loads the language model. Later lookups read that model through LanguageManager, which
 * throws until a model is assigned. Symbol lookups try an optional delegate first, then preference
 * assignments for the word, its inflected forms and its lowercased form, and then the language
 * model's exact matches. Close releases the loaded objects and clears their fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Threading;
using System.Resources;
using Brevity;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using ProjectSys;
using PelteMex.Prediction;

using Microsoft.Extensions.Logging;

namespace PelteMex.LWData
{
	/// <summary>
	/// All members are static, so there is one shared copy of this state per process, and the
	/// language-dependent members cannot be used before Open has loaded a model.
	/// </summary>
	public static class LWDataManager
	{
		#region Data Members

		private static DirectoryInfo _defaultUserDirectory;

		public const string RootSymbolCategory = "1c0b77a6-4a57-480c-8d55-0ffcfe4096eb";

		/// <summary>
		/// Directory that usage counts are read from; Open sets it to the user data path.
		/// </summary>
		private static string _userPath;
		private static string _designUserPath;
		private static int _privilegeLevel;

		/// <summary>
		/// Lets only one language model load run at a time, so two overlapping LoadLibraryFiles
		/// calls cannot both replace _languageBoss at once.
		/// </summary>
		private static readonly SemaphoreSlim _languageBossSemaphore = new SemaphoreSlim(1, 1);

		private static ILogger _logger;

		// Data Managers
        private static UserSettings _settings;
        private static UserSettings _designSettings;
		private static UsageCounts _usage;

		// Data Object
		private static SpellChecker _spellCheck;

        private static ImageCacheManager _imageCache;

        // State...
        private static LanguageBoss _languageBoss;


		private static IPathConfig _pathConfig;

		private static ILanguageModelDelegate _languageModelDelegate;

		/// <summary>
		/// Lowercased copy of _commonWords, built on first use by CommonWordList and reused
		/// afterwards.
		/// </summary>
		private static List<string> _commonWordList = null;

		// Constants used throughout code...
		private const string UsageName = "Usage.Counts";
		public const string ImportedTagLabel = "Imported";
		public const string ImportedSymbolsCategoryLabel = "Imported Symbols";
		public const string ImportedSymbolsCategory = "2372d66c-b357-478f-92ae-08bcdfc5da45";
		private const string ImgCacheName = "ImageCache.Data";
		private const string HeritageRecordingsName = "Recordings.Data";
		private const string HeritageName = "Heritage.Data";
		private const string HeritageDefinitionsName = "Definitions.Data";

		private const string CurrentUserFileSig = "MeMeMe.Me";

		private const string BadFileChars = "*|\\/:\"<>?";

		/// <summary>
		/// Start of the text that AddFileToRecoveryMsg builds; each repaired file name is appended
		/// on its own line.
		/// </summary>
		private const string InitialRecoveryMessage = "The following files were corrupt and repaired while loading.  You may want to restore from a previous backup.";

		/// <summary>
		/// Words treated as common by the NonCommonWords symbolate type; both sides are lowercased
		/// before comparing, so "I" still matches "i".
		/// </summary>
		private static readonly string[] _commonWords =
			["a", "about", "after", "again", "all", "always", "am", "an", "and", "any",
			"are", "around", "as", "ask", "at", "ate", "away", "be", "because", "been",
			"before", "best", "better", "big", "black", "blue", "both", "bring", "brown",
			"but", "buy", "by", "call", "came", "can", "carry", "clean", "cold", "come",
			"could", "cut", "did", "do", "does", "done", "don\u0092t", "down", "draw", "drink",
			"eat", "eight", "every", "fall", "far", "fast", "find", "first", "five", "fly",
			"for", "found", "four", "from", "full", "funny", "gave", "get", "give", "go",
			"goes", "going", "good", "got", "green", "grow", "had", "has", "have", "he",
			"help", "her", "here", "him", "his", "hold", "hot", "how", "hurt", "I", "if",
			"in", "into", "is", "it", "its", "jump", "just", "keep", "kind", "know",
			"laugh", "let", "light", "like", "little", "live", "long", "look", "made", "make",
			"many", "may", "me", "much", "must", "my", "myself", "never", "new", "no",
			"not", "now", "of", "off", "old", "on", "once", "one", "only", "open", "or",
			"our", "out", "over", "own", "pick", "play", "please", "pretty", "pull",
			"put", "ran", "read", "red", "ride", "right", "round", "run", "said",
			"saw", "say", "see", "seven", "shall", "she", "show", "sing", "sit", "six",
			"sleep", "small", "so", "some", "soon", "start", "stop", "take", "tell", "ten",
			"thank", "that", "the", "their", "them", "then", "there", "these", "they",
			"think", "this", "those", "three", "to", "today", "together", "too", "try",
			"two", "under", "up", "upon", "us", "use", "very", "walk", "want", "warm",
			"was", "wash", "we", "well", "went", "were", "what", "when", "where",
			"which", "white", "who", "why", "will", "wish", "with", "work", "would",
			"write", "yellow", "yes", "you", "your"];

		#endregion 

		#region Properties

		public static string ApplicationDataPath
		{
			get => _pathConfig?.ApplicationDataPath;
		}

		/// <summary>
		/// Parent directory of the configured logs path, or null when there is no path config or no
		/// logs path.
		/// </summary>
		public static string LocalAppDataPath
		{
			get
			{
				if (_pathConfig?.LogsPath == null)
				{
					return null;
				}


				return System.IO.Path.GetDirectoryName(_pathConfig.LogsPath);
			}
		}

		/// <summary>
		/// Reads through _pathConfig without a null check, so it throws NullReferenceException if
		/// read before Open has stored the path config.
		/// </summary>
		public static string UserPath { get => _pathConfig.UserDataPath; }

		public static string WinUserPath { get => _pathConfig.UserDataPath; }


		private static string DefaultUserDirectoryPath { get => _pathConfig.UserDataPath; }

		public static string DesignUserPath { get => _designUserPath; }

		/// <summary>
		/// Throws instead of returning null, so every property and lookup routed through it fails
		/// fast until LoadLibraryFiles has assigned a model.
		/// </summary>
		public static LanguageBoss LanguageManager
		{
			get => _languageBoss ?? throw new InvalidOperationException("LanguageManager is not initialized");
		}

		/// <summary>
		/// Goes through LanguageManager, so it throws until a model is loaded.
		/// </summary>
		public static LemmaBoss ActiveLemmaBoss => LanguageManager.ActiveLemmaBoss;

        public static UserSettings Settings
        {
            // Set by Open; reading it earlier throws.
            get { return _settings ?? throw new InvalidOperationException("Settings is not initialized."); }
		}

        public static UserSettings DesignSettings
        {
            // Open points this at the same object as Settings, so changes made through either one
            // are seen by both.
            get { return _designSettings ?? throw new InvalidOperationException("DesignSettings is not initialized."); }
		}

		public static UsageCounts Usage
		{
			get => _usage;
		}

		public static SpellChecker SpellCheck
		{
			get => _spellCheck;
		}

        public static ImageCacheManager ImageCache
        {
            get { return _imageCache; }
        }

        public static IPredictionService Predictor
        {
            get;
            set;
        }

		/// <summary>
		/// These language properties read the loaded model's culture settings and throw before a
		/// model exists.
		/// </summary>
		public static Language CurrentLanguage => LanguageManager.CultureBoss.CurrentLanguage;
        
		public static Language ActiveLanguage => LanguageManager.CultureBoss.ActiveLanguage;

		public static Language SearchLanguage => LanguageManager.CultureBoss.SearchLanguage;

		public static LanguageID CurrentLanguageID => LanguageManager.CultureBoss.CurrentLanguageID;

		public static int PrivilegeLevel
		{
			get { return _privilegeLevel; }
		}

		public static bool IsPowerUser
		{
			// True for any positive level; Open sets the level to 0, so this is false after Open.
			get { return _privilegeLevel > 0; }
		}

		public static bool IsTestBuild
		{
			get;
			private set;
		}

		public static SymbolatePrefs EffectiveSymbolatePrefs
		{
			get => LanguageManager.EffectiveSymbolatePrefs;
		}

		#endregion 

		#region Methods

		/// <summary>
		/// Order matters here: the path config must be stored before WinUserPath and
		/// DefaultUserDirectoryPath are read, and Settings must exist before LoadLanguageModel
		/// reads its language keys. If the core files cannot be opened, everything is closed and
		/// OpenFailedException is thrown with the recovery message. A failure while loading usage
		/// counts is only logged and can leave Usage null.
		/// </summary>
		public static async Task Open(ILogger logger, IPathConfig pathConfig, IUserSettingsProvider settingsProvider, bool isTestBuild, Common.NetStandard.Diagnostics.StartupProgress startupProgress)
        {
			// First, initialize the logger...
			_logger = logger;

			// Second, initialize the the path config...
			_pathConfig = pathConfig;

			// Third, initialize the Settings...
			_settings = new UserSettings(settingsProvider);

			// Fourth, mark the test build state...
			IsTestBuild = isTestBuild;

			// Debugging device design pages...
			_designSettings = _settings;

			// This progress step covers only the file setup; the language model load after the
			// block reports its own progress.
			using (var progStep = await startupProgress.CreateChild("Initializing data manager...").ConfigureAwait(continueOnCapturedContext: false))
			{
				_designUserPath = Path.Combine(WinUserPath, "Design");
				_defaultUserDirectory = new DirectoryInfo(DefaultUserDirectoryPath);
				_designUserPath = Path.Combine(WinUserPath, "Design");


				_defaultUserDirectory = new DirectoryInfo(DefaultUserDirectoryPath);
				_userPath = WinUserPath;
				_privilegeLevel = 0;

				// Stays null unless TryWithRecovery had to repair a file, in which case it lists
				// the file names.
				string recoveryMsg = null;

				if (!OpenCoreDataFiles(ref recoveryMsg))
				{
					Close();
					throw new OpenFailedException(
						message: "Failed to open data manager core data files.",
						innerException: new Exception(recoveryMsg));
				}

				// Open all of the other files we'll need...
				try
				{
					// Failures here, including a failed retry after recovery, are logged and do
					// not stop startup.
					TryWithRecovery(UsageName, LoadUsage, ref recoveryMsg);
				}
				catch (Exception ex)
				{
					logger.LogError(ex, "LWDataManager LoadUsage failed.");
				}
				// Built after the core and usage files, from language files located through the
				// path config.
				_spellCheck = new SpellChecker(new FileSystemLanguageFileProvider(pathConfig));
			}


			await LoadLibraryFiles(startupProgress).ConfigureAwait(false);

			logger.LogDebug("LW Data Manager opened.");
        }

		/// <summary>
		/// Can be called again after Open to reload the model; when a model is already present, a
		/// warning is logged and the reload still goes ahead.
		/// </summary>
		public static async Task LoadLibraryFiles(Common.NetStandard.Diagnostics.StartupProgress startupProgress)
        {
	        if (_languageBoss != null)
            {
				_logger.LogWarning("Language model is already loaded.");
			}
		
	        // Waits for any earlier load to finish, so loads run one after another.
	        await _languageBossSemaphore.WaitAsync().ConfigureAwait(continueOnCapturedContext: false);
	        try
			{
				// The old model is closed only after the new one has loaded and been assigned, and
				// stays in place if the new load throws.
				var oldLanguageBoss = _languageBoss;
		        _languageBoss = await LoadLanguageModel(startupProgress).ConfigureAwait(continueOnCapturedContext: false);
				oldLanguageBoss?.Close();
	        }
			finally
			{
		        // Released in finally, so a load that throws does not block all later loads.
		        _languageBossSemaphore.Release();
	        }
        }

        /// <summary>
        /// Returns false when a file could not be loaded even after recovery; recoveryMsg then
        /// names that file.
        /// </summary>
        private static bool OpenCoreDataFiles(ref string recoveryMsg)
		{
			// The manager handles the fact that its being opened by another app
			// I trust that if it failed, it's not because the directory is in use

			// Open all of the GlobalRootSettings Managers we'll need...

			if (!TryWithRecovery(ImgCacheName, LoadImageCache, ref recoveryMsg))
				return false;

			return true;
		}

		private static bool LoadImageCache()
		{
            return true;
		}
				
		/// <summary>
		/// Closes any previous counts before replacing them. On failure, the half-opened object is
		/// closed, the field is cleared and the exception is rethrown so that TryWithRecovery sees
		/// it.
		/// </summary>
		private static bool LoadUsage()
		{
			if (_usage != null)
				_usage.Close();

			try
			{
				_usage = new UsageCounts();
				_usage.Open(Path.Combine(_userPath, UsageName));
			}
			catch
			{
				if (_usage != null)
					_usage.Close();

				_usage = null;

				throw;
			}

			return true;
		}

		/// <summary>
		/// Thrown by Open when core data files cannot be loaded; the inner exception's message is
		/// the recovery message that lists the files.
		/// </summary>
		public class OpenFailedException : Exception
        {
            public OpenFailedException(string message, Exception innerException) : base(message, innerException)
            {

            }
        }

		private delegate bool DataFileLoader();

		/// <summary>
		/// Tries to load the file in fileName with the given delegate
		/// If unable to, try to fix it by loading the original file
		/// and moving the corrupt one out of the way
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="fn"></param>
		/// <param name="recoveryMsg"></param>
		/// <returns> returns false if the recover failed </returns>
		private static bool TryWithRecovery(string fileName, DataFileLoader fn, ref string recoveryMsg)
		{
			bool bRetVal = false;

			try
			{
				bRetVal = fn();
			}
			catch (Exception ex)
			{
                _logger.LogWarning(ex, "LWDataManager: TryWithRecovery caught exception trying to open {FileName}", fileName);
            }
			finally
			{
				// Runs whether fn returned false or threw: the file is named in the message,
				// replaced from the backup location and loaded once more, and an exception from
				// that second call propagates to the caller.
				if (!bRetVal)
				{
					AddFileToRecoveryMsg(ref recoveryMsg, fileName);

                    // Recover file...
                    RecoverFile(UserPath, fileName);

					bRetVal = fn();
				}
			}

			return bRetVal;
		}

        private static void AddFileToRecoveryMsg(ref string recoveryMsg, string fileName)
		{
			if (recoveryMsg == null)
				recoveryMsg = InitialRecoveryMessage;

			// Example: a first call with "Usage.Counts" gives the initial message, then a newline
			// and "Usage.Counts"; each later file adds another line.
			recoveryMsg += "\n" + fileName;
		}

		/// <summary>
		/// Moves the active file aside as fileName plus ".bad", replacing any earlier .bad copy,
		/// and then copies fileName from _defaultUserDirectory back into place. Returns false when
		/// no backup exists or that copy fails; exceptions from the .bad copy or the deletes are
		/// not caught here.
		/// </summary>
		private static bool RecoverFile(string path, string fileName)
		{
			// Backup Bad File
			string badFileName = Path.Combine(path, fileName + ".bad");

			if (File.Exists(badFileName))
				File.Delete(badFileName);

			string activeFileName = Path.Combine(path, fileName);

			File.Copy(activeFileName, badFileName);
			File.Delete(activeFileName);


			// User Parent Dir
			string backupFileName = Path.Combine(_defaultUserDirectory.FullName, fileName);

			if (!File.Exists(backupFileName))
			{
				return false;
			}

			try
			{
				File.Copy(backupFileName, activeFileName);
			}
			catch
			{
				return false;
			}

			return true;
		}

        /// <summary>
        /// Each object is closed and its field set to null, so a second Close finds null fields and
        /// does nothing. Afterwards LanguageManager throws again, while Settings is left as it was.
        /// </summary>
        public static void Close()
        {
			// Close all of the data managers and data objects we'll need...

			if (_usage != null)
			{
				_usage.Close();
				_usage = null;
			}

			if (_languageBoss != null)
            {
				_languageBoss.Close();
				_languageBoss = null;
            }

			if (_spellCheck != null)
			{
				_spellCheck.Close();
				_spellCheck = null;
			}

			if (_imageCache != null)
            {
				_imageCache.Close();
				_imageCache = null;
            }
		}

		/// <summary>
		/// Decides whether a word should get a symbol under the chosen SymbolateWordType. Null or
		/// empty words never match, and an unlisted type returns false. Part-of-speech types ask
		/// the active lemma data for the word's root entries. A null wordList makes WordsOnList
		/// false, so WordsNotOnList then matches every word.
		/// </summary>
		private static bool WordMatchesSymbolateType(string word, SymbolateWordType wordsToSymbolate,
            List<string> wordList)
        {
			if (string.IsNullOrEmpty(word))
            {
				return false;
            }

			switch (wordsToSymbolate)
            {

				case SymbolateWordType.All:
					return true;
				case SymbolateWordType.Nouns:
					return WordMatchesPOS(word, PartOfSpeech.Noun);
				case SymbolateWordType.Verbs:
					return WordMatchesPOS(word, PartOfSpeech.Verb);
				case SymbolateWordType.Adjectives:
					return WordMatchesPOS(word, PartOfSpeech.Adjective);
				case SymbolateWordType.ContentWords:
					return WordMatchesPOS(word, PartOfSpeech.Noun) ||
						WordMatchesPOS(word, PartOfSpeech.Verb) ||
						WordMatchesPOS(word, PartOfSpeech.Adjective);
				case SymbolateWordType.NonCommonWords:
					return !WordsOnList(word, CommonWordList());
				case SymbolateWordType.WordsOnList:
					return WordsOnList(word, wordList);
				case SymbolateWordType.WordsNotOnList:
					return !WordsOnList(word, wordList);
				default:
					return false;
			}
		}

		private static List<string> CommonWordList()
        {
			if (_commonWordList == null)
            {
				// Lowercased with the invariant culture to match how WordsOnList lowercases the
				// word it tests.
				_commonWordList = _commonWords.Select(w => w.ToLowerInvariant()).ToList();
			}
			return _commonWordList;
        }

		/// <summary>
		/// Matches case-insensitively, first by direct comparison and then through inflected forms:
		/// the word's forms are compared with every form of every list entry. Example: "runs"
		/// matches a list holding "run" when the forms returned for "run" include "runs" or share a
		/// form with those of "runs".
		/// </summary>
		private static bool WordsOnList(string word, List<string> wordList)
		{
			if (wordList == null)
				return false;

			string lowerWord = word.ToLowerInvariant();

			foreach (string wordOnList in wordList)
            {
				if (lowerWord == wordOnList.ToLowerInvariant())
				{
					return true;
				}
			}

			List<string> allFormsForWordToTestAgainstList = new List<string>();

			AddFormsFromWord(ref allFormsForWordToTestAgainstList, word);
			// A word with no known forms is still compared as itself against the list's forms.
			if (allFormsForWordToTestAgainstList.Count == 0)
			{
				allFormsForWordToTestAgainstList.Add(word.ToLowerInvariant());
			}

			var wordFormsOnList = new List<string>();
			foreach (string wordOnList in wordList)
            {
				AddFormsFromWord(ref wordFormsOnList, wordOnList.ToLowerInvariant());
			}

			foreach (string wordFormToTestAgainstList in allFormsForWordToTestAgainstList)
			{
				var lowerWordForm = wordFormToTestAgainstList.ToLowerInvariant();
				foreach (string wordFormOnList in wordFormsOnList)
				{
					if (lowerWordForm == wordFormOnList.ToLowerInvariant())
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Appends lowercased forms; a null result from the lemma data adds nothing.
		/// </summary>
		private static void AddFormsFromWord(ref List<string> formList, string word)
        {
			var allForms = ActiveLemmaBoss.GetAllInflectedForms(word);
			if (allForms != null)
			{
				foreach (string form in allForms)
				{
					formList.Add(form.ToLowerInvariant());
				}
			}
        }

		/// <summary>
		/// Tries the word as given and then, if it is capitalized, its lowercase form, so a
		/// sentence-initial "Dog" can still count as a noun.
		/// </summary>
		private static bool WordMatchesPOS(string word, PartOfSpeech partOfSpeech)
		{
			// Try the literal case first
			// NBNB - this could get expensive if it always has to go through both attempts.
			if (WordMatchesPOSLiteral(word, partOfSpeech))
				return true;

			if (CultureBoss.IsCapitalized(word) && WordMatchesPOSLiteral(Uncapitalize(word), partOfSpeech))
				return true;

			// Else return false...
			return false;
		}

		/// <summary>
		/// Returns false when no lemma data is active; otherwise true as soon as any root entry for
		/// the word has the requested part of speech.
		/// </summary>
		public static bool WordMatchesPOSLiteral(string word, PartOfSpeech partOfSpeech)
		{
			if (LanguageManager.ActiveLemmaBoss == null)
				return false;

			var partemes = LanguageManager.ActiveLemmaBoss.GetRootPartemeList(word, false);

			foreach (var parteme in partemes)
			{
				if (parteme.POS == partOfSpeech)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Builds the choice list for a word: the delegate's answer if a delegate is set, otherwise
		/// the best list from prefs and exact matches. Without a delegate, additionalSymbolRef is
		/// added unless an entry has the same Identifier ignoring case, and a new default
		/// SymbolReference is added when no entry reports a blank symbol. On this path the list is
		/// never null.
		/// </summary>
		public static List<SymbolReference> GetSymbolRefListForSymbolate(string word, SymbolReference additionalSymbolRef, MpsMediaCacheManager mediaCacheManager)
		{
			if (_languageModelDelegate != null)
			{
				return _languageModelDelegate.GetSymbolRefListForSymbolate(word, additionalSymbolRef, mediaCacheManager);
			}

			var symbolRefList = GetBestSymbolRefList(word, mediaCacheManager) ?? new List<SymbolReference>();

			if (additionalSymbolRef != null)
			{
				// See whether this ref is already part of the list
				bool alreadyInList = false;
				foreach (SymbolReference listEntry in symbolRefList)
				{
					if (string.Equals(listEntry.Identifier, additionalSymbolRef.Identifier, StringComparison.OrdinalIgnoreCase))
					{
						alreadyInList = true;
						break;
					}
				}
				if (!alreadyInList)
				{
					symbolRefList.Add(additionalSymbolRef);
				}
			}

			// Make sure that it contains a blank symbol...
			bool containsBlank = false;
			foreach (SymbolReference listEntry in symbolRefList)
			{
				if (listEntry.HasBlankSymbol)
				{
					containsBlank = true;
					break;
				}
			}

			if (!containsBlank)
			{
				symbolRefList.Add(new SymbolReference());
			}

			return symbolRefList;
		}

		/// <summary>
		/// Trims spaces, line breaks, tabs and . , ? ! from both ends, then returns null for an
		/// empty result or for a word the symbolate type excludes. Example: " Dogs.\n" becomes
		/// "Dogs" before matching.
		/// </summary>
		public static SymbolReference GetBestSymbolRef(string word, SymbolateWordType wordsToSymbolate,
			List<string> wordList, MpsMediaCacheManager mediaCacheManager)
        {
			if (_languageModelDelegate != null)
			{
				return _languageModelDelegate.GetBestSymbolRef(word, wordsToSymbolate, wordList, mediaCacheManager);
			}

			char[] wordsToTrim = [' ', '\n', '.', ',', '?', '!', '\r', '\t'];

			word = word.Trim(wordsToTrim);

			if (word.Length == 0)
            {
				return null;
            }

            if (!WordMatchesSymbolateType(word, wordsToSymbolate, wordList))
            {
				return null;
            }

			return GetBestSymbolRef(word, mediaCacheManager);
		}

		/// <summary>
		/// Lookup order is prefs for the word and its inflected forms, then the same for the
		/// lowercased word when the word is capitalized, and finally the language model's exact
		/// match.
		/// </summary>
		public static SymbolReference GetBestSymbolRef(string word, MpsMediaCacheManager mediaCacheManager)
		{
			if (_languageModelDelegate != null)
			{
				return _languageModelDelegate.GetBestSymbolRef(word, mediaCacheManager);
			}

			if (string.IsNullOrEmpty(word))
			{
				return null;
			}

			// Separate form lists, so the lowercased attempt computes its own inflected forms
			// instead of reusing those of the capitalized word.
			List<string> lowerCaseFormList = null; List<string> swappedCaseFormList = null;

			var symbolRef = GetBestSymbolRefFromPrefs(word, ref lowerCaseFormList, mediaCacheManager);
			if (symbolRef != null)
			{
				return symbolRef;
			}

			// Try uncapitalizing and see if there's a symbol assignment for it...
			if (CultureBoss.IsCapitalized(word))
            {
				symbolRef = GetBestSymbolRefFromPrefs(Uncapitalize(word), ref swappedCaseFormList, mediaCacheManager);
            }

            if (symbolRef != null)
            {
               return symbolRef;
            }

			return LanguageManager.GetExactSymbolRef(word);
		}

		/// <summary>
		/// When prefs return entries and SupplementWithSearch is off, those entries are returned as
		/// they are; otherwise the language model's exact matches are appended, skipping any
		/// already present by SymbolReference.AreEquivalent. Returns null only for a null or empty
		/// word.
		/// </summary>
		private static List<SymbolReference> GetBestSymbolRefList(string word, MpsMediaCacheManager mediaCacheManager)
		{
			if (string.IsNullOrEmpty(word))
			{
				return null;
			}

			List<string> lowerCaseFormList = null; List<string> swappedCaseFormList = null;

			List<SymbolReference> symbolRefList;

			symbolRefList = symbolRefList = GetBestSymbolRefListFromPrefs(word, ref lowerCaseFormList, mediaCacheManager);
			if (symbolRefList == null || symbolRefList.Count == 0)
			{
				// Try uncapitalizing and see if there's a symbol assignment for that...
				if (CultureBoss.IsCapitalized(word))
				{
					symbolRefList = GetBestSymbolRefListFromPrefs(Uncapitalize(word), ref swappedCaseFormList, mediaCacheManager);
				}
			}

			if (symbolRefList == null || symbolRefList.Count == 0)
			{
				symbolRefList = new List<SymbolReference>();
			}
			else if (!EffectiveSymbolatePrefs.SupplementWithSearch)
			{
				return symbolRefList;
			}

			List<SymbolReference> exactSymbolRefList;

			// Exact matches are added even when prefs found nothing, in which case the list starts
			// empty.
			exactSymbolRefList = LanguageManager.GetExactSymbolRefList(word);
			if (exactSymbolRefList.Count > 0)
			{
				foreach (var symbolRef in exactSymbolRefList)
				{
					if (!symbolRefList.Exists(
						delegate (SymbolReference targetSymbolRef)
						{
							return SymbolReference.AreEquivalent(symbolRef, targetSymbolRef);
						}))
					{
						symbolRefList.Add(symbolRef);
					}
				}
			}

			return symbolRefList;
		}

		/// <summary>
		/// The word's own prefs entry wins; otherwise the first inflected form with a prefs entry
		/// is used. formList is filled only while still null and only when the lemma data has an
		/// inflector, and it is handed back to the caller through ref.
		/// </summary>
		private static SymbolReference GetBestSymbolRefFromPrefs(string word, ref List<string> formList, MpsMediaCacheManager mediaCacheManager)
		{
			SymbolatePrefs symbolatePrefs = EffectiveSymbolatePrefs;

			var symbolRef = symbolatePrefs.GetSymbolRefFromPrefs(word, mediaCacheManager);
			if (symbolRef != null)
			{
				return symbolRef;
			}

			if (formList == null && ActiveLemmaBoss.HasInflector)
			{
				formList = ActiveLemmaBoss.GetAllInflectedForms(word);
			}

			if (formList == null)
			{
				// No additional forms - just give up...
				return null;
			}

			// See whether there are any matches for this word in any of the other forms, like the non-capitalized form...
			foreach (string otherForm in formList)
			{
				symbolRef = symbolatePrefs.GetSymbolRefFromPrefs(otherForm, mediaCacheManager);
				if (symbolRef != null)
				{
					return symbolRef;
				}
			}

			return null;
		}


		/// <summary>
		/// Same search as GetBestSymbolRefFromPrefs but for lists, using LanguageManager's prefs
		/// and fetching inflected forms without checking HasInflector. Only null counts as no
		/// entry, so an empty list from prefs ends the search and is returned.
		/// </summary>
		private static List<SymbolReference> GetBestSymbolRefListFromPrefs(string word, ref List<string> formList, MpsMediaCacheManager mediaCacheManager)
		{
			SymbolatePrefs symbolatePrefs = LanguageManager.EffectiveSymbolatePrefs;

			var symbolRefList = symbolatePrefs?.GetSymbolRefListFromPrefs(word, mediaCacheManager);
			if (symbolRefList != null)
			{
				return symbolRefList;
			}

			if (formList == null)
			{
				formList = ActiveLemmaBoss.GetAllInflectedForms(word);
			}

			if (formList == null)
			{
				// No additional forms - just give up...
				return null;
			}

			// See whether there are any matches for this word in any of the other forms, like the non-capitalized form...
			foreach (string otherForm in formList)
			{
				symbolRefList = symbolatePrefs.GetSymbolRefListFromPrefs(otherForm, mediaCacheManager);
				if (symbolRefList != null)
				{
					return symbolRefList;
				}
			}

			return null;
		}

		/// <summary>
		/// Lowercases the whole word, not just the first letter, so "USA" becomes "usa".
		/// </summary>
		private static string Uncapitalize(string word)
		{
			return word.ToLowerInvariant();
		}

		// Utility method to determine whether a character would be part of a word
		public static bool IsWordCharacter(char c)
		{
			// Apostrophes and hyphens count, so "don't" and "well-known" stay single words.
			return Char.IsLetter(c) || Char.IsDigit(c) || c == '\'' || c == '-';
		}

		// Utility method accepting a string parameter
		public static bool IsWordCharacter(String c)
		{
			// Only the first character of a non-blank string is tested for letter or digit, but an
			// apostrophe or hyphen must be the whole string; null or whitespace-only input gives
			// false.
			return !string.IsNullOrWhiteSpace(c) && (Char.IsLetter(c, 0) || Char.IsDigit(c, 0) || c == "'" || c == "-");
		}

		public static bool IsEndSentenceCharacter(char c)
		{
			return c == '.' || c == '!' || c == '?';
		}

		public static bool IsEndSentenceCharacter(String c)
		{
			// Compares the whole string, so "..." is not an end-of-sentence character.
			return c == "." || c == "!" || c == "?";
		}

		public static bool IsMidSentenceCharacter(char c)
		{
			return c == ',' || c == ';';
		}

		public static bool IsWhiteSpace(string s)
		{
			// Only the first character is tested; null or empty input gives false.
			return !string.IsNullOrEmpty(s) && char.IsWhiteSpace(s, 0);
		}

		public static bool IsWhiteSpace(char c)
		{
			return !string.IsNullOrEmpty(c.ToString()) && char.IsWhiteSpace(c);
		}

		/// <summary>
		/// Builds and initializes a fresh model without touching _languageBoss. It then sets both
		/// line languages from Settings, defaulting to "en-US", and sets the search language from
		/// Settings, falling back to Line1Language's ISO name, before UpdateLanguage applies them.
		/// Settings must already exist.
		/// </summary>
		private static async Task<LanguageBoss> LoadLanguageModel(Common.NetStandard.Diagnostics.StartupProgress startupProgress)
        {
			// Load file contents...
			var newLanguageBoss = new LanguageBoss(_logger, _pathConfig);
			await newLanguageBoss.Initialize(startupProgress).ConfigureAwait(continueOnCapturedContext: false);

			// Process data and update state...
			using (var progressStep = await startupProgress.CreateChild("Updating language model...").ConfigureAwait(continueOnCapturedContext: false))
			{
				newLanguageBoss.CultureBoss.Line1Language = newLanguageBoss.CultureBoss
					.GetLanguageFromISOLanguageName((Settings.GetString("Line1Language") ?? "en-US"), false);

				newLanguageBoss.CultureBoss.Line2Language = newLanguageBoss.CultureBoss
					.GetLanguageFromISOLanguageName((Settings.GetString("Line2Language") ?? "en-US"), false);

				var predefinedSearchLang = Settings.GetString("SearchLanguage") ?? newLanguageBoss.CultureBoss.Line1Language.ISOName;
				newLanguageBoss.CultureBoss.SearchLanguage = newLanguageBoss.CultureBoss
					.GetLanguageFromISOLanguageName(predefinedSearchLang, false);

				newLanguageBoss.UpdateLanguage();
			}

			return newLanguageBoss;
		}

		#endregion 
	}

	//
	// Recording Manager
	public class RecordingManager : DataManager.DataManager
	{
		public RecordingManager(ILogger logger) : base(logger)
		{
		}

		/// <summary>
		/// Maps the stored object type to the recording record classes; other types are passed to
		/// the base class.
		/// </summary>
		protected override DataManager.DataRecord CreateRecord(int objectType)
		{
			switch (objectType)
			{
				case (int)HeritageObjectType.Recording:
					return new RecordingDataRecord();

				case (int)HeritageObjectType.RecordingCluster:
					return new RecordingClusterDataRecord();

				default:
					return base.CreateRecord(objectType);
			}
		}
	}

	// DataRecord classes...
	public class RecordingClusterDataRecord : DataManager.DataRecord
	{
		private const byte _currentVersion = 1;

		private const int WAV_RECORDING_INDEX = 0;

		public override int ObjectTypeID { get { return (int)HeritageObjectType.RecordingCluster; } }

		public RecordingClusterDataRecord()
		{
		}

		public RecordingClusterDataRecord(string name) : base(name)
		{
		}

		/// <summary>
		/// Returns false for a null cluster without writing anything; otherwise the cluster is
		/// written into the alt stream at WAV_RECORDING_INDEX with ZipLib compression, and
		/// SaveSpecificAltStream's result is returned.
		/// </summary>
		public bool SaveRecordingCluster(HeritageRecordingCluster recordingCluster)
		{
			if (recordingCluster == null)
			{
				return false;
			}

			return SaveSpecificAltStream(
					WAV_RECORDING_INDEX,
					(BinaryWriter writer, object tag) =>
					{ return recordingCluster.Save(writer); },
					null,
					global::DataManager.RecordCompressionEnum.ZipLib);
		}
	}

	public class RecordingDataRecord : DataManager.DataRecord
	{
		private const byte _currentVersion = 1;

		private const int WAV_RECORDING_INDEX = 0;

		public override int ObjectTypeID { get { return (int)HeritageObjectType.Recording; } }

		public RecordingDataRecord()
		{
		}

		/// <summary>
		/// Same pattern as the cluster record: a null recording gives false, and otherwise it is
		/// saved compressed into alt stream WAV_RECORDING_INDEX.
		/// </summary>
		public bool SaveRecording(HeritageRecording recording)
		{
			if (recording == null)
			{
				return false;
			}

			return SaveSpecificAltStream(
					WAV_RECORDING_INDEX,
					(BinaryWriter writer, object tag) =>
					{ return recording.Save(writer); },
					null,
					global::DataManager.RecordCompressionEnum.ZipLib);
		}
	}

	// Data classes...

	public class HeritageRecordingCluster
	{
		private const byte CurrentVersion = 1;

		public string Word { get; set; }
		public List<HeritageRecording> RecordingList { get; set; }

		public int RecordingCount
		{
			// Zero when no list has been created yet.
			get { return RecordingList == null ? 0 : RecordingList.Count; }
		}

		public void AddRecording(HeritageRecording recording)
		{
			// The list is created on the first add.
			if (RecordingList == null)
			{
				RecordingList = new List<HeritageRecording>();
			}
			RecordingList.Add(recording);
		}

		/// <summary>
		/// Format: a version byte, the recording count as one byte, then each recording in order.
		/// The count is stored modulo 256 while every recording is still written, so 256 recordings
		/// record a count of 0.
		/// </summary>
		public bool Save(BinaryWriter bw)
		{
			bw.Write(CurrentVersion);

			bw.Write((byte)RecordingCount);

			if (RecordingCount > 0)
			{
				foreach (HeritageRecording recording in RecordingList)
				{
					recording.Save(bw);
				}
			}

			return true;
		}
	}

	public class HeritageRecording
	{
		private const byte CurrentVersion = 1;

		public string CompositePOS { get; set; }
		public string Word { get; set; }
		public byte[] Buffer { get; set; }

		/// <summary>
		/// Format: a version byte, CompositePOS and Word as length-prefixed strings with a null
		/// Word written as empty, then the buffer length as a 4-byte int and the raw bytes.
		/// CompositePOS and Buffer must be non-null, because BinaryWriter rejects a null string and
		/// Buffer.Length is read directly.
		/// </summary>
		public bool Save(BinaryWriter bw)
		{
			bw.Write(CurrentVersion);
			bw.Write(CompositePOS);
			if (Word == null)
			{
				bw.Write("");
			}
			else
			{
				bw.Write(Word);
			}
			bw.Write(Buffer.Length);
			bw.Write(Buffer);

			return true;
		}

	}

	/// <summary>
	/// Describes one search request, whose mode is set by the constructor: a tag or folder record,
	/// a browser provider, or a text search. Record and SearchProvider return null unless Type
	/// fits.
	/// </summary>
	public class SearchEntry
	{
		public bool SuppressTags => _suppressTags;
		public bool SuppressFolders => _suppressFolders;
		public bool RecurseReferences => _recurseFiles;

		private bool _suppressFolders;
		private bool _suppressTags;

		private bool _recurseFiles;

		private Brevity.SearchTypeEnum? _searchTypeOverride;

		public Brevity.SearchTypeEnum? SearchTypeOverride => _searchTypeOverride;

		private SearchEntryType _type;

		public SearchEntryType Type => _type;

		// NBNB [Search-Browser-Multiple-LWData-Libraries] This design assumes one LWData per searchable.
		private SearchProvider _searchInfo;

		public SearchProvider SearchProvider
		{
			get
			{
				if (_type != SearchEntryType.Browser)
					return null;

				return _searchInfo;
			}
		}

		private object _record;

		public object Record
		{
			get
			{
				if (_type != SearchEntryType.Tag && _type != SearchEntryType.Folder)
					return null;

				return _record;
			}
		}

		private PartOfSpeech _pos = (PartOfSpeech)0xFFFFFFFF;

		public PartOfSpeech PartOfSpeech => _pos;

		public bool UseLowercaseSearch { get; set; } = true;

		private string _searchTerm;
		public string SearchTerm
		{
			get { return _searchTerm; }
			set { _searchTerm = value; }
		}

		// The search term as it was originally entered, without lowercasing
		private string _literalSearchTerm;
		public string LiteralSearchTerm => _literalSearchTerm;

		private Regex _searchRegex;

		public Regex SearchRegex => _searchRegex;

		public bool IsRegex => _searchRegex != null;

		/// <summary>
		/// bFolder chooses the Folder or Tag type; recurseReferences is exposed as
		/// RecurseReferences.
		/// </summary>
		public SearchEntry(object record, bool bFolder, bool recurseReferences)
		{
			if (bFolder)
				_type = SearchEntryType.Folder;
			else
				_type = SearchEntryType.Tag;

			_record = record;
			_recurseFiles = recurseReferences;
		}

		public SearchEntry(DataManager.DataFolder folder)
		{
			_type = SearchEntryType.Folder;
			_record = folder;
		}

		public SearchEntry(SearchEntryType type)
		{
			_type = type;
		}

		/// <summary>
		/// Plain text search with neither folders nor tags suppressed.
		/// </summary>
		public SearchEntry(string searchTerm, Brevity.SearchTypeEnum? searchTypeOverride=null) : this(searchTerm, false, false)
		{
			_searchTypeOverride = searchTypeOverride;
		}

		/// <summary>
		/// Stores the term lowercased with the current culture and keeps the original in
		/// LiteralSearchTerm; searchTerm must not be null. A term containing * becomes an anchored
		/// regex in which * matches any run and ? matches one character, so "ca*t?" gives ^ca.*t.$.
		/// A ? with no * is left as literal text.
		/// </summary>
		public SearchEntry(string searchTerm, bool suppressFolders, bool suppressTags)
		{
			_type = SearchEntryType.Search;

			_suppressFolders = suppressFolders;
			_suppressTags = suppressTags;

			_searchTerm = searchTerm.ToLower();
			_literalSearchTerm = searchTerm;

			if (_searchTerm.Contains('*'))
			{
				// Build a regex out of the search term...
				// NB: This is nearly identical to the system used by Folder.Search

				var regPattern = "^" + Regex.Escape(_searchTerm).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
				// No RegexOptions are passed, so matching is case-sensitive against the lowercased
				// pattern.
				_searchRegex = new Regex(regPattern);
			}
		}

		/// <summary>
		/// Same as the three-argument constructor, then records the search type override.
		/// </summary>
		public SearchEntry(string searchTerm, bool suppressFolders, bool suppressTags,
			Brevity.SearchTypeEnum? searchTypeOverride = null)
			: this(searchTerm, suppressFolders, suppressTags)
		{
			_searchTypeOverride = searchTypeOverride;
		}
	}

	/// <summary>
	/// Pairs a searchable source with its search type, display name and whether the browser lists
	/// it, all fixed at construction; the three-argument constructor sets showInBrowser to true.
	/// </summary>
	public class SearchProvider
	{
		public ISearchable Manager
		{
			get { return _manager; }
		}

		private ISearchable _manager;

		public string Name
		{
			get { return _name; }
		}

		private string _name;

		public PelteMex.Interfaces.SearchType SearchType
		{
			get { return _type; }
		}

		private PelteMex.Interfaces.SearchType _type;

		public bool ShowInBrowser
		{
			get { return _showInBrowser; }
		}

		private bool _showInBrowser;

		public SearchProvider(ISearchable mngr, PelteMex.Interfaces.SearchType type, string name) : this(mngr, type, name, true)
		{
		}

		public SearchProvider(ISearchable mngr, PelteMex.Interfaces.SearchType type, string name, bool showInBrowser)
		{
			_manager = mngr;
			_name = name;
			_type = type;
			_showInBrowser = showInBrowser;
		}
	}
}
