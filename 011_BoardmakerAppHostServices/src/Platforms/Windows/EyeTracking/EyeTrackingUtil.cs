/*
 * Checks whether at least one locally connected eye tracker of a supported model is present, using
 * the native eye-tracking API. A static API context is created on the first check and reused by
 * later checks until Cleanup destroys it and sets it back to zero, after which the next check
 * creates a new one. Each enumerated device URL is opened as a device, queried for its model and
 * destroyed again before the next URL is tried. The first supported model ends the search with
 * true. A native library that fails to load, a failed call, an empty URL list or no supported
 * model gives false.
 */
using System;
using System.Collections.Generic;
using Platform = PelteMex.AtlasCore.NetStandard.Platform;
using Microsoft.Extensions.Logging;

namespace Boardmaker.AppHostServices.Platforms.Windows.EyeTracking
{
    public static class EyeTrackingUtil
    {
        public static bool IsEyeTrackerAvailable(ILogger logger = null)
        {
            // Only failures to load or bind the native library are caught here; any other
            // exception from the check reaches the caller.
            try
            {
                return IsEyeTrackerAvailableCore(logger);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException || ex is BadImageFormatException)
            {
                logger?.LogDebug(ex, "EyeTrackingUtil: native Stream Engine library unavailable");
                return false;
            }
        }

        private static bool IsEyeTrackerAvailableCore(ILogger logger)
        {
            // If creating the context fails, the field stays zero, so the next call tries to
            // create it again.
            if (_apiContext == IntPtr.Zero)
            {
                var res = StreamEngineInterop.tobii_api_create(out var apiContext, null);
                if (res != StreamEngineInterop.tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    logger?.LogDebug("EyeTrackingUtil: failed to create API context with result={Result}", res);
                    return false;
                }

                _apiContext = apiContext;
            }

            var enumerateResult =
                StreamEngineInterop.tobii_enumerate_local_device_urls(_apiContext,
                    out List<string>
                        urls); // send a local device enumeration request to retrieve eye trackers connected to the computer
            if (enumerateResult != StreamEngineInterop.tobii_error_t.TOBII_ERROR_NO_ERROR)
            {
                logger?.LogDebug("EyeTrackingUtil: failed to enumerate local devices with result={Result}", enumerateResult);
                return false;
            }

            // An empty list returns false before any device is opened.
            if (urls.Count == 0)
            {
                logger?.LogDebug("EyeTrackingUtil: no urls for supported eye trackers were found");
                return false;
            }

            // URLs are tried in the order they were enumerated, and URLs after the first supported
            // device are never opened.
            foreach (var deviceUrl in urls)
            {
                logger?.LogDebug("EyeTrackingUtil: found eye tracker with url '{Url}'", deviceUrl);

                // create an instance (the device needs to be connected in order to get device info)
                var res = StreamEngineInterop.tobii_device_create(_apiContext, deviceUrl,
                    StreamEngineInterop.tobii_field_of_use_t.TOBII_FIELD_OF_USE_INTERACTIVE, out var device);
                // A device that cannot be opened skips only its own URL; the loop goes on with the
                // rest.
                if (res != StreamEngineInterop.tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    logger?.LogDebug(
                        "EyeTrackingUtil: failed to get stream engine device with result={Result} for url '{Url}'", res,
                        deviceUrl);
                    continue;
                }

                // The finally block destroys the device on every way out of this block, including
                // the continue after a failed info query and the return true.
                try
                {
                    // get device info
                    var deviceInfoResult = StreamEngineInterop.tobii_get_device_info(device,
                        out tobii_device_info_t deviceInfo);
                    if (deviceInfoResult != StreamEngineInterop.tobii_error_t.TOBII_ERROR_NO_ERROR)
                    {
                        logger?.LogDebug("EyeTrackingUtil: failed to get device info with result={Result} for url '{Url}'",
                            deviceInfoResult, deviceUrl);
                        continue;
                    }

                    if (IsSupportedEyeTrackerModel(deviceInfo.model))
                    {
                        return true; // at least one supported eye tracker model is available
                    }

                    logger?.LogDebug("EyeTrackingUtil: device model '{Model}' is unsupported", deviceInfo.model);
                }
                finally
                {
                    StreamEngineInterop.tobii_device_destroy(device);
                }
            }

            return false;
        }

        /// <summary>
        /// The model string is passed unchanged, as the device reported it, to the platform's list
        /// of supported models.
        /// </summary>
        private static bool IsSupportedEyeTrackerModel(string model)
        {
            return Platform.SupportedEyeTrackerModels.IsSupported(model);
        }

        public static void Cleanup()
        {
            // A second call does nothing because the field was reset to zero, and a later
            // availability check creates a fresh context.
            if (_apiContext != IntPtr.Zero)
            {
                StreamEngineInterop.tobii_api_destroy(_apiContext);
                _apiContext = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Shared by every caller of this class; zero means there is no live context.
        /// </summary>
        private static IntPtr _apiContext = IntPtr.Zero;
    }
}
