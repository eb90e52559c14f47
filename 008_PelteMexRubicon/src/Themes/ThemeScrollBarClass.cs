/*
 * Abstract theme class that passes the theme, the optional object type and the fixed class name
 * "ScrollBar" to ThemeClass.
 */
using System;

namespace PelteMex.Rubicon.Themes;

public abstract class ThemeScrollBarClass : ThemeClass
{
    protected ThemeScrollBarClass(Theme theme, Type objectType = null)
        : base(theme, objectType, "ScrollBar")
    {
    }
}
