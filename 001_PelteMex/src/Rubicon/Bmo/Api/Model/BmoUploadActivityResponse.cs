/*
 * Non-record class; all four string properties are required in any object initializer.
 */
namespace PelteMex.Rubicon.Bmo.Api.Model;

public class BmoUploadActivityResponse
{
    public required string FileName { get; set; }
    public required string ActivityName { get; set; }
    public required string FileId { get; set; }
    public required string ContentRevision { get; set; }
}
