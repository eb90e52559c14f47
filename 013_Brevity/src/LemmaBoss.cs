using System.Collections;
using System.Xml;
using Microsoft.Extensions.Logging;


namespace Brevity;


/// <summary>
/// A LemmaBoss contains a collection of Lexemes and their Partemes.
/// After words are parsed, unknown words are added to Lexemes along with
/// whatever Partemes comprised them (which might be multiple Partemes,
/// for example, if the Morph is a compound word.)
///
/// The TstDictionary is used to index the words in the Partemes so they can
/// be identified by the phraseologizor when parsing a new document.
/// </summary>
public class LemmaBoss : TokenBoss
{
	#region Fields
	public const int DefaultUserFrequency = 10;

	private Dictionary<string, List<Parteme>>? _standardDictionary;
	private TstDictionary? _tstDictionary;
	private Dictionary<string, List<Parteme>>? _phonologyDictionary;
	#endregion

	#region Properties
	public List<Lexeme> LexemeList { get; set; }

	public List<Parteme> PartemeList { get; set; }

	/// <summary>
	/// An inflector is required when the Phraseologic needs to process irregular
	/// verbs, where the root form and the form for simple past tense are not the same.
	/// The inflector is loaded from the XML in the save directory.
	/// </summary>
	public Inflector? Inflector { get; set; }

	/// <summary>
	/// There are two inflectors in use: One is orthological, for grammatical analysis,
	/// the other is phonological for speech synthesis. Orthological inflectors are
	/// useful for pronunciator, which masks the actual inflected spelling behind
	/// spoken simulacra.
	/// </summary>
	public Inflector? PhonologyInflector { get; set; }

	/// <summary>
	/// For quickly generating IDs for new Partemes.
	/// </summary>
	public int HighestPartemeID { get; set; }

	/// <summary>
	/// For quickly generating IDs for new Lexemes. Since, unlike with Partemes, this could be the nominal value for lexical load
	/// balancing, this value is managed separately from LexemeCount.
	/// </summary>
	public int HighestLexemeID { get; set; }

	public int LexemeCount => LexemeList.Count;

	public int PartemeCount => PartemeList.Count;

	/// <summary>
	/// Can't use Language data until after we've read the file, which by then is too late to set the level.
	/// So we use a placeholder.
	/// </summary>
	public Language? Language { get; set; }

	/// <summary>
	/// You can use a standard Dictionary<string, List<Parteme>> (which uses less memory but is single-threaded)
	/// or a TstDictionary (which necessarily uses more memory but is thread-safe). This matters if you are doing
	/// a lot of parsing.
	/// </summary>
	public bool UseStandardDictionary { get; set; }

	public bool UseTSTDictionary
	{
		// This is the inverse of UseStandardDictionary. Setting either one sets the other.
		get => !UseStandardDictionary;
		set => UseStandardDictionary = !value;
	}
	public bool HasLexemes => LexemeCount > 0;

	public bool HasInflector => this.Inflector != null;

	public bool HasPhonologyInflector => PhonologyInflector != null;

	public override int TokenCount => PartemeCount;

	/// <summary>
	/// True once the Partemes have been entered into the word and pronunciation indexes.
	/// </summary>
	public bool IsIndexed { get; private set; }

	#endregion

	#region Constructor
	/// <summary>
	/// Initialize what we need to start using the LexemeBoss, including our version of a Dictionary.
	/// </summary>
	public LemmaBoss(Language language, LanguageModel model)
	{
		ParentModel=model;
		Initialize(language);
	}
	#endregion

	#region Enumerator
	/// <summary>
	/// In lieu of making LexemeBoss inherit from Collection, at least make it easy to iterate through
	/// the LexemeBoss in a foreach.
	/// </summary>
	/// <returns></returns>
	public IEnumerator<Parteme> GetEnumerator()
	{
		foreach ( Parteme thisParteme in PartemeList)
		{
			yield return thisParteme;
		}
	}

	/// <summary>
	/// In lieu of making LexemeBoss inherit from Collection, at least make it easy to iterate through
	/// the LexemeBoss in a foreach.
	/// </summary>
	/// <returns></returns>
	public IEnumerator<Lexeme> GetLexemeEnumerator()
	{
		foreach ( Lexeme thisLexeme in LexemeList)
		{
			yield return thisLexeme;
		}
	}

	/// <summary>
	/// By implementing ITokenContainer we are able to iterate generically, which we need to do
	/// when cutting and pasting or scanning for condition.
	/// </summary>
	/// <returns></returns>
	public override IEnumerator<Token> GetTokenEnumerator()
	{
		foreach ( Parteme thisParteme in PartemeList)
		{
			yield return thisParteme;
		}
	}

	/// <summary>
	/// Companion to GetTokenEnumerator for casting to List type.
	/// </summary>
	/// <returns></returns>
	public override List<Token> GetTokenList()
	{
		List<Token> tokenList = new List<Token>(PartemeCount);

		foreach ( Parteme parteme in PartemeList )
		{
			tokenList.Add(parteme);
		}

		return tokenList;
	}
	#endregion

	#region Initialization
	public void Initialize(Language? language)
	{
		Initialize(language, false);
	}

	public void Initialize(Language? language, bool useStandardDictionary)
	{
		UseStandardDictionary = useStandardDictionary;

		LexemeList = new List<Lexeme>();

		PartemeList = new List<Parteme>();

		if (useStandardDictionary)
		{
			_standardDictionary = new Dictionary<string, List<Parteme>>();
		}
		else
		{
			// Only the chosen index is created. The other stays null, and the members that need a
			// TST throw when UseTSTDictionary is false.
			_tstDictionary = new TstDictionary(true);
		}

		//Meaning indexed by pronunciation.
		_phonologyDictionary = new Dictionary<string, List<Parteme>>();

		if (language!=null)
		{
			SetLanguage(language);
		}
	}

	/// <summary>
	/// To run after Grammarbase is loaded.
	/// </summary>
	public void SetLanguage(string isoLanguageName)
	{
		SetLanguage(ParentModel.CultureBoss.GetLanguageFromISOLanguageName(isoLanguageName, false));
	}

	public void SetLanguage(Language language)
	{
		if (language == null )
		{
			throw new ArgumentNullException("language","Unknown Language in LemmaBoss constructor.");
		}

		Language = language;
		// The Language is given a back link to this instance before the inflectors load.
		Language.LemmaBoss=this;

		ResetInflectors();
	}
	#endregion

	#region Clear and Reset
	public override void Clear()
	{
		LexemeList=new List<Lexeme>();
	    PartemeList=new List<Parteme>();

		if (UseStandardDictionary)
		{
			_standardDictionary = new Dictionary<string, List<Parteme>>();
		}
		else
		{
			_tstDictionary = new TstDictionary(true);
		}

		_phonologyDictionary=new Dictionary<string, List<Parteme>>();
	}
	#endregion

	#region Normalization
	public override void Normalize()
	{
		foreach(Parteme parteme in PartemeList)
		{
			parteme.Normalize(Language);
		}

		foreach(Lexeme lexeme in LexemeList)
		{
			lexeme.Normalize();
		}
	}
	#endregion
	#region Inflector Code
	public void ResetInflectors()
	{
		string inflectorFilePath = ParentModel.CultureBoss.GetInflectorPath(Language);

		// A missing or unset inflector file is not an error. The previous inflector stays, and
		// methods that need one do nothing or return empty results.
		if (!string.IsNullOrEmpty(inflectorFilePath) && File.Exists(inflectorFilePath))
		{
			Inflector = new Inflector(Language);

			Inflector.LoadAffixes(inflectorFilePath);
		}

		inflectorFilePath = ParentModel.CultureBoss.GetPhonologyInflectorPath(Language);

		if (!string.IsNullOrEmpty(inflectorFilePath) && File.Exists(inflectorFilePath))
		{
			PhonologyInflector= new Inflector(Language);
			PhonologyInflector.IsPhonological=true;

			PhonologyInflector.LoadAffixes(inflectorFilePath);
		}
	}
	#endregion


	#region Synonym Methods
	// Add to the LexemeList, do not modify the Parteme.
	// This is used to import existing Lexemes into the book.
	public Parteme AddPartemeFromModel(Parteme modelParteme)
	{
		// Does this Parteme already exist?
		Parteme parteme=GetExactParteme(modelParteme.Lemma, modelParteme.POS, modelParteme.Qualifier);

		// Matching is on lemma, POS and qualifier together. An existing match is returned as is,
		// with no Lexeme added and nothing copied from the model.
		if (parteme != null )
		{
			return parteme;
		}

		// Otherwise, create it.
		parteme = new Parteme(GetNextPartemeID(), ParentModel);

		parteme.Lemma=modelParteme.Lemma;
		parteme.POS=modelParteme.POS;
		parteme.Qualifier=modelParteme.Qualifier;

		parteme.Frequency=modelParteme.Frequency;
		parteme.Irregulars=modelParteme.Irregulars;

		if (parteme.Lemma != parteme.Lemma.ToLower())
		{
			parteme.HasCapital=true;
		}

		// Indexed at once (delay is false), so a second import of the same word in the same pass
		// finds this Parteme rather than creating a duplicate.
		AddParteme(parteme, false);

		// create Lexeme
		Lexeme lexeme = new Lexeme(GetNextLexemeID(), ParentModel);

		// The new ID is HighestLexemeID+1, above every existing one, which is why the unsorted
		// append is allowed here.
		AddLexemeBlindly(lexeme);
		parteme.AddLexeme(lexeme);

		return parteme;
	}

	public Lexeme AddLexeme(string word, PartOfSpeech pos, QualifierEnum qualifier)
	{
		return AddLexeme(word, pos, qualifier, -1);
	}

	public Lexeme AddLexeme(string word, PartOfSpeech pos, QualifierEnum qualifier, int lexemeID)
	{
		Parteme parteme = GetExactParteme(word, pos, qualifier);

		if (parteme == null)
		{
			// Anything is a wildcard used when matching. A stored Parteme needs a concrete
			// qualifier, so None is stored instead.
			if (qualifier == QualifierEnum.Anything)
			{
				qualifier = QualifierEnum.None;
			}

			parteme=new Parteme(GetNextPartemeID(), ParentModel);
			parteme.Lemma=word;
			parteme.POS=pos;
			parteme.Qualifier=qualifier;

			// A lemma that changes when lower-cased holds a capital. "Paris" is flagged and
			// "river" is not.
			if (word != word.ToLower())
			{
				parteme.HasCapital=true;
			}

			AddParteme(parteme, false);
		}

		// A new Lexeme is created even when the Parteme already exists, so calling this twice for
		// one word gives that Parteme two Lexemes. With the default ID of -1, AddLexeme assigns
		// the next ID.
		Lexeme lexeme = new Lexeme(lexemeID, ParentModel);

		AddLexeme(lexeme);
		parteme.AddLexeme(lexeme);

		return lexeme;
	}

	public void AddLexeme(Lexeme lexeme)
	{
		// Construct an index that is the largest value + 1.
		if (lexeme.ID < 0 )
		{
			if (LexemeCount == 0 )
			{
				lexeme.ID=1;
			}
			else
			{
				lexeme.ID=LexemeList[LexemeList.Count - 1].ID+1;
			}

			LexemeList.Add(lexeme);
		}
		else
		{
			// user has to sort, otherwise we sort when the file is written.
			LexemeList.Add(lexeme);

			// A given ID is appended, and the list is re-sorted only when it lands below its
			// predecessor. So in-order imports cost nothing extra, and BinarySearch in
			// RemoveLexeme and GetLexeme stays valid.
			if (LexemeList.Count > 1 && LexemeList[LexemeList.Count - 2].ID > lexeme.ID)
			{
				LexemeList.Sort();
			}
		}

		lexeme.ParentModel = ParentModel;

		// Remember the highest index.
		if (lexeme.ID > HighestLexemeID)
		{
			HighestLexemeID=lexeme.ID;
		}
	}

	/// <summary>
	/// This is faster. The LexemeList.Sort() method is not efficient, and we know ahead of time that we
	/// are importing / inserting a Lexeme with an ID.
	///
	/// Highest LexemeID must be less than or equal to next incoming.
	/// </summary>
	/// <param name="lexeme"></param>
	public void AddLexemeBlindly(Lexeme lexeme)
	{
		LexemeList.Add(lexeme);

		lexeme.ParentModel=ParentModel;

		// Remember the highest index.
		if (lexeme.ID > HighestLexemeID)
		{
			HighestLexemeID=lexeme.ID;
		}
	}

	/// <summary>
	/// Add a Parteme to the index in TstDictionary.
	/// Everytime you add one you have to add it to the PartemeList.
	/// </summary>
	/// <param name="parteme"></param>
	public void AddParteme(Parteme parteme, bool delayPartemeIndexing)
	{
		// With delayed indexing the Parteme is only listed, and IndexAllPartemes must run later to
		// register its Tags and spellings. The loaders do this unless lazy indexing is on.
		if (!delayPartemeIndexing)
		{
			IndexParteme(parteme, true);
		}

		// HighestPartemeID tracks the maximum ID seen, so GetNextPartemeID never reuses an
		// existing ID.
		if (parteme.ID > HighestPartemeID)
		{
			HighestPartemeID=parteme.ID;
		}

		PartemeList.Add(parteme);
	}

	/// <summary>
	/// Can only delete if there are no Lexemes. This is only done when all Lexemes for the Parteme are deleted.
	/// </summary>
	/// <param name="parteme"></param>
	public bool RemoveParteme(Parteme parteme)
	{
		// Removal is only allowed once the Parteme has no Lexemes. RemoveLexeme calls this
		// automatically when the last one goes.
		if (parteme.HasLexemes)
		{
			throw new Exception("Can't remove parteme with lexemes");
		}

		// Tag references and index entries go first, so no lookup can return a Parteme that is no
		// longer in PartemeList.
		UnindexParteme(parteme);

		// If this is the Parteme with the highest ID, then we need to roll back the ID.
		if (parteme.ID == HighestPartemeID)
		{
			HighestPartemeID--;
		}

		PartemeList.Remove(parteme);

		return true;
	}

