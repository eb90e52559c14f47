/*
 * Plain options bag for a file query dialog, holding its title, starting path, filters, original
 * file and dialog type.
 */
namespace PelteMex.Rubicon.Rubicon
{
    public class QueryFileServiceOptions
    {
        public string Title { get; set; }
        public string DefaultPath { get; set; }
        public QueryFileServiceFilter[] Filters { get; set; }
        public string OriginalFile { get; set; }
        public QueryFileServiceType DialogType { get; set; }
    }
}
