/*
 * Wraps the predictor's input mapper handle, fetched once at construction from the predictor's
 * Impl. AddCharacterMap runs the native file load synchronously and returns its success flag as an
 * already completed task.
 */
using System.Threading.Tasks;

namespace Briteza.Prediction.SwiftKey.Interop
{
    internal class NativeInputMapper : IInputMapper
    {
        private readonly INativeMethods _nativeMethods;

        public NativeInputMapper(INativeMethods nativeMethods, NativePredictor predictor)
        {
            _nativeMethods = nativeMethods ?? throw new System.ArgumentNullException("Native Methods cannot be null, is this platform supported?");
            Impl = _nativeMethods.PredictorGetInputMapper(predictor.Impl);
        }

        public nint Impl { get; private set; }

        public Task<bool> AddCharacterMap(string filePath)
        {
            var value = _nativeMethods.InputMapperAddCharacterMapFromFile(Impl, filePath);

            return Task.FromResult(value);
        }
    }
}
