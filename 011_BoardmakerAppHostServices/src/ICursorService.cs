/*
 * Contract for hiding and showing the pointer cursor.
 */
namespace Boardmaker.AppHostServices
{
    public interface ICursorService
    {
        void HideCursor();
        void ShowCursor();
    }
}
