using System.Runtime.InteropServices;
using Boardmaker.InteropServices.Platform;

namespace Boardmaker.InteropServices.Telemetry;

/// <summary>
/// Facts about the machine that go with every telemetry item; read once per process.
/// </summary>
public static class TelemetryDeviceInfo
{
    private const string Unknown = "Unknown";

    public static string DeviceModel { get; } = ReadDeviceModel();

    public static string OsDescription { get; } = ReadOsDescription();

    public static string CpuArchitecture { get; } = RuntimeInformation.OSArchitecture.ToString();

    private static string ReadDeviceModel()
    {
        if (OperatingSystem.IsMacOS() || OperatingSystem.IsIOS())
            return AppleSysctl.ReadString("hw.model") ?? Unknown;

        const string dmiProductName = "/sys/devices/virtual/dmi/id/product_name";
        if (OperatingSystem.IsLinux() && File.Exists(dmiProductName))
        {
            try
            {
                var name = File.ReadAllText(dmiProductName).Trim();
                return name.Length > 0 ? name : Unknown;
            }
            catch (Exception)
            {
                // Telemetry never fails because a device fact cannot be read.
                return Unknown;
            }
        }

        return Unknown;
    }

    private static string ReadOsDescription()
    {
        // The kernel description on Apple platforms is the Darwin version, not the product one.
        if (OperatingSystem.IsMacOS() && AppleSysctl.ReadString("kern.osproductversion") is { } version)
            return $"macOS {version}";
        return RuntimeInformation.OSDescription;
    }
}
