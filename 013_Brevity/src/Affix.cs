/*
 * Defines one affix rule that rewrites a word by matching a pattern at its end, or at its start
 * when IsPrefix is set, and splicing in a replacement, in either direction. The constructor parses
 * the rule strings once. ApplyTransform, ApplyReverseTransform, GenerateInflectedForm and
 * GenerateRootForm all lead to GenerateSpecifiedForm, which checks the pattern character by
 * character using single-letter class markers, builds the new word, copies marked letters across,
 * and then applies German or Dutch "ge" handling. Vowel tests, syllable counting and the "ge"
 * tables serve that path, while the Spanish accent helpers are static and need no instance. Most
 * members read settings through ParentInflection and its ParentInflector, so ParentInflection must
 * be set before use.
 */
namespace Brevity
{
   using System;
public class Affix
{
	/// <summary>
	/// Parses the rule text: an optional leading digit on the source sets TargetSyllableCount, then
	/// one leading '-' is dropped from each string. Example: source "2-ing" and target "-ed" give
	/// TargetSyllableCount 2, SourceString "ing" and TargetString "ed". A leading '0' is read here
	/// as a count of zero, which disables the syllable check and is removed, so it does not reach
	/// the matcher as the onset marker. A null string throws, and IsPrefix and ParentInflection are
	/// left for the caller to set.
	/// </summary>
	public Affix(string sourceString, string targetString, QualifierEnum defaultQualifier)
	{
      if (sourceString.Length > 0 && Char.IsDigit(sourceString[0]))
      {
         // Only the first character is read, so "12x" gives a count of 1 and leaves "2x" as the
         // source.
         this.TargetSyllableCount = int.Parse(sourceString[0].ToString());
         sourceString = sourceString.Substring(1);
      }
      if (sourceString.Length > 0 && sourceString[0] == '-')
      {
         this.SourceString = sourceString.Substring(1);
      }
      else
      {
         this.SourceString = sourceString;
      }

      if (targetString.Length > 0 && targetString[0] == '-')
      {
         this.TargetString = targetString.Substring(1);
      }
      else
      {
         this.TargetString = targetString;
      }

      this.Qualifier = defaultQualifier;      
	}
   
   #region Properties
   
   /// <summary>
   /// Chooses the alignment: false anchors the pattern at the word's end and true at its start.
   /// GenerateSpecifiedForm reads it both for the match offset and for how the output is assembled.
   /// </summary>
   public bool IsPrefix { get; set; } = false;
   public string SourceString { get; set; }
   public string TargetString { get; set; }
   public QualifierEnum Qualifier { get; set; }
   /// <summary>
   /// Must be set before most members run. IsExtendedVowel, ToString, ParentLanguage and
   /// GenerateSpecifiedForm always dereference it and its ParentInflector, and IsVowel does so for
   /// characters outside a–z and the apostrophe.
   /// </summary>
   public Inflection ParentInflection { get; set; }   
   /// <summary>
   /// Zero means no syllable filter. Only the forward direction of GenerateSpecifiedForm checks it,
   /// so reverse transforms ignore it.
   /// </summary>
   public int TargetSyllableCount { get; private set; } = 0;
   /// <summary>
   /// Reaches two levels up the parent chain and throws if ParentInflection or its ParentInflector
   /// is null.
   /// </summary>
   public Language ParentLanguage { get {return this.ParentInflection.ParentInflector.ParentLanguage; }}
   
   /// <summary>
   /// True when the qualifier carries any bit of Grouped.
   /// </summary>
   public bool HasQualifier { get { return (this.Qualifier & QualifierEnum.Grouped) != QualifierEnum.None; } }
   #endregion
   
   public override string ToString()
   {
      // Formats the rule as source, target, source part of speech and target part of speech, for
      // example "ing > ed X > Y". It needs ParentInflection.
      return String.Format("{0} > {1} {2} > {3}", this.SourceString, this.TargetString, this.ParentInflection.SourcePOS, this.ParentInflection.TargetPOS);
   }
   
   /// <summary>
   /// Succeeds when the tested flags overlap this affix's Qualifier, or when the tested flags
   /// contain no Grouped bit at all. It therefore fails only for a grouped query that this affix
   /// does not share. The Dutch branch of GenerateSpecifiedForm uses it to decide whether to touch
   /// "ge".
   /// </summary>
   public bool MatchesQualifier(QualifierEnum testQualifier)
   {
      if ((testQualifier & this.Qualifier) != QualifierEnum.None)
      {
         return true;
      }
      if ((testQualifier & QualifierEnum.Grouped) == QualifierEnum.None)
      {         
         return true;
      }
      return false;
   }
   
   /// <summary>
   /// Lists the eighteen pattern characters that GenerateSpecifiedForm treats as letter classes
   /// rather than literals, both when matching the pattern and when copying letters into the
   /// replacement. A character handled by a new case there must also be added here, or it stays
   /// literal.
   /// </summary>
   public bool IsMarker(char ch)
   {
      if (ch == 'A' || ch == 'V' || ch == 'C' || ch == 'D' || ch == 'R' || ch == '0' || ch == 'S' || ch == 'W' || ch == '^' || ch == '/' || ch == 'U' || ch == '|' || ch == 'L' || ch == '!' || ch == '%' || ch == '4' || ch == 'M' || ch == '#')
      {
         return true;
      }
      return false;
   }
   
   public bool IsExtendedVowel(char ch)
   {
      // AllowYAsVowel widens IsVowel with lowercase 'y' only. An uppercase 'Y' still goes through
      // IsVowel, which rejects it.
      if(this.ParentInflection.ParentInflector.AllowYAsVowel)
      {
         if (ch == 'y' || this.IsVowel(ch))
         {
            return true;
         }
         return false;
      }
      else
      {
         return this.IsVowel(ch);
      }
   }
   
   public bool IsVowel(char ch)
   {
      // Lowercasing first lets both the plain and the accented checks below cover capitals as
      // well.
      ch = Char.ToLower(ch);
      if (ch == 'a' || ch == 'e' || ch == 'i' || ch == 'o' || ch == 'u')
      {
         return true;
      }
      // Any other ASCII letter, including 'y', is a consonant and returns before the parent
      // inflector is read.
      if (ch >= 'a' && ch <= 'z')
      {
         return false;
      }
      // The apostrophe is rejected here as well, so it never reaches the language branch.
      if (ch == '\'')
      {
         return false;
      }
      // For English only é (0xe9) counts among characters outside a–z. Other accented letters,
      // digits and punctuation are not vowels.
      if(this.ParentInflection.ParentInflector.IsEnglish)
      {
         if (ch == 0xe9)
         {
            return true;
         }
         return false; 
      }
      else
      {
         //a, e, i, o, u, 
         //á, à, â, ä, å, æ, 
         //é, è, ê, ë, 
         //í, ì, î, ï, 
         //ó, ò, ô, ö, ø, 
         //ú, ù, û, ü         
         if (ch == 0xe1 || ch == 0xe0 || ch == 0xe2 || ch == 0xe4 || ch == 0xe5)
         {
            return true;
         }
         else if(ch == 0xe6)
         {  // æ
            return true;
         }
         else if(ch == 0xe9 || ch == 0xe8  || ch == 0xea  || ch == 0xeb)
         {
            //'é', 'è', 'ê', 'ë',
            return true;
         }
         else if(ch == 0xed || ch == 0xec || ch == 0xee || ch == 0xef)
         {
            //'í', 'ì', 'î', 'ï',
            return true;
         }
         else if(ch == 0xf3 || ch == 0xf2 || ch == 0xf4 || ch == 0xf6 || ch == 0xf8)
         {
            //'ó', 'ò', 'ô', 'ö', 'ø'
            return true;
         }
         else if(ch == 0xfa || ch == 0xf9 || ch == 0xfb || ch == 0xfc)
         {
            //'ú', 'ù', 'û', 'ü',           
            return true;
         }      
         // Anything else outside a–z, such as digits, hyphens or accented consonants, is not a
         // vowel.
         return false;
      }
   }
   
