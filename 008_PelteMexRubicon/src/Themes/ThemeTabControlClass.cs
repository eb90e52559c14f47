/*
 * Base for theme classes named "TabControl"; derived classes supply the object type.
 */
using System;

namespace PelteMex.Rubicon.Themes
{
public abstract class ThemeTabControlClass : ThemeClass
{
  protected ThemeTabControlClass(Theme theme, Type objectType)
    : base(theme, objectType, "TabControl")
  {
  }
}
}
