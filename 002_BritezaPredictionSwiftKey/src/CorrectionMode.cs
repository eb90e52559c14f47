/*
 * Correction modes that ISwiftKeySdk.CreateResultsFilter accepts for a results filter.
 */
namespace Briteza.Prediction.SwiftKey
{
    public enum CorrectionMode
    {
        /// <summary>
        /// CreateResultsFilter's default; the Japanese predictor also passes it.
        /// </summary>
        Default    = 0x00,
        Aggressive = 0x01,
    }
}
