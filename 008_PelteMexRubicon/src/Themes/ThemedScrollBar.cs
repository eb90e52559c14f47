/*
 * Builds a scroll-bar theme sub-class that owns nineteen drawable parts: the scroll-bar arrows,
 * thumbs and tracks, plus track-bar and progress pieces. The constructor fills the part list in a
 * fixed order through AddPart. AddPart tries the virtual CreatePart hook first, then the built-in
 * factory DoCreatePart, and finally a ThemeDefaultPart. The named properties read parts back by
 * list index, so they depend on that order. Draw lays out a horizontal or a vertical bar in a
 * 20-pixel band and hands each sub-rectangle to one part's Draw. Each nested part class sets its
 * own colours in _prop and paints either through ThemeHelper.DrawThemeShape or directly with the
 * ShapeDrawer.
 */
using System.Drawing;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Themes;
using Brush = PelteMex.Rubicon.Drawing.Shapes.Brush;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;

namespace PelteMex.Rubicon.Themes
{
	//-- ThemedScrollBar Definition ---------------------------------------------

	public abstract class ThemedScrollBar : ThemeSubClass
	{
		/// <summary>
		/// These indices mirror the AddPart order in the constructor: 0–9 are the scroll-bar
		/// pieces, 16 is TrackBarProgressFill, 17 is ProgressFill and 18 is TrackBarProgressThumb.
		/// Slots 10–15 have no property, and reordering the AddPart calls changes what each
		/// property returns.
		/// </summary>
		public ThemePart LeftArrow => _partList[0];
		public ThemePart RightArrow => _partList[1];
		public ThemePart UpArrow => _partList[2];
		public ThemePart DownArrow => _partList[3];
		public ThemePart HorizontalThumb => _partList[4];
		public ThemePart VerticalThumb => _partList[5];
		public ThemePart LeftTrack => _partList[6];
		public ThemePart RightTrack => _partList[7];
		public ThemePart TopTrack => _partList[8];
		public ThemePart BottomTrack => _partList[9];
		public ThemePart TrackBarProgressFill => _partList[16];
		public ThemePart TrackBarProgressThumb => _partList[18];
		public ThemePart ProgressFill => _partList[17];

		/// <summary>
		/// Each AddPart call appends exactly one entry, so the nineteen calls yield indices 0–18.
		/// CreatePart is virtual, so an override runs during this base constructor, before the
		/// derived class's constructor body, and it must not depend on fields that body sets.
		/// </summary>
		protected ThemedScrollBar(ThemeClass themeClass, string name, ThemeSubClassId id) : base(themeClass, name, id)
		{
			AddPart(ThemedScrollBarPart.LeftArrow);
			AddPart(ThemedScrollBarPart.RightArrow);
			AddPart(ThemedScrollBarPart.UpArrow);
			AddPart(ThemedScrollBarPart.DownArrow);
			AddPart(ThemedScrollBarPart.HorizontalThumb);
			AddPart(ThemedScrollBarPart.VerticalThumb);
			AddPart(ThemedScrollBarPart.LeftTrack);
			AddPart(ThemedScrollBarPart.RightTrack);
			AddPart(ThemedScrollBarPart.TopTrack);
			AddPart(ThemedScrollBarPart.BottomTrack);
			AddPart(ThemedScrollBarPart.TrackBarTrack);
			AddPart(ThemedScrollBarPart.TrackBarVerticalTrack);
			AddPart(ThemedScrollBarPart.TrackBarThumb);
			AddPart(ThemedScrollBarPart.TrackBarVerticalThumb);
			AddPart(ThemedScrollBarPart.ProgressTrack);
			AddPart(ThemedScrollBarPart.VerticalProgressTrack);
			AddPart(ThemedScrollBarPart.TrackBarProgressFill);
			AddPart(ThemedScrollBarPart.ProgressFill);
			AddPart(ThemedScrollBarPart.TrackBarProgressThumb);
		}

