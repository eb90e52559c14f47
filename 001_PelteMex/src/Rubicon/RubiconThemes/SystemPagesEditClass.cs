/*
 * Registers one text-box theme subclass in the System group and sets its look: white background,
 * dark gray border of width 1, circle shape. Its GetRect passes only client-rectangle requests to
 * the base class, and Draw defers entirely to the base drawing.
 */
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;
using System.Drawing;

namespace PelteMex.Rubicon.RubiconThemes;

public class SystemPagesEditClass : ThemeEditClass
{
    internal enum EditSubClassId
    {
        Default
    };

    public SystemPagesEditClass(Theme theme) : base(theme, null)
    {
        // The id's last part is the enum's int value, so Default maps to 0; reordering or
        // inserting enum members would change which id this registers.
        AddSubClass(new SystemPagesEdit(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, (int)EditSubClassId.Default)));
    }

    class SystemPagesEdit : ThemeSubClass
    {
        public SystemPagesEdit(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "System Pages Text Box", id)
        {
            _prop.BgColor = new ThemeColorRef(Color.White, 0, 0);
            _prop.BgGradient = ThemeGradient.None;
            _prop.BorderColor = new ThemeColorRef(Color.FromArgb(255, 64, 64, 64), 0, 0);
            _prop.BorderWidth = 1;
            _prop.Shape = ShapeType.Circle;
        }

        public override Rectangle GetRect(ThemeRect rectType, Rectangle rect, ThemeProp props)
        {
            // Any other rect type gets the input rectangle back unmodified.
            if (rectType == ThemeRect.Client)
                return base.GetRect(rectType, rect, props);
            else
                return rect;
        }

        public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
        {
            base.Draw(drawer, rect, props, state);
        }
    }
}
