/*
 * Owns a native model set description handle and frees it on Dispose. The handle is created either
 * from a file alone or as a dynamic model with an n-gram order, tags and a model type.
 * NativeSession.Load accepts only this type and passes its Impl to the native load.
 */
using System;

namespace Briteza.Prediction.SwiftKey.Interop
{
    internal class NativeModelSetDescription : IModelSetDescription, IDisposable
    {
        private INativeMethods _nativeMethods;

        public NativeModelSetDescription(INativeMethods nativeMethods, string filePath, int ngramOrder, string[] tags = null, DynamicModelType modelType = DynamicModelType.Cluster)
        {
            _nativeMethods = nativeMethods ?? throw new ArgumentNullException("Native Methods cannot be null, is this platform supported?");
            // A null tags argument is treated as an empty tag list.
            tags = tags ?? new string[0];
            // The tag count passed is the array length, so an empty array sends zero.
            Impl = _nativeMethods.ModelSetDynamicWithFile(filePath, ngramOrder, tags, tags.Length, (int)modelType);
        }

        public NativeModelSetDescription(INativeMethods nativeMethods, string filePath)
        {
            _nativeMethods = nativeMethods ?? throw new ArgumentNullException("Native Methods cannot be null, is this platform supported?");
            Impl = _nativeMethods.ModelSetFromFile(filePath);
        }

        public void Dispose()
        {
            _nativeMethods.ModelSetDispose(Impl);
        }

        public IntPtr Impl { get; set; }
    }
}
