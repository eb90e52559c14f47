using PelteMex.Atom.Render;

namespace PelteMex.AtlasCore.NetStandard.Atom.Render;

/// <summary>
/// Hands out an image that its receiver may dispose without freeing it: Dispose does nothing,
/// and only ManualDispose, called by whoever really owns the image, disposes the wrapped image.
/// </summary>
public class ManualDisposeImageProxy : ImageProxy
{
	private bool _disposed;

	public ManualDisposeImageProxy(IImage image)
		: base(image)
	{
	}

	public override void Dispose()
	{
	}

	/// <summary>Disposes the wrapped image; later calls do nothing.</summary>
	public virtual void ManualDispose()
	{
		if (_disposed)
		{
			return;
		}

		_disposed = true;
		base.Dispose();
	}
}
