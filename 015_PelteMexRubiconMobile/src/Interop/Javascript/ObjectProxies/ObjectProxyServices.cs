/*
 * Groups the parameter converter, object accessor, proxy tracker and logger passed to the
 * constructor into one object, so they can be handed around together as a single
 * IObjectProxyServices.
 */
using Microsoft.Extensions.Logging;
using PelteMex.Rubicon.Interface.Javascript.ObjectProxies;
using PelteMex.Rubicon.Mobile.ObjectAccessors;

namespace PelteMex.Rubicon.Interop.Javascript.ObjectProxies;

public class ObjectProxyServices(IParameterConverter parameterConverter, ObjectAccessor objectAccessor, IObjectProxyTracker proxyTracker, ILogger logger)
    : IObjectProxyServices
{
    public IParameterConverter ParameterConverter { get; } = parameterConverter;

    public ObjectAccessor ObjectAccessor { get; } = objectAccessor;

    public IObjectProxyTracker ProxyTracker { get; } = proxyTracker;

    public ILogger Logger { get; } = logger;
}
