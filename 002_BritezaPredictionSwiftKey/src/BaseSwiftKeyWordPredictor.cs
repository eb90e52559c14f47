using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Briteza.Prediction;
using Briteza.Prediction.SwiftKey.Interop;

namespace Briteza.Prediction.SwiftKey
{
    /// <summary>
    /// Base class for Swift Key language dependent predictors.
    /// </summary>
    internal abstract class BaseSwiftKeyWordPredictor : ISwiftKeyWordPredictor
    {
        protected readonly IBritezaPredictionLogger Logger;
        /// <summary>
        /// Finishes when loading ends, success or failure; set to null after the first await so
        /// later calls use _swiftKeyPredictor.
        /// </summary>
        private TaskCompletionSource<BaseSwiftKeyPredictor> _createPredictorTcs;
        private BaseSwiftKeyPredictor _swiftKeyPredictor;

        public abstract int MaxPredictionsRetrievableWithNoContext { get; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sdk">SwiftKey SDK</param>
        /// <param name="pathProvider">PathProvider</param>
        /// <param name="logger">Logger</param>
        /// <param name="zipFileService">Zip service</param>
        /// <param name="license">Licence key</param>
        /// <param name="langId">Language</param>
        protected BaseSwiftKeyWordPredictor(ISwiftKeySdk sdk, IBritezaSwiftkeyPathProvider pathProvider, IBritezaPredictionLogger logger, IBritezaPredictionZipFileService zipFileService, string license, string langId)
        {
            // Unsupported languages leave Logger and the TCS null; EnsurePredictorExists then
            // finds no TCS and calls stop early.
            langId = SwiftKeyResourceMap.GetSupportedLanguage(langId);
            if (langId == null)
            {
                return;
            }
 
            Logger = logger;

            // Made before loading starts so waiters always have a task to await.
            _createPredictorTcs = new TaskCompletionSource<BaseSwiftKeyPredictor>();
            // Loading runs in the background; the constructor returns before the model is ready,
            // and requests wait on the TCS.
            CreateSwiftKeyPredictor(sdk, pathProvider, zipFileService, license, langId).FireAndForget(logger);
        }

        /// <inheritdoc />
        public string EngineUid => SwiftKeyPredictionEngine.Uid;

        /// <inheritdoc />
        public async Task UpdateDynamicModel(string sequenceText)
        {
            // Before the first request has awaited loading this field is still null, and the
            // update is skipped without learning.
            await (_swiftKeyPredictor?.UpdateDynamicModel(sequenceText) ?? Task.CompletedTask);
        }

        /// <inheritdoc />
        public void GetPredictions(string history, string context, string separator, int numPredictions, Action<IReadOnlyList<string>> predictionsAction, CapitalizationHint capitalizationHint = CapitalizationHint.LowerCase)
        {
            // Results arrive only through the callback; if loading failed, no callback happens and
            // the error is logged.
            DoGetPredictions(history, context, separator, numPredictions, predictionsAction, capitalizationHint).FireAndForget(Logger);
        }

        /// <inheritdoc />
        public void GetPunctuatorActions(string existing, string added, string prediction, Action<IEnumerable<PunctuatorAction>> punctuationActions)
        {
            DoGetPunctuationActions(existing, added, prediction, punctuationActions).FireAndForget(Logger);
        }

        /// <inheritdoc />
        public void IsSentenceInitial(string context, Action<bool> callback)
        {
            DoIsSentenceInitial(context, callback).FireAndForget(Logger);
        }

        /// <summary>
        /// Factory for ML predictor, implemented by corresponding ML Predictor Per Language.
        /// </summary>
        /// <param name="sdk">SwiftKey SDK</param>
        /// <param name="license">Licence key</param>
        /// <param name="staticModelPath">Path to SwiftKey static model</param>
        /// <param name="dynamicModelPath">Path to SwiftKey dynamic model</param>
        /// <param name="defaultPunctuationFile">'Punctuation.ptn' file</param>
        /// <returns>swift key predictor</returns>
        protected abstract Task<BaseSwiftKeyPredictor> FactorySwiftKeyPredictor(ISwiftKeySdk sdk, string license, string staticModelPath, string dynamicModelPath, string defaultPunctuationFile);

        /// <summary>
        /// Loads SwiftKey predictor from a path, using the SwiftKey SDK, unzipping the
        /// model archive through the zip file service when needed.
        /// </summary>
        /// <param name="sdk">SwiftKey SDK</param>
        /// <param name="pathProvider">PathProvider</param>
        /// <param name="zipFileService">Zip service</param>
        /// <param name="license">Licence key</param>
        /// <param name="langId">Language</param>
        /// <returns></returns>
        private async Task CreateSwiftKeyPredictor(
            ISwiftKeySdk sdk,
            IBritezaSwiftkeyPathProvider pathProvider,
            IBritezaPredictionZipFileService zipFileService,
            string license,
            string langId)
        {
            // Every failure faults the TCS before rethrowing, so waiters never hang.
            try
            {
                //Model archive directory must exist.
                if (!Directory.Exists(pathProvider.SwiftKeyModelArchivePath))
                {
                    // No archive directory means there is nothing to unpack.
                    throw new DirectoryNotFoundException("Static Model Archive Path Not Found.");
                }

                if (!Directory.Exists(pathProvider.StaticWorkingPath))
                {
                    Directory.CreateDirectory(pathProvider.StaticWorkingPath);
                }
                if (!Directory.Exists(pathProvider.DynamicWorkingPath))
                {
                    Directory.CreateDirectory(pathProvider.DynamicWorkingPath);
                }

                var dynamicLangPath = Path.Combine(pathProvider.DynamicWorkingPath, langId);

                //Create dynamic model directories.
                if (!Directory.Exists(dynamicLangPath))
                {
                    Directory.CreateDirectory(dynamicLangPath);
                }

                //Static model directory path
                var staticLangPath = Path.Combine(pathProvider.StaticWorkingPath, langId);

                //If model specific static model directory doesn't exist...
                if (!Directory.Exists(staticLangPath))
                {
                    //Get model archive path.
                    var modelPath = Path.Combine(pathProvider.SwiftKeyModelArchivePath, langId + ".zip");

                    //Try to unzip to a desired temp directory from service, using system, if doesn't exist.
                    var expandedPath = Path.Combine(Directory.Exists(pathProvider.DesiredTempPath) ? pathProvider.DesiredTempPath : Path.GetTempPath(), Path.GetFileNameWithoutExtension(Path.GetRandomFileName()));

                    // The default token cannot be cancelled, so extraction always runs to the end.
                    zipFileService.ExtractZipFile(modelPath, expandedPath, new CancellationToken());

                    //Create static model directory, if doesn't exist.
                    var expandedModelPath = Path.Combine(pathProvider.StaticWorkingPath, langId);
                    if (!Directory.Exists(expandedModelPath))
                    {
                        Directory.CreateDirectory(expandedModelPath);
                    }

                    //Move static model to appropriate location.
                    MoveFolderContentsRecursively(expandedPath, expandedModelPath);

                    //Delete directory after recursively moving all contents to appropriate location.
                    Directory.Delete(expandedPath, true);
                }

                //Create SwiftKey Implementation
                var predictor = await FactorySwiftKeyPredictor(sdk, license, staticLangPath, dynamicLangPath, pathProvider.SwiftKeyDefaultPunctuationFilePath);

                //Succeed in loading the predictor so make this predictor available to run.
                _createPredictorTcs.SetResult(predictor);
            }
            catch (Exception e)
            {
                _createPredictorTcs.SetException(e);
                // Rethrown so FireAndForget logs the failure as well.
                throw;
            }
        }

        /// <summary>
        /// Moves folder contents recursively, which is useful for decompressing a file system that
        /// requires a specific structure such as statics and dynamics directories with static model files.
        /// </summary>
        /// <param name="sourceDirectory"></param>
        /// <param name="targetDirectory"></param>
        private void MoveFolderContentsRecursively(string sourceDirectory, string targetDirectory)
        {
            var directory = new DirectoryInfo(sourceDirectory);
            var target = new DirectoryInfo(targetDirectory);

            //Create directory
            Directory.CreateDirectory(target.FullName);

            //Copy Files to target directory.
            foreach (var file in directory.GetFiles())
            {
                // Overwrite is on, so files already in the target get replaced.
                file.CopyTo(Path.Combine(target.FullName, file.Name), true);
            }

            //Move subdirectories to target directory.
            foreach (var directoryInfo in directory.GetDirectories())
            {
                // CreateSubdirectory leaves an existing folder as it is, so merging into existing
                // trees works.
                var subDirectoryTarget = target.CreateSubdirectory(directoryInfo.Name);
                MoveFolderContentsRecursively(directoryInfo.FullName, subDirectoryTarget.FullName);
            }
        }

        #region IDisposable Support

        /// <summary>
        /// Disposes Swift Key ML Predictor.
        /// </summary>
        public void Dispose()
        {
            // Disposal can wait for a load still in progress, so it runs in the background;
            // Dispose returns before the predictor is freed.
            Dispose(true).FireAndForget(Logger);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes SwiftKey predictor resources.
        /// </summary>
        /// <param name="disposing">true if disposing</param>
        protected virtual async Task Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            // If we're disposed before making the predictor disposable then wait for the predictor to load
            // and dispose of it since we don't have a valid reference to it yet.
            if (_swiftKeyPredictor == null && _createPredictorTcs != null)
            {
                // A failed load makes this await throw; FireAndForget then logs it and nothing is
                // disposed.
                _swiftKeyPredictor = await _createPredictorTcs.Task;
            }

            // Null conditional operator is needed here in case the predictor task was faulted.
            _swiftKeyPredictor?.Dispose();
        }



        #endregion IDisposable Support

        private async Task EnsurePredictorExists()
        {
            if (_swiftKeyPredictor == null)
            {
                // A faulted load is logged on each call; callers still go on to use the null
                // predictor afterwards.
                if (_createPredictorTcs == null || _createPredictorTcs.Task.IsFaulted)
                {
                    Logger?.LogAndTrackError(_createPredictorTcs?.Task?.Exception, "Failed to load WordPredictor.");
                    return;
                }

                // ReSharper disable once PossibleNullReferenceException
                try
                {
                    // Ensure that the predictor load has completed
                    _swiftKeyPredictor = await _createPredictorTcs.Task;
                }
                catch (Exception e)
                {
                    Logger?.LogAndTrackError(e, "Failed to load WordPredictor.");
                    return;
                }
                finally
                {
                    // Cleared even on failure, so later calls with a null predictor take the
                    // early-return path.
                    _createPredictorTcs = null;
                }
            }
        }

        private async Task DoGetPredictions(string history, string context, string separator, int numPredictions, Action<IReadOnlyList<string>> predictionsAction, CapitalizationHint capitalizationHint)
        {
            //Get ML Predictor.
            await EnsurePredictorExists();

            // The predictor is null if loading failed; the exception is caught and logged by
            // FireAndForget, and no callback runs.
            predictionsAction(
                (await _swiftKeyPredictor.GetPredictions(history, context, separator, numPredictions, capitalizationHint))
                    .Select(p => p.Prediction).ToList());
        }

        private async Task DoGetPunctuationActions(string existing, string added, string prediction, Action<IEnumerable<PunctuatorAction>> punctuationActions)
        {
            await EnsurePredictorExists();
            punctuationActions(await _swiftKeyPredictor.GetPunctuationActions(existing, added, prediction));
        }

        private async Task DoIsSentenceInitial(string context, Action<bool> callback)
        {
            await EnsurePredictorExists();
            callback(await _swiftKeyPredictor.IsSentenceInitial(context));
        }
        public void GetPredictions(string sentenceContext, string wordContext, int numPredictions, Action<IReadOnlyList<string>> predictionsAction)
        {
            // ":" is the default separator between sentence and word context.
            GetPredictions(sentenceContext, wordContext, ":", numPredictions, predictionsAction, CapitalizationHint.LowerCase);
        }
     }
}
