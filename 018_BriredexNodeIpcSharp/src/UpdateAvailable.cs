/*
 * Message with installation location, auto-check flag, product, channel and platform ids, and a
 * version.
 */
namespace Briredex.NodeIpcSharp
{
    public class UpdateAvailable : IMessage
    {
        public string InstallationLocation;

        public bool AutoCheckEnabled;

        public string ProductId;
        public string ChannelId;
        public string PlatformId;

        public string Version;
    }
}
