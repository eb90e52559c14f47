/*
 * Holds the settings an HTTP API client reads: a User-Agent built once from product info, proxy
 * address and credentials, base URI, API version, tokens and TLS strictness. Proxy and TLS setters
 * compare against the current values and raise the invalidation event only on a real change, so
 * subscribers can rebuild their client. Tokens and API config change without raising the event and
 * are read per request by the header builder. A managed TLS value, when set, overrides any later
 * plain setting.
 */
using System;
using System.Net.Http;
using Common.NetStandard;

namespace RubiconInterface.Http.BritezaHttpClient;

public class HttpApiClientSettings
{
    private const string UserAgentHeaderSeparator = " ";
    internal const string UserAgentComments = "https://vendor.example/; contact@vendor.example";
    
    public HttpApiClientSettings(IProductInfo productInfo)
    {
        // Spaces are stripped from name and platform because a space separates User-Agent product
        // tokens; e.g. name "My App", version 2.1 and platform "Win 11" give "MyApp/2.1 (Win11)
        // (...)", with the comment constant last.
        UserAgent = $"{productInfo.Name.Replace(UserAgentHeaderSeparator, "")}/{productInfo.Version} ({productInfo.Platform.Replace(UserAgentHeaderSeparator, "")}) ({UserAgentComments})";
    }
    
    public event HttpClientSettingsInvalidated HttpClientSettingsInvalidatedEvent;

    public string UserAgent { get; internal set; }
    public virtual bool OverrideSystemProxy { get; protected set; }
    public virtual int? ProxyPort { get; protected set; }
    public virtual string? ProxyAddress { get; protected set; }
    public virtual Uri? BaseUri { get; protected set; }
    public virtual string? XApiVersion { get; protected set; }
    public virtual string? AccessToken { get; protected set; }
    public virtual string? RefreshToken { get; protected set; }
    public virtual bool DisableStrictSSL { get; protected set; }
    public virtual string? ProxyServerUserName { get; protected set; }
    public virtual string? ProxyServerPassword { get; protected set; }

    protected virtual void InvalidateSettings(bool invalidateNow = false)
    {
        HttpClientSettingsInvalidatedEvent?.Invoke(invalidateNow);
    }

    public virtual void SetProxyCredentials(string username, string password)
    {
        // Credential changes invalidate with invalidateNow true, while address and TLS changes use
        // the default false; an identical pair raises nothing.
        if (ProxyServerUserName != username || ProxyServerPassword != password)
        {
            ProxyServerUserName = username;
            ProxyServerPassword = password;
            InvalidateSettings(invalidateNow: true);
        }
    }

    public virtual void SetProxyAddress(bool overrideSystemProxy, string? address, int? port)
    {
        // A change to overrideSystemProxy, address or port stores the new values and invalidates.
        if (overrideSystemProxy != OverrideSystemProxy || address != ProxyAddress || port != ProxyPort)
        {
            OverrideSystemProxy = overrideSystemProxy;
            ProxyAddress = address;
            ProxyPort = port;
            InvalidateSettings();
        }
    }

    // When set, this value takes precedence over any value passed to SetDisableStrictSSL.
    private bool? _managedDisableStrictSSL;
    public bool IsDisableStrictSSLManaged => _managedDisableStrictSSL is not null;

    /// <summary>
    /// A non-null value is applied at once; passing null only clears the override and leaves
    /// DisableStrictSSL as it was until the next SetDisableStrictSSL call.
    /// </summary>
    public void SetManagedDisableStrictSSL(bool? managed)
    {
        _managedDisableStrictSSL = managed;
        if (managed is bool value)
        {
            ApplyDisableStrictSSL(value);
        }
    }

    public virtual void SetDisableStrictSSL(bool disable)
    {
        // With a managed value of true, SetDisableStrictSSL(false) still applies true.
        ApplyDisableStrictSSL(_managedDisableStrictSSL ?? disable);
    }

    private void ApplyDisableStrictSSL(bool disable)
    {
        if (DisableStrictSSL != disable)
        {
            DisableStrictSSL = disable;
            InvalidateSettings();
        }
    }

    public virtual void SetTokens(string? accessToken, string? refreshToken)
    {
        AccessToken = accessToken;
        RefreshToken = refreshToken;
    }

    /// <summary>
    /// Any failure parsing baseUrl leaves BaseUri null, so the header builder never counts an
    /// absolute URI as a service call.
    /// </summary>
    public virtual void SetApiConfig(string baseUrl, string apiVersion)
    {
        try
        {
            BaseUri = new Uri(baseUrl);
        }
        catch (Exception)
        {
            BaseUri = null;
        }

        XApiVersion = apiVersion;
    }

    /// <summary>
    /// Address "proxy" with port 8080 gives "proxy:8080", an address without a port is returned
    /// bare, and a blank address gives null whatever the port.
    /// </summary>
    public virtual string? ProxyServerAddress =>
        string.IsNullOrWhiteSpace(ProxyAddress)
            ? null
            : ProxyPort.HasValue
                ? $"{ProxyAddress}:{ProxyPort}"
                : ProxyAddress;

    public virtual bool UseProxyAuthentication =>
        !string.IsNullOrEmpty(ProxyServerUserName) && !string.IsNullOrEmpty(ProxyServerPassword);
}
