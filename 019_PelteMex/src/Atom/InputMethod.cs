/*
 * Common base for the accessible selection methods (touch enter and exit, scanning, mouse pause,
 * gaze). It maps method types to display names, builds the matching subclass, and keeps a screen
 * model: a locked list of selectable items gathered from the atom tree, plus any items injected
 * from outside. Subclasses hit-test that model, highlight through HighlightItem and call
 * DoSelection, which replays a down and then an up selection through the handler chain. Reset
 * empties the model so that the next HitTest or subclass update rebuilds it, and Suspend keeps
 * Update from reaching OnUpdate until Resume.
 */
using System;
using System.Collections.Generic;
using PelteMex.LWData;
using System.Drawing;
using System.Linq;
using Common.NetStandard;
using MouseEventArgs = PelteMex.AtlasCore.Base.Input.MouseEventArgs;

namespace PelteMex.Atom
{
    public class InputMethod : InputHandler, IDisposable
    {
        /// <summary>
        /// Setting keys for the two external switch keys; InputMethodMousePause reads the first one
        /// under the same literal.
        /// </summary>
        public const string SETTING_SWITCH1KEY = "Switch1Key";
        public const string SETTING_SWITCH2KEY = "Switch2Key";

        /*****************************/
        #region static methods

        public static string InputMethodName(InputMethodType type)
        {
            string name = null;
            // Types without a case give null; the names match those that InputMethodFromName
            // accepts, so the two convert back and forth.
            switch (type)
            {
                case InputMethodType.Null:
                    name = "Simple Touch";
                    break;
                case InputMethodType.TouchEnter:
                    name = "Touch Enter";
                    break;
                case InputMethodType.TouchExit:
                    name = "Touch Exit";
                    break;
                case InputMethodType.Scanning:
                    name = "Scanning";
                    break;
                case InputMethodType.MousePause:
                    name = "Mouse Pause";
                    break;
                case InputMethodType.EyeTracking:
                    name = "Gaze Interaction";
                    break;
            }
            return name;
        }

        public static InputMethodType InputMethodFromName(string name)
        {
            var type = InputMethodType.Null;
            // Unknown or null names fall to the default branch and give Null (Simple Touch)
            // instead of failing.
            switch (name)
            {
                case "Touch Enter":
                    type = InputMethodType.TouchEnter;
                    break;
                case "Touch Exit":
                    type = InputMethodType.TouchExit;
                    break;
                case "Scanning":
                    type = InputMethodType.Scanning;
                    break;
                case "Mouse Pause":
                    type = InputMethodType.MousePause;
                    break;
                case "Gaze Interaction":
                    type = InputMethodType.EyeTracking;
                    break;
                case "Simple Touch":
                default:
                    break;
            }

            return type;
        }

        public static InputMethod Factory(InputMethodType type, IInputHandler inputHandler, Atom atom)
        {
            InputMethod method = null;
            switch (type)
            {
                case InputMethodType.Null:
                    // Simple touch gets no method object, so callers receive null.
                    return null;
                case InputMethodType.TouchEnter:
                    method = new InputMethodTouchEnter(inputHandler, atom);
                    break;
                case InputMethodType.TouchExit:
                    method = new InputMethodTouchExit(inputHandler, atom);
                    break;
                case InputMethodType.Scanning:
                    method = new InputMethodScanning(inputHandler, atom);
                    break;
                case InputMethodType.MousePause:
                    method = new InputMethodMousePause(inputHandler, atom);
                    break;
                case InputMethodType.EyeTracking:
                    IGazeInteractionHelper eyeTrackerHelper = GazeInteractionHelperFactory.Create();
                    // Gives null when the registered helper is null or reports that tracking is
                    // unavailable.
                    if ((eyeTrackerHelper == null) || !eyeTrackerHelper.EyeTrackingAvailable)
                        return null;

                    // One gaze method is shared across calls: the handler and atom arguments are
                    // used only when it is first created, and later calls return the same object.
                    if (_eyeTrackerSingleton == null)
                        _eyeTrackerSingleton = new InputMethodGazeInteraction(inputHandler, atom);
                    method = _eyeTrackerSingleton;
                    break;
            }

            if (method != null)
                method.Log(string.Format("Created new input method of type {0} with instance id {1}", type, method.InstanceId));
            return method;
        }
        #endregion static methods
        /*****************************/

