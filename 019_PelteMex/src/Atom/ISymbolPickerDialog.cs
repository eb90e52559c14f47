/*
 * Symbol search dialog built on a media cache manager; its result is a symbol id.
 */
using PelteMex.Interfaces;
using ProjectSys;

namespace PelteMex.Atom;

public interface ISymbolPickerDialog : IAtomSystemDialog
{
	string SelectedSymbolId { get; }
	void InitializeDialog(MpsMediaCacheManager cacheMngr, string title, string? initialSearch, bool bTouchToOpen, bool multiSelect, bool showNoneItem);
}
