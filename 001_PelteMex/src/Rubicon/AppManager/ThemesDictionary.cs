/*
 * Holds the built-in themes keyed by their UniqueID and falls back to a default theme for unknown
 * IDs. Initialize must run before any lookup. Until it does, Default is null and GetThemeOrDefault
 * returns null for any ID.
 */
using System;
using System.Collections.Generic;
using PelteMex.AppManager;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Rubicon.RubiconThemes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.AppManager
{
    class ThemesDictionary : Dictionary<Guid, ITheme>, IThemesDictionary
    {
        public ITheme Default { get; private set; }

        internal void Initialize()
        {
            // Default doubles as the initialized flag. Repeated calls therefore add nothing, since
            // adding a key twice would throw ArgumentException.
            if (Default != null)
            {
                return;
            }

            ITheme defaultTheme = new BmsDfltTheme(null);
            // Add throws if two themes share a UniqueID.
            Add(defaultTheme.UniqueID, defaultTheme);
            Default = defaultTheme;

            ITheme theme = new BmsPrimaryTheme(null);
            Add(theme.UniqueID, theme);

            theme = new BmsBlackAndWhiteTheme(null);
            Add(theme.UniqueID, theme);

            theme = new VividTheme(null);
            Add(theme.UniqueID, theme);

            theme = new SystemPagesTheme(null);
            Add(theme.UniqueID, theme);            

            theme = new CompassTheme(null);
            Add(theme.UniqueID, theme);

            theme = new FlatTheme(null);
            Add(theme.UniqueID, theme);
        }

        public ITheme GetThemeOrDefault(Guid themeID)
        {
            // An unknown ID returns Default rather than throwing as the indexer would.
            if (!TryGetValue(themeID, out var theme))
            {
                return Default;
            }
            return theme;
        }
    }
}
