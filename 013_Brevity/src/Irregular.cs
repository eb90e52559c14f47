/*
 * Stores one irregular form of a word: an inflection-type tag paired with an inflected spelling,
 * both interned when assigned. Properties classify the tag: "XX" marks a variant spelling, a
 * trailing '*' makes a prefix wildcard for MatchesInflectionType, and a trailing digit marks it
 * generic. The words "@" and "NONE" mark a disallowed form. Instances serialize to XML with
 * verbose or short names and to binary, where a null word is stored as an empty string and read
 * back as null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Brevity {
  public class Irregular {

    public String InflectionType { 
      get {
        return _inflectionType;
      }
      set {
        _inflectionType = BrevityStringInterning.Intern(value);
      }
    }
    public String InflectedWord {
      get {
        return _inflectedWord;
      }
      set {
        _inflectedWord = BrevityStringInterning.Intern(value);
      }
    }

    /// <summary>
    /// Exact, case-sensitive comparison against the two marker words.
    /// </summary>
    public Boolean IsDisallowed {
      get {
        if(InflectedWord == "@" || InflectedWord == "NONE") {
          return true;
        }
        return false;
      }
    }
    public Boolean IsVariant {
      get {
        if(InflectionType == "XX") { 
          return true;
        }
        return false;
      }
    }
    public Boolean IsGeneric {
      get {
        if(String.IsNullOrEmpty(InflectionType) == true) {
          return false;
        }
        return Char.IsNumber(InflectionType[InflectionType.Length - 1]);
      }
    }
    public Boolean HasWildcard {
      get {
        if (String.IsNullOrEmpty(InflectionType) == true) {
          return false;
        }
        return InflectionType[(InflectionType.Length - 1)] == '*';
      }
    }

    private String _inflectionType;
    private String _inflectedWord;


    public Irregular(String inflectionType, String inflectedWord) {
      InflectionType = inflectionType;
      InflectedWord = inflectedWord;
    }


    /// <summary>
    /// Both strings are compared by value with ==, so two separate instances with equal fields
    /// count as equal.
    /// </summary>
    public Boolean IsEqual(Irregular irregular2) {
      Irregular irregular1 = this;
      if (irregular1.InflectedWord != irregular2.InflectedWord) {
        return false;
      }
      if (irregular1.InflectionType != irregular2.InflectionType) {
        return false;
      }
      return true;
    }
    public Irregular MakeCopy() {
      return new Irregular(InflectionType, InflectedWord);
    }

    /// <summary>
    /// Example: "VB*" matches "VBD" because only the characters before the '*' ("VB") are compared,
    /// using String.Compare with the current culture.
    /// </summary>
    public Boolean MatchesInflectionType(String targetInflectionType) {
      if (InflectionType == targetInflectionType) {
        return true;
      }
      if (HasWildcard == false) {
        return false;
      }
      return String.Compare(InflectionType, 0, targetInflectionType, 0, InflectionType.Length - 1) == 0;
    }
    public void SaveToXML(XmlWriter xw, SerializationContext context) {
      if (context.UseVerboseNames == true) {
        xw.WriteStartElement("Irregular");
      }
      else {
        xw.WriteStartElement("I");
      }
      if (context.UseVerboseNames == true) {
        xw.WriteAttributeString("Type", InflectionType);
      }
      else {
        xw.WriteAttributeString("T", InflectionType);
      }
      if (context.UseVerboseNames == true) {
        xw.WriteAttributeString("Word", InflectedWord);
      }
      else {
        xw.WriteAttributeString("W", InflectedWord);
      }
      xw.WriteEndElement();
    }
    /// <summary>
    /// Reads only the attributes of the current element and ignores unknown names; a missing
    /// attribute leaves its property null. Any exception during reading is rethrown as a plain
    /// Exception.
    /// </summary>
    public static Irregular LoadFromXML(XmlTextReader xr) {
      Irregular irregular = new Irregular(null, null);
      try {
        List<Sense> senseList = new List<Sense>();
        while (xr.MoveToNextAttribute() == true) {
          if (xr.Name == "Type" || xr.Name == "T") {
            irregular.InflectionType = xr.Value;
          }
          else if (xr.Name == "Word" || xr.Name == "W") {
            irregular.InflectedWord = xr.Value;
          }
        }
      }
      catch {
        String.Format("Irregular: {0}\r\nXML Line: {1}", irregular.InflectedWord, xr.LineNumber);
        throw new Exception();
      }
      return irregular;
    }


    /// <summary>
    /// An empty word and a null word both load back as null.
    /// </summary>
    public void SaveToBinary(BinaryWriter bw, int version) {
      bw.Write(InflectionType);
      bw.Write(InflectedWord == null ? "" : InflectedWord);
    }
    public void LoadFromBinary(BinaryReader br, int version) {
      InflectionType = br.ReadString();
      InflectedWord = br.ReadString();
      if (InflectedWord.Length == 0) {
        InflectedWord = null;
      }
    }


    /// <summary>
    /// Sorts the given array in place and returns that same array; null and one-element arrays are
    /// returned untouched.
    /// </summary>
    public static Irregular[] NormalizeIrregulars(Irregular[] irregulars) {
      if (irregulars == null || irregulars.Length < 2) {
        return irregulars;
      }
      Array.Sort(irregulars, CompareByInflectionType);
      return irregulars;
    }


    public override string ToString() {
      return String.Format("{0} {1}", String.IsNullOrEmpty(InflectedWord) ? "<None>" : InflectedWord, String.IsNullOrEmpty(InflectionType) ? "<None>" : InflectionType);
    }

    /// <summary>
    /// Orders by type, then by word, using culture-sensitive String.Compare, in which null sorts
    /// before any string.
    /// </summary>
    public static Int32 CompareByInflectionType(Irregular irregular1, Irregular irregular2) {
      Int32 compareValue = String.Compare(irregular1.InflectionType, irregular2.InflectionType);
      if (compareValue != 0) {
        return compareValue;
      }
      compareValue = String.Compare(irregular1.InflectedWord, irregular2.InflectedWord);
      if (compareValue != 0) {
        return compareValue;
      }
      // The hash code tie-break orders otherwise equal items; for truly identical
      // entries the order is not fixed between runs.
      return irregular1.GetHashCode().CompareTo(irregular2.GetHashCode());
    }
  }
}
