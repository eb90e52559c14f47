/*
 * Event data pairing an atom identifier with a SmartSym, set after construction.
 */
using System;


namespace PelteMex.Atom
{
	public class SymbolWindowEventArgs : EventArgs
	{
		public string atomId { get; set; }
		public SmartSym smartSym { get; set; }
		public SymbolWindowEventArgs() { }
	}
}
