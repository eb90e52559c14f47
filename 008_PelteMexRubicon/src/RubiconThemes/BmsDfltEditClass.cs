/*
 * Registers one text box look with the default group id 0, 0. DfltEdit derives straight from
 * ThemeSubClass, so it draws with ThemeSubClass's default drawing using the properties set here:
 * null-colored fill and border references, a 1-wide border and font size 16.
 */
using System.Drawing;
using PelteMex.Core;
using PelteMex.Atom;
using PelteMex.Themes;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;
using PelteMex.Rubicon.RubiconThemes;

namespace PelteMex.Rubicon.RubiconThemes;

	public class BmsDfltEditClass : ThemeEditClass
	{
		public BmsDfltEditClass(Theme theme)
			: base(theme)
		{
			AddSubClass(new DfltEdit(this, new ThemeSubClassId(default(ThemeSubClassGroup), 0, 0)));
		}

		private class DfltEdit : ThemeSubClass
		{
			public DfltEdit(ThemeClass themeClass, ThemeSubClassId id)
				: base(themeClass, "Default Text Box", id)
			{
				// Fill and border both pass a null Color and differ only in the second argument, 0
				// here and 1 for the border.
				_prop.BgColor = new ThemeColorRef((Color?)null, 0, 0);
				_prop.BorderColor = new ThemeColorRef((Color?)null, 1, 0);
				_prop.BorderWidth = 1;
				_prop.FontSize = 16;
			}
		}
	}
