/*
 * Mutable user record with an integer BmoId and a separate string Id, plus name, email and an
 * enabled flag.
 */
namespace PelteMex.Rubicon.Bmo.Api.Model;

public record BmoUser
{
    public int BmoId { get; set; }
    public string Id { get; set; }
    public string UserName { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }

    public string Email { get; set; }

    public bool Enabled { get; set; }
}
