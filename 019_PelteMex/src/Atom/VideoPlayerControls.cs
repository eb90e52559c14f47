/*
 * Builds and drives an on-screen control bar for a Video atom: a timeline, play/pause, stop,
 * repeat, skip, volume and mute controls. ShowControls creates the atoms in one row near the
 * bottom and leaves out optional ones when the box is narrow; HideControls removes them again.
 * Each control property setter attaches its handler and loads its image and spoken cue, so
 * assigning null detaches it. Button presses call into the Video, while a half-second timer and
 * the ItemCompleted event bring the player status back into the controls through UpdateUiStatus.
 */
using System;
using System.Drawing;
using System.Threading;
using Common.Base.DataTypes;
using Common.NetStandard.RubiconInterface;
using CommonRefactor.Base.Threading;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.NetStandard;
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Atom.Render;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.LWData;
using PelteMex.Themes;

namespace PelteMex.Atom
{
    public sealed class VideoPlayerControls : IDisposable
    {
        /// <summary>
        /// Layout sizes: CtrlMarginH is the repeat label's height and the volume slider's vertical
        /// offset, CtrlMarginW is the gap between controls, PlayW and CtrlW are button widths, and
        /// CtrlH is the button height.
        /// </summary>
        public const int CtrlMarginH = 15;
        public const int CtrlMarginW = 5;
        public const int PlayW = 72;
        public const int CtrlW = 55;
        public const int CtrlH = 35;
        /// <summary>
        /// The timer tick checks this flag, so a tick that arrives after Dispose does nothing.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// Polls player status every 500 ms while running; the play, pause and stop paths and the
        /// external play/stop hooks start and stop it.
        /// </summary>
        private readonly System.Timers.Timer _progressTimer;
        private readonly Video _videoBox;
        /// <summary>
        /// Guards ShowControls and HideControls so each does its work only when the controls are in
        /// the opposite state.
        /// </summary>
        private bool _controlsShown;

        private Button _playPauseBtn;
        private Button _stopBtn;
        private Button _jumpForwardBtn;
        private Button _jumpReverseBtn;
        private Button _volDownBtn;
        private Button _volUpBtn;
        private Button _repeatBtn;
        private Button _muteBtn;
        private DvScrollBar _volSlider;
        private DvScrollBar _timeLine;

        /// <summary>
        /// Unlike the buttons, the two labels are plain properties with no event wiring.
        /// </summary>
        public Label RepeatLabel { get; set; }
        public Label ProgressLabel { get; set; }
        /// <summary>
        /// Every button setter goes through SetButton with a resource name for the initial image, a
        /// function for the spoken cue and the handler to attach.
        /// </summary>
        public Button PlayPauseBtn
        {
            get => _playPauseBtn;
            set => SetButton(ref _playPauseBtn, value, "PlayPause", TextPlay, PlayBtn_OnButtonSelect);
        }
        public Button StopBtn
        {
            get => _stopBtn;
            set => SetButton(ref _stopBtn, value, "Stop", TextStop, StopBtn_OnButtonSelect);
        }
        public Button JumpForwardBtn
        {
            get => _jumpForwardBtn;
            set => SetButton(ref _jumpForwardBtn, value, "Forward", TextForward, JumpForwardBtn_OnButtonSelect);
        }
        public Button JumpReverseBtn
        {
            get => _jumpReverseBtn;
            set => SetButton(ref _jumpReverseBtn, value, "Backward", TextReverse, JumpReverseBtn_OnButtonSelect);
        }
        public Button VolDownBtn
        {
            get => _volDownBtn;
            set => SetButton(ref _volDownBtn, value, "VolumeDown", TextVolumeDown, VolDownBtn_OnButtonSelect);
        }
        public Button VolUpBtn
        {
            get => _volUpBtn;
            set => SetButton(ref _volUpBtn, value, "VolumeUp", TextVolumeUp, VolUpBtn_OnButtonSelect);
        }
        public Button RepeatBtn
        {
            get => _repeatBtn;
            // Repeat starts with the RepeatOn image; UpdateUiStatus swaps it to Repeat when repeat
            // is off.
            set => SetButton(ref _repeatBtn, value, "RepeatOn", TextToggleRepeat, RepeatBtn_OnButtonSelect);
        }
        public Button MuteBtn
        {
            get => _muteBtn;
            // Mute starts with the UnMute image and the Mute cue, matching the unmuted branch of
            // MuteBtn_OnButtonSelect.
            set => SetButton(ref _muteBtn, value, "UnMute", TextMute, MuteBtn_OnButtonSelect);
        }

