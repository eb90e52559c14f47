/*
 * Tab control theme subclass that builds six parts in a fixed order during construction, replacing
 * any null from its overridable factory with a ThemeDefaultPart. Beyond the part list, it exposes
 * a tab metric and two tab rectangle helpers, all virtual, so a derived theme can change the
 * numbers. UsesPartsToDraw reports true, Draw hands off to the first part, and DrawWithoutParts is
 * an empty hook. Every nested part's Draw is empty.
 */
using System.Drawing;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes;

public abstract class ThemedTabControl : ThemeSubClass, IThemedTabControl
{
    /// <summary>
    /// Maps each part kind to its nested part class. Unmatched kinds give null, which AddPart
    /// replaces with a default part.
    /// </summary>
    protected virtual ThemePart CreatePart(ThemedTabControlPart themedTabControlPart)
    {
        return themedTabControlPart switch
        {
            ThemedTabControlPart.Background => new TabControlBackgroundPart(this),
            ThemedTabControlPart.TabLeft => new TabControlTabLeftPart(this),
            ThemedTabControlPart.TabRight => new TabControlTabRightPart(this),
            ThemedTabControlPart.TabMiddle => new TabControlTabMiddlePart(this),
            ThemedTabControlPart.Body => new TabControlBodyPart(this),
            ThemedTabControlPart.TabBackground => new TabControlTabBackgroundPart(this),
            _ => null,
        };
    }

    protected ThemedTabControl(ThemeClass themeClass, string name, ThemeSubClassId id)
        : base(themeClass, name, id)
    {
        // The call order sets each part's position in the list. Background comes first because
        // Draw reads index 0.
        AddPart(ThemedTabControlPart.Background);
        AddPart(ThemedTabControlPart.TabLeft);
        AddPart(ThemedTabControlPart.TabRight);
        AddPart(ThemedTabControlPart.TabMiddle);
        AddPart(ThemedTabControlPart.Body);
        AddPart(ThemedTabControlPart.TabBackground);
    }

    private void AddPart(ThemedTabControlPart themedTabControlPart)
    {
        ThemePart item = CreatePart(themedTabControlPart);
        // The fallback keeps every slot filled, so index reads in Draw never meet null from this
        // path.
        _partList.Add(item ?? new ThemeDefaultPart(this));
    }

    /// <summary>
    /// Defaults are a body border of 2, a tab border of 1 and 0 for every other metric. Derived
    /// themes override this to change them.
    /// </summary>
    public virtual int GetTabMetric(ThemedTabControlMetrics controlMetric)
    {
        switch (controlMetric)
        {
            case ThemedTabControlMetrics.BodyBorder:
                return 2;
            case ThemedTabControlMetrics.TabBorder:
                return 1;
            default:
                return 0;
        }
    }

    public virtual Rectangle GetTabClientRect(Rectangle tabRect, bool isActive)
    {
        Rectangle result = tabRect;
        // Negative inflation shrinks the tab by 5 on the left and right and by 10 on the top and
        // bottom. For example, a tab at (0,0) sized 100x30 becomes (5,10) sized 90x10, and any tab
        // 20 or fewer pixels tall ends with zero or negative height. isActive is not used here.
        result.Inflate(-5, -10);
        return result;
    }

    /// <summary>
    /// Returns the tab rectangle unchanged for active and inactive tabs alike.
    /// </summary>
    public virtual Rectangle GetTabScanningRect(Rectangle tabRect, bool isActive)
    {
        return tabRect;
    }

    public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
    {
        // Uses the part Draw overload that takes no props and forwards the caller's state, unlike
        // the other themed subclasses, which pass props.
        _partList[0].Draw(drawer, rect, state);
    }

    /// <summary>
    /// Reports true even though every nested part draws nothing by default.
    /// </summary>
    public override bool UsesPartsToDraw => true;

    /// <summary>
    /// A derived theme that overrides this gets the body rectangle, every tab rectangle and the
    /// active tab index in one call.
    /// </summary>
    public virtual void DrawWithoutParts(ShapeDrawer drawer, ThemeProp props, Rectangle bodyRect, Rectangle[] tabRects, int activeTabIndex)
    {
    }

    protected class TabControlBackgroundPart : ThemePart
    {
        public TabControlBackgroundPart(ThemeSubClass subClass)
            : base(subClass, "TabControlBackground")
        {
        }

        /// <summary>
        /// Empty, so Draw, which calls this part, produces no output unless CreatePart is
        /// overridden.
        /// </summary>
        public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
        {
        }
    }

    protected class TabControlBodyPart : ThemePart
    {
        public TabControlBodyPart(ThemeSubClass subClass)
            : base(subClass, "TabControlPanel")
        {
        }

        public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
        {
        }
    }

    protected class TabControlTabBackgroundPart : ThemePart
    {
        public TabControlTabBackgroundPart(ThemeSubClass subClass)
            : base(subClass, "TabControlTabBackground")
        {
        }

        public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
        {
        }
    }

    protected class TabControlTabLeftPart : ThemePart
    {
        public TabControlTabLeftPart(ThemeSubClass subClass)
            : base(subClass, "TabControlTabLeft")
        {
        }

        public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
        {
        }
    }

    protected class TabControlTabRightPart : ThemePart
    {
        public TabControlTabRightPart(ThemeSubClass subClass)
            : base(subClass, "TabControlTabRight")
        {
        }

        public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
        {
        }
    }

    protected class TabControlTabMiddlePart : ThemePart
    {
        public TabControlTabMiddlePart(ThemeSubClass subClass)
            : base(subClass, "TabControlTabMiddle")
        {
        }

        /// <summary>
        /// Like every other nested tab part, this draws nothing.
        /// </summary>
        public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
        {
        }
    }
}
