namespace Briteza.Prediction.SwiftKey
{
    /// <summary>
    /// A hint given to the predictor regarding the use of capitalized words in prediction.
    /// </summary>
    public enum CapitalizationHint
    {
        /// <summary>
        /// Directs the output to lower case.
        /// </summary>
        LowerCase        = 0x00,

        /// <summary>
        /// Directs the output to sentence case.
        /// </summary>
        InitialUpperCase = 0x01,

        /// <summary>
        /// Directs the output to upper case.
        /// </summary>
        UpperCase        = 0x02,

        /// <summary>
        /// Forces all predictions to be lower case.
        /// </summary>
        ForceLowerCase     = 0x03,
    }
}
