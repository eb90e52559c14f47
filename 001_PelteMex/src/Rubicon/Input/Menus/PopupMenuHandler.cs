/*
 * Runs popup menu commands by id: InvokeCommand searches the item tree and calls the matching
 * item's command with that item and the menu's location.
 */
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Rubicon;
using System.Collections.Generic;
using System.Drawing;
using System;

namespace PelteMex.Rubicon.Input.Menus
{
	[RubiconObjectProxyable]
	public class PopupMenuHandler
	{
		public const string MenuClosedCommandId = "__MENU_CLOSED__";

		private readonly AtomPoint _menuLocation;
		private PopupMenu _menu;

		public PopupMenuHandler(PopupMenu menu, AtomPoint menuLocation)
		{
			_menu = menu;
			_menuLocation = menuLocation;
		}

		public void InvokeCommand(string commandId)
		{
			if (_menu == null)
			{
				return;
			}

			var item = FindItem(_menu.Items, commandId);
			item?.Command?.Invoke(item, (Point)_menuLocation);

			// Every PopupMenuItem id is a GUID string, so the closed id finds no item and only
			// drops the menu; after that, each call returns at once.
			if (commandId == MenuClosedCommandId)
			{
				_menu = null;
			}
		}

		private PopupMenuItem FindItem(IEnumerable<PopupMenuItem> items, string commandId)
		{
			if (items == null)
			{
				return null;
			}

			foreach (var item in items)
			{
				// The search is depth-first and case-insensitive: a parent is checked before its
				// children, and the first match wins.
				if (item.Id.Equals(commandId, StringComparison.OrdinalIgnoreCase))
				{
					return item;
				}

				var child = FindItem(item.Children, commandId);
				if (child != null)
				{
					return child;
				}
			}
			return null;
		}
	}
}
