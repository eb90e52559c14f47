using PelteMex.Core;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using System;
using System.Drawing;

namespace PelteMex.Rubicon.Drawing.Shapes
{
	/// <summary>
	/// A Drawable path Part to represent a Bezier Curve
	/// </summary>
	public class BezierPath : IPathPart
	{
		/// <inheritdoc/>
		public PathPathType Type { get { return PathPathType.Bezier; } }
		/// <summary>
		/// Bezier curve starting point
		/// </summary>
		public AtomPointF p1 { get; set; }
		/// <summary>
		/// First control for the curve
		/// </summary>
		public AtomPointF p2 { get; set; }
		/// <summary>
		/// Second control for the curve
		/// </summary>
		public AtomPointF p3 { get; set; }
		/// <summary>
		/// Bezier curve ending point
		/// </summary>
		public AtomPointF p4 { get; set; }
		/// <summary>
		/// Number of steps GetCurveBounds samples along a curve.
		/// </summary>
		private const float CurveStep = 40.0f;

		/// <summary>
		/// Get the bounds for the bexier based upon the coordinates.
		/// For this currently maps what is in Atom
		/// </summary>
		/// <param name="ax"></param>
		/// <param name="ay"></param>
		/// <param name="bx"></param>
		/// <param name="by"></param>
		/// <param name="cx"></param>
		/// <param name="cy"></param>
		/// <param name="dx"></param>
		/// <param name="dy"></param>
		/// <returns></returns>
		public RectangleF GetCurveBounds(float ax, float ay, float bx, float by, float cx, float cy, float dx, float dy)
		{
			float q1X, q1Y;
			float q2X, q2Y, q3X, abX, abY, bcX, bcY, cdX, cdY, r1X, r1Y, r2X;
			float q12X, q12Y, q23X, q23Y, r12X, r12Y;
			float pointX, pointY;
			float minX, minY, maxX, maxY;
			float step;

			// Calculate coordinates to the t=0 and t=1 values for the X and Y components
			abX = bx - ax;
			abY = by - ay;
			bcX = cx - bx;
			bcY = cy - by;
			cdX = dx - cx;
			cdY = dy - cy;

			// Sampling uses 40 steps, so the result approximates the curve's extent rather than
			// giving exact extrema.
			step = 1.0f / CurveStep;

			// Init the button bounds to max values.
			minX = minY = float.MaxValue;

			// Init the button bounds to min values.
			maxX = maxY = float.MinValue;


			// The bound of 1.001 lets float drift still include the t=1 sample at p4. Forty
			// additions of 0.025 can land slightly above 1.0.
			float f = 0;
			// Loop around to calculate the bounds
			while (f < 1.001)
			{
				// This is de Casteljau evaluation. Three lerps give q, two give r, and the last
				// gives the point on the curve at t=f.
				q1X = ax + f * abX;
				q1Y = ay + f * abY;
				q2X = bx + f * bcX;
				q2Y = by + f * bcY;
				q3X = cx + f * cdX;
				float q3Y = cy + f * cdY;
				q12X = q2X - q1X;
				q12Y = q2Y - q1Y;
				q23X = q3X - q2X;
				q23Y = q3Y - q2Y;
				r1X = q1X + f * q12X;
				r1Y = q1Y + f * q12Y;
				r2X = q2X + f * q23X;
				float r2Y = q2Y + f * q23Y;
				r12X = r2X - r1X;
				r12Y = r2Y - r1Y;
				pointX = r1X + f * r12X;
				pointY = r1Y + f * r12Y;

				minX = Math.Min(minX, pointX);
				minY = Math.Min(minY, pointY);

				maxX = Math.Max(maxX, pointX);
				maxY = Math.Max(maxY, pointY);

				f += step;
			}

			// If a sample is NaN, the min and max keep their sentinel values and the width becomes
			// a huge negative.
			RectangleF bounds = new RectangleF
			{
				X = minX,
				Y = minY,
				Width = maxX - minX,
				Height = maxY - minY
			};

			return bounds;
		}

		/// <inheritdoc/>
		public RectangleF? GetBounds()
		{
			return GetCurveBounds(p1.X, p1.Y, p2.X, p2.Y, p3.X, p3.Y, p4.X, p4.Y);
		}

		/// <inheritdoc/>
		public void Transform(AtomMatrix transform)
		{
			// The points go through the PointF conversion so the matrix can change them in the
			// array. They are then copied back, because AtomPointF is immutable.
			PointF[] points = new PointF[] { p1, p2, p3, p4 };
			transform.TransformPoints(points);
			p1 = points[0];
			p2 = points[1];
			p3 = points[2];
			p4 = points[3];
		}

	}
}
