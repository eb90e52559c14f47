using System.Collections.Generic;

namespace PelteMex.Rubicon.Bmo.Api.Model;

public record ActivityMutationData
{
    public required string ActivityName { get; set; }
    public required string FileName { get; set; }
    /// <summary>
    /// The target folder ID. Set to <c>null</c> to omit <c>folderId</c> (e.g. rename-only).
    /// </summary>
    public int? FolderId { get; set; }

    public Dictionary<string, string> ToDictionary()
    {
        var dict = new Dictionary<string, string>
        {
            ["activityName"] = ActivityName,
            ["fileName"] = FileName,
        };
        if (FolderId is not null)
            dict["folderId"] = $"{FolderId.Value}";
        return dict;
    }
}
