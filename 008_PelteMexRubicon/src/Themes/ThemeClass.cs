/*
 * Organizes a theme class's subclasses into a three-level lookup: one Group per ThemeSubClassGroup
 * value, SubGroups keyed by id within a group, and ThemeSubClass entries keyed by id within a sub
 * group. AddSubClass files each subclass under the group, sub group and subclass parts of its
 * ThemeSubClassId. GetSubClass walks the same path with fallbacks and ends at a per-class default
 * subclass, which the Draw overloads then render. Classes that support style sets skip their own
 * Generic group, because GroupCollection hands back the owning Theme's shared SubClassGroup, so
 * they all see the same generic property subclasses. UpdateCurVal cascades down every level.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Collections.Generic;

using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes
{
/// <summary>
/// Theme class whose Generic group is the theme's shared property group, because the flag set in
/// this constructor is checked by GroupCollection's indexer.
/// </summary>
public class ThemeClassWithStyleSet : ThemeClass
{
  public ThemeClassWithStyleSet(Theme theme, Type objectType, string name)
    : base(theme, objectType, name)
  {
    _supportsStyleSet = true;
  }
}

public abstract class ThemeClass : IThemeClass
{
  protected Theme _theme;
  protected Type _objectType;
  protected string _name;
  /// <summary>
  /// When true, Generic lookups through Groups go to Theme.SubClassGroup instead of this class's
  /// own Group.
  /// </summary>
  protected bool _supportsStyleSet;
  
  /// <summary>
  /// One entry per ThemeSubClassGroup value, positioned by the enum's integer value.
  /// </summary>
  protected List<Group> _groupList;
  protected GroupCollection _groups;
  /// <summary>
  /// Returned by GetSubClass when no subclass matches, so the base lookup never yields null.
  /// </summary>
  protected DfltSubClass _dfltSubClass;
  protected List<ThemePart> _partList;
  protected ThemeIndexCollection<ThemePart> _parts;

  ITheme IThemeClass.Theme
  {
    get { return _theme; }
  }

  IThemeIndexCollection<IThemePart> IThemeClass.Parts
  {
    get { return _parts; }
  }

  IThemeSubClass IThemeClass.GetSubClass(ThemeSubClassId id)
  {
    return GetSubClass(id);
  }

  public Theme Theme
  {
    get { return _theme; }
  }

  public Type ObjectType
  {
    get { return _objectType; }
  }

  public string Name
  {
    get { return _name; }
  }

  public bool SupportsStyleSet
  {
    get { return _supportsStyleSet; }
  }

  public GroupCollection Groups
  {
    get { return _groups; }
  }

  public ThemeIndexCollection<ThemePart> Parts
  {
    get { return _parts; }
  }

  public class Group
  {
    private ThemeClass _owner;
    protected Dictionary<int, SubGroup> _subGroupList;
    protected SubGroupCollection _subGroups;

    public SubGroupCollection SubGroups
    {
      get { return _subGroups; }
    }

    private Group()
    {
    }

    internal Group(ThemeClass owner)
    {
      _owner = owner;
      _subGroupList = new Dictionary<int, SubGroup>();
      _subGroups = new SubGroupCollection(this);
    }

    internal void UpdateCurVal()
    {
      foreach (KeyValuePair<int, SubGroup> pair in _subGroupList)
      {
        pair.Value.UpdateCurVal();
      }
    }

    public class SubGroupCollection
    {
      private Group _owner;

      private SubGroupCollection()
      {
      }

      internal SubGroupCollection(Group owner)
      {
        _owner = owner;
      }

      public int Count
      {
        get { return _owner._subGroupList.Count; }
      }

      public IEnumerator GetEnumerator()
      {
        return _owner._subGroupList.Values.GetEnumerator();
      }

      public bool Exists(int subGroupId)
      {
        return _owner._subGroupList.ContainsKey(subGroupId);
      }

      /// <summary>
      /// Falls back to sub group 0 when the id is missing, so callers that must know whether an id
      /// is present use Exists. For example, asking for 3 with only 0 and 1 stored returns sub
      /// group 0, and with neither 3 nor 0 stored it returns null.
      /// </summary>
      public SubGroup this[int subGroupId]
      {
        get
        {
          SubGroup subGroup;
          if (_owner._subGroupList.TryGetValue(subGroupId, out subGroup))
          {
            return subGroup;
          }
          else if (_owner._subGroupList.TryGetValue(0, out subGroup))
          {
            return subGroup;
          }
          else
          {
            return null;
          }
        }
      }
      
      internal void Add(int subGroupId, SubGroup subGroup)
      {
        _owner._subGroupList.Add(subGroupId, subGroup);
      }
    }
  }

  public class SubGroup
  {
    private Group _owner;
    private Dictionary<int, ThemeSubClass> _subClassList;
    protected SubClassCollection _subClasses;
    /// <summary>
    /// Set only when the sub group is created; PropClass passes true for the sub groups it builds.
    /// </summary>
    protected bool _displayGroup;

    public SubClassCollection SubClasses
    {
      get { return _subClasses; }
    }

    public bool DisplayGroup
    {
      get { return _displayGroup; }
    }

    private SubGroup()
    {
    }
    
    internal SubGroup(Group owner)
      : this(owner, false)
    {
    }

    internal SubGroup(Group owner, bool displayGroup)
    {
      _owner = owner;
      _displayGroup = displayGroup;
      _subClassList = new Dictionary<int, ThemeSubClass>();
      _subClasses = new SubClassCollection(this);
    }

    internal void UpdateCurVal()
    {
      foreach (KeyValuePair<int, ThemeSubClass> pair in _subClassList)
      {
        pair.Value.UpdateCurVal();
      }
    }
    
    public class SubClassCollection
    {
      private SubGroup _owner;

      private SubClassCollection()
      {
      }

      internal SubClassCollection(SubGroup owner)
      {
        _owner = owner;
      }

      public int Count
      {
        get { return _owner._subClassList.Count; }
      }

      public IEnumerator GetEnumerator()
      {
        return _owner._subClassList.Values.GetEnumerator();
      }

      public bool Exists(int subClassId)
      {
        return _owner._subClassList.ContainsKey(subClassId);
      }

      /// <summary>
      /// Same fallback as sub groups: the requested id, else subclass 0, else null.
      /// </summary>
      public ThemeSubClass this[int subClassId]
      {
        get
        {
          ThemeSubClass subClass;
          if (_owner._subClassList.TryGetValue(subClassId, out subClass))
          {
            return subClass;
          }
          else if (_owner._subClassList.TryGetValue(0, out subClass))
          {
            return subClass;
          }
          else
          {
            return null;
          }
        }
      }

      internal void Add(int subClassId, ThemeSubClass subClass)
      {
        _owner._subClassList.Add(subClassId, subClass);
        // Records the owning SubGroup on the subclass as it is filed.
        subClass._owner = _owner;
      }
    }
  }

  private ThemeClass()
  {
  }

  public ThemeClass(Theme theme, Type objectType, string name)
  {
    _theme = theme;
    _objectType = objectType;
    _name = name;
    _groupList = new List<Group>();
    _groups = new GroupCollection(this);
    _dfltSubClass = new DfltSubClass(this, "", new ThemeSubClassId());
    _partList = new List<ThemePart>();
    _parts = new ThemeIndexCollection<ThemePart>(_partList);

    // Creates one empty Group per enum value, so the indexer can use an enum value as a list index
    // when the values run from 0 upward.
    foreach (ThemeSubClassGroup group in Enum.GetValues(typeof(ThemeSubClassGroup)))
    {
      _groupList.Add(new Group(this));
    }
  }

  protected void AddSubClass(ThemeSubClass subClass)
  {
    AddSubClass(subClass, false);
  }

  protected void AddSubClass(ThemeSubClass subClass, bool displayGroup)
  {
    if (subClass == null)
    {
      return;
    }

    ThemeSubClassId id = subClass.Id;
    // For style-set classes a Generic id resolves to the theme's shared group, so the subclass is
    // stored there rather than in _groupList.
    Group group = Groups[id.Group];
  
    if (group != null)
    {
      SubGroup subGroup;
      // Exists is checked first because the indexer falls back to sub group 0 and would hide a
      // missing id. A new sub group takes displayGroup only here, so later calls with a different
      // flag leave it unchanged.
      if (group.SubGroups.Exists(id.SubGroupId))
      {
        subGroup = group.SubGroups[id.SubGroupId];
      }
      else
      {
        subGroup = new SubGroup(group, displayGroup);
        group.SubGroups.Add(id.SubGroupId, subGroup);
      }
    
      if (subGroup != null)
      {
        // A duplicate id raises ArgumentException instead of replacing the earlier subclass; the
        // indexer's fallback to 0 again makes Exists the only reliable check.
        if (subGroup.SubClasses.Exists(id.SubClassId))
        {
          throw new ArgumentException("SubClass ID: '" + id.SubClassId + " already exists int Group: " + id.Group + " SubGroup: " + id.SubGroupId);
        }
        subGroup.SubClasses.Add(id.SubClassId, subClass);
      }
    }
  }

  public class GroupCollection
  {
    private ThemeClass _owner;

    private GroupCollection()
    {
    }

    internal GroupCollection(ThemeClass owner)
    {
      _owner = owner;
    }

    public int Count
    {
      get { return _owner._groupList.Count; }
    }

    public Group this[ThemeSubClassGroup group]
    {
      get
      {
        // Generic on a style-set class maps to the theme's shared group; other values index
        // _groupList, and a value past its end yields null.
        if (_owner._supportsStyleSet && (group == ThemeSubClassGroup.Generic))
        {
          return _owner._theme.SubClassGroup;
        }

        int idx = (int)group;
        if (idx >= _owner._groupList.Count)
        {
          return null;
        }
        return _owner._groupList[idx];
      }
    }
  }

  public virtual ThemeSubClassGroup[] EditGroups
  {
    // Builds a new array on each read, so changing a returned array does not affect later reads.
    get { return new ThemeSubClassGroup[] { ThemeSubClassGroup.Generic, ThemeSubClassGroup.User, ThemeSubClassGroup.System }; }
  }

  public virtual ThemeSubClassGroup[] EditSubGroups
  {
    get { return null; }
  }
  
  public static string GetSubClassGroupName(ThemeSubClassGroup group)
  {
    switch (group)
    {
      case ThemeSubClassGroup.System:
        return "System Styles";
      case ThemeSubClassGroup.User:
        return "Object Styles";
      case ThemeSubClassGroup.Generic:
        return "Theme Styles";
      default:
        return "Unknown";
    }
  }

  internal void UpdateCurVal()
  {
    // Only the class's own groups are walked; the theme's shared group used for Generic is not
    // reached from here.
    for (int i = 0; i < _groupList.Count; i++)
    {
      _groupList[i].UpdateCurVal();
    }
  }

  public void Draw(ShapeDrawer drawer, Rectangle rect)
  {
    // A default-constructed id passes through the same fallbacks in GetSubClass as any other id.
    DrawSubClass(new ThemeSubClassId(), drawer, rect);
  }

  public void Draw(ShapeDrawer drawer, Rectangle rect, ControlState state)
  {
    DrawSubClass(new ThemeSubClassId(), drawer, rect, state);
  }
  
  public void DrawSubClass(ThemeSubClassId id, ShapeDrawer drawer, Rectangle rect)
  {
    DrawSubClass(id, drawer, rect, ControlState.Normal);
  }

  public void DrawSubClass(ThemeSubClassId id, ShapeDrawer drawer, Rectangle rect, ControlState state)
  {
    // The base GetSubClass always returns at least the default subclass, so the unknown-shape
    // branch is reached only when an override returns null.
    ThemeSubClass subClass = GetSubClass(id);
    if (subClass == null)
    {
      ThemeHelper.DrawUnknownShape(drawer, rect);
      return;
    }
    
    subClass.Draw(drawer, rect, state);
  }

  public virtual ThemeSubClass GetSubClass(ThemeSubClassId id)
  {
    int groupId = (int)id.Group;
    Group group = null;
    // Walks from the requested group down toward value 0 and stops at the first group that holds
    // any sub groups. For example, asking for group 2 when groups 2 and 1 are empty tries 2, then
    // 1, then 0. If all are empty the loop ends on group 0, whose empty lookups return null.
    for (; groupId >= 0; groupId--)
    {
      group = Groups[(ThemeSubClassGroup)groupId];
        
      if ((group != null) && (group.SubGroups.Count > 0))
      {
        break;
      }
    }
      
    if (group != null)
    {
      // The sub group and then the subclass each fall back to id 0 before the default subclass is
      // used.
      SubGroup subGroup = group.SubGroups[id.SubGroupId];
      if (subGroup != null)
      {
        ThemeSubClass subClass = subGroup.SubClasses[id.SubClassId];
        if (subClass != null)
        {
          return subClass;
        }
      }
    }

    return _dfltSubClass;
  }

  /// <summary>
  /// Plain subclass with an empty name and a default id, used as the final lookup fallback.
  /// </summary>
  public class DfltSubClass : ThemeSubClass
  {
    public DfltSubClass(ThemeClass themeClass, string name, ThemeSubClassId id)
      : base(themeClass, name, id)
    {
    }
  }
}
}
