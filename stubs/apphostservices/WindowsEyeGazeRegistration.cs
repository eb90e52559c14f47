// Stands in for the Windows eye-gaze registration, which hands the eye tracker's gaze helper to the
// engine (PelteMex.Atom.GazeInteractionHelperFactory) before the container is built. This host has
// no eye tracker (a device), so it registers nothing and the engine keeps its null gaze helper.
namespace Boardmaker.AppHostServices.Platforms.Windows.EyeTracking
{
    public static class WindowsEyeGazeRegistration
    {
        public static void Register()
        {
        }
    }
}
