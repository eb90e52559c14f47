/*
 * Registers one page look whose window creates a frame part for whatever part is requested. The
 * frame has null-colored fill and border references, no gradient, a zero-width border and a
 * rectangular shape.
 */
using System.Drawing;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Themes;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;
using PelteMex.Rubicon.RubiconThemes;

namespace PelteMex.Rubicon.RubiconThemes;

	public class BmsDfltWindowClass : ThemeWindowClass
	{
		public BmsDfltWindowClass(Theme theme)
			: base(theme)
		{
			AddSubClass(new DfltWindow(this, new ThemeSubClassId(default(ThemeSubClassGroup), 0, 0)));
		}

		private class DfltWindow : ThemedWindow
		{
			protected override ThemePart CreatePart(ThemedWindowPart part)
			{
				// The requested part value is not examined. Each call builds a new mainPart, so
				// every window part gets the same frame settings.
				return new mainPart(this);
			}

			public DfltWindow(ThemeClass themeClass, ThemeSubClassId id)
				: base(themeClass, "Default Page", id)
			{
			}

			private class mainPart : ThemePart
			{

				public mainPart(ThemeSubClass subClass)
					: base(subClass, "Frame")
				{
					_prop.BgColor = new ThemeColorRef((Color?)null, 0, 0);
					_prop.BgGradient = ThemeGradient.None;
					// Unlike the fill, the border passes a null for its second argument.
					_prop.BorderColor = new ThemeColorRef((Color?)null, (int?)null, 0);
					_prop.BorderWidth = 0;
					_prop.Shape = ShapeType.Rectangle;
				}
			}
		}
	}