        /*****************************/
        #region variables
        public static Color DEFAULT_HIGHLIGHTCOLOR = Color.Red;
        public const HighlightStyle DEFAULT_HIGHLIGHTSTYLE = HighlightStyle.Outline;
        public const int DEFAULT_HIGHLIGHTWIDTH = 10;
        public const PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys
            DEFAULT_SWITCH1KEY = PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys.Left,
            DEFAULT_SWITCH2KEY = PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys.Right;

        /// <summary>
        /// The default model holds items that can be selected and dragged, but not drop targets.
        /// </summary>
        public static ScreenModelFlags DEFAULT_SCREENMODEL_FLAGS = ScreenModelFlags.Selectable | ScreenModelFlags.DragSource;

        private static InputMethodGazeInteraction _eyeTrackerSingleton = null;

        private static int LastInstanceNumber = 0;
        private static object InstanceNumLock = new object();
        /// <summary>
        /// An empty string means the instance is not yet numbered; the getter fills it on first
        /// read.
        /// </summary>
        private string _instanceId = "";
        public string InstanceId
        {
            get {
                // Numbers come from a shared counter under a lock, so the first two ids read are
                // InputMethod_1 and InputMethod_2. The prefix is METHODNAME at the time of that
                // first read, so a subclass gets its own name only if its constructor set
                // METHODNAME before the read.
                if (_instanceId == "")
                {
                    lock (InstanceNumLock)
                    {
                        int newInstanceNum = LastInstanceNumber + 1;
                        _instanceId = String.Format("{0}_{1}", METHODNAME, newInstanceNum);
                        LastInstanceNumber = newInstanceNum;
                    }
                }
                return _instanceId;
            }
        }


        /// <summary>
        /// These hold setting keys, not values; subclasses replace them with their own keys and
        /// then call ReloadSettings again.
        /// </summary>
        public string Setting_HighlightColor { get; protected set; }
        public string Setting_HighlightStyle { get; protected set; }

        private bool _suspended;
        private bool _autoUpdateHighlight;
        /// <summary>
        /// Released in Dispose, but only when a target atom is set.
        /// </summary>
        protected PelteMex.AppManager.HotKey _switch1HotKey, _switch2HotKey;
        /// <summary>
        /// Items added from outside the atom tree; a top-level rebuild copies them into
        /// _screenModel.
        /// </summary>
        protected List<IScreenModelItem> _injectedScreenItems;
        /// <summary>
        /// Current selectable items; guarded by _screenModelLock and rebuilt on demand when empty.
        /// </summary>
        protected List<IScreenModelItem> _screenModel;
        protected InputMethodType _type;
        protected MainWindow _mainWindow;
        /// <summary>
        /// Drag source noted by the last DoSelection; a rebuild with the DragTarget flag passes it
        /// down the tree.
        /// </summary>
        protected Atom _modelDragAtom;
        protected object _screenModelLock = new object();
        protected HighlightInfo _highlightInfo;
        protected ScreenModelFlags _modelFlags = DEFAULT_SCREENMODEL_FLAGS;
        #endregion variables
        /*****************************/

        /*****************************/
        #region properties

        public HighlightInfo HighlightInfo { get { return _highlightInfo; } }
        public InputMethodType Type { get { return _type; } }

        public bool IsSuspended { get { return _suspended; } }
        /// <summary>
        /// Setting it to true repaints at once, before the flag itself changes.
        /// </summary>
        protected bool AutoUpdateHighlight { get { return _autoUpdateHighlight; } set { if (value) UpdateScreen(); _autoUpdateHighlight = value; } }
        #endregion properties
        /*****************************/

        /*****************************/
        #region methods

        protected string METHODNAME = "InputMethod";


