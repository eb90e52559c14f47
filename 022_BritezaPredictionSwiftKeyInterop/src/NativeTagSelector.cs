/*
 * Owns a native tag selector covering all models, created at construction and freed on Dispose.
 * NativeTrainer passes its Impl when it adds a sequence with a selector.
 */
using System;

namespace Briteza.Prediction.SwiftKey.Interop
{
    internal class NativeTagSelector : ITagSelector, IDisposable
    {
        private INativeMethods _nativeMethods;

        public NativeTagSelector(INativeMethods nativeMethods)
        {
            _nativeMethods = nativeMethods ?? throw new ArgumentNullException("Native Methods cannot be null, is this platform supported?");
            Impl = _nativeMethods.TagSelectorAllModels();
        }

        public void Dispose()
        {
            _nativeMethods.TagSelectorDispose(Impl);
        }

        public IntPtr Impl { get; set; }
    }
}