		public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
		{
			// A rect wider than it is tall gets the horizontal layout. A square rect or a taller
			// one gets the vertical layout.
			if (rect.Width > rect.Height)
			{
				// The band is forced to 20 pixels tall, with Y set to (height − 20) / 2.
				rect.Y = (rect.Height - 20) / 2;
				rect.Height = 20;

				int sz = rect.Height;
				// The thumb takes half the space between the two arrows, and the track takes the
				// rest, so any odd pixel goes to the track. Example: width 200 gives sbw = (200 −
				// 40) / 2 = 80, a thumb at X+20 and a track at X+100, 80 wide. Width 201 gives a
				// thumb of 80 and a track of 81.
				int sbw = (rect.Width - (sz * 2)) / 2;

				// All four parts are given null for props. Each part's Draw combines that with its
				// own _prop.
				LeftArrow.Draw(drawer, new Rectangle(rect.X, rect.Y, sz, sz), null, state);
				HorizontalThumb.Draw(drawer, new Rectangle(rect.X + sz, rect.Y, sbw, rect.Height), null, state);
				RightTrack.Draw(drawer, new Rectangle(rect.X + sz + sbw, rect.Y, rect.Width - ((sz * 2) + sbw), rect.Height), null, state);
				// The right arrow is anchored to rect.Right, so it ends flush with the band
				// however the middle widths round.
				RightArrow.Draw(drawer, new Rectangle(rect.Right - sz, rect.Y, sz, sz), null, state);
			}
			else
			{
				// The vertical layout mirrors the horizontal one: a 20-pixel-wide band at X =
				// (width − 20) / 2, with sz = 20 for the square arrows.
				rect.X = (rect.Width - 20) / 2;
				rect.Width = 20;

				int sz = rect.Width;
				int sbh = (rect.Height - (sz * 2)) / 2;

				// For any height of 41 or less the arrows leave no room and sbh is clamped to 1.
				// For example, height 30 gives (30 − 40) / 2 = −5, because integer division
				// truncates toward zero, and then 1.
				if (sbh <= 0)
				{
					sbh = 1;
				}

				UpArrow.Draw(drawer, new Rectangle(rect.X, rect.Y, sz, sz), null, state);
				VerticalThumb.Draw(drawer, new Rectangle(rect.X, rect.Y + sz, rect.Width, sbh), null, state);
				BottomTrack.Draw(drawer, new Rectangle(rect.X, rect.Y + sz + sbh, rect.Width, rect.Height - ((sz * 2) + sbh)), null, state);
				// The down arrow is anchored to rect.Bottom, so it always ends at the band's
				// bottom edge.
				DownArrow.Draw(drawer, new Rectangle(rect.X, rect.Bottom - sz, sz, sz), null, state);
			}
		}

		/// <summary>
		/// The built-in factory is tried again in case an override returned null, and
		/// ThemeDefaultPart is the last resort. This keeps the list free of nulls and keeps each
		/// index aligned with its part.
		/// </summary>
		private void AddPart(ThemedScrollBarPart themedScrollBarPart)
		{
			ThemePart part = CreatePart(themedScrollBarPart);

			if (part == null)
			{
				part = DoCreatePart(themedScrollBarPart);
			}

			_partList.Add(part ?? new ThemeDefaultPart(this));
		}

		/// <summary>
		/// The default implementation only delegates to the built-in factory. A subclass overrides
		/// it to substitute a part, and returning null falls back to the built-in one.
		/// </summary>
		protected virtual ThemePart CreatePart(ThemedScrollBarPart themedScrollBarPart)
		{
			return DoCreatePart(themedScrollBarPart);
		}

