/*
 * Builds SignalR hub connections and wraps each one in a SignalRConnection that shares this
 * factory's message parser and connection logger. Every hub gets the JSON protocol wrapped with
 * the handled and ignored method-name lists, a 20-second keep-alive, automatic reconnect under
 * RetryPolicy, and the URI the settings store gives for "notifications". The transport options
 * hold delegates into the settings store, so the message handler, access token, proxy and
 * credentials are read when the client connects, not when the hub is built.
 */
using Boardmaker.InteropServices.Telemetry.ApplicationInsights;
using PelteMex.Rubicon.Bmo.SignalR.IncomingMessages;
using PelteMex.Rubicon.Infrastructure;
using RubiconInterface.Http.BritezaHttpClient;
using Microsoft.AspNetCore.Http.Connections.Client;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.AspNetCore.SignalR.Protocol;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Net;
using System.Net.WebSockets;

namespace PelteMex.Rubicon.Bmo.SignalR;

public sealed class SignalRConnectionFactory
{
	private readonly RubiconNetworkSettingsStore _networkSettingsStore;
	private readonly SignalRMessageParser _messageParser;
	private readonly IEnumerable<ILoggerProvider> _loggerProviders;
	private readonly ILogger<SignalRConnection> _connectionLogger;
	private readonly ILogger<SignalRConnectionFactory> _logger;
	/// <summary>
	/// Built once in the constructor and shared by every hub this factory builds.
	/// </summary>
	private readonly UnhandledMethodsHubProtocol _protocol;

	public SignalRConnectionFactory(
		RubiconNetworkSettingsStore networkSettingsStore,
		SignalRMessageParser messageParser,
		ILoggerFactory loggerFactory,
		IEnumerable<ILoggerProvider> loggerProviders)
	{
		_networkSettingsStore = networkSettingsStore;
		_messageParser = messageParser;
		_loggerProviders = loggerProviders;
		// Created once and handed to every SignalRConnection, so all connections log under one
		// category.
		_connectionLogger = loggerFactory.CreateLogger<SignalRConnection>();
		_logger = loggerFactory.CreateLogger<SignalRConnectionFactory>();
		_protocol = new UnhandledMethodsHubProtocol(
			new JsonHubProtocol(),
			SignalRHubMethodNames.Handled,
			SignalRHubMethodNames.Ignored,
			loggerFactory.CreateLogger<UnhandledMethodsHubProtocol>());
	}

	internal SignalRConnection Create(Session.BmoSessionUser user)
	{
		// Nothing is cached: two calls for the same user yield two independent hub connections.
		var connection = this.BuildHubConnection();
		return new SignalRConnection(connection, user, _messageParser, _connectionLogger);
	}

	private HubConnection BuildHubConnection()
	{
		// Read once per build, so a later URI change in the store reaches only connections created
		// afterwards.
		var notificationsUri = _networkSettingsStore.GetUri("notifications");
		return new HubConnectionBuilder()
			.WithProtocol(_protocol)
			// Client pings the server so routers, load balancers, and idle timers
			// keep the connection open.
			.WithKeepAliveInterval(TimeSpan.FromSeconds(20))
			.WithAutomaticReconnect(new RetryPolicy())
			.WithUrl(notificationsUri, this.ConfigureHttpConnection)
			.ConfigureLogging(logging =>
			{
				// The host's providers are added to the hub's own logging services so the client's
				// internal logs reach the same sinks, limited by the filters below.
				foreach (var provider in _loggerProviders)
				{
					logging.Services.AddSingleton(provider);
				}
				logging.AddFilter("Microsoft.AspNetCore.SignalR", LogLevel.Information);
				logging.AddFilter("Microsoft.AspNetCore.Http.Connections", LogLevel.Warning);
				logging.AddFilter("Microsoft.AspNetCore.Http.Connections.Client.Internal", LogLevel.Information);
				logging.AddApplicationInsightsFilters();
			})
			.Build();
	}

