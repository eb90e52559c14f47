/*
 * Supplies the Compass theme's tab control looks through two subclasses that differ only in the
 * fill colour taken from the theme's colour list. BaseTabControl creates the background, tab and
 * body parts and gives each that colour. It also reports fixed overlap metrics and insets the
 * client rectangle. The background paints TabBackgroundProps with the colour, and each tab paints
 * a shape rounded on top whose props depend on whether the tab is selected. The body part paints
 * nothing.
 */
using System;
using System.Drawing;

using PelteMex.Themes;

using PelteMex.Rubicon.Drawing.Shapes;
using Brush = PelteMex.Rubicon.Drawing.Shapes.Brush;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;
using PelteMex.Rubicon.Themes;

using PelteMex.Core;

namespace PelteMex.Rubicon.RubiconThemes {
	public class CompassTabControlClass : ThemeTabControlClass {
		public CompassTabControlClass(Theme theme) : base(theme, null) {
			AddSubClass(new DfltTabControl(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, 0)));
			AddSubClass(new PageBgTabControl(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, 1)));
		}

		private class BaseTabControl : ThemedTabControl {
			/// <summary>
			/// A negative value means "use the theme's value". MiddlePart only applies an override
			/// when it is 0 or more.
			/// </summary>
			public int OverrideBorderRadius = -1;
			public int OverrideBorderWidth = -1;
			private Color _bgColor = Color.Transparent;

			public BaseTabControl(ThemeClass themeClass, ThemeSubClassId id, string name, Color bgColor) : base(themeClass, name, id) {
				_bgColor = bgColor;
				// The casts below expect _parts to hold this class's parts in order: 0 background,
				// 1 to 3 tab pieces, 4 body. If a slot holds a different type, the as cast gives
				// null and the assignment throws.
				_prop = ((CompassTheme)_theme).TabSelectProps;

				(_parts[0] as BackgroundPart).BgColor = bgColor;
				(_parts[1] as MiddlePart).BgColor = bgColor;
				(_parts[2] as MiddlePart).BgColor = bgColor;
				(_parts[3] as MiddlePart).BgColor = bgColor;
				(_parts[4] as BodyPart).BgColor = bgColor;
			}

			public override Rectangle GetRect(ThemeRect rectType, Rectangle rect, ThemeProp props) {
				if(rectType == ThemeRect.Client) {
					int radius = ((CompassTheme)_theme).TabRadius;
					int borderWidth = (int)((CompassTheme)_theme).TabProps.BorderWidth;

					// For example, radius 8 and border 1 give an inset of 4 on three sides and 3
					// on the remaining side.
					int inset = Math.Max(radius / 2, borderWidth);
					return ThemeHelper.InsetRect(rect, inset, inset, 3, inset);
				}

				return rect;
			}

			/// <summary>
			/// The left, middle and right tab pieces all use MiddlePart, so they draw identically.
			/// </summary>
			protected override ThemePart CreatePart(ThemedTabControlPart themedTabControlPart) {
				switch(themedTabControlPart) {
					case ThemedTabControlPart.Background:
						return new BackgroundPart(this);

					case ThemedTabControlPart.TabMiddle:
						return new MiddlePart(this);

					case ThemedTabControlPart.TabLeft:
						return new MiddlePart(this);

					case ThemedTabControlPart.TabRight:
						return new MiddlePart(this);

					case ThemedTabControlPart.Body:
						return new BodyPart(this);
				}

				return base.CreatePart(themedTabControlPart);
			}

			/// <summary>
			/// These overlaps are fixed and do not depend on any props; any metric not listed here
			/// reports 0.
			/// </summary>
			public override int GetTabMetric(ThemedTabControlMetrics controlMetric) {
				switch(controlMetric) {
					case ThemedTabControlMetrics.TopOverlap:
						return 0;

					case ThemedTabControlMetrics.ActiveTabBodyOverlap:
						return 1;

					case ThemedTabControlMetrics.LeftOverlap:
						return 10;

					case ThemedTabControlMetrics.RightOverlap:
						return 8;
				}

				return 0;
			}

			private class BackgroundPart : TabControlBackgroundPart {
				public Color BgColor;
				public BackgroundPart(ThemeSubClass subClass) : base(subClass) {
				}

				public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state) {
					ThemeProp minProps = (ThemeProp)((CompassTheme)_theme).TabBackgroundProps.Clone();
					// The fill colour is the subclass colour set at construction, not the one in
					// TabBackgroundProps.
					minProps.BgColor = BgColor;

					ThemeHelper.DrawThemeShape(drawer, rect, minProps, props, state);
				}
			}

			private class BodyPart : TabControlBodyPart {
				public Color BgColor;
				public BodyPart(BaseTabControl subClass) : base(subClass) {
				}

				/// <summary>
				/// The body draws nothing, so the page area shows what lies behind it.
				/// </summary>
				public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state) {
				}
			}

			private class MiddlePart : TabControlTabMiddlePart {
				public Color BgColor;

				public MiddlePart(BaseTabControl subClass) : base(subClass) {
				}

				public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state) {
					ThemeProp themeProp;

					// Pressed and Focus mark the selected tab, which takes the subclass fill
					// colour; other tabs keep TabProps' own colour.
					if((state == ControlState.Pressed) || (state == ControlState.Focus)) {
						themeProp = (ThemeProp)((CompassTheme)_theme).TabSelectProps.Clone();
						themeProp.BgColor = BgColor;
					} else {
						themeProp = (ThemeProp)((CompassTheme)_theme).TabProps.Clone();
					}

					int overrideBorderWidth = ((BaseTabControl)_subClass).OverrideBorderWidth;
					// For example, an override of 2 beats the prop, while -1 falls back to the
					// prop's border width truncated to int.
					int borderWidth = overrideBorderWidth >= 0 ? overrideBorderWidth : (int)themeProp.BorderWidth;

					int overrideBorderRadius = ((BaseTabControl)_subClass).OverrideBorderRadius;
					int radius = overrideBorderRadius >= 0 ? overrideBorderRadius : ((CompassTheme)_theme).TabRadius;

					// Both the fill colour and the border colour pass through StateColor for the
					// tab's state. The shape is rounded only at the top corners.
					Brush bgBrush = ThemeHelper.CreateBrush(rect, themeProp.BgGradient, IThemeHelper.StateColor(themeProp.BgColor, state), themeProp.BgGradientColor);
					ThemeHelper.DrawShape(drawer, rect, ThemeHelper.RoundRectLocation.Top, radius, bgBrush, new Pen(IThemeHelper.StateColor(themeProp.BorderColor, state), borderWidth, themeProp.BorderStyle));
				}
			}
		}

		private class DfltTabControl : BaseTabControl {
			/// <summary>
			/// The colour is read once from theme colour index 2 when the subclass is built. The
			/// page background variant uses index 0.
			/// </summary>
			public DfltTabControl(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, id, "Default Tab Control", (themeClass.Theme.Colors[2]).Color) {
			}
		}

		private class PageBgTabControl : BaseTabControl {
			public PageBgTabControl(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, id, "Page Background Tab Control", (themeClass.Theme.Colors[0]).Color) {
			}
		}
	}
}
