/*
 * Pairs a page id with a measured size, as returned by the page size queries.
 */
namespace PelteMex.Rubicon.Printing
{
	public class AtomSizeInfo
    {
        public string Id { get; set; }
        public PrintSize Size { get; set; }
    }
}
