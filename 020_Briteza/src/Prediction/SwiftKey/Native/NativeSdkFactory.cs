namespace Briteza.Prediction.SwiftKey.Native
{
    using Interop;

    /// <summary>
    /// Factory class to create the native sdk
    /// </summary>
    public static class NativeSdkFactory
    {
        /// <summary>
        /// Create the native swiftkey native sdk via interop.
        /// </summary>
        /// <returns>The swiftkey sdk instance.</returns>
        public static ISwiftKeySdk CreateNativeSwiftkeySdk()
        {
            // Each NativeMethods instance appends the native folder to PATH again, so repeated
            // calls lengthen PATH.
            return new NativeSwiftKeySdk(new NativeMethods());
        }
    }
}
