/*
 * Language codes numbered from 0 in declaration order, so inserting or reordering members shifts
 * every later value.
 */
namespace PelteMex.TitanConverter;

public enum TitanLanguageEnum
{
    English_US,
    Norwegian,
    Spanish,
    French,
    German,
    Portuguese_Euro,
    Swedish,
    Dutch,
    Italian,
    Danish,
    Catalan,
    English_UK,
    Finnish,
    Hmong,
    English_Australia,
    Hungarian,
    Polish,
    Russian,
    Turkish,
    Czech,
    /// <summary>
    /// The five user slots take the values 20 through 24.
    /// </summary>
    User_1,
    User_2,
    User_3,
    User_4,
    User_5,
    Korean,
    Hebrew,
    Arabic,
    Icelandic,
    Japanese,
    Japanese_2,
    Japanese_3,
    Chinese_Simplified,
    Thai,
    Vietnamese,
    Hindi,
    Urdu,
    Chinese_Cantonese,
    Swahili,
    Portuguese_Brazil,
    Maltese,
    Tagalog,
    Farsi,
    Bengali,
    Punjabi,
    Greek,
    Ukrainian,
    Slovak,
    Croatian,
    Serbian,
    Afrikaans,
    Zulu,
    Barcode,
    Spanish_Castilian,
    English_NZ,
    /// <summary>
    /// Max is last, so its value, 55, equals the number of languages before it.
    /// </summary>
    Max
}
