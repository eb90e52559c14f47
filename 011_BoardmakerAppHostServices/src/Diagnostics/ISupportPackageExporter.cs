/*
 * Contract for delivering a built package; Export returns the destination path, or null when
 * nothing was saved.
 */
using PelteMex.Rubicon.Diagnostics.SupportPackage;

namespace Boardmaker.AppHostServices.Diagnostics;

public interface ISupportPackageExporter
{
    SupportPackageSaveTarget GetSaveTarget();

    Task<string?> Export(string packagePath, string fileName);
}
