/*
 * Wraps the session's tokenizer handle and makes two kinds of split: a NativeSequence from Split
 * and a NativeContextCurrentWord from SplitContextCurrentWord. Each hands this tokenizer to the
 * new object, which reads its Impl. The results own native handles that the caller must dispose.
 */
using System;
using System.Threading.Tasks;

namespace Briteza.Prediction.SwiftKey.Interop
{
    internal class NativeTokenizer : ITokenizer
    {
        private INativeMethods _nativeMethods;

        public NativeTokenizer(INativeMethods nativeMethods, NativeSession session)
        {
            _nativeMethods = nativeMethods ?? throw new ArgumentNullException("Native Methods cannot be null, is this platform supported?");
            Impl = _nativeMethods.SessionGetTokenizer(session.Impl);
        }

        public Task<ISequence> Split(string value)
        {
            return Task.FromResult((ISequence)new NativeSequence(_nativeMethods, this, value));
        }

        public Task<IContextCurrentWord> SplitContextCurrentWord(string value, int contextSize, bool atStartOfMessage)
        {
            return Task.FromResult((IContextCurrentWord)new NativeContextCurrentWord(_nativeMethods, this, value, contextSize, atStartOfMessage));
        }

        public IntPtr Impl { get; set; }
    }
}
