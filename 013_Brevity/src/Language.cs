/*
 * Holds one language's identity (ISO name, English name, LanguageID) and its noun gender scheme,
 * with predicates over the ID used to branch on particular languages. It links to the LemmaBoss
 * that supplies partemes and inflectors and to a CultureBoss, and keeps a map from literal
 * part-of-speech names to the names inflection should use. GetInflectionSubstitution reads that
 * map, and GetInflectionTypeList merges its keys and values into the inflector's type list. The
 * constructor also derives the sense and legacy token tag core names from the ISO name.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Brevity;

using System;


public class Language
{
    public string ISOName { get; set; }
    
    // Where ISOName is of the form e.g. "en-US", the base is the first two letters, for the sake of fallback languages
    public string BaseISOName { get; set; } = null;

    public string EnglishName { get; set; }
    public LanguageID ID { get; set; }


    // ------------------------------------------------------------------------
#region -------------   Sense, Symbol & Other Tags ----------------------------

    internal string SenseTagCoreName { get; }
    /// <summary>
    /// Built by the constructor from ISOName, for example "Legacy:Label\en-US" for en-US, while
    /// SenseTagCoreName becomes "Label:" followed by the ISO name.
    /// </summary>
    internal string TokenTagCoreName { get; }
    
#endregion

    // ------------------------------------------------------------------------
    #region -------------   LanguageBoss Related Methods ----------------------------

    public LemmaBoss LemmaBoss { get; set; } = null;

    public int SenseIndex { get; set; }
    public int SymbolIndex { get; set; }

    public CultureBoss CultureBoss { get; set; } = null;

    #endregion

    // ------------------------------------------------------------------------
    #region -------------   Boolean and Enum Values ----------------------------

    public NounGenderEnum NounGender { get; set; } = NounGenderEnum.None;
    
    /// <summary>
    /// Created by the first AddInflectionSubstitution; null means no substitutions, a state that
    /// GetInflectionSubstitution and GetInflectionTypeList both accept.
    /// </summary>
    public Dictionary<string, string> InflectionSubstitutionDictionary { get; set; } = null;

    public bool HasSenses
    {
        get
        {
            // A language without a LemmaBoss, or with zero partemes, reports no senses.
            if (LemmaBoss == null || LemmaBoss.PartemeCount <= 0)
                return false;
            else
                return true;
        }
    }

    public bool HasInflector
    {
        get
        {
            if (LemmaBoss == null || LemmaBoss.Inflector == null)
                return false;
            else
                return true;
        }
    }

    public bool HasPhonologyInflector
    {
        get
        {
            if (LemmaBoss == null || LemmaBoss.PhonologyInflector == null)
                return false;
            else
                return true;
        }
    }
    

    /// <summary>
    /// Only the plain English ID counts; the AU, NZ and UK variants are English by IsEnglish but
    /// not native.
    /// </summary>
    public bool IsNative { get { return (ID == LanguageID.English); } }

    public bool AllowYAsVowel { get
    {
        // True for the four English IDs and for Swedish, Norwegian and Danish.
        if (IsEnglish || ID == LanguageID.Swedish ||  ID == LanguageID.Norwegian ||  ID == LanguageID.Danish )
            return true;
        
        return false;
    } }

    public bool IsEnglish
    {
        get
        {
            if (ID == LanguageID.English || 
                ID == LanguageID.English_AU ||
                ID == LanguageID.English_NZ || 
                ID == LanguageID.English_UK)
                return true;

            return false;
        }
    }

    public bool IsGerman
    {
        get
        {
            if (ID == LanguageID.German)
                return true;

            return false;
        }
    }

    public bool IsDutch
    {
        get
        {
            if (ID == LanguageID.Dutch)
                return true;

            return false;
        }
    }

    public bool IsSpanish
    {
        get
        {
            if (ID == LanguageID.Spanish || ID == LanguageID.Spanish_Castilian)
                return true;

            return false;
        }
    }

    public bool IsFrench
    {
        get
        {
            if (ID == LanguageID.French)
                return true;

            return false;
        }
    }
    public bool IsSwedish
    {
        get
        {
            if (ID == LanguageID.Swedish)
                return true;

            return false;
        }
    }
    
    public bool IsNorwegian
    {
        get
        {
            if (ID == LanguageID.Norwegian)
                return true;

            return false;
        }
    }
    
    public bool IsDanish
    {
        get
        {
            if (ID == LanguageID.Danish)
                return true;

            return false;
        }
    }

    public bool UsesMaleFemaleNeuter
    {
        get
        {
            return NounGender == NounGenderEnum.MasculineFeminineNeuter;
        }
    }
    
    // danish form
    public bool UsesCommonNeuter
    {
        get
        {
            return NounGender == NounGenderEnum.CommonNeuter;
        }
    }

    public bool UsesGenders
    {
        get
        {
            // Undefined is treated like None, so only a concrete gender scheme counts.
            return NounGender != NounGenderEnum.None && NounGender != NounGenderEnum.Undefined;
        }
    }

    public bool IsProblematic
    {
        get
        {
            if (ID == LanguageID.Hindi ||
                ID == LanguageID.Bengali ||
                ID == LanguageID.Punjabi ||
                ID == LanguageID.Urdu)
                return true;

            return false;
        }
    }

    public bool IsBadLanguage
    {
        get
        {
            return ID == LanguageID.BadLanguage;
        }
    }

    #endregion

    // -------------------------------------------------------------------------
    #region -------------   Culture Info  ----------------------------

    public CultureInfo CultureInfo
    {
        get
        {
            // A set BaseISOName takes precedence over ISOName; CultureInfo.GetCultureInfo returns
            // a cached read-only culture and throws CultureNotFoundException for an unknown name.
            if (!string.IsNullOrEmpty(BaseISOName))
                return CultureInfo.GetCultureInfo(BaseISOName);
            else
                return CultureInfo.GetCultureInfo(ISOName);
        }
    }
    
    #endregion

    // -------------------------------------------------------------------------
    #region -------------   Constructors, Init, etc ---------------------------

    public Language(string isoName, string englishName, LanguageID id, NounGenderEnum nounGender)
    {
        ISOName = isoName;
        EnglishName = englishName;
        ID = id;

        NounGender = nounGender;

        SenseIndex = -1;
        SymbolIndex = -1;

        SenseTagCoreName = "Label:" + ISOName;

        // this value is also the default tag that is legacy
        TokenTagCoreName = @"Legacy:Label\" + ISOName;
    }

    public void AddInflectionSubstitution(string literalPOS, string effectivePOS)
    {
        if (InflectionSubstitutionDictionary == null)
            InflectionSubstitutionDictionary = new Dictionary<string, string>();
        
        // The indexer overwrites an existing mapping for the same literal POS instead of throwing.
        InflectionSubstitutionDictionary[literalPOS] = effectivePOS;
    }

    public string GetInflectionSubstitution(string literalPOS)
    {
        if (InflectionSubstitutionDictionary == null)
            return literalPOS;

        // Null, empty and unmapped names come back unchanged. Example: after
        // AddInflectionSubstitution("A", "B"), this returns "B" for "A" and "C" for "C".
        if (string.IsNullOrEmpty(literalPOS))
            return literalPOS;
        
        if (InflectionSubstitutionDictionary.TryGetValue(literalPOS, out var finalPOS))
            return finalPOS;

        return literalPOS;
    }

    public List<string> GetInflectionTypeList(bool includeRoots)
    {
        // Reads LemmaBoss.HasInflector, so LemmaBoss must be non-null here.
        if (LemmaBoss.HasInflector == false)
            return new();
        
        List<string> list = LemmaBoss.Inflector.GetInflectionTypeList(includeRoots);
        
        if (InflectionSubstitutionDictionary != null)
        {
            // Both sides of each substitution are added once, so substituted names are listed even
            // when the inflector does not report them. The list is sorted only when the map
            // exists; otherwise the inflector's order is kept.
            foreach (var pair in InflectionSubstitutionDictionary)
            {
                if (list.Contains(pair.Key) == false)
                    list.Add(pair.Key);

                if (list.Contains(pair.Value) == false)
                    list.Add(pair.Value);
            }
            
            list.Sort();
        }
        
        return list;
    }
    
    // -------------------------------------------------------------------------
    public override string ToString()
    {
        // Formats as the English name followed by the ISO name in parentheses.
        return string.Format("{0} ({1})", EnglishName, ISOName);
        
    }
    #endregion

}
