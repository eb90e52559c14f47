using PelteMex.Atom;

namespace Boardmaker.AppHostServices.Platforms.Windows.EyeTracking
{
    /// <summary>
    /// Hands the eye-gaze helper to the engine before the container is built, so that the eye-gaze
    /// input method is offered when a supported eye tracker is connected.
    /// </summary>
    public static class WindowsEyeGazeRegistration
    {
        public static void Register()
        {
            GazeInteractionHelperFactory.RegisterHelper(new GazeInteractionHelper());
        }
    }
}
