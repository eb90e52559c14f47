using System.Collections.Generic;
using System.Threading.Tasks;
using PelteMex.Atom;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Printing;

[RubiconObjectProxyable]
public interface IAtomPrintManager
{
	Task<IEnumerable<PrintPageInfo>> GetPrintablePages(PrintSize pageSize);
	Task<IEnumerable<AtomSizeInfo>> GetPageAtomSizes(IEnumerable<string> pageIds);
	Task<IEnumerable<AtomSizeInfo>> GetAllPageSizesLive();
	Task<IEnumerable<AtomSizeInfo>> GetPageSizesLive(IEnumerable<string> pageIds);
	
	/// <summary>
	/// Mode defaults to Normal.
	/// </summary>
	IPagePrintDataGenerator GetPrintDataGenerator(PagePrintOptions options, ApplicationMode mode = ApplicationMode.Use);

	/// <summary>
	/// Loads all pages in the PagePrintOptions object
	/// and returns a list of PrintPageRenderData that
	/// can be used to draw.
	/// </summary>
	/// <param name="options"> options</param>
	/// <param name="mode"> requested application mode </param>
	/// <returns> Returns a list of PrintPageRenderData</returns>
	Task<IEnumerable<PrintPageRenderData>> PrintAllPages(PagePrintOptions options, ApplicationMode mode = ApplicationMode.Use);

	/// <summary>Probes each page for boardmaker/editor content; called once before printing.</summary>
	Task<IEnumerable<PrintPageSizeInfo>> GetPageOutputSizes(IEnumerable<AtomSizeInfo> pages, PagePrintOptions options);

	/// <summary>False when any page still reports unres_content or mixes relative and fixed sizing; gates the size study.</summary>
	bool HasFixedContentSizes();

	/// <summary>
	/// Stops print tasks that are still running.
	/// </summary>
	void CancelPrintTasks();
}
