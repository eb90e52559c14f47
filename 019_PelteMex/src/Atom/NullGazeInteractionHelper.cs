/*
 * Implements IGazeInteractionHelper with no behaviour: it reports that eye tracking is
 * unavailable, and every method returns at once without doing anything.
 */
using PelteMex.LWData;

namespace PelteMex.Atom
{
    public class NullGazeInteractionHelper : IGazeInteractionHelper
    {
        public bool EyeTrackingAvailable
        {
            get {return false;}
        }

        public void AddRegionForItem(IScreenModelItem item) {}

        public void ClearAll() {}

        public void Initialize(InputMethodGazeInteraction inputMethod, UserSettings settings){}

        public void RemoveRegionForItem(IScreenModelItem item) {}

        public void Reset() {}

        public void SwitchPressed() {}

        public void SwitchReleased() {}

        public void Update() {}
    }
}
