/*
 * Builds the render data for a video atom on each draw: playback settings, three bridge callbacks,
 * a black background, an optional control strip and a preview image, all passed to CompleteDraw.
 * The callbacks are created on the first draw and reused afterwards. They let the receiving side
 * trigger media player creation and report item loading and completion back to the atom's
 * MediaPlayer.
 */
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.Helpers;
using PelteMex.Rubicon.Drawing.Commands;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Rubicon.Themes;
using System.Drawing;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using Common.NetStandard.RubiconInterface;
using PelteMex.Rubicon.Drawing.Shapes;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
    public class InteropVideoRenderData : VideoRenderData
    {
        /// <summary>
        /// This callback is called when the video renderer is ready to load video.
        /// We delay creating and loading a video until we have received this because we will have to
        /// pre-load the video anyways.
        /// </summary>
        public IRubiconCallback OnRendererReady { get; set; }

        /// <summary>
        /// VideoRenderer fills this with a callback that forwards its string argument to
        /// MediaPlayer.OnItemLoaded; the completed callback below does the same for
        /// OnItemCompleted.
        /// </summary>
        public IRubiconCallback OnItemLoadedCallback { get; set; }

        public IRubiconCallback OnItemCompletedCallback { get; set; }
    }

    public class VideoRenderer : AtomOpenRenderer<Video>
    {
        private readonly Video _atom;

        private IRubiconCallback _onRendererReady;

        private IRubiconCallback _onItemLoadedCallback;

        private IRubiconCallback _onItemCompletedCallback;

        private readonly AtomBackgroundImageRenderer _backgroundRenderer = new();

        public VideoRenderer(Video atom) : base(atom)
        {
            _atom = atom;
        }

        private void BuildCallbacks()
        {
            // All three callbacks are assigned together, so checking one field is enough to create
            // them only once per renderer.
            if(_onItemLoadedCallback == null)
            {
                _onRendererReady = RubiconCallbackBuilder.Instance.Create<string>(_ =>
                {
                    _atom.CreateMediaPlayer();
                });

                _onItemLoadedCallback = RubiconCallbackBuilder.Instance.Create<string>(e =>
                {
                    // If no media player exists yet, the notification is dropped.
                    _atom.MediaPlayer?.OnItemLoaded(e);
                });

                _onItemCompletedCallback = RubiconCallbackBuilder.Instance.Create<string>(e =>
                {
                    _atom.MediaPlayer?.OnItemCompleted(e);
                });
            }
        }


        protected override void OnDraw(AtomDC dc)
        {
            BuildCallbacks();

            // IsObscured is true only when the atom's page reports being below a modal; an atom
            // without a page counts as not obscured.
            var renderData = new InteropVideoRenderData
            { 
                OnRendererReady = _onRendererReady,
                OnItemLoadedCallback = _onItemLoadedCallback,
                OnItemCompletedCallback = _onItemCompletedCallback,
                VideoUri = _atom.MediaFileUri,
                Repeat = _atom.RepeatVideo,
                PlayOnLoad = _atom.PlayOnLoad,
                IsObscured = _atom.PageOf()?.IsBelowModal() ?? false
            };

            var localRect = _atom.LocalRect;

            var bgShapeDrawer = new ShapeDrawer();
            bgShapeDrawer.DrawRect(localRect, new PelteMex.Rubicon.Drawing.Shapes.Pen(Color.Black), new PelteMex.Rubicon.Drawing.Shapes.Brush(Color.Black));

            renderData.ShowControls = false;
            // Controls are shown only in Use mode, outside printing, and when the atom asks for
            // them.
            if (_atom.ShowControls && _atom.MainWindow.Mode == ApplicationMode.Use && !_atom.MainWindow.IsPrint)
            {
                var gripClr = Color.FromArgb(255, 235, 241, 246);
                var gripHeight = 65;
                // The bottom 65 units go to the controls, with a 6-unit gap above the strip. For a
                // height of 300, the video area becomes 235 tall and the strip starts at 241 with
                // height 59.
                localRect.Height -= gripHeight;
                var gripRect = new Rectangle(localRect.X, localRect.Height + 6, localRect.Width, gripHeight - 6);

                renderData.ShowControls = _atom.ShowControls;
                bgShapeDrawer.DrawRect(gripRect, new PelteMex.Rubicon.Drawing.Shapes.Pen(gripClr), new PelteMex.Rubicon.Drawing.Shapes.Brush(gripClr));
            }

            // The video is inset 2 units on every side, so a 400-wide area yields a 396-wide video
            // rect.
            renderData.VideoRect = new AtomRect(localRect.X + 2, localRect.Y + 2, localRect.Width - 4, localRect.Height - 4);
            renderData.Background = bgShapeDrawer.GetShapeData();

            _atom.PreviewImage.ImageWrap = AtomImageWrap.Stretch;
            // The preview is drawn only if a Normal-state image exists; otherwise PreviewImage
            // stays unset.
            if (_atom.PreviewImage?.HasStateImage(Core.ControlState.Normal) == true)
            {
                renderData.PreviewImage = _backgroundRenderer.Draw(_atom, Core.ControlState.Normal, dc);
            }

            CompleteDraw(dc, renderData);
        }
    }
}
