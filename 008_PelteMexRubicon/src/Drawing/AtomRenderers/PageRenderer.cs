using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.Helpers;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;
using System.Collections.Generic;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	/// <summary>
	/// Renders Page atoms.
	/// </summary>
	public class PageRenderer : AtomOpenRenderer<Page>
	{
		private readonly Page _atom;
		private readonly AtomBackgroundImageRenderer _backgroundRenderer = new AtomBackgroundImageRenderer();

		/// <summary>
		/// Instantiates a Page atom renderer.
		/// </summary>
		public PageRenderer(Page atom) : base(atom)
		{
			_atom = atom;
		}

		/// <summary>
		/// Builds and populates the Data Transfer Object for the particular atom that is rendering. 
		/// </summary>
		/// <param name="dc">The Draw Context for this draw.</param>
		protected override void OnDraw(Drawing.AtomDC dc)
		{
			PageRenderData data = new PageRenderData();

			// Only the topmost modal page draws the overlay. The overlay colour comes from the top
			// entry of the modal stack.
			if (_atom.Modal && _atom == _atom.MainWindow.TopOfModalStack)
			{
				MainWindow.ModalStackItem item = _atom.MainWindow.ModalStack.Peek();
				// A fully transparent overlay (alpha 0) is skipped, so no backdrop layer is added.
				if (item.OverlayColor.A > 0)
				{
					data.ModalBackdropColor = item.OverlayColor;
				}
			}

			//draw gridlines for pages (for scanning modes)
			if (AtomOpenHelper.ShouldDrawGridLines(_atom, dc))
			{
				data.GridLines = AtomOpenHelper.DrawGridLines(_atom);
			}

			// A page without a theme gets a plain white background and no background image.
			if (_atom.ThemePropHelper == null)
			{
				data.Background = new List<IDrawShape>();
				data.Background.Add(new RectDrawShape(_atom.LocalRect,
					new Shapes.Brush(System.Drawing.Color.White)));
			}
			else
			{
				// Part 0 is the page body. When the page is disabled, the body is drawn in the
				// disabled state.
				data.Background = ThemePropHelperRenderer.DrawPart(_atom.ThemePropHelper, 0, _atom.LocalRect, _atom.Enabled ? Core.ControlState.Normal : Core.ControlState.Disabled);

				// The background image is drawn only if it has a Normal state image. It always
				// uses the Normal state.
				if (_atom.BackgroundAtomImage != null && _atom.BackgroundAtomImage.HasStateImage(Core.ControlState.Normal))
				{
					data.BackgroundImage = _backgroundRenderer.Draw(
						_atom,
						Core.ControlState.Normal,
						dc);
				}

				// The white fill is inserted at index 0 so that it sits beneath the theme part.
				if (_atom.ZOrder == 0)
				{
					//draw in white in case we are an app level window.
					data.Background.Insert(0, new RectDrawShape(_atom.LocalRect,
						new Shapes.Brush(System.Drawing.Color.White)));
				}
			}
			// ZOrder is adjusted after CompleteDraw. This code relies on the data still being read
			// after that call.
			CompleteDraw(dc, data);

			// Increase z-Order for overlay rendering
			if (data.ModalBackdropColor.HasValue)
			{
				// The backdrop takes the page's z-order, and the page moves one above it. For
				// example, z-order 3 gives a backdrop at 3 and the page at 4.
				data.ModalBackdropZOrder = data.ZOrder;
				data.ZOrder++;
			}
		}
	}
}
