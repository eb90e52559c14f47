/*
 * Defines a style set as a named palette plus property groups generated from prop setups, and
 * ThemePropertyGroup as a named list of Theme.Property entries. GeneratePropertySet rebuilds the
 * groups. Each setup becomes one group, and each palette index becomes one property in it, with
 * the setup's indexed colors pointed at that palette entry.
 */
using System.Collections.Generic;

using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes
{
public class ThemeStyleSet
{
  protected Theme _owner;
  protected string _name;
  protected List<ThemeColor> _colorList;
  protected List<ThemePropertyGroup> _propGroupList;
  
  protected ThemeIndexCollection<ThemeColor> _colors;
  protected ThemeIndexCollection<ThemePropertyGroup> _propGroups;

  public string Name
  {
    get { return _name; }
  }

  public ThemeIndexCollection<ThemeColor> Colors
  {
    get { return _colors; }
  }

  public ThemeIndexCollection<ThemePropertyGroup> PropertyGroups
  {
    get { return _propGroups; }
  }
  
  public ThemeStyleSet(Theme owner, string name, ThemeColor[] colors)
  {
    _owner = owner;
    _name = name;
    _colorList = new List<ThemeColor>();
    _colors = new ThemeIndexCollection<ThemeColor>(_colorList);
    _propGroupList = new List<ThemePropertyGroup>();
    _propGroups = new ThemeIndexCollection<ThemePropertyGroup>(_propGroupList);
    
    // The given colors are added to the set's own list.
    foreach (ThemeColor color in colors)
    {
      _colorList.Add(color);
    }
  }

  public ThemeStyleSet(Theme owner, string name, ThemeColor[] colors, int[] propClrIdx, ThemePropSetup[] props)
    : this(owner, name, colors)
  {
    GeneratePropertySet(propClrIdx, props);
  }

  /// <summary>
  /// For example, clrSetIdx {2, 5} with three setups gives three groups of two properties each,
  /// named from Colors[2] and Colors[5] plus each setup's Name.
  /// </summary>
  public void GeneratePropertySet(int[] clrSetIdx, ThemePropSetup[] props)
  {
    // Existing groups are discarded, so calling this again replaces them rather than appending.
    _propGroupList.Clear();
    ThemePropertyGroup propGroup;
    ThemeProp color = new ThemeProp(_owner, null);
    
    for (int i = 0; i < props.Length; i++)
    {
      propGroup = new ThemePropertyGroup("");
      _propGroupList.Add(propGroup);
      
      // One scratch ThemeProp is reused across iterations; each Property builds its own ThemeProp
      // and copies into it on Add.
      color.Copy(props[i]);
      for (int j = 0; j < clrSetIdx.Length; j++)
      {
        int clrIdx = clrSetIdx[j];
        ThemeColorRef clrRef;
        
        // Only colors that already refer to a palette index are pointed at clrIdx, and they keep
        // their ColorSubIdx; explicit colors stay as the setup gave them.
        clrRef = color.BgColor;
        if (clrRef.ColorIdx.HasValue)
        {
          color.BgColor = new ThemeColorRef(null, clrIdx, color.BgColor.ColorSubIdx);
        }
        
        clrRef = color.BgGradientColor;
        if (clrRef.ColorIdx.HasValue)
        {
          color.BgGradientColor = new ThemeColorRef(null, clrIdx, color.BgGradientColor.ColorSubIdx);
        }

        clrRef = color.BorderColor;
        if (clrRef.ColorIdx.HasValue)
        {
          color.BorderColor = new ThemeColorRef(null, clrIdx, color.BorderColor.ColorSubIdx);
        }
        
        // Colors here is this set's palette, so clrIdx has to be a valid index into it.
        propGroup.Properties.Add(Colors[clrIdx].Name + " - " + props[i].Name, color);
      }
    }
  }
}

public class ThemePropertyGroup
{
  private List<Theme.Property> _propList;
  private string _name;
  private PropertyCollection _props;

  public string Name
  {
    get { return _name; }
  }

  public PropertyCollection Properties
  {
    get { return _props; }
  }

  private ThemePropertyGroup()
  {
  }
  
  public ThemePropertyGroup(string name)
  {
    _name = name;
    _propList = new List<Theme.Property>();
    _props = new PropertyCollection(this, _propList);
  }

  public class PropertyCollection : ThemeIndexCollection<Theme.Property>
  {
    private ThemePropertyGroup _owner;

    internal PropertyCollection(ThemePropertyGroup owner, List<Theme.Property> list)
      : base(list)
    {
      _owner = owner;
    }

    /// <summary>
    /// Wraps the prop in a Theme.Property tied to the owning group.
    /// </summary>
    internal void Add(string name, PelteMex.Themes.ThemeProp prop)
    {
      _list.Add(new Theme.Property(name, _owner, prop));
    }
  }
}
}
