/*
 * Wraps the session's sentence segmenter handle and answers whether a token sequence is
 * sentence-initial.
 */
using System.Threading.Tasks;

namespace Briteza.Prediction.SwiftKey.Interop
{
    internal class NativeSentenceSegmenter : ISentenceSegmenter
    {
        private INativeMethods _nativeMethods;

        public NativeSentenceSegmenter(INativeMethods nativeMethods, NativeSession nativeSession)
        {
            _nativeMethods = nativeMethods;
            Impl = nativeMethods.SessionGetSentenceSegmenter(nativeSession.Impl);
        }

        public nint Impl { get; }

        public Task<bool> IsSentenceInitial(ISequence sequence)
        {
            // This starts at 0, so a sequence that is not a NativeSequence gives false without
            // calling native code. Any nonzero native result means true.
            var isSentenceInitial = 0;
            if (sequence is NativeSequence segmentSequence)
            {
                isSentenceInitial = _nativeMethods.SentenceSegmenterIsSentenceInitial(Impl, segmentSequence.Impl);
            }

            return Task.FromResult(isSentenceInitial != 0);
        }
    }
}
