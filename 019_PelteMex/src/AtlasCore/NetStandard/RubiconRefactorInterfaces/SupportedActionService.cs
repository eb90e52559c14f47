namespace PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces
{
	public class SupportedActionService
	{
		/// <summary>
		/// Null until SetInstance is called; with none set, every action counts as supported.
		/// </summary>
		public static ISupportedActionService Instance { get; private set; }

		public static void SetInstance(ISupportedActionService supportedActionService)
		{
			Instance = supportedActionService;
		}
	}
}
