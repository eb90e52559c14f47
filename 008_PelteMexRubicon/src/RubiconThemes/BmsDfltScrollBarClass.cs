/*
 * Registers one scroll bar look, named Default ScrollBar, with the default group id 0, 0. It sets
 * no properties and overrides nothing, leaving all behaviour to ThemedScrollBar.
 */
using PelteMex.Core;
using PelteMex.Atom;
using PelteMex.Themes;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Themes;
using PelteMex.Rubicon.RubiconThemes;

namespace PelteMex.Rubicon.RubiconThemes;

	public class BmsDfltScrollBarClass : ThemeScrollBarClass
	{
		public BmsDfltScrollBarClass(Theme theme) : base(theme)
		{
			AddSubClass(new DfltScrollBar(this, new ThemeSubClassId(default(ThemeSubClassGroup), 0, 0)));
		}

		private class DfltScrollBar : ThemedScrollBar
		{
			public DfltScrollBar(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Default ScrollBar", id)
			{

			}
		}
	}
