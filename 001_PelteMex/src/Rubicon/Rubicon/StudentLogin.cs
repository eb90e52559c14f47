/*
 * Login result that adds a success flag, expiry, session and id to the login parameters.
 */
namespace PelteMex.Rubicon.Rubicon
{
    public class StudentLogin : StudentLoginParams
    {
        public bool LoginSuccessful { get; set; }
        public string ExpirationDate { get; set; }
        public string SessionId { get; set; }
        public string Id { get; set; }
    }
}