   /// <summary>
   /// Counts vowel groups as syllables, never fewer than one. The two flags track whether the scan
   /// is in the opening consonant run, inside a vowel group, or in consonants after a vowel. The
   /// count starts at 1 for the first group and rises each time a vowel follows such consonants.
   /// Example "table": t opens the word, a starts group one, b and l are consonants, and the final
   /// e after "bl" counts as a vowel, giving 2. An empty string throws on s[0].
   /// </summary>
   public int GetSyllableCount(string entry)
   {
      bool isVowel;
      int syllableCount = 1;
      string s = entry.ToLower();
      bool prevIsVowel;
      bool prevIsCon;
      // These rewrites insert a 'z' between vowels that are sounded separately, so the scan sees
      // two groups. For example "duet" becomes "duzet" and counts 2 instead of 1. Replace acts on
      // every occurrence, even though the guards look only at the word's ending.
      if (s.Contains("ue") && (!s.EndsWith("ue") && !s.EndsWith("uel")))
      {
         s = s.Replace("ue", "uze");
      }
      if (s.Contains("eo"))
      {
         s = s.Replace("eo", "ezo");
      }
      if (s.Contains("ua") && !s.EndsWith("dual"))
      {
         s = s.Replace("ua", "uza");
      }
      if (s.Contains("uous"))
      {
         s = s.Replace("uous", "uzous");
      }
      // A word containing "xious" or "cious" is left as is, so its "iou" stays one group.
      if (s.Contains("ious") && !s.Contains("xious") && !s.Contains("cious"))
      {
         s = s.Replace("ious", "izous");
      }
      // The first character only seeds the state and the loop starts at 1. A leading 'y' is judged
      // by IsVowel, which treats it as a consonant.
      prevIsVowel = IsVowel(s[0]);
      prevIsCon = !prevIsVowel;
      for (int i = 1; i < s.Length; i++)
      {
         // A 'y' is a vowel at the end after a consonant ("happy" gives 2) and between consonants,
         // and a consonant next to a vowel on either side. The end case is tested first, so s[i +
         // 1] is read only when i is not the last index or when a preceding vowel short-circuits
         // the test.
         if (s[i] == 'y')
         {
            if (i == s.Length - 1 && !IsVowel(s[i - 1]))
            {
               isVowel = true;
            }
            else
            {
               if (IsVowel(s[i - 1]) || IsVowel(s[i + 1]))
               {
                  isVowel = false;
               }
               else
               {
                  isVowel = true;
               }
            }
         }
         else if (s[i] == 'e' && !prevIsVowel)
         {
            // An 'e' outside a vowel group is silent when it ends the word after a consonant,
            // unless that consonant is an 'l' after another consonant at index 3 or later. So
            // "make" stays at 1 while "able" gives 2. prevIsVowel here is the state flag, not a
            // look at s[i - 1].
            if (i == s.Length - 1 && !IsVowel(s[i - 1]))
            {
               if (i > 2 && s[i - 1] == 'l' && !IsVowel(s[i - 2]))
               {
                  isVowel = true;
               }
               else
               {
                  isVowel = false;
               }
            }
            else
            {
               isVowel = true;
            }
         }
         else
         {
            isVowel = IsVowel(s[i]);
         }
         // The first vowel after the opening consonants joins the initial count of 1 without
         // incrementing it.
         if (prevIsCon)
         {
            if (isVowel)
            {
               prevIsCon = false;
               prevIsVowel = true;
            }
            else
            {
               continue;
            }
         }
         else
         {
            if (prevIsVowel)
            {
               if (!isVowel)
               {
                  // A consonant ends the vowel group and leaves both flags false, which marks
                  // consonants that follow a vowel.
                  prevIsVowel = false;
               }
               else
               {
                  continue;
               }
            }
            else
            {
               // This is the only place the count rises: a vowel after a consonant that followed a
               // vowel group.
               if (isVowel)
               {
                  prevIsVowel = true;
                  syllableCount = syllableCount + 1;
               }
               continue;
            }
         }
      }
      return syllableCount;
   }
   
   
   /// <summary>
   /// Forward, it matches SourceString and writes TargetString; reverse swaps the two. It returns
   /// null on any failed check: wrong syllable count, a pattern longer than the word, a forbidden
   /// whole-word match, an apostrophe or hyphen before a suffix, a character mismatch, an unclosed
   /// marker pair, or a result with no vowel. On success it builds the word, replaces markers in
   /// the replacement with letters from the word, then applies the language-specific "ge" step.
   /// </summary>
   private string GenerateSpecifiedForm(string wordString, bool reverseTransform, bool isInflection)
   {
      string befix = null;
		char testCh;
		char wordCh;
      string overrideString;
      string overrideStringPlus;
      int tOffset;
      int wOffset;
      char markStruckChar = '\0';
      char testChar = '\0';
      // empressMode comes from IsPhonological. When it is true, marker characters are compared
      // literally and the final vowel check is skipped.
      bool hasMarker = false, empressMode = this.ParentInflection.ParentInflector.IsPhonological;
      System.Text.StringBuilder builder = new System.Text.StringBuilder(25);
		// The syllable filter applies only forward. With TargetSyllableCount 2, for example,
		// "make" (1 syllable) is rejected before any matching.
		if(!reverseTransform && this.TargetSyllableCount > 0)
		{
			if(this.GetSyllableCount(wordString) != this.TargetSyllableCount)
			{
				return null;
			}
		}
      int wStart = wordString.Length;
      if(reverseTransform)
      {
         overrideString = this.TargetString;
         overrideStringPlus = this.SourceString;
      }
      else
      {
         overrideString = this.SourceString;
         overrideStringPlus = this.TargetString;
      }
      // Text up to and including the last space in the replacement is split off as befix and
      // prepended at the very end, so markers and alignment deal only with the final word. For
      // example "x yz" gives befix "x " and replacement "yz".
      if (overrideStringPlus.Contains(' '))
      {
         int spaceOffset = overrideStringPlus.LastIndexOf(' ');
         befix = overrideStringPlus.Substring(0, spaceOffset + 1);
         overrideStringPlus = overrideStringPlus.Substring(spaceOffset + 1);
      }
      // A null or empty pattern gives orLen 0. It then matches any word, and the replacement is
      // simply appended, or prepended for a prefix.
      int orLen = 0;
      if (overrideString != null)
      {
         orLen = overrideString.Length;
      }
      // A pattern longer than the word can never match, and returning here also keeps the index
      // arithmetic below inside the word.
      if (orLen > wStart)
      {
         return null;
      }
		// For root forms (not inflections), a pattern may consume the entire word only if it
		// starts with '0', or starts with C, V, ^ or / and is at least five characters long. Any
		// other whole-word match returns null, and inflections skip this check.
		if (!isInflection && orLen > 0 && orLen == wStart)
		{
			switch (overrideString[0])
			{
				case 'C':
				case 'V':
				case '^':
				case '/':
					if (orLen < 5)
					{
						return null;
					}
					break;
				case '0':
					break;
				default:
					return null;
			}
		}
      wOffset = 0;
		// Suffixes align with the word's last orLen characters and prefixes with its first. For
		// example, the word "stop" with a pattern of length 1 gives wOffset 3.
		if (!this.IsPrefix)
		{
			wOffset = wStart - orLen;
		}
      char wordCharPrevious;
      // A suffix may not attach directly after an apostrophe or a hyphen. Prefixes and whole-word
      // matches (wOffset 0) skip this test.
      if(wOffset > 0)
      {
         wordCharPrevious = wordString[wOffset - 1];
         if(wordCharPrevious == '\'' || wordCharPrevious == '-')
         {
            return null;
         }
      }
		// Walks the pattern against the aligned slice. Literal characters must match exactly, and
		// each marker tests a class of letter. D, R and % also carry state across iterations in
		// markStruckChar and testChar.
		for (int i = 0; i < orLen; i++)
		{
			testCh = overrideString[i];
			wordCh = wordString[wOffset + i];
			if(!empressMode && this.IsMarker(testCh))
         {
            hasMarker = true;
            // 'A' accepts any letter by Char.IsLetter, accented ones included.
            if (testCh == 'A')
				{
					if (Char.IsLetter(wordCh) == false)
					{
						return null;
					}
				}
				else if (testCh == 'V' || testCh == 'W')
				{
					// 'V' and 'W' accept any vowel by IsVowel, so 'y' fails here even when
					// AllowYAsVowel is set.
					if (this.IsVowel(wordCh) == false)
					{
						return null;
					}
				}
				else if (testCh == '^')
				{
					// '^' needs a vowel and rejects words for which HasTerminalAccent returns
					// true.
					if (this.IsVowel(wordCh) == false)
					{
						return null;
					}
					if (this.HasTerminalAccent(wordString) == true)
					{
						return null;
					}
				} 
				else if (testCh == '/')
				{
					// '/' needs one of the five acute vowels, in either case. IsVowel runs first,
					// so for English only é can pass.
					if (this.IsVowel(wordCh) == false)
					{
						return null;
					}
					switch (Char.ToLower(wordCh))
					{
						case 'á':
						case 'é':
						case 'í':
						case 'ó':
						case 'ú':
							break;
						default:
							return null; //not accentable
					}
				}
				else if (testCh == 'U')
				{
					// 'U' accepts only the five diaeresis vowels in either case, with no IsVowel
					// test.
					switch (Char.ToLower(wordCh))
					{
						case 'ä':
						case 'ë':
						case 'ï':
						case 'ö':
						case 'ü':
							break;

						default:
							return null; //not umlautable
					}
				}
				else if (testCh == 'C' || testCh == 'S')
				{
					// 'C' and 'S' accept a letter that is not a vowel, and 'y' passes because
					// IsVowel rejects it.
					if (Char.IsLetter(wordCh) == false || this.IsVowel(wordCh) == true)
					{
						return null;
					}
				}
				else if (testCh == '|')
				{
					// '|' accepts l, m, n or r, or an 'h' not preceded by c or t. The look-behind
					// runs only when the 'h' is at word index 2 or later, so an 'h' at index 1
					// passes whatever precedes it.
					if (Char.ToLower(wordCh) == 'h')
					{
						//look behind - if this character is an 'h', check for [cht]h.
						if (wOffset + i - 1 > 0)
                  {
                     testCh = Char.ToLower(wordString[wOffset + i - 1]);
                     if (testCh == 'c' || testCh == 't')
                     {
                        return null;
                     }
                  }
					}
					else
					{
						switch (Char.ToLower(wordCh))
						{
							case 'l':
							case 'm':
							case 'n':
							case 'r':
								break;
							default:
								return null;
						}
					}
				}
				else if (testCh == '!')
				{
					// '!' is the counterpart of '|' for consonants: l, m, n and r fail, and an 'h'
					// passes only after c or t. At index 0 there is nothing to look behind, so an
					// 'h' there passes.
					if (Char.IsLetter(wordCh) == false || this.IsVowel(wordCh) == true)
					{
						return null;
					}
					if (Char.ToLower(wordCh) == 'h')
					{
						//look behind - if this character is an 'h', check for [cht]h.
						if (wOffset + i - 1 >= 0)
						{
							testCh = Char.ToLower(wordString[wOffset + i - 1]);
							switch (testCh)
							{
								case 'c':
								case 't':
									break;
								default:
									return null;
							}
						}
					}
					else
					{
						switch (Char.ToLower(wordCh))
						{
							case 'l':
							case 'm':
							case 'n':
							case 'r':
								return null;
						}
					}
				}
				else if (testCh == '%')
				{
					// '%' works in pairs. The first records the letter; the second must be 'h'
					// with the recorded letter c or t, which then resets testChar. Pattern "%%" on
					// a word ending "th" matches, and on one ending "sh" it fails. A pair left
					// open fails after the loop.
					if (testChar == '\0') //first detection
					{
						testChar = Char.ToLower(wordCh);
					}
					else //second detection.
					{
						if (Char.ToLower(wordCh) != 'h')
						{
							return null;
						}
						switch (testChar)
						{
							case 'c':
							case 't':
								testChar = '\0';
								break;
							default:
								return null;
						}
					}
				}
				else if (testCh == '4')
				{
					// '4' needs an 'h' directly after c or t, and an 'h' at word index 0 fails.
					if (Char.ToLower(wordCh) != 'h')
					{
						return null;
					}
					if (wOffset + i - 1 < 0)
					{
						return null;
					}
					testCh = Char.ToLower(wordString[wOffset + i - 1]);
					switch (testCh)
					{
						case 'c':
						case 't':
							break;
						default:
							return null;
					}
				}
				else if (testCh == 'L')
				{
					// 'L' accepts r or l, and 'M' below accepts m or n, both ignoring case.
					testCh = Char.ToLower(wordCh);
					if (testCh != 'r' && testCh != 'l')
					{
						return null;
					}
				}
				else if (testCh == 'M')
				{
					testCh = Char.ToLower(wordCh);
					if (testCh != 'm' && testCh != 'n')
					{
						return null;
					}
				}
				else if (testCh == '#') //special.
				{
					// '#' accepts the character 0xdf unchanged, or s, x or z in either case.
					if (wordCh != 0xdf)
					{
						switch (Char.ToLower(wordCh))
						{
							case 's':
							case 'x':
							case 'z':
								break;
							default:
								return null;
						}
					}

				}
				else if (testCh == 'D')
				{
					// 'D' matches a consonant letter and works in pairs. The first D records the
					// letter, and the second must be the same exact character, case included, and
					// clears it, so "DD" matches a doubled consonant such as "ll". 'R' does the
					// same for vowels and shares markStruckChar, so D and R pairs must not
					// interleave.
					if (Char.IsLetter(wordCh) == false || this.IsVowel(wordCh) == true)
					{
						return null;
					}
					if (markStruckChar == 0) //first mention
					{
						markStruckChar = wordCh;
					}
					else
					{
						if (wordCh != markStruckChar)
						{
							return null;
						}
						markStruckChar = '\0';
					}
				}
				else if (testCh == 'R')
				{
					if (Char.IsLetter(wordCh) == false || this.IsVowel(wordCh) == false)
					{
						return null;
					}
					if (markStruckChar == 0) //first mention
					{
						markStruckChar = wordCh;
					}
					else
					{
						if (wordCh != markStruckChar)
						{
							return null;
						}
						markStruckChar = '\0';
					}
				}
				else if (testCh == '0') //aka 'isOnset'
				{
					// '0' requires the aligned character to be the word's first and not a vowel.
					// It can therefore match only as pattern index 0 of a pattern that begins the
					// word, a prefix or a whole-word match.
					if (wOffset + i != 0)
					{
						return null; //not the first letter
					}
					if (this.IsVowel(wordCh) == true)
					{
						return null; //first letter must not be a vowel.
					}
				}
			}
			else //else marker.
			{
            // Outside markers the comparison is exact and case-sensitive, and in empressMode every
            // pattern character lands here.
            if(testCh != wordCh)
            {
               return null;
            }
			}
      }
      // A D or R pair opened but not closed, or a lone '%', fails the whole match.
      if (markStruckChar != '\0')
      {
         return null;
      }
      if (testChar != '\0')
      {
         return null;
      }

      //Generate the word
      if (this.IsPrefix)
      {
         // For a prefix the replacement takes the place of the first orLen characters, and for a
         // suffix of the last ones. Either way the replacement starts at builder index wOffset (0
         // for prefixes), which the marker pass below relies on.
         builder.Append(overrideStringPlus);
         builder.Append(wordString.Substring(orLen));
      }
		else
		{
			string appendPrefix2;
         // When orLen is 0, wOffset equals the word length and the whole word is kept ahead of the
         // appended replacement.
         if (wOffset < wStart)
         {
            appendPrefix2 = wordString.Substring(0, wOffset);
         }
         else
         {
            appendPrefix2 = wordString;
         }
			builder.Append(appendPrefix2);
         builder.Append(overrideStringPlus);
      }

      //Structure the markers
      if (hasMarker)
      {
         // Each marker in the replacement is replaced with a letter taken from the word, using the
         // pattern to find which letter. oOffset walks the pattern forward to the next compatible
         // marker: the same letter, D accepting C or S, R accepting V, W, ^ or /, W accepting R,
         // and S accepting D. The word character at that pattern position overwrites the marker at
         // wOffset + tOffset.
         char lastAction = '\0';
         tOffset = 0;
         int oOffset = 0;
         for (; tOffset < overrideStringPlus.Length; tOffset++)
         {
            testCh = overrideStringPlus[tOffset];
            if (this.IsMarker(testCh))
            {
               while (true)
               {
                  // If no compatible marker remains in the pattern, oOffset runs past its end and
                  // the indexer throws; ApplyTransform and ApplyReverseTransform turn that into
                  // null.
                  wordCh = overrideString[oOffset];
                  if (wordCh == testCh)
                  {
                     break;
                  }
                  if (testCh == 'D')
                  {
                     if (wordCh == 'C' || wordCh == 'S') //uppercased consonant counts.
                     {
                        break;
                     }
                  }
                  else if (testCh == 'R')
                  {
                     if (wordCh == 'V' || wordCh == 'W' || wordCh == '^' || wordCh == '/') //uppercase or accented vowel counts.
                     {
                        break;
                     }
                  }
                  else if (testCh == 'W' && wordCh == 'R') //however, any vowel counts.
                  {
                     break;
                  }
                  else if (testCh == 'S' && wordCh == 'D') //however, any consonant counts.
                  {
                     break;
                  }
                  oOffset++;
               }

               builder[wOffset + tOffset] = wordString[wOffset + oOffset];
               oOffset++;
               // A D or R that starts a run moves oOffset back, so the next marker of the same
               // kind copies the same letter again. Example: pattern "C", replacement "DDing",
               // word "stop" give builder "stoDDing". The first D finds C at pattern 0, copies 'p'
               // and steps back; the second D copies 'p' again, giving "stopping".
               if (testCh == 'D' || testCh == 'R')
               {
                  if (testCh != lastAction)
                  {
                     oOffset--;
                  }

               }
            }
            // lastAction records every replacement character, literal or marker, so any other
            // character between two D or R markers breaks the run.
            lastAction = testCh;
         }
      }
      //check for vowels.
      if(empressMode == false)
      {
         // Unless in empressMode, a result with no vowel by IsExtendedVowel is rejected, so 'y'
         // counts only when AllowYAsVowel is set.
         bool foundVowel = false;
         for (int i = 0; i < builder.Length; i++)
         {
            if (IsExtendedVowel(builder[i]))
            {
               foundVowel = true;
               break;
            }
         }
         if (foundVowel == false)
         {
            return null;
         }
      }
      // German: befix is inserted before the ge lookup, so prefix-based table entries see the
      // befix text at the start. When the actual move is from VB to VBRD (forward on a VB-to-VBRD
      // rule or reverse on a VBRD-to-VB rule), "ge" is inserted at the index from
      // GermanGetGeInsertionVB_VBRD. The opposite move removes two characters at the index from
      // GermanGetGeRemovalVBRD_VB, and -1 from either table means no change.
      if (this.ParentInflection.ParentInflector.IsGerman)
      {
         if (befix != null)
         {
            builder.Insert(0, befix);
         }
         // spaceFlag records that ge was inserted or removed, and it then forces the
         // GermanFixEszett start index to 0.
         bool spaceFlag = false;
         if((!reverseTransform && (String.Equals(this.ParentInflection.SourcePOS, "VB") && String.Equals(this.ParentInflection.TargetPOS, "VBRD"))) || ( reverseTransform && (String.Equals(this.ParentInflection.SourcePOS, "VBRD") && String.Equals(this.ParentInflection.TargetPOS, "VB"))))
         {
            int geInsertPos = GermanGetGeInsertionVB_VBRD(builder.ToString());
            if (geInsertPos >= 0)
            {
               spaceFlag = true;
               builder.Insert(geInsertPos, "ge");
            }
         }
         else if ((!reverseTransform && (String.Equals(this.ParentInflection.SourcePOS, "VBRD") && String.Equals(this.ParentInflection.TargetPOS, "VB"))) || (reverseTransform && (String.Equals(this.ParentInflection.SourcePOS, "VB") && String.Equals(this.ParentInflection.TargetPOS, "VBRD"))))
         {
            int geRemovePos = GermanGetGeRemovalVBRD_VB(builder.ToString());
            if (geRemovePos >= 0)
            {
               if(builder.Length > (geRemovePos - 2))
               {
                  spaceFlag = true;
                  builder.Remove(geRemovePos, 2);
               }
            }
         }
         //set the output
         string check = builder.ToString();
         // The GermanFixEszett start index is the output length minus the TargetString length
         // minus one, clamped at 0. For example, an output of 10 characters with target "en" gives
         // 7.
         int eszSearch = check.Length - this.TargetString.Length - 1;
         
         if (eszSearch < 0)
         {
            eszSearch = 0;
         }
         //don't fuss over ß if compound adj was subtracted.
         if (spaceFlag)
         {
            eszSearch = 0;
         }

         return this.GermanFixEszett(check, eszSearch);
      }
      else if (this.ParentInflection.ParentInflector.IsDutch)
      {
         if (befix != null)
         {
            builder.Insert(0, befix);
         }
         // Dutch changes ge only for affixes matching Group3 or Group4. Group3 always inserts "ge"
         // at index 0 or removes the first two characters. Otherwise the Dutch tables give the
         // index, and the same VB/VBRD direction test as the German branch picks insertion or
         // removal.
         if (this.MatchesQualifier(QualifierEnum.Group3) || this.MatchesQualifier(QualifierEnum.Group4))
         {
            if ((!reverseTransform && (String.Equals(this.ParentInflection.SourcePOS, "VB") && String.Equals(this.ParentInflection.TargetPOS, "VBRD"))) || (reverseTransform && (String.Equals(this.ParentInflection.SourcePOS, "VBRD") && String.Equals(this.ParentInflection.TargetPOS, "VB"))))
            {
               int geInsertPos = this.MatchesQualifier(QualifierEnum.Group3)? 0:  DutchGetGeInsertionVB_VBRD(builder.ToString());
               if (geInsertPos >= 0)
               {
                  builder.Insert(geInsertPos, "ge");
               }
            }
            else if ((!reverseTransform && (String.Equals(this.ParentInflection.SourcePOS, "VBRD") && String.Equals(this.ParentInflection.TargetPOS, "VB"))) || (reverseTransform && (String.Equals(this.ParentInflection.SourcePOS, "VB") && String.Equals(this.ParentInflection.TargetPOS, "VBRD"))))
            {
               int geRemovePos = this.MatchesQualifier(QualifierEnum.Group3)? 0: DutchGetGeRemovalVBRD_VB(builder.ToString());
               if (geRemovePos >= 0)
               {
                  if (builder.Length > (geRemovePos - 2))
                  {
                     builder.Remove(geRemovePos, 2);
                  }
               }
            }
         }
         //set the output
         string check = builder.ToString();

         return check;
      }
      else //not German or Dutch
      {
         // In other languages befix goes in front of the finished word with no further change.
         if (befix != null)
         {
            return befix + builder.ToString();
         }
         else
         {
            return builder.ToString();
         }
      }
	}
   
