/*
 * Handles a drag item at a given drag stage, returning a bool asynchronously.
 */
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Input.DragHandlers
{
    public interface IDragItemHandler
    {
        Task<bool> ProcessDragItem(DragItem item, DragEventType eventType, DataObjectHelper dataObjectHelper);
    }
}
