/*
 * Exporter for platforms without export support. Both members throw NotSupportedException, so
 * DiagnosticsService's GetSaveTarget and SaveSupportPackage fail with that exception.
 */
using PelteMex.Rubicon.Diagnostics.SupportPackage;

namespace Boardmaker.AppHostServices.Diagnostics;

public sealed class UnsupportedSupportPackageExporter : ISupportPackageExporter
{
    private static NotSupportedException NotSupported()
    {
        return new NotSupportedException("Support package export is not available on this platform.");
    }

    public SupportPackageSaveTarget GetSaveTarget()
    {
        throw NotSupported();
    }

    public Task<string?> Export(string packagePath, string fileName)
    {
        throw NotSupported();
    }
}
