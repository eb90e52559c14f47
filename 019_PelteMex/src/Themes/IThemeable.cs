namespace PelteMex.Themes
{
	/// <summary>
	/// Defines an interface for additional atom functionality to support theming.
	/// </summary>
	public interface IThemeable
	{
		/// <summary>
		/// The theme this object uses when rendering or null if none.
		/// </summary>
		ITheme Theme { get; }
		/// <summary>
		/// This object's type of class for theming api.
		/// </summary>
		ThemeClassType ClassType { get; }
		/// <summary>
		/// The subclass this object is rendered with if themed.
		/// </summary>
		ThemeSubClassIdRef SubClassId { get; set; }
		/// <summary>
		/// Tells the object when the theming properties have been updated.
		/// </summary>
		void ThemePropUpdated();
	}
}
