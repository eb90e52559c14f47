/*
 * Carries the server's progress report for an uploaded activity file.
 */
using System.Text.Json.Serialization;

namespace PelteMex.Rubicon.Bmo.Api.Model;

public class ActivityUploadStatusResponse
{
    public required string FileId { get; set; }
    public required string Task { get; set; }
    public string Message { get; set; }
    public required string Value { get; set; }

    /// <summary>
    /// True only at the Convert step with Value "100" and no error; Task "Convert" with Value "99"
    /// gives false.
    /// </summary>
    public bool IsCompleted => (Task == "Convert" && Value == "100" && !Error);

    public bool Error { get; set; }
    public string ErrorCode { get; set; }
    public bool? Retryable { get; set; }
    public string ActivityId { get; set; }
}
