/*
 * Layout direction: horizontal or vertical.
 */
namespace AtlasCore.Base.RubiconRefactorInterfaces
{
    public enum Orientation
    {
        Horizontal,
        Vertical
    }
}
