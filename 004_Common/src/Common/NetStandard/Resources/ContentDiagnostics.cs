using System;
using System.Collections.Generic;

namespace Common.NetStandard.Resources
{
    /// <summary>
    /// Summary of one content package as seen by diagnostics.
    /// </summary>
    public sealed record ContentUpdatePackageSummary
    {
        /// <summary>
        /// Defaults to empty rather than null, so consumers need not null check the text fields.
        /// </summary>
        public string Id { get; init; } = string.Empty;
        public string Kind { get; init; } = string.Empty;
        public long Revision { get; init; }
        public string Version { get; init; } = string.Empty;
    }

    /// <summary>
    /// Content diagnostics snapshot.
    /// </summary>
    public sealed record ContentDiagnosticsSnapshot
    {
        /// <summary>
        /// Null when that baseline version is not known.
        /// </summary>
        public string? BundledBaselineVersion { get; init; }
        public string? StateBaselineVersion { get; init; }
        /// <summary>
        /// Defaults to an empty shared array, never null.
        /// </summary>
        public IReadOnlyList<ContentUpdatePackageSummary> Packages { get; init; } = Array.Empty<ContentUpdatePackageSummary>();
    }

    /// <summary>
    /// User preference for content update behaviour.
    /// </summary>
    public sealed record ContentUpdatePreferences
    {
        /// <summary>
        /// Automatic downloads are on unless this is set to false.
        /// </summary>
        public bool AutomaticDownloadsEnabled { get; init; } = true;
    }
}
