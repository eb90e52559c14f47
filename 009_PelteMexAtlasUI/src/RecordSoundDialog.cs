/*
 * Records audio through the main window's sound manager for a fixed length of time, showing a
 * popup whose inner bar grows on a 100 ms timer. InitializeDialog must run before ShowDialog: it
 * wires the stop button, measures the bar's full width, sets the total duration and attaches the
 * tick handler. ShowDialog starts recording and the timer. The timer reaching the total or a
 * stop-button press then calls CompleteRecording, which stops the timer, stores the recorded bytes
 * in AudioBuffer and closes the popup. It closes with OK, or with Error if any of those steps
 * throws.
 */
using System;
using System.Threading.Tasks;
using System.Timers;
using System.Xml;
using CommonRefactor.Base.Threading;
using PelteMex.Atom;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.Core;
using PelteMex.Interfaces;

namespace PelteMex.AtlasUI
{
	public class RecordSoundDialog : SystemDialogPopupWrapper, IRecordSoundDialog
	{
        protected System.Timers.Timer _timer;

        int _totalMilliSeconds;	// in ms
        /// <summary>
        /// Counted from timer ticks rather than wall-clock time, so late ticks stretch the real
        /// recording length.
        /// </summary>
        double _elapsedMillisecs;
        /// <summary>
        /// Width the inner bar reaches at the full duration; it is set by InitializeDialog and
        /// stays 0 until then.
        /// </summary>
        int _maxProgressWidth;
        private PelteMex.Atom.Label _titleLabel;
        private PelteMex.Atom.Button _stopBtn;
        private PelteMex.Atom.Button _outerProgress;
        private PelteMex.Atom.Button _innerProgress;
		/// <summary>
		/// Set by the first completion so that a later tick or button press does nothing;
		/// ShowDialog clears it for the next run.
		/// </summary>
		private bool _completeingRecording;

        public byte[] AudioBuffer { get; private set; }

        public RecordSoundDialog(MainWindow mainWindow, bool display)
            : base(mainWindow)
        {
            Initialize(display);
			_timer = new System.Timers.Timer();
            // With SynchronizingObject set, System.Timers raises Elapsed through this object
            // instead of directly on a thread-pool thread.
            _timer.SynchronizingObject = new SynchronizationContextInvoke(_timer);
        }

        private void _timer_Tick(object sender, EventArgs e)
        {
            // Dispose sets _timer to null, and a tick already under way can still arrive
            // afterwards.
            if (_timer == null)
            {
                return;
            }

            // Each tick adds 100 ms, so a 5 s recording completes on the 50th tick.
            _elapsedMillisecs += _timer.Interval;
            if (_elapsedMillisecs >= _totalMilliSeconds)
            {
                CompleteRecording();
            }
            else
            {
                SetProgress();
            }
        }

        protected void SetProgress()
        {
            System.Drawing.Rectangle bounds = _innerProgress.BoundingBox;
            // Multiplying before dividing keeps integer precision: max width 200, elapsed 1500,
            // total 5000 gives 200*1500/5000 = 60.
            bounds.Width = _maxProgressWidth * (int)_elapsedMillisecs / _totalMilliSeconds;
            _innerProgress.BoundingBox = bounds;
            _innerProgress.Invalidate();
        }
        
        public void InitializeDialog(double totalSeconds, bool hideStopButton)
        {
            _stopBtn.OnButtonSelect += new Button.OnButtonSelectHandler(_stopBtn_OnButtonSelect);

            if (hideStopButton)
            {
                _stopBtn.Visible = false;
                System.Drawing.Rectangle bounds = BoundingBox;
                // Shrinks the dialog so its right edge keeps the stop button's right margin,
                // measured past the outer bar instead. For example, right edges at 300 and 280
                // give a margin of 20, and an outer right of 200 then gives a width of 220.
                int rightMargin = bounds.Right - _stopBtn.BoundingBox.Right;
                bounds.Width = _outerProgress.BoundingBox.Right + rightMargin;
                BoundingBox = bounds;
            }

            // The inner bar is inset from the outer bar's left edge: an outer width of 210 with an
            // inset of 5 gives a full width of 205.
            int innerMargin = _innerProgress.BoundingBox.Left - _outerProgress.BoundingBox.Left;
            _maxProgressWidth = _outerProgress.BoundingBox.Width - innerMargin;

            // Fractions of a millisecond are truncated: 2.5 s gives 2500.
            _totalMilliSeconds = (int)(totalSeconds * 1000);
            _timer.Interval = 100; // units are milliseconds
            _timer.Elapsed += new ElapsedEventHandler(_timer_Tick);
        }

        private bool StartRecording()
        {
            return _mainWindow.SoundManager.StartAudioRecording();
        }

        private void StopRecording()
        {
            AudioBuffer = _mainWindow.SoundManager.EndAudioRecording();
        }

        public override void PositionPageInMainWindow(System.Drawing.Point offset, PelteMex.Core.HorizontalJust hJust, PelteMex.Core.VerticalJust vJust)
        {
            Position = JustifyInCurrentPage(offset, hJust, vJust);
        }

        public async Task<PelteMex.Interfaces.DialogReturn> ShowDialog(PelteMex.Atom.Atom target, System.Drawing.Point offset, PelteMex.Core.HorizontalJust horizontalJust, PelteMex.Core.VerticalJust verticalJust)
        {
            // If the sound manager cannot start, the popup is never shown and Error is returned.
            if (StartRecording())
            {
                // Resets the state so the same dialog can run again, and draws an empty bar before
                // the first tick.
                _elapsedMillisecs = 0;
                _completeingRecording = false;
                SetProgress();
                _timer.Start();

                return await ShowDialog(Page.DefaultPopupOverlayColor, offset, horizontalJust, verticalJust);
            }
            else
            {
                _timer.Stop();
                return DialogReturn.Error;
            }
        }

        private void _stopBtn_OnButtonSelect(object sender, MouseEventArgs args)
        {
            CompleteRecording();
        }

        private void CompleteRecording()
        {
			// Both the timer and the stop button lead here, so only the first call stops the
			// recording and closes the popup.
			if (_completeingRecording)
			{
				return;
			}

            try
            {
                _completeingRecording = true;
                _timer.Stop();
                StopRecording();
                Close(DialogReturn.OK);
            }
            catch  // don't output anything in case an exception is thrown
            {
                Close(DialogReturn.Error);
            }
        }

        public void Dispose()
        {
            // Nulling the timer is what the guard in _timer_Tick checks for.
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }

            base.Dispose();
        }

        #region Dynamically generated code marked by XMLResource.Initialize


        /// <summary>
        /// Loads the popup layout from an embedded resource. Each child exists only after Load, so
        /// the name lookups must follow it; a child of another type makes its cast throw.
        /// </summary>
        public void Initialize(bool display)
        {
            System.Xml.XmlDocument _pgxdoc_ = new System.Xml.XmlDocument();
            System.IO.Stream _smStream_ = GetType().Assembly.GetManifestResourceStream("AtlasUI.NetStandard.RecordSoundDialog.pgx");
            _pgxdoc_.Load(_smStream_);
            this.Load(_pgxdoc_.DocumentElement.CreateNavigator(), display);

            this._titleLabel = (PelteMex.Atom.Label)this.FindChildWithName("titleLabel");
            this._stopBtn = (PelteMex.Atom.Button)this.FindChildWithName("StopBtn");
            this._outerProgress = (PelteMex.Atom.Button)this.FindChildWithName("outerProgress");
            this._innerProgress = (PelteMex.Atom.Button)this.FindChildWithName("innerProgress");

        }


        #endregion
    }
}
