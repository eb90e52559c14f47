using System.Collections.Generic;
using PelteMex.Atom.Render;
using PelteMex.Core;

namespace PelteMex.AtlasCore.NetStandard.Atom.Render;

/// <summary>
/// An image shown in many places at once (such as the folder icon of every folder in a list):
/// each size asked of ResizeImage is made once and handed out again to later callers. Receivers
/// may dispose what they get without freeing it; ManualDispose frees the image and all sizes.
/// </summary>
public class CachingImageProxy : ManualDisposeImageProxy
{
	private readonly Dictionary<(int Width, int Height, ImgSizeFlags Flags), IImage> _sizes = new();
	private readonly object _lock = new object();

	public CachingImageProxy(IImage image)
		: base(image)
	{
	}

	/// <summary>
	/// Resizes with a background fill like the wrapped image does; only plain resizes (no fill)
	/// are cached.
	/// </summary>
	public override IImage ResizeImage(int width, int height, ImgSizeFlags flags, object backgroundFill)
	{
		if (backgroundFill != null)
		{
			return base.ResizeImage(width, height, flags, backgroundFill);
		}

		lock (_lock)
		{
			if (!_sizes.TryGetValue((width, height, flags), out IImage image))
			{
				image = base.ResizeImage(width, height, flags, null);
				if (image == null)
				{
					return null;
				}
				_sizes[(width, height, flags)] = image;
			}

			return new ManualDisposeImageProxy(image);
		}
	}

	public override void ManualDispose()
	{
		lock (_lock)
		{
			foreach (IImage image in _sizes.Values)
			{
				// A resize may hand back a view of an image it does not own (such as the wrapped
				// image itself at the same size); such a view is not freed here.
				if (image is not ManualDisposeImageProxy)
				{
					image.Dispose();
				}
			}
			_sizes.Clear();
		}

		base.ManualDispose();
	}
}