   public bool HasTerminalAccent(string word)
   {
      return false;
   }
   
   public string GermanFixEszett(string word, int startIndex)
   {
      return word;
   }
   /// <summary>
   /// Returns where to insert "ge" in a German word: 0 by default, or -1 for none. Known stems at
   /// the end are tried first and put ge just before the stem. Leading particles follow, some
   /// giving their length and some -1. The first matching test wins, so "bekommen" must stay above
   /// "kommen", and "aufber" and "aufer" above "auf". Example "aufmacht": it ends in "macht", so
   /// length 8 minus 5 gives 3, and the caller builds "aufgemacht". A word such as "kauft" matches
   /// nothing and gets 0, giving "gekauft".
   /// </summary>
   private static int GermanGetGeInsertionVB_VBRD(string wordString)
   {
      int returnPos = 0;
      var lower = wordString.ToLower();

      if (lower.EndsWith("iert"))
      {
         returnPos = -1;
      }
      else if (lower.EndsWith("macht"))
      {
         returnPos = wordString.Length - 5;
      }
      else if (lower.EndsWith("halten"))
      {
         returnPos = wordString.Length - 6;
      }
      else if (lower.EndsWith("geben"))
      {
         returnPos = wordString.Length - 5;
      }
      else if (lower.EndsWith("bekommen"))
      {
         returnPos = -1;
      }
      else if (lower.EndsWith("kommen"))
      {
         returnPos = wordString.Length - 6;
      }
      else if (lower.EndsWith("sehen"))
      {
         returnPos = wordString.Length - 5;
      }
      else if (lower.EndsWith("bringen"))
      {
         returnPos = wordString.Length - 7;
      }
      else if (lower.EndsWith("laufen"))
      {
         returnPos = wordString.Length - 6;
      }
      else if (lower.EndsWith("worfen"))
      {
         returnPos = wordString.Length - 6;
      }
      else if (lower.EndsWith("heben"))
      {
         returnPos = wordString.Length - 5;
      }
      else if (lower.EndsWith("fallen"))
      {
         returnPos = wordString.Length - 6;
      }
      else if (lower.EndsWith("fahren"))
      {
         returnPos = wordString.Length - 6;
      }
      else if (lower.EndsWith("schlagen"))
      {
         returnPos = wordString.Length - 8;
      }
      else if (lower.EndsWith("zogen"))
      {
         returnPos = wordString.Length - 5;
      }
      else if (lower.EndsWith("standen"))
      {
         returnPos = wordString.Length - 7;
      }
      else if (lower.EndsWith("blieben"))
      {
         returnPos = wordString.Length - 7;
      }
      else if (lower.EndsWith("schrieben"))
      {
         returnPos = wordString.Length - 9;
      }
      else if (lower.EndsWith("gangen"))
      {
         returnPos = wordString.Length - 6;
      }
      else if (lower.EndsWith("lassen"))
      {
         returnPos = wordString.Length - 6;
      }
      else if (lower.EndsWith("sprochen"))
      {
         returnPos = wordString.Length - 8;
      }
      else if (lower.EndsWith("tun"))
      {
         returnPos = wordString.Length - 3;
      }
      else if (lower.EndsWith("nehmen"))
      {
         returnPos = wordString.Length - 6;
      }
      else if (lower.EndsWith("bracht"))
      {
         returnPos = wordString.Length - 6;
      }
      else if (lower.EndsWith("sehen"))
      {
         returnPos = wordString.Length - 5;
      }
      else if (lower.EndsWith("wesen"))
      {
         returnPos = wordString.Length - 5;
      }
      else if (lower.StartsWith("aufeinander"))
      {
         returnPos = 11;
      }
      else if (lower.StartsWith("auseinander"))
      {
         returnPos = 11;
      }
      else if (lower.StartsWith("aneinander"))
      {
         returnPos = 10;
      }
      else if (lower.StartsWith("zusammen"))
      {
         returnPos = 8;
      }
      else if (lower.StartsWith("aufber"))
      {
         returnPos = -1;
      }
      else if (lower.StartsWith("aufer"))
      {
         returnPos = -1;
      }
      else if (lower.StartsWith("austro"))
      {
         returnPos = -1;
      }
      else if (lower.StartsWith("heraus"))
      {
         returnPos = 6;
      }
      else if (lower.StartsWith("nieder"))
      {
         returnPos = 6;
      }
      else if (lower.StartsWith("weiter"))
      {
         returnPos = 6;
      }
      else if (lower.StartsWith("zurück"))
      {
         returnPos = 6;
      }
      else if (lower.StartsWith("ausge"))
      {
         returnPos = -1;
      }
      else if (lower.StartsWith("durch"))
      {
         returnPos = 5;
      }
      else if (lower.StartsWith("heran"))
      {
         returnPos = 5;
      }
      else if (lower.StartsWith("unter"))
      {
         returnPos = -1;
      }
      else if (lower.StartsWith("vorbe"))
      {
         returnPos = -1;
      }
      else if (lower.StartsWith("abbe"))
      {
         returnPos = -1;
      }
      else if (lower.StartsWith("abge"))
      {
         returnPos = -1;
      }
      else if (lower.StartsWith("ange"))
      {
         returnPos = -1;
      }
      else if (lower.StartsWith("heim"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("hoch"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("nach"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("über"))
      {
         returnPos = -1;
      }
      else if (lower.StartsWith("umge"))
      {
         returnPos = -1;
      }
      else if (lower.StartsWith("fest"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("fort"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("auf"))
      {
         returnPos = 3;
      }
      else if (lower.StartsWith("aus"))
      {
         returnPos = 3;
      }
      else if (lower.StartsWith("bei"))
      {
         returnPos = 3;
      }
      else if (lower.StartsWith("ein"))
      {
         returnPos = 3;
      }
      else if (lower.StartsWith("ern"))
      {
         returnPos = 0;
      }
      else if (lower.StartsWith("hin"))
      {
         returnPos = 3;
      }
      else if (lower.StartsWith("mit"))
      {
         returnPos = 3;
      }
      else if (lower.StartsWith("ver"))
      {
         returnPos = -1;
      }
      else if (lower.StartsWith("vor"))
      {
         returnPos = 3;
      }
      else if (lower.StartsWith("weg"))
      {
         returnPos = 3;
      }
      else if (lower.StartsWith("zer"))
      {
         returnPos = -1;
      }
      else if (lower.StartsWith("ab"))
      {
         returnPos = 2;
      }
      else if (lower.StartsWith("an"))
      {
         returnPos = 2;
      }
      else if (lower.StartsWith("be"))
      {
         returnPos = -1;
      }
      else if (lower.StartsWith("ge"))
      {
         returnPos = -1;
      }
      else if (lower.StartsWith("um"))
      {
         returnPos = 2;
      }
      else if (lower.StartsWith("zu"))
      {
         returnPos = 2;
      }
      else if (lower.StartsWith("e"))
      {
         returnPos = -1;
      }
      return returnPos;
   }
   /// <summary>
   /// Returns the index of a "ge" to delete from a German word, or -1 to leave it. Endings are
   /// tried first and give the index where the stem's ge begins. Particle-plus-ge prefixes then
   /// give the particle length, and a bare leading "ge" is tested last and gives 0. The caller
   /// deletes two characters at that index whatever they are; entries such as "zumachen" and
   /// "zubleiben" point at "zu". Example "aufgeräumt" matches "aufge" and gives 3, leaving
   /// "aufräumt", while "gemacht" matches only the final test and gives 0.
   /// </summary>
   private static int GermanGetGeRemovalVBRD_VB(string wordString)
   {
      int returnPos = -1;
      var lower = wordString.ToLower();
      if (lower.EndsWith("ieren"))
      {
         returnPos = -1;
      }
      else if (lower.EndsWith("zumachen"))
      {
         returnPos = wordString.Length - 8;
      }
      else if (lower.EndsWith("gehalten"))
      {
         returnPos = wordString.Length - 8;
      }
      else if (lower.EndsWith("geben"))
      {
         returnPos = wordString.Length - 5;
      }
      else if (lower.EndsWith("bekommen"))
      {
         returnPos = -1;
      }
      else if (lower.EndsWith("gekommen"))
      {
         returnPos = wordString.Length - 8;
      }
      else if (lower.EndsWith("gesehen"))
      {
         returnPos = wordString.Length - 7;
      }
      else if (lower.EndsWith("gebracht"))
      {
         returnPos = wordString.Length - 8;
      }
      else if (lower.EndsWith("gelaufen"))
      {
         returnPos = wordString.Length - 8;
      }
      else if (lower.EndsWith("geworfen"))
      {
         returnPos = wordString.Length - 8;
      }
      else if (lower.EndsWith("gehoben"))
      {
         returnPos = wordString.Length - 7;
      }
      else if (lower.EndsWith("gefallen"))
      {
         returnPos = wordString.Length - 8;
      }
      else if (lower.EndsWith("gefahren"))
      {
         returnPos = wordString.Length - 8;
      }
      else if (lower.EndsWith("geschlagen"))
      {
         returnPos = wordString.Length - 10;
      }
      else if (lower.EndsWith("geziehen"))
      {
         returnPos = wordString.Length - 8;
      }
      else if (lower.EndsWith("zubleiben"))
      {
         returnPos = wordString.Length - 9;
      }
      else if (lower.EndsWith("geschreiben"))
      {
         returnPos = wordString.Length - 11;
      }
      else if (lower.EndsWith("zugehen"))
      {
         returnPos = wordString.Length - 7;
      }
      else if (lower.EndsWith("gelassen"))
      {
         returnPos = wordString.Length - 8;
      }
      else if (lower.EndsWith("zusprechen"))
      {
         returnPos = wordString.Length - 10;
      }
      else if (lower.EndsWith("getan"))
      {
         returnPos = wordString.Length - 5;
      }
      else if (lower.EndsWith("genommen"))
      {
         returnPos = wordString.Length - 8;
      }
      else if (lower.EndsWith("zubringen"))
      {
         returnPos = wordString.Length - 9;
      }
      else if (lower.EndsWith("gesehen"))
      {
         returnPos = wordString.Length - 7;
      }
      else if (lower.StartsWith("aufeinanderge"))
      {
         returnPos = 11;
      }
      else if (lower.StartsWith("auseinanderge"))
      {
         returnPos = 11;
      }
      else if (lower.StartsWith("aneinanderge"))
      {
         returnPos = 10;
      }
      else if (lower.StartsWith("zusammenge"))
      {
         returnPos = 8;
      }
      else if (lower.StartsWith("aufber"))
      {
         returnPos = -1;
      }
      else if (lower.StartsWith("aufer"))
      {
         returnPos = -1;
      }
      else if (lower.StartsWith("austro"))
      {
         returnPos = -1;
      }
      else if (lower.StartsWith("herausge"))
      {
         returnPos = 6;
      }
      else if (lower.StartsWith("niederge"))
      {
         returnPos = 6;
      }
      else if (lower.StartsWith("weiterge"))
      {
         returnPos = 6;
      }
      else if (lower.StartsWith("zurückge"))
      {
         returnPos = 6;
      }
      else if (lower.StartsWith("ausge"))
      {
         returnPos = -1;
      }
      else if (lower.StartsWith("durchge"))
      {
         returnPos = 5;
      }
      else if (lower.StartsWith("herange"))
      {
         returnPos = 5;
      }
      else if (lower.StartsWith("unter"))
      {
         returnPos = -1;
      }
      else if (lower.StartsWith("vorbe"))
      {
         returnPos = -1;
      }
      else if (lower.StartsWith("abbe"))
      {
         returnPos = -1;
      }
      else if (lower.StartsWith("abge"))
      {
         returnPos = -1;
      }
      else if (lower.StartsWith("ange"))
      {
         returnPos = -1;
      }
      else if (lower.StartsWith("heimge"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("hochge"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("nachge"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("über"))
      {
         returnPos = -1;
      }
      else if (lower.StartsWith("umge"))
      {
         returnPos = -1;
      }
      else if (lower.StartsWith("festge"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("fortge"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("aufge"))
      {
         returnPos = 3;
      }
      else if (lower.StartsWith("ausge"))
      {
         returnPos = 3;
      }
      else if (lower.StartsWith("beige"))
      {
         returnPos = 3;
      }
      else if (lower.StartsWith("einge"))
      {
         returnPos = 3;
      }
      else if (lower.StartsWith("geern"))
      {
         returnPos = 0;
      }
      else if (lower.StartsWith("hinge"))
      {
         returnPos = 3;
      }
      else if (lower.StartsWith("mitge"))
      {
         returnPos = 3;
      }
      else if (lower.StartsWith("ver"))
      {
         returnPos = -1;
      }
      else if (lower.StartsWith("vorge"))
      {
         returnPos = 3;
      }
      else if (lower.StartsWith("wegge"))
      {
         returnPos = 3;
      }
      else if (lower.StartsWith("zer"))
      {
         returnPos = -1;
      }
      else if (lower.StartsWith("abge"))
      {
         returnPos = 2;
      }
      else if (lower.StartsWith("ange"))
      {
         returnPos = 2;
      }
      else if (lower.StartsWith("bege"))
      {
         returnPos = -1;
      }
      else if (lower.StartsWith("umge"))
      {
         returnPos = 2;
      }
      else if (lower.StartsWith("zuge"))
      {
         returnPos = 2;
      }
      else if (lower.StartsWith("e"))
      {
         returnPos = -1;
      }
      else if (lower.StartsWith("ge"))
      {
         returnPos = 0;
      }

      return returnPos;
   }
   
   /// <summary>
   /// Returns where to insert "ge" in a Dutch verb: after a known leading particle, else 0 at the
   /// start, so it never returns -1. Longer particles that share a start are checked inside the
   /// shorter branch, such as "uiteen" within "uit" and "omhoog" within "om". Example "opbeld"
   /// starts with "op" but not "open" or "opeen", so it gives 2 and the caller builds "opgebeld".
   /// </summary>
   private static int DutchGetGeInsertionVB_VBRD(string wordString)
   {
      int returnPos = 0;
      var lower = wordString.ToLower();
      if (lower.StartsWith("af"))
      {
         returnPos = 2;
      }
      else if (lower.StartsWith("uit"))
      {
         if (lower.StartsWith("uiteen"))
         {
            returnPos = 6; //uiteengaand. 
         }
         else
         {
            returnPos = 3;
         }
      }
      else if (lower.StartsWith("aan"))
      {
         if (lower.StartsWith("aaneen"))
         {
            returnPos = 6;
         }
         else
         {
            returnPos = 3;
         }
      }
      else if (lower.StartsWith("op"))
      {
         if (lower.StartsWith("open"))
         {
            returnPos = 4;
         }
         else if (lower.StartsWith("opeen"))
         {
            returnPos = 5;
         }
         else
         {
            returnPos = 2;
         }
      }
      else if (lower.StartsWith("in"))
      {
         if (lower.StartsWith("ineen"))
         {
            returnPos = 5;
         }
         else
         {
            returnPos = 2;
         }
      }
      else if (lower.StartsWith("om"))
      {
         if (lower.StartsWith("omver"))
         {
            returnPos = 5;
         }
         else if (lower.StartsWith("omhoog"))
         {
            returnPos = 6;
         }
         else
         {
            returnPos = 2;
         }
      }
      else if (lower.StartsWith("weg"))
      {
         returnPos = 3;
      }
      else if (lower.StartsWith("door"))
      {
         if (lower.StartsWith("dooreen"))
         {
            returnPos = 7;
         }
         else
         {
            returnPos = 4;
         }
      }
      else if (lower.StartsWith("toe"))
      {
         returnPos = 3;
      }
      else if (lower.StartsWith("na"))
      {
         returnPos = 2;
      }
      else if (lower.StartsWith("over"))
      {
         if (lower.StartsWith("overhoop"))
         {
            returnPos = 8;
         }
         else
         {
            returnPos = 4;
         }
      }
      else if (lower.StartsWith("terug"))
      {
         returnPos = 5;
      }
      else if (lower.StartsWith("rond"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("voor"))
      {
         if (lower.StartsWith("voort"))
         {
            returnPos = 5;
         }
         else if (lower.StartsWith("vooruit"))
         {
            returnPos = 7;
         }
         else if (lower.StartsWith("voorbij"))
         {
            returnPos = 7;
         }
         else
         {
            returnPos = 4;
         }
      }
      else if (lower.StartsWith("bij"))
      {
         if (lower.StartsWith("bijeen"))
         {
            returnPos = 6;
         }
         else
         {
            returnPos = 3;
         }
      }
      else if (lower.StartsWith("neer"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("samen"))
      {
         returnPos = 5;
      }
      else if (lower.StartsWith("mee"))
      {
         returnPos = 3;
      }
      else if (lower.StartsWith("los"))
      {
         returnPos = 3;
      }
      else if (lower.StartsWith("vast"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("onder"))
      {
         returnPos = 5;
      }
      else if (lower.StartsWith("binnen"))
      {
         returnPos = 6;
      }
      else if (lower.StartsWith("dood"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("dicht"))
      {
         returnPos = 5;
      }
      else if (lower.StartsWith("tegen"))
      {
         returnPos = 5;
      }
      else if (lower.StartsWith("leeg"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("mis"))
      {
         returnPos = 3;
      }
      else if (lower.StartsWith("achteruit"))
      {
         returnPos = 9;
      }
      else if (lower.StartsWith("plat"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("gelijk"))
      {
         returnPos = 6;
      }
      else if (lower.StartsWith("vrij"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("stuk"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("mede"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("vol"))
      {
         returnPos = 3;
      }
      else if (lower.StartsWith("droog"))
      {
         returnPos = 5;
      }
      else if (lower.StartsWith("fijn"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("glad"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("heen"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("thuis"))
      {
         returnPos = 5;
      }
      else if (lower.StartsWith("achter") && !lower.StartsWith("achterna") && !lower.StartsWith("achteraan"))
      {
         // The "achter" test excludes "achterna" and "achteraan" so they reach their own entries
         // below, while "achteruit" was already caught above.
         returnPos = 6;
      }
      else if (lower.StartsWith("goed"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("achterna"))
      {
         returnPos = 8;
      }
      else if (lower.StartsWith("klaar"))
      {
         returnPos = 5;
      }
      else if (lower.StartsWith("recht"))
      {
         returnPos = 5;
      }
      else if (lower.StartsWith("schoon"))
      {
         returnPos = 6;
      }
      else if (lower.StartsWith("weder"))
      {
         returnPos = 5;
      }
      else if (lower.StartsWith("boven"))
      {
         returnPos = 5;
      }
      else if (lower.StartsWith("stil"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("gereed"))
      {
         returnPos = 6;
      }
      else if (lower.StartsWith("krom"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("terecht"))
      {
         returnPos = 7;
      }
      else if (lower.StartsWith("vaneen"))
      {
         returnPos = 6;
      }
      else if (lower.StartsWith("weer"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("achteraan"))
      {
         returnPos = 9;
      }
      else if (lower.StartsWith("bloot"))
      {
         returnPos = 5;
      }
      else if (lower.StartsWith("buiten"))
      {
         returnPos = 6;
      }
      else if (lower.StartsWith("klein"))
      {
         returnPos = 5;
      }
      else if (lower.StartsWith("langs"))
      {
         returnPos = 5;
      }
      else if (lower.StartsWith("terneder"))
      {
         returnPos = 8;
      }
      else if (lower.StartsWith("terneer"))
      {
         returnPos = 7;
      }

      return returnPos;
   }
   
   
   /// <summary>
   /// Returns the index of "ge" to remove from a Dutch participle, or -1. A plain leading "ge" is
   /// tested first, so a word starting with "ge" gets 0 unless it begins with the particle "gelijk"
   /// or "gereed" followed by "ge".
   /// </summary>
   private static int DutchGetGeRemovalVBRD_VB(string wordString)
   {
      int returnPos = -1;
      string lower = wordString.ToLower();
      if (lower.StartsWith("ge") && !lower.StartsWith("gelijkge") && !lower.StartsWith("gereedge"))
      {
         returnPos = 0;
      }
      else if (lower.StartsWith("afge"))
      {
         // Example "afgewassen": it does not start with "ge", matches "afge" and gives 2, so the
         // caller deletes "ge" to leave "afwassen".
         returnPos = 2;
      }
      else if (lower.StartsWith("uitge"))
      {
         returnPos = 3;
      }
      else if (lower.StartsWith("aange"))
      {
         returnPos = 3;
      }
      else if (lower.StartsWith("opge"))
      {
         returnPos = 2;
      }
      else if (lower.StartsWith("inge"))
      {
         returnPos = 2;
      }
      else if (lower.StartsWith("omge"))
      {
         returnPos = 2;
      }
      else if (lower.StartsWith("wegge"))
      {
         returnPos = 3;
      }
      else if (lower.StartsWith("doorge"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("toege"))
      {
         returnPos = 3;
      }
      else if (lower.StartsWith("nage"))
      {
         returnPos = 2;
      }
      else if (lower.StartsWith("overge"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("terugge"))
      {
         returnPos = 5;
      }
      else if (lower.StartsWith("rondge"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("voorge"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("bijge"))
      {
         returnPos = 3;
      }
      else if (lower.StartsWith("neerge"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("samenge"))
      {
         returnPos = 5;
      }
      else if (lower.StartsWith("meege"))
      {
         returnPos = 3;
      }
      else if (lower.StartsWith("losge"))
      {
         returnPos = 3;
      }
      else if (lower.StartsWith("vastge"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("voortge"))
      {
         returnPos = 5;
      }
      else if (lower.StartsWith("openge"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("onderge"))
      {
         returnPos = 5;
      }
      else if (lower.StartsWith("binnenge"))
      {
         returnPos = 6;
      }
      else if (lower.StartsWith("doodge"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("aaneenge"))
      {
         returnPos = 6;
      }
      else if (lower.StartsWith("dichtge"))
      {
         returnPos = 5;
      }
      else if (lower.StartsWith("tegenge"))
      {
         returnPos = 5;
      }
      else if (lower.StartsWith("leegge"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("bijeenge"))
      {
         returnPos = 6;
      }
      else if (lower.StartsWith("misge"))
      {
         returnPos = 3;
      }
      else if (lower.StartsWith("omverge"))
      {
         returnPos = 5;
      }
      else if (lower.StartsWith("achteruitge"))
      {
         returnPos = 9;
      }
      else if (lower.StartsWith("platge"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("gelijkge"))
      {
         returnPos = 6;
      }
      else if (lower.StartsWith("omhoogge"))
      {
         returnPos = 6;
      }
      else if (lower.StartsWith("uiteenge"))
      {
         returnPos = 6;
      }
      else if (lower.StartsWith("vooruitge"))
      {
         returnPos = 7;
      }
      else if (lower.StartsWith("vrijge"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("dooreenge"))
      {
         returnPos = 7;
      }
      else if (lower.StartsWith("stukge"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("medege"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("volge"))
      {
         returnPos = 3;
      }
      else if (lower.StartsWith("voorbijge"))
      {
         returnPos = 7;
      }
      else if (lower.StartsWith("droogge"))
      {
         returnPos = 5;
      }
      else if (lower.StartsWith("fijnge"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("gladge"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("heenge"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("ineenge"))
      {
         returnPos = 5;
      }
      else if (lower.StartsWith("thuisge"))
      {
         returnPos = 5;
      }
      else if (lower.StartsWith("achterge"))
      {
         returnPos = 6;
      }
      else if (lower.StartsWith("goedge"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("achternage"))
      {
         returnPos = 8;
      }
      else if (lower.StartsWith("klaarge"))
      {
         returnPos = 5;
      }
      else if (lower.StartsWith("rechtge"))
      {
         returnPos = 5;
      }
      else if (lower.StartsWith("schoonge"))
      {
         returnPos = 6;
      }
      else if (lower.StartsWith("wederge"))
      {
         returnPos = 5;
      }
      else if (lower.StartsWith("bovenge"))
      {
         returnPos = 5;
      }
      else if (lower.StartsWith("stilge"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("gereedge"))
      {
         returnPos = 6;
      }
      else if (lower.StartsWith("kromge"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("overhoopge"))
      {
         returnPos = 8;
      }
      else if (lower.StartsWith("terechtge"))
      {
         returnPos = 7;
      }
      else if (lower.StartsWith("vaneenge"))
      {
         returnPos = 6;
      }
      else if (lower.StartsWith("weerge"))
      {
         returnPos = 4;
      }
      else if (lower.StartsWith("achteraange"))
      {
         returnPos = 9;
      }
      else if (lower.StartsWith("blootge"))
      {
         returnPos = 5;
      }
      else if (lower.StartsWith("buitenge"))
      {
         returnPos = 6;
      }
      else if (lower.StartsWith("kleinge"))
      {
         returnPos = 5;
      }
      else if (lower.StartsWith("langsge"))
      {
         returnPos = 5;
      }
      else if (lower.StartsWith("opeenge"))
      {
         returnPos = 5;
      }
      else if (lower.StartsWith("ternederge"))
      {
         returnPos = 8;
      }
      else if (lower.StartsWith("terneerge"))
      {
         returnPos = 7;
      }
      return returnPos;
   }
   
   /// <summary>
   /// Inflections go through GenerateInflectedForm, which handles multi-word input and may run in
   /// reverse. Everything else is a forward GenerateSpecifiedForm call with the whole-word
   /// restriction. An exception from any step, such as a null parent, becomes null, the same as a
   /// failed match.
   /// </summary>
   public string ApplyTransform(string wordString, bool isInflection)
   {
      try
      {
         if (isInflection)
         {
            return this.GenerateInflectedForm(wordString);
		   }
		   else
		   {
            return this.GenerateSpecifiedForm(wordString, false, isInflection);
         }
      }
      catch
      {
         return null;
      }
   }
   
   /// <summary>
   /// Always runs GenerateSpecifiedForm in reverse, matching TargetString and writing SourceString.
   /// Unlike ApplyTransform, it does not split multi-word input even for inflections, and
   /// exceptions likewise become null.
   /// </summary>
   public string ApplyReverseTransform(string wordString, bool isInflection)
   {
      try
      {
         return this.GenerateSpecifiedForm(wordString, true, isInflection);
      }
      catch
      {
         return null;
      }
   }
   
   /// <summary>
   /// Chooses the direction and which word of a phrase to change. The rule runs in reverse when its
   /// parent is not an inflection but is reversible. Input with no space, or whose first space is
   /// at index 0, is transformed whole. Otherwise English phrases are routed by part of speech, and
   /// other languages change only the first word. The method has no exception handling of its own.
   /// </summary>
   public string GenerateInflectedForm(string wordString)
   {
		bool isReverse = false;
		if(!this.ParentInflection.IsInflection && this.ParentInflection.IsReversible)
		{
			isReverse = true;
		}
		//attempt multi-word transformation.
		int spaceOffset = wordString.IndexOf(' ');
		if (spaceOffset > 0)
		{
         if(this.ParentInflection.ParentInflector.IsEnglish)
         {
            string partialReturnValue = null;
            int lastSpace =wordString.LastIndexOf(' ');
            // Splitting drops empty entries, so repeated spaces create no empty words, and
            // words[0] is the text before the first space.
            string[] words =wordString.Split(new char[]{' '}, StringSplitOptions.RemoveEmptyEntries);
            // The whole phrase is looked up first: a noun or proper noun changes its last word,
            // and a verb its first. A phrase found with any other part of speech skips the
            // per-word checks below and is transformed whole at the end of the method.
            var p = this.ParentLanguage.LemmaBoss.GetExactParteme(wordString);
            if(p != null)
            {
               if (p.POS == PartOfSpeech.Noun || p.POS == PartOfSpeech.ProperNoun)
               {
                  //take words last
                  partialReturnValue = this.GenerateSpecifiedForm(words[words.Length - 1], isReverse, true);
                  if (partialReturnValue == null)
                  {
                     return partialReturnValue;//null;
                  }
                  // lastSpace + 1 keeps everything up to and including the last space, so only the
                  // final word changes.
                  return wordString.Substring(0, lastSpace + 1) + partialReturnValue;
               }
               else if(p.POS == PartOfSpeech.Verb)
               {
                  partialReturnValue = this.GenerateSpecifiedForm(words[0], isReverse, true);
                  if (partialReturnValue == null)
                  {
                     return partialReturnValue;//null;
                  }
                  // Substring(spaceOffset) keeps the first space and everything after it.
                  return partialReturnValue + wordString.Substring(spaceOffset);               
               }
            }
            else if(words.Length >= 2)
            {
               // For an unknown phrase, a first word known as a verb is changed; failing that, a
               // last word known as a noun or proper noun; otherwise the first word. For "ice
               // cream", if only "cream" is a known noun, the result keeps "ice " and changes
               // "cream".
               p = this.ParentLanguage.LemmaBoss.GetExactParteme(words[0]);
               if (p != null)
               {
                  if(p.POS == PartOfSpeech.Verb)
                  { //morphologically verbs come first in English.
                     partialReturnValue = this.GenerateSpecifiedForm(words[0], isReverse, true);
                     if (partialReturnValue == null)
                     {
                        return partialReturnValue;//null;
                     }
                     return partialReturnValue + wordString.Substring(spaceOffset);
                  }               
               }
               p = this.ParentLanguage.LemmaBoss.GetExactParteme(words[words.Length - 1]);
               if (p != null)
               {
                  //take words last
                  if (p.POS == PartOfSpeech.Noun || p.POS == PartOfSpeech.ProperNoun)
                  {
                     partialReturnValue = this.GenerateSpecifiedForm(words[words.Length - 1], isReverse, true);
                     if (partialReturnValue == null)
                     {
                        return partialReturnValue;//null;
                     }
                     return wordString.Substring(0, lastSpace + 1) + partialReturnValue;
                  }
               }
               //else assume adjective or adverb, so set to first. 
               partialReturnValue = this.GenerateSpecifiedForm(words[0], isReverse, true);
               if (partialReturnValue == null)
               {
                  return partialReturnValue;//null;
               }
               return partialReturnValue + wordString.Substring(spaceOffset);               

            }
         }
         else
         {
            // Non-English phrases always change the first word in the forward direction, ignoring
            // isReverse, and keep the rest from the first space on.
            string returnValue = this.GenerateSpecifiedForm(wordString.Substring(0, spaceOffset), false, true); //apply transformation to morphemes (for Romance languages)
            if (returnValue == null)
            {
               return returnValue;//null;
            }
            else
            {
               return returnValue + wordString.Substring(spaceOffset);
            }
         }
		}
      // This is reached for single words and for English phrases whose lookup gave another part of
      // speech or that split into fewer than two words. Here isReverse applies to the whole input.
      return this.GenerateSpecifiedForm(wordString, isReverse, true);
   }
   
   /// <summary>
   /// Runs the rule in reverse when the parent is a reversible inflection, else forward. Either way
   /// isInflection is false, so the whole-word restriction in GenerateSpecifiedForm applies, and
   /// exceptions are not caught here.
   /// </summary>
   public string GenerateRootForm(string wordString)
   {
      if (this.ParentInflection.IsInflection && this.ParentInflection.IsReversible)
      {
         return this.GenerateSpecifiedForm(wordString, true, false);
      }
      else
      {
         return this.GenerateSpecifiedForm(wordString, false, false);
      }
   }
   
   /// <summary>
   /// Maps the five acute vowels to plain ones in both cases. Other characters, other accents
   /// included, pass through unchanged, and MakeVowelAcute below reverses this on the same ten
   /// letters.
   /// </summary>
   public static char MakeVowelSimple(char ch)
   {
      if (ch == 'á')
      {
         return 'a';
      }
      if (ch == 'é')
      {
         return 'e';
      }
      if (ch == 'í')
      {
         return 'i';
      }
      if (ch == 'ó')
      {
         return 'o';
      }
      if (ch == 'ú')
      {
         return 'u';
      }
      if (ch == 'Á')
      {
         return 'A';
      }
      if (ch == 'É')
      {
         return 'E';
      }
      if (ch == 'Í')
      {
         return 'I';
      }
      if (ch == 'Ó')
      {
         return 'O';
      }
      if (ch == 'Ú')
      {
         return 'U';
      }
      return ch;
   }
   
   public static char MakeVowelAcute(char ch)
   {
      if (ch == 'a')
      {
         return 'á';
      }
      if (ch == 'e')
      {
         return 'é';
      }
      if (ch == 'i')
      {
         return 'í';
      }
      if (ch == 'o')
      {
         return 'ó';
      }
      if (ch == 'u')
      {
         return 'ú';
      }
      if (ch == 'A')
      {
         return 'Á';
      }
      if (ch == 'E')
      {
         return 'É';
      }
      if (ch == 'I')
      {
         return 'Í';
      }
      if (ch == 'O')
      {
         return 'Ó';
      }
      if (ch == 'U')
      {
         return 'Ú';
      }
      return ch;
         
   }
   
   /// <summary>
   /// Accepts plain a, e, i, o and u in either case; 'y' and accented letters are excluded.
   /// </summary>
   public static bool IsSimpleVowel(char ch)
   {
      if(ch == 'a' || ch == 'e' || ch == 'i' || ch == 'o' || ch == 'u')
      {
         return true;
      }
      if(ch == 'A' || ch == 'E' || ch == 'I' || ch == 'O' || ch == 'U')
      {
         return true;
      }
      return false;
   }
   /// <summary>
   /// Accepts only the five acute-accented vowels, in either case.
   /// </summary>
   public static bool IsAcuteVowel(char ch)
   {
      if(ch == 'á' || ch == 'é' || ch == 'í' || ch == 'ó' || ch == 'ú')
      {
         return true;
      }
      if(ch == 'Á' || ch == 'É' || ch == 'Í' || ch == 'Ó' || ch == 'Ú')
      {
         return true;
      }
      return false;
   }
   
   /// <summary>
   /// True if any character is an acute vowel, and false for an empty string.
   /// </summary>
   public static bool HasAcuteVowel(string word)
   {
      foreach (var ch in word)
      {
         if(IsAcuteVowel(ch))
         {
            return true;
         }
      }
      return false;
   }
   
   /// <summary>
   /// Chooses a vowel position in modifiedWord and puts an acute accent on the character at the
   /// same index of originalWord. With no acute vowel, the first plain vowel is used. Each acute
   /// resets the candidate, and the first plain vowel after an acute is taken at once. It returns
   /// null when acutes occur but no plain vowel follows one, or when there is no plain vowel at
   /// all. Example: modifiedWord "cántalo" with originalWord "cantalo" picks the 'a' at index 4,
   /// giving "cantálo".
   /// </summary>
   public static string ShiftSpanishAccent(string modifiedWord, string originalWord)
   {      
      //find last simple vowel and any accent.
      int currentAcute = -1;
      int currentVowel = -1;
      for(int i = 0; i < modifiedWord.Length; i++)
      {
         char ch = modifiedWord[i];
         if (IsAcuteVowel(ch))
         {
            currentAcute = i;
            currentVowel = -1;
         }
         else if(currentVowel < 0 && IsSimpleVowel(ch))
         {
            currentVowel = i;
            if(currentAcute >= 0) //can stop now.
            {
               break;
            }
         }
      }
      if(currentVowel < 0)
      {
         return null; // error
      }
      else
      {
         // The index comes from modifiedWord but is applied to originalWord, so originalWord must
         // be longer than that index or Substring throws. A character there that is not a plain
         // vowel is left unchanged.
         return String.Concat(originalWord.Substring(0, currentVowel), MakeVowelAcute(originalWord[currentVowel]).ToString(), originalWord.Substring(currentVowel + 1, originalWord.Length - currentVowel - 1));
      }
   }
   }
}
