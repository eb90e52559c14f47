using System.Collections.Generic;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	/// <summary>
	/// Render data for a Freefrorm Button
	/// </summary>
	public class FreeformButtonRenderData : AtomRenderData
	{
		/// <summary>
		/// Points that represent the polygon shape
		/// </summary>
		public List<AtomPoint> Points { get; set; }

		/// <summary>
		/// Child cell "clipping" points.  A freeform button with no child cells will have none.
		/// </summary>
		public List<AtomPoint> ChildClippingPoints { get; set; }

		/// <summary>
		/// The grid lines for the freeform button.
		/// </summary>
		public List<IDrawShape> GridLines { get; set; }

		/// <summary>
		/// The Pen to draw lines with.
		/// </summary>
		public Pen Pen { get; set; }
		/// <summary>
		/// The Brush to fill the inside of the shape
		/// </summary>
		public Shapes.Brush Brush { get; set; }

		/// <inheritdoc/>
		public override void Dispose()
		{
			// Only the grid lines are disposed. The pen and brush are plain data.
			GridLines?.ForEach(d => d.Dispose());
		}
	}
}
