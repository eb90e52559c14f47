/*
 * Holds one process-wide event factory; Instance stays null until SetInstance is called, and each
 * call replaces it.
 */
namespace PelteMex.Rubicon.Rubicon
{
    public static class RubiconEventBuilder
    {
        public static IRubiconEventFactory Instance { get; private set; }

        public static void SetInstance(IRubiconEventFactory factory)
        {
            Instance = factory;
        }
    }
}
