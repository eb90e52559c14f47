/*
 * Popup menu item kinds, with explicit values 0 through 4.
 */
namespace PelteMex.Rubicon.Input.Menus
{
    public enum PopupMenuItemType
    {
        Normal = 0,
        Separator = 1,
        SubMenu = 2,
        Checkbox = 3,
        Radio = 4,
    }
}
