/*
 * Wraps a list of shapes with a ShapeType indexer and case-insensitive name searches.
 */
using System;
using System.Collections.Generic;

using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes
{
public class ThemeShapeCollection
{
  protected List<ThemeShape> _list;
    
  public ThemeShapeCollection(List<ThemeShape> list)
  {
    _list = list;
  }

  public ThemeShape this[ShapeType shapeType]
  {
    get
    {
      int idx = (int)shapeType;
      // Out-of-range values fall back to the first shape, so with 5 shapes a ShapeType valued 7
      // returns shape 0; an empty list gives null.
      if ((idx < 0) || (idx >= _list.Count))
      {
        if (_list.Count > 0)
        {
          idx = 0;
        }
        else
        {
          return null;
        }
      }
      return _list[idx];
    }
  }

  public int Count
  {
    get { return _list.Count; }
  }

  public int FindIdx(string shapeName)
  {
    for (int i = 0; i < Count; i++)
    {
      // Case-insensitive comparison under the current culture; the first match wins, and -1 means
      // no match.
      if (String.Compare(_list[i].Name, shapeName, true) == 0)
      {
        return i;
      }
    }
    return -1;
  }

  /// <summary>
  /// Same search as FindIdx, returning the shape itself or null.
  /// </summary>
  public ThemeShape Find(string shapeName)
  {
    for (int i = 0; i < Count; i++)
    {
      ThemeShape shape = _list[i];
      if (String.Compare(shape.Name, shapeName, true) == 0)
      {
        return shape;
      }
    }
    return null;
  }
}
}
