/*
 * Ordered list of open pages, each wrapped in a PageListItem with its modal flag, previous focus,
 * offset and justification. Items are appended at the end, and lookups by page or page id scan
 * from the front and return the first match or null.
 */
using System.Drawing;
using System.Collections.Generic;
using PelteMex.Core;

namespace PelteMex.Atom
{
	/// <summary>
	/// Keep track of all of the open pages and whether they are modal or modeless
	/// </summary>
	public class PageList : System.Collections.Generic.List<PageListItem>
	{
		public PageListItem Add(Page page, bool modal, Atom prevFocus, Point offset, HorizontalJust hJust, VerticalJust vJust)
		{
			if (page == null)
				return null;
			
			base.Add( new PageListItem(page,modal,prevFocus,offset,hJust,vJust));
			
			// The item was just appended, so it is the last element.
			return this[Count-1];
		}

		public bool Contains(Page page)
		{
			return Find(page) != null;
		}
		
		public PageListItem Find(Page page)
		{
			for (int i = 0; i < Count; i++)
			{
				PageListItem pli = this[i];
				if (pli.Page == page)
				{
					return pli;
				}
			}
			return null;
		}
		
		public PageListItem Find(int pageID)
		{
			for (int i = 0; i < Count; i++)
			{
				PageListItem pli = this[i];
				if (pli.Page != null)
				{
					if (pli.Page.PageId == pageID)
						return pli;
				}
			}
			return null;
		}
		
		
	}
}
