/*
 * Base for tags that wrap a shared TagCore, which supplies the name, index and class. Properties
 * that only some tag kinds carry (membership, value, relation, link ID) have neutral getters here,
 * and their setters throw unless a subclass overrides them. Names come from the core's composite
 * name, with "*" appended when the core has more than one parent. IsExactMatch compares tags by
 * core and, for non-Normal flavors, by those extra properties.
 */
using System.Text;

namespace Brevity;

public abstract class Tag
{
  public abstract Tag CreateReferenceCopy();

  public TagCore TagCore { get; set; }

  public string TagName
  {
    get
    {
      return TagCore.GetExtendedName();
    }
  }

  public int RawIndexScore
  {
    get
    {
      return TagCore.Index;
    }
  }

  /// <summary>
  /// Scales the core index by 100, so index 3 scores 300; subclasses may override it.
  /// </summary>
  public virtual int AdjustedIndexScore
  {
    get
    {
      return TagCore.Index * 100;
    }
  }

  public virtual float Membership
  {
    get
    {
      return 1.0f;
    }
    set
    {
      throw new InvalidOperationException("Cannot set membership of non-MembershipTag tag");
    }
  }

  public virtual string Value
  {
    get
    {
      return String.Empty;
    }
    set
    {
      throw new InvalidOperationException("Cannot set value of non-ValueTag tag");
    }
  }

  public virtual TagRelationEnum TagRelation
  {
    get
    {
      return TagRelationEnum.Unknown;
    }
    set
    {
      throw new InvalidOperationException("Cannot set relation of non-RelationTag tag");
    }
  }

  public virtual int LinkID
  {
    get
    {
      return -1;
    }
    set
    {
      throw new InvalidOperationException("Cannot set link ID of non-LinkTag tag");
    }
  }

  public virtual TagFlavorEnum TagFlavor
  {
    get
    {
      return TagFlavorEnum.Normal;
    }
  }

  public bool IsSenseLabel
  {
    get
    {
      return TagCore.TagClass.FullName == "Label";
    }
  }

  /// <summary>
  /// Any flavor other than Normal counts as compound; the base class always reports Normal.
  /// </summary>
  public bool IsCompound
  {
    get
    {
      return TagFlavor != TagFlavorEnum.Normal;
    }
  }

  public string GetSimpleName()
  {
    return GetExtendedName(TagCore.DefaultParent, TagNameTypeEnum.Full);
  }

  public string GetExtendedName()
  {
    return GetExtendedName(null, TagNameTypeEnum.Full);
  }

  public virtual string GetExtendedName(TagCore? limitTagCore, TagNameTypeEnum nameType)
  {
    if (TagCore.ParentCount > 1)
    {
      return TagCore.GetCompositeName(limitTagCore, nameType) + "*";
    }
    else
    {
      return TagCore.GetCompositeName(limitTagCore, nameType);
    }
  }

  public string GetContextualExtendedName(TagCore parentTagCore)
  {
    return GetContextualExtendedName(parentTagCore, null, TagNameTypeEnum.Full);
  }

  /// <summary>
  /// With several parents the result is the given parent's composite name, a backslash, the core's
  /// own name and "*", e.g. Color\Red*. In that case limitTagCore is not used.
  /// </summary>
  public virtual string GetContextualExtendedName(TagCore parentTagCore, TagCore? limitTagCore, TagNameTypeEnum nameType)
  {
    string parentName = parentTagCore.GetCompositeName(nameType);
    if (TagCore.ParentCount > 1)
    {
      return string.Format("{0}\\{1}*", parentName, TagCore.Name);
    }
    else
    {
      return TagCore.GetCompositeName(limitTagCore, nameType);
    }
  }

  // Static methods

  public static string GetTagsDescription(Tag[] tags)
  {
    if (tags == null || tags.Length == 0)
    {
      return "<empty>";
    }

    bool first = true;
    StringBuilder sb = new StringBuilder();
    foreach (Tag tag in tags)
    {
      if (tag.TagCore != null)
      {
        if (first == true)
        {
          sb.Append(tag.TagName);
          first = false;
        }
        else
        {
          sb.AppendFormat(", {0}", tag.TagName);
        }
      }
    }
    return sb.ToString();
  }

  /// <summary>
  /// Same core is required. A Normal-flavored argument matches on core alone. Otherwise value,
  /// relation and membership must match, and link IDs are compared only when the argument's LinkID
  /// is 0 or more, because &amp;&amp; binds tighter than ||.
  /// </summary>
  public bool IsExactMatch(Tag tag)
  {
    if (this.TagCore != tag.TagCore)
    {
      return false;
    }

    if (tag.TagFlavor == TagFlavorEnum.Normal)
    {
      return true;
    }

    if (this.Value != tag.Value || this.TagRelation != tag.TagRelation || this.LinkID != tag.LinkID && tag.LinkID >= 0 || this.Membership != tag.Membership)
    {
      return false;
    }

    return true;
  }

}
