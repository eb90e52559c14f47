/*
 * Holds a theme's classes, its style sets and a process-wide shape list, and ties the current
 * style set to a set of generated property subclasses. FinalizeSubClasses creates one PropSubClass
 * for each property of every style set, with id (Generic, group index, property index), in the
 * theme's shared SubClassGroup. It then loads the current style set's values into them. Changing
 * CurStyleSet reloads those values through UpdateSubClassProps and then makes every non-null class
 * recompute its current values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Common.Base.DataTypes;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes
{
public class ThemePropSetup : ThemeProp
{
  /// <summary>
  /// Label joined with a palette color name when ThemeStyleSet builds property names.
  /// </summary>
  public string Name;

  public ThemePropSetup(Theme theme, ThemeProp parent = null)
    : base(theme, parent)
  {
  }
}

public abstract class Theme : ITheme
{
  protected Theme _parent;
  protected ThemeClass[] _classArray;
  protected List<ThemeStyleSet> _styleSetList;
  /// <summary>
  /// Static, so one shape list is shared by every Theme and loaded once by the first constructor.
  /// </summary>
  protected static List<ThemeShape> _shapeList;
  /// <summary>
  /// Index into _styleSetList; Colors and PropertyGroups read through it.
  /// </summary>
  protected int _curStyleSet;
  protected Guid _uniqueID;

  protected ClassCollection _classes;
  protected ThemeIndexCollection<ThemeStyleSet> _styleSets;
  protected static ThemeShapeCollection _shapes;

  protected TextFormatting _defaultTextFormatting;

  private PropClass _themeClass;
  /// <summary>
  /// Group owned by _themeClass; GroupCollection returns it for Generic lookups on any class that
  /// supports style sets.
  /// </summary>
  internal ThemeClass.Group SubClassGroup;

  IClassCollection ITheme.Classes
  {
    get { return _classes; }
  }

  public ClassCollection Classes
  {
    get { return _classes; }
  }

  public ThemeIndexCollection<ThemeColor> Colors
  {
    get { return StyleSets[_curStyleSet].Colors; }
  }

  public ThemeIndexCollection<ThemePropertyGroup> PropertyGroups
  {
    get { return StyleSets[_curStyleSet].PropertyGroups; }
  }

  public ThemeIndexCollection<ThemeStyleSet> StyleSets
  {
    get { return _styleSets; }
  }

  public ThemeShapeCollection Shapes
  {
    get { return _shapes; }
  }

  public int CurStyleSet
  {
    get { return _curStyleSet; }
    set
    {
      // Out-of-range values reset to 0, so with three style sets, setting 5 or -1 selects set 0.
      // Property subclasses are refreshed before the classes recompute, and nothing runs when the
      // index is unchanged.
      if ((value < 0) || (value >= _styleSetList.Count))
      {
        value = 0;
      }
      if (_curStyleSet != value)
      {
        _curStyleSet = value;
        UpdateSubClassProps();
        UpdateCurVal();
      }
    }
  }

  public Guid UniqueID
  {
    get { return _uniqueID; }
  }

  public virtual string FriendlyName
  {
    get { return ""; }
  }

  public virtual bool UserAccessible
  {
    get { return true; }
  }

  public virtual string FontFamily
  {
    get { return "Verdana"; }
  }
  
  public virtual int FontSize
  {
    get { return 10; }
  }

  public virtual Color FontColor
  {
    get { return Color.Black; }
  }

  public virtual Color FontBgColor
  {
    get { return Color.Transparent; }
  }

  public virtual AtomFontStyle FontStyle
  {
    get { return AtomFontStyle.Regular; }
  }

  public TextFormatting DefaultTextFormatting
  {
    get { return _defaultTextFormatting; }
  }

  private Theme()
  {
  }

  public Theme(Theme parentTheme)
  {
    _parent = parentTheme;
    // Fixed at 11 slots, matching the limit checked in ClassCollection's indexer.
    _classArray = new ThemeClass[11];
    _classes = new ClassCollection(this);
    _styleSetList = new List<ThemeStyleSet>();
    _styleSets = new ThemeIndexCollection<ThemeStyleSet>(_styleSetList);
    _themeClass = new PropClass(this);
    // Assigned after _themeClass is built; the PropClass's Generic lookups resolve to this field,
    // so it is still null while the PropClass constructor runs.
    SubClassGroup = new ThemeClass.Group(_themeClass);

    // Only the first Theme built creates and loads the static shape list; later themes reuse it.
    if (_shapeList == null)
    {
      _shapeList = new List<ThemeShape>();
      _shapes = new ThemeShapeCollection(_shapeList);
      ThemeShapeLoader.LoadShapes(_shapeList);
    }

    // Reads the virtual font properties from the constructor, so overrides run before a derived
    // constructor's body and cannot rely on fields that body sets.
    _defaultTextFormatting = new TextFormatting(new FontDescr(FontFamily, FontSize, FontStyle), FontColor, FontBgColor);
  }

  public string ColorName(ThemeColorRef clrRef)
  {
    // An explicit color takes precedence over a palette index; with neither, the name is
    // "Default".
    if (clrRef.Color.HasValue)
    {
      return clrRef.Color.Value.ToString();
    }

    if (clrRef.ColorIdx.HasValue)
    {
      ThemeColor themeColor = Colors[clrRef.ColorIdx.Value];
      string name = themeColor.Name;
      // ColorSubIdx is 1-based into Variations, with 0 meaning the base color. A variation with
      // PercChange 20 appends " 20% Lighter", -30 appends " 30% Darker", and 0 falls into the
      // Darker branch as "0% Darker".
      if (clrRef.ColorSubIdx > 0)
      {
        int percent = themeColor.Variations[clrRef.ColorSubIdx - 1].PercChange;
        if (percent > 0)
        {
          name = name + " " + percent.ToString() + "% Lighter";
        }
        else
        {
          name = name + " " + (-percent).ToString() + "% Darker";
        }
      }
      return name;
    }

    return "Default";
  }

  protected void FinalizeSubClasses()
  {
    // Resolves to the theme's shared SubClassGroup, because PropClass supports style sets.
    ThemeClass.Group group = _themeClass.Groups[ThemeSubClassGroup.Generic];
    ThemeClass.SubGroup subGroup = null;

    foreach (ThemeStyleSet styleSet in _styleSetList)
    {
      // Once a missing sub group or subclass is found, addNew stays true and every remaining
      // property of this style set is added.
      bool addNew = false;
      for (int i = 0; i < styleSet.PropertyGroups.Count; i++)
      {
        ThemePropertyGroup propGroup = styleSet.PropertyGroups[i];
        if (!addNew && !group.SubGroups.Exists(i))
        {
          addNew = true;
        }
        else
        {
          subGroup = group.SubGroups[i];
        }

        for (int j = 0; j < propGroup.Properties.Count; j++)
        {
          if (!addNew && !subGroup.SubClasses.Exists(j))
          {
            addNew = true;
          }
          if (addNew)
          {
            Property prop = propGroup.Properties[j];
            // PropClass.AddSubClass marks any new sub group as a display group; the subclass
            // starts with no ThemeProp and gets its values in UpdateSubClassProps.
            _themeClass.AddSubClass(new PropSubClass(_themeClass, prop.Name, new ThemeSubClassId(ThemeSubClassGroup.Generic, i, j), null));
          }
        }
      }
    }

    // Loads the current style set's values once the slots exist.
    UpdateSubClassProps();
  }

  private void UpdateCurVal()
  {
    for (int i = 0; i < _classArray.Length; i++)
    {
      if (_classArray[i] != null)
      {
        _classArray[i].UpdateCurVal();
      }
    }
  }

  /// <summary>
  /// Copies each property of the current style set into the PropSubClass at the same group and
  /// property indexes. The cast requires that FinalizeSubClasses created a slot for every index.
  /// </summary>
  private void UpdateSubClassProps()
  {
    ThemeClass.Group group = _themeClass.Groups[ThemeSubClassGroup.Generic];
    ThemeClass.SubGroup subGroup = null;
    ThemeStyleSet styleSet = StyleSets[_curStyleSet];

    for (int i = 0; i < styleSet.PropertyGroups.Count; i++)
    {
      ThemePropertyGroup propGroup = styleSet.PropertyGroups[i];
      subGroup = group.SubGroups[i];
      for (int j = 0; j < propGroup.Properties.Count; j++)
      {
        Property prop = propGroup.Properties[j];
        ((PropSubClass)subGroup.SubClasses[j]).UpdateProp(prop.Name, prop.ThemeProp);
      }
    }
  }

  /// <summary>
  /// Theme-level class named "Generic" with no object type that owns the property subclasses.
  /// </summary>
  private class PropClass : ThemeClass
  {
    public PropClass(Theme theme)
      : base(theme, null, "Generic")
    {
      _supportsStyleSet = true;
    }

    /// <summary>
    /// Replaces the one-argument AddSubClass so that every sub group created through it is marked
    /// as a display group.
    /// </summary>
    public void AddSubClass(ThemeSubClass subClass)
    {
      AddSubClass(subClass, true);
    }
  }

  private class PropSubClass : ThemeSubClass
  {
    private enum Part
    {
      DefaultPart
    }
    
    /// <summary>
    /// Draws its own _prop, which the subclass keeps current by calling UpdateProp on this part.
    /// </summary>
    private class DefaultPart : ThemePart
    {
      public DefaultPart(ThemeSubClass subClass)
        : base(subClass, "PropSubClassDefaultPart")
      {
      }

      public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
      {
        ThemeHelper.DrawThemeShape(drawer, rect, _prop, props, state);
      }
    }
    
    public PropSubClass(ThemeClass themeClass, string name, ThemeSubClassId id, ThemeProp prop)
      : base(themeClass, name, id)
    {
      // The single part sits at index 0, matching Part.DefaultPart, which Draw and UpdateProp use.
      _partList.Add(new DefaultPart(this));
      if (prop != null)
      {
        UpdateProp(_name, prop);
      }
    }

    public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
    {
      _partList[(int)Part.DefaultPart].Draw(drawer, rect, props, state);
    }

    /// <summary>
    /// Always renames; with a null prop the stored values stay as they were.
    /// </summary>
    internal void UpdateProp(string name, ThemeProp prop)
    {
      _name = name;
      if (prop != null)
      {
        // Copies into the existing _prop, recomputes its current values, then passes the source
        // prop on to the part.
        _prop.Copy(prop);
        _prop.UpdateCurVal();
        _partList[(int)Part.DefaultPart]?.UpdateProp(prop);
      }
    }
  }

  public class ClassCollection : IClassCollection
  {
    private Theme _owner;

    private ClassCollection()
    {
    }
    
    internal ClassCollection(Theme theme)
    {
      _owner = theme;
    }
    
    public int Count
    {
      // Always the array length of 11, empty slots included; the enumerator also yields those
      // nulls.
      get { return _owner._classArray.Length; }
    }

    public System.Collections.IEnumerator GetEnumerator()
    {
      return _owner._classArray.GetEnumerator();
    }

    IThemeClass IClassCollection.this[ThemeClassType themeClass]
    {
      get { return this[themeClass]; }
    }

    public ThemeClass this[ThemeClassType themeClass]
    {
      get
      {
        // Values at or beyond 11 return null instead of throwing an index error.
        if (((int)themeClass >= _owner._classArray.Length) || ((int)themeClass >= 11))
        {
          return null;
        }
        return _owner._classArray[(int)themeClass];
      }
    }

    /// <summary>
    /// This returns the first class whose ObjectType equals the type or derives from it, so the
    /// order of the array decides which class wins. Null slots are skipped.
    /// </summary>
    public ThemeClass this[Type type]
    {
      get
      {
        foreach (ThemeClass themeClass in _owner._classArray)
        {
          if ((themeClass != null) && ((themeClass.ObjectType == type) || themeClass.ObjectType.IsSubclassOf(type)))
          {
            return themeClass;
          }
        }
        return null;
      }
    }
  }

  public class Property
  {
    private string _name;
		private ThemePropertyGroup _group;
		private ThemeProp _prop;

    public string Name
    {
      get { return _name; }
    }

    public ThemePropertyGroup Group
    {
      get { return _group; }
    }

    public ThemeProp ThemeProp
    {
      get { return _prop; }
    }

    private Property()
    {
    }

    public Property(string name, ThemePropertyGroup group, ThemeProp prop)
    {
      _name = name;
      _group = group;
      // Property keeps its own ThemeProp, built with the source's theme and filled by Copy, rather
      // than storing the object passed in.
      _prop = new ThemeProp(prop.Theme, null);
      if (prop != null)
      {
        _prop.Copy(prop);
      }
    }
  }
}
}
