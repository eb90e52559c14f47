/*
 * Same fields as UpdateAvailable; only the class name, sent as type, tells them apart.
 */
namespace Briredex.NodeIpcSharp
{
    public class UpdateReadyToInstall : IMessage
    {
        public string InstallationLocation;

        public bool AutoCheckEnabled;

        public string ProductId;
        public string ChannelId;
        public string PlatformId;

        public string Version;
    }
}
