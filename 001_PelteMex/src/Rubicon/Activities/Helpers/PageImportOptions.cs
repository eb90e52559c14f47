/*
 * Import options; ProjectImporter falls back to defaults when the ids or name are null.
 */
namespace PelteMex.Rubicon.Activities.Helpers;

public class PageImportOptions
{
	public string FromFileName { get; set; }

	public int? FromPageId { get; set; }

	public int? ToProjectId { get; set; }

	public string NewPageName { get; set; }
}
