/*
 * Sits between a main-window host and an outside renderer that pulls its work. Host events record
 * a pending RedrawType and raise RedrawNeeded. The renderer then calls GetAtomsToRender to get an
 * AtomRendererUpdate batch, and later calls RenderingComplete with that batch's Id, which disposes
 * the batch's render data and marks its atoms completed. Commands go out through SendCommandEvent,
 * and async ones get Draw options based on which atoms were already sent. OnMainWindowCreated must
 * run once MainWindow exists, and Dispose detaches the handlers attached here and in that method.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using AtlasCore.Refactor.RubiconRefactorInterfaces;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using Common.NetStandard.RubiconInterface;
using PelteMex.Atom;
using PelteMex.AppManager;
using Clipboard = AtlasCore.Refactor.RubiconRefactorInterfaces.Clipboard;
using PelteMex.Core;
using PelteMex.Rubicon.Atoms;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Commands;
using PelteMex.Rubicon.AppManager;
using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.Drawing
{
    [RubiconObjectProxyable]
    public sealed class ActivityDrawingSurfaceInterface : IDisposable, IAtomCommander
    {
        #region Construction

        public ActivityDrawingSurfaceInterface(DesignManager designManager, MainWindowHostBase mainWindowHost, IAppMngr appMngr, ILogger<ActivityDrawingSurfaceInterface> logger)
        {
            _designManager = designManager;
            _appMngr = appMngr;
            _logger = logger;
            _mainWindowHost = mainWindowHost;
            // Each of these subscriptions is removed again in Dispose.
            _mainWindowHost.CursorChanged += HandleCursorChanged;
            _mainWindowHost.RedrawNeeded += HandleRedrawNeeded;
            _mainWindowHost.RedrawNow += RedrawNow;
            _mainWindowHost.Focused += HandleFocused;
            _appMngr.AppUI.OnDialogOpened += HandleDialogOpened;

            // Created once here and disposed and set to null in Dispose; sync and async commands
            // both leave through it.
            SendCommandEvent = RubiconEventBuilder.Instance.Create<AtomRendererCommandEvent>();
        }
        #endregion

        #region IAtomCommander Implementation

        public IRubiconEvent<AtomRendererCommandEvent> SendCommandEvent { get; set; }
        #endregion

        #region Public Properties

        public AtomCursor Cursor => _mainWindowHost.Cursor;

        #endregion

        #region Public Events

        public event CursorChangedEventHandler CursorChanged;
        public event Action RedrawNeeded;
        public event Action Focused;
        public event Action<AtomPointF, double, AnimationTimingFunction> SetViewOffset;
        #endregion

        #region Public Methods

        #region From ActivityDrawingSurfi

        public void UpdateViewOffset(AtomPointF offset, double durationMs, AnimationTimingFunction timingFunction)
        {
            SetViewOffset?.Invoke(offset, durationMs, timingFunction);
        }

        /// <summary>
        /// Records a normal redraw and builds an update at once instead of waiting for the renderer
        /// to ask. A built update is queued so the next GetAtomsToRender hands it out before
        /// building anything new. A null result (nothing to do, a build already running, or drawing
        /// suspended) queues nothing.
        /// </summary>
        private void RedrawNow()
        {
            HandleRedrawNeeded(RedrawType.Normal);
            var update = GetAtomsToRenderImpl(false);
            
            if (update != null)
            {
                _queuedUpdates.Enqueue(update);
            }
        }
        
        /// <summary>
        /// ForceFullRedraw makes the next BuildRendererUpdate a clearing batch: tracked ids are
        /// dropped, outstanding render data is released and every atom is rendered again.
        /// </summary>
        public void RequestFullRedraw()
        {
            HandleRedrawNeeded(RedrawType.ForceFullRedraw);
        }
        
        /// <summary>
        /// It dereferences MainWindow, so call it only after the host has created the window.
        /// </summary>
        public void OnMainWindowCreated()
        {
            _mainWindowHost.MainWindow.PrePageChanged   += MainWindow_PrePageChanged;
            _mainWindowHost.MainWindow.PostPageChanged  += MainWindow_PostPageChanged;
        }

        /// <summary>
        /// Any pending redraw and any prebuilt updates belong to the old page, so they are dropped,
        /// and drawing is suspended; GetAtomsToRenderImpl returns null while drawing is suspended.
        /// </summary>
        private void MainWindow_PrePageChanged(Page page)
        {
            _redrawTypeNeeded = null;
            _queuedUpdates.Clear();
            _mainWindowHost?.MainWindow?.SuspendDrawing();
        }

        private void MainWindow_PostPageChanged(Page page)
        {
            _mainWindowHost?.MainWindow?.ResumeDrawing(false);
            // Reset marks the first update for the new page as a clearing one, and
            // HandleRedrawNeeded keeps later requests from replacing it until it is consumed.
            HandleRedrawNeeded(RedrawType.Reset);
        }

        public void SizeChanged(int width, int height)
        {
            // Size and scroll changes are ignored until the host has a MainWindow.
            if (_mainWindowHost?.MainWindow == null)
            {
                return;
            }

            // The size change runs inside the scope returned by DoSuspendDrawing; while MainWindow
            // reports drawing suspended, no update is built and RedrawNeeded is not raised.
            using (_mainWindowHost.MainWindow.DoSuspendDrawing())
            {
                _mainWindowHost.OnSizeChange(new Size(width, height));
            }
        }

        public void ScrollChanged(int x, int y)
        {
            if (_mainWindowHost?.MainWindow == null)
            {
                return;
            }

            using (_mainWindowHost.MainWindow.DoSuspendDrawing())
            {
                _mainWindowHost.MainWindow.Scroll = new Point(x, y);
                _mainWindowHost.MainWindow.Invalidate();
                // Both the window and the host are invalidated, the host with
                // AtomDC.InvalidateAll, so the whole area is redrawn at the new scroll position.
                _mainWindowHost.Invalidate(AtomDC.InvalidateAll);
            }
        }
        public void Invalidate()
        {
            _mainWindowHost .MainWindow.Invalidate();
        }

        public void PasteText(String text)
        {
            // Acts only when a MessageWindow has focus; the text goes through the shared clipboard
            // and replaces whatever it held.
            if (_mainWindowHost?.MainWindow.Focus is MessageWindow messageWindow)
            {
                Clipboard.SetText(text);
                messageWindow.PasteFromClipboard();
            }
        }

        public String CutText()
        {
            // Runs the window's own cut and then reads the clipboard back; returns null when the
            // focused element is not a MessageWindow.
            if (_mainWindowHost?.MainWindow.Focus is MessageWindow messageWindow)
            {
                messageWindow.CutToClipboard();
                return Clipboard.GetText();
            }

            return null;
        }

        public String CopyText()
        {
            if (_mainWindowHost?.MainWindow.Focus is MessageWindow messageWindow)
            {
                messageWindow.CopyToClipboard();
                return Clipboard.GetText();
            }

            return null;
        }

        public void GotFocus()
        {
            _mainWindowHost?.OnFocus(focused: true);
        }

        public void LostFocus()
        {
        }

        /// <summary>
        /// Calls the host's OnIdle repeatedly while it reports more work and the elapsed time is
        /// below timeRemaining milliseconds. It stops early if the host reports idle work blocked,
        /// and returns whether work is left. A call can run past the budget: with timeRemaining 10
        /// and each OnIdle taking 4 ms, calls start at 0, 4 and 8 ms and the loop ends at 12 ms.
        /// With timeRemaining 0 or less, OnIdle is not called and true is returned.
        /// </summary>
        public bool AppIdle(int timeRemaining)
        {
            if (_isDisposed)
            {
                return false;
            }

            long curTimestamp = Stopwatch.GetTimestamp();
            bool moreProcessingNeeded = true;
            while (moreProcessingNeeded && timeRemaining > Stopwatch.GetElapsedTime(curTimestamp).TotalMilliseconds)
            {
                moreProcessingNeeded = _mainWindowHost.OnIdle();
                if (moreProcessingNeeded && _mainWindowHost.IsIdleBlocked)
                {
                    break;
                }
            }

            return moreProcessingNeeded;
        }

        private void HandleCursorChanged(AtomCursor cursor)
        {
            if (!_isDisposed)
            {
                CursorChanged?.Invoke(cursor);
            }
        }

        /// <summary>
        /// Chooses draw options from the command's affected ids and raises it without waiting.
        /// found becomes true when any id is non-null. forceDraw becomes true when some non-null id
        /// was never sent to the renderer. For example, with ids ["a", null, "b"] and only "a"
        /// rendered, "b" sets forceDraw and the scan stops. A command with no ids, such as
        /// arbitrary highlights, gets RendererCommandOptions.None.
        /// </summary>
        public void SendCommandAsync(IAtomRendererCommand command)
        {
            if (_isDisposed)
            {
                return;
            }

            var affectedIds = command.GetAffectedAtomsIds();
            var found = false;
            var forceDraw = false;
            if (affectedIds.Count > 0)
            {
                foreach (var id in affectedIds)
                {
                    if (id == null)
                    {
                        continue;
                    }

                    found = true;
                    if (_lastRenderedAtomIds.Contains(id))
                    {
                        continue;
                    }
                    forceDraw = true;
                    break;
                }
            }


            // Plain Draw is asked for only when a known atom is involved, drawing is not suspended
            // and a redraw is already pending.
            var needsRedraw = found && !_mainWindowHost.MainWindow.IsDrawingSuspended();
            needsRedraw = needsRedraw && _redrawTypeNeeded.HasValue;
            
            var options = RendererCommandOptions.None;
            if (needsRedraw)
            {
                options |= RendererCommandOptions.Draw;
            }
            
            if (forceDraw)
            {
                options |= RendererCommandOptions.Draw | RendererCommandOptions.ForceDraw;
            }

            // An atom the renderer has never seen needs its content sent, so the next build
            // renders everything and a normal redraw is requested. The flag is set under the same
            // lock that GetAtomsToRenderImpl uses to read and clear it.
            if (forceDraw)
            {
                lock (_getAtomsToRenderlock)
                {
                    _forceContentFullRedraw = true;
                }
              
                HandleRedrawNeeded(RedrawType.Normal);
            }
            
           
            var e = new AtomRendererCommandEvent(command, options);
            SendCommandEvent.RaiseAsync(e);
        }

        /// <summary>
        /// Raises the command with the Synchronous option and returns command.Result as it stands
        /// once RaiseSync returns. After Dispose it returns default(TReturn) without raising
        /// anything.
        /// </summary>
        public TReturn SendCommandSync<TReturn>(IAtomRendererCommand<TReturn> command)
        {
            if (_isDisposed)
            {
                return default(TReturn);
            }

            var e = new AtomRendererCommandEvent(command, RendererCommandOptions.Synchronous);
            SendCommandEvent.RaiseSync(e);
          
            return command.Result;
        }

        /// <summary>
        /// _queuedUpdates holds updates prebuilt by RedrawNow. _outstandingUpdates holds every
        /// built update, in Id order, until RenderingComplete releases it.
        /// </summary>
        private readonly Queue<AtomRendererUpdate> _queuedUpdates = new Queue<AtomRendererUpdate>();
        private readonly Queue<AtomRendererUpdate> _outstandingUpdates = new Queue<AtomRendererUpdate>();
        /// <summary>
        /// Guards _gettingAtomsToRender and _forceContentFullRedraw, which SendCommandAsync and the
        /// build path both touch.
        /// </summary>
        private object _getAtomsToRenderlock = new object();
        
        /// <summary>
        /// Prebuilt updates are handed out first, oldest first; a new one is built only when none
        /// are queued.
        /// </summary>
        public AtomRendererUpdate GetAtomsToRender(bool force = false)
        {
            if (_queuedUpdates.Count > 0)
            {
                var update = _queuedUpdates.Dequeue();
                // PendingUpdates tells the renderer to ask again: it is true while more prebuilt
                // updates remain or a redraw is still pending. A freshly built update keeps the
                // default false.
                update.PendingUpdates = _queuedUpdates.Count > 0 || _redrawTypeNeeded != null;
                return update;
            }

            return GetAtomsToRenderImpl(force);
        }
        
        private AtomRendererUpdate GetAtomsToRenderImpl(bool force = false)
        {
            bool contentFullRedraw;
            lock(_getAtomsToRenderlock)
            {
                // A second caller that arrives while a build is running gets null instead of an
                // overlapping update.
                if (_gettingAtomsToRender)
                {
                    _logger.LogDebug("GetAtomsToRender: already running");
                    return null;
                }
                
                // With no pending redraw type, no force and no forced content redraw, there is
                // nothing to send.
                if (_redrawTypeNeeded == null && !force && !_forceContentFullRedraw)
                {
                    _logger.LogDebug("GetAtomsToRender: Called with nothing to do");
                    return null;
                }


                // This occurs if we receive a redraw needed after locking the main window and being told to go to page.  We don't want to update anything since we are
                // about to dispose of all the websocket client connections on move to new page.
                if (_mainWindowHost is { MainWindow: not null } && _mainWindowHost.MainWindow.IsDrawingSuspended())
                {
                    // Remembering the refusal lets HandleRedrawNeeded raise RedrawNeeded again
                    // once drawing resumes, even when the redraw type is unchanged.
                    _lastWasDrawingSuspended = true;
                    _logger.LogDebug("GetAtomsToRender: Called with drawing suspended");
                    return null;
                }

                _gettingAtomsToRender = true;
                // The flag is taken and cleared inside the lock, so a request SendCommandAsync
                // makes during the build is kept for the next build.
                contentFullRedraw = _forceContentFullRedraw;
                _forceContentFullRedraw = false;
            }

            try
            {
                var update = BuildRendererUpdate(force, contentFullRedraw);
                return update;
            }
            finally
            {
                // Released in finally so that an exception in BuildRendererUpdate does not leave
                // every later call returning null.
                lock(_getAtomsToRenderlock)
                    _gettingAtomsToRender = false;
            }
        }

        private AtomRendererUpdate BuildRendererUpdate(bool force, bool forceContentFullRedraw)
        {
            // Reset and ForceFullRedraw both produce a clearing update; Normal or no pending type
            // does not.
            bool clear = _redrawTypeNeeded == RedrawType.Reset || _redrawTypeNeeded == RedrawType.ForceFullRedraw;
            bool renderAll = clear || force || forceContentFullRedraw;

            // check if any rendered atoms have gone away
            HashSet<string> deletedAtomIds = new HashSet<string>();
            // For an incremental update, ids rendered before that no longer appear among the
            // window's atoms are reported as deleted and removed from both id sets. For example,
            // rendered {a, b, c} with current {a, c} gives DeletedAtomIds {b}.
            if (!clear)
            {
                HashSet<string> currentAtoms = new HashSet<string>();
                AtomVisitor.CollectAtomIds(_mainWindowHost.MainWindow, currentAtoms);
                foreach (var id in _lastRenderedAtomIds)
                {
                    if (!currentAtoms.Contains(id))
                    {
                        deletedAtomIds.Add(id);
                    }
                }

                _lastRenderedAtomIds.ExceptWith(deletedAtomIds);
                _completedRenderAtomIds.ExceptWith(deletedAtomIds);
            }
            else
            {
                // A clearing update starts tracking afresh, releases the render data of all
                // outstanding updates and restarts Ids at 0. The outstanding queue is empty at
                // that point, so Ids in it stay increasing.
                _lastRenderedAtomIds = new HashSet<string>();
                _completedRenderAtomIds = new HashSet<string>();

                ClearPendingRenders();
                _renderingId = 0;
            }

            // The pending type is cleared before the host is asked for data, so a redraw requested
            // while Update runs stays pending for the next build.
            _redrawTypeNeeded = null;
            // The renderer's completed atoms go to the host along with renderAll, and every atom
            // in the returned data is recorded as sent.
            var updates = _mainWindowHost.Update(renderAll, _completedRenderAtomIds);
            foreach (AtomRenderData data in updates)
            {
                _lastRenderedAtomIds.Add(data.AtomId);
            }

            var atomRendererUpdate = new AtomRendererUpdate
            {
                Id = _renderingId++,
                Reset = clear,
                Mode = _mainWindowHost.Mode,
                Updates = updates,
                DeletedAtomIds = deletedAtomIds,
                PageLayout = _mainWindowHost.GetPageLayout(_designManager),
            };
            
            // Kept until RenderingComplete receives this Id or a later one.
            _outstandingUpdates.Enqueue(atomRendererUpdate);
            
            return atomRendererUpdate;
        }

        private void ClearPendingRenders()
        {
            RenderingComplete(int.MaxValue);
        }

        /// <summary>
        /// Releases every outstanding update whose Id is at most renderId, from the front of the
        /// queue, disposing its render data and marking its atoms completed. With updates 3, 4 and
        /// 5 outstanding, RenderingComplete(4) releases 3 and 4 and keeps 5; int.MaxValue releases
        /// all of them.
        /// </summary>
        public void RenderingComplete(int renderId)
        {
            while (_outstandingUpdates.Count > 0 && _outstandingUpdates.Peek().Id <= renderId)
            {
                var update = _outstandingUpdates.Dequeue();
                foreach (var data in update.Updates)
                {
                    data.Dispose();
                    _completedRenderAtomIds.Add(data.AtomId);
                }
            }
        }


        #endregion
        #endregion
        #region Private Methods

        private void HandleRedrawNeeded()
        {
            HandleRedrawNeeded(RedrawType.Normal);
        }
        
        /// <summary>
        /// Records the requested type and raises RedrawNeeded only when that changes something, so
        /// repeated requests coalesce. The event fires when drawing is not suspended and one of
        /// these holds: the type is ForceFullRedraw, the pending type changed, or the suspended
        /// state differs from the last check. Two Normal requests in a row with no change in
        /// suspension raise the event once.
        /// </summary>
        private void HandleRedrawNeeded(RedrawType redrawType)
        {
            if (_isDisposed)
            {
                return;
            }

            var prevRedrawType = _redrawTypeNeeded;
            
            // do not overwrite a reset
            if (_redrawTypeNeeded != RedrawType.Reset)
            {
                // A pending Reset outranks any later request until BuildRendererUpdate, a page
                // change or Dispose clears it.
                _redrawTypeNeeded = redrawType;
            }
            
            var isSuspended = _mainWindowHost.MainWindow.IsDrawingSuspended();

            // ignore this message if we are in forced full redraw mode.  We better not cancel that if we get a Redraw ever.  Also, definitely RedrawNeeded again if the last redraw update we gave to qt was redrawing, but now nothing is in queue and we're not
            // forced to full redraw.  This is the case of hibernation - drawing was previously suspended but now we're not.  We need to notify QT of this to properly cause redraw.
            var shouldSendRedrawNeededToQt = _redrawTypeNeeded == RedrawType.ForceFullRedraw || prevRedrawType != _redrawTypeNeeded || isSuspended != _lastWasDrawingSuspended;
            
            // Updated on every call so that a later call can detect the move from suspended to not
            // suspended.
            _lastWasDrawingSuspended = isSuspended;
            
            if (!isSuspended && shouldSendRedrawNeededToQt)
            {
                RedrawNeeded?.Invoke();
            }
        }


        private void HandleFocused()
        {
            if (!_isDisposed)
            {
                Focused?.Invoke();
            }
        }

        private void HandleDialogOpened(bool isOpen)
        {
            _hasOpenDialog = isOpen;
            if (!isOpen)
            {
                // Closing a dialog gives the surface focus again.
                GotFocus();
            }
        }
        #endregion

        #region IDisposable implementation

        /// <summary>
        /// Repeat calls return at once. It marks the instance disposed first, so the guarded
        /// methods and handlers stop acting. It then releases outstanding render data, suspends
        /// drawing, detaches the handlers and drops the host and the event subscribers.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
      
            SendCommandEvent?.Dispose();

            ClearPendingRenders();

            _redrawTypeNeeded = null;
            _mainWindowHost.MainWindow?.SuspendDrawing();
            if (_mainWindowHost.MainWindow != null)
            {
                _mainWindowHost.MainWindow.PrePageChanged   -= MainWindow_PrePageChanged;
                _mainWindowHost.MainWindow.PostPageChanged  -= MainWindow_PostPageChanged;
            }
            _mainWindowHost.CursorChanged -= HandleCursorChanged;
            _mainWindowHost.RedrawNeeded  -= HandleRedrawNeeded;
            _mainWindowHost.RedrawNow -= RedrawNow;
            _mainWindowHost.Focused       -= HandleFocused;
            _appMngr.AppUI.OnDialogOpened -= HandleDialogOpened;

            _mainWindowHost = null;
            CursorChanged = null;
            SendCommandEvent = null;
            RedrawNeeded = null;
            Focused = null;
        }

        #endregion

        private readonly DesignManager _designManager;
        private readonly IAppMngr _appMngr;
        private readonly ILogger<ActivityDrawingSurfaceInterface> _logger;
        public int _renderingId;
        private bool _isDisposed;
        private bool _hasOpenDialog;
        /// <summary>
        /// Ids sent to the renderer since the last clearing update, minus deleted ones;
        /// SendCommandAsync uses this set to spot atoms the renderer has never seen.
        /// </summary>
        private HashSet<string> _lastRenderedAtomIds = new HashSet<string>();
        /// <summary>
        /// Ids whose render data the renderer has acknowledged through RenderingComplete; passed to
        /// the host's Update.
        /// </summary>
        private HashSet<string> _completedRenderAtomIds = new HashSet<string>();
        private MainWindowHostBase _mainWindowHost;
        /// <summary>
        /// Pending redraw kind; null means nothing is pending.
        /// </summary>
        private RedrawType? _redrawTypeNeeded;
        /// <summary>
        /// Set by SendCommandAsync for an unseen atom and makes the next build render everything;
        /// read and written under _getAtomsToRenderlock.
        /// </summary>
        private bool _forceContentFullRedraw;
        /// <summary>
        /// Suspended state seen at the last HandleRedrawNeeded call or refused build.
        /// </summary>
        private bool _lastWasDrawingSuspended;
        private bool _gettingAtomsToRender;
    }

    /// <summary>
    /// One batch for the renderer. Id is what the renderer passes back to RenderingComplete, Reset
    /// means the batch replaces everything drawn before, and DeletedAtomIds lists atoms to remove.
    /// </summary>
    public class AtomRendererUpdate
    {
        public int Id { get; set; }
        public bool Reset { get; set; }
        public bool PendingUpdates { get; set; }
        public ApplicationMode Mode { get; set; }
        public IEnumerable<AtomRenderData> Updates { get; set; }
        public IEnumerable<string> DeletedAtomIds { get; set; }
        public PageLayout PageLayout { get; set; }
    }
    
    public class PageLayout
    {
        public PageLayout(AtomRect pageSize, AtomRect screenRect)
        {
            PageSize = pageSize;
            ScreenRect = screenRect;
        }
        public bool GridVisible { get; set; }
        public float GridSpacingX { get; set; }
        public float GridSpacingY { get; set; }
        public AtomRect ScreenRect { get; set; }
        public AtomRect PageSize { get; set; }
        public bool RulersVisible { get; set; }
        public UnitType RulerUnitType { get; set; }
    }
}
