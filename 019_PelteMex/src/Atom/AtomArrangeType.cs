namespace PelteMex.Atom
{
	/// <summary>
	/// AtomArrangeType specifies how child atoms should be laid out within their parent Atom.
	/// </summary>
	public enum AtomArrangeType
	{
		/// <summary>
		/// Children placed side by side.
		/// </summary>
		Row,
		Column
	}

}