		/// <summary>
		/// Maps each enum value to its nested part class, constructed with this sub-class as owner.
		/// Any value not listed returns null, which AddPart replaces with a ThemeDefaultPart.
		/// </summary>
		private ThemePart DoCreatePart(ThemedScrollBarPart themedScrollBarPart)
		{
			switch (themedScrollBarPart)
			{
				case ThemedScrollBarPart.LeftArrow: return new LeftArrowPart(this);
				case ThemedScrollBarPart.RightArrow: return new RightArrowPart(this);
				case ThemedScrollBarPart.UpArrow: return new UpArrowPart(this);
				case ThemedScrollBarPart.DownArrow: return new DownArrowPart(this);
				case ThemedScrollBarPart.HorizontalThumb: return new HorizontalThumbPart(this);
				case ThemedScrollBarPart.VerticalThumb: return new VerticalThumbPart(this);
				case ThemedScrollBarPart.LeftTrack: return new LeftTrackPart(this);
				case ThemedScrollBarPart.RightTrack: return new RightTrackPart(this);
				case ThemedScrollBarPart.TopTrack: return new TopTrackPart(this);
				case ThemedScrollBarPart.BottomTrack: return new BottomTrackPart(this);
				case ThemedScrollBarPart.TrackBarTrack: return new TrackBarTrackPart(this);
				case ThemedScrollBarPart.TrackBarVerticalTrack: return new TrackBarVerticalTrackPart(this);
				case ThemedScrollBarPart.TrackBarThumb: return new TrackBarThumbPart(this);
				case ThemedScrollBarPart.TrackBarVerticalThumb: return new TrackBarVerticalThumbPart(this);
				case ThemedScrollBarPart.ProgressTrack: return new ProgressTrackPart(this);
				case ThemedScrollBarPart.VerticalProgressTrack: return new VerticalProgressTrackPart(this);
				case ThemedScrollBarPart.TrackBarProgressFill: return new TrackBarProgressFillPart(this);
				case ThemedScrollBarPart.ProgressFill: return new ProgressFillPart(this);
				case ThemedScrollBarPart.TrackBarProgressThumb: return new TrackBarProgressThumbPart(this);
				default: return null;
			}
		}

		//-- ThemedScrollBar Parts ----------------------------------------------

		private static void NonThemeTrackRect(ShapeDrawer drawer, Rectangle rect, ControlState state)
		{
		}

		protected class TrackBarTrackPart : ThemePart
		{
			public TrackBarTrackPart(ThemeSubClass subClass) : base(subClass, "TrackBarTrack")
			{
				_prop.BgColor = new ThemeColorRef(Color.FromArgb(255, 184, 193, 198));
				_prop.BorderColor = new ThemeColorRef(Color.FromArgb(255, 184, 193, 198));
			}

			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
			{
				// DrawThemeShape receives the part's own defaults in _prop together with the
				// caller's props and state. Most parts below draw with this same call.
				ThemeHelper.DrawThemeShape(drawer, rect, _prop, props, state);
			}

			/// <summary>
			/// The fixed 4-pixel thickness is the same value the other horizontal track and fill
			/// parts report.
			/// </summary>
			public override int GetPartHeight()
			{
				return 4;
			}
		}

		protected class TrackBarProgressFillPart : ThemePart
		{
			public TrackBarProgressFillPart(ThemeSubClass subClass) : base(subClass, "TrackBarProgressFill")
			{
				_prop.BgColor = new ThemeColorRef(Color.FromArgb(255, 0, 175, 102));
				_prop.BorderColor = new ThemeColorRef(Color.FromArgb(255, 0, 175, 102));
			}

			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
			{
				ThemeHelper.DrawThemeShape(drawer, rect, _prop, props, state);
			}

			public override int GetPartHeight()
			{
				return 4;
			}
		}

		protected class ProgressFillPart : ThemePart
		{
			public ProgressFillPart(ThemeSubClass subClass) : base(subClass, "ProgressFill")
			{
				_prop.BgColor = new ThemeColorRef(Color.FromArgb(255, 0, 0, 0));
				_prop.BorderColor = new ThemeColorRef(Color.FromArgb(255, 0, 0, 0));
				// This part sets its shape to Rectangle explicitly. Parts that leave Shape unset
				// keep whatever _prop starts with.
				_prop.Shape = ShapeType.Rectangle;
			}

			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
			{
				ThemeHelper.DrawThemeShape(drawer, rect, _prop, props, state);
			}

