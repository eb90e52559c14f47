/*
 * Completes every print request at once without printing anything or touching the print manager.
 */
namespace PelteMex.Rubicon.Printing;

public class NullAtomPrintService : IAtomPrintService
{
    public Task PrintAsync(IAtomPrintManager printManager, string title, PrintPageScaling printPageScaling, bool landscape)
    {
        return Task.CompletedTask;
    }
}
