/*
 * Keeps a language model's tag hierarchy: the tag classes in TagClassList, TagDictionary mapping
 * composite names to cores (one core may sit under several names), and KeyDictionary mapping
 * numeric Index values to cores for keyed files. CreateTagCore splits a "Class:rest" name, finds
 * or creates the class, and then adds the rest as a tag under it. Lookups go through
 * TagDictionary. The static helpers treat Tag[] arrays as small sets; some change the passed array
 * in place and others return a new one, often null when it ends up empty. Tag definitions and
 * per-token tag arrays are written to and read from XML or binary. Reading keyed tags needs
 * KeyDictionary filled first, through the key loaders or ResetKeyDictionary, and
 * ResetHelperTagCores must run after the definitions change so the Cat, Generic and Link shortcuts
 * point at the current objects.
 */
using System.Globalization;
using System.Text;
using System.Xml;

namespace Brevity;

/// <summary>
/// Manages the complete tag hierarchy, lookup dictionaries, XML and binary serialization,
/// and provides factory and query methods for all tag types.
/// </summary>
public class TagBoss
{
  /// <summary>
  /// Substituted when SaveTagDefinitionsToBinary is given version 0.
  /// </summary>
  public const int CurrentFileVersion = 2;
  /// <summary>
  /// Initial capacity for both dictionaries; it only sizes them and is no limit.
  /// </summary>
  private const int TagCoreCapacity = 2000;
  public const string UnknownTagIndicator = "???";
  public const char Separator = '\\';

  /// <summary>
  /// Keyed by composite name. A core can appear under extra names; its primary entry is the one
  /// whose key equals its own GetCompositeName().
  /// </summary>
  public Dictionary<string, TagCore> TagDictionary { get; set; }
  /// <summary>
  /// Filled only through AddKey, which keeps the first core seen for a key.
  /// </summary>
  public Dictionary<int, TagCore> KeyDictionary { get; set; }
  public List<TagClass> TagClassList { get; set; }
  /// <summary>
  /// Set by ResetHelperTagCores from the names "Cat", "Generic" and "Link"; each stays null if its
  /// name is absent.
  /// </summary>
  public TagClass CategoryTagClass { get; set; }
  public TagClass GenericTagClass { get; set; }
  public TagCore LinkTagCore { get; set; }
  public bool UseReferences { get; set; }
  public LanguageModel ParentModel { get; set; }

  /// <summary>
  /// The helper shortcuts stay null until ResetHelperTagCores or one of the definition loaders
  /// runs.
  /// </summary>
  public TagBoss(LanguageModel model)
  {
    ParentModel = model;
    TagDictionary = new Dictionary<string, TagCore>(TagCoreCapacity);
    KeyDictionary = new Dictionary<int, TagCore>(TagCoreCapacity);
    TagClassList = [];
    UseReferences = false;
  }

  /// <summary>
  /// Assigns references, so both bosses then share the same dictionaries and class list, and edits
  /// through either one are seen by both. ParentModel and UseReferences are not copied. The helper
  /// shortcuts are re-resolved against the shared dictionary.
  /// </summary>
  public void CopyFromTagBoss(TagBoss sourceTagBoss)
  {
    TagDictionary = sourceTagBoss.TagDictionary;
    TagClassList = sourceTagBoss.TagClassList;
    KeyDictionary = sourceTagBoss.KeyDictionary;
    ResetHelperTagCores();
  }

  public void ResetHelperTagCores()
  {
    // GetTagClass returns the class of whatever core is registered under the name, so this is null
    // only when "Cat" is absent.
    CategoryTagClass = GetTagClass("Cat");
    GenericTagClass = GetTagClass("Generic");
    LinkTagCore = GetTagCore("Link");
  }

  /// <summary>
  /// Installs new collections rather than clearing the old ones, so a boss that shared them through
  /// CopyFromTagBoss keeps its data.
  /// </summary>
  public void Reset()
  {
    TagDictionary = new Dictionary<string, TagCore>(TagCoreCapacity);
    KeyDictionary = new Dictionary<int, TagCore>(TagCoreCapacity);
    TagClassList = [];
    CategoryTagClass = null;
    GenericTagClass = null;
    LinkTagCore = null;
  }

  /// <summary>
  /// Rebuilds only the name dictionary, by asking each class to re-add its entries; KeyDictionary
  /// is left as it is.
  /// </summary>
  public void ReinitializeDictionary()
  {
    TagDictionary = new Dictionary<string, TagCore>(TagCoreCapacity);
    foreach (var tagClass in TagClassList)
    {
      tagClass.AddAllDictionaryEntries();
    }
    ResetHelperTagCores();
  }

  /// <summary>
  /// The first registration under a name wins; a later core with the same name is ignored, not
  /// swapped in.
  /// </summary>
  public void AddTagCore(TagCore tagCore)
  {
    var name = tagCore.GetCompositeName();
    if (!TagDictionary.ContainsKey(name))
    {
      TagDictionary.Add(name, tagCore);
    }
  }

  /// <summary>
  /// Lets a core be registered under a name other than its own, which creates the secondary entries
  /// that GetTagCoreEnumeration and SaveKeysToXML skip.
  /// </summary>
  public void AddTagCore(string compositeName, TagCore tagCore)
  {
    if (!TagDictionary.ContainsKey(compositeName))
    {
      TagDictionary.Add(compositeName, tagCore);
    }
  }

  public bool HasTagCore(string compositeName)
  {
    return TagDictionary.ContainsKey(compositeName);
  }

  public TagClass GetTagClass(string compositeName)
  {
    return TagDictionary.TryGetValue(compositeName, out var value) ? value.TagClass : null;
  }

  public TagCore GetTagCore(string compositeName)
  {
    return TagDictionary.TryGetValue(compositeName, out var value) ? value : null;
  }

  /// <summary>
  /// Yields each core once, under its primary name only. This is a lazy iterator over the
  /// dictionary, so adding or removing entries while it is being enumerated makes the Dictionary
  /// enumerator throw.
  /// </summary>
  public IEnumerable<TagCore> GetTagCoreEnumeration()
  {
    foreach (var item in TagDictionary)
    {
      if (item.Key == item.Value.GetCompositeName())
      {
        yield return item.Value;
      }
    }
  }

  /// <summary>
  /// Throws if anything still references the core. Otherwise it deletes all descendants
  /// depth-first, unlinks the core from every parent's ChildList, and removes every TagDictionary
  /// key that points at it, including secondary names. KeyDictionary is left as it is.
  /// </summary>
  public void DeleteTagCore(TagCore tagCore)
  {
    if (tagCore.ReferenceCount > 0)
    {
      throw new Exception("Deleting tag with existing references...");
    }

    // first, try to delete any child tags...
    if (tagCore.HasChildren)
    {
      // Iterates a copy because each recursive call removes that child from this core's ChildList
      // while the loop is running.
      foreach (var childTagCore in new List<TagCore>(tagCore.ChildList))
      {
        DeleteTagCore(childTagCore);
      }
    }

    // next, remove link from parent
    if (tagCore.HasParent)
    {
      foreach (var parent in tagCore.ParentList)
      {
        if (parent.ChildCount > 0)
        {
          parent.ChildList.Remove(tagCore);
        }
      }
    }

    // finally, remove the key from the dictionary
    List<string> removeList = [];
    // Keys are collected first and removed afterwards, because removing from a Dictionary while
    // enumerating it throws.
    foreach (var item in TagDictionary)
    {
      if (item.Value == tagCore)
      {
        removeList.Add(item.Key);
      }
    }

    foreach (var item in removeList)
    {
      TagDictionary.Remove(item);
    }
  }

  /// <summary>
  /// The tag type only matters if the class has to be created; an existing class keeps its own
  /// type.
  /// </summary>
  public TagCore CreateTagCore(string compositeTagName)
  {
    return CreateTagCore(compositeTagName, TagTypeEnum.Generic);
  }

