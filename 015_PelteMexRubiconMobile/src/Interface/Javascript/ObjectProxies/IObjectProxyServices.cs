using Microsoft.Extensions.Logging;
using PelteMex.Rubicon.Mobile.ObjectAccessors;

namespace PelteMex.Rubicon.Interface.Javascript.ObjectProxies;

/// <summary>
/// What every proxy of one page connection shares.
/// </summary>
public interface IObjectProxyServices
{
    IParameterConverter ParameterConverter { get; }

    ObjectAccessor ObjectAccessor { get; }

    IObjectProxyTracker ProxyTracker { get; }

    ILogger Logger { get; }
}
