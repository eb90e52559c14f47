/*
 * Adds no members to RequestUpdateAvailable; its class name alone becomes the serialized message
 * type.
 */
namespace Briredex.NodeIpcSharp
{
    public class ClientAutoRequestUpdateAvailable : RequestUpdateAvailable
    {
    }
}
