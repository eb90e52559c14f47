using System.Drawing;

namespace PelteMex.Rubicon.Drawing.AtomRenderers.RenderData
{
	/// <summary>
	/// Replacement for a System.Drawing.Point to avoid any dependencies
	/// </summary>
	public struct AtomPoint
	{
		/// <summary>
		/// X coordinate
		/// </summary>
		public int X { get; }

		/// <summary>
		/// Y coordinate
		/// </summary>
		public int Y { get; }

		/// <summary>
		/// Construct a point
		/// </summary>
		/// <param name="pt"></param>
		public AtomPoint(Point pt)
		{
			X = pt.X;
			Y = pt.Y;
		}

		/// <summary>
		/// Construct a point
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		public AtomPoint(int x, int y)
		{
			X = x;
			Y = y;
		}

		/// <summary>
		/// Implicit conversion from a Point to an AtomPoint
		/// </summary>
		/// <param name="point"></param>
		/// 
		public static implicit operator AtomPoint(Point point)
		{
			return new AtomPoint(point);
		}

		/// <summary>
		/// Implicit conversion from an AtomPoint to a Point
		/// </summary>
		/// <param name="point"></param>
		/// 
		public static implicit operator Point(AtomPoint point)
		{
			// These are value copies both ways, with no loss between two integer points.
			return new Point(point.X, point.Y);
		}
	}
}