	internal void ConfigureHttpConnection(HttpConnectionOptions options)
	{
		// Both are delegates that the client calls when it connects, so a reconnect picks up the
		// store's current handler settings and token.
		options.HttpMessageHandlerFactory = _ => new HttpApiMessageHandler(_networkSettingsStore, new HttpApiHeaderBuilder());
		options.AccessTokenProvider = () => _networkSettingsStore.GetAccessToken();
		// HasManualProxy goes in as a lambda, not its value, so the route label reflects the
		// setting at dial time.
		options.Proxy = new SettingsBackedProxy(BuildProxy, BuildProxyCredentials, () => HasManualProxy, _logger);
		options.WebSocketConfiguration = ConfigureWebSocket;
	}

	/// <summary>
	/// An empty address falls back to the system proxy even when the override flag is set.
	/// </summary>
	private bool HasManualProxy =>
		_networkSettingsStore.OverrideSystemProxy && !string.IsNullOrEmpty(_networkSettingsStore.ProxyServerAddress);

	/// <summary>
	/// A manual proxy override uses the configured address; otherwise the system proxy
	/// resolved by <see cref="HttpApiSystemProxyHelper"/> applies.
	/// </summary>
	internal IWebProxy BuildProxy() => this.HasManualProxy
		? new WebProxy(_networkSettingsStore.ProxyServerAddress)
		: HttpApiSystemProxyHelper.SystemProxy;

	/// <summary>
	/// Null when proxy authentication is off; SettingsBackedProxy calls this again on every read of
	/// Credentials.
	/// </summary>
	internal ICredentials BuildProxyCredentials() => _networkSettingsStore.UseProxyAuthentication
		? new NetworkCredential(_networkSettingsStore.ProxyServerUserName, _networkSettingsStore.ProxyServerPassword)
		: null;

	internal void ConfigureWebSocket(ClientWebSocketOptions webSocketOptions)
	{
		webSocketOptions.RemoteCertificateValidationCallback = (_, _, _, errors) =>
		{
			if (_networkSettingsStore.DisableStrictSSL)
			{
				return true;
			}
			if (errors != System.Net.Security.SslPolicyErrors.None)
			{
				_logger.LogWarning("SignalR WebSocket rejected the server certificate: {Errors}.", errors);
			}
			return errors == System.Net.Security.SslPolicyErrors.None;
		};
	}

	/// <summary>
	/// Forwards to a proxy resolved when the Hub dials, so an open connection picks up a change
	/// to the manual proxy, the credentials, or its use. A route change is logged on the next dial.
	/// </summary>
	private sealed class SettingsBackedProxy : IWebProxy
	{
		private readonly Func<IWebProxy> resolveProxy;
		private readonly Func<ICredentials> resolveCredentials;
		private readonly Func<bool> usesManualProxy;
		private readonly ILogger logger;
		private string _lastLoggedRoute;

		public SettingsBackedProxy(
			Func<IWebProxy> resolveProxy,
			Func<ICredentials> resolveCredentials,
			Func<bool> usesManualProxy,
			ILogger logger)
		{
			this.resolveProxy = resolveProxy;
			this.resolveCredentials = resolveCredentials;
			this.usesManualProxy = usesManualProxy;
			this.logger = logger;
		}

		public ICredentials Credentials
		{
			get => this.resolveCredentials();
			// Assignments are dropped; credentials come only from the settings store.
			set { }
		}

		public Uri GetProxy(Uri destination)
		{
			// The proxy is resolved again on each call, so an address changed between dials gives
			// the next dial a new WebProxy.
			var route = this.resolveProxy().GetProxy(destination);
			this.LogRouteWhenItChanges(destination, route);
			return route;
		}

		public bool IsBypassed(Uri host) => this.resolveProxy().IsBypassed(host);

		private void LogRouteWhenItChanges(Uri destination, Uri route)
		{
			// A null route or one equal to the destination counts as "direct"; any other route is
			// labelled by the current manual-proxy flag.
			var next = route == null || route == destination
				? "direct"
				: this.usesManualProxy() ? "manual proxy" : "system proxy";
			// Only a change of label is logged; the first dial always logs because the field
			// starts null, and repeated dials on one route add no lines.
			if (next == _lastLoggedRoute)
			{
				return;
			}

			_lastLoggedRoute = next;
			this.logger.LogDebug("SignalR WebSocket proxy route: {Route}.", next);
		}
	}


}
