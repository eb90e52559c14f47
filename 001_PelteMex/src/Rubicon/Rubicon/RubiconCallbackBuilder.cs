/*
 * Holds one process-wide callback factory; Instance stays null until SetInstance is called, and
 * each later call replaces it.
 */
namespace PelteMex.Rubicon.Rubicon
{
    public static class RubiconCallbackBuilder
    {
        public static IRubiconCallbackFactory Instance { get; private set; }

        public static void SetInstance(IRubiconCallbackFactory factory)
        {
            Instance = factory;
        }
    }
}
