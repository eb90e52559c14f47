using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace PelteMex.Rubicon.FileSync.Models;

/// <summary>
/// Stable result contract for one intent. MVP 1 does not implement idempotency,
/// expected state checks, or replay reads yet; later slices fill those paths.
/// </summary>
public record FileIntentResult
{
    /// <summary>
    /// Overall status for this intent.
    /// </summary>
    required public FileIntentStatus Status { get; set; }

    /// <summary>
    /// Created or verified IDs returned for successful create/no-op operations.
    /// </summary>
    public FileIntentResultData? Result { get; set; }

    /// <summary>
    /// Stable error details for failed or rejected operations.
    /// </summary>
    public FileIntentError? Error { get; set; }
}

/// <summary>Successful result details</summary>
public record FileIntentResultData
{
    /// <summary>CreateFolder successful result folder ID</summary>
    public int? FolderId { get; set; }

    /// <summary>CreateFile successful result activity ID</summary>
    public int? ActivityId { get; set; }
}

/// <summary>Result error details</summary>
public record FileIntentError
{
    /// <summary>Error code</summary>
    required public FileIntentErrorCode Code { get; set; }

    /// <summary>Error message</summary>
    public string? Message { get; set; }

    /// <summary>Should the caller retry</summary>
    public bool Retryable { get; set; }
}
