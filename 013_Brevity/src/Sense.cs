using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Brevity
  {
  /// <summary>
  /// Sense objects represent the various meanings of <see cref="Lexeme"/>s, and the global concept of which a collection of Lexemes are valid labels.
  /// </summary>
  public class Sense : Token, IComparable<Sense>
    {
    #region "Constructors"

    /// <summary>
    /// Initializes a new <see cref="Sense"/> with the specified <paramref name="id"/> and <paramref name="model"/>.
    /// </summary>
    /// <param name="id">The identifier of the object.</param>
    /// <param name="model">Reference to the <see cref="LanguageModel"/> that owns this Sense.</param>
    public Sense(int id, LanguageModel model)
      {
      ID = id;
      ParentModel = model;
      }

    #endregion
    #region "IComparable<Sense> implementation"

    /// <summary>
    /// Comparer function.
    /// </summary>
    /// <param name="sense">Object being compared.</param>
    /// <returns>-1 if less than other Sense, 0 if same, 1 if greater than other Sense.</returns>
    public int CompareTo(Sense sense)
      {
      // Uses explicit comparisons rather than subtraction, so IDs near int.MinValue or
      // int.MaxValue cannot overflow into the wrong sign.
      if (ID < sense.ID) { return -1; }
      if (ID > sense.ID) { return 1; }
      return 0;
      }

    #endregion
    #region "Properties"

    /// <summary>
    /// Array of <see cref="Symbol"/> objects that represent the same Sense. This is generally a single object, but often there exists a tight relationship between Sense and Symbol such that one cannot exist without the other. Symbols are frequently Emojis or pictures, but may also be small images or anything else with appropriately unique properties.
    /// </summary>
    public Symbol[] Symbols { get; set; }

    /// <summary>
    /// For this Sense, array of arrays of <see cref="Lexeme"/> objects, each letting us know how this Sense can be expressed in a specific <see cref="Language"/>. In English, this might be the words for a fruit: 'apple', 'apples', or perhaps grammatical variations.
    /// </summary>
    public Lexeme[][] LexemesInLanguages { get; set; }

    /// <summary>
    /// Human readable description for those interested in a little more background on a particular Sense.
    /// </summary>
    public string Description { get; set; }

    #endregion
    #region "Computed Properties"

    /// <summary>
    /// Returns the number of valid <see cref="Symbol"/> objects that represent this Sense. If this is 0, there is no Symbol associated with this Sense.
    /// </summary>
    public int SymbolCount
      {
      get
        {
        if (Symbols != null) { return Symbols.Length; }
        else { return 0; }
        }
      }

    /// <summary>
    /// The default <see cref="Symbol"/> object that represent this Sense, or null if there are none.
    /// </summary>
    public Symbol DefaultSymbol
      {
      get
        {
        if (Symbols != null && Symbols.Length > 0) { return Symbols[0]; }
        else { return null; }
        }
      }

    /// <summary>
    /// The default <see cref="Symbol"/> object that represent this Sense if there is one where <see cref="Symbol.IsViable"/> is true. Otherwise, returns null.
    /// </summary>
    public Symbol DefaultViableSymbol
      {
      get
        {
        if (SymbolCount == 0) { return null; }

        // Returns the first viable Symbol in array order. A viable Symbol placed first by
        // SetDefaultSymbol therefore wins; a non-viable one there is skipped.
        foreach (Symbol symbol in Symbols)
          {
          if (symbol.IsViable) { return symbol; }
          }

        return null;
        }
      }

    /// <summary>
    /// Returns the number of active <see cref="Lexeme"/> objects that represent how this Sense can be represented in the <see cref="CultureManager.ActiveLanguage"/>.
    /// </summary>
    public int ActiveLexemeCount
      {
      get
        {
        // ActiveLexemes is fetched once, so the null check and the count read the same array.
        Lexeme[] lexemes = ActiveLexemes;
        if (lexemes == null) { return 0; }
        else { return lexemes.Length; }
        }
      }

    /// <summary>
    /// The default <see cref="Lexeme"/> object that represent how this Sense can be represented in the <see cref="CultureManager.ActiveLanguage"/>.
    /// </summary>
    public Lexeme DefaultActiveLexeme
      {
      get
        {
        // Both null and an empty array for the active language return null, as in
        // GetDefaultLexeme.
        Lexeme[] lexemes = ActiveLexemes;
        if (lexemes == null || lexemes.Length == 0) { return null; }
        else { return lexemes[0]; }
        }
      }

    /// <summary>
    /// Array of active <see cref="Lexeme"/> objects that represent how this Sense can be represented in the <see cref="CultureManager.ActiveLanguage"/>.
    /// </summary>
    public Lexeme[] ActiveLexemes { get { return GetLexemes(ParentModel.CultureBoss.ActiveLanguage); } }

    /// <summary>
    /// Returns the number of possible translation arrays of <see cref="Lexeme"/> objects available in the <see cref="LexemesInLanguages"/> array property of this instance.
    /// </summary>
    public int LexemesInLanguagesCount
      {
      get
        {
        if (LexemesInLanguages != null) { return LexemesInLanguages.Length; }
        else { return 0; }
        }
      }

    /// <summary>
    /// Returns true if there is a value in <see cref="Description"/>.
    /// </summary>
    public bool HasDescription
      {
      get { return !string.IsNullOrEmpty(Description); }
      }

    /// <summary>
    /// Returns the number of <see cref="Audio"/> objects attached to this Sense.
    /// </summary>
    public int AudioCount
      {
      // Each read rebuilds the linked-token list from the HasAudio tags; cache the list if it is
      // used in a loop.
      get { return GetLinkedTokenList(TagRelationEnum.HasAudio).Count; }
      }

    /// <summary>
    /// Returns the default <see cref="Audio"/> object attached to this Sense if there is one, otherwise null.
    /// </summary>
    public Audio DefaultAudio
      {
      get
        {
        List<Token> list = GetLinkedTokenList(TagRelationEnum.HasAudio);
        if (list.Count == 0) { return null; }
        // The cast assumes every HasAudio link points at an Audio token. A link to any other token
        // type throws InvalidCastException.
        return (Audio)list[0];
        }
      }

    /// <summary>
    /// Returns the number of <see cref="Video"/> objects attached to this Sense.
    /// </summary>
    public int VideoCount
      {
      get { return GetLinkedTokenList(TagRelationEnum.HasVideo).Count; }
      }

    /// <summary>
    /// Returns the default <see cref="Video"/> object attached to this Sense if there is one, otherwise null.
    /// </summary>
    public Video DefaultVideo
      {
      get
        {
        List<Token> list = GetLinkedTokenList(TagRelationEnum.HasVideo);
        if (list.Count == 0) { return null; }
        // The cast assumes every HasVideo link points at a Video token.
        return (Video)list[0];
        }
      }

    #endregion
    #region "Structural Methods"

    /// <summary>
    /// Adds the provided <see cref="Lexeme"/> to the array of valid <see cref="Lexeme"/> objects for the indicated <see cref="Language"/> that this Sense can be expressed with.
    /// </summary>
    /// <param name="lexeme"><see cref="Lexeme"/> that is an expression of this instance.</param>
    /// <param name="ensureReciprocity">If true, ensures that the reciprocal link from the <paramref name="lexeme"/> to this instance is also made.</param>
    /// <param name="language"><see cref="Language"/> of the <paramref name="lexeme"/> that is an expression of this instance.</param>
    public void AddLexeme(Lexeme lexeme, bool ensureReciprocity, Language language)
      {
      // A null Lexeme is ignored silently rather than throwing.
      if (lexeme == null) { return; }

      // The reverse link is made first, with ensureReciprocity false, so the Lexeme does not call
      // back into this method and recurse.
      if (ensureReciprocity && lexeme.HasSense(this) == false) { lexeme.AddSense(this, false, language); }

      // A Lexeme with the same ID already in the list is overwritten in place and keeps its
      // position. This is how placeholder Lexemes created during loading get swapped for the real
      // instances.
      if (ReplaceLexemeByID(lexeme, language)) { return; }

      // The reference-equality check runs after the ID replacement, so a duplicate is only caught
      // here when no entry has its ID.
      if (HasLexeme(lexeme, language)) { return; }

      Lexeme[] lexemes = GetLexemes(language);

      // The first Lexeme for a language goes through SetLexemes, which also allocates
      // LexemesInLanguages on first use.
      if (lexemes == null) { SetLexemes(new Lexeme[] { lexeme }, language); }
      else
        {
        Lexeme[] oldLexemes = lexemes;
        // The array grows by exactly one on each add, so adding n Lexemes one at a time copies
        // O(n²) elements. New Lexemes always go last, keeping the default (index 0) unchanged.
        Lexeme[] newLexemes = new Lexeme[oldLexemes.Length + 1];
        Array.Copy(oldLexemes, 0, newLexemes, 0, oldLexemes.Length);
        newLexemes[newLexemes.Length - 1] = lexeme;
        SetLexemes(newLexemes, language);
        }
      }

    /// <summary>
    /// Adds the <see cref="Symbol"/> object to the Symbol array of this instance. This should be a valid <see cref="Symbol"/> that expresses this <see cref="Sense"/>.
    /// </summary>
    /// <param name="symbol"><see cref="Symbol"/> that is an expression of this instance.</param>
    /// <param name="ensureReciprocity">If true, ensures that the reciprocal link from the <paramref name="symbol"/> to this instance is also made.</param>
    public void AddSymbol(Symbol symbol, bool ensureReciprocity)
      {
      if (symbol == null) { return; }

      // The reverse link is made first, with ensureReciprocity false, to avoid mutual recursion
      // with Symbol.AddSense.
      if (ensureReciprocity && symbol.HasSense(this) == false) { symbol.AddSense(this, false); }

      // A Symbol with the same ID replaces the existing entry in place, which resolves load-time
      // placeholders without changing order.
      if (ReplaceSymbolByID(symbol)) { return; }

      if (HasSymbol(symbol)) { return; }

      if (Symbols == null) { Symbols = new Symbol[] { symbol }; }
      else
        {
        Symbol[] oldSymbols = Symbols;
        // The array grows by one per add, and a new Symbol is appended after the current default.
        Symbols = new Symbol[oldSymbols.Length + 1];
        Array.Copy(oldSymbols, 0, Symbols, 0, oldSymbols.Length);
        Symbols[Symbols.Length - 1] = symbol;
        }
      }

    /// <summary>
    /// Ensures that the <see cref="Symbol"/> supplied as a parameter will be the result of the <see cref="DefaultSymbol"/>.
    /// </summary>
    /// <param name="symbol"><see cref="Symbol"/> that will become the <see cref="DefaultSymbol"/>.</param>
    public void SetDefaultSymbol(Symbol symbol)
      {
      if (SymbolCount == 0) { return; }

      List<Symbol> list = new List<Symbol>(Symbols);
      // IndexOf on a List uses the Symbol's Equals. A Symbol not in the list gives -1, and index 0
      // is already the default; both leave the array untouched.
      int index = list.IndexOf(symbol);

      if (index > 0)
        {
        list.RemoveAt(index);
        list.Insert(0, symbol);

        // A new array is assigned rather than reordering in place, so any caller holding the old
        // Symbols array still sees the old order.
        Symbols = list.ToArray();
        }
      }

    /// <summary>
    /// Ensures that the <see cref="Lexeme"/> supplied as a parameter will be the resulting instance of that language returned by <see cref="GetDefaultLexeme(Language)"/>.
    /// </summary>
    /// <param name="lexeme"><see cref="Lexeme"/> that will become the precedent for <see cref="GetDefaultLexeme(Language)"/>.</param>
    /// <param name="language"><see cref="Language"/> of the <paramref name="lexeme"/> that will become the precedent for <see cref="GetDefaultLexeme(Language)"/>.</param>
    public void SetDefaultLexeme(Lexeme lexeme, Language language)
      {
      // Does nothing when the language has no Lexemes, so a default cannot be created by this
      // call.
      if (GetLexemeCount(language) == 0) { return; }

      List<Lexeme> list = new List<Lexeme>(GetLexemes(language));
      int index = list.IndexOf(lexeme);

      // Only moves an existing entry to the front. A Lexeme not already listed is not added.
      // Example: [a,b,c] with c gives [c,a,b].
      if (index > 0)
        {
        list.RemoveAt(index);
        list.Insert(0, lexeme);

        // The reordered list is written back as a new array through SetLexemes, so the slot index
        // comes from the language.
        SetLexemes([.. list], language);
        }
      }

    /// <summary>
    /// Returns the zero padded ID followed by the Safety Label.
    /// </summary>
    /// <returns>String representation of this instance.</returns>
    public override string ToString()
      {
      // Pads the ID to at least five digits, so ID 42 gives "00042 label". Longer IDs are not
      // truncated.
      return string.Format("{0:00000} {1}", ID, SafetyLabel);
      }

    /// <summary>
    /// Serialization routine for ASCII xml.
    /// </summary>
    /// <param name="xw">Write stream to save to.</param>
    public void SaveToXML(XmlWriter xw, SerializationContext context)
      {
      // Tags is read once and the same array is used for both the combined and the explicit tag
      // output, so both decisions see the same set.
      Tag[] tags = Tags;

      bool tagsToSave = (tags != null && tags.Length > 0);

      //Open the Sense tag
      if (context.UseVerboseNames) { xw.WriteStartElement("Sense"); }
      else { xw.WriteStartElement("S"); }

      //Save the common properties.
      SaveCommonToXML(xw, context);

      //Save the Description.
      if (Description != null && Description.Length > 0)
        {
        if (context.UseVerboseNames) { xw.WriteAttributeString("Description", Description); }
        else { xw.WriteAttributeString("D", Description); }
        }

      //Save the Symbols.
      if (SymbolCount > 0)
        {
        // Symbols are filtered by flag only when both skip options are set. Otherwise every Symbol
        // ID is written, flagged or not.
        if (context.SkipUnflaggedTokens && context.SkipInternalUnflaggedTokens)
          {
          string idList = null;
          foreach (Symbol symbol in Symbols)
            {
            if (symbol.IsFlagged == false) { continue; }

            // Builds a comma-separated list of flagged Symbol IDs, for example "12,40". The
            // attribute is omitted when none are flagged, rather than written empty.
            if (idList == null) { idList = symbol.ID.ToString(); }
            else { idList = idList + "," + symbol.ID; }
            }

          if (idList != null)
            {
            if (context.UseVerboseNames) { xw.WriteAttributeString("Symbols", idList.ToString()); }
            else { xw.WriteAttributeString("Ss", idList.ToString()); }
            }
          }
        else
          {
          // SymbolCount > 0 guarantees that Symbols[0] exists here.
          int idS = Symbols[0].ID;
          string idList = idS.ToString();
          for (int i = 1; i < Symbols.Length; i++)
            {
            idList = string.Format("{0},{1}", idList, Symbols[i].ID);
            }

          if (context.UseVerboseNames) { xw.WriteAttributeString("Symbols", idList.ToString()); }
          else { xw.WriteAttributeString("Ss", idList.ToString()); }
          }
        }

      //Save the Tags.
      bool tagsCombined = false;
      // If combining succeeds, the per-tag elements at the end are skipped. If it returns false,
      // they are written as child elements instead.
      if (context.CombineTags && tagsToSave)
        { tagsCombined = TagBoss.SaveTagsGroupToXMLAttribute(xw, tags, context); }

      //Save the Lexemes.
      if (context.LexemeExportType != LexemeExportEnum.None && LexemesInLanguagesCount > 0 && context.SkipLexemeList == false)
        {
        // The combined single-attribute form is used only for a full export with more than one
        // language slot. Otherwise, slot 0 becomes an attribute and the other slots become child
        // elements.
        if (context.CombineLexemesWithinSenses == true && context.LexemeExportType == LexemeExportEnum.All && LexemesInLanguages.Length > 1)
          {
          bool trim = false;

          int idCount = 0;
          // Counts the language slots that actually hold an array, whether empty or not, to choose
          // between the positional and the ISO-tagged form.
          foreach (Lexeme[] arr in LexemesInLanguages)
            {
            if (arr != null) { idCount++; }
            }
          // The positional ("trimmed") form is chosen when filled slots × 4.5 exceed the slot
          // count, meaning more than about 22% of slots are filled. For example, 2 of 6 slots
          // gives 9 > 6, so it is positional; 1 of 10 gives 4.5, so each entry is prefixed with
          // its ISO name.
          if (idCount * 4.5 > LexemesInLanguages.Length) { trim = true; }

          List<string> combinedList = new List<string>();
          for (int i = 0; i < LexemesInLanguages.Length; i++)
            {
            Lexeme[] thisLexemeArray = LexemesInLanguages[i];

            if (thisLexemeArray != null)
              {
              // Assumes each non-null slot has at least one Lexeme. An empty array in a slot would
              // throw here.
              int id = thisLexemeArray[0].ID;
              string leString = id.ToString();
              for (int j = 1; j < thisLexemeArray.Length; j++)
                {
                leString = string.Format("{0},{1}", leString, thisLexemeArray[j].ID);
                }
              // In positional form the entry is just the IDs, and its place in the '*'-joined list
              // identifies the language. Otherwise the entry is "ISO|id,id" and order does not
              // matter.
              string combinedString = trim ? leString : ParentModel.CultureBoss.GetSenseLanguage(i).ISOName + "|" + leString;
              combinedList.Add(combinedString);
              // A filled slot always adds exactly one entry, so in positional form entry i matches
              // SenseLanguageList[i].
              continue;
              }
            else
              {
              // Empty placeholders are written only in positional form, because without them the
              // later slots would shift language. In ISO form, null slots are simply left out.
              if (trim) { combinedList.Add(""); }
              }

            }
          if (combinedList.Count > 0)
            {
            // Entries are joined with '*', so ISO names and IDs must never contain '*'. For
            // example, slots [ [5,7], null, [9] ] in positional form give "5,7**9".
            if (context.UseVerboseNames) { xw.WriteAttributeString("CombinedLexemes", string.Join("*", combinedList.ToArray())); }
            else { xw.WriteAttributeString("CLs", string.Join("*", combinedList.ToArray())); }
            }
          }
        else
          {
          // Slot 0 holds the native language's Lexemes. The loader reads "Ls"/"Lexemes" attributes
          // into NativeLanguage, so the two must stay at the same index.
          Lexeme[] thisLexemeArray = LexemesInLanguages[0];
          if (thisLexemeArray != null && thisLexemeArray.Length > 0)
            {
            int id = thisLexemeArray[0].ID;
            string leString = id.ToString();
            for (int j = 1; j < thisLexemeArray.Length; j++)
              {
              leString = string.Format("{0},{1}", leString, thisLexemeArray[j].ID);
              }

            if (context.UseVerboseNames) { xw.WriteAttributeString("Lexemes", leString.ToString()); }
            else { xw.WriteAttributeString("Ls", leString.ToString()); }
            }

          if (context.LexemeExportType == LexemeExportEnum.All)
            {
            // Each extra language becomes a child "Ls" element carrying its ISO name and an ID
            // list. These come before any explicit Tag children.
            if (LexemesInLanguages.Length > 1)
              {
              for (int i = 1; i < LexemesInLanguages.Length; i++)
                {
                thisLexemeArray = LexemesInLanguages[i];

                if (thisLexemeArray != null)
                  {
                  if (context.UseVerboseNames) { xw.WriteStartElement("Lexemes"); }
                  else { xw.WriteStartElement("Ls"); }

                  if (context.UseVerboseNames) { xw.WriteAttributeString("ISO", ParentModel.CultureBoss.GetSenseLanguage(i).ISOName); }
                  else { xw.WriteAttributeString("I", ParentModel.CultureBoss.GetSenseLanguage(i).ISOName); }

                  // This inner null test always passes once the outer one has. An empty array
                  // still writes an element with an ISO attribute but no ID list.
                  if (thisLexemeArray != null && thisLexemeArray.Length > 0)
                    {
                    int id = thisLexemeArray[0].ID;
                    string leString = id.ToString();
                    for (int j = 1; j < thisLexemeArray.Length; j++)
                      {
                      leString = string.Format("{0},{1}", leString, thisLexemeArray[j].ID);
                      }

                    if (context.UseVerboseNames) { xw.WriteAttributeString("IDS", leString.ToString()); }
                    else { xw.WriteAttributeString("Is", leString.ToString()); }
                    }

                  xw.WriteEndElement();
                  }
                }
              }
            }
          }

        }

      //Save the Tags that need to be individually explicit.
      if (tagsCombined == false && tagsToSave == true)
        {
        // CombineTags is switched off only for this call, so tags are written as individual
        // elements, and then put back so the shared context is unchanged for later tokens.
        bool combineState = context.CombineTags;
        context.CombineTags = false;
        TagBoss.SaveTagsGroupToXML(xw, tags, context);
        context.CombineTags = combineState;
        }

      // This must come last. The loader treats the first EndElement it meets after its attributes
      // as the end of this Sense.
      xw.WriteEndElement();  //Close the Sense tag.
      }

    /// <summary>
    /// Deserialization routine for XML.
    /// </summary>
    /// <param name="xr">Read stream to deserialize from.</param>
    /// <returns>A Sense object initialized by the attributes and tags in the XML.</returns>
    public static Sense LoadFromXML(XmlTextReader xr, LanguageModel model, SerializationContext context)
      {
      // The ID starts at 0 and is set only if an "ID" attribute appears. A Sense without one loads
      // with ID 0.
      Sense returnSense = new Sense(0, model);
      List<Tag> creationTags = new List<Tag>();

      // IsEmptyElement has to be captured before the attribute loop, because after
      // MoveToNextAttribute the reader is on an attribute node and this flag no longer describes
      // the element.
      bool isEmptyElement = xr.IsEmptyElement;  // Check if element is empty

      //Read the Attributes.
      while (xr.MoveToNextAttribute())
        {
        string attributeName = xr.Name;
        switch (attributeName)
          {
          case "ID":
            // Convert.ToInt32 throws on text that is not a number, so a malformed ID aborts the
            // whole load.
            returnSense.ID = Convert.ToInt32(xr.Value);
            break;

          case "Label":
          case "L":
            returnSense.SafetyLabel = xr.Value;
            break;

          case "Flags":
          case "F":
            // Flags are ORed into the existing value, so flags set earlier are kept rather than
            // replaced.
            returnSense.Flags = (TokenFlagsEnum)((int)returnSense.Flags | Convert.ToUInt32(xr.Value));
            break;

          case "Description":
          case "D":
            returnSense.Description = xr.Value;
            break;

          case "Symbols":
          case "Ss":
            // Symbols are created as ID-only placeholders. AddSymbol's ReplaceSymbolByID later
            // swaps in the real instances by ID. An empty attribute value gives one "" entry, and
            // Convert.ToInt32 throws on it.
            string[] IDArr = xr.Value.Split(',');
            returnSense.Symbols = new Symbol[IDArr.Length];
            for (int i = 0; i < IDArr.Length; i++)
              {
              returnSense.Symbols[i] = new Symbol(Convert.ToInt32(IDArr[i]));
              returnSense.Symbols[i].IsPlaceholder = true;
              }
            break;

          case "Lexemes":
          case "Ls":
            string[] IDArr2 = xr.Value.Split(',');
            Lexeme[] newLexemeArr = new Lexeme[IDArr2.Length];
            for (int i = 0; i < IDArr2.Length; i++)
              {
              newLexemeArr[i] = new Lexeme(Convert.ToInt32(IDArr2[i]), model);
              newLexemeArr[i].IsPlaceholder = true;
              }
            // A flat "Ls" attribute always loads into the native language's slot, matching the
            // writer, which emits slot 0 this way.
            returnSense.SetLexemes(newLexemeArr, model.CultureBoss.NativeLanguage);
            break;

          case "CombinedLexemes":
          case "CLs":
            // "continue" here moves on to the next attribute of the while loop, not the next
            // switch case.
            if (xr.Value == null) { continue; }
            string[] languageEntries = xr.Value.Split('*');

            // This reads the first character of the whole attribute to tell the two writer forms
            // apart. A leading '*' means an empty first positional slot, and a digit 1–9 means a
            // bare ID. Anything else is taken to be an ISO prefix.
            char firstChar = xr.Value[0];

            // Detection relies on IDs never starting with '0' and ISO names never starting with a
            // digit. An ID list starting "0" would be read as ISO-tagged.
            bool useShortForm = firstChar == '*' || (firstChar >= '1' && firstChar <= '9');
            Language tempLanguage = null;
            string[] thisArr;
            Lexeme[] newLexArr;

            for (int i = 0; i < languageEntries.Length; i++)
              {
              string languageEntry = languageEntries[i];

              // In positional form, index i picks the language from SenseLanguageList. The list
              // must therefore be in the same order, and at least as long, as when the file was
              // written.
              if (useShortForm)
                {
                // Empty positional entries are the placeholders written for unfilled languages,
                // and they leave that slot null.
                if (string.IsNullOrEmpty(languageEntry)) { continue; }
                tempLanguage = model.CultureBoss.SenseLanguageList[i];
                }
              else
                {
                // The separator here is '|'. An entry without it gives IndexOf -1, and Substring then throws.
                int separatorPos = languageEntry.IndexOf('|');
                string isoName = languageEntry.Substring(0, separatorPos);
                // Passing false to the ISO lookup affects only how an unknown name is resolved. If
                // it resolves to null, SetLexemes below receives a null language.
                tempLanguage = model.CultureBoss.GetLanguageFromISOLanguageName(isoName, false);
                languageEntry = languageEntry.Substring(separatorPos + 1);
                }

              thisArr = languageEntry.Split(',');
              newLexArr = new Lexeme[thisArr.Length];
              for (int j = 0; j < thisArr.Length; j++)
                {
                newLexArr[j] = new Lexeme(Convert.ToInt32(thisArr[j]), model);
                newLexArr[j].IsPlaceholder = true;
                }
              returnSense.SetLexemes(newLexArr, tempLanguage);
              }
            break;

          case "Tags":
          case "Ts":
            // Each comma-separated item is a composite tag string. These tags are collected and
            // added after the element is fully read, together with any child Tag elements.
            string[] arr2 = xr.Value.Split(',');
            for (int i = 0; i < arr2.Length; i++)
              {
              string rawData = arr2[i];
              Tag newTag = model.TagBoss.LoadTagFromXMLAttributeComposite(rawData, TagTypeEnum.Generic, context);
              creationTags.Add(newTag);
              }
            break;

            }
        }

      //Read the contained Tags.
      //This should always be the last thing defined within the element, so skip if there is nothing more.
      if (!isEmptyElement)
        {
        // isEmptyElement is reused as the loop-exit flag. It is set at the first EndElement, which
        // must be this Sense's own closing tag, because child elements here are empty or are
        // consumed by the tag loaders.
        while (!isEmptyElement && xr.Read())
          {
          switch (xr.NodeType)
            {
            case XmlNodeType.Element:
              string name = xr.Name;
              switch (name)
                {
                case "Tags":
                case "Ts":
                  // A "Tags" group assigns Tags directly, replacing any earlier value. Individual
                  // tags instead accumulate in creationTags and are added at the end.
                  returnSense.Tags = model.TagBoss.LoadTagsFromXML(xr, TagTypeEnum.Generic, context);
                  break;

                case "Tag":
                case "T":
                  Tag newTag = model.TagBoss.LoadTagFromXML(xr, TagTypeEnum.Generic, context);
                  creationTags.Add(newTag);
                  break;

                case "Lexemes":
                case "Ls":
                  // lang is taken from the ISO attribute, so the writer must emit ISO before the
                  // ID list. If the IDs come first, they are stored under a null language.
                  Language lang = null;
                  while (xr.MoveToNextAttribute())
                    {
                    switch (xr.Name)
                      {
                      case "ISO":
                      case "I":
                        lang = model.CultureBoss.GetLanguageFromISOLanguageName(xr.Value, false);
                        break;

                      case "IDS":
                      case "IDs":
                      case "Is":
                        string[] IDArr2 = xr.Value.Split(',');
                        Lexeme[] newLexemeArr = new Lexeme[IDArr2.Length];
                        for (int i = 0; i < IDArr2.Length; i++)
                          {
                          newLexemeArr[i] = new Lexeme(Convert.ToInt32(IDArr2[i]), model);
                          newLexemeArr[i].IsPlaceholder = true;
                          }
                        returnSense.SetLexemes(newLexemeArr, lang);
                        break;
                      }
                    }  //For each Attribute.
                  break;  //Lexemes case
                }
              break;

            case XmlNodeType.EndElement:
              // Ends the read loop. The reader is left on this Sense's EndElement, and the caller
              // continues from there.
              isEmptyElement = true;
              break;

              }
            }
        }

      //Supplement the tags list for tags defined as attributes.
      if (creationTags.Count > 0) { returnSense.AddTagsBlindly(creationTags); }

      return returnSense;
      }

    /// <summary>
    /// Serialization routine for binary.
    /// </summary>
    /// <param name="bw">Write stream to save to.</param>
    /// <param name="version">Version number. This number will always be the same as <see cref="LanguageModel.Version"/>.</param>
    public void SaveToBinary(BinaryWriter bw, int version, SerializationContext context)
      {
      SaveCommonToBinary(bw, version, context);

      // The Description field exists in the stream only from version 4. Older readers must not see
      // it.
      if (version >= 4)
        {
        //Save the Description.
        if (Description != null && Description.Length > 0)
          {
          bw.Write(true);
          bw.Write(Description);
          }
        else { bw.Write(false); }

        // Versions 4 and 5 stored a single "first Symbol ID" (-1 if none). From version 6 on, only
        // the full list below is written.
        if (version < 6)
          {
          //Save the id of the first Symbol.
          if (SymbolCount > 0) { bw.Write(Symbols[0].ID); }
          else { bw.Write(-1); }
          }
        }

      //Save the id's of the Symbols.
      int writeSymbolCount = SymbolCount;
      // When filtering, the count written is the number of flagged Symbols. The reader trusts this
      // count, so exactly that many IDs must follow.
      if (context.SkipUnflaggedTokens && context.SkipInternalUnflaggedTokens && writeSymbolCount > 0)
        {
        writeSymbolCount = 0;
        foreach (Symbol symbol in Symbols)
          {
          if (symbol.IsFlagged) { ++writeSymbolCount; }
          }
        }

      // The count is written as an Int16, so more than 32767 Symbols would wrap when read.
      bw.Write((short)writeSymbolCount);
      if (writeSymbolCount > 0)
        {
        bool useAll = (context.IncludeUnflaggedTokens || context.IncludeInternalUnflaggedTokens);

        foreach (Symbol symbol in Symbols)
          {
          // Every ID written here is counted in the short above, and the reader takes exactly that
          // many Int32 values.
          if (useAll || symbol.IsFlagged) { bw.Write(symbol.ID); }
          }
        }

      //Save the id's of the Lexemes.
      if (version >= 11)
        {
        if (LexemesInLanguagesCount > 0)
          {
          // From version 11 on, the byte is the number of language slots. 0 means no Lexeme data
          // follows, and the reader then leaves LexemesInLanguages unset.
          if (context.LexemeExportType == LexemeExportEnum.None) { bw.Write((byte)0); }
          else
            {
            // An export of one language only writes a single slot, taken from index 0. The loop
            // below breaks after that first slot to match.
            if (context.LexemeExportType == LexemeExportEnum.EnglishOnly) { bw.Write((byte)1); }
            else { bw.Write((byte)LexemesInLanguages.Length); }

            if (context.SkipLexemeList)
              {
              // When the list is skipped, the slot count still stands, so one zero Int16 is
              // written per declared slot to keep the reader aligned.
              if (context.LexemeExportType == LexemeExportEnum.EnglishOnly) { bw.Write((short)0); }
              else
                {
                foreach (Lexeme[] lexemeArr in LexemesInLanguages)
                  {
                  bw.Write((short)0);
                  }
                }
              }
            else
              {
              foreach (Lexeme[] lexemeArr in LexemesInLanguages)
                {
                // Null slots are written as count 0, and the reader leaves them null.
                int writeLexemeCount = (lexemeArr == null) ? 0 : lexemeArr.Length;
                // Lexemes are filtered by SkipUnflaggedTokens alone, unlike Symbols, which need
                // both skip options.
                if (context.SkipUnflaggedTokens && writeLexemeCount > 0)
                  {
                  writeLexemeCount = 0;
                  foreach (Lexeme lexeme in lexemeArr)
                    {
                    if (lexeme.IsFlagged) { ++writeLexemeCount; }
                    }
                  }

                // The count is an Int16 per slot, and exactly writeLexemeCount IDs follow because
                // the same filter is applied below.
                bw.Write((short)writeLexemeCount);
                if (writeLexemeCount > 0)
                  {
                  foreach (Lexeme lexeme in lexemeArr)
                    {
                    if (context.SkipUnflaggedTokens == false || lexeme.IsFlagged) { bw.Write(lexeme.ID); }
                    }
                  }

                if (context.LexemeExportType == LexemeExportEnum.EnglishOnly) { break; }
                }
              }
            }
          }
        else { bw.Write((byte)0); }
        }
      else if (version >= 6)
        {
        if (context.SkipLexemeList) { bw.Write((short)0); }
        else
          {
          // Versions 6–10 keep only one Lexeme list, which is slot 0 (GetLexemes(null) returns
          // index 0).
          int writeLexemeCount = GetLexemeCount(null);
          if (context.SkipUnflaggedTokens && writeLexemeCount > 0)
            {
            writeLexemeCount = 0;
            foreach (Lexeme lexeme in GetLexemes((Language)null))
              {
              if (lexeme.IsFlagged) { ++writeLexemeCount; }
              }
            }

          bw.Write((short)writeLexemeCount);
          if (writeLexemeCount > 0)
            {
            foreach (Lexeme lexeme in GetLexemes((Language)null))
              {
              if (context.SkipUnflaggedTokens == false || lexeme.IsFlagged) { bw.Write(lexeme.ID); }
              }
            }
          }
        }

      //Save the Tags.
      TagBoss.SaveTagsToBinary(bw, version, Tags, context);
      }

    /// <summary>
    /// Deserialization routine for binary.
    /// </summary>
    /// <param name="br">Read stream to deserialize from.</param>
    /// <param name="version">Version number. This number will always be the same as <see cref="LanguageModel.Version"/>, and is normally read from the <see cref="Brevity.Header"/>.</param>
    public void LoadFromBinary(BinaryReader br, int version, SerializationContext context)
      {
      // The common Token fields come first, mirroring SaveToBinary. Field order must match the
      // writer for every version.
      LoadCommonFromBinary(br, version, context);

      if (version >= 4)
        {
        //Load the Description.
        if (br.ReadBoolean()) { Description = br.ReadString(); }

        // The old single Symbol ID from versions 4–5 is read and dropped, only to advance the
        // stream past it.
        if (version < 6) { int unusedInt = br.ReadInt32(); }
        }

      int symbolCount = br.ReadInt16();
      // An empty array is assigned rather than null when the count is 0. SymbolCount still reports
      // 0 either way.
      Symbols = symbolCount > 0 ? new Symbol[symbolCount] : [];
      for (int i = 0; i < symbolCount; i++)
        {
        Symbols[i] = new Symbol(br.ReadInt32(), ParentModel);
        Symbols[i].IsPlaceholder = true;
        }

      if (version >= 11)
        {
        // Slot k is read in the order written, so the file's slot order must match the current
        // SenseLanguageList for slots to land on the right languages.
        int lexLemPasses = br.ReadByte();
        if (lexLemPasses > 0)
          {
          LexemesInLanguages = new Lexeme[lexLemPasses][];
          for (int k = 0; k < lexLemPasses; k++)
            {
            int lexemeCount = br.ReadInt16();
            // A slot with count 0 stays null rather than holding an empty array.
            if (lexemeCount > 0)
              {
              LexemesInLanguages[k] = new Lexeme[lexemeCount];
              for (int i = 0; i < lexemeCount; i++)
                {
                LexemesInLanguages[k][i] = new Lexeme(br.ReadInt32(), ParentModel);
                LexemesInLanguages[k][i].IsPlaceholder = true;
                }
              }
            }
          }
        }
      else if (version >= 6)
        {
        int lexemeCount = br.ReadInt16();
        Lexeme[] lexemes = lexemeCount > 0 ? new Lexeme[lexemeCount] : [];
        for (int i = 0; i < lexemeCount; i++)
          {
          lexemes[i] = new Lexeme(br.ReadInt32(), ParentModel);
          lexemes[i].IsPlaceholder = true;
          }
        // Files from versions 6–10 are lifted into a one-slot jagged array, so their Lexemes
        // appear under slot index 0.
        LexemesInLanguages = new Lexeme[1][];
        LexemesInLanguages[0] = lexemes;
        }

      //Load the associated Tags.
      Tags = ParentModel.TagBoss.LoadTagsFromBinary(br, version, context);
      }

    /// <summary>
    /// Transfers data from the provided <paramref name="sense"/> to this instance while ensuring that data in the <paramref name="tagInclusionList"/> and not in the <paramref name="tagExclusionList"/> is used to update the Tags for this instance, without disturbing the ID or any of the Lexemes or Symbols. This is used to import data from a backup file, pulling in any new information, but not changing what can already be found here.
    /// </summary>
    /// <param name="sense">Referencee to object to pull properties from.</param>
    /// <param name="tagExclusionList">List of <see cref="Tag"/> objects that should be excluded in the transfer to this instance.</param>
    /// <param name="tagInclusionList">List of <see cref="Tag"/> objects that should be included in the transfer to this instance.</param>
    public void ImportNewSenseInfo(Sense sense, List<Tag> tagExclusionList, List<Tag> tagInclusionList)
      {
      // Only Token-level data (tags by the inclusion and exclusion lists) is merged. ID,
      // Description, Lexemes and Symbols are left as they are.
      ImportNewTokenInfo(sense, tagExclusionList, tagInclusionList);
      }

    /// <summary>
    /// Removes the supplied <see cref="Symbol"/> from the list of Symbols and removes this <see cref="Sense"/> from the symbol's list of senses.
    /// </summary>
    /// <param name="symbol">Referencee to the symbol that will be removed.</param>
    public void RemoveSymbol(Symbol symbol)
      {
      // Removal is driven from the Symbol side with reciprocity, so the Symbol is expected to call
      // back and remove it from this Sense as well.
      symbol.RemoveSense(this, true);
      }

    /// <summary>
    /// Removes the supplied <see cref="Symbol"/> from the list of Symbols, ensuring or not ensuring reciprocity as requested.
    /// </summary>
    /// <param name="symbol">Referencee to the symbol that will be removed.</param>
    /// <param name="ensureReciprocity">If true, removes the reciprocal link from this instance to the <paramref name="symbol"/>. If false, it's up to the caller to fix the reciprocity for this instance.</param>
    public void RemoveSymbol(Symbol symbol, bool ensureReciprocity)
      {
      if (ensureReciprocity) { symbol.RemoveSense(this, true); }
      else
        {
        if (SymbolCount > 0)
          {
          // Lookup uses Array.IndexOf, which goes by the Symbol's Equals. A Symbol not present
          // leaves the array unchanged.
          int index = Array.IndexOf(Symbols, symbol);
          if (index == -1) { return; }  //Fail out if non-existent.

          //Accomodate the case where we are removing the last item.
          if (Symbols.Length == 1) { Symbols = null; return; }

          Symbol[] newSymbolList = new Symbol[Symbols.Length - 1];

          // Copies the part before the removed index, then the part after it, shifted left by one.
          // For example, removing index 1 from [a,b,c] gives [a,c].
          if (index > 0) { Array.Copy(Symbols, 0, newSymbolList, 0, index); }

          if (index < Symbols.Length - 1) { Array.Copy(Symbols, index + 1, newSymbolList, index, Symbols.Length - index - 1); }

          Symbols = newSymbolList;
          }
        }
      }

    /// <summary>
    /// Removes the supplied <see cref="Lexeme"/> from the list of valid Lexemes in the indicated <see cref="Language"/>, ensuring reciprocity.
    /// </summary>
    /// <param name="lexeme">Referencee to the <see cref="Lexeme"/> instance that will no longer be listed as a valid representation.</param>
    /// <param name="language"><see cref="Language"/> of the <paramref name="lexeme"/> to remove this instance from.</param>
    public void RemoveLexeme(Lexeme lexeme, Language language)
      {
      // Delegates to the Lexeme with reciprocity, so both sides drop the link.
      lexeme.RemoveSense(this, true, language);
      }

    /// <summary>
    /// Removes the supplied <see cref="Lexeme"/> from the list of valid Lexemes for the indicated <see cref="Language"/>, without ensuring reciprocity.
    /// </summary>
    /// <param name="lexeme">Referencee to the <see cref="Lexeme"/> instance that will no longer be listed as a valid representation.</param>
    /// <param name="language"><see cref="Language"/> of the <paramref name="lexeme"/> to remove this instance from.</param>
    public void RemoveLexemeReference(Lexeme lexeme, Language language)
      {
      Lexeme[] lexemes = GetLexemes(language);
      if (lexemes == null || lexemes.Length == 0) { return; }

      // Only this Sense's list changes; the Lexeme's link back to this Sense is left as it is.
      SetLexemes(lexemes.Remove(lexeme), language);
      }

    /// <summary>
    /// Finds a similar <see cref="Symbol"/> in the list of <see cref="Symbols"/> for this instance by <see cref="Token.ID"/> comparison and overwrites that Symbol with the provided one.
    /// </summary>
    /// <param name="targetSymbol"><see cref="Symbol"/> to replace a currently existing instance of the Symbol in the list.</param>
    /// <returns>True if the <paramref name="targetSymbol"/> already exists by <see cref="Token.ID"/> in the list of Symbols for this instance, otherwise false.</returns>
    public bool ReplaceSymbolByID(Symbol targetSymbol)
      {
      if (SymbolCount == 0) { return false; }

      for (int i = 0; i < Symbols.Length; i++)
        {
        if (Symbols[i].ID == targetSymbol.ID)
          {
          // Overwrites in place, keeping the position and so the default ordering.
          Symbols[i] = targetSymbol;
          return true;
          }
        }

      return false;
      }

    /// <summary>
    /// Checks if the supplied <see cref="Symbol"/> already exists in the array of Symbols. Note that the comparison is based on referencee equality, not value.
    /// </summary>
    /// <param name="targetSymbol"><see cref="Symbol"/> to see if we already have an instance of that Symbol value for.</param>
    /// <returns>True if the Symbol already exists by referencee, otherwise false.</returns>
    public bool HasSymbol(Symbol targetSymbol)
      {
      if (SymbolCount == 0) { return false; }

      foreach (Symbol symbol in Symbols)
        {
        if (symbol == targetSymbol) { return true; }
        }

      return false;
      }

    /// <summary>
    /// Checks if this instance has a <see cref="Symbol"/> by <paramref name="targetSymbolID"/>.
    /// </summary>
    /// <param name="targetSymbolID"><see cref="Token.ID"/> of the object we are asking about.</param>
    /// <returns>True if there is a symbol with that ID, otherwise false.</returns>
    public bool HasSymbolByID(int targetSymbolID)
      {
      if (SymbolCount == 0) { return false; }

      foreach (Symbol symbol in Symbols)
        {
        if (symbol.ID == targetSymbolID) { return true; }
        }

      return false;
      }

    /// <summary>
    /// Finds a similar <see cref="Lexeme"/> in the list of <see cref="LexemesInLanguages"/> for this instance by <see cref="Token.ID"/> comparison in the indicated <see cref="Language"/> and overwrites that Lexeme with the provided one.
    /// </summary>
    /// <param name="targetLexeme"><see cref="Lexeme"/> to replace a currently existing instance of the Lexeme in the list.</param>
    /// <param name="language"><see cref="Language"/> of the <paramref name="targetLexeme"/> to look for to replace.</param>
    /// <returns>True if the <paramref name="targetLexeme"/> already exists by <see cref="Token.ID"/> in the list of Lexemes for this instance in the indicated <see cref="Language"/>, otherwise false.</returns>
    public bool ReplaceLexemeByID(Lexeme targetLexeme, Language language)
      {
      Lexeme[] lexemes = GetLexemes(language);
      if (lexemes == null) { return false; }

      for (int i = 0; i < lexemes.Length; i++)
        {
        if (lexemes[i].ID == targetLexeme.ID)
          {
          // Writes directly into the stored array, so the change is seen by every holder of that
          // array.
          lexemes[i] = targetLexeme;
          return true;
          }
        }

      return false;
      }

    /// <summary>
    /// Checks if the supplied <see cref="Lexeme"/> already exists in the array of <see cref="LexemesInLanguages"/>, organized by the <see cref="Language"/> of the <paramref name="targetLexeme"/>. Note that the comparison is based on referencee equality, not value.
    /// </summary>
    /// <param name="targetLexeme"><see cref="Lexeme"/> to see if we already have an instance of that Lexeme value for.</param>
    /// <param name="language"><see cref="Language"/> of the <paramref name="targetLexeme"/> to match to find the right local list to look into.</param>
    /// <returns>True if the Lexeme already exists by referencee, otherwise false.</returns>
    public bool HasLexeme(Lexeme targetLexeme, Language language)
      {
      Lexeme[] lexemes = GetLexemes(language);
      if (lexemes == null) { return false; }

      foreach (Lexeme lexeme in lexemes)
        {
        if (lexeme == targetLexeme) { return true; }
        }

      return false;
      }

    /// <summary>
    /// Checks if this instance has a <see cref="Lexeme"/> that points to the indicated <see cref="Parteme"/> in the provided <see cref="Language"/>.
    /// </summary>
    /// <param name="targetParteme"><see cref="Parteme"/> (which is composed of a <see cref="PartOfSpeech"/> and a string label) we are asking about.</param>
    /// <param name="language"><see cref="Language"/> of the <paramref name="targetParteme"/> to match to find the right local list to look into.</param>
    /// <returns>True if there is a lexeme matching the parteme, otherwise false.</returns>
    public bool HasParteme(Parteme targetParteme, Language language)
      {
      Lexeme[] lexemes = GetLexemes(language);
      if (lexemes == null) { return false; }

      foreach (Lexeme lexeme in lexemes)
        {
        // Compares Partemes by reference.
        if (lexeme.ParentParteme == targetParteme) { return true; }
        }

      return false;
      }

    /// <summary>
    /// Checks if this instance has a <see cref="Lexeme"/> with the <paramref name="targetLexemeID"/> in the provided <see cref="Language"/>.
    /// </summary>
    /// <param name="targetLexemeID"><see cref="Token.ID"/> of the object we are asking about.</param>
    /// <param name="language"><see cref="Language"/> of the Lexeme to match to find the right local list to look into.</param>
    /// <returns>True if there is a lexeme with that ID, otherwise false.</returns>
    public bool HasLexemeByID(int targetLexemeID, Language language)
      {
      Lexeme[] lexemes = GetLexemes(language);
      if (lexemes == null) { return false; }

      foreach (Lexeme lexeme in lexemes)
        {
        if (lexeme.ID == targetLexemeID) { return true; }
        }

      return false;
      }

    /// <summary>
    /// Removes all <see cref="Symbol"/> and <see cref="Lexeme"/> objects from this instance, and removes all relationship tags from linked objects, replacing those links with the idea of the provided proxySense, which should generally be a place marker, but not necessarily always.
    /// </summary>
    /// <param name="proxySense">The <see cref="Sense"/> that should be linked to in place of this instance.</param>
    public void Isolate(Sense proxySense)
      {
      // Symbols and Lexemes are unlinked before the link tags are handled, so the links that
      // remain are tag links only.
      RemoveAllSymbols();
      RemoveAllLexemes();

      //Remove all the link relationship tags this instance is directly related to.
      TagClass linkClass = ParentModel.TagBoss.GetTagClass("Link");
      List<Tag> linkList = GetTagListFromTagClass(linkClass);
      foreach (Tag tag in linkList)
        {
        // Link tags whose target Sense no longer resolves are skipped.
        Sense linkSense = ParentModel.GetSense(tag.LinkID);
        if (linkSense == null) { continue; }

        // The reciprocal tag is the tag that the linked Sense holds pointing back at this Sense.
        // It is built here only to be matched.
        Tag reciprocalTag = LinkTag.CreateReciprocalTag(tag, this);

        if (proxySense != null)
          {
          //Reset any Tags found in other Senses back to pointing at THIS sense first, before we remove them, 
          //so that we can avoid any Reciprocity consequences.
          Tag resetTag = linkSense.GetTagFromExactTag(reciprocalTag);
          if (resetTag != null)
            {
            // The probe is retargeted at the proxy first, to test whether the linked Sense already
            // links to the proxy. If it does, the old tag is removed rather than creating a
            // duplicate.
            reciprocalTag.LinkID = proxySense.ID;
            if (linkSense.GetTagFromExactTag(reciprocalTag) != null)
              {
              //There is an existing link already, let this one simply die out.
              linkSense.RemoveExactTag(resetTag);
              }
            else
              { resetTag.LinkID = proxySense.ID; }
            }
          }
        else
          {
          //If we don't actually have another appropriate sense to set these to, then simply release them as incomplete relationships.
          linkSense.RemoveExactTag(reciprocalTag);
          }
        }
      }

    /// <summary>
    /// Clears all <see cref="Symbol"/> objects associated with this instance, and removes the reciprocal <see cref="Sense"/> links in <see cref="Symbol.Senses"/> arrays as appropriate.
    /// </summary>
    public void RemoveAllSymbols()
      {
      if (SymbolCount == 0) { return; }

      //Iterate the symbols, removing the reciprocation tags.
      foreach (Symbol symbol in Symbols)
        {
        // Reciprocity is false because Symbols is cleared below in one step. A reciprocal call
        // would edit the array while it is being iterated.
        symbol.RemoveSense(this, false);
        }

      Symbols = null;
      }

    /// <summary>
    /// Clears all <see cref="Lexeme"/> objects from the <see cref="LexemesInLanguages"/> lists, in all <see cref="Language"/> values, and removes the reciprocal <see cref="Sense"/> links in <see cref="Lexeme.Senses"/> arrays as appropriate.
    /// </summary>
    public void RemoveAllLexemes()
      {
      if (LexemesInLanguagesCount == 0) { return; }

      //Iterate the languages, removing the lexemes of each.
      foreach (Language language in ParentModel.CultureBoss.SenseLanguageList)
        {
        RemoveAllLexemes(language);
        }
      }

    /// <summary>
    /// Clears all <see cref="Lexeme"/> objects from the indicated <see cref="Language"/>, and removes the reciprocal <see cref="Sense"/> links in <see cref="Lexeme.Senses"/> arrays as appropriate.
    /// </summary>
    /// <param name="language"><see cref="Language"/> to clear the <see cref="Lexeme"/> objects of.</param>
    public void RemoveAllLexemes(Language language)
      {
      // A language without a LemmaBoss is skipped, and its Lexemes and slot stay as they are.
      if (language.LemmaBoss == null) { return; }

      Lexeme[] lexemes = GetLexemes(language);
      if (lexemes == null) { return; }
      foreach (Lexeme lexeme in lexemes)
        {
        // Removal goes through the language's LemmaBoss, not just this Sense, so the Lexemes are
        // dropped from the lexicon as well.
        language.LemmaBoss.RemoveLexeme(lexeme, false);
        }

      // Sets the slot to null; the outer array keeps its length.
      SetLexemes(null, language);
      }

    /// <summary>
    /// Makes a copy of this instance with the same content.
    /// </summary>
    /// <returns>Copy of this instance.</returns>
    public Sense MakeCopy()
      {
      // The copy keeps the same ID, so CompareTo and the ID-based lookups treat it as equal to the
      // source.
      Sense returnSense = new Sense(ID, ParentModel);
      returnSense.CopyFromSense(this, true, true);
      return returnSense;
      }

    /// <summary>
    /// Copies information from the supplied <paramref name="sourceSense"/> into this instance, optionally including the <see cref="Symbol"/> and <see cref="Lexeme"/> lists.
    /// </summary>
    /// <param name="sourceSense">Holder of information to copy from.</param>
    /// <param name="copySymbols">If true, copies the <see cref="Symbol"/> objects.</param>
    /// <param name="copyLexemes">If true, copies the <see cref="Lexeme"/> objects.</param>
    public void CopyFromSense(Sense sourceSense, bool copySymbols, bool copyLexemes)
      {
      Sense thisSense = this;

      thisSense.CopyFromToken(sourceSense);

      thisSense.Description = sourceSense.Description;

      //Copy the references to all the Symbols if required, or ensure the list is empty.
      if (sourceSense.SymbolCount == 0 || copySymbols == false) { thisSense.Symbols = null; }
      else
        {
        thisSense.Symbols = new Symbol[sourceSense.Symbols.Length];
        for (int i = 0; i < sourceSense.Symbols.Length; i++)
          {
          // Copies hold new placeholder Symbols with the same IDs, not the source's instances, so
          // the links must be resolved again before use.
          thisSense.Symbols[i] = new Symbol(sourceSense.Symbols[i].ID, ParentModel);
          thisSense.Symbols[i].IsPlaceholder = true;
          }
        }

      //Copy the references to all the Lexemes if required.
      if (copyLexemes == true && sourceSense.LexemesInLanguagesCount > 0)
        {
        thisSense.LexemesInLanguages = new Lexeme[sourceSense.LexemesInLanguages.Length][];

        for (int i = 0; i < sourceSense.LexemesInLanguages.Length; i++)
          {
          Lexeme[] lexemeArr = sourceSense.LexemesInLanguages[i];
          if (lexemeArr == null) { thisSense.LexemesInLanguages[i] = null; }
          else
            {
            Lexeme[] newLexeArr = new Lexeme[lexemeArr.Length];
            for (int j = 0; j < lexemeArr.Length; j++)
              {
              // Lexemes are likewise copied as placeholders by ID. Null language slots stay null
              // at the same index.
              newLexeArr[j] = new Lexeme(lexemeArr[j].ID, ParentModel);
              newLexeArr[j].IsPlaceholder = true;
              }

            thisSense.LexemesInLanguages[i] = newLexeArr;
            }
          }
        }
      }

    /// <summary>
    /// Looks through the <see cref="Lexeme"/> labels for the indicated <see cref="Language"/> and applies any new <see cref="PartOfSpeech"/> to the text from the appropriate <see cref="Parteme.Lemma"/>s.
    /// </summary>
    public void SelfUpdateLexemes()
      {
      SelfUpdateLexemes(ParentModel.CultureBoss.ActiveLanguage);
      }

    /// <summary>
    /// Looks through the <see cref="Lexeme"/> labels for the indicated <see cref="Language"/> and applies any new <see cref="PartOfSpeech"/> to the text from the appropriate <see cref="Parteme.Lemma"/>s.
    /// </summary>
    /// <param name="language">Target <see cref="Language"/> to update.</param>
    public void SelfUpdateLexemes(Language language)
      {
      // Reads the current POS and the labels, clears the labels, and then re-applies them. The
      // cleared label makes the comparison in UpdateLabelsAndPOS see a change and rebuild the
      // Lexemes.
      Tag posTag = GetTagFromTagClass("POS");
      TagCore posTagCore = posTag == null ? null : posTag.TagCore;
      string[] labels = GetSimpleLabels(language);
      SetLabels(null, language);
      UpdateLabelsAndPOS(labels, posTagCore, language);
      }

    /// <summary>
    /// Looks through the provided list for any Lexemes from this Sense's Lexemes that already exists, and adds new ones. If not inserting at the beginning, new labels cannot match a Lexeme from the final label.
    /// </summary>
    /// <param name="addedLabels">List of new labels to be potentially added (separated by @@@). May be largely or wholly match labels that already exist if <paramref name="insertAtBeginning"/> is true.</param>
    /// <param name="language">Target <see cref="Language"/> to update.</param>
    /// <param name="insertAtBeginning">If true, <paramref name="addedLabels"/> will be inserted at the beginning, rather than replacing the previous label if it does not match the last item of the <paramref name="addedLabels"/> list.</param>
    public void UpdateMergedLabels(string addedLabels, Language language, bool insertAtBeginning)
      {
      string overlappedLabels = GetMergedLabels(addedLabels, language, insertAtBeginning);
      UpdateLabelsAndPOS(overlappedLabels, null, language);
      }

    /// <summary>
    /// Looks through the provided list for any Lexemes from this Sense's Lexemes that already exists, and adds new ones. Doing so removes any Lexemes no longer needed, and changes any existing Lexemes to be the new types as appropriate.
    /// </summary>
    /// <param name="newCompositeLabel">New labels to be added, separated by @@@.</param>
    /// <param name="newPOSTagCore">New PartOfSpeech to go with the labels, if the PartOfSpeech changed, or null if there was no change.</param>
    public void UpdateLabelsAndPOS(string newCompositeLabel, TagCore newPOSTagCore, Language language)
      {
      // Empty entries are dropped, so "a@@@@@@b" gives [a,b] and "" gives no labels.
      string[] labels = newCompositeLabel.Split(new string[] { "@@@" }, StringSplitOptions.RemoveEmptyEntries);
      UpdateLabelsAndPOS(labels, newPOSTagCore, language);
      }

    /// <summary>
    /// Looks through the provided list for any Lexemes from this Sense's Lexemes that already exists, and adds new ones. Doing so removes any Lexemes no longer needed, and changes any existing Lexemes to be the new types as appropriate.
    /// </summary>
    /// <param name="newLabels">List of new labels to be added.</param>
    /// <param name="newPOSTagCore">New PartOfSpeech to go with the labels, if the PartOfSpeech changed, or null if there was no change.</param>
    public void UpdateLabelsAndPOS(string[] newLabels, TagCore newPOSTagCore)
      {
      UpdateLabelsAndPOS(newLabels, newPOSTagCore, ParentModel.CultureBoss.ActiveLanguage);
      }

    /// <summary>
    /// Looks through the provided list for any Lexemes from this Sense's Lexemes for the indicated <see cref="Language"/> that already exists, and adds new ones. Doing so removes any Lexemes no longer needed, and changes any existing Lexemes to be the new types as appropriate.
    /// </summary>
    /// <param name="newLabels">List of new labels to be added.</param>
    /// <param name="newPOSTagCore">New PartOfSpeech to go with the labels, if the PartOfSpeech changed, or null if there was no change.</param>
    /// <param name="language">Target <see cref="Language"/> to update.</param>
    public void UpdateLabelsAndPOS(string[] newLabels, TagCore newPOSTagCore, Language language)
      {
      PartOfSpeech newPartOfSpeech = PartOfSpeech.Unknown;
      // A null TagCore means no POS change, and the current POS is used below.
      if (newPOSTagCore != null) { newPartOfSpeech = CultureBoss.MapPOSTagNameToEnumeration(newPOSTagCore.FullName); }

      // A verb that is a TenseOf another Sense is treated as VerbTense when its Lexemes are
      // created.
      if (newPartOfSpeech == PartOfSpeech.Verb && GetLinkedToken(TagRelationEnum.TenseOf) != null) { newPartOfSpeech = PartOfSpeech.VerbTense; }

      PartOfSpeech oldPartOfSpeech = PartOfSpeech.Unknown;
      Tag oldPOSTag = GetTagFromTagClass("POS");
      if (oldPOSTag != null) { oldPartOfSpeech = CultureBoss.MapPOSTagNameToEnumeration(oldPOSTag.TagCore.FullName); }

      //If the new POS is unknown, just use the old one.
      if (newPartOfSpeech == PartOfSpeech.Unknown && newPOSTagCore == null) { newPartOfSpeech = oldPartOfSpeech; }

      bool changedPOS = false;
      // A POS counts as changed only when its TagCore is not already present. Passing the current
      // POS again therefore changes nothing.
      if (newPOSTagCore != null && HasTagCore(newPOSTagCore) == false)
        {
        changedPOS = true;
        AddTag(newPOSTagCore);
        }

      // Labels are compared as an "@@@"-joined string with ordinal comparison, so reordering them
      // counts as a change.
      string newCompositeLabel = newLabels.Length == 0 ? "" : string.Join("@@@", newLabels);
      string oldCompositeLabel = GetLabels("@@@", language);
      bool changedSafetyLabel = false;
      if (String.CompareOrdinal(oldCompositeLabel, newCompositeLabel) != 0)
        {
        changedSafetyLabel = true;
        SetLabels(newCompositeLabel, language);
        }

      //There is no point in doing work if this languages does not represent its works with Lexemes anyway.
      if (language.HasSenses == false) { return; }

      //A Symbol always has its Lexemes removed.
      if (GetLinkedToken(TagRelationEnum.SymbolOf) != null)
        {
        RemoveAllLexemes();
        return;
        }

      // Even when labels and POS are unchanged, the Lexemes may have drifted from the labels.
      // These checks force a rebuild when the counts or lemmas disagree.
      if (changedSafetyLabel == false && changedPOS == false)
        {
        if (newLabels.Length == 0)
          {
          if (GetLexemeCount(language) > 0) { changedSafetyLabel = true; }
          }
        else
          {
          if (GetLexemeCount(language) == 0) { changedSafetyLabel = true; }
          else
            {
            Lexeme[] lexemes = GetLexemes(language);
            List<string> newLabelsList = newLabels.ToList();
            foreach (Lexeme lexeme in lexemes)
              {
              // Each matched label is removed from the list so duplicates must match one-for-one.
              // For example, labels [a,a] against one Lexeme "a" leaves a label unmatched, but
              // this loop only flags Lexemes with no label.
              int ord = newLabelsList.IndexOf(lexeme.LemmaFromParteme);
              if (ord >= 0) { newLabelsList.RemoveAt(ord); }
              else { changedSafetyLabel = true; break; }
              }
            }
          }
        }

      if (changedSafetyLabel == false && changedPOS == false) { return; }  //Nothing else need be done.

      //Handle any changes, add/remove/modify Lexemes and create Lemmas as needed.
      UpdateLabels(newLabels, changedPOS, newPartOfSpeech, language);

      if (changedPOS)
        {
        // The POS is re-read from the tags after AddTag, so the other languages get the POS as it
        // now stands.
        PartOfSpeech pos = PartOfSpeech.Unknown;

        Tag tag3 = GetTagFromTagClass("POS");
        if (tag3 != null) { pos = CultureBoss.MapPOSTagNameToEnumeration(tag3.TagCore.FullName); }

        foreach (Language sLanguage in ParentModel.CultureBoss.SenseLanguageList)
          {
          // The other sense languages are rebuilt from their own existing lemmas under the new
          // POS. Languages with no Lexemes are left empty rather than created.
          if (sLanguage != language)
            {
            //Ensure a suitable lexeme exists, using the labels from the newly updated entry.
            Lexeme[] sLexemes = GetLexemes(sLanguage);
            if (sLexemes != null && sLexemes.Length > 0)
              {
              //Get the labels.
              string[] labels = new string[sLexemes.Length];
              for (int i = 0; i < sLexemes.Length; i++) { labels[i] = sLexemes[i].LemmaFromParteme; }

              //Remove the old entries.
              foreach (Lexeme lexeme in sLexemes)
                {
                // The old Lexemes are removed from the lexicon before the new ones are added, so
                // AddLexeme builds fresh entries for the new POS.
                sLanguage.LemmaBoss.RemoveLexeme(lexeme, false);
                }

              //Add the new partemes, attached to whatever proper Lemma supports it.
              Lexeme[] newLexemes = new Lexeme[sLexemes.Length];
              for (int i = 0; i < labels.Length; i++)
                {
                Lexeme newLexeme = sLanguage.LemmaBoss.AddLexeme(labels[i], pos, QualifierEnum.None);
                newLexemes[i] = newLexeme;
                newLexeme.AddSense(this, false, sLanguage);
                // Both the Lexeme and its Parteme are marked, so later passes can find the entries
                // this change touched.
                newLexeme.SetFlag(TokenFlagsEnum.Marked, true);
                newLexeme.ParentParteme.SetFlag(TokenFlagsEnum.Marked, true);
                }
              SetLexemes(newLexemes, sLanguage);
              }
            }
          }
        }
      }

    /// <summary>
    /// Takes the passed array of labels and makes sure that the current list in this instance matches, ensuring new <see cref="Lemma"/> and <see cref="Lexeme"/> objects exist as appropriate, with the proper <see cref="PartOfSpeech"/>, and that duplicative Lexemes are not made incorrectly.
    /// </summary>
    /// <param name="newLabels">New labels to use.</param>
    /// <param name="changedPOS">True only if the <paramref name="newPOS"/> uses a different <see cref="PartOfSpeech"/>.</param>
    /// <param name="newPOS">New <see cref="PartOfSpeech"/>.</param>
    /// <param name="language">Targert <see cref="Language"/> to update.</param>
    public void UpdateLabels(string[] newLabels, bool changedPOS, PartOfSpeech newPOS, Language language)
      {
      Lexeme[] oldLexemes = GetLexemes(language);
      Lexeme[] newLexemes = null;
      // When there are no labels, newLexemes stays null and SetLexemes clears the slot.
      if (newLabels.Length > 0) { newLexemes = new Lexeme[newLabels.Length]; }
      else { newLexemes = null; }

      if (oldLexemes != null && oldLexemes.Length > 0)
        {
        //We don't want to keep lexemes from incorrect parts of speech if we changed parts of speech.
        //Also remove those that are no longer in the list. After this loop done, all remaining items in the oldLexemes array should match one in the newLexemes.
        foreach (Lexeme lexeme in oldLexemes)
          {
          // After a POS change, an old Lexeme is dropped unless it is a lower-case-only Noun and
          // the new POS is ProperNoun or Noun. Only those are reused by label below.
          if (changedPOS && (newPOS != PartOfSpeech.ProperNoun || lexeme.ParentParteme.POS != PartOfSpeech.Noun || lexeme.ParentParteme.HasCapital) &&
              (newPOS != PartOfSpeech.Noun || lexeme.ParentParteme.POS != PartOfSpeech.Noun || lexeme.ParentParteme.HasCapital))
            { language.LemmaBoss.RemoveLexeme(lexeme, false); }  //If this is the correct POS, we'll look for it below to keep it from being destroyed.
          else
            {
            int ord = Array.IndexOf(newLabels, lexeme.LemmaFromParteme);
            // Each label slot takes the first matching old Lexeme. A second Lexeme with the same
            // lemma falls through as a leftover.
            if (ord >= 0 && newLexemes[ord] == null) { newLexemes[ord] = lexeme; }
            else
              {
              // Leftovers are removed only when the POS is unchanged. When the POS changed, a kept
              // noun with no label is left in the lexicon, unlinked from this Sense.
              if (changedPOS == false) { language.LemmaBoss.RemoveLexeme(lexeme, false); }
              }
            }
          }
        }

      //Create new Lexemes for any labels that are still not paired.
      if (newLabels.Length > 0)
        {
        for (int i = 0; i < newLabels.Length; i++)
          {
          if (newLexemes[i] == null)
            {
            string label = newLabels[i];
            PartOfSpeech creationPOS = newPOS;
            // A ProperNoun label with letters but no upper-case letter is created as a plain Noun.
            // A label with no letters at all stays ProperNoun.
            if (newPOS == PartOfSpeech.ProperNoun)
              {
              //We treat proper nouns specially. No capital letters and no punctuation turns them into a normal noun.
              bool hasCaps = false;
              bool hasLetters = false;

              // Stops at the first upper-case character, which settles hasCaps. hasLetters is only
              // needed when no capital is found.
              foreach (char aChar in label)
                {
                if (Char.IsUpper(aChar))
                  {
                  hasCaps = true;
                  break;
                  }
                else if (Char.IsLetter(aChar)) { hasLetters = true; }
                }

              if (hasCaps == false && hasLetters == true) { creationPOS = PartOfSpeech.Noun; }
              }

            // QualifierEnum.Anything is passed here, while the cross-language rebuild above uses
            // None.
            Lexeme newLexeme = language.LemmaBoss.AddLexeme(label, creationPOS, QualifierEnum.Anything);
            newLexemes[i] = newLexeme;
            newLexeme.AddSense(this, false, language);
            newLexeme.SetFlag(TokenFlagsEnum.Marked, true);
            newLexeme.ParentParteme.SetFlag(TokenFlagsEnum.Marked, true);
            }
          }
        }

      // Replaces the slot with exactly one Lexeme per label, in label order, so label 0 becomes
      // the default Lexeme.
      SetLexemes(newLexemes, language);
      }

    /// <summary>
    /// Updates Lexemes based in internal (not linked via Tags), considering <see cref="Language.LemmaPriority"/> is important.
    /// </summary>
    /// <param name="modelLexemes">Lexemes that will be used as a basis for creating parallel lexemes in translating languages.</param>
    /// <param name="language"><see cref="Language"/> the new lexemes are created in.</param>
    public void AddLexemesFromModelLexemes(Lexeme[] modelLexemes, Language language)
      {
      if (modelLexemes == null || modelLexemes.Length == 0) { return; }

      List<string> labels = new List<string>();

      // The label is taken from each model Parteme's SafetyLabel, while the new Lexemes below
      // reuse its Lemma, POS and qualifier.
      foreach (Lexeme lexeme in modelLexemes) { labels.Add(lexeme.ParentParteme.SafetyLabel); }

      string compositeLabel = string.Join("@@@", labels.ToArray());

      // The labels are set before the Lexemes exist. The new slot wholly replaces any earlier
      // Lexemes, which are not unlinked here.
      SetLabels(compositeLabel, language);

      Lexeme[] newLexemes = new Lexeme[modelLexemes.Length];

      for (int i = 0; i < modelLexemes.Length; i++)
        {
        Parteme srcParteme = modelLexemes[i].ParentParteme;
        Lexeme newLexeme = language.LemmaBoss.AddLexeme(srcParteme.Lemma, srcParteme.POS, srcParteme.Qualifier);
        newLexeme.AddSense(this, false, language);
        newLexemes[i] = newLexeme;
        // Only the Lexeme is marked, not its Parteme as in UpdateLabels.
        newLexeme.SetFlag(TokenFlagsEnum.Marked, true);
        }

      SetLexemes(newLexemes, language);
      }

    /// <summary>
    /// Returns the super sense, if one can be found. Generally, this works for Plurals and Verbs.
    /// </summary>
    /// <returns>Super sense object if one is found, otherwise null.</returns>
    public Sense GetSuperSense()
      {
      Sense retSense = null;

      //See if this IS a symbol, or is plural rather than singular..
      retSense = (Sense)GetLinkedToken(TagRelationEnum.SymbolOf);
      if (retSense != null) { return retSense; }

      retSense = (Sense)GetLinkedToken(TagRelationEnum.PluralOf);
      if (retSense != null) { return retSense; }

      retSense = (Sense)GetLinkedToken(TagRelationEnum.TenseOf);
      if (retSense != null) { return retSense; }

      retSense = (Sense)GetLinkedToken(TagRelationEnum.MasculineOf);
      if (retSense != null) { return retSense; }

      retSense = (Sense)GetLinkedToken(TagRelationEnum.FeminineOf);
      if (retSense != null) { return retSense; }

      return null;
      }

    /// <summary>
    /// Traverses this instance and all overlying instances, recording all identified <see cref="Lexeme"/> labels found.
    /// </summary>
    /// <param name="labelList">List of strings to record labels on.</param>
    /// <param name="language">Target <see cref="Language"/>.</param>
    public void SupplementLabelList(List<string> labelList, Language language)
      {
      List<string> labels = GetLexemeLabelList(language, true);
      foreach (string label in labels)
        {
        // Labels already in the list are not added again. The list is searched linearly for each
        // label.
        if (labelList.Contains(label) == false) { labelList.Add(label); }
        }
      }

    /// <summary>
    /// Returns the linked <see cref="Sense"/> this instance is derived from, checking Symbol, Plural, Tense, Masculine and Feminine links in that order.
    /// </summary>
    /// <returns>The linked Sense if one is found, otherwise null.</returns>
    public Sense GetDerivativeLinkedSense()
      {
      Sense retSense = null;

      retSense = (Sense)GetLinkedToken(TagRelationEnum.SymbolOf);
      if (retSense != null) { return retSense; }

      retSense = (Sense)GetLinkedToken(TagRelationEnum.PluralOf);
      if (retSense != null) { return retSense; }

      retSense = (Sense)GetLinkedToken(TagRelationEnum.TenseOf);
      if (retSense != null) { return retSense; }

      retSense = (Sense)GetLinkedToken(TagRelationEnum.MasculineOf);
      if (retSense != null) { return retSense; }

      retSense = (Sense)GetLinkedToken(TagRelationEnum.FeminineOf);
      if (retSense != null) { return retSense; }

      return null;
      }

    /// <summary>
    /// Returns the simple labels of this instance for the indicated <see cref="Language"/>, optionally taken from the lemmas of its <see cref="Lexeme"/> objects.
    /// </summary>
    /// <param name="language">Target <see cref="Language"/>.</param>
    /// <param name="useLemmas">If true, the labels are the lemmas of the <see cref="Lexeme"/> objects in the <paramref name="language"/>.</param>
    /// <returns>The labels found, or an empty sequence.</returns>
    public IEnumerable<string> GetSimpleLabels(Language language, bool useLemmas)
      {
      // With useLemmas false, the call goes to the one-argument GetSimpleLabels overload, which
      // reads the stored labels rather than the Lexemes.
      if (useLemmas == false) { return GetSimpleLabels(language); }

      Lexeme[] lexemes = GetLexemes(language);
      if (lexemes == null) { return Array.Empty<string>(); }

      // Lazily evaluated. The lemmas are read when the sequence is enumerated, not when this
      // returns.
      return lexemes.Select(lexeme => lexeme.LemmaFromParteme);
      }

    /// <summary>
    /// Compiles a full list of syllable permutations for this <see cref="Sense"/> and any overlying <see cref="Sense"/>:<para/>
    /// If this Sense is a <see cref="PartOfSpeech.Noun"/>, it returns all <see cref="Lexeme"/> objects representing this Sense and all linked-to Sense values.<para/>
    /// If this sense has a generalized notion of gender, it returns a list appropriate to the gender, with the other in a next tier of importance.<para/>
    /// If such male/female data exists, and it is in a linked sense, male and female data is merged, with an int to track the dividing point.<para/>
    /// If a linked sense is <see cref="TagRelationEnum.PluralOf"/>, plurals start at the linkedSenseSuffixStartPoint, so 0 if indexed from 0.
    /// </summary>
    /// <param name="token">Target <see cref="Token"/> expressing this <see cref="Sense"/>. The <paramref name="token"/> can impact the result where there is some grammatical gender.</param>
    /// <param name="language">Target <see cref="Language"/>.</param>
    /// <returns>List of strings we are representing this word as, in priority order.</returns>
    public List<string> GetAmalgamatedLabelList(Token token, Language language)
      {
      /*if this is a plural, we want to ignore the plural, and color our synonym choices using the singular
      if this is masculine, we want to add feminine choices as secondary in order to build our composite syllable as Mexican Spanish would use words
      if this is feminine, we want to add masculine choices as secondary in order to build our composite syllable as Mexican Spanish would use words
      if common, we'll use both so Brevity can use whatever fits,*/

      Sense.AdjectiveCombinationMethodEnum combinationMethod = AdjectiveCombinationMethod;

      Sense thisSense = this;
      Sense linkedSense = (Sense)GetLinkedToken(TagRelationEnum.SymbolOf);
      // Follows a chain of SymbolOf links to the topmost Sense, but only when this Sense has no
      // HasMasculine or HasFeminine link of its own. A cycle of SymbolOf links would never end.
      if (linkedSense != null && GetLinkedToken(TagRelationEnum.HasMasculine) == null && GetLinkedToken(TagRelationEnum.HasFeminine) == null)
        {
        do
          {
          thisSense = linkedSense;
          linkedSense = (Sense)thisSense.GetLinkedToken(TagRelationEnum.SymbolOf);
          }
        while (linkedSense != null);
        }

      // The adjective gender ordering uses only the resolved Sense's tags, and applies only to
      // languages that keep Lexemes.
      if (thisSense.HasTagCore("POS:Adjective") && language.HasSenses)
        {
        //In some languages, that have markings for Adjectives that bow to gender or plurality (collectively
        //"gender" hereafter), we want to manage the order of the suggestions based on the rules for that language.
        //English is generally gender invariant, but feminine entries take precedence for feminine, something
        //Latin/Roman languages handle differently.

        //The resulting order:
        //Where gender was not set, Male only (un-inflected), then Female only (inflected), then Male only (inflected)...
        //Where gender was set to Male, then Male and non-synonym Female, then Male and synonym Female, then Male and non-synonym Un-gendered, then Male and Synonym Un-gendered...
        //Where gender was set to Female, then Female and non-synonym Male, then Female and synonym Male, then Female and non-synonym Un-gendered, then Female and Synonym Un-gendered...
        if (thisSense.HasTagClass("Gender") == false)
          {
          List<string> maleLabels = new List<string>();
          List<string> joinedFemaleLabels = new List<string>();
          List<string> joinedMaleFemaleLabels = new List<string>();
          List<string> joinedUnGenderedLabels = new List<string>();
          List<string> joinAllLabels = new List<string>();

          //Always add the male, avoid duplicates if they exist.
          foreach (string thisSenseLabel in thisSense.GetSimpleLabels(language, true))
            {
            joinAllLabels.Add(thisSenseLabel);
            // Each lemma is looked up as an exact Adjective Parteme, and its "JJF" and "JJN"
            // irregular forms sort it into the gender buckets.
            Parteme senseParteme = language.LemmaBoss.GetExactParteme(thisSenseLabel, PartOfSpeech.Adjective);
            if (senseParteme != null)
              {
              Irregular irregular = senseParteme.GetIrregular("JJF");
              if (irregular != null)
                {
                // A lemma with a JJF form goes into joinedFemaleLabels, while its JJF inflection
                // goes into joinedMaleFemaleLabels. The bucket names do not match what they hold,
                // so go by which list receives which form.
                joinedFemaleLabels.Add(thisSenseLabel);
                joinedMaleFemaleLabels.Add(irregular.InflectedWord);
                joinAllLabels.Add(irregular.InflectedWord);

                irregular = senseParteme.GetIrregular("JJN");
                if (irregular != null) { joinedUnGenderedLabels.Add(irregular.InflectedWord); joinAllLabels.Add(irregular.InflectedWord); }
                }
              else
                {
                irregular = senseParteme.GetIrregular("JJN");
                if (irregular != null) { joinedFemaleLabels.Add(thisSenseLabel); joinedUnGenderedLabels.Add(irregular.InflectedWord); joinAllLabels.Add(irregular.InflectedWord); }
                else { maleLabels.Add(thisSenseLabel); }
                }
              }
            else
              {
              maleLabels.Add(thisSenseLabel);
              }
            }

          // With no irregular forms at all, only the plain lemmas are returned and the token's
          // gender is ignored.
          if (joinedFemaleLabels.Count == 0 && joinedMaleFemaleLabels.Count == 0 && joinedUnGenderedLabels.Count == 0)
            {
            return maleLabels;
            }
          else
            {
            if (combinationMethod == AdjectiveCombinationMethodEnum.GenderInvariant)
              {
              return joinAllLabels;
              }

            // With no token, or a token without a Gender tag, every form is returned in discovery
            // order.
            if (token == null) { return joinAllLabels; }
            Tag tokenGenderTag = token.GetTagFromTagClass("Gender");
            if (tokenGenderTag == null)
              {
              //Return everything, we have no genderization marker for the target token.
              return joinAllLabels;
              }
            else
              {
              // Male, Common, and also Female in common-neuter languages, share one ordering.
              // Plain lemmas are appended after the JJF-carrying lemmas.
              if (tokenGenderTag.TagCore.FullName == "Male" || tokenGenderTag.TagCore.FullName == "Common" || (tokenGenderTag.TagCore.FullName == "Female" && language.UsesCommonNeuter))
                {
                joinedFemaleLabels.AddRange(maleLabels);
                // All forms are appended when the preferred bucket was empty or the mode is
                // GenderPreferential. Otherwise the unmarked forms are added only if the language
                // allows neuter.
                if (joinedFemaleLabels.Count == 0 || combinationMethod == AdjectiveCombinationMethodEnum.GenderPreferential)
                  {
                  //Just toss it all on the end.
                  joinedFemaleLabels.AddRange(joinedMaleFemaleLabels);
                  joinedFemaleLabels.AddRange(joinedUnGenderedLabels);
                  }
                else if (language.UsesCommonNeuter || language.UsesMaleFemaleNeuter)
                  {
                  //Only use the neutral ones if neutral is allowed, neutral is bad in English.
                  joinedFemaleLabels.AddRange(joinedUnGenderedLabels);
                  }
                return joinedFemaleLabels;
                }
              else if (tokenGenderTag.TagCore.FullName == "Female")
                {
                joinedMaleFemaleLabels.AddRange(maleLabels);
                // For Female, the JJF inflections come first, then the plain lemmas.
                if (joinedMaleFemaleLabels.Count == 0 || combinationMethod == AdjectiveCombinationMethodEnum.GenderPreferential)
                  {
                  //Just toss it all on the end.
                  joinedMaleFemaleLabels.AddRange(joinedFemaleLabels);
                  joinedMaleFemaleLabels.AddRange(joinedUnGenderedLabels);
                  }
                else if (language.UsesMaleFemaleNeuter)
                  {
                  //Only use the neutral ones if neutral is allowed, neutral is bad in English.
                  joinedMaleFemaleLabels.AddRange(joinedUnGenderedLabels);
                  }
                return joinedMaleFemaleLabels;
                }
              else if (tokenGenderTag.TagCore.FullName == "Neuter")
                {
                // For Neuter, the JJN inflections come first, then the plain lemmas, and the rest
                // only if that list was empty or the mode is GenderPreferential.
                joinedUnGenderedLabels.AddRange(maleLabels);
                if (joinedUnGenderedLabels.Count == 0 || combinationMethod == AdjectiveCombinationMethodEnum.GenderPreferential)
                  {
                  //Just toss it all on the end.
                  joinedUnGenderedLabels.AddRange(joinedFemaleLabels);
                  joinedUnGenderedLabels.AddRange(joinedMaleFemaleLabels);
                  }
                return joinedUnGenderedLabels;
                }
              else
                {
                //Undefined gender.
                maleLabels.AddRange(joinedFemaleLabels);
                maleLabels.AddRange(joinedMaleFemaleLabels);
                maleLabels.AddRange(joinedUnGenderedLabels);
                return maleLabels;
                }
              }
            }
          }
        else
          {
          // In GenderInvariant mode, a gendered adjective is replaced by the Sense it is
          // MasculineOf (or, failing that, FeminineOf), so both gender links hang off the Sense
          // used below.
          if (combinationMethod == AdjectiveCombinationMethodEnum.GenderInvariant)
            {
            //We want to use the singular, it will have two sets of links.
            Sense feminineMasculineLinked = (Sense)thisSense.GetLinkedToken(TagRelationEnum.MasculineOf);
            if (feminineMasculineLinked == null) { feminineMasculineLinked = (Sense)thisSense.GetLinkedToken(TagRelationEnum.FeminineOf); }
            if (feminineMasculineLinked != null) { thisSense = feminineMasculineLinked; }
            }
          }
        }

      //If what we are queried about has a link that dictates it should be an amalgam, then amalgamate it.
      List<string> senseLabelList = thisSense.GetSimpleLabels(language, true).ToList();

      // A "Gender:Neutral" Sense adds the labels of its masculine and then its feminine linked
      // Senses after its own.
      if (thisSense.HasTagCore("Gender:Neutral"))
        {
        //This Sense represents two alternative words when expressed.
        Sense maleLinkedSense = (Sense)thisSense.GetLinkedToken(TagRelationEnum.HasMasculine);
        if (maleLinkedSense != null) { senseLabelList.AddRange(maleLinkedSense.GetSimpleLabels(language, true)); }

        Sense femaleLinkedSense = (Sense)thisSense.GetLinkedToken(TagRelationEnum.HasFeminine);
        if (femaleLinkedSense != null) { senseLabelList.AddRange(femaleLinkedSense.GetSimpleLabels(language, true)); }
        }
      else
        {
        Sense linkedSense2 = (Sense)thisSense.GetLinkedToken(TagRelationEnum.MasculineOf);
        if (linkedSense2 == null) { linkedSense2 = (Sense)thisSense.GetLinkedToken(TagRelationEnum.FeminineOf); }
        if (linkedSense2 != null)
          {
          // Superset of the singular neutral labels to put in plural neutral labels.
          string[] mirrorLabels = linkedSense2.GetSimpleLabels(language, true).Where(neutralLabel => senseLabelList.Contains(neutralLabel) == false).ToArray();
          senseLabelList.AddRange(mirrorLabels);

          //Now deal with the Male/Female variations if this is an adjective being resolved by its singular or if there's not suffix list to pass through.
          bool isAdjective = false;
          if (combinationMethod != AdjectiveCombinationMethodEnum.GenderSpecific) { isAdjective = thisSense.HasTagCore("POS:Adjective"); }

          bool useSingular = false;
          // The opposite-gender labels are added when this Sense has no labels of its own, or when
          // it is an adjective and the mode is not GenderSpecific.
          if (senseLabelList.Count == 0) { useSingular = true; }
          else if (isAdjective && combinationMethod != AdjectiveCombinationMethodEnum.GenderSpecific) { useSingular = true; }

          if (useSingular)
            {
            Sense linkedSense3 = null;
            // A Male Sense takes the opposite (feminine) labels from the linked Sense; anything
            // else takes the masculine ones.
            if (thisSense.HasTagCore("Gender:Male")) { linkedSense3 = (Sense)linkedSense2.GetLinkedToken(TagRelationEnum.HasFeminine); } else { linkedSense3 = (Sense)linkedSense2.GetLinkedToken(TagRelationEnum.HasMasculine); }
            if (linkedSense3 != null) { senseLabelList.AddRange(linkedSense3.GetSimpleLabels(language, true)); }
            }
          }
        }

      return senseLabelList;
      }

    /// <summary>
    /// Compiles a simple list of <see cref="Lexeme"/> labels for this <see cref="Sense"/>:<para/>
    /// If this instance is a <see cref="TagRelationEnum.SymbolOf"/> another <see cref="Sense"/>, it returns all <see cref="Lexeme"/>
    /// objects representing that instance, appended to this one, if this instance has any, otherwise, it returns just the values from the Sense it's linked to.
    /// </summary>
    /// <param name="language"><see cref="Language"/> to ask about.</param>
    /// <param name="fallbackToParent">If true, goes up the chain looking for the most appropriate <see cref="Language"/> copy of this instance, and returns those lemmas, in the case where there are no Lemmas that match the requested Language.</param>
    /// <returns>List of strings we are representing this word as, in priority order.</returns>
    public List<string> GetLexemeLabelList(Language language, bool fallbackToParent)
      {
      //Just add the simple Lemmas.
      List<string> returnList = new List<string>();

      //See if we have any Lemmas, if so, just use those.
      if (GetLexemeCount(language) > 0)
        {
        Lexeme[] loadedLexemes = GetLexemes(language);
        foreach (Lexeme lexeme in loadedLexemes)
          {
          returnList.Add(lexeme.LemmaFromParteme);
          }
        // Own Lexemes in the language always win, and the fallback links are not consulted.
        return returnList;
        }

      if (fallbackToParent == false) { return returnList; }

      //See if we are a symbol.
      Sense superSense = GetLinkedToken(TagRelationEnum.SymbolOf) as Sense;
      if (superSense != null)
        {
        //Return the superSense data.
        return superSense.GetLexemeLabelList(language, true);
        }

      //See if we are a plural
      superSense = GetLinkedToken(TagRelationEnum.PluralOf) as Sense;
      if (superSense != null)
        {
        if (superSense.GetLexemeCount(language) > 0)
          {
          //NOTE: We have to turn singular into plural, since we cannot assume that plurals are findable in the suffix list, nor vice versa.
          Lexeme[] loadedLexemes = superSense.GetLexemes(language);
          foreach (Lexeme lexeme in loadedLexemes)
            {
            // A plural Sense gets its labels by inflecting the singular's lemmas from NN to NNS.
            // Forms that fail to inflect are dropped.
            string inflectedLabel = language.LemmaBoss.InflectRoot(lexeme.LemmaFromParteme, "NN", "NNS");
            if (String.IsNullOrEmpty(inflectedLabel) == false) { returnList.Add(inflectedLabel); }
            }
          }

        return returnList;
        }

      //See if we are a verb tense.
      superSense = GetLinkedToken(TagRelationEnum.TenseOf) as Sense;
      if (superSense != null)
        {
        if (superSense.GetLexemeCount(language) > 0)
          {
          Lexeme[] loadedLexemes = superSense.GetLexemes(language);
          foreach (Lexeme lexeme in loadedLexemes)
            {
            //Return the gerund form of the verb.
            string inflectedLabel = language.LemmaBoss.InflectRoot(lexeme.LemmaFromParteme, "VB", "VBG");
            if (String.IsNullOrEmpty(inflectedLabel) == false) { returnList.Add(inflectedLabel); }
            }
          }

        return returnList;
        }

      //We don't know, return an empty list.
      return returnList;
      }

    #endregion
    #region "Lemma Methods"

    /// <summary>
    /// Sets the <see cref="Lexeme"/> array that defines how this <see cref="Sense"/> is represented in the indicated <see cref="Language"/>, where the array sets are in the same index as the list defined in <see cref="CultureManager.SenseLanguageList"/>.
    /// </summary>
    /// <param name="lexemes">Array of <see cref="Lexeme"/> objects.</param>
    /// <param name="language"><see cref="Language"/> that the <paramref name="lexemes"/> exist in.</param>
    public void SetLexemes(Lexeme[] lexemes, Language language)
      {
      // The outer array is allocated lazily, sized to the number of sense languages at that
      // moment. It grows below when a language added later has an index past its end.
      if (LexemesInLanguages == null) { LexemesInLanguages = new Lexeme[ParentModel.CultureBoss.SenseLanguageList.Count][]; }

      // The slot comes from CultureBoss.GetSenseLanguageIndex, while GetLexemes reads
      // language.SenseIndex. Both must give the same index for a language.
      int index = ParentModel.CultureBoss.GetSenseLanguageIndex(language);
      if (index >= LexemesInLanguages.Length)
        {
        Lexeme[][] grown = new Lexeme[Math.Max(index + 1, ParentModel.CultureBoss.SenseLanguageList.Count)][];
        Array.Copy(LexemesInLanguages, 0, grown, 0, LexemesInLanguages.Length);
        LexemesInLanguages = grown;
        }
      LexemesInLanguages[index] = lexemes;
      }

    /// <summary>
    /// Gets a simple <see cref="Array"/> of <see cref="Lexeme"/> objects of a <see cref="PartOfSpeech"/> for this Sense, always matching the indicated <see cref="Language"/>, or null if not found. Note that this will not include <see cref="Lexeme"/> objects that are <see cref="PartOfSpeech"/> compatible, but which do not originate from the indicated <see cref="Language"/>.
    /// </summary>
    /// <param name="index">Index in the <see cref="LexemesInLanguages"/> array that we are asking about.</param>
    /// <returns><see cref="Array"/> of matching <see cref="Lexeme"/> objects, or null if not found.</returns>
    public Lexeme[] GetLexemes(int index)
      {
      // Only the upper bound is checked. A negative index throws.
      if (index < LexemesInLanguagesCount) { return LexemesInLanguages[index]; }
      else { return null; }
      }

    /// <summary>
    /// Gets a simple <see cref="Array"/> of <see cref="Lexeme"/> objects of a <see cref="PartOfSpeech"/> for this Sense, always matching the indicated <see cref="Language"/>, or null if not found. Note that this will not include <see cref="Lexeme"/> objects that are <see cref="PartOfSpeech"/> compatible, but which do not originate from the indicated <see cref="Language"/>.
    /// </summary>
    /// <param name="language"><see cref="Language"/> of the <see cref="Lexeme"/> objects being asked for.</param>
    /// <returns><see cref="Array"/> of matching <see cref="Lexeme"/> objects, or null if not found.</returns>
    public Lexeme[] GetLexemes(Language language)
      {
      if (LexemesInLanguages == null) { return null; }
      // A null language means slot 0, which holds the native language as used by the flat XML
      // attribute and the pre-11 binary format.
      if (language == null) { return LexemesInLanguages[0]; }

      // A language with a negative SenseIndex keeps no per-Sense Lexemes and always gets null.
      if (language.SenseIndex < 0) { return null; }

      // A slot past the end of the stored array holds nothing yet.
      if (language.SenseIndex >= LexemesInLanguages.Length) { return null; }

      return LexemesInLanguages[language.SenseIndex];
      }

    /// <summary>
    /// Quick lookup to retrieve a <see cref="Lexeme"/> of this <see cref="Sense"/>, that is the first item in the list of all <see cref="Lexeme"/> values of this Sense.
    /// </summary>
    /// <param name="language"><see cref="Language"/> to match in the <see cref="Lexeme"/> objects of this <see cref="Sense"/>.</param>
    /// <returns>Matching <see cref="Lexeme"/>, or null if it was not found.</returns>
    public Lexeme GetDefaultLexeme(Language language)
      {
      //We just return the word matching the first language and POS.
      Lexeme[] lexemes = GetLexemes(language);
      if (lexemes == null || lexemes.Length == 0) { return null; }

      return lexemes[0];
      }

    /// <summary>
    /// Returns the number of <see cref="Lexeme"/> objects of the indicated <see cref="Language"/> of this instance.
    /// </summary>
    /// <param name="language"><see cref="Language"/> of the elements to return the count of.</param>
    /// <returns>Number of <see cref="Lexeme"/> objects (0 or greater) found.</returns>
    public int GetLexemeCount(Language language)
      {
      Lexeme[] lexemes = GetLexemes(language);
      if (lexemes != null) { return lexemes.Length; }

      return 0;
      }

    /// <summary>
    /// Searches for an item in <see cref="LexemesInLanguages"/> of the indicated <see cref="Language"/> by ID.
    /// </summary>
    /// <param name="id">ID of <see cref="Lexeme"/>.</param>
    /// <param name="language"><see cref="Language"/> of the <see cref="Lexeme"/> sought.</param>
    /// <returns>The sought <see cref="Lexeme"/>, or null if it was not found.</returns>
    public Lexeme GetLexemeFromID(Language language, int id)
      {
      Lexeme[] lexemes = GetLexemes(language);
      if (lexemes == null || lexemes.Length == 0) { return null; }

      foreach (Lexeme lexeme in lexemes)
        {
        if (lexeme.ID == id) { return lexeme; }
        }

      return null;
      }

    /// <summary>
    /// Returns an amalgamated string of all Safety Labels from the <see cref="Lexeme"/> objects of the indicated <see cref="Language"/> of this Sense.
    /// </summary>
    /// <param name="language"><see cref="Language"/> to search in.</param>
    /// <returns>Amalgamated string of all Safety Labels of all <see cref="Lexeme"/> objects in the list.</returns>
    public string GetCompositeLabelFromLexemes(Language language)
      {
      Lexeme[] lexemes = GetLexemes(language);
      if (lexemes == null) { return null; }

      string returnString = "";
      // One or two Lexemes are joined directly; three or more go through string.Join. All give the
      // same "@@@"-separated result, for example "a@@@b".
      if (lexemes.Length == 1) { returnString = lexemes[0].LemmaFromParteme; }
      else if (lexemes.Length == 2) { returnString = lexemes[0].LemmaFromParteme + "@@@" + lexemes[1].LemmaFromParteme; }
      else
        {
        List<string> labels = new List<string>();
        foreach (Lexeme lexeme in lexemes) { labels.Add(lexeme.LemmaFromParteme); }
        returnString = string.Join("@@@", labels.ToArray());
        }

      return returnString;
      }

    /// <summary>
    /// Sets the SafetyLabel of this Sense from the Lexemes of that same Sense. This works because any lexeme contains its language, and all lexemes and labels must match.
    /// </summary>
    public void SetLabelsFromLexemes(Language language)
      {
      // A null composite (no slot for the language) is passed to SetLabels unchanged.
      string compositeLabel = GetCompositeLabelFromLexemes(language);
      SetLabels(compositeLabel, language);
      }

    /// <summary>
    /// Gets the best label we can find based on overlying senses and the current language as we know it.
    /// </summary>
    /// <param name="language"><see cref="Language"/> to search in.</param>
    /// <param name="allowSafetyLabel">If the Sense cannot be resolved and there are no <see cref="Lexeme"/> objects for the indicated <see cref="Language"/>, should we return the <see cref="Token.SafetyLabel"/> as a fallback?</param>
    /// <returns>The requested label, or null if there is no label appropriate.</returns>
    public string GetBestLabel(Language language, bool allowSafetyLabel)
      {
      if (language.HasSenses)
        {
        // Prefers the default Lexeme's lemma, then the derived labels from Symbol, plural or tense
        // parents.
        if (GetDefaultLexeme(language) != null) { return GetDefaultLexeme(language).LemmaFromParteme; }
        else
          {
          List<string> labels = GetLexemeLabelList(language, true);
          if (labels.Count > 0) { return labels[0]; }
          }
        }

      // English always falls back to SafetyLabel, even when allowSafetyLabel is false.
      if (allowSafetyLabel || language.IsEnglish) { return this.SafetyLabel; }
      return null;
      }

    /// <summary>
    /// Returns true if this instance has a parent <see cref="Sense"/> anywhere in the chain.
    /// </summary>
    /// <returns>True if a parent Sense can be identified, otherwise false.</returns>
    public bool HasParentSense()
      {
      return GetParentSense() != null;
      }

    /// <summary>
    /// Searches for and returns the directly linked parent <see cref="Sense"/> to this instance, looking for the <see cref="TagRelationEnum.SymbolOf"/>, <see cref="TagRelationEnum.MasculineOf"/> and <see cref="TagRelationEnum.FeminineOf"/> tags.
    /// </summary>
    /// <returns>Returns the linked parent Sense, otherwise null if there is no such link.</returns>
    public Sense GetParentSense()
      {
      List<Tag> linkTagList = GetSimpleLinkedTagList();
      if (linkTagList == null) { return null; }

      // The foreach casts each Tag to LinkTag, so this assumes GetSimpleLinkedTagList returns only
      // LinkTag instances. The first matching relation in list order wins.
      foreach (LinkTag tag in linkTagList)
        {
        if (tag.TagRelation == TagRelationEnum.SymbolOf || tag.TagRelation == TagRelationEnum.MasculineOf || tag.TagRelation == TagRelationEnum.FeminineOf)
          {
          return (Sense)GetLinkedTokenFromLinkTag(tag);
          }
        }

      return null;
      }

    /// <summary>
    /// If this instance has a parent <see cref="Sense"/>, it recursively asks that Sense for the root sense, which is returned, otherwise this instance is returned.
    /// </summary>
    /// <returns>The root Sense of the chain.</returns>
    public Sense GetRootSense()
      {
      Sense returnSense = GetParentSense();
      if (returnSense == null) { return this; }

      // Recurses up the parent links, so a cycle among SymbolOf, MasculineOf or FeminineOf links
      // would overflow the stack.
      return returnSense.GetRootSense();
      }

    /// <summary>
    /// Determines if this Sense is appropriate for the indicated <see cref="Language"/>, checking for the existence of any <see cref="Lexeme"/> objects when there is a Gender tag here.
    /// </summary>
    /// <param name="language">Target <see cref="Language"/>.</param>
    /// <returns>True if the Sense is appropriate for the indicated <see cref="Language"/>.</returns>
    public bool IsAppropriateForLanguage(Language language)
      {
      Tag genderTag = GetTagFromTagClass("Gender");
      if (genderTag == null) { return true; }

      //If we have a specific Gender set, then the lexeme should be of the correct gender already, so long as there are any Lexemes in this language at all.
      if (GetLexemeCount(language) == 0) { return false; }

      return true;
      }

    /// <summary>
    /// Identifies whether this sense has the Tag that indiacte it is abstract.
    /// </summary>
    /// <returns>True if it is, otherwise false.</returns>
    public bool IsAbstract()
      {
      return HasTagCore("POS:Abstract");
      }

    #endregion
    #region "Data Members"

    public enum AdjectiveCombinationMethodEnum
      {
      GenderSpecific,       //Put the target gender first, then the unknown genders, then other genders.
      GenderPreferential,   //Put the target gender first, then any other genders.
      GenderInvariant       //Put all of them in the list in any order, Male, Female, or Neuter, or some mixture.
        }

    /// <summary>
    /// Static, so one setting is shared by every Sense and every model, and it defaults to
    /// GenderSpecific (the first enum value).
    /// </summary>
    public static AdjectiveCombinationMethodEnum AdjectiveCombinationMethod;

    #endregion
    }
  }
