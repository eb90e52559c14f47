/*
 * Registers one text box look at system ID (0, 0). Unlike the other classes here, it derives
 * straight from ThemeSubClass. Its constructor fixes a white fill, a light grey 1-pixel border, a
 * RoundedRect1 shape and font size 14.
 */
using System.Drawing;

using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
	public class CompassEditClass : ThemeEditClass
	{
		public CompassEditClass(Theme theme)
			: base(theme)
		{
			AddSubClass(new DfltEdit(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, 0)));
		}

		class DfltEdit : ThemeSubClass
		{
			public DfltEdit(ThemeClass themeClass, ThemeSubClassId id)
				: base(themeClass, "Default Text Box", id)
			{
				// These ThemeColorRef calls pass a single fixed color, with no second or third
				// argument.
				_prop.BgColor = new ThemeColorRef(Color.White);
				_prop.BorderColor = new ThemeColorRef(Color.FromArgb(172, 172, 172));
				_prop.BorderWidth = 1;
				_prop.Shape = ShapeType.RoundedRect1;
				_prop.FontSize = 14;
			}
		}
	}
}
