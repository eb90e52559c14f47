using System.Drawing;
using PelteMex.Atom;

namespace PelteMex.Themes
{
	/// <summary>
	/// Represents a sub class like square button and its default propery settings.
	/// </summary>
	public interface IThemeSubClass
	{
		/// <summary>
		/// The ID of this theme sub class for internal use. Not to be messed with.
		/// </summary>
		ThemeSubClassId Id { get; }
		/// <summary>
		/// The friendlyname for this sub class so the user can tell buttons apart.
		/// </summary>
		string Name { get; }
		/// <summary>
		/// The theme this sub class is part of.
		/// </summary>
		ITheme Theme { get; }
		/// <summary>
		/// The class this subclass belongs to.
		/// </summary>
		IThemeClass Class { get; }
		/// <summary>
		/// True if parts are used to represent this sub class for drawing.
		/// </summary>
		bool UsesPartsToDraw { get; }

		/// <summary>
		/// Given a rect to fit the subclass in and set of draw properites, calculate a rect represnting one of the following:
		///    Client - user area (text) of the shape
		///    Window - overall extent of the shape regardless of text
		/// This is useful for auto sizing things based upon the text.
		/// </summary>
		Rectangle GetRect( ThemeRect rectType, Rectangle rect, ThemeProp props );

		/// <summary>
		/// Return the text foramtting for this theme sub class.
		/// </summary>
		TextFormatting GetTextFormatting( ThemeProp props );

		/// <summary>
		/// Lower level systax to access a parts dimension.
		/// </summary>
		int GetPartDimension( int partIdx, ThemePartDimension dim );
		/// <summary>
		/// Access to the parts collection. It's immutable.
		/// </summary>
		IThemePartCollection Parts { get; }

		/// <summary>
		/// Attach a ThemeProp to manage property themeing lifetime.
		/// </summary>
		void AttachProp(ThemeProp prop);
	}
}
