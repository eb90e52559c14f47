/*
 * Sends student login parameters to the JavaScript "studentAuthenticationService" callback and
 * returns its StudentLogin reply as a task.
 */
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Mobile.Services;

public class StudentAuthenticationService : IStudentAuthenticationService
{
    public Task<StudentLogin> MakeStudentLoginRequest(StudentLoginParams loginParams)
    {
        return JsCallbackContext.RunAsyncCallback<StudentLogin>(
                "studentAuthenticationService",
                loginParams);
    }
}
