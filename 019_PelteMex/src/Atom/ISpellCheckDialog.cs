/*
 * Spell-check dialog given windows, the misspelt word and sentence, display options and a list of
 * suggestions.
 */
using System.Collections.Generic;
using PelteMex.Interfaces;

namespace PelteMex.Atom;

public interface ISpellCheckDialog : IAtomSystemDialog
{
	

	void InitializeDialog(MainWindow targetMainWnd, MessageWindow msgWnd, string badWord, string badSentence, bool showStop, bool suppressSyms, List<string> suggestions);
}
