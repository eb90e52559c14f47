namespace PelteMex.Rubicon.Activities.Helpers;

/// <summary>
/// This holds the input settings for importing an activity.
/// </summary>
public class ActivityImportOptions
{
    /// <summary>
    /// Full file path of the activity.
    /// </summary>
    public string FromFileName { get; set; }

    /// <summary>
    /// Name of the new/imported activity.
    /// </summary>
    public string NewActivityName { get; set; }

    /// <summary>
    /// For internal use only.
    /// </summary>
    public int? ToProjectId { get; set; }
}
