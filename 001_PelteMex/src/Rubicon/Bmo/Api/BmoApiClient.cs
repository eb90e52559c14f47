/*
 * Wraps the BMO web API's user, folder and activity endpoints. JSON and form requests go through
 * the HTTP service, activity files go up through the upload service, and downloads from a SAS URI
 * go through the download service. Folder and activity list reads are conditional on an ETag, and
 * a 304 reply, raised as an exception, becomes a not-modified result. Some failure codes become
 * ordinary results: a 404 on upload status gives null, and a 404 on activity delete is ignored.
 */
using RubiconInterface.Http;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using PelteMex.Rubicon.Bmo.Api.Model;
using PelteMex.Rubicon.Http;
using PelteMex.Rubicon.Infrastructure;
using PelteMex.Rubicon.Utils;
using Microsoft.Extensions.Logging;
using HttpMethod = PelteMex.Rubicon.Http.HttpMethod;

namespace PelteMex.Rubicon.Bmo.Api;

public class BmoApiClient : DisposableBase, IBmoApiClient
{
    private readonly HttpService _httpService;
    private readonly FileUploadService _uploadService;
    private readonly FileDownloadService _downloadService;
    private readonly ILogger<BmoApiClient> _logger;

    public BmoApiClient(
        HttpService httpService,
        FileUploadService uploadService,
        FileDownloadService downloadService,
        ILogger<BmoApiClient> logger)
    {
        _httpService = httpService;
        _uploadService = uploadService;
        _downloadService = downloadService;
        _logger = logger;

        _logger.LogDebug("FileSyncBmoApiClient created.");
    }

    public async Task<BmoUser> GetOnlineUser()
    {
        // Returns null rather than throwing when the response or its Data is null.
        var response = await _httpService.Get<BmoUser>("api/me")
                                         .ConfigureAwait(false);

        return response?.Data;
    }

    public async Task<ConditionalApiResponse<BmoFolder[]>> GetOnlineFolders(string etag = null)
    {
        try
        {
            // The caller's stored ETag goes with the request as If-None-Match; on a 304 the catch
            // below returns a result flagged as not modified with no folders, so the caller should
            // keep its previous list rather than clear it.
            var response = await _httpService.Get<BmoFoldersResponse>(
                "api/folders",
                new HttpRequestConfig().WithIfNoneMatch(etag))
                .ConfigureAwait(false);

            // The ETag from this response is returned for the next call; it, like the folders, may
            // be null if the response or its body is missing.
            return new ConditionalApiResponse<BmoFolder[]>(false, response?.Data?.Folders, response?.GetETag());
        }
        catch (HttpResponseException e) when (e.StatusCode == HttpStatusCode.NotModified)
        {
            return new ConditionalApiResponse<BmoFolder[]>(true);
        }
    }

    public async Task<ConditionalApiResponse<BmoActivity[]>> GetOnlineActivities(string etag = null)
    { 
        var httpConfig = new HttpRequestConfig().WithIfNoneMatch(etag);
        // Assigned after the config is built, so any Params it already held are replaced by this
        // dictionary.
        httpConfig.Params = new Dictionary<string, string> { ["showProcessing"] = "true" }; 
        
        try
        {
            var response = await _httpService.Get<BmoActivitiesResponse>(
                "api/activities",
                httpConfig)
                .ConfigureAwait(false);

            return new ConditionalApiResponse<BmoActivity[]>(
                false,
                response?.Data?.Activities,
                response?.GetETag());
        }
        catch (HttpResponseException e) when (e.StatusCode == HttpStatusCode.NotModified)
        {
            return new ConditionalApiResponse<BmoActivity[]>(true);
        }
    }

    public async Task<BmoActivityBpf> GetOnlineActivityData(int bmoActivityId)
    {
        var endpoint = $"api/activities/{bmoActivityId}/bpf";
        var response = await _httpService.Get<BmoActivityBpf>(endpoint)
                                         .ConfigureAwait(false);
        var data = response?.Data;
        // A missing body is treated as an error, unlike the other getters, so callers never
        // receive null here.
        if (data is null)
            throw new Exception($"No data received for activity BPF with ID {bmoActivityId}.");

        return data;
    }

    public async Task<BmoUploadActivityResponse> UploadNewActivity(
        string filePath,
        string fileName,
        ActivityUploadData data)
    {
        return await _uploadService.UploadFileAsync<BmoUploadActivityResponse>(
            HttpMethod.Post,
            "api/activities",
            filePath,
            fileName,
            data.ToDictionary())
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Same multipart upload as UploadNewActivity, but sent with PUT to the existing activity's
    /// URL.
    /// </summary>
    public async Task<BmoUploadActivityResponse> UploadUpdatedActivity(
        int id,
        string filePath,
        string fileName,
        ActivityUploadData data)
    {
        var url = $"api/activities/{id}";
        return await _uploadService.UploadFileAsync<BmoUploadActivityResponse>(
            HttpMethod.Put,
            url,
            filePath,
            fileName,
            data.ToDictionary())
             .ConfigureAwait(false);
    }

    public async Task DownloadFile(string sasUri, string filePath, DateTime fileDate)
    {
        // CancellationToken.None means the download cannot be cancelled through this call.
        await _downloadService.DownloadFileAsync(sasUri, filePath, CancellationToken.None, null, fileDate).ConfigureAwait(false);
    }

    public async Task<string> UploadFolder(FolderUploadData data)
    {
        var request = _httpService.PostForm("api/folders", data.ToDictionary()).ConfigureAwait(false);
        var response = await request;

        // Interpolation turns a null response or null Data into an empty string rather than null.
        return $"{response?.Data}";
    }

    public async Task<ActivityUploadStatusResponse> GetUploadStatus(string fileId)
    {
        var path = $"api/activities/upload/{fileId}";
        try
        {
            var result = await _httpService.Get<ActivityUploadStatusResponse>(path).ConfigureAwait(false);
            return result?.Data;
        }
        catch (HttpResponseException e) when (e.StatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }
    }

    public async Task<BmoFolder> CreateFolder(FolderUploadData data)
    {
        var response = await _httpService.PostForm<BmoFolder>("api/folders", data.ToDictionary()).ConfigureAwait(false);

        return response?.Data;
    }

    public async Task<BmoFolder> UpdateFolder(int folderId, FolderUploadData data)
    {
        var endpoint = $"api/folders/{folderId}";
        await _httpService.PutForm(endpoint, data.ToDictionary()).ConfigureAwait(false);

        return null;
    }

    public async Task DeleteFolder(int folderId)
    {
        var endpoint = $"api/folders/{folderId}";
        // Unlike DeleteActivity, a 404 here is not caught and reaches the caller.
        await _httpService.Delete(endpoint).ConfigureAwait(false);
    }

    public async Task MoveOrRenameActivity(int bmoActivityId, ActivityMutationData data)
    {
        var endpoint = $"api/activities/{bmoActivityId}";
        // Sent with PATCH, carrying only the fields that ActivityMutationData puts in its
        // dictionary.
        await _httpService.PatchForm(endpoint, data.ToDictionary()).ConfigureAwait(false);
    }

    public async Task DeleteActivity(int bmoActivityId)
    {
        var endpoint = $"api/activities/{bmoActivityId}";
        try
        {
            // A 404 is swallowed below, so deleting an activity that is already gone succeeds and
            // the call can safely be repeated.
            await _httpService.Delete(endpoint).ConfigureAwait(false);
        }
        catch (HttpResponseException e) when (e.StatusCode == HttpStatusCode.NotFound)
        {
            // Target activity has already been deleted.
        }
    }
}
