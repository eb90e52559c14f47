/*
 * Builds a popup video player from a layout stored as an assembly resource. It looks up the
 * layout's named child widgets and hands the video box and each control widget to a
 * VideoPlayerControls object, which drives playback. The constructor runs Initialize first, so
 * every widget field is filled before that object is wired up and its progress timer started.
 * PlayFile forwards to the controls object, the cancel button closes the dialog, and Dispose
 * releases the controls object and then the video box.
 */
using System;
using System.Xml;
using System.IO;

using PelteMex.Interfaces;

namespace PelteMex.AtlasUI
{
    public class VideoPlayerDialog : SystemDialogPopupWrapper, Atom.IVideoPlayerDialog
    {
        /// <summary>
        /// Created in the constructor around _videoBox; every playback button, slider and label
        /// below is registered on it.
        /// </summary>
        Atom.VideoPlayerControls _controls;
        Atom.Button _cancelBtn;
        Atom.Video _videoBox;
        Atom.Button _stopBtn;
        Atom.Button _playBtn;
        Atom.DvScrollBar _timeLine;
        Atom.Button _repeatBtn;
        Atom.Button _jumpReverseBtn;
        Atom.Button _jumpForwardBtn;
        Atom.Button _volDownBtn;
        Atom.Button _volUpBtn;
        Atom.DvScrollBar _volSlider;
        Atom.Button _muteBtn;
        Atom.Label _progressLbl;
        
        public VideoPlayerDialog(Atom.MainWindow mainWindow, bool display)
            : base(mainWindow)
        {
            XmlDocument doc = new XmlDocument();
            
            System.Reflection.Assembly assy = this.GetType().Assembly;
            
            Stream s = assy.GetManifestResourceStream("AtlasUI.NetStandard.VideoPlayerDialog.pgx");
            assy.GetManifestResourceNames();
            doc.Load(s);
            
            // Must come before any use of the widget fields, because they stay null until
            // Initialize assigns them from the loaded layout.
            this.Initialize(display);
            
            _videoBox.RemoveCapabilities(Atom.Capability.CapTouch);
            
            // The controls object needs the video box, so it is created only after Initialize has
            // found it.
            _controls = new Atom.VideoPlayerControls(_videoBox);
            
            _videoBox.PlayOnLoad = true;
            
            // Each widget is styled by the controls object first and then assigned to its matching
            // property; the same pair of steps repeats for every control.
            _controls.StyleAtom(_stopBtn);
            _controls.StopBtn = _stopBtn;
            
            _controls.StyleAtom(_playBtn);
            _controls.PlayPauseBtn = _playBtn;
            
            _controls.StyleAtom(_timeLine);
            _controls.TimeLine = _timeLine;
            
            _controls.StyleAtom(_repeatBtn);
            _controls.RepeatBtn = _repeatBtn;
            
            _controls.StyleAtom(_jumpForwardBtn);
            _controls.JumpForwardBtn = _jumpForwardBtn;
            
            _controls.StyleAtom(_jumpReverseBtn);
            _controls.JumpReverseBtn = _jumpReverseBtn;
            
            _controls.StyleAtom(_volDownBtn);
            _controls.VolDownBtn = _volDownBtn;
            
            _controls.StyleAtom(_volUpBtn);
            _controls.VolUpBtn = _volUpBtn;
            
            _controls.StyleAtom(_volSlider);
            _controls.VolSlider = _volSlider;
            
            _controls.StyleAtom(_muteBtn);
            _controls.MuteBtn = _muteBtn;
            
            _controls.StyleAtom(_progressLbl);
            _controls.ProgressLabel = _progressLbl;
            
            // Runs only after the time line and progress label are attached to the controls
            // object.
            _controls.StartProgressTimer();
            
            _cancelBtn.OnButtonSelect += new Atom.Button.OnButtonSelectHandler(_cancelBtn_OnButtonSelect);
        }
        
        /// <summary>
        /// Returns whatever the controls object reports for the given path; this method does no
        /// checks of its own.
        /// </summary>
        public bool PlayFile(String file)
        {
            return _controls.PlayFile(file);
        }
        
        public override void OnActivate(bool bActivate)
        {
            base.OnActivate(bActivate);
        }
        
        private void _cancelBtn_OnButtonSelect(object sender, PelteMex.AtlasCore.Base.Input.MouseEventArgs args)
        {
            this.Close();
        }
        
        public override void PositionPageInMainWindow(System.Drawing.Point offset, Core.HorizontalJust hJust, Core.VerticalJust vJust)
        {
			// Copies the scale of the main window's current page so the dialog matches it, then
			// justifies the offset within that page; SetTransform applies both values.
			Scale = _mainWindow.CurrentPage.Scale;
            Position = this.JustifyInCurrentPage(offset, hJust, vJust);
            
            SetTransform(Position, Scale, null, null, null);
        }
        
        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                // The controls object is released before the video box it was built around. Both
                // fields are then nulled, so a repeated Dispose(true) skips them through the
                // null-conditional calls.
                _controls?.Dispose();
                _controls = null;

                _videoBox?.Dispose();
                _videoBox = null;
            }
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// Parses the embedded layout, builds the dialog from its root element using the display
        /// flag, then fetches each child widget by name. A cast throws InvalidCastException if the
        /// named child has a different type.
        /// </summary>
        private void Initialize(bool display)
        {
            XmlDocument doc = new XmlDocument();
            Stream s = this.GetType().Assembly.GetManifestResourceStream("AtlasUI.NetStandard.VideoPlayerDialog.pgx");
            doc.Load(s);
            
            this.Load(doc.DocumentElement.CreateNavigator(), display);
            
            _cancelBtn = (Atom.Button)this.FindChildWithName("cancelBtn");
            _videoBox = (Atom.Video)this.FindChildWithName("videoBox");
            _stopBtn = (Atom.Button)this.FindChildWithName("stopBtn");
            _playBtn = (Atom.Button)this.FindChildWithName("playBtn");
            _timeLine = (Atom.DvScrollBar)this.FindChildWithName("timeLine");
            _repeatBtn = (Atom.Button)this.FindChildWithName("repeatBtn");
            _jumpReverseBtn = (Atom.Button)this.FindChildWithName("jumpReverseBtn");
            _jumpForwardBtn = (Atom.Button)this.FindChildWithName("jumpForwardBtn");
            _volDownBtn = (Atom.Button)this.FindChildWithName("volDownBtn");
            _volUpBtn = (Atom.Button)this.FindChildWithName("volUpBtn");
            _volSlider = (Atom.DvScrollBar)this.FindChildWithName("volSlider");
            _muteBtn = (Atom.Button)this.FindChildWithName("muteBtn");
            _progressLbl = (Atom.Label)this.FindChildWithName("progressLbl");
        }
    }
}
