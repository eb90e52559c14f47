/*
 * Immutable records for an activity item and for a response wrapping an array of them. Record
 * equality compares property values, and init-only properties can only be assigned during
 * construction.
 */
namespace PelteMex.Rubicon.Bmo.Api.Model;

public record BmoActivity
{
    public int Id { get; init; }
    public string Name { get; init; }
    public DateTime LastUpdated { get; init; }
    public int ParentFolderId { get; init; }
    public string OriginalFileName { get; init; }
    public string ActivityType { get; init; }
    public string ContentRevision { get; init; }
    public string ThumbnailUrl { get; init; }
    public string Extension { get; init; }
    public int UserId { get; init; }
    public bool Processing { get; init; }
    public bool Editable { get; init; }
    public string RelativePath { get; init; }
}

/// <summary>
/// Activities is required, so every object initializer must set it, though its setter still allows
/// reassignment later.
/// </summary>
public record BmoActivitiesResponse
{
    public required BmoActivity[] Activities { get; set; }
}
