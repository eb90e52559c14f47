/*
 * Defines the window-frame styles that a theme offers for system pages, registering four of them
 * under the System subclass group. Each style is a ThemedWindow subclass whose CreatePart always
 * hands back one frame part, whatever part is requested. Each part's constructor fills _prop with
 * default fill, border and shape; the base constructor runs first, so the derived values are the
 * ones that stay. At draw time the parts read the live values back through props and the control
 * state. The plain main style keeps the inherited drawing, while the other three override Draw to
 * add a top shade, a title band or an all-round rounded frame.
 */
using System.Drawing;

using PelteMex.Themes;
using PelteMex.Rubicon.Themes;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Drawing.Shapes;

using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;
using Brush = PelteMex.Rubicon.Drawing.Shapes.Brush;

namespace PelteMex.Rubicon.RubiconThemes;

/// <summary>
/// Theme window class whose constructor builds and registers every system-page frame style.
/// </summary>
public class SystemPagesWindowClass : ThemeWindowClass
{
    public SystemPagesWindowClass( Theme theme )
        : base( theme )
    {
        // Each id combines the System group, a fixed 0 and the cast WindowSubClassId value, so the
        // enum order fixes the ids stored for each style.
        AddSubClass( new WindowMain( this, new ThemeSubClassId( ThemeSubClassGroup.System, 0, (int)WindowSubClassId.Main)));
        AddSubClass( new WindowModalTitled( this, new ThemeSubClassId( ThemeSubClassGroup.System, 0, (int)WindowSubClassId.ModalTitled)));
        AddSubClass( new WindowModalHeadless( this, new ThemeSubClassId( ThemeSubClassGroup.System, 0, (int)WindowSubClassId.ModalHeadless)));
        // The shadowed main style is registered under the MainForToolbar id.
        AddSubClass( new WindowMainForShadow( this, new ThemeSubClassId( ThemeSubClassGroup.System, 0, (int)WindowSubClassId.MainForToolbar)));
    }

    /// <summary>
    /// Shared base for the page styles; subclasses supply only a display name and their own part.
    /// </summary>
    private class BaseWindow : ThemedWindow
    {
        public BaseWindow( ThemeClass themeClass, string name, ThemeSubClassId id )
            : base( themeClass, name, id )
        {
        }

        /// <summary>
        /// The requested part is ignored, so every part of this window resolves to the single frame
        /// part.
        /// </summary>
        protected override ThemePart CreatePart( ThemedWindowPart part )
        {
            return new baseMainPart( this );
        }

        /// <summary>
        /// Frame part with a white, gradient-free rectangle that subclasses start from before
        /// overwriting _prop.
        /// </summary>
        protected class baseMainPart : ThemePart
        {
            public baseMainPart( ThemeSubClass subClass )
                : base( subClass, "Frame" )
            {
                _prop.BgColor = new ThemeColorRef( Color.White );
                _prop.BgGradient = ThemeGradient.None;
                // An empty color reference together with zero width gives the frame no visible
                // border.
                _prop.BorderColor = new ThemeColorRef();
                _prop.BorderWidth = 0;
                _prop.Shape = ShapeType.Rectangle;
            }
        }
    }

    private class WindowMain : BaseWindow
    {
        public WindowMain( ThemeClass themeClass, ThemeSubClassId id )
           : base( themeClass, "Main Page", id )
        {
        }

        protected override ThemePart CreatePart( ThemedWindowPart part )
        {
            return new myMainPart( this );
        }

        /// <summary>
        /// Sets the same values the base part already set, and these assignments run after the base
        /// constructor.
        /// </summary>
        protected class myMainPart : baseMainPart
        {
            public myMainPart( ThemeSubClass subClass )
                : base( subClass )
            {
                _prop.BgColor = new ThemeColorRef( Color.White );
                _prop.BgGradient = ThemeGradient.None;
                _prop.BorderColor = new ThemeColorRef();
                _prop.BorderWidth = 0;
                _prop.Shape = ShapeType.Rectangle;
            }
        }
    }

    private class WindowMainForShadow : BaseWindow
    {
        public WindowMainForShadow( ThemeClass themeClass, ThemeSubClassId id )
           : base( themeClass, "Main Page (assumes toolbar across top)", id )
        {
        }

        protected override ThemePart CreatePart( ThemedWindowPart part )
        {
            return new myMainPart( this );
        }

        protected class myMainPart : baseMainPart
        {
            public myMainPart( ThemeSubClass subClass )
                : base( subClass )
            {
                _prop.BgColor = new ThemeColorRef( Color.White );
                _prop.BgGradient = ThemeGradient.None;
                _prop.BorderColor = new ThemeColorRef();
                _prop.BorderWidth = 0;
                _prop.Shape = ShapeType.Rectangle;
            }

            /// <summary>
            /// Paints the normal background first so the three shade lines land on top of it.
            /// </summary>
            public override void Draw( ShapeDrawer drawer, Rectangle rect, ThemeProp props, Core.ControlState state )
            {
                base.Draw( drawer, rect, props, state );

                // The alpha drops from 128 to 64 to 32 over the top three pixel rows, giving a
                // dark edge that fades downward.
                Pen pen = new Pen( Color.FromArgb( 128, 0, 0, 0 ), 1 );
                drawer.DrawLine( new Point( rect.X, rect.Y ), new Point( rect.Right, rect.Y ), pen );

                pen = new Pen( Color.FromArgb( 64, 0, 0, 0 ), 1 );
                drawer.DrawLine( new Point( rect.X, rect.Y + 1 ), new Point( rect.Right, rect.Y + 1 ), pen );

                pen = new Pen( Color.FromArgb( 32, 0, 0, 0 ), 1 );
                drawer.DrawLine( new Point( rect.X, rect.Y + 2 ), new Point( rect.Right, rect.Y + 2 ), pen );
            }
        }
    }

