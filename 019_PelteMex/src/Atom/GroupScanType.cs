namespace PelteMex.Atom
{
	/// <summary>
	/// most commonly, group scanning scan's through linear arrays of atoms.  However, scanning through groups that do not lend themselves to a simple linear scan require non LINEAR scanning types.
	/// 
	/// For example, to scan through an nested pie chart, things get a bit complicated.  The main wedge represents all cars.  It either selects "All Cars", or selects "Shopping Cars", or "Carts".  Also,
	/// scanning may involve passing thru containers that do not select themselves but instead go directly to their children.  Custom group scanning types allow this behavior to occur.
	/// </summary>

	public enum GroupScanType
	{
		/// <summary>
		/// Default is the linear scan; PassThrough goes straight to a container's children.
		/// </summary>
		Default = 0,
		Custom,
		PassThrough,
		AlwaysScan
	}
}
