namespace PelteMex.AtlasCore.Refactor.RubiconRefactorInterfaces
{
	/// <summary>
	/// The unit a size is given in, with the platform's graphics unit values.
	/// </summary>
	public enum AtomGraphicsUnit
	{
		World = 0,
		Display = 1,
		Pixel = 2,
		Point = 3,
		Inch = 4,
		Document = 5,
		Millimeter = 6
	}
}
