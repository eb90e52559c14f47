/*
 * Identifies the session's user by BMO ID, SSO ID and email.
 */
namespace PelteMex.Rubicon.Bmo.Session;

public record BmoSessionUser
{
    public int BmoId { get; set; }
    public string SsoId { get; set; }
    public string Email { get; set; }
}
