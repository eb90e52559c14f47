using System;
using System.Threading;
using System.Runtime.Versioning;

namespace PelteMex.Rubicon.Utils
{
  public abstract class DisposableBase : IDisposable
  {
    readonly Lock _lockObject = new Lock();

    bool _isDisposed;

    /// <summary>
    /// Finalizer so leaking objects still manage to get disposed.
    /// </summary>
    ~DisposableBase() => Dispose(false);

    public bool IsDisposed
    {
      get
      {
        using var scope = _lockObject.EnterScope();
        return _isDisposed;
      }
    }

    public void Dispose()
    {
      // The flag is checked and set under the lock so only the first call disposes; cleanup itself
      // runs outside the lock.
      using (var scope = _lockObject.EnterScope())
      {
        if (_isDisposed)
        {
          return;
        }

        _isDisposed = true;
      }

      Dispose(disposeManaged: true);

      // Finalizer is suppressed only after managed disposal; a finalizer run calls Dispose(false)
      // and does not set the flag.
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// This method is invoked when an object is to release any 'unmanaged' resources.
    /// </summary>
    protected virtual void Dispose(bool disposeManaged) { }
  }
}
