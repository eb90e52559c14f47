/*
 * Sends each performance event string to every registered handler in list order. The list is
 * copied from the constructor's sequence and can then grow or shrink; PerfEventLogger receives
 * events and does nothing with them.
 */
using PelteMex.AppManager;
using System.Collections.Generic;
using System.Linq;

namespace PelteMex.Rubicon.AppManager;

public class PerfEventMngr : IPerfEventMngr
{
    private readonly List<IPerfEventHandler> _handlers;

    public PerfEventMngr(IEnumerable<IPerfEventHandler> handlers)
    {
        _handlers = handlers.ToList();
    }

    public void AddHandler(IPerfEventHandler handler)
    {
        _handlers.Add(handler);
    }

    public void RemoveHandler(IPerfEventHandler handler)
    {
        // List.Remove drops only the first matching entry.
        _handlers.Remove(handler);
    }

    public void SendEvent(string eventXml)
    {
        foreach (var handler in _handlers)
        {
            handler.HandleEvent(eventXml);
        }
    }
}

public class PerfEventLogger : IPerfEventHandler
{
    public override void HandleEvent(string eventXml)
    {

    }
}