  public TagCore CreateTagCore(string compositeTagName, TagTypeEnum tagType)
  {
    return CreateTagCore(TagClassList, compositeTagName, tagType);
  }

  public TagCore CreateTagCore(string compositeTagName, TagCore tagCore)
  {
    return CreateTagCore(compositeTagName, tagCore, TagTypeEnum.Generic);
  }

  public TagCore CreateTagCore(string compositeTagName, TagCore tagCore, TagTypeEnum tagType)
  {
    return CreateTagCore(TagClassList, compositeTagName, tagCore, tagType);
  }

  public TagCore CreateTagCore(List<TagClass> tagClassList, string compositeTagName, TagTypeEnum defaultTagType)
  {
    return CreateTagCore(tagClassList, compositeTagName, null, defaultTagType);
  }

  /// <summary>
  /// Returns any core already registered under the full name. Otherwise it splits at the first
  /// colon: "Pos:Noun:Plural" gives class "Pos" and passes "Noun:Plural" to AddCompositeTag. A name
  /// with no colon is a class name, and the class itself is returned. A name that starts with ':'
  /// gives idx 0, so the whole string becomes the class name while the text after the colon is
  /// still added under it.
  /// </summary>
  public TagCore CreateTagCore(List<TagClass> tagClassList, string compositeTagName, TagCore tagCore, TagTypeEnum defaultTagType)
  {
    var existingTagCore = GetTagCore(compositeTagName);
    if (existingTagCore != null)
    {
      return existingTagCore;
    }

    // first, try to find existing tag class...
    var idx = compositeTagName.IndexOf(':');
    var tagClassName = idx > 0 ? compositeTagName.Substring(0, idx) : compositeTagName;
    // The class is looked up in the supplied list, which is not necessarily TagClassList.
    var tagClass = tagClassList.MatchesTargetName(tagClassName);
    // if it's not there, create it!
    if (tagClass == null)
    {
      // A new class gets the default tag type and Symbol focus. It is added both to the list and
      // to TagDictionary under its own composite name, so the next lookup finds it.
      tagClass = new TagClass(this)
      {
        Name = tagClassName,
        TagType = defaultTagType,
        TagFocus = TagFocusEnum.Symbol
      };
      tagClassList.Add(tagClass);
      AddTagCore(tagClass);
    }

    if (idx < 0)
    {
      return tagClass;
    }
    // now, create the tag...
    var tag = tagClass.AddCompositeTag(compositeTagName.Substring(idx + 1), tagCore);

    return tag;
  }

  /// <summary>
  /// Threads a running ordinal through the classes in list order. Each SetIndex returns the next
  /// free position, so indices run on across classes without restarting. KeyDictionary is not
  /// updated here; ResetKeyDictionary rebuilds it from the new Index values.
  /// </summary>
  public void ResetTagIndices()
  {
    var ordinalPosition = 0;
    foreach (var tagClass in TagClassList)
    {
      ordinalPosition = tagClass.SetIndex(ordinalPosition);
    }
  }

  /// <summary>
  /// Uses Array.IndexOf, which compares with Equals, and replaces only the first match, directly in
  /// the caller's array.
  /// </summary>
  public static bool ReplaceLiteralTag(Tag[] tags, Tag existingTag, Tag newTag)
  {
    if (tags == null || existingTag == null || newTag == null)
    {
      return false;
    }

    var idx = Array.IndexOf(tags, existingTag);
    if (idx < 0)
    {
      return false;
    }

    tags[idx] = newTag;
    return true;
  }

  /// <summary>
  /// Finds the first IsExactMatch tag and copies newTag's data into that existing object, so every
  /// holder of the old object sees the change. TagCore is always copied; other fields are copied
  /// only for the old tag's own kind.
  /// </summary>
  public static bool UpdateExactTag(Tag[] tags, Tag existingTag, Tag newTag)
  {
    if (tags == null || existingTag == null || newTag == null)
    {
      return false;
    }

    var oldTag = GetExactTagFromTag(tags, existingTag);
    if (oldTag == null)
    {
      return false;
    }

    oldTag.TagCore = newTag.TagCore;
    if (oldTag is RelationTag)
    {
      oldTag.TagRelation = newTag.TagRelation;
    }
    else if (oldTag is LinkTag)
    {
      oldTag.TagRelation = newTag.TagRelation;
      oldTag.LinkID = newTag.LinkID;
    }
    else if (oldTag is ValueTag)
    {
      oldTag.Value = newTag.Value;
    }
    else if (oldTag is MembershipTag)
    {
      oldTag.Membership = newTag.Membership;
    }

    return true;
  }

  /// <summary>
  /// Despite the list's name, it collects the tags to keep, those whose core IsMarked. The result
  /// is a new array, or null when no tag is marked.
  /// </summary>
  public static Tag[] RemoveUnmarkedTags(Tag[] tags)
  {
    if (tags == null)
    {
      return null;
    }

    List<Tag> removeList = [];
    foreach (var tag in tags)
    {
      if (tag.TagCore.IsMarked)
      {
        removeList.Add(tag);
      }
    }
    return removeList.Count == 0 ? null : removeList.ToArray();
  }

  /// <summary>
  /// Keeps tags with a negative LinkID or a primary-link relation. If every tag is kept, the same
  /// array instance is returned; if none is kept, null is returned; otherwise a new array is
  /// returned.
  /// </summary>
  public static Tag[] RemoveSecondaryLinkTags(Tag[] tags)
  {
    if (tags == null)
    {
      return null;
    }

    List<Tag> removeList = [];
    foreach (var tag in tags)
    {
      if (tag.LinkID < 0)
      {
        removeList.Add(tag);
      }
      else if (RelationTag.IsPrimaryLink(tag.TagRelation))
      {
        removeList.Add(tag);
      }
    }

    return removeList.Count == 0 ? null : removeList.Count == tags.Length ? tags : removeList.ToArray();
  }

  /// <summary>
  /// Each RelationTag slot in the caller's array becomes its bare TagCore, so the relation is lost.
  /// </summary>
  public static void CollapseRelationTags(Tag[] tags)
  {
    if (tags == null)
    {
      return;
    }

    foreach (var tag in tags)
    {
      for (var index = 0; index < tags.Length; index++)
      {
        if (tags[index] is RelationTag)
        {
          tags[index] = tags[index].TagCore;
        }
      }
    }
  }

  /// <summary>
  /// Set-like add using ==. Array.Resize allocates a new array, so callers must store the return
  /// value; a null array becomes a one-element array.
  /// </summary>
  public static Tag[] AddTag(Tag[] tags, Tag tag)
  {
    if (tags == null)
    {
      tags = new Tag[1];
      tags[0] = tag;
      return tags;
    }

    foreach (var innerTag in tags)
    {
      if (innerTag == tag)
      {
        return tags;
      }
    }

    Array.Resize(ref tags, tags.Length + 1);
    tags[^1] = tag;
    return tags;
  }

  /// <summary>
  /// Keeps at most one tag per class. With [Pos:Noun, Num:Plural], adding Pos:Verb replaces the
  /// first slot in place, giving [Pos:Verb, Num:Plural] in the same array. A tag from a new class
  /// is appended in a new array.
  /// </summary>
  public static Tag[] AddClassExclusiveTag(Tag[] tags, Tag tag)
  {
    if (tags == null)
    {
      tags = new Tag[1];
      tags[0] = tag;
      return tags;
    }

    for (var index = 0; index < tags.Length; index++)
    {
      if (tags[index] == tag)
      {
        return tags;
      }
      if (tags[index].TagCore.TagClass == tag.TagCore.TagClass)
      {
        tags[index] = tag;
        return tags;
      }
    }

    Array.Resize(ref tags, tags.Length + 1);
    tags[^1] = tag;
    return tags;
  }

