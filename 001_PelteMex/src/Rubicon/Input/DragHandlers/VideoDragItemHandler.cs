/*
 * Handles "draggable/Video" drags in Design mode by adding the injected VideoToolProvider to the
 * drag data and handing it the item's id, name and URL. No video bytes are fetched or cached, and
 * other modes and item types return false.
 */
using PelteMex.AppManager;
using PelteMex.Rubicon.Design.DesignToolProviders;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Input.DragHandlers;

public class VideoDragItemHandler : IDragItemHandler
{
    private readonly DesignMode _designMode;
    private readonly IMainWindowHost _mainWindow;
    private readonly VideoToolProvider _videoToolProvider;

    public VideoDragItemHandler(VideoToolProvider videoToolProvider, DesignMode designMode, IMainWindowHost mainWindow)
    {
        _videoToolProvider = videoToolProvider;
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

        if (item.Type == "draggable/Video")
        {
            dataObjectHelper.AddData<IDesignToolProvider>(_videoToolProvider);
            _videoToolProvider.SetCurrentVideo(item.Id, item.Name, item.Url);
            // The provider is updated on every event, but the current design tool becomes Video
            // only on Enter.
            if (eventType == DragEventType.Enter)
            {
                _designMode.CurrentTool = DesignToolType.Video;
            }
            return Task.FromResult(true);
        }

        return Task.FromResult(false);
    }
}
