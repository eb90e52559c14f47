/*
 * Message carrying an installation location and a flag for automatic checks.
 */
namespace Briredex.NodeIpcSharp
{
    public class NoUpdateAvailable : IMessage
    {
        public string InstallationLocation;

        public bool AutoCheckEnabled;
    }
}
