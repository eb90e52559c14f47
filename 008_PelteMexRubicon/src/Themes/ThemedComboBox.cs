/*
 * Combo box theme subclass that builds a background part and a button part during construction,
 * then draws by delegating to the button part. Parts come from an overridable factory, and AddPart
 * replaces any null it returns with a ThemeDefaultPart. The client rectangle is the bounds inset
 * by one pixel on each side, and other rectangle types get the bounds back unchanged.
 */
using System.Drawing;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes;

public abstract class ThemedComboBox : ThemeSubClass
{
    public enum Part
    {
        ComboBackground,
        ComboButton
    }

    /// <summary>
    /// Unmatched values give null, which AddPart turns into a ThemeDefaultPart. Both nested parts
    /// draw nothing.
    /// </summary>
    protected virtual ThemePart CreatePart(Part part)
    {
        return part switch
        {
            Part.ComboBackground => new ComboBackgroundPart(this),
            Part.ComboButton => new ComboButtonPart(this),
            _ => null,
        };
    }

    protected ThemedComboBox(ThemeClass themeClass, string name, ThemeSubClassId id)
        : base(themeClass, name, id)
    {
        // The button part is added second, and Draw reads it from index 1.
        AddPart(Part.ComboBackground);
        AddPart(Part.ComboButton);
    }

    private void AddPart(Part part)
    {
        ThemePart item = CreatePart(part);
        _partList.Add(item ?? new ThemeDefaultPart(this));
    }

    public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
    {
        // Only the button part is drawn; the background part is never used here.
        _partList[1].Draw(drawer, rect, props, state);
    }

    public override Rectangle GetRect(ThemeRect rectType, Rectangle rect, ThemeProp props)
    {
        if (rectType == ThemeRect.Client)
        {
            // One pixel per side, so the client area is two pixels narrower and two pixels shorter
            // than the bounds.
            int inset = 1;
            return ThemeHelper.InsetRect(rect, inset, inset, inset, inset);
        }

        return rect;
    }

    protected class ComboBackgroundPart : ThemePart
    {
        public ComboBackgroundPart(ThemeSubClass subClass)
            : base(subClass, "ComboBackground")
        {
        }

        public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
        {
        }
    }

    protected class ComboButtonPart : ThemePart
    {
        public ComboButtonPart(ThemeSubClass subClass)
            : base(subClass, "ComboButton")
        {
        }

        public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
        {
        }
    }
}