  /// <summary>
  /// Same replace-or-append rule as AddClassExclusiveTag, but tags clash when their cores share a
  /// DefaultParent, so siblings displace each other.
  /// </summary>
  public static Tag[] AddParentExclusiveTag(Tag[] tags, Tag tag)
  {
    if (tags == null)
    {
      tags = new Tag[1];
      tags[0] = tag;
      return tags;
    }

    for (var index = 0; index < tags.Length; index++)
    {
      if (tags[index] == tag)
      {
        return tags;
      }

      if (tags[index].TagCore.DefaultParent == tag.TagCore.DefaultParent)
      {
        tags[index] = tag;
        return tags;
      }
    }

    Array.Resize(ref tags, tags.Length + 1);
    tags[^1] = tag;
    return tags;
  }

  /// <summary>
  /// Tags clash when they share a TagCore, so a new ValueTag replaces an older one for the same
  /// core in place.
  /// </summary>
  public static Tag[] AddSelfExclusiveTag(Tag[] tags, Tag tag)
  {
    if (tags == null)
    {
      tags = new Tag[1];
      tags[0] = tag;
      return tags;
    }

    for (var index = 0; index < tags.Length; index++)
    {
      if (tags[index] == tag)
      {
        return tags;
      }

      if (tags[index].TagCore == tag.TagCore)
      {
        tags[index] = tag;
        return tags;
      }
    }

    Array.Resize(ref tags, tags.Length + 1);
    tags[^1] = tag;
    return tags;
  }

  /// <summary>
  /// Compacts the non-matching tags into a scratch array. The same instance comes back if nothing
  /// matched, null if everything matched, and otherwise a trimmed copy. Null or empty input comes
  /// back unchanged, so an empty array stays empty rather than becoming null.
  /// </summary>
  public static Tag[] RemoveTagCore(Tag[] tags, TagCore tagCore)
  {
    if (tags == null || tags.Length == 0)
    {
      return tags;
    }

    Array temp = new Tag[tags.Length];
    var count = 0;
    for (var index = 0; index < tags.Length; index++)
    {
      if (tags[index].TagCore != tagCore)
      {
        temp.SetValue(tags[index], count++);
      }
    }
    if (count == tags.Length)
    {
      // nothing was removed...
      return tags;
    }

    Tag[] tempArray = null;
    if (count > 0)
    {
      tempArray = new Tag[count];
      Array.Copy(temp, tempArray, count);
    }
    return tempArray;
  }

  /// <summary>
  /// Same compaction as RemoveTagCore, dropping every tag whose core reports
  /// IsDescendantOf(tagCore).
  /// </summary>
  public static Tag[] RemoveTagCoreFamily(Tag[] tags, TagCore tagCore)
  {
    if (tags == null || tags.Length == 0)
    {
      return tags;
    }

    Array temp = new Tag[tags.Length];
    var count = 0;
    for (var index = 0; index < tags.Length; index++)
    {
      if (tags[index].TagCore.IsDescendantOf(tagCore) == false)
      {
        temp.SetValue(tags[index], count++);
      }
    }
    if (count == tags.Length)
    {
      // nothing was removed...
      return tags;
    }

    Tag[] tempArray = null;
    if (count > 0)
    {
      tempArray = new Tag[count];
      Array.Copy(temp, tempArray, count);
    }
    return tempArray;
  }

  /// <summary>
  /// Removes only the first exact match. A one-element array that matches becomes null rather than
  /// an empty array.
  /// </summary>
  public static Tag[] RemoveExactTag(Tag[] tags, Tag tag)
  {
    if (tags == null || tags.Length == 0)
    {
      return tags;
    }

    for (var index = 0; index < tags.Length; index++)
    {
      if (tags[index].IsExactMatch(tag))
      {
        // special check if array only has 1 tag...
        if (tags.Length == 1)
        {
          return null;
        }
        List<Tag> workspace = [.. tags];
        workspace.RemoveAt(index);
        return workspace.ToArray();
      }
    }
    return tags;
  }

  /// <summary>
  /// Unlike RemoveExactTag, removing the only element yields an empty array, not null. A length-1
  /// array with idx 0 leaves the workspace empty, and ToArray gives Tag[0].
  /// </summary>
  public static Tag[] RemoveLiteralTag(Tag[] tags, Tag tag)
  {
    if (tags == null || tags.Length == 0)
    {
      return tags;
    }

    var idx = Array.IndexOf(tags, tag);
    if (idx < 0)
    {
      return tags;
    }

    List<Tag> workspace = [.. tags];
    workspace.RemoveAt(idx);
    return workspace.ToArray();
  }

  /// <summary>
  /// Same compaction and return rules as RemoveTagCore, matching on the core's class.
  /// </summary>
  public static Tag[] RemoveTagClass(Tag[] tags, TagClass tagClass)
  {
    if (tags == null || tags.Length == 0)
    {
      return tags;
    }

    Array temp = new Tag[tags.Length];
    var count = 0;
    for (var index = 0; index < tags.Length; index++)
    {
      if (tags[index].TagCore.TagClass != tagClass)
      {
        temp.SetValue(tags[index], count++);
      }
    }
    if (count == tags.Length)
    {
      // nothing was removed...
      return tags;
    }

    Tag[] tempArray = null;
    if (count > 0)
    {
      tempArray = new Tag[count];
      Array.Copy(temp, tempArray, count);
    }
    return tempArray;
  }

  /// <summary>
  /// Gathers up a temp list of all tags matching the tagType
  /// </summary>
  public static List<Tag> GetTagListFromTagType(Tag[] tags, TagTypeEnum tagType)
  {
    // Never returns null; TagTypeEnum.Any matches every tag.
    List<Tag> items = [];
    if (tags == null)
    {
      return items;
    }

    foreach (var tag in tags)
    {
      if (tagType == TagTypeEnum.Any || tag.TagCore.TagClass.TagType == tagType)
      {
        items.Add(tag);
      }
    }
    return items;
  }

  /// <summary>
  /// Gathers up a temp list of all tagClasses matching the tagType
  /// </summary>
  public List<TagClass> GetTagClassListFromTagType(TagTypeEnum tagType)
  {
    List<TagClass> items = [];
    foreach (var tagClass in TagClassList)
    {
      if (tagClass.TagType == tagType || tagType == TagTypeEnum.Any)
      {
        items.Add(tagClass);
      }
    }
    return items;
  }

  /// <summary>
  /// Gathers up a temp list of all tags who are descendants of the given tagCore ancestor.
  /// </summary>
  public static List<Tag> GetTagListFromTagCoreAncestor(Tag[] tags, TagCore tagCoreAncestor)
  {
    List<Tag> items = [];
    if (tags == null)
    {
      return items;
    }

    foreach (var tag in tags)
    {
      if (tag.TagCore.IsDescendantOf(tagCoreAncestor))
      {
        items.Add(tag);
      }
    }
    return items;
  }

  /// <summary>
  /// Returns the first tag of the class in array order; GetTagListFromTagClass returns all of them.
  /// </summary>
  public static Tag GetTagFromTagClass(Tag[] tags, TagClass targetTagClass)
  {
    if (tags == null || tags.Length == 0)
    {
      return null;
    }

    foreach (var tag in tags)
    {
      if (tag.TagCore.TagClass == targetTagClass)
      {
        return tag;
      }
    }
    return null;
  }

  public static List<Tag> GetTagListFromTagClass(Tag[] tags, TagClass targetTagClass)
  {
    List<Tag> list = [];
    if (tags == null || tags.Length == 0)
    {
      return list;
    }

    foreach (var tag in tags)
    {
      if (tag.TagCore.TagClass == targetTagClass)
      {
        list.Add(tag);
      }
    }
    return list;
  }

