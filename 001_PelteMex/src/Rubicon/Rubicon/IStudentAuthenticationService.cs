/*
 * Sends a student login request built from parameters and awaits the login result.
 */
namespace PelteMex.Rubicon.Rubicon
{
	public interface IStudentAuthenticationService
	{
		Task<StudentLogin> MakeStudentLoginRequest(StudentLoginParams loginParams);
	}
}
