using CommonRefactor.Base.Threading;
using Common.NetStandard;
using DataManager;
using ProjectSys;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Timers;
using PelteMex.AseCore.Engine;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.NetStandard.Media;
using System.Collections.ObjectModel;
using System.Linq;
using AtlasCore.Base.RubiconRefactorInterfaces;
using AtlasCore.Refactor.RubiconRefactorInterfaces;
using PelteMex.AppManager;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.Rubicon.Input;
using PelteMex.LWData;
using PelteMex.Themes;

namespace PelteMex.Atom
{
	/// <summary>
	/// Class MainWindow.
	/// </summary>
	public class MainWindow : AtomOpen, IMainWindow
	{
		/// <summary>
		/// Delegates for Key and keypress events. If defined, these will receive the event.
		/// The MainWindow gets events, but will pass them to the Focus atom unless the
		/// delegates return true.
		/// </summary>
		/// <param name="e">The e.</param>
		/// <returns>bool of event handling.</returns>
		public delegate bool KeyEventDelegate(KeyEventArgs e);

		/// <summary>
		/// Delegate for Keypress events. If defined, thse will receive the event.
		/// The MainWindow gets events, but will pass them to the Focus atom unless the
		/// delegates return true.
		/// </summary>
		/// <param name="e">The e.</param>
		/// <returns>bool of event handling.</returns>
		public delegate bool KeypressEventDelegate(KeyPressEventArgs e);

		/// <summary>
		/// Class ModalStackItem.
		/// </summary>
		public class ModalStackItem
		{
			/// <summary>
			/// The atom
			/// </summary>
			public Atom Atom;

			/// <summary>
			/// The focus
			/// </summary>
			public Atom Focus;

			/// <summary>
			/// Initializes a new instance of the <see cref="ModalStackItem"/> class.
			/// </summary>
			/// <param name="atom">The atom.</param>
			/// <param name="focus">The focus.</param>
			/// <param name="overlayColor">Color of the overlay.</param>
			public ModalStackItem(Atom atom, Atom focus, Color overlayColor)
			{
				Atom = atom;
				Focus = focus;
				OverlayColor = overlayColor;
			}

			/// <summary>
			/// The overlay color
			/// </summary>
			public Color OverlayColor;
		}

		/// <summary>
		/// The key delegate
		/// </summary>
		public KeyEventDelegate KeyDelegate = null;

		/// <summary>
		/// The keypress delegate
		/// </summary>
		public KeypressEventDelegate KeypressDelegate = null;

		private IAppMngr _appMngr = null;

		/// <summary>
		/// The _main window host
		/// </summary>
		private readonly IMainWindowHost _mainWindowHost = null;

		/// <summary>
		/// The _focus
		/// </summary>
		private Atom _focus = null;

		/// <summary>
		/// The _previous focus
		/// </summary>
		private Atom _prevFocus = null;

		/// <summary>
		/// The _mouse capture
		/// </summary>
		private Atom _mouseCapture = null;

		/// <summary>
		/// The _previous mouse atom
		/// </summary>
		private Atom _prevMouseAtom = null;

		/// <summary>
		/// The _previous unexecutable mouse atom
		/// </summary>
		private Atom _prevUnexecutableMouseAtom = null;

		/// <summary>
		/// The _previous drag and drop atom
		/// </summary>
		private Atom _prevDragAndDropAtom = null;

		private bool _childRectChanged = false;

		/// <summary>
		/// The _caret rect
		/// </summary>
		private Rectangle _caretRect = Rectangle.Empty;

		private int _caretBlinkDelay = 750;

		/// <summary>
		/// Occurs when [caret rect changed].
		/// </summary>
		public event System.Action<Rectangle> CaretRectChanged;

		/// <summary>
		/// Occurs when the focus changes.
		/// </summary>
		public event System.Action<FocusChangedEvent> FocusChanged;

		/// <summary>
		/// The project context
		/// </summary>
		private readonly MpsContext _projContext = null;

		/// <summary>
		/// Handler to update screen when execution mode changes
		/// </summary>
		private readonly AseContextList.OnExecutingExclusiveChangedHandler _onExecutingExclusiveChangedHandler;

		/// <summary>
		/// The _predictor
		/// </summary>
		Predictor _predictor = null;

		/// <summary>
		/// The _modal stack
		/// </summary>
		private readonly Stack<ModalStackItem> _modalStack;

		/// <summary>
		/// The _dc
		/// </summary>
		private IAtomDC _dc = null;

		/// <summary>
		/// The _suspend drawing count
		/// </summary>
		private int _suspendDrawingCount = 0;

		/// <summary>
		/// The _prev suspend count
		/// </summary>
		private int _prevSuspendCount = 0;

		/// <summary>
		/// The _suspend rect
		/// </summary>
		private Rectangle _suspendRect = Rectangle.Empty;

		/// <summary>
		/// The list of open pages
		/// </summary>
		private PageList _pageList;

		/// <summary>
		/// Gets the modal stack.
		/// </summary>
		public Stack<ModalStackItem> ModalStack
		{
			get
			{
				return _modalStack;
			}
		}

		/// <summary>
		/// Gets the project context.
		/// </summary>
		/// <value>The project context.</value>
		public MpsContext ProjectContext
		{
			get
			{
				return _projContext;
			}
		}

		/// <summary>
		/// Gets the media manager.
		/// </summary>
		/// <value>The media manager.</value>
		public MpsMediaCacheManager MediaManager
		{
			get
			{
				if (_projContext == null)
				{
					return null;
				}

				return _projContext.MediaManager;
			}
		}

		/// <summary>
		/// Gets the caret rect.
		/// </summary>
		/// <value>The caret rect.</value>
		public Rectangle CaretRect
		{
			get
			{
				return _caretRect;
			}
		}

		public override ITheme Theme
		{
			get
			{
				Page page = CurrentPage;
				// With no current page, the theme falls back to the application's default theme.
				return page == null ? _appMngr.Themes.Default : CurrentPage.Theme;
			}
		}

		/// <summary>
		/// Gets or sets the predictor.
		/// </summary>
		/// <returns>Predictor.</returns>
		/// <value>The predictor.</value>
		public Predictor ThePredictor
		{
			get
			{
				// A predictor set on this window takes precedence. Setting it to null goes back to
				// the application's shared predictor.
				return _predictor == null ? _appMngr.Predictor : _predictor;
			}
			set
			{
				_predictor = value;
			}
		}

		/// <summary>
		/// Gets or sets the application MNGR.
		/// </summary>
		/// <returns>IAppMngr.</returns>
		/// <value>The application MNGR.</value>
		public IAppMngr AppMngr
		{
			get
			{
				return _appMngr;
			}
			set
			{
				_appMngr = value;
			}
		}

		/// <summary>
		/// Gets the main window host.
		/// </summary>
		/// <returns>IMainWindowHost.</returns>
		/// <value>The main window host.</value>
		public IMainWindowHost MainWindowHost
		{
			get
			{
				return _mainWindowHost;
			}
		}

