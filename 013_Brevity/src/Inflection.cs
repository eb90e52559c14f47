/*
 * Models one part-of-speech change either as an ordered list of affixes or as a composite chain of
 * other inflections that run in sequence. InflectRoot works forward from a root. A simple
 * inflection tries its affixes in list order and returns the first non-null result, while a
 * composite passes each stage's output to the next stage. DisinflectWord works backward: it strips
 * every stage but the last with GenerateRootForm, reverses the last stage, and accepts a result
 * only if the language's LemmaBoss holds it as a lemma of the root part of speech. IsInflection
 * decides whether an affix's forward or reverse transform counts as inflecting.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brevity {
  public class Inflection {

    /// <summary>
    /// Order matters, because both InflectRoot and DisinflectWord stop at the first affix that
    /// succeeds, so earlier affixes take priority.
    /// </summary>
    public List<Affix> AffixList { get; set; }

    public String SourcePOS { get; set; }
    public String TargetPOS { get; set; }

    public Boolean IsReversible { get; set; }
    /// <summary>
    /// When false, the Source-to-Target direction is a de-inflection, so RootPOS and InflectedPOS
    /// swap and InflectRoot applies each affix's reverse transform.
    /// </summary>
    public Boolean IsInflection { get; set; }
    public Boolean IsUnidirectional { get; set; }

    ///<summary>The Inflector that created this Inflection.</summary>
    public Inflector ParentInflector { get; set; }

    ///<summary>If this is a composite inflection, these are the individual inflections that it is composed of.  Otherwise NULL.</summary>
    public List<Inflection> InflectionList { get; set; }

    /// <summary>
    /// If true, this is an inflection consisting of multiple individual inflections that inflect together.
    /// </summary>
    public Boolean IsComposite {
      get {
        if (InflectionList != null && InflectionList.Count > 0) {
          return true;
        }
        return false;
      }
    }

    /// <summary>
    /// Example: SourcePOS "NNSV", TargetPOS "NN" and IsInflection false give RootPOS "NN" and
    /// InflectedPOS "NNSV".
    /// </summary>
    public String RootPOS {
      get {
        if (IsInflection == false) {
          return TargetPOS;
        }
        return SourcePOS;
      }
    }

    public String InflectedPOS {
      get {
        if (IsInflection == false) {
          return SourcePOS;
        }
        return TargetPOS;
      }
    }

    /// <summary>
    /// Returns 0 instead of throwing if AffixList has been set to null.
    /// </summary>
    public Int32 AffixCount {
      get {
        if (AffixList != null) {
          return AffixList.Count;
        }
        return 0;
      }
    }


    public Inflection(String sourcePos, String targetPOS) {
      AffixList = new List<Affix>();
      SourcePOS = sourcePos;
      TargetPOS = targetPOS;
    }


    /// <summary>
    /// The back-reference set here is what the Phonology overload reads through
    /// inflectionAffix.ParentInflection.
    /// </summary>
    public void AddAffix(Affix affix) {
      AffixList.Add(affix);
      affix.ParentInflection = this;
    }


    public override String ToString() {
      return String.Format("{0} > {1} ({2})", SourcePOS, TargetPOS, AffixList.Count);
    }


    /// <summary>
    /// The list is created on first use, so IsComposite stays false until this is called.
    /// </summary>
    public void AddInflection(Inflection inflection) {
      if (InflectionList == null) {
        InflectionList = new List<Inflection>();
      }
      InflectionList.Add(inflection);
    }


    public String InflectRoot(Parteme parteme) {
      Affix inflectionAffix;
      return InflectRoot(parteme.Lemma, parteme.Qualifier, out inflectionAffix);
    }
    public String InflectRoot(Parteme parteme, out Affix inflectionAffix) {
      return InflectRoot(parteme.Lemma, parteme.Qualifier, out inflectionAffix);
    }


    /// <summary>
    /// Inflects the pronunciation with qualifier None, then copies the phonology and extends its
    /// Emphasis string to cover the characters the affix added.
    /// </summary>
    public Phonology InflectRoot(Phonology phonology, out Affix inflectionAffix) {
      String inflectedText = InflectRoot(phonology.Pronunciation, QualifierEnum.None, out inflectionAffix);
      if (inflectedText == null) {
        return null;
      }
      Phonology inflectedPhonology = phonology.MakeCopy();
      inflectedPhonology.Pronunciation = inflectedText;
      // This one source/target affix pair replaces the last emphasis mark with "0-" instead of
      // appending marks.
      if (inflectionAffix.SourceString == "Yr" && inflectionAffix.TargetString == "Yɝz") {
        inflectedPhonology.Emphasis = phonology.Emphasis.Substring(0, phonology.Emphasis.Length - 1) + "0-";
      }
      else {
        String inflectedString = inflectionAffix.TargetString;
        // Example: a 1-character source and a 3-character target give 2, so the last 2 target
        // characters each append "0" if isSuffixVowel accepts them and "-" otherwise; a difference
        // of zero or less appends nothing.
        Int32 affixLength = inflectedString.Length - inflectionAffix.SourceString.Length;
        for (int idx = 0; idx < affixLength; idx++) {
          if (Phonology.isSuffixVowel(inflectedString[inflectedString.Length - affixLength + idx])) {
            inflectedPhonology.Emphasis += "0";
          }
          else {
            inflectedPhonology.Emphasis += "-";
          }
        }
      }
      // For a composite this is the sub-inflection whose affix matched in the final stage.
      inflectedPhonology.InflectionType = inflectionAffix.ParentInflection.InflectedPOS;
      return inflectedPhonology;
    }

    /// <summary>
    /// Accepts a root and applies this Inflection to it.
    /// </summary>
    public String InflectRoot(String root) {
      Affix inflectionAffix;
      return InflectRoot(root, QualifierEnum.Unknown, out inflectionAffix);
    }
    public String InflectRoot(String root, out Affix inflectionAffix) {
      return InflectRoot(root, QualifierEnum.Unknown, out inflectionAffix);
    }
    /// <summary>
    /// In a composite, only stage 0 receives rootQualifier; later stages go through the
    /// two-argument overload and get Unknown. The out affix is the one from the last stage that
    /// ran.
    /// </summary>
    public String InflectRoot(String root, QualifierEnum rootQualifier, out Affix inflectionAffix) {
      String inflectedText = null;
      inflectionAffix = null;
      if (IsComposite) {
        String intermediateText = InflectionList[0].InflectRoot(root, rootQualifier, out inflectionAffix);
        for (int idx = 1; idx < InflectionList.Count; idx++) {
          // Stops the chain as soon as a stage fails; a null from the final stage is returned
          // unchanged below.
          if (intermediateText == null) {
            return null;
          }
          intermediateText = InflectionList[idx].InflectRoot(intermediateText, out inflectionAffix);
        }
        return intermediateText;
      }
      else {
        foreach (Affix affix in AffixList) {
          if (affix.HasQualifier == false || affix.MatchesQualifier(rootQualifier)) {
            if (IsInflection == true) {
              inflectedText = affix.ApplyTransform(root, true);
            }
            else {
              inflectedText = affix.ApplyReverseTransform(root, true);
            }
            if (inflectedText != null) {
              inflectionAffix = affix;
              return inflectedText;
            }
          }
        }
      }
      return null;
    }


    /// <summary>
    /// Takes as input an inflected form of a word and returns the Root form.
    /// </summary>
    public Parteme DisinflectWord(String word) {
      Affix disinflectionAffix;
      return DisinflectWord(word, out disinflectionAffix);
    }
    /// <summary>
    /// Requires ParentInflector and its ParentLanguage to be set; composites from
    /// GetCompositeInflection have this set.
    /// </summary>
    public Parteme DisinflectWord(String word, out Affix disinflectionAffix) {
      String rootText = null;
      LemmaBoss lemmaBoss = ParentInflector.ParentLanguage.LemmaBoss;
      disinflectionAffix = null;
      PartOfSpeech rootPOS = CultureBoss.POSFromVariant(RootPOS);
      String baseWord = word;
      String baseText = null;
      Inflection lastInflection = this;
      if (IsComposite == true) {
        // Intermediate stages take the first affix whose GenerateRootForm succeeds and are not
        // checked against the lemma store.
        for (Int32 idx = 0; idx < InflectionList.Count - 1; idx++) {
          Inflection inflection = InflectionList[idx];
          baseText = null;
          foreach (Affix affix in inflection.AffixList) {
            String generatedRoot = affix.GenerateRootForm(baseWord);
            if (generatedRoot != null) {
              baseText = generatedRoot;
              break;
            }
          }
          if (baseText == null) {
            break;
          }
          baseWord = baseText;
        }
        // We return a null if we can't produce a root word in the first level.
        if (baseText == null) {
          return null;
        }
        lastInflection = InflectionList[InflectionList.Count - 1];
      }
      // The last level is applied to baseWord, the form left after the stripping above.
      foreach (Affix affix in lastInflection.AffixList) {
        // The direction comes from this inflection's own IsInflection flag, also when
        // lastInflection is a sub-inflection.
        if (IsInflection == true) {
          rootText = affix.ApplyReverseTransform(baseWord, false);
        }
        else {
          rootText = affix.ApplyTransform(baseWord, false);
        }
        if (rootText != null) {
          // The qualifier test comes after this lookup because the qualifier belongs to the
          // parteme that was found.
          Parteme parteme = lemmaBoss.GetExactParteme(rootText, rootPOS);
          if (parteme != null) {
            if (affix.HasQualifier == false || affix.MatchesQualifier(parteme.Qualifier)) {
              // If the stored lemma differs from rootText, the match counts only when the parteme
              // lists rootText as a variant irregular; otherwise the next affix is tried.
              if (parteme.Lemma != rootText) {
                // Check to see if it's an irregular-variant (plausible alternate spelling)
                Boolean allowed = false;
                if (parteme.IrregularCount > 0) {
                  foreach (Irregular irregular in parteme.Irregulars) {
                    if (irregular.IsVariant == true && irregular.InflectedWord == rootText) {
                      allowed = true;
                      break;
                    }
                  }
                }
                if (allowed == false) {
                  continue;
                }
              }
              disinflectionAffix = affix;
              return parteme;
            }
          }
        }
      }
      return null;
    }
  } ;
}
