namespace PelteMex.Atom
{
	/// <summary>
	/// Atom that can be used as a place holder until an atom strain is loaded.
	/// It won't receive or send events and has no visual appearance.
	/// </summary>
	public class PlaceholderAtom : AtomOpen
	{
		/// <summary>
		/// Reports no script events, so this atom never takes part in event handling.
		/// </summary>
		public override ScriptEventType SupportedEventTypes
		{
	    	get { return ScriptEventType.None; }
		}
		
		public PlaceholderAtom(MainWindow mainWindow)
            : base(mainWindow)
		{
			// Movable and Dynamic only; no other capabilities are granted.
			Capabilities = Capability.Movable | Capability.Dynamic;
		}
		
		
	}
}
