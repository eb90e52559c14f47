/*
 * Owns the native token sequence made by splitting text with a tokenizer handle, and frees it on
 * Dispose. The trainer, predictor and sentence segmenter read its Impl.
 */
using System;

namespace Briteza.Prediction.SwiftKey.Interop
{
    internal class NativeSequence : ISequence, IDisposable
    {
        private INativeMethods _nativeMethods;

        public NativeSequence(INativeMethods nativeMethods, NativeTokenizer tokenizer, string value)
        {
            _nativeMethods = nativeMethods ?? throw new ArgumentNullException("Native Methods cannot be null, is this platform supported?");
            Impl = _nativeMethods.TokenizerSplit(tokenizer.Impl, value);
        }

        public void Dispose()
        {
            _nativeMethods.SequenceDispose(Impl);
        }

        public IntPtr Impl { get; set; }
    }
}
