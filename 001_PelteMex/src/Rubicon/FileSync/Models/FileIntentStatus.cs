namespace PelteMex.Rubicon.FileSync.Models;

/// <summary>Outcome of submitting a file intent (§4.10, plus local folder-id states for §4.1).</summary>
public enum FileIntentStatus
{
	/// <summary>The operation was accepted by BMO (202/200/404-idempotent/FILE_NOT_FOUND).</summary>
	Succeeded,

	/// <summary>The operation failed; the store was left untouched so it can be retried.</summary>
	Failed,

	/// <summary>A server-side conflict that may need local remediation.</summary>
	Conflict
}
