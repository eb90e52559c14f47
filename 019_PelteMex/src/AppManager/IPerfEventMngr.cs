/*
 * Passes performance events, given as XML text, to handlers that are added and removed at run
 * time.
 */
namespace PelteMex.AppManager
{
    public interface IPerfEventMngr
    {
        void AddHandler(IPerfEventHandler handler);
        void RemoveHandler(IPerfEventHandler handler);
        void SendEvent(string eventXml);
    }
}