			public override int GetPartHeight()
			{
				return 4;
			}
		}

		protected class ProgressThumbPart : ThemePart
		{
			public ProgressThumbPart(ThemeSubClass subClass) : base(subClass, "ProgressThumb")
			{
				_prop.BgColor = new ThemeColorRef(Color.FromArgb(255, 0, 175, 102));
				_prop.BorderColor = new ThemeColorRef(Color.FromArgb(255, 0, 175, 102));
			}

			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
			{
				// Drawn directly instead of through DrawThemeShape: an ellipse filling rect with a
				// 1-pixel border, its colours and border style resolved from _prop against props.
				int borderThickness = 1;
				Pen border = new Pen(_prop.GetBorderColor(props), borderThickness, _prop.GetBorderStyle(props));

				Brush bg = new Brush(_prop.GetBgColor(props));

				drawer.DrawEllipse(rect, border, bg);
			}

			/// <summary>
			/// Fixed 10-pixel width.
			/// </summary>
			public override int GetPartWidth()
			{
				return 10;
			}
		}

		protected class ProgressTrackPart : ThemePart
		{
			public ProgressTrackPart(ThemeSubClass subClass) : base(subClass, "TrackBarTrack")
			{
				_prop.BgColor = new ThemeColorRef(Color.FromArgb(255, 184, 193, 198));
				_prop.BorderColor = new ThemeColorRef(Color.FromArgb(255, 184, 193, 198));
				_prop.Shape = ShapeType.Rectangle;
			}

			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
			{
				ThemeHelper.DrawThemeShape(drawer, rect, _prop, props, state);
			}

			public override int GetPartHeight()
			{
				return 4;
			}
		}

		protected class VerticalProgressTrackPart : ThemePart
		{
			public VerticalProgressTrackPart(ThemeSubClass subClass) : base(subClass, "TrackBarVerticalTrack")
			{
				_prop.BgColor = new ThemeColorRef(Color.FromArgb(255, 184, 193, 198));
				_prop.BorderColor = new ThemeColorRef(Color.FromArgb(255, 184, 193, 198));
				_prop.Shape = ShapeType.Rectangle;
			}

			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
			{
				ThemeHelper.DrawThemeShape(drawer, rect, _prop, props, state);
			}

			/// <summary>
			/// Vertical track parts report a width of 4 where the horizontal ones report a height
			/// of 4.
			/// </summary>
			public override int GetPartWidth()
			{
				return 4;
			}
		}

		protected class TrackBarProgressThumbPart : ThemePart
		{
			public TrackBarProgressThumbPart(ThemeSubClass subClass) : base(subClass, "TrackBarProgressThumb")
			{
				_prop.BgColor = new ThemeColorRef(Color.FromArgb(255, 0, 175, 102));
				_prop.BorderColor = new ThemeColorRef(Color.FromArgb(255, 0, 134, 88));
			}

			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
			{
				// The border thickness scales with the thumb's width and is truncated. Width 10
				// gives (int)2.5 = 2, width 4 gives 1, and any width under 4 gives 0.
				int borderThickness = (int)(rect.Width * 0.25);
				Pen border = new Pen(_prop.GetBorderColor(props), borderThickness, _prop.GetBorderStyle(props));

				Brush bg = new Brush(_prop.GetBgColor(props));

				// The ellipse is filled with bg and outlined with border in a single call.
				drawer.DrawEllipse(rect, border, bg);
			}

			public override int GetPartWidth()
			{
				return 10;
			}
		}

