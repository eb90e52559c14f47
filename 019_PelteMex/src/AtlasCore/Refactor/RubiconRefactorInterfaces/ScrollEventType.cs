/*
 * Scroll actions: small and large steps in each direction, thumb position and tracking, a jump to
 * the first or last position, and the end of a scroll.
 */
namespace AtlasCore.Refactor.RubiconRefactorInterfaces
{
    public enum ScrollEventType
    {
        SmallDecrement,
        SmallIncrement,
        LargeDecrement,
        LargeIncrement,
        ThumbPosition,
        ThumbTrack,
        First,
        Last,
        EndScroll
    }
}
