/*
 * Wraps the session's predictor handle and turns native prediction lists into managed arrays. Both
 * GetPredictions overloads follow the same path: check that the arguments are the native wrapper
 * types, ask the native predictor for a list handle, copy every entry through ExtractPredictions,
 * then dispose the list. The input mapper is built lazily from this predictor's Impl and cached.
 */
using System;
using System.Threading.Tasks;

namespace Briteza.Prediction.SwiftKey.Interop
{
    internal class NativePredictor : IPredictor
    {
        private IInputMapper _inputMapper;
        private INativeMethods _nativeMethods;

        public NativePredictor(INativeMethods nativeMethods, NativeSession session)
        {
            _nativeMethods = nativeMethods ?? throw new ArgumentNullException("Native Methods cannot be null, is this platform supported?");

            Impl = _nativeMethods.SessionGetPredictor(session.Impl);
        }

        public IInputMapper InputMapper
        {
            get => _inputMapper ?? (_inputMapper = new NativeInputMapper(_nativeMethods, this));
        }

        public Task<IPrediction[]> GetPredictions(IContextCurrentWord context, IResultsFilter filter)
        {
            // Arguments from another implementation have no native handle to pass, so an empty
            // array is returned without calling native code.
            if (!(context is NativeContextCurrentWord impl) || !(filter is NativeResultsFilter resultsFilter))
            {
                return Task.FromResult(new IPrediction[0]);
            }

            var skPredictions = _nativeMethods.PredictorGetPredictions(Impl, impl.Impl, resultsFilter.Impl);
            IPrediction[] predictions = ExtractPredictions(skPredictions);
            // The list can be disposed here because each NativePrediction has already copied its
            // text and size out of native memory.
            _nativeMethods.PredictionListDispose(skPredictions);
            return Task.FromResult(predictions);
        }

        public Task<IPrediction[]> GetPredictions(ISequence history, string context, IResultsFilter filter, CapitalizationHint capitalizationHint)
        {
            if (!(history is NativeSequence historyImpl) || !(filter is NativeResultsFilter resultsFilter))
            {
                return Task.FromResult(new IPrediction[0]);
            }

            var skPredictions = _nativeMethods.PredictorGetPredictions(Impl, historyImpl.Impl, context, resultsFilter.Impl);
            IPrediction[] predictions = ExtractPredictions(skPredictions);
            _nativeMethods.PredictionListDispose(skPredictions);
            return Task.FromResult(predictions);
        }

        private NativePrediction[] ExtractPredictions(IntPtr skPredictions)
        {
            // With a count of zero the loop does not run and an empty array is returned.
            var size = _nativeMethods.PredictionListGetCount(skPredictions);

            var predictions = new NativePrediction[size];
            for (var i = 0; i < size; i++)
            {
                var prediction = _nativeMethods.PredictionListGetPrediction(skPredictions, i);
                predictions[i] = new NativePrediction(_nativeMethods, prediction);
            }

            return predictions;
        }

        public IntPtr Impl { get; set; }
    }
}
