/*
 * Holds a language's inflection list. It builds that list from a tab-separated affix file or a
 * binary stream, appends hard-coded composite inflections for certain languages, and answers
 * lookups by part-of-speech pair. POS names pass through the language's GetInflectionSubstitution
 * before matching, and a reversible inflection also matches the swapped pair. When no direct
 * inflection exists, GetCompositeInflection chains two through an intermediate POS.
 * GetMatchingInflectionList runs usable inflections backward over a word to produce candidate root
 * Morphs, which a caller-supplied verifier and irregular lookup can filter.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Brevity {
  public class Inflector {

    public List<Inflection> InflectionList { get; set; }
    public Language ParentLanguage { get; set; }
    public Boolean IsPhonological { get; set; }
    public Boolean IsEnglish {
      get {
        return ParentLanguage.IsEnglish;
      }
    }
    public Boolean IsFrench {
      get {
        return ParentLanguage.IsFrench;
      }
    }
    public Boolean IsGerman {
      get {
        return ParentLanguage.IsGerman;
      }
    }
    public Boolean IsDutch {
      get {
        return ParentLanguage.IsDutch;
      }
    }
    public Boolean IsSpanish {
      get {
        return ParentLanguage.IsSpanish;
      }
    }
    public Boolean IsSwedish {
      get {
        return ParentLanguage.IsSwedish;
      }
    }
    public Boolean IsNorwegian {
      get {
        return ParentLanguage.IsNorwegian;
      }
    }
    public Boolean IsDanish {
      get {
        return ParentLanguage.IsDanish;
      }
    }
    public Boolean AllowYAsVowel {
      get {
        return ParentLanguage.AllowYAsVowel;
      }
    }


    public Inflector(Language localLanguage) {
      ParentLanguage = localLanguage;
      InflectionList = new List<Inflection>();
    }


    /// <summary>
    /// Returns null when both names substitute to the same POS. Otherwise a direct or reversed
    /// match is preferred, and a composite is tried only after that; a composite returned here is
    /// not added to InflectionList, so each call builds a new object.
    /// </summary>
    public Inflection GetInflection(String literalRootPOS, String literalAffixPOS) {
      String rootPOS = GetInflectionSubstitution(literalRootPOS);
      String affixPOS = GetInflectionSubstitution(literalAffixPOS);
      if (rootPOS == affixPOS) {
        return null;
      }
      Inflection inflection = FindInflection(rootPOS, affixPOS, true);
      if (inflection == null) {
        return GetCompositeInflection(rootPOS, affixPOS);
      }
      return inflection;
    }


    /// <summary>
    /// Takes the first inflection in list order that leaves rootPOS, directly or reversed, and
    /// checks whether its other end reaches affixPOS through FindInflection with reversal allowed.
    /// Example: for "NN" to "NNSV", an NN to X inflection and an X to NNSV (or reversible NNSV to
    /// X) inflection give the composite [NN to X, X to NNSV].
    /// </summary>
    public Inflection GetCompositeInflection(String literalRootPOS, String literalAffixPOS) {
      Inflection rootInflection = null;
      Inflection affixInflection = null;
      String midPOS = null;
      String rootPOS = GetInflectionSubstitution(literalRootPOS);
      String affixPOS = GetInflectionSubstitution(literalAffixPOS);
      foreach (Inflection inflection in this.InflectionList) {
        if (inflection.SourcePOS == rootPOS) {
          midPOS = inflection.TargetPOS;
        }
        else if(inflection.IsReversible == true && inflection.TargetPOS == rootPOS) {
          midPOS = inflection.SourcePOS;
        }
        else {
          continue;
        }
        Inflection matchingInflection = FindInflection(midPOS, affixPOS, true);
        if(matchingInflection != null) {
          rootInflection = inflection;
          affixInflection = matchingInflection;
          break;
        }
      }
      if(rootInflection == null || affixInflection == null) {
        return null;
      }
      // ParentInflector is set so that DisinflectWord can reach the LemmaBoss; callers that want
      // to keep the composite, such as AddCompositeInflections, add it to the list themselves.
      Inflection compositeInflection = new Inflection(rootPOS, affixPOS) {
        ParentInflector = this
      };
      compositeInflection.AddInflection(rootInflection);
      compositeInflection.AddInflection(affixInflection);
      return compositeInflection;
    }


    public String InflectRoot(Parteme parteme, String rootPOS, String inflectedPOS) {
      Affix inflectionAffix;
      return InflectRoot(parteme, rootPOS, inflectedPOS, out inflectionAffix);
    }
    /// <summary>
    /// inflectionAffix stays null when the POS pair resolves to no inflection.
    /// </summary>
    public String InflectRoot(Parteme parteme, String rootPOS, String inflectedPOS, out Affix inflectionAffix) {
      inflectionAffix = null;
      Inflection inflection = GetInflection(rootPOS, inflectedPOS);
      if (inflection == null) {
        return null;
      }
      return InflectRoot(parteme, inflection, out inflectionAffix);
    }
    public String InflectRoot(Parteme parteme, Inflection inflection, out Affix inflectionAffix) {
      return inflection.InflectRoot(parteme, out inflectionAffix);
    }


    public Phonology InflectRoot(Phonology phonology, String rootPOS, String inflectedPOS) {
      Affix inflectionAffix;
      return InflectRoot(phonology, rootPOS, inflectedPOS, out inflectionAffix);
    }
    public Phonology InflectRoot(Phonology phonology, String rootPOS, String inflectedPOS, out Affix inflectionAffix) {
      inflectionAffix = null;
      Inflection inflection = GetInflection(rootPOS, inflectedPOS);
      if (inflection == null) {
        return null;
      }
      return InflectRoot(phonology, inflection, out inflectionAffix);
    }
    public Phonology InflectRoot(Phonology phonology, Inflection inflection, out Affix inflectionAffix) {
      return inflection.InflectRoot(phonology, out inflectionAffix);
    }
     

    public String InflectRoot(String root, String rootPOS, String inflectedPOS) {
      Affix inflectionAffix;
      return InflectRoot(root, rootPOS, inflectedPOS, out inflectionAffix);
    }
    public String InflectRoot(String root, String rootPOS, String inflectedPOS, out Affix inflectionAffix) {
      inflectionAffix = null;
      Inflection inflection = GetInflection(rootPOS, inflectedPOS);
      if (inflection == null) {
        return null;
      }
      return InflectRoot(root, inflection, out inflectionAffix);
    }
    public String InflectRoot(String root, Inflection inflection) {
      Affix inflectionAffix;
      return InflectRoot(root, inflection, out inflectionAffix);    
    }
    public String InflectRoot(String root, Inflection inflection, out Affix inflectionAffix) {
      return inflection.InflectRoot(root, out inflectionAffix);
    }
     

    /// <summary>
    /// The affix argument is null when the morph came from an irregular form; returning false drops
    /// the candidate.
    /// </summary>
    public delegate Boolean InflectionVerifier(Inflection inflection, Affix affix, String originalWord, String morphedWord);
    /// <summary>
    /// Returns the irregular root for the word under the given inflection, or null when it has
    /// none.
    /// </summary>
    public delegate String IrregularChecker(String inflectedWord, Inflection inflection);

    /// <summary>
    /// Each inflection is undone without any lemma check, so the result is a list of candidate
    /// roots for rawWord, not confirmed ones.
    /// </summary>
    public List<Morph> GetMatchingInflectionList(String rawWord, InflectionVerifier verifyInflection, IrregularChecker checkForIrregular) {
      // first is true exactly when no verifier is given, so in unverified mode every matching
      // affix of an inflection is collected.
      Boolean first = true;
      if (verifyInflection != null) {
        first = false;
      }
      List<Morph> morphList = new List<Morph>();
      foreach (Inflection inflection in this.InflectionList) {
        // This skips forward-only inflections, which include the non-reversible forward composites
        // appended by AddCompositeInflections.
        if (inflection.IsInflection == true && inflection.IsReversible == false) {
          continue;
        }
        String baseWord = rawWord;
        String baseText = null;
        Inflection lastInflection = inflection;
        if (inflection.IsComposite == true) {
          // Strips every stage but the last, taking the first affix per stage that yields a root
          // form.
          for (Int32 idx = 0; idx < inflection.InflectionList.Count - 1; idx++) {
            Inflection subInflection = inflection.InflectionList[idx];
            baseText = null;
            foreach (Affix subAffix in subInflection.AffixList) {
              String subRoot = subAffix.GenerateRootForm(baseWord);
              if (subRoot != null) {
                baseText = subRoot;
                break;
              }
            }
            if(string.IsNullOrEmpty(baseText)) {
              break;
            }
            baseWord = baseText;
          }
          // Skips the inflection if any stage failed or produced an empty string; a composite with
          // one member is also skipped here, because baseText is never set.
          if (string.IsNullOrEmpty(baseText)) {
            continue;
          }
          lastInflection = inflection.InflectionList[inflection.InflectionList.Count-1];
          // An accepted irregular is recorded with a null affix and with the stripped base as its
          // original word, and affix matching is skipped for it. A rejected irregular falls
          // through to affix matching.
          if (checkForIrregular != null) {
            String irregular = checkForIrregular(baseWord, lastInflection);
            if (irregular != null) {
              String morphedIrregular = irregular;
              String originalWord = baseWord;
              if (verifyInflection == null || verifyInflection(inflection, null, originalWord, morphedIrregular)) {
                morphList.Add(new Morph(inflection, null, originalWord, morphedIrregular));
                continue;
              }
            }
          }
        }
        // Morphs store the whole inflection and rawWord, although the verifier below is passed
        // lastInflection.
        foreach (Affix morphAffix in lastInflection.AffixList) {
          String morphedRootText = morphAffix.GenerateRootForm(baseWord);
          if (morphedRootText != null) {
            morphedRootText = morphAffix.GenerateRootForm(baseWord);
            String originalWord = rawWord;
            String morphedWord = morphedRootText;
            String parameterWord = rawWord;
            if (verifyInflection == null) {
              if (first == true) {
                Boolean legit = true;
                foreach (Morph morph in morphList) {
                  // Drops a candidate that has the same root text and the same TargetPOS as any
                  // morph already collected from earlier inflections, using ordinal comparison.
                  if (String.CompareOrdinal(morph.MorphedWord, morphedWord) == 0 && String.CompareOrdinal(morph.Inflection.TargetPOS, inflection.TargetPOS) == 0) {
                    legit = false;
                  }
                }
                if (legit == false) {
                  continue;
                }
                morphList.Add(new Morph(inflection, morphAffix, parameterWord, morphedWord));
              }
              else {
                morphList.Add(new Morph(inflection, morphAffix, parameterWord, morphedWord));
                break;
              }
            }
            else {
              // With a verifier, only the first accepted affix is kept for each inflection.
              if (verifyInflection(lastInflection, morphAffix, originalWord, morphedWord)) {
                morphList.Add(new Morph(inflection, morphAffix, parameterWord, morphedWord));
                break;
              }
            }
          }
        }
      }
      return morphList;
    }
     
    /// <summary>
    /// If the path from CultureBoss is empty or the file is missing, the current list is kept;
    /// LoadAffixes(path) would clear it first.
    /// </summary>
    public void LoadAffixes() {
      CultureBoss cultureBoss = ParentLanguage.LemmaBoss.ParentModel.CultureBoss;
      String affixPath = cultureBoss.GetInflectorPath(ParentLanguage);
      if (String.IsNullOrEmpty(affixPath) == true || File.Exists(affixPath) == false) {
        return;
      }
      LoadAffixes(affixPath);
    }
    /// <summary>
    /// Record layout: an Int16 count of non-composite inflections. Each inflection then writes its
    /// source, target, the three flags and an Int16 affix count, and each affix writes its source,
    /// target, a qualifier byte and a syllable byte. Composites are left out because loading
    /// rebuilds them.
    /// </summary>
    public void SaveToBinary(BinaryWriter bw, int version, SerializationContext context) {
      // NOTE: Filter COMPOSITE inflections
      Int32 inflectionCount = 0;
      foreach (Inflection inflection in this.InflectionList) {
        if (inflection.IsComposite == true) {
          continue;
        }
        inflectionCount++;
      }
      // The count must come before the records, which is why the list is walked twice.
      bw.Write((Int16)inflectionCount);
      foreach (Inflection inflection in this.InflectionList) {
        if (inflection.IsComposite == true) {
          continue;
        }
        bw.Write(inflection.SourcePOS);
        bw.Write(inflection.TargetPOS);
        bw.Write(inflection.IsInflection);
        bw.Write(inflection.IsReversible);
        bw.Write(inflection.IsUnidirectional);
        bw.Write((Int16)inflection.AffixCount);
        foreach (Affix affix in inflection.AffixList) {
          bw.Write(affix.SourceString);
          bw.Write(affix.TargetString);
          bw.Write((Byte)affix.Qualifier);
          // LoadFromBinary restores TargetSyllableCount as the leading digit the Affix constructor
          // parses.
          bw.Write((Byte)affix.TargetSyllableCount);
        }
      }
    }
    /// <summary>
    /// Must read fields in the exact order SaveToBinary writes them. With IncludeInflectors false
    /// every record is still read to advance the stream, but the list ends up empty.
    /// </summary>
    public void LoadFromBinary(BinaryReader br, int version, SerializationContext context) {
      InflectionList.Clear();
      Int32 inflectionCount = br.ReadInt16();
      for(Int32 idx = 0; idx < inflectionCount; idx++) {
        String sourcePOS = br.ReadString();
        String targetPOS = br.ReadString();
        Boolean isInflection = br.ReadBoolean();
        Boolean isReversible = br.ReadBoolean();
        Boolean isUnidirectional = br.ReadBoolean();
        Inflection inflection = null;
        if(context.IncludeInflectors == true) {
          inflection = CreateInflection(sourcePOS, targetPOS);
          inflection.IsInflection = isInflection;
          inflection.IsReversible = isReversible;
          inflection.IsUnidirectional = isUnidirectional;
        }
        Int32 affixCount = br.ReadInt16();
        for(Int32 idx2 = 0; idx2 < affixCount; idx2++) {
          String sourceString = br.ReadString();
          String targetString = br.ReadString();
          QualifierEnum qualifier = (QualifierEnum)br.ReadByte();
          Byte syllableCount = br.ReadByte();
          if(context.IncludeInflectors == true) {
            // Example: syllable count 2 and source "ed" give "2ed"; a count of 0 keeps the source
            // unchanged.
            Affix affix = new Affix(syllableCount > 0 ? syllableCount + sourceString : sourceString, targetString, qualifier);
            inflection.AddAffix(affix);
          }
        }
      }
      // Rebuilds the composites, which the binary form does not contain.
      AddCompositeInflections();
    }


    /// <summary>
    /// Reads tab-separated lines. Blank lines and '#' lines are skipped, and a line starting with
    /// '@' ends reading. "NEW" starts an inflection (source, target, inflection flag, reversible
    /// flag, optional unidirectional flag, each true if it contains "YES") and resets the group.
    /// "GROUP" sets the qualifier for the affixes that follow. Any other line adds a source/target
    /// affix to the current inflection, and affix lines before the first NEW are ignored. The list
    /// is cleared before the path check.
    /// </summary>
    public void LoadAffixes(String affixPath) {
      Affix affix;
      Inflection currentInflection = null;
      String line;
      QualifierEnum currentQualifier = QualifierEnum.Unknown;
      InflectionList.Clear();
      if (String.IsNullOrEmpty(affixPath) == true || File.Exists(affixPath) == false) {
        return;
      }
      Char[] splitters = { '\t' };
      using (StreamReader sr = File.OpenText(affixPath)) {
        while ((line = sr.ReadLine()) != null) {
          // Skip blank lines and comments.
          if (line.Length == 0 || line[0] == '\0' || line[0] == '\n' || line[0] == '\r' || line[0] == '#') {
            continue;
          }
          else if (line[0] == '@') {
            break;
          }
          String[] parameters = line.Split(splitters, StringSplitOptions.RemoveEmptyEntries);
          if (parameters.Length < 2) {
            // Only tabs split fields, so a lone field longer than 2 characters that contains a
            // space is rejected; other single-field lines are ignored.
            if (parameters.Length > 0 && parameters[0].Length > 2 && parameters[0].Contains(' ') == true) {
              throw new Exception("Bad affix specifier");
            }
            continue;
          }
          if (parameters[0] == "NEW") {
            currentInflection = CreateInflection(parameters[1], parameters[2]);
            currentInflection.IsInflection = parameters[3].Contains("YES");
            currentInflection.IsReversible = parameters[4].Contains("YES");
            if (parameters.Length > 5) {
              currentInflection.IsUnidirectional = parameters[5].Contains("YES");
            }
            currentQualifier = QualifierEnum.Unknown;
          }
          else if (parameters[0] == "GROUP") {
            if (parameters.Length > 1) {
              currentQualifier = GetGroupQualifier(parameters[1]);
            }
          }
          else if (currentInflection != null) {
            String sourceString = parameters[0];
            String targetString = parameters[1];
            affix = new Affix(sourceString, targetString, currentQualifier);
            currentInflection.AddAffix(affix);
            // A third field starting with 'G' and at least 2 characters long overrides the group
            // qualifier for this one affix only.
            if (parameters.Length > 2 && parameters[2].Length > 1 && parameters[2][0] == 'G') {
              affix.Qualifier = GetGroupQualifier(parameters[2]);
            }
          }
        }
      }
      AddCompositeInflections();
    }


    /// <summary>
    /// Appends fixed composites for English, Spanish, the three Scandinavian languages and Dutch,
    /// each only if GetCompositeInflection finds a two-step chain. None is reversible, so
    /// FindInflection's reversed lookup ignores them, and GetMatchingInflectionList skips the
    /// forward ones whose IsInflection is true.
    /// </summary>
    public void AddCompositeInflections() {
      Inflection inflection = null;
      if (IsEnglish == true) {
        inflection = GetCompositeInflection("NN", "NNSV");
        if (inflection != null) {
          inflection.IsInflection = true;
          inflection.IsReversible = false;
          this.InflectionList.Add(inflection);
        }

        inflection = GetCompositeInflection("NNSV", "NN");
        if (inflection != null) {
          inflection.IsInflection = false;
          inflection.IsReversible = false;
          this.InflectionList.Add(inflection);
        }
      }
      else if (IsSpanish) {
        // For Spanish, the five VBPN forms are each built only in the direction back to VB and
        // marked unidirectional.
        inflection = GetCompositeInflection("VBPNA", "VB");
        if (inflection != null) {
          inflection.IsInflection = false;
          inflection.IsReversible = false;
          inflection.IsUnidirectional = true;
          this.InflectionList.Add(inflection);
        }
        inflection = GetCompositeInflection("VBPNB", "VB");
        if (inflection != null) {
          inflection.IsInflection = false;
          inflection.IsReversible = false;
          inflection.IsUnidirectional = true;
          this.InflectionList.Add(inflection);
        }
        inflection = GetCompositeInflection("VBPNC", "VB");
        if (inflection != null) {
          inflection.IsInflection = false;
          inflection.IsReversible = false;
          inflection.IsUnidirectional = true;
          this.InflectionList.Add(inflection);
        }
        inflection = GetCompositeInflection("VBPND", "VB");
        if (inflection != null) {
          inflection.IsInflection = false;
          inflection.IsReversible = false;
          inflection.IsUnidirectional = true;
          this.InflectionList.Add(inflection);
        }
        inflection = GetCompositeInflection("VBPNE", "VB");
        if (inflection != null) {
          inflection.IsInflection = false;
          inflection.IsReversible = false;
          inflection.IsUnidirectional = true;
          this.InflectionList.Add(inflection);
        }
      }
      else if (IsNorwegian == true || IsSwedish == true || IsDanish == true) {
        inflection = GetCompositeInflection("NN", "NNIPG");
        if (inflection != null) {
          inflection.IsInflection = true;
          inflection.IsReversible = false;
          this.InflectionList.Add(inflection);
        }
        inflection = GetCompositeInflection("NNIPG", "NN");
        if (inflection != null) {
          inflection.IsInflection = false;
          inflection.IsReversible = false;
          this.InflectionList.Add(inflection);
        }
        inflection = GetCompositeInflection("NN", "NNDSG");
        if (inflection != null) {
          inflection.IsInflection = true;
          inflection.IsReversible = false;
          this.InflectionList.Add(inflection);
        }
        inflection = GetCompositeInflection("NNDSG", "NN");
        if (inflection != null) {
          inflection.IsInflection = false;
          inflection.IsReversible = false;
          this.InflectionList.Add(inflection);
        }
        inflection = GetCompositeInflection("NN", "NNDPG");
        if (inflection != null) {
          inflection.IsInflection = true;
          inflection.IsReversible = false;
          this.InflectionList.Add(inflection);
        }
        inflection = GetCompositeInflection("NNDPG", "NN");
        if (inflection != null) {
          inflection.IsInflection = false;
          inflection.IsReversible = false;
          this.InflectionList.Add(inflection);
        }
        // Swedish adds two verb pairs on top of the noun pairs it shares with Norwegian and
        // Danish.
        if (IsSwedish == true) {
          inflection = GetCompositeInflection("VB", "VBDA");
          if (inflection != null) {
            inflection.IsInflection = true;
            inflection.IsReversible = false;
            this.InflectionList.Add(inflection);
          }
          inflection = GetCompositeInflection("VBDA", "VB");
          if (inflection != null) {
            inflection.IsInflection = false;
            inflection.IsReversible = false;
            this.InflectionList.Add(inflection);
          }
          inflection = GetCompositeInflection("VB", "VBSA");
          if (inflection != null) {
            inflection.IsInflection = true;
            inflection.IsReversible = false;
            this.InflectionList.Add(inflection);
          }
          inflection = GetCompositeInflection("VBSA", "VB");
          if (inflection != null) {
            inflection.IsInflection = false;
            inflection.IsReversible = false;
            this.InflectionList.Add(inflection);
          }
        }
        if (IsDanish == true) {
          inflection = GetCompositeInflection("VB", "VBDA");
          if (inflection != null) {
            inflection.IsInflection = true;
            inflection.IsReversible = false;
            this.InflectionList.Add(inflection);
          }
          inflection = GetCompositeInflection("VBDA", "VB");
          if (inflection != null) {
            inflection.IsInflection = false;
            inflection.IsReversible = false;
            this.InflectionList.Add(inflection);
          }
        }
      }
      else if (this.IsDutch) {
        inflection = GetCompositeInflection("VB", "VBRDE");
        if (inflection != null) {
          inflection.IsInflection = true;
          inflection.IsReversible = false;
          this.InflectionList.Add(inflection);
        }
        inflection = GetCompositeInflection("VBRDE", "VB");
        if (inflection != null) {
          inflection.IsInflection = false;
          inflection.IsReversible = false;
          this.InflectionList.Add(inflection);
        }
      }
    }


    /// <summary>
    /// Skips an optional leading 'G', then ORs Group1 to Group9 for digits 1 to 9 and Group10 to
    /// Group15 for A to F, stopping at the first other character. Examples: "G13" gives Group1 and
    /// Group3, "G1x2" gives Group1, "G" alone gives Unknown, and "2A" gives Group2 and Group10.
    /// </summary>
    public static QualifierEnum GetGroupQualifier(String text) {
      if(String.IsNullOrEmpty(text)) {
        return QualifierEnum.Unknown;
      }
      Int32 textPos = 0;
      if(text[0] == 'G') {
        if(text.Length < 2) {
          return QualifierEnum.Unknown;
        }
        textPos = 1;
      }
      QualifierEnum qualifier = QualifierEnum.Unknown;
      while (textPos < text.Length) {
        char ch = text[textPos++];
        if (ch == '1') {
          qualifier |= QualifierEnum.Group1;
        }
        else if (ch == '2') {
          qualifier |= QualifierEnum.Group2;
        }
        else if (ch == '3') {
          qualifier |= QualifierEnum.Group3;
        }
        else if (ch == '4') {
          qualifier |= QualifierEnum.Group4;
        }
        else if (ch == '5') {
          qualifier |= QualifierEnum.Group5;
        }
        else if (ch == '6') {
          qualifier |= QualifierEnum.Group6;
        }
        else if (ch == '7') {
          qualifier |= QualifierEnum.Group7;
        }
        else if (ch == '8') {
          qualifier |= QualifierEnum.Group8;
        }
        else if (ch == '9') {
          qualifier |= QualifierEnum.Group9;
        }
        else if (ch == 'A') {
          qualifier |= QualifierEnum.Group10;
        }
        else if (ch == 'B') {
          qualifier |= QualifierEnum.Group11;
        }
        else if (ch == 'C') {
          qualifier |= QualifierEnum.Group12;
        }
        else if (ch == 'D') {
          qualifier |= QualifierEnum.Group13;
        }
        else if (ch == 'E') {
          qualifier |= QualifierEnum.Group14;
        }
        else if(ch == 'F') {
          qualifier |= QualifierEnum.Group15;
        }
        else {
          return qualifier;
        }
      }
      return qualifier;
    }


    /// <summary>
    /// Always appends, even if the same pair already exists; FindOrCreateInflection is the variant
    /// that avoids duplicates.
    /// </summary>
    public Inflection CreateInflection(String sourcePOS, String targetPOS) {
      Inflection inflection = new Inflection(sourcePOS, targetPOS);
      inflection.ParentInflector = this;
      this.InflectionList.Add(inflection);
      return inflection;
    }
    public Inflection FindOrCreateInflection(String literalSourcePOS, String literalTargetPOS) {
      String sourcePOS = GetInflectionSubstitution(literalSourcePOS);
      String targetPOS = GetInflectionSubstitution(literalTargetPOS);
      Inflection inflection = FindLiteralInflection(sourcePOS, targetPOS);
      if (inflection != null) {
        return inflection;
      }
      return CreateInflection(sourcePOS, targetPOS);
    }


    public Inflection FindLiteralInflection(String sourcePOS, String targetPOS) {
      return FindInflection(sourcePOS, targetPOS, false);
    }
    /// <summary>
    /// An exact-direction match anywhere in the list wins over a reversed one. Only the second pass
    /// checks swapped pairs, and only among reversible inflections.
    /// </summary>
    public Inflection FindInflection(String literalSourcePOS, String literalTargetPOS, Boolean allowReversible) {
      String sourcePOS = GetInflectionSubstitution(literalSourcePOS);
      String targetPOS = GetInflectionSubstitution(literalTargetPOS);
      foreach (Inflection inflection in this.InflectionList) {
        if (inflection.SourcePOS == sourcePOS && inflection.TargetPOS == targetPOS) {
          return inflection;
        }
      }
      if (allowReversible == false) {
        return null;
      }
      foreach (Inflection inflection in this.InflectionList) {
        if (inflection.IsReversible == false) {
          continue;
        }
        if (inflection.SourcePOS == targetPOS && inflection.TargetPOS == sourcePOS) {
          return inflection;
        }
      }
      return null;
    }


    public String GetInflectionSubstitution(String literalPOS) {
      return ParentLanguage.GetInflectionSubstitution(literalPOS);
    }


    /// <summary>
    /// Each POS appears once, and the list is sorted with the default string comparer.
    /// </summary>
    public List<String> GetInflectionTypeList(Boolean includeRoots) {
      List<String> rootList = new List<String>();
      foreach (Inflection inflection in InflectionList) {
        if (rootList.Contains(inflection.InflectedPOS) == false) {
          rootList.Add(inflection.InflectedPOS);
        }
        if (includeRoots == true && rootList.Contains(inflection.RootPOS) == false) {
          rootList.Add(inflection.RootPOS);
        }
      }
      rootList.Sort();
      return rootList;
    }


    /// <summary>
    /// rootPOS is compared as given, without substitution; reversible inflections also match by
    /// their TargetPOS.
    /// </summary>
    public List<Inflection> GetValidInflectionList(String rootPOS, Boolean allowReversibles) {
      List<Inflection> inflectionList = new List<Inflection>();
      foreach (Inflection inflection in InflectionList) {
        if (inflection.SourcePOS == rootPOS) {
          inflectionList.Add(inflection);
        }
        else if (allowReversibles == true && inflection.IsReversible == true) {
          if (inflection.TargetPOS == rootPOS) {
            inflectionList.Add(inflection);
          }
        }
      }
      return inflectionList;
    }
    /// <summary>
    /// Keeps the order of GetValidInflectionList without removing duplicates.
    /// </summary>
    public List<String> GetValidInflectionTypeList(String rootPOS, Boolean allowReversibles) {
      List<Inflection> inflectionList = GetValidInflectionList(rootPOS, allowReversibles);
      List<String> validList = new List<String>();
      foreach (Inflection inflection in inflectionList) {
        validList.Add(inflection.InflectedPOS);
      }
      return validList;
    }
  }
}
