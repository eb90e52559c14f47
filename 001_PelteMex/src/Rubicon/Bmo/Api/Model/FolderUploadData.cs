/*
 * Folder fields. ToDictionary turns them into string pairs, using an empty Name when it is null
 * and ParentId as its number text.
 */
namespace PelteMex.Rubicon.Bmo.Api.Model;

public record FolderUploadData
{
    public string? Name { get; set; }
    public int ParentId { get; set; }

    public Dictionary<string, string> ToDictionary() =>
        new() { ["Name"] = Name ?? "", ["ParentId"] = $"{ParentId}" };
}