	/// <summary>
	/// Removes a parteme from the index without removing it from the LexemeBoss. This is used to
	/// temporarily alter the qualifier, for example, when parsing phrases and doing research.
	/// Should be followed with an AttachParteme() later to restore the index.
	/// </summary>
	/// <param name="parteme"></param>
	public void DetachParteme(Parteme parteme)
	{
		UnindexParteme(parteme);
	}

	/// <summary>
	/// When comletely modifying a Parteme we often detach it while we make the alterations
	/// to avoid distruption of the index in case other threads are parsing at the same time.
	/// </summary>
	/// <param name="parteme"></param>
	public void AttachParteme(Parteme parteme)
	{
		IndexParteme(parteme, true);
	}

	/// <summary>
	/// Because Lexemes are almost always referenced by Partemes, deleting
	/// a Lexeme from the LexemeList could seriously screw things up. We do not
	/// want to remove Lexemes easily, and only within the context of
	/// Parteme::RemoveLexeme().
	/// </summary>
	/// <param name="lexeme"></param>
	/// <returns></returns>
	public bool RemoveLexeme(Lexeme lexeme, bool ensureReciprocity)
	{
		if (lexeme == null )
		{
			return false;
		}

		// BinarySearch only works when LexemeList is sorted by the Lexeme comparison. The loaders
		// and AddLexeme re-sort to keep that true. An unsorted list can report a present Lexeme as
		// missing, and then false is returned.
		int index = LexemeList.BinarySearch(lexeme);

		if (index < 0)
		{
			return false;
		}

		LexemeList.RemoveAt(index);

		// Also remove the Lexeme from the Parteme.
		if (lexeme.ParentParteme!=null)
		{
			lexeme.ParentParteme.RemoveLexeme(lexeme);

			// A Parteme may not outlive its last Lexeme. RemoveParteme throws while any remain, so
			// the Lexeme has to be detached first.
			if (!lexeme.ParentParteme.HasLexemes)
			{
				RemoveParteme(lexeme.ParentParteme);
			}

			// The back link is cleared last, because the calls above still need it.
			lexeme.ParentParteme=null;
		}

		// With ensureReciprocity set, the Sense drops its link too. Callers that are already
		// removing from the Sense side pass false to avoid re-entering.
		if (ensureReciprocity && lexeme.Sense != null )
		{
			lexeme.Sense.RemoveLexeme(lexeme, Language);
		}

		return true;
	}

	/// <summary>
	/// Used when adding a new Parteme that needs its ID set in the constructor.
	/// </summary>
	/// <returns></returns>
	public int GetNextPartemeID()
	{
		// Cheap because HighestPartemeID is maintained by AddParteme and RemoveParteme. No list
		// scan is needed.
		return HighestPartemeID+1;
	}

	/// <summary>
	/// Like GetNextPartemeID(), but potentially more expensive in that it requires
	/// looking at all previously defined las... er... Lexemes.
	/// We only use this when we expect the LexemeList to be sorted by ID at all time.
	/// We only need the ID of a Lexeme then, if that Lexeme is new to the system.
	/// </summary>
	/// <returns></returns>
	public int GetNextLexemeID()
	{
		if (LexemeList.Count==0)
		{
			return 1;
		}

		// Lexemes can be appended without passing through AddLexeme, so the last (largest, when
		// sorted) ID is folded into HighestLexemeID before adding 1. An empty list gives 1.
		if (LexemeList[LexemeList.Count-1].ID > HighestLexemeID)
		{
			HighestLexemeID=LexemeList[LexemeList.Count-1].ID;
		}

		return HighestLexemeID+1;
	}

	public Lexeme? GetLexeme(int lexemeID)
	{
		// Use overload that searches only Lexeme.ID as a secondary comparison.
		return LexemeList.BinaryIdSearch<Lexeme>(lexemeID);
	}

	/// <summary>
	/// By design, every Parteme has at least one Lexeme and each Lexeme has one Parteme.
	/// There is no need to index any partemes if you don't need to, since they can be found by
	/// the lemmata index somewhere deep in the modal stucture.
	/// </summary>
	/// <param name="partemeID"></param>
	/// <returns></returns>
	public Parteme? GetParteme(int partemeID)
	{
		// A linear scan, with no ID index. The first loop relies on every Lexeme having a
		// ParentParteme.
		foreach (Lexeme lexeme in LexemeList)
		{
			if (lexeme.ParentParteme!.ID==partemeID)
			{
				return lexeme.ParentParteme;
			}
		}

		// Don't leave Partemes out of the lexeme, they can't be found this way but
		// they're still in the book.
		if (PartemeList!=null)
		{
			foreach (Parteme parteme in PartemeList)
			{
				if (parteme.ID==partemeID)
				{
					return parteme;
				}
			}
		}

		return null;
	}


	public override Token? GetToken(int tokenID)
	{
		return GetParteme(tokenID);
	}

	#endregion

	#region Saving
	/// <summary>
	/// public because of "LexemeBoss.WriteLexToPath(this.Filename); in Setup.cs."
	/// Consider a variation that uses an XmlWriterSettings object inside saveSettings to write
	/// indentation and other preferences.
	/// Consider on writing the XML as gathered from the StringBuilders instead of reading and rewriting everything.
	/// </summary>
	public override void SaveToXML(string path, int version, SerializationContext context)
	{
		XmlWriterSettings settings = context.GetXMLWriterSettings();

		using (XmlWriter xw = XmlWriter.Create(path, settings))
		{
			SaveToXML(xw, version, context);
		}
	}

	public override void SaveToXML(XmlWriter xw, int version, SerializationContext context)
	{
		// Sorting gives a stable alphabetical file order. Otherwise a copy of PartemeList is
		// written, so the loop is not walking the live list.
		bool sortLexes = context.SortPartemes;

		// Do not use any tagBoss keys, this is presumed already included
		// in the other <TagBoss> element.
		bool useKeysForTags = context.UseKeysForTags;
		// Tag keys are written elsewhere, so they are turned off for this element and restored
		// from the saved value at the end.
		context.UseKeysForTags=false;

		// And here we go, like a little tugboat saving the battleship...
		xw.WriteStartElement("Lemmas");

		xw.WriteAttributeString("Storage", context.StorageMethod.ToString());

		if (context.IncludeHighestID)
		{
			xw.WriteAttributeString("HighestPartemeID", HighestPartemeID.ToString());
			xw.WriteAttributeString("HighestLexemeID", HighestLexemeID.ToString());
		}

		// The ISO attribute exists only from version 11, and older readers never see it.
		if ( version>=11 )
		{
			xw.WriteAttributeString("ISO", Language!.ISOName);
		}

		if ( context.UseKeysForTags )
		{
			ParentModel.TagBoss.SaveKeysToXML(xw, context);
		}

		List<Parteme>? parts=null;

		if ( sortLexes )
		{
			// While this method does not use the TST dictionary per se, it returns a complete parteme
			// list that TST stores in an ephemeral object while marched, which saves us the task of doing
			// the march.
			parts=GetAlphabeticPartemeList(false);
		}
		else
		{
			parts=GetPartemeListCopy();
		}

		foreach ( Parteme parteme in parts )
		{
			if (!context.SkipUnflaggedTokens || parteme.IsFlagged)
			{
				if (context.IncludeUnmarkedTokens || parteme.IsMarked)
				{
					parteme.SaveToXML(xw, context);
				}
			}
		}

		xw.WriteEndElement(); // </Lemmas>

		context.UseKeysForTags=useKeysForTags;
	}
	#endregion

	#region Loading
	public override void Load(string path, SerializationContext context)
	{
		if (Path.GetExtension(path).ToLower() == ".xml")
		{
			LoadFromXML(path, context);
		}
		else
		{
			LoadFromBinary(path, 0, context);
		}
	}

	/// <summary>
	/// Read Lexeme file. Use the TagBoss.Keys[] as a lookup for Tag objects.
	/// Also use that TagBoss.Keys[] to set the Count member, since that won't have
	/// the Counts set yet when read in from <TagBoss> element.
	/// We use brute force, ignore namespaces in element node declarations.
	/// <br />
	/// Sometimes brute force isn't good enough. Need to figure out if we are storing
	/// namespaced or non-namespaced elements.
	/// </summary>
	public override void LoadFromXML(string path, SerializationContext context)
	{
		if (!File.Exists(path))
		{
			return;
		}

		XmlTextReader xr = new XmlTextReader(path);
		// A null XmlResolver stops the reader from fetching external entities or DTDs named in the
		// file.
		xr.XmlResolver = null;

		LoadFromXML(xr, context);

		xr.Close();
	}

	/// <summary>
	/// public because of: "LexemeBoss.LoadFromXML(path);"
	/// </summary>
	public void LoadFromXML(XmlTextReader xr, SerializationContext context)
	{
	    ClearPartemeIndexes();

		// IsEmptyElement is read before LoadAttributesFromXML moves the reader onto the
		// attributes, where the value would no longer describe the element.
		bool is_empty=xr.IsEmptyElement;

		// We always clear this first because if the XML has any elements other
		// than Lexemes and TagKeys, then something's wrong. Such thins ought not
		// be in the file.
		ParentModel.TagBoss.ClearKeyDictionary();

		LoadAttributesFromXML(xr, context);

		// The first end element ends the loop. Parteme.LoadFromXML must consume a whole Parteme
		// element, including its own end tag, or loading would stop after the first Parteme.
		while (xr.Read() && !is_empty)
		{
			switch (xr.NodeType)
			{
				case XmlNodeType.Element:

					switch (xr.Name)
					{
						case "Lemmas":
							LoadAttributesFromXML(xr, context);
							break;

						case "Parteme":
						case "P":
							// Node name should be one of the symbols in kPersistentTagKeys.
							AddParteme(Parteme.LoadFromXML(xr, this, context), context.DelayPartemeIndexing);
							break;

						case "Lookup":
						case "L":
							// Everything else must be named after a registered persistent key.
							ParentModel.TagBoss.LoadKeyFromXML(xr);
							break;

						default:
							break;
					}
					break;

				case XmlNodeType.EndElement:
					// Then we're done.
					is_empty=true;
					break;
			}
		}

		// With delayed indexing and no lazy indexing, everything is indexed once after the read,
		// which is cheaper than indexing each Parteme as it arrives.
		if ( context.DelayPartemeIndexing && !ParentModel.PartemeLazyIndexing )
		{
			IndexAllPartemes();
		}

		// This is a good chance to get rid of the unused space in the array.
		LexemeList.TrimExcess();

		// Make sure array is sorted. Do not rely on XML file to contain a sorted list.
		LexemeList.Sort();
	}

	public void LoadAttributesFromXML(XmlTextReader xr, SerializationContext context)
	{
		while (xr.MoveToNextAttribute())
		{
			switch(xr.Name)
			{
				case "ISO":

					string isoName=xr.Value;

					// A loaded Language is checked against the file and never switched, so a file
					// for another language throws rather than mixing words.
					if ( Language == null )
					{
						SetLanguage(isoName);
					}
					else if ( isoName != Language.ISOName )
					{
						// Theoretically possible that other languages could use the same ISO meaning.
						throw new Exception("Language mismatch in LoadFromXML().");
					}

					break;

				case "Storage":
				case "S":
					// Enum.Parse throws on an unknown storage name, so a bad attribute fails the
					// load instead of defaulting.
					context.StorageMethod=(StorageMethodEnum)Enum.Parse(typeof(StorageMethodEnum), xr.Value);
					break;

				case "HighestPartemeID":
				case "HPID":
					// Convert.ToInt32 throws on text that is not a number, or that is out of the
					// int range.
					HighestPartemeID=Convert.ToInt32(xr.Value);
					break;

				case "HLID":
				case "HighestLexemeID":
					HighestLexemeID=Convert.ToInt32(xr.Value);
					break;
			}
		}
	}
	#endregion

	#region Binary
	public override void SaveToBinary(string path, int version, SerializationContext context)
	{
		// Creates a file or overwrites existing.
		FileStream fs = File.Create(path);

		BinaryWriter bw=new BinaryWriter(fs, context.StringEncoding);

		SaveToBinary(bw, version, context);

		bw.Close();
		fs.Close();
	}

	/// <summary>
	/// version 9 introduced IsRare flag in Lexemes.
	/// </summary>
	/// <param name="bw"></param>
	public override void SaveToBinary(BinaryWriter bw, int version, SerializationContext context)
	{
		bool sortLexes=context.SortPartemes;

		// Binary layout, which LoadFromBinary reads in this order: version, ISO name (version 11
		// and up), Parteme count, tag-key flag plus optional keys, the Partemes, and then, from
		// version 17, a flag and an optional body for each of the two inflectors.
		bw.Write(version);

		if ( version >= 11 )
		{
			// Language ISO (culture) name is first read into *.doc.
			bw.Write(Language!.ISOName);
		}

		List<Parteme>? parts=null;

		if ( sortLexes )
		{
			// While this method does not use the TST dictionary per se, it returns a complete parteme
			// list that TST stores in an ephemeral object while marched, which saves us the task of doing
			// the march.
			parts=GetAlphabeticPartemeList(false);
		}
		else
		{
			// Not sure this is better than the TST, but is a lot less memory.
			parts=PartemeList;
		}

		int partemeCount=parts.Count;

		// The reader reads exactly this many Partemes, so the count written must equal the number
		// of Partemes the loop below writes.
		if (context.SkipUnflaggedTokens)
		{
			// Count again.
			partemeCount=0;

			foreach (Parteme parteme in parts)
			{
				if (parteme.IsFlagged)
				{
					partemeCount++;
				}
			}
		}

		bw.Write(partemeCount);

		bw.Write(context.UseKeysForTags);

		if ( context.UseKeysForTags )
		{
			// Write named tags that are used for grammatical analysis &c.
			ParentModel.TagBoss.SaveKeysToBinary(bw, version);
		}

		foreach ( Parteme parteme in parts )
		{
			if (context.IncludeUnflaggedTokens || parteme.IsFlagged)
			{
				parteme.SaveToBinary(bw, version, context);
			}
		}

		if ( version >= 17 )
		{
			// A flag is written even when no inflector follows, so the reader always knows whether
			// to parse one.
			bw.Write( context.IncludeInflectors && HasInflector );

			if ( context.IncludeInflectors && HasInflector )
			{
				Inflector!.SaveToBinary(bw, version, context);
			}

			bw.Write(context.IncludeInflectors && HasPhonologyInflector);

			if ( context.IncludeInflectors && HasPhonologyInflector )
			{
				PhonologyInflector!.SaveToBinary(bw, version, context);
			}
		}
	}