        /// <summary>
        /// Takes the backing field by ref so all buttons share one routine. It detaches the handler
        /// from the outgoing button and disposes that button's image, then loads the image and cue
        /// for the incoming button and attaches the handler. Assigning the same button again
        /// therefore reloads its image and does not double-subscribe.
        /// </summary>
        private static void SetButton(ref Button propField, Button value, string resourceName, Func<string> audioCueFunc, Button.OnButtonSelectHandler handler)
        {
            if (propField != null)
            {
                propField.OnButtonSelect -= handler;
                propField.Image?.Dispose();
            }

            propField = value;
            if (propField != null)
            {
                propField.Image = ImageFactory.LoadFromResource(resourceName);
                propField.AudioCue = audioCueFunc();
                propField.OnButtonSelect += handler;
            }
        }

        public DvScrollBar VolSlider
        {
            get => _volSlider;
            set
            {
                // The previous slider is detached first, so only the current slider drives the
                // volume.
                if (_volSlider != null) _volSlider.ValueChanged -= VolSlider_ValueChanged;
                _volSlider = value;
                if (_volSlider != null)
                {
                    _volSlider.Style = DvScrollBar.ScrollStyle.Horizontal | DvScrollBar.ScrollStyle.NoPageScroll | DvScrollBar.ScrollStyle.ProgressBar;
                    _volSlider.Set(0, 0, 100, 1, 1);
                    _volSlider.ValueChanged += VolSlider_ValueChanged;
                }
            }
        }

        public DvScrollBar TimeLine
        {
            get => _timeLine;
            set
            {
                if (_timeLine != null) _timeLine.ValueChanged -= TimeLine_ValueChanged;
                _timeLine = value;
                if (_timeLine != null)
                {
                    // Unlike the volume slider, the timeline also gets the TrackBar style;
                    // TimeLine_ValueChanged reads its value as a percentage.
                    _timeLine.Style = DvScrollBar.ScrollStyle.Horizontal | DvScrollBar.ScrollStyle.NoPageScroll | DvScrollBar.ScrollStyle.TrackBar | DvScrollBar.ScrollStyle.ProgressBar;
                    _timeLine.Set(0, 0, 100, 1, 1);
                    _timeLine.ValueChanged += TimeLine_ValueChanged;
                }
            }
        }

