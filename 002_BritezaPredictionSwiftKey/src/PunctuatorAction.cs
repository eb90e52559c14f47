namespace Briteza.Prediction.SwiftKey
{
    /// <summary>
    /// A punctuation action taken in response to the user typing characters.
    /// </summary>
    public enum PunctuatorAction
    {
        /// <summary>
        /// These values are fixed numbers, so keep them stable when adding members.
        /// </summary>
        Backspace = 0x00,

        InsSpace = 0x01,

        InsLangSpecificSpace = 0x02,

        InsPrediction = 0x03,

        InsFocus = 0x04,

        DumbMode = 0x05,
    }
}
