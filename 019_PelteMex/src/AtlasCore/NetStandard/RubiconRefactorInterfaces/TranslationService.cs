/*
 * Holds the global translation service; Instance stays null until SetInstance, and later calls
 * replace it.
 */
namespace PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces
{
	public static class TranslationService
	{
		public static ITranslationService Instance { get; private set; }

		public static void SetInstance(ITranslationService translationService)
		{
			Instance = translationService;
		}
	}
}