  /// <summary>
  /// The one-element branch gives the same result as the loop and just skips the enumerator.
  /// </summary>
  public static Tag GetTagFromTagCore(Tag[] tags, TagCore targetTagCore)
  {
    if (tags == null || tags.Length == 0)
    {
      return null;
    }

    if (tags.Length == 1)
    {
      return tags[0].TagCore == targetTagCore ? tags[0] : null;
    }

    foreach (var tag in tags)
    {
      if (tag.TagCore == targetTagCore)
      {
        return tag;
      }
    }
    return null;
  }

  public static List<Tag> GetTagListFromTagCore(Tag[] tags, TagCore tagCore)
  {
    List<Tag> list = [];
    if (tags == null)
    {
      return list;
    }

    foreach (var tag in tags)
    {
      if (tag.TagCore == tagCore)
      {
        list.Add(tag);
      }
    }
    return list;
  }

  public static Tag GetTagFromTagCoreFamily(Tag[] tags, TagCore targetTagCore)
  {
    if (tags == null || tags.Length == 0)
    {
      return null;
    }

    if (tags.Length == 1)
    {
      return tags[0].TagCore.IsDescendantOf(targetTagCore) ? tags[0] : null;
    }

    foreach (var tag in tags)
    {
      if (tag.TagCore.IsDescendantOf(targetTagCore))
      {
        return tag;
      }
    }
    return null;
  }

  public static List<Tag> GetTagListFromTagCoreFamily(Tag[] tags, TagCore tagCore)
  {
    List<Tag> list = [];
    if (tags == null)
    {
      return list;
    }

    foreach (var tag in tags)
    {
      if (tag.TagCore.IsDescendantOf(tagCore))
      {
        list.Add(tag);
      }
    }
    return list;
  }

  /// <summary>
  /// IsExactMatch decides equality here, not reference identity; the first match wins.
  /// </summary>
  public static Tag GetExactTagFromTag(Tag[] tags, Tag targetTag)
  {
    if (tags == null)
    {
      return null;
    }

    foreach (var tag in tags)
    {
      if (tag.IsExactMatch(targetTag))
      {
        return tag;
      }
    }
    return null;
  }

  public static List<Tag> GetExactTagListFromTag(Tag[] tags, Tag targetTag)
  {
    List<Tag> list = [];
    if (tags == null)
    {
      return list;
    }

    foreach (var tag in tags)
    {
      if (tag.IsExactMatch(targetTag))
      {
        list.Add(tag);
      }
    }
    return list;
  }

  /// <summary>
  /// Normalization sorts the tags array and returns which may be helpful in making
  /// tag lists that have equivalent content look like they have identical sequence
  /// </summary>
  public static Tag[] NormalizeTags(Tag[] tags)
  {
    // First, in the caller's array, RelationTags whose relation is Unknown become their bare
    // cores. Cross-token LinkTags are then grouped by relation, and the remaining tags are sorted
    // with Token.CompareTagsForNormalization. Each group follows in ascending relation value and
    // keeps its original order. With [LinkA, X, LinkB, Y], where LinkB's relation value is below
    // LinkA's, the result is [sorted X,Y, LinkB, LinkA]. Only the branch with no such links sorts
    // the input array itself; the other branch returns a new array.
    if (tags == null)
    {
      return tags;
    }

    for (var index = 0; index < tags.Length; index++)
    {
      var tag = tags[index];
      if (tag is RelationTag && tag.TagRelation == TagRelationEnum.Unknown)
      {
        tags[index] = tag.TagCore;
      }
    }

    if (tags.Length < 2)
    {
      return tags;
    }

    // see if we've got dependent tags present...
    Dictionary<TagRelationEnum, List<Tag>> dependentTags = null;
    foreach (var tag in tags)
    {
      if (tag is LinkTag && RelationTag.IsCrossTokenLink(tag.TagRelation))
      {
        dependentTags ??= [];

        if (!dependentTags.TryGetValue(tag.TagRelation, out var value))
        {
          value = [];
          dependentTags[tag.TagRelation] = value;
        }
        value.Add(tag);
      }
    }

    // if there are no dependent tags, just do the sort and be done with it...
    if (dependentTags == null || dependentTags.Count == 0)
    {
      // sort the whole array...
      Array.Sort(tags, Token.CompareTagsForNormalization);
    }
    else
    {
      // separate out the excluded tags, sort them, push to head of list...
      List<Tag> orderedTags = [];
      foreach (var tag in tags)
      {
        // Leaves out exactly the link tags gathered into dependentTags, since a LinkTag is
        // excluded only when its relation is one of the collected keys.
        if (tag is not LinkTag || !dependentTags.ContainsKey(tag.TagRelation))
        {
          orderedTags.Add(tag);
        }
      }
      orderedTags.Sort(Token.CompareTagsForNormalization);
      // now, process in order...
      List<KeyValuePair<TagRelationEnum, List<Tag>>> unnamedList = [];
      foreach (var item in dependentTags)
      {
        unnamedList.Add(item);
      }
      // Dictionary enumeration order is not guaranteed, so the groups are ordered explicitly by
      // enum value to make the output repeatable.
      unnamedList.Sort((kvp1, kvp2) => kvp1.Key < kvp2.Key ? -1 : kvp1.Key > kvp2.Key ? 1 : 0);
      foreach (var item in unnamedList)
      {
        orderedTags.AddRange(item.Value);
      }
      tags = orderedTags.ToArray();
    }

    return tags;
  }

  /// <summary>
  /// The file is indented UTF-16 (Encoding.Unicode); disposing the writer through using flushes and
  /// closes it.
  /// </summary>
  public void SaveTagDefinitionsToXML(string tagPath, SerializationContext context)
  {
    var settings = new XmlWriterSettings
    {
      Indent = true,
      Encoding = Encoding.Unicode
    };

    using XmlWriter xw = XmlWriter.Create(tagPath, settings);
    SaveTagDefinitionsToXML(xw, context);
  }

  /// <summary>
  /// Sorting a copy by FullName makes the file order independent of TagClassList order without
  /// reordering the live list.
  /// </summary>
  public void SaveTagDefinitionsToXML(XmlWriter xw, SerializationContext context)
  {
    xw.WriteStartElement("Tags");
    List<TagClass> tagClassSet = [.. TagClassList];
    tagClassSet.Sort((tagClass1, tagClass2) => string.Compare(tagClass1.FullName, tagClass2.FullName));
    foreach (var tagClass in tagClassSet)
    {
      tagClass.SaveToXML(xw, context);
    }
    xw.WriteEndElement();
  }

  /// <summary>
  /// The strings use context.StringEncoding; closing the writer and the stream flushes the file.
  /// </summary>
  public void SaveTagDefinitionsToBinary(string tagPath, int version, SerializationContext context)
  {
    var fs = File.Create(tagPath);
    var bw = new BinaryWriter(fs, context.StringEncoding);
    SaveTagDefinitionsToBinary(bw, version, context);
    bw.Close();
    fs.Close();
  }

  /// <summary>
  /// Layout: an Int32 version, an Int32 class count, then each class's own record, sorted by
  /// FullName. Version 0 means CurrentFileVersion.
  /// </summary>
  public void SaveTagDefinitionsToBinary(BinaryWriter bw, int version, SerializationContext context)
  {
    if (version == 0)
    {
      version = CurrentFileVersion;
    }

    bw.Write(version);
    List<TagClass> tagClassSet = [.. TagClassList];
    tagClassSet.Sort((tagClass1, tagClass2) => string.Compare(tagClass1.FullName, tagClass2.FullName));
    bw.Write(tagClassSet.Count);
    foreach (var tagClass in tagClassSet)
    {
      tagClass.SaveToBinary(bw, version, context);
    }
  }

  public void LoadTagDefinitionsFromBinary(string tagPath, SerializationContext context)
  {
    using var fs = File.OpenRead(tagPath);
    using var br = new BinaryReader(fs);
    LoadTagDefinitionsFromBinary(br, context);
  }

