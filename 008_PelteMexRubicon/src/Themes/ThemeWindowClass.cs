/*
 * Provides a window subclass whose parts come from the virtual CreatePart, plus a theme class base
 * named "Page". The constructor adds the Frame part, and Draw renders the part stored at the Frame
 * value's index.
 */
using System;
using System.Drawing;

using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes
{
public abstract class ThemedWindow : ThemeSubClass
{
  protected class FramePart : ThemePart
  {
    public FramePart(ThemeSubClass subClass)
      : base(subClass, "Frame")
    {
    }

    /// <summary>
    /// Empty draw, so the default frame leaves the rectangle untouched.
    /// </summary>
    public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
    {
    }
  }
	
  public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
  {
    DrawPart(drawer, (int)ThemedWindowPart.Frame, rect, props, state);
  }
  
  protected virtual ThemePart CreatePart(ThemedWindowPart part)
  {
    return new FramePart(this);
  }

  protected ThemedWindow(ThemeClass themeClass, string name, ThemeSubClassId id)
    : base(themeClass, name, id)
  {
    // CreatePart is virtual and called from this constructor, so a derived override runs before
    // the derived constructor's body.
    AddPart(ThemedWindowPart.Frame);
  }

  private void AddPart(ThemedWindowPart part)
  {
    ThemePart themePart = CreatePart(part);
    // A null part is replaced with ThemeDefaultPart, so the Frame slot always holds something
    // drawable.
    _partList.Add((themePart != null) ? themePart : new ThemeDefaultPart(this));
  }
}

public abstract class ThemeWindowClass : ThemeClass
{
  protected ThemeWindowClass(Theme theme, Type objectType = null)
    : base(theme, objectType, "Page")
  {
  }
}
}
