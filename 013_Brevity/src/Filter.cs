/*
 * Groups FilterRule objects into one OR-combined test with its own negation, and is itself a
 * FilterRule, so it inherits IsNegated, PassMissingTags and the summary fields. AddFilterRule is
 * how rules enter the list: it folds each rule's FilterType, TagClass and TagType into the
 * filter's summary values, clears IsSimple when a rule is not purely tag based, and sets the
 * rule's ParentFilter, which FilterRule.PassesRule reads for PassMissingTags. PassesFilter takes
 * the fast tag-array path when IsSimple holds and otherwise asks each rule with the whole token.
 * Filters round-trip through XML either as a Filter element holding FilterRule elements or, for a
 * single rule, as a bare rule element.
 */
using System.Xml;

namespace Brevity;
using System;
using System.Collections.Generic;

/// <summary>
/// A token passes the filter as soon as any one of its rules passes, and the filter's IsNegated
/// then flips that combined result; each rule's own IsNegated is applied earlier, inside that
/// rule's PassesRule.
/// </summary>
public class Filter : FilterRule
{
    /// <summary>
    /// Adding to this list directly skips AddFilterRule, so the summary fields, IsSimple and the
    /// rule's ParentFilter would not be updated.
    /// </summary>
    public List<FilterRule> FilterRuleList { get; set; }
    
    // this flag means that it has not relations etc, and can be checked as a SIMPLE filter
    // that done faster than needing to parse the proper filters. It sees all the tags in 
    // one swoop first, before the filters.
    public bool IsSimple { get; set; }
    
    // There is only one type of simple filter at the moment...
    // So this just counts as simple
    public override bool IsRudimentary
    {
        get
        {
            // Only a filter with exactly one rule can qualify, and then the answer is that rule's
            // own IsRudimentary.
            if (FilterRuleList.Count != 1)
                return false;
            
            return FilterRuleList[0].IsRudimentary;
        }
    }


    public bool IsCustom
    {
        get
        {
            // Same one-rule requirement as IsRudimentary: a filter that mixes a Custom rule with
            // other rules reports false.
            if (FilterRuleList.Count != 1)
                return false;

            return FilterRuleList[0].FilterType == FilterTypeEnum.Custom;
        }
    }
    
    public FilterRule FirstFilterRule
    {
        get
        {
            // Returns null for an empty filter instead of throwing, as LastFilterRule does too.
            return FilterRuleList.Count > 0 ? FilterRuleList[0] : null;
        }
    }

    public FilterRule LastFilterRule
    {
        get
        {
            return FilterRuleList.Count > 0 ? FilterRuleList[FilterRuleList.Count - 1] : null;
        }
    }

    // -----------------------------------------------------------
    public Filter()
    {
        // IsSimple starts true, and AddFilterRule only ever clears it, never sets it back.
        IsSimple = true;
        FilterRuleList = new List<FilterRule>();
    }

    /// <summary>
    /// The base(null, null) call resolves to the FilterRule(TagCore, Filter) constructor, so the
    /// filter starts as a FamilyTag rule with no core until AddFilterRule overwrites FilterType.
    /// </summary>
    public Filter(FilterRule filterRule) : base(null, null)
    {
        IsSimple = true;
        FilterRuleList = new List<FilterRule>();
        AddFilterRule(filterRule);
    }
    
    // ------------------------------------------------------------
    public void AddFilterRule(FilterRule filterRule)
    {
        // The first rule copies its FilterType, TagClass and TagType outright; later rules can
        // only widen them, so the summary covers every rule in the list.
        if (FilterRuleList.Count == 0)
        {
            FilterType = filterRule.FilterType;
            
            if (filterRule.TagCore != null)
            {
                TagClass = filterRule.TagClass;
                TagType = filterRule.TagType;
            }
            else
            {
                TagClass = null;
                TagType = TagTypeEnum.None;
            }
        }
        else
        {
            if (filterRule.TagCore != null)
            {
                // Once TagType is None it stays None, because this check only changes a non-None
                // value. Example: two rules on cores of the same class keep TagClass and TagType;
                // a third rule on another class sets TagClass to null and, if that class has a
                // different tag type, sets TagType to Mixed.
                if (TagType != TagTypeEnum.None && TagType != filterRule.TagCore.TagClass.TagType)
                    TagType = TagTypeEnum.Mixed;

                if (TagClass != filterRule.TagCore.TagClass)
                    TagClass = null;
            }
            else
            {
                // A coreless rule such as IsCanonical or Custom wipes both tag summaries, and
                // later rules cannot bring them back.
                TagClass = null;
                TagType = TagTypeEnum.None;
            }

            // Mixing rule types, for example FamilyTag followed by POS, leaves FilterType as
            // Mixed, and ToString then falls back to the "Tag " prefix.
            if (FilterType != filterRule.FilterType)
                FilterType = FilterTypeEnum.Mixed;
        }
        
        // set complicated flag when not just tag based filters

        if (filterRule.FilterType != FilterTypeEnum.FamilyTag &&
            filterRule.FilterType != FilterTypeEnum.ExactTag &&
            filterRule.FilterType != FilterTypeEnum.MembershipTag &&
            filterRule.FilterType != FilterTypeEnum.ValueTag &&
            filterRule.FilterType != FilterTypeEnum.ExactRelationTag &&
            filterRule.FilterType != FilterTypeEnum.FamilyRelationTag)
        {
            // Any rule outside the six tag-array types, such as SymbolFamilyTag or POS, sends the
            // whole filter off the fast path, because such rules need the entire token.
            IsSimple = false;
        }
        
        FilterRuleList.Add(filterRule);
        // The parent link is required, because FilterRule.PassesRule(Tag[]) reads
        // ParentFilter.PassMissingTags when tags are missing or unmatched.
        filterRule.ParentFilter = this;
    }
    
