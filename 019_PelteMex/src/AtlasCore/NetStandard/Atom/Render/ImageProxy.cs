/*
 * Wraps another IImage and forwards every member to it unchanged, so a subclass can override only
 * the members it needs while the rest pass straight through. The wrapped image is set once in the
 * constructor, and disposing the proxy also disposes it. Most members are virtual, but
 * UsesTransparency and MakeTransparent are not, so subclasses cannot override those two.
 */
using System.IO;
using PelteMex.Atom.Render;
using PelteMex.Core;

namespace PelteMex.AtlasCore.NetStandard.Atom.Render;

public abstract class ImageProxy : IImage
{
	/// <summary>
	/// Target of all forwarding. Only Dispose checks it for null, so every other member needs a
	/// non-null image passed to the constructor.
	/// </summary>
	protected readonly IImage _image;

	protected ImageProxy(IImage image)
	{
		this._image = image;
	}

	public virtual void Dispose()
	{
		this._image?.Dispose();
	}

	public virtual bool LoadFromReader(BinaryReader reader)
	{
		return this._image.LoadFromReader(reader);
	}

	public virtual bool LoadFromByteArray(byte[] data)
	{
		return this._image.LoadFromByteArray(data);
	}

	public virtual bool SaveToDataManager(DataManager.DataRecord dataRecord, int streamIndex, out LWData.SymbolImageType? symbolType)
	{
		return this._image.SaveToDataManager(dataRecord, streamIndex, out symbolType);
	}

	public virtual bool SaveImage(BinaryWriter writer, bool forceJpegCompression)
	{
		return this._image.SaveImage(writer, forceJpegCompression);
	}

	public virtual object GetNativeImage()
	{
		return this._image.GetNativeImage();
	}

	public virtual void InitFromGifFile(string imagePath, int frameIndex)
	{
		this._image.InitFromGifFile(imagePath, frameIndex);
	}

	public virtual bool InitFromFile(string fileName)
	{
		return this._image.InitFromFile(fileName);
	}

	public virtual bool InitFromResourceStream(Stream resourceStream)
	{
		return this._image.InitFromResourceStream(resourceStream);
	}

	public virtual void SetImageFrame(int imgFrame)
	{
		this._image.SetImageFrame(imgFrame);
	}

	/// <summary>
	/// Returns the wrapped image's result directly, so the resized image is not wrapped in this
	/// proxy and calls on it skip any overrides.
	/// </summary>
	public virtual IImage ResizeImage(int width, int height, ImgSizeFlags flags, object backgroundFill)
	{
		return this._image.ResizeImage(width, height, flags, backgroundFill);
	}

	public virtual int? GetPixelAlpha(int x, int y)
	{
		return this._image.GetPixelAlpha(x, y);
	}

	public bool UsesTransparency(uint rawArgb)
	{
		return this._image.UsesTransparency(rawArgb);
	}

	public void MakeTransparent(uint rawArgb)
	{
		this._image.MakeTransparent(rawArgb);
	}

	public virtual bool IsValid => this._image.IsValid;

	public virtual int Height => this._image.Height;

	public virtual int Width => this._image.Width;

	public virtual float ImageScale => this._image.ImageScale;

	public virtual int NumFrames => this._image.NumFrames;

	public virtual bool IsMetaFile => this._image.IsMetaFile;

	public virtual bool IsVector => this._image.IsVector;

	public virtual bool SupportsMetaFiles => this._image.SupportsMetaFiles;
}
