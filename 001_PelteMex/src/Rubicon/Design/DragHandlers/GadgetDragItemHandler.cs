/*
 * Handles gadget drags in the design editor. It claims an item only if its type is
 * draggable/Gadget and the window is in Design mode. It then points the gadget tool provider at
 * the dragged gadget and attaches that provider to the drag data.
 */
using System.Threading.Tasks;
using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.Rubicon.Design.DesignToolProviders;
using PelteMex.Rubicon.Input;
using PelteMex.Rubicon.Input.DragHandlers;

namespace PelteMex.Rubicon.Design.DragHandlers
{
	public class GadgetDragItemHandler : IDragItemHandler
	{
		private readonly GadgetToolProvider _toolProvider;
		private readonly DesignMode _designMode;
		private readonly IMainWindowHost _mainWindow;

		public GadgetDragItemHandler(GadgetToolProvider toolProvider, DesignMode designMode, IMainWindowHost mainWindow)
		{
			_toolProvider = toolProvider;
			_designMode = designMode;
			_mainWindow = mainWindow;
		}
		
		public Task<bool> ProcessDragItem(DragItem item, DragEventType eventType, DataObjectHelper dataObjectHelper)
		{
			if (_mainWindow.Mode != ApplicationMode.Design)
			{
				return Task.FromResult(false);
			}
			
			if (item.Type != "draggable/Gadget")
			{
				return Task.FromResult(false);
			}
			
			_toolProvider.SetCurrentGadget(item.Id);
			dataObjectHelper.AddData<IDesignToolProvider>(_toolProvider);
			// Only the Enter event switches the current tool; other events still set the gadget
			// and return true.
			if (eventType == DragEventType.Enter)
			{
				_designMode.CurrentTool = DesignToolType.Gadget;
			}

			return Task.FromResult(true);
		}
	}
}
