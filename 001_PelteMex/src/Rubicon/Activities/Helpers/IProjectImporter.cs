namespace PelteMex.Rubicon.Activities.Helpers;

/// <summary>
/// Both methods return ids, not page objects; when several pages are imported, only the first page
/// id comes back.
/// </summary>
public interface IProjectImporter
{
    /// <returns>Imported page id (first page, if multiple were imported)</returns>
    public int ImportActivity(ActivityImportOptions options);

    /// <returns>Imported display page id</returns>
    public int ImportPage(PageImportOptions options);
}
