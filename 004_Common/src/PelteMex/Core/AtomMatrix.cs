using System;
using System.Drawing;
using System.Linq;

namespace PelteMex.Core
{
	/// <summary>
	/// Holds a 3x3 affine transformation matrix used for transforming points.
	/// </summary>
	/// <remarks>
	///	<list type="table">
	/// <item><description>a = m11 | first horizontal component | ScaleX</description></item>
	/// <item><description>b = m12 | first vertical component | -SkewY (not applicable)</description></item>
	/// <item><description>c = m21 | second horizontal component   | SkewX (not applicable)</description></item>
	/// <item><description>d = m22 | second vertical component | ScaleY</description></item>
	/// <item><description>tx = dx | x translation value (horizontal offset)</description></item>
	/// <item><description>ty = dy | y translation value (vertical offset)</description></item>
	///	</list>
	/// </remarks>
	public class AtomMatrix
	{
		/// <summary>
		/// Identity matrix. Represents a 2x2 identity matrix; 1's for x scale and y scale, 0's elsewhere.
		/// </summary>
		private static readonly float[] Identity = { 1f, 0f, 0f, 1f, 0f, 0f };

		/// <summary>
		/// 3x3 matrix in the following arrangement: (horizontal/x = a, vertical/y = b).
		/// <code>
		/// |  a  b  0  |
		/// |  c  d  0  |
		/// |  tx  ty  1  |
		/// </code>
		/// 
		///	<list type="table">
		/// <item><description>a = m11 = first horizontal component | ScaleX</description></item>
		/// <item><description>b = m12 = first vertical component | -SkewY (not applicable)</description></item>
		/// <item><description>c = m21 = second horizontal component | SkewX (not applicable)</description></item>
		/// <item><description>d = m22 = second vertical component | ScaleY</description></item>
		/// <item><description>tx = dx = x translation value (horizontal offset) | TranslateX</description></item>
		/// <item><description>ty = dy = y translation value (vertical offset) | TranslateY</description></item>
		///	</list>
		/// </summary>
		private float[] _elements;

		/// <summary>
		/// Creates an identity matrix. Represents a 2x2 identity matrix; 1's for x scale and y scale, 0's elsewhere.
		/// </summary>
		public AtomMatrix()
			: this(Identity)
		{
		}

		/// <summary>
		/// Creates a matrix using the specified elements.
		/// </summary>
		/// <param name="elements">
		/// 3x3 matrix in the following arrangement: (horizontal/x = a, vertical/y = b).
		/// <code>
		/// |  a  b  0  |
		/// |  c  d  0  |
		/// |  tx  ty  1  |
		/// </code>
		/// 
		///	<list type="table">
		/// <item><description>a = m11 | first horizontal component | ScaleX</description></item>
		/// <item><description>b = m12 | first vertical component | -SkewY (not applicable)</description></item>
		/// <item><description>c = m21 | second horizontal component   | SkewX (not applicable)</description></item>
		/// <item><description>d = m22 | second vertical component | ScaleY</description></item>
		/// <item><description>tx = dx | x translation value (horizontal offset) | Translate X</description></item>
		/// <item><description>ty = dy | y translation value (vertical offset) | Translate Y</description></item>
		///	</list>
		/// </param>
		public AtomMatrix(float[] elements)
		{
			_elements = new float[6];
			// The elements are copied, so later edits to the caller's array do not affect this
			// matrix; fewer than 6 elements throws.
			Array.Copy(elements, _elements, 6);
		}


		/// <summary>
		/// Gets the 6 element float[] array representing the 3x2 affine transform matrix.
		/// </summary>
		/// <remarks>
		/// 3x3 matrix in the following arrangement: (horizontal/x = a, vertical/y = b).
		/// 
		///	<list type="table">
		/// <item><description>a = m11 | first horizontal component</description></item>
		/// <item><description>b = m12 | first vertical component</description></item>
		/// <item><description>c = m21 | second horizontal component</description></item>
		/// <item><description>d = m22 | second vertical component</description></item>
		/// <item><description>tx = dx | x translation value (horizontal offset)</description></item>
		/// <item><description>ty = dy | y translation value (vertical offset)</description></item>
		///	</list>
		/// 
		/// </remarks>
		public float[] Elements
		{
			get
			{
				// The live internal array is returned, so writing to it changes this matrix
				// directly.
				return _elements; 
			}
		}

		/// <summary>
		/// Resets the matrix by setting it to the identity matrix.
		/// </summary>
		public void Reset()
		{
			Array.Copy(Identity, _elements, 6);
		}