	public override void LoadFromBinary(string path, int minimumVersion, SerializationContext context)
	{
		if (!File.Exists(path))
		{
			return;
		}

		// Open in read-only mode, that way we can share it with other applications even when loaded.
		using (FileStream file=File.OpenRead(path))
		{
			using (BinaryReader br=new BinaryReader(file))
			{
				LoadFromBinary(br, minimumVersion, context);
			}
			// Reader closes Stream automatically.
		}
	}

	/// <summary>
	/// Can't use Language data until after we've read the file.
	/// </summary>
	public override void LoadFromBinary(BinaryReader br, int minimumVersion, SerializationContext context)
	{
	    ClearPartemeIndexes();

		int fileVersion=br.ReadInt32();

		// A file that is too old is logged and skipped. The lists have already been cleared of
		// their indexes and stay as they were.
		if (fileVersion<minimumVersion)
		{
			ParentModel.Logger.LogError("Lexeme file version number {Version} is below minimum.", fileVersion);
			return;
		}

		// Files older than version 11 hold no language name, and are read as en-US.
		string iso="en-US";

		if (fileVersion>=11)
		{
			iso=br.ReadString();
		}

		// This matches the XML path: with no Language set, the file's language is adopted, and any
		// mismatch with the current one throws.
		if ( Language==null )
		{
			SetLanguage(iso);
		}
		else if ( iso != Language.ISOName )
		{
			throw new InvalidOperationException("Language mismatch in LoadFromBinary().");
		}

		int parteme_count=br.ReadInt32();

		bool useKeysForTags = br.ReadBoolean();

		ParentModel.TagBoss.ClearKeyDictionary();

		if ( useKeysForTags )
		{
			// Read named tags that are used for grammatical analysis &c.
			ParentModel.TagBoss.LoadKeysFromBinary(br, fileVersion);
		}

		// Pre-allocate memory in arrays so not to do dynamic reallocation when inserting Tokens.
		LexemeList.Capacity=parteme_count;
		PartemeList.Capacity=parteme_count;

		for (int i=0; i<parteme_count; i++)
		{
			// Words > 0 are parteme IDs.
			Parteme parteme=new Parteme(0, ParentModel);

			parteme.LoadFromBinary(br, fileVersion, this, context);

			AddParteme(parteme, context.DelayPartemeIndexing);
		}

		if ( context.DelayPartemeIndexing && !ParentModel.PartemeLazyIndexing )
		{
			IndexAllPartemes();
		}

		// This is a good chance to get rid of the unused space in the array.
		LexemeList.TrimExcess();

		// Make sure array is sorted. We have been known to include changed XML files.
		LexemeList.Sort();

		if ( fileVersion >= 17)
		{
			if ( br.ReadBoolean() )
			{
				// Each inflector present in the file is read in full even when IncludeInflectors
				// is false, so that the stream stays positioned for whatever follows. It is simply
				// not kept.
				Inflector inflector = new Inflector(Language);

				inflector.LoadFromBinary(br, fileVersion, context);

				if ( context.IncludeInflectors )
				{
					Inflector=inflector;
				}
			}

			if ( br.ReadBoolean() )
			{
				Inflector inflector = new Inflector(Language);

				inflector.IsPhonological = true;

				inflector.LoadFromBinary(br, fileVersion, context);

				if ( context.IncludeInflectors )
				{
					PhonologyInflector=inflector;
				}
			}
		}
	}

	/// <summary>
	/// Used to import new entries and definitions from file for existng entries. This is useful
	/// when you have modified an existing dictionary, and wish to include the changes in a new Rapier install.
	/// <br />
	/// Omits tags listed in Tag parameter.
	/// </summary>
	public override void ImportFromXML(string path, List<Tag>? tagExclusionList, List<Tag>? tagInclusionList, bool onlyMarkedTokens, SerializationContext context)
	{
		if (!File.Exists(path))
		{
			return;
		}

		// Add parteme must be the last step because it invokes an indexing function, so we create a map of
		// thte existing parteme index.
		Dictionary<int, Parteme> myMap = new Dictionary<int, Parteme>();

		foreach ( Parteme parteme in PartemeList )
		{
			myMap[parteme.ID]=parteme;
		}

		Parteme importedParteme;
		Parteme? matchingParteme;

		XmlTextReader xr = new XmlTextReader(path);
		xr.XmlResolver = null;

		while (xr.Read())
		{
			switch (xr.NodeType)
			{
				case XmlNodeType.Element:

					switch (xr.Name)
					{
						case "Parteme":
						case "P":
							// Node name should be one of the symbols in kPersistentTagKeys.
							importedParteme = Parteme.LoadFromXML(xr, this, context);

							matchingParteme=null;

							if ( myMap.TryGetValue(importedParteme.ID, out matchingParteme) )
							{
								// The existing data dont have to be marked to do the import.
								// So if the imported Tokens are marked, the match must also be marked.
								if ( !onlyMarkedTokens || matchingParteme.IsMarked )
								{
									matchingParteme.ImportNewPartemeInfo(importedParteme, tagExclusionList, tagInclusionList, this);
								}
							}

							break;
					}
					break;
			}
		}

		xr.Close();
	}
	#endregion

	#region CopyDictionary and group by voice synthesis
	/// <summary>
	/// Enumerate the PartemeList and returns the Partemes in that order.
	/// </summary>
	/// <returns></returns>
	public List<Parteme> GetPartemeListCopy()
	{
		return new List<Parteme>(PartemeList);
	}

	/// <summary>
	/// Make a list of all the known Partemes.
	/// </summary>
	/// <returns></returns>
	public List< Parteme > GetPartemeListFromDictionary()
	{
		List< Parteme > list = new List< Parteme >();

		// This reads the index, so it returns nothing for Partemes not yet indexed, for example
		// while IsIndexed is false after a delayed load.
		if ( UseStandardDictionary )
		{
			foreach ( KeyValuePair< string, List< Parteme > > keyAndList in _standardDictionary! )
			{
				foreach ( Parteme parteme in keyAndList.Value )
				{
					// Otherwise, we add elements multiple times for every letter.
					if(string.Equals(parteme.Lemma, keyAndList.Key, StringComparison.Ordinal))
					{
						list.Add(parteme);
					}
				}
			}

			return list;
		}

		TstDictionaryEnumerator enumerator = _tstDictionary!.GetEnumerator();

		while (enumerator.MoveNext())
		{
			DictionaryEntry thisDictionaryEntry = enumerator.Current;

			// Prefix-only TST nodes carry no list and are skipped by this type test.
			if (thisDictionaryEntry.Value is List< Parteme > partemeList)
			{
				foreach ( Parteme parteme in partemeList )
				{
					// Same rule for the TST: a Parteme filed under an irregular spelling is
					// skipped, so only its lemma key contributes it.
					if(string.Equals(parteme.Lemma, (string) thisDictionaryEntry.Key, StringComparison.Ordinal))
					{
						list.Add(parteme);
					}
				}
			}
		}

		return list;
	}

	/// <summary>
	/// Unlike the TstDictionary, this only returns the entries. Returns a copy so that
	/// the actual sorter cannot be shuffled by the calling function.
	/// </summary>
	/// <returns></returns>
	public List<Parteme> GetAlphabeticPartemeList(bool useIDForSecondarySort)
	{
		// Any comparison by ID would be irrelevant since nominal sort is
		// order of creation which is usually by index.

		List<Parteme> list;

		// Returns words in arbitrary order.
		if ( UseTSTDictionary)
		{
			// First fetch a copy of the Partemes referenced by the TstDictionary, which sorts
			// them by their lemma and thereby the way we display them in the
			// parteme. Every one of these is also in the LexemeBoss (book),
			// but not all are marked (since the book saves a lot of unmarked
			// Tokens for threading purposes.)
			list=GetPartemeListFromDictionary();
		}
		// Alternatively we can use this, which does the same thing but takes
		// up more memory - the thing would be too big if it had entries for every
		// word in the non-modifiable book!
		else
		{
			// essentially the unabridged dictionary.
			list=GetPartemeListCopy();
		}

		// Now sort them.
		// Note we could do this "in place." Is there any advantage to sorting a list as
		// opposed to a generic?
		list.Sort(
			(Parteme parteme1, Parteme parteme2) =>
			{
				// 1st
				if (parteme1==parteme2)
				{
					return 0;
				}

				// 2nd
				int result=string.Compare(parteme1.Lemma, parteme2.Lemma, StringComparison.Ordinal);

				if (result!=0)
				{
					return result;
				}

				if ( useIDForSecondarySort )
				{
					// 3rd
					if (parteme1.ID<parteme2.ID)
					{
						return -1;
					}
					else if (parteme1.ID>parteme2.ID)
					{
						return 1;
					}
					else
					{
						return -1;
					}
				}
				else
				{
					// 3rd
					result=string.Compare(parteme1.POS.ToString(), parteme2.POS.ToString(), StringComparison.Ordinal);

					if (result!=0)
					{
						return result;
					}

					// 4th
					if (parteme1.Qualifier<parteme2.Qualifier)
					{
						return -1;
					}
					else if (parteme1.Qualifier>parteme2.Qualifier)
					{
						return 1;
					}
					else
					{
						return -1;
					}
				}
			});

		return list;
	}
	#endregion

	#region Intrazonal Links

	/// <summary>
	/// Ensures it is so.
	/// </summary>
	public void ReciprocateLexemeToSenseLinks()
	{
		foreach ( Lexeme lexeme in LexemeList )
		{
			if ( lexeme.Sense != null )
			{
				// Passing false stops the Sense from calling back into the Lexeme, so each link is
				// added once.
				lexeme.Sense.AddLexeme(lexeme, false, Language!);
			}
		}
	}

	/// <summary>
	/// ParentParteme's indexes in LexemeList for Lexeme objects undoubtedly changed when Lexemes
	/// were sorted. Rapier does the rebuilding here to avoid doing it in thread when parsing. This
	/// ensures it is so.
	/// </summary>
	public void ReciprocateLexemeAndPartemeLinks()
	{
		foreach ( Parteme parteme in PartemeList )
		{
			// After LexemeList.Sort the Parteme's Lexeme slots may hold stale objects. Each slot
			// is replaced by the list's own instance with the same ID, and then its back link is
			// set.
			for (int index=0; index<parteme.LexemeCount; index++)
			{
				parteme.Lexemes[index]=GetLexeme(parteme.Lexemes[index].ID)!;

				// Build links between the Parteme and Lexeme.
				if (parteme.Lexemes[index]==null)
				{
					throw new Exception("Missing lexeme during parteme reconstruction");
				}
				else
				{
					parteme.Lexemes[index].ParentParteme=parteme;
				}
			}
		}

		// This is just a sanity check.
		foreach (Lexeme lexeme in LexemeList)
		{
			// Every Lexeme must end up with a real ParentParteme. A placeholder left over means
			// some Lexeme was never claimed by any Parteme.
			if (lexeme.ParentParteme.IsPlaceholder)
			{
				throw new Exception("Missing parteme during lexeme reconstruction");
			}
		}
	}
	#endregion

	#region TST (Ternary Search Tree) Queries
	/// <summary>
	/// Returns list of Partemes upon which the supplied word is an exact match.
	/// If no matching Partemes return null.
	/// </summary>
	/// <param name="word"></param>
	/// <returns></returns>
	public List< Parteme >? GetValidPartemeList(string word)
	{
		// This is faster because, well, there aren't boxes and unboxes for ValueTypes?
		if (UseStandardDictionary)
		{
			List<Parteme>? partemeList=null;

			if ( _standardDictionary!.TryGetValue(word, out partemeList) )
			{
				// Could be null if in test mode without exact string match?
				return partemeList;
			}

			return null;
		}

		TstDictionaryEntry entry = _tstDictionary!.Find(word);

		// Of the possible candidate values, is this the actually complete word.
		// Returns null if not found.
		if ( IsValidEntry(entry) )
		{
			return entry.PartemeList;
		}

		return null;
	}

	/// <summary>
	/// Returns list of Partemes upon the supplied pronunciation is an exact match.
	/// If no matching Partemes return null.
	/// </summary>
	/// <param name="pronunciation"></param>
	/// <returns></returns>
	public List< PartemePhonologyPair >? GetValidPartemePhonologyPairListFromPronunciation(string pronunciation)
	{
		// Only pairs whose pronunciation matches exactly are kept, not every pronunciation of each
		// candidate. The result is null when nothing is indexed under the pronunciation.
		List<Parteme>? partemeList = GetValidPartemeListFromPronunciation(pronunciation);

		if ( partemeList?.Count > 0)
		{
			List<PartemePhonologyPair> pairList = new List<PartemePhonologyPair>();

			foreach(Parteme parteme in partemeList)
			{
				foreach(Phonology phonology in parteme.Phonologies!)
				{
					if ( phonology.Pronunciation == pronunciation )
					{
						pairList.Add(new PartemePhonologyPair(parteme, phonology));
					}
				}
			}

			return pairList;
		}

		return null;
	}

