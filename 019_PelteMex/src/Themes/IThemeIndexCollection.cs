using System.Collections;

namespace PelteMex.Themes
{
	/// <summary>
	/// Provides a collection interface to index into theme parts by ThemeColorRef or ThemePartRef
	/// </summary>
	public interface IThemeIndexCollection< out T > where T : class
	{
		/// <summary>
		/// Indexed by position from 0 to Count - 1.
		/// </summary>
		int Count { get; }
		IEnumerator GetEnumerator( );
		/// <summary>
		/// Being covariant (out T), this allows a collection of a derived part type to be used as
		/// one of a base type.
		/// </summary>
		T this[ int idx ] { get; }
	}

}
