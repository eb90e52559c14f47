using PelteMex.Rubicon.Bmo.Api.Model;
using PelteMex.Rubicon.Http;
using PelteMex.Rubicon.Infrastructure;
using PelteMex.Rubicon.Rubicon;
using HttpMethod = PelteMex.Rubicon.Http.HttpMethod;

namespace Boardmaker.Editor.Services.Files;

/// <summary>
/// Mobile interop wrapper around FileUploadService that provides concrete types for Rubicon code generation.
/// </summary>
[RubiconObjectProxyable]
public class FileUploadInteropService(FileUploadService fileUploadService)
{
    /// <summary>
    /// Fires as the upload progresses.
    /// Debounced by <see cref="DebouncedProgressCallback{T}"/>.
    /// </summary>
    public event Action<FileUploaderProgress>? FileUploading;

    /// <summary>
    /// Uploads a file and returns the FileId from the response; throws if the response or its
    /// FileId is null.
    /// </summary>
    public async Task<string> UploadFile(
        HttpMethod method,
        string url,
        string filePath,
        string uploadFileName,
        Dictionary<string, string>? additionalData)
    {
        try
        {
            // Progress reports are passed on at most once per 100 units of the debounce interval;
            // disposing at the end of the scope stops any further reports.
            using var progress = new DebouncedProgressCallback<FileUploaderProgress>(
                100, p => FileUploading?.Invoke(p));
            // No cancellation token is given, so once started the upload runs until it finishes or
            // fails.
            var result = await fileUploadService.UploadFileAsync<BmoUploadActivityResponse>(
                method, url, filePath, uploadFileName, additionalData,
                CancellationToken.None, progress);
            return result?.FileId
                   ?? throw new InvalidOperationException(
                       $"UploadFile: the upload response carried no FileId. Url=[{url}] File=[{uploadFileName}].");
        }
        catch (FileUploadServiceHttpException ex)
        {
            // Normalize the upload exception into HttpResponseException so the
            // JS side receives a typed HTTP error.
            throw new RubiconInterface.Http.HttpResponseException(ex, ex.ResponseMessage);
        }
    }
}
