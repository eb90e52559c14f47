using System.Threading.Tasks;

namespace PelteMex.Rubicon.Printing;

/// <summary>
/// Prints from a print manager on a separate thread. The page scaling and orientation are chosen
/// per job.
/// </summary>
public interface IAtomPrintService
{
	/// <summary>
	/// Given a PrintManager, it will take that managers content and print it.
	/// It will load the pages on a separate thread and use PrintDocument PrintPage to 
	/// draw to the printer.
	/// </summary>
	/// <param name="title">Title to display in "print status"</param>
	/// <param name="printManager">All relative information for what to print</param>
	/// <param name="printPageScaling">selected page scaling</param>
	/// <param name="landscape">print portrait or landscape</param>
	Task PrintAsync(IAtomPrintManager printManager, string title, PrintPageScaling printPageScaling, bool landscape);
}
