/*
 * Button subclass base with an empty Draw and a helper that sizes client and window rectangles,
 * plus a theme class base named "Button".
 */
using System;
using System.Drawing;

using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes
{
public abstract class ThemedButton : ThemeSubClass
{
  protected ThemedButton(ThemeClass themeClass, string name, ThemeSubClassId id)
    : base(themeClass, name, id)
  {
  }

  public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
  {
  }

  public Rectangle GetDefaultRect(ThemeRect rectType, Rectangle rect)
  {
    // Client insets the rect by 4 on each axis. Window negates the size to (-4, -4) so the same
    // InsetRect call works outward. Any other type returns rect unchanged.
    Size defSize = new Size(4, 4);
    
    if (rectType == ThemeRect.Client)
    {
      return ThemeHelper.InsetRect(rect, defSize);
    }
    if (rectType == ThemeRect.Window)
    {
      defSize.Width *= -1;
      defSize.Height *= -1;
      return ThemeHelper.InsetRect(rect, defSize);
    }
    
    return rect;
  }
}

public abstract class ThemeButtonClass : ThemeClass
{
  protected ThemeButtonClass(Theme theme, Type objectType = null) 
    : base(theme, objectType, "Button")
  {
  }
}
}
