/*
 * Credentials sent for a student login: user name, encrypted password and institution id.
 */
namespace PelteMex.Rubicon.Rubicon
{
    public class StudentLoginParams
    {
        public string UserName { get; set; }
        public string EncryptedPassword { get; set; }
        public string InstitutionId { get; set; }
    }
}
