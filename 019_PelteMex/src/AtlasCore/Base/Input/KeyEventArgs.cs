/*
 * Carries a key event's key data, key code, modifiers and modifier flags as the caller gives them.
 * Handled is the only member a handler can set.
 */
using System;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;

namespace PelteMex.AtlasCore.Base.Input
{
	public class KeyEventArgs : EventArgs
	{
		public KeyEventArgs(Keys keyData,
			Keys keyCode,
			Keys modifiers,
			int keyValue,
			bool control,
			bool alt,
			bool shift)
		{
			KeyData = keyData;
			KeyCode = keyCode;
			Modifiers = modifiers;
			KeyValue = keyValue;
			// The Alt, Control and Shift flags are stored as given, not worked out from keyData or
			// modifiers.
			Alt = alt;
			Control = control;
			Shift = shift;
		}

		public bool Alt { get; }
		public bool Control { get; }

		public bool Handled { get; set; }
		public Keys KeyCode { get; }

		public int KeyValue { get; }

		public Keys KeyData { get; }
		public Keys Modifiers { get; }
		public virtual bool Shift { get; }
	}
}
