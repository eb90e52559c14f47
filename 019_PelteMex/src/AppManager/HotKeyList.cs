/*
 * Maps key combinations and system buttons to hot key entries, each pairing a key code and
 * modifier mask with a SysButton; the list searches them in insertion order and returns the first
 * match or null.
 */
using PelteMex.Atom;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;

namespace PelteMex.AppManager
{
	public class HotKey
	{
		public Keys KeyCode;
		public Keys Modifiers;
		public SysButton SysBtn;

		public HotKey(Keys keyCode, Keys modifiers, SysButton sysBtn)
		{
			KeyCode = keyCode;
			Modifiers = modifiers;
			SysBtn = sysBtn;
		}
	}
	public class HotKeyList : System.Collections.Generic.List<HotKey>
	{
		public HotKey Find(Keys keyCode, Keys modifiers)
		{
			for (int i = 0; i < this.Count; i++)
			{
				HotKey hotKey = this[i];
				// Every modifier bit of the entry must be present in the given modifiers, but
				// extra bits are allowed, so an entry registered for Ctrl also matches Ctrl+Shift.
				if (keyCode == hotKey.KeyCode && (modifiers & hotKey.Modifiers) == hotKey.Modifiers)
				{
					return hotKey;
				}
			}
			return null;
		}

		public HotKey Find(SysButton sysBtn)
		{
			for (int i = 0; i < this.Count; i++)
			{
				HotKey hotKey = this[i];
				if (sysBtn == hotKey.SysBtn)
				{
					return hotKey;
				}
			}
			return null;
		}
	}
}
