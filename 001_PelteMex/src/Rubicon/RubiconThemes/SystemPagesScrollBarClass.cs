/*
 * Builds a scroll-bar theme class with three system subclasses: a default scroll bar, a plain
 * slider and a slider with tick marks. Both sliders derive from BaseSlider, which swaps in its own
 * track and thumb parts for both orientations. BaseSlider also stores the rectangle of the last
 * drawn track in TrackBarRect. The thumb part reads that rectangle, so the track must be drawn
 * before the thumb for the thumb hooks to see the current track. The track and thumb parts expose
 * before and after hooks. The plain slider uses them to fill the track up to the thumb in an
 * active colour. The ticked slider draws tick lines across the track and an active inner disc on
 * the thumb.
 */
using PelteMex.Themes;
using PelteMex.Rubicon.Themes;
using PelteMex.Rubicon.Drawing.Shapes;
using Brush = PelteMex.Rubicon.Drawing.Shapes.Brush;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;
using System.Drawing;

namespace PelteMex.Rubicon.RubiconThemes
{
	/// <summary>
	/// ScrollBarClass for Theme Editor's SystemPages.
	/// </summary>
	public class SystemPagesScrollBarClass : ThemeScrollBarClass
	{
		/// <summary>
		/// Each value is the last argument of a subclass id registered in the constructor, so ids
		/// and subclasses must stay paired.
		/// </summary>
		internal enum ScrollBarSubClassId
		{
			Default = 0,
			Slider_Plain = 1,
			Slider_Ticked = 2,
		}

