/*
 * Entry point that builds the native wrappers (sessions, model set descriptions, tag selectors and
 * results filters) from one shared INativeMethods. Every method runs its native call synchronously
 * and returns an already completed task. The objects it creates own their handles and are not
 * tracked here, so each must be disposed on its own. Dispose only makes the global SwiftKeyDispose
 * call.
 */
using System;
using System.Threading.Tasks;

namespace Briteza.Prediction.SwiftKey.Interop
{
    public class NativeSwiftKeySdk : ISwiftKeySdk, IDisposable
    {
        private INativeMethods _nativeMethods;

        public NativeSwiftKeySdk(INativeMethods nativeMethods)
        {
            _nativeMethods = nativeMethods ?? throw new ArgumentNullException("Native Methods cannot be null, is this platform supported?");
        }

        public Task<ISession> CreateSession(string license)
        {
            return Task.FromResult((ISession)new NativeSession(_nativeMethods, license));
        }

        public Task<IModelSetDescription> CreateModelSetDescription(string filePath)
        {
            return Task.FromResult((IModelSetDescription)new NativeModelSetDescription(_nativeMethods, filePath));
        }

        public Task<IModelSetDescription> CreateDynamicModelSetDescription(string filePath, int ngramOrder, string[] tags = null, DynamicModelType modelType = DynamicModelType.Cluster)
        {
            // A null tags argument becomes a single empty tag.
            tags = tags ?? new[] { "" };
            // The native call therefore receives one tag when tags is null. Calling the
            // NativeModelSetDescription constructor directly with null sends zero tags instead.
            return Task.FromResult((IModelSetDescription)new NativeModelSetDescription(_nativeMethods, filePath, ngramOrder, tags, modelType));
        }

        public Task<ITagSelector> CreateAllModelsTagSelector()
        {
            return Task.FromResult((ITagSelector)new NativeTagSelector(_nativeMethods));
        }

        public Task<IResultsFilter> CreateResultsFilter(int total, CapitalizationHint capitalizationHint, VerbatimMode verbatimMode, PredictionMode predictionMode, CorrectionMode correctionMode, PredictionSearchType searchType)
        {
            return Task.FromResult((IResultsFilter)new NativeResultsFilter(_nativeMethods, total, capitalizationHint, verbatimMode, predictionMode, correctionMode, searchType));
        }

        public void Dispose()
        {
            _nativeMethods.SwiftKeyDispose();
        }
    }
}
