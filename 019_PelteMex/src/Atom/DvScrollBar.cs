/*
 * Implements a scroll-bar control that also serves as a spin button, track bar, drag bar or
 * progress bar, chosen by the ScrollStyle flags. It keeps an integer value inside a min/max range
 * with a line increment and a page size. Each value change goes through SetValue, which clamps the
 * value and can rebuild the arrow, track, thumb and progress-fill rectangles in CalculateRects.
 * Mouse presses pick a part, and a timer repeats arrow and page steps while the button is held.
 * Thumb drags turn pixel positions back into values in SetPosHorizontal and SetPosVertical. The
 * range and style are saved to and loaded from XML; the current value is not.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Xml;
using AtlasCore.Refactor.RubiconRefactorInterfaces;
using CommonRefactor.Base.Threading;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.Themes;

namespace PelteMex.Atom
{
    public class DvScrollBar : AtomClosed
    {
        #region Member_Variable_Declarations

        /// <summary>
        /// Version string written as the "version" attribute by Save.
        /// </summary>
        private readonly string _currentVersion = "1.0";

        /// <summary>
        /// When true, a Down select on a TrackBar does nothing instead of opening a number picker.
        /// </summary>
        public bool SuppressNumberPicker { get; set; }

        /// <summary>
        /// Element name for this atom in Save, and the value XmlNode_ObjectProp returns.
        /// </summary>
        public new static string XmlNode_Object = "DvScrollBar";

        /// <summary>
        /// Handler for OnOpenNumberPicker; OnSelect assigns its return value to Value, so it must
        /// return the new value and not a status code.
        /// </summary>
        public delegate int OpenNumberPicker(object sender);
        public event OpenNumberPicker OnOpenNumberPicker;
        #endregion

        #region Atom Properties

        public override string XmlNode_ObjectProp => XmlNode_Object;
        public override string FriendlyObjectName => "Scroll Bar";

        /// <summary>
        /// Property list returned by GetPropertyEnumerator.
        /// </summary>
        private AtomPropertyDef[] _properties = new[]
        {
            new AtomPropertyDef("Hidden", AtomPropertyType.Hidden),
            new AtomPropertyDef("Disabled", AtomPropertyType.Disabled),
            new AtomPropertyDef("Locked", AtomPropertyType.Locked),
            new AtomPropertyDef("Name", AtomPropertyType.ObjectName),
            new AtomPropertyDef("Style", AtomPropertyType.Generic),
            new AtomPropertyDef("Value", AtomPropertyType.Generic),
            new AtomPropertyDef("MaxVal", AtomPropertyType.Generic),
            new AtomPropertyDef("MinVal", AtomPropertyType.Generic),
            new AtomPropertyDef("Increment", AtomPropertyType.Generic),
            new AtomPropertyDef("PageSize", AtomPropertyType.Generic),
            new AtomPropertyDef("AudioCue", AtomPropertyType.Generic),
            new AtomPropertyDef("HorizontalAlignment", AtomPropertyType.HorizontalAlignment),
            new AtomPropertyDef("VerticalAlignment", AtomPropertyType.VerticalAlignment)
        };
        #endregion

        #region Protected_Member_Variables

        /// <summary>
        /// Context captured in the constructor; SetValue posts Invalidate through it, so a redraw
        /// requested from the timer thread runs on the thread that built the control.
        /// </summary>
        private SynchronizationContext _SyncContext;

        /// <summary>
        /// Layout rectangles in client coordinates, rebuilt by CalculateRects; the thumb and
        /// progress fill are also moved directly while dragging.
        /// </summary>
        protected Rectangle _thumbRect;
        protected Rectangle _trackRect;
        /// <summary>
        /// Index 0 is the minus arrow (left or top) and index 1 the plus arrow (right or bottom).
        /// Styles without arrows leave both at zero size, so their Contains hit tests never match.
        /// </summary>
        protected Rectangle[] _arrowRect;
        protected Rectangle _progressFillRect;

        protected int _minVal;
        protected int _maxVal;
        protected int _increment;
        protected int _pageSize;
        /// <summary>
        /// Current value. SetValue keeps it between _minVal and _maxVal + 1 - _pageSize, so the
        /// default 0..100 with page 10 tops out at 91.
        /// </summary>
        protected int _curVal;

        protected ScrollStyle _style;
        /// <summary>
        /// False for TrackBar styles, whose thumb keeps a fixed size instead of being scaled to the
        /// page size.
        /// </summary>
        protected bool _resizeThumb;
        /// <summary>
        /// Pointer offset from the thumb's top-left corner at drag start, so the thumb does not
        /// jump to the pointer while dragging.
        /// </summary>
        protected Point _mouseOfs;
        /// <summary>
        /// Whether the pointer is down over the pressed arrow; OnMouseMove uses it to pause and
        /// resume auto-repeat as the pointer leaves and re-enters the arrow.
        /// </summary>
        protected bool _mouseDown;
        /// <summary>
        /// Auto-repeat timer: the first tick waits _firstPressDelay, and later ticks wait
        /// _repeatDelay.
        /// </summary>
        protected System.Timers.Timer _btnTimer;

        #endregion

        #region Constructors/Destructor

        /// <summary>
        /// Defaults to a horizontal bar with range 0..100, increment 1 and page size 10 through the
        /// chained constructors.
        /// </summary>
        public DvScrollBar(MainWindow mainWindow)
            : this(mainWindow, ScrollStyle.Horizontal) { }

        public DvScrollBar(MainWindow mainWindow, System.Xml.XPath.XPathNavigator node, bool bDisplay)
            : this(mainWindow)
        {
            // Load replaces the default range and style, then recalculates the layout.
            Load(node, bDisplay);
        }

        public DvScrollBar(MainWindow mainWindow, ScrollStyle style)
            : this(mainWindow, style, 0, 100, 1, 10) { }

        public DvScrollBar(MainWindow mainWindow, ScrollStyle eStyle, int nMin, int nMax, int nIncrement, int nPageSize)
            : base(mainWindow)
        {
            // Must be captured on the UI thread; SetValue posts to it and would throw if it were
            // null.
            _SyncContext = SynchronizationContext.Current;
            _arrowRect = new Rectangle[2];

            _minVal = nMin;
            _maxVal = nMax;
            _increment = nIncrement;
            _pageSize = nPageSize;
            // Starts at the minimum; later SetValue calls clamp it if the range changes.
            _curVal = nMin;

            SetStyle(eStyle);
            MousePart = ScrollPart.None;

            _btnTimer = new System.Timers.Timer();
            _btnTimer.Elapsed += _btnTimerElapsed;
            // Elapsed is raised through this synchronizing object rather than directly on a
            // thread-pool thread.
            _btnTimer.SynchronizingObject = new SynchronizationContextInvoke(_btnTimer);

            SuppressNumberPicker = false;
        }

        #endregion

        #region Public_Methods

        public Rectangle ThumbRect => _thumbRect;
        public Rectangle TrackRect => _trackRect;
        public Rectangle[] ArrowRect => _arrowRect;
        public Rectangle ProgressFillRect => _progressFillRect;
        public ScrollPart MousePart { get; protected set; }

        /// <summary>
        /// True if any bit of eStyle is set, so a combined mask matches on any one of its flags.
        /// </summary>
        public bool HasStyle(ScrollStyle eStyle)
        {
            return (_style & eStyle) != 0;
        }

        /// <summary>
        /// Clamps the value and rebuilds the rectangles. It raises no ValueChanged and no scroll
        /// event, which suits programmatic updates.
        /// </summary>
        public void Set(int nVal, bool bDraw)
        {
            SetValue(null, MouseEvent.None, nVal, true, bDraw, false);
        }

        /// <summary>
        /// Replaces the whole range before clamping, so nVal is checked against the new limits; the
        /// overload without bDraw redraws.
        /// </summary>
        public void Set(int nVal, int nMin, int nMax, int nIncrement, int nPageSize)
        {
            Set(nVal, nMin, nMax, nIncrement, nPageSize, true);
        }
        public void Set(int nVal, int nMin, int nMax, int nIncrement, int nPageSize, bool bDraw)
        {
            _minVal = nMin;
            _maxVal = nMax;
            _increment = nIncrement;
            _pageSize = nPageSize;
            SetValue(null, MouseEvent.None, nVal, true, bDraw, false);
        }

        /// <summary>
        /// The public step methods go through PerformMinusOne/PerformPlusOne, so Spin inversion and
        /// page-sized steps in scanning input also apply to them. The auto-repeat timer calls them.
        /// </summary>
        public void LineMinus()
        {
            PerformMinusOne(MouseEvent.None);
        }

        public void LinePlus()
        {
            PerformPlusOne(MouseEvent.None);
        }

        public void PageMinus()
        {
            PageMinus(null, MouseEvent.None);
        }

        public void PagePlus()
        {
            PagePlus(null, MouseEvent.None);
        }
        #endregion

        #region Protected_Methods

        protected void SetStyle(ScrollStyle eStyle)
        {
            _style = eStyle;
            // _resizeThumb is cleared only when the TrackBar bit is set; every other combination
            // gets a proportional thumb.
            _resizeThumb = (_style & ScrollStyle.TrackBar) != ScrollStyle.TrackBar;
        }

        /// <summary>
        /// Zeroes the rectangles that the current style never recalculates, so leftovers from an
        /// earlier style do not stay drawn or hittable. It then re-runs layout without redrawing or
        /// notifying.
        /// </summary>
        protected void SetClientRects()
        {
            Rectangle recClient = ClientRect;
            if (HasStyle(ScrollStyle.TrackBar) || HasStyle(ScrollStyle.DragBar) || HasStyle(ScrollStyle.ProgressBar))
            {
                _arrowRect[0].X = _arrowRect[0].Y = _arrowRect[0].Width = _arrowRect[0].Height = _arrowRect[1].X = _arrowRect[1].Y = _arrowRect[1].Width = _arrowRect[1].Height = 0;
            }
            else if (HasStyle(ScrollStyle.Spin))
            {
                _progressFillRect.X = _progressFillRect.Y = _progressFillRect.Width = _progressFillRect.Height = _trackRect.X = _trackRect.Y = _trackRect.Width = _trackRect.Height = 0;
            }
            SetValue(null, MouseEvent.None, _curVal, true, false, false);
        }

        #endregion

        #region Virtual_Overrides

        /// <summary>
        /// Order matters: the track depends on the arrow size, the thumb is placed inside the
        /// track, and the TrackBar progress fill uses the thumb width. If the Horizontal bit is not
        /// set, the vertical layout is used.
        /// </summary>
        protected void CalculateRects()
        {
            if (HasStyle(ScrollStyle.Horizontal))
            {
                CalculateHorizontalArrowRects();
                CalculateHorizontalTrackRects();
                CalculateHorizontalThumbRects();
                CalculateHorizontalProgressRects();
            }
            else
            {
                CalculateVerticalArrowRects();
                CalculateVerticalTrackRects();
                CalculateVerticalThumbRects();
                CalculateVerticalProgressRects();
            }
        }

        /// <summary>
        /// For regular bars each arrow is _arrowSize wide at either end. For Spin the client is
        /// split in half, e.g. width 101 gives a left arrow of 50 and a right arrow of 51 starting
        /// at X+50.
        /// </summary>
        protected void CalculateHorizontalArrowRects()
        {
            Rectangle recClient = ClientRect;
            int nSize = _arrowSize;
            if (!HasStyle(ScrollStyle.TrackBar) && !HasStyle(ScrollStyle.DragBar) && !HasStyle(ScrollStyle.ProgressBar))
            {
                _arrowRect[0].X = recClient.X;
                _arrowRect[0].Y = recClient.Y;
                _arrowRect[0].Height = recClient.Height;
                _arrowRect[1].Y = recClient.Y;
                _arrowRect[1].Height = recClient.Height;

                if (HasStyle(ScrollStyle.Spin))
                {
                    _arrowRect[0].Width = (recClient.Width) / 2;
                    _arrowRect[1].Width = recClient.Width - _arrowRect[0].Width;
                }
                else
                {
                    _arrowRect[0].Width = nSize;
                    _arrowRect[1].Width = nSize;
                }

                _arrowRect[1].X = recClient.X + recClient.Width - _arrowRect[1].Width;
            }
        }

        protected void CalculateVerticalArrowRects()
        {
            Rectangle recClient = ClientRect;
            int nSize = _arrowSize;
            if (!HasStyle(ScrollStyle.TrackBar) && !HasStyle(ScrollStyle.DragBar) && !HasStyle(ScrollStyle.ProgressBar))
            {
                _arrowRect[0].X = recClient.X;
                _arrowRect[0].Y = recClient.Y;
                _arrowRect[0].Width = recClient.Width;
                _arrowRect[1].X = recClient.X;
                _arrowRect[1].Width = recClient.Width;

                if (HasStyle(ScrollStyle.Spin))
                {
                    _arrowRect[0].Height = (recClient.Height) / 2;
                    _arrowRect[1].Height = recClient.Height - _arrowRect[0].Height;
                }
                else
                {
                    _arrowRect[0].Height = nSize;
                    _arrowRect[1].Height = nSize;
                }

                _arrowRect[1].Y = recClient.Y + recClient.Height - _arrowRect[1].Height;
            }
        }


        /// <summary>
        /// Thumb length is pageSize * trackWidth / range, at least _minThumbLen. For example, a
        /// 0..100 range (101 values), page 10 and a 166-pixel track give 10*166/101 = 16. The
        /// thumb's offset is (cur-min)*(166-16)/(101-10), so the largest value, 91, puts it at 150,
        /// flush with the track's right edge.
        /// </summary>
        protected void CalculateHorizontalThumbRects()
        {
            int nRange;

            nRange = _maxVal - _minVal + 1;

            _thumbRect.Y = _trackRect.Y;
            _thumbRect.Height = _trackRect.Height;
            if (_resizeThumb)
            {
                _thumbRect.Width = (_pageSize) * (_trackRect.Width) / nRange;
                if (_thumbRect.Width < _minThumbLen)
                    _thumbRect.Width = _minThumbLen;
            }
            else
            {
                if (HasStyle(ScrollStyle.ProgressBar))
                {
                    _thumbRect.Height = _trackRect.Height;
                    _thumbRect.Width = _trackRect.Height;
                }
                else
                {
                    // Fixed-size thumb taken from the theme's part size.
                    int width = _propHelper.GetPartSize(12, ThemePartDimension.Width);
                    _thumbRect.Width = width;
                }
            }
            if (_thumbRect.Width > _trackRect.Width)
            {
                _thumbRect.Width = _trackRect.Width;
            }
            _thumbRect.X = _trackRect.X;
            // When the page covers the whole range, the thumb stays at the track start, which also
            // avoids dividing by zero.
            if (nRange - _pageSize > 0)
            {
                _thumbRect.X += (_curVal - _minVal) * (_trackRect.Width - _thumbRect.Width) / (nRange - _pageSize);
            }
        }

        /// <summary>
        /// Vertical counterpart of CalculateHorizontalThumbRects, using heights instead of widths.
        /// </summary>
        protected void CalculateVerticalThumbRects()
        {
            int nRange;

            nRange = _maxVal - _minVal + 1;

            _thumbRect.X = _trackRect.X;
            _thumbRect.Width = _trackRect.Width;
            if (_resizeThumb)
            {
                _thumbRect.Height = (_pageSize) * (_trackRect.Height) / nRange;
                if (_thumbRect.Height < _minThumbLen)
                    _thumbRect.Height = _minThumbLen;
            }
            else
            {
                if (HasStyle(ScrollStyle.ProgressBar))
                {
                    _thumbRect.Height = _trackRect.Height;
                    _thumbRect.Width = _trackRect.Height;
                }
                else
                {
                    int height = _propHelper.GetPartSize(13, ThemePartDimension.Height);
                    _thumbRect.Height = height;
                }
            }
            if (_thumbRect.Height > _trackRect.Height)
            {
                _thumbRect.Height = _trackRect.Height;
            }

            _thumbRect.Y = _trackRect.Y;
            if (nRange - _pageSize > 0)
            {
                _thumbRect.Y += (_curVal - _minVal) * (_trackRect.Height - _thumbRect.Height) / (nRange - _pageSize);
            }
        }

        /// <summary>
        /// TrackBar, DragBar and ProgressBar styles have no arrows, so the track fills the client.
        /// Otherwise it is inset by one arrow at each end, e.g. 200 wide with 17-pixel arrows gives
        /// X+17 and width 166. Spin leaves the track untouched, and SetClientRects has already
        /// zeroed it.
        /// </summary>
        protected void CalculateHorizontalTrackRects()
        {
            Rectangle recClient = ClientRect;
            int nSize = _arrowSize;
            int nMax = _maxVal;
            int nMin = _minVal;

            if (HasStyle(ScrollStyle.TrackBar) || HasStyle(ScrollStyle.DragBar) || HasStyle(ScrollStyle.ProgressBar))
                nSize = 0;
            if (!HasStyle(ScrollStyle.Spin))
            {
                _trackRect.X = recClient.X + nSize;
                _trackRect.Y = recClient.Y;
                _trackRect.Width = recClient.Width - (nSize * 2);
                _trackRect.Height = recClient.Height;
            }
        }

        protected void CalculateVerticalTrackRects()
        {
            Rectangle recClient = ClientRect;
            int nSize = _arrowSize;
            int nMax = _maxVal;
            int nMin = _minVal;

            if (HasStyle(ScrollStyle.TrackBar) || HasStyle(ScrollStyle.DragBar) || HasStyle(ScrollStyle.ProgressBar))
                nSize = 0;
            if (!HasStyle(ScrollStyle.Spin))
            {
                _trackRect.X = recClient.X;
                _trackRect.Y = recClient.Y + nSize;
                _trackRect.Width = recClient.Width;
                _trackRect.Height = recClient.Height - (nSize * 2);
            }
        }


        /// <summary>
        /// Fill only for ProgressBar without Spin. It grows linearly from the track start: a 0..100
        /// range with page 10, value 45 and a 200-pixel track gives 45*200/91 = 98. With TrackBar
        /// the length is reduced by half the thumb width, and the result is capped at the track
        /// width.
        /// </summary>
        protected void CalculateHorizontalProgressRects()
        {
            if (HasStyle(ScrollStyle.Spin) || !HasStyle(ScrollStyle.ProgressBar))
                return;

            int nRange = _maxVal - _minVal + 1;
            _progressFillRect.X = _trackRect.X;
            _progressFillRect.Y = _trackRect.Y;
            _progressFillRect.Height = _trackRect.Height;
            if (nRange - _pageSize <= 0)
                _progressFillRect.Width = 0;
            else if (!HasStyle(ScrollStyle.TrackBar))
            {
                _progressFillRect.Width = (_curVal - _minVal) * _trackRect.Width / (nRange - _pageSize);
            }
            else
            {
                _progressFillRect.Width = (_curVal - _minVal) * (_trackRect.Width - (_thumbRect.Width / 2)) / (nRange - _pageSize);
            }
            if (_progressFillRect.Width > _trackRect.Width)
                _progressFillRect.Width = _trackRect.Width;
        }

        /// <summary>
        /// Vertical counterpart of CalculateHorizontalProgressRects; the fill grows downward from
        /// the track top.
        /// </summary>
        protected void CalculateVerticalProgressRects()
        {
            if (HasStyle(ScrollStyle.Spin) || !HasStyle(ScrollStyle.ProgressBar))
                return;

            int nRange = _maxVal - _minVal + 1;
            _progressFillRect.X = _trackRect.X;
            _progressFillRect.Y = _trackRect.Y;
            _progressFillRect.Width = _trackRect.Width;
            if (nRange - _pageSize <= 0)
                _progressFillRect.Height = 0;
            else if (!HasStyle(ScrollStyle.TrackBar))
            {
                _progressFillRect.Height = (_curVal - _minVal) * _trackRect.Height / (nRange - _pageSize);
            }
            else
            {
                _progressFillRect.Height = (_curVal - _minVal) * (_trackRect.Height - (_thumbRect.Height / 2)) / (nRange - _pageSize);
            }
            if (_progressFillRect.Height > _trackRect.Height)
                _progressFillRect.Height = _trackRect.Height;
        }

        /// <summary>
        /// Does nothing without subscribers. The reported orientation is Horizontal only when that
        /// bit is set, and Vertical otherwise.
        /// </summary>
        protected void SendScrollEvent(ScrollEventType eType, int nOldVal, int nNewVal)
        {
            if (ScrollMoved == null)
                return;

            ScrollEventArgs recEventArgs
            = new ScrollEventArgs(eType, nOldVal, nNewVal, (_style & ScrollStyle.Horizontal) == ScrollStyle.Horizontal ? ScrollStyle.Horizontal : ScrollStyle.Vertical);
            ScrollMoved.Invoke(this, recEventArgs);
        }

        /// <summary>
        /// Moves the thumb's leading edge to pixel nPos and derives the value from where it lands.
        /// </summary>
        protected void SetPos(IAtomDC dc, MouseEvent eEvent, int nPos)
        {
            if (HasStyle(ScrollStyle.Horizontal))
                SetPosHorizontal(dc, eEvent, nPos);
            else
                SetPosVertical(dc, eEvent, nPos);
        }

        /// <summary>
        /// Vertical version of SetPosHorizontal, using Y and heights.
        /// </summary>
        protected void SetPosVertical(IAtomDC dc, MouseEvent eEvent, int nPos)
        {
            int nCurPos = _curVal;

            int nRange = _maxVal - _minVal + 1;
            int nTemp = nPos;
            if (nTemp < _trackRect.Y)
            {
                nTemp = _trackRect.Y;
                if (HasStyle(ScrollStyle.ProgressBar))
                    _progressFillRect.Height = 0;
            }
            else if (nTemp > _trackRect.Bottom - _thumbRect.Height)
            {
                nTemp = _trackRect.Bottom - _thumbRect.Height;
                if (HasStyle(ScrollStyle.ProgressBar))
                    _progressFillRect.Height = _trackRect.Height;
            }
            _thumbRect.Y = nTemp;
            _progressFillRect.Height = nTemp - _trackRect.Y + (_thumbRect.Height / 2);
            if (_trackRect.Height - _thumbRect.Height > 0)
                SetValue(dc, eEvent, (_minVal + (_thumbRect.Y - _trackRect.Y) * (nRange - _pageSize) / (_trackRect.Height - _thumbRect.Height)), false, true, true);
        }

        /// <summary>
        /// Clamps nPos so the thumb stays inside the track. It then maps pixels back to a value:
        /// with a 150-pixel free run and a 0..100 range with page 10, an offset of 75 gives 0 +
        /// 75*91/150 = 45. The fill is set to reach the thumb centre.
        /// </summary>
        protected void SetPosHorizontal(IAtomDC dc, MouseEvent eEvent, int nPos)
        {
            int nCurPos = _curVal;

            int nRange = _maxVal - _minVal + 1;
            int nTemp = nPos;
            if (nTemp < _trackRect.X)
            {
                nTemp = _trackRect.X;
                if (HasStyle(ScrollStyle.ProgressBar))
                    _progressFillRect.Width = 0;
            }
            else if (nTemp > _trackRect.Right - _thumbRect.Width)
            {
                nTemp = _trackRect.Right - _thumbRect.Width;
                if (HasStyle(ScrollStyle.ProgressBar))
                    _progressFillRect.Width = _trackRect.Width;
            }
            _thumbRect.X = nTemp;
            _progressFillRect.Width = nTemp - _trackRect.X + (_thumbRect.Width / 2);
            // Passes bSetPos false so the thumb stays at the exact dragged pixel instead of
            // snapping to the value's computed position. Notification is on, so ValueChanged
            // fires.
            if (_trackRect.Width - _thumbRect.Width > 0)
                SetValue(dc, eEvent, (_minVal + (_thumbRect.X - _trackRect.X) * (nRange - _pageSize) / (_trackRect.Width - _thumbRect.Width)), false, true, true);
        }

        /// <summary>
        /// Central value setter that every path uses. It clamps the value, optionally recomputes
        /// layout (bSetPos), posts a redraw (bDraw), and raises ValueChanged only when bNotify is
        /// set and the value actually changed.
        /// </summary>
        protected void SetValue(IAtomDC dc, MouseEvent eEvent, int nVal, bool bSetPos, bool bDraw, bool bNotify)
        {
            int nRange = _maxVal - _minVal + 1;

            if (nVal < _minVal)
                nVal = _minVal;
            else if (nVal > _maxVal + 1 - _pageSize)
                nVal = _maxVal + 1 - _pageSize;
            int nOldVal = _curVal;

            // A zero-sized range leaves the value and layout untouched.
            if (nRange == 0)
                return;
            _curVal = nVal;
            if (bSetPos)
                CalculateRects();
            if (bDraw)
                _SyncContext.Post(delegate { Invalidate(); }, null);
            if (nOldVal != _curVal)
            {
                if (bNotify && ValueChanged != null)
                {
                    ValueChanged.Invoke(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Line and page steps send their scroll event only when clamping let the value move, so
        /// pressing an arrow at a limit stays silent.
        /// </summary>
        protected void LineMinus(IAtomDC dc, MouseEvent eEvent)
        {
            int nOldVal = _curVal;
            SetValue(dc, eEvent, _curVal - _increment, true, true, true);
            if (nOldVal != _curVal)
            {
                SendScrollEvent(ScrollEventType.SmallDecrement, nOldVal, _curVal);
            }
        }
        protected void LinePlus(IAtomDC dc, MouseEvent eEvent)
        {
            int nOldVal = _curVal;
            SetValue(dc, eEvent, _curVal + _increment, true, true, true);
            if (nOldVal != _curVal)
            {
                SendScrollEvent(ScrollEventType.SmallIncrement, nOldVal, _curVal);
            }
        }

        protected void PageMinus(IAtomDC dc, MouseEvent eEvent)
        {
            int nOldVal = _curVal;
            SetValue(dc, eEvent, _curVal - _pageSize, true, true, true);
            if (nOldVal != _curVal)
            {
                SendScrollEvent(ScrollEventType.LargeDecrement, nOldVal, _curVal);
            }
        }
        protected void PagePlus(IAtomDC dc, MouseEvent eEvent)
        {
            int nOldVal = _curVal;
            SetValue(dc, eEvent, _curVal + _pageSize, true, true, true);
            if (nOldVal != _curVal)
            {
                SendScrollEvent(ScrollEventType.LargeIncrement, nOldVal, _curVal);
            }
        }

        /// <summary>
        /// Stopped while stepping so a slow step cannot overlap the next tick. The interval
        /// switches from the first-press delay to the repeat delay, and the step follows the part
        /// recorded by OnMouseDown. PageMinus/PagePlus here always page toward the original press,
        /// even once the thumb has passed the pointer.
        /// </summary>
        protected void _btnTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            _btnTimer.Stop();
            _btnTimer.Interval = _repeatDelay;

            if (MousePart == ScrollPart.ArrowMinus)
                LineMinus();
            else if (MousePart == ScrollPart.ArrowPlus)
                LinePlus();
            else if (MousePart == ScrollPart.PagePlus)
                PagePlus();
            else if (MousePart == ScrollPart.PageMinus)
                PageMinus();

            _btnTimer.Start();
        }

        /// <summary>
        /// Ignores sources of other types entirely, without calling the base copy. Otherwise it
        /// copies range, style and layout so the copy draws identically before its next layout
        /// pass.
        /// </summary>
        protected override void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy)
        {
            if (!(sourceAtom is DvScrollBar source))
                return;

            base.CopyOrClone(sourceAtom, isCopy, fullCopy);

            this._thumbRect = source._thumbRect;
            this._trackRect = source._trackRect;
            for (int n = 0; n < _arrowRect.Length; n++)
            {
                this._arrowRect[n] = source._arrowRect[n];
            }
            this._minVal = source._minVal;
            this._maxVal = source._maxVal;
            this._increment = source._increment;
            this._pageSize = source._pageSize;
            this._curVal = source._curVal;
            this._style = source._style;
            this._resizeThumb = source._resizeThumb;
        }

            /// <summary>
            /// Reads child elements by case-insensitive name and in any order; unknown elements are
            /// skipped. The current value is not stored, so after loading it is re-clamped into the
            /// loaded range by SetClientRects.
            /// </summary>
            public override bool Load(System.Xml.XPath.XPathNavigator node, bool bDisplay)
        {
            string strVersion = node.GetAttribute("version", string.Empty);

            System.Xml.XPath.XPathNodeIterator nodeIterator = node.SelectChildren(System.Xml.XPath.XPathNodeType.Element);
            while (nodeIterator.MoveNext())
            {
                if (string.Equals(nodeIterator.Current.Name, "minVal", StringComparison.OrdinalIgnoreCase))
                {
                    _minVal = TextConverter.Int(nodeIterator.Current.GetAttribute(XmlAttr_Value, string.Empty), 0);
                }
                else if (string.Equals(nodeIterator.Current.Name, "maxVal", StringComparison.OrdinalIgnoreCase))
                {
                    _maxVal = TextConverter.Int(nodeIterator.Current.GetAttribute(XmlAttr_Value, string.Empty), 0);
                }
                else if (string.Equals(nodeIterator.Current.Name, "increment", StringComparison.OrdinalIgnoreCase))
                {
                    _increment = TextConverter.Int(nodeIterator.Current.GetAttribute(XmlAttr_Value, string.Empty), 0);
                }
                else if (string.Equals(nodeIterator.Current.Name, "pageSize", StringComparison.OrdinalIgnoreCase))
                {
                    _pageSize = TextConverter.Int(nodeIterator.Current.GetAttribute(XmlAttr_Value, string.Empty), 0);
                }
                else if (string.Equals(nodeIterator.Current.Name, "style", StringComparison.OrdinalIgnoreCase))
                {
                    // Vertical is passed as the fallback style to the enum conversion.
                    SetStyle((ScrollStyle)TextConverter.Enum(typeof(ScrollStyle), nodeIterator.Current.GetAttribute(XmlAttr_Value, string.Empty), ScrollStyle.Vertical));
                }
                else if (string.Equals(nodeIterator.Current.Name, base.XmlNode_ObjectProp, StringComparison.OrdinalIgnoreCase))
                {
                    base.Load(nodeIterator.Current, bDisplay);
                }
            }

            SetClientRects();

            return true;
        }
        
        
        /// <summary>
        /// Writes one element per range field and the style, each with a value attribute. The base
        /// atom's data follows inside the same element, matching the layout Load reads.
        /// </summary>
        public override void Save(XmlWriter outputWriter)
        {
            outputWriter.WriteStartElement(XmlNode_Object);

            outputWriter.WriteAttributeString("version", _currentVersion);
            outputWriter.WriteAttributeString(XmlNode_Name, this.Name);
            outputWriter.WriteStartElement("minVal");
            outputWriter.WriteAttributeString(XmlAttr_Value, _minVal.ToString());
            outputWriter.WriteEndElement();
            outputWriter.WriteStartElement("maxVal");
            outputWriter.WriteAttributeString(XmlAttr_Value, _maxVal.ToString());
            outputWriter.WriteEndElement();
            outputWriter.WriteStartElement("increment");
            outputWriter.WriteAttributeString(XmlAttr_Value, _increment.ToString());
            outputWriter.WriteEndElement();
            outputWriter.WriteStartElement("pageSize");
            outputWriter.WriteAttributeString(XmlAttr_Value, _pageSize.ToString());
            outputWriter.WriteEndElement();
            outputWriter.WriteStartElement("style");
            outputWriter.WriteAttributeString(XmlAttr_Value, _style.ToString());
            outputWriter.WriteEndElement();

            base.Save(outputWriter);

            outputWriter.WriteEndElement();
        }

        /// <summary>
        /// Ignored while another part is held. Hit tests run in order: minus arrow, plus arrow,
        /// thumb, then track. Arrow and page presses step once immediately and start the
        /// auto-repeat timer. Mouse capture is taken only when a part was hit.
        /// </summary>
        public override void OnMouseDown(MouseEventArgs e)
        {
            if (MousePart != ScrollPart.None)
                return;
            _mouseDown = true;
            bool bHit = true;
            if (_arrowRect[0].Contains(e.Location))
            {
                MousePart = ScrollPart.ArrowMinus;
                PerformMinusOne(MouseEvent.Click);
                _btnTimer.Interval = _firstPressDelay;
                _btnTimer.Start();
                Invalidate();
            }
            else if (_arrowRect[1].Contains(e.Location))
            {
                MousePart = ScrollPart.ArrowPlus;
                PerformPlusOne(MouseEvent.Click);
                _btnTimer.Interval = _firstPressDelay;
                _btnTimer.Start();
                Invalidate();
            }
            else if (_thumbRect.Contains(e.Location))
            {
                // MaxScrollArrow is the same enum value as Thumb and marks a drag in progress for
                // OnMouseMove.
                MousePart = ScrollPart.MaxScrollArrow;
                _mouseOfs.X = e.X - _thumbRect.X;
                _mouseOfs.Y = e.Y - _thumbRect.Y;
                SendScrollEvent(ScrollEventType.ThumbTrack, _curVal, _curVal);
            }
            else if (_trackRect.Contains(e.Location))
            {
                // With NoPageScroll a track click centres the thumb on the pointer and starts a
                // drag, instead of paging.
                if (HasStyle(ScrollStyle.NoPageScroll))
                {
                    int nOldVal = _curVal;
                    MousePart = ScrollPart.MaxScrollArrow;
                    if (HasStyle(ScrollStyle.Horizontal))
                        SetPos(null, MouseEvent.Click, e.X - (_thumbRect.Width / 2));
                    else
                        SetPos(null, MouseEvent.Click, e.Y - (_thumbRect.Height / 2));
                    _mouseOfs.X = e.X - _thumbRect.X;
                    _mouseOfs.Y = e.Y - _thumbRect.Y;
                    if (nOldVal != _curVal)
                    {
                        SendScrollEvent(ScrollEventType.ThumbTrack, nOldVal, _curVal);
                    }
                }
                else
                {
                    // Pages toward the side of the thumb that was clicked; a click at or past the
                    // thumb's leading edge pages forward.
                    if ((HasStyle(ScrollStyle.Horizontal) && (e.X < _thumbRect.X)) || (HasStyle(ScrollStyle.Vertical) && (e.Y < _thumbRect.Y)))
                    {
                        MousePart = ScrollPart.PageMinus;
                        PageMinus();
                    }
                    else
                    {
                        MousePart = ScrollPart.PagePlus;
                        PagePlus();
                    }
                    _btnTimer.Interval = _firstPressDelay;
                    _btnTimer.Start();
                }
            }
            else
            {
                bHit = false;
            }
            if (bHit)
                MouseCapture = true;
        }

        /// <summary>
        /// In Spin style the plus arrow decrements and the minus arrow increments.
        /// </summary>
        private void PerformPlusOne(MouseEvent eEvent)
        {
            if (HasStyle(ScrollStyle.Spin))
            {
                MinusOneForSelection(eEvent);
            }
            else
            {
                PlusOneForSelection(eEvent);
            }
        }

        private void PerformMinusOne(MouseEvent eEvent)
        {
            if (HasStyle(ScrollStyle.Spin))
            {
                PlusOneForSelection(eEvent);
            }
            else
            {
                MinusOneForSelection(eEvent);
            }
        }

        /// <summary>
        /// In scanning input each step moves a whole page instead of one increment.
        /// </summary>
        private void PlusOneForSelection(MouseEvent eEvent)
        {
            if (MainWindowHost.InputType == InputMethodType.Scanning)
                PagePlus();
            else
                LinePlus(null, eEvent);
        }

        private void MinusOneForSelection(MouseEvent eEvent)
        {
            if (MainWindowHost.InputType == InputMethodType.Scanning)
                PageMinus();
            else
                LineMinus(null, eEvent);
        }

        /// <summary>
        /// While an arrow is held, leaving it stops the repeat timer and returning restarts it at
        /// its current interval. During a drag, the thumb's leading edge follows the pointer minus
        /// the grab offset.
        /// </summary>
        public override void OnMouseMove(MouseEventArgs e)
        {
            if (MousePart == ScrollPart.ArrowMinus)
            {
                if (_arrowRect[0].Contains(e.Location))
                {
                    if(_mouseDown == false)
                    {
                        _mouseDown = true;
                        Invalidate();
                        _btnTimer.Start();
                    }
                }
                else
                {
                    if (_mouseDown)
                    {
                        _btnTimer.Stop();
                        _mouseDown = false;
                        Invalidate();
                    }
                }
            }
            else if (MousePart == ScrollPart.ArrowPlus)
            {
                if (_arrowRect[1].Contains(e.Location))
                {
                    if (_mouseDown == false)
                    {
                        _mouseDown = true;
                        Invalidate();
                        _btnTimer.Start();
                    }
                }
                else
                {
                    if (_mouseDown)
                    {
                        _btnTimer.Stop();
                        _mouseDown = false;
                        Invalidate();
                    }
                }
            }
            else if (MousePart == ScrollPart.MaxScrollArrow)
            {
                int nOldVal = _curVal;
                if (HasStyle(ScrollStyle.Horizontal))
                    SetPos(null, MouseEvent.Move, e.X - _mouseOfs.X);
                else
                    SetPos(null, MouseEvent.Move, e.Y - _mouseOfs.Y);
                if (nOldVal != _curVal)
                {
                    SendScrollEvent(ScrollEventType.ThumbTrack, nOldVal, _curVal);
                }
            }
        }

        /// <summary>
        /// Ends any press or drag. It stops auto-repeat, releases capture and sends EndScroll with
        /// the current value as both old and new.
        /// </summary>
        public override void OnMouseUp(MouseEventArgs e)
        {
            if (MousePart == ScrollPart.None)
                return;
            _mouseDown = false;
            _btnTimer.Stop();
            ScrollPart eOldPart = MousePart;
            MousePart = ScrollPart.None;
            if (eOldPart == ScrollPart.MaxScrollArrow)
                Invalidate();
            else
                Invalidate();
            SendScrollEvent(ScrollEventType.EndScroll, _curVal, _curVal);
            MousePart = ScrollPart.None;
            MouseCapture = false;
        }

        /// <summary>
        /// Only TrackBar styles handle Down themselves. Value comes from the OnOpenNumberPicker
        /// handler if one is attached, otherwise from the system number-picker dialog. Either way
        /// it is set through Value, so it is clamped and ValueChanged fires. Because the method is
        /// async void, callers cannot await the dialog.
        /// </summary>
        public override async void OnSelect(OnSelectType type, Atom selected, int id, MouseEventArgs e)
        {
            if (type == OnSelectType.Down)
            {
                if (!HasStyle(ScrollStyle.TrackBar))
                {
                    base.OnSelect(type, selected, id, e);
                    return;
                }
                if (SuppressNumberPicker)
                {
                    return;
                }
                if (OnOpenNumberPicker != null)
                {
                    Value = OnOpenNumberPicker(this);
                    return;
                }
                var dlg = AppMngr.GetSystemDialog<INumberPicker>(_mainWindow);
                dlg.InitializeDialog(Value, MinVal, MaxVal);
                // Execution resumes here after the dialog closes; only an Ok result changes the
                // value.
                var value = await dlg.ShowDlg();
                if (value == DialogReturn.Ok)
                {
                    Value = dlg.IntResult;
                }
            }
            else if ((type == OnSelectType.Up) && !HasStyle(ScrollStyle.TrackBar))
            {
                base.OnSelect(type, selected, id, e);
            }
        }

        /// <summary>
        /// Registers selectable targets for non-pointer input. TrackBar defers to the base atom,
        /// DragBar adds nothing, and other styles add one item per arrow. The item id is the arrow
        /// index, and its audio cue comes from AudioCueFor.
        /// </summary>
        public override void OnAddToScreenModel(System.Collections.Generic.List<IScreenModelItem> modelList, ScreenModelFlags flags, bool isRootAtom)
        {
            if (!Enabled || !Visible)
                return;
            if (Size.Width <= 0 || Size.Height <= 0)
                return;

            if (HasStyle(ScrollStyle.TrackBar))
            {
                base.OnAddToScreenModel(modelList, flags, isRootAtom);
                return;
            }
            if (HasStyle(ScrollStyle.DragBar))
                return;

            Point _handOff = new Point();
            for (int i = 0; i < _arrowRect.Length; i++)
            {
                Rectangle hitTestRect = _arrowRect[i];
                hitTestRect.X += _handOff.X;
                hitTestRect.Y += _handOff.Y;
                // Arrow rectangles are in client coordinates and must be converted to screen space
                // for the model.
                ClientToScreen(ref hitTestRect);
                ScreenModelItem modelItem = new ScreenModelItem(this, hitTestRect, i, AudioCueFor(i), ScreenModelItemFlags.IsSelectable, false);
                modelList.Add(modelItem);
            }
        }

        /// <summary>
        /// Index 0 is the left or top arrow and any other index the right or bottom arrow. Returns
        /// null when neither orientation bit is set.
        /// </summary>
        private string AudioCueFor(int i)
        {
            if (HasStyle(ScrollStyle.Horizontal))
            {
                if (i == 0)
                    return "scroll left";
                return "scroll right";
            }
            if (HasStyle(ScrollStyle.Vertical))
            {
                if (i == 0)
                    return "scroll up";
                return "scroll down";
            }

            return null;
        }

        /// <summary>
        /// Only a size change rebuilds the layout, because all rectangles derive from ClientRect.
        /// </summary>
        public override void OnTransformChanged(AtomTransformType type)
        {
            base.OnTransformChanged(type);
            if ((type & AtomTransformType.Size) != 0)
                SetClientRects();
        }

        #region Public_Properties

        public event EventHandler<ScrollEventArgs> ScrollMoved;
        public event EventHandler ValueChanged;

        /// <summary>
        /// Changing the style recalculates the layout immediately.
        /// </summary>
        public ScrollStyle Style
        {
            get { return _style; }
            set
            {
                SetStyle(value);
                SetClientRects();
            }
        }
        /// <summary>
        /// Setting Value clamps, relayouts, redraws and raises ValueChanged when the value changes,
        /// but sends no ScrollMoved event.
        /// </summary>
        public int Value
        {
            get { return _curVal; }
            set
            {
                SetValue(null, MouseEvent.None, value, true, true, true);
            }
        }

        /// <summary>
        /// These range setters neither re-clamp the value nor rebuild the layout; that waits for
        /// the next Set, Value or size change.
        /// </summary>
        public int MinVal
        {
            get { return _minVal; }
            set { _minVal = value; }
        }

        public int MaxVal
        {
            get { return _maxVal; }
            set { _maxVal = value; }
        }

        public int Increment
        {
            get { return _increment; }
            set { _increment = value; }
        }

        public int PageSize
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }

        public override ThemeClassType ClassType => ThemeClassType.ScrollBar;

        /// <summary>
        /// Also read by CalculateRects, so a change takes effect at the next layout pass.
        /// </summary>
        public int ArrowSize
        {
            get { return _arrowSize; }
            set { _arrowSize = value; }
        }

        /// <summary>
        /// Bit flags combined with |. Horizontal or Vertical picks the orientation; the other bits
        /// choose the variant and its behaviour.
        /// </summary>
        [Flags]
        public enum ScrollStyle
        {
            Horizontal = 0x1,
            Vertical = 0x2,
            NoPageScroll = 0x4,
            TrackBar = 0x8,
            Spin = 0x10,
            DragBar = 0x20,
            ProgressBar = 0x40
        }

        public enum MouseEvent
        {
            None,
            Click,
            Move,
            Release
        }

        /// <summary>
        /// MaxScrollArrow shares Thumb's value, and the code uses it as the drag state. None comes
        /// last and marks no active part.
        /// </summary>
        public enum ScrollPart
        {
            ArrowMinus,
            ArrowPlus,
            Thumb,
            MaxScrollArrow = Thumb,
            PageMinus,
            PagePlus,
            ProgressFill,
            None
        }

        /// <summary>
        /// Layout sizes in pixels and auto-repeat delays in milliseconds.
        /// </summary>
        protected int _minThumbLen = 10;
        protected int _arrowSize = 17;
        protected int _firstPressDelay = 400;
        protected int _repeatDelay = 50;

        public override System.Collections.Generic.IEnumerable<AtomPropertyDef> GetPropertyEnumerator()
        {
            return _properties;
        }

        #endregion
        #endregion
    }
}
