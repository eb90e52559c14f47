
/*
 * Holds one shared gaze helper for the process: RegisterHelper replaces it, and Create returns
 * that same instance, which is a null-object helper until something is registered.
 */
namespace PelteMex.Atom
{
    public static class GazeInteractionHelperFactory
    {
        static private IGazeInteractionHelper _Helper = new NullGazeInteractionHelper();

        public static void RegisterHelper(IGazeInteractionHelper helper)
        {
            _Helper = helper;
        }

        public static IGazeInteractionHelper Create()
        {
            return _Helper;
        }
    }
}
