/*
 * Registers three tab-control styles with the theme: two FancyTabControl instances that differ
 * only in their colours, and one PlainTabControl. Both nested classes return false from
 * UsesPartsToDraw and null from CreatePart. FancyTabControl paints by stacking filled paths from
 * back to front: outer border, inner border, active tab gradient, inactive body, inactive tabs,
 * then dotted highlight lines. The layout methods derive insets from a border radius and width. A
 * non-negative OverrideBorderRadius or OverrideBorderWidth replaces the corresponding value. Every
 * constructor and most methods cast _theme to VividTheme, so the owning theme must be a
 * VividTheme.
 */
using System;
using System.Drawing;
using PelteMex.Themes;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Drawing.Shapes;
using Brush = PelteMex.Rubicon.Drawing.Shapes.Brush;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;
using PelteMex.Rubicon.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    public class VividTabControlClass : ThemeTabControlClass
    {
        #region Constructor

   
        /// <summary>
        /// Each subclass gets its own ThemeSubClassId in the User group, with first indices 0, 1
        /// and 2, and AddSubClass registers it with this class.
        /// </summary>
        public VividTabControlClass(Theme theme) : base(theme,null)
        {
            FancyTabControl fancyTabControl;
            fancyTabControl = new FancyTabControl(this, new ThemeSubClassId(ThemeSubClassGroup.User, 0, 0)) ;
            // Alpha 148 makes the outer border a partly transparent black rather than solid.
            fancyTabControl.OuterBorderColor = Color.FromArgb(148, Color.Black);
            fancyTabControl.InnerBorderColor = Color.White;
            fancyTabControl.ActiveTabColor = Color.FromArgb(255, 255, 255, 20);
            fancyTabControl.ActiveTabGradientColor = Color.FromArgb(255,255,255, 20);
            fancyTabControl.InactiveTabColor = Color.FromArgb(255, 255, 205, 20);
            fancyTabControl.HighlightColor = Color.FromArgb(255, 255, 200, 0);
            AddSubClass(fancyTabControl);
            // The second variant repeats the first one's setup, and only the four colour values
            // differ.
            fancyTabControl = new FancyTabControl(this, new ThemeSubClassId(ThemeSubClassGroup.User, 1, 0)) { };
            fancyTabControl.OuterBorderColor = Color.FromArgb(148, Color.Black);
            fancyTabControl.InnerBorderColor = Color.White;
            fancyTabControl.ActiveTabColor = Color.FromArgb(255, 90, 205, 255);
            fancyTabControl.ActiveTabGradientColor = Color.FromArgb(255, 90, 205, 255);
            fancyTabControl.InactiveTabColor = Color.FromArgb(255, 0, 160, 255);
            fancyTabControl.HighlightColor = Color.FromArgb(255, 5, 155, 215);
            AddSubClass(fancyTabControl);

            // The plain variant keeps the colours and widths set in its own constructor.
            PlainTabControl plainTabControl=new PlainTabControl(this, new ThemeSubClassId(ThemeSubClassGroup.User, 2, 0)) { };
            AddSubClass(plainTabControl);
        }

        #endregion

        #region FancyTabControl class

		/// <summary>
		/// FancyTabControl reads its radius and width from VividTheme.TabRadius and
		/// FancyBorderWidth unless the override fields are set. Its colour properties are set by
		/// the outer class after construction.
		/// </summary>
		private class FancyTabControl : ThemedTabControl
		{
            public Color OuterBorderColor { get; set; }

            public Color InnerBorderColor { get; set; }

            public Color ActiveTabColor { get; set; }

            public Color ActiveTabGradientColor { get; set; }

            public Color InactiveTabColor { get; set; }

            public Color HighlightColor { get; set; }

            /// <summary>
            /// -1 means use the theme's TabRadius. Any value of 0 or more replaces it in layout and
            /// drawing.
            /// </summary>
            public int OverrideBorderRadius = -1;

            public int OverrideBorderWidth = -1;

            #region Constructor

			public FancyTabControl(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Default Tab Control", id)
			{
				// The cast throws InvalidCastException if the theme is not a VividTheme.
				_prop = ((VividTheme)_theme).FancyTabProps;
			}

			protected FancyTabControl(ThemeClass themeClass, string name, ThemeSubClassId id)	: base(themeClass, name, id)
			{
				_prop = ((VividTheme)_theme).FancyTabProps;
			}

			#endregion

			/// <summary>
			/// BottomAdjust is the theme's FancyTabProps.BorderWidth truncated to int. The other
			/// metrics are fixed constants.
			/// </summary>
			public override int GetTabMetric(ThemedTabControlMetrics controlMetric)
			{
				switch (controlMetric)
				{
					case ThemedTabControlMetrics.TopAdjust:	
						return 0;
					case ThemedTabControlMetrics.BottomAdjust:
						return (int)((VividTheme)_theme).FancyTabProps.BorderWidth;
					case ThemedTabControlMetrics.MinTabWidth:
						return 60;
					case ThemedTabControlMetrics.TabOverlap:
						return 2;
					default:
						return 0;
				}
			}

            /// <summary>
            /// Only inactive tabs are stretched. With height 20 and border width 3, the scanning
            /// rect becomes 23 high, and active tabs come back unchanged.
            /// </summary>
            public override Rectangle GetTabScanningRect(Rectangle tabRect, bool isActive)
            {
                if (isActive)
                    return tabRect;

                int borderWidth = OverrideBorderWidth >= 0 ? OverrideBorderWidth : ((VividTheme)_theme).FancyBorderWidth;
                tabRect.Height += borderWidth;

                return tabRect;
            }
			public override Rectangle GetRect(ThemeRect rectType, Rectangle rect, ThemeProp props)
			{
				if (rectType == ThemeRect.Client)
				{
                    int borderRadius = OverrideBorderRadius >= 0 ? OverrideBorderRadius : ((VividTheme)_theme).TabRadius;
                    int borderWidth = OverrideBorderWidth >= 0 ? OverrideBorderWidth : ((VividTheme)_theme).FancyBorderWidth;
				    int bodyBottomMargin = GetTabMetric(ThemedTabControlMetrics.BottomAdjust);

				    // With radius 10 and width 3, radiusMargin is max(5, 3) = 5. The third inset
				    // argument takes the larger of that and BottomAdjust.
				    int radiusMargin = Math.Max(borderRadius / 2, borderWidth);
					return ThemeHelper.InsetRect(rect, radiusMargin, radiusMargin, Math.Max(radiusMargin, bodyBottomMargin), radiusMargin);
				}

				return rect;
			}

            public override Rectangle GetTabClientRect(Rectangle tabRect, bool isActive)
            {
                int borderRadius = OverrideBorderRadius >= 0 ? OverrideBorderRadius : ((VividTheme)_theme).TabRadius;
                int borderWidth = OverrideBorderWidth >= 0 ? OverrideBorderWidth : ((VividTheme)_theme).FancyBorderWidth;
                int bodyBottomMargin = GetTabMetric(ThemedTabControlMetrics.BottomAdjust);

                // The extra 5 pads tab content beyond the border. Radius 10 and width 3 give 10.
                // Inactive tabs get 0 for the last inset argument.
                int radiusMargin = Math.Max(borderRadius / 2, borderWidth) + 5;
                return ThemeHelper.InsetRect(tabRect, radiusMargin, radiusMargin, radiusMargin, isActive ? bodyBottomMargin : 0);

            }

            protected override ThemePart CreatePart(ThemedTabControlPart themedTabControlPart)
            {
                return null;
            }

            public override bool UsesPartsToDraw
            {
                get { return false; }
            }
			
			#region Footprint and Highlight Shapes

			/// <summary>
			/// Builds one closed outline of body plus tabs. It starts with the top-left arc and
			/// walks the top edge tab by tab, then closes with the top-right, bottom-right and
			/// bottom-left arcs. Each segment runs from the previous tab's right edge to the next
			/// tab's left, so tabRects should be in left-to-right order.
			/// </summary>
			public static DrawingPath CreateFootprint(Rectangle bodyRect, Rectangle[] tabRects, int activeTabIndex, int borderRadius, int borderWidth)
			{
				// The radius is clamped to a third of the smaller body side, with a minimum of 1.
				// A 90x30 body gives cornerSize 10, so radius 12 becomes 10.
				int cornerSize = Math.Min(bodyRect.Width / 3, bodyRect.Height / 3);
				if (cornerSize < 1) cornerSize = 1;
				if (borderRadius > cornerSize) borderRadius = cornerSize;

				IThemeHelper.AdjustBorderRect(bodyRect, borderWidth, out int x, out int y, out int width, out int height);

				var path = new DrawingPath();
				path.StartFigure();
				int arcSize = borderRadius * 2;
				path.AddArc(x, y, arcSize, arcSize, 180, 90);
				PointF last = new PointF(x + borderRadius, y);
				for (int i = 0; i < tabRects.Length; ++i)
				{
					Rectangle tabRect = tabRects[i];

					// make tabs extend to the bottom edge in case of rounding errors
					if (tabRect.Bottom != y)
						tabRect.Height += (y - tabRect.Bottom);

					DrawingPath tabPath = ThemeHelper.TabShape(tabRect, borderRadius, borderWidth);
					RectangleF tabPathBounds = tabPath.GetBounds();

					// This line joins the previous point on the top edge to the left edge of this
					// tab's shape bounds.
					path.AddLine(last.X, last.Y, tabPathBounds.X, y);
					path.AddPath(tabPath);

					// close off the loop
					path.AddLine(tabPathBounds.Right, tabPathBounds.Bottom, tabPathBounds.Right, y);

					last = new PointF(tabPathBounds.Right, y);
				}

				// top-right corner
				path.AddArc(x + width - arcSize, y, arcSize, arcSize, 270, 90);
				// bottom-right corner
				path.AddArc(x + width - arcSize, y + height - arcSize, arcSize, arcSize, 0, 90);

				// bottom-left corner
				path.AddArc(x, y + height - arcSize, arcSize, arcSize, 90, 90);

				path.CloseFigure();
				return path;
			}

			/// <summary>
			/// Builds the lower body shape. Its top is a Bezier curve rising from leftY at the left
			/// edge to rect.Top at the right, and it has two rounded bottom corners of diameter
			/// 2*borderRadius.
			/// </summary>
			public static DrawingPath CreateBottomBodyRegion(Rectangle rect, int borderRadius, float leftToRightHeightRatio)
			{
				int cornerSize = 2 * borderRadius;

				float left = rect.Left;
				float right = rect.Right;
				// For Y 40, Height 100 and ratio 0.9259259, 100*0.0740741 truncates to 7, so leftY
				// is 47.
				float leftY = rect.Y + (int)(rect.Height * (1 - leftToRightHeightRatio));
				float top = rect.Top;
				float bottom = rect.Bottom;
				// rightY holds the vertical rise between the two curve ends, not a coordinate. In
				// the example it is 7, which puts the control points at y 27.75 and 33.
				float rightY = leftY - top;
				float xDiff = (right - left) / 4;

				// edge of bottom body rectangle
				var bottomBodyEdge = new PointF[]
				{
					new PointF(left, leftY),
					new PointF(left + xDiff, rect.Y - 1.75f * rightY),
					new PointF(left + 3 * xDiff, rect.Y - rightY),
					new PointF(right, top),
				};

				DrawingPath bottomBody = new DrawingPath();
				bottomBody.StartFigure();
				bottomBody.AddLine(left, bottom - cornerSize, left, leftY);
				bottomBody.AddBezier(bottomBodyEdge[0], bottomBodyEdge[1], bottomBodyEdge[2], bottomBodyEdge[3]);
				// The arc from 0 to 90 degrees rounds the bottom-right corner, and the next one,
				// from 90 to 180, rounds the bottom-left.
				bottomBody.AddArc(right - cornerSize, bottom - cornerSize, cornerSize, cornerSize, 0, 90);
				bottomBody.AddArc(left, bottom - cornerSize, cornerSize, cornerSize, 90, 90);
				bottomBody.CloseFigure();

				return bottomBody;
			}

			/// <summary>
			/// Returns two open paths. The first climbs the body's left edge, rounds its corner,
			/// runs along the top to the active tab, then climbs and rounds the tab and runs across
			/// its top. The second runs along the body top from borderWidth past the active tab's
			/// right edge to the body's right edge.
			/// </summary>
			public static DrawingPath[] CreateHighlights(Rectangle bodyRect, Rectangle activeTabRect, int borderRadius, int borderWidth)
			{
				var highlightPaths = new DrawingPath[2];

				// The radius clamp matches CreateFootprint, so the highlights follow the same
				// corners.
				int cornerSize = Math.Min(bodyRect.Width / 3, bodyRect.Height / 3);
				if (cornerSize < 1) cornerSize = 1;
				if (borderRadius > cornerSize) borderRadius = cornerSize;

				int arcSize = borderRadius * 2;

				highlightPaths[0] = new DrawingPath();
				highlightPaths[0].AddLine(bodyRect.Left, bodyRect.Bottom, bodyRect.Left, bodyRect.Top + borderRadius);
				highlightPaths[0].AddArc(bodyRect.Left, bodyRect.Top, arcSize, arcSize, 180, 90);
				highlightPaths[0].AddLine(bodyRect.Left + borderRadius, bodyRect.Top, activeTabRect.Left, bodyRect.Top);
				highlightPaths[0].AddLine(activeTabRect.Left, bodyRect.Top, activeTabRect.Left, activeTabRect.Top + borderRadius);
				highlightPaths[0].AddArc(activeTabRect.Left, activeTabRect.Top, arcSize, arcSize, 180, 90);
				highlightPaths[0].AddLine(activeTabRect.Left + borderRadius, activeTabRect.Top, activeTabRect.Right, activeTabRect.Top);

				highlightPaths[1] = new DrawingPath();
				highlightPaths[1].AddLine(activeTabRect.Right + borderWidth, bodyRect.Top, bodyRect.Right, bodyRect.Top);

				return highlightPaths;
			}

			#endregion

			#region Drawing

			/// <summary>
			/// Later fills paint over earlier ones, so the order of the steps below sets what stays
			/// visible. activeTabIndex must be a valid index into tabRects.
			/// </summary>
			public override void DrawWithoutParts(ShapeDrawer drawer, ThemeProp props, Rectangle bodyRect, Rectangle[] tabRects, int activeTabIndex)
			{
				VividTheme theme = (VividTheme)_theme;

				// Worked example used below: borderWidth 9 gives black 6, white 2 and visibleWhite
				// 1. With borderWidth 4, all of it goes to black and both white amounts are 0.
				int borderWidth = OverrideBorderWidth >= 0 ? OverrideBorderWidth : theme.FancyBorderWidth;

				// what portion of the black should be in the shadow
				// - the remainder of borderWidth
				int blackShadowAmount = Math.Max(Math.Min(borderWidth, 6), 0);

				// what portion of the border should be white and allow blue to come through
				int whiteAmount = Math.Max(Math.Min(2, borderWidth - blackShadowAmount), 0);
				// and what portion of that white is visible on the right
				int visibleWhiteAmount = Math.Max(borderWidth - (blackShadowAmount + whiteAmount), 0);

				int borderRadius = OverrideBorderRadius >= 0 ? OverrideBorderRadius : theme.TabRadius;
				// With radius 10 in the example above, innerBorderRadius is 10 - 3/2 = 9 and
				// tabBorderRadius is 9 - 1 = 8.
				int innerBorderRadius = borderRadius - (visibleWhiteAmount + whiteAmount) / 2;
				int tabBorderRadius = innerBorderRadius - whiteAmount / 2;

				// draw the outer border
				DrawingPath path = CreateFootprint(bodyRect, tabRects, activeTabIndex, borderRadius, 0);
				// The outer fill covers the body and every tab. The inner layers later leave only
				// a rim of this colour.
				ThemeHelper.DrawShape(drawer, path, new Brush(OuterBorderColor));

				// draw the inner border
				Rectangle innerBodyRect = ThemeHelper.InsetRect(bodyRect, visibleWhiteAmount);
				Rectangle innerActiveTabRect = ThemeHelper.InsetRect(tabRects[activeTabIndex], visibleWhiteAmount);
				// Only the active tab is included here, so inactive tabs keep the outer colour
				// until their own inner border is drawn.
				path = CreateFootprint(innerBodyRect, new Rectangle[] { innerActiveTabRect }, 0, innerBorderRadius, 0);
				ThemeHelper.DrawShape(drawer, path, new Brush(InnerBorderColor));

				// draw the active tab
				innerBodyRect = ThemeHelper.InsetRect(innerBodyRect, whiteAmount);
				innerActiveTabRect = ThemeHelper.InsetRect(innerActiveTabRect, whiteAmount);
				

                Rectangle activeTabBodyRect = innerBodyRect;
                // The gradient region covers 37.5% of the inner body plus the tab radius, capped
                // at the full inner height. A height of 200 with radius 8 gives 75 + 8 = 83.
                activeTabBodyRect.Height = (int)(activeTabBodyRect.Height * .375f);
				activeTabBodyRect.Height += tabBorderRadius;
				if (activeTabBodyRect.Height > innerBodyRect.Height)
				    activeTabBodyRect.Height = innerBodyRect.Height;
				path = CreateFootprint(activeTabBodyRect, new Rectangle[] { innerActiveTabRect }, 0, tabBorderRadius, 0);
                
                // The brush spans the path's own bounds, so the gradient runs over the active tab
                // and the upper body band together.
                ThemeHelper.DrawShape(drawer, path, ThemeHelper.CreateBrush(Rectangle.Round(path.GetBounds()), ThemeGradient.Down, ActiveTabColor, ActiveTabGradientColor));

				// draw the inactive body
				Rectangle bottomBodyRect = innerBodyRect;
				// Inner height 200 crops 65, leaving a 135-high region. The curved top then starts
				// about 10 pixels lower at the left than at the right.
				int bottomRegionCrop = (int)(0.325f * bottomBodyRect.Height);	// crop the top of the region
                bottomBodyRect.Y += bottomRegionCrop;
                bottomBodyRect.Height -= bottomRegionCrop; 
				path = CreateBottomBodyRegion(bottomBodyRect, tabBorderRadius, .9259259f);
				// The transparent 1-pixel pen only outlines the fill without a visible edge
				// colour.
				ThemeHelper.DrawShape(drawer, path, new Brush(InactiveTabColor), new Pen(Color.Transparent, 1, ThemeLineStyle.Solid));
				// draw the inactive tabs
				for (int i = 0; i < tabRects.Length; ++i)
				{
					if (i == activeTabIndex) continue;

					// Each inactive tab is filled twice. The first fill, in the inner border
					// colour, is inset by visibleWhite. The second, in the inactive colour, is
					// inset by whiteAmount further, so a white rim remains.
					Rectangle tabRect = ThemeHelper.InsetRect(tabRects[i], visibleWhiteAmount, visibleWhiteAmount, visibleWhiteAmount, 0);
					tabRect.Height += visibleWhiteAmount + 1;	// flush to bottom
					path = ThemeHelper.TabShape(tabRect, innerBorderRadius);

					// draw the inner border
					ThemeHelper.DrawShape(drawer, path, new Brush(InnerBorderColor));

					tabRect.Height -= 1;	// tabs between body and border-bottom might expose seam on bottom
					tabRect = ThemeHelper.InsetRect(tabRect, whiteAmount, whiteAmount, whiteAmount, 0);
					tabRect.Height += whiteAmount + 1;	// flush to bottom

					path = ThemeHelper.TabShape(tabRect, tabBorderRadius);

					ThemeHelper.DrawShape(drawer, path, new Brush(InactiveTabColor));
				}

				// draw the highlights
				int highlightXOffset = visibleWhiteAmount + whiteAmount + blackShadowAmount / 2;
				int highlightBorderRadius = tabBorderRadius - blackShadowAmount / 2;
				Rectangle highlightRect = ThemeHelper.InsetRect(bodyRect, highlightXOffset);
				highlightRect.Height += whiteAmount + 1;	// flush to the bottom
				highlightRect.Width += whiteAmount + 1;		// flush to the right
				Rectangle highlightActiveTabRect = ThemeHelper.InsetRect(tabRects[activeTabIndex], highlightXOffset);
				highlightActiveTabRect.Height += whiteAmount + 1;	// flush to bottom
				highlightActiveTabRect.Width += whiteAmount + 1;	// flush to the right
				// blackShadowAmount serves here both as the gap after the active tab and as the
				// pen width.
				var highlights = CreateHighlights(highlightRect, highlightActiveTabRect, highlightBorderRadius, blackShadowAmount);
				// The pen uses the RoundDot line style, so each highlight is drawn dotted rather
				// than solid.
				var highlightPen = new Pen(HighlightColor, blackShadowAmount, ThemeLineStyle.RoundDot);
				for (int i = 0; i < highlights.Length; ++i)
					ThemeHelper.DrawShape(drawer, highlights[i], null, highlightPen);
			}
			#endregion
        }
        #endregion
        #region PlainTabControl class
		/// <summary>
		/// PlainTabControl uses the same layout scheme. GetTabClientRect and GetTabScanningRect use
		/// its own BorderRadius and TotalBorderWidth, while GetRect still reads the theme's
		/// TabRadius and FancyBorderWidth.
		/// </summary>
		private class PlainTabControl : ThemedTabControl
		{
            public Color OuterBorderColor { get; set; }

            public Color InnerBorderColor { get; set; }

            public Color ActiveTabColor { get; set; }

            public Color InactiveTabColor { get; set; }

		    public int OuterBorderWidth { get; set; }

            public int InnerBorderWidth { get; set; }

            /// <summary>
            /// With the constructor defaults, this is 1 + 3 = 4.
            /// </summary>
            public int TotalBorderWidth
            {
                get { return InnerBorderWidth + OuterBorderWidth; }
            }

		    public int BorderRadius { get; set; }

            public int OverrideBorderRadius = -1;

            public int OverrideBorderWidth = -1;

            #region Constructor

            public PlainTabControl(ThemeClass themeClass, ThemeSubClassId id)
			    : base(themeClass, "Plain Tab Control", id)
			{
                // The constructor sets defaults, and callers can replace them through the
                // properties.
                _prop = ((VividTheme)_theme).FancyTabProps;
				OuterBorderColor = Color.FromArgb( 255, 110, 110, 110);
				InnerBorderColor = Color.White;
				ActiveTabColor = Color.FromArgb(255, 134, 170, 220);
				InactiveTabColor = Color.FromArgb( 255, 120, 155, 200);
                OuterBorderWidth = 1;
			    InnerBorderWidth = 3;
			    BorderRadius = 5;
			}

			#endregion

			public override int GetTabMetric(ThemedTabControlMetrics controlMetric)
			{
				switch (controlMetric)
				{
					case ThemedTabControlMetrics.TopAdjust:	
						return 0;
					case ThemedTabControlMetrics.BottomAdjust:
                        return (int)((VividTheme)_theme).FancyTabProps.BorderWidth;
					case ThemedTabControlMetrics.MinTabWidth:
						// Plain tabs may shrink to 10 pixels, compared with 60 for the fancy
						// style.
						return 10;
					case ThemedTabControlMetrics.TabOverlap:
						return 2;
					default:
						return 0;
				}
			}

            public override Rectangle GetTabClientRect(Rectangle tabRect, bool isActive)
            {
                int borderRadius = OverrideBorderRadius >= 0 ? OverrideBorderRadius : BorderRadius;
                int borderWidth = OverrideBorderWidth >= 0 ? OverrideBorderWidth : TotalBorderWidth;
                int bodyBottomMargin = GetTabMetric(ThemedTabControlMetrics.BottomAdjust);

                // With the defaults, radius 5 and width 4 give max(2, 4) + 5 = 9.
                int radiusMargin = Math.Max(borderRadius  / 2, borderWidth) + 5;
                return ThemeHelper.InsetRect(tabRect, radiusMargin, radiusMargin, radiusMargin, isActive ? bodyBottomMargin : 0);

            }

            public override Rectangle GetTabScanningRect(Rectangle tabRect, bool isActive)
            {
                if (isActive)
                    return tabRect;

                // With the defaults, an inactive tab's scanning rect gains 4 pixels of height.
                int borderWidth = OverrideBorderWidth >= 0 ? OverrideBorderWidth : TotalBorderWidth;
                tabRect.Height += borderWidth;

                return tabRect;
            }

            public override Rectangle GetRect(ThemeRect rectType, Rectangle rect, ThemeProp props)
            {
                if (rectType == ThemeRect.Client)
                {
                    // The client rect depends on the theme's values, so changing BorderRadius or
                    // the border widths does not move it.
                    int borderRadius = OverrideBorderRadius >= 0 ? OverrideBorderRadius : ((VividTheme)_theme).TabRadius;
                    int borderWidth = OverrideBorderWidth >= 0 ? OverrideBorderWidth : ((VividTheme)_theme).FancyBorderWidth;
                    int bodyBottomMargin = GetTabMetric(ThemedTabControlMetrics.BottomAdjust);

                    int radiusMargin = Math.Max(borderRadius / 2, borderWidth);
                    return ThemeHelper.InsetRect(rect, radiusMargin, radiusMargin, Math.Max(radiusMargin, bodyBottomMargin), radiusMargin);
                }

                return rect;
            }

            protected override ThemePart CreatePart(ThemedTabControlPart themedTabControlPart)
            {
                return null;
            }

            public override bool UsesPartsToDraw
            {
                get { return false; }
            }

        }

	    #endregion



    }
}
