using System.Collections.Generic;
using PelteMex.LWData;

namespace PelteMex.LWData
{
	/// <summary>Determines if a piece of text is a match for the search being conducted.</summary>
	public delegate bool IsSearchMatchDelegate(string text, SearchEntry searchEntry);

	/// <summary>Scores how well a piece of text matches a search term.</summary>
	public delegate float ScoreTextDelegate(string text, string literalText, string searchTerm, string literalSearchTerm);

	/// <summary>Marks the class as an object that can be searched for matching items.</summary>
	public interface ISearchable
	{
		/// <summary>The type of object that can be found in GetMatches(). The TagRefType members
		/// are used to match other objects to us.</summary>
		TagRefType GetTagRefType();
		/// <summary>Get our root directory so we can report it as the parent to objects we find in GetMatchs().
		/// Will be a type like SymbolFolder that derived from LWFolder.</summary>
		object GetRootDirectory();
		/// <summary>Search within ourselves for possible matches.</summary>
		/// <param name="resultList">The list whcih contains the matching entries.</param>
		/// <param name="searchEntry">Info about the search being conducted. e.g. the search text.</param>
		/// <param name="isSearchMatch">Callback to determine if a piece of text within us is a match.</param>
		void GetMatches(List<SearchResult> resultList, SearchEntry searchEntry, IsSearchMatchDelegate isSearchMatch, 
					    ScoreTextDelegate scoreText, System.Comparison<SearchResult> compareResults);
		/// <summary>Including all super classes, this was my first attempt to hunt down names of directories that match a search criteria, usually a tag set.
		/// It reports a directory even if none of its items match the criteria (the tag or text) because the user would expect that.
		/// It's not working so good for folders since now their hierarchical name has to match. Folders are still used for
		/// some purposes where we need to find and refer only to the indidividual items within the directory so it's not deleted.
		/// I'm doing that functionality elsewhere.
		/// </summary>
		void GetDirectories(List<SearchResult> resultList, object startDir, bool getFiles, bool recurseFiles, System.Comparison<SearchResult> compareResults);
	}
}
