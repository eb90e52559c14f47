/*
 * Describes one popup menu entry with a label, a type, optional accelerator text and nested
 * children. The constructors adapt commands that take nothing, a point, or the item and a point
 * into one Command delegate, so callers invoke every item the same way.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PelteMex.Rubicon.Input.Menus
{
    public class PopupMenuItem
	{
		/// <summary>
		/// Each instance gets a new GUID string, so ids are unique and callers cannot set them.
		/// </summary>
		public string Id { get; } = Guid.NewGuid().ToString();
		public List<PopupMenuItem> Children { get; } = new List<PopupMenuItem>();

		/// <summary>
		/// Constructors without a command leave Command null, and PopupMenuHandler then skips the
		/// item when invoked.
		/// </summary>
		public PopupMenuItem(PopupMenuItemType type) { Type = type; }

		public PopupMenuItem(string label, PopupMenuItemType type)
		{
			Label = label;
			Type = type;
		}
		public PopupMenuItem(string label, Action command, PopupMenuItemType type = PopupMenuItemType.Normal)
		{
			Label = label;
			Command = (item, point) => command();
			Type = type;
		}

		public PopupMenuItem(string label, Action<Point> command, PopupMenuItemType type = PopupMenuItemType.Normal)
		{
			Label = label;
			Command = (item, point) => command(point);
			Type = type;
		}
		public PopupMenuItem(string label, Action<PopupMenuItem, Point> command, PopupMenuItemType type = PopupMenuItemType.Normal)
		{
			Label = label;
			Command = command;
			Type = type;
		}

		public PopupMenuItem(string label, Action command, string accelerator, PopupMenuItemType type = PopupMenuItemType.Normal)
		{
			Label = label;
			Command = (item, point) => command();
			Type = type;
			Accelerator = accelerator;
		}

		public PopupMenuItemType Type { get; set; } = PopupMenuItemType.Normal;
		public string Label { get; set; }
		public Action<PopupMenuItem, Point> Command { get; set; }
		public string Accelerator { get; set; }
	}
}
