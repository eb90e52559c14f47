using System.Collections;

namespace PelteMex.Themes
{
	/// <summary>
	/// Collection interface to get defintions for various non-atom widget styles.
	/// </summary>
	/// <remarks>Will be expanded when we can pitch themes for all windows, lists, etc.</remarks>
	public interface IClassCollection
	{
		/// <summary>
		/// The number of classes we have.
		/// </summary>
		int Count { get; }
		/// <summary>
		/// Used for enumeration.
		/// </summary>
		IEnumerator GetEnumerator();
		/// <summary>
		/// Get a theme class.
		/// </summary>
		IThemeClass this[ThemeClassType themeClass] { get; }
	}
}
