/*
 * Message carrying an installation location; ClientAutoRequestUpdateAvailable extends it.
 */
namespace Briredex.NodeIpcSharp
{
    public class RequestUpdateAvailable : IMessage
    {
        public string InstallationLocation;
    }
}
