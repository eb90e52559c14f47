/*
 * Dialog that picks one string from a titled list, with a settable font size.
 */
using System.Collections.Generic;
using PelteMex.Interfaces;

namespace PelteMex.Atom;

public interface IStringListPickerDialog : IAtomSystemDialog
{
	

	void SetListFontSize(int ptSz);
	void InitializeDialog(string title, List<string> items); 
	string CurrentValue { get; }
}
