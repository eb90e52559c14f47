/*
 * Holds symbolate settings (height, location, same-width flag, which words, and a word list),
 * filled either from defaults or from an IAtomSymbolatable atom. Static helpers join a word list
 * with "|" and copy a list.
 */
using PelteMex.Core;
using PelteMex.LWData;
using System.Collections.Generic;

namespace PelteMex.Interfaces
{
  public class SymbolateProperties
  {
    public static int DefaultSymbolateHeight = 35;
    public static int MinSymbolHeight = 10;
    public static int MaxSymbolHeight = 200;

    public int Height { get; set; }
    public SymbolateLocation Location { get; set; }
    public bool SymsAllSameWidth { get; set; }
    public SymbolateWordType SymbolateWhat { get; set; }
    public List<string> WordList { get; set; }

    public SymbolateProperties()
    {
      Height = DefaultSymbolateHeight;
      Location = SymbolateLocation.OnBottom;
      SymsAllSameWidth = false;
      SymbolateWhat = SymbolateWordType.All;
      WordList = null;
    }

    /// <summary>
    /// WordList holds the atom's list object itself, so later changes to either list show in both;
    /// CopySymbolateWords gives an independent list.
    /// </summary>
    public SymbolateProperties(IAtomSymbolatable atom)
    {
      Height = atom.SymbolateHgt;
      Location = atom.SymbolateLoc;
      SymsAllSameWidth = atom.SymbolateAllSameWidth;
      SymbolateWhat = atom.SymbolateWhat;
      WordList = atom.SymbolateWords;
    }

    /// <summary>
    /// Puts "|" only between words. Because the check tests the joined length, leading empty words
    /// leave no separator: ["", "b"] gives "b", while ["a", ""] gives "a|". Null gives "".
    /// </summary>
    public static string SymbolateWordsString(List<string> words)
    {
      string joined = "";

      if (words == null)
        return joined;

      foreach (string word in words)
      {
        if (joined.Length > 0)
          joined = joined + "|";

        joined = joined + word;
      }

      return joined;
    }

    /// <summary>
    /// Makes a shallow copy, and null stays null so callers can tell an unset list from an empty
    /// one.
    /// </summary>
    public static List<string> CopySymbolateWords(List<string> words)
    {
      if (words == null)
        return null;

      var copy = new List<string>(words.Count);

      foreach (var word in words)
        copy.Add(word);

      return copy;
    }
  }
}
