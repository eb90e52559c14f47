/*
 * Holds the native handle made by splitting text into context and current word with a tokenizer
 * handle, and frees it on Dispose. The handle is created in the constructor, and NativePredictor
 * reads Impl when it asks for predictions.
 */
using System;

namespace Briteza.Prediction.SwiftKey.Interop
{
    internal class NativeContextCurrentWord : IContextCurrentWord, IDisposable
    {
        private INativeMethods _nativeMethods;

        public NativeContextCurrentWord(INativeMethods nativeMethods, NativeTokenizer tokenizer, string value, int contextSize, bool atStartOfMessage)
        {
            _nativeMethods = nativeMethods ?? throw new ArgumentNullException("Native Methods cannot be null, is this platform supported?");
            Impl = _nativeMethods.TokenizerSplitContextCurrentWord(tokenizer.Impl, value, contextSize, atStartOfMessage);
        }

        public void Dispose()
        {
            _nativeMethods.ContextCurrentWordDispose(Impl);
        }

        public IntPtr Impl { get; set; }
    }
}
