/*
 * Wraps the session's punctuator handle. AddRulesFromFile loads rule files. GetPunctuatorActions
 * asks native code which actions apply to the existing, added and prediction text, and converts
 * the integer codes it gets back to PunctuatorAction values.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Briteza.Prediction.SwiftKey.Interop
{
    internal class NativePunctuator : IPunctuator
    {
        private readonly INativeMethods _nativeMethods;

        public NativePunctuator(INativeMethods nativeMethods, NativeSession nativeSession)
        {
            _nativeMethods = nativeMethods;
            Impl = nativeMethods.SessionGetPunctuator(nativeSession.Impl);
        }

        public nint Impl { get; }

        public Task<IEnumerable<PunctuatorAction>> GetPunctuatorActions(string existing, string added, string prediction)
        {
            // This fixed 32-slot buffer is filled by native code, and nElements decides how many
            // slots are read.
            var punctuatorActions = new int[32];
            var nElements = 0;
            var actionCount = _nativeMethods.PunctuatorGetPunctuatorActions(Impl, existing, added, prediction, punctuatorActions, out nElements);

            var punctuatorActionResult = default(IEnumerable<PunctuatorAction>);
            // A zero return gives a null result, not an empty sequence, so callers must check for
            // null.
            if (actionCount != 0)
            {
                punctuatorActionResult = punctuatorActions.Select(x => (PunctuatorAction)x).Take(nElements).ToArray();
            }

            return Task.FromResult(punctuatorActionResult);
        }

        public Task<bool> AddRulesFromFile(string fileName)
        {
            var result = _nativeMethods.PunctuatorAddPunctuationRules(Impl, fileName);

            return Task.FromResult(result != 0);
        }
    }
}
