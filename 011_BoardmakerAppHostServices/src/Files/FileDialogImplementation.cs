/*
 * Shows the platform's open and save dialogs on the main thread and turns their results into file
 * paths. FilePicker builds per-platform extension lists from the option filters and returns the
 * chosen full paths, or null when nothing is chosen. FileSaver has the Community Toolkit saver
 * write an empty stream to the chosen location, deletes that file through IFileOperations, and
 * returns its path so the caller can write the real content. A cancelled save yields null, and any
 * other failure throws FileSaveDialogException.
 */
using CommunityToolkit.Maui.Storage;
using Common.NetStandard.Storage;
using PelteMex.Rubicon.Rubicon;
using FilePickerOptions = Microsoft.Maui.Storage.PickOptions;
using MauiFiler = Microsoft.Maui.Storage.FilePicker;
using ToolkitFileSaver = CommunityToolkit.Maui.Storage.FileSaver;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using Microsoft.Extensions.Logging;

namespace Boardmaker.AppHostServices.Files;

public class FileDialogImplementation : IFileDialogImplementation
{
    /// <summary>
    /// Used here only to delete the empty file that the save dialog creates.
    /// </summary>
    private readonly IFileOperations _fileOperations;
    private readonly ILogger<FileDialogImplementation> _logger;

    public FileDialogImplementation(IFileOperations fileOperations, ILogger<FileDialogImplementation> logger)
    {
        _fileOperations = fileOperations;
        _logger = logger;
    }

    public async Task<string[]> FilePicker(FileDialogOptions options)
    {
        List<string> allowedFileExtensions = [];
        foreach (QueryFileServiceFilter filter in options.Filters)
        {
            // Filter extensions gain a leading dot, so "xml" becomes ".xml". Android and WinUI get
            // this dotted form, and iOS and Mac Catalyst get the dot trimmed off again.
            allowedFileExtensions.AddRange(filter.Extensions.Select(ext => "." + ext));
        }

        FilePickerOptions pickOptions = new FilePickerOptions
        {
            PickerTitle = options.Title,
            FileTypes = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
                {
                    {
                        DevicePlatform.iOS,
                        allowedFileExtensions.Select(ext => ext.TrimStart('.'))
                    },
                    {
                        DevicePlatform.MacCatalyst,
                        allowedFileExtensions.Select(ext => ext.TrimStart('.'))
                    },
                    { DevicePlatform.Android, allowedFileExtensions },
                    { DevicePlatform.WinUI, allowedFileExtensions }
                }
            )
        };

        FileResult?[]? results = null;
        // A null or cancelled pick becomes an empty array in both branches, so the lambda returns
        // no null.
        results = await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            if (options.MultiSelections)
            {
                return (await MauiFiler.Default.PickMultipleAsync(pickOptions))?.ToArray() ?? [];
            }
            else
            {
                var result = await MauiFiler.Default.PickAsync(pickOptions);
                return result == null ? [] : new[] { result } ;
            }
        });

        // An empty pick returns null rather than an empty array, so callers must test for null.
        if (results == null || results.Length <= 0)
            return null;

        // Null entries are dropped. If none remain, the method again returns null.
        var fileResults = results.Where(result => result != null).Select(result => result.FullPath).ToArray();

        return fileResults.Length == 0 ? null : fileResults;
    }
    public async Task<string?> FileSaver(FileDialogOptions options, string defaultName)
    {
        using MemoryStream dummyMemoryStream = new MemoryStream();

        var result = await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            // On these platform versions the saver opens in options.DefaultPath. Everywhere else
            // the overload without a starting folder is used.
            if (OperatingSystem.IsWindows() || OperatingSystem.IsMacCatalystVersionAtLeast(14) || OperatingSystem.IsIOSVersionAtLeast(14) || OperatingSystem.IsAndroidVersionAtLeast(26))
            {
                var localPath = options.DefaultPath.Replace("/", "\\");
                return await ToolkitFileSaver.Default.SaveAsync(localPath, defaultName, dummyMemoryStream).ConfigureAwait(false);
            }

            return await ToolkitFileSaver.Default.SaveAsync(defaultName, dummyMemoryStream).ConfigureAwait(false);
        }).ConfigureAwait(false);

        if (result.Exception != null)
        {
            // Cancellation is recognised either by its exception type or by the message text, and
            // it is reported as null, the same as a plain unsuccessful result.
            if (result.Exception is OperationCanceledException || result.Exception.Message.Contains("Operation cancelled", StringComparison.OrdinalIgnoreCase))
            {
                return null; // User cancelled
            }
            else
            {
                _logger.LogError(result.Exception, "FileSaveDialog failed");
                throw new FileDialogService.FileSaveDialogException("FileSaveDialog - " + result.Exception.Message, result.Exception);
            }
        }
        else if (result.IsSuccessful)
        {
            // The dialog has already written the empty stream to the chosen
            // path; remove that file so only the caller writes the real one.
            try
            {
                _fileOperations.Delete(result.FilePath);
            }
            catch (Exception ex)
            {
                // A failed delete is wrapped, so callers get the same exception type as for a
                // dialog failure.
                throw new FileDialogService.FileSaveDialogException(
                    "Failed to delete temp file '" + result.FilePath + "'.", ex);
            }
            return result.FilePath;
        }
        else
        {
            return null; // User cancelled
        }
    }

}
