using System;
using System.Collections.Generic;

namespace PelteMex.Rubicon.Activities
{
    public class ActivityInfo
    {
        public required string Id { get; init; }
        public required string Name { get; init; }

        /// <summary>
        /// Typed as object, so callers must know the concrete id type.
        /// </summary>
        public required object FolderId { get; init; }

        public Dictionary<string, string>? Properties { get; set; }

        public string? ThumbnailUrl { get; set; }

        public required string LocalPath { get; init; }

        public required DateTime LastModified { get; init; }

        /// <summary>
        /// Null-valued optional fields mean the value is unknown, not false or absent.
        /// </summary>
        public InteractionType? InteractionType { get; set; }

        public bool? IsPerformanceEnabled { get; set; }

        /// <summary>
        /// OpenedSuccessfully indciates whether or not ActivityInfo has been opened successfully
        /// </summary>
        public bool OpenedSuccessfully { get; set; } = true;

        /// <summary>
        /// An opaque value that will change whenever the to-device revision of the activity has been updated
        /// </summary>
        public required string ContentRevision { get; init; }
    }
}
