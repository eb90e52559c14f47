/*
 * Declares a single contract that receives a URL string for handling.
 */
namespace PelteMex.Rubicon.Rubicon;

public interface IAppUriService
{
    void HandleUrl(string url);
}
