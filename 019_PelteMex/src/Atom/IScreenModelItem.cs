using System.Drawing;

namespace PelteMex.Atom
{
	/// <summary>
	/// Selectable area on screen mapped to an atom.
	/// </summary>
	public interface IScreenModelItem
	{
		string AudioCue { get; set; }
		Rectangle BoundingBox { get; set; }
		ScreenModelItemFlags Flags { get; set; }
		bool Highlighted { get; set; }
		bool Zoomed { get; set; }
		HighlightStyle HighlightStyle { get; set; }
		Color HighlightColor { get; set; }
		int Identifier { get; set; }
		string ExternalId { get; }
		Atom TargetAtom { get; set; }
		/// <summary>
		/// Read-only mark for items added from outside.
		/// </summary>
		bool IsInjected { get; }
		int PendingSelectionPercentage { get; set; }


		// Two ways we select an IScreenModelItem:
		// 1. From CoreBoard (OnSelect directly)
		// 2. Pausing on an item (scanning, eye tracking, mouse gesture)
		void DoExternalSelection();
	}
}