		protected class TrackBarVerticalTrackPart : ThemePart
		{
			public TrackBarVerticalTrackPart(ThemeSubClass subClass) : base(subClass, "TrackBarVerticalTrack")
			{
				_prop.BgColor = new ThemeColorRef(Color.FromArgb(255, 184, 193, 198));
				_prop.BorderColor = new ThemeColorRef(Color.FromArgb(255, 184, 193, 198));
			}

			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
			{
				ThemeHelper.DrawThemeShape(drawer, rect, _prop, props, state);
			}

			public override int GetPartWidth()
			{
				return 4;
			}
		}

		protected class TrackBarThumbPart : ThemePart
		{
			public TrackBarThumbPart(ThemeSubClass subClass) : base(subClass, "TrackBarThumb")
			{
				_prop.BgColor = new ThemeColorRef(Color.FromArgb(255, 146, 171, 191));
				_prop.BorderColor = new ThemeColorRef(Color.FromArgb(255, 146, 171, 191));
			}

			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
			{
				ThemeHelper.DrawThemeShape(drawer, rect, _prop, props, state);
			}

			/// <summary>
			/// Fixed 10-pixel width for the horizontal track-bar thumb.
			/// </summary>
			public override int GetPartWidth()
			{
				return 10;
			}
		}

		protected class TrackBarVerticalThumbPart : ThemePart
		{
			public TrackBarVerticalThumbPart(ThemeSubClass subClass) : base(subClass, "TrackBarVerticalThumb")
			{
				_prop.BgColor = new ThemeColorRef(Color.FromArgb(255, 146, 171, 191));
				_prop.BorderColor = new ThemeColorRef(Color.FromArgb(255, 146, 171, 191));
			}

			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
			{
				ThemeHelper.DrawThemeShape(drawer, rect, _prop, props, state);
			}

			/// <summary>
			/// The vertical thumb reports a 10-pixel height instead of a width.
			/// </summary>
			public override int GetPartHeight()
			{
				return 10;
			}
		}

		protected class LeftArrowPart : ThemePart
		{
			public LeftArrowPart(ThemeSubClass subClass) : base(subClass, "LeftArrow")
			{
				_prop.BgColor = new ThemeColorRef(Color.FromArgb(255, 233, 233, 241));
				_prop.BorderColor = new ThemeColorRef(Color.FromArgb(255, 233, 233, 241));
			}

			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
			{
				// The background shape is drawn first, so the arrow outline drawn afterwards sits
				// on top of it.
				ThemeHelper.DrawThemeShape(drawer, rect, _prop, props, state);

				// The arrow box is 60% of rect in each direction and centred in it. For a 20×20
				// rect it is 12×12, starting 4 pixels in from each edge.
				float arrowWidth = rect.Width * 0.6f;
				float arrowHeight = rect.Height * 0.6f;
				RectangleF arrowRect = new RectangleF(rect.X + (rect.Width - arrowWidth) / 2.0f, rect.Y + (rect.Height - arrowHeight) / 2.0f, arrowWidth, arrowHeight);

				float centerX = arrowRect.Width / 2 + arrowRect.Left;
				float centerY = arrowRect.Height / 2 + arrowRect.Top;

				// Black 1-pixel pen. The arrow is only stroked, never filled.
				Pen pen = new Pen(Color.Black, 1, 0);

				DrawingPath path = new DrawingPath();
				path.StartFigure();
				// Two edges run from the top-centre to the left midpoint and on to the
				// bottom-centre. CloseFigure adds the third edge, giving an outlined triangle
				// pointing left.
				path.AddLine(centerX, arrowRect.Top, arrowRect.Left, centerY);
				path.AddLine(arrowRect.Left, centerY, centerX, arrowRect.Bottom);
				path.CloseFigure();

				drawer.DrawPath(path, pen);
			}
		}

