/*
 * Holds a popup menu's top-level items; submenus nest through each item's Children.
 */
using System.Collections.Generic;

namespace PelteMex.Rubicon.Input.Menus
{
	public class PopupMenu
	{
		public List<PopupMenuItem> Items { get; } = new List<PopupMenuItem>();
	}
}
