/*
 * Eye-gaze helper set up through Initialize. Its calls add or remove regions for each screen item
 * and report switch presses, releases and updates.
 */
using PelteMex.Core;
using PelteMex.LWData;

namespace PelteMex.Atom;

public interface IGazeInteractionHelper
{
	void Initialize(InputMethodGazeInteraction inputMethod, UserSettings settings);

	bool EyeTrackingAvailable { get; }
	void Reset();
	void ClearAll();
	void AddRegionForItem(IScreenModelItem item);
	void RemoveRegionForItem(IScreenModelItem item);

	void SwitchPressed();

	void SwitchReleased();
	
	void Update();
}
