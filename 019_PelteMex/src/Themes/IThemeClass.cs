using System;

namespace PelteMex.Themes
{
	/// <summary>
	/// Represents a class in the theme class collection.
	/// </summary>
	public interface IThemeClass
	{
		/// <summary>
		/// The theme this class belongs to.
		/// </summary>
		ITheme Theme { get; }
		/// <summary>
		/// The type of object like button or base atom that this class defines definitions for.
		/// </summary>
		Type ObjectType { get; }
		/// <summary>
		/// The user friendly name for this class.
		/// </summary>
		string Name { get; }
		/// <summary>
		/// True if this class supports style sets (every 1 or 2 classes) or if all of them are unique definitions.
		/// </summary>
		bool SupportsStyleSet { get; }
		/// <summary>
		/// The groups of classes by type like button, window and then sub types.
		/// </summary>
		ThemeSubClassGroup[] EditGroups { get; }
		/// <summary>
		/// The sub groups of classes by type like button, window and then sub types.
		/// </summary>
		ThemeSubClassGroup[] EditSubGroups { get; }

		/// <summary>
		/// Get a sub class (e.g. square button) from this class (e.g. button).
		/// </summary>
		IThemeSubClass GetSubClass(ThemeSubClassId id);
		/// <summary>
		/// The collection of part definitions.
		/// </summary>
		IThemeIndexCollection< IThemePart > Parts { get; }
	}
}