        public void ShowControls()
        {
            // A second call while the controls are shown does nothing; HideControls must run
            // before the row can be rebuilt.
            if (_controlsShown) return;

            const int progressWidth = 125;
            const int volSliderWidth = 90;
            int boxWidth = _videoBox.BoundingBox.Width;
            int position = 0;
            // buttonRowWidth starts at 502 and is lowered by 60, 120 and 120 as groups stop
            // fitting.
            int buttonRowWidth = 502;

            // Traced widths: at 800 everything fits (502+125+90=717); at 600 the progress label
            // drops; at 500 repeat and the volume slider also drop and the row becomes 442; at 400
            // the jump buttons go (322); at 300 the volume buttons go too (202). Play, stop, mute
            // and the timeline always appear.
            bool showProgress = (buttonRowWidth + progressWidth + volSliderWidth) < boxWidth;
            bool showVolSlider = (buttonRowWidth + volSliderWidth) < boxWidth;
            bool showRepeat = (buttonRowWidth) < boxWidth;
            // Each reduction runs only while the row still does not fit, so the next flag is
            // tested against the smaller width.
            if ((buttonRowWidth) >= boxWidth) buttonRowWidth -= 60;
            bool showJumpButtons = (buttonRowWidth) < boxWidth;
            if ((buttonRowWidth) >= boxWidth) buttonRowWidth -= 120;
            bool showVolButtons = (buttonRowWidth) < boxWidth;
            if ((buttonRowWidth) >= boxWidth) buttonRowWidth -= 120;

            // Splits the leftover width into two equal gaps, one after the repeat group and one
            // after the jump group; at boxWidth 800 that is (800-717)/2 = 41.
            int horizSpacing = (boxWidth - (buttonRowWidth + (showProgress ? progressWidth : 0) + (showVolSlider ? volSliderWidth : 0))) / 2;

            position = CtrlMarginW;

            int marginY = CtrlMarginH;
            // Create Controls.
            int top = _videoBox.BoundingBox.Height - 50;

            // Time Line
            DvScrollBar timeLine = new DvScrollBar(_videoBox.MainWindow);
            // Every control follows the same steps: unique id, theme, capabilities, property
            // assignment (which wires the handler), AddChild, then bounds.
            timeLine.GenerateUniqueId();
            StyleAtom(timeLine);
            SetCapabilities(timeLine);
            TimeLine = timeLine;
            _videoBox.AddChild(TimeLine);
            // The timeline spans the full width, 15 high and 65 above the bottom, so it ends
            // exactly at the button row's top, 50 above the bottom.
            TimeLine.BoundingBox = new Rectangle(0, _videoBox.BoundingBox.Height - 65, _videoBox.BoundingBox.Width, 15);

            // Play Button
            Button playPauseBtn = new Button(_videoBox.MainWindow);
            playPauseBtn.GenerateUniqueId();
            StyleAtom(playPauseBtn);
            SetCapabilities(playPauseBtn);
            // Assigning the property rather than the field is what loads the image and attaches
            // PlayBtn_OnButtonSelect.
            PlayPauseBtn = playPauseBtn;
            _videoBox.AddChild(PlayPauseBtn);
            PlayPauseBtn.BoundingBox = new Rectangle(position, top, PlayW, CtrlH);
            // position moves past each control plus CtrlMarginW, so controls run left to right
            // from CtrlMarginW.
            position += PlayW + CtrlMarginW;

            // Stop Button
            Button stopBtn = new Button(_videoBox.MainWindow);
            stopBtn.GenerateUniqueId();
            StyleAtom(stopBtn);
            SetCapabilities(stopBtn);
            StopBtn = stopBtn;
            _videoBox.AddChild(StopBtn);
            StopBtn.BoundingBox = new Rectangle(position, top, CtrlW, CtrlH);
            position += CtrlW + CtrlMarginW;

            // Repeat Button
            if (showRepeat)
            {
                Button repeatBtn = new Button(_videoBox.MainWindow);
                repeatBtn.GenerateUniqueId();
                StyleAtom(repeatBtn);
                SetCapabilities(repeatBtn);
                RepeatBtn = repeatBtn;
                _videoBox.AddChild(RepeatBtn);
                RepeatBtn.BoundingBox = new Rectangle(position, top, CtrlW, CtrlH);

                // Repeat Label Button
                TextFormatting labelTextFormat = new TextFormatting(
                    new FontDescr("Gilroy", 10, AtomFontStyle.Bold),
                    Color.FromArgb(0, 175, 102), Color.Transparent);
                // The label sits directly under the repeat button, CtrlMarginH high, and starts as
                // green "ON"; UpdateUiStatus later sets its text and colour from the real repeat
                // state.
                RepeatLabel = new Label(_videoBox.MainWindow, "ON", labelTextFormat,
                    HorizontalJust.Center, VerticalJust.Top,
                    new Rectangle(position, top + CtrlH, CtrlW, CtrlMarginH));
                RepeatLabel.GenerateUniqueId();
                _videoBox.AddChild(RepeatLabel);
                // The first spacing gap goes after the repeat group, or in its place when repeat
                // is hidden.
                position += CtrlW + CtrlMarginW + horizSpacing;
            }
            else
            {
                position += horizSpacing;
            }

            if (showJumpButtons)
            {
                // Skip Back Button
                Button jumpReverseBtn = new Button(_videoBox.MainWindow);
                jumpReverseBtn.GenerateUniqueId();
                StyleAtom(jumpReverseBtn);
                SetCapabilities(jumpReverseBtn);
                JumpReverseBtn = jumpReverseBtn;
                _videoBox.AddChild(JumpReverseBtn);
                JumpReverseBtn.BoundingBox = new Rectangle(position, top, CtrlW, CtrlH);
                position += CtrlW + CtrlMarginW;

                // Showing progress needs a box wider than 717, which also keeps the jump buttons,
                // so nesting it here drops no case.
                if (showProgress)
                {
                    // Progress Label
                    TextFormatting labelTextFormat = new TextFormatting(
                        new FontDescr("Gilroy", 11, AtomFontStyle.Regular),
                        Color.Black, Color.Transparent);
                    ProgressLabel = new Label(_videoBox.MainWindow, "00:00 / 00:00", labelTextFormat,
                        HorizontalJust.Center, VerticalJust.Bottom,
                        new Rectangle(position, top, progressWidth, CtrlH));
                    ProgressLabel.GenerateUniqueId();
                    _videoBox.AddChild(ProgressLabel);
                    position += progressWidth;
                }

                // Skip Forward Button
                Button jumpForwardBtn = new Button(_videoBox.MainWindow);
                jumpForwardBtn.GenerateUniqueId();
                StyleAtom(jumpForwardBtn);
                SetCapabilities(jumpForwardBtn);
                JumpForwardBtn = jumpForwardBtn;
                _videoBox.AddChild(JumpForwardBtn);
                JumpForwardBtn.BoundingBox = new Rectangle(position, top, CtrlW, CtrlH);
                position += CtrlW + CtrlMarginW + horizSpacing;
            }
            else
            {
                position += horizSpacing;
            }

            if (showVolButtons)
            {
                // Volume Down
                Button volDownBtn = new Button(_videoBox.MainWindow);
                volDownBtn.GenerateUniqueId();
                StyleAtom(volDownBtn);
                SetCapabilities(volDownBtn);
                VolDownBtn = volDownBtn;
                _videoBox.AddChild(VolDownBtn);
                VolDownBtn.BoundingBox = new Rectangle(position, top, CtrlW, CtrlH);
                position += CtrlW + CtrlMarginW;

                // The slider needs a width above 592, which already keeps the volume buttons, so
                // the nesting matches the flags.
                if (showVolSlider)
                {
                    // Volume Slider
                    DvScrollBar volSlider = new DvScrollBar(_videoBox.MainWindow);
                    volSlider.GenerateUniqueId();
                    StyleAtom(volSlider);
                    SetCapabilities(volSlider);
                    VolSlider = volSlider;
                    _videoBox.AddChild(VolSlider);
                    // At 8 high and offset CtrlMarginH down, the slider stays inside the 35-high
                    // button row.
                    VolSlider.BoundingBox = new Rectangle(position, top + marginY, volSliderWidth, 8);
                    position += volSliderWidth + CtrlMarginW;
                }

                // Volume Up
                Button volUpBtn = new Button(_videoBox.MainWindow);
                volUpBtn.GenerateUniqueId();
                StyleAtom(volUpBtn);
                SetCapabilities(volUpBtn);
                VolUpBtn = volUpBtn;
                _videoBox.AddChild(VolUpBtn);
                VolUpBtn.BoundingBox = new Rectangle(position, top, CtrlW, CtrlH);
                position += CtrlW + CtrlMarginW;
            }

            // Mute Btn
            Button muteBtn = new Button(_videoBox.MainWindow);
            muteBtn.GenerateUniqueId();
            StyleAtom(muteBtn);
            SetCapabilities(muteBtn);
            MuteBtn = muteBtn;
            _videoBox.AddChild(MuteBtn);
            // Mute is always added last and does not advance position.
            MuteBtn.BoundingBox = new Rectangle(position, top, CtrlW, CtrlH);

            _controlsShown = true;
        }

