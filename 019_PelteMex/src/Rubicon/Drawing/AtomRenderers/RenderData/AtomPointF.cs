using System.Drawing;

namespace PelteMex.Rubicon.Drawing.AtomRenderers.RenderData
{
	/// <summary>
	/// Replacement for a System.Drawing.PointF to avoid any dependencies
	/// </summary>
	public struct AtomPointF
	{
		/// <summary>
		/// X Coordinate
		/// </summary>
		public float X { get; }
		/// <summary>
		/// Y Coordinate
		/// </summary>
		public float Y { get; }
		/// <summary>
		/// Construct a point
		/// </summary>
		/// <param name="pt"></param>
		public AtomPointF(PointF pt)
		{
			X = pt.X;
			Y = pt.Y;
		}

		/// <summary>
		/// Construct a point
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		public AtomPointF(float x, float y)
		{
			X = x;
			Y = y;
		}

		/// <summary>
		/// Implicit conversion from a PointF to an AtomPointF
		/// </summary>
		/// <param name="point"></param>
		/// 
		public static implicit operator AtomPointF(PointF point)
		{
			return new AtomPointF(point);
		}

		/// <summary>
		/// Implicit conversion from a Point to an AtomPointF
		/// </summary>
		/// <param name="point"></param>
		public static implicit operator AtomPointF(Point point)
		{
			// This relies on the implicit widening from Point to PointF.
			return new AtomPointF(point);
		}

		/// <summary>
		/// Implicit conversion from an AtomPointF to a PointF
		/// </summary>
		/// <param name="point"></param>
		/// 
		public static implicit operator PointF(AtomPointF point)
		{
			return new PointF(point.X, point.Y);
		}

	}
}