		protected class RightArrowPart : ThemePart
		{
			public RightArrowPart(ThemeSubClass subClass) : base(subClass, "RightArrow")
			{
				_prop.BgColor = new ThemeColorRef(Color.FromArgb(255, 233, 233, 241));
				_prop.BorderColor = new ThemeColorRef(Color.FromArgb(255, 233, 233, 241));
			}

			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
			{
				ThemeHelper.DrawThemeShape(drawer, rect, _prop, props, state);

				float arrowWidth = rect.Width * 0.6f;
				float arrowHeight = rect.Height * 0.6f;
				RectangleF arrowRect = new RectangleF(rect.X + (rect.Width - arrowWidth) / 2.0f, rect.Y + (rect.Height - arrowHeight) / 2.0f, arrowWidth, arrowHeight);

				float centerX = arrowRect.Width / 2 + arrowRect.Left;
				float centerY = arrowRect.Height / 2 + arrowRect.Top;

				Pen pen = new Pen(Color.Black, 1, 0);

				DrawingPath path = new DrawingPath();
				path.StartFigure();
				// Same construction as the left arrow, but the apex is the right midpoint, so the
				// triangle points right.
				path.AddLine(centerX, arrowRect.Top, arrowRect.Right, centerY);
				path.AddLine(arrowRect.Right, centerY, centerX, arrowRect.Bottom);
				path.CloseFigure();

				drawer.DrawPath(path, pen);
			}
		}

		protected class UpArrowPart : ThemePart
		{
			public UpArrowPart(ThemeSubClass subClass) : base(subClass, "UpArrow")
			{
				_prop.BgColor = new ThemeColorRef(Color.FromArgb(255, 233, 233, 241));
				_prop.BorderColor = new ThemeColorRef(Color.FromArgb(255, 233, 233, 241));
			}

			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
			{
				ThemeHelper.DrawThemeShape(drawer, rect, _prop, props, state);

				float arrowWidth = rect.Width * 0.6f;
				float arrowHeight = rect.Height * 0.6f;
				RectangleF arrowRect = new RectangleF(rect.X + (rect.Width - arrowWidth) / 2.0f, rect.Y + (rect.Height - arrowHeight) / 2.0f, arrowWidth, arrowHeight);

				float centerX = arrowRect.Width / 2 + arrowRect.Left;
				float centerY = arrowRect.Height / 2 + arrowRect.Top;

				Pen pen = new Pen(Color.Black, 1, 0);

				DrawingPath path = new DrawingPath();
				path.StartFigure();
				// Both strokes start at the top-centre apex, one going to the left midpoint and
				// one to the right. CloseFigure is then called on that figure.
				path.AddLine(centerX, arrowRect.Top, arrowRect.Left, centerY);
				path.AddLine(centerX, arrowRect.Top, arrowRect.Right, centerY);
				path.CloseFigure();

				drawer.DrawPath(path, pen);
			}
		}

		protected class DownArrowPart : ThemePart
		{
			public DownArrowPart(ThemeSubClass subClass) : base(subClass, "DownArrow")
			{
				_prop.BgColor = new ThemeColorRef(Color.FromArgb(255, 233, 233, 241));
				_prop.BorderColor = new ThemeColorRef(Color.FromArgb(255, 233, 233, 241));
			}

			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
			{
				ThemeHelper.DrawThemeShape(drawer, rect, _prop, props, state);

				float arrowWidth = rect.Width * 0.6f;
				float arrowHeight = rect.Height * 0.6f;
				RectangleF arrowRect = new RectangleF(rect.X + (rect.Width - arrowWidth) / 2.0f, rect.Y + (rect.Height - arrowHeight) / 2.0f, arrowWidth, arrowHeight);

				float centerX = arrowRect.Width / 2 + arrowRect.Left;
				float centerY = arrowRect.Height / 2 + arrowRect.Top;

				Pen pen = new Pen(Color.Black, 1, 0);

				DrawingPath path = new DrawingPath();
				path.StartFigure();
				// Both strokes start at the bottom-centre point, one going to the left midpoint
				// and one to the right, mirroring the up arrow vertically.
				path.AddLine(centerX, arrowRect.Bottom, arrowRect.Left, centerY);
				path.AddLine(centerX, arrowRect.Bottom, arrowRect.Right, centerY);
				path.CloseFigure();

				drawer.DrawPath(path, pen);
			}
		}

