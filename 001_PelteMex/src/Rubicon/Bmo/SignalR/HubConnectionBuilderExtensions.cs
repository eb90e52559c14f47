/*
 * Replaces the hub protocol on a SignalR connection builder with one given instance, registered as
 * a singleton.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.AspNetCore.SignalR.Protocol;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace PelteMex.Rubicon.Bmo.SignalR;

internal static class HubConnectionBuilderExtensions
{
    internal static IHubConnectionBuilder WithProtocol(this IHubConnectionBuilder builder, IHubProtocol protocol)
    {
        // Removing every earlier IHubProtocol first leaves the given one as the only protocol
        // registered.
        builder.Services.RemoveAll<IHubProtocol>();
        builder.Services.AddSingleton(protocol);
        return builder;
    }
}
