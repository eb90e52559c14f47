/*
 * Item sync states; Upload shares Uploaded's value, and any use of it is a compile error.
 */
using System;

namespace PelteMex.Rubicon.FileSync.Models;

public enum SynchronizationStatus
{
	Default,
	Synced,
	Uploaded,

	[Obsolete("Replaced by Uploaded", true)]
	Upload = Uploaded,

	Download,
	Downloaded,
	Conflict,
	Processing,
	MovedOnline,
	PendingDelete,
	PendingMove,
	Rejected
}
