/*
 * Holds one shared, settable on-screen keyboard controller.
 */
namespace PelteMex.Rubicon.Input
{
    public class OnScreenKeyboardFactory
    {
        public static IOnScreenKeyboardController Instance { get; set; }
    }
}
