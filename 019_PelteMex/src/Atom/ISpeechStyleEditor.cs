/*
 * Dialog that edits a SpeechStyle and exposes the current style.
 */
using PelteMex.Core;
using PelteMex.Interfaces;

namespace PelteMex.Atom;

public interface ISpeechStyleEditor : IAtomSystemDialog
{
	

	void InitializeDialog(SpeechStyle style);
	SpeechStyle CurrentStyle { get; }
}
