using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.LWData;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using System.Drawing;

namespace PelteMex.Rubicon.Drawing.AtomRenderers.Helpers
{
	/// <summary>
	/// Draws an atom's background image for a control state, sized by the image's wrap mode.
	/// </summary>
	public class AtomBackgroundImageRenderer
	{
		/// <summary>
		/// Null when the atom has no background image for the state (the Normal image stands in
		/// for a missing state image). Stretch fills the atom; Actual and Tile use the symbol's
		/// own size at the atom's origin, Tile repeating it over the atom.
		/// </summary>
		public AtomBackgroundImageRenderData Draw(Atom.Atom atom, ControlState state, AtomDC dc)
		{
			AtomImage image = atom.BackgroundAtomImage;
			if (image == null)
			{
				return null;
			}

			Rectangle rect = atom.LocalRect;
			atom.GetOptimalImageScale(out int scaleX, out int scaleY, true);
			SymbolReference symbolRef = image.GetSymbolRefForState(rect, scaleX, scaleY, state, out bool imageChanged);
			if (symbolRef?.CurBitmap == null)
			{
				return null;
			}

			var data = new AtomBackgroundImageRenderData
			{
				ImageChanged = imageChanged,
				WrapMode = image.ImageWrap,
				ImageScaleX = scaleX,
				ImageScaleY = scaleY,
				Rect = image.ImageWrap == AtomImageWrap.Stretch
					? rect
					: new Rectangle(rect.X, rect.Y, symbolRef.NativeWidth, symbolRef.NativeHeight),
			};
			data.ImageSrc = symbolRef.CurBitmap;
			return data;
		}
	}
}
