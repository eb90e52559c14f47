/*
 * Carries a typed character, which handlers may replace through the setter.
 */
using System;

namespace PelteMex.AtlasCore.Base.Input
{
	public class KeyPressEventArgs : EventArgs
	{
		public KeyPressEventArgs(char keyChar)
		{
			KeyChar = keyChar;
		}

		public char KeyChar { get; set; }
	}
}
