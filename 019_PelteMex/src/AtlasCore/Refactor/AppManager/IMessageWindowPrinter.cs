/*
 * Prints a message window asynchronously; callers await the returned task.
 */
using System.Threading.Tasks;
using PelteMex.Atom;

namespace AtlasCore.Refactor.AppManager
{
    public interface IMessageWindowPrinter
    {
        Task Print(MessageWindow messageWindow);
    }
}
