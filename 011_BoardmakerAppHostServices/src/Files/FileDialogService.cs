using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Rubicon;

using System.Diagnostics.CodeAnalysis;

namespace Boardmaker.AppHostServices.Files;

[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicConstructors | DynamicallyAccessedMemberTypes.PublicMethods)]
public class FileDialogService : IFileDialogService
{
    private readonly IPathConfig _pathConfig;
    private readonly IFileDialogImplementation _platformDialog;


    public FileDialogService(IPathConfig pathConfig, IFileDialogImplementation platformDialog)
    {
	    _pathConfig = pathConfig;
        _platformDialog = platformDialog;
    }


    public async Task<string[]> ShowFileOpenDialog(FileDialogOptions options)
    {
    	ArgumentNullException.ThrowIfNull(options);

        return await _platformDialog.FilePicker(options);
    }

    public async Task<string?> ShowFileSaveDialog(FileDialogOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);

        var defaultName = GetDefaultFileName(options);
        // A null default path falls back to the user data folder, then to an empty string, so
        // FileSaver never sees null.
        options.DefaultPath ??= _pathConfig.UserDataPath ?? string.Empty;

        return await _platformDialog.FileSaver(options, defaultName);
    }

    /// <summary>
    /// Example: a temporary original "C:\Temp\x\a.xml" yields ".xml", a saved one yields "a.xml";
    /// with no original, a first filter of "xml" yields ".xml".
    /// </summary>
    private string GetDefaultFileName(FileDialogOptions options)
    {
        // Preserve the previous version's filename if present and not a temporary path.
        if (!string.IsNullOrEmpty(options.OriginalFile))
        {
            return IsTemporaryFile(options.OriginalFile)
                ? Path.GetExtension(options.OriginalFile)
                : Path.GetFileName(options.OriginalFile);
        }

        // Otherwise, generate a default filename like ".Xml"
        return options.Filters
            .FirstOrDefault()?.Extensions?
            .FirstOrDefault() is { } ext
            ? "." + ext
            : string.Empty;
    }

    private bool IsTemporaryFile(string filePath)
    {
       // Case-insensitive prefix test, so any path under the temp folder counts, whatever its
       // casing.
       return filePath.StartsWith(_pathConfig.TempDataPath, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Thrown when the platform's system save dialog completes but saving
    /// the chosen file failed: native exception on the platform call, or
    /// temp-file cleanup failure.
    /// </summary>
    public sealed class FileSaveDialogException : Exception
    {
        /// <summary>
        /// Carries the platform exception as the inner exception when one exists.
        /// </summary>
        public FileSaveDialogException(string message, Exception? innerException = null)
            : base(message, innerException) { }
    }

}
