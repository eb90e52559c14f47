namespace PelteMex.AtlasCore.Refactor.RubiconRefactorInterfaces
{
	/// <summary>
	/// How the interior of a closed path is filled, with the platform's fill mode values.
	/// </summary>
	public enum PathFillMode
	{
		Alternate = 0,
		Winding = 1
	}
}
