/*
 * Shows one video as a dialog page over the current page or window, starts it when the page is
 * activated, and closes with Ok when playback completes or Escape is pressed. The constructor
 * creates the Video child with the given file id. The child is resized to the page on each
 * transform change, then unhooked and disposed with the page.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Core;
using PelteMex.Interfaces;

namespace PelteMex.Atom
{
    public class VideoPopup : Page
    {
        private Video _videoObj = null;
        private string _videoId;

        public delegate void VideoPopupCloseHandler();

        public VideoPopup(MainWindow mainWindow, string videoId) : base(mainWindow)
        {
            Capabilities = Capability.Selectable | Capability.Focusable;
            _videoId = videoId;
            _videoObj = new Video(mainWindow);
            _videoObj.PlayOnLoad = true;
            _videoObj.FileId = videoId;
            _videoObj.ItemCompleted += _videoObj_ItemCompleted;

            AddChild(_videoObj);
        }

        /// <summary>
        /// Returns Abort at once when no file id is set. Otherwise it uses the current page's
        /// client area, or the main window's bounds when there is no page, shrunk by margin on each
        /// side. For example, a 1000x600 area with margin 20 becomes 960x560 at offset 20; a
        /// negative margin leaves it unchanged.
        /// </summary>
        public Task<DialogReturn> ShowDialog(Color overlayColor, int margin)
        {
            if (String.IsNullOrEmpty(_videoObj.FileId))
            {
                return Task.FromResult(DialogReturn.Abort);
            }

            // Calculate Video's target rectangle based on MainWindow rectangle.
            Rectangle rect = _mainWindow.BoundingBox;

            // If there's a page, use the page's client rect.
            Page curPage = _mainWindow.CurrentPage;
            if (curPage != null)
            {
                rect = curPage.ClientRect;
            }

            if (margin >= 0)
            {
                rect.Inflate(-margin, -margin);
            }

            BoundingBox = rect;
            return ShowDialog(overlayColor, rect.Location, HorizontalJust.Left, VerticalJust.Top);
        }

        public Task<DialogReturn> ShowDialog(Color overlayColor, Rectangle rect)
        {
            BoundingBox = rect;
            return ShowDialog(overlayColor, rect.Location, HorizontalJust.Left, VerticalJust.Top);
        }


        /// <summary>
        /// Stops the video, removes it from the page and closes with Ok; the Video itself is
        /// disposed later in Dispose.
        /// </summary>
        private void _videoObj_ItemCompleted(IVideoPlayerCommander player, string mediaFileId)
        {
            _videoObj.Stop();
            RemoveChild(_videoObj);
            Close(DialogReturn.Ok);
        }

        public override void OnTransformChanged(AtomTransformType type)
        {
            base.OnTransformChanged(type);
            // Keeps the video filling the page's local area after every move or resize.
            _videoObj.BoundingBox = LocalRect;
        }

        /// <summary>
        /// Deactivation does nothing, so playback is not paused when the page loses activation.
        /// </summary>
        public override void OnActivate(bool bActivate)
        {
            if (bActivate)
            {
                _videoObj.Play();
            }
        }

        public override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                Close(DialogReturn.Ok);
                e.Handled = true;
            }
            else
            {
                base.OnKeyDown(e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The handler is detached before disposal, and the video is disposed here whether or
            // not it is still a child.
            if (_videoObj != null)
            {
                _videoObj.ItemCompleted -= _videoObj_ItemCompleted;
                _videoObj.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
