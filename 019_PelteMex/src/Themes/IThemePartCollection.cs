using System.Collections;

namespace PelteMex.Themes
{
	/// <summary>
	/// Collection interface to get IThemePart
	/// </summary>
	public interface IThemePartCollection
	{
		/// <summary>
		/// Number of parts in this theme sub class.
		/// </summary>
		int Count { get; }
		/// <summary>
		/// Used for enumeration.
		/// </summary>
		IEnumerator GetEnumerator();
		/// <summary>
		/// Access a part by index.
		/// </summary>
		IThemePart this[int idx] { get; }
	}
}
