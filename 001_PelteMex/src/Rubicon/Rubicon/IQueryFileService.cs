/*
 * Queries for a file with options and returns a string; the enum names open, save and folder
 * kinds.
 */
namespace PelteMex.Rubicon.Rubicon;

public enum QueryFileServiceType
{
    Open,
    Save,
    SelectFolder
}

public interface IQueryFileService
{
    Task<string> QueryFile(QueryFileServiceOptions options);
}
