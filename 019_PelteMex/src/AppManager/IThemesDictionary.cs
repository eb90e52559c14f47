/*
 * A dictionary of themes keyed by Guid, which adds a Default theme and a GetThemeOrDefault lookup.
 */
using System;
using System.Collections.Generic;
using PelteMex.Themes;

namespace PelteMex.AppManager
{
    public interface IThemesDictionary : IDictionary<Guid, ITheme>
    {
        ITheme Default { get; }
        ITheme GetThemeOrDefault(Guid themeID);
    }
}
