using System.Collections.Generic;
using System.Drawing;
//====================================================================================
using PelteMex.Core;
//====================================================================================
using PelteMex.Interfaces;
using Common.Base.DataTypes;
using PelteMex.AtlasCore.Refactor.RubiconRefactorInterfaces;

namespace PelteMex.Atom.Render
{
	/// <summary>
	/// Render atoms within a container for eventual display. To use: set the
	/// container you want to render, initialize it for measurement and call
	/// Measure. Then set the Bounds, call ClipToBounds and then RenderChildAtoms.
	/// This then, returns a set of shapes.
	/// </summary>
	public interface IAtomRenderer
	{
		/// <summary>
		/// Draws the atom, and all its children recursively. Note that rendering currently assumes
		/// that Measure has been called previously.
		/// </summary>
		/// <param name="dc">The drawing context</param>
		/// <param name="screenMatrix">The atom to screen mapping matrix</param>
		Atom.DrawResult Draw();
		/// <summary>
		/// Per the summary, Measure must run first. The matrix is passed by ref, so the
		/// implementation may update the caller's copy.
		/// </summary>
		Atom.DrawResult Draw(IAtomDC dc, ref AtomMatrix screenMatrix);

		/// <summary>
		/// Discards cached layout or shapes, so the next Draw rebuilds them.
		/// </summary>
		void InvalidateCache();

		bool ShowCaret(Atom atom);
		bool HideCaret(Atom atom);

        /// <summary>
        /// These return null when the renderer has no custom hit-test. A non-null value overrides
        /// the default check.
        /// </summary>
        bool? CustomContainsLocalPoint(Point point);
        bool? CustomIntersectsWithScreenRect(Rectangle rect);
	}

	/// <summary>
	/// Handles the rendering of a content chunk.
	/// </summary>
	public interface IContentChunkRenderer
	{
		/// <summary>Represent in shape lists.</summary>
		IEnumerable<IDrawShape> Draw(IAtomDC dc, float x, float y, float wd, List<TextHighlightRange> highlights);
		/// <summary>Draw directly to the DC.</summary>
		IEnumerable<IDrawShape> DrawTo(IAtomDC dc, RectangleF rect);
		/// <summary>
		/// The out overload also reports the descent, so callers can align baselines.
		/// </summary>
		float GetHeight();
		float GetHeight(out float desc);
		float GetWidth();
		float GetLocalWidth();

		float MeasureDisplayStringWidth(IAtomDC dc, string text, FontDescr fontDescr);
		/// <summary>
		/// Returns a character index at which the text fits within maxWidth. SplitAtExact is the
		/// variant that does not round to a word boundary.
		/// </summary>
		int SplitAt(IAtomDC dc, string text, FontDescr fontDescr, float maxWidth);
		int SplitAtExact(IAtomDC dc, string text, FontDescr fontDescr, float maxWidth);

		void InvalidateCache();

		/// <summary>
		/// IndexFromX and XFromIndex convert between a character index and a horizontal position
		/// within the chunk.
		/// </summary>
		int IndexFromX(float x);
		float XFromIndex(int idx);
	}

	/// <summary>
	/// Calculates font metrics.
	/// </summary>
	public interface IFontCalculator
	{
		float GetHeight(FontDescr fontDescr);
		FontDescr GetDefaultFont();

		/// <summary>
		/// Converts a size given in graphicsUnit into points for the given family and style.
		/// </summary>
		float GetPointSize(string familyName, float size, AtomFontStyle fontStyle, AtomGraphicsUnit graphicsUnit);
	}

	/// <summary>
	/// Handles the rendering of an image. This includes loading the image.
	/// </summary>
	public interface IImage : System.IDisposable
	{
		/// <summary>
		/// The Load and Init methods return false rather than throwing when the data is not a
		/// usable image. Check IsValid afterwards.
		/// </summary>
		bool LoadFromReader(System.IO.BinaryReader reader);
		bool LoadFromByteArray(byte[] data);
		/// <summary>
		/// symbolType is set to the format the image was stored as, and may be null.
		/// </summary>
		bool SaveToDataManager(DataManager.DataRecord dataRecord, int streamIndex, out PelteMex.LWData.SymbolImageType? symbolType);
		bool SaveImage(System.IO.BinaryWriter writer, bool forceJpegCompression);

		/// <summary>
		/// Returns the platform's underlying image object. Callers must know the concrete type.
		/// </summary>
		object GetNativeImage();

		void InitFromGifFile( string imagePath, int frameIndex );
		bool InitFromFile(string fileName);
		bool InitFromResourceStream(System.IO.Stream resourceStream);
		void SetImageFrame(int imgFrame);

		/// <summary>
		/// Returns a new image. This instance is left as is, and both must be disposed.
		/// </summary>
		IImage ResizeImage( int width, int height, ImgSizeFlags flags, object backgroundFill );
		/// <returns>Null if pixels are not in this image.</returns>
		int? GetPixelAlpha( int x, int y );
		/// <summary>
		/// rawArgb is a packed 32-bit ARGB value.
		/// </summary>
		bool UsesTransparency( uint rawArgb );
		void MakeTransparent( uint rawArgb );

		bool IsValid { get; }

		int Height { get; }
		int Width { get; }
		float ImageScale { get; }

		int NumFrames { get; }

		bool IsMetaFile { get; }
		bool IsVector { get; }
		bool SupportsMetaFiles { get; }
	}

	/// <summary>
	/// Handles the rendering of a text content atom. It contains rules about how
	/// the text content atom should be displayed based upon its properties and 
	/// contents.
	/// </summary>
	public interface ITextContentRenderer
	{
		/// <summary>
		/// Return the draw list given the supplied boounds and put the result 
		/// in the supplied DrawResult.
		/// </summary>
		/// <param name="dc">The drawing context.</param>
		/// <param name="iBounds">The interior bounds.</param>
		/// <param name="startLine">Start of the range of lines in this atom to draw.</param>
		/// <param name="endLine">After the range of lines in this atom to draw.</param>
		/// <param name="highlights">Selection and find highlights.</param>
		IEnumerable<IDrawShape> Draw(IAtomDC dc, RectangleF iBounds, TextLine startLine, TextLine endLine, List<TextHighlightRange> highlights);
		/// <summary>This is a helper method used for resize to measure and layout text.
		/// This method is typically used in response to a screen resize event where we want
		/// to maintain the same wrap context as the original render.</summary>
		IEnumerable<IDrawShape> DrawForResize(IAtomDC dc, RectangleF rect, RectangleF refreshRect, ContentChunk chunk);
		/// <summary>
		/// Prepares the buffer used by DrawForResize, and is called before a series of resize
		/// draws.
		/// </summary>
		void InitResizeDoubleBuffer();
	}
}
