/*
 * Handles drags whose item type is "draggable/DesignTool" while the main window is in Design mode.
 * The item's Id is parsed as a DesignToolType. The matching tool from the design manager's
 * ToolList is wrapped in a DesignToolAtomToolProvider and added to the drag data. The active
 * design tool changes only on the Enter event, and a false result means the handler did not take
 * the item.
 */
using PelteMex.AppManager;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Design.DesignToolProviders;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Input.DragHandlers;

public class DesignToolDragItemHandler : IDragItemHandler
{
    private readonly DesignMode _designMode;
    private readonly IMainWindowHost _mainWindow;
    private readonly ITranslationService _translationService;

    public DesignToolDragItemHandler(DesignMode designMode, IMainWindowHost mainWindow, ITranslationService translationService)
    {
        _designMode = designMode;
        _mainWindow = mainWindow;
        _translationService = translationService;
    }

    public Task<bool> ProcessDragItem(DragItem item, DragEventType eventType, DataObjectHelper dataObjectHelper)
    {
        if (_mainWindow.Mode == Atom.ApplicationMode.Preview ||
            _mainWindow.Mode != Atom.ApplicationMode.Design)
        {
            return Task.FromResult(false);
        }

        if (item.Type == "draggable/DesignTool")
        {
            DesignToolType designDesignToolType;
            System.Enum.TryParse(item.Id, out designDesignToolType);

            // A new provider is built on every drag event of this kind, unlike the symbol, image
            // and video handlers, which reuse one injected provider.
            var dragSource = new DesignToolAtomToolProvider(
                _designMode.DesignMngr.ToolList[designDesignToolType], _translationService);
            dataObjectHelper.AddData<IDesignToolProvider>(dragSource);

            if (eventType == DragEventType.Enter)
            {
                _designMode.CurrentTool = designDesignToolType;
            }

            return Task.FromResult(true);
        }
        return Task.FromResult(false);
    }
}
