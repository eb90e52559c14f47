/*
 * Theme subclass for check boxes and radio buttons that builds five parts in a fixed order during
 * construction and draws only the first of them. Each part comes from an overridable factory that
 * maps a part kind to a nested part class. The check and radio parts draw nothing. The background
 * part only sets a transparent fill and border on its own properties and keeps the inherited
 * drawing. Draw always renders in the Normal state, whatever state the caller passes.
 */
using System.Drawing;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes;

public abstract class ThemedStateControl : ThemeSubClass
{
    /// <summary>
    /// Kinds with no match return null. A subclass can override this to supply its own parts. The
    /// override runs during this class's constructor, before the derived constructor's body, so it
    /// must not depend on fields that the derived class sets there.
    /// </summary>
    protected virtual ThemePart CreatePart(ThemeStateControlClassPart themeStateControlClassPart)
    {
        return themeStateControlClassPart switch
        {
            ThemeStateControlClassPart.Background => new BackPart(this),
            ThemeStateControlClassPart.CheckCheck => new CheckCheckPart(this),
            ThemeStateControlClassPart.CheckFrame => new CheckFramePart(this),
            ThemeStateControlClassPart.RadioRadio => new RadioRadioPart(this),
            ThemeStateControlClassPart.RadioFrame => new RadioFramePart(this),
            _ => null,
        };
    }

    public ThemedStateControl(ThemeClass themeClass, string name, ThemeSubClassId id)
        : base(themeClass, name, id)
    {
        // The background part goes in first, and Draw reads it from index 0.
        AddPart(ThemeStateControlClassPart.Background);
        AddPart(ThemeStateControlClassPart.CheckFrame);
        AddPart(ThemeStateControlClassPart.CheckCheck);
        AddPart(ThemeStateControlClassPart.RadioFrame);
        AddPart(ThemeStateControlClassPart.RadioRadio);
    }

    private void AddPart(ThemeStateControlClassPart themeStateControlClassPart)
    {
        ThemePart item = CreatePart(themeStateControlClassPart);
        // Unlike the combo box and the tab control, a null is stored as it is, so a factory that
        // returns null leaves an empty slot in the list.
        _partList.Add(item);
    }

    public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
    {
        // The incoming state is ignored and Normal is passed, so the background looks the same in
        // hover, pressed or any other state.
        _partList[0].Draw(drawer, rect, props, ControlState.Normal);
    }

    private class BackPart : ThemePart
    {
        public BackPart(ThemeSubClass subClass)
            : base(subClass, "BackPart")
        {
            // Both colors are set in the part's own properties; BackPart does not override Draw,
            // so the base ThemePart drawing uses them.
            _prop.BgColor = Color.Transparent;
            _prop.BorderColor = Color.Transparent;
        }
    }

    private class CheckCheckPart : ThemePart
    {
        public CheckCheckPart(ThemeSubClass subClass)
            : base(subClass, "CheckCheckPart")
        {
        }

        /// <summary>
        /// Empty, so this class paints no check mark; a subclass must return its own part from
        /// CreatePart to show one.
        /// </summary>
        public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
        {
        }
    }

    private class CheckFramePart : ThemePart
    {
        public CheckFramePart(ThemeSubClass subClass)
            : base(subClass, "CheckFramePart")
        {
        }

        public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
        {
        }
    }

    private class RadioRadioPart : ThemePart
    {
        public RadioRadioPart(ThemeSubClass subClass)
            : base(subClass, "RadioRadioPart")
        {
        }

        public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
        {
        }
    }

    private class RadioFramePart : ThemePart
    {
        public RadioFramePart(ThemeSubClass subClass)
            : base(subClass, "RadioFramePart")
        {
        }

        /// <summary>
        /// Like the other check and radio parts, this draws nothing by default.
        /// </summary>
        public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
        {
        }
    }
}
