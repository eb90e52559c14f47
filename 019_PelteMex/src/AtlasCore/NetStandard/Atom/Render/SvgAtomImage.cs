/*
 * Holds an SVG document as text and reports a size for it through the image interface. Every load
 * path reads its whole input as text and hands it to SetImage. SetImage parses it as XML, accepts
 * only a root named svg, and takes the size from a four-part viewBox or else from the width and
 * height attributes. Saving writes the text back as UTF-8, and the native form is a base64 data
 * URI. Resizing returns a new instance that shares the text and reports another size. The pixel
 * and transparency members return neutral values or do nothing, and the GIF and frame members
 * throw.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml.Linq;
using DataManager;
using PelteMex.Atom.Render;
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.Core;
using PelteMex.LWData;

namespace PelteMex.AtlasCore.NetStandard.Atom.Render;

public class SvgAtomImage : IImage, IDisposable
{
	/// <summary>
	/// SVG markup, null until a load succeeds. IsValid checks exactly this.
	/// </summary>
	private string _image;

	public bool IsValid => this._image != null;

	public int Height { get; private set; }

	public int Width { get; private set; }

	public float ImageScale => 1f;

	public int NumFrames => 1;

	public bool IsMetaFile => false;

	public bool IsVector => true;

	public bool SupportsMetaFiles => false;

	public SvgAtomImage()
	{
	}

	private SvgAtomImage(string image, int width, int height)
	{
		this._image = image;
		this.Width = width;
		this.Height = height;
	}

	private bool SetImage(string image)
	{
		// Malformed XML makes Parse throw rather than return false, so false comes only from
		// well-formed documents whose root is not svg.
		XDocument doc = XDocument.Parse(image);
		if (doc?.Root?.Name?.LocalName != "svg")
		{
			return false;
		}
		XElement root = doc.Root;
		this._image = image;
		// 100 is kept for any side that is missing or fails to parse.
		this.Width = 100;
		this.Height = 100;
		// Example: "0 0 24 32" gives 24 by 32. "0, 0, 24, 32" splits into more than four parts
		// because of empty entries, so the width and height attributes are used instead.
		string[] viewBox = (root.Attribute("viewBox")?.Value ?? "").Split(new char[2] { ' ', ',' });
		if (viewBox.Length == 4)
		{
			if (double.TryParse(viewBox[2], NumberStyles.Number, CultureInfo.InvariantCulture, out var width))
			{
				this.Width = (int)Math.Round(width);
			}
			if (double.TryParse(viewBox[3], NumberStyles.Number, CultureInfo.InvariantCulture, out var height))
			{
				this.Height = (int)Math.Round(height);
			}
		}
		else
		{
			// A value with a unit, such as "24px", fails NumberStyles.Number parsing and leaves
			// 100.
			if (double.TryParse(root.Attribute("width")?.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out var width2))
			{
				this.Width = (int)Math.Round(width2);
			}
			if (double.TryParse(root.Attribute("height")?.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out var height2))
			{
				this.Height = (int)Math.Round(height2);
			}
		}
		return true;
	}

	public bool LoadFromReader(BinaryReader reader)
	{
		using StreamReader stream = new StreamReader(reader.BaseStream, Encoding.UTF8, detectEncodingFromByteOrderMarks: true, 65535, leaveOpen: true);
		return this.SetImage(stream.ReadToEnd());
	}

	public bool LoadFromByteArray(byte[] data)
	{
		using StreamReader stream = new StreamReader(new MemoryStream(data));
		return this.SetImage(stream.ReadToEnd());
	}

	public bool InitFromFile(string fileName)
	{
		using FileStream file = File.OpenRead(fileName);
		using StreamReader reader = new StreamReader(file);
		return this.SetImage(reader.ReadToEnd());
	}

	/// <summary>
	/// Disposing the reader also closes the caller's resourceStream.
	/// </summary>
	public bool InitFromResourceStream(Stream resourceStream)
	{
		using StreamReader reader = new StreamReader(resourceStream);
		return this.SetImage(reader.ReadToEnd());
	}

	public bool SaveToDataManager(DataRecord dataRecord, int streamIndex, out SymbolImageType? symbolType)
	{
		// Set before saving, so it is SVG even when the save fails.
		symbolType = SymbolImageType.SVG;
		// Writes the same bytes as SaveImage into the given alternate stream, without compression.
		return dataRecord.SaveSpecificAltStream(streamIndex, (BinaryWriter writer, object tag) => this.SaveImage(writer, forceJpegCompression: false), null, RecordCompressionEnum.None);
	}

	public bool SaveImage(BinaryWriter writer, bool forceJpegCompression)
	{
		// With no image loaded, zero bytes are written and the result is still true.
		byte[] data = ((this._image != null) ? Encoding.UTF8.GetBytes(this._image) : Array.Empty<byte>());
		writer.Write(data, 0, data.Length);
		return true;
	}

	/// <summary>
	/// A -1 dimension follows the other one at the image's aspect ratio, and both -1 keep the current
	/// size; the SVG text is shared and only the reported size changes, so flags and fill have no
	/// effect.
	/// </summary>
	public IImage ResizeImage(int width, int height, ImgSizeFlags flags, object backgroundFill)
	{
		// Only exactly -1 is derived. A 0 or other negative value is kept as given, unlike
		// ImageSizing.CalcNewSize.
		if (width == -1 && height == -1)
		{
			width = this.Width;
			height = this.Height;
		}
		else if (width == -1)
		{
			// Example: a 200x100 image asked for height 50 gets width round(50*200/100) = 100.
			// With Height 0, the requested height is reused as the width.
			width = ((this.Height > 0) ? ((int)Math.Round((double)height * this.Width / this.Height)) : height);
		}
		else if (height == -1)
		{
			height = ((this.Width > 0) ? ((int)Math.Round((double)width * this.Height / this.Width)) : width);
		}
		return new SvgAtomImage(this._image, width, height);
	}

	public object GetNativeImage()
	{
		// With no image, the result is still a data URI whose payload is empty.
		return "data:" + MimeType.ImageSvg + ";base64," + Convert.ToBase64String(Encoding.UTF8.GetBytes(this._image ?? ""));
	}

	public void InitFromGifFile(string imagePath, int frameIndex)
	{
		throw new NotImplementedException();
	}

	public void SetImageFrame(int imgFrame)
	{
		throw new NotImplementedException();
	}

	public void Dispose()
	{
	}

	public int? GetPixelAlpha(int x, int y)
	{
		// No pixel data is held, so every point reports null.
		return null;
	}

	public bool UsesTransparency(uint rawArgb)
	{
		return false;
	}

	public void MakeTransparent(uint rawArgb)
	{
	}
}
