/*
 * When the module loads, registers two lookups with WinRT ComWrappers support. A System.IO.Stream
 * handed to WinRT is then exposed through the IDisposable ABI interface entry and reported under
 * the runtime class name Windows.Foundation.IClosable. Both lookups return null for any other
 * type.
 */
namespace WinRT
{
    using System.Runtime.CompilerServices;

    namespace Boardmaker_ResourcesGenericHelpers
    {
        internal static class GlobalVtableLookup
        {
            [ModuleInitializer]
            internal static void InitializeGlobalVtableLookup()
            {
                ComWrappersSupport.RegisterTypeComInterfaceEntriesLookup(LookupVtableEntries);
                ComWrappersSupport.RegisterTypeRuntimeClassNameLookup(LookupRuntimeClassName);
            }

            private static global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[] LookupVtableEntries(global::System.Type type)
            {
                // The match compares the full type name, so only Stream itself qualifies, and a
                // subclass such as FileStream does not.
                if (type.ToString() == "System.IO.Stream")
                {
                    return new []
                    {
                        new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry { IID = global::ABI.System.IDisposableMethods.IID, Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr }
                    };
                }
                return null;
            }

            private static string LookupRuntimeClassName(global::System.Type type)
            {
                if (type.ToString() == "System.IO.Stream")
                {
                    return "Windows.Foundation.IClosable";
                }
                return null;
            }
        }
    }
}
