using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;
using System.Drawing;
using Brush = PelteMex.Rubicon.Drawing.Shapes.Brush;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	/// <summary>
	/// Draws a scroll bar, track bar or progress bar from the scroll bar theme parts, each in the
	/// rectangle the bar has laid out. The part under the mouse is drawn pressed.
	/// </summary>
	public class DvScrollbarRenderer : AtomRendererBase<DvScrollBar>
	{
		private readonly DvScrollBar _atom;

		public DvScrollbarRenderer(DvScrollBar atom)
			: base(atom)
		{
			_atom = atom;
		}

		protected override void OnDraw(AtomDC dc)
		{
			var data = new DvScrollbarRenderData();
			bool vertical = _atom.HasStyle(DvScrollBar.ScrollStyle.Vertical);
			Rectangle track = _atom.TrackRect, thumb = _atom.ThumbRect, fill = _atom.ProgressFillRect;

			if (_atom.HasStyle(DvScrollBar.ScrollStyle.ProgressBar))
			{
				DrawPart(data, vertical ? ThemedScrollBarPart.VerticalProgressTrack : ThemedScrollBarPart.ProgressTrack, track, DvScrollBar.ScrollPart.None);
				DrawPart(data, ThemedScrollBarPart.ProgressFill, fill, DvScrollBar.ScrollPart.ProgressFill);
			}
			else if (_atom.HasStyle(DvScrollBar.ScrollStyle.TrackBar))
			{
				DrawPart(data, vertical ? ThemedScrollBarPart.TrackBarVerticalTrack : ThemedScrollBarPart.TrackBarTrack, track, DvScrollBar.ScrollPart.None);
				DrawPart(data, ThemedScrollBarPart.TrackBarProgressFill, fill, DvScrollBar.ScrollPart.ProgressFill);
				DrawPart(data, vertical ? ThemedScrollBarPart.TrackBarVerticalThumb : ThemedScrollBarPart.TrackBarThumb, thumb, DvScrollBar.ScrollPart.Thumb);
			}
			else
			{
				// The track is drawn in two pieces, before and after the thumb, so each can be
				// pressed on its own for a page step.
				Rectangle before = vertical
					? new Rectangle(track.X, track.Y, track.Width, thumb.Y - track.Y)
					: new Rectangle(track.X, track.Y, thumb.X - track.X, track.Height);
				Rectangle after = vertical
					? new Rectangle(track.X, thumb.Bottom, track.Width, track.Bottom - thumb.Bottom)
					: new Rectangle(thumb.Right, track.Y, track.Right - thumb.Right, track.Height);

				DrawPart(data, vertical ? ThemedScrollBarPart.TopTrack : ThemedScrollBarPart.LeftTrack, before, DvScrollBar.ScrollPart.PageMinus);
				DrawPart(data, vertical ? ThemedScrollBarPart.BottomTrack : ThemedScrollBarPart.RightTrack, after, DvScrollBar.ScrollPart.PagePlus);
				DrawPart(data, vertical ? ThemedScrollBarPart.VerticalThumb : ThemedScrollBarPart.HorizontalThumb, thumb, DvScrollBar.ScrollPart.Thumb);
				DrawPart(data, vertical ? ThemedScrollBarPart.UpArrow : ThemedScrollBarPart.LeftArrow, _atom.ArrowRect[0], DvScrollBar.ScrollPart.ArrowMinus);
				DrawPart(data, vertical ? ThemedScrollBarPart.DownArrow : ThemedScrollBarPart.RightArrow, _atom.ArrowRect[1], DvScrollBar.ScrollPart.ArrowPlus);
			}

			CompleteDraw(dc, data);
		}

		/// <summary>
		/// Empty rectangles draw nothing. Without a theme the part is a plain grey box, darker for
		/// the thumb and fill.
		/// </summary>
		private void DrawPart(DvScrollbarRenderData data, ThemedScrollBarPart part, Rectangle rect, DvScrollBar.ScrollPart scrollPart)
		{
			if (rect.Width <= 0 || rect.Height <= 0)
			{
				return;
			}

			ControlState state = !_atom.Enabled ? ControlState.Disabled
				: scrollPart != DvScrollBar.ScrollPart.None && _atom.MousePart == scrollPart ? ControlState.Pressed
				: ControlState.Normal;

			if (_atom.ThemePropHelper != null)
			{
				data.Shapes.AddRange(ThemePropHelperRenderer.DrawPart(_atom.ThemePropHelper, (int)part, rect, state));
			}
			else
			{
				bool solid = scrollPart == DvScrollBar.ScrollPart.Thumb || scrollPart == DvScrollBar.ScrollPart.ProgressFill;
				Color color = (solid ? Color.DarkGray : Color.LightGray).StateColor(state);
				data.Shapes.Add(new RectDrawShape(rect, new Pen(Color.Gray), new Brush(color)));
			}
		}
	}
}
