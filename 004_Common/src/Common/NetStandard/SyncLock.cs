using System.Threading;

namespace Common.NetStandard
{
    /// <summary>
    /// Explicit Monitor lock on a caller supplied object; Unlock clears the object, so after one
    /// Unlock later Lock and Unlock calls do nothing.
    /// </summary>
    public class SyncLock
    {
        private object? _lockOnObject;

        private SyncLock()
        {
            // prevent default constructor as this will not lock
        }

        public SyncLock(object lockOnObject)
        {
            // pass in specific obejct to lock on
            _lockOnObject = lockOnObject;
        }

        public void Lock()
        {
            if (_lockOnObject != null)
                Monitor.Enter(_lockOnObject);
        }

        public void Unlock()
        { 
            if (_lockOnObject != null)
            {
                Monitor.Exit(_lockOnObject);
                // Clearing makes a second Unlock harmless instead of throwing
                // SynchronizationLockException.
                _lockOnObject = null;
            }
        }
    }
}
