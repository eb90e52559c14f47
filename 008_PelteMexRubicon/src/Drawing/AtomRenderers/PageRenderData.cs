/*
 * Holds a page's background image, background and grid-line shapes, plus the modal backdrop color
 * and its z-order; Dispose releases only the image and the two shape lists.
 */
using System.Collections.Generic;
using System.Drawing;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	public class PageRenderData : AtomRenderData
	{
		public AtomBackgroundImageRenderData BackgroundImage { get; set; }
		public List<IDrawShape> Background { get; set; }
		public List<IDrawShape> GridLines { get; set; }
		public Color? ModalBackdropColor { get; set; }
		public int ModalBackdropZOrder { get; set; }

		public override void Dispose()
		{
			BackgroundImage?.Dispose();
			Background?.ForEach(x => x.Dispose());
			GridLines?.ForEach(x => x.Dispose());
		}
	}
}
