using System;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Drawing.Shapes
{
	/// <summary>
	/// Shape to draw a path.
	/// </summary>
	public class PathDrawShape : IDrawShape, IDisposable
	{
		/// <inheritdoc/>
		public ShapeDrawType Type { get { return ShapeDrawType.Path; } }

		/// <summary>
		/// The path
		/// </summary>
		public string Path { get; }

		/// <summary>
		/// The outline pen.
		/// </summary>
		public Pen Outline { get; }

		/// <summary>
		/// The fill brush
		/// </summary>
		public Brush Fill { get; }

		/// <summary>
		/// Bounds of the path.
		/// </summary>
		public AtomRectF Bounds { get; }

		/// <summary>
		/// Create a path shape
		/// </summary>
		/// <param name="path">The Path.</param>
		/// <param name="outline">The pen outline.</param>
		/// <param name="fill">The brush.</param>
		/// <param name="bounds">The bounds</param>
		public PathDrawShape(string path, Pen outline, Brush fill, AtomRectF bounds)
		{
			// Path is text markup, such as the string built by ClippingPathPart. It is stored as
			// given, and the bounds are not derived from it.
			Path = path;
			Outline = outline;
			Fill = fill;
			Bounds = bounds;
		}

		/// <inheritdoc/>
		public void Dispose()
		{
			// This draw shape doesn't need disposed.
		}
	}
}