  /// <summary>
  /// The existing class list is replaced only when the count is positive; a count of 0 leaves the
  /// current classes in place. Parent references are expanded in a second pass after every class
  /// has been read, and then the helper shortcuts are re-resolved.
  /// </summary>
  public void LoadTagDefinitionsFromBinary(BinaryReader br, SerializationContext context)
  {
    var version = br.ReadInt32();
    var count = br.ReadInt32();
    if (count > 0)
    {
      TagClassList = [];
    }

    for (var index = 0; index < count; index++)
    {
      TagClass tagClass = new(this);
      tagClass.LoadFromBinary(br, version, context);
      TagClassList.Add(tagClass);
    }
    foreach (var tagClass in TagClassList)
    {
      tagClass.ExpandParentReferences();
    }
    ResetHelperTagCores();
  }

  /// <summary>
  /// Reads the same header as the loader and moves the reader past each class record. The TagClass
  /// objects are thrown away, so nothing is added to this boss.
  /// </summary>
  public void SkipTagDefinitionsFromBinary(BinaryReader br)
  {
    var version = br.ReadInt32();
    var count = br.ReadInt32();
    for (var index = 0; index < count; index++)
    {
      TagClass tagClass = new(this);
      tagClass.SkipFromBinary(br, version);
    }
  }

  /// <summary>
  /// A missing file is not an error; the current definitions stay as they are.
  /// </summary>
  public void LoadTagDefinitionsFromXML(string tagPath, SerializationContext context)
  {
    if (!File.Exists(tagPath))
    {
      return;
    }

    XmlDocument db = new();
    db.Load(tagPath);
    LoadTagDefinitionsFromXML(db, context);
  }

  public void LoadTagDefinitionsFromXML(XmlDocument xmlDocument, SerializationContext context)
  {
    // Matches TagClass elements at any depth under the root Tags element; each one is handed to
    // TagClass.LoadFromXML together with this boss.
    var nodeSet = xmlDocument.SelectNodes("Tags//TagClass");
    foreach (XmlNode node in nodeSet)
    {
      TagClass.LoadFromXML(node, this, context);
    }
    ResetHelperTagCores();
  }

  /// <summary>
  /// Writes all enabled tags as one attribute, which is possible only when CombineTags and
  /// UseKeysForTags are both set and no enabled ValueTag value contains '|' or ','. Entries are
  /// joined by ',' and the parts of an entry by '|'. A plain core at Index 12, a ValueTag at Index
  /// 7 with value "abc" and a MembershipTag at Index 3 with 0.5 give "12,7|abc,3|0.5". Returns
  /// false when nothing was written.
  /// </summary>
  public static bool SaveTagsGroupToXMLAttribute(XmlWriter xw, Tag[] tags, SerializationContext context)
  {
    if (context.CombineTags && context.UseKeysForTags)
    {
      var allClear = true;
      foreach (var tag in tags)
      {
        if (tag.TagCore.IsDisabled == false && tag is ValueTag)
        {
          if (tag.Value.Contains('|') || tag.Value.Contains(','))
          {
            allClear = false;
            break;
          }
        }
      }

      if (allClear)
      {
        List<string> components = [];
        foreach (var tag in tags)
        {
          if (tag.TagCore.IsDisabled)
          {
            continue;
          }

          if (tag is TagCore)
          {
            components.Add(tag.TagCore.Index.ToString());
          }
          else if (tag is RelationTag)
          {
            components.Add(tag.TagCore.Index + "|" + tag.TagRelation);
          }
          else if (tag is LinkTag)
          {
            components.Add(tag.TagCore.Index + "|" + tag.TagRelation + "|" + tag.LinkID);
          }
          else if (tag is MembershipTag)
          {
            // The invariant culture keeps the decimal point as '.', which
            // LoadTagFromXMLAttributeComposite parses the same way.
            components.Add(tag.TagCore.Index + "|" + tag.Membership.ToString(CultureInfo.InvariantCulture));
          }
          else if (tag is ValueTag)
          {
            components.Add(tag.TagCore.Index + "|" + tag.Value);
          }
        }

        if (context.UseVerboseNames)
        {
          xw.WriteAttributeString("Tags", string.Join(",", components.ToArray()));
        }
        else
        {
          xw.WriteAttributeString("Ts", string.Join(",", components.ToArray()));
        }
        return true;
      }
    }

    return false;
  }

  /// <summary>
  /// Must be called while the owning element's start tag is still open, because the attribute form
  /// attaches to the current element. Otherwise each tag is written as a child element, wrapped in
  /// Tags/Ts when UseTagsElement is set.
  /// </summary>
  public static void SaveTagsGroupToXML(XmlWriter xw, Tag[] tags, SerializationContext context)
  {
    if (SaveTagsGroupToXMLAttribute(xw, tags, context))
    {
      return;
    }

    if (context.UseTagsElement)
    {
      if (context.UseVerboseNames)
      {
        xw.WriteStartElement("Tags");
      }
      else
      {
        xw.WriteStartElement("Ts");
      }

      SaveTagsToXML(xw, tags, context);
      xw.WriteEndElement();
    }
    else
    {
      SaveTagsToXML(xw, tags, context);
    }
  }

  public static void SaveTagsToXML(XmlWriter xw, Tag[] tags, SerializationContext context)
  {
    foreach (var tag in tags)
    {
      SaveTagToXML(xw, tag, context, null);
    }
  }

  public static void SaveTagToXML(XmlWriter xw, Tag tag, SerializationContext context)
  {
    SaveTagToXML(xw, tag, context, null);
  }

  /// <summary>
  /// Disabled tags are skipped. Verbose and short forms differ only in names: Tag/T, Key/K or
  /// Name/N, Value/V, Relation/R, ID and Member/M. An empty Value and a relation of None are
  /// omitted, so the reader falls back to "" and None.
  /// </summary>
  public static void SaveTagToXML(XmlWriter xw, Tag tag, SerializationContext context, string startElementName)
  {
    if (tag.TagCore.IsDisabled)
    {
      return;
    }

    if (context.UseVerboseNames)
    {
      if (!string.IsNullOrEmpty(startElementName))
      {
        xw.WriteStartElement(startElementName);
      }
      else
      {
        xw.WriteStartElement("Tag");
      }

      if (context.UseKeysForTags)
      {
        xw.WriteAttributeString("Key", tag.TagCore.Index.ToString());
      }
      else
      {
        xw.WriteAttributeString("Name", tag.TagCore.GetCompositeName());
      }

      if (tag is ValueTag)
      {
        if (!string.IsNullOrEmpty(tag.Value))
        {
          xw.WriteAttributeString("Value", tag.Value.ToString());
        }
      }
      else if (tag is RelationTag)
      {
        if (tag.TagRelation != TagRelationEnum.None)
        {
          xw.WriteAttributeString("Relation", tag.TagRelation.ToString());
        }
      }
      else if (tag is LinkTag)
      {
        xw.WriteAttributeString("Relation", tag.TagRelation.ToString());
        xw.WriteAttributeString("ID", tag.LinkID.ToString());
      }
      else if (tag is MembershipTag)
      {
        xw.WriteAttributeString("Member", tag.Membership.ToString());
      }

      xw.WriteEndElement();
    }
    else
    {
      if (!string.IsNullOrEmpty(startElementName))
      {
        xw.WriteStartElement(startElementName);
      }
      else
      {
        xw.WriteStartElement("T");
      }

      if (context.UseKeysForTags)
      {
        xw.WriteAttributeString("K", tag.TagCore.Index.ToString());
      }
      else
      {
        xw.WriteAttributeString("N", tag.TagCore.GetCompositeName());
      }

      if (tag is ValueTag)
      {
        if (!string.IsNullOrEmpty(tag.Value))
        {
          xw.WriteAttributeString("V", tag.Value.ToString());
        }
      }
      else if (tag is RelationTag)
      {
        if (tag.TagRelation != TagRelationEnum.None)
        {
          xw.WriteAttributeString("R", tag.TagRelation.ToString());
        }
      }
      else if (tag is LinkTag)
      {
        xw.WriteAttributeString("R", tag.TagRelation.ToString());
        xw.WriteAttributeString("ID", tag.LinkID.ToString());
      }
      else if (tag is MembershipTag)
      {
        xw.WriteAttributeString("M", tag.Membership.ToString());
      }
      xw.WriteEndElement();
    }
  }

