/*
 * Wraps the session's trainer handle. Sequences are added, optionally under a tag selector, and
 * Write returns the native success flag.
 */
using System;
using System.Threading.Tasks;

namespace Briteza.Prediction.SwiftKey.Interop
{
    internal class NativeTrainer : ITrainer
    {
        private INativeMethods _nativeMethods;

        public NativeTrainer(INativeMethods nativeMethods, NativeSession session)
        {
            _nativeMethods = nativeMethods ?? throw new ArgumentNullException("Native Methods cannot be null, is this platform supported?");
            Impl = _nativeMethods.SessionGetTrainer(session.Impl);
        }

        public Task AddSequence(ISequence sequence)
        {
            // sequence must be a NativeSequence. Otherwise the as cast yields null and reading
            // Impl throws NullReferenceException.
            _nativeMethods.TrainerAddSequence(Impl, (sequence as NativeSequence).Impl);

            return Task.CompletedTask;
        }

        public Task AddSequence(ISequence sequence, ITagSelector selector)
        {
            // The same rule holds for selector, which must be a NativeTagSelector.
            _nativeMethods.TrainerAddSequence(Impl, (sequence as NativeSequence).Impl, (selector as NativeTagSelector).Impl);

            return Task.CompletedTask;
        }

        public Task<bool> Write()
        {
            return Task.FromResult(_nativeMethods.TrainerWrite(Impl));
        }

        public IntPtr Impl { get; set; }
    }
}
