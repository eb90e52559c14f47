/*
 * Loads a symbol library file and holds the lookup tables used to interpret its symbols. The
 * constructor registers itself as the static TitanSymbol.TheLibrary, because TitanSymbol.Load
 * decodes labels through ConvertMultiByteToUnicode. Initialize fills two category dictionaries and
 * three per-language arrays indexed by TitanLanguageEnum value. LoadLibrary checks a magic number
 * and a version, then reads symbols back to back until the end of the stream. GetCategoryList
 * turns a symbol's two 64-bit category masks back into names.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace PelteMex.TitanConverter
{
  public class TitanLibrary
  {
    /// <summary>
    /// Length of the three per-language arrays. Each TitanLanguageEnum value passed to SetLanguage
    /// must be below 55, or the array write throws IndexOutOfRangeException.
    /// </summary>
    public const int LanguageLimit = 55;

    public List<TitanSymbol> TitanSymbolList { get; set; }

    /// <summary>
    /// Every TitanSymbol shares the static TheLibrary, so the most recently constructed library
    /// decodes labels for all symbols. Initialize uses Dictionary.Add, so calling it again on the
    /// same instance throws on the first duplicate key.
    /// </summary>
    public TitanLibrary()
    {
      TitanSymbol.TheLibrary = this;
      
      Initialize();

      TitanSymbolList = new List<TitanSymbol>();
    }

    /// <summary>
    /// Appends to TitanSymbolList without clearing it, so loading twice accumulates symbols. A file
    /// with the wrong magic number or a version above 1 is left unread, and the list is unchanged.
    /// </summary>
    public void LoadLibrary(string path)
    {
      using (FileStream fs = File.OpenRead(path))
      {
        using (BinaryReader br = new BinaryReader(fs))
        {
          uint magicBytes = br.ReadUInt32();

          // BinaryReader reads the four bytes as a little-endian uint.
          if (magicBytes != 0x00009801)
          {
            // can't identify this file
            return;
          }

          uint version = br.ReadUInt32();

          // Only versions 0 and 1 continue to the symbol records.
          if (version > 1)
          {
            // we don't know what to do if the version is > 1
            return;
          }

          long fileLength = fs.Length;
          // The loop body runs at least once. A file holding only the 8-byte header therefore
          // throws EndOfStreamException on the first symbol read, as does a truncated last record.
          do
          {
            TitanSymbol ts = TitanSymbol.LoadSymbol(br);

            TitanSymbolList.Add(ts);
          }
          while (fs.Position < fileLength);
        }
      }
    }

    /// <summary>
    /// The language index picks the code page set by SetLanguage. A null or empty buffer returns an
    /// empty string without touching the tables, and an index outside 0–54 throws.
    /// </summary>
    public string ConvertMultiByteToUnicode(byte[] textBuffer, int languageIndex)
    {
      if (textBuffer == null || textBuffer.Length == 0)
        return "";

      Encoding encoding = Encoding.GetEncoding(_indexToCodePage[languageIndex]);
      return encoding.GetString(textBuffer);
    }

    #region Library information
    /// <summary>
    /// Maps each category name to the single bit it occupies in TitanSymbol.Category1; the next
    /// dictionary does the same for Category2.
    /// </summary>
    private Dictionary<string, ulong> _category1Dictionary = new Dictionary<string, ulong>();
    private Dictionary<string, ulong> _category2Dictionary = new Dictionary<string, ulong>();

    /// <summary>
    /// Parallel arrays indexed by (int)TitanLanguageEnum; entries not set by SetLanguage stay null
    /// or 0.
    /// </summary>
    private string[] _indexToISO = new string[LanguageLimit];
    private string[] _indexToName = new string[LanguageLimit];
    private int[] _indexToCodePage = new int[LanguageLimit];

    /// <summary>
    /// Each category gets its own bit. Category1 uses all 64 bits, from 0x1 up to
    /// 0x8000000000000000, and Category2 uses bits 0 to 25. Because each value has one bit,
    /// GetCategoryList can test each name independently.
    /// </summary>
    public void Initialize()
    {
      _category1Dictionary.Add("MJ:Animals", 0x0000000000000001);
      _category1Dictionary.Add("MJ:Computer", 0x0000000000000002);
      _category1Dictionary.Add("MJ:Containers", 0x0000000000000004);
      _category1Dictionary.Add("MJ:Money", 0x0000000000000008);
      _category1Dictionary.Add("MJ:Office", 0x0000000000000010);
      _category1Dictionary.Add("MJ:Sentence Builders", 0x0000000000000020);
      _category1Dictionary.Add("MJ:Transportation", 0x0000000000000040);
      _category1Dictionary.Add("MJ:Weather", 0x0000000000000080);
      _category1Dictionary.Add("MJ:Calendar\\Time", 0x0000000000000100);
      _category1Dictionary.Add("MJ:Calendar\\Days of the Week", 0x0000000000000200);
      _category1Dictionary.Add("MJ:Calendar\\Months", 0x0000000000000400);
      _category1Dictionary.Add("MJ:Calendar\\Special/Holidays", 0x0000000000000800);
      _category1Dictionary.Add("MJ:Calendar\\Christmas", 0x0000000000001000);
      _category1Dictionary.Add("MJ:Calendar\\Easter", 0x0000000000002000);
      _category1Dictionary.Add("MJ:Calendar\\Halloween", 0x0000000000004000);
      _category1Dictionary.Add("MJ:Descriptive\\Descriptive", 0x0000000000008000);
      _category1Dictionary.Add("MJ:Descriptive\\Feelings", 0x0000000000010000);
      _category1Dictionary.Add("MJ:Health\\Aids", 0x0000000000020000);
      _category1Dictionary.Add("MJ:Health\\Body Parts", 0x0000000000040000);
      _category1Dictionary.Add("MJ:Health\\Communication Aids", 0x0000000000080000);
      _category1Dictionary.Add("MJ:Health\\Health Problems", 0x0000000000100000);
      _category1Dictionary.Add("MJ:Health\\Sexuality", 0x0000000000200000);
      _category1Dictionary.Add("MJ:Health\\Other Health", 0x0000000000400000);
      _category1Dictionary.Add("MJ:Food\\Baking/Seasoning", 0x0000000000800000);
      _category1Dictionary.Add("MJ:Food\\Breakfast", 0x0000000001000000);
      _category1Dictionary.Add("MJ:Food\\Canned Foods", 0x0000000002000000);
      _category1Dictionary.Add("MJ:Food\\Condiments", 0x0000000004000000);
      _category1Dictionary.Add("MJ:Food\\Dairy", 0x0000000008000000);
      _category1Dictionary.Add("MJ:Food\\Drinks", 0x0000000010000000);
      _category1Dictionary.Add("MJ:Food\\Fruits", 0x0000000020000000);
      _category1Dictionary.Add("MJ:Food\\Fast Food", 0x0000000040000000);
      _category1Dictionary.Add("MJ:Food\\Grains/Breads", 0x0000000080000000);
      _category1Dictionary.Add("MJ:Food\\Lunch/Dinner", 0x0000000100000000);
      _category1Dictionary.Add("MJ:Food\\Meats", 0x0000000200000000);
      _category1Dictionary.Add("MJ:Food\\Snacks", 0x0000000400000000);
      _category1Dictionary.Add("MJ:Food\\Sweets/Desserts", 0x0000000800000000);
      _category1Dictionary.Add("MJ:Food\\Vegetables", 0x0000001000000000);
      _category1Dictionary.Add("MJ:Food\\Foods (misc)", 0x0000002000000000);
      _category1Dictionary.Add("MJ:Home\\Cleaning", 0x0000004000000000);
      _category1Dictionary.Add("MJ:Home\\Clothes", 0x0000008000000000);
      _category1Dictionary.Add("MJ:Home\\Cooking/Kitchen", 0x0000010000000000);
      _category1Dictionary.Add("MJ:Home\\Gardening/Nature", 0x0000020000000000);
      _category1Dictionary.Add("MJ:Home\\Grooming", 0x0000040000000000);
      _category1Dictionary.Add("MJ:Home\\Other Home", 0x0000080000000000);
      _category1Dictionary.Add("MJ:Social\\Communication Clarifiers", 0x0000100000000000);
      _category1Dictionary.Add("MJ:Social\\Greetings/Wrap-ups", 0x0000200000000000);
      _category1Dictionary.Add("MJ:Social\\Other Social", 0x0000400000000000);
      _category1Dictionary.Add("MJ:Leisure\\Music", 0x0000800000000000);
      _category1Dictionary.Add("MJ:Leisure\\Rhymes/Songs", 0x0001000000000000);
      _category1Dictionary.Add("MJ:Leisure\\Shows/Movies/Plays", 0x0002000000000000);
      _category1Dictionary.Add("MJ:Leisure\\Shopping", 0x0004000000000000);
      _category1Dictionary.Add("MJ:Leisure\\Party/Dance", 0x0008000000000000);
      _category1Dictionary.Add("MJ:Leisure\\TV", 0x0010000000000000);
      _category1Dictionary.Add("MJ:Leisure\\Toys", 0x0020000000000000);
      _category1Dictionary.Add("MJ:Leisure\\Other Leisure", 0x0040000000000000);
      _category1Dictionary.Add("MJ:People\\Family", 0x0080000000000000);
      _category1Dictionary.Add("MJ:People\\Faces/Heads", 0x0100000000000000);
      _category1Dictionary.Add("MJ:People\\Occupations", 0x0200000000000000);
      _category1Dictionary.Add("MJ:People\\Story Characters", 0x0400000000000000);
      _category1Dictionary.Add("MJ:People\\Other People", 0x0800000000000000);
      _category1Dictionary.Add("MJ:Places\\Community", 0x1000000000000000);
      _category1Dictionary.Add("MJ:Places\\World", 0x2000000000000000);
      _category1Dictionary.Add("MJ:Places\\Restaurants", 0x4000000000000000);
      _category1Dictionary.Add("MJ:Places\\States", 0x8000000000000000);
      // Category2 continues where Category1 ran out of bits.
      _category2Dictionary.Add("MJ:Places\\Other Places", 0x0000000000000001);
      _category2Dictionary.Add("MJ:Sports and Games\\Games", 0x0000000000000002);
      _category2Dictionary.Add("MJ:Sports and Games\\Sports", 0x0000000000000004);
      _category2Dictionary.Add("MJ:Sports and Games\\Swimming/Beach", 0x0000000000000008);
      _category2Dictionary.Add("MJ:Sports and Games\\Hokey Pokey", 0x0000000000000010);
      _category2Dictionary.Add("MJ:Sports and Games\\Simon Says", 0x0000000000000020);
      _category2Dictionary.Add("MJ:School\\Alphabet", 0x0000000000000040);
      _category2Dictionary.Add("MJ:School\\Numbers", 0x0000000000000080);
      _category2Dictionary.Add("MJ:School\\Colors", 0x0000000000000100);
      _category2Dictionary.Add("MJ:School\\Classes", 0x0000000000000200);
      _category2Dictionary.Add("MJ:School\\Arts/Crafts", 0x0000000000000400);
      _category2Dictionary.Add("MJ:School\\History/Current", 0x0000000000000800);
      _category2Dictionary.Add("MJ:School\\Math", 0x0000000000001000);
      _category2Dictionary.Add("MJ:School\\Physical Education", 0x0000000000002000);
      _category2Dictionary.Add("MJ:School\\Reading/Writing", 0x0000000000004000);
      _category2Dictionary.Add("MJ:School\\Science", 0x0000000000008000);
      _category2Dictionary.Add("MJ:School\\Workshop", 0x0000000000010000);
      _category2Dictionary.Add("MJ:School\\Other School", 0x0000000000020000);
      _category2Dictionary.Add("MJ:Religion\\Christian", 0x0000000000040000);
      _category2Dictionary.Add("MJ:Religion\\Jewish", 0x0000000000080000);
      _category2Dictionary.Add("MJ:Religion\\Islam", 0x0000000000100000);
      _category2Dictionary.Add("MJ:Religion\\Other Religions", 0x0000000000200000);
      _category2Dictionary.Add("MJ:Religion\\Religion (misc)", 0x0000000000400000);
      _category2Dictionary.Add("MJ:Verbs\\All Verbs", 0x0000000000800000);
      _category2Dictionary.Add("MJ:Verbs\\Common Actions", 0x0000000001000000);
      _category2Dictionary.Add("MJ:Sign Language", 0x0000000002000000);

      #region setlanguages
      // The code page given here decodes that language's label bytes; for example, Russian labels
      // go through 1251 and Korean labels through 949.
      SetLanguage("en-US", "English (US)", TitanLanguageEnum.English_US, 1252);
      SetLanguage("no", "Norwegian", TitanLanguageEnum.Norwegian, 1252);
      SetLanguage("es-MX", "Spanish", TitanLanguageEnum.Spanish, 1252);
      SetLanguage("fr", "French", TitanLanguageEnum.French, 1252);
      SetLanguage("de", "German", TitanLanguageEnum.German, 1252);
      SetLanguage("pt", "Portuguese (Euro)", TitanLanguageEnum.Portuguese_Euro, 1252);
      SetLanguage("sv", "Swedish", TitanLanguageEnum.Swedish, 1252);
      SetLanguage("nl", "Dutch", TitanLanguageEnum.Dutch, 1252);
      SetLanguage("it", "Italian", TitanLanguageEnum.Italian, 1252);
      SetLanguage("da", "Danish", TitanLanguageEnum.Danish, 1252);
      SetLanguage("ca", "Catalan", TitanLanguageEnum.Catalan, 1252);
      SetLanguage("en-GB", "English (UK)", TitanLanguageEnum.English_UK, 1252);
      SetLanguage("fi", "Finnish", TitanLanguageEnum.Finnish, 1252);
      SetLanguage("hmn", "Hmong", TitanLanguageEnum.Hmong, 1252);
      SetLanguage("en-AU", "English (AUS)", TitanLanguageEnum.English_Australia, 1252);
      SetLanguage("hu", "Hungarian", TitanLanguageEnum.Hungarian, 1250);
      SetLanguage("pl", "Polish", TitanLanguageEnum.Polish, 1250);
      SetLanguage("ru", "Russian", TitanLanguageEnum.Russian, 1251);
      SetLanguage("tr", "Turkish", TitanLanguageEnum.Turkish, 1254);
      SetLanguage("cs", "Czech", TitanLanguageEnum.Czech, 1250);
      SetLanguage("us1", "User Language 1", TitanLanguageEnum.User_1, 1252);
      SetLanguage("us2", "User Language 2", TitanLanguageEnum.User_2, 1252);
      SetLanguage("us3", "User Language 3", TitanLanguageEnum.User_3, 1252);
      SetLanguage("us4", "User Language 4", TitanLanguageEnum.User_4, 1252);
      SetLanguage("us5", "User Language 5", TitanLanguageEnum.User_5, 1252);
      SetLanguage("ko", "Korean", TitanLanguageEnum.Korean, 949);
      SetLanguage("he", "Hebrew", TitanLanguageEnum.Hebrew, 1255);
      SetLanguage("ar", "Arabic", TitanLanguageEnum.Arabic, 1256);
      SetLanguage("is", "Icelandic", TitanLanguageEnum.Icelandic, 1252);
      SetLanguage("ja", "Japanese", TitanLanguageEnum.Japanese, 932);
      SetLanguage("ja2", "Japanese 2", TitanLanguageEnum.Japanese_2, 1252);
      SetLanguage("ja3", "Japanese 3", TitanLanguageEnum.Japanese_3, 1252);
      SetLanguage("zh-CHS", "Chinese (Simplified)", TitanLanguageEnum.Chinese_Simplified, 936);
      SetLanguage("th", "Thai", TitanLanguageEnum.Thai, 1252);
      SetLanguage("vi", "Vietnamese", TitanLanguageEnum.Vietnamese, 1258);
      SetLanguage("hi", "Hindi", TitanLanguageEnum.Hindi, 1252);
      SetLanguage("ur", "Urdu", TitanLanguageEnum.Urdu, 1252);
      SetLanguage("zh-CHT", "Chinese (Cantonese)", TitanLanguageEnum.Chinese_Cantonese, 950);
      SetLanguage("sw", "Swahili", TitanLanguageEnum.Swahili, 1252);
      SetLanguage("pt-BR", "Portuguese (Brazil)", TitanLanguageEnum.Portuguese_Brazil, 1252);
      SetLanguage("mt", "Maltese", TitanLanguageEnum.Maltese, 1252);
      SetLanguage("tl", "Tagalog", TitanLanguageEnum.Tagalog, 1252);
      SetLanguage("fa", "Farsi", TitanLanguageEnum.Farsi, 1256);
      SetLanguage("bn", "Bengali", TitanLanguageEnum.Bengali, 1252);
      SetLanguage("pa", "Punjabi", TitanLanguageEnum.Punjabi, 1252);
      SetLanguage("el", "Greek", TitanLanguageEnum.Greek, 1253);
      SetLanguage("uk", "Ukrainian", TitanLanguageEnum.Ukrainian, 1251);
      SetLanguage("sk", "Slovak", TitanLanguageEnum.Slovak, 1250);
      SetLanguage("hr", "Croatian", TitanLanguageEnum.Croatian, 1250);
      SetLanguage("sr", "Serbian", TitanLanguageEnum.Serbian, 1251);
      SetLanguage("af", "Afrikaans", TitanLanguageEnum.Afrikaans, 1252);
      SetLanguage("zu", "Zulu", TitanLanguageEnum.Zulu, 1252);
      SetLanguage("bar", "Barcode", TitanLanguageEnum.Barcode, 1252);
      SetLanguage("es-ES", "Spanish Castilian", TitanLanguageEnum.Spanish_Castilian, 1252);
      SetLanguage("en-NZ", "English (NZ)", TitanLanguageEnum.English_NZ, 1252);
      #endregion
    }

    /// <summary>
    /// Writes all three tables at the enum's numeric value. Calling it again with the same language
    /// overwrites the earlier entry.
    /// </summary>
    public void SetLanguage(string isoLanguageName, string titanLanguageName, TitanLanguageEnum titanLanguage, int codePage)
    {
      _indexToISO[(int)titanLanguage] = isoLanguageName;
      _indexToName[(int)titanLanguage] = titanLanguageName;
      _indexToCodePage[(int)titanLanguage] = codePage;
    }

    /// <summary>
    /// Adds every category name whose bit is set in the matching mask. For example, Category1 = 0x3
    /// yields "MJ:Animals" and "MJ:Computer", and Category2 = 0x2000000 yields "MJ:Sign Language".
    /// A mask of 0 yields an empty list.
    /// </summary>
    public List<string> GetCategoryList(TitanSymbol titanSymbol)
    {
      List<string> ret = new List<string>();

      foreach (KeyValuePair<string, ulong> category in _category1Dictionary)
      {
        if ((titanSymbol.Category1 & category.Value) == category.Value)
          ret.Add(category.Key);
      }

      foreach (KeyValuePair<string, ulong> category in _category2Dictionary)
      {
        if ((titanSymbol.Category2 & category.Value) == category.Value)
          ret.Add(category.Key);
      }

      return ret;
    }

    /// <summary>
    /// Returns null for a language index that Initialize never set, and throws for indices outside
    /// 0–54.
    /// </summary>
    public string GetIsoLanguageNameFromIndex(int index)
    {
      return _indexToISO[index];
    }
    #endregion
  }
}