        /// <summary>
        /// SetTarget runs first so that _mainWindow exists before anything uses it. ReloadSettings
        /// is virtual, so a subclass override already runs here, before the subclass constructor
        /// body and with the base setting keys.
        /// </summary>
        public InputMethod(IInputHandler inputHandler, Atom atom)
        {
            Setting_HighlightColor = "HighlightColor";
            Setting_HighlightStyle = "HighlightStyle";

            SetTarget(inputHandler, atom);
            _type = InputMethodType.Null;
            _autoUpdateHighlight = true;

            _injectedScreenItems = new List<IScreenModelItem>();
            _screenModel = new List<IScreenModelItem>();
            IsVirtualScreenModelModal = false;
            ReloadSettings();
        }

        ~InputMethod() {
            Dispose(false);
        }

        public override void SetTarget(IInputHandler targetHandler, Atom targetAtom) {
            base.SetTarget(targetHandler, targetAtom);
            // A null atom leaves the previous main window in place instead of clearing it.
            if (targetAtom == null)
                return;
            _mainWindow = targetAtom.MainWindow;

        }

        /// <summary>
        /// Virtual, so a subclass can supply a different source for ReloadSettings to read.
        /// </summary>
        protected virtual UserSettings Settings { get { return LWDataManager.Settings; } }
        public virtual void ReloadSettings()
        {
            HighlightStyle hStyle = HighlightStyle.None;
            // A missing or unparsable style falls back to Outline, the same value as
            // DEFAULT_HIGHLIGHTSTYLE.
            if (!Enum.TryParse(Settings.GetString(Setting_HighlightStyle), out hStyle)) hStyle = HighlightStyle.Outline;

            Color hColor = DEFAULT_HIGHLIGHTCOLOR;
            // An unreadable colour string produces no value, so DEFAULT_HIGHLIGHTCOLOR is kept.
            Color? maybeColor = Common.NetStandard.ColorConverter.FromColorString(Settings.GetString(Setting_HighlightColor));
            if (maybeColor.HasValue) hColor = maybeColor.Value;

            // A new HighlightInfo replaces the old one; the width is always the default of 10.
            _highlightInfo = new HighlightInfo(hStyle, hColor, DEFAULT_HIGHLIGHTWIDTH);
        }

        public void Reset()
        {
            // Reuses the flags from the last Reset(flags) call.
            Reset(_modelFlags);
        }

        public virtual void Reset(ScreenModelFlags flags)
        {
            _modelFlags = flags;
            // Only empties the model; the rebuild happens later, in HitTest or a subclass update.
            ClearScreenModel();
        }

        public void Update()
        {
            // While suspended, subclass work in OnUpdate, such as timed selection, does not run.
            if (_suspended) return;
            OnUpdate();
        }

        public void Suspend()
        {
            _suspended = true;
        }

        public void Resume(bool rebuild)
        {
            _suspended = false;
            // Resume(false) keeps the existing model as it is.
            if (rebuild) Reset();
        }

        /// <summary>
        /// Injects a ScreenModelItem over the default ScreenModel,
        /// to be highlighted and listed along with the default
        /// until removed.
        /// A TargetAtom will be assigned to the item.
        /// </summary>
        /// <param name="injectedItem"></param>
        public void InjectScreenModelItem(IScreenModelItem injectedItem)
        {
            // The VirtualTargetAtom lets the injected item be hit-tested, highlighted and selected
            // like an item from the tree.
            injectedItem.TargetAtom = new VirtualTargetAtom(injectedItem, _mainWindow);
            _injectedScreenItems.Add(injectedItem);

            Log(string.Format(
                "InputMethod::InjectScreenModelItem(): injected item with audio cue '{1}' and bounds {0}",
                injectedItem.BoundingBox, injectedItem.AudioCue));

            // Emptying the model makes the next rebuild include the new item.
            Reset();
        }

        public void ClearInjectedScreenModel()
        {
            _injectedScreenItems.Clear();
            Reset();
        }

        public void RemoveInjectedScreenModelItem(IScreenModelItem item)
        {
            // An item that is not in the list is ignored and causes no rebuild.
            if (_injectedScreenItems.Contains(item))
            {
                _injectedScreenItems.Remove(item);
                Reset();
            }
        }

        /// <summary>
        /// If true, suppress the atom tree traversal to build the screen model
        /// and let caller handle explicitly.
        /// </summary>
        public bool IsVirtualScreenModelModal { get; set; }

