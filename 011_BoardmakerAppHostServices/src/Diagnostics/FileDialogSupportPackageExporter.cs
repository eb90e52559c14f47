/*
 * Delivers a support package by asking the platform save dialog for a destination and copying the
 * temp file there. The temp file itself is left for the caller to remove.
 */
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Rubicon;
using Microsoft.Extensions.Logging;
using Boardmaker.AppHostServices.Files;

namespace Boardmaker.AppHostServices.Diagnostics;

public class FileDialogSupportPackageExporter : ISupportPackageExporter
{
    private readonly IPathConfig _pathConfig;
    private readonly IFileDialogImplementation _platformDialog;
    private readonly ILogger<FileDialogSupportPackageExporter> _logger;

    public FileDialogSupportPackageExporter(IPathConfig pathConfig,
        IFileDialogImplementation platformDialog,
        ILogger<FileDialogSupportPackageExporter> logger)
    {
        _pathConfig = pathConfig;
        _platformDialog = platformDialog;
        _logger = logger;
    }

    /// <summary>
    /// Tells callers that this exporter asks the user where to save.
    /// </summary>
    public PelteMex.Rubicon.Diagnostics.SupportPackage.SupportPackageSaveTarget GetSaveTarget()
    {
        return new PelteMex.Rubicon.Diagnostics.SupportPackage.SupportPackageSaveTarget
        {
            PromptsForLocation = true
        };
    }

    /// <summary>
    /// The dialog offers only a zip filter and suggests fileName. A null result means the user
    /// cancelled, so nothing is copied. The copy overwrites any existing file at the chosen path.
    /// </summary>
    public async Task<string?> Export(string packagePath, string fileName)
    {
        var options = new Boardmaker.AppHostServices.Files.FileDialogOptions
        {
            DefaultPath = GetDefaultSavePath(),
            Filters = new[]
            {
                new QueryFileServiceFilter
                {
                    Name = "Zip archive",
                    Extensions = new [] { "zip" }
                }
            },
            DialogType = QueryFileServiceType.Save
        };

        var savedPath = await _platformDialog.FileSaver(options, fileName);
        if (savedPath == null)
        {
            _logger.LogDebug("Support package save cancelled by user.");
            return null;
        }

        File.Copy(packagePath, savedPath, true);
        return savedPath;
    }

    /// <summary>
    /// Falls back from the desktop folder to the user data path, then to an empty string.
    /// GetFolderPath returns an empty string when the platform has no desktop folder, which is why
    /// the first check is needed.
    /// </summary>
    private string GetDefaultSavePath()
    {
        var desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        if (!string.IsNullOrWhiteSpace(desktopPath))
        {
            return desktopPath;
        }

        return _pathConfig.UserDataPath ?? string.Empty;
    }
}