    // -----------------------------------------------------------
    public List<string> GetTagNameList()
    {
        List<string> filterCoreNameList = new();

        // Returns an empty list for a null or empty rule list; coreless rules contribute the
        // placeholder name from FilterRule.Name.
        if (FilterRuleList == null || FilterRuleList.Count == 0)
            return filterCoreNameList;
        
        foreach (var filterRule in FilterRuleList)
        {
            filterCoreNameList.Add(filterRule.Name);
        }

        return filterCoreNameList;
    }
    
    // ---------------------------------------------------------
    public bool PassesSimpleFilter(Tag[] tags)
    {
        // just see if the tag is present, we know these are all simple!
        foreach (var filterRule in FilterRuleList)
        {
            // Each rule has already applied its own negation, so the first passing rule decides
            // and gives !IsNegated. Example with PassMissingTags off: rules Red and Blue, token
            // tags {Blue}; Red fails, Blue passes, and the result is true, or false if the filter
            // is negated.
            if (filterRule.PassesRule(tags))
                return !IsNegated;
        }
        
        // No rule passed, so the result is just IsNegated; an empty filter therefore passes only
        // when it is negated.
        return IsNegated ? true : false;
    }

    // -----------------------------------------------------------
    public bool PassesFilter(Token token)
    {
        // Simple filters hold only tag-array rule types, so they are checked against token.Tags
        // alone.
        if (IsSimple)
            return PassesSimpleFilter(token.Tags);
        
        foreach (var filterRule in FilterRuleList)
        {
            switch (filterRule.FilterType)
            {
                case FilterTypeEnum.ExactTag:
                case FilterTypeEnum.FamilyTag:
                case FilterTypeEnum.MembershipTag:
                case FilterTypeEnum.ValueTag:
                case FilterTypeEnum.ExactRelationTag:
                case FilterTypeEnum.FamilyRelationTag:
                    // Tag rules without a TagCore are skipped instead of tested.
                    if (filterRule.TagCore != null && filterRule.PassesRule(token.Tags))
                        return !IsNegated;

                    break;

                case FilterTypeEnum.SymbolFamilyTag:
                case FilterTypeEnum.SenseFamilyTag:
                    // Symbol and sense family rules use the token overload, which looks through
                    // the token's symbols or senses rather than its own tags.
                    if (filterRule.PassesRule(token, true))
                        return !IsNegated;
                    
                    break;

                case FilterTypeEnum.IsCanonical:
                case FilterTypeEnum.Irregular:
                case FilterTypeEnum.POS:
                case FilterTypeEnum.Alphacard:
                // Relation tag types are checked with the tag rules above, as on the simple path.
                case FilterTypeEnum.Custom:
                    // These rules read properties of the token or its parent parteme, so they also
                    // need the token overload. A rule whose type matches none of the listed cases,
                    // such as Mixed, is never tested and cannot make the filter pass.
                    if (filterRule.PassesRule(token, true))
                        return !IsNegated;
                    
                    break;
            }
        }
        
        return IsNegated ? true : false;
    }
    
