namespace PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces
{
	public class SupportedActionService
	{
		/// <summary>
		/// The setter is private and nothing in this class assigns it, so Instance reads null here.
		/// </summary>
		public static ISupportedActionService Instance { get; private set; }
	}
}
