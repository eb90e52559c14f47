using PelteMex.Rubicon.Bmo.Api.Model;
using PelteMex.Rubicon.FileSync.Models;

namespace PelteMex.Rubicon.FileSync.Service
{
    public static class FileSyncBmoMapProviderExtensions
    {
        /// <summary>
        /// Returns the current online BMO activity tracked by this file synchronization item.
        /// </summary>
        /// <remarks>
        /// Tracking is by id: the result is <c>CurrentBmoActivitiesById[ActivityId]</c>.
        /// A null <see cref="SynchronizationItem.ActivityId"/> or an id that is not listed in
        /// <c>CurrentBmoActivitiesById</c> throws <see cref="InvalidOperationException"/> with a
        /// diagnostic message that includes the item path.
        /// </remarks>
        public static BmoActivity GetTrackedBmoActivity(this IFileSyncBmoMapProvider mapProvider, SynchronizationItem item)
        {
            // The pattern both rejects null and unwraps the value, so activityId is non-null
            // below.
            if (item.ActivityId is not { } activityId)
            {
                throw new InvalidOperationException($"The item has no ActivityId. Path=[{item.RelativePath}].");
            }

            // Lookup is by id only. A renamed or moved activity still resolves, while a deleted
            // one throws.
            if (!mapProvider.CurrentBmoActivitiesById.TryGetValue(activityId, out var activity))
            {
                throw new InvalidOperationException(
                    $"The tracked activity is not listed online. ActivityId=[{activityId}] Path=[{item.RelativePath}].");
            }

            return activity;
        }
    }
}
