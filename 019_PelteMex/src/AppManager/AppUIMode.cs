/*
 * Names the UI modes: none, startup, design, preview, and windowed or fullscreen running.
 */
namespace PelteMex.AppManager
{
    public enum AppUIMode
    {
        None,
        Startup,
        Design,
        Preview,
        RunWindowed,
        RunFullscreen
    }
}
