/*
 * Declares the native WindowsAppRuntime_EnsureIsLoaded entry in Microsoft.WindowsAppRuntime.dll
 * for P/Invoke, bound by exact name with Unicode marshalling.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Microsoft.Windows.ApplicationModel.DynamicDependency.Bootstrap;

namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS;

internal static class NativeMethods
{
    [DllImport("Microsoft.WindowsAppRuntime.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
    [ResourceExposure(ResourceScope.None)]
    internal static extern Int32 WindowsAppRuntime_EnsureIsLoaded();
}