    // -------------------------------------------------------
    public override string ToString()
    {
        List<string> nameList = new();
        
        foreach (var filterRule in FilterRuleList)
        {
            if (filterRule.IsNegated == true)
                nameList.Add("not " + filterRule);
            else
                nameList.Add(filterRule.ToString());
        }

        // The prefix follows the filter's summary FilterType, so a Mixed filter is labelled "Tag "
        // even when it holds non-tag rules.
        string prefix = "Tag ";

        if (FilterType == FilterTypeEnum.IsCanonical ||
            FilterType == FilterTypeEnum.Irregular ||
            FilterType == FilterTypeEnum.POS || 
            FilterType == FilterTypeEnum.Alphacard ||
            FilterType == FilterTypeEnum.Custom)
        {
            prefix = "";
        }
        else if (FilterType == FilterTypeEnum.SymbolFamilyTag)
            prefix = "Symbol Tag ";
        else if (FilterType == FilterTypeEnum.SenseFamilyTag)
            prefix = "Sense Tag ";

        // Example: a negated filter with rules Red and not Blue prints "not Tag (Red OR not
        // Blue)"; a negated filter with only Red prints "not Tag Red" without parentheses.
        if (IsNegated)
        {
            if (nameList.Count == 1)
                return string.Format("not {0}{1}", prefix, nameList[0]);
            else
                return string.Format("not {0}({1})", prefix, string.Join(" OR ", nameList.ToArray()));
        }
        else
            return string.Format("{0}{1}", prefix, string.Join(" OR ", nameList.ToArray()));

    }

    // --------------------------------------------------------------
    public Filter MakeFilterDeepCopy()
    {
        // Rules are deep-copied one by one, but the TagCore and TagClass objects are shared with
        // the original.
        Filter deepCopy = new Filter();

        // AddFilterRule later recomputes FilterType, TagClass and TagType from the copied rules,
        // so the summary values set here remain only for an empty filter.
        deepCopy.IsSimple = this.IsSimple;
        deepCopy.FilterType = this.FilterType;
        deepCopy.IsNegated = IsNegated;
        deepCopy.PassMissingTags = PassMissingTags;


        deepCopy.TagType = TagType;
        deepCopy.TagCore = TagCore;
        deepCopy.TagClass = TagClass;
        deepCopy.Value = Value;
        deepCopy.MembershipThreshold = MembershipThreshold;
        deepCopy.POS = POS;

        
        foreach (var filterRule in FilterRuleList)
        {
            var deepCopyRule = filterRule.MakeFilterRuleDeepCopy();
            
            // AddFilterRule also points each copied rule's ParentFilter at the new filter, since
            // MakeFilterRuleDeepCopy leaves it null.
            deepCopy.AddFilterRule(deepCopyRule);
        }

        return deepCopy;
    }

    // -------------------------------------------------------------------
    public void SaveToXML(XmlWriter xw)
    {
        // Only the filter's negation and PassMissingTags are written here; LoadFromXML rebuilds
        // the summary fields by passing each loaded rule through AddFilterRule.
        xw.WriteStartElement("Filter");
        xw.WriteAttributeString("IsNegated", IsNegated.ToString());
        xw.WriteAttributeString("PassMissingTags", PassMissingTags.ToString());

        foreach (var filterRule in FilterRuleList)
        {
            filterRule.SaveToXML(xw);
        }

        xw.WriteEndElement();
    }

    
    // -----------------------------------------------------------------
    // This writes it straight out as a Rule without the Filter around it
    public void SaveSimpleToXML (XmlWriter xw)
    {
        // Needs at least one rule, and any rules after the first are not written.
        FilterRule filterRule = FilterRuleList[0];
        
        bool filterIsNegated = filterRule.IsNegated;
        // The filter's negation replaces the rule's own for the write, so the saved IsNegated is
        // the filter's, and LoadSimpleFromXML reads it back onto the filter. The rule's value is
        // restored afterwards, so the in-memory rule is left unchanged.
        filterRule.IsNegated = IsNegated;
        
        filterRule.SaveToXML(xw);
        filterRule.IsNegated = filterIsNegated;
    }

