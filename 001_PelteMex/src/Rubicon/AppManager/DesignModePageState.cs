/*
 * Carries a page's optional design-mode zoom, which is null when none is set.
 */
namespace PelteMex.Rubicon.AppManager
{
    public class DesignModePageState
    {
        public float? Zoom { get; set; }
    }
}
