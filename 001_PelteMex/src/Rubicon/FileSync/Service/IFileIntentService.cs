using System.Threading.Tasks;
using PelteMex.Rubicon.FileSync.Models;

namespace PelteMex.Rubicon.FileSync.Service;

/// <summary>
/// The only BMO mutating funnel (§5.1): begins an interlock, guards against a fatherless
/// UPDATE_FILE folder, submits, and confirms with optimistic absolute-expected-revision CAS.
/// </summary>
public interface IFileIntentService
{
	/// <summary>
	/// Await the result and read its status, since a failure leaves the store untouched.
	/// </summary>
	Task<FileIntentResult> SubmitIntent(FileIntent intent);

	/// <summary>Clears the intent-side interlock/guard state (invoked on session start and end).</summary>
	void Cleanup();
}
