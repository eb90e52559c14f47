/*
 * Reports total and free physical memory in megabytes on Windows by querying WMI through
 * System.Management. Each property runs its own query on every read and disposes each returned
 * object. When a query throws, it logs a warning and returns 0.
 */
using Microsoft.Extensions.Logging;
using AppHostServices = Boardmaker.AppHostServices;

namespace Boardmaker.AppHostServices.Platforms.Windows
{
    public class DeviceMemoryProvider : Common.NetStandard.IDeviceMemoryProvider
    {
        private readonly ILogger<DeviceMemoryProvider> _logger;

        public DeviceMemoryProvider(ILogger<DeviceMemoryProvider> logger)
        {
            _logger = logger;
        }

        public long TotalPhysicalMemoryMb
        {
            get
            {
                try
                {
                    using var searcher = new System.Management.ManagementObjectSearcher(
                        "SELECT TotalPhysicalMemory FROM Win32_ComputerSystem");
                    // The first row whose value is a ulong decides the result. For example,
                    // 17179869184 bytes / 1048576 = 16384 MB.
                    foreach (var obj in searcher.Get())
                    {
                        using (obj)
                        {
                            var value = obj["TotalPhysicalMemory"];
                            if (value is ulong totalBytes)
                                return (long)(totalBytes / (1024 * 1024));
                        }
                    }
                    // Fall back to GC-reported available memory
                    return GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "[DeviceMemoryProvider] Failed to get total physical memory");
                    // The GC fallback above covers only an empty or non-ulong result; if the query
                    // throws, the result is 0 instead.
                    return 0;
                }
            }
        }

        public long AvailableMemoryMb
        {
            get
            {
                try
                {
                    using var searcher = new System.Management.ManagementObjectSearcher(
                        "SELECT FreePhysicalMemory FROM Win32_OperatingSystem");
                    foreach (var obj in searcher.Get())
                    {
                        using (obj)
                        {
                            var value = obj["FreePhysicalMemory"];
                            // The value is treated as kilobytes, so one division gives megabytes:
                            // 8388608 / 1024 = 8192 MB.
                            if (value is ulong freeKb)
                                return (long)(freeKb / 1024);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "[DeviceMemoryProvider] Failed to get available memory");
                }
                // Unlike the total, this has no GC fallback: an empty result, a non-ulong value or
                // an exception all give 0.
                return 0;
            }
        }
    }
}
