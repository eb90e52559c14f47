using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.AtomRenderers.Helpers;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Themes;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Brush = PelteMex.Rubicon.Drawing.Shapes.Brush;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	/// <summary>
	/// Draws a freeform button as the polygon of its vertex list, which holds fractions (0..1) of
	/// the button's box, and answers hit tests against that polygon.
	/// </summary>
	public class FreeformButtonRenderer : AtomOpenRenderer<FreeformButton>
	{
		private readonly FreeformButton _atom;
		private List<AtomPoint> _points;

		public FreeformButtonRenderer(FreeformButton atom)
			: base(atom)
		{
			_atom = atom;
		}

		/// <summary>The polygon is rebuilt on the next use after the vertices or size change.</summary>
		public override void InvalidateCache()
		{
			_points = null;
		}

		protected override void OnDraw(AtomDC dc)
		{
			var data = new FreeformButtonRenderData();
			if (AtomOpenHelper.ShouldDrawGridLines(_atom, dc))
			{
				data.GridLines = AtomOpenHelper.DrawGridLines(_atom);
			}

			data.Points = GetPoints();
			// Children are clipped to the outline, given in their client space.
			if (_atom.Children.Count > 0)
			{
				Rectangle client = _atom.ClientRect;
				data.ChildClippingPoints = data.Points.Select(p => new AtomPoint(p.X - client.X, p.Y - client.Y)).ToList();
			}

			SetBrushAndPen(data, !_atom.Enabled ? ControlState.Disabled : _atom.State);
			CompleteDraw(dc, data);
		}

		/// <summary>
		/// Fill and outline from the theme properties for the state.
		/// </summary>
		protected virtual void SetBrushAndPen(FreeformButtonRenderData data, ControlState state)
		{
			ThemeHelper.GetBrushAndPen(_atom.LocalRect, _atom.ThemePropHelper, null, state, out Brush brush, out Pen pen);
			data.Brush = brush;
			data.Pen = pen;
		}

		public override bool? CustomContainsLocalPoint(Point point)
		{
			return Contains(GetPoints().Select(p => (PointF)(Point)p).ToArray(), point);
		}

		/// <summary>
		/// The polygon meets the screen rectangle when a vertex lies in it, one of its corners lies
		/// in the polygon, or an edge crosses one of its sides.
		/// </summary>
		public override bool? CustomIntersectsWithScreenRect(Rectangle rect)
		{
			Point[] local = GetPoints().Select(p => (Point)p).ToArray();
			if (local.Length < 3)
			{
				return false;
			}
			_atom.ScreenMatrix.TransformPoints(local);
			PointF[] poly = local.Select(p => (PointF)p).ToArray();

			if (poly.Any(p => rect.Contains(Point.Round(p))))
			{
				return true;
			}
			PointF[] corners = { new(rect.Left, rect.Top), new(rect.Right, rect.Top), new(rect.Right, rect.Bottom), new(rect.Left, rect.Bottom) };
			if (corners.Any(c => Contains(poly, c)))
			{
				return true;
			}
			for (int i = 0; i < poly.Length; i++)
			{
				for (int j = 0; j < corners.Length; j++)
				{
					if (SegmentsCross(poly[i], poly[(i + 1) % poly.Length], corners[j], corners[(j + 1) % corners.Length]))
					{
						return true;
					}
				}
			}
			return false;
		}

		private List<AtomPoint> GetPoints()
		{
			if (_points == null)
			{
				Rectangle box = _atom.LocalRect;
				PointF[] vertices = _atom.VertexArray?.Verticies ?? Array.Empty<PointF>();
				_points = vertices.Select(v => new AtomPoint((int)Math.Round(box.X + v.X * box.Width), (int)Math.Round(box.Y + v.Y * box.Height))).ToList();
			}
			return _points;
		}

		/// <summary>Even-odd ray casting; a polygon of fewer than three points contains nothing.</summary>
		private static bool Contains(PointF[] poly, PointF point)
		{
			bool inside = false;
			for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
			{
				if ((poly[i].Y > point.Y) != (poly[j].Y > point.Y)
					&& point.X < (poly[j].X - poly[i].X) * (point.Y - poly[i].Y) / (poly[j].Y - poly[i].Y) + poly[i].X)
				{
					inside = !inside;
				}
			}
			return poly.Length >= 3 && inside;
		}

		private static bool SegmentsCross(PointF a, PointF b, PointF c, PointF d)
		{
			static float Cross(PointF o, PointF p, PointF q) => (p.X - o.X) * (q.Y - o.Y) - (p.Y - o.Y) * (q.X - o.X);
			float d1 = Cross(c, d, a), d2 = Cross(c, d, b), d3 = Cross(a, b, c), d4 = Cross(a, b, d);
			return ((d1 > 0) != (d2 > 0)) && ((d3 > 0) != (d4 > 0));
		}
	}
}
