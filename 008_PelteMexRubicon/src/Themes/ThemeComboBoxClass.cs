/*
 * Abstract theme class that passes the theme, the optional object type and the fixed class name
 * "ComboBox" to ThemeClass.
 */
using System;

namespace PelteMex.Rubicon.Themes;

public abstract class ThemeComboBoxClass : ThemeClass
{
    public ThemeComboBoxClass(Theme theme, Type objectType = null)
        : base(theme, objectType, "ComboBox")
    {
    }
}
