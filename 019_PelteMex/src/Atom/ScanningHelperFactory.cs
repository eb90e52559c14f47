/*
 * Holds one shared scanning helper. Create returns the helper that was last registered, gives the
 * same instance to every caller, and returns null until a helper is registered.
 */
namespace PelteMex.Atom
{
    public static class ScanningHelperFactory
    {
        #region Fields

        private static IScanningHelper _Helper = null;

        #endregion

        #region Public Methods

        public static void RegisterHelper(IScanningHelper helper)
        {
            _Helper = helper;
        }

        public static IScanningHelper Create()
        {
            return _Helper;
        }

        #endregion
    }
}
