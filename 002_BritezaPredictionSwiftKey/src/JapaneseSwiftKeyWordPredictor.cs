/*
 * Supplies the Japanese word predictor chosen for ja_JP. It reuses the generic word predictor's
 * setup and limit of 60, but builds a JapaneseSwiftKeyPredictor.
 */
using System.Threading.Tasks;
using Briteza.Prediction;

namespace Briteza.Prediction.SwiftKey
{
    /// <summary>
    /// SwiftKey dependent language predictor class for Japanese.
    /// </summary>
    internal class JapaneseSwiftKeyWordPredictor : GenericSwiftKeyWordPredictor
    {
        /// <summary>
        /// Must keep the six-parameter signature that the engine passes through
        /// Activator.CreateInstance.
        /// </summary>
        public JapaneseSwiftKeyWordPredictor(
            ISwiftKeySdk sdk,
            IBritezaSwiftkeyPathProvider pathProvider,
            IBritezaPredictionLogger logger,
            IBritezaPredictionZipFileService zipFileService,
            string license,
            string langId) : base(sdk, pathProvider, logger, zipFileService, license, langId)
        {
        }

        protected override async Task<BaseSwiftKeyPredictor> FactorySwiftKeyPredictor(ISwiftKeySdk sdk, string license, string staticModelPath, string dynamicModelPath, string defaultPunctuationFile)
        {
            var impl = new JapaneseSwiftKeyPredictor(Logger);

            // Creation finishes before the predictor is handed back and published to waiting
            // calls.
            await impl.CreateAsync(sdk, license, staticModelPath, dynamicModelPath, defaultPunctuationFile);
            
            return impl;
        }
    }
}
