/*
 * Copies one native prediction into managed values at construction, so the object stays readable
 * after its prediction list is disposed.
 */
using System;
using System.Text;

namespace Briteza.Prediction.SwiftKey.Interop
{
    internal class NativePrediction : IPrediction
    {
        public NativePrediction(INativeMethods nativeMethods, IntPtr impl)
        {
            Size = nativeMethods.PredictionGetSize(impl);

            var size = 0;
            nativeMethods.PredictionGetPrediction(impl, IntPtr.Zero, ref size);

            var skPredictionBytes = new byte[size];
            // Pinning stops the garbage collector from moving the array while native code writes
            // into it. The handle is freed straight after that call.
            var gcSkPredictionBytes = System.Runtime.InteropServices.GCHandle.Alloc(skPredictionBytes, System.Runtime.InteropServices.GCHandleType.Pinned);
            nativeMethods.PredictionGetPrediction(impl, gcSkPredictionBytes.AddrOfPinnedObject(), ref size);
            gcSkPredictionBytes.Free();

            Prediction = Encoding.UTF8.GetString(skPredictionBytes);
        }

        public int Size { get; }

        public string Prediction { get; }
    }
}
