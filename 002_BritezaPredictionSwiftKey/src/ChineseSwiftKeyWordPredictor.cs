/*
 * Supplies the Simplified Chinese word predictor that the engine picks for zh_CN: it builds a
 * ChineseSwiftKeyPredictor and allows up to 200 predictions without context.
 */
using System;
using System.Threading.Tasks;
using Briteza.Prediction;

namespace Briteza.Prediction.SwiftKey
{
    /// <summary>
    /// SwiftKey dependent language predictor class for Simplified Chinese.
    /// </summary>
    internal class ChineseSwiftKeyWordPredictor : BaseSwiftKeyWordPredictor
    {
        public override int MaxPredictionsRetrievableWithNoContext => 200;

        /// <summary>
        /// The engine constructs this type by reflection, passing six arguments in this order, so
        /// the parameter list must keep matching them.
        /// </summary>
        public ChineseSwiftKeyWordPredictor(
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
            var impl = new ChineseSwiftKeyPredictor(Logger);

            // Awaited so the base class's completion source only ever receives a fully created
            // predictor.
            await impl.CreateAsync(sdk, license, staticModelPath, dynamicModelPath, defaultPunctuationFile);
            
            return impl;
        }
    }
}
