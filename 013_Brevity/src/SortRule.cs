/*
 * SortRule describes one sorting criterion: the kind of sort, an optional tag core or tag, an
 * optional comparison delegate, and a reversal flag. The reversal flag sets the LessThan and
 * GreaterThan values a comparer can return, so reversing a rule needs no change in the comparer.
 * Each constructor takes TagFocus from the tag core's class, or uses Generic when there is no tag
 * core. The HasUpper string extension is used by Symbol when it builds search labels.
 */
namespace Brevity;
public class SortRule
{
    protected bool _isReversed;
    public SortTypeEnum SortType { get; set; }
    public TagCore TagCore { get; set; }
    public Tag Tag { get; set; }
    public string Style { get; set; }
    public int ScoreIndex { get; set; }
    public bool CompareVigorouslyOnTie { get; set; }
    public TagFocusEnum TagFocus { get; set; }
    public SortCompare OnSortCompare { get; set; }
    /// <summary>
    /// The setter rewrites LessThan and GreaterThan on every assignment. Reversed gives LessThan 1
    /// and GreaterThan -1, so a comparer that returns these fields flips the order. The field
    /// initializers -1 and +1 match the unreversed state.
    /// </summary>
    public bool IsReversed
    {
        get { return _isReversed; }
        set
        {
            _isReversed = value;
            if (_isReversed)
            {
                LessThan = 1;
                GreaterThan = -1;
            }
            else
            {
                LessThan = -1;
                GreaterThan = 1;
            }
        }
    }
    public SortRule(SortTypeEnum sortType) : this((TagCore)null, sortType) { }
    public int LessThan = -1;
    public int GreaterThan = +1;
    public SortRule(TagCore tagCore, SortTypeEnum sortType)
    {
        TagCore = tagCore;
        SortType = sortType;
        if (tagCore != null)
            TagFocus = tagCore.TagClass.TagFocus;
        else
            TagFocus = TagFocusEnum.Generic;
    }

    /// <summary>
    /// The tag must be non-null because its TagCore is read at once. A null TagCore on the tag
    /// still falls back to Generic focus.
    /// </summary>
    public SortRule(Tag tag, SortTypeEnum sortType)
    {
        Tag = tag;
        TagCore = tag.TagCore;
        SortType = sortType;
        if (TagCore != null)
            TagFocus = TagCore.TagClass.TagFocus;
        else
            TagFocus = TagFocusEnum.Generic;
    }

    public SortRule(SortCompare onSortCompare, SortTypeEnum sortType)
    {
        Tag = null;
        TagCore = null;
        SortType = sortType;
        TagFocus = TagFocusEnum.Generic;
        OnSortCompare = onSortCompare;
    }
  
    /// <summary>
    /// Only the scoring state is cleared. Sort type, tags, delegate and reversal stay as they are.
    /// </summary>
    public void Reset()
    {
        ScoreIndex = 0;
        CompareVigorouslyOnTie = false;
    }

    /// <summary>
    /// Tag-class kinds append the class composite name, and the tag-core kinds append the core's
    /// composite name, so TagCore must be set for those kinds. ExactTag and any other kind print
    /// only the type name.
    /// </summary>
    public override string ToString()
    {
        switch (SortType)
        {
            case SortTypeEnum.TagClass:
            case SortTypeEnum.TagClassPlus:
                return string.Format("{0} {1}", SortType.ToString(), TagCore.TagClass.GetCompositeName());
            case SortTypeEnum.ExactTag:
                break;
            case SortTypeEnum.ExactTagCore:
            case SortTypeEnum.ExactTagCorePlus:
            case SortTypeEnum.FamilyTagCore:
            case SortTypeEnum.FamilyTagCorePlus:
            case SortTypeEnum.AncestorTagCore:
            case SortTypeEnum.AncestorTagCorePlus:
                return string.Format("{0} {1}", SortType.ToString(), TagCore.GetCompositeName());
        }
        return string.Format("{0}", SortType.ToString());
    }
}
internal static class StringExtensions
{
    /// <summary>
    /// Stops at the first uppercase character; an empty string returns false.
    /// </summary>
    public static bool HasUpper(this string str)
    {
        foreach (char c in str)
            if (char.IsUpper(c))
                return true;

        return false;
    }
}
