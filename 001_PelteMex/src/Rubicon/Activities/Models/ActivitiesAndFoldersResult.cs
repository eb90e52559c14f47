using PelteMex.Rubicon.Bmo.Api.Model;
using PelteMex.Rubicon.FileSync.Models;

namespace PelteMex.Rubicon.Activities.Models;

/// <summary>
/// This is a result shape that returns folders and activities together.
/// </summary>
public record ActivitiesAndFoldersResult
{
    public required BmoFolder[] Folders { get; set; }
    public required ActivitySyncView[] Activities { get; set; }
}

/// <summary>
/// Activity paired with its sync state. <c>SyncStatus</c> is <c>null</c>
/// when the activity has <b>no</b> tracking row — e.g. cloud-only
/// activities that were never opened locally. Consumers that care about
/// that distinction check for null rather than Default; a non-null value
/// is the straightforward read.
/// </summary>
public record ActivitySyncView
{
    public required BmoActivity Activity { get; set; }
    /// <summary>
    /// Null means no tracking row exists, and it must not be treated as Default.
    /// </summary>
    public SynchronizationStatus? SyncStatus { get; set; }
}