        /// <summary>
        /// Applies the theme stored under a fixed id in the app's theme table. Only instances whose
        /// exact type is Button (not subclasses) also get the light gray fill and border. Labels
        /// are never passed through here.
        /// </summary>
        public void StyleAtom(Atom atom)
        {
            ITheme defaultTheme = _videoBox.AppMngr.Themes[new Guid("C2FDA14E-EECC-4C68-B0A1-D8FBC625ED14")];
            Color gray = Color.FromArgb(255, 235, 241, 246);
            atom.Theme = defaultTheme;

            if (atom.GetType() == typeof(Button))
            {
                atom.BgColor = gray;
                atom.BorderColor = gray;
            }
        }

        private static void SetCapabilities(Atom atom)
        {
            // Each control gains Selectable and SystemButton and loses Saveable.
            atom.AddCapabilities(Capability.Selectable | Capability.SystemButton);
            atom.RemoveCapabilities(Capability.Saveable);
        }

        internal void OnExternalStop()
        {
            // Stops status polling without refreshing the controls.
            _progressTimer.Stop();
        }

        /// <summary>
        /// Starts polling when the player is not Running and stops it when it is, based on the
        /// state read at the moment of the call.
        /// </summary>
        internal void OnExternalPlay()
        {
            if (_videoBox.GetState() != PlayerState.Running)
                _progressTimer.Start();
            else
                _progressTimer.Stop();
        }