		/// <summary>
		/// Resets just the translation (offsetX and offsetY) to zero.
		/// </summary>
		public void ResetTranslation()
		{
			_elements[4] = 0.0f;
			_elements[5] = 0.0f;
		}

		/// <summary>
		/// Scales the transformation by scaleX and scaleY properties.
		/// </summary>
		public void Scale(float scaleX, float scaleY, AtomMatrixOrder order = AtomMatrixOrder.Prepend)
		{
			// A seventh element is present, but Multiply reads only indices 0 to 5.
			float[] otherMatrix = { scaleX, 0f, 0f, scaleY, 0f, 0f, 1f };
			// With row vectors, Prepend computes other x this, so the new operation is applied to
			// points before the existing transform.
			_elements = order == AtomMatrixOrder.Prepend ? Multiply(otherMatrix, _elements) : Multiply(_elements, otherMatrix);
		}

		/// <summary>
		/// Translates the transformation by offsetX and offsetY.
		/// </summary>
		public void Translate(float offsetX, float offsetY, AtomMatrixOrder order = AtomMatrixOrder.Prepend)
		{
			float[] otherMatrix = { 1f, 0f, 0f, 1f, offsetX, offsetY, 1f };
			_elements = order == AtomMatrixOrder.Prepend ? Multiply(otherMatrix, _elements) : Multiply(_elements, otherMatrix);
		}

		/// <summary>
		/// Combines the transformation data of the supplied matrix with this transformation.
		/// </summary>
		/// <param name="matrix">The <see cref="AtomMatrix"/> to multiply with this instance.</param>
		/// <param name="order">Whether the supplied matrix is prepended or appended.</param>
		public void Multiply(AtomMatrix matrix, AtomMatrixOrder order = AtomMatrixOrder.Prepend)
		{
			_elements = order == AtomMatrixOrder.Prepend ? Multiply(matrix._elements, _elements) : Multiply(_elements, matrix._elements);
		}
		
		/// <summary>
		/// Applies a clockwise rotation of the specified angle around the origin (0,0).
		/// </summary>
		public void Rotate(float rotation, AtomMatrixOrder order = AtomMatrixOrder.Prepend)
		{
			RotateAt(rotation, new PointF(0, 0), order);
		}

		/// <summary>
		/// Applies a clockwise rotation of the specified angle with rotation being applied around the supplied point.
		/// </summary>
		public void RotateAt(float rotation, PointF point, AtomMatrixOrder order = AtomMatrixOrder.Prepend)
		{
			float x = point.X;
			float y = point.Y;
			// Angle is in degrees; in a y-down screen space a positive angle turns clockwise.
			float a = (float)Math.Sin(rotation * (Math.PI / 180.0));
			float b = (float)Math.Cos(rotation * (Math.PI / 180.0));
			// The translation terms keep the pivot fixed: the pivot (x, y) maps back onto itself.
			float[] otherMatrix = { b, a, -a, b, -x * b + x + y * a, -x * a - y * b + y };
			_elements = order == AtomMatrixOrder.Prepend ? Multiply(otherMatrix, _elements) : Multiply(_elements, otherMatrix);
		}

		/// <summary>
		/// Multiplies two matrices i.e. concatenate their transforms, first by second, and return as a new matrix.
		/// i.e. given first = |f1 f2 0| and second = |s1 s2 0|
		///                    |f3 f4 0|             |s3 s4 0|
		///                    |f5 f6 1|             |s5 s6 1|
		/// we do:   f1*s1 + f2*s3 = rm11
		///          f1*s2 + f2*s4 = rm12
		///          f3*s1 + f4*s3 = rm21
		///          f3*s2 + f4*s4 = rm22
		///          f5*s1 + f6*s3 + s5 = rmdx
		///          f5*s2 + f6*s4 + s6 = rmdy
		/// </summary>
		private static float[] Multiply(float[] first, float[] second)
		{
			float[] newMatrix = new float[6];
		
			newMatrix[0] = first[0] * second[0] + first[1] * second[2];
			newMatrix[1] = first[0] * second[1] + first[1] * second[3];
			newMatrix[2] = first[2] * second[0] + first[3] * second[2];
			newMatrix[3] = first[2] * second[1] + first[3] * second[3];
			// Only the second matrix's translation is added directly, because points are row
			// vectors (x, y, 1) multiplied on the left.
			newMatrix[4] = (first[4] * second[0]) + (first[5] * second[2] + second[4]);
			newMatrix[5] = (first[4] * second[1]) + (first[5] * second[3] + second[5]);
			return newMatrix;
		}
		
