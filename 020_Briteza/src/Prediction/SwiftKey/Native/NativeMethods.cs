/*
 * Wraps the functions of the native swiftkey-c library behind the INativeMethods interface. Each
 * instance method forwards its arguments unchanged to a cdecl P/Invoke declaration, and native
 * objects come back as opaque IntPtr handles that the caller later passes to the paired dispose
 * function. Strings reach native code as null-terminated UTF-8 through the LPUTF8Str custom
 * marshaler, and string arrays become arrays of UTF-8 pointers through a private helper. The
 * constructor extends PATH so that the copy of the library matching the process architecture can
 * be found.
 */
namespace Briteza.Prediction.SwiftKey.Native
{
    using Interop;
    using Marshalling;
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;

    public class NativeMethods : INativeMethods
    {
        /// <summary>
        /// Picks the x86 or x64 folder beside this assembly by pointer size, where 4 bytes means a
        /// 32-bit process. The runtime resolves a DllImport on its first call, so an instance must
        /// be created before any call reaches swiftkey-c for the added folder to be searched.
        /// </summary>
        public NativeMethods()
        {
            var dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var tailDir = IntPtr.Size == 4 ? Path.Combine(dir, "x86") : Path.Combine(dir, "x64");
            // Example: PATH "C:\bin" and assembly folder "C:\app" in a 64-bit Windows process give
            // "C:\bin;C:\app\x64". An unset PATH still yields a leading separator because the
            // empty string is joined. Each new instance appends the folder again.
            var value = string.Join(Path.PathSeparator.ToString(), Environment.GetEnvironmentVariable("PATH") ?? "", tailDir);
            // Only the current process's environment changes.
            Environment.SetEnvironmentVariable("PATH", value);
        }