		/// <summary>
		/// Has no size override. The outer Draw gives this part sbw pixels along the horizontal
		/// bar.
		/// </summary>
		protected class HorizontalThumbPart : ThemePart
		{
			public HorizontalThumbPart(ThemeSubClass subClass) : base(subClass, "HorizontalThumb")
			{
				_prop.BgColor = new ThemeColorRef(Color.FromArgb(255, 146, 171, 191));
				_prop.BorderColor = new ThemeColorRef(Color.FromArgb(255, 146, 171, 191));
			}

			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
			{
				ThemeHelper.DrawThemeShape(drawer, rect, _prop, props, state);
			}
		}

		/// <summary>
		/// Has no size override. The outer Draw gives this part sbh pixels down the vertical bar.
		/// </summary>
		protected class VerticalThumbPart : ThemePart
		{
			public VerticalThumbPart(ThemeSubClass subClass) : base(subClass, "VerticalThumb")
			{
				_prop.BgColor = new ThemeColorRef(Color.FromArgb(255, 146, 171, 191));
				_prop.BorderColor = new ThemeColorRef(Color.FromArgb(255, 146, 171, 191));
			}

			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
			{
				ThemeHelper.DrawThemeShape(drawer, rect, _prop, props, state);
			}
		}

		protected class LeftTrackPart : ThemePart
		{
			public LeftTrackPart(ThemeSubClass subClass) : base(subClass, "LeftTrack")
			{
				_prop.BgColor = new ThemeColorRef(Color.FromArgb(255, 233, 233, 241));
				// The border colour matches the thumbs rather than this part's own background.
				// TopTrackPart and BottomTrackPart instead use their background colour for the
				// border.
				_prop.BorderColor = new ThemeColorRef(Color.FromArgb(255, 146, 171, 191));
			}

			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
			{
				ThemeHelper.DrawThemeShape(drawer, rect, _prop, props, state);
			}
		}

		/// <summary>
		/// The outer Draw uses this part for the space after the thumb in the horizontal layout.
		/// </summary>
		protected class RightTrackPart : ThemePart
		{
			public RightTrackPart(ThemeSubClass subClass) : base(subClass, "RightTrack")
			{
				_prop.BgColor = new ThemeColorRef(Color.FromArgb(255, 233, 233, 241));
				_prop.BorderColor = new ThemeColorRef(Color.FromArgb(255, 146, 171, 191));
			}

			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
			{
				ThemeHelper.DrawThemeShape(drawer, rect, _prop, props, state);
			}
		}

		protected class TopTrackPart : ThemePart
		{
			public TopTrackPart(ThemeSubClass subClass) : base(subClass, "TopTrack")
			{
				_prop.BgColor = new ThemeColorRef(Color.FromArgb(255, 233, 233, 241));
				_prop.BorderColor = new ThemeColorRef(Color.FromArgb(255, 233, 233, 241));
			}

			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
			{
				ThemeHelper.DrawThemeShape(drawer, rect, _prop, props, state);
			}
		}

		/// <summary>
		/// The outer Draw uses this part for the space below the thumb in the vertical layout.
		/// </summary>
		protected class BottomTrackPart : ThemePart
		{
			public BottomTrackPart(ThemeSubClass subClass) : base(subClass, "BottomTrack")
			{
				_prop.BgColor = new ThemeColorRef(Color.FromArgb(255, 233, 233, 241));
				_prop.BorderColor = new ThemeColorRef(Color.FromArgb(255, 233, 233, 241));
			}

			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
			{
				ThemeHelper.DrawThemeShape(drawer, rect, _prop, props, state);
			}
		}
	}
}
