/*
 * Declares the abstract list-view theme class, whose only constructor is private and forwards
 * theme, object type and name to ThemeClass.
 */
using System;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes
{
	//-- ThemeListViewClass Definition ------------------------------------------

	public abstract class ThemeListViewClass : ThemeClass
	{
		private ThemeListViewClass(Theme theme, Type objectType, string name) : base(theme, objectType, name)
		{
		}
	}
}
