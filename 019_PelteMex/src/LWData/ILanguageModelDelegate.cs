/*
 * Finds the symbol references that best fit a word, using a media cache manager, and returns
 * symbol images or checks records by library symbol id, for symbolating text.
 */
using System.Collections.Generic;
using DataManager;
using PelteMex.Atom.Render;
using ProjectSys;

namespace PelteMex.LWData
{
	public interface ILanguageModelDelegate
	{
		List<SymbolReference> GetSymbolRefListForSymbolate( 
									string word, 
									SymbolReference additionalSymbolRef,
									MpsMediaCacheManager mediaCacheManager );
			
		SymbolReference GetBestSymbolRef(string word, MpsMediaCacheManager mediaCacheManager);
		/// <summary>
		/// Same lookup, also given which SymbolateWordType to symbolate and a list of words.
		/// </summary>
		SymbolReference GetBestSymbolRef(string word, SymbolateWordType wordsToSymbolate, List<string>wordList, 
										 MpsMediaCacheManager mediaCacheManager);

		IImage GetImage(string librarySymbolId, int index);
		IImage[] GetImages(string librarySymbolId);

		bool HasSymbolRecord(string librarySymbolId);
	}
}
