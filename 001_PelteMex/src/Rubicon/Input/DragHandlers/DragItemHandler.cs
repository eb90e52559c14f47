/*
 * Handles "draggable/Symbol" drags in Design mode. It offers the injected SymbolToolProvider as
 * the drag's design tool provider and points it at the dragged symbol's id and name. Other modes
 * or item types return false and change nothing.
 */
using PelteMex.Rubicon.Design.DesignToolProviders;
using PelteMex.AppManager;
using System;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Input.DragHandlers
{
    public class DragItemHandler : IDragItemHandler
    {
        private readonly SymbolToolProvider _toolProvider;
        private readonly DesignMode _designMode;
        private readonly IMainWindowHost _mainWindow;

        public DragItemHandler(SymbolToolProvider toolProvider,
            DesignMode designMode,
            IMainWindowHost mainWindow)
        {
            _toolProvider = toolProvider;
            _designMode = designMode;
            _mainWindow = mainWindow;
        }

        public Task<bool> ProcessDragItem(DragItem item, DragEventType eventType, DataObjectHelper dataObjectHelper)
        {
            if (_mainWindow.Mode == Atom.ApplicationMode.Preview ||
                _mainWindow.Mode != Atom.ApplicationMode.Design)
            {
                return Task.FromResult(false);
            }

            if (item.Type == "draggable/Symbol")
            {
                dataObjectHelper.AddData<IDesignToolProvider>(_toolProvider);
                // Runs on every event for a symbol item, so the provider follows the item being
                // dragged; only Enter switches the current design tool to SymbolTool.
                _toolProvider.SetCurrentSymbol(item.Id, item.Name);
                if (eventType == DragEventType.Enter)
                {
                    _designMode.CurrentTool = DesignToolType.SymbolTool;
                }
                return Task.FromResult(true);
            }
            return Task.FromResult(false);
        }
    }
}
