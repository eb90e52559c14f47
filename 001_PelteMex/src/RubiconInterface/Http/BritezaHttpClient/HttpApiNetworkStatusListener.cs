/*
 * Watches for reasons to rebuild the HTTP client and raises HttpClientInvalidatedEvent when one
 * appears. A timer, started in the constructor and ticking every networkChangeInterval
 * milliseconds, checks a flag left by deferred settings invalidations and whether network
 * availability differs from its last recorded value. Immediate settings invalidations raise the
 * event at once instead. The flag is shared between the settings event and timer threads, so it is
 * touched only under the lock.
 */
using System;
using System.Net.NetworkInformation;
using System.Timers;

namespace RubiconInterface.Http.BritezaHttpClient
{
    internal class HttpApiNetworkStatusListener : IDisposable
    {
        private HttpApiClientSettings _httpClientSettings;
        private System.Timers.Timer _networkStateCheck;
        private bool _isNetworkAvailable;
        /// <summary>
        /// Set by a deferred settings invalidation and cleared by the next tick, so several
        /// deferred changes between ticks yield one event.
        /// </summary>
        private bool _httpClientSettingsChanged = false;
        private object _httpClientSettingsChangedLock = new object();

        public event HttpClientInvalidated HttpClientInvalidatedEvent;

        public HttpApiNetworkStatusListener(HttpApiClientSettings httpClientSettings, double networkChangeInterval = 10000)
        {
            _httpClientSettings = httpClientSettings;
            _networkStateCheck = new System.Timers.Timer(networkChangeInterval);
            _networkStateCheck.Elapsed += NetworkStateTimer_Elapsed;
            // Baseline for the first tick; left at false, an available network would look like a
            // change on the first tick.
            _isNetworkAvailable = NetworkInterface.GetIsNetworkAvailable();

            _httpClientSettings.HttpClientSettingsInvalidatedEvent += HttpClientSettingsStore_HttpClientSettingsInvalidated;

            _networkStateCheck.Start();
        }

        public void Dispose()
        {
            _networkStateCheck.Stop();
            _networkStateCheck.Elapsed -= NetworkStateTimer_Elapsed;
            _httpClientSettings.HttpClientSettingsInvalidatedEvent -= HttpClientSettingsStore_HttpClientSettingsInvalidated;
        }
     
        private void HttpClientSettingsStore_HttpClientSettingsInvalidated(bool invalidateNow)
        {
            lock (_httpClientSettingsChangedLock)
            {
                if (invalidateNow)
                {
                    // The deferred flag is left as it is, so a pending deferred change still fires
                    // on the next tick.
                    HttpClientInvalidatedEvent?.Invoke();
                }
                else
                {
                    _httpClientSettingsChanged = true;
                }
            }
        }

        private void NetworkStateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Both checks run before the test because a short-circuiting || would skip the network
            // baseline update on ticks where settings also changed.
            var httpClientSettingsChanged = CheckHttpClientSettingsChanged();
            var networkAvailabilityChanged = NetworkAvailabilityChanged();

            if(httpClientSettingsChanged || networkAvailabilityChanged)
            {
                HttpClientInvalidatedEvent?.Invoke();
            }
        }

        private bool CheckHttpClientSettingsChanged()
        {
            lock (_httpClientSettingsChangedLock)
            {
                if (_httpClientSettingsChanged)
                {
                    _httpClientSettingsChanged = false;
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        private bool NetworkAvailabilityChanged()
        {
            // Fires once per transition: available true then false returns true and stores false,
            // and later ticks return false until availability flips back.
            bool networkChanged = !(NetworkInterface.GetIsNetworkAvailable() == _isNetworkAvailable);
            if (networkChanged)
            {
                _isNetworkAvailable = NetworkInterface.GetIsNetworkAvailable();
            }

            return networkChanged;
        }
    }
}
