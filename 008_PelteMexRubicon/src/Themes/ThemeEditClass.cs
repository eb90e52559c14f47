/*
 * Declares the abstract base types for themed edit controls. ThemeEditClass registers its theme
 * class under the name "Edit". ThemedEdit is a sub-class whose Draw does nothing and whose GetRect
 * shrinks the client area.
 */
using System;
using System.Drawing;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes
{
	//-- ThemeEditClass Definition ----------------------------------------------

	public abstract class ThemeEditClass : ThemeClass
	{
		protected ThemeEditClass(Theme theme, Type objectType = null) : base(theme, objectType, "Edit")
		{
		}
	}

	//-- ThemedEdit Definition --------------------------------------------------

	public abstract class ThemedEdit : ThemeSubClass
	{
		protected ThemedEdit(ThemeClass themeClass, string name, ThemeSubClassId id) : base(themeClass, name, id)
		{
		}

		public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, PelteMex.Core.ControlState state)
		{
		}

		public override Rectangle GetRect(ThemeRect rectType, Rectangle rect, ThemeProp props)
		{
			if (rectType == ThemeRect.Client)
			{
				// The Client rectangle is inset by 2 in each of InsetRect's four arguments. Every
				// other ThemeRect kind gets rect back unchanged.
				return ThemeHelper.InsetRect(rect, 2, 2, 2, 2);
			}

			return rect;
		}
	}
}
