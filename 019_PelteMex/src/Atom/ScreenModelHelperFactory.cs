/*
 * Holds one shared screen model helper. Create returns the helper that was last registered, gives
 * the same instance to every caller, and returns null until RegisterHelper is called.
 */
namespace PelteMex.Atom
{
    public static class ScreenModelHelperFactory
    {
        #region Fields

        private static IScreenModelHelper _Helper = null;

        #endregion

        #region Public Methods

        public static void RegisterHelper(IScreenModelHelper helper)
        {
            _Helper = helper;
        }

        public static IScreenModelHelper Create()
        {
            return _Helper;
        }

        #endregion
    }
}
