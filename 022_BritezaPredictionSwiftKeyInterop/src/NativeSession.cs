/*
 * Owns a native session created from a license string and hands out its components. Each component
 * property builds its wrapper from this session's Impl on first access and caches it, so repeated
 * reads return the same object. Load, the float parameter setter and the stochastic tokenization
 * setter all act on the same handle. Dispose frees only the session handle and does not dispose
 * the cached wrappers.
 */
using System;
using System.Threading.Tasks;

namespace Briteza.Prediction.SwiftKey.Interop
{
    internal class NativeSession : ISession, IDisposable
    {
        private ITrainer _trainer;
        private ITokenizer _tokenizer;
        private IPredictor _predictor;
        private IPunctuator _punctuator;
        private ISentenceSegmenter _sentenceSegmenter;
        private INativeMethods _nativeMethods;

        public NativeSession(INativeMethods nativeMethods, string license)
        {
            _nativeMethods = nativeMethods ?? throw new ArgumentNullException("Native Methods cannot be null, is this platform supported?");

            Impl = _nativeMethods.CreateSession(license);
        }

        public ITrainer Trainer => _trainer ?? (_trainer = new NativeTrainer(_nativeMethods, this));

        public ITokenizer Tokenizer => _tokenizer ?? (_tokenizer = new NativeTokenizer(_nativeMethods, this));

        public IPredictor Predictor => _predictor ?? (_predictor = new NativePredictor(_nativeMethods, this));

        public IPunctuator Punctuator => _punctuator ?? (_punctuator = new NativePunctuator(_nativeMethods, this));

        public ISentenceSegmenter SentenceSegmenter => _sentenceSegmenter ?? (_sentenceSegmenter = new NativeSentenceSegmenter(_nativeMethods, this));

        public Task<bool> Load(IModelSetDescription description)
        {
            // A description from another implementation has no native handle, so false is returned
            // without calling native code.
            if (!(description is NativeModelSetDescription modelSet))
            {
                return Task.FromResult(false);
            }

            // The native load result is passed on, so false means the models were not loaded.
            return Task.FromResult(_nativeMethods.SessionLoad(Impl, modelSet.Impl));
        }

        public Task EnableStochasticTokenization(bool enable)
        {
            _nativeMethods.SessionEnableStochasticTokenization(Impl, enable);
            return Task.CompletedTask;
        }

        public Task SetFloatParameter(string target, string property, float value)
        {
            _nativeMethods.SessionSetFloatParameter(Impl, target, property, value);
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            _nativeMethods.SessionDispose(Impl);
        }

        public IntPtr Impl { get; set; }
    }
}