        public void StartProgressTimer()
        {
            _progressTimer.Start();
        }

        /// <summary>
        /// Removes the buttons, the timeline, sliders and labels, and resets _controlsShown so
        /// ShowControls can rebuild them.
        /// </summary>
        public void HideControls()
        {
            if (!_controlsShown) return;

            // Setting each property to null detaches its handler, and for buttons SetButton also
            // disposes the image.
            _videoBox.RemoveChild(PlayPauseBtn);
            PlayPauseBtn = null;
            _videoBox.RemoveChild(StopBtn);
            StopBtn = null;
            _videoBox.RemoveChild(JumpForwardBtn);
            JumpForwardBtn = null;
            _videoBox.RemoveChild(JumpReverseBtn);
            JumpReverseBtn = null;
            _videoBox.RemoveChild(VolDownBtn);
            VolDownBtn = null;
            _videoBox.RemoveChild(VolUpBtn);
            VolUpBtn = null;
            _videoBox.RemoveChild(RepeatBtn);
            RepeatBtn = null;
            _videoBox.RemoveChild(MuteBtn);
            MuteBtn = null;
            _videoBox.RemoveChild(TimeLine);
            TimeLine = null;
            _videoBox.RemoveChild(VolSlider);
            VolSlider = null;
            _videoBox.RemoveChild(RepeatLabel);
            RepeatLabel = null;
            _videoBox.RemoveChild(ProgressLabel);
            ProgressLabel = null;
            _controlsShown = false;
        }

        public VideoPlayerControls(Video videoBox)
        {
            _videoBox = videoBox;
            _videoBox.ItemCompleted += CurPlayer_ItemCompleted;

            // The timer is created stopped and first runs when StartProgressTimer, the play button
            // or OnExternalPlay starts it.
            _progressTimer = new System.Timers.Timer();
            _progressTimer.Interval = 500;
            _progressTimer.Elapsed += ProgressTimer_Tick;
            // With a SynchronizingObject set, System.Timers.Timer raises Elapsed through that
            // object's Invoke instead of directly on a pool thread.
            _progressTimer.SynchronizingObject = new SynchronizationContextInvoke(_progressTimer);
        }

        /// <summary>
        /// Sets the file, starts playback, switches the cue to Pause and refreshes once.
        /// PlayPauseBtn is used without a null check, so ShowControls must have run first. The
        /// progress timer is not started here. The method always returns true.
        /// </summary>
        public bool PlayFile(string file)
        {
            _videoBox.FileId = file;
            _videoBox.Play();

            PlayPauseBtn.AudioCue = TextPause();
            UpdateUiStatus();

            return true;
        }

        /// <summary>
        /// The repeat flag is read from the player passed by the event, not from _videoBox.
        /// </summary>
        private void CurPlayer_ItemCompleted(IVideoPlayerCommander player, string item)
        {
            // Repeat playback will be handled by MediaPlayer. Never stop if player[s] set to repeat.
            if (!player.Repeat)
            {
                UpdateUiStatus();
            }
        }

        /// <summary>
        /// Decides on the player state read at press time. Any state other than Running plays,
        /// starts polling and syncs the slider to the player volume; Running pauses and stops
        /// polling.
        /// </summary>
        private void PlayBtn_OnButtonSelect(object sender, MouseEventArgs args)
        {
            if (_videoBox.GetState() != PlayerState.Running)
            {
                _progressTimer.Start();
                _videoBox.Play();

                if (VolSlider != null)
                    VolSlider.Value = _videoBox.GetVolume();

                PlayPauseBtn.AudioCue = TextPause();
            }
            else
            {
                _progressTimer.Stop();
                _videoBox.Pause();
                PlayPauseBtn.AudioCue = TextPlay();
            }
        }

        private void StopBtn_OnButtonSelect(object sender, MouseEventArgs args)
        {
            // Stop progress timer if that's running
            _progressTimer.Stop();

            _videoBox.Stop();
            // A single refresh shows the stopped state, since the timer that would otherwise
            // refresh is now stopped.
            UpdateUiStatus();
        }

