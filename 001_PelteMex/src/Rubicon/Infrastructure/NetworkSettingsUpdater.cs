/*
 * Exposes the shared network settings store as a proxyable object. It passes API, instance, proxy,
 * SSL, token and student-login settings straight through, with small normalisations for the
 * instance URL and proxy address.
 */
using PelteMex.Rubicon.Infrastructure;
using PelteMex.Rubicon.Rubicon;
using System;

namespace PelteMex.Rubicon.Infrastructure
{
    [PelteMex.Rubicon.Rubicon.RubiconObjectProxyable]
    public class NetworkSettingsUpdater
    {
        private readonly RubiconNetworkSettingsStore _networkSettingsStore;

        public NetworkSettingsUpdater(RubiconNetworkSettingsStore networkSettingsStore)
        {
            _networkSettingsStore = networkSettingsStore;
        }

        /// <summary>
        /// True once either an instance URI or a base URI has been set in the store.
        /// </summary>
        public bool IsHttpReady()
        {
            return _networkSettingsStore.IsInitialized;
        }

        public void SetApiConfig(string? baseUrl, string apiVersion)
        {
            _networkSettingsStore.SetApiConfig(baseUrl, apiVersion);
        }

        /// <summary>
        /// Blank input clears the instance URI. A string the Uri constructor rejects, such as a
        /// relative path, also clears it rather than keeping the previous value.
        /// </summary>
        public void SetInstanceUrl(string? instanceUrl)
        {
            try
            {
                _networkSettingsStore.InstanceUri = string.IsNullOrWhiteSpace(instanceUrl) ? null : new Uri(instanceUrl);
            }
            catch
            {
                _networkSettingsStore.InstanceUri = null;
            }
        }

        public void SetProxyCredentials(string username, string password)
        {
            _networkSettingsStore.SetProxyCredentials(username, password);
        }

        public void SetProxyAddress(string? address, int? port)
        {
            // The first argument is true only when an address is given; for null or empty it is
            // false, whatever the port.
            _networkSettingsStore.SetProxyAddress(!string.IsNullOrEmpty(address), address, port);
        }

        public void SetDisableStrictSSL(bool disable)
        {
            _networkSettingsStore.SetDisableStrictSSL(disable);
        }

        public bool IsDisableStrictSSLManaged() => _networkSettingsStore.IsDisableStrictSSLManaged;

        /// <summary>
        /// The store raises AccessTokenAvailabilityChanged when this call switches between having
        /// and not having an access token.
        /// </summary>
        public void SetTokens(string accessToken, string refreshToken)
        {
            _networkSettingsStore.SetTokens(accessToken, refreshToken);
        }

        public void SetStudentLogin(StudentLogin studentLogin)
        {
            _networkSettingsStore.SetStudentLogin(studentLogin);
        }
    }
}
