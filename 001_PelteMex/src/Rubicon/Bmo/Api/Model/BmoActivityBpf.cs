/*
 * Mutable record holding a status snapshot with progress, message, URI and timestamp.
 */
namespace PelteMex.Rubicon.Bmo.Api.Model;

public record class BmoActivityBpf
{
    public string Status { get; set; }

    public double Progress { get; set; }
    public string StatusMessage { get; set; }
    public string SasUri { get; set; }

    public DateTime StatusTimeUtc { get; set; }
}
