/*
 * Defines three page looks at system IDs (0, 0) to (0, 2). DfltWindow builds a borderless
 * rectangular "Frame" part for every part requested. The two header looks inherit that part
 * creation. Each first draws the part as the base does and then paints a header on top:
 * HeaderWindow1 adds two rules 63 pixels down, and HeaderWindow2 fills a 212-pixel grey band and
 * adds its rules below the band.
 */
using System.Drawing;

using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
	public class CompassWindowClass : ThemeWindowClass
	{
		public CompassWindowClass(Theme theme)
			: base( theme )
		{
			AddSubClass( new DfltWindow( this, new ThemeSubClassId( ThemeSubClassGroup.System, 0, 0 ) ) );
			AddSubClass( new HeaderWindow1( this, new ThemeSubClassId( ThemeSubClassGroup.System, 0, 1 ) ) );
			AddSubClass( new HeaderWindow2( this, new ThemeSubClassId( ThemeSubClassGroup.System, 0, 2 ) ) );
		}

		class DfltWindow : ThemedWindow
		{
			/// <summary>
			/// The part argument is ignored, so every requested part gets a new mainPart with the
			/// same frame settings.
			/// </summary>
			protected override ThemePart CreatePart( ThemedWindowPart part )
			{
				return new mainPart( this );
			}

			public DfltWindow( ThemeClass themeClass, ThemeSubClassId id )
				: this( themeClass, "Default Page", id )
			{}

			/// <summary>
			/// The protected constructor lets the header looks pass their own name while keeping
			/// this class's part creation.
			/// </summary>
			protected DfltWindow( ThemeClass themeClass, string name, ThemeSubClassId id )
				: base( themeClass, name, id )
			{}


			class mainPart : ThemePart
			{
				public mainPart( ThemeSubClass subClass ) : base( subClass, "Frame" )
				{
					_prop.BgColor = new ThemeColorRef( null, 0, 0 );
					_prop.BgGradient = ThemeGradient.None;
					// Border width 0 and a null color argument leave the frame without a visible
					// border.
					_prop.BorderColor = new ThemeColorRef( null, null, 0 );
					_prop.BorderWidth = 0;
					_prop.Shape = ShapeType.Rectangle;
				}
			}
		}

		class HeaderWindow1 : DfltWindow
		{
			public HeaderWindow1( ThemeClass themeClass, ThemeSubClassId id )
				: base( themeClass, "Header1 Page", id )
			{}

			public override void DrawPart( ShapeDrawer drawer, int partIdx, Rectangle rect, ThemeProp props, ControlState state )
			{
				// The base part is drawn first so the rules below appear on top of it.
				base.DrawPart( drawer, partIdx, rect, props, state );

				Color color50 = Color.FromArgb( 150, 150, 150 );
				Color color85 = Color.FromArgb( 221, 221, 221 );

				// Two 1-pixel rules span the full width: a darker one (150) at rect.Y + 63 and a
				// lighter one (221) just under it. With rect.Y = 100, they fall on rows 163 and
				// 164.
				Point p1 = new Point( rect.X, rect.Y + 63 );
				Point p2 = new Point( rect.Right, rect.Y + 63 );
				drawer.DrawLine( p1, p2, new Pen( color50, 1, ThemeLineStyle.Solid ) );
				drawer.DrawLine( new Point( p1.X, p1.Y + 1 ), new Point( p2.X, p2.Y + 1 ), new Pen( color85, 1, ThemeLineStyle.Solid ) );
			}
		}

		class HeaderWindow2 : DfltWindow
		{
			public HeaderWindow2( ThemeClass themeClass, ThemeSubClassId id )
				: base( themeClass, "Header2 Page", id )
			{}

			public override void DrawPart( ShapeDrawer drawer, int partIdx, Rectangle rect, ThemeProp props, ControlState state )
			{
				base.DrawPart( drawer, partIdx, rect, props, state );

				Color color40 = Color.FromArgb( 153, 153, 153 );
				Color color50 = Color.FromArgb( 150, 150, 150 );
				Color color85 = Color.FromArgb( 221, 221, 221 );

				// The band height is fixed at 212 whatever rect.Height is, and the band is painted
				// over the base part in grey 153.
				Rectangle fillRect = new Rectangle( rect.X, rect.Y, rect.Width, 212 );
				ThemeHelper.DrawShape( drawer, fillRect, color40, Color.Transparent, 0, ThemeLineStyle.Solid );

				// The rules sit right under the band. With rect.Y = 0, they fall on rows 212 and
				// 213, darker first and lighter second.
				Point p1 = new Point( rect.X, rect.Y + 212 );
				Point p2 = new Point( rect.Right, rect.Y + 212 );
				drawer.DrawLine( p1, p2, new Pen( color50, 1, ThemeLineStyle.Solid ) );
				drawer.DrawLine( new Point( p1.X, p1.Y + 1 ), new Point( p2.X, p2.Y + 1 ), new Pen( color85, 1, ThemeLineStyle.Solid ) );
			}
		}
	}

}
