/*
 * Abstract theme class, given the class name "Checkbox", that fills its part list during
 * construction with one entry for each of five state-control part kinds. Each entry comes from an
 * overridable factory.
 */
using System;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes;

public abstract class ThemeStateControlClass : ThemeClass
{
    /// <summary>
    /// The base factory returns null, and AddPart stores results without a fallback, so every slot
    /// stays null unless a subclass overrides this.
    /// </summary>
    protected virtual ThemePart CreatePart(ThemeStateControlClassPart themeStateControlClassPart)
    {
        return null;
    }

    public ThemeStateControlClass(Theme theme, Type objectType = null)
        : base(theme, objectType, "Checkbox")
    {
        AddPart(ThemeStateControlClassPart.Background);
        AddPart(ThemeStateControlClassPart.CheckFrame);
        AddPart(ThemeStateControlClassPart.CheckCheck);
        AddPart(ThemeStateControlClassPart.RadioFrame);
        AddPart(ThemeStateControlClassPart.RadioRadio);
    }

    private void AddPart(ThemeStateControlClassPart themeStateControlClassPart)
    {
        ThemePart item = CreatePart(themeStateControlClassPart);
        _partList.Add(item);
    }
}
