// Stand-in for Windows' user32.dll on this machine, which has no screen: the exports that the host
// services import from it ("user32.dll", "User32.dll"), with their marshalling (BOOL as int). Built
// into libuser32.so by HostStandIns.csproj; User32.cs points the program's imports at it. What would
// change on the screen goes to the host's Screen through the function that User32.cs hands in.
// - ShowCursor: the pointer's display counter; the pointer shows while it is 0 or more, and each
//   change between shown and hidden is shown on the Screen.
// - GetCursorPos, SetCursorPos: the pointer's position on the screen; only the host moves it.
// - MonitorFromWindow, MonitorFromPoint, GetMonitorInfo: the screen is one monitor, \\.\DISPLAY1, of
//   1920x1080 pixels at (0,0), all of it work area; every window is on it.
// - OpenInputDesktop, CloseDesktop: the one desktop, where the window is, always has the input.
#include <atomic>
#include <cstring>

#define EXPORT extern "C" __attribute__((visibility("default")))
typedef int BOOL;
struct POINT { int x; int y; };

static void (*screen)(const char* line) = nullptr;
static std::atomic<int> cursorCount{0};
static POINT cursorPosition{0, 0};

EXPORT void User32StandIn_setScreen(void (*show)(const char* line))
{
    screen = show;
}

static void Show(const char* line)
{
    if (screen)
        screen(line);
}

EXPORT int ShowCursor(BOOL show)
{
    int count = show ? ++cursorCount : --cursorCount;
    if (count == (show ? 0 : -1))
        Show(show ? "pointer shown" : "pointer hidden");
    return count;
}

EXPORT BOOL GetCursorPos(POINT* point)
{
    *point = cursorPosition;
    return 1;
}

EXPORT BOOL SetCursorPos(int x, int y)
{
    cursorPosition = {x, y};
    return 1;
}

struct RECT { int left, top, right, bottom; };

// MONITORINFOEX; the device name is 32 chars of 1 byte (ANSI, cbSize 72) or 2 bytes (UTF-16, cbSize 104).
struct MONITORINFOEX { int cbSize; RECT rcMonitor; RECT rcWork; int dwFlags; unsigned char szDevice[64]; };

static void* const monitor = reinterpret_cast<void*>(1);
static const RECT screenRect{0, 0, 1920, 1080};
static const int MONITOR_DEFAULTTONULL = 0, MONITORINFOF_PRIMARY = 1;

EXPORT void* MonitorFromWindow(void* hwnd, unsigned flags)
{
    return monitor;
}

EXPORT void* MonitorFromPoint(POINT pt, int flags)
{
    bool on = pt.x >= screenRect.left && pt.x < screenRect.right && pt.y >= screenRect.top && pt.y < screenRect.bottom;
    return on || flags != MONITOR_DEFAULTTONULL ? monitor : nullptr;
}

EXPORT BOOL GetMonitorInfo(void* hmonitor, MONITORINFOEX* info)
{
    if (hmonitor != monitor || !info || (info->cbSize != 72 && info->cbSize != 104))
        return 0;
    info->rcMonitor = info->rcWork = screenRect;
    info->dwFlags = MONITORINFOF_PRIMARY;
    int width = info->cbSize == 72 ? 1 : 2;
    std::memset(info->szDevice, 0, 32 * width);
    const char* name = "\\\\.\\DISPLAY1";
    for (int i = 0; name[i]; i++)
        info->szDevice[i * width] = name[i];
    return 1;
}

EXPORT void* OpenInputDesktop(unsigned flags, BOOL inherit, unsigned access)
{
    return reinterpret_cast<void*>(1);
}

EXPORT BOOL CloseDesktop(void* desktop)
{
    return desktop == reinterpret_cast<void*>(1);
}
