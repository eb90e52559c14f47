using System.Collections.Generic;
using PelteMex.LWData;

namespace PelteMex.Interfaces
{
    /*********************************************************
	* interface IAtomSymbolatable
	*********************************************************/
    /// <summary>
    /// Interface for setting symbolate properties on a non-list atom.
    /// </summary>
    public interface IAtomSymbolatable
    {
        /// <summary>
        /// SymbolateHgt is the height reserved for the symbol, and SymbolateLoc places it above or
        /// below the text.
        /// </summary>
        int SymbolateHgt { get; set; }
        SymbolateLocation SymbolateLoc { get; set; }

        bool SymbolateAllSameWidth { get; set; }
        SymbolateWordType SymbolateWhat { get; set; }
        /// <summary>
        /// Used when SymbolateWhat is WordsOnList or WordsNotOnList.
        /// </summary>
        List<string> SymbolateWords { get; set; }
        SymbolateProperties SymbolateProps { get; set; }
    }
	/// <summary>
	/// Indicates a position relative to something else.
	/// </summary>
	public enum SymbolateLocation
	{
		/// <summary>
		/// OnTop is 0, so a default location is above the text.
		/// </summary>
		OnTop,
		OnBottom
	};
}
