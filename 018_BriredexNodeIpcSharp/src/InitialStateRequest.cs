/*
 * Message carrying an installation location, serialized as installationLocation by the camel-case
 * settings.
 */
namespace Briredex.NodeIpcSharp
{
    public class InitialStateRequest : IMessage
    {
        public string InstallationLocation;
    }
}
