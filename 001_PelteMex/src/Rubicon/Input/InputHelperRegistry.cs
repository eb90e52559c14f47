/*
 * Registers one InputHelper with ScreenModelHelperFactory when Register is called.
 */
using PelteMex.Atom;

namespace PelteMex.Rubicon.Input;

internal static class InputHelperRegistry
{
    public static void Register()
    {
        ScreenModelHelperFactory.RegisterHelper(new InputHelper());
    }
}
