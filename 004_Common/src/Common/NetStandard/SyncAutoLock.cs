/*
 * Takes the monitor in the constructor and releases it on Dispose, so a using block holds the
 * lock.
 */
using System;
using System.Threading;

namespace Common.NetStandard
{
    public class SyncAutoLock : SyncLock, IDisposable
    {
        public SyncAutoLock(object lockOnObject) : base(lockOnObject)
        {
            Lock();
        }

        void IDisposable.Dispose()
        {
            Unlock();
        }
    }
}
