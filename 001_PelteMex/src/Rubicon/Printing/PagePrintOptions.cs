/*
 * Settings for page printing and for an atom print request. A null PaperSize makes
 * PagePrintManager print each page whole instead of in tiles.
 */
namespace PelteMex.Rubicon.Printing
{
	public class PagePrintOptions
	{
        public float PrintScale { get; set; }
        public PrintSize PaperSize { get; set; }
        public PrintSize PreviewSize { get; set; }
        public PageOrientation PageOrientation { get; set; }
        public PrintPageScaling PrintPageScaling { get; set; }
    }
	
	public class AtomPrintOptions
	{
        public string title { get; set; }
        public object printManager { get; set; }
        public PrintPageScaling printPageScaling { get; set; }
        public PageOrientation orientation { get; set; }
        public bool hasFixedContentSizes { get; set; }
    }
}
