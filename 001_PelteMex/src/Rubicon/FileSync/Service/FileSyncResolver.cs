/*
 * Runs one resolution pass over the items in the activity state store. FileSyncComparer decides
 * each item's sync plan, which is then carried out through the online or local file operations, a
 * download, or a conflict callback to the JavaScript side. The store updater records states such
 * as in-sync, applied downloads and conflicts. A failure on one item is logged and counted as
 * Error without stopping the pass, while cancellation ends it.
 */
using PelteMex.Rubicon.Activities.Service;
using PelteMex.Rubicon.Bmo.Api;
using PelteMex.Rubicon.Bmo.Api.Model;
using PelteMex.Rubicon.Bmo.Session;
using PelteMex.Rubicon.FileSync.Models;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Rubicon.Utils.Extensions;
using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.FileSync.Service;

public class FileSyncResolver(
    IBmoApiClient bmoApiClient,
    IFileSyncBmoMapProvider bmoMapProvider,
    IFileSyncUserProvider userProvider,
    IJsCallbackService jsCallbackService,
    IActivityStoreUpdater storeUpdater,
    ILocalFileOperations localFileOps,
    IOnlineFileOperations onlineFileOps,
    ILogger<FileSyncResolver> logger) : IFileSyncResolver
{
    private string AbsUserPath(string relativePath) => userProvider.AbsUserPath(relativePath);

    /// <summary>
    /// Iterates a ToList copy of the values, so store changes made while items are resolved do not
    /// affect the enumeration. Example: two items planned Upload and one whose Download throws give
    /// {Upload: 2, Error: 1}. The failed item is not counted under Download, because the increment
    /// comes after Resolve.
    /// </summary>
    public async Task<Dictionary<SyncPlan, int>> ResolveSynchronizationItems(IActivityStateStore store, CancellationToken cancellationToken)
    {
        var currentUser = userProvider.CurrentUser ?? throw new InvalidOperationException("CurrentUser is null!");

        var summary = new Dictionary<SyncPlan, int>();

        foreach (var item in store.Values.ToList())
        {
            // Checked between items and outside the try, so cancellation reaches the caller
            // instead of being counted as Error.
            cancellationToken.ThrowIfCancellationRequested();

            // Declared outside the try so the catch can log which plan failed, or "null" when
            // Decide itself threw.
            SyncPlan? syncPlan = null;
            try
            {
                syncPlan = FileSyncComparer.Decide(item);
                await Resolve(item, syncPlan.Value, currentUser);
                summary[syncPlan.Value] = summary.GetValueOrDefault(syncPlan.Value) + 1;
            }
            catch (Exception e)
            {
                logger.LogError(e, "Error while processing SynchronizationItem=[{Item}]. SyncPlan=[{SyncPlan}]", item.RelativePath, syncPlan?.ToString() ?? "null");
                summary[SyncPlan.Error] = summary.GetValueOrDefault(SyncPlan.Error) + 1;
            }
        }

        logger.LogTraceWithValueToJsonObject("After Resolve SynchronizationItems=[{SynchronizationItems}].", store.Values);

        return summary;
    }

    /// <summary>
    /// Maps a plan to its action. InSync and Skipped need no file operation, and an unknown plan
    /// throws, which the caller counts as Error.
    /// </summary>
    private async Task Resolve(SynchronizationItem item, SyncPlan syncPlan, BmoSessionUser currentUser)
    {
        switch (syncPlan)
        {
            case SyncPlan.InSync:
                storeUpdater.MarkInSync(item);
                break;

            case SyncPlan.Skipped:
                logger.TraceItemProcessed(item.RelativePath, syncPlan);
                break;

            // After this upload the baseline is reset from the online state, which the plain
            // Upload cases do not do.
            case SyncPlan.UploadAfterDownload:
                await onlineFileOps.UploadUpdatedActivity(item);
                storeUpdater.SetBaselineFromOnline(item);
                logger.InfoItemProcessed(item.RelativePath, syncPlan);
                break;

            case SyncPlan.CheckUploadStatus:
                await onlineFileOps.CheckUploadStatus(item);
                logger.TraceItemProcessed(item.RelativePath, syncPlan);
                break;

            case SyncPlan.UploadNew:
                await onlineFileOps.UploadNewActivity(item, currentUser);
                logger.InfoItemProcessed(item.RelativePath, syncPlan);
                break;

            case SyncPlan.Upload:
            case SyncPlan.UploadAgain:
                await onlineFileOps.UploadUpdatedActivity(item);
                logger.InfoItemProcessed(item.RelativePath, syncPlan);
                break;

            case SyncPlan.Download:
            case SyncPlan.DownloadAgain:
                await DownloadActivity(item);
                logger.InfoItemProcessed(item.RelativePath, syncPlan);
                break;

            // All four conflict plans share one handler, and only DeletedConflict changes what the
            // conflict description carries.
            case SyncPlan.Conflict:
            case SyncPlan.DownloadConflict:
            case SyncPlan.UploadConflict:
            case SyncPlan.DeletedConflict:
                SolveConflict(item, syncPlan);
                logger.InfoItemProcessed(item.RelativePath, syncPlan);
                break;

            case SyncPlan.MoveLocal:
                localFileOps.MoveActivity(item);
                logger.InfoItemProcessed(item.RelativePath, syncPlan);
                break;

            case SyncPlan.DeleteOnline:
                await onlineFileOps.DeleteActivity(item);
                logger.InfoItemProcessed(item.RelativePath, syncPlan);
                break;

            case SyncPlan.MoveOnline:
                await onlineFileOps.MoveOrRenameActivity(item);
                logger.InfoItemProcessed(item.RelativePath, syncPlan);
                break;

            default:
                throw new InvalidOperationException($"Unexpected syncPlan: '{syncPlan}'");
        }
    }

    /// <summary>
    /// Looks up the tracked online activity, fetches its data for the SAS URI, and downloads to the
    /// item's absolute path with OnlineLastModified passed along. MarkDownloadApplied runs only
    /// after DownloadFile completes, so a missing URI or a failed download leaves the item unmarked
    /// and the caller counts it as Error.
    /// </summary>
    private async Task DownloadActivity(SynchronizationItem item)
    {
        ArgumentNullException.ThrowIfNull(item.RelativePath, nameof(item.RelativePath));

        var bmoActivity = bmoMapProvider.GetTrackedBmoActivity(item);

        var bmoActivityData = await bmoMapProvider.GetBmoActivityData(bmoActivity.Id);

        var newLocalPath = AbsUserPath(item.RelativePath);

        logger.LogTraceWithValuesToJsonObjects(
            "Download activity. SynchronizationItem=[{Item}]. Online Activity=[{BmoActivityBpf}].",
            item.RelativePath, bmoActivityData);

        if (bmoActivityData.SasUri is null)
        {
            throw new InvalidOperationException("BmoActivityBpf Sas Uri is null!");
        }

        await bmoApiClient.DownloadFile(bmoActivityData.SasUri, newLocalPath, item.OnlineLastModified).ConfigureAwait(false);
        storeUpdater.MarkDownloadApplied(item);
    }

    private void SolveConflict(SynchronizationItem item, SyncPlan syncPlan)
    {
        ArgumentNullException.ThrowIfNull(item.RelativePath, nameof(item.RelativePath));

        // The conflict is recorded before the user flow starts, so the mark is set even if the
        // callback later fails.
        storeUpdater.MarkConflict(item);

        var deletedOnline = syncPlan == SyncPlan.DeletedConflict;
        // For a DeletedConflict there is no online version, so DeletedOnline is true and
        // OnlineLastUpdated is null, while other conflicts carry both timestamps.
        var conflictDescription = new ConflictDescription
        {
            FilePath = AbsUserPath(item.RelativePath),
            DeletedOnline = deletedOnline,
            LocalLastUpdated = item.LocalLastModified,
            OnlineLastUpdated = deletedOnline ? null : item.OnlineLastModified
        };

        // Started without awaiting, so the pass goes on to the next item without waiting for the
        // callback's result.
        jsCallbackService.RunCallback<string>("triggerConflictResolutionFlow", conflictDescription).FireAndForget(logger);
    }
}
