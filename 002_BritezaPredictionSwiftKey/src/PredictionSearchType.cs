namespace Briteza.Prediction.SwiftKey
{
    /// <summary>
    /// The type of search to be performed when running the predictor. This is the smem parameter searchType.
    /// </summary>
    public enum PredictionSearchType
    {
        /// <summary>
        /// Normal (alphabetic) searching.
        /// </summary>
        Normal = 0x00,

        /// <summary>
        /// Pinyin (Chinese) searching.
        /// </summary>
        Pinyin = 0x01,

        /// <summary>
        /// Zhuyin (Traditional Chinese) searching.
        /// </summary>
        Zhuyin = 0x02,

        /// <summary>
        /// Cangjie (Chinese) searching. This is the same as KC radical searching.
        /// </summary>
        Cangjie = 0x03,

        /// <summary>
        /// Stroke (Chinese) searching.
        /// </summary>
        Stroke = 0x04,

        /// <summary>
        /// Japanese (Japanese) searching.
        /// </summary>
        Japanese = 0x05,
    }
}
