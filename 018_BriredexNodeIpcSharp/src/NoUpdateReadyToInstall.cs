/*
 * Same fields as NoUpdateAvailable; its class name gives it a different type.
 */
namespace Briredex.NodeIpcSharp
{
    public class NoUpdateReadyToInstall : IMessage
    {
        public string InstallationLocation;
        public bool AutoCheckEnabled;
    }
}