    // ---------------------------------------------------------------------
    public static Filter LoadFromXML(XmlTextReader xr, TagBoss tagBoss)
    {
        // Expects the reader on the Filter element; it reads that element's attributes, then every
        // nested FilterRule up to the Filter's end tag.
        Filter filter = new Filter();
        
        // This is captured before moving onto the attributes, because IsEmptyElement is false once
        // the reader sits on an attribute node; an empty Filter element then skips the read loop.
        bool isComplete = xr.IsEmptyElement;
        
        // Get the attributes.
        while (xr.MoveToNextAttribute()) 
        {
            // Unknown attributes are ignored, and Convert.ToBoolean throws FormatException for
            // text that is not a boolean string.
            switch (xr.Name)
            {
                case "IsNegated":
                    filter.IsNegated = Convert.ToBoolean(xr.Value);
                    break;
                
                case "PassMissingTags":
                    filter.PassMissingTags = Convert.ToBoolean(xr.Value);
                    break;
            }
        }
        
        // read the other stuff till were done
        while (!isComplete && xr.Read()) 
        {
            // FilterRule.SaveToXML writes each rule as an element with no content, so rule
            // elements produce no EndElement and the first EndElement reached is the Filter's own.
            switch (xr.NodeType) {
                case XmlNodeType.Element:
                    if (xr.Name == "FilterRule")
                    {
                        FilterRule filterRule = FilterRule.LoadFromXML(xr, tagBoss);

                        // An element whose attributes could not build a rule, such as a tag type
                        // with no TagCore attribute, comes back null and is dropped.
                        if (filterRule != null)
                            filter.AddFilterRule(filterRule);
                    }

                    break;

                case XmlNodeType.EndElement:
                    isComplete = true;
                    break;
            }
        }

        return filter;
    }

    // -----------------------------------------------------------------
    public static Filter LoadSimpleFromXML(XmlNode node, TagBoss tagBoss)
    {
        FilterRule filterRule = null;

        bool isNegated = false;
        
        // The FilterType and IsNegated attributes are required: if one is missing, the Attributes
        // indexer returns null and the .Value access throws.
        FilterTypeEnum filterType = (FilterTypeEnum) Enum.Parse(typeof(FilterTypeEnum), node.Attributes["FilterType"].Value);

        // everything has a negation
        isNegated = Convert.ToBoolean(node.Attributes["IsNegated"].Value);
                
        // Only the listed types build a rule; ExactRelationTag and Mixed match no case, so
        // filterRule stays null and the method returns null. PassMissingTags is not read in this
        // format.
        switch (filterType)
        {
            case FilterTypeEnum.ExactTag:
            case FilterTypeEnum.FamilyTag:
            case FilterTypeEnum.SymbolFamilyTag:
            case FilterTypeEnum.SenseFamilyTag:
                // Tag types resolve the TagCore attribute by composite name through tagBoss, which
                // is the form FilterRule.SaveToXML writes.
                filterRule = new FilterRule(filterType, tagBoss.GetTagCore(node.Attributes["TagCore"].Value));
                break;

            case FilterTypeEnum.ValueTag:
                filterRule = new FilterRule(filterType, tagBoss.GetTagCore(node.Attributes["TagCore"].Value));
                filterRule.Value = node.Attributes["Value"].Value;
                break;

            case FilterTypeEnum.FamilyRelationTag:
                filterRule = new FilterRule(filterType, tagBoss.GetTagCore(node.Attributes["TagCore"].Value));
                filterRule.TagRelation = (TagRelationEnum) Enum.Parse(typeof(TagRelationEnum), node.Attributes["Relation"].Value);
                break;

            case FilterTypeEnum.MembershipTag:
                filterRule = new FilterRule(filterType, tagBoss.GetTagCore(node.Attributes["TagCore"].Value));
                filterRule.MembershipThreshold = Convert.ToSingle(node.Attributes["Membership"].Value);
                break;
            
            case FilterTypeEnum.IsCanonical:
                filterRule = new FilterRule(FilterTypeEnum.IsCanonical);
                break;

            case FilterTypeEnum.Irregular:
                filterRule = new FilterRule(FilterTypeEnum.Irregular);
                
                XmlNode valueNode = node.Attributes["Value"];
                if (valueNode != null)
                    filterRule.Value = valueNode.Value;

                break;

            case FilterTypeEnum.POS:
                filterRule = new FilterRule(FilterTypeEnum.POS);

                XmlNode POSNode = node.Attributes["POS"];
                if (POSNode != null)
                    filterRule.POS = (PartOfSpeech) Enum.Parse(typeof(PartOfSpeech), POSNode.Value);

                break;

            case FilterTypeEnum.Alphacard:
                filterRule = new FilterRule(FilterTypeEnum.Alphacard);

                XmlNode alphacardNode = node.Attributes["Value"];
                if (alphacardNode != null)
                    filterRule.Value = alphacardNode.Value;

                break;

            case FilterTypeEnum.Custom:
                filterRule = new FilterRule(FilterTypeEnum.Custom);

                XmlNode customNode = node.Attributes["Value"];
                if (customNode != null)
                    filterRule.Value = customNode.Value;

                break;

        }

        if (filterRule == null)
            return null;
        
        // The rule's own IsNegated stays false and the negation lives on the filter, matching what
        // SaveSimpleToXML writes.
        Filter filter = new Filter(filterRule);
        filter.IsNegated = isNegated;
        filterRule.ParentFilter = filter;
        return filter;
    }
}