        /// <summary>
        /// Does nothing here; subclasses override it to record messages.
        /// </summary>
        protected virtual void Log(string message)
        {
        }
        #endregion methods
        /*****************************/

        /*****************************/
        #region protected methods

        protected int GetSettingInRange(int actual, int minimum, int maximum)
        {
            // Clamps the value: (4000, 500, 3500) gives 3500, and (200, 500, 3500) gives 500.
            if (actual < minimum) return minimum;
            if (actual > maximum) return maximum;
            return actual;
        }

        protected virtual void OnUpdate()
        {
            // derived
        }

        protected void UpdateScreen()
        {
            if (_mainWindow != null)
            {
                // Asks the host to repaint so that highlight changes become visible.
                _mainWindow.MainWindowHost.UpdateScreen();
            }
        }

        protected virtual void OnPreSelection()
        {
            // The default clears the model, because a selection can change what is on screen.
            Reset();
        }

        public virtual void DoSelection(IScreenModelItem item, MouseEventArgs e)
        {
            Atom atom = null;
            int id = -1;
            if (item == null) return;

            atom = item.TargetAtom;
            id = item.Identifier;

            // Clears any progress shown on the item before the selection runs.
            item.PendingSelectionPercentage = 0;

            _modelDragAtom = null;
            if (atom != null)
            {
                // The atom becomes the drag source only when DragSource is in the model flags and
                // the atom can move; otherwise any earlier source is cleared.
                if (((_modelFlags & ScreenModelFlags.DragSource) != 0) && atom.DragType != MovableObjectType.None)
                    _modelDragAtom = atom;
            }

            // Runs after the drag atom is noted, so a Reset here does not lose it.
            OnPreSelection();

            // external selection - bypass atom level
            if (item.IsInjected)
            {
                // Injected items run their own action and never reach the atom tree.
                item.DoExternalSelection();
                return;
            }

            // native selection - run atom tree
            base.OnSelect(OnSelectType.Down, atom, id, e);
            // Down and then up through the chain, 200 ms apart, like a press and release; the
            // calling thread blocks for that time.
            ACC_EatPaints();
            System.Threading.Thread.Sleep(200);
            base.OnSelect(OnSelectType.Up, atom, id, e);

        }

        protected virtual void HighlightItem(IScreenModelItem item, bool highlight, bool doHighlightEvent, bool isZoomed = false, bool suppressAudioCue = false)
        {
            if (item == null) return;

            // The item takes the current style and colour before its state changes.
            if (_highlightInfo != null)
            {
                item.HighlightStyle = _highlightInfo.Style;
                item.HighlightColor = _highlightInfo.Color;
            }

            item.Highlighted = highlight;
            item.Zoomed = isZoomed;

            if (doHighlightEvent)
            {
                var atom = item.TargetAtom;
                // With no target atom, the method returns here and the repaint below is skipped
                // too.
                if (atom == null)
                    return;
                atom.OnHighlight(highlight, false, item, suppressAudioCue);
            }
            if (AutoUpdateHighlight) UpdateScreen();

        }

        public void UnhighlightAll()
        {
            // With an empty model it returns at once, so the helper call and the repaint below are
            // skipped.
            if (_screenModel.Count == 0) return;

            lock (_screenModelLock)
            {
                foreach (var item in _screenModel)
                {
                    item.Zoomed = false;
                    item.Highlighted = false;
                }
            }

            var helper = ScreenModelHelperFactory.Create();
            helper.HighlightArbitraryScreenArea(null, DEFAULT_HIGHLIGHTCOLOR, true);
            if (AutoUpdateHighlight) UpdateScreen();
        }

        protected void ClearScreenModel()
        {
            // Highlights are cleared first, so no item stays lit after the list is emptied.
            UnhighlightAll();
            lock (_screenModelLock)
            {
                _screenModel.Clear();
            };
        }

