/*
 * Reports whether a named action is supported; data is optional and defaults to null.
 */
namespace PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces
{
    public interface ISupportedActionService
    {
        bool IsActionSupported(string actionName, object data = null);

    }
}
