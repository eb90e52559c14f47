/*
 * Registers a single default text-box style: white background, black border of width 0,
 * rectangular shape and font size 14. Unlike the button and combo styles, it derives directly from
 * ThemeSubClass.
 */
using System.Drawing;
using PelteMex.Themes;
using PelteMex.Core;
using PelteMex.Rubicon.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
	public class FlatEditClass : ThemeEditClass
	{
		public FlatEditClass(Theme theme) : base(theme)
		{
			AddSubClass(new DfltEdit(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, 0)));
		}

		private class DfltEdit : ThemeSubClass
		{
			public DfltEdit(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Default Text Box", id)
			{
				// Colors use the one-argument ThemeColorRef constructor, not the three-argument
				// form the buttons use.
				_prop.BgColor = new ThemeColorRef(Color.White);
				_prop.BorderColor = new ThemeColorRef(Color.Black);
				_prop.BorderWidth = 0;
				_prop.Shape = ShapeType.Rectangle;
				_prop.FontSize = 14;
			}
		}
	}
}
