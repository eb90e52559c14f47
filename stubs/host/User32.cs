// Stands in for Windows' user32.dll: its imports ("user32.dll" in any case, with or without the
// extension) resolve to libuser32.so (user32.cpp), which shows on the Screen what it would change on one.
// The host moves the pointer (MovePointer), as a hand on the mouse would.
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Loader;

namespace HostStandIns;

public static unsafe class User32
{
    private const string Library = "libuser32.so";

    [DllImport(Library)]
    private static extern void User32StandIn_setScreen(delegate* unmanaged<byte*, void> show);

    [DllImport(Library)]
    private static extern int SetCursorPos(int x, int y);

    public static void MovePointer(int x, int y) => SetCursorPos(x, y);

    public static void Install()
    {
        AssemblyLoadContext.Default.ResolvingUnmanagedDll += Resolve;
        User32StandIn_setScreen(&Show);
    }

    private static nint Resolve(Assembly assembly, string name)
        => Path.GetFileNameWithoutExtension(name).Equals("user32", StringComparison.OrdinalIgnoreCase)
            ? NativeLibrary.Load(Library, typeof(User32).Assembly, null)
            : 0;

    [UnmanagedCallersOnly]
    private static void Show(byte* line) => Screen.Show(Marshal.PtrToStringUTF8((nint)line)!);
}