        /// <summary>
        /// The marshaler frees its UTF-8 copy of the license when the call returns, so native code
        /// cannot rely on that pointer afterwards.
        /// </summary>
        public IntPtr CreateSession(string license) => SwiftKeySDK_createSession(license);
        [DllImport("swiftkey-c", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr SwiftKeySDK_createSession(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Briteza.Marshalling.LPUTF8Str")]
            string license);

        /// <summary>
        /// Takes no arguments, unlike the other dispose calls, which each take the handle to
        /// release.
        /// </summary>
        public void SwiftKeyDispose() => SwiftKeySDK_dispose();
        [DllImport("swiftkey-c", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SwiftKeySDK_dispose();

        public IntPtr ModelSetFromFile(string filePath) => ModelSet_fromFile(filePath);
        [DllImport("swiftkey-c", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ModelSet_fromFile(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Briteza.Marshalling.LPUTF8Str")]
            string filePath);

        /// <summary>
        /// Tags are converted to UTF-8 pointers before the call. nTags is passed as given rather
        /// than taken from tags.Length, so callers must keep the two in agreement. Null or empty
        /// tags become a zero-length array. modelType is a raw int, so its values must match the
        /// native numbering.
        /// </summary>
        public IntPtr ModelSetDynamicWithFile(string filePath, int ngramOrder, string[] tags, int nTags, int modelType) => ModelSet_dynamicWithFile(filePath, ngramOrder, MarshallStringArray(tags), nTags, modelType);

        /// <summary>
        /// filePath uses the same UTF-8 custom marshaler as the other string parameters.
        /// </summary>
        [DllImport("swiftkey-c", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ModelSet_dynamicWithFile(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Briteza.Marshalling.LPUTF8Str")]
            string filePath,
            int ngramOrder,
            IntPtr[] tags,
            int nTags,
            /* SwiftKeyModelType */ int modelType);

        /// <summary>
        /// Releases a model set handle from ModelSetFromFile or ModelSetDynamicWithFile.
        /// </summary>
        public void ModelSetDispose(IntPtr description) => ModelSet_dispose(description);
        [DllImport("swiftkey-c", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ModelSet_dispose(
            IntPtr description);

        public void SessionDispose(IntPtr session) => Session_dispose(session);
        [DllImport("swiftkey-c", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Session_dispose(
            IntPtr session);

        /// <summary>
        /// Loads a model set handle into a session from CreateSession. The bool result uses default
        /// P/Invoke bool marshalling: a 4-byte value where any non-zero means true.
        /// </summary>
        public bool SessionLoad(IntPtr session, IntPtr description) => Session_load(session, description);
        [DllImport("swiftkey-c", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool Session_load(
            IntPtr session, 
            IntPtr description);

        /// <summary>
        /// enable is also sent with default bool marshalling, as a 4-byte value.
        /// </summary>
        public void SessionEnableStochasticTokenization(IntPtr session, bool enable) => Session_enableStochasticTokenization(session, enable);
        [DllImport("swiftkey-c", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Session_enableStochasticTokenization(
            IntPtr session,
            bool enable);

        /// <summary>
        /// Both target and property go through the UTF-8 marshaler and are freed after the call;
        /// value is passed as a 32-bit float.
        /// </summary>
        public void SessionSetFloatParameter(IntPtr session, string target, string property, float value) => Session_setFloatParameter(session, target, property, value);

        [DllImport("swiftkey-c", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Session_setFloatParameter(
            IntPtr session,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Briteza.Marshalling.LPUTF8Str")]
            string target,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Briteza.Marshalling.LPUTF8Str")]
            string property,
            float value);

        /// <summary>
        /// None of the dispose wrappers here take a trainer, tokenizer, predictor, punctuator or
        /// sentence segmenter handle. These handles come from a session and are only passed back
        /// into other calls.
        /// </summary>
        public IntPtr SessionGetTrainer(IntPtr session) => Session_getTrainer(session);
        [DllImport("swiftkey-c", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Session_getTrainer(
            IntPtr session);

        public IntPtr SessionGetTokenizer(IntPtr session) => Session_getTokenizer(session);
        [DllImport("swiftkey-c", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Session_getTokenizer(
            IntPtr session);

        public IntPtr SessionGetPredictor(IntPtr session) => Session_getPredictor(session);
        [DllImport("swiftkey-c", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Session_getPredictor(
         IntPtr session);

        public IntPtr SessionGetPunctuator(IntPtr session) => Session_getPunctuator(session);
        [DllImport("swiftkey-c", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Session_getPunctuator(
            IntPtr session);

        public IntPtr SessionGetSentenceSegmenter(IntPtr session) => Session_getSentenceSegmenter(session);
        [DllImport("swiftkey-c", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Session_getSentenceSegmenter(
            IntPtr session);

        /// <summary>
        /// Two overloads reach separate native entry points. This one takes no selector, and the
        /// next one adds a selector handle such as the one TagSelectorAllModels returns.
        /// </summary>
        public void TrainerAddSequence(IntPtr trainer, IntPtr sequence) => Trainer_addSequence(trainer, sequence);
        [DllImport("swiftkey-c", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Trainer_addSequence(
            IntPtr trainer,
            IntPtr sequence);

        public void TrainerAddSequence(IntPtr trainer, IntPtr sequence, IntPtr selector) => Trainer_addSequence2(trainer, sequence, selector);
        [DllImport("swiftkey-c", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Trainer_addSequence2(
            IntPtr trainer,
            IntPtr sequence,
            IntPtr selector);

        /// <summary>
        /// The bool result follows the same 4-byte default marshalling as Session_load.
        /// </summary>
        public bool TrainerWrite(IntPtr trainer) => Trainer_write(trainer);
        [DllImport("swiftkey-c", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool Trainer_write(
            IntPtr trainer);

        /// <summary>
        /// The returned selector is released with TagSelectorDispose.
        /// </summary>
        public IntPtr TagSelectorAllModels() => TagSelector_allModels();
        [DllImport("swiftkey-c", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr TagSelector_allModels();

        public void TagSelectorDispose(IntPtr selector) => TagSelector_dispose(selector);
        [DllImport("swiftkey-c", CallingConvention = CallingConvention.Cdecl)]
        public static extern void TagSelector_dispose(
          IntPtr selector);

        public IntPtr TokenizerSplit(IntPtr tokenizer, string value) => Tokenizer_split(tokenizer, value);

        [DllImport("swiftkey-c", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Tokenizer_split(
          IntPtr tokenizer,
          [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Briteza.Marshalling.LPUTF8Str")]
            string value);

        /// <summary>
        /// contextSize and atStartOfMessage pass straight through; only value is converted, to a
        /// temporary UTF-8 buffer.
        /// </summary>
        public IntPtr TokenizerSplitContextCurrentWord(IntPtr tokenizer, string value, int contextSize, bool atStartOfMessage) => Tokenizer_splitContextCurrentWord(tokenizer, value, contextSize, atStartOfMessage);

        [DllImport("swiftkey-c", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Tokenizer_splitContextCurrentWord(
          IntPtr tokenizer,
           [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Briteza.Marshalling.LPUTF8Str")]
            string value,
          int contextSize, bool atStartOfMessage);

        public void SequenceDispose(IntPtr sequence) => Sequence_dispose(sequence);
        [DllImport("swiftkey-c", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Sequence_dispose(
            IntPtr sequence);

        public void ContextCurrentWordDispose(IntPtr context) => ContextCurrentWord_dispose(context);
        [DllImport("swiftkey-c", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ContextCurrentWord_dispose(
          IntPtr context);

        /// <summary>
        /// All six filter settings are plain ints, so any enum values a caller uses must match the
        /// native numbering; nothing on this side checks them.
        /// </summary>
        public IntPtr ResultsFilterCreate(
            int nTotal,
            int capitalizationHint,
            int verbatimMode,
            int predictionMode,
            int correctionMode,
            int searchType
        ) => ResultsFilter_create(
                nTotal,
                capitalizationHint,
                verbatimMode,
                predictionMode,
                correctionMode,
                searchType
            );
        [DllImport("swiftkey-c", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ResultsFilter_create(
            int nTotal,
            int capitalizationHint,
            int verbatimMode,
            int predictionMode,
            int correctionMode,
            int searchType);

        public void ResultsFilterDispose(IntPtr filter) => ResultsFilter_dispose(filter);
        [DllImport("swiftkey-c", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ResultsFilter_dispose(
          IntPtr filter);

        /// <summary>
        /// Two overloads reach separate native entry points: this one takes a context handle, the
        /// next a sequence handle plus a UTF-8 context string.
        /// </summary>
        public IntPtr PredictorGetPredictions(IntPtr predictor, IntPtr context, IntPtr filter) => Predictor_getPredictions(predictor, context, filter);
        [DllImport("swiftkey-c", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Predictor_getPredictions(
            IntPtr predictor,
            IntPtr context,
            IntPtr filter);

        public IntPtr PredictorGetPredictions(IntPtr predictor, IntPtr sequence, string context, IntPtr filter) => Predictor_getPredictions2(predictor, sequence, context, filter);
        [DllImport("swiftkey-c", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Predictor_getPredictions2(
            IntPtr predictor,
            IntPtr sequence,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Briteza.Marshalling.LPUTF8Str")]
            string context,
            IntPtr filter);

        public IntPtr PredictorGetInputMapper(IntPtr predictor) => Predictor_getInputMapper(predictor);
        [DllImport("swiftkey-c", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Predictor_getInputMapper(
            IntPtr predictor);

        public int PredictionListGetCount(IntPtr predictions) => PredictionList_getCount(predictions);
        [DllImport("swiftkey-c", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PredictionList_getCount(
          IntPtr predictions);

        /// <summary>
        /// idx goes to native code unchecked; no bounds test happens on the managed side.
        /// </summary>
        public IntPtr PredictionListGetPrediction(IntPtr predictions, int idx) => PredictionList_getPrediction(predictions, idx);
        [DllImport("swiftkey-c", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr PredictionList_getPrediction(
            IntPtr predictions,
            int idx);

        public void PredictionListDispose(IntPtr predictions) => PredictionList_dispose(predictions);
        [DllImport("swiftkey-c", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PredictionList_dispose(
            IntPtr predictions);

        public int PredictionGetSize(IntPtr prediction) => Prediction_getSize(prediction);
        [DllImport("swiftkey-c", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Prediction_getSize(
            IntPtr prediction);


        /// <summary>
        /// byteArray is a raw pointer, so the caller owns allocating and freeing that buffer. size
        /// travels by reference, so the native code can both read it and write a new value back.
        /// </summary>
        public void PredictionGetPrediction(IntPtr prediction, IntPtr byteArray, ref int size) => Prediction_getPrediction(prediction, byteArray, ref size);
        [DllImport("swiftkey-c", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Prediction_getPrediction(
            IntPtr prediction,
            IntPtr byteArray,
            ref int size);

        /// <summary>
        /// actions is a blittable int[], so the runtime pins it and passes its address, and native
        /// writes land in the caller's array. Its length is not sent, so the array must be large
        /// enough for whatever the native code writes; the count comes back in actionCount.
        /// </summary>
        public int PunctuatorGetPunctuatorActions(IntPtr punctuator, string existing, string added, string prediction, int[] actions, out int actionCount) => Punctuator_getPunctuatorActions(punctuator, existing, added, prediction, actions, out actionCount);
        [DllImport("swiftkey-c", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Punctuator_getPunctuatorActions(
             IntPtr punctuator,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Briteza.Marshalling.LPUTF8Str")]
            string existing,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Briteza.Marshalling.LPUTF8Str")]
            string added,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Briteza.Marshalling.LPUTF8Str")]
            string prediction,
            int[] actions,
            out int actionCount);

        /// <summary>
        /// The int status from native code is returned as is, without mapping to bool or an
        /// exception.
        /// </summary>
        public int PunctuatorAddPunctuationRules(IntPtr punctuator, string fileName) => Punctuator_addPunctuationRules(punctuator, fileName);
        [DllImport("swiftkey-c", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Punctuator_addPunctuationRules(
             IntPtr punctuator,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Briteza.Marshalling.LPUTF8Str")]
            string fileName
            );

        /// <summary>
        /// Returns the native int directly rather than converting it to bool.
        /// </summary>
        public int SentenceSegmenterIsSentenceInitial(IntPtr sentenceSegmenter, IntPtr sequence) => SentenceSegmenter_isSentenceInitial(sentenceSegmenter, sequence);
        [DllImport("swiftkey-c", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SentenceSegmenter_isSentenceInitial(
         IntPtr sentenceSegmenter,
         IntPtr sequence);

        /// <summary>
        /// The declared Boolean return is marshalled as a 4-byte value and handed back as the
        /// interface's bool.
        /// </summary>
        public bool InputMapperAddCharacterMapFromFile(IntPtr inputMapper, string filePath) => InputMapper_addCharacterMapFromFile(inputMapper, filePath);
        [DllImport("swiftkey-c", CallingConvention = CallingConvention.Cdecl)]
        public static extern Boolean InputMapper_addCharacterMapFromFile(
        IntPtr inputMapper,
        [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Briteza.Marshalling.LPUTF8Str")]
        string filePath);


        /// <summary>
        /// Calls the custom marshaler directly to build one null-terminated UTF-8 buffer per
        /// string, in the same order. Example: {"a", "bc"} gives two pointers, to buffers of 2 and
        /// 3 bytes. A null element becomes IntPtr.Zero through the marshaler's null check.
        /// </summary>
        private IntPtr[] MarshallStringArray(string[] strings)
        {
            var intPtrTags = new IntPtr[0];
            if (strings == null || strings.Length == 0)
            {
                return intPtrTags;
            }
            intPtrTags = new IntPtr[strings.Length];
            for (var tagIndex = 0; tagIndex < strings.Length; tagIndex++)
            {
                intPtrTags[tagIndex] = LPUTF8Str.GetInstance("ArrMarshalling").MarshalManagedToNative(strings[tagIndex]);
            }
            return intPtrTags;
        }
    }
}
