/*
 * Declares the abstract group-box theme types. ThemeGroupboxClass registers under the name
 * "GroupBox". ThemedGroupbox has empty Draw and DrawText overrides, so all painting is left to
 * derived classes.
 */
using System;
using System.Drawing;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes
{
	//-- ThemeGroupboxClass Definition ------------------------------------------

	public abstract class ThemeGroupboxClass : ThemeClass
	{
		protected ThemeGroupboxClass(Theme theme, Type objectType = null) : base(theme, objectType, "GroupBox")
		{
		}
	}

	//-- ThemedGroupbox Definition ----------------------------------------------

	public abstract class ThemedGroupbox : ThemeSubClass
	{
		protected ThemedGroupbox(ThemeClass themeClass, string name, ThemeSubClassId id) : base(themeClass, name, id)
		{
		}

		/// <summary>
		/// This flag is always false here, and derived classes may override it.
		/// </summary>
		protected virtual bool IsHeadless => false;

		public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, PelteMex.Core.ControlState state)
		{
		}

		public override void DrawText(ShapeDrawer drawer, Rectangle rect, ThemeProp props, PelteMex.Core.ControlState state, string text)
		{
		}
	}
}
