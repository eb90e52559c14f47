namespace PelteMex.Themes
{
	/// <summary>
	/// Defines visual parts of a theme so parts of shapes can be rendered with shapes rendered behind them.
	/// </summary>
	/// <remarks>This facilitates using images as the shadows or background of a button and pitching those
	/// along with other rendering aspects.</remarks>
	public interface IThemePart
	{
		/// <summary>
		/// User friendly theme name for UI purposes.
		/// </summary>
		string Name { get; }
		/// <summary>
		/// Gets the sub class this part belongs to if we need it.
		/// </summary>
		IThemeSubClass SubClass { get; }

		/// <summary>
		/// Lower level API to get a dimension.
		/// </summary>
		int GetDimension( ThemePartDimension dim );
		/// <summary>
		/// These are shortcuts for GetDimension with Width, Height and Thickness.
		/// </summary>
		int GetPartWidth();
		int GetPartHeight();
		int GetPartThickness();
	}
}
