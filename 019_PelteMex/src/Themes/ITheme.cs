using System;
using System.Drawing;
using Common.Base.DataTypes;
using PelteMex.Atom;

namespace PelteMex.Themes
{
	/// <summary>
	/// Provides access to the data defining a visual theme.
	/// </summary>
	public interface ITheme
	{
		/// <summary>
		/// The collection of classes defined in this theme.
		/// </summary>
		IClassCollection Classes { get; }
		/// <summary>
		/// The collect of colors defined in this theme.
		/// </summary>
		ThemeIndexCollection< ThemeColor > Colors { get; }
		/// <summary>
		/// Which style we're currently rendering. Set here for convenience.
		/// </summary>
		int CurStyleSet { get; set; }
		/// <summary>
		/// The unique guid of this theme for comparision.
		/// </summary>
		Guid UniqueID { get; }
		/// <summary>
		/// The friendly name of this theme.
		/// </summary>
		string FriendlyName { get; }
		/// <summary>
		/// True if this theme is presented to the user for selection.
		/// </summary>
		bool UserAccessible { get; }
		/// <summary>
		/// User interface font family name for this theme..
		/// </summary>
		string FontFamily { get; }
		/// <summary>
		/// User interface font size for this theme.
		/// </summary>
		int FontSize { get; }
		/// <summary>
		/// User interface font for this theme.
		/// </summary>
		Color FontColor { get; }
		/// <summary>
		/// User interface font background color for this theme.
		/// </summary>
		Color FontBgColor { get; }
		/// <summary>
		/// User interface font style from among bold, italic and underline styles.
		/// </summary>
		AtomFontStyle FontStyle { get; }
		/// <summary>
		/// The text format used for text shapes.
		/// </summary>
		TextFormatting DefaultTextFormatting { get; }

		/// <summary>
		/// Get the name of a theme color reference.
		/// </summary>
		string ColorName( ThemeColorRef clrRef );
	}
}