		public SystemPagesScrollBarClass(Theme theme)
			: base(theme,null)
		{
			this.AddSubClass(new ScrollBarDefault(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, (int)ScrollBarSubClassId.Default)));
			this.AddSubClass(new SliderPlain(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, (int)ScrollBarSubClassId.Slider_Plain)));
			this.AddSubClass(new SliderTicked(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, (int)ScrollBarSubClassId.Slider_Ticked)));
		}

		class ScrollBarDefault : ThemedScrollBar
		{
			public ScrollBarDefault(ThemeClass themeClass, ThemeSubClassId id)
					: base(themeClass, "Default ScrollBar", id)
			{
			}
		} //end of ScrollBarDefault

		class BaseSlider:ThemedScrollBar
		{
			/// <summary>
			/// Copied into the track part's border width when that part is constructed, so later
			/// changes do not reach an existing track part. The plain slider's thumb reads it on
			/// every draw to inset its active fill.
			/// </summary>
			public int TrackBarBorderWidth=5;

			/// <summary>
			/// Set at the end of every track Draw; it stays an empty rectangle until a track has
			/// been drawn.
			/// </summary>
			public Rectangle TrackBarRect { get; set; }

			public BaseSlider(ThemeClass themeClass, string name, ThemeSubClassId id)
				:base(themeClass,name,id)
			{

			}

			/// <summary>
			/// The preview shows only the horizontal track, in the middle half of the area; no
			/// thumb is drawn.
			/// </summary>
			public override void DrawPreview(ShapeDrawer drawer, Rectangle rect, ThemeProp props, PelteMex.Core.ControlState state)
			{
				Rectangle r = rect;
				r.Y += r.Height / 4;
				r.Height /= 2;

				_parts[(int)ThemedScrollBarPart.TrackBarTrack].Draw(drawer, r, PelteMex.Core.ControlState.Normal);
			}

			/// <summary>
			/// Horizontal and vertical ids share one part class; orientation is decided at draw
			/// time from the rectangle's shape.
			/// </summary>
			protected override ThemePart CreatePart(ThemedScrollBarPart themedScrollBarPart)
			{              
                switch (themedScrollBarPart)
                {
                    case ThemedScrollBarPart.TrackBarTrack:
                    case ThemedScrollBarPart.TrackBarVerticalTrack:
                        return new BaseTrackBarTrackPart(this);
                    case ThemedScrollBarPart.TrackBarThumb:
                    case ThemedScrollBarPart.TrackBarVerticalThumb:
                        return new BaseTrackBarThumbPart(this);
					default:
						return base.CreatePart(themedScrollBarPart);
				}
			}

			protected class BaseTrackBarTrackPart : ThemePart
			{
				public BaseTrackBarTrackPart(ThemeSubClass subClass)
					: base(subClass, "TrackBarTrackPart")
				{
					// The cast assumes the owning subclass is a BaseSlider.
					_prop.BorderWidth = ((BaseSlider)_subClass).TrackBarBorderWidth;
					_prop.BorderColor = Color.FromArgb(0xFF, 0x66, 0x66, 0x66);
					_prop.BgColor = Color.FromArgb(0xFF, 0x38, 0x38, 0x38);
					_prop.BgGradient = ThemeGradient.None;
				}

				protected virtual void OnBeforeDrawTrack(ShapeDrawer drawer, Rectangle rectTrack, ThemeProp props, PelteMex.Core.ControlState state)
				{
				}

				protected virtual void OnAfterDrawTrack(ShapeDrawer drawer, Rectangle rectTrack, ThemeProp props, PelteMex.Core.ControlState state)
				{
				}

				/// <summary>
				/// Order matters: the before hook, then the track body, then the after hook, and
				/// finally the rectangle is recorded for the thumb.
				/// </summary>
				public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, PelteMex.Core.ControlState state)
				{
					OnBeforeDrawTrack(drawer, rect, props, state);

					int borderWidth= _prop.GetBorderWidth(props);
					Brush bgBrush = ThemeHelper.CreateBrush(rect, _prop.GetBgGradient(props),
							IThemeHelper.StateColor(_prop.GetBgColor(props), state), _prop.GetBgGradientColor(props));

					Pen border=new Pen(IThemeHelper.StateColor(_prop.GetBorderColor(props), state), borderWidth);
					ThemeHelper.DrawShape(drawer, rect, 6, bgBrush, border);

					OnAfterDrawTrack(drawer, rect, props, state);

					((BaseSlider)_subClass).TrackBarRect = rect;
				}

				/// <summary>
				/// The track reports a fixed 22x22 size.
				/// </summary>
				public override int GetPartWidth() { return 22; }
				public override int GetPartHeight() { return 22; }
			}

			protected class BaseTrackBarThumbPart : ThemePart
			{
				public BaseTrackBarThumbPart(ThemeSubClass subClass)
					: base(subClass, "TrackBarThumbPart")
				{
					_prop.BorderWidth = 1;
					_prop.BorderColor = Color.FromArgb(0xFF, 0x20, 0x20, 0x20);
					_prop.BgColor = Color.FromArgb(0xFF, 0x80, 0x80, 0x80);
					_prop.BgGradientColor = Color.FromArgb(0xFF, 0x20, 0x20, 0x20);
					_prop.BgGradient = ThemeGradient.RadialBottomRight;
				}

				/// <summary>
				/// Returns a square of side GetPartWidth centred on rect. For rect (0,0,100,20) and
				/// width 28 the centre is (50,10), giving (36,-4,28,28). The height also uses
				/// GetPartWidth.
				/// </summary>
				protected Rectangle RectToThumbRect(Rectangle rect)
				{
					int midX = rect.X + rect.Width / 2;
					int midY = rect.Y + rect.Height / 2;

					int w=GetPartWidth();
					return new Rectangle(midX - w/2, midY - w/2, w, w);
				}


				protected virtual void OnBeforeDrawThumb(ShapeDrawer drawer, Rectangle rTrack, Rectangle rThumb, ThemeProp props, PelteMex.Core.ControlState state)
				{
				}

				protected virtual void OnAfterDrawThumb(ShapeDrawer drawer, Rectangle rTrack, Rectangle rThumb, ThemeProp props, PelteMex.Core.ControlState state)
				{
				}

				/// <summary>
				/// Draws a filled disc, then its outline on top, then an inner disc with the same
				/// pen and brush, inset by a quarter of the thumb width (7 for a 28-pixel thumb).
				/// </summary>
				public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, PelteMex.Core.ControlState state)
				{
					Rectangle rThumb=RectToThumbRect(rect);
					// Taken from the most recent track Draw; it is empty or stale if no track has
					// been drawn yet.
					Rectangle rTrack=((BaseSlider)_subClass).TrackBarRect;
					OnBeforeDrawThumb(drawer, rTrack, rThumb, props, state);

					Brush bgBrush = ThemeHelper.CreateBrush(rThumb, _prop.GetBgGradient(props),
						IThemeHelper.StateColor(_prop.GetBgColor(props), state), _prop.GetBgGradientColor(props));
					drawer.DrawEllipse(rThumb, bgBrush);

					int border = _prop.GetBorderWidth(props);
					Pen pen = new Pen(IThemeHelper.StateColor(_prop.GetBorderColor(props), state), border);
					drawer.DrawEllipse(rThumb, pen);

					int inner = rThumb.Width / 4;
					Rectangle rInner = ThemeHelper.InsetRect(rThumb, inner);
					drawer.DrawEllipse(rInner, pen, bgBrush);

					OnAfterDrawThumb(drawer, rTrack, rThumb, props, state);
				}

				public override int GetPartWidth() { return 28; }
				public override int GetPartHeight() { return 28; }
			}
		}//end of BaseSlider class

		class SliderPlain:BaseSlider
		{
			public SliderPlain(ThemeClass themeClass, ThemeSubClassId id)
					: base(themeClass, "Slider", id)
			{
			}

			protected override ThemePart CreatePart(ThemedScrollBarPart themedScrollBarPart)
			{
				switch (themedScrollBarPart)
				{
                    case ThemedScrollBarPart.TrackBarThumb:
                    case ThemedScrollBarPart.TrackBarVerticalThumb:
                       return new MyTrackBarThumbPart(this);
					default:
						return base.CreatePart(themedScrollBarPart);
				}
			}

			protected class MyTrackBarThumbPart:BaseTrackBarThumbPart
			{
				/// <summary>
				/// Active colours live in a separate ThemeProp. They are read with null props, so
				/// the caller's props do not change them.
				/// </summary>
				ThemeProp _activeProp;
				public MyTrackBarThumbPart(ThemeSubClass subClass)
					:base(subClass)
				{
					_activeProp = new ThemeProp(_theme, null);
					_activeProp.BorderWidth = 1;
					_activeProp.BorderColor = Color.FromArgb(0xFF, 0x00, 0x3F, 0xCF);
					_activeProp.BgColor = Color.FromArgb(0xFF, 0x00, 0x80, 0xCF);
					_activeProp.BgGradientColor = Color.FromArgb(0xFF, 0x00, 0x3F, 0xCF);
					_activeProp.BgGradient = ThemeGradient.RadialBottomRight;
				}

				//draw active part
				protected override void OnBeforeDrawThumb(ShapeDrawer drawer, Rectangle rTrack, Rectangle rThumb, ThemeProp props, PelteMex.Core.ControlState state)
				{
					// Fills the inner track from its start up to the thumb centre. For rTrack
					// (0,0,200,22) and border 5, the inner rect is (5,5,190,12). A thumb at X 86
					// with width 28 has its centre at 100, so the fill width becomes 95.
					int borderWidth= ((BaseSlider)_subClass).TrackBarBorderWidth;

					Rectangle rect = rTrack;
					rect.Inflate(-borderWidth, -borderWidth);

					// Wider than tall counts as horizontal; otherwise the fill runs from the thumb
					// centre down to the inner bottom.
					if (rTrack.Width > rTrack.Height)
					{
						// If the thumb sits at or before the inner left edge, there is nothing to
						// fill.
						if (rThumb.X <= rect.X)
						{
							return;
						}

						int midX = rThumb.X + rThumb.Width / 2;
						rect.Width = midX - rect.X;
					}
					else
					{
						// If the thumb reaches the inner bottom, there is nothing to fill.
						if (rThumb.Bottom >= rect.Bottom)
						{
							return;
						}

						int midY = rThumb.Y + rThumb.Height / 2;
						// Set the height before moving Y, so rect.Bottom still refers to the inner
						// bottom edge.
						rect.Height = rect.Bottom - midY;
						rect.Y = midY;
					}


					borderWidth = _activeProp.GetBorderWidth(null);
					Brush bgBrush = ThemeHelper.CreateBrush(rect, _activeProp.GetBgGradient(null),
							IThemeHelper.StateColor(_activeProp.GetBgColor(null), state), _activeProp.GetBgGradientColor(null));

					Pen border=new Pen(IThemeHelper.StateColor(_activeProp.GetBorderColor(null), state), borderWidth);
					ThemeHelper.DrawShape(drawer, rect, 4, bgBrush, border);
				}
			} //end of MyTrackBarThumbPart
		}

		class SliderTicked : BaseSlider
		{
			public SliderTicked(ThemeClass themeClass, ThemeSubClassId id)
					: base(themeClass, "Slider with ticks", id)
			{
			}

			protected override ThemePart CreatePart(ThemedScrollBarPart themedScrollBarPart)
			{
				switch (themedScrollBarPart)
				{
					case ThemedScrollBarPart.TrackBarTrack:
					case ThemedScrollBarPart.TrackBarVerticalTrack:
						return new MyTrackBarTrackPart(this);
                    case ThemedScrollBarPart.TrackBarThumb:
                    case ThemedScrollBarPart.TrackBarVerticalThumb:
                        return new MyTrackBarThumbPart(this);
					default:
						return base.CreatePart(themedScrollBarPart);
				}
			}

			protected class MyTrackBarTrackPart : BaseTrackBarTrackPart
			{
				public MyTrackBarTrackPart(ThemeSubClass subClass)
					:base(subClass)
				{
				}

				/// <summary>
				/// The ticks use the track's border colour at width 1. They are drawn before the
				/// track body, which is then painted over the part of each line inside the track.
				/// </summary>
				protected override void OnBeforeDrawTrack(ShapeDrawer drawer, Rectangle rTrack, ThemeProp props, PelteMex.Core.ControlState state)
				{
					//draw tick marks
					Pen pen = new Pen(IThemeHelper.StateColor(_prop.GetBorderColor(props), state), 1);

					if (rTrack.Width > rTrack.Height)
					{
						int h = rTrack.Height;

						// The tick count is the track length divided by its thickness, with ticks
						// one thickness apart starting half a thickness in. A 200x22 track gives 9
						// ticks at X offsets 11, 33, …, 187, each reaching 7 pixels above and
						// below the track.
						int n = rTrack.Width / h;
						int inc = h / 2;
						int diff = rTrack.Height / 3;

						for (int i = 0; i < n; i++)
						{
							int x = rTrack.X + i * h+inc;
							drawer.DrawLine(x, rTrack.Y - diff, x, rTrack.Bottom + diff, pen);
						}

					}
					else
					{
						int w = rTrack.Width;

						// The vertical case mirrors this using the width, but the ticks extend
						// half the width beyond each side rather than a third.
						int n = rTrack.Height / w;
						int inc = w / 2;
						int diff = rTrack.Width / 2;

						for (int i = 0; i < n; i++)
						{
							int y = rTrack.Y + i * w+inc;
							drawer.DrawLine(rTrack.X-diff, y, rTrack.Right+diff, y, pen);
						}
					}
				}

			} //end of MyTrackBarTrackPart

			protected class MyTrackBarThumbPart : BaseTrackBarThumbPart
			{
				ThemeProp _activeProp;
				public MyTrackBarThumbPart(ThemeSubClass subClass)
					: base(subClass)
				{
					_activeProp = new ThemeProp(_theme, null);
					_activeProp.BorderWidth = 1;
					_activeProp.BorderColor = Color.FromArgb(0xFF, 0x00, 0x3F, 0xCF);
					_activeProp.BgColor = Color.FromArgb(0xFF, 0x00, 0x80, 0xCF);
					_activeProp.BgGradientColor = Color.FromArgb(0xFF, 0x00, 0x3F, 0xCF);
					_activeProp.BgGradient = ThemeGradient.RadialBottomRight;
				}

				/// <summary>
				/// Redraws the thumb's inner disc in active colours over the base one, using the
				/// same quarter-width inset. Values come from the part's own _prop getters with
				/// _activeProp passed as the props argument, unlike the plain slider, which reads
				/// _activeProp directly with null.
				/// </summary>
				protected override void OnAfterDrawThumb(ShapeDrawer drawer, Rectangle rTrack, Rectangle rThumb, ThemeProp props, PelteMex.Core.ControlState state)
				{
					Brush bgBrush = ThemeHelper.CreateBrush(rThumb, _prop.GetBgGradient(_activeProp),
						IThemeHelper.StateColor(_prop.GetBgColor(_activeProp), state), _prop.GetBgGradientColor(_activeProp));

					int border = _prop.GetBorderWidth(_activeProp);
					Pen pen = new Pen(IThemeHelper.StateColor(_prop.GetBorderColor(_activeProp), state), border);

					int inner = rThumb.Width / 4;
					Rectangle r=ThemeHelper.InsetRect(rThumb, inner);

					drawer.DrawEllipse(r, pen, bgBrush);
				}
			} //end of MyTrackBarThumbPart

		} //end of SliderTicked
	} //end of SystemPagesScrollBarClass
}