  /// <summary>
  /// Expects the reader on the container element. It reads the container's attributes and then the
  /// child Tag/T elements. Key attributes need KeyDictionary already filled and throw on an unknown
  /// key; Name attributes create any missing class or tag with the given type. A Tag element with
  /// neither Key nor Name leaves tagCore null and fails at the SupportsCompound check.
  /// </summary>
  public Tag[] LoadTagsFromXML(XmlTextReader xr, TagTypeEnum tagType, SerializationContext context)
  {
    var value = "";
    var TagRelation = TagRelationEnum.None;
    var membership = 0.0f;
    var linkID = 0;
    List<TagClass> tagClassList = TagClassList;
    var capacity = 5;
    List<Tag> list = new(capacity);

    while (xr.MoveToNextAttribute())
    {
      var nodeName = xr.Name;
      if (nodeName == "Count" || nodeName == "C")
      {
        Convert.ToInt32(xr.Value);
      }
    }
    while (xr.Read())
    {
      switch (xr.NodeType)
      {
        case System.Xml.XmlNodeType.Element:
          {
            var nodeName = xr.Name;
            if (nodeName == "Tag" || nodeName == "T")
            {
              Tag tag = null;
              TagCore tagCore = null;
              // Reset for each element so that a Value, Relation, ID or Member from one tag does
              // not carry over to the next.
              value = "";
              TagRelation = TagRelationEnum.None;
              membership = 0;
              linkID = 0;
              while (xr.MoveToNextAttribute())
              {
                var attribName = xr.Name;
                switch (attribName)
                {
                  case "Key":
                  case "K":
                    tagCore = GetTagCoreByKey(Convert.ToInt32(xr.Value)) ?? throw new Exception("Unknown Tag Key: " + xr.Value);
                    tag = tagCore;
                    break;
                  case "Name":
                  case "N":
                    if (context != null && context.UseRigorousTagChecks && GetTagCore(xr.Value) == null)
                    {
                      Console.WriteLine("Unknown Tag: " + xr.Value);
                    }
                    tagCore = CreateTagCore(tagClassList, xr.Value, tagType);
                    tag = tagCore;
                    break;
                  case "Value":
                  case "V":
                    value = xr.Value;
                    break;
                  case "Relation":
                  case "R":
                    TagRelation = (TagRelationEnum)Enum.Parse(typeof(TagRelationEnum), xr.Value);
                    break;
                  case "ID":
                    linkID = Convert.ToInt32(xr.Value);
                    break;
                  case "Member":
                  case "M":
                    membership = Convert.ToSingle(xr.Value);
                    break;
                }
              }

              // For compound classes, the class's first supported capability, checked as value,
              // relation, link and then membership, picks the wrapper type. Other classes keep the
              // bare core.
              if (tagCore.TagClass.SupportsCompound)
              {
                if (tagCore.TagClass.SupportsValue)
                {
                  tag = new ValueTag(tagCore, value);
                }
                else if (tagCore.TagClass.SupportsRelation)
                {
                  tag = new RelationTag(tagCore, TagRelation);
                }
                else if (tagCore.TagClass.SupportsLink)
                {
                  tag = new LinkTag(tagCore, linkID, TagRelation);
                }
                else if (tagCore.TagClass.SupportsMembership)
                {
                  tag = new MembershipTag(tagCore, membership);
                }
              }

              list.Add(tag);
            }
          }
          break;
        // Tags are written as empty elements, for which XmlReader reports no EndElement, so the
        // first EndElement met is the container's own end and closes the list.
        case System.Xml.XmlNodeType.EndElement:
          {
            return list.ToArray();
          }
      }
    }

    return list.ToArray();
  }

  /// <summary>
  /// Builds one tag from the current element's attributes using the same rules as LoadTagsFromXML;
  /// the reader is not moved past the element.
  /// </summary>
  public Tag LoadTagFromXML(XmlTextReader xr, TagTypeEnum tagType, SerializationContext context)
  {
    var value = "";
    var TagRelation = TagRelationEnum.None;
    var membership = 0.0f;
    var linkID = 0;
    Tag tag = null;
    TagCore tagCore = null;

    while (xr.MoveToNextAttribute())
    {
      var attribName = xr.Name;
      switch (attribName)
      {
        case "Key":
        case "K":
          tagCore = GetTagCoreByKey(Convert.ToInt32(xr.Value)) ?? throw new Exception("Unknown Tag Key: " + xr.Value);
          tag = tagCore;
          break;
        case "Name":
        case "N":
          if (context != null && context.UseRigorousTagChecks && GetTagCore(xr.Value) == null)
          {
            Console.WriteLine("Unknown Tag: " + xr.Value);
          }
          tagCore = CreateTagCore(TagClassList, xr.Value, tagType);
          tag = tagCore;
          break;
        case "Value":
        case "V":
          value = xr.Value;
          break;
        case "Relation":
        case "R":
          TagRelation = (TagRelationEnum)Enum.Parse(typeof(TagRelationEnum), xr.Value);
          break;
        case "ID":
          linkID = Convert.ToInt32(xr.Value);
          break;
        case "Member":
        case "M":
          membership = Convert.ToSingle(xr.Value);
          break;
      }
    }

    if (tagCore.TagClass.SupportsCompound)
    {
      if (tagCore.TagClass.SupportsValue)
      {
        tag = new ValueTag(tagCore, value);
      }
      else if (tagCore.TagClass.SupportsRelation)
      {
        tag = new RelationTag(tagCore, TagRelation);
      }
      else if (tagCore.TagClass.SupportsLink)
      {
        tag = new LinkTag(tagCore, linkID, TagRelation);
      }
      else if (tagCore.TagClass.SupportsMembership)
      {
        tag = new MembershipTag(tagCore, membership);
      }
    }

    return tag;
  }

  /// <summary>
  /// Parses one comma-separated entry of the attribute form, split on '|'. "40" returns core 40
  /// itself. Otherwise the class's capability, not the number of parts, decides how to read the
  /// rest; link entries need a third part for the ID. Returns null if the class supports none of
  /// the four kinds.
  /// </summary>
  public Tag LoadTagFromXMLAttributeComposite(string composite, TagTypeEnum tagType, SerializationContext context)
  {
    var partSet = composite.Split('|');
    var tagCore = GetTagCoreByKey(Convert.ToInt32(partSet[0])) ?? throw new Exception("Unknown Tag Key: " + partSet[0]);
    if (partSet.Length == 1)
    {
      return tagCore;
    }

    if (tagCore.TagClass.SupportsValue)
    {
      var value = partSet[1];
      return new ValueTag(tagCore, value);
    }
    else if (tagCore.TagClass.SupportsRelation)
    {
      var tagRelation = (TagRelationEnum)Enum.Parse(typeof(TagRelationEnum), partSet[1]);
      return new RelationTag(tagCore, tagRelation);
    }
    else if (tagCore.TagClass.SupportsLink)
    {
      var tagRelation = (TagRelationEnum)Enum.Parse(typeof(TagRelationEnum), partSet[1]);
      var linkID = Convert.ToInt32(partSet[2]);
      return new LinkTag(tagCore, linkID, tagRelation);
    }
    else if (tagCore.TagClass.SupportsMembership)
    {
      var membership = Convert.ToSingle(partSet[1], CultureInfo.InvariantCulture);
      return new MembershipTag(tagCore, membership);
    }

    return null;
  }

