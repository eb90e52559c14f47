/*
 * Plain data holder pairing a filter name with the file extensions it covers.
 */
namespace PelteMex.Rubicon.Rubicon
{
    public class QueryFileServiceFilter
    {
        public string Name { get; set; }
        public string[] Extensions { get; set; }
    }
}
