/*
 * Declares the abstract theme class for lines, which passes the fixed name "Line" to ThemeClass.
 */
using System;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes
{
	//-- ThemeLineClass Definition ----------------------------------------------

	public abstract class ThemeLineClass : ThemeClass
	{
		protected ThemeLineClass(Theme theme, Type objectType = null) : base(theme, objectType, "Line")
		{
		}
	}
}
