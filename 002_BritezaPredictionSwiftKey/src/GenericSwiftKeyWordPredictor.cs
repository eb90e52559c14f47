/*
 * Supplies the default word predictor, which the engine uses for any supported language not in its
 * type map, by building a GenericSwiftKeyPredictor.
 */
using System;
using System.Threading.Tasks;
using Briteza.Prediction;

namespace Briteza.Prediction.SwiftKey
{
    /// <summary>
    /// Swift Key dependent language predictor class for english (and all the other unsupported langauges).
    /// </summary>
    internal class GenericSwiftKeyWordPredictor : BaseSwiftKeyWordPredictor
    {
        /// <summary>
        /// Caps the predictions available without context at 60; JapaneseSwiftKeyWordPredictor
        /// inherits this value.
        /// </summary>
        public override int MaxPredictionsRetrievableWithNoContext => 60;

        public GenericSwiftKeyWordPredictor(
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
            var impl = new GenericSwiftKeyPredictor(Logger);

            // CreateAsync loads punctuation, models and the tag selector before the predictor is
            // returned to the base class.
            await impl.CreateAsync(sdk, license, staticModelPath, dynamicModelPath, defaultPunctuationFile);
            
            return impl;
        }
    }
}
