/*
 * Registers seven flat button styles with the theme, each a nested subclass whose id sits in the
 * System group and differs only in its last component, 0 to 6. Each style's constructor fills the
 * inherited _prop with a background color, black border of width 0, font color and rectangular
 * shape. BaseButton.Draw sends the props and state through two overridable hooks to
 * ThemeHelper.DrawThemeShape. None of the shown styles override the hooks, so every button draws
 * with its own _prop and the state it was given.
 */
using System.Drawing;
using PelteMex.Themes;
using PelteMex.Core;
using PelteMex.Rubicon.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
	public class FlatButtonClass : ThemeButtonClass
	{
		public FlatButtonClass(Theme theme) : base(theme)
		{
			// Turns on the inherited style-set flag. The state-control class sets it as well,
			// while the combo, edit and scroll-bar classes leave it unset.
			_supportsStyleSet = true;
			// The styles share the group and first two id components and are told apart only by
			// the last one, so any new style needs an unused last value.
			AddSubClass(new DfltButton(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, 0)));
			AddSubClass(new FolderButton(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, 1)));
			AddSubClass(new ActionButton(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, 2)));
			AddSubClass(new HistoricalButton(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, 3)));
			AddSubClass(new TransparentButton(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, 4)));
			AddSubClass(new HighlightButton(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, 5)));
			AddSubClass(new ActionButton2(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, 6)));
		}

		/// <summary>
		/// Common parent of the seven styles; it holds the drawing path, and the subclasses only
		/// set their props.
		/// </summary>
		private class BaseButton : ThemedButton
		{
			public BaseButton(ThemeClass themeClass, string name, ThemeSubClassId id) : base(themeClass, name, id)
			{
			}

			/// <summary>
			/// The resolved subclass props and the caller's props are passed as separate arguments,
			/// so the caller's props do not replace _prop here.
			/// </summary>
			public override void Draw(PelteMex.Rubicon.Drawing.Shapes.ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
			{
				ThemeHelper.DrawThemeShape(drawer, rect, get_props(_prop, state), props, get_state(state));
			}

			/// <summary>
			/// Hook for adjusting the props before drawing; by default it returns them unchanged.
			/// </summary>
			protected virtual ThemeProp get_props(ThemeProp prop, ControlState state)
			{
				return prop;
			}

			/// <summary>
			/// Hook for mapping the control state before drawing; by default it returns the same
			/// state.
			/// </summary>
			protected virtual ControlState get_state(ControlState state)
			{
				return state;
			}
		}

		private class DfltButton : BaseButton
		{
			public DfltButton(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Default Button", id)
			{
				// Light gray, fixed background; the styles differ mainly in background and font
				// color.
				_prop.BgColor = new ThemeColorRef(Color.FromArgb(238, 238, 238), 0, 0);
				_prop.BorderColor = new ThemeColorRef(Color.Black, 0, 0);
				_prop.BorderWidth = 0;
				// No literal color is given, only the numeric arguments. Default, Folder,
				// Transparent and ActionButton2 all use the same arguments here.
				_prop.FontColor = new ThemeColorRef(null, 1, 0);
				_prop.Shape = ShapeType.Rectangle;
			}
		}

		private class FolderButton : BaseButton
		{
			public FolderButton(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Folder Button", id)
			{
				_prop.BgColor = new ThemeColorRef(Color.FromArgb(255, 204, 51), 0, 0);
				_prop.BorderColor = new ThemeColorRef(Color.Black, 0, 0);
				_prop.BorderWidth = 0;
				_prop.FontColor = new ThemeColorRef(null, 1, 0);
				_prop.Shape = ShapeType.Rectangle;
			}
		}

		private class ActionButton : BaseButton
		{
			public ActionButton(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Action Button", id)
			{
				_prop.BgColor = new ThemeColorRef(Color.FromArgb(51, 153, 255), 0, 0);
				_prop.BorderColor = new ThemeColorRef(Color.Black, 0, 0);
				_prop.BorderWidth = 0;
				// Same form as the other referenced font colors, but with a different second
				// argument.
				_prop.FontColor = new ThemeColorRef(null, 3, 0);
				_prop.Shape = ShapeType.Rectangle;
			}
		}

		private class HistoricalButton : BaseButton
		{
			public HistoricalButton(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Historical Button", id)
			{
				_prop.BgColor = new ThemeColorRef(Color.FromArgb(204, 204, 204), 0, 0);
				_prop.BorderColor = new ThemeColorRef(Color.Black, 0, 0);
				_prop.BorderWidth = 0;
				// Fixed gray text, the same value HighlightButton uses.
				_prop.FontColor = new ThemeColorRef(Color.FromArgb(102, 102, 102), 0, 0);
				_prop.Shape = ShapeType.Rectangle;
			}
		}

		private class TransparentButton : BaseButton
		{
			public TransparentButton(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Transparent Button", id)
			{
				// Transparent background, so only the text color tells this style apart.
				_prop.BgColor = new ThemeColorRef(Color.Transparent, 0, 0);
				_prop.BorderColor = new ThemeColorRef(Color.Black, 0, 0);
				_prop.BorderWidth = 0;
				_prop.FontColor = new ThemeColorRef(null, 1, 0);
				_prop.Shape = ShapeType.Rectangle;
			}
		}

		private class HighlightButton : BaseButton
		{
			public HighlightButton(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Highlight Button", id)
			{
				// Black background with the same fixed gray text as HistoricalButton.
				_prop.BgColor = new ThemeColorRef(Color.Black, 0, 0);
				_prop.BorderColor = new ThemeColorRef(Color.Black, 0, 0);
				_prop.BorderWidth = 0;
				_prop.FontColor = new ThemeColorRef(Color.FromArgb(102, 102, 102), 0, 0);
				_prop.Shape = ShapeType.Rectangle;
			}
		}

		private class ActionButton2 : BaseButton
		{
			public ActionButton2(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Action Button 2", id)
			{
				// Here the background is a reference with no literal color, unlike ActionButton's
				// fixed blue.
				_prop.BgColor = new ThemeColorRef(null, 2, 0);
				_prop.BorderColor = new ThemeColorRef(Color.Black, 0, 0);
				_prop.BorderWidth = 0;
				_prop.FontColor = new ThemeColorRef(null, 1, 0);
				_prop.Shape = ShapeType.Rectangle;
			}
		}
	}
}
