/*
 * Placeholder part named "UnknownPart" that draws the unknown shape; ThemedWindow inserts it when
 * CreatePart returns null.
 */
using System.Drawing;

using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes
{
internal class ThemeDefaultPart : ThemePart
{
  internal ThemeDefaultPart(ThemeSubClass subClass):base(subClass, "UnknownPart")
  {
  }

  internal ThemeDefaultPart(ThemeClass themeClass):base(themeClass, "UnknownPart")
  {
  }

  public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
  {
    ThemeHelper.DrawUnknownShape(drawer, rect);
  }
}
}
