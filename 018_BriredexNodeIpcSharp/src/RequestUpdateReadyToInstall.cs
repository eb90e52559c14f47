/*
 * Message whose payload is only its installation location, besides inherited fields.
 */
namespace Briredex.NodeIpcSharp
{
    public class RequestUpdateReadyToInstall : IMessage
    {
        public string InstallationLocation;
    }
}