	/// <summary>
	/// Returns list of Partemes upon the supplied pronunciation is an exact match.
	/// If no matching Partemes return null.
	/// </summary>
	/// <param name="pronunciation"></param>
	/// <returns></returns>
	public List< Parteme >? GetValidPartemeListFromPronunciation(string pronunciation)
	{
		List<Parteme>? partemeList;

		if (_phonologyDictionary!.TryGetValue(pronunciation, out partemeList))
		{
			return partemeList;
		}

		return null;
	}

	/// <summary>
	/// Used to test the results returned by GetValidPartemeList(), which returns null
	/// if no exact or partial string match was found in the TstDictionary.
	/// </summary>
	/// <param name="entry"></param>
	/// <returns></returns>
	public bool IsValidEntry(TstDictionaryEntry? entry)
	{
		if (entry!=null && entry.Value!=null && entry.IsKey)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Returns a list of Partemes with this pronunciation and only this pronunciation. As such it
	/// doesn't include Partemes with multiple pronunciations.
	/// </summary>
	/// <param name="pronunciation"></param>
	/// <returns></returns>
	public List< Parteme > GetExactPartemeListFromPronunciation(string pronunciation)
	{
		return GetExactPartemeListFromPronunciation(pronunciation, PartOfSpeech.All, QualifierEnum.Anything);
	}

	/// <summary>
	/// Along with the string we test by Qualifier - so only give those with the POS and to the exclusion of those
	/// with other POS values.
	/// </summary>
	/// <param name="pronunciation"></param>
	/// <param name="pos"></param>
	/// <returns></returns>
	public List< Parteme > GetExactPartemeListFromPronunciation(string pronunciation, PartOfSpeech pos)
	{
		return GetExactPartemeListFromPronunciation(pronunciation, pos, QualifierEnum.Anything);
	}

	/// <summary>
	/// Returns a list of Partemes with this pronunciation and only this pronunciation. As such it
	/// doesn't include Partemes with multiple pronunciations. Along with the string we
	/// test by PartOfSpeech and Qualifier - so only give those with the specified POS and qualifier.
	/// </summary>
	/// <param name="pronunciation"></param>
	/// <param name="pos"></param>
	/// <param name="qualifier"></param>
	/// <returns></returns>
	public List< Parteme > GetExactPartemeListFromPronunciation(string pronunciation, PartOfSpeech pos, QualifierEnum qualifier)
	{
		// Types appropriate to what we are returning, a subset (reduction) of all Partemes that match
		// the string.
		List< Parteme > returnList = new List< Parteme >();

		List<Parteme>? partemeList = GetValidPartemeListFromPronunciation(pronunciation);

		if (partemeList==null)
		{
			return returnList;
		}

		foreach (Parteme parteme in partemeList)
		{
			// We can filter by part of speech, by qualifier or for all values of the either
			if ((pos==PartOfSpeech.All || parteme.MatchesPOS(pos)) && (qualifier==QualifierEnum.Anything || parteme.MatchesQualifier(qualifier)))
			{
				// Only Partemes for which this is a root pronunciation are kept, and each is added
				// once even when indexed under several matching pronunciations.
				if (parteme.IsRootPronunciation(pronunciation) && !returnList.Contains(parteme))
				{
					returnList.Add(parteme);
				}
			}
		}
		return returnList;
	}

	/// <summary>
	/// Returns a list of Partemes that match exactly (not fuzzy or near neighbors).
	/// If no matching Partemes return an empty List.
	/// </summary>
	/// <param name="word"></param>
	/// <returns></returns>
	public List< Parteme > GetExactPartemeList(string word)
	{
		// Types appropriate to what we are returning, a subset (reduction) of all Partemes that match
		// the string.
		List< Parteme > returnList = new List< Parteme >();

		List<Parteme>? partemeList = GetValidPartemeList(word);

		// No exact match, return empty.
		if (partemeList==null)
		{
			return returnList;
		}

		// Omit Partemes that have a valid string part, but invalid string overall.
		foreach (Parteme parteme in partemeList)
		{
			// An ordinal match on the lemma excludes Partemes that are filed under this spelling
			// only as an irregular form.
			if (parteme.Lemma == word)
			{
				returnList.Add(parteme);
			}
		}

		return returnList;
	}

	public Parteme? GetExactParteme(Parteme modelParteme)
	{
		return GetExactParteme(modelParteme.Lemma, modelParteme.POS, modelParteme.Qualifier);
	}

	/// <summary>
	/// Returns every parteme with an identical string.
	/// </summary>
	/// <param name="word"></param>
	/// <returns></returns>
	public Parteme? GetExactParteme(string word)
	{
		return GetExactParteme(word, PartOfSpeech.All, QualifierEnum.Anything);
	}

	/// <summary>
	/// Returns a subset of every parteme with an identical string, whose POS matches that supplied.
	/// </summary>
	/// <param name="word"></param>
	/// <returns></returns>
	public Parteme? GetExactParteme(string word, PartOfSpeech pos)
	{
		return GetExactParteme(word, pos, QualifierEnum.Anything);
	}

	/// <summary>
	/// Returns a subset of every parteme with an identical string, whose POS and Qualifier matches those supplied.
	/// </summary>
	/// <param name="word"></param>
	/// <returns></returns>
	public Parteme? GetExactParteme(string word, PartOfSpeech pos, QualifierEnum qualifier)
	{
		List<Parteme>? localPartemeList = GetValidPartemeList(word);

		if ( localPartemeList == null )
		{
			return null;
		}

		return GetPartemeFromPartemeList(localPartemeList, pos, qualifier, true, word);
	}

	/// <summary>
	/// Difference between GetInexactParteme() and GetExactParteme() is that we look for
	/// parteme whose string is a subset of the parameter word.
	/// </summary>
	/// <param name="word"></param>
	/// <returns></returns>
	public Parteme? GetInexactParteme(string word)
	{
		return GetInexactParteme(word, PartOfSpeech.All, QualifierEnum.Anything);
	}

	/// <summary>
	/// Difference between GetInexactParteme() and GetExactParteme() is that we look for
	/// parteme whose string is a subset of the parameter word.
	/// </summary>
	/// <param name="word"></param>
	/// <returns></returns>
	public Parteme? GetInexactParteme(string word, PartOfSpeech pos)
	{
		return GetInexactParteme(word, pos, QualifierEnum.Anything);
	}

	/// <summary>
	/// Difference between GetInexactParteme() and GetExactParteme() is that we look for
	/// parteme whose string is a subset of the parameter word.
	/// </summary>
	/// <param name="word"></param>
	/// <returns></returns>
	public Parteme? GetInexactParteme(string word, PartOfSpeech pos, QualifierEnum qualifier)
	{
		List<Parteme>? localPartemeList = GetValidPartemeList(word);

		if ( localPartemeList == null )
		{
			return null;
		}

		return GetPartemeFromPartemeList(localPartemeList, pos, qualifier, false, null);
	}

	private Parteme? GetPartemeFromTSTEntry(TstDictionaryEntry entry, PartOfSpeech pos, QualifierEnum qualifier, bool onlyRoot, string? word)
	{
		return GetPartemeFromPartemeList(entry.PartemeList, pos, qualifier, onlyRoot, word);
	}

	private Parteme? GetPartemeFromPartemeList(List<Parteme>? localPartemeList, PartOfSpeech pos, QualifierEnum qualifier, bool onlyRoot, string? word)
	{
		if (localPartemeList == null)
		{
			return null;
		}

		foreach (Parteme parteme in localPartemeList)
		{
			if (parteme.MatchesPOS(pos) && parteme.MatchesQualifier(qualifier))
			{
				string lemma = parteme.Lemma;

				// With onlyRoot false the first POS and qualifier match is returned, even one
				// reached through an irregular spelling.
				if ( !onlyRoot || lemma == word )
				{
					return parteme;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// The list of Partemes returned by this function contains not just matching entries, but those whose entries
	/// are only subsets of those entries.
	/// Instead of making the user call "GetValidPartemeList()" which, for the largest lexicon, could return thousands
	/// of queries. Sometimes you want to know a partial list.
	///
	/// Essentially a sloppy greedy implementation of TST.
	/// </summary>
	/// <param name="word"></param>
	///	<returns></returns>
	public List<Parteme>? GetInexactPartemeList(string word)
	{
		return GetValidPartemeList(word);
	}

	/// <summary>
	/// Uses TstDictionary.PrefixMatch(), which returns every word containing the string.
	/// </summary>
	/// <param name="stem"></param>
	/// <returns></returns>
	public List<Parteme> GetInexactPartemeListFromStem(string stem)
	{
		if (!UseTSTDictionary)
		{
			throw new Exception("Method unavailable without TST dictionary.");
		}

		List< Parteme > returnList = new List< Parteme >();

		// It is important to note that the .PrefixMatch() function call may return null if the
		// string supplied is less than the required minimum search size.
		foreach ( DictionaryEntry thisDictionaryEntry in _tstDictionary!.PrefixMatch(stem))
		{
			foreach (Parteme parteme in (List<Parteme>)thisDictionaryEntry.Value!)
			{
				returnList.Add(parteme);
			}
		}

		return returnList;
	}

	/// <summary>
	/// Run a query on a term against the SpellTree (actually a TST, or Ternary Search Tree) and return a sorted
	/// list of how "close" the search term is to the real words in the dictionary.
	/// The searchword argument is a word for which we want a suggestion. distance is a value between 0 and
	/// MAX_STRING_LENGTH that sets how close together the characters of two words have to be to be considered
	/// a suggestion: the most letters inserted, deleted or replaced, so a higher number gives less similar words.
	///
	/// Because it is often doubtful if a word is valid or not, spelling services should be able to suggest
	/// alternative spellings when such a case occurs.
	/// </summary>
	/// <returns></returns>
	public List<string> GetWordListFromNeighbors(string word, int distance)
	{
		if (!UseTSTDictionary)
		{
			throw new Exception("Method unavailable without TST dictionary.");
		}

		List<string> suggestedWordList=new List<string>();

		// This is TstDictionary::NearNeighbors().
		foreach ( DictionaryEntry thisDictionaryEntry in _tstDictionary!.NearNeighbors(word, distance))
		{
			// A word reached through several entries is listed once.
			if ( ! suggestedWordList.Contains((string)thisDictionaryEntry.Key) )
			{
				suggestedWordList.Add((string)thisDictionaryEntry.Key);
			}
		}

		return suggestedWordList;
	}

	/// <summary>
	/// I'm not sure the suggestion service ever worked. Finding near neighbors results in the inflection routine
	/// getting confused. Use this method to get appropriate inflected suggestions.
	/// </summary>
	/// <param name="word"></param>
	/// <param name="distance"></param>
	/// <returns></returns>
	public List<string> GetInflectedWordListFromNeighbors(string word, int distance)
	{
		if (!UseTSTDictionary)
		{
			throw new Exception("Method unavailable without TST dictionary.");
		}

		List<string> suggestedWordList=new List<string>();

		// With no inflector there is no way to find roots, so the list stays empty.
		if (!HasInflector)
		{
			return suggestedWordList;
		}

		//Loop over them and test for .isValidEntry()
		List<Morph> morphList = Inflector!.GetMatchingInflectionList(word, VerifyInflectionRootCasually, GetIrregularRoot)!;

		if (morphList==null || morphList.Count==0)
		{
			return suggestedWordList;
		}

		foreach (Morph m in morphList)
		{
			// Check that the POS matches.
			PartOfSpeech pos = CultureBoss.POSFromVariant(m.Inflection.RootPOS);

			foreach ( DictionaryEntry thisDictionaryEntry in _tstDictionary!.NearNeighbors(m.MorphedWord, distance))
			{
				foreach ( Parteme parteme in (List<Parteme>)thisDictionaryEntry.Value! )
				{
					// Only neighbours with the same POS as the inflection's root are re-inflected,
					// so each suggestion keeps the word's grammatical form.
					if (parteme.POS==pos)
					{
						string? result=InflectRoot(parteme.Lemma, m.Inflection.RootPOS, m.Inflection.InflectedPOS);

						if (!string.IsNullOrEmpty(result) && !suggestedWordList.Contains(result))
						{
							suggestedWordList.Add(result);
						}
					}
				}
			}
		}

		return suggestedWordList;
	}
	#endregion

	#region Inflection Code
	/// <summary>
	/// Returns every inflection but no irregulars, uses the rules and affixes rather than querying the words directly.
	/// </summary>
	/// <param name="parteme"></param>
	/// <returns></returns>
	public List<string> GetAllInflectedForms(Parteme parteme)
	{
		List<string> wordList = new List<string>();

		// The lemma itself always comes first, even when nothing else can be produced.
		wordList.Add(parteme.Lemma);

		if (CultureBoss.IsPartOfSpeechInflectable(parteme.POS))
		{
			string partOfSpeech = CultureBoss.BaseVariantOf(parteme.POS)!;

			if (!HasInflector)
			{
				return wordList;
			}

			foreach (Inflection inflection in Inflector!.InflectionList)
			{
				List<string>? result = new List<string>();

				if (inflection.RootPOS == partOfSpeech)
				{
					result = GetInflectedWordList(parteme, partOfSpeech, inflection.InflectedPOS);
				}
				else if (inflection.TargetPOS == partOfSpeech && inflection.IsReversible)
				{
					result= GetInflectedWordList(parteme, partOfSpeech, inflection.InflectedPOS);
				}

				if (result!=null && result.Count>0)
				{
					foreach (string word in result)
					{
						if ( !wordList.Contains(word) )
						{
							wordList.Add(word);
						}
					}
				}
			}
		}

		return wordList;
	}

	/// <summary>
	/// Same as calling Inflector.GetInflection(parteme, irregularNameStr).
	/// This is the same as GetAllInflectedForms() but inculdes the original forms of the root with inflected forms.
	///
	/// How is inflected form with parenthesis marks dealt with? Needs to be excluded, right?
	///
	/// What is a Irregular? Has InflectedWord and InflectionPath. The Inflection path might look like this: pl v
	/// what does that mean, plural of a verb? So you get: 'chided'. Question: does the Irregular want a string that
	/// doesn't exist or just the path to an inflection? If you have the inflection you can test for its existence.
	/// </summary>
	/// <param name="parteme"></param>
	/// <returns></returns>
	public List< Irregular > GetAllInflectedFormsAsIrregulars(Parteme parteme, bool includeDisallowed = true)
	{
		List < Irregular > irregularList = new List< Irregular >();

		// The first entry, with a null inflection type, stands for the bare lemma.
		irregularList.Add(new Irregular(null, parteme.Lemma));

		// If this is a conjugatable part of speech ( remember, zero or more null objects per sentence )... Note that conjugation is different from inflection. Conjugation
		// potentially changes the nature of the part of speech - changing the indicative verb to an imperative mood for example.
		if (CultureBoss.IsPartOfSpeechInflectable(parteme.POS))
		{
			// Phrase is the infinitive.
			// Otherwise responds with 'to'.
			// otherwise the Partemo for 'the' can't be parsed!
			string partOfSpeech = CultureBoss.BaseVariantOf(parteme.POS)!;

			// Causes the process of simpaltic to fail silently.
			if (!HasInflector)
			{
				return irregularList;
			}

			// Iterate through possible inflections from the inflections database.
			// and figure out which ones are of the primary pos
			foreach (Inflection inflection in Inflector!.InflectionList)
			{
				// Only true inflections of this base POS are kept, so the reversible branch below
				// is never reached in this loop.
				if (inflection.RootPOS != partOfSpeech || !inflection.IsInflection)
				{
					continue;
				}

				// These are not markings per object are they?
				// If you change a suffix to a suffix on an irregular verb, do these
				// cases still hold?
				// GetInflection() (not to be confused with GetAllInflections(), which
				// returns a list of Inflection objects), returns a
				// transformed string. Pass the root (searchParteme.Lemma), Inflection.RootPOS,
				// and the Inflection.InflectedPOS.
				List<string>? result = new List<string>();

				if (inflection.RootPOS == partOfSpeech)
				{
					result = GetInflectedWordList(parteme, partOfSpeech, inflection.InflectedPOS);
				}
				else if (inflection.TargetPOS == partOfSpeech && inflection.IsReversible)
				{
					result= GetInflectedWordList(parteme, partOfSpeech, inflection.InflectedPOS);
				}

				if ( result != null && result.Count > 0 )
				{
					foreach ( string irregular in result )
					{
						irregularList.Add(new Irregular(inflection.InflectedPOS, irregular));
					}
				}
				// GetInflection() returns null Tag for inflection when either there is no
				// matchiung root word for that inflection or a value is not defined for that inflection
				// in the database file.
				else
				{
					// Would we want to do this even when a value does exist? yes, so you
					// can drill into the log file and find all untested inflections. From there you can fill
					// the appropriate values in the Inflection.TestShape constructor.
					//
					// Note: it *is* appropriate for the first condition to be written. In the Fragmentor class
					// in the Parteme.cs file we encapsulte the notion of a noun in its numerous inflections
					// such as Plural and LeftPossPlural, etc. A noun left that isn't qualified isn't a noun eryt.
					if ( includeDisallowed )
					{
						// When includeDisallowed is set, "@" marks an inflection that yields no
						// form, so the caller can see every slot of the paradigm.
						irregularList.Add(new Irregular( inflection.InflectedPOS, "@" ));
					}
				}
			}
		}

		return irregularList;
	}

	/// <summary>
	/// Given a base word, returns a grouped List< string? > of all the inflections.
	/// </summary>
	/// <param name="word"></param>
	/// <returns></returns>
	public List<string> GetAllInflectedForms(string word)
	{
		List<string> result = new List<string>();

		List<Parteme> wordPartemeList = GetRootPartemeList(word, false);

		if ( wordPartemeList == null || wordPartemeList.Count==0 )
		{
			return result;
		}

		foreach (Parteme parteme in wordPartemeList)
		{
			foreach (string forme in GetAllInflectedForms(parteme))
			{
				// The input word is left out of its own list.
				if (forme != word && !result.Contains(forme))
				{
					result.Add(forme);
				}
			}
		}

		return result;
	}

	/// <summary>
	/// Similar to GetAllInflectedForms(string) but uses phonology instead of orthography.
	/// </summary>
	/// <param name="word"></param>
	/// <returns></returns>
	public List<Phonology> GetAllPhonologies(string word)
	{
		List<Phonology> items=new List<Phonology>();

		List< Parteme > wordPartemeList = GetRootPartemeList(word, false);

		// Essentially the way to think about these results is that they should yield Phorms in the end.
		foreach (Parteme parteme in wordPartemeList)
		{
			// Meaning didn't reach the interpreter but phonology of the Form should be synonymous.
			if (!parteme.HasPhonologies)
			{
				continue;
			}

			string? partOfSpeech=CultureBoss.BaseVariantOf(parteme.POS);

			foreach (Phonology phonology in parteme.Phonologies!)
			{
				Phonology? interpretableObject=null;

				if ( phonology.InflectionType == null )
				{
					// An uninflected pronunciation counts when the lemma matches the word without
					// regard to case.
					if (parteme.Lemma.ToLower()==word.ToLower())
					{
						interpretableObject=phonology;
					}
				}
				else
				{
					if (partOfSpeech != null)
					{
						List<string>? vieups = GetInflectedWordList(parteme, partOfSpeech, phonology.InflectionType);

						foreach ( string vieup in vieups ?? new List<string>() )
						{
							if ( vieup == word  )
							{
								interpretableObject=phonology;
								break;
							}
						}
					}
				}

				// Should be non null and a match.
				if ( interpretableObject!=null )
				{
					bool match=false;

					if (items != null)
					{
						// Also sometimes be redundant for other means.
						foreach (Phonology item in items)
						{
							// Duplicates are pronunciations that agree on text, emphasis and
							// Lexeme. Only the first one found is kept.
							if ( item.Pronunciation == interpretableObject.Pronunciation
							     && item.Emphasis == interpretableObject.Emphasis
							     && item.Lexeme == interpretableObject.Lexeme )
							{
								match=true;
								break;
							}
						}
					}

					// Add non duplicates.
					if (!match)
					{
						items!.Add(interpretableObject);
					}
				}
			}
		}

		return items!;
	}
	#endregion

	#region TagKey stuff
	/// <summary>
	/// There are persistent Tag keys that are defined in .cfg files in the data directory.
	/// This iterates the index *of our local Parteme index!* and returns a nominal
	/// C# List<Tag> - which requires casting back to a List< Parteme > if you want the
	/// semantic value of the list.
	/// </summary>
	/// <param name="tag"></param>
	/// <returns></returns>
	public List<Parteme> GetPartemeListFromTag(Tag tag)
	{
		// Note this is different than GetAllTaggedObjects, which returns null and not
		// the empty set when it is empty.
		object[]? parteme_list = tag.TagCore.GetTaggedObjectsOfType(TagReferenceType.Parteme);

		List<Parteme> parteme_exact_list=new List<Parteme>(parteme_list?.Length ?? 0);

		if (parteme_list!=null)
		{
			foreach (Parteme parteme in parteme_list)
			{
				parteme_exact_list.Add(parteme);
			}
		}

		return parteme_exact_list;
	}
	#endregion

	#region GetInflection Methods
	/// <summary>
	/// Given a root word and the POS's of the root word and the target word, return the target word by
	/// seeing if the root parteme exists in the tree.
	/// Used by the SpellCheck development.
	/// </summary>
	/// <param name="root"></param>
	/// <param name="rootPOS"></param>
	/// <param name="inflectedPOS"></param>
	/// <returns></returns>
	public string? InflectRoot(string root, string rootPOS, string inflectedPOS)
	{
		PartOfSpeech pos = CultureBoss.POSFromVariant(rootPOS);

		if (pos == PartOfSpeech.Unknown)
		{
			return null;
		}

		Parteme? parteme = GetExactParteme(root, pos);

		if (parteme == null)
		{
			return null;
		}

		return GetInflectedWord(parteme, rootPOS, inflectedPOS);
	}

	/// <summary>
	/// Given a known Parteme, return the inflected form.
	/// If irregular data are available that are those returned instead.
	/// </summary>
	/// <param name="parteme"></param>
	/// <returns></returns>
	public string? GetInflectedWord(Parteme parteme, string rootPOS, string inflectedPOS)
	{
		List<string>? list = GetInflectedWordList(parteme, rootPOS, inflectedPOS);

		if (list == null || list.Count == 0)
		{
			return null;
		}

		// There is always at least one, often more than that.
		return list[0];
	}

	/// <summary>
	/// Note this can cause mutual recursion for compound inflections.
	/// </summary>
	/// <param name="parteme"></param>
	/// <param name="rootPOS"></param>
	/// <param name="inflectedPOS"></param>
	/// <returns></returns>
	public List<string>? GetInflectedWordList(Parteme parteme, string rootPOS, string inflectedPOS)
	{
		List<string> results = new List<string>();

		if (Inflector==null)
		{
			return results;
		}

		Inflection? inflection=Inflector.GetInflection(rootPOS, inflectedPOS);

		if ( inflection == null )
		{
			return results;
		}

		List<Irregular>? irregulars=parteme.GetIrregularList(inflectedPOS);

		// Recorded irregular forms win over the rules. The rule path runs only when the Parteme
		// has none for this inflection.
		if ( irregulars == null || irregulars.Count == 0 )
		{
			// A composite inflection is applied in two steps. The first sub-inflection's form is
			// found, recursively, and then the second is applied to it. Either step failing gives
			// null.
			if ( inflection.IsComposite )
			{
				string? s1=GetInflectedWord(parteme, rootPOS, inflection.InflectionList[0].InflectedPOS);

				if (string.IsNullOrEmpty(s1))
				{
					return null;
				}

				string? inflectedWord=Inflector.InflectRoot(s1, inflection.InflectionList[1]);

				if (string.IsNullOrEmpty(inflectedWord))
				{
					return null;
				}

				results.Add(inflectedWord);

				return results;
			}

			string? absoluteInflectedWord=Inflector.InflectRoot(parteme, rootPOS, inflectedPOS);

			if (string.IsNullOrEmpty(absoluteInflectedWord))
			{
				return null;
			}

			results.Add(absoluteInflectedWord);

			return results;
		}

		// A leading disallowed irregular means the inflection does not exist for this word. That
		// gives null, which differs from the empty list returned when there is no inflector or no
		// such inflection.
		if (irregulars[0].IsDisallowed)
		{
			return null;
		}

		foreach (Irregular irregular in irregulars)
		{
			if (!results.Contains(irregular.InflectedWord))
			{
				results.Add(irregular.InflectedWord);
			}
		}

		return results;
	}

	#region Phonology Inflections
	public Phonology? GetInflectedPhonology(Parteme parteme, string rootPOS, string inflectedPOS)
	{
		return GetInflectedPhonology(parteme, null, rootPOS, inflectedPOS);
	}

	public Phonology? GetInflectedPhonology(Parteme parteme, Lexeme? lexeme, string rootPOS, string inflectedPOS)
	{
		if (!parteme.HasPhonologies)
		{
			return null;
		}

		// Default behavior, see if the Parteme has a recorded alternative pronunciation for this lexeme and inflection.
		// Will return null if inflection is rote.
		// Should not include caputuring periphrastics in the phonology file.
		Phonology? phonology = parteme.GetLiteralPhonology(inflectedPOS, lexeme);

		if (phonology!=null)
		{
			return phonology;
		}


		// Is the inflection forbidden? ...should return early.
		// This is where we used to disallow second person tenses, but not irregulars.
		if ( parteme.GetLiteralIrregular(inflectedPOS) != null )
		{
			return null;
		}

		// ~inflection means we might be dealing with an irregular or an impossible state.

		// ...if the word doesn't inflect, ( !inflect ) is the same as ( inflect == null).
		// That is, if the phonology as well as the orthography cannot be further
		// inflected, it has no base phonology for the argument inflection. Return null.
		// ...no point in going through the Inflector.InflectRoot process if no orthological inflection
		// exists in the first place.
		if (GetInflectedWord(parteme, rootPOS, inflectedPOS) == null)
		{
			return null;
		}

		// Is the inflection irregular? ...try literal == null, look to see what the root form is.
		// Check for root; this returns the base Phonology for any literal Phonology.
		// If we find a literal Phonology, it is the root, and it has no inflection type.
		Phonology? root=parteme.GetLiteralPhonology(null);

		// ...Phonology has no base phonology for argument Lexeme and inflection really.
		if (root ==null)
		{
			return null;
		}

		// ...else retrieve base inflection from PhonologyInflector.
		// This is an uninflected lexeme; that is the orthology has a pronunciation can be puzzled out -
		// so so long as it conforms to rules for that word class.
		if ( PhonologyInflector!=null )
		{
            phonology=PhonologyInflector.InflectRoot(root, rootPOS, inflectedPOS);
		}
		// ...if we are during simpaltic parsing this isn't set yet.
		else
		{
			return root.GetInflectedPhonology(inflectedPOS);
		}

		return phonology;
	}

	public List<Phonology>? GetInflectedPhonologyList(Parteme parteme, string rootPOS, string inflectedPOS)
	{
		return GetInflectedPhonologyList(parteme, null, rootPOS, inflectedPOS);
	}

	public List<Phonology>? GetInflectedPhonologyList(Parteme parteme, Lexeme? lexeme, string rootPOS, string inflectedPOS)
	{
		List<Phonology> list = new List<Phonology>();

		if (!parteme.HasPhonologies)
		{
			return list;
		}

		// Default behavior, see if the Parteme has a recorded alternative pronunciation for this lexeme and inflection.
		// Will return null if inflection is rote.
		// Should not include caputuring periphrastics in the phonology file.
		list = parteme.GetLiteralPhonologyList(inflectedPOS, lexeme);

		if (list.Count>0)
		{
			return list;
		}


		// Is the inflection forbidden? ...should return early.
		// This is where we used to disallow second person tenses, but not irregulars.
		if ( parteme.GetLiteralIrregular(inflectedPOS) != null )
		{
			return list;
		}

		// Is the inflection irregular? ...try literal == null, look to see what the root form is.
		// Check for root; this returns the base Phonology for any literal Phonology.
		// If we find a literal Phonology, it is the root, and it has no inflection type.
		List<Phonology>? rootList=parteme.GetLiteralPhonologyList(null, lexeme);

		// ...Phonology has no base phonology for argument Lexeme and inflection really.
		if (rootList == null || rootList.Count == 0 )
		{
			return list;
		}

		foreach (Phonology root in rootList)
		{
			// ...else retrieve base inflection from PhonologyInflector.
			// This is an uninflected lexeme; that is the orthology has a pronunciation can be puzzled out -
			// so so long as it conforms to rules for that word class.
			Phonology? phonology = root.GetInflectedPhonology(inflectedPOS);

			if ( phonology != null )
			{
				list.Add(phonology);
			}
		}

		return list;
	}

	public List<Phonology> GetAllInflectedPhonologies(Parteme parteme)
	{
		List<Phonology> phonologies = new List<Phonology>();

		if (!parteme.HasPhonologies)
		{
			return phonologies;
		}

		List<Phonology> forms = parteme.GetLiteralPhonologyList(null)!;

		phonologies.AddRange(forms);

		// If this is a conjugatable part of speech ( remember, zero or more null objects per sentence )... Note that conjugation is different from inflection. Conjugation
		// potentially changes the nature of the part of speech - changing the indicative verb to an imperative mood for example.
		if (CultureBoss.IsPartOfSpeechInflectable(parteme.POS))
		{
			// Phrase is the infinitive.
			// Otherwise responds with 'to'.
			// otherwise the Partemo for 'the' can't be parsed!
			string partOfSpeech=CultureBoss.BaseVariantOf(parteme.POS)!;

			// Causes the process of simpaltic to fail silently.
			if (!HasInflector)
			{
				return phonologies;
			}

			// Iterate through possible inflections from the inflections database.
			// and figure out which ones are of the primary pos
			foreach (Inflection inflection in Inflector!.InflectionList)
			{
				string? inflectedPOS=null;

				// Unlike the spelling version, this keys on the inflection's source and target
				// POS.
				if (inflection.SourcePOS==partOfSpeech)
				{
					inflectedPOS=inflection.TargetPOS;

					List<Phonology> inflectedForms = GetInflectedPhonologyList(parteme, partOfSpeech, inflectedPOS)!;

					if ( inflectedForms.Count > 0 )
					{
						phonologies.AddRange(inflectedForms);
					}
				}
			}
		}

		return phonologies;
	}

	#endregion

	/// <summary>
	/// Inflects a multi-word phrase (English only): the last word for nouns, the first word for verbs.
	/// Returns null when the phrase cannot be inflected.
	/// </summary>
	/// <param name="wordPhrase"></param>
	/// <param name="targetPOS"></param>
	/// <returns></returns>
	public string? GetInflectedWordPhrase(string wordPhrase, string targetPOS)
	{
		if (!Language!.IsEnglish)
		{
			return null;
		}

		int firstSpace = wordPhrase.IndexOf(' ');

		// A phrase that starts with a space gives null. With no space at all, splitting yields one
		// word and the length check below returns null.
		if (firstSpace == 0)
		{
			return null;
		}

		PartOfSpeech pos = CultureBoss.POSFromVariant(targetPOS);

		string[] words = wordPhrase.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

		if (words.Length < 2)
		{
			return null;
		}

		if (pos == PartOfSpeech.Noun)
		{
			// Nouns inflect on the head word at the end of the phrase.
			List<Parteme> headList = GetRootPartemeList(words[words.Length - 1], false);

			if (headList == null || headList.Count == 0)
			{
				return null;
			}

			foreach (Parteme parteme in headList)
			{
				if (parteme.POS == PartOfSpeech.Noun || parteme.POS == PartOfSpeech.ProperNoun)
				{
					int lastSpace = wordPhrase.LastIndexOf(' ');
					string? partOfSpeech = CultureBoss.BaseVariantOf(pos);

					if (partOfSpeech == targetPOS)
					{
						// The noun head is replaced, and everything up to the last space is kept.
						// For "apple tree" and a plural target this gives "apple " plus the
						// inflected head.
						return wordPhrase.Substring(0, lastSpace + 1) + parteme.Lemma;
					}

					string? inflected = GetInflectedWord(parteme, partOfSpeech!, targetPOS);

					if (!string.IsNullOrEmpty(inflected))
					{
						return wordPhrase.Substring(0, lastSpace + 1) + inflected;
					}
				}
			}
		}
		else if (pos == PartOfSpeech.Verb)
		{
			// Verbs inflect on the first word of the phrase.
			List<Parteme> headList = GetRootPartemeList(words[0], false);

			if (headList == null || headList.Count == 0)
			{
				return null;
			}

			foreach (Parteme parteme in headList)
			{
				if (parteme.POS == PartOfSpeech.Verb)
				{
					string? partOfSpeech = CultureBoss.BaseVariantOf(pos);

					if (partOfSpeech == targetPOS)
					{
						// The verb head is replaced, and the rest from the first space on is kept.
						// For "look after" and a past target this gives the inflected "look" plus
						// " after".
						return parteme.Lemma + wordPhrase.Substring(firstSpace);
					}

					string? inflected = GetInflectedWord(parteme, partOfSpeech!, targetPOS);

					if (!string.IsNullOrEmpty(inflected))
					{
						return inflected + wordPhrase.Substring(firstSpace);
					}
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Finds the roots of the word and returns its form for the target part of speech.
	/// Among several candidate roots the most frequent one wins; on a tie one with Lexemes,
	/// then a canonical one, is preferred.
	/// </summary>
	/// <param name="word"></param>
	/// <param name="targetPOS"></param>
	/// <returns></returns>
	public string? GetInflectedWord(string word, string targetPOS)
	{
		List<Parteme> rootList = GetRootPartemeList(word, false);

		if (rootList == null || rootList.Count == 0)
		{
			return null;
		}

		PartOfSpeech pos = CultureBoss.POSFromVariant(targetPOS);

		Parteme? best = null;
		string? result = null;

		foreach (Parteme parteme in rootList)
		{
			if (parteme.POS != pos)
			{
				continue;
			}

			// The most frequent Parteme wins. On equal frequency one with Lexemes beats one
			// without, and among those a canonical one wins. A candidate that cannot be inflected
			// leaves the previous best in place.
			bool preferred = best == null
				|| parteme.Frequency > best.Frequency
				|| (parteme.Frequency == best.Frequency
					&& (parteme.HasLexemes || !best.HasLexemes)
					&& (parteme.HasLexemes != best.HasLexemes || parteme.IsCanonical || !best.IsCanonical));

			if (!preferred)
			{
				continue;
			}

			string? partOfSpeech = CultureBoss.BaseVariantOf(pos);

			if (partOfSpeech == targetPOS)
			{
				best = parteme;
				result = parteme.Lemma;
			}
			else
			{
				string? inflected = GetInflectedWord(parteme, partOfSpeech!, targetPOS);

				if (!string.IsNullOrEmpty(inflected))
				{
					best = parteme;
					result = inflected;
				}
			}
		}

		return result;
	}
	#endregion

	#region Inflection and Stemming Methods
	/// <summary>
	/// Finds the shortest casually matched root of the word (when findBlindRoot is set) and inflects it
	/// to the target part of speech; otherwise inflects the word itself.
	/// </summary>
	/// <param name="word"></param>
	/// <param name="targetPOS"></param>
	/// <param name="findBlindRoot"></param>
	/// <returns>modifed root word that is the partially inflected, ex parm.'buta' return p.'butum'</returns>
	public Morph? GetWillfullyBlindInflectedWordMorph(string word, string targetPOS, bool findBlindRoot)
	{
		// Returns "noun*" string if targetPOS==null.
		// partOfSpeech can be null.
		PartOfSpeech pos = CultureBoss.POSFromVariant(targetPOS);

		string partOfSpeech=CultureBoss.BaseVariantOf(pos)!;

		if ( findBlindRoot )
		{
			// Casual matching accepts roots that are not in the word list, so the shortest
			// candidate becomes a blind guess at the root.
			List<Morph> rootList = GetCasualRootInflectionList(word);
			Morph? shortest = null;

			foreach ( Morph root in rootList )
			{
				if ( root.Inflection.RootPOS == partOfSpeech )
				{
					if ( shortest == null || root.MorphedWord.Length < shortest.MorphedWord.Length )
					{
						shortest = root;
					}
				}
			}

			if ( shortest != null )
			{
				if ( partOfSpeech == targetPOS )
				{
					return shortest;
				}

				Parteme root = new Parteme(1, ParentModel);
				root.SafetyLabel=shortest.MorphedWord;
				root.POS=pos;

				Affix? iAffix = shortest.Affix;

				if ( iAffix != null && iAffix.HasQualifier )
				{
					root.Qualifier=iAffix.Qualifier;
				}

				if ( HasInflector )
				{
					string? inflected=Inflector!.InflectRoot(root, partOfSpeech, targetPOS, out Affix? affix);

					if (!string.IsNullOrEmpty(inflected))
					{
						return new Morph(affix!.ParentInflection, affix, word, inflected);
					}
				}
			}
		}

		// The unlisted Parteme is only a carrier for the spelling and POS and is never added to
		// the book.
		Parteme myParteme =new Parteme(1, null);
		myParteme.SafetyLabel=word;
		myParteme.POS=pos;

		// This var must become null for expression "if (affix.HasQualifier) - because we don't know anything about the Qualifier",
		// and the default for the Parteme constructor is QualifierEnum.None.
		myParteme.Qualifier=QualifierEnum.Grouped;

		if ( HasInflector )
		{
			string? inflected=Inflector!.InflectRoot(myParteme, partOfSpeech, targetPOS, out Affix? affix);

			if (!string.IsNullOrEmpty(inflected))
			{
				return new Morph(affix!.ParentInflection, affix, word, inflected);
			}
		}

		// Inflection unknown.
		return null;
	}

	/// <summary>
	/// Difference between "Unknown inflection" and NULL? "Known inflection" (empty string) versus returning empty string.
	/// Use GetWillfullyBlindInflectedWordMorph() to get the Inflection object.
	/// </summary>
	/// <param name="word"></param>
	/// <param name="targetPOS"></param>
	/// <returns></returns>
	public string? GetBlindlyInflectedWord(string word, string targetPOS, bool findBlindRoot)
	{
		PartOfSpeech pos = CultureBoss.POSFromVariant(targetPOS);

		// If key is established, return empty.
		List<Parteme> wordPartemeList = GetRootPartemeList(word, false);

		// A word that is already known, as a lemma or a regular inflection, returns an empty
		// string. That is distinct from null, which means the word could not be inflected.
		if ( wordPartemeList != null && wordPartemeList.Count > 0 )
		{
			return string.Empty;
		}

		string partOfSpeech=CultureBoss.BaseVariantOf(pos)!;

		if ( findBlindRoot )
		{
			List<Morph> rootList = GetCasualRootInflectionList(word);

			foreach (Morph root in rootList)
			{
				if (root.Inflection.RootPOS == partOfSpeech)
				{
					// A root identical to the word is skipped. If another root shows the word is
					// already in the target form, it is returned unchanged.
					if ( root.MorphedWord == word  )
					{
						continue;
					}

					if ( root.Inflection.InflectedPOS == targetPOS )
					{
						return word;
					}
				}
			}

			Morph? shortest = null;

			foreach (Morph root in rootList)
			{
				if (root.Inflection.RootPOS==partOfSpeech)
				{
					if (shortest==null || root.MorphedWord.Length<shortest.MorphedWord.Length)
					{
						shortest=root;
					}
				}
			}

			if (shortest!=null)
			{
				if ( partOfSpeech == targetPOS )
				{
					return shortest.MorphedWord;
				}

				Parteme root=new Parteme(1, ParentModel);
				root.SafetyLabel=shortest.MorphedWord;
				root.POS=pos;

				Affix? iAffix = shortest.Affix;

				if ( iAffix!=null && iAffix.HasQualifier )
				{
					root.Qualifier=iAffix.Qualifier;
				}

				string? inflected=GetInflectedWord(root, partOfSpeech, targetPOS);

				if ( !string.IsNullOrEmpty(inflected) )
				{
					return inflected;
				}
			}
		}

		Parteme realParteme=new Parteme(1, null);
		realParteme.SafetyLabel=word;
		realParteme.POS=pos;
		realParteme.Qualifier=QualifierEnum.Grouped;

		return GetInflectedWord(realParteme, partOfSpeech, targetPOS);
	}
	#endregion

	#region Root Lookup
	public bool IsKnownWord(string word)
	{
		return IsKnownWord(word, PartOfSpeech.All, QualifierEnum.Anything);
	}

	public bool IsKnownWord(string word, PartOfSpeech targetPOS)
	{
		return IsKnownWord(word, targetPOS, QualifierEnum.Anything);
	}

	/// <summary>
	/// True when the word is a known lemma, or an inflection of a known lemma, that matches the POS and qualifier.
	/// </summary>
	public bool IsKnownWord(string word, PartOfSpeech targetPOS, QualifierEnum qualifier)
	{
		List<Parteme>? partemeList = GetValidPartemeList(word);

		if (partemeList != null)
		{
			foreach (Parteme parteme in partemeList)
			{
				if (parteme.MatchesPOS(targetPOS) && parteme.MatchesQualifier(qualifier))
				{
					return true;
				}
			}
		}

		if (!HasInflector)
		{
			return false;
		}

		List<Morph>? morphList = Inflector!.GetMatchingInflectionList(word, VerifyInflectionRoot, GetIrregularRoot);

		if (morphList == null || morphList.Count == 0)
		{
			return false;
		}

		foreach (Morph morph in morphList)
		{
			Parteme? root = GetPartemeFromInflection(morph.Inflection, morph.Affix, morph.MorphedWord);

			// A root is accepted only when regenerating its forms gives this exact word back,
			// which rules out false stem matches.
			if (root != null && root.MatchesPOS(targetPOS) && root.MatchesQualifier(qualifier) && GetAllInflectedForms(root).Contains(word))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Returns the lemma of the Parteme that lists the word as its irregular form for the inflection.
	/// </summary>
	public string? GetIrregularRoot(string inflectedWord, Inflection inflection)
	{
		List<Parteme>? partemeList = GetValidPartemeList(inflectedWord);

		if (partemeList == null)
		{
			return null;
		}

		PartOfSpeech pos = CultureBoss.POSFromVariant(inflection.RootPOS);

		foreach (Parteme parteme in partemeList)
		{
			if (parteme.POS == pos)
			{
				Irregular? irregular = parteme.GetIrregular(inflection.InflectedPOS);

				if (irregular != null && irregular.InflectedWord == inflectedWord)
				{
					return parteme.Lemma;
				}
			}
		}

		return null;
	}

	public bool VerifyInflectionRoot(Inflection inflection, Affix? affix, string originalWord, string morphedWord)
	{
		List<Parteme>? partemeList = GetValidPartemeList(morphedWord);

		if (partemeList == null)
		{
			return false;
		}

		return VerifyInflectionRoot(inflection, affix, originalWord, morphedWord, partemeList);
	}

	/// <summary>
	/// Like VerifyInflectionRoot(), but accepts a root that isn't known at all.
	/// </summary>
	public bool VerifyInflectionRootCasually(Inflection inflection, Affix? affix, string originalWord, string morphedWord)
	{
		List<Parteme>? partemeList = GetValidPartemeList(morphedWord);

		// Casual verification treats an unknown root as valid, so suggestions can come from words
		// not yet in the list.
		if (partemeList == null)
		{
			return true;
		}

		return VerifyInflectionRoot(inflection, affix, originalWord, morphedWord, partemeList);
	}

	public bool VerifyInflectionRoot(Inflection inflection, Affix? affix, string originalWord, string morphedWord, List<Parteme> partemeList)
	{
		PartOfSpeech pos = CultureBoss.POSFromVariant(inflection.RootPOS);

		foreach (Parteme parteme in partemeList)
		{
			if (parteme.Lemma != morphedWord || parteme.POS != pos)
			{
				continue;
			}

			if (affix != null && affix.HasQualifier && !affix.MatchesQualifier(parteme.Qualifier))
			{
				continue;
			}

			if (string.IsNullOrEmpty(originalWord))
			{
				return true;
			}

			// A root with an irregular form for this inflection only reaches that form.
			List<Irregular>? irregulars = parteme.GetIrregularList(inflection.SourcePOS);

			// A root with irregular forms for this inflection accepts only those forms. Regular
			// affix results are rejected, so "goed" does not verify against "go" when "went" is
			// listed.
			if (irregulars != null && irregulars.Count > 0)
			{
				bool hasIrregularForm = false;

				foreach (Irregular irregular in irregulars)
				{
					if (irregular.MatchesInflectionType(inflection.InflectedPOS))
					{
						if (irregular.InflectedWord == originalWord)
						{
							return true;
						}

						hasIrregularForm = true;
					}
				}

				if (hasIrregularForm)
				{
					continue;
				}
			}

			return true;
		}

		return false;
	}

	public bool VerifyInflectionRootPhonology(Inflection inflection, Affix? affix, string originalWord, string morphedWord)
	{
		List<Parteme>? partemeList = GetValidPartemeListFromPronunciation(morphedWord);

		if (partemeList == null || partemeList.Count == 0)
		{
			return false;
		}

		return VerifyInflectionRootPhonology(inflection, affix, originalWord, morphedWord, partemeList);
	}

	public bool VerifyInflectionRootPhonology(Inflection inflection, Affix? affix, string originalWord, string morphedWord, List<Parteme> partemeList)
	{
		PartOfSpeech pos = CultureBoss.POSFromVariant(inflection.RootPOS);

		foreach (Parteme parteme in partemeList)
		{
			if (!parteme.IsRootPronunciation(morphedWord) || parteme.POS != pos)
			{
				continue;
			}

			if (affix != null && affix.HasQualifier && !affix.MatchesQualifier(parteme.Qualifier))
			{
				continue;
			}

			if (string.IsNullOrEmpty(originalWord))
			{
				return true;
			}

			// A root with literal pronunciations for this inflection only reaches those.
			List<Phonology> literals = parteme.GetLiteralPhonologyList(inflection.SourcePOS)!;
			bool hasLiteral = false;

			foreach (Phonology phonology in literals)
			{
				if (phonology.Pronunciation == originalWord)
				{
					return true;
				}

				hasLiteral = true;
			}

			// A root is accepted here only when it has no literal pronunciations for this
			// inflection. With literals present, only an exact literal match (above) verifies it.
			if (!hasLiteral)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Returns the root pronunciation of the Parteme that lists the pronunciation as a literal form for the inflection.
	/// </summary>
	public string? GetIrregularRootPhonology(string inflectedWord, Inflection inflection)
	{
		List<Parteme>? partemeList = GetValidPartemeListFromPronunciation(inflectedWord);

		if (partemeList == null || partemeList.Count == 0)
		{
			return null;
		}

		PartOfSpeech pos = CultureBoss.POSFromVariant(inflection.RootPOS);

		foreach (Parteme parteme in partemeList)
		{
			if (parteme.POS != pos)
			{
				continue;
			}

			foreach (Phonology phonology in parteme.GetLiteralPhonologyList(inflection.InflectedPOS)!)
			{
				if (phonology.Pronunciation == inflectedWord)
				{
					Phonology? root = parteme.GetLiteralPhonology(null);

					if (root != null)
					{
						return root.Pronunciation;
					}

					return null;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Returns the Partemes indexed under an irregular form whose lemma differs from it, or null.
	/// </summary>
	public List<Parteme>? GetRootPartemeListFromIrregular(string irregular)
	{
		List<Parteme>? partemeList = GetValidPartemeList(irregular);

		if (partemeList == null)
		{
			return null;
		}

		List<Parteme>? rootList = null;

		foreach (Parteme parteme in partemeList)
		{
			// The comparison ignores case, so only entries whose lemma really differs from the
			// form count as roots.
			if (string.Compare(parteme.Lemma, irregular, true) != 0)
			{
				if (rootList == null)
				{
					rootList = new List<Parteme>();
				}

				rootList.Add(parteme);
			}
		}

		return rootList;
	}

	public List<Morph> GetCasualRootInflectionList(string word)
	{
		// Without an Inflector no roots can be found, so the list is empty.
		if (!HasInflector)
		{
			return new List<Morph>();
		}

		return Inflector!.GetMatchingInflectionList(word, VerifyInflectionRootCasually, GetIrregularRoot)!;
	}

	public List<Parteme> GetRootPartemeListFromPronunciation(string pronunciation, bool omitAutoroots)
	{
		List<PartemePhonologyPair> pairList = GetRootPartemePhonologyPairListFromPronunciation(pronunciation, omitAutoroots);

		List<Parteme> partemeList = new List<Parteme>();

		foreach (PartemePhonologyPair pair in pairList)
		{
			partemeList.Add(pair.Parteme);
		}

		return partemeList;
	}

	/// <summary>
	/// Returns the Parteme and Phonology pairs whose pronunciation matches, either directly or as a regular
	/// inflection reached through the PhonologyInflector.
	/// </summary>
	public List<PartemePhonologyPair> GetRootPartemePhonologyPairListFromPronunciation(string pronunciation, bool omitAutoroots)
	{
		List<PartemePhonologyPair> result = new List<PartemePhonologyPair>();

		List<PartemePhonologyPair>? pairList = GetValidPartemePhonologyPairListFromPronunciation(pronunciation);

		if (pairList != null)
		{
			foreach (PartemePhonologyPair pair in pairList)
			{
				// With omitAutoroots set, pronunciations flagged as roots are skipped.
				if (!omitAutoroots || !pair.Phonology.IsRoot)
				{
					if (!result.Contains(pair))
					{
						result.Add(pair);
					}
				}
			}
		}

		if (PhonologyInflector == null)
		{
			return result;
		}

		List<Morph>? morphList = PhonologyInflector.GetMatchingInflectionList(pronunciation, VerifyInflectionRootPhonology, GetIrregularRootPhonology);

		if (morphList != null)
		{
			foreach (Morph morph in morphList)
			{
				foreach (Parteme parteme in GetPartemeListFromInflectionPhonology(morph.Inflection, morph.Affix, morph.MorphedWord))
				{
					if (parteme == null)
					{
						continue;
					}

					// Irregular or literal forms take precedence over the regular inflection.
					List<Irregular>? irregulars = parteme.GetIrregularList(morph.Inflection.InflectedPOS);

					// Regular phonological inflection is skipped when an irregular or literal form
					// exists, because that form takes precedence.
					if (irregulars != null && irregulars.Count > 0)
					{
						continue;
					}

					List<Phonology>? literals = parteme.GetLiteralPhonologyList(morph.Inflection.InflectedPOS);

					if (literals != null && literals.Count > 0)
					{
						continue;
					}

					foreach (Phonology phonology in parteme.GetLiteralPhonologyList(null)!)
					{
						if (phonology.Pronunciation != morph.MorphedWord)
						{
							continue;
						}

						PartemePhonologyPair newPair = new PartemePhonologyPair(parteme, phonology);

						if (!HasPartemePhonologyPairMatch(result, newPair))
						{
							result.Add(newPair);
						}
					}
				}
			}
		}

		return result;
	}

	private bool HasPartemePhonologyPairMatch(List<PartemePhonologyPair> pairList, PartemePhonologyPair? testPair)
	{
		if (testPair == null)
		{
			return false;
		}

		foreach (PartemePhonologyPair pair in pairList)
		{
			if (pair.Phonology == testPair.Phonology && pair.Parteme == testPair.Parteme)
			{
				return true;
			}
		}

		return false;
	}

	private List<Parteme> GetPartemeListFromInflectionPhonology(Inflection inflection, Affix? affix, string morphedWord)
	{
		PartOfSpeech pos = CultureBoss.POSFromVariant(inflection.RootPOS);

		if (affix != null && affix.HasQualifier)
		{
			return GetExactPartemeListFromPronunciation(morphedWord, pos, affix.Qualifier);
		}

		return GetExactPartemeListFromPronunciation(morphedWord, pos);
	}

	/// <summary>
	/// Returns the Partemes that the word is a lemma or a regular inflection of.
	/// </summary>
	public List<Parteme> GetRootPartemeList(string word, bool omitAutoroots)
	{
		List<Parteme> result = new List<Parteme>();

		List<Parteme>? partemeList = GetValidPartemeList(word);

		if (partemeList != null)
		{
			foreach (Parteme parteme in partemeList)
			{
				// With omitAutoroots, a Parteme whose SafetyLabel equals the word is left out.
				if (!omitAutoroots || parteme.SafetyLabel != word)
				{
					if (!result.Contains(parteme))
					{
						result.Add(parteme);
					}
				}
			}
		}

		if (!HasInflector)
		{
			return result;
		}

		List<Morph>? morphList = Inflector!.GetMatchingInflectionList(word, VerifyInflectionRoot, GetIrregularRoot);

		if (morphList != null)
		{
			foreach (Morph morph in morphList)
			{
				Parteme? root = GetPartemeFromInflection(morph.Inflection, morph.Affix, morph.MorphedWord);

				if (root != null && !result.Contains(root))
				{
					// Roots with an irregular form for this inflection don't take the regular one.
					List<Irregular>? irregulars = root.GetIrregularList(morph.Inflection.InflectedPOS);

					// A root that lists an irregular for this inflection does not also gain the
					// regular form.
					if (irregulars == null || irregulars.Count <= 0)
					{
						result.Add(root);
					}
				}
			}
		}

		return result;
	}

	private Parteme? GetPartemeFromInflection(Inflection inflection, Affix? affix, string morphedWord)
	{
		PartOfSpeech pos = CultureBoss.POSFromVariant(inflection.RootPOS);

		if (affix != null && affix.HasQualifier)
		{
			Parteme? parteme = GetExactParteme(morphedWord, pos, affix.Qualifier);

			if (parteme == null)
			{
				// If no Parteme has the affix's exact qualifier, any qualifier is tried, but the
				// result must still satisfy the affix's qualifier rule.
				parteme = GetExactParteme(morphedWord, pos, QualifierEnum.Anything);

				if (parteme != null && !affix.MatchesQualifier(parteme.Qualifier))
				{
					return null;
				}
			}

			return parteme;
		}

		return GetExactParteme(morphedWord, pos, QualifierEnum.Anything);
	}
	#endregion

	#region Indexing
	/// <summary>
	/// Indexes every Parteme. The TST is filled in random order to keep the tree balanced.
	/// </summary>
	public void IndexAllPartemes()
	{
		// The flag is set before the loop, so IndexWord and IndexPhonology, which return early
		// while it is false, accept entries while this runs. Until it is set, AddParteme records
		// Tag references but adds no spelling or pronunciation entries.
		IsIndexed = true;

		if (UseStandardDictionary)
		{
			foreach (Parteme parteme in PartemeList)
			{
				IndexParteme(parteme, true);
			}
		}
		else
		{
			// The TST is filled in shuffled order so that sorted input does not build a
			// degenerate, list-like tree. The standard Dictionary gains nothing from shuffling, so
			// it is filled in list order.
			int[] order = CreateRandomIndexArray(PartemeList.Count);

			for (int i = 0; i < order.Length; i++)
			{
				IndexParteme(PartemeList[order[i]], true);
			}
		}
	}

	public void ClearPartemeIndexes()
	{
		// Clearing makes IsIndexed false, so later AddParteme calls skip the word and phonology
		// indexes until IndexAllPartemes or ReloadPartemeIndexes runs.
		IsIndexed = false;

		if (UseStandardDictionary)
		{
			_standardDictionary = new Dictionary<string, List<Parteme>>();
		}
		else
		{
			_tstDictionary = new TstDictionary(true);
		}

		_phonologyDictionary = new Dictionary<string, List<Parteme>>();
	}

	public void ReloadPartemeIndexes()
	{
		// Indexing twice is already harmless, since IndexWord and IndexPhonology skip duplicates.
		// This early return just saves the full pass.
		if (IsIndexed)
		{
			return;
		}

		IndexAllPartemes();
	}

	/// <summary>
	/// Returns the numbers 0 to arrayLimit - 1 in shuffled order.
	/// </summary>
	public int[] CreateRandomIndexArray(int arrayLimit)
	{
		int[] indexes = new int[arrayLimit];

		// Start from the identity order 0..arrayLimit-1, then shuffle it in place with
		// Fisher–Yates. For 3 the result is a permutation such as 2,0,1. Zero gives an empty
		// array.
		for (int i = 0; i < arrayLimit; i++)
		{
			indexes[i] = i;
		}

		Random random = new Random();

		for (int i = 0; i < arrayLimit; i++)
		{
			// The upper bound of Next is exclusive, so swapIndex lies in [i, arrayLimit). Each
			// slot is swapped only with itself or a later slot, which keeps every permutation
			// equally likely.
			int swapIndex = random.Next(i, arrayLimit);
			int temp = indexes[i];
			indexes[i] = indexes[swapIndex];
			indexes[swapIndex] = temp;
		}

		return indexes;
	}

	public void IndexIrregulars()
	{
		foreach (Parteme parteme in PartemeList)
		{
			IndexPartemeIrregulars(parteme);
		}
	}

	public void UnindexIrregulars()
	{
		foreach (Parteme parteme in PartemeList)
		{
			UnindexPartemeIrregulars(parteme, true);
		}
	}

	/// <summary>
	/// Registers the Parteme with its Tags and, once indexing is on, enters its lemma, irregular forms
	/// and pronunciations into the indexes.
	/// </summary>
	public void IndexParteme(Parteme parteme, bool partemeIsNew)
	{
		if (parteme.HasTags)
		{
			// The flag keeps a Tag listed twice on the Parteme from being referenced twice.
			foreach (Tag tag in parteme.Tags!)
			{
				if (!tag.TagCore.IsFlagged)
				{
					tag.TagCore.IsFlagged = true;
					// AddReference gets the inverse of partemeIsNew, so a brand-new Parteme is
					// registered without the extra check that an existing one gets.
					tag.TagCore.AddReference(TagReferenceType.Parteme, parteme, tag, !partemeIsNew);
				}
			}

			foreach (Tag tag in parteme.Tags!)
			{
				tag.TagCore.IsFlagged = false;
			}
		}

		// Tags are registered even while unindexed, but the lemma, irregular and pronunciation
		// entries wait until IndexAllPartemes turns indexing on.
		if (!IsIndexed)
		{
			return;
		}

		IndexWord(parteme.Lemma, parteme);
		IndexPartemeIrregulars(parteme);
		IndexPartemePhonologies(parteme);
	}

	public void IndexPartemeIrregular(Parteme parteme, Irregular irregular)
	{
		// Disallowed irregulars mark an inflection that does not exist, so they get no spelling
		// entry. UnindexPartemeIrregulars skips them for the same reason.
		if (irregular.IsDisallowed)
		{
			return;
		}

		IndexWord(irregular.InflectedWord, parteme);
	}

	public void IndexPartemeIrregulars(Parteme parteme)
	{
		if (!parteme.HasIrregulars)
		{
			return;
		}

		for (int i = 0; i < parteme.Irregulars!.Length; i++)
		{
			IndexPartemeIrregular(parteme, parteme.Irregulars[i]);
		}
	}

	public void IndexPartemePhonology(Parteme parteme, Phonology phonology)
	{
		IndexPhonology(phonology, parteme);
	}

	public void IndexPartemePhonologies(Parteme parteme)
	{
		if (!parteme.HasPhonologies)
		{
			return;
		}

		foreach (Phonology phonology in parteme.Phonologies!)
		{
			IndexPartemePhonology(parteme, phonology);
		}
	}

	public void UnindexParteme(Parteme parteme)
	{
		if (parteme.HasTags)
		{
			for (int i = 0; i < parteme.Tags!.Length; i++)
			{
				parteme.Tags[i].TagCore.RemoveReference(TagReferenceType.Parteme, parteme, parteme.Tags[i]);
			}
		}

		UnindexWord(parteme.Lemma, parteme);
		UnindexPartemeIrregulars(parteme, false);
		UnindexPartemePhonologies(parteme, true);
	}

	public void UnindexPartemeIrregulars(Parteme parteme, bool checkRootMatch)
	{
		if (!parteme.HasIrregulars)
		{
			return;
		}

		for (int i = 0; i < parteme.Irregulars!.Length; i++)
		{
			if (parteme.Irregulars[i].IsDisallowed)
			{
				continue;
			}

			// Keep the entry when the irregular form is spelled like the lemma.
			if (!checkRootMatch || string.CompareOrdinal(parteme.Lemma, parteme.Irregulars[i].InflectedWord) != 0)
			{
				UnindexWord(parteme.Irregulars[i].InflectedWord, parteme);
			}
		}
	}

	public void UnindexPartemePhonologies(Parteme parteme, bool checkRootMatch)
	{
		if (!parteme.HasPhonologies)
		{
			return;
		}

		foreach (Phonology phonology in parteme.Phonologies!)
		{
			// With checkRootMatch false, only pronunciations without an inflection type are
			// removed. Inflected ones stay indexed.
			if (checkRootMatch || !phonology.HasInflectionType)
			{
				UnindexPhonology(phonology, parteme);
			}
		}
	}

	public void IndexWord(string word, Parteme parteme)
	{
		// Empty words are never keys. Nothing is added while IsIndexed is false.
		if (string.IsNullOrEmpty(word) || !IsIndexed)
		{
			return;
		}

		if (UseStandardDictionary)
		{
			List<Parteme>? partemeList = null;

			if (_standardDictionary!.TryGetValue(word, out partemeList))
			{
				// A Parteme appears at most once in each key's list, so indexing the same lemma or
				// irregular twice is harmless.
				if (partemeList.Contains(parteme))
				{
					return;
				}
			}
			else
			{
				partemeList = new List<Parteme>();
				_standardDictionary[word] = partemeList;
			}

			partemeList.Add(parteme);
			return;
		}

		// FindOrAdd can return a node that exists only as a prefix of longer words. Its Value
		// stays null until a list is attached here.
		TstDictionaryEntry entry = _tstDictionary!.FindOrAdd(word, null, false);

		if (entry.Value == null)
		{
			entry.Value = new List<Parteme>();
		}

		List<Parteme> entryList = entry.PartemeList;

		if (entryList.Contains(parteme))
		{
			return;
		}

		entryList.Add(parteme);
	}

	public void UnindexWord(string word, Parteme parteme)
	{
		if (string.IsNullOrEmpty(word))
		{
			return;
		}

		if (UseStandardDictionary)
		{
			List<Parteme>? partemeList = null;

			if (_standardDictionary!.TryGetValue(word, out partemeList))
			{
				partemeList.Remove(parteme);

				// The key is removed once its last Parteme goes, so a lookup never returns an
				// empty list for an unknown word.
				if (partemeList.Count == 0)
				{
					_standardDictionary.Remove(word);
				}
			}
		}
		else
		{
			TstDictionaryEntry entry = _tstDictionary!.Find(word);

			// Prefix-only nodes, and nodes that are not keys, are ignored. Only a real entry
			// carries a Parteme list.
			if (!IsValidEntry(entry))
			{
				return;
			}

			List<Parteme> entryList = entry.PartemeList;

			entryList.Remove(parteme);

			if (entryList.Count == 0)
			{
				// Dropping the emptied key keeps IsValidEntry false for this word, so later
				// lookups return null rather than an empty list.
				_tstDictionary.Remove(word);
			}
		}
	}

	public void IndexPhonology(Phonology phonology, Parteme parteme)
	{
		if (!IsIndexed)
		{
			return;
		}

		if (phonology == null || string.IsNullOrEmpty(phonology.Pronunciation))
		{
			return;
		}

		string pronunciation = phonology.Pronunciation;
		List<Parteme>? partemeList = null;

		if (_phonologyDictionary!.TryGetValue(pronunciation, out partemeList))
		{
			if (partemeList.Contains(parteme))
			{
				return;
			}
		}
		else
		{
			partemeList = new List<Parteme>();
			_phonologyDictionary[pronunciation] = partemeList;
		}

		partemeList.Add(parteme);
	}

	public void UnindexPhonology(Phonology phonology, Parteme parteme)
	{
		// Unlike UnindexWord, this does nothing while unindexed, because the pronunciation
		// dictionary is rebuilt from scratch when indexing starts.
		if (!IsIndexed)
		{
			return;
		}

		if (phonology == null || string.IsNullOrEmpty(phonology.Pronunciation))
		{
			return;
		}

		string pronunciation = phonology.Pronunciation;
		List<Parteme>? partemeList = null;

		if (_phonologyDictionary!.TryGetValue(pronunciation, out partemeList))
		{
			partemeList.Remove(parteme);

			if (partemeList.Count == 0)
			{
				_phonologyDictionary.Remove(pronunciation);
			}
		}
	}
	#endregion

	#region Placeholders and References
	/// <summary>
	/// Replaces placeholder Lexemes in Phonologies and placeholder Senses in Lexemes with the real objects.
	/// </summary>
	public override void ResolvePlaceholders(bool checkMarkedOnly, bool removeMissing)
	{
		foreach (Parteme parteme in PartemeList)
		{
			if (checkMarkedOnly && !parteme.IsMarked)
			{
				continue;
			}

			if (parteme.Phonologies != null)
			{
				foreach (Phonology phonology in parteme.Phonologies)
				{
					if (phonology.Lexeme != null && phonology.Lexeme.IsPlaceholder)
					{
						// GetLexeme returns null when no Lexeme has the placeholder's ID, and that
						// null is stored.
						phonology.Lexeme = GetLexeme(phonology.Lexeme.ID);
					}
				}
			}
		}

		foreach (Lexeme lexeme in LexemeList)
		{
			if (checkMarkedOnly && !lexeme.IsMarked)
			{
				continue;
			}

			// Marks are cleared as Lexemes are visited, so a second pass with checkMarkedOnly
			// skips them.
			lexeme.IsMarked = false;

			if (lexeme.Sense != null && lexeme.Sense.IsPlaceholder)
			{
				lexeme.Sense = ParentModel.GetSense(lexeme.Sense.ID);
			}
		}

		HasPlaceholders = false;
	}

	public override void UpdateReferences()
	{
		if (!ParentModel.TagBoss.UseReferences)
		{
			return;
		}

		if (LexemeCount > 0)
		{
			foreach (Lexeme lexeme in LexemeList)
			{
				lexeme.AddReferences(TagReferenceType.Lexeme);
			}
		}

		if (PartemeCount > 0)
		{
			foreach (Parteme parteme in PartemeList)
			{
				parteme.AddReferences(TagReferenceType.Parteme);
			}
		}
	}
	#endregion

	#region Inflection Test Core Methods

	public List<string> SuggestCompoundList(string lemma)
	{
		// Both halves must be at least 3 characters. A 7-letter word is therefore split only after
		// letters 3 and 4, and a word under 6 letters gives nothing.
		int minSize = 3;

		List<string> suggested = new List<string>();

		if (lemma == null || lemma.Length < minSize * 2)
		{
			return suggested;
		}

		for (int i = minSize; i <= (lemma.Length - minSize); i++)
		{
			string firstWord = lemma.Substring(0, i);
			string secondWord = lemma.Substring(i);

			List<Parteme> partemeList = GetRootPartemeList(firstWord, false);
			// Only the first root found for each half is tested, and both must be nouns or plural
			// nouns.
			Parteme? partemeOne = partemeList == null || partemeList.Count == 0 ? null : partemeList[0];

			partemeList = GetRootPartemeList(secondWord, false);
			Parteme? partemeTwo = partemeList == null || partemeList.Count == 0 ? null : partemeList[0];

			if ( partemeOne == null
				|| partemeTwo == null
				|| (partemeOne.POS != PartOfSpeech.Noun && partemeOne.POS != PartOfSpeech.PluralNoun)
				|| (partemeTwo.POS != PartOfSpeech.Noun && partemeTwo.POS != PartOfSpeech.PluralNoun)
				)
			{
				continue;
			}
			suggested.Add(firstWord + " + " + secondWord);
		}

		return suggested;
	}
	#endregion
}
