/*
 * Sound recording dialog: set the duration and stop-button visibility, show it at an offset from
 * an atom, then read the audio bytes.
 */
using System.Drawing;
using System.Threading.Tasks;
using PelteMex.Core;
using PelteMex.Interfaces;

namespace PelteMex.Atom;

public interface IRecordSoundDialog : IAtomSystemDialog
{
	void InitializeDialog(double totalSeconds, bool hideStopButton);
	Task<DialogReturn> ShowDialog(Atom target, Point offset, HorizontalJust horizontalJust, VerticalJust verticalJust);

	byte[] AudioBuffer { get; }
}
