/*
 * Reads packaged resources by path, through an existence check and a stream opener.
 */
using Common.NetStandard.Resources;

namespace Boardmaker.Resources.Services;

public interface IResourceProvider
{
    Task<bool> DoesResourceExists(NamedResource resource);
    Task<Stream> GetResource(NamedResource resource);
}