    private class WindowModalTitled : BaseWindow
    {
        public WindowModalTitled( ThemeClass themeClass, ThemeSubClassId id )
           : base( themeClass, "Modal Page (with title)", id )
        {
        }

        protected override ThemePart CreatePart( ThemedWindowPart part )
        {
            return new myMainPart( this );
        }

        protected class myMainPart : baseMainPart
        {
            public myMainPart( ThemeSubClass subClass )
                : base( subClass )
            {
                _prop.BgColor = new ThemeColorRef( Color.White );
                _prop.BgGradient = ThemeGradient.None;
                // Light gray one-pixel border on a rounded shape sets the modal frame apart from
                // the page behind it.
                _prop.BorderColor = Color.FromArgb( 255, 195, 195, 195);
                _prop.BorderWidth = 1;
                _prop.Shape = ShapeType.RoundedRect1;
            }

            public override void Draw( ShapeDrawer drawer, Rectangle rect, ThemeProp props, Core.ControlState state )
            {
                // Title band defaults to 40 pixels with 6-pixel corner rounding.
                int titleHeight = 40;
                int borderRadius = 6;

                // if height is too small, shrink the title height
                if ( rect.Height / 4 < titleHeight )
                {
                    // Integer division caps the band at a quarter of the height; a 100-pixel frame
                    // gives 100 / 4 = 25, below 40, so the band becomes 25 pixels with radius 3,
                    // while a 200-pixel frame gives 50 and keeps 40 and 6.
                    titleHeight = rect.Height / 4;
                    borderRadius = 3;
                }

                // draw the title first
                Rectangle titleRect = rect;
                titleRect.Height = titleHeight;
                // The title color is fixed dark gray and does not follow the theme props or the
                // control state.
                Color titleColor = Color.FromArgb(255, 64, 64, 64);

                Brush titleBrush = ThemeHelper.CreateBrush( titleRect, ThemeGradient.None, titleColor, titleColor );

                // A transparent, zero-width pen leaves the title band with no outline.
                Pen titlePen = new Pen( Color.Transparent, 0 );

                // Only the top corners are rounded here; the body below supplies the rounded
                // bottom corners.
                ThemeHelper.DrawShape( drawer, titleRect, ThemeHelper.RoundRectLocation.Top, borderRadius, titleBrush, titlePen );

                // move down below the title and draw the rest of the window
                Rectangle mainRect = rect;
                // The title band's height is added to rect.Y, so the body begins right under the
                // band wherever the frame rect starts.
                mainRect.Y = rect.Y + titleHeight;
                // Shrinking the body by the band height keeps its bottom edge at the bottom of the
                // frame rect.
                mainRect.Height -= titleHeight;
                // The body is drawn one pixel wider than the title band.
                mainRect.Width += 1;

                // Fill and gradient come from the current props, and the fill color is adjusted
                // for the control state.
                Brush mainBrush = ThemeHelper.CreateBrush( mainRect, _prop.GetBgGradient( props ),
                    IThemeHelper.StateColor( _prop.GetBgColor( props ), state ), _prop.GetBgGradientColor( props ) );

                int borderWidth = _prop.GetBorderWidth( props );
                Pen mainPen = new Pen( IThemeHelper.StateColor( _prop.GetBorderColor( props ), state ), borderWidth );

                // Bottom-rounded body with the themed border, joining under the title band to
                // finish the frame.
                ThemeHelper.DrawShape( drawer, mainRect, ThemeHelper.RoundRectLocation.Bottom, borderRadius, mainBrush, mainPen );
            }
        }
    }

    private class WindowModalHeadless : BaseWindow
    {
        public WindowModalHeadless( ThemeClass themeClass, ThemeSubClassId id )
           : base( themeClass, "Modal Page (no title)", id  )
        {
        }

        protected override ThemePart CreatePart( ThemedWindowPart part )
        {
            return new myMainPart( this );
        }

        protected class myMainPart : baseMainPart
        {
            public myMainPart( ThemeSubClass subClass )
                : base( subClass )
            {
                _prop.BgColor = new ThemeColorRef( Color.White );
                _prop.BgGradient = ThemeGradient.None;
                _prop.BorderColor = Color.FromArgb( 255, 195, 195, 195);
                _prop.BorderWidth = 1;
                _prop.Shape = ShapeType.RoundedRect1;
            }

            public override void Draw( ShapeDrawer drawer, Rectangle rect, ThemeProp props, Core.ControlState state )
            {
                // With no title band, the whole rect is filled from the themed background,
                // adjusted for state.
                Brush backBrush = ThemeHelper.CreateBrush( rect, _prop.GetBgGradient( props ),
                    IThemeHelper.StateColor( _prop.GetBgColor( props ), state ), _prop.GetBgGradientColor( props ) );

                int borderWidth = _prop.GetBorderWidth( props );
                Pen borderPen = new Pen( IThemeHelper.StateColor( _prop.GetBorderColor( props ), state ), borderWidth );

                // The radius is fixed at 6 here, unlike the titled style, which drops to 3 on
                // short frames.
                ThemeHelper.DrawShape( drawer, rect, ThemeHelper.RoundRectLocation.All, 6, backBrush, borderPen );
            }
        }
    }

    /// <summary>
    /// Values 0 to 3 are cast into the subclass ids, so reordering or inserting members changes
    /// which id each style gets.
    /// </summary>
    internal enum WindowSubClassId
    {
        Main,
        ModalTitled,
        ModalHeadless,
        MainForToolbar
    }
}
