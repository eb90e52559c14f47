/*
 * Shows a popup menu at a given point through one method.
 */
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Input.Menus;

namespace PelteMex.Rubicon.Rubicon;

public interface IPopupMenuService
{
    void ShowPopupMenu(PopupMenu menu, AtomPoint location);
}