        private void RepeatBtn_OnButtonSelect(object sender, MouseEventArgs args)
        {
            // Only the player flag is flipped; UpdateUiStatus rebuilds the button image and label
            // from the status it reads back.
            _videoBox.RepeatVideo = !_videoBox.RepeatVideo;
            // Status update will configure text
            UpdateUiStatus();
        }

        private void MuteBtn_OnButtonSelect(object sender, MouseEventArgs args)
        {
            // Toggles from the current Muted value, then reads Muted again to choose the image,
            // the cue and whether the slider is enabled.
            _videoBox.AudioMute(!_videoBox.Muted);

            if (_videoBox.Muted)
            {
                MuteBtn.Image = ImageFactory.LoadFromResource("Mute");
                MuteBtn.AudioCue = TextUnmute();
            }
            else
            {
                MuteBtn.Image = ImageFactory.LoadFromResource("UnMute");
                MuteBtn.AudioCue = TextMute();
            }

            if (VolSlider != null)
                VolSlider.Enabled = !_videoBox.Muted;
        }

        private void VolUpBtn_OnButtonSelect(object sender, MouseEventArgs args)
        {
            _videoBox.VolumeUp();
        }

        private void VolSlider_ValueChanged(object sender, EventArgs e)
        {
            // While muted, slider moves are not passed to AudioVol; the slider is also disabled in
            // that state.
            if (!_videoBox.Muted)
                _videoBox.AudioVol(VolSlider.Value);
        }

        private void VolDownBtn_OnButtonSelect(object sender, MouseEventArgs args)
        {
            _videoBox.VolumeDown();
        }

        private void JumpForwardBtn_OnButtonSelect(object sender, MouseEventArgs args)
        {
            _videoBox.JumpForward();
        }

        private void JumpReverseBtn_OnButtonSelect(object sender, MouseEventArgs args)
        {
            _videoBox.JumpReverse();
        }

        /// <summary>
        /// Treats the timeline value as a percentage of the duration, so value 25 on a duration of
        /// 2000 seeks to 500. A zero or negative duration returns before seeking.
        /// </summary>
        private void TimeLine_ValueChanged(object sender, EventArgs e)
        {
            long duration = _videoBox.GetDuration();
            if (duration <= 0) return;

            double curTime = ((double)TimeLine.Value / 100) * duration;
            _videoBox.SetPosition((long)curTime);

            if (VolSlider != null)
                VolSlider.Value = _videoBox.GetVolume();
        }

        private void ProgressTimer_Tick(object sender, EventArgs e)
        {
            // The timer stays stopped during the refresh so ticks do not overlap, and the finally
            // block restarts it even if the update throws. After Dispose the tick returns while
            // stopped, which ends polling.
            _progressTimer.Stop();
            if (_disposed) return;
            try
            {
                UpdateUiStatus();
            }
            finally
            {
                _progressTimer.Start();
            }
        }

        public void UpdateUiStatus()
        {
            // Takes a fresh status snapshot from the video on each call.
            UpdateUiStatus(_videoBox.GetPlayerStatus());
        }

