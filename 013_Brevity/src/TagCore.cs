/*
 * Models one node of a tag hierarchy in which a tag can have several parents and children, names
 * in several languages, display flags and a list of references to tagged objects. The first entry
 * of ParentList acts as the default parent: composite names, the effective hidden and interesting
 * flags, indexing and binary saving all follow that chain, while other parents are kept as
 * cross-links. New tags are attached through AddTagCore and registered with the owning TagBoss
 * under their composite names. Binary loading reads a nested tree in which extra parents appear
 * only as placeholder names, so ExpandParentReferences must run after the whole tree is read to
 * swap them for the real tags found through the boss. XML saving writes one element for each tag
 * reached, and LoadFromXML rebuilds tags through the boss from their composite names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace Brevity;

public class TagCore : Tag, IComparable<TagCore>
{
    /// <summary>
    /// Guid.Empty means no GUID has been assigned; Identifier, binary saving and XML saving all
    /// treat it as absent.
    /// </summary>
    public Guid GUID { get; set; }
    /// <summary>
    /// Holds the en-US name; other languages live in FullNameList, and AddFullName routes en-US
    /// text here.
    /// </summary>
    public string FullName { get; set; }
    public string ShortName { get; set; }
    public string BriefName { get; set; }
    public string Description { get; set; }

    public TagClass TagClass { get; set; }
    public TagBoss ParentTagBoss { get; set; }
    /// <summary>
    /// Index 0 is the default parent; later entries are extra parents, which binary saving writes
    /// by composite name. Right after LoadGutsFromBinary those extra entries are placeholders with
    /// IsMarked set, until ExpandParentReferences replaces them.
    /// </summary>
    public List<TagCore> ParentList { get; set; }
    public List<TagReference> ReferenceList { get; set; }
    /// <summary>
    /// Re-sorted with CompareTo after each addition; may be null when there are no children, which
    /// the count properties treat as zero.
    /// </summary>
    public List<TagCore> ChildList { get; set; }

    /// <summary>
    /// Returns the GUID in hyphenated D form when one is set, otherwise falls back to FullName, so
    /// a tag without a GUID is identified by its name.
    /// </summary>
    public string Identifier
    {
        get
        {
            if (GUID != Guid.Empty) return GUID.ToString("D");

            return FullName;
        }
    }

    /// <summary>
    /// Alias for FullName, used by CompareTo and the name lookups below.
    /// </summary>
    public string Name
    {
        get => FullName;
        set => FullName = value;
    }
    /// <summary>
    /// An empty BriefName counts as absent here, unlike GetNameByType, which falls back only on
    /// null.
    /// </summary>
    public string DisplayName
    {
        get
        {
            if (!string.IsNullOrEmpty(BriefName)) return BriefName;

            return FullName;
        }
    }
    public TagCore DefaultParent
    {
        get
        {
            if (ParentList?.Count > 0)
                return ParentList[0];

            return null;
        }
    }

    public bool HasParent => ParentList?.Count > 0;
    /// <summary>
    /// The property pattern is false for a null list as well as for any count other than one.
    /// </summary>
    public bool HasSingleParent => ParentList is { Count: 1 };

    public int ParentCount => ParentList?.Count ?? 0;

    public bool HasChildren => ChildList?.Count > 0;

    public int ChildCount => ChildList?.Count ?? 0;

    /// <summary>
    /// Reads TagClass without a null check, so TagClass must be set before this is used.
    /// </summary>
    public string ClassName => TagClass.Name;

    public bool HasReferences => ReferenceList?.Count > 0;

    public int ReferenceCount => ReferenceList?.Count ?? 0;

    public int Index { get; set; }
    /// <summary>
    /// Set on the placeholder parents created during binary loading; ExpandParentReferences
    /// replaces only marked entries.
    /// </summary>
    public bool IsMarked { get; set; }
    public bool IsNegated { get; set; }
    public bool IsHidden { get; set; }
    public bool IsExclusive { get; set; }
    /// <summary>
    /// Set when a tag's data is read from binary and cleared by ExpandParentReferences, which
    /// descends only into children still flagged, so each loaded tag is expanded once.
    /// </summary>
    public bool IsFlagged { get; set; }
    public bool IsInteresting { get; set; }
    public bool IsEditable { get; set; }
    public bool IsDisabled { get; set; }
    public int HelperCount { get; set; }
    /// <summary>
    /// The opposite of IsBranch: true only when ChildList is null or empty.
    /// </summary>
    public bool IsLeaf
    {
        get
        {
            if (ChildList != null && ChildList.Count > 0)
                return false;
            return true;
        }
    }
    public bool IsBranch
    {
        get
        {
            if (ChildList == null || ChildList.Count == 0)
                return false;
            return true;
        }
    }
    /// <summary>
    /// A tag is assignable when it is not effectively hidden and is a leaf, unless its class allows
    /// branches; a TagClass node is assignable only as a leaf. Example: a visible branch whose
    /// class has AreBranchesAssignable false returns false.
    /// </summary>
    public bool IsAssignable
    {
        get
        {
            if (IsEffectivelyHidden)
                return false;

            if (!TagClass.AreBranchesAssignable && IsBranch)
                return false;

            if (this is TagClass && IsBranch)
                return false;

            return true;
        }
    }
    /// <summary>
    /// Hidden if this tag or its class is hidden, or if any tag up the default-parent chain is;
    /// extra parents are not consulted. The recursion ends at a tag with no parents.
    /// </summary>
    public bool IsEffectivelyHidden
    {
        get
        {
            if (IsHidden || TagClass.IsHidden)
                return true;

            if (DefaultParent != null)
                return DefaultParent.IsEffectivelyHidden;

            return false;
        }
    }
    /// <summary>
    /// Mirrors IsEffectivelyHidden for the interesting flag, following only default parents.
    /// </summary>
    public bool IsEffectivelyInteresting
    {
        get
        {
            if (IsInteresting || TagClass.IsInteresting)
                return true;

            if (DefaultParent != null)
                return DefaultParent.IsEffectivelyInteresting;

            return false;
        }
    }
    /// <summary>
    /// Needs ParentTagBoss, which the constructor sets.
    /// </summary>
    public bool IsCategory => TagClass == ParentTagBoss.CategoryTagClass;
    public bool IsLegacyLabel
    {
        // Builds the full composite name on every call and tests its prefix, so the cost grows
        // with the tag's depth.
        get { return (GetCompositeName().StartsWith("Legacy:Label")); }
    }
    public bool IsCompositeLabel
    {
        // Computes the composite name up to twice; true for either label prefix.
        get { return (GetCompositeName().StartsWith("Legacy:Label") || GetCompositeName().StartsWith("Label:")); }
    }

    /// <summary>
    /// Gates AddValueToDictionary; when false, values are not counted. It is also persisted in
    /// binary and XML.
    /// </summary>
    public bool UseValueDictionary { get; set; }
    /// <summary>
    /// Maps each value to how many times AddValueToDictionary received it; created on first use.
    /// </summary>
    public Dictionary<string, int> ValueDictionary { get; set; }
    public string DefaultValue { get; set; }
    public TagRelationEnum DefaultRelation { get; set; }
    /// <summary>
    /// Non-en-US names only; en-US stays in FullName. Null until another language is added or
    /// loaded.
    /// </summary>
    public List<TextInLanguage> FullNameList { get; set; }
    public string Style { get; set; }

    /// <summary>
    /// Shared by every TagCore; GetNameByType substitutes it whenever Static is requested.
    /// </summary>
    public static TagNameTypeEnum StaticNameType { get; set; }

    //------------------------------------------------------------
    // public TagCore(TagBoss tagBoss)
    // Constructor
    //------------------------------------------------------------
    public TagCore(TagBoss tagBoss)
    {
        ParentTagBoss = tagBoss;
        // Points the inherited TagCore link at this instance; CreateReferenceCopy hands this link
        // out and Dispose clears it.
        TagCore = this;
    }

    public void Dispose()
    {
        TagCore = null;
    }

    //------------------------------------------------------------
    // public override string ToString()
    // Provide string so that the default listbox displays it
    //------------------------------------------------------------
    public override string ToString()
    {
        return GetCompositeName();
    }

    //------------------------------------------------------------
    // public int SetIndex(int index)
    // Used by TagOrganizer for compiling
    //------------------------------------------------------------

    public int SetIndex(int index)
    {
        // Numbers this tag and its subtree in preorder, assigning the current value before
        // incrementing and returning the next free number. A child with several parents is
        // numbered only when reached through its default parent, so it gets one index. Example: a
        // tag with two leaf children, called with 0, takes index 0, the children take 1 and 2, and
        // the call returns 3.
        Index = index++;
        if (HasChildren)
        {
            foreach (var tn in ChildList)
            {
                if (tn.ParentCount > 1)
                {
                    if (this == tn.DefaultParent)
                    {
                        index = tn.SetIndex(index);
                    }
                }
                else
                {
                    index = tn.SetIndex(index);
                }
            }
        }
        return index;
    }
    //------------------------------------------------------------
    // public string GetFullName(Language language)
    //------------------------------------------------------------
    public string GetFullName(Language language)
    {
        return GetFullName(language.ISOName, "");
    }
    //------------------------------------------------------------
    // public string GetFullName(Language language, Language fallbackLanguage)
    //------------------------------------------------------------
    public string GetFullName(Language language, Language fallbackLanguage)
    {
        // A null fallback language becomes an empty ISO name, which never matches en-US below.
        return GetFullName(language.ISOName, fallbackLanguage == null ? "" : fallbackLanguage.ISOName);
    }
    //------------------------------------------------------------
    // public string GetFullName(string isoLanguageName)
    //------------------------------------------------------------
    public string GetFullName(string isoLanguageName)
    {
        return GetFullName(isoLanguageName, "");
    }
    /// <summary>
    /// en-US is never stored in FullNameList; it is FullName. Without a list, only a requested or
    /// fallback language of en-US yields a name, and anything else gives an empty string. With a
    /// list, the lookup goes to TextInLanguage.GetLabel, and an empty result falls back to FullName
    /// only when the fallback is en-US.
    /// </summary>
    public string GetFullName(string isoLanguageName, string fallbackIsoLanguageName)
    {
        if (FullNameList == null || FullNameList.Count == 0)
        {
            if (isoLanguageName == "en-US" || fallbackIsoLanguageName == "en-US")
                return FullName;
            else
                return "";
        }
        if (isoLanguageName == "en-US")
            return FullName;
        var result = TextInLanguage.GetLabel(FullNameList, isoLanguageName, fallbackIsoLanguageName);
        if (string.IsNullOrEmpty(result) && fallbackIsoLanguageName == "en-US")
            return FullName;
        return result;

    }
    //------------------------------------------------------------
    // public TagCore AddTagCore(string tagName)
    // Used to manually add tags to TagOrganizer
    //------------------------------------------------------------
    public TagCore AddTagCore(string tagName)
    {
        // Returns an existing child when ChildList.MatchesTargetName finds one for tagName;
        // otherwise creates, links and registers a new child.
        TagCore newTagCore = null;

        if (ChildList == null)
        {
            // A fresh list holds nothing to match, so the lookup is skipped.
            ChildList = new List<TagCore>(0);
        }
        else
        {
            newTagCore = ChildList.MatchesTargetName(tagName);
        }

        if (newTagCore == null)
        {
            newTagCore = new TagCore(ParentTagBoss);
            newTagCore.Name = tagName;
            // The new child inherits this tag's class and boss and gets this tag as its only, and
            // so default, parent.
            newTagCore.TagClass = TagClass;
            if (newTagCore.ParentList == null)
            {
                newTagCore.ParentList = new List<TagCore>();
            }
            newTagCore.ParentList.Add(this);
            ChildList.Add(newTagCore);
            // Re-sorting keeps children in CompareTo order: by name, with ??? last.
            ChildList.Sort();
            ParentTagBoss.AddTagCore(newTagCore);
        }

        return newTagCore;
    }
    //------------------------------------------------------------
    // public TagCore AddTagCore(TagCore tagCore, string compositeTagName)
    // Used to manually add tags to TagOrganizer
    //------------------------------------------------------------
    public TagCore AddTagCore(TagCore tagCore, string compositeTagName)
    {
        // Links an existing tag under this one as a further child; if it is already a child, it is
        // returned unchanged. Because this tag is appended to its ParentList, it becomes the
        // default parent only when the tag had no parents before.
        if (ChildList == null)
        {
            ChildList = new List<TagCore>(0);
        }
        else if (ChildList.Contains(tagCore))
        {
            return tagCore;
        }
        if (tagCore.ParentList == null)
        {
            tagCore.ParentList = new List<TagCore>();
        }
        tagCore.ParentList.Add(this);
        ChildList.Add(tagCore);
        ChildList.Sort();
        // The default composite name is computed after linking, so it runs through this tag only
        // when there was no earlier parent; otherwise it keeps the earlier default path unless
        // compositeTagName is given.
        if (string.IsNullOrEmpty(compositeTagName))
            compositeTagName = tagCore.GetCompositeName();
        ParentTagBoss.AddTagCore(compositeTagName, tagCore);

        return tagCore;
    }
    public bool RemoveTagCore(TagCore tagCore)
    {
        // Only unlinks the tag from this ChildList; the child's ParentList and its boss
        // registrations are left as they are. Returns false when there are no children or the tag
        // was not a child.
        if (ChildCount == 0)
        {
            return false;
        }
        return ChildList.Remove(tagCore);
    }
    //------------------------------------------------------------
    // public string GetCompositeName()
    //------------------------------------------------------------
    public string GetCompositeName()
    {
        return GetCompositeName(null, TagNameTypeEnum.Full);
    }
    public string GetCompositeName(TagNameTypeEnum nameType)
    {
        return GetCompositeName(null, nameType);
    }
    public string GetCompositeName(TagCore limitTagCore)
    {
        return GetCompositeName(limitTagCore, TagNameTypeEnum.Full);
    }
    /// <summary>
    /// Walks up default parents from this tag until it reaches limitTagCore or a tag with no
    /// parent, then joins the collected names root first, leaving limitTagCore itself out. The root
    /// is followed by a colon when it is a TagClass and by a backslash otherwise, and deeper levels
    /// are joined by backslashes. Example: with Color (a TagClass) &gt; Red &gt; Dark, the result
    /// is Color:Red\Dark with no limit and Dark with Red as the limit.
    /// </summary>
    public string GetCompositeName(TagCore limitTagCore, TagNameTypeEnum nameType)
    {
        if (this == limitTagCore)
            return "";
        // A TagClass is treated as a root and names itself alone, whatever parents it has.
        if (this is TagClass)
        {
            return GetNameByType(nameType);
        }
        var tagCoreList = new List<TagCore>(5);
        TagCore parent = DefaultParent;
        // With a limit and several parents, the first step up goes through the first parent lying
        // under the limit, so the name is relative to that subtree; later steps follow default
        // parents. If no parent qualifies, the default parent is used and the walk runs on to the
        // root.
        if (limitTagCore != null && ParentCount > 1)
        {
            foreach (var tagCore in ParentList)
            {
                if (tagCore.IsDescendantOf(limitTagCore))
                {
                    parent = tagCore;
                    break;
                }
            }
        }
        TagCore tag = this;
        while (tag != null && tag != limitTagCore)
        {
            tagCoreList.Add(tag);
            tag = parent;
            if (tag != null)
                parent = tag.DefaultParent;
        }
        if (tagCoreList.Count == 0)
        {
            return "";
        }
        if (tagCoreList.Count == 1)
        {
            return tagCoreList[0].GetNameByType(nameType);
        }
        // Names were gathered leaf first, so the list is reversed to put the root first.
        tagCoreList.Reverse();
        var compositeName = new StringBuilder(64);
        compositeName.Append(tagCoreList[0].GetNameByType(nameType));
        if (tagCoreList[0] is TagClass)
        {
            compositeName.Append(':');   //Add the colon after TagClass
        }
        else
        {
            compositeName.Append('\\');  //Add the backslash after non-TagClass
        }
        compositeName.Append(tagCoreList[1].GetNameByType(nameType));
        for (int i = 2; i < tagCoreList.Count; i++)
        {
            compositeName.Append('\\');
            compositeName.Append(tagCoreList[i].GetNameByType(nameType));
        }
        return compositeName.ToString();
    }

    //------------------------------------------------------------
    // public List<string> GetCompositeNameList()
    //------------------------------------------------------------
    public List<string> GetCompositeNameList()
    {
        // Produces one composite name for each path to a root through every parent, recursively,
        // so a tag reachable along several paths gets several names. The separator is chosen once
        // from the default parent and used for all parents. Example: Dark under both Red and Blue,
        // each under the parentless TagClass Color, yields Color:Red\Dark and Color:Blue\Dark.
        var nameList = new List<string>();

        if (ParentCount == 0)
        {
            nameList.Add(Name);
        }
        else
        {
            char separator = '\\';
            if (DefaultParent is TagClass)
                separator = ':';
            foreach (TagCore parent in ParentList)
            {
                foreach (string parentName in parent.GetCompositeNameList())
                {
                    nameList.Add(parentName + separator + Name);
                }
            }
        }
        return nameList;
    }
    //------------------------------------------------------------
    // public int CompareTo(TagCore tagCore)
    // Used to sort arrays of TagCore
    //------------------------------------------------------------
    public int CompareTo(TagCore tagCore)
    {
        // Equal names compare as 0 first, so two ??? tags tie. Otherwise ??? sorts after every
        // other name, and the rest use string.Compare, which follows the current culture.
        if (Name.Equals(tagCore.Name))
            return 0;
        if (Name.Equals("???"))
            return 1;
        if (tagCore.Name.Equals("???"))
            return -1;
        return string.Compare(Name, tagCore.Name);
    }
    //------------------------------------------------------------
    // public bool IsDescendantOf(TagCore filterTagCore)
    //------------------------------------------------------------
    public bool IsDescendantOf(TagCore filterTagCore)
    {
        // A tag counts as its own descendant. The loop climbs single-parent chains without
        // recursion; at a tag with two or more parents, it recurses into each parent and then
        // stops, so every path to a root is searched. Example: with Dark under Red and Blue,
        // Dark.IsDescendantOf(Blue) is true even though Blue is not its default parent.
        TagCore parent = this;
        while (parent != null)
        {
            if (parent == filterTagCore)
                return true;
            if (parent.ParentCount < 2)
                parent = parent.DefaultParent;
            else
            {
                for (int i = 0; i < parent.ParentList.Count; i++)
                {
                    if (parent.ParentList[i].IsDescendantOf(filterTagCore))
                        return true;
                }
                break;
            }
        }
        return false;
    }
    //------------------------------------------------------------
    // public bool IsAncestorOf(TagCore filterTagCore)
    //------------------------------------------------------------
    public bool IsAncestorOf(TagCore filterTagCore)
    {
        // Also true when a tag is compared with itself.
        return filterTagCore.IsDescendantOf(this);
    }
    //------------------------------------------------------------
    // public List<TagCore> GetAssignableTagCoreList()
    //------------------------------------------------------------
    public List<TagCore> GetAssignableTagCoreList()
    {
        var tagCoreList = new List<TagCore>();
        ConstructAssignableTagCoreList(tagCoreList);
        return tagCoreList;
    }

    //------------------------------------------------------------
    // public void ConstructAssignableTagCoreList(List<TagCore> tagCoreList)
    //------------------------------------------------------------
    public void ConstructAssignableTagCoreList(List<TagCore> tagCoreList)
    {
        // Preorder walk: an assignable tag is added before its children, and children are visited
        // even when this tag is not assignable. A tag with several parents inside the subtree is
        // reached once through each and can appear more than once.
        if (IsAssignable)
        {
            tagCoreList.Add(this);
        }
        if (IsBranch)
        {
            foreach (var childTagCore in ChildList)
            {
                childTagCore.ConstructAssignableTagCoreList(tagCoreList);
            }
        }
    }
    //------------------------------------------------------------
    // public int GetAssignableTagCoreCount()
    //------------------------------------------------------------
    public int GetAssignableTagCoreCount()
    {
        // Counts the same entries, duplicates included, that ConstructAssignableTagCoreList would
        // add, without building a list.
        int count = IsAssignable ? 1 : 0;
        if (ChildList == null || ChildList.Count == 0)
        {
            return count;
        }
        foreach (var tagCore in ChildList)
        {
            count += tagCore.GetAssignableTagCoreCount();
        }
        return count;
    }
    //------------------------------------------------------------
    // public List<TagCore> GetTagCoreList()
    //------------------------------------------------------------
    public List<TagCore> GetTagCoreList()
    {
        var tagCoreList = new List<TagCore>();
        ConstructTagCoreList(tagCoreList);
        return tagCoreList;
    }

    //------------------------------------------------------------
    // public void ConstructTagCoreList(List<TagCore> tagCoreList)
    //------------------------------------------------------------
    public void ConstructTagCoreList(List<TagCore> tagCoreList)
    {
        // Adds every tag in the subtree in preorder, this tag first; a tag with several parents
        // inside the subtree appears once per parent.
        tagCoreList.Add(this);
        if (IsBranch)
        {
            foreach (var childTagCore in ChildList)
            {
                childTagCore.ConstructTagCoreList(tagCoreList);
            }
        }
    }
    //------------------------------------------------------------
    // public int GetDepth()
    //------------------------------------------------------------
    public int GetDepth()
    {
        return GetDepth(0);
    }
    //------------------------------------------------------------
    // public int GetDepth(int currentDepth)
    // Used for Compile Error Checking
    //------------------------------------------------------------
    public int GetDepth(int currentDepth)
    {
        // Returns the deepest level below this tag, counting this tag as currentDepth; a leaf
        // returns currentDepth unchanged. Example: GetDepth() on a tag whose child has its own
        // child returns 2.
        var depth = currentDepth;
        if (ChildList == null || ChildList.Count == 0)
        {
            return depth;
        }

        // Recursively traverse list
        foreach (var tn in ChildList)
        {
            var newDepth = tn.GetDepth(currentDepth + 1);
            if (newDepth > depth)
                depth = newDepth;
        }
        return depth;
    }
    /// <summary>
    /// Counts occurrences of each value. Example: adding a, a and b gives a=2 and b=1. A null value
    /// makes the dictionary lookup throw.
    /// </summary>
    public void AddValueToDictionary(string value)
    {
        if (!UseValueDictionary)
            return;
        if (ValueDictionary == null)
            ValueDictionary = new Dictionary<string, int>();
        if (ValueDictionary.TryGetValue(value, out var valueCount))
        {
            ValueDictionary[value] = valueCount + 1;
        }
        else
        {
            ValueDictionary[value] = 1;
        }
    }
    //------------------------------------------------------------
    // public string GetNameByType(TagNameTypeEnum nameType)
    //------------------------------------------------------------
    public string GetNameByType(TagNameTypeEnum nameType)
    {
        // Static is first replaced by StaticNameType. Short falls back to FullName only when
        // ShortName is null. Series5 prefixes Atlas to FullName with spaces removed, so Deep Blue
        // becomes AtlasDeepBlue. Any other type prefers BriefName, then ShortName, then FullName,
        // and checks only for null, so an empty string is returned as it is.
        if (nameType == TagNameTypeEnum.Static)
        {
            nameType = StaticNameType;
        }
        if (nameType == TagNameTypeEnum.Full)
        {
            return FullName;
        }
        if (nameType == TagNameTypeEnum.Short)
        {
            if (ShortName == null)
                return FullName;
            return ShortName;
        }
        if (nameType == TagNameTypeEnum.Series5)
        {
            return "Atlas" + FullName.Replace(" ", "");
        }
        if (BriefName == null)
        {
            if (ShortName == null)
                return FullName;
            return ShortName;
        }
        return BriefName;
    }
    //------------------------------------------------------------
    // public void SetGuid()
    //------------------------------------------------------------
    public void SetGuid()
    {
        // Replaces any existing GUID with a new random one, which also changes Identifier.
        GUID = Guid.NewGuid();
    }
    //------------------------------------------------------------
    // public void AddFullName(string compositeLabel, string isoLanguageName)
    //------------------------------------------------------------
    public void AddFullName(string compositeLabel, string isoLanguageName)
    {
        AddFullName(new TextInLanguage(isoLanguageName, compositeLabel));
    }
    public void AddFullName(TextInLanguage textInLanguage)
    {
        // en-US text becomes FullName and is not added to the list. For another language, the text
        // of an existing entry for that language is replaced in place; otherwise a new entry is
        // appended.
        if (textInLanguage.IsoLanguageName == "en-US")
        {
            FullName = textInLanguage.CompositeLabel;
            return;
        }
        if (FullNameList == null)
        {
            FullNameList = new List<TextInLanguage>();
        }
        else
        {
            foreach (var text in FullNameList)
            {
                if (text.IsoLanguageName == textInLanguage.IsoLanguageName)
                {
                    text.CompositeLabel = textInLanguage.CompositeLabel;
                    return;
                }
            }
        }
        FullNameList.Add(textInLanguage);
    }
    //------------------------------------------------------------
    // public void CopyFromTagCore(TagCore tagCore)
    //------------------------------------------------------------
    public void CopyFromTagCore(TagCore tagCore)
    {
        // Copies names, flags, description, relation and GUID, but not the class, parent, child or
        // reference links. FullNameList is assigned by reference, so both tags then share one
        // list, and AddFullName on either affects both.
        Index = tagCore.Index;
        Name = tagCore.Name;
        ShortName = tagCore.ShortName;
        BriefName = tagCore.BriefName;
        IsExclusive = tagCore.IsExclusive;
        IsHidden = tagCore.IsHidden;
        IsEditable = tagCore.IsEditable;
        Description = tagCore.Description;
        DefaultRelation = tagCore.DefaultRelation;
        GUID = tagCore.GUID;
        FullNameList = tagCore.FullNameList;
    }

    public override Tag CreateReferenceCopy()
    {
        // Returns the tag itself through its TagCore link rather than a new object; after Dispose
        // this is null.
        return TagCore;
    }

    //------------------------------------------------------------
    // public void SaveGutsToBinary(BinaryWriter bw, int version, SerializationContext context)
    //------------------------------------------------------------
    public void SaveGutsToBinary(BinaryWriter bw, int version, SerializationContext context)
    {
        // The field order here must match LoadGutsFromBinary and SkipGutsFromBinary exactly. Null
        // or empty strings are written as empty strings because BinaryWriter rejects null; the
        // readers turn empty strings back into null, and an empty GUID string means Guid.Empty.
        bw.Write(GUID != Guid.Empty ? GUID.ToString("D") : "");
        bw.Write(ShortName == null || ShortName.Length == 0 ? "" : ShortName);
        bw.Write(BriefName == null || BriefName.Length == 0 ? "" : BriefName);
        bw.Write(IsExclusive);
        bw.Write(IsHidden);
        // IsEditable exists only from version 2; the readers apply the same test.
        if (version >= 2)
        {
            bw.Write(IsEditable);
        }
        bw.Write(Description == null || Description.Length == 0 ? "" : Description);
        bw.Write((int)DefaultRelation);
        bw.Write(UseValueDictionary);
        bw.Write(DefaultValue == null || DefaultValue.Length == 0 ? "" : DefaultValue);

        // Write out the list of FullName text in different languages
        int fullNameLanguageCount = 0;
        // Each entry is written through TextInLanguage with its own format version 1.
        if (FullNameList is { Count: > 0 })
        {
            fullNameLanguageCount = FullNameList.Count;
        }
        bw.Write(fullNameLanguageCount);
        if (fullNameLanguageCount > 0)
        {
            foreach (var fullName in FullNameList)
                fullName.SaveToBinary(bw, 1);
        }

        // Write out any multiple parent definitions
        int parentCount = 0;
        // ParentList[0] is implied by nesting, because the tag is saved inside its default parent,
        // so only the other parents are written, by composite name. Example: a tag with three
        // parents writes a count of 2 followed by two names.
        if (ParentCount > 1)
        {
            parentCount = ParentCount - 1;
        }
        bw.Write(parentCount);
        for (int i = 0; i < parentCount; i++)
        {
            bw.Write(ParentList[i + 1].GetCompositeName());
        }

        // Write out the child definitions
        int childCount = 0;
        // Only children whose default parent is this tag are written, nested recursively, so a tag
        // with several parents is stored once and its other parents find it again through the
        // names written above. The count is taken first because it precedes the children in the
        // stream.
        if (ChildCount > 0)
        {
            foreach (var child in ChildList)
            {
                if (child.DefaultParent == this)
                    childCount++;
            }
        }
        bw.Write(childCount);
        if (ChildList != null)
        {
            foreach (var childTagCore in ChildList)
            {
                if (childTagCore.DefaultParent == this)
                    childTagCore.SaveToBinary(bw, version, context);
            }
        }
    }

    //------------------------------------------------------------
    // public virtual void SaveToBinary(BinaryWriter bw, int version, SerializationContext context)
    //------------------------------------------------------------
    public virtual void SaveToBinary(BinaryWriter bw, int version, SerializationContext context)
    {
        // FullName comes before the rest of the tag's data; LoadFromBinary and SkipFromBinary read
        // it in the same place.
        bw.Write(FullName);
        SaveGutsToBinary(bw, version, context);
    }
    //------------------------------------------------------------
    // public void LoadGutsFromBinary(BinaryReader br, int version, SerializationContext context)
    //------------------------------------------------------------
    public void LoadGutsFromBinary(BinaryReader br, int version, SerializationContext context)
    {
        // Flags the tag so that ExpandParentReferences visits it later.
        IsFlagged = true;

        //Remember to change tagOrganizer.ConstructTagCore to match when adding new properties
        var guidString = br.ReadString();
        if (guidString.Length > 0)
            GUID = new Guid(guidString);
        ShortName = br.ReadString();
        if (ShortName.Length == 0)
            ShortName = null;
        BriefName = br.ReadString();
        if (BriefName.Length == 0)
            BriefName = null;
        IsExclusive = br.ReadBoolean();
        IsHidden = br.ReadBoolean();
        if (version >= 2)
        {
            IsEditable = br.ReadBoolean();
        }
        Description = br.ReadString();
        if (Description.Length == 0)
            Description = null;
        DefaultRelation = (TagRelationEnum)br.ReadInt32();
        UseValueDictionary = br.ReadBoolean();
        DefaultValue = br.ReadString();
        if (DefaultValue.Length == 0)
            DefaultValue = null;
        int fullNameLanguageCount = br.ReadInt32();
        if (fullNameLanguageCount > 0)
        {
            FullNameList = new List<TextInLanguage>();
        }
        for (var i = 0; i < fullNameLanguageCount; i++)
        {
            var fullName = new TextInLanguage("", "");
            fullName.LoadFromBinary(br, 1);
            FullNameList.Add(fullName);
        }
        int parentCount = br.ReadInt32();
        TagCore tc;
        // Extra parents cannot be resolved yet, since they may come later in the stream, so each
        // becomes a marked placeholder holding only the composite name. ParentList must already
        // hold the default parent, as the child loop below sets up for each child.
        for (int i = 0; i < parentCount; i++)
        {
            tc = new TagCore(ParentTagBoss);
            tc.FullName = br.ReadString();
            tc.IsMarked = true;
            ParentList.Add(tc);
        }
        int childCount = br.ReadInt32();
        if (childCount > 0)
        {
            ChildList = new List<TagCore>();
        }
        for (var i = 0; i < childCount; i++)
        {
            // Each child gets this tag as its default parent, and the same class, before its own
            // data is read, so nested loads see a complete parent chain.
            tc = new TagCore(ParentTagBoss);
            tc.TagClass = TagClass;
            tc.ParentList = new List<TagCore>();
            tc.ParentList.Add(this);
            tc.LoadFromBinary(br, version, context);
            ChildList.Add(tc);
            // The child is registered with the boss only after its whole subtree has been read.
            ParentTagBoss.AddTagCore(tc);
        }
        return;
    }

    /// <summary>
    /// Reads the same layout as LoadGutsFromBinary to move the reader past a tag. This tag's own
    /// fields are still set, but parent placeholders and child tags are built only to consume their
    /// data and are neither linked nor registered.
    /// </summary>
    public void SkipGutsFromBinary(BinaryReader br, int version)
    {
        IsFlagged = true;

        //Remember to change tagOrganizer.ConstructTagCore to match when adding new properties
        var guidString = br.ReadString();
        if (guidString.Length > 0)
            GUID = new Guid(guidString);
        ShortName = br.ReadString();
        if (ShortName.Length == 0)
            ShortName = null;
        BriefName = br.ReadString();
        if (BriefName.Length == 0)
            BriefName = null;
        IsExclusive = br.ReadBoolean();
        IsHidden = br.ReadBoolean();
        if (version >= 2)
        {
            IsEditable = br.ReadBoolean();
        }
        Description = br.ReadString();
        if (Description.Length == 0)
            Description = null;
        DefaultRelation = (TagRelationEnum)br.ReadInt32();
        UseValueDictionary = br.ReadBoolean();
        DefaultValue = br.ReadString();
        if (DefaultValue.Length == 0)
            DefaultValue = null;
        int fullNameLanguageCount = br.ReadInt32();
        if (fullNameLanguageCount > 0)
        {
            FullNameList = new List<TextInLanguage>();
        }
        for (var i = 0; i < fullNameLanguageCount; i++)
        {
            var fullName = new TextInLanguage("", "");
            fullName.LoadFromBinary(br, 1);
            FullNameList.Add(fullName);
        }
        int parentCount = br.ReadInt32();
        for (int i = 0; i < parentCount; i++)
        {
            var tc = new TagCore(ParentTagBoss);
            tc.FullName = br.ReadString();
            tc.IsMarked = true;
        }
        int childCount = br.ReadInt32();
        for (var i = 0; i < childCount; i++)
        {
            var tc = new TagCore(ParentTagBoss);
            tc.TagClass = TagClass;
            tc.ParentList = new List<TagCore>();
            tc.ParentList.Add(this);
            tc.SkipFromBinary(br, version);
        }
        return;
    }
    public void ExpandParentReferences()
    {
        // Second pass after binary loading: each marked placeholder in ParentList is replaced by
        // the tag the boss returns for its composite name, and this tag is added to that parent's
        // sorted ChildList and registered under the path through it. A name the boss cannot
        // resolve throws. IsFlagged is cleared first, so a tag reached again through another
        // parent is not expanded twice.
        IsFlagged = false;

        if (ParentCount > 1)
        {
            // Index 0 is the default parent, which is already real after loading, so the loop
            // starts at 1.
            for (int i = 1; i < ParentList.Count; i++)
            {
                if (ParentList[i].IsMarked)
                {
                    var parentName = ParentList[i].FullName;
                    TagCore tc = ParentTagBoss.GetTagCore(parentName);
                    ParentList[i] = tc;
                    if (tc != null)
                    {
                        // Example: a parent named Color:Blue and a FullName of Dark register
                        // Color:Blue\Dark.
                        var name = string.Format("{0}\\{1}", tc.GetCompositeName(), FullName);
                        ParentTagBoss.AddTagCore(name, this);
                        // ChildCount of 0 covers both a null and an empty list; a new list is
                        // created either way.
                        if (tc.ChildCount == 0)
                        {
                            tc.ChildList = new List<TagCore>();
                        }
                        tc.ChildList.Add(this);
                        tc.ChildList.Sort();
                    }
                    else
                    {
                        throw new Exception("Missing parent reference");
                    }
                }
            }
        }

        if (ChildCount > 0)
        {
            foreach (var tc in ChildList)
            {
                if (tc.IsFlagged)
                {
                    tc.ExpandParentReferences();
                }
            }
        }
    }
    //------------------------------------------------------------
    // public virtual void LoadFromBinary(BinaryReader br, int version, SerializationContext context)
    //------------------------------------------------------------
    public virtual void LoadFromBinary(BinaryReader br, int version, SerializationContext context)
    {
        FullName = br.ReadString();
        LoadGutsFromBinary(br, version, context);
    }

    public virtual void SkipFromBinary(BinaryReader br, int version)
    {
        FullName = br.ReadString();
        SkipGutsFromBinary(br, version);
    }

    //------------------------------------------------------------
    // public virtual void SaveToXML(XmlWriter xw, TagCore parentTagCore, TagCore grandparentTagCore, SerializationContext context)
    //------------------------------------------------------------
    public virtual void SaveToXML(XmlWriter xw, TagCore parentTagCore, TagCore grandparentTagCore, SerializationContext context)
    {
        // Writes this tag as a TagCore element and then each child as a following sibling element,
        // so the output is flat rather than nested. parentTagCore and grandparentTagCore are the
        // tags the walk came through; when they differ from the default chain, Ref holds the
        // canonical composite name and CompositeName holds the path actually walked, which
        // LoadFromXML registers as a second name for the same tag.
        xw.WriteStartElement("TagCore");
        // Reached through a non-default parent. Example: Dark, with default parent Red, written
        // under Blue gets Ref Color:Red\Dark and a CompositeName of Blue's composite name plus
        // \Dark.
        if (DefaultParent != parentTagCore)
        {
            xw.WriteAttributeString("Ref", GetCompositeName());
            xw.WriteAttributeString("CompositeName", string.Format("{0}\\{1}", parentTagCore.GetCompositeName(), FullName));
        }
        else if (DefaultParent.DefaultParent != grandparentTagCore)
        {
            // The parent is the default one but was itself reached through a non-default parent,
            // so the walked path goes through grandparentTagCore; a TagClass grandparent is
            // followed by a colon, as in GetCompositeName.
            xw.WriteAttributeString("Ref", GetCompositeName());
            if (grandparentTagCore is TagClass)
            {
                xw.WriteAttributeString("CompositeName", string.Format("{0}:{1}\\{2}", grandparentTagCore.FullName, parentTagCore.FullName, FullName));
            }
            else
            {
                xw.WriteAttributeString("CompositeName", string.Format("{0}\\{1}\\{2}", grandparentTagCore.GetCompositeName(), parentTagCore.FullName, FullName));
            }
        }
        else
        {
            xw.WriteAttributeString("CompositeName", GetCompositeName());
        }
        // Ref and CompositeName are written before the other attributes because LoadFromXML needs
        // them first to create the tag.
        SaveGutsToXML(xw, context);
        if (FullNameList != null && FullNameList.Count > 0)
        {
            foreach (var fullName in FullNameList)
            {
                // Localized names are written inside the tag element, before it closes.
                fullName.SaveToXML(xw);
            }
        }
        xw.WriteEndElement();
        if (ChildList != null)
        {
            foreach (var tagCore in ChildList)
            {
                // The child sees this tag as its parent and the current parent as its grandparent.
                tagCore.SaveToXML(xw, this, parentTagCore, context);
            }
        }
    }
    /// <summary>
    /// Writes attributes only for values that differ from their defaults, so a missing attribute
    /// leaves the default on load. Every attribute name needs a matching case in LoadGutsFromXML,
    /// which throws on unknown names.
    /// </summary>
    public void SaveGutsToXML(XmlWriter xw, SerializationContext context)
    {
        //Remember to change  ModelXmlParser to match when adding new properties
        if (GUID != Guid.Empty)
        {
            xw.WriteAttributeString("GUID", GUID.ToString("D"));
        }
        if (ShortName != null && ShortName.Length > 0)
        {
            xw.WriteAttributeString("ShortName", ShortName);
        }
        if (BriefName != null && BriefName.Length > 0)
        {
            xw.WriteAttributeString("BriefName", BriefName);
        }
        if (IsExclusive)
        {
            xw.WriteAttributeString("IsExclusive", IsExclusive.ToString());
        }
        if (IsHidden == true)
        {
            xw.WriteAttributeString("IsHidden", IsHidden.ToString());
        }
        if (Description != null && Description.Length > 0)
        {
            xw.WriteAttributeString("Description", Description);
        }

        if (DefaultRelation != TagRelationEnum.None)
        {
            xw.WriteAttributeString("DefaultRelation", DefaultRelation.ToString());
        }
        if (UseValueDictionary)
        {
            xw.WriteAttributeString("UseValueDictionary", UseValueDictionary.ToString());
        }
        if (!string.IsNullOrEmpty(DefaultValue))
        {
            xw.WriteAttributeString("DefaultValue", DefaultValue);
        }
    }

    //------------------------------------------------------------
    // public static void LoadFromXML(XmlNode node, TagBoss tagBoss, SerializationContext context)
    //------------------------------------------------------------
    public static void LoadFromXML(XmlNode node, TagBoss tagBoss, SerializationContext context)
    {
        // Attributes are handled in document order. Ref must come before CompositeName to be used,
        // and CompositeName must come before any other attribute, because those attributes are
        // applied to the tag it creates; SaveToXML writes them in that order. With a Ref, the tag
        // is created or found under the canonical name, and the walked path is passed to the boss
        // together with that tag.
        string refString = null;
        TagCore tc = null;
        foreach (XmlAttribute attribute in node.Attributes)
        {
            switch (attribute.Name)
            {
                case "Ref":
                    refString = attribute.Value;
                    break;
                case "CompositeName":
                    if (refString != null)
                    {
                        tc = tagBoss.CreateTagCore(refString, TagTypeEnum.Generic);
                        tagBoss.CreateTagCore(attribute.Value, tc, TagTypeEnum.Generic);
                        break;
                    }
                    tc = tagBoss.CreateTagCore(attribute.Value, TagTypeEnum.Generic);
                    break;
                default:
                    tc.LoadGutsFromXML(attribute);
                    break;
            }
        }
        foreach (XmlNode n in node.SelectNodes("Name"))
        {
            tc.AddFullName(TextInLanguage.LoadFromXML(n));
        }
        foreach (XmlNode n in node.SelectNodes("TagCore"))
        {
            TagCore.LoadFromXML(n, tagBoss, context);
        }
    }
    public void LoadGutsFromXML(XmlAttribute attribute)
    {
        // Boolean attributes go through Convert.ToBoolean, which accepts True or False in any
        // letter case, as written by bool.ToString. DefaultRelation is parsed by enum name,
        // case-sensitively. Any other attribute name throws.
        switch (attribute.Name)
        {
            case "GUID":
                GUID = new Guid(attribute.Value);
                break;
            case "FullName":
                FullName = attribute.Value;
                break;
            case "ShortName":
                ShortName = attribute.Value;
                break;
            case "BriefName":
                BriefName = attribute.Value;
                break;
            case "IsHidden":
                IsHidden = Convert.ToBoolean(attribute.Value);
                break;
            case "IsExclusive":
                IsExclusive = Convert.ToBoolean(attribute.Value);
                break;
            case "Description":
                Description = attribute.Value;
                break;
            case "DefaultRelation":
                DefaultRelation = (TagRelationEnum)Enum.Parse(typeof(TagRelationEnum), attribute.Value);
                break;
            case "UseValueDictionary":
                UseValueDictionary = Convert.ToBoolean(attribute.Value);
                break;
            case "DefaultValue":
                DefaultValue = attribute.Value;
                break;
            default:
                throw new Exception(
                    $"Unknown tag core attribute: {attribute.Name}=\"{attribute.Value}\"");
        }
    }

    public bool HasTaggedObjectOfType(TagReferenceType referenceType)
    {
        if (ReferenceCount == 0)
            return false;

        foreach (var tagReference in ReferenceList)
        {
            if (tagReference.ReferenceType == referenceType)
                return true;
        }
        return false;
    }
    /// <summary>
    /// Tagged objects are compared by reference, since both sides are typed as object.
    /// </summary>
    public bool HasTaggedObject(TagReferenceType referenceType, object taggedObject)
    {
        if (ReferenceCount == 0)
            return false;

        foreach (var tagReference in ReferenceList)
        {
            if (tagReference.ReferenceType == referenceType && tagReference.TaggedObject == taggedObject)
                return true;
        }
        return false;
    }
    /// <summary>
    /// Returns null rather than an empty array when there are no references. The array holds the
    /// TagReference entries themselves, whereas GetTaggedObjectsOfType returns their TaggedObject
    /// values.
    /// </summary>
    public object[] GetTaggedObjects()
    {
        if (ReferenceCount == 0)
            return null;

        return ReferenceList.ToArray();
    }
    /// <summary>
    /// Counts the matches first to size the array exactly, then fills it in list order; returns
    /// null when nothing matches.
    /// </summary>
    public object[] GetTaggedObjectsOfType(TagReferenceType referenceType)
    {
        if (ReferenceCount == 0)
            return null;

        var objectCount = 0;
        foreach (var tagReference in ReferenceList)
        {
            if (tagReference.ReferenceType == referenceType)
                objectCount++;
        }
        if (objectCount == 0)
            return null;

        var objectArray = new object[objectCount];
        int i = 0;
        foreach (var tagReference in ReferenceList)
        {
            if (tagReference.ReferenceType == referenceType)
                objectArray[i++] = tagReference.TaggedObject;
        }
        return objectArray;

    }
    /// <summary>
    /// Maps the token's runtime type to a reference type by checking Sense, Symbol, Parteme,
    /// Lexeme, Audio and Video in that order; the first match wins, and anything else is Unknown.
    /// </summary>
    public TagReference AddReference(Token token, Tag actualTag, bool checkForDuplicates)
    {
        if (token is Sense)
        {
            return AddReference(TagReferenceType.Sense, token, actualTag, checkForDuplicates);
        }
        if (token is Symbol)
        {
            return AddReference(TagReferenceType.Symbol, token, actualTag, checkForDuplicates);
        }
        if (token is Parteme)
        {
            return AddReference(TagReferenceType.Parteme, token, actualTag, checkForDuplicates);
        }
        if (token is Lexeme)
        {
            return AddReference(TagReferenceType.Lexeme, token, actualTag, checkForDuplicates);
        }
        if (token is Audio)
        {
            return AddReference(TagReferenceType.Audio, token, actualTag, checkForDuplicates);
        }
        if (token is Video)
        {
            return AddReference(TagReferenceType.Video, token, actualTag, checkForDuplicates);
        }
        return AddReference(TagReferenceType.Unknown, token, actualTag, checkForDuplicates);
    }
    public TagReference AddReference(TagReferenceType referenceType, object taggedObject, Tag actualTag, bool checkForDuplicates)
    {
        // Stores nothing and returns null when the tag's class does not use references.
        if (!TagClass.UsesReferences)
        {
            return null;
        }

        var reference = new TagReference(taggedObject, referenceType, actualTag);

        if (ReferenceList == null)
        {
            ReferenceList = new List<TagReference>();
            // A new list is empty, so the duplicate scan is skipped.
            checkForDuplicates = false;
        }
        // A duplicate is the same object, by reference, with the same reference type; actualTag is
        // not compared, and the existing entry is returned instead of the new one.
        if (checkForDuplicates)
        {
            foreach (var tr in ReferenceList)
            {
                if (tr.TaggedObject == reference.TaggedObject && tr.ReferenceType == reference.ReferenceType)
                {
                    return tr;
                }
            }
        }
        ReferenceList.Add(reference);
        return reference;
    }
    /// <summary>
    /// Uses the same type mapping as AddReference, so a token is removed under the type it was
    /// added with.
    /// </summary>
    public bool RemoveReference(Token token, Tag actualTag)
    {
        if (token is Sense)
        {
            return RemoveReference(TagReferenceType.Sense, token, actualTag);
        }
        if (token is Symbol)
        {
            return RemoveReference(TagReferenceType.Symbol, token, actualTag);
        }
        if (token is Parteme)
        {
            return RemoveReference(TagReferenceType.Parteme, token, actualTag);
        }
        if (token is Lexeme)
        {
            return RemoveReference(TagReferenceType.Lexeme, token, actualTag);
        }
        if (token is Audio)
        {
            return RemoveReference(TagReferenceType.Audio, token, actualTag);
        }
        if (token is Video)
        {
            return RemoveReference(TagReferenceType.Video, token, actualTag);
        }
        return RemoveReference(TagReferenceType.Unknown, token, actualTag);
    }
    public bool RemoveReference(TagReferenceType referenceType, object taggedObject, Tag actualTag)
    {
        // Removes only the first entry with this object and type; actualTag plays no part in the
        // match.
        if (ReferenceCount == 0)
        {
            return false;
        }

        for (var i = 0; i < ReferenceList.Count; i++)
        {
            if (ReferenceList[i].TaggedObject == taggedObject && ReferenceList[i].ReferenceType == referenceType)
            {
                ReferenceList.RemoveAt(i);
                return true;
            }
        }

        return false;
    }
    public bool RemoveReference(TagReference targetTagReference)
    {
        return RemoveReference(targetTagReference.ReferenceType, targetTagReference.TaggedObject,
            targetTagReference.ActualTag);
    }

    public TagCore GetDescendant(string name)
    {
        // Checks all direct children by case-insensitive name first, then searches each child's
        // subtree in order, so a direct child beats any deeper tag, while a deep match under an
        // earlier child beats a shallower one under a later child. The tag itself is never
        // matched.
        if (ChildCount == 0)
            return null;
        foreach (var childTagCore in ChildList)
        {
            if (string.Compare(childTagCore.Name, name, true) == 0)
            {
                return childTagCore;
            }
        }
        foreach (var childTagCore in ChildList)
        {
            var tc = childTagCore.GetDescendant(name);
            if (tc != null)
            {
                return tc;
            }
        }

        return null;
    }
    public void SetTagClassRecursively(TagClass tagClass)
    {
        // Sets the class on the whole subtree, including tags whose default parent lies elsewhere,
        // since every ChildList entry is followed.
        TagClass = tagClass;
        if (ChildCount == 0)
        {
            return;
        }
        foreach (var tagCore in ChildList)
        {
            tagCore.SetTagClassRecursively(tagClass);
        }
    }
    public void AddAllDictionaryEntries()
    {
        // Registers every name from GetCompositeNameList for this tag and for each descendant. A
        // tag with several parents inside the subtree is visited once per parent and registers its
        // full name list each time.
        foreach (var compositeName in GetCompositeNameList())
        {
            ParentTagBoss.AddTagCore(compositeName, this);
        }
        if (ChildCount == 0)
        {
            return;
        }
        foreach (var tagCore in ChildList)
        {
            tagCore.AddAllDictionaryEntries();
        }
    }
}