		/// <summary>
		/// Transforms an array of points by utilizing the matrix.
		/// </summary>
		/// <param name="points">The points to transform.</param>
		public void TransformPoints(Point[] points)
		{
			for(int i = 0; i < points.Length; i++)
			{
				int origX = points[i].X;
				int origY = points[i].Y;
				// Each coordinate is rounded separately; the inputs are read into locals first so
				// the new X does not feed the new Y.
				points[i] = new Point((int)Math.Round(_elements[0] * origX + _elements[2] * origY + _elements[4]), (int)Math.Round(_elements[1] * origX + _elements[3] * origY + _elements[5]));
			}
		}

		/// <summary>
		/// Transforms an array of points by utilizing the matrix.
		/// </summary>
		/// <param name="points">The points to transform.</param>
		public void TransformPoints(PointF[] points)
		{
			for(int i = 0; i < points.Length; i++)
			{
				float origX = points[i].X;
				float origY = points[i].Y;
				points[i] = new PointF(_elements[0] * origX + _elements[2] * origY + _elements[4], _elements[1] * origX + _elements[3] * origY + _elements[5]);
			}
		}

		/// <summary>
		/// Transforms a point by utilizing the matrix.
		/// </summary>
		/// <param name="point">The point to transform.</param>
		public void TransformPoint(ref Point point)
		{
			PointF ptOut = point;
			TransformPoint(ref ptOut);
			point = Point.Round(ptOut);
		}
		
		/// <summary>
		/// Transforms a point by utilizing the matrix.
		/// </summary>
		/// <param name="point">The point to transform.</param>
		public void TransformPoint(ref PointF point)
		{
			float origX = point.X;
			float origY = point.Y;
			point = new PointF(_elements[0] * origX + _elements[2] * origY + _elements[4], _elements[1] * origX + _elements[3] * origY + _elements[5]);
		}

		/// <summary>
		/// Transforms a rectangle by utilizing the matrix.
		/// </summary>
		/// <param name="pRect">The rectangle to transform.</param>
		public Rectangle TransformRect(Rectangle pRect)
		{
			Point ulPoint = pRect.Location;
			Point brPoint = new Point(pRect.X + pRect.Width, pRect.Y + pRect.Height);
			TransformPoint(ref ulPoint);
			TransformPoint(ref brPoint);
			// Only two corners are mapped, so under rotation or a negative scale the result can
			// have negative size and does not bound the shape.
			Rectangle transformedRect = new Rectangle(ulPoint.X, ulPoint.Y, brPoint.X - ulPoint.X, brPoint.Y - ulPoint.Y);
			return transformedRect;
		}

		/// <summary>
		/// Transforms a rectangle by utilizing the matrix.
		/// </summary>
		/// <param name="pRect">The rectangle to transform.</param>
		public RectangleF TransformRect(RectangleF pRect)
		{
			PointF ulPoint = pRect.Location;
			PointF brPoint = new PointF(pRect.X + pRect.Width, pRect.Y + pRect.Height);
			TransformPoint(ref ulPoint);
			TransformPoint(ref brPoint);
			RectangleF transformedRect = new RectangleF(ulPoint.X, ulPoint.Y, brPoint.X - ulPoint.X, brPoint.Y - ulPoint.Y);
			return transformedRect;
		}

		/// <summary>
		/// Inverts the matrix formed by this <see cref="AtomMatrix"/>.
		/// </summary>
		public void Invert()
		{
			// A zero determinant (a singular matrix, e.g. scale 0) produces infinities or NaN
			// instead of throwing.
			float determinant = Determinant();

			float[] newMatrix = new float[6];
			newMatrix[0] = _elements[3] / determinant;
			newMatrix[1] = -_elements[1] / determinant;
			newMatrix[2] = -_elements[2] / determinant;
			newMatrix[3] = _elements[0] / determinant;
			newMatrix[4] = ((_elements[2] * _elements[5]) - (_elements[3] * _elements[4])) / determinant;
			newMatrix[5] = ((_elements[1] * _elements[4]) - (_elements[0] * _elements[5])) / determinant;

			_elements = newMatrix;
		}

		/// <summary>
		/// Determinant of the matrix.
		/// </summary>
		private float Determinant()
		{
			// Step 1. Compute the Determinant of the matrix.
			return _elements[0] * _elements[3] - _elements[1] * _elements[2];
		}

		/// <summary>
		/// Clones this instance of <see cref="AtomMatrix"/>.
		/// </summary>
		public AtomMatrix Clone()
		{
			// The constructor copies the array, so the clone is independent of this instance.
			return new AtomMatrix(this._elements);
		}

		public override string ToString()
		{
			return "[" + string.Join(", ", Elements) + "]";
		}
	}
}
