/*
 * Holds one registered font-calculator type and builds a new instance of it on each Create call,
 * so Register must run before Create.
 */
namespace PelteMex.Atom.Render
{
    public static class FontCalculatorFactory
    {
        private static System.Type _fontCalculatorType;

        public static void Register<T>() where T : IFontCalculator
        {
            _fontCalculatorType = typeof(T);
        }

        public static IFontCalculator Create()
        {
            return (IFontCalculator)System.Activator.CreateInstance(_fontCalculatorType);
        }
    }
}
