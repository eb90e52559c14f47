using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.LWData;
using PelteMex.Rubicon.Drawing.Shapes;
using System.Drawing;

namespace PelteMex.Rubicon.Drawing.AtomRenderers.Helpers
{
	/// <summary>
	/// Draws the symbol of a smart symbol (or check box), rebuilding its bitmap only when it was
	/// reset or the screen scale changed.
	/// </summary>
	public static class SmartSymAtomHelper
	{
		/// <summary>
		/// The symbol image in the smart symbol's image rect; without a valid symbol the shape has
		/// no image source. dc may be null (the symbol window draws without one).
		/// </summary>
		public static ImageDrawShape GetImageDrawShape(this SmartSym smartSym, AtomDC dc)
		{
			Rectangle imageRect = smartSym.SymImageRect;
			var shape = new ImageDrawShape { Rect = imageRect, Disabled = !smartSym.Enabled, ImageChanged = false };

			SymbolReference symbolRef = smartSym.SymbolRef;
			if (!SymbolReference.IsValid(symbolRef) || imageRect.Width <= 0 || imageRect.Height <= 0)
			{
				return shape;
			}

			// The bitmap is built at the image rect's size times the screen scale, e.g. 40x30 at a
			// scale of 2 gives 80x60 pixels, still drawn at 40x30.
			smartSym.GetOptimalImageScale(out int scaleX, out int scaleY, true);
			if (!smartSym.LiveImageValid || scaleX != smartSym.LiveImageScaleX || scaleY != smartSym.LiveImageScaleY
				|| symbolRef.CurBitmap == null)
			{
				ImgSizeFlags flags = smartSym.MaintainAspect ? ImgSizeFlags.KeepAspect | ImgSizeFlags.Smooth : ImgSizeFlags.Smooth;
				symbolRef.InitBitmap(imageRect.Width * scaleX, imageRect.Height * scaleY, flags, null);
				smartSym.LiveImageScaleX = scaleX;
				smartSym.LiveImageScaleY = scaleY;
				smartSym.SetLiveImageValid();
				shape.ImageChanged = true;
			}

			shape.ImageSrc = symbolRef.CurBitmap;
			return shape;
		}
	}
}
