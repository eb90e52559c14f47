/*
 * Builds the theme classes for system pages: a tab control class with a modal and a page variant,
 * and a group box class with titled, hidden and headless variants. Each class constructor
 * registers its variants as subclasses in the System group, using its enum value as the last id
 * component. The tab variants share a base whose constructor creates three property sets and calls
 * the virtual SetTabProps, which each variant overrides to fill in colors and fonts. The base's
 * nested parts then read those sets, and two override fields, through the owning subclass when
 * they draw.
 */
using System;
using System.Drawing;

using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using Brush = PelteMex.Rubicon.Drawing.Shapes.Brush;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
	public class SystemPagesTabControlClass : ThemeTabControlClass
	{
		/// <summary>
		/// Each value becomes the last component of the ThemeSubClassId passed to AddSubClass
		/// below.
		/// </summary>
		internal enum TabControlSubClassId
		{
			Modal = 0,
			Page
		}

		public SystemPagesTabControlClass(Theme theme) : base(theme, null)
		{
			AddSubClass(new ModalTabControl(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, (int)TabControlSubClassId.Modal)));
			AddSubClass(new PageTabControl(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, (int)TabControlSubClassId.Page)));
		}

		#region BaseTabControl
		/// <summary>
		/// Holds the tab, selected-tab and background property sets plus TabRadius; the nested
		/// parts cast their _subClass back to this type to read them, so they are shared state
		/// between the subclass and its parts.
		/// </summary>
		private class BaseTabControl : ThemedTabControl
		{
			public ThemeProp TabProps;
			public ThemeProp TabSelectProps;
			public ThemeProp TabBackgroundProps;
			public int TabRadius;
			/// <summary>
			/// A value of -1 means no override; any value of zero or more replaces TabRadius or the
			/// prop's border width in the parts' Draw methods.
			/// </summary>
			public int OverrideBorderRadius = -1;
			public int OverrideBorderWidth = -1;

			public BaseTabControl(ThemeClass themeClass, string name, ThemeSubClassId id)
				: base(themeClass, name, id)
			{
				// These must exist before SetTabProps runs, because the overrides assign straight
				// into them.
				TabProps = new ThemeProp(_theme, null);
				TabSelectProps = new ThemeProp(_theme, null);
				TabBackgroundProps = new ThemeProp(_theme, null);

				SetTabProps();
			}

			/// <summary>
			/// Sets the control's own _prop and the drawing radius; overrides call this first and
			/// then fill the three tab property sets.
			/// </summary>
			protected virtual void SetTabProps()
			{
				_prop.BgColor = new ThemeColorRef(Color.White);
				_prop.BgGradient = ThemeGradient.None;
				_prop.BorderColor = new ThemeColorRef(null, null, 0);
				_prop.BorderWidth = 0;
				_prop.Shape = ShapeType.RoundedRect1;

				TabRadius = 5;
			}

			/// <summary>
			/// Tab width comes from the height, not the width: for a 120x80 rect, tabHeight is 20
			/// and tabWidth is 26, so the three tabs span 78 pixels and the background fills the
			/// lower 60.
			/// </summary>
			public override void DrawPreview(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
			{
				int tabHeight = rect.Height / 4;
				int tabWidth = rect.Height / 3;

				// Forces a thin border and small radius for the preview; the parts check these
				// before falling back to TabRadius and the prop widths.
				OverrideBorderWidth = 1;
				OverrideBorderRadius = 2;

				_parts[(int)ThemedTabControlPart.Background].Draw(drawer, new Rectangle(
					rect.X,
					rect.Y + tabHeight,
					rect.Width,
					rect.Height - tabHeight
					));

				// Only the first tab is drawn with Focus, so it takes TabSelectProps while the
				// other two use TabProps.
				_parts[(int)ThemedTabControlPart.TabMiddle].Draw(drawer, new Rectangle(
					rect.X,
					rect.Y,
					tabWidth,
					tabHeight
					), ControlState.Focus);

				_parts[(int)ThemedTabControlPart.TabMiddle].Draw(drawer, new Rectangle(
					rect.X + tabWidth,
					rect.Y,
					tabWidth,
					tabHeight
					));

				_parts[(int)ThemedTabControlPart.TabMiddle].Draw(drawer, new Rectangle(
					rect.X + (tabWidth * 2),
					rect.Y,
					tabWidth,
					tabHeight
					));

				// Restored to -1 so later normal drawing uses the real radius and border widths
				// again.
				OverrideBorderWidth = -1;
				OverrideBorderRadius = -1;
			}

			/// <summary>
			/// With TabRadius 5 and TabProps.BorderWidth 0, the inset is Max(2, 0) = 2 on three
			/// sides, while the third InsetRect argument stays fixed at 3. This uses the TabRadius
			/// field, not the TabRadius metric.
			/// </summary>
			public override Rectangle GetRect(ThemeRect rectType, Rectangle rect, ThemeProp props)
			{
				if (rectType == ThemeRect.Client)
				{
					int radius = TabRadius;
					int thickness = (int)TabProps.BorderWidth;

					int inset = Math.Max(radius / 2, thickness);

					return ThemeHelper.InsetRect(rect, inset, inset, 3, inset);
				}

				return rect;
			}

			protected override ThemePart CreatePart(ThemedTabControlPart themedTabControlPart)
			{
				// TabLeft, TabRight and TabMiddle all map to MiddlePart, so every tab is drawn the
				// same way; any other part value yields null.
				switch (themedTabControlPart)
				{
					case ThemedTabControlPart.Background:
						return new BackgroundPart(this);
					case ThemedTabControlPart.TabLeft:
						return new MiddlePart(this);
					case ThemedTabControlPart.TabRight:
						return new MiddlePart(this);
					case ThemedTabControlPart.TabMiddle:
						return new MiddlePart(this);
					case ThemedTabControlPart.Body:
						return new BodyPart(this);
					case ThemedTabControlPart.TabBackground:
						return new TabBackgroundPart(this);
					default:
						return null;
				}
			}

			protected class BackgroundPart : TabControlBackgroundPart
			{
				public BackgroundPart(BaseTabControl subClass) : base(subClass) { }

				/// <summary>
				/// Ignores the props argument and uses TabBackgroundProps, rounding only the bottom
				/// corners so the area joins the tabs above it.
				/// </summary>
				public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
				{
					ThemeProp prop = ((BaseTabControl)_subClass).TabBackgroundProps;
					Brush brush = ThemeHelper.CreateBrush(rect, (ThemeGradient)prop.BgGradient, IThemeHelper.StateColor((Color)prop.BgColor, state), (Color)prop.BgGradientColor);
					int radius = (((BaseTabControl)_subClass).OverrideBorderRadius >= 0 ? ((BaseTabControl)_subClass).OverrideBorderRadius : ((BaseTabControl)_subClass).TabRadius);
					int thickness = (((BaseTabControl)_subClass).OverrideBorderWidth >= 0 ? ((BaseTabControl)_subClass).OverrideBorderWidth : (int)prop.BorderWidth);

					ThemeHelper.DrawShape(drawer, rect, ThemeHelper.RoundRectLocation.Bottom, radius, brush, new Pen(IThemeHelper.StateColor((Color)prop.BorderColor, state), thickness));
				}
			}

			protected class BodyPart : TabControlBodyPart
			{
				public BodyPart(BaseTabControl subClass) : base(subClass) { }

				/// <summary>
				/// Draws nothing, so the body area shows whatever lies under it.
				/// </summary>
				public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
				{
				}
			}

			protected class TabBackgroundPart : TabControlTabBackgroundPart
			{
				public TabBackgroundPart(BaseTabControl subClass) : base(subClass) { }

				/// <summary>
				/// Paints a fixed dark fill as a plain rectangle, whatever the props and state;
				/// ModalTabControl replaces this part with a rounded version.
				/// </summary>
				public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
				{
					Color surfaceColor = Color.FromArgb(255, 64, 64, 64);
					Brush brush = ThemeHelper.CreateBrush(
						rect,
						ThemeGradient.None,
						surfaceColor,
						surfaceColor);

					drawer.DrawRect(rect, brush);
				}
			}

			protected class MiddlePart : TabControlTabMiddlePart
			{
				public MiddlePart(BaseTabControl subClass) : base(subClass) { }

				public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
				{
					ThemeProp prop;

					// HoverFocus counts as selected, so a hovered selected tab keeps the selected
					// look rather than changing to the normal tab props.
					if (state == ControlState.Focus || state == ControlState.HoverFocus)
					{
						prop = ((BaseTabControl)_subClass).TabSelectProps;
					}
					else
					{
						prop = ((BaseTabControl)_subClass).TabProps;
					}

					// An override takes effect only while DrawPreview has set it; otherwise the
					// width comes from the chosen prop set, which both variants set to 0.
					int thickness = (((BaseTabControl)_subClass).OverrideBorderWidth >= 0 ? ((BaseTabControl)_subClass).OverrideBorderWidth : (int)prop.BorderWidth);
					int radius = (((BaseTabControl)_subClass).OverrideBorderRadius >= 0 ? ((BaseTabControl)_subClass).OverrideBorderRadius : ((BaseTabControl)_subClass).TabRadius);

					rect.Height -= 1;           // Our tabs share a single pixel between the lower tab border and the 
												// upper child(the window under it)border. We don't want two borders there (a black line).
												// For now we fix this by shorting the the tab by one pixel. This is which the extra pixel added
												// in the panel class (for the 1 by tab border) doesn't leave a space beteen those two borders.
					Brush brush = ThemeHelper.CreateBrush(
						rect,
						(ThemeGradient)prop.BgGradient,
						IThemeHelper.StateColor((Color)prop.BgColor, state),
						(Color)prop.BgGradientColor);

					// Only the top corners are rounded, and the border style comes from the same
					// prop set as the colors.
					ThemeHelper.DrawShape(
						drawer,
						rect,
						ThemeHelper.RoundRectLocation.Top,
						radius,
						brush,
						new Pen(IThemeHelper.StateColor((Color)prop.BorderColor, state), thickness, (ThemeLineStyle)prop.BorderStyle));
				}
			}
		}
		#endregion

		#region ModalTabControl
		private class ModalTabControl : BaseTabControl
		{
			public ModalTabControl(ThemeClass themeClass, ThemeSubClassId id)
				: base(themeClass, "Modal Tab Control", id)
			{
			}

			/// <summary>
			/// These metric values are reported separately from the TabRadius field (5) that the
			/// parts use for drawing; unhandled metrics fall through to the base.
			/// </summary>
			public override int GetTabMetric(ThemedTabControlMetrics controlMetric)
			{
				switch (controlMetric)
				{
					case ThemedTabControlMetrics.TabRadius:
						return 12;
					case ThemedTabControlMetrics.TabBorderWidth:
						return 5;
					case ThemedTabControlMetrics.TabSelectBuffer:
						return 9;
				}

				return base.GetTabMetric(controlMetric);
			}

			protected override void SetTabProps()
			{
				// Must run first so the _prop defaults and TabRadius are in place before the tab
				// sets are filled.
				base.SetTabProps();

				_prop.Shape = ShapeType.RoundedRect1;
				
				// Unselected tabs use a light-to-dark gradient with gray text, and the selected
				// tab is flat white with darker text; all tab borders are transparent with zero
				// width.
				TabProps.BgColor = new ThemeColorRef(Color.FromArgb(255, 204, 204, 204));
				TabProps.BgGradient = ThemeGradient.ToSurfaceColor;
				TabProps.BgGradientColor = new ThemeColorRef(Color.FromArgb(255, 68, 68, 68 ));
				TabProps.BorderColor = Color.Transparent;
				TabProps.BorderWidth = 0;

				TabProps.FontSize = 16;
				TabProps.FontColor = Color.Gray;
				TabProps.FontBgColor = Color.Transparent;
				TabProps.FontStyle = new ThemeEnumRef<Common.Base.DataTypes.AtomFontStyle>();

				TabSelectProps.BgColor = Color.White;
				TabSelectProps.BgGradient = ThemeGradient.None;
				TabSelectProps.BorderColor = Color.Transparent;
				TabSelectProps.BorderWidth = 0;

				TabSelectProps.FontSize = 16;
				TabSelectProps.FontColor = Color.FromArgb(255, 45, 45, 45);
				TabSelectProps.FontBgColor = Color.Transparent;
				TabSelectProps.FontStyle = new ThemeEnumRef<Common.Base.DataTypes.AtomFontStyle>();
				
				// The area under the tabs fades from white toward light gray and is drawn by
				// BackgroundPart with its bottom corners rounded.
				TabBackgroundProps.BgColor = Color.White;
				TabBackgroundProps.BgGradient = ThemeGradient.ToSurfaceColor;
				TabBackgroundProps.BgGradientColor = new ThemeColorRef(Color.FromArgb(255, 213, 213, 213));
				TabBackgroundProps.BorderColor = Color.Transparent;
				TabBackgroundProps.BorderWidth = 0;
			}

			protected override ThemePart CreatePart(ThemedTabControlPart themedTabControlPart)
			{
				// Replaces only the TabBackground part; every other part still comes from the base
				// mapping.
				if (themedTabControlPart == ThemedTabControlPart.TabBackground)
				{
					return new ModalTabBackgroundPart(this);
				}

				return base.CreatePart(themedTabControlPart);
			}

			protected class ModalTabBackgroundPart : TabBackgroundPart
			{
				public ModalTabBackgroundPart(BaseTabControl subClass) : base(subClass) { }

				public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
				{
					Color surfaceColor = Color.FromArgb(255, 64, 64, 64);
					Brush brush = ThemeHelper.CreateBrush(
						rect,
						ThemeGradient.None,
						surfaceColor,
						surfaceColor);

					// A zero-width pen in the fill color means only the rounded-top dark fill
					// shows, with no visible outline.
					int radius = 6;
					int thickness = 0;

					ThemeHelper.DrawShape(
						drawer,
						rect,
						ThemeHelper.RoundRectLocation.Top,
						radius,
						brush,
						new Pen(surfaceColor, thickness));
				}
			}
		}
		#endregion

		#region PageTabControl
		private class PageTabControl : BaseTabControl
		{
			public PageTabControl(ThemeClass themeClass, ThemeSubClassId id)
				: base(themeClass, "Page Tab Control", id)
			{
			}

			/// <summary>
			/// Same width and select buffer as the modal variant, but reports a much larger tab
			/// radius metric.
			/// </summary>
			public override int GetTabMetric(ThemedTabControlMetrics controlMetric)
			{
				switch (controlMetric)
				{
					case ThemedTabControlMetrics.TabRadius:
						return 130;
					case ThemedTabControlMetrics.TabBorderWidth:
						return 5;
					case ThemedTabControlMetrics.TabSelectBuffer:
						return 9;
				}

				return base.GetTabMetric(controlMetric);
			}

			/// <summary>
			/// This variant keeps the base CreatePart, so its tab background is the flat dark
			/// rectangle, and its background and selected tab share one flat gray.
			/// </summary>
			protected override void SetTabProps()
			{
				base.SetTabProps();
				
				TabProps.BgColor = new ThemeColorRef(Color.FromArgb(255, 152, 152, 152));
				TabProps.BgGradient = ThemeGradient.ToSurfaceColor;
				TabProps.BgGradientColor = new ThemeColorRef(Color.FromArgb(255, 124, 124, 124));
				TabProps.BorderColor = Color.Transparent;
				TabProps.BorderWidth = 0;

				TabProps.FontSize = 16;
				TabProps.FontColor = Color.Gray;
				TabProps.FontBgColor = Color.Transparent;
				TabProps.FontStyle = new ThemeEnumRef<Common.Base.DataTypes.AtomFontStyle>();

				TabSelectProps.BgColor = new ThemeColorRef(Color.FromArgb(255, 198, 198, 198));
				TabSelectProps.BgGradient = ThemeGradient.None;
				TabSelectProps.BorderColor = Color.Transparent;
				TabSelectProps.BorderWidth = 0;

				TabSelectProps.FontSize = 16;
				TabSelectProps.FontColor = Color.FromArgb(255, 45, 45, 45);
				TabSelectProps.FontBgColor = Color.Transparent;
				TabSelectProps.FontStyle = new ThemeEnumRef<Common.Base.DataTypes.AtomFontStyle>();
				
				TabBackgroundProps.BgColor = new ThemeColorRef(Color.FromArgb(255, 198, 198, 198));
				TabBackgroundProps.BgGradient = ThemeGradient.None;
				TabBackgroundProps.BorderColor = Color.Transparent;
				TabBackgroundProps.BorderWidth = 0;
			}
		}
		#endregion
	}

	public class SystemPagesGroupboxClass : ThemeGroupboxClass
	{
		/// <summary>
		/// Registration below follows this order, with each value used as the id index.
		/// </summary>
		internal enum GroupboxSubClassId
		{
			Titled = 0,
			Hidden,
			Headless
		}

		public SystemPagesGroupboxClass(Theme theme) : base(theme, null)
		{
			AddSubClass(new SystemPagesGroupboxTitled(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, (int)GroupboxSubClassId.Titled)));
			AddSubClass(new SystemPagesGroupboxHidden(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, (int)GroupboxSubClassId.Hidden)));
			AddSubClass(new SystemPagesGroupboxHeadless(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, (int)GroupboxSubClassId.Headless)));
		}

		#region SystemPagesGroupboxTitled
		private class SystemPagesGroupboxTitled : ThemedGroupbox
		{
			/// <summary>
			/// Fixed corner radius used by the drawing, text and client-rect methods alike.
			/// </summary>
			private const int _margin = 5;

			ThemeProp _titleProp;
			private int _groupboxRadius = 5;

			public SystemPagesGroupboxTitled(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Titled Group Box", id)
			{
				// A new ThemeProp replaces the inherited _prop, so the base's defaults do not
				// carry over to this variant.
				_prop = new ThemeProp(_theme, null);

				_prop.BgColor = new ThemeColorRef(null, 0, 0);
				_prop.BgGradient = ThemeGradient.None;
				_prop.BorderColor = new ThemeColorRef(null, 0, 4);
				_prop.BorderWidth = 1;
				_prop.Shape = ShapeType.RoundedRect1;

				_titleProp = new ThemeProp(_theme, null);
				_titleProp.BgColor = Color.FromArgb(255, 96, 96, 96);
				_titleProp.BgGradient = ThemeGradient.ToSurfaceColor;
				_titleProp.BgGradientColor = Color.FromArgb(255, 64, 64, 64);
				_titleProp.BorderColor = Color.FromArgb(255, 64, 64, 64);
				_titleProp.BorderWidth = 1;
				_titleProp.Shape = ShapeType.Rectangle;

				_titleProp.FontSize = 14;
				_titleProp.FontColor = Color.White;
				_titleProp.FontBgColor = Color.Transparent;
				_titleProp.FontStyle = new ThemeEnumRef<Common.Base.DataTypes.AtomFontStyle>();
			}

			/// <summary>
			/// The title strip is 2.5 times the text size tall: at size 14 the ascent is 35. The
			/// body starts at ascent minus the border width (34 at width 1), so the two shapes
			/// share one border line. The body is drawn first and the title over it.
			/// </summary>
			private void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state, int txtSize, int borderWidth, int borderRadius)
			{
				int ascent = txtSize * 5 / 2;

				Rectangle titleRect = rect;
				titleRect.Height = ascent;

				Rectangle rect2 = rect;
				rect2.Y += ascent - borderWidth;
				rect2.Height -= ascent - borderWidth;

				DrawingPath path = ThemeHelper.RoundRect(rect2, ThemeHelper.RoundRectLocation.Bottom, borderRadius, borderWidth);
				ThemeHelper.DrawThemeShape(drawer, path, _prop, props, state);

				path = ThemeHelper.RoundRect(titleRect, ThemeHelper.RoundRectLocation.Top, borderRadius, borderWidth);
				ThemeHelper.DrawThemeShape(drawer, path, _titleProp, props, state);
			}

			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
			{
				// Font size comes from the title props and border width from the body props, each
				// resolved against the caller's props.
				int txtSize = _titleProp.GetFontSize(props);
				int borderWidth = _prop.GetBorderWidth(props);
				int borderRadius = _groupboxRadius;

				Draw(drawer, rect, props, state, txtSize, borderWidth, borderRadius);
			}

			public override void DrawPreview(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
			{
				// Fixed values keep the preview small: text size 5 gives an ascent of 12, with a
				// 1-pixel border and radius 2.
				Draw(drawer, rect, props, state, 5, 1, 2);
			}

			public override void DrawText(ShapeDrawer drawer, Rectangle rect, ThemeProp props,
				ControlState state, string text)
			{
				int txtSize = _titleProp.GetFontSize(props);
				int borderRadius = _groupboxRadius;

				// Text is kept inside the rounded corners horizontally and centered vertically: at
				// size 14 it moves down 3 and loses 7 of height.
				rect.X += borderRadius;
				rect.Width -= borderRadius * 2;
				rect.Y += txtSize / 4;
				rect.Height -= txtSize / 2;

				ThemeHelper.DrawThemeText(drawer, text, rect, _titleProp, props, state);
			}

			public override Rectangle GetRect(ThemeRect rectType, Rectangle rect, ThemeProp props)
			{
				if (rectType == ThemeRect.Client)
				{
					// The client area starts 2 pixels below the title strip: at size 14 the top
					// inset is 37. The side inset is Max(2, title border width), here 2. This uses
					// the title border width while Draw uses the body's.
					int ascent = _titleProp.GetFontSize(props) * 5 / 2;
					int thickness = _titleProp.GetBorderWidth(props);

					int inset = Math.Max(_groupboxRadius / 2, thickness);

					return ThemeHelper.InsetRect(rect, inset, inset, ascent + 2, inset);
				}

				return rect;
			}
		}
		#endregion

		#region SystemPagesGroupboxHeadless
		private class SystemPagesGroupboxHeadless : ThemedGroupbox
		{
			public SystemPagesGroupboxHeadless(ThemeClass themeClass, ThemeSubClassId id)
				: base(themeClass, "Headless Group Box", id)
			{
				// Adjusts the inherited _prop instead of replacing it, so the base's other
				// defaults stay in effect.
				_prop.BgColor = new ThemeColorRef(Color.Transparent, 0, 0);
				_prop.BorderColor = new ThemeColorRef(Color.FromArgb(255, 102, 102, 102));
				_prop.BorderWidth = 2;
			}

			/// <summary>
			/// Reported as true so the base treats this group box as having no title area.
			/// </summary>
			protected override bool IsHeadless => true;
		}
		#endregion

		#region SystemPagesGroupboxHidden
		private class SystemPagesGroupboxHidden : ThemedGroupbox
		{
			public SystemPagesGroupboxHidden(ThemeClass themeClass, ThemeSubClassId id)
				: base(themeClass, "Hidden Group Box", id)
			{
			}

			/// <summary>
			/// Both draw methods are empty, so nothing is painted; GetRect is not overridden, so
			/// the base client rect still applies.
			/// </summary>
			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
			{ }

			public override void DrawText(ShapeDrawer drawer, Rectangle rect, ThemeProp props,
				ControlState state, string text)
			{
			}
		}
		#endregion
	}
}
