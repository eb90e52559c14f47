/*
 * Contract pairing a compaction check with the compaction itself.
 */
namespace PelteMex.Rubicon.Activities.Helpers;

public interface IActivityCompactor
{
	bool ShouldCompact();

	void CompactFile();
}
