namespace PelteMex.Rubicon.Input;

/// <summary>
/// Carries the identity + payload of a media item being dragged within the
/// Rubicon app.
/// </summary>
public class DragItem
{
    public string Id { get; set; }
    public string Type { get; set; }
    public string Name { get; set; }
    public string Source { get; set; }

    /// <summary>
    /// File contents carried with the drag payload.
    /// </summary>
    public byte[] Data { get; set; }

    public string Url { get; set; }
    public string ThumbnailUrl { get; set; }
}
