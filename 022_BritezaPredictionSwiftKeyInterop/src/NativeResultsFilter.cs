/*
 * Owns a native results filter and frees it on Dispose. The filter is built from a total and the
 * capitalization, verbatim, prediction, correction and search settings. NativePredictor passes its
 * Impl when it asks for predictions.
 */
using System;

namespace Briteza.Prediction.SwiftKey.Interop
{
    internal class NativeResultsFilter : IResultsFilter, IDisposable
    {
        private INativeMethods _nativeMethods;

        public NativeResultsFilter(INativeMethods nativeMethods,
            int total,
            CapitalizationHint capitalizationHint,
            VerbatimMode verbatimMode,
            PredictionMode predictionMode,
            CorrectionMode correctionMode,
            PredictionSearchType searchType)
        {
            _nativeMethods = nativeMethods ?? throw new ArgumentNullException("Native Methods cannot be null, is this platform supported?");
            // Each enum is passed as its underlying integer, so the enum values must match the
            // codes the native filter expects.
            Impl = _nativeMethods.ResultsFilterCreate(
                total,
                (int)capitalizationHint,
                (int)verbatimMode,
                (int)predictionMode,
                (int)correctionMode,
                (int)searchType);
        }

        public void Dispose()
        {
            _nativeMethods.ResultsFilterDispose(Impl);
        }

        public IntPtr Impl { get; set; }
    }
}
