/*
 * Describes one test on a token. FilterType picks what is checked, and TagCore with TagRelation,
 * Value, MembershipThreshold or POS gives the target; IsNegated inverts the outcome inside the
 * rule itself. PassesRule(Tag[]) matches a raw tag array. PassesRule(Token, bool) handles the
 * types that need more than the token's own tags: it walks into symbols or senses, reads the
 * parent parteme, applies an alphacard regex or calls a callback, and otherwise falls back to the
 * tag-array overload. Rules live inside a Filter, whose PassMissingTags setting the tag-array test
 * reads through ParentFilter. SaveToXML and LoadFromXML write and read a FilterRule element whose
 * attributes depend on the type.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml;

namespace Brevity;

public class FilterRule
{
    public FilterTypeEnum FilterType { get; set; }
    /// <summary>
    /// Null for the coreless types; when it is set, the constructor derives TagClass and TagType
    /// from it.
    /// </summary>
    public TagCore TagCore { get; set; }
    /// <summary>
    /// Copied from TagCore.TagClass.TagType by the constructor, and None when there is no core.
    /// </summary>
    public TagTypeEnum TagType { get; set; }
    public TagClass TagClass { get; set; }

    public bool IsNegated { get; set; }
    /// <summary>
    /// When either this flag or the parent filter's flag is set, a token that has no tag of this
    /// rule's TagClass passes instead of failing.
    /// </summary>
    public bool PassMissingTags { get; set; }
    /// <summary>
    /// Compared with a strict greater-than against each tag's Membership.
    /// </summary>
    public float MembershipThreshold { get; set; }
    
    public string Value { get; set; }
    /// <summary>
    /// Callback for Custom rules: it receives the token, and a false result fails the rule. Deep
    /// copies share it by reference.
    /// </summary>
    public CheckStatus OnCheckStatus { get; set; } = null;

    public TagRelationEnum TagRelation { get; set; }
    public PartOfSpeech POS { get; set; }
    /// <summary>
    /// Built from Value on the first Alphacard check and reused after that; deep copies start
    /// without it.
    /// </summary>
    public Regex SearchRegex { get; set; } = null;

    /// <summary>
    /// Set by Filter.AddFilterRule; PassesRule(Tag[]) dereferences it when tags are missing or
    /// unmatched and the rule is not negated.
    /// </summary>
    public Filter ParentFilter { get; set; }
    
    // -------------------------------------------
    public bool IsTagBased
    {
        get
        {
            return TagCore != null;
        }
    }
    
    public string Name
    {
        get
        {
            // Every coreless rule returns this same placeholder, so GetTagNameList cannot tell
            // IsCanonical, POS or Custom rules apart by name.
            if (TagCore == null)
                return "<Custom>";
            else
                return TagCore.GetCompositeName();
        }
    }


    // Some searchers still look for a single FilterRule, as opposed to a Filter
    // This flag is used to see if a clause as a Filter has a Filter simple enough
    // to be used as a rule. This could contain a mix of tags, or be a complex predicate
    // Extract this as you need it, so lots of your code should work against "Filter"
    public virtual bool IsRudimentary
    {
        get
        {
            // All four conditions must hold: not negated, TagType None, a TagCore present, and
            // FamilyTag. Because the constructor copies TagType from the core's class, a
            // core-based rule qualifies only when that class's TagType is None.
            if (IsNegated == true)
                return false;

            if (TagType != TagTypeEnum.None)
                return false;
            
            if (!IsTagBased)
                return false;
            
            if (FilterType != FilterTypeEnum.FamilyTag)
                return false;

            return true;
        }
    }


    /// <summary>
    /// The default is a FamilyTag rule with no core, whose fields object initializers such as the
    /// one in MakeFilterRuleDeepCopy then overwrite.
    /// </summary>
    public FilterRule() : this(FilterTypeEnum.FamilyTag, null, null)
    {
    }
    
    
    public FilterRule(FilterTypeEnum filterType, TagCore tagCore) : this(filterType, tagCore, null)
    {
    }
    
    public FilterRule(FilterTypeEnum filterType) : this(filterType, null, null)
    {
    }

    public FilterRule(FilterTypeEnum filterType, Filter parentFilter) : this(filterType, null, parentFilter)
    {
    }
    
    public FilterRule(TagCore tagCore, Filter parentFilter) : this(FilterTypeEnum.FamilyTag, tagCore, parentFilter)
    {
    }
    
    /// <summary>
    /// Every other constructor chains here; when a core is given, tagCore.TagClass must be non-null
    /// because its TagType is read.
    /// </summary>
    public FilterRule(FilterTypeEnum filterType, TagCore tagCore, Filter parentFilter) 
    {
        FilterType = filterType;
        TagCore = tagCore;
        ParentFilter = parentFilter;
        
        if (tagCore != null)
        {
            TagClass = tagCore.TagClass;
            TagType = tagCore.TagClass.TagType;
        }
        else
        {
            TagClass = null;
            TagType = TagTypeEnum.None;
        }
        
        IsNegated = false;
        PassMissingTags = false;
        Value = null;
        OnCheckStatus = null;
    }


    // ------------------------------------------
    public virtual FilterRule MakeFilterRuleDeepCopy()
    {
        FilterRule deepCopy = this;
        
        // TagCore, TagClass and OnCheckStatus are shared by reference. ParentFilter is left null
        // for Filter.AddFilterRule to set, and SearchRegex is rebuilt on demand.
        return new FilterRule
        {
            FilterType = deepCopy.FilterType, 
            TagCore = deepCopy.TagCore, 
            TagClass = deepCopy.TagClass, 
            TagType = deepCopy.TagType, 
            Value = deepCopy.Value, 
            TagRelation = deepCopy.TagRelation,
            MembershipThreshold = deepCopy.MembershipThreshold,
            POS = deepCopy.POS,
            IsNegated = deepCopy.IsNegated,
            PassMissingTags = deepCopy.PassMissingTags,
            OnCheckStatus = deepCopy.OnCheckStatus,
            ParentFilter = null
        };
    }
    
    
    
    // -----------------------------------------------------------------
    // 2 variants of passes rule
    // One accepts an entire token, which has rich info, is is MUCH slower, take care
    // It requires looking more deeply for sense and symbol tags, which are marked do not inherit
    // unless you use this call
    //
    // The second variant was the original, and processes only the raw tag array on a given tag
    // as you might loop up from inflections, entries, senses etc.
    public bool PassesRule(Token token, bool useSomething)
    {
        // Symbol family rules test the symbols reached from the token instead of the token's own
        // tags: for a Sense, each of its symbols; for a Parteme, the symbols of each lexeme's
        // sense. Any other token is judged as having no tags.
        if (FilterType == FilterTypeEnum.SymbolFamilyTag)
        {
            if (token is Sense)
            {
                Sense sense = (Sense)token;
                
                // A sense without symbols is judged as a token with no tags, so negation or
                // PassMissingTags decides.
                if (sense.SymbolCount == 0)
                    return PassesRule((Tag[]) null);

                foreach (var symbol in sense.Symbols)
                {
                    // Each inner call already applies IsNegated, so for a plain rule one passing
                    // symbol is enough, and for a negated rule one symbol carrying the tag fails
                    // the whole token. Example: negated rule on X, symbols with tags {Y} and {X};
                    // the first passes and the loop continues, the second fails, so the result is
                    // false.
                    if (PassesRule(symbol.Tags))
                    {
                        if (IsNegated == false)
                            return true;
                    }
                    else
                    {
                        if (IsNegated == true)
                            return false;
                    }
                }

                // Reaching here means no symbol decided the outcome: false for a plain rule, true
                // for a negated one.
                return IsNegated ? true : false;
            }
            else if (token is Parteme)
            {
                Parteme entry = (Parteme) token;
                
                if (entry.LexemeCount == 0)
                    return PassesRule((Tag[]) null);

                foreach (var lexeme in entry.Lexemes)
                {
                    Sense sense = lexeme.Sense;

                    // Lexemes without a sense or without symbols are skipped rather than treated
                    // as missing tags, so a parteme whose lexemes are all skipped falls through to
                    // the final IsNegated result.
                    if (sense == null || sense.SymbolCount == 0) 
                        continue;

                    foreach (var symbol in sense.Symbols)
                    {
                        if (PassesRule(symbol.Tags))
                        {
                            if (IsNegated == false)
                                return true;
                        }
                        else
                        {
                            if (IsNegated == true)
                                return false;
                        }
                    }
                }

                return IsNegated ? true : false;
            }

            return PassesRule((Tag[]) null);
        }
        else if (FilterType == FilterTypeEnum.SenseFamilyTag)
        {
            // Sense family rules mirror the symbol case in the other direction: a Symbol is judged
            // by its senses, and a Parteme by each lexeme's sense.
            if (token is Symbol)
            {
                Symbol symbol = (Symbol)token;
                
                if (symbol.SenseCount == 0)
                    return PassesRule((Tag[]) null);
                
                foreach (var sense in symbol.Senses)
                {
                    if (PassesRule(sense.Tags))
                    {
                        if (IsNegated == false)
                            return true;
                    }
                    else
                    {
                        if (IsNegated == true)
                            return false;
                    }
                }
                
                return IsNegated ? true : false;
            }
            else if (token is Parteme)
            {
                Parteme entry = (Parteme) token;
                
                if (entry.LexemeCount == 0)
                {
                    // shouldn't ever pass here
                    return PassesRule((Tag[]) null);
                }

                foreach (var lexeme in entry.Lexemes)
                {
                    Sense sense = lexeme.Sense;

                    if (sense == null)
                        continue;

                    if (PassesRule(sense.Tags))
                    {
                        if (IsNegated == false)
                            return true;
                    }
                    else
                    {
                        if (IsNegated == true)
                            return false;
                    }
                }

                return IsNegated ? true : false;
            }

            return PassesRule((Tag[]) null);
        }
        else if (FilterType == FilterTypeEnum.IsCanonical)
        {
            // Returns token.IsCanonical, inverted when the rule is negated.
            if (token.IsCanonical)
                return !IsNegated;
            else
                return IsNegated;
        }
        else if (FilterType == FilterTypeEnum.Irregular)
        {
            // Irregular, POS and Alphacard rules cast the token to Lexeme, so they can only be
            // given lexemes; each judges the lexeme's parent parteme.
            Parteme parteme = ((Lexeme) token).ParentParteme;

            if (parteme.IrregularCount > 0)
            {
                // An empty Value accepts any parteme with at least one irregular; otherwise only a
                // parteme whose GetIrregular(Value) finds an entry passes.
                if (!string.IsNullOrEmpty(Value))
                {
                    if (parteme.GetIrregular(Value) != null)
                        return !IsNegated;
                    else
                        return IsNegated;
                }
                else
                {
                    return !IsNegated;
                }
            }
            else
                return IsNegated;
        }
        else if (FilterType == FilterTypeEnum.POS)
        {
            Parteme parteme = ((Lexeme) token).ParentParteme;

            if (parteme.POS == POS)
                return !IsNegated;
            else
                return IsNegated;
        }
        else if (FilterType == FilterTypeEnum.Alphacard)
        {
            // The regex is created once from Value and then cached in SearchRegex for later
            // tokens.
            if (SearchRegex == null)
                SearchRegex = SearchBoss.CreateAlphacardRegex(Value, true);
            
            Parteme parteme = ((Lexeme) token).ParentParteme;
            
            if (SearchRegex.IsMatch(parteme.Lemma))
                return !IsNegated;
            else
                return IsNegated;
        }
        else if (FilterType == FilterTypeEnum.Custom)
        {
            // Without a callback a Custom rule fails, or passes when it is negated.
            if (OnCheckStatus == null)
                return IsNegated;

            if (OnCheckStatus(token) == false)
                return IsNegated;

            return !IsNegated;
        }
        
        // Tag-array types, and any type not handled above, are judged on the token's own tags.
        return PassesRule(token.Tags);
    }
    
    
    // use a sense or symbol or entry directly when using these later flags, as we need to look deep
    // unless we have deferred calculation nicely for tags that don't inherit, like Fruit and Vegetable, but others do
    // for now, we'll keep using the calculation on demand
    //
    
    public bool PassesRule(Tag[] tags)
    {
        // For null or empty tags, a negated rule passes; otherwise the rule passes only if
        // PassMissingTags is set on this rule or on its parent filter.
        if (tags == null || tags.Length == 0)
        {
            if (IsNegated)
                return true;
            else if (ParentFilter.PassMissingTags || PassMissingTags)
                return true;
            else
                return false;
        }
        
        // I don't believe tags should appear more than once on a token, but if it did, this would find the last one

        bool retVal = IsNegated == false;
        
        // retVal is the result of a match, true for a plain rule and false for a negated one, and
        // the first matching tag returns it.
        foreach (var tag in tags)
        {
            switch (FilterType)
            {
                case FilterTypeEnum.ExactTag:
                    if (tag.TagCore == TagCore)
                        return retVal;

                    break;

                // this includes sense and symobl filters
                case FilterTypeEnum.FamilyTag:
                case FilterTypeEnum.SymbolFamilyTag:
                case FilterTypeEnum.SenseFamilyTag:
                    // Family types match any tag whose core IsDescendantOf this rule's TagCore;
                    // this also covers symbol and sense family rules once their tags have been
                    // gathered.
                    if (tag.TagCore.IsDescendantOf(TagCore))
                        return retVal;

                    break;

                case FilterTypeEnum.ExactRelationTag:
                    if (tag.TagCore == TagCore)
                    {
                        // Relation rules also require a RelationTag or LinkTag whose TagRelation
                        // equals this rule's.
                        if (tag is RelationTag || tag is LinkTag)
                        {
                            if (tag.TagRelation == TagRelation)
                                return retVal;
                        }
                    }

                    break;

                case FilterTypeEnum.FamilyRelationTag:
                    if (tag.TagCore.IsDescendantOf(TagCore))
                    {
                        if (tag is RelationTag || tag is LinkTag)
                        {
                            if (tag.TagRelation == TagRelation)
                                return retVal;
                        }
                    }

                    break;

                case FilterTypeEnum.MembershipTag:
                    // Example: with threshold 0.5, a tag on the same core with Membership 0.5 does
                    // not match, while 0.6 does.
                    if (tag.TagCore == TagCore && tag.Membership > MembershipThreshold)
                        return retVal;

                    break;

                case FilterTypeEnum.ValueTag:
                    // Only a ValueTag on the same core with an equal Value matches.
                    if (tag.TagCore == TagCore && tag is ValueTag && tag.Value == Value)
                        return retVal;

                    break;
            }
        }

        // we weren't hit in the above loop - this is bad unless we have nice negation
        if (IsNegated == true)
            return true;

        // or a missing tag flag
        if (ParentFilter.PassMissingTags || PassMissingTags)
        {
            // With PassMissingTags, a token with no match still passes if it has no tag of this
            // rule's TagClass at all. Example: a rule for core Red in class Color passes on tags
            // {Big of class Size} but fails on tags {Blue of class Color}.
            foreach (var tag in tags)
            {
                if (tag.TagCore.TagClass == TagClass)
                    return false;
            }

            return true;
        }
        
        // A plain rule with no match and no missing-tag allowance fails.
        return false;
    }

    public override string ToString()
    {
        // Tag-based types need a non-null TagCore here. Negation is not shown; Filter.ToString
        // adds the "not " prefix.
        switch (FilterType)
        {
            case FilterTypeEnum.ExactTag:
                return TagCore.GetCompositeName();

            case FilterTypeEnum.FamilyTag:
                return TagCore.GetCompositeName();

            case FilterTypeEnum.SymbolFamilyTag:
                return TagCore.GetCompositeName();

            case FilterTypeEnum.SenseFamilyTag:
                return TagCore.GetCompositeName();

            case FilterTypeEnum.ExactRelationTag:
                return string.Format("{0} ({1})", TagCore.GetCompositeName(), TagRelation);

            case FilterTypeEnum.FamilyRelationTag:
                return string.Format("{0} ({1})", TagCore.GetCompositeName(), TagRelation);

            case FilterTypeEnum.MembershipTag:
                return string.Format("{0} >= {1}", TagCore.GetCompositeName(), MembershipThreshold);

            case FilterTypeEnum.ValueTag:
                return string.Format("{0} == {1}", TagCore.GetCompositeName(), Value);

            case FilterTypeEnum.IsCanonical:
                return "Is Canonical";
                
            case FilterTypeEnum.Irregular:
                if (string.IsNullOrEmpty(Value))
                    return "Irregular";
                else
                    return string.Format("Irregular == {0}", Value);
                
            case FilterTypeEnum.POS:
                return string.Format("POS == {0}", POS.ToString());
                                
            case FilterTypeEnum.Alphacard:
                return string.Format("Alphacard == {0}", Value);

            case FilterTypeEnum.Custom:
                if (string.IsNullOrEmpty(Value))
                    return "Custom";
                else
                    return string.Format("{0}", Value);
        }

        return "Unknown filter";
    }
    
    // -------------------------------------------------------------------
    public void SaveToXML(XmlWriter xw)
    {
        // IsNegated, PassMissingTags and FilterType are always written, in that order, followed by
        // the attributes the type needs; IsCanonical and Mixed get none. FilterType comes before
        // TagCore, which LoadFromXML relies on.
        xw.WriteStartElement("FilterRule");
        xw.WriteAttributeString("IsNegated", IsNegated.ToString());
        xw.WriteAttributeString("PassMissingTags", PassMissingTags.ToString());
        xw.WriteAttributeString("FilterType", FilterType.ToString());

        if (FilterType == FilterTypeEnum.FamilyTag || FilterType == FilterTypeEnum.ExactTag)
        {
            xw.WriteAttributeString("TagCore", TagCore.GetCompositeName());
        }
        else if (FilterType == FilterTypeEnum.SymbolFamilyTag || FilterType == FilterTypeEnum.SenseFamilyTag)
        {
            xw.WriteAttributeString("TagCore", TagCore.GetCompositeName());
        }
        else if (FilterType == FilterTypeEnum.ValueTag)
        {
            xw.WriteAttributeString("TagCore", TagCore.GetCompositeName());
            xw.WriteAttributeString("Value", Value);
        }
        else if (FilterType == FilterTypeEnum.ExactRelationTag || FilterType == FilterTypeEnum.FamilyRelationTag)
        {
            xw.WriteAttributeString("TagCore", TagCore.GetCompositeName());
            xw.WriteAttributeString("Relation", TagRelation.ToString());
        }
        else if (FilterType == FilterTypeEnum.Irregular)
        {
            // Coreless types omit Value when it is empty, and LoadFromXML then builds the rule
            // with Value left null.
            if (!string.IsNullOrEmpty(Value))
                xw.WriteAttributeString("Value", Value);
        }
        else if (FilterType == FilterTypeEnum.POS)
        {
            xw.WriteAttributeString("POS", POS.ToString());
        }
        else if (FilterType == FilterTypeEnum.Alphacard)
        {
            if (!string.IsNullOrEmpty(Value))
                xw.WriteAttributeString("Value", Value);
        }
        else if (FilterType == FilterTypeEnum.Custom)
        {
            if (!string.IsNullOrEmpty(Value))
                xw.WriteAttributeString("Value", Value);
        }
        else if (FilterType == FilterTypeEnum.MembershipTag)
        {
            xw.WriteAttributeString("TagCore", TagCore.GetCompositeName());
            xw.WriteAttributeString("Membership", MembershipThreshold.ToString());
        }
        
        xw.WriteEndElement();
    }

    
    /// <summary>
    /// Reads only the attributes of the current FilterRule element and leaves the reader on an
    /// attribute; the calling loop in Filter.LoadFromXML moves on from there.
    /// </summary>
    public static FilterRule LoadFromXML(XmlTextReader xr, TagBoss tagBoss)
    {
        FilterRule filterRule = null;

        // Custom is the fallback when no FilterType attribute is present.
        FilterTypeEnum filterType = FilterTypeEnum.Custom;
        
        bool isNegated = false;
        bool passMissingTags = false;

        // Get the attributes.
        while (xr.MoveToNextAttribute()) 
        {
            switch (xr.Name)
            {
                case "FilterType":
                    filterType = (FilterTypeEnum) Enum.Parse(typeof(FilterTypeEnum), xr.Value);
                    break;
                
                case "IsNegated":
                    isNegated = Convert.ToBoolean(xr.Value);
                    break;

                case "PassMissingTags":
                    passMissingTags = Convert.ToBoolean(xr.Value);
                    break;

                case "TagCore":
                    // The rule is built when TagCore is read, using whatever filterType has been
                    // parsed so far, so FilterType must come earlier in the attribute list or the
                    // default Custom is used.
                    filterRule = new FilterRule(filterType, tagBoss.GetTagCore(xr.Value));
                    break;
                
                case "Value":
                    // Coreless types create their rule here; for tag types, Value is applied only
                    // if TagCore came first, as SaveToXML orders it.
                    if (filterRule == null && IsCorelessType(filterType))
                        filterRule = new FilterRule(filterType);

                    if (filterRule == null)
                        break;
                    
                    filterRule.Value = xr.Value;
                    break;

                case "Relation":
                    // Relation and Membership attributes met before the rule exists are dropped.
                    if (filterRule == null)
                        break;
                    
                    filterRule.TagRelation = (TagRelationEnum) Enum.Parse(typeof(TagRelationEnum), xr.Value);
                    break;

                case "Membership":
                    if (filterRule == null)
                        break;                    
                    
                    filterRule.MembershipThreshold = Convert.ToSingle(xr.Value);
                    break;
                
                case "POS":
                    if (filterRule == null && IsCorelessType(filterType))
                        filterRule = new FilterRule(filterType);

                    if (filterRule != null)
                    {
                        filterRule.POS = (PartOfSpeech) Enum.Parse(typeof(PartOfSpeech), xr.Value);
                    }
                    break;
            }
        }

        // IsCanonical, Irregular, POS, Alphacard and Custom have no tag core, so if no Value or POS
        // attribute created the rule, it is created after all attributes are read.
        if (filterRule == null && IsCorelessType(filterType))
            filterRule = new FilterRule(filterType);
                
        // Negation and the missing-tag flag are applied last so they hold whichever attribute
        // created the rule; a tag type with no TagCore attribute returns null.
        if (filterRule != null)
        {
            filterRule.IsNegated = isNegated;
            filterRule.PassMissingTags = passMissingTags;
        }
                    
        return filterRule;
    }

    /// <summary>
    /// The five types that have no TagCore and can be created from FilterType alone.
    /// </summary>
    private static bool IsCorelessType(FilterTypeEnum filterType)
    {
        return filterType == FilterTypeEnum.IsCanonical || filterType == FilterTypeEnum.Irregular ||
               filterType == FilterTypeEnum.POS || filterType == FilterTypeEnum.Alphacard ||
               filterType == FilterTypeEnum.Custom;
    }

}
