using System.Drawing;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using System;
using PelteMex.Atom;

namespace PelteMex.Rubicon.Drawing.Shapes
{
	/// <summary>
	/// A shape to draw text, not used within Atom.
	/// </summary>
	public class TextDrawShape : IDrawShape, IDisposable
	{
		/// <inheritdoc/>
		public ShapeDrawType Type { get { return ShapeDrawType.Text; } }

		/// <summary>
		/// Where to draw the text.
		/// </summary>
		public AtomRectF Rect { get; set; }

		/// <summary>
		/// Color of the text
		/// </summary>
		public System.Drawing.Color TextColor { get; set; }

		/// <summary>
		/// What text to draw
		/// </summary>
		public string Text { get; set; }
		/// <summary>
		/// The font to use.
		/// </summary>
		public AtomFont Font { get; set; }

		/// <inheritdoc/>
		public void Dispose()
		{
			// This draw shape doesn't need disposed.
		}
	}
}
