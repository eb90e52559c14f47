using System.Threading;
using PelteMex.Atom.Render;

namespace PelteMex.AtlasCore.NetStandard.Atom.Render;

/// <summary>
/// An image shared between its owner and the render records that show it. Each holder calls
/// AddRef and later RemoveRef; the owner calls Dispose when it lets go. The wrapped image is
/// disposed once the owner has let go and no reference is left, so a record drawn after the
/// owner replaced its bitmap still finds the pixels.
/// </summary>
public class RefCountedImageProxy : ImageProxy
{
	private readonly object _lock = new object();
	private int _refCount;
	private bool _disposed;
	private bool _imageDisposed;

	public RefCountedImageProxy(IImage image)
		: base(image)
	{
	}

	/// <summary>The number of holders besides the owner.</summary>
	public int RefCount => Volatile.Read(ref _refCount);

	public void AddRef()
	{
		lock (_lock)
		{
			_refCount++;
		}
	}

	public void RemoveRef()
	{
		lock (_lock)
		{
			if (_refCount > 0)
			{
				_refCount--;
			}
			ReleaseIfUnused();
		}
	}

	public override void Dispose()
	{
		lock (_lock)
		{
			_disposed = true;
			ReleaseIfUnused();
		}
	}

	private void ReleaseIfUnused()
	{
		if (_disposed && _refCount == 0 && !_imageDisposed)
		{
			_imageDisposed = true;
			base.Dispose();
		}
	}
}