        protected void RebuildScreenModel(Atom targetAtom, bool groupScan, ScreenModelFlags flags)
        {
            // GroupScan is added to the flags that are passed down the tree.
            if (groupScan)
                flags = flags | ScreenModelFlags.GroupScan;

            ClearScreenModel();

            lock (_screenModelLock)
            {
                // NOTE: only add the injected items if we are at the
                // top of the card stack.  When we have popped up to the mini-compass for example
                // then the regular items are NOT injected.
                if (targetAtom == null || targetAtom == targetAtom.MainWindow)
                {
                    // Even at top level, an open modal layer keeps the injected items out.
                    if (_mainWindow.TopOfModalStack == null)
                        _screenModel.AddRange(_injectedScreenItems);
                }
                var movedAtoms = new List<Atom>();
                Atom dragTarget = null;
                // A null target means the handler's own atom; this comes after the injected-item
                // check, which treats null as top level.
                if (targetAtom == null)
                    targetAtom = _targetAtom;
                // In drop-target mode, the atom remembered by DoSelection is passed down the tree.
                if (((flags & ScreenModelFlags.DragTarget) != 0) && _modelDragAtom != null)
                    dragTarget = _modelDragAtom;

                // A modal virtual model skips the tree walk, so only the injected items, if any,
                // remain.
                if (!IsVirtualScreenModelModal)
                    targetAtom.AddToScreenModel(targetAtom, _screenModel, movedAtoms, Capability.HitTestAllowLocked, flags, dragTarget);
                // A group scan that yields a single group can be replaced by that group's own
                // items, so one panel holding three buttons would become a model of those buttons.
                if ((_screenModel.Count == 1) && groupScan)
                {
                    IScreenModelItem item = _screenModel[0];
                    if ((item != null) && ((item.Flags & ScreenModelItemFlags.IsGroup) != 0))
                    {
                        bool isValid = false;
                        // In selectable mode the group counts only if some child is selectable;
                        // when that test fails, drop-target mode accepts the group without
                        // checking its children.
                        if (((flags & ScreenModelFlags.Selectable) != 0) && item.TargetAtom.HasChildren)
                        {
                            foreach (Atom atom in ((AtomOpen)item.TargetAtom).Children)
                            {
                                if (atom.HasCapability(Capability.Selectable))
                                {
                                    isValid = true;
                                    break;
                                }
                            }
                        }
                        else if (((flags & ScreenModelFlags.DragTarget) != 0))
                            isValid = true;
                        if (isValid)
                        {
                            // This thread already holds the lock, and C# locks are re-entrant, so
                            // this nested lock succeeds at once.
                            lock (_screenModelLock)
                            {
                                _screenModel.Clear();
                                item.TargetAtom.AddToScreenModel(item.TargetAtom, _screenModel, movedAtoms, Capability.HitTestAllowLocked, flags, dragTarget);
                            }
                        }
                    }
                }
            }
        }

        protected IScreenModelItem HitTest(System.Drawing.Point pt)
        {
            // An empty model is rebuilt on demand from the handler's own atom.
            if (_screenModel.Count == 0)
                RebuildScreenModel(null, false, _modelFlags);

            lock (_screenModelLock)
            {
                // The first match in list order wins, so at top level injected items, which are
                // added first, take precedence over tree items.
                foreach (var item in _screenModel)
                {
                    var atom = item.TargetAtom;
                    // A cheap rectangle test runs first, then the atom's own point test.
                    if (!item.BoundingBox.Contains(pt)) continue;
                    if (!atom.ContainsScreenPoint(pt)) continue;

                    return item;
                }
            }

            return null;
        }

        #endregion protected methods
        /*****************************/

        private InputMethod() { }

        private bool ACC_EatPaints()
        {
            return false;
        }

        #region IDisposable implementation

#region deterministic finalizer
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
#endregion deterministic finalizer

#region virtual area
        protected virtual void Dispose (bool disposing)
        {
            if ( !disposed )
            {
                // Hot keys are removed through the target atom's main window.
                if ( _switch1HotKey != null && _targetAtom != null )
                {
                    _targetAtom.MainWindow.AppMngr.RemoveHotKey(_switch1HotKey);
                    _switch1HotKey = null;
                }
                if (_switch2HotKey != null && _targetAtom != null)
                {
                    _targetAtom.MainWindow.AppMngr.RemoveHotKey(_switch2HotKey);
                    _switch2HotKey = null;
                }

                disposed = true;
            }
        }
#endregion virtual area

#endregion

        private bool disposed;
    }

}
