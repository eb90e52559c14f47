/*
 * Creates typed events that share the factory's JSON converter and proxy services. Each Create
 * call returns a new, independent event with its own handler list.
 */
using PelteMex.Rubicon.Interface.Javascript.ObjectProxies;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Rubicon.Mobile.JsConversion;

namespace PelteMex.Rubicon.Mobile.Services;

public class RubiconEventFactory : IRubiconEventFactory
{
    private readonly JsonConverter _jsonConverter;

    private readonly IObjectProxyServices _proxyServices;

    public RubiconEventFactory(JsonConverter jsonConverter, IObjectProxyServices proxyServices)
    {
        _jsonConverter = jsonConverter;
        _proxyServices = proxyServices;
    }

    public IRubiconEvent<TEvent> Create<TEvent>() where TEvent : class
    {
        return new RubiconEvent<TEvent>(_jsonConverter, _proxyServices);
    }
}
