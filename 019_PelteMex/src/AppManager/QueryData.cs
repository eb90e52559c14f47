/*
 * Plain data holders pair a symbol reference or page id with a QueryResult, and carry the options
 * for saving a page. SavePageData starts OverPageID and ProjectID at -1.
 */
using PelteMex.Atom;
using PelteMex.LWData;

namespace PelteMex.AppManager
{
	public class QuerySymbolResult
	{
		public SymbolReference SymbolRef { get; set; }
		public QueryResult Result { get; set; }
	}

	public class QueryPageResult
	{
		public int PageId { get; set; }
		public QueryResult Result { get; set; }
	}

	public class SavePageData
	{
		public string PageName { get; set; }
		public bool OverWrite { get; set; }
		public int OverPageID { get; set; }
		public bool IsTemplate { get; set; }
		public string[] TagList { get; set; }
		public int ProjectID { get; set; }

		public SavePageData()
		{
			OverPageID = -1;
			ProjectID = -1;
		}
	}

	public class NewPageData
	{
	}
}
