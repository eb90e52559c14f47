/*
 * Defines data holders that atom renderers read. There are float rectangle and size structs that
 * convert implicitly to and from System.Drawing types, and a base render-data class carrying an
 * atom's identity, visibility, z-order and geometry. A generic subclass adds brush, pen and font
 * colours, and a translate/scale transform holds four floats. Most types only hold values. The
 * background-image holder is the exception: assigning its ImageSrc releases the old image's
 * reference and takes one on the new image, and Dispose releases the current one.
 */
using System;
using System.Drawing;
using PelteMex.Rubicon.Drawing.Shapes;
using Brush = PelteMex.Rubicon.Drawing.Shapes.Brush;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;
using PelteMex.Themes;
using PelteMex.Atom;
using PelteMex.AtlasCore.NetStandard.Atom.Render;

namespace PelteMex.Rubicon.Drawing.AtomRenderers.RenderData
{
	/// <summary>
	/// Mutable float rectangle; the implicit operators let RectangleF and Rectangle values stand
	/// where an AtomRectF is expected, widening integer coordinates to float, and convert back to
	/// RectangleF.
	/// </summary>
	public struct AtomRectF
	{
		/// <summary>
		/// The in overloads take the source by read-only reference and are the ones the implicit
		/// operators reach through new(in rect).
		/// </summary>
		public AtomRectF(in RectangleF rect)
		{
			X = rect.X;
			Y = rect.Y;
			Width = rect.Width;
			Height = rect.Height;
		}

		public AtomRectF(in Rectangle rect)
		{
			X = rect.X;
			Y = rect.Y;
			Width = rect.Width;
			Height = rect.Height;
		}

		public AtomRectF(float x, float y, float width, float height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
        }

		public AtomRectF(RectangleF rect)
        {
			X = rect.X;
			Y = rect.Y;
			Width = rect.Width;
			Height = rect.Height;
        }

		public AtomRectF(Rectangle rect)
        {
			X = rect.X;
			Y = rect.Y;
			Width = rect.Width;
			Height = rect.Height;

		}

		public float X { get; set; }

		public float Y { get; set; }

		public float Width { get; set; }

		public float Height { get; set; }

        /// <summary>
        /// Built from RectangleF.Empty, so X, Y, Width and Height are all zero.
        /// </summary>
        public static readonly AtomRectF Empty = new AtomRectF(RectangleF.Empty);

        public static implicit operator AtomRectF(RectangleF rect) => new(in rect);

        public static implicit operator AtomRectF(Rectangle rect) => new(in rect);

        public static implicit operator RectangleF(AtomRectF rect) => new(rect.X, rect.Y, rect.Width, rect.Height);
    }

    public class AtomRenderData : IDisposable
    {
        public string AtomId { get; set; }

        public string ParentAtomId { get; set; }

        public string AtomType { get; set; }

        /// <summary>
        /// Hidden and Visible are independent flags: Hidden starts false while Visible and Enabled
        /// start true.
        /// </summary>
        public bool Hidden { get; set; }

        public bool Visible { get; set; } = true;

        public bool Enabled { get; set; } = true;

        public int ZOrder { get; set; }

        public AtomRect Rect { get; set; }

        public AtomPointF Scale { get; set; }

        public float Rotation { get; set; }

        public AtomRect ClientRect { get; set; }
        public ThemeClipContent ClipContent { get; set; }

        /// <summary>
        /// Empty here and virtual, so subclasses may override it to release what they hold.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }

    public class GenericAtomRenderData : AtomRenderData
    {
        public Brush Background { get; set; }

        public Pen Border { get; set; }

		public Color? FontColor { get; set; }

        public Color? FontBgColor { get; set; }

        public AtomFont Font { get; set; }
    }

    public class AtomBackgroundImageRenderData : IDisposable
    {
        private RefCountedImageProxy _imageSrc;

        public RefCountedImageProxy ImageSrc
        {
            get => _imageSrc;

            set
            {
                // Assigning the same reference again is skipped, so the count is neither raised
                // nor lowered; otherwise the old image loses one reference and the new one gains
                // one, and null on either side is passed over.
                if (_imageSrc != value)
                {
                    _imageSrc?.RemoveRef();

                    _imageSrc = value;

                    _imageSrc?.AddRef();
                }
            }
        }

        /// <summary>
        /// Starts true, so a newly created holder reports its image as changed.
        /// </summary>
        public bool ImageChanged { get; set; } = true;

        public AtomRectF Rect { get; set; }

        public AtomImageWrap WrapMode { get; set; }

        public float ImageScaleX { get; set; }
        public float ImageScaleY { get; set; }

        /// <summary>
        /// A second Dispose assigns null over null, which the setter skips, so no extra reference
        /// is removed.
        /// </summary>
        public void Dispose()
        {
            // Releases the reference taken in the setter.
            ImageSrc = null;
        }
    }

    public struct AtomSizeF
    {
        public float Width { get; }

        public float Height { get; }

        public AtomSizeF(SizeF sz)
        {
            Width = sz.Width;
            Height = sz.Height;
        }
        public AtomSizeF(float x, float y)
        {
            Width = x;
            Height = y;
        }

        public static implicit operator AtomSizeF(SizeF point) => new AtomSizeF(point);
        /// <summary>
        /// Size has no direct constructor here; it converts implicitly to SizeF first and then uses
        /// the SizeF constructor.
        /// </summary>
        public static implicit operator AtomSizeF(Size point) => new AtomSizeF(point);

        public static implicit operator SizeF(AtomSizeF point) => new SizeF(point.Width, point.Height);
    }

    /// <summary>
    /// Translation and scale are stored as four separately settable floats, passed to the
    /// constructor in the order translateX, translateY, scaleX, scaleY.
    /// </summary>
    public class AtomTransform
    {
        public AtomTransform(float translateX, float translateY, float scaleX, float scaleY)
        {
            TranslateX = translateX;
            TranslateY = translateY;
            ScaleX = scaleX;
            ScaleY = scaleY;
        }

        public float ScaleY { get; set; }
        public float ScaleX { get; set; }
        public float TranslateY { get; set; }
        public float TranslateX { get; set; }

    }
}
