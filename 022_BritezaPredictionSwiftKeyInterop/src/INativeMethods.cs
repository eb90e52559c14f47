/*
 * Declares the native entry points that every wrapper class in this namespace calls, with native
 * objects passed around as nint handles. The Create, FromFile, WithFile and Get calls return
 * handles, and the matching Dispose calls free them. Session getters take the session handle, and
 * the predictor, tokenizer, trainer and other components are then driven through their own
 * handles.
 */
namespace Briteza.Prediction.SwiftKey.Interop
{
    public interface INativeMethods
    {
        nint CreateSession(string license);

        void SwiftKeyDispose();

        nint ModelSetFromFile(string filePath);

        /// <summary>
        /// nTags travels alongside tags, and the callers in this code pass tags.Length. modelType
        /// carries the integer value of a DynamicModelType.
        /// </summary>
        nint ModelSetDynamicWithFile(string filePath, int ngramOrder, string[] tags, int nTags, int modelType);

        void ModelSetDispose(nint description);

        void SessionDispose(nint session);

        bool SessionLoad(nint session, nint description);

        void SessionEnableStochasticTokenization(nint session, bool enable);

        void SessionSetFloatParameter(nint session, string target, string property, float value);

        nint SessionGetTrainer(nint session);

        nint SessionGetTokenizer(nint session);

        nint SessionGetPredictor(nint session);

        nint SessionGetPunctuator(nint session);

        nint SessionGetSentenceSegmenter(nint session);

        void TrainerAddSequence(nint trainer, nint sequence);

        void TrainerAddSequence(nint trainer, nint sequence, nint selector);

        bool TrainerWrite(nint trainer);

        nint TagSelectorAllModels();

        void TagSelectorDispose(nint selector);

        nint TokenizerSplit(nint tokenizer, string value);

        nint TokenizerSplitContextCurrentWord(nint tokenizer, string value, int contextSize, bool atStartOfMessage);

        void SequenceDispose(nint sequence);

        void ContextCurrentWordDispose(nint context);

        nint ResultsFilterCreate(int nTotal, int capitalizationHint, int verbatimMode, int predictionMode, int correctionMode, int searchType);

        void ResultsFilterDispose(nint filter);

        nint PredictorGetPredictions(nint predictor, nint context, nint filter);

        nint PredictorGetPredictions(nint predictor, nint sequence, string context, nint filter);

        nint PredictorGetInputMapper(nint predictor);

        int PredictionListGetCount(nint predictions);

        nint PredictionListGetPrediction(nint predictions, int idx);

        void PredictionListDispose(nint predictions);

        int PredictionGetSize(nint prediction);

        /// <summary>
        /// NativePrediction calls this first with IntPtr.Zero and uses the value left in size as
        /// the buffer length. It then calls it again with a pinned buffer of that length.
        /// </summary>
        void PredictionGetPrediction(nint prediction, nint byteArray, ref int size);

        /// <summary>
        /// actions is a buffer the caller supplies. NativePunctuator reads only the first
        /// actionCount entries and treats a zero return as no result.
        /// </summary>
        int PunctuatorGetPunctuatorActions(nint punctuator, string existing, string added, string prediction, int[] actions, out int actionCount);

        int PunctuatorAddPunctuationRules(nint punctuator, string fileName);

        int SentenceSegmenterIsSentenceInitial(nint sentenceSegmenter, nint sequence);

        bool InputMapperAddCharacterMapFromFile(nint inputMapper, string filePath);
    }
}
