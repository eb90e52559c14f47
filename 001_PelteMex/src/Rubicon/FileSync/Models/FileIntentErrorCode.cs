namespace PelteMex.Rubicon.FileSync.Models;

/// <summary>
/// Why an intent did not succeed. Drives whether the caller touches the store:
/// conflicts may need local remediation, everything else must leave the store untouched.
/// </summary>
public enum FileIntentErrorCode
{
	/// <summary>No online session -> QUEUED_OFFLINE, store untouched.</summary>
	Offline,

	/// <summary>Transport failure after retries -> FAILED_RETRYABLE, store untouched.</summary>
	Transient,

	/// <summary>Endpoint/entity not found (e.g. mirror endpoint missing) -> NEEDS_REPAIR unless repaired.</summary>
	NotFound,

	/// <summary>Server-side move/name conflict.</summary>
	Conflict,

	/// <summary>Legacy permission refusal.</summary>
	PermissionDenied,

	/// <summary>Locally-controllable validation failure.</summary>
	Validation,

	/// <summary>Anything else.</summary>
	Unknown
}