        private void UpdateUiStatus(IPlayerStatus status)
        {
            // A null status leaves every control as it is; controls left out by the layout are
            // null and skipped below.
            if (status == null) return;

            // Play and stop are enabled only while the video has a filename, and Enabled is
            // written only when it differs.
            if (String.IsNullOrEmpty(_videoBox.Filename))
            {
                if (PlayPauseBtn != null && PlayPauseBtn.Enabled)
                    PlayPauseBtn.Enabled = false;
                if (StopBtn != null && StopBtn.Enabled)
                    StopBtn.Enabled = false;
            }
            else
            {
                if (PlayPauseBtn != null && !PlayPauseBtn.Enabled)
                    PlayPauseBtn.Enabled = true;
                if (StopBtn != null && !StopBtn.Enabled)
                    StopBtn.Enabled = true;
            }

            // Update Play/Pause Status
            if (PlayPauseBtn != null)
                PlayPauseBtn.AudioCue = status.PlayerState == PlayerState.Running ? TextPause() : TextPlay();

            // Update Repeat Status
            if (RepeatBtn != null)
            {
                // The repeat and mute images are disposed and reloaded from resources on every
                // refresh, so every 500 ms while polling.
                RepeatBtn.Image?.Dispose();
                RepeatBtn.Image = ImageFactory.LoadFromResource(status.Repeat ? "RepeatOn" : "Repeat");
                if (RepeatLabel != null)
                {
                    RepeatLabel.Text = status.Repeat ? "ON" : "OFF";
                    TextFormatting labelTextFormat = new TextFormatting(
                        new FontDescr("Gilroy", 10, AtomFontStyle.Bold),
                        status.Repeat ? Color.FromArgb(0, 175, 102) : Color.Black,
                        Color.Transparent);
                    RepeatLabel.SetTextFormat(labelTextFormat);
                }
            }

            // Update Mute
            if (MuteBtn != null)
            {
                MuteBtn.Image?.Dispose();
                if (status.Muted)
                {
                    MuteBtn.Image = ImageFactory.LoadFromResource("Mute");
                    MuteBtn.AudioCue = TextUnmute();
                }
                else
                {
                    MuteBtn.Image = ImageFactory.LoadFromResource("UnMute");
                    MuteBtn.AudioCue = TextMute();
                }
            }

            if (VolSlider != null)
            {
                VolSlider.Set(status.Volume, true);
                VolSlider.Enabled = !status.Muted;
            }

            long curTime = status.Position;
            long duration = status.Duration;
            // Position as a truncated percentage of duration: position 90 of duration 360 gives
            // 25, and a zero duration gives 0.
            double curTimePct = duration > 0 ? ((double)curTime / (double)duration) * 100 : 0;
            TimeLine?.Set((int)curTimePct, true);

            if (ProgressLabel != null)
            {
                // TimeSpan(long) reads its argument as 100-nanosecond ticks, so 900000000 shows as
                // 01:30.
                TimeSpan tsCurrent = new TimeSpan(curTime);
                TimeSpan tsTotal = new TimeSpan(duration);

                // The format depends only on the total: under an hour both sides use mm:ss (01:30
                // / 04:00), and from an hour on both use h:mm:ss (0:01:30 / 1:05:00).
                ProgressLabel.Text = tsTotal.Hours > 0
                    ? tsCurrent.ToString(@"h\:mm\:ss") + " / " + tsTotal.ToString(@"h\:mm\:ss")
                    : tsCurrent.ToString(@"mm\:ss") + " / " + tsTotal.ToString(@"mm\:ss");
            }
        }

        // Localization helper functions

        private static string TextPlay()
        {
            return Translate("videoPlayerControls.play", "Play");
        }

        private static string TextPause()
        {
            return Translate("videoPlayerControls.pause", "Pause");
        }

        private static string TextStop()
        {
            return Translate("videoPlayerControls.stop", "Stop");
        }

        private static string TextReverse()
        {
            return Translate("videoPlayerControls.reverse", "Reverse");
        }

        private static string TextForward()
        {
            return Translate("videoPlayerControls.forward", "Forward");
        }

        private static string TextVolumeDown()
        {
            return Translate("videoPlayerControls.volumeDown", "Volume Down");
        }

        private static string TextVolumeUp()
        {
            return Translate("videoPlayerControls.volumeUp", "Volume Up");
        }

        private static string TextMute()
        {
            return Translate("videoPlayerControls.mute", "Mute");
        }

        private static string TextUnmute()
        {
            return Translate("videoPlayerControls.unmute", "Unmute");
        }

        private static string TextToggleRepeat()
        {
            return Translate("videoPlayerControls.toggleRepeat", "Toggle Repeat");
        }

        /// <summary>
        /// Builds a new TranslatableString per call, pairing the lookup key with the fallback text.
        /// </summary>
        private static string Translate(string key, string fallback)
        {
            return TranslationService.Instance.Translate(new TranslatableString(key, fallback));
        }

        /// <summary>
        /// Cleans up only once, guarded by _disposed, and only when disposing is true. HideControls
        /// removes and unwires the controls before the ItemCompleted subscription and the timer are
        /// released.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                HideControls();
                _progressTimer.Stop();
                _videoBox.ItemCompleted -= CurPlayer_ItemCompleted;
                // After HideControls on shown controls this field is already null; the check
                // covers a slider assigned directly without ShowControls.
                if (_volSlider != null)
                    _volSlider.ValueChanged -= VolSlider_ValueChanged;
                _progressTimer.Elapsed -= ProgressTimer_Tick;
                _progressTimer.Dispose();
            }

            _disposed = true;
        }

        // Implement IDisposable.
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
