namespace PelteMex.Rubicon.Diagnostics.SupportPackage;

/// <summary>Product and platform description written into the manifest.</summary>
public sealed class SupportPackageMetadata
{
    /// <summary>Product name, such as "Boardmaker Editor" or "Boardmaker Student".</summary>
    public required string ProductName { get; init; }

    /// <summary>Installed product version, formatted as major.minor.build.revision.</summary>
    public required string ProductVersion { get; init; }

    /// <summary>Build number baked into the product package (Version.Revision).</summary>
    public required string BuildNumber { get; init; }

    /// <summary>Product platform kind, such as windows, macos or ios.</summary>
    public required string Platform { get; init; }

    /// <summary>Host operating system description.</summary>
    public required string OsVersion { get; init; }

    /// <summary>Process architecture, such as x64 or arm64.</summary>
    public required string Architecture { get; init; }

    /// <summary>
    /// Device model. Only populated on a product that provides one, such as an iOS device; null on
    /// Windows, where the operating system description already identifies the machine.
    /// </summary>
    public string? DeviceModel { get; init; }

    /// <summary>
    /// Total physical memory available to the host, in bytes. Only populated on a product that
    /// provides a reliable value. Reported in bytes so every product shares one unit.
    /// </summary>
    public long TotalMemoryBytes { get; init; }
}
