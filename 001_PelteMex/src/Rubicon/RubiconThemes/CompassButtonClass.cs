/*
 * Defines seven button looks for a theme's button class, each registered under the system group
 * with context Standard and a distinct final ID value from 0 to 6. Every look is a BaseButton
 * subclass whose constructor only fills its own _prop with colors, a 1-pixel border and a
 * RoundedRect1 shape. Drawing is shared. BaseButton.Draw sends the subclass's _prop, the caller's
 * props and the state to ThemeHelper.DrawThemeShape. Two hooks, get_props and get_state, sit in
 * that path. No look here overrides them, so the stored _prop and the incoming state pass through
 * unchanged.
 */
using System.Drawing;

using PelteMex.Rubicon.Themes;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Themes;
using PelteMex.Core;

namespace PelteMex.Rubicon.RubiconThemes
{
	public class CompassButtonClass : ThemeButtonClass
	{
		public CompassButtonClass( Theme theme )
			: base( theme )
		{
			_supportsStyleSet = true;

			// The IDs share group and context, and the last value follows registration order:
			// Default 0, Tool 1, Accent 2, Primary 3, Positive 4, Negative 5, Hotspot 6.
			AddSubClass( new DfltButton( this, new ThemeSubClassId( ThemeSubClassGroup.System, (int)ButtonContext.Standard, 0 ) ) );
			AddSubClass( new ToolButton( this, new ThemeSubClassId( ThemeSubClassGroup.System, (int)ButtonContext.Standard, 1 ) ) );
			AddSubClass( new AccentButton( this, new ThemeSubClassId( ThemeSubClassGroup.System, (int)ButtonContext.Standard, 2 ) ) );
			AddSubClass( new PrimaryButton( this, new ThemeSubClassId( ThemeSubClassGroup.System, (int)ButtonContext.Standard, 3 ) ) );
			AddSubClass( new PositiveButton( this, new ThemeSubClassId( ThemeSubClassGroup.System, (int)ButtonContext.Standard, 4 ) ) );
			AddSubClass( new NegativeButton( this, new ThemeSubClassId( ThemeSubClassGroup.System, (int)ButtonContext.Standard, 5 ) ) );
			AddSubClass( new HotspotButton( this, new ThemeSubClassId( ThemeSubClassGroup.System, (int)ButtonContext.Standard, 6 ) ) );
		}

		class BaseButton : ThemedButton
		{
			public BaseButton( ThemeClass themeClass, string name, ThemeSubClassId id )
				: base( themeClass, name, id )
			{}

			/// <summary>
			/// The subclass's own _prop goes first and the caller's props second. A subclass that
			/// changes its look per state would override get_props or get_state, not Draw.
			/// </summary>
			public override void Draw( ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state )
			{
				ThemeHelper.DrawThemeShape( drawer, rect, get_props( _prop, state ), props, get_state( state ) );
			}

			/// <summary>
			/// Default hook: ignores state and returns the stored prop as it is.
			/// </summary>
			protected virtual ThemeProp get_props( ThemeProp prop, ControlState state )
			{
				return prop;
			}
			protected virtual ControlState get_state( ControlState state )
			{
				return state;
			}
		}

		class DfltButton : BaseButton
		{
			public DfltButton( ThemeClass themeClass, ThemeSubClassId id )
				: base( themeClass, "Default Button", id )
			{
				// White fill and black border. The font color takes the second ThemeColorRef
				// argument 1 with no fixed color, the same value used by Accent and Hotspot.
				_prop.BgColor = new ThemeColorRef( Color.White, 0, 0 );
				_prop.BorderColor = new ThemeColorRef( Color.Black, 0, 0 );
				_prop.BorderWidth = 1;
				_prop.FontColor = new ThemeColorRef( null, 1, 0 );
				_prop.Shape = ShapeType.RoundedRect1;
			}
		}

		class ToolButton : BaseButton
		{
			public ToolButton( ThemeClass themeClass, ThemeSubClassId id )
				: base( themeClass, "Tool Button", id )
			{
				// Dark grey fill, 51 on each channel. Its font color uses argument 3, like
				// Primary, Positive and Negative.
				_prop.BgColor = new ThemeColorRef( Color.FromArgb( 51, 51, 51 ), 0, 0 );
				_prop.BorderColor = new ThemeColorRef( Color.Black, 0, 0 );
				_prop.BorderWidth = 1;
				_prop.FontColor = new ThemeColorRef( null, 3, 0 );
				_prop.Shape = ShapeType.RoundedRect1;
			}
		}

		class AccentButton : BaseButton
		{
			public AccentButton( ThemeClass themeClass, ThemeSubClassId id )
				: base( themeClass, "Accent Button", id )
			{
				// Accent, Primary, Positive, Negative and Hotspot leave the fixed fill color null.
				// They differ in the second argument of BgColor: 4, 5, 7, 8 and 9 in that order.
				_prop.BgColor = new ThemeColorRef( null, 4, 0 );
				_prop.BorderColor = new ThemeColorRef( Color.Black, 0, 0 );
				_prop.BorderWidth = 1;
				_prop.FontColor = new ThemeColorRef( null, 1, 0 );
				_prop.Shape = ShapeType.RoundedRect1;
			}
		}

		class PrimaryButton : BaseButton
		{
			public PrimaryButton( ThemeClass themeClass, ThemeSubClassId id )
				: base( themeClass, "Primary Button", id )
			{
				_prop.BgColor = new ThemeColorRef( null, 5, 0 );
				_prop.BorderColor = new ThemeColorRef( Color.Black, 0, 0 );
				_prop.BorderWidth = 1;
				_prop.FontColor = new ThemeColorRef( null, 3, 0 );
				_prop.Shape = ShapeType.RoundedRect1;
			}
		}

		class PositiveButton : BaseButton
		{
			public PositiveButton( ThemeClass themeClass, ThemeSubClassId id )
				: base( themeClass, "Positive Button", id )
			{
				_prop.BgColor = new ThemeColorRef( null, 7, 0 );
				_prop.BorderColor = new ThemeColorRef( Color.Black, 0, 0 );
				_prop.BorderWidth = 1;
				_prop.FontColor = new ThemeColorRef( null, 3, 0 );
				_prop.Shape = ShapeType.RoundedRect1;
			}
		}

		class NegativeButton : BaseButton
		{
			public NegativeButton( ThemeClass themeClass, ThemeSubClassId id )
				: base( themeClass, "Negative Button", id )
			{
				_prop.BgColor = new ThemeColorRef( null, 8, 0 );
				_prop.BorderColor = new ThemeColorRef( Color.Black, 0, 0 );
				_prop.BorderWidth = 1;
				_prop.FontColor = new ThemeColorRef( null, 3, 0 );
				_prop.Shape = ShapeType.RoundedRect1;
			}
		}

		class HotspotButton : BaseButton
		{
			public HotspotButton( ThemeClass themeClass, ThemeSubClassId id )
				: base( themeClass, "Hotspot Button", id )
			{
				_prop.BgColor = new ThemeColorRef( null, 9, 0 );
				// Hotspot is the one look with a grey border, 153 on each channel, instead of
				// black.
				_prop.BorderColor = new ThemeColorRef( Color.FromArgb( 153, 153, 153 ), 0, 0 );
				_prop.BorderWidth = 1;
				_prop.FontColor = new ThemeColorRef( null, 1, 0 );
				_prop.Shape = ShapeType.RoundedRect1;
			}
		}
	}
}
