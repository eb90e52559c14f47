using PelteMex.AtlasCore.NetStandard.Atom.Render;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using System;

namespace PelteMex.Rubicon.Drawing.Shapes
{
	/// <summary>
	/// Shape to draw an image.
	/// </summary>
	public class ImageDrawShape : IDrawShape, IDisposable
	{
		private RefCountedImageProxy _imageSrc;
		/// <inheritdoc/>
		public ShapeDrawType Type { get { return ShapeDrawType.Image; } }

		/// <summary>
		/// The Image source
		/// </summary>
		public RefCountedImageProxy ImageSrc
		{
			get => _imageSrc;
			set
			{
				if (_imageSrc != value)
				{
					// The old image loses its reference before the new one gains one. The equality
					// check stops a same-value assignment from dropping the count to zero.
					_imageSrc?.RemoveRef();
					_imageSrc = value;
					_imageSrc?.AddRef();
				}
			}
		}
		/// <summary>
		/// // Defines the location and size of the image
		/// </summary>
		public AtomRectF Rect { get; set; }

		/// <summary>
		/// if true, the image will drawn with opacity as set in the theme.
		/// For example, no image in cell
		/// </summary>
		public bool Disabled { get; set; }


		/// <inheritdoc/>
		public void Dispose()
		{
			// Releases the reference taken in the setter.
			ImageSrc = null;
		}

		/// <summary>
		/// Get or set if the image has changed.
		/// </summary>
		public bool ImageChanged { get; set; } = true;
	}
}
