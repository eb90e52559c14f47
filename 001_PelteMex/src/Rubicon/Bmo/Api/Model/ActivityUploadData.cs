/*
 * Holds the form fields sent with an activity file upload and turns them into name/value strings
 * for the multipart request.
 */
using System;
using System.Collections.Generic;

namespace PelteMex.Rubicon.Bmo.Api.Model;
/// <summary>
/// Has to match BmoActivitySaveMultipartForm from BMO Web.
/// </summary>
public record ActivityUploadData
{
    private const string FileSyncUploadVersion = "8";

    public string Version { get; set; } = FileSyncUploadVersion;
    public int ClientId { get; set; }
    public string ActivityName { get; set; }
    public DateTime UpdateTime { get; set; }
    public int BmoId { get; set; }
    public int FolderId { get; set; }


    public Dictionary<string, string> ToDictionary()
    {
        // UpdateTime is written as the current culture's default DateTime text, and a null
        // ActivityName is sent as an empty string.
        return new() {
            ["Version"] = Version,
            ["ClientId"] = $"{ClientId}",
            ["ActivityName"] = ActivityName ?? "",
            ["UpdateTime"] = $"{UpdateTime}",
            ["BmoId"] = $"{BmoId}",
            ["FolderId"] = $"{FolderId}",
        };
    }
}
