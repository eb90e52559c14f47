// Stand-in for Windows' user32.dll on this machine, which has no screen: the exports that the host
// services import from it ("user32.dll", "User32.dll"), with their marshalling (BOOL as int). Built
// into libuser32.so by HostStandIns.csproj; User32.cs points the program's imports at it. What would
// change on the screen goes to the host's Screen through the function that User32.cs hands in.
// - ShowCursor: the pointer's display counter; the pointer shows while it is 0 or more, and each
//   change between shown and hidden is shown on the Screen.
// - GetCursorPos, SetCursorPos: the pointer's position on the screen; only the host moves it.
#include <atomic>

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