  /// <summary>
  /// Writes an Int16 count of enabled tags, 0 for null, empty or all-disabled input, and then each
  /// tag as its Int16 Index or its composite name. From version 7 a flavor byte precedes the data;
  /// earlier versions write only the data and leave the reader to infer the kind from the tag
  /// class. Counts and indices are cast to short, so values above 32767 do not read back as
  /// written.
  /// </summary>
  public static void SaveTagsToBinary(BinaryWriter bw, int version, Tag[] tags, SerializationContext context)
  {
    if (tags == null || tags.Length == 0)
    {
      bw.Write((short)0);
      return;
    }

    var count = 0;
    foreach (var tag in tags)
    {
      if (!tag.TagCore.IsDisabled)
      {
        count += 1;
      }
    }

    // note: zero, while technically an array of length 0, is not the same as null on reload...
    if (count == 0)
    {
      bw.Write((short)0);
      return;
    }

    bw.Write((short)count);
    foreach (var tag in tags)
    {
      if (!tag.TagCore.IsDisabled)
      {
        if (context.UseKeysForTags)
        {
          bw.Write((short)tag.TagCore.Index);
        }
        else
        {
          bw.Write(tag.TagCore.GetCompositeName());
        }

        if (version >= 7)
        {
          // version 7+ writes a flavor byte before tag data
          if (tag is ValueTag)
          {
            bw.Write((byte)TagFlavorEnum.Value);
            bw.Write(tag.Value);
          }
          else if (tag is RelationTag)
          {
            bw.Write((byte)TagFlavorEnum.Relation);
            bw.Write((byte)tag.TagRelation);
          }
          else if (tag is LinkTag)
          {
            bw.Write((byte)TagFlavorEnum.Link);
            bw.Write((byte)tag.TagRelation);
            bw.Write(tag.LinkID);
          }
          else if (tag is MembershipTag)
          {
            bw.Write((byte)TagFlavorEnum.Membership);
            bw.Write(tag.Membership);
          }
          else
          {
            bw.Write((byte)TagFlavorEnum.Normal);
          }
        }
        else
        {
          // v6 and earlier: data only, no flavor byte
          if (tag is ValueTag)
          {
            bw.Write(tag.Value);
          }
          else if (tag is RelationTag)
          {
            bw.Write(tag.TagRelation.ToString());
          }
          else if (tag is LinkTag)
          {
            bw.Write(tag.TagRelation.ToString());
            bw.Write(tag.LinkID);
          }
          else if (tag is MembershipTag)
          {
            bw.Write(tag.Membership);
          }
        }
      }
    }
  }

  /// <summary>
  /// The version must be the one used for writing, because it is not stored with the array. A count
  /// of 0 returns null, so an empty array and a null array both come back as null. By name, unknown
  /// tags are created and marked IsEditable. In version 7+, a flavor byte outside the five handled
  /// values leaves that slot null.
  /// </summary>
  public Tag[] LoadTagsFromBinary(BinaryReader br, int version, SerializationContext context)
  {
    var count = br.ReadInt16();
    if (count == 0)
    {
      return null;
    }

    Tag[] tags = new Tag[count];
    for (var index = 0; index < count; index++)
    {
      TagCore tagCore;
      if (context.UseKeysForTags)
      {
        var key = br.ReadInt16();
        tagCore = GetTagCoreByKey(key);
      }
      else
      {
        var tagPath = br.ReadString();
        tagCore = GetTagCore(tagPath);
        if (tagCore == null)
        {
          if (context.UseRigorousTagChecks)
          {
            Console.WriteLine(string.Format("Unknown Tag: {0}", tagPath));
          }

          tagCore = CreateTagCore(tagPath);
          tagCore.IsEditable = true;
        }
      }

      if (version >= 7)
      {
        // version 7+ reads a flavor byte to determine tag type
        var flavor = (TagFlavorEnum)br.ReadByte();
        if (flavor == TagFlavorEnum.Normal)
        {
          tags[index] = tagCore;
        }
        else if (flavor == TagFlavorEnum.Value)
        {
          var value = br.ReadString();
          tags[index] = new ValueTag(tagCore, value);
        }
        else if (flavor == TagFlavorEnum.Relation)
        {
          var relation = (TagRelationEnum)br.ReadByte();
          tags[index] = new RelationTag(tagCore, relation);
        }
        else if (flavor == TagFlavorEnum.Link)
        {
          var relation = (TagRelationEnum)br.ReadByte();
          var linkID = br.ReadInt32();
          tags[index] = new LinkTag(tagCore, linkID, relation);
        }
        else if (flavor == TagFlavorEnum.Membership)
        {
          var membership = br.ReadSingle();
          tags[index] = new MembershipTag(tagCore, membership);
        }
      }
      else
      {
        // v6 and earlier: tag class determines what data to read
        if (tagCore.TagClass.SupportsValue)
        {
          var value = br.ReadString();
          tags[index] = new ValueTag(tagCore, value);
        }
        else if (tagCore.TagClass.SupportsRelation)
        {
          var relationString = br.ReadString();
          var relation = (TagRelationEnum)Enum.Parse(typeof(TagRelationEnum), relationString);
          tags[index] = new RelationTag(tagCore, relation);
        }
        else if (tagCore.TagClass.SupportsLink)
        {
          var relationString = br.ReadString();
          var relation = (TagRelationEnum)Enum.Parse(typeof(TagRelationEnum), relationString);
          var linkID = br.ReadInt32();
          tags[index] = new LinkTag(tagCore, linkID, relation);
        }
        else if (tagCore.TagClass.SupportsMembership)
        {
          var membership = br.ReadSingle();
          tags[index] = new MembershipTag(tagCore, membership);
        }
        else
        {
          tags[index] = tagCore;
        }
      }
    }

    return tags;
  }

  /// <summary>
  /// Secondary names are skipped only for cores with more than one parent. Entries are sorted by
  /// Index and then by name, so two names sharing Index 5 appear in name order.
  /// </summary>
  public void SaveKeysToXML(XmlWriter xw, SerializationContext context)
  {
    List<KeyValuePair<string, TagCore>> dropList = [];
    foreach (var item in TagDictionary)
    {
      if (item.Value.ParentCount > 1 && item.Key != item.Value.GetCompositeName())
      {
        // this is a secondary reference to the key, skip it...
        continue;
      }

      dropList.Add(item);
    }

    // sort by keys and tags within equal tag alternates...
    dropList.Sort((kvp1, kvp2) => kvp1.Value.Index < kvp2.Value.Index ? -1 : kvp1.Value.Index > kvp2.Value.Index ? 1 : string.Compare(kvp1.Key, kvp2.Key));
    foreach (var item in dropList)
    {
      if (context.UseVerboseNames)
      {
        xw.WriteStartElement("Lookup");
        xw.WriteAttributeString("Key", item.Value.Index.ToString());
        xw.WriteAttributeString("TagCore", item.Key);
      }
      else
      {
        xw.WriteStartElement("L");
        xw.WriteAttributeString("K", item.Value.Index.ToString());
        xw.WriteAttributeString("T", item.Key);
      }
      xw.WriteEndElement();
    }
  }

  /// <summary>
  /// The name must already be in TagDictionary, so tag definitions have to be loaded before keys. A
  /// negative or missing key, or an unknown name, is ignored, and a duplicate key keeps its first
  /// core.
  /// </summary>
  public void LoadKeyFromXML(XmlReader xr)
  {
    var key = -1;
    TagCore tagCore = null;
    while (xr.MoveToNextAttribute())
    {
      var attribName = xr.Name;
      switch (attribName)
      {
        case "Key":
        case "K":
          key = Convert.ToInt32(xr.Value);
          break;
        case "TagCore":
        case "T":
          tagCore = GetTagCore(xr.Value);
          break;
      }
    }

    if (key < 0 || tagCore == null)
    {
      return;
    }

    AddKey(key, tagCore);
  }