		/// <summary>
		/// Gets or sets the dc.
		/// </summary>
		/// <returns>IAtomDC.</returns>
		/// <value>The dc.</value>
		public IAtomDC DC
		{
			get
			{
				return _dc;
			}
			set
			{
				_dc = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether drawing is blocked until drawing resumes.
		/// </summary>
		public bool BlockDrawing { get; set; }

		/// <summary>
		/// Draws using the specified device context.
		/// </summary>
		/// <param name="dc">The device context.</param>
		/// <returns>StandardViewData.DrawResult.</returns>
		public override DrawResult Draw(IAtomDC dc)
		{
			// Printing ignores the suspend count, so a print can render even in the middle of a
			// screen update.
			if (!dc.IsPrintDc && IsDrawingSuspended())
			{
				return DrawResult.NotNeeded;
			}

			return base.Draw(dc);
		}

		/// <summary>
		/// Called when [focus] changes focus state.
		/// </summary>
		/// <param name="bFocus">
		/// If set to <c>true</c>, focus is set, otherwise focus is removed.
		/// </param>
		/// <returns>
		/// <c>true</c> indicates [focus] change is NOT refused, otherwise focus change is refused.
		/// </returns>
		public override bool OnFocus(bool bFocus)
		{
			// On deactivation the current focus is stored and cleared. On reactivation it is
			// restored only if one was stored, and prediction is rebuilt because the buffer may
			// have changed in between.
			if (!bFocus)
			{
				_prevFocus = Focus;
				Focus = null;
			}
			else if (_prevFocus != null)
			{
				Focus = _prevFocus;
				_prevFocus = null;

				// DEFECT 18541 - Gets predictions out of
				// sync from current buffer value
				ResetPrediction();
			}

			return true;
		}

		/// <summary>
		/// Gets or sets the focus.
		/// </summary>
		/// <returns>Atom.</returns>
		/// <value>The focus.</value>
		public Atom Focus
		{
			get
			{
				return _focus;
			}
			set
			{
				// Setting the same atom again returns early. No OnFocus calls, caret changes or
				// FocusChanged events happen.
				if (_focus == value)
				{
					return;
				}

				Atom prev = _focus;

				if (_focus != null)
				{
					// The caret is hidden and the chat-mode handler removed before the old atom
					// loses focus, so the old atom never keeps a caret or sends chat-mode events
					// after focus moves.
					AtomRenderer.HideCaret(_focus);
					_focus.OnFocus(false);

					// This is an exact type check. Classes derived from MessageWindow are not
					// subscribed here and are not returned by MsgWnd.
					if (_focus.GetType() == typeof(MessageWindow))
					{
						((MessageWindow)_focus).OnChatModeChanged -= HandleChatModeChanged;
					}
				}

				_focus = value;

				// The new atom can refuse focus by returning false from OnFocus(true). Focus then
				// becomes null, but the old atom has already been unfocused.
				if (_focus != null && !_focus.OnFocus(true))
				{
					_focus = null;
				}

				if (_focus != null)
				{
					if (_focus.GetType() == typeof(MessageWindow))
					{
						((MessageWindow)_focus).OnChatModeChanged += HandleChatModeChanged;
						// Message window preferences are read from settings each time one gains
						// focus, so changed settings apply on the next focus.
						SetMsgWndPreferences((MessageWindow)_focus);
					}

					if (_mainWindowHost != null)
					{
						_mainWindowHost.Focus();
					}
				}

				// The event fires even when the new atom refused focus. In that case NewFocus is
				// null.
				FocusChanged?.Invoke(new FocusChangedEvent(prev, _focus));
			}
		}

		public class FocusChangedEvent
		{
			public FocusChangedEvent(Atom oldFocus, Atom newFocus)
			{
				OldFocus = oldFocus;
				NewFocus = newFocus;
			}

			public Atom OldFocus { get; }
			public Atom NewFocus { get; }
		}

		/// <summary>
		/// Gets or sets the mouse capture.
		/// </summary>
		/// <returns>Atom.</returns>
		/// <value>The mouse capture.</value>
		public Atom MouseCapture
		{
			get
			{
				return _mouseCapture;
			}
			set
			{
				_mouseCapture = value;

				if (_mainWindowHost != null)
				{
					// The host captures the mouse exactly when an atom holds mouse capture.
					_mainWindowHost.Capture = _mouseCapture != null;
				}
			}
		}

		/// <summary>
		/// Gets or sets the topof modal stack.
		/// </summary>
		/// <returns>Atom.</returns>
		/// <value>The topof modal stack.</value>
		public Atom TopOfModalStack
		{
			get
			{
				return _modalStack.Count > 0 ? _modalStack.Peek().Atom : null;
			}
		}

		/// <summary>
		/// Gets or sets the cursor.
		/// </summary>
		/// <returns>StandardViewData.Cursor.</returns>
		/// <value>The cursor.</value>
		public AtomCursor Cursor
		{
			get
			{
				if (_mainWindowHost != null)
				{
					return _mainWindowHost.Cursor;
				}

				return AtomCursors.Default;
			}
			set
			{
				if (_mainWindowHost != null)
				{
					_mainWindowHost.Cursor = value;
				}
			}
		}

		public void SetChildRectChanged()
		{
			// The flag is only set while drawing is suspended. It is reset at the outermost
			// SuspendDrawing, so it reports changes made during the latest suspend only.
			if (_suspendDrawingCount > 0)
			{
				_childRectChanged = true;
			}
		}

		public bool HasChildRectChangedDuringSuspend()
		{
			return _childRectChanged;
		}

		/// <summary>
		/// Determines whether [is drawing suspended].
		/// </summary>
		/// <returns><c>true</c> if [is drawing suspended], <c>false</c> otherwise.</returns>
		public bool IsDrawingSuspended()
		{
			return _suspendDrawingCount > 0;
		}

		/// <summary>
		/// Does the suspend drawing.
		/// </summary>
		/// <param name="sendUpdate">
		/// If set to <c>true</c>, send an update event to the window; otherwise do nothing.
		/// </param>
		/// <returns>
		/// An <see cref="IDisposable"/> object that can be used to safely <see cref="IDisposable.Dispose"/>
		/// and call <see cref="ResumeDrawing"/>.
		/// </returns>
		public IDisposable DoSuspendDrawing(bool sendUpdate = true)
		{
			// The returned object calls ResumeDrawing on Dispose, so a using block keeps every
			// suspend matched by a resume, even when an exception is thrown.
			SuspendDrawing();
			return new Disposer(() => ResumeDrawing(sendUpdate));
		}

		/// <summary>
		/// Suspends the drawing.
		/// </summary>
		/// <remarks>
		/// Warning! This method is not thread safe, use sparingly, only in UI code.
		/// </remarks>
		public void SuspendDrawing()
		{
			// Only the outermost suspend records the area the host already had pending and clears
			// the child-rect flag. Nested suspends just raise the count, so that area is never
			// overwritten while the outer suspend is still open.
			if (_suspendDrawingCount == 0 && _prevSuspendCount >= 0)
			{
				if (_suspendDrawingCount < 0)
				{
					Console.WriteLine("unmatched suspend");
				}

				_suspendRect = MainWindowHost.GetInvalidateRect();
				_childRectChanged = false;
			}

			_prevSuspendCount = _suspendDrawingCount;

			_suspendDrawingCount++;
		}

		/// <summary>
		/// Resumes the drawing.
		/// </summary>
		/// <param name="sendUpdate">
		/// If set to <c>true</c>, send an update event to the window; otherwise do nothing.
		/// </param>
		/// <remarks>
		/// Warning! This method is not thread safe, use sparingly, only in UI code.
		/// </remarks>
		public void ResumeDrawing(bool sendUpdate = true)
		{
			// The count never drops below zero. Extra ResumeDrawing calls at zero still run the
			// repaint step below, but by then the rect is usually already empty.
			_prevSuspendCount = _suspendDrawingCount;

			if (_suspendDrawingCount > 0)
			{
				_suspendDrawingCount--;
			}

			if (_suspendDrawingCount == 0)
			{
				// BlockDrawing makes the resume repaint the whole client area rather than only the
				// collected rect. It is cleared here, so it affects one resume only.
				if (BlockDrawing)
				{
					BlockDrawing = false;
					_suspendRect = ClientRect;
				}

				// An empty or zero-sized rect means nothing was invalidated during the suspend, so
				// no repaint is sent. With sendUpdate false, the collected area is dropped without
				// being repainted.
				if (_suspendRect.Width > 0 && _suspendRect.Height > 0)
				{
					if (sendUpdate)
					{
						Invalidate(_suspendRect);
						_mainWindowHost.Update();
					}

					// The rect is emptied by zeroing its size, so the next Invalidate during a
					// suspend starts a new union instead of joining an old one.
					_suspendRect.Width = _suspendRect.Height = 0;
				}
			}
		}

		/// <summary>
		/// Gets the keyboard manager.
		/// </summary>
		/// <value>The keyboard manager.</value>
		public SystemKeyboardManager KeyboardManager
		{
			get
			{
				return _sysKeyboardMngr;
			}
		}

		private SystemKeyboardManager _sysKeyboardMngr = null;

		/// <summary>
		/// Gets the top page.
		/// </summary>
		/// <value>The top page.</value>
		public Page TopPage
		{
			get
			{
				if (_pageList.Count > 0)
				{
					// The page list is ordered bottom to top. Entry 0 is the main (current) page,
					// and the last entry is the topmost page or popup.
					return _pageList[_pageList.Count - 1].Page;
				}

				return null;
			}
		}

		/// <summary>
		/// Gets the current page.
		/// </summary>
		/// <value>The current page.</value>
		public Page CurrentPage
		{
			get
			{
				if (_pageList == null || _pageList.Count <= 0)
				{
					return null;
				}

				return _pageList[0].Page;
			}
		}

		/// <summary>
		/// Changes the page.
		/// </summary>
		/// <param name="newPage">
		/// The new page.
		/// </param>
		/// <param name="unloadPrevious">
		/// If set to <c>true</c>, then unload the previous page.
		/// </param>
		public void ChangePage(Page newPage, bool unloadPrevious)
		{
			// Page-close and activity scripts run first, while the old page is still attached, and
			// only in Use mode.
			Page prevPage = CurrentPage;

			if (_mainWindowHost.Mode == ApplicationMode.Use)
			{
				if (prevPage != null)
				{
					prevPage.HandleEvent(ScriptEventType.PageClose, new[] { new EventObjectSetting(EventObjectType.ThisObject, prevPage) }, true);
				}

				ExecuteActivityEvent(ScriptEventType.ActivityClose, prevPage, newPage);
				ExecuteActivityEvent(ScriptEventType.ActivityOpen, prevPage, newPage);
			}

			if (newPage != null)
			{
				// The message window text is captured before the old page is removed, so
				// RefreshPage can restore it into the new page's message window.
				GrabMessageWindowState();
			}

			OnPrePageChange(prevPage);

			int index = -1;
			Page pageToClose = prevPage;

			if (prevPage != null)
			{
				// The old page's child index is kept so the new page goes into the same z-order
				// position, under any popups already open.
				index = Children.IndexOf(prevPage);
				RemoveChild(prevPage);
				Focus = null;
				// Mouse and drag tracking is cleared, so no stale atom from the removed page gets
				// leave or move events.
				_mouseCapture = null;
				_prevMouseAtom = null;
				_prevUnexecutableMouseAtom = null;
				_prevDragAndDropAtom = null;
			}

			prevPage = newPage;

			// Slot 0 of the page list always holds the current page. It is replaced rather than
			// inserted, so popups above it keep their entries.
			if (_pageList.Count > 0)
			{
				_pageList[0].Page = prevPage;
			}
			else
			{
				_pageList.Add(new PageListItem(prevPage));
			}

			if (prevPage != null)
			{
				AddChild(prevPage, index);
				RefreshPage(prevPage);

				if (_mainWindowHost.Mode == ApplicationMode.Use)
				{
					prevPage.HandleEvent(ScriptEventType.PageOpen, new[] { new EventObjectSetting(EventObjectType.ThisObject, prevPage) });
				}
			}
			else
			{
				Focus = null;
			}

			// The old page is closed only after the new one is attached, so there is never a
			// moment with no page when a new one was given.
			if (unloadPrevious && pageToClose != null)
			{
				pageToClose.Close();
			}

			OnPostPageChange(prevPage);

			// Fitting is skipped when the page was cleared to null, because there is nothing to
			// size.
			if (prevPage != null)
			{
				DoFitPage();
			}
		}
		public delegate void PageChangeEvent(Page page);

		/// <summary>
		/// Occurs when [pre page changed].
		/// </summary>
		public event PageChangeEvent PrePageChanged;

		/// <summary>
		/// Occurs when [post page changed].
		/// </summary>
		public event PageChangeEvent PostPageChanged;

		public void OnBeforePageReload(Page page)
		{
			foreach (PageListItem item in _pageList)
			{
				// Stored previous-focus atoms that belong to the page being reloaded are dropped,
				// because those atoms will be replaced by the reload.
				if (item.PrevFocus != null && item.PrevFocus.PageOf() == page)
				{
					item.PrevFocus = null;
				}
			}
		}

		public void OnAfterPageReload(Page page)
		{
			// After a reload, focus is found again from scratch and prediction and layout are
			// redone, because the old atoms are gone.
			DiscoverTextFocus();
			ResetPrediction();
			DoFitPage();
			PageReset?.Invoke(page);
		}

		public event PageChangeEvent PageReset;

		/// <summary>
		/// Gets the message window.
		/// </summary>
		/// <value>The message window.</value>
		public MessageWindow MsgWnd
		{
			get
			{
				if (_focus == null || _focus.GetType() != typeof(MessageWindow))
				{
					return null;
				}

				return (MessageWindow)_focus;
			}
		}

		/// <summary>
		/// Gets or sets the pending abbreviation.
		/// </summary>
		/// <value>The pending abbreviation.</value>
		public string PendingAbbreviation { get; set; }

		/// <summary>
		/// Gets or sets the pending expansion.
		/// </summary>
		/// <value>The pending expansion.</value>
		public string PendingExpansion { get; set; }

		/// <summary>
		/// Gets a value indicating whether this instance is print.
		/// </summary>
		/// <value><c>true</c> if this instance is print; otherwise, <c>false</c>.</value>
		public bool IsPrint
		{
			get
			{
				return MainWindowHost.IsPrint;
			}
		}

		/// <summary>
		/// The <see cref="ISoundManager"/> being used for the event execution in atom engine context
		/// </summary>
		public ISoundManager SoundManager
		{
			get
			{
				if (MainWindowHost.IsPrint)
				{
					var soundManager = new NullSoundManager();
					return soundManager;
				}
				return _appMngr?.SoundManager;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MainWindow" /> class.
		/// </summary>
		/// <param name="appMngr">
		/// The application MNGR.
		/// </param>
		/// <param name="projContext">
		/// The project context.
		/// </param>
		/// <param name="mainWindowHost">
		/// The main window host.
		/// </param>
		/// <param name="dc">
		/// The device context.
		/// </param>
		public MainWindow(IAppMngr appMngr, MpsContext projContext, IMainWindowHost mainWindowHost, IAtomDC dc)
			: base(null)
		{
			_appMngr = appMngr;
			_mainWindowHost = mainWindowHost;
			_dc = dc;
			_projContext = projContext;

			if (_projContext != null)
			{
				_projContext.MainWindow = this;
				_onExecutingExclusiveChangedHandler = ExecuteExclusiveChanged;
				_projContext.OnExecutingExclusiveChanged += _onExecutingExclusiveChangedHandler;
			}

			Capabilities = Capability.None;
			_modalStack = new Stack<ModalStackItem>();
			_msgWndState = null;
			PendingAbbreviation = null;
			PendingExpansion = null;
			_pageList = new PageList();
			// The page list starts with one empty slot 0, so the current-page slot always exists.
			_pageList.Add(new PageListItem(null));
			_sysKeyboardMngr = new SystemKeyboardManager(this);

			// Both timers marshal their Elapsed callbacks through a synchronizing object, so ticks
			// run on the captured context rather than on a pool thread. They start disabled until
			// EnableAnimation turns them on. Animation ticks every 250 ms, and embedded code is
			// recomputed every 2000 ms.
			_animationTimer = new System.Timers.Timer();
			_animationTimer.Interval = _animationTickInterval;
			_animationTimer.SynchronizingObject = new SynchronizationContextInvoke(_animationTimer);
			_animationTimer.Elapsed += _animationTimer_Tick;

			_computeTimer = new System.Timers.Timer();
			_computeTimer.Interval = 2000;
			_computeTimer.SynchronizingObject = new	SynchronizationContextInvoke(_computeTimer);
			_computeTimer.Elapsed += _computeTimer_Tick;
		}

		private void ExecuteExclusiveChanged(AseContextList contextList, bool isExecutingExclusive)
		{
			if (_dc == null)
			{
				return;
			}

			// The current mouse position and buttons are sent again as a synthetic move, so hover
			// state and cursor match the new execution state without waiting for the user to move
			// the mouse.
			_mainWindowHost.ResetInputMethod();

			// Dispatch a mouse event with the current mouse position and button state
			var pnt = _mainWindowHost.PointToClient(MouseState.Position);
			_mainWindow.ScreenToLocal(ref pnt);

			this._mainWindowHost.UpdateMousePosition(new PelteMex.AtlasCore.Base.Input.MouseEventArgs(MouseState.MouseButtons, 0, pnt.X, pnt.Y, 0));
		}

		/// <summary>
		/// Finalizes an instance of the <see cref="MainWindow" /> class.
		/// </summary>
		~MainWindow()
		{
			// The finalizer removes the execution handler so the project context does not keep
			// calling into this window.
			if (_projContext != null && _onExecutingExclusiveChangedHandler != null)
			{
				_projContext.OnExecutingExclusiveChanged -= _onExecutingExclusiveChangedHandler;
			}
			Dispose(false);
		}

		/// <summary>
		/// Executes the event defined in the queue.
		/// </summary>
		/// <param name="eventQueue">The event queue.</param>
		/// <returns><c>true</c> if any event was executed, <c>false otherwise.</c></returns>
		public bool ExecuteEvent(List<EventQueueItem> eventQueue)
		{
			if (eventQueue == null)
			{
				return false;
			}

			if (ProjectContext != null)
			{
				// A queue that did not execute returns false and never raises the selection event.
				if (ProjectContext.Execute(eventQueue) == AseUpdateResult.Error)
				{
					return false;
				}
				
				TryFireExecuteSelectionEvent(eventQueue);
				return true;
			}

			return false;
		}

		public event EventHandler OnExecuteSelectionEvent;

		/// <summary>
		/// Executes the event.
		/// </summary>
		/// <param name="atomEvent">The atom event.</param>
		/// <param name="settings">The settings.</param>
		/// <returns>
		/// <c>true</c> if [is execute event] [the specified atom event]; otherwise, <c>false</c>.
		/// </returns>
		public bool ExecuteEvent(ScriptEvent atomEvent, EventObjectSetting[] settings)
		{
			if (ProjectContext == null)
			{
				return false;
			}

			return ProjectContext.Execute(atomEvent, settings) != AseUpdateResult.Error;
		}

		/// <summary>
		/// Evaluates the event.
		/// </summary>
		/// <param name="atomEvent">The atom event.</param>
		/// <param name="settings">The settings.</param>
		/// <returns>The value of the atom event.</returns>
		public object EvaluateEvent(ScriptEvent atomEvent, EventObjectSetting[] settings)
		{
			if (ProjectContext == null)
			{
				// With no project context, false is returned as a boxed object rather than null.
				// Callers see a value, not an absent result.
				return false;
			}

			return ProjectContext.Evaluate(atomEvent, null, settings);
		}

		/// <summary>
		/// Evaluates the script.
		/// </summary>
		/// <param name="script">The script.</param>
		/// <param name="srcAtom">The source atom.</param>
		/// <returns>The value of the project context script evaluation, or <c>false</c> if no ProjectContext.</returns>
		public object EvaluateExpression(string script, Atom srcAtom)
		{
			if (ProjectContext == null)
			{
				return false;
			}

			return ProjectContext.Evaluate(script, null, new[] { new EventObjectSetting(EventObjectType.ThisObject, srcAtom) });
		}

		public void ExecuteProjectEvent(ScriptEventType type, MpsPage curPageRec)
		{
			switch (type)
			{
				default:
					return;
				case ScriptEventType.ProjectClose:
					break;
			}

			if (curPageRec == null)
			{
				return;
			}

			DataFolder folder = curPageRec.FirstParent;

			// This walks up through nested projects, innermost first, and runs each project's
			// close event. It stops at the first parent folder that is not a project.
			for (; folder != null; folder = folder.FirstParent)
			{
				MpsProject proj = folder as MpsProject;

				if (proj == null)
				{
					break;
				}

				ScriptEvent scriptEvent = proj.Events.GetValidEvent(type);

				if (scriptEvent != null)
				{
					ProjectContext.Evaluate(scriptEvent, proj, Array.Empty<EventObjectSetting>());
				}
			}
		}

		public void ExecuteActivityEvent(ScriptEventType type, Page curPage, Page newPage)
		{
			switch (type)
			{
				default:
					return;
				case ScriptEventType.ActivityOpen:
				case ScriptEventType.ActivityClose:
					break;
			}

			// Activity events fire only when the old and new pages belong to different projects.
			// Moving between pages of the same project sends neither event.
			var oldProj = curPage?.PageRecord.FirstParent as MpsProject;
			var newProj = newPage?.PageRecord.FirstParent as MpsProject;

			if (oldProj == newProj)
			{
				return;
			}

			// ChangePage calls this twice with the same pair of pages. Close uses the old project
			// and Open uses the new one, so a switch runs the old project's close script before
			// the new project's open script.
			if (type == ScriptEventType.ActivityOpen && newProj != null)
			{
				ScriptEvent scriptEvent = newProj.Events.GetValidEvent(type);

				if (scriptEvent != null)
				{
					ProjectContext.Evaluate(scriptEvent, newProj, new[] { new EventObjectSetting(EventObjectType.ActivityName, newProj.GetFullPathName()) });
				}
			}
			else if (type == ScriptEventType.ActivityClose && oldProj != null)
			{
				ScriptEvent scriptEvent = oldProj.Events.GetValidEvent(type);

				if (scriptEvent != null)
				{
					ProjectContext.Evaluate(scriptEvent, oldProj, new[] { new EventObjectSetting(EventObjectType.ActivityName, oldProj.GetFullPathName()) });
				}
			}
		}

		/// <summary>
		/// Sets the caret rect.
		/// </summary>
		/// <param name="atom">The atom.</param>
		/// <param name="rect">The caret rect.</param>
		public void SetCaretRect(Atom atom, Rectangle rect)
		{
			if (atom == null || atom != _focus)
			{
				return;
			}

			bool changed = _caretRect != rect;
			_caretRect = rect;

			AtomRenderer.ShowCaret(atom);

			if (changed)
			{
				CaretRectChanged?.Invoke(rect);
			}
		}

		/// <summary>
		/// Shows the caret.
		/// </summary>
		/// <param name="atom">The atom.</param>
		/// <returns><c>true</c> if the caret is visible, <c>false</c> otherwise.</returns>
		public bool ShowCaret(Atom atom)
		{
			return AtomRenderer.ShowCaret(atom);
		}

		/// <summary>
		/// Hides the caret.
		/// </summary>
		/// <param name="atom">The atom.</param>
		/// <returns><c>true</c> if the caret is not visible, <c>false</c> otherwise.</returns>
		public bool HideCaret(Atom atom)
		{
			return AtomRenderer.HideCaret(atom);
		}

		/// <summary>
		/// Modals the add.
		/// </summary>
		/// <param name="atom">The atom.</param>
		/// <param name="overlayColor">Color of the overlay.</param>
		/// <returns>True if this item was added to the ModalStack.</returns>
		public bool ModalAdd(Atom atom, Color overlayColor)
		{
			if (atom == null)
			{
				return false;
			}

			// The focus at the moment of the push is kept with the modal entry.
			Atom focusAtom = Focus;
			Invalidate();
			_modalStack.Push(new ModalStackItem(atom, focusAtom, overlayColor));
			return true;
		}

		/// <summary>
		/// Modals the remove.
		/// </summary>
		/// <param name="atom">The atom.</param>
		/// <returns>Boolean of whether the top of modal stack is closed.</returns>
		public bool ModalRemove(Atom atom)
		{
			// An empty stack counts as a success. An atom that is not on top of the stack is
			// refused, so modals only close in last-in, first-out order.
			if (_modalStack.Count == 0)
			{
				return true;
			}

			ModalStackItem item = _modalStack.Peek();
			if (atom != item.Atom)
			{
				return false;
			}

			_modalStack.Pop();
			Invalidate();

			return true;
		}

		/// <summary>
		/// Shutdowns the engine.
		/// </summary>
		public void Shutdown()
		{
			// Shutdown order matters. Sounds and scripts stop first, then popups close, and then
			// the current page is cleared so its history and state are saved while its atoms still
			// exist.
			_appMngr?.SoundManager?.HaltAllSounds();

			ProjectContext?.StopAll();
			CloseAllModals();

			// Setting null here will result in saving the current page history
			// and state to INI before the actual atom decomp occurs.
			ChangePage(null, true);

			// Persistent variables are saved only in Use mode. Design mode never writes them here.
			if (_mainWindowHost.Mode == ApplicationMode.Use)
			{
				_projContext.SaveAllPersistentVariables();
			}
		}

		/// <summary>
		/// Closes all the modals.
		/// </summary>
		public void CloseAllModals()
		{
			if (_modalStack == null || _modalStack.Count <= 0)
			{
				return;
			}

			ModalStackItem item = _modalStack.Peek();

			// After each popup closes, the top of the stack is read again. The loop stops at the
			// first entry that is not a popup page, so non-page modals above it stay open.
			while (item != null)
			{
				var page = item.Atom as Page;

				if (page == null || !page.OpenAsPopup)
				{
					break;
				}

				page.Close();

				if (_modalStack.Count <= 0)
				{
					break;
				}

				item = _modalStack.Peek();
			}
		}

		/// <summary>
		/// Opens the page Path.
		/// </summary>
		/// <param name="pagePath">The page path.</param>
		/// <returns>Page to open.</returns>
		public Page PageOpen(string pagePath)
		{
			return PageOpenHelper(_projContext.GetPageRelative(pagePath), true);
		}

		/// <summary>
		/// Opens the page ID.
		/// </summary>
		/// <param name="pageID">The page ID.</param>
		/// <returns>Page from Helper Function.</returns>
		public Page PageOpen(int pageID)
		{
			return PageOpenHelper(_projContext.GetPage(pageID), true);
		}

		/// <summary>
		/// Opens the page.
		/// </summary>
		/// <param name="page">The page.</param>
		/// <param name="addToHistory">If set to <c>true</c> [add to history].</param>
		/// <returns>True if successful.</returns>
		public bool PageOpen(Page page, bool addToHistory)
		{
			return PageOpenHelper(page, addToHistory);
		}

		/// <summary>
		/// Popup the open.
		/// </summary>
		/// <param name="pagePath">The page path.</param>
		/// <param name="offset">The offset.</param>
		/// <param name="hJust">The horizontal just.</param>
		/// <param name="vJust">The vertical just.</param>
		/// <param name="modal">If set to <c>true</c> [modal].</param>
		/// <param name="overlayColor">Color of the overlay.</param>
		/// <returns>Page for popup.</returns>
		public Page PopupOpen(string pagePath, Point offset, HorizontalJust hJust, VerticalJust vJust, bool modal, Color overlayColor)
		{
			return PageOpenHelper(_projContext.GetPageRelative(pagePath), true, true, modal, overlayColor, offset, hJust, vJust);
		}

		/// <summary>
		/// Closes the page.
		/// </summary>
		/// <param name="page">The page to close.</param>
		public void PageClose(Page page)
		{
			// if parameter is null, close current (top) page
			if (page == null)
			{
				page = _mainWindow.TopPage;
			}

			if (page == null)
			{
				return;
			}

			if (!MaybeSavePage(page, false, true))
			{
				return;
			}

			PageJustClose(page);
		}

		/// <summary>
		/// Resets the current page.
		/// </summary>
		/// <param name="resetSavedVars">
		/// If set to <c>true</c> [reset saved vars].
		/// </param>
		/// <returns>
		/// <c>true</c> if the current page is reset, <c>false</c> otherwise.
		/// </returns>
		public bool ResetCurrentPage(bool resetSavedVars)
		{
			return ResetPage(CurrentPage, resetSavedVars);
		}

		/// <summary>
		/// Resets the page.
		/// </summary>
		/// <param name="pagePath">The page path.</param>
		/// <param name="resetSavedVars">If set to <c>true</c> [reset saved vars].</param>
		/// <returns><c>true</c> if the referenced page is reset, <c>false otherwise.</c></returns>
		public bool ResetPage(string pagePath, bool resetSavedVars)
		{
			var pageRecord = _projContext.GetPageRelative(pagePath);
			if (pageRecord == null)
			{
				return false;
			}

			return ResetPage(FindPageOpen(pageRecord.RecordID), resetSavedVars);
		}

		/// <summary>
		/// Resets the page.
		/// </summary>
		/// <param name="page">The page to reset.</param>
		/// <param name="resetSavedVars">If set to <c>true</c> [reset saved vars].</param>
		/// <returns><c>true</c> if a valid page was reset, <c>false</c> otherwise.</returns>
		public bool ResetPage(Page page, bool resetSavedVars)
		{
			if (page != null)
			{
				page.Reset(resetSavedVars);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Closes all the pages.
		/// </summary>
		/// <returns>True if process is completed.</returns>
		public bool PageCloseAll()
		{
			return PageCloseAll(true, true);
		}

		/// <summary>
		/// Closes all the pages.
		/// </summary>
		/// <param name="prompt">
		/// If set to <c>true</c> [prompt].
		/// </param>
		/// <param name="allowCancel">
		/// If set to <c>true</c> [allow cancel].
		/// </param>
		/// <returns>True if process is completed.</returns>
		public bool PageCloseAll(bool prompt, bool allowCancel)
		{
			// All dirty pages are resolved before any page is closed, so a cancel leaves every
			// page open.
			Page[] dirtyPages = GetDirtyPages();

			for (int i = 0; i < dirtyPages.Length; ++i)
			{
				if (!MaybeSavePage(prompt, dirtyPages[i], true, allowCancel))
				{
					return false;
				}
			}

			Page[] pages = GetOpenPages();

			// Pages close from the top of the list down, so popups go before the page beneath
			// them.
			for (int i = pages.Length - 1; i >= 0; --i)
			{
				PageJustClose(pages[i]);
			}

			_appMngr.AppUI.OnEditStatusChanged(this, false);
			return true;
		}

		/// <summary>
		/// Finds the open page ID.
		/// </summary>
		/// <param name="pageID">The page ID.</param>
		/// <returns>Page found or <c>null</c> if no Page with specified ID.</returns>
		public Page FindPageOpen(int pageID)
		{
			PageListItem item = _pageList.Find(pageID);
			return item == null ? null : item.Page;
		}

		/// <summary>
		/// Maybe the save page.
		/// </summary>
		/// <param name="page">The page.</param>
		/// <param name="revertOnNoSave">If set to <c>true</c> [revert on no save].</param>
		/// <param name="allowCancel">If set to <c>true</c> [allow cancel].</param>
		/// <returns>True if a page is saved.</returns>
		public bool MaybeSavePage(Page page, bool revertOnNoSave, bool allowCancel)
		{
			return MaybeSavePage(true, page, revertOnNoSave, allowCancel);
		}

		/// <summary>
		/// Maybe the save page.
		/// </summary>
		/// <param name="prompt">If set to <c>true</c> [prompt].</param>
		/// <param name="page">The page.</param>
		/// <param name="revertOnNoSave">If set to <c>true</c> [revert on no save].</param>
		/// <param name="allowCancel">If set to <c>true</c> [allow cancel].</param>
		/// <returns>True if the process is completed.</returns>
		public bool MaybeSavePage(bool prompt, Page page, bool revertOnNoSave, bool allowCancel)
		{
			if (page == null)
			{
				return true;
			}

			// Any in-place edit is committed first, so its text is included in the dirty check and
			// the save.
			if (Mode == ApplicationMode.Design && _appMngr != null && _appMngr.AppUI != null && _appMngr.AppUI.CurrentWindow != null)
			{
				_appMngr.AppUI.CurrentWindow.CompleteOpenEditInPlace(true);
			}

			if (!page.IsDirty)
			{
				return true;
			}

			QueryResult result;

			// In Use mode, dirty pages are never saved or prompted for, and the method reports
			// success. In Design mode without a prompt, the page is saved as if the user had
			// answered Yes.
			if (prompt && Mode == ApplicationMode.Design)
			{
				result = _appMngr.AppUI.QuerySavePage(page, allowCancel);
			}
			else if (Mode == ApplicationMode.Use)
			{
				return true;
			}
			else
			{
				result = QueryResult.Yes;
			}

			switch (result)
			{
				// Only Cancel returns false, which lets callers such as PageCloseAll stop the
				// whole operation. No with revertOnNoSave throws away the edits.
				case QueryResult.Cancel:
					return false;

				case QueryResult.No:
					if (revertOnNoSave)
					{
						page.Revert();
					}

					break;

				case QueryResult.Yes:
					return PageSaveHelper(page, false);
			}

			return true;
		}

		/// <summary>
		/// Maybes the save current page.
		/// </summary>
		/// <returns>True if now page is saved.</returns>
		private bool MaybeSaveCurrentPage()
		{
			return MaybeSavePage(CurrentPage, false, true);
		}

		/// <summary>
		/// Pages the just close.
		/// </summary>
		/// <param name="page">The page.</param>
		private void PageJustClose(Page page)
		{
			if (page == null)
			{
				page = _mainWindow.TopPage;
			}

			if (page == null)
			{
				return;
			}

			if (page == _mainWindow.CurrentPage)
			{
				ChangePage(null, true);
				_appMngr.AppUI.OnEditStatusChanged(this, true);
			}

			page.Close();
			Invalidate();
		}

		/// <summary>
		/// Pages the save helper.
		/// </summary>
		/// <param name="page">The page.</param>
		/// <param name="saveAs">
		/// If set to <c>true</c>, save the page as another name.
		/// </param>
		/// <returns>True if page is saved.</returns>
		private bool PageSaveHelper(Page page, bool saveAs)
		{
			if (page == null)
			{
				return false;
			}

			bool result = false;

			// External pages always go through the name dialog, the same as Save As.
			if (saveAs || page.Location == Page.PageLocation.Unknown)
			{
				SavePageData data = new SavePageData();

				if (_appMngr.AppUI.QueryPageName(page, saveAs, data) == QueryResult.Yes)
				{
					if (page.Location == Page.PageLocation.File)
					{
						result = Page.SaveAsFile(page, data.PageName, false);
					}
					else
					{
						page = Page.SaveAsPage(this, page, data.PageName, data.ProjectID, data.OverWrite);
						result = page != null;
					}

					if (page != null)
					{
						page.IsDirty = false;
					}

					if (result)
					{
						if (page.Location == Page.PageLocation.File)
						{
							_appMngr.AppUI.PageUpdated(page);
						}
						else
						{
							_appMngr.AppUI.PageAdded(page, data.ProjectID);
						}
					}
				}
			}
			else
			{
				page.Save();
				_appMngr.AppUI.PageUpdated(page);
				result = true;
			}

			_appMngr.AppUI.OnEditStatusChanged(this, false);
			return result;
		}

		/// <summary>
		/// Pages the open helper.
		/// </summary>
		/// <param name="pageRec">The page record.</param>
		/// <param name="addToHistory">If set to <c>true</c> [add to history].</param>
		/// <returns>Page from Page Open Helper.</returns>
		private Page PageOpenHelper(MpsPage pageRec, bool addToHistory)
		{
			return PageOpenHelper(pageRec, addToHistory, false, false, Color.Black, new Point(), HorizontalJust.None, VerticalJust.None);
		}

		/// <summary>
		/// Pages the open helper.
		/// </summary>
		/// <param name="pageRec">The page record.</param>
		/// <param name="addToHistory">If set to <c>true</c> [add to history].</param>
		/// <param name="openAsPopup">If set to <c>true</c> [open as popup].</param>
		/// <param name="modalPopup">If set to <c>true</c> [modal popup].</param>
		/// <param name="overlayColor">Color of the overlay.</param>
		/// <param name="offset">The offset.</param>
		/// <param name="hJust">The horizontal just.</param>
		/// <param name="vJust">The vertical just.</param>
		/// <returns>Page from page helper.</returns>
		private Page PageOpenHelper(MpsPage pageRec, bool addToHistory, bool openAsPopup, bool modalPopup,
									Color overlayColor, Point offset,
									HorizontalJust hJust, VerticalJust vJust)
		{
			if (pageRec == null)
			{
				return null;
			}

			Page page = FindPageOpen(pageRec.RecordID);

			// A non-popup page that is already open is reset and redrawn instead of opened again.
			// A popup is opened as a new instance even if it is already open.
			if (page != null && !openAsPopup) // popups can open themselves more than once at the moment
			{
				page.Reset(false);
				page.Invalidate();
				return page;
			}

			// The current page's unsaved changes are handled before any new page is loaded. A
			// cancel there stops the open, and null is returned.
			if (!MaybeSaveCurrentPage())
			{
				return null;
			}

			page = Page.OpenPage(this, pageRec);

			if (DoPageOpen(page, addToHistory, openAsPopup, modalPopup, overlayColor, offset, hJust, vJust))
			{
				return page;
			}

			return null;
		}

		/// <summary>
		/// Pages the open helper.
		/// </summary>
		/// <param name="page">The page.</param>
		/// <param name="addToHistory">If set to <c>true</c> [add to history].</param>
		/// <returns>
		/// Page from open helper.
		/// </returns>
		private bool PageOpenHelper(Page page, bool addToHistory)
		{
			if (page == null)
			{
				return false;
			}

			if (_pageList.Contains(page))
			{
				return true;
			}

			if (!MaybeSaveCurrentPage())
			{
				return false;
			}

			return DoPageOpen(page, addToHistory, false, false, Color.Black, new Point(), HorizontalJust.None, VerticalJust.None);
		}

		/// <summary>
		/// Does the page open.
		/// </summary>
		/// <param name="page">The page.</param>
		/// <param name="addToHistory">If set to <c>true</c> [add to history].</param>
		/// <param name="openAsPopup">If set to <c>true</c> [open as popup].</param>
		/// <param name="modalPopup">If set to <c>true</c> [modal popup].</param>
		/// <param name="overlayColor">Color of the overlay.</param>
		/// <param name="offset">The offset.</param>
		/// <param name="hJust">The horizontal just.</param>
		/// <param name="vJust">The vertical just.</param>
		/// <returns>Boolean for if page was Opened.</returns>
		private bool DoPageOpen(Page page, bool addToHistory, bool openAsPopup, bool modalPopup,
								Color overlayColor, Point offset,
								HorizontalJust hJust, VerticalJust vJust)
		{
			if (page == null)
			{
				return false;
			}

			if (openAsPopup)
			{
				page.ShowPopup(modalPopup, overlayColor, offset, hJust, vJust);
			}
			else
			{
				// A main page is always placed at the origin before it becomes current. The fit
				// step then positions it.
				page.Position = new Point();
				ChangePage(page, true);

				MpsPage histPage = null;

				// History is read after ChangePage, so the page pushed is the newly opened one.
				// Back and forward navigation pass false, so moving through history does not add
				// to it.
				if (addToHistory && CurrentPage != null)
				{
					histPage = CurrentPage.PageRecord;
				}

				if (Mode == ApplicationMode.Use && histPage != null)
				{
					_projContext.PushPage(histPage);
				}
			}

			_appMngr.AppUI.OnEditStatusChanged(this, true);
			return true;
		}

		/// <summary>
		/// Changes the popup.
		/// </summary>
		/// <param name="popup">The popup.</param>
		/// <param name="offset">The offset.</param>
		/// <param name="hJust">The horizontal just.</param>
		/// <param name="vJust">The vertical just.</param>
		public void ChangePopup(Page popup, Point offset, HorizontalJust hJust, VerticalJust vJust)
		{
			PageListItem item = _pageList.Find(popup);

			if (item == null)
			{
				return;
			}

			item.Offset = offset;
			item.HJust = hJust;
			item.VJust = vJust;
			popup.SetPosition(offset, hJust, vJust);
		}

		/// <summary>
		/// Occurs when [popup changed].
		/// </summary>
		public event PopupChangeEvent PopupChanged;

		public delegate void PopupChangeEvent(Page popup, bool opened);

		/// <summary>
		/// Internals the popup add.
		/// </summary>
		/// <param name="popup">The popup.</param>
		/// <param name="modal">The modal.</param>
		/// <param name="overlayColor">The overlay color.</param>
		/// <param name="offset">The offset.</param>
		/// <param name="hJust">The horizontal just.</param>
		/// <param name="vJust">The vertical just.</param>
		/// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
		public bool InternalPopupAdd(Page popup, bool modal, Color overlayColor, Point offset, HorizontalJust hJust, VerticalJust vJust)
		{
			// While any modal is open, every new popup is made modal too, so it cannot fall behind
			// the modal and stay unreachable.
			if (_modalStack.Count > 0 && !modal)
			{
				modal = true;
			}

			// A popup that does not fit on screen is scaled down with a maximum scale of 1, so it
			// is only ever shrunk, never enlarged.
			if (!BoundingBox.Contains(popup.ScreenRect))
			{
				FitPage(popup, 1.0f, hJust, vJust);
			}

			OnPopupChanged(popup, true);

			PageListItem item = _pageList.Add(popup, modal, Focus, offset, hJust, vJust);

			if (item == null)
			{
				return false;
			}

			// The focus page is read before and after adding the child, because adding a child
			// runs focus discovery and can move focus.
			Page prevPage = _focus != null ? _focus.PageOf() : null;

			if (item.Modal == true)
			{
				popup.ModalStart(overlayColor); // needs to be up front
												// so the menustrip
												// thing works.
			}

			AddPopupChild(popup);

			Page page = _focus != null ? _focus.PageOf() : null;

			// For a non-modal popup, the stored focus is put back when focus was lost, or when
			// discovery moved focus to another atom on the same page.
			if (modal == false)
			{
				// see if we need to change the focus
				if (_focus == null || (page == prevPage && _focus != item.PrevFocus))
				{
					Focus = item.PrevFocus;
				}
			}

			// Stored message window state is dropped here, so RefreshPage does not push old text
			// into the popup.
			_msgWndState = null;
			RefreshPage(popup);

			if (_mainWindowHost.Mode == ApplicationMode.Use)
			{
				popup.HandleEvent(ScriptEventType.PageOpen, new[] { new EventObjectSetting(EventObjectType.ThisObject, popup) });
			}

			Invalidate();
			return true;
		}

		/// <summary>
		/// Popups the remove.
		/// </summary>
		/// <param name="popup">The popup.</param>
		/// <returns>True if successful.</returns>
		public bool PopupRemove(Page popup)
		{
			if (_pageList == null)
			{
				return false;
			}

			PageListItem item = _pageList.Find(popup);

			if (item == null)
			{
				return false;
			}

			bool isModal = item.Modal;
			Atom previousFocus = item.PrevFocus;

			// A modal popup that refuses ModalEnd stays open and stays in the list.
			if (isModal && !popup.ModalEnd())
			{
				return false;
			}

			if (!_pageList.Remove(item))
			{
				return false;
			}

			if (_mainWindowHost != null && _mainWindowHost.Mode == ApplicationMode.Use)
			{
				popup.HandleEvent(ScriptEventType.PageClose, new[] { new EventObjectSetting(EventObjectType.ThisObject, popup) }, true);
			}

			// The focus is read before and after the popup is removed, because removing a child
			// runs focus discovery.
			Atom prevFocus = _focus;
			Page prevPage = _focus != null ? _focus.PageOf() : null;
			popup.Parent.RemoveChild(popup);
			Page page = _focus != null ? _focus.PageOf() : null;

			Atom focusAtom = _focus;
			Atom desiredFocus = previousFocus;

			// If discovery moved focus within the same page, the focus from before removal is
			// restored. Otherwise the focus saved when the popup opened is used.
			if (prevPage != null && prevPage == page && prevFocus != _focus)
			{
				desiredFocus = prevFocus;
			}

			// If removal cleared focus completely, the focus from before removal is used again,
			// provided there was one.
			if (_focus == null && focusAtom != null)
			{
				desiredFocus = focusAtom;
			}

			Focus = desiredFocus;

			if (popup.Visible)
			{
				popup.Invalidate();
			}

			ResetPrediction();
			OnPopupChanged(popup, false);
			return true;
		}

		/// <summary>
		/// Closes the popup.
		/// </summary>
		public void ClosePopup()
		{
			Page page = TopPage;

			if (page != null && page.OpenAsPopup)
			{
				page.Close();
			}
		}

		/// <summary>
		/// Closes the open popups.
		/// </summary>
		public void CloseAllPopups()
		{
			CloseAllModals();
			Page page;

			while ((page = FindOpenPopup()) != null)
			{
				page.Close();
			}
		}

		/// <summary>
		/// Refreshes the page.
		/// </summary>
		/// <param name="page">The page.</param>
		public void RefreshPage(Page page)
		{
			// Prediction stays suspended while the state is restored, so the restored text does
			// not set off predictions before the buttons are found again.
			if (ThePredictor != null)
			{
				ThePredictor.SuspendPrediction();
			}

			// Stored message window text is restored only outside Design mode, and only once. It
			// is cleared after a message window accepts it.
			if (Mode != ApplicationMode.Design && _msgWndState != null)
			{
				MessageWindow msgWnd = MsgWnd;

				if (msgWnd == null)
				{
					msgWnd = page.FindMessageWindow();
				}

				if (msgWnd != null && msgWnd.GetsOrSetsState())
				{
					msgWnd.SetState(_msgWndState);
					_msgWndState = null;
				}
			}

			if (ThePredictor != null)
			{
				ThePredictor.FindButtons(this);
				ThePredictor.ResumePrediction();
			}

			page.RecomputeEmbeddedCode();

			if (MsgWnd != null && Mode != ApplicationMode.Design)
			{
				MsgWnd.UpdatePredictors();
			}
		}

		/// <summary>
		/// Discovers the text focus.
		/// </summary>
		public void DiscoverTextFocus()
		{
			MessageWindow messageWindow = null;
			Focus = null;

			// Message windows are searched from the topmost page downward, and the search ends at
			// the first usable one. A modal page shown while a system dialog is up stops the
			// search, so windows behind the dialog cannot take focus.
			for (int i = _pageList.Count - 1; i >= 0 && messageWindow == null; --i)
			{
				Page page = _pageList[i].Page;

				if (page != null)
				{
					{
						messageWindow = page.FindMessageWindow();

						if (messageWindow != null)
						{
							if (!messageWindow.HasCapability(Capability.Focusable) || !messageWindow.AcceptsFocusNow() || !messageWindow.Visible)
							{
								messageWindow = null;

							}
						}
						if (page.Modal && InSystemDialog())
						{
							break;
						}
					}

				}
			}

			// When no page has one, direct children of the main window that are message windows
			// are tried. These must also be enabled.
			if (messageWindow == null)
			{
				foreach (Atom atom in Children)
				{
					if (messageWindow != null)
					{
						break;
					}

					if (atom is MessageWindow)
					{
						messageWindow = (MessageWindow)atom;

						if (!messageWindow.HasCapability(Capability.Focusable) || !messageWindow.AcceptsFocusNow() || !messageWindow.Enabled || !messageWindow.Visible)
						{
							messageWindow = null;
						}
					}
				}
			}

			if (messageWindow != null)
			{
				Focus = messageWindow;
				return;
			}

			Page topPage = TopPage;

			if (topPage == null)
			{
				Focus = null;
				return;
			}

			Atom foundAtom = null;
			ReadOnlyCollection<Atom> childrenList = topPage.Children;

			// Without a message window, focus goes to the first focusable, enabled and visible
			// child of the top page, taken in child order. Message windows are left out because
			// they already failed the checks above.
			for (int i = 0; i < childrenList.Count; ++i)
			{
				if ((childrenList[i].Capabilities & Capability.Focusable) != 0 &&
					childrenList[i].Enabled &&
					childrenList[i].Visible &&
					childrenList[i].GetType() != typeof(MessageWindow))
				{
					foundAtom = childrenList[i];
					break;
				}
			}

			// The top page itself takes focus only when it has no focusable child and is focusable
			// itself.
			if (foundAtom == null && topPage.HasCapability(Capability.Focusable))
			{
				Focus = topPage;
				return;
			}

			Focus = foundAtom;
		}

		/// <summary>
		/// Gets the messagewindow insertion point.
		/// </summary>
		/// <returns>MessageWindow.</returns>
		internal MessageWindow GetTextInsertionWindow()
		{
			return MsgWnd != null && MsgWnd.Enabled ? MsgWnd : null;
		}

		/// <summary>
		/// Occurs when [on animation tick].
		/// </summary>
		public event SymbolAnimationHandler OnAnimationTick;

		/// <summary>
		/// Animation tick
		/// </summary>
		public delegate void SymbolAnimationHandler(object sender, EventArgs e);

		/// <summary>
		/// Animation tick size
		/// </summary>
		private const int _animationTickInterval = 250;

		/// <summary>
		/// Enables the animation.
		/// </summary>
		/// <param name="doEnable">
		/// If set to <c>true</c>, then symbol animation is enabled.
		/// </param>
		public void EnableAnimation(bool doEnable)
		{
			if (_animationTimer != null)
			{
				_animationTimer.Enabled = doEnable;
			}

			if (_computeTimer != null)
			{
				_computeTimer.Enabled = doEnable;
			}
		}

		/// <summary>
		/// Determines whether a system dialog is currently shown.
		/// </summary>
		/// <returns><c>true</c> if a system dialog is shown; otherwise, <c>false</c>.</returns>
		public bool InSystemDialog()
		{
			// With a modal stack, only the stack entries decide the answer. With no modal, the
			// host type decides.
			if (_modalStack.Count > 0)
			{
				foreach (ModalStackItem item in _modalStack)
				{
					if (item != null && (item.Atom is SystemPopup || item.Atom.GetType().Name == "ButtonPanel"))
					{
						return true;
					}
				}
			}
			else if (MainWindowHost is ISysPopupHost)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Determines whether the atom is covered by a page above its own page.
		/// </summary>
		/// <param name="atom">The atom.</param>
		/// <param name="rect">The rect to test, or <see cref="Rectangle.Empty"/> to use the atom's screen rect.</param>
		/// <returns><c>true</c> if the atom is obscured; otherwise, <c>false</c>.</returns>
		public bool IsAtomObscured(Atom atom, Rectangle rect)
		{
			Page page = atom.PageOf();

			if (page == null)
			{
				return false;
			}

			bool abovePage = false;

			if (rect == Rectangle.Empty)
			{
				rect = atom.ScreenRect;
			}

			// Children are ordered back to front. Only children after the atom's own page can
			// cover it, and system popups never count as covering.
			foreach (Atom child in _children)
			{
				if (abovePage)
				{
					if (child.ScreenRect.IntersectsWith(rect) && !(child is SystemPopup))
					{
						return true;
					}
				}
				else if (child == page)
				{
					abovePage = true;
				}
			}

			return false;
		}

		/// <summary>
		/// Resets the prediction.
		/// </summary>
		public void ResetPrediction()
		{
			SetPredictionState();

			if (ThePredictor != null)
			{
				ThePredictor.FindButtons(this);
				ThePredictor.ClearPrevious();
			}

			if (MsgWnd != null)
			{
				MsgWnd.UpdatePredictors();
			}
		}

		/// <summary>
		/// Gets the open pages.
		/// </summary>
		/// <returns>Array of Pages.</returns>
		public Page[] GetOpenPages()
		{
			return GetPageList(false);
		}

		/// <summary>
		/// Gets the dirty pages.
		/// </summary>
		/// <returns>Array of Pages.</returns>
		public Page[] GetDirtyPages()
		{
			return GetPageList(true);
		}

		/// <summary>
		/// Inserts the message wnd text.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <param name="textToSpeak">The text to speak.</param>
		public void InsertMsgWndText(string text, string textToSpeak)
		{
			MessageWindow msgWnd = GetTextInsertionWindow();

			// Null or empty text does nothing: prediction is not suspended and no undo frame is
			// opened.
			if (msgWnd == null || text == null || text.Length <= 0)
			{
				return;
			}

			PreMsgWndInsert(msgWnd, textToSpeak);

			msgWnd.DoInsertText(text, false);

			PostMsgWndInsert(msgWnd, true, true);
		}

		/// <summary>
		/// Pres the MSG WND insert.
		/// </summary>
		/// <param name="msgWnd">
		/// The MSG WND.
		/// </param>
		/// <param name="textToSpeak">
		/// The text to speak.
		/// </param>
		public void PreMsgWndInsert(MessageWindow msgWnd, string textToSpeak)
		{
			if (ThePredictor != null)
			{
				ThePredictor.SuspendPrediction();
			}

			// Each insertion is one undo frame, so undo removes the text and any automatic space
			// together.
			msgWnd.OpenUndoFrame();

			if (textToSpeak != null)
			{
				msgWnd.EntrySpeakStemPlusText(textToSpeak);
			}

			msgWnd.SuppressSpeech = true;
		}

		/// <summary>
		/// Posts the MSG WND insert.
		/// </summary>
		/// <param name="msgWnd">
		/// The MSG WND.
		/// </param>
		/// <param name="doAddSpace">
		/// If set to <c>true</c>, add a space.
		/// </param>
		/// <param name="speakWithSpace">
		/// If set to <c>true</c>, speak with the space.
		/// </param>
		public void PostMsgWndInsert(MessageWindow msgWnd, bool doAddSpace, bool speakWithSpace)
		{
			if (doAddSpace)
			{
				// With speakWithSpace false, the automatic space is added while speech is still
				// suppressed. Speech turns back on only after the space is in.
				if (speakWithSpace)
				{
					msgWnd.SuppressSpeech = false;
				}

				msgWnd.SmartAddSpace();
				msgWnd.SuppressSpeech = false;
			}
			else
			{
				msgWnd.SuppressSpeech = false;
			}

			msgWnd.CloseUndoFrame();

			ThePredictor?.ResumePrediction();
			msgWnd.UpdatePredictors();
		}

		/// <summary>
		/// Inserts the message wnd key.
		/// </summary>
		/// <param name="text">The text.</param>
		public void InsertMsgWndKey(string text)
		{
			MessageWindow msgWnd = GetTextInsertionWindow();

			if (msgWnd == null || text == null || text.Length <= 0)
			{
				return;
			}

			if (ThePredictor != null)
			{
				ThePredictor.SuspendPrediction();
			}

			// The key text is spoken only when it contains whitespace or sentence punctuation,
			// meaning a word was just ended. Plain letters are inserted without speech.
			string speechText = HasWhiteSpaceOrPunc(text) ? text : null;
			PreMsgWndInsert(msgWnd, speechText);
			msgWnd.DoInsertText(text, true);
			PostMsgWndInsert(msgWnd, false, true);
		}

		private bool HasWhiteSpaceOrPunc(string text)
		{
			if (text == null)
			{
				return false;
			}

			for (int i = 0; i < text.Length; i++)
			{
				char character = text[i];

				if (
					char.IsWhiteSpace(character)
					|| LWDataManager.IsEndSentenceCharacter(character)
					|| LWDataManager.IsMidSentenceCharacter(character)
				)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Inserts the message wnd symbol.
		/// </summary>
		/// <param name="symbolRef">The symbol reference.</param>
		/// <param name="text">The text.</param>
		/// <param name="bPreSelectStem">If set to <c>true</c> [b pre select stem].</param>
		/// <param name="bPostSmartAddSpace">
		/// If set to <c>true</c> [b post smart add space].
		/// </param>
		/// <param name="soundFile">The sound file.</param>
		/// <param name="speechText">The speech text.</param>
		public void InsertMsgWndSymbol(SymbolReference symbolRef, string text,
									   bool bPreSelectStem, bool bPostSmartAddSpace,
									   string soundFile, string speechText)
		{
			MessageWindow msgWnd = GetTextInsertionWindow();

			if (msgWnd == null)
			{
				return;
			}

			if (text == null)
			{
				text = "";
			}

			if (bPreSelectStem)
			{
				msgWnd.SelectStem(false);
				msgWnd.DeleteSelection();
			}

			// The space means the spoken text always ends with a separator. When speechText is
			// null, the concatenation gives just " ".
			PreMsgWndInsert(msgWnd, speechText + " ");

			if (symbolRef == null)
			{
				msgWnd.InsertText(text);
			}
			else
			{
				msgWnd.InsertButton(text, symbolRef, soundFile, speechText);
			}

			PostMsgWndInsert(msgWnd, bPostSmartAddSpace, false);
		}

		/// <summary>
		/// Uses the keyboard page for input.
		/// </summary>
		/// <param name="evenIfNoSystemDialog">if set to <c>true</c> [even if no system dialog].</param>
		/// <param name="promptIfOpen">if set to <c>true</c> [prompt if open].</param>
		/// <returns><c>true</c> if the keyboard page is used for input.</returns>
		public bool UseKeyboardPageForInput(bool evenIfNoSystemDialog, bool promptIfOpen)
		{
			return false;
		}
		
		/// <summary>
		/// Does the symbol button text insertion.
		/// </summary>
		/// <param name="checkPreference">if set to <c>true</c> [check preference].</param>
		/// <param name="text">The text.</param>
		/// <returns><c>true</c> if text in symbol buttons are inserted.</returns>
		public bool DoSymbolButtonTextInsertion(bool checkPreference, string text)
		{
			// Text is inserted as a symbol button only if the message window allows symbols (when
			// checking is asked for), no system keyboard is open, and the text holds no characters
			// buttons cannot carry.
			if (checkPreference && MsgWnd != null && !MsgWnd.Symbolate)
			{
				return false;
			}

			if (KeyboardManager.IsSystemKeyboardOpen())
			{
				return false;
			}

			if (MessageWindow.ContainsIllegalButtonText(text))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Popups the video.
		/// </summary>
		/// <param name="videoId">The video id.</param>
		/// <param name="margin">The margin.</param>
		/// <param name="overlayColor">Color of the overlay.</param>
		/// <returns><c>true</c> if the video is popped up, <c>false</c> otherwise.</returns>
		public bool PopupVideo(string videoId, int margin, Color overlayColor)
		{
			VideoPopup popup = new VideoPopup(this, videoId);
			popup.ShowDialog(overlayColor, margin);
			return true;
		}

		/// <summary>
		/// Popups the video.
		/// </summary>
		/// <param name="videoId">The video id.</param>
		/// <param name="rect">The rect.</param>
		/// <param name="overlayColor">Color of the overlay.</param>
		/// <returns><c>true</c> if the video is popped up, <c>false</c> otherwise.</returns>
		public bool PopupVideo(string videoId, Rectangle rect, Color overlayColor)
		{
			VideoPopup popup = new VideoPopup(this, videoId);
			popup.ShowDialog(overlayColor, rect);
			return true;
		}

		/// <summary>
		/// Opens the video popup.
		/// </summary>
		/// <param name="file">The file.</param>
		public void OpenVideoPopup(string file)
		{
			IVideoPlayerDialog videoPlayer = FindVideoPlayerDialog();

			if (videoPlayer == null)
			{
				videoPlayer = _appMngr.GetSystemDialog<IVideoPlayerDialog>(this);
			}

			videoPlayer.PlayFile(file);
			videoPlayer.ShowDlg();
		}

		/// <summary>
		/// Nexts the page.
		/// </summary>
		public void NextPage()
		{
			MpsPage mpsPage = _projContext.PageNext();

			if (mpsPage != null)
			{
				PageOpenHelper(mpsPage, true);
			}
		}

		/// <summary>
		/// Determines whether this instance has next page.
		/// </summary>
		/// <returns><c>true</c> if this instance has next page; otherwise, <c>false</c>.</returns>
		public bool HasNextPage()
		{
			return _projContext.PageNext() != null;
		}

		/// <summary>
		/// Previouses the page.
		/// </summary>
		public void PreviousPage()
		{
			MpsPage mpsPage = _projContext.PagePrevious();

			if (mpsPage != null)
			{
				PageOpenHelper(mpsPage, true);
			}
		}

		/// <summary>
		/// Determines whether this instance has previous page.
		/// </summary>
		/// <returns><c>true</c> if this instance has previous page; otherwise void.</returns>
		public bool HasPreviousPage()
		{
			return _projContext.PagePrevious() != null;
		}

		/// <summary>
		/// Firsts the page.
		/// </summary>
		public void FirstPage()
		{
			MpsPage mpsPage = _projContext.PageFirst();

			if (mpsPage != null)
			{
				PageOpenHelper(mpsPage, true);
			}
		}

		/// <summary>
		/// Lasts the page.
		/// </summary>
		public void LastPage()
		{
			MpsPage mpsPage = _projContext.PageLast();

			if (mpsPage != null)
			{
				PageOpenHelper(mpsPage, true);
			}
		}

		/// <summary>
		/// Goes the back page.
		/// </summary>
		/// <returns>True if page opened.</returns>
		public bool GoBackPage()
		{
			return PageOpenHelper(_projContext.PageBack(), false) != null;
		}

		/// <summary>
		/// Goes the forward page.
		/// </summary>
		/// <returns>True if page opened.</returns>
		public bool GoForwardPage()
		{
			return PageOpenHelper(_projContext.PageForward(), false) != null;
		}

		/// <summary>
		/// Determines whether this instance has page back.
		/// </summary>
		/// <returns><c>true</c> if this instance has page back; otherwise, <c>false</c>.</returns>
		public bool HasPageBack()
		{
			return _projContext.HasPageBack();
		}

		/// <summary>
		/// Determines whether this instance has page forward.
		/// </summary>
		/// <returns><c>true</c> if this instance has page forward; otherwise, <c>false</c>.</returns>
		public bool HasPageForward()
		{
			return _projContext.HasPageForward();
		}

		/// <summary>
		/// Projects the open.
		/// </summary>
		/// <param name="projectPath">The project path.</param>
		public void ProjectOpen(string projectPath)
		{
			MpsProject mpsProject = _projContext.GetProjectRelative(projectPath);

			if (mpsProject != null)
			{
				MpsPage mpsPage = mpsProject.FirstPage();

				if (mpsPage != null)
				{
					PageOpenHelper(mpsPage, true);
				}
			}
		}

		/// <summary>
		/// Projects the reset.
		/// </summary>
		/// <param name="projectPath">The project path.</param>
		/// <param name="resetChildren">If set to <c>true</c> [reset children].</param>
		/// <param name="resetSavedVars">If set to <c>true</c> [reset saved variables].</param>
		public void ProjectReset(string projectPath, bool resetChildren, bool resetSavedVars)
		{
			MpsProject mpsProject = _projContext.GetProjectRelative(projectPath);

			if (mpsProject != null)
			{
				if (resetChildren)
					mpsProject.ResetAllVariables(resetSavedVars);
				else
					mpsProject.ResetVariables(resetSavedVars);
			}
		}

		/// <summary>
		/// Projects the complete.
		/// </summary>
		public void ProjectComplete()
		{
			_appMngr.PerfEventMngr.SendEvent("<PerformanceEvents>" +
				"<PerformanceEvent>" +
					"<EventType>Complete</EventType>" +
				"</PerformanceEvent>" +
			"</PerformanceEvents>");
		}

		/// <summary>
		/// Determines whether [is fit page] [the specified page].
		/// </summary>
		/// <returns><c>true</c> if [is fit page] [the specified page]; otherwise, <c>false</c>.</returns>
		public bool IsFitPage()
		{
			return _fitPage;
		}

		/// <summary>
		/// Fits the current page.
		/// </summary>
		public void FitCurrentPage()
		{
			_fitPage = true;
			Page page = CurrentPage;

			if (page == null)
			{
				return;
			}

			// float.MaxValue removes the upper limit, so the current page can be enlarged to fill
			// the window. Popups pass 1.0 and can only shrink.
			FitPage(page, float.MaxValue, HorizontalJust.Center, VerticalJust.Center);
		}

		/// <summary>
		/// Fits the page.
		/// </summary>
		/// <param name="page">The page.</param>
		/// <param name="maxScale">The maximum scale.</param>
		/// <param name="hJust">The horizontal just.</param>
		/// <param name="vJust">The vertical just.</param>
		private void FitPage(Page page, float maxScale, HorizontalJust hJust, VerticalJust vJust)
		{
			Point offset = new Point();
			PointF scale = CalcFitScale(page.BoundingBox.Size, Size, out offset);

			// A negative scale from the fit calculation falls back to 1, meaning no scaling.
			if (scale.X < 0)
			{
				scale.X = 1;
			}
			else if (scale.X > maxScale)
			{
				scale.X = maxScale;
			}

			if (scale.Y < 0)
			{
				scale.Y = 1;
			}
			else if (scale.Y > maxScale)
			{
				scale.Y = maxScale;
			}

			Rectangle destRect = new Rectangle(0, 0, (int)(page.Size.Width * scale.X),
											   (int)(page.Size.Height * scale.Y));

			PelteMex.Core.Common.JustifyRect(new Point(), hJust, vJust, BoundingBox, ref destRect);

			page.SetTransform(destRect.Location, scale);
			Invalidate();
		}

		/// <summary>
		/// Scales the current page.
		/// </summary>
		/// <param name="scale">The scale.</param>
		public void ScaleCurrentPage(PointF scale)
		{
			_fitPage = false;
			Page page = CurrentPage;

			if (page == null)
			{
				return;
			}

			if (scale != page.Scale)
			{
				page.Scale = scale;
			}

			CenterPage();
		}

		/// <summary>
		/// Called when [transform changed].
		/// </summary>
		/// <param name="type">The type.</param>
		public override void OnTransformChanged(AtomTransformType type)
		{
			// The drawing surface is resized before the host is told and before the page is fitted
			// again, so the fit uses the new size.
			if ((type & AtomTransformType.Size) != 0)
			{
				_dc.Resize(Size);
				_mainWindowHost.OnAtomTransFormTypeSizeChanged(_dc);
				DoFitPage();
			}

			base.OnTransformChanged(type);
		}

		/// <summary>
		/// Handler for atom trans form type size changes.
		/// </summary>
		public EventHandler<AtomDCEventArgs> AtomTransFormTypeSizeChanged;

		/// <summary>
		/// Class PelteMex.Atom.AtomDCEventArgs.
		/// </summary>
		public class AtomDCEventArgs : EventArgs
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="AtomDCEventArgs"/> class.
			/// </summary>
			/// <param name="atomDC">The atom dc.</param>
			public AtomDCEventArgs(IAtomDC atomDC)
			{
				AtomDC = atomDC;
			}

			/// <summary>
			/// Gets the atom dc.
			/// </summary>
			/// <returns>IAtomDC.</returns>
			/// <value>The atom dc.</value>
			public IAtomDC AtomDC { get; }
		}

		/// <summary>
		/// Invalidates this instance.
		/// </summary>
		public override void Invalidate()
		{
			Invalidate(LocalRect);
		}

		/// <summary>
		/// Invalidates the specified rect.
		/// </summary>
		/// <param name="rect">The rect.</param>
		public override void Invalidate(Rectangle rect)
		{
			// While drawing is suspended, invalidations are only collected. Each one is unioned
			// into _suspendRect, and ResumeDrawing repaints the union once. For example,
			// suspending, then invalidating (0,0,10,10) and then (20,20,10,10), leaves one pending
			// rect of (0,0,30,30).
			if (_suspendDrawingCount > 0)
			{
				if (_suspendRect.IsEmpty)
				{
					_suspendRect = rect;
				}
				else
				{
					_suspendRect = Rectangle.Union(_suspendRect, rect);
				}
			}
			else if (_mainWindowHost != null)
			{
				// Inflate rect so that borders of screen units are repainted like they used to be.
				rect.Inflate(1, 1);
				// Invalidations sent straight to the host are first grown by one pixel on every
				// side.
				_mainWindowHost.Invalidate(rect);
			}
		}

		/// <summary>
		/// Called when [child transform changed].
		/// </summary>
		/// <param name="child">The child.</param>
		/// <param name="type">The type.</param>
		public override void OnChildTransformChanged(Atom child, AtomTransformType type)
		{
			if (_suspendNotification)
			{
				return;
			}

			_mainWindowHost.OnChildTransformChanged(child, type);
			RescalePopup(child as Page);
		}

		/// <summary>
		/// Suspends the notification.
		/// </summary>
		public void SuspendNotification()
		{
			_suspendNotification = true;
		}

		private bool _suspendNotification = false;

		/// <summary>
		/// Resumes the notification.
		/// </summary>
		public void ResumeNotification()
		{
			_suspendNotification = false;

			// sets up for call with current page to save loop
			OnChildTransformChanged(CurrentPage, AtomTransformType.Size);
		}

		/// <summary>
		/// Rescales the popup.
		/// </summary>
		/// <param name="page">The page.</param>
		private void RescalePopup(Page page)
		{
			// The guard stops a rescale from calling itself again through the transform
			// notification that its own move sends.
			if (_inRescalePopup || page == null || !page.OpenAsPopup)
			{
				return;
			}

			try
			{
				_inRescalePopup = true;
				PageListItem item = _pageList.Find(page);

				if (item != null)
				{
					ScalePopup(item);
				}
			}
			finally
			{
				_inRescalePopup = false;
			}
		}

		/// <summary>
		/// The _in rescale popup
		/// </summary>
		private bool _inRescalePopup = false;

		/// <summary>
		/// Occurs when [mouse action].
		/// </summary>
		public event MouseActionEvent MouseAction;

		/// <summary>
		/// Event for Mouse Actions.
		/// </summary>
		/// <param name="type">The type.</param>
		/// <param name="atom">The atom.</param>
		/// <param name="atomArgs">The atom arguments.</param>
		/// <param name="origArgs">The orig arguments.</param>
		/// <returns><c>true</c> if [is on mouse event] [the specified type]; otherwise, <c>false</c>.</returns>
		public delegate bool MouseActionEvent(MouseActionType type, Atom atom,
			MouseEventArgs atomArgs, MouseEventArgs origArgs);

		/// <summary>
		/// Called when [mouse event].
		/// </summary>
		/// <param name="type">The type.</param>
		/// <param name="atomArgs">The atom arguments.</param>
		/// <param name="origArgs">The orig arguments.</param>
		/// <returns><c>true</c> if the function is intercepted.</returns>
		private bool OnMouseEvent(MouseActionType type, AtomMouseArgs atomArgs, MouseEventArgs origArgs)
		{
			// Mouse-action handlers are called one at a time. The first one to return true
			// consumes the event: later handlers and the normal dispatch are skipped.
			if (MouseAction == null)
			{
				return false;
			}

			Delegate[] list = MouseAction.GetInvocationList();

			if (list == null || list.Length == 0)
			{
				return false;
			}
			foreach (Delegate del in list)
			{
				if (((MouseActionEvent)del).Invoke(type, atomArgs.atom, atomArgs.e, origArgs))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Called when [mouse down].
		/// </summary>
		/// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
		public override void OnMouseDown(MouseEventArgs e)
		{
			AtomMouseArgs atomArgs = GetAtomMouseArgs(e, HitTestContext.MouseDown);

			if (OnMouseEvent(MouseActionType.Down, atomArgs, e))
			{
				return;
			}

			if (atomArgs.atom != null && atomArgs.atom != this)
			{
				// A mouse down focuses the atom hit, if it can take focus, before it gets the
				// event. The atom therefore sees itself as focused in its own handler.
				if ((atomArgs.atom.Capabilities & Capability.Focusable) != 0 &&
					!atomArgs.atom.Focus)
				{
					Focus = atomArgs.atom;
				}

				atomArgs.atom.OnMouseDown(atomArgs.e);
			}
		}

		/// <summary>
		/// Called when [mouse move].
		/// </summary>
		/// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
		public override void OnMouseMove(MouseEventArgs e)
		{
			AtomMouseArgs atomArgs = GetAtomMouseArgs(e, HitTestContext.MouseMove);

			if (OnMouseEvent(MouseActionType.Move, atomArgs, e))
			{
				return;
			}

			// Leave and enter are sent only when the atom under the mouse changes. The cursor is
			// set only if the new atom asked for a different one.
			if (_prevMouseAtom != atomArgs.atom)
			{
				if (_prevMouseAtom != null)
				{
					_prevMouseAtom.OnMouseLeave();
				}

				AtomCursor cursor = Cursor;
				AtomCursor origCursor = cursor;

				if (atomArgs.atom != null)
				{
					bool hitTestOuterEdge = false;
					atomArgs.atom.ClientCursor(atomArgs.e.Location, false, ref cursor, ref hitTestOuterEdge);
					atomArgs.atom.OnMouseEnter(e);
				}
				else
				{
					cursor = AtomCursors.Default;
				}

				if (cursor != origCursor)
				{
					Cursor = cursor;
				}

				_prevMouseAtom = atomArgs.atom;
			}

			// The unexecutable atom is told only when it is entered. It gets no matching leave
			// call.
			if (_prevUnexecutableMouseAtom != atomArgs.unexecutableAtom)
			{
				_prevUnexecutableMouseAtom = atomArgs.unexecutableAtom;

				if (_prevUnexecutableMouseAtom != null)
				{
					_prevUnexecutableMouseAtom.OnMouseEnterUnexecutable();
				}
			}

			if (atomArgs.atom != null && atomArgs.atom != this)
			{
				atomArgs.atom.OnMouseMove(atomArgs.e);
			}
		}

		/// <summary>
		/// Called when [mouse up].
		/// </summary>
		/// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
		public override void OnMouseUp(MouseEventArgs e)
		{
			AtomMouseArgs atomArgs = GetAtomMouseArgs(e, HitTestContext.MouseUp);

			if (OnMouseEvent(MouseActionType.Up, atomArgs, e))
			{
				return;
			}

			if (atomArgs.atom != null && atomArgs.atom != this)
			{
				atomArgs.atom.OnMouseUp(atomArgs.e);
			}

			// Support updating on screen keyboards in design
			OnUpdateAtomSelection(atomArgs.atom);
		}

		/// <summary>
		/// Raised when an UI Atom is selected or focused, used for on screen keyboards for design
		/// </summary>
		/// <param name="atom">The atom.</param>
		private void OnUpdateAtomSelection(Atom atom)
		{
			// The on-screen keyboard is shown only when the atom released over is the focused one
			// and asks for a keyboard. Any other release hides it.
			if (atom == _focus && _focus is IOnScreenKeyboardInput osk)
			{
				if (atom == _focus && osk.KeyboardIntent != KeyboardIntent.None)
				{
					OnScreenKeyboardFactory.Instance.ShowKeyboard(osk.KeyboardIntent);
				}
			}
			else
			{
				OnScreenKeyboardFactory.Instance.HideKeyboard();
			}
		}

		/// <summary>
		/// Called when [mouse double click].
		/// </summary>
		/// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
		public override void OnMouseDoubleClick(MouseEventArgs e)
		{
			AtomMouseArgs atomArgs = GetAtomMouseArgs(e, HitTestContext.MouseDoubleClick);

			if (OnMouseEvent(MouseActionType.DoubleClick, atomArgs, e))
			{
				return;
			}

			if (atomArgs.atom != null && atomArgs.atom != this)
			{
				atomArgs.atom.OnMouseDoubleClick(atomArgs.e);
			}
		}

		/// <summary>
		/// Gets the selection data.
		/// </summary>
		/// <param name="type">The type.</param>
		/// <param name="selected">The selected.</param>
		/// <param name="id">The id.</param>
		/// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
		/// <param name="atomArgs">The atom arguments.</param>
		/// <returns><c>true</c> if [is get selection data] [the specified type]; otherwise, <c>false</c>.</returns>
		private bool GetSelectionData(OnSelectType type, Atom selected, int id, MouseEventArgs e, out AtomMouseArgs atomArgs)
		{
			if (selected == null)
			{
				atomArgs = GetAtomMouseArgs(e, type == OnSelectType.Up ? HitTestContext.SelectUp : HitTestContext.SelectDown);
				if (atomArgs.atom == null || atomArgs.atom == this)
				{
					return false;
				}
			}
			else
			{
				Point pnt = e.Location;
				selected.ScreenToLocal(ref pnt);
				atomArgs = new AtomMouseArgs();
				atomArgs.atom = selected;
				atomArgs.e = new MouseEventArgs(e.Button, e.Clicks, pnt.X, pnt.Y, e.Delta);
			}

			return true;
		}

		/// <summary>
		/// Called when [select].
		/// </summary>
		/// <param name="type">The type of OnSelect event.</param>
		/// <param name="selected">The selected.</param>
		/// <param name="id">The id.</param>
		/// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
		public override void OnSelect(OnSelectType type, Atom selected, int id, MouseEventArgs e)
		{
			AtomMouseArgs atomArgs;

			// Cancel is always passed on, even when no atom was hit, so listeners can drop a
			// pending selection.
			if (!GetSelectionData(type, selected, id, e, out atomArgs) && type != OnSelectType.Cancel)
			{
				return;
			}

			MouseActionType mat = type == OnSelectType.Up ? MouseActionType.SelectUp :
								  (type == OnSelectType.Down ? MouseActionType.SelectDown : MouseActionType.SelectCancel);

			if (OnMouseEvent(mat, atomArgs, e))
			{
				return;
			}

			if (selected == null)
			{
				return;
			}

			// Focus moves only on select-down. Up and cancel never change focus.
			if (type == OnSelectType.Down && (selected.Capabilities & Capability.Focusable) != 0 && !selected.Focus)
			{
				Focus = selected;
			}

			if (Focus != selected)
			{
				OnUpdateAtomSelection(selected);
			}

			selected.OnSelect(type, selected, id, atomArgs.e);
		}

		/// <summary>
		/// Called when [key down].
		/// </summary>
		/// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
		public override void OnKeyDown(KeyEventArgs e)
		{
			// The key delegates get the first chance at every event. Only unhandled events reach
			// the focused atom, and key presses also need that atom to be enabled.
			if (KeyDelegate != null && KeyDelegate(e))
			{
				return;
			}

			if (_focus == null)
			{
				return;
			}

			_focus.OnKeyDown(e);
		}

		/// <summary>
		/// Called when [key up].
		/// </summary>
		/// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
		public override void OnKeyUp(KeyEventArgs e)
		{
			if (KeyDelegate != null && KeyDelegate(e))
			{
				return;
			}

			if (_focus == null)
			{
				return;
			}

			_focus.OnKeyUp(e);
		}

		/// <summary>
		/// Called when [key press].
		/// </summary>
		/// <param name="e">The <see cref="KeyPressEventArgs"/> instance containing the event data.</param>
		public override void OnKeyPress(KeyPressEventArgs e)
		{
			if (KeypressDelegate != null && KeypressDelegate(e))
			{
				return;
			}

			if (_focus == null || !_focus.Enabled)
			{
				return;
			}

			_focus.OnKeyPress(e);
		}

		/// <summary>
		/// Class DragAndDropArgs.
		/// </summary>
		private struct DragAndDropArgs
		{
			/// <summary>
			/// The e
			/// </summary>
			public DragEventArgs e;

			/// <summary>
			/// The atom
			/// </summary>
			public Atom atom;

			/// <summary>
			/// Maps the screen point.
			/// </summary>
			/// <param name="p">The point.</param>
			/// <returns>Point</returns>
			public Point MapScreenPoint(Point p)
			{
				if (atom == null)
				{
					return new Point();
				}

				atom.ScreenToLocal(ref p);
				return p;
			}
		}

		/// <summary>
		/// Called when [drag enter].
		/// </summary>
		/// <param name="e">The <see cref="DragEventArgs"/> instance containing the event data.</param>
		public override void OnDragEnter(DragEventArgs e)
		{
			GetDragAndDropArgs(e);
		}

		/// <summary>
		/// Called when [drag over].
		/// </summary>
		/// <param name="e">The <see cref="DragEventArgs"/> instance containing the event data.</param>
		public override void OnDragOver(DragEventArgs e)
		{
			DragAndDropArgs info = GetDragAndDropArgs(e);

			if (info.atom != null && info.atom != this)
			{
				info.atom.OnDragOver(info.e);
			}
		}

		/// <summary>
		/// Called when [drag drop].
		/// </summary>
		/// <param name="e">The <see cref="DragEventArgs"/> instance containing the event data.</param>
		public override void OnDragDrop(DragEventArgs e)
		{
			DragAndDropArgs info = GetDragAndDropArgs(e);

			if (info.atom != null && info.atom != this)
			{
				info.atom.OnDragDrop(info.e);
			}

			_prevDragAndDropAtom = null;
		}

		/// <summary>
		/// Called when [drag leave].
		/// </summary>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		public override void OnDragLeave(EventArgs e)
		{
			if (_prevDragAndDropAtom != null)
			{
				_prevDragAndDropAtom.OnDragLeave(e);
			}

			_prevDragAndDropAtom = null;
		}

		/// <summary>
		/// Determines whether [is rect occluded] [the specified screen rect].
		/// </summary>
		/// <param name="screenRect">The screen rect.</param>
		/// <param name="testZ">The test z.</param>
		/// <returns><c>true</c> if [is rect occluded] [the specified screen rect]; otherwise, <c>false</c>.</returns>
		public bool IsRectOccluded(Rectangle screenRect, int testZ)
		{
			// testZ is the tester's own index, so the check begins with the next atom up. An atom
			// counts as covering only if it is opaque and fully contains the rect; partial overlap
			// does not count.
			++testZ;

			if (Children != null && Children.Count > testZ)
			{
				for (int i = testZ; i < Children.Count; ++i)
				{
					Atom atom = Children[i];
					Rectangle atomRect = atom.ScreenRect;

					if (!atom.IsTransparent && atomRect.Contains(screenRect))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Called when [mode changed].
		/// </summary>
		/// <param name="oldMode">The old mode.</param>
		/// <param name="newMode">The new mode.</param>
		public override void OnModeChanged(ApplicationMode oldMode, ApplicationMode newMode)
		{
			if (_appMngr != null)
			{
				_appMngr.SoundManager.HaltAllSounds();
			}

			// Scripts stop only when leaving Use mode. Message window text is kept on the way to
			// Design mode and put back on the return to Use mode.
			if (oldMode == ApplicationMode.Use)
			{
				ProjectContext.StopAll();
			}

			if (oldMode == ApplicationMode.Use && newMode == ApplicationMode.Design)
			{
				if (MsgWnd != null && MsgWnd.GetsOrSetsState())
				{
					_msgWndState = MsgWnd.GetState();
				}
			}

			ResetPrediction();
			EnableAnimation(newMode == ApplicationMode.Use);

			if (newMode == ApplicationMode.Use)
			{
				if (MsgWnd != null && MsgWnd.GetsOrSetsState() && _msgWndState != null)
				{
					MsgWnd.SetState(_msgWndState);
				}

				// Each entry into Use mode starts with variables reset, keeping saved values, and
				// with the page history cleared.
				_projContext.ResetAllVariables(false);
				_projContext.ClearPagehistory();
			}
			else if (oldMode == ApplicationMode.Use && newMode == ApplicationMode.Design)
			{
				_projContext.SaveAllPersistentVariables();
			}

			base.OnModeChanged(oldMode, newMode);
		}

		/// <summary>
		/// Called when [add child].
		/// </summary>
		/// <param name="newChild">The new child.</param>
		protected override void OnAddChild(Atom newChild)
		{
			if (newChild != null)
			{
				// Every child add and remove runs focus discovery again, so focus always follows
				// the pages present.
				newChild.OnActivate(true);
				DiscoverTextFocus();
			}
		}

		/// <summary>
		/// Called when [before remove child].
		/// </summary>
		/// <param name="childToRemove">The child to remove.</param>
		/// <returns></returns>
		protected override bool OnBeforeRemoveChild(Atom childToRemove)
		{
			if (childToRemove != null)
			{
				childToRemove.OnActivate(false);
				DiscoverTextFocus();
			}

			return true;
		}

		/// <summary>
		/// We can't be occluded, so override base with empty functionality.
		/// </summary>
		/// <param name="occludeList">List parameter not used.</param>
		/// <returns>Always returns false.</returns>
		protected override bool isOccluded(List<Atom> occludeList)
		{
			return false;
		}

		/// <summary>
		/// Adds to screen model.
		/// </summary>
		/// <param name="target">The target.</param>
		/// <param name="modelList">The model list.</param>
		/// <param name="occludeList">The occlude list.</param>
		/// <param name="eCapabilities">The e capabilities.</param>
		/// <param name="flags">The flags.</param>
		/// <param name="dragAtom">The drag atom.</param>
		/// <returns>StandardViewData.Atom.</returns>
		public override Atom AddToScreenModel(Atom target, List<IScreenModelItem> modelList, List<Atom> occludeList,
											  Capability eCapabilities, ScreenModelFlags flags, Atom dragAtom)
		{
			// While a modal is open, only the modal is added to the screen model. Otherwise every
			// open popup is added to the occlusion list before the base builds the model.
			if (_modalStack.Count > 0)
			{
				return _modalStack.Peek().Atom.AddToScreenModel(target, modelList, occludeList, eCapabilities, flags, dragAtom);
			}

			if (_pageList != null)
			{
				for (int i = _pageList.Count - 1; i >= 0; --i)
				{
					if (_pageList[i].Page != null && _pageList[i].Page.OpenAsPopup)
					{
						occludeList.Add(_pageList[i].Page);
					}
				}
			}

			return base.AddToScreenModel(target, modelList, occludeList, eCapabilities, flags, dragAtom);
		}

		/// <summary>
		/// Adds the popup child.
		/// strictly used for on screen keyboard
		/// </summary>
		/// <param name="page">The page.</param>
		private void AddPopupChild(Page page)
		{
			// System popups, the current system keyboard, and the first child are always added.
			// Any other page is added only if it is not already a child.
			if (page is SystemPopup || //sanity check insures we always put a high-level popup first
				(KeyboardManager != null && KeyboardManager.IsCurrentSystemKeyboard(page)) ||
				_children.Count == 0)
			{
				AddChild(page);
			}
			else
			{
				if (_children.Contains(page))
				{
					//already there so do nothing
					return;
				}

				// The keyboard should always be added at the front.
				AddChild(page);
			}
		}

		/// <summary>
		/// Sets the state of the prediction.
		/// </summary>
		private void SetPredictionState()
		{
			if (_mainWindowHost.Mode == ApplicationMode.Use)
			{
				if (ThePredictor != null)
				{
					ThePredictor.DoPrediction = true;
				}
			}
			else
			{
				if (ThePredictor != null)
				{
					ThePredictor.DoPrediction = false;
				}
			}
		}

		/// <summary>
		/// Finds the open popup.
		/// </summary>
		/// <returns>Page to return or <c>null</c>.</returns>
		private Page FindOpenPopup()
		{
			foreach (PageListItem item in _pageList)
			{
				if (item.Page != null && item.Page.OpenAsPopup)
				{
					return item.Page;
				}
			}

			return null;
		}

		/// <summary>
		/// Sets the messagewindow preferences.
		/// </summary>
		/// <param name="mw">The chat entry.</param>
		private static void SetMsgWndPreferences(MessageWindow mw)
		{
			if (mw == null)
			{
				return;
			}

			mw.Autocapitalize = LWDataManager.Settings.GetBoolean("MsgWndAutocapitalize", true);
			mw.Autospace = LWDataManager.Settings.GetBoolean("MsgWndAutospace", true);
			mw.ClearAfterSpeech = LWDataManager.Settings.GetBoolean("MsgWndClearAfterSpeech", false);
			mw.SpeakOnEntry = LWDataManager.Settings.GetBoolean("MsgWndSpeakOnEntry", true);
		}

		/// <summary>
		/// Gets the open pages.
		/// </summary>
		/// <param name="bOnlyDirty">
		/// If set to <c>true</c>, only get the dirty pages.
		/// </param>
		/// <returns>Array of Pages.</returns>
		private Page[] GetPageList(bool bOnlyDirty)
		{
			// The list is counted first and then filled, so the array has exactly the right size.
			// With no match, an empty array is returned, never null.
			int count = 0;

			if (_pageList != null)
			{
				foreach (PageListItem item in _pageList)
				{
					if (item.Page != null)
					{
						if (!bOnlyDirty || (bOnlyDirty && item.Page.IsDirty))
						{
							count++;
						}
					}
				}
			}

			Page[] pages = new Page[count];

			if (count == 0)
			{
				return pages;
			}

			count = 0;

			foreach (PageListItem item in _pageList)
			{
				if (item.Page != null)
				{
					if (!bOnlyDirty || (bOnlyDirty && item.Page.IsDirty))
					{
						pages[count++] = item.Page;
					}
				}
			}

			return pages;
		}


		/// <summary>
		/// Called when [compute timer tick].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void _computeTimer_Tick(object sender, EventArgs e)
		{
			RecomputeEmbeddedCode();
		}

		/// <summary>
		/// The timer that recomputes embedded code.
		/// </summary>
		private System.Timers.Timer _computeTimer = null;

		/// <summary>
		/// The timer that drives symbol animation.
		/// </summary>
		private System.Timers.Timer _animationTimer = null;

		/// <summary>
		/// Called when [animation tick timer tick].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void _animationTimer_Tick(object sender, EventArgs e)
		{
			// Animation ticks are passed on only while the symbol-animation setting is on, so the
			// timer can keep running without moving anything.
			if (OnAnimationTick != null && AppMngr.SettingsCache.DoSymbolAnimation)
			{
				OnAnimationTick(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Handles the chat mode changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void HandleChatModeChanged(object sender, EventArgs e)
		{
			if (OnChatModeChanged != null)
			{
				OnChatModeChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets the state of the message window.
		/// </summary>
		private void GrabMessageWindowState()
		{
			MessageWindow msgWnd = MsgWnd;

			// When the focus is not a message window, the current page's own message window is
			// searched for its state.
			if (msgWnd == null && CurrentPage != null)
			{
				msgWnd = CurrentPage.FindMessageWindow();
			}

			if (msgWnd != null)
			{
				_msgWndState = msgWnd.GetState();
			}
		}

		/// <summary>
		/// Occurs when [on chat mode changed].
		/// </summary>
		public event EventHandler OnChatModeChanged;

		/// <summary>
		/// Gets the state of saved chat entry.
		/// </summary>
		private MessageWindowState _msgWndState = null;

		/// <summary>
		/// Called when [pre page change].
		/// </summary>
		/// <param name="curPage">The current page.</param>
		private void OnPrePageChange(Page curPage)
		{
			if (PrePageChanged != null)
			{
				PrePageChanged(curPage);
			}
		}

		/// <summary>
		/// Called when [post page change].
		/// </summary>
		/// <param name="newPage">The new page.</param>
		private void OnPostPageChange(Page newPage)
		{
			if (PostPageChanged != null)
			{
				PostPageChanged(newPage);
			}
		}

		/// <summary>
		/// Called when [popup change].
		/// </summary>
		/// <param name="popup">The popup.</param>
		/// <param name="opened">The opened.</param>
		private void OnPopupChanged(Page popup, bool opened)
		{
			if (PopupChanged != null)
			{
				PopupChanged(popup, opened);
			}
		}

		/// <summary>
		/// Finds the video player dialog.
		/// </summary>
		/// <returns>IVideoPlayerDialog.</returns>
		private IVideoPlayerDialog FindVideoPlayerDialog()
		{
			Page[] pages = GetOpenPages();

			foreach (Page page in pages)
			{
				if (page is IVideoPlayerDialog)
				{
					return (IVideoPlayerDialog)page;
				}
			}

			return null;
		}

		/// <summary>
		/// Calculates the fit scale.
		/// </summary>
		/// <param name="nativeSrcSize">Size of the native source.</param>
		/// <param name="destSize">Size of the destination.</param>
		/// <param name="offset">The offset.</param>
		/// <returns>PointF.</returns>
		private PointF CalcFitScale(Size nativeSrcSize, Size destSize, out Point offset)
		{
			// The scale is uniform and taken from the larger side of the aspect-fitted rect. For
			// example, a native 800x600 page fitted into 1600x1200 gives a 1600x1200 rect, and
			// 1600/800 = 2 on both axes. A zero-sized rect gives 1.
			Rectangle src = PelteMex.Core.Common.AspectRect(nativeSrcSize.Width, nativeSrcSize.Height, destSize.Width, destSize.Height, HorizontalJust.Center, VerticalJust.Center, true);
			offset = src.Location;
			float scale = 1.0f;

			if (src.Width >= src.Height && src.Width != 0)
			{
				scale = (float)src.Width / nativeSrcSize.Width;
			}
			else if (src.Height > src.Width && src.Height != 0)
			{
				scale = (float)src.Height / nativeSrcSize.Height;
			}
			else
			{
				scale = 1.0f;
			}

			return new PointF(scale, scale);
		}

		/// <summary>
		/// The _fit page
		/// </summary>
		private bool _fitPage = false;

		/// <summary>
		/// Does the fit page.
		/// </summary>
		public void DoFitPage()
		{
			// Notifications are switched off while the page and popups are moved, so each
			// transform change does not set off a popup rescale of its own. ResumeNotification
			// then sends one size notification for the current page.
			SuspendNotification();

			if (_fitPage)
			{
				FitCurrentPage();
			}
			else
			{
				CenterPage();
			}

			ScalePopups();
			ResumeNotification();
		}

		/// <summary>
		/// Scales the popups.
		/// </summary>
		private void ScalePopups()
		{
			for (int i = 0; i < _pageList.Count; ++i)
			{
				var item = _pageList[i];

				ScalePopup(item);
			}
		}

		/// <summary>
		/// Scales the popup.
		/// </summary>
		/// <param name="popup">The popup.</param>
		private void ScalePopup(PageListItem popup)
		{
			Page page = popup.Page;

			if (CurrentPage == null || page == null || !page.OpenAsPopup)
			{
				return;
			}

			page.PositionPageInMainWindow(popup.Offset, popup.HJust, popup.VJust);

			// A popup is first placed by its stored offset and justification. It is shrunk only
			// when it then extends past the current page.
			if (!CurrentPage.ScreenRect.Contains(page.ScreenRect))
			{
				FitPage(page, 1.0f, popup.HJust, popup.VJust);
			}
		}

		/// <summary>
		/// Centers the page.
		/// </summary>
		private void CenterPage()
		{
			// With no window size yet, centring is skipped. The offset would be meaningless.
			if (Size.IsEmpty)
			{
				return;
			}

			Page page = CurrentPage;

			if (page == null)
			{
				return;
			}

			Point offset = CalcCenterOffset(BoundingBox, page.Scale, page.Size);

			if (offset != page.Offset)
			{
				page.Offset = offset;
			}

			Invalidate();
		}

		/// <summary>
		/// Calculates the center offset.
		/// </summary>
		/// <param name="boundingBox">The bounding rectangle.</param>
		/// <param name="scale">Scale factor used in calcuation.</param>
		/// <param name="size">The current size.</param>
		/// <returns>The point of the center.</returns>
		private static Point CalcCenterOffset(Rectangle boundingBox, PointF scale, Size size)
		{
			// For example, a 400x300 page at scale 1.5 is 600x450. Centred in a 1000x800 box, that
			// gives an offset of (200,175).
			Rectangle destRect = new Rectangle(0, 0, (int)(size.Width * scale.X), (int)(size.Height * scale.Y));
			PelteMex.Core.Common.JustifyRect(new Point(), HorizontalJust.Center, VerticalJust.Center, boundingBox, ref destRect);
			return destRect.Location;
		}

		/// <summary>
		/// Gets the atom mouse arguements.
		/// </summary>
		/// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
		/// <param name="hitTestContext">The hit test context.</param>
		/// <returns>The atom mouse arguments.</returns>
		private AtomMouseArgs GetAtomMouseArgs(MouseEventArgs e, HitTestContext hitTestContext)
		{
			AtomMouseArgs info;
			info.e = null;
			info.atom = null;
			info.unexecutableAtom = null;

			Point p = new Point();
			// Mouse capture wins over the modal stack and over hit testing, so a dragged atom
			// keeps getting events outside its own bounds.
			info.atom = MouseCapture;

			if (e == null)
			{
				return info;
			}

			if (info.atom != null)
			{
				p = info.MapScreenPoint(e.Location);
			}
			else if (_modalStack.Count > 0)
			{
				info.atom = _modalStack.Peek().Atom;
				Point p1 = e.Location;

				// Inside a modal, the point is converted into the space of the modal's parent for
				// the hit test.
				if (info.atom.Parent != null)
				{
					info.atom.Parent.ScreenToClient(ref p1);
				}
				else
				{
					info.atom.ScreenToLocal(ref p1);
				}

				Atom x = info.atom.SelectionHitTest(p1, ref p, hitTestContext, out info.unexecutableAtom);

				// A miss inside a modal still sends the event to the modal atom itself, in its own
				// local coordinates, so clicks never reach pages beneath it.
				if (x == null)
				{
					if (info.atom.Parent != null)
					{
						Atom.MapPoint(info.atom.Parent, false, info.atom, false, ref p1);
					}

					p = p1;
				}
				else
				{
					info.atom = x;
				}
			}
			else
			{
				info.atom = SelectionHitTest(e.Location, ref p, hitTestContext, out info.unexecutableAtom);
			}

			if (info.atom != null)
			{
				info.e = new MouseEventArgs(e.Button, e.Clicks, p.X, p.Y, e.Delta);
			}
			else
			{
				// With no target, the untranslated screen-space args are kept.
				info.e = e;
			}

			return info;
		}

		/// <summary>
		/// Gets the drag and drop args.
		/// </summary>
		/// <param name="e">The <see cref="DragEventArgs"/> instance containing the event data.</param>
		/// <returns>DragAndDropArgs.</returns>
		private DragAndDropArgs GetDragAndDropArgs(DragEventArgs e)
		{
			DragAndDropArgs info;
			info.e = null;
			info.atom = null;
			Point p = new Point();

			if (_modalStack.Count > 0)
			{
				info.atom = _modalStack.Peek().Atom;
				Point p1 = new Point(e.X, e.Y);

				if (info.atom.Parent != null)
				{
					info.atom.Parent.ScreenToClient(ref p1);
				}
				else
				{
					info.atom.ScreenToLocal(ref p1);
				}

				// Drag targets are hit-tested only among editable or modifiable atoms.
				Atom x = info.atom.HitTest(p1, ref p, Capability.Editable | Capability.Modifiable, HitTestContext.Unspecified);

				if (x == null)
				{
					p = p1;
				}
				else
				{
					info.atom = x;
				}
			}
			else
			{
				info.atom = HitTest(new Point(e.X, e.Y), ref p, Capability.Editable | Capability.Modifiable, HitTestContext.Unspecified);
			}

			// Drag leave and enter are sent only when the target changes, and leave always comes
			// before enter.
			if (_prevDragAndDropAtom != info.atom)
			{
				if (_prevDragAndDropAtom != null)
				{
					_prevDragAndDropAtom.OnDragLeave(e);
				}

				if (info.atom != null)
				{
					info.atom.OnDragEnter(e);
				}

				_prevDragAndDropAtom = info.atom;
			}

			if (info.atom != null)
			{
				info.e = new DragEventArgs(e.Data, e.KeyState, p.X, p.Y,
										   e.AllowedEffect, e.Effect);
			}

			return info;
		}

		/// <summary>
		/// Class AtomMouseArgs.
		/// </summary>
		private struct AtomMouseArgs
		{
			/// <summary>
			/// The e
			/// </summary>
			public MouseEventArgs e;

			/// <summary>
			/// The atom
			/// </summary>
			public Atom atom;

			/// <summary>
			/// The unexecutable atom
			/// </summary>
			public Atom unexecutableAtom;

			/// <summary>
			/// Maps the screen point.
			/// </summary>
			/// <param name="p">The point.</param>
			/// <returns>Point</returns>
			public Point MapScreenPoint(Point p)
			{
				if (atom == null)
				{
					return new Point();
				}

				atom.ScreenToLocal(ref p);
				return p;
			}
		}

		/// <summary>
		/// Tries to fire the execute selection event.
		/// </summary>
		/// <param name="eventQueue">The event queue.</param>
		private void TryFireExecuteSelectionEvent(List<EventQueueItem> eventQueue)
		{
			if (OnExecuteSelectionEvent == null)
			{
				return;
			}

			// At most one event is raised per queue: the first selection event that waits for
			// completion and has a script.
			foreach (EventQueueItem eventQueueItem in eventQueue)
			{
				if (eventQueueItem.Event?.Type == ScriptEventType.Selected &&
					eventQueueItem.Event.GetExecInterruptType() == AseInterruptType.Exclusive &&
					!string.IsNullOrEmpty(eventQueueItem.Event.Script))
				{
					OnExecuteSelectionEvent(eventQueueItem, EventArgs.Empty);
					return;
				}
			}
		}

		#region Clone/Copy (prevent us from cloning/copying a Main Window)

		public override object Clone()
		{
			throw new InvalidOperationException("Why is somebody trying to Clone the MainWindow?");
		}

		protected override void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy)
		{
			// Only copy from another MainWindow; do nothing otherwise.
			if (!(sourceAtom is MainWindow))
			{
				return;
			}

			base.CopyOrClone(sourceAtom, isCopy, fullCopy);
		}

		#endregion

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		/// <param name="disposing">
		/// <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.
		/// </param>
		protected override void Dispose(bool disposing)
		{
			// Timers are stopped first, so no tick runs against pages or the predictor while they
			// are being disposed.
			if (_animationTimer != null)
			{
				_animationTimer.Elapsed -= _animationTimer_Tick;
				_animationTimer.Dispose();
				_animationTimer = null;
			}

			if (_computeTimer != null)
			{
				_computeTimer.Elapsed -= _computeTimer_Tick;
				_computeTimer.Dispose();
				_computeTimer = null;
			}

			CloseAllModals();

			if (_pageList != null)
			{
				foreach (PageListItem page in _pageList.Where(p => p.Page != null))
				{
					page.Page.Dispose();
				}

				_pageList.Clear();
				_pageList = null;
			}

			if (_predictor != null)
			{
				_predictor.Dispose();
				_predictor = null;
			}

			if (_sysKeyboardMngr != null)
			{
				_sysKeyboardMngr.Dispose();
				_sysKeyboardMngr = null;
			}

			if (_dc != null)
			{
				_dc.Dispose();
				_dc = null;
			}

			base.Dispose(disposing);
		}
	}
}