  /// <summary>
  /// Unlike SaveKeysToXML, this writes every dictionary entry, secondary names included. Layout: an
  /// Int32 count, then an Int32 Index and a string name for each entry.
  /// </summary>
  public void SaveKeysToBinary(BinaryWriter bw, int version)
  {
    bw.Write(TagDictionary.Count);
    foreach (var item in TagDictionary)
    {
      bw.Write(item.Value.Index);
      bw.Write(item.Key);
    }
  }

  public void LoadKeysFromBinary(BinaryReader br, int version)
  {
    var count = br.ReadInt32();
    for (var index = 0; index < count; index++)
    {
      LoadKeyFromBinary(br, version);
    }
  }

  /// <summary>
  /// Applies the same skip rules as LoadKeyFromXML; the name must already be defined.
  /// </summary>
  public void LoadKeyFromBinary(BinaryReader br, int version)
  {
    var key = br.ReadInt32();
    var tagPath = br.ReadString();
    var tagCore = GetTagCore(tagPath);

    if (key < 0 || tagCore == null)
    {
      return;
    }

    AddKey(key, tagCore);
  }

  public void ClearKeyDictionary()
  {
    KeyDictionary.Clear();
  }

  /// <summary>
  /// Rebuilds keys from the current Index values. A core listed under several names yields the same
  /// key repeatedly, and AddKey keeps the first. If two different cores share an Index, the one
  /// enumerated first wins.
  /// </summary>
  public void ResetKeyDictionary()
  {
    ClearKeyDictionary();
    foreach (var item in TagDictionary)
    {
      AddKey(item.Value.Index, item.Value);
    }
  }

  public void AddKey(int key, TagCore tagCore)
  {
    if (!KeyDictionary.ContainsKey(key))
    {
      KeyDictionary.Add(key, tagCore);
    }
  }

  public TagCore GetTagCoreByKey(int key)
  {
    return KeyDictionary.TryGetValue(key, out var value) ? value : null;
  }

  public TagCore GetTagCoreByIndex(int index)
  {
    return GetTagCoreByKey(index);
  }

  public static string GetInterestingTagSummary(Token token)
  {
    return GetTagSummary(token, true, false);
  }

  /// <summary>
  /// Joins the extended names with CRLF, with no trailing newline. With skipUninterestingTags,
  /// classes not marked IsInteresting are left out, which can return "" even when the token has
  /// tags.
  /// </summary>
  public static string GetTagSummary(Token token, bool skipUninterestingTags, bool reportIfEmpty)
  {
    if (token.Tags == null || token.Tags.Length == 0)
    {
      if (reportIfEmpty)
      {
        return "<no tags>";
      }
      return "";
    }

    StringBuilder sb = new();
    var first = true;
    foreach (var tag in token.Tags)
    {
      if (skipUninterestingTags && tag.TagCore.TagClass.IsInteresting == false)
      {
        continue;
      }

      if (first)
      {
        first = false;
      }
      else
      {
        sb.Append("\r\n");
      }

      sb.Append(tag.GetExtendedName());
    }
    return sb.ToString();
  }

  /// <summary>
  /// A class has no siblings by this rule, so the list is empty. With several parents, the children
  /// of all parents are merged and duplicates dropped; with one parent, DefaultParent's ChildList
  /// is used as it is.
  /// </summary>
  public static List<TagCore> GetSiblingTagCoreList(TagCore tagCore, bool includeSelf)
  {
    List<TagCore> list = [];

    // don't return any classes, those aren't allowed...
    if (tagCore is TagClass)
    {
      return list;
    }

    if (tagCore.ParentCount > 1)
    {
      foreach (var parentTagCore in tagCore.ParentList)
      {
        foreach (var siblingTagCore in parentTagCore.ChildList)
        {
          if (!includeSelf && siblingTagCore == tagCore)
          {
            continue;
          }

          if (!list.Contains(siblingTagCore))
          {
            list.Add(siblingTagCore);
          }
        }
      }
    }
    else
    {
      foreach (var siblingTagCore in tagCore.DefaultParent.ChildList)
      {
        if (!includeSelf && siblingTagCore == tagCore)
        {
          continue;
        }
        list.Add(siblingTagCore);
      }
    }

    return list;
  }

  /// <summary>
  /// Reads tab-separated lines. Column 0 is a core's GUID in "D" format and column 3 is the full
  /// name, with one pair of surrounding double quotes removed: a column 3 of "Noun" in quotes gives
  /// Noun. Empty lines, lines starting with '#' and unknown GUIDs are skipped. A known GUID on a
  /// line with fewer than four columns throws IndexOutOfRangeException.
  /// </summary>
  public void LoadTagFullNames(string isoLanguageName, string path)
  {
    if (!File.Exists(path))
    {
      return;
    }

    // load guid dictionary...
    Dictionary<string, TagCore> coreTable = [];
    foreach (var item in TagDictionary)
    {
      // A core registered under several names is stored again under the same GUID, which makes no
      // difference.
      coreTable[item.Value.GUID.ToString("D")] = item.Value;
    }

    // then walk through the full name list and apply it to the hierarchy...
    using var sr = File.OpenText(path);
    while (sr.ReadLine() is string input)
    {
      if (input.Length == 0)
      {
        continue;
      }

      if (input[0] == '#') // comment...
      {
        continue;
      }

      var data = input.Split('\t');
      if (coreTable.TryGetValue(data[0], out var tagCore))
      {
        if (data[3].StartsWith('"') && data[3].EndsWith('"'))
        {
          tagCore.AddFullName(data[3][1..^1], isoLanguageName);
        }
        else
        {
          tagCore.AddFullName(data[3], isoLanguageName);
        }
      }
    }
  }

  /// <summary>
  /// Visits each core once. It clears BriefName and ShortName and sorts the parent list of every
  /// multi-parent core by FullName, so parent order no longer depends on load order.
  /// </summary>
  public void Normalize()
  {
    foreach (var tagCore in GetTagCoreEnumeration())
    {
      tagCore.BriefName = null;
      tagCore.ShortName = null;

      if (tagCore.ParentCount >= 2)
      {
        tagCore.ParentList.Sort((tagCore1, tagCore2) => string.Compare(tagCore1.FullName, tagCore2.FullName));
      }
    }
  }

  /// <summary>
  /// Null or empty input gives null; otherwise the result has the same length and order as the
  /// input.
  /// </summary>
  public Tag[] ConvertToLocalTags(Tag[] foreignTags)
  {
    if (foreignTags == null || foreignTags.Length == 0)
    {
      return null;
    }

    List<Tag> list = new(foreignTags.Length);
    foreach (var tag in foreignTags)
    {
      var localTag = ConvertToLocalTag(tag);
      list.Add(localTag);
    }

    return list.ToArray();
  }

  /// <summary>
  /// Matches by composite name in this boss and rebuilds the wrapper around the local core, keeping
  /// the relation, link ID, value or membership. If the name is not found here, the foreign tag is
  /// returned unchanged after a console message.
  /// </summary>
  public Tag ConvertToLocalTag(Tag foreignTag)
  {
    var localTag = GetTagCore(foreignTag.TagCore.GetCompositeName());
    if (localTag == null)
    {
      Console.WriteLine("Unable to find tag core " + foreignTag.TagCore.GetCompositeName());
      return foreignTag;
    }
    if (foreignTag is RelationTag)
    {
      return new RelationTag(localTag, foreignTag.TagRelation);
    }
    else if (foreignTag is LinkTag)
    {
      return new LinkTag(localTag, foreignTag.LinkID, foreignTag.TagRelation);
    }
    else if (foreignTag is ValueTag)
    {
      return new ValueTag(localTag, foreignTag.Value);
    }
    else if (foreignTag is MembershipTag)
    {
      return new MembershipTag(localTag, foreignTag.Membership);
    }

    return localTag;
  }
}
