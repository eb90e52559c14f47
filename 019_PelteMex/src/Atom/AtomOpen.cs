/*
 * Holds and arranges an atom's child atoms; the order of the _children list is the z-order.
 * Children are placed by one of six layouts: free form, fill, auto center, auto grid, auto
 * circular or fixed grid. Children join through AddChild or InsertAtPos, whose positions come from
 * GetInsertPos, and leave through RemoveChild or RemoveChildrenExcept; each of these turns
 * LayoutEnabled off while it works and calls PendLayout afterwards. OnUpdateLayout first runs
 * SetupGrid to derive cell geometry from the client rect, then LayoutChildren dispatches to the
 * per-layout routine. OnAddToScreenModel turns the same layouts into scan and drop targets, and
 * Load, Save and CopyOrClone carry the settings and the children.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using CommonRefactor.Base.DataTypes;
using PelteMex.AppManager;
using PelteMex.Core;
using PelteMex.LWData;
using PelteMex.Themes;
using ProjectSys;
using static ProjectSys.MpsContext;

namespace PelteMex.Atom
{
    /// <summary>
    /// Sets up default capabilities in its constructor and exposes three virtual hooks, OnAddChild,
    /// OnBeforeRemoveChild and OnAfterRemoveChild, so derived classes can react to changes in the
    /// child list or veto a removal.
    /// </summary>
    public abstract class AtomOpen : Atom
    {
        /// <summary>
        /// Acts as an "append at the end" z-order. AddChild appends for any zOrder past the last
        /// index, and the insert-position helpers return this value when they find no better slot.
        /// </summary>
        public const int LastZOrderInsertValue = 100000;
        /// <summary>
        /// Indexes into the two-slot _scroll array.
        /// </summary>
        private const int ScrollH = 0;
        private const int ScrollV = 1;
        /// <summary>
        /// Thickness in pixels reserved for each scrollbar. SetupGrid subtracts it from the client
        /// area and SetScrollBounds uses it to size the bars.
        /// </summary>
        private const int ScrollSize = 5;
        /// <summary>
        /// Element name that Save writes and XmlNode_ObjectProp reports for this atom kind.
        /// </summary>
        public static String XmlNode_Object = "atomOpen";
        /// <summary>
        /// Names of the elements that Save writes for each setting; Load matches them
        /// case-insensitively and reads each value from the XmlAttr_Value attribute.
        /// </summary>
        public const string XmlNode_Children = "children";
        public const string XmlNode_LayoutType = "layout";
        public const string XmlNode_DynamicInsertType = "dyninsert";
        public const string XmlNode_ArrangeType = "arrangetype";
        public const string XmlNode_GridRows = "gridrows";
        public const string XmlNode_GridCols = "gridcols";
        public const string XmlNode_GridInsertType = "gridinsert";
        public const string XmlNode_GridMargin = "gridmargin";
        public const string XmlNode_GridLinesVisible = "gridvisible";
        public const string XmlNode_GridSnap = "gridsnap";
        public const string XmlNode_ScrollType = "scrolltype";
        /// <summary>
        /// A null slot means the bar for that orientation is absent; EnableScrollbars creates and
        /// drops the bars as ScrollType changes.
        /// </summary>
        private DvScrollBar[] _scroll;

        /// <summary>
        /// Written as the version attribute by Save; Load does not read it back.
        /// </summary>
        private readonly String _currentVersion = "1.0";

        /// <summary>
        /// The list index is the child's z-order, which GetZOrderOfChild and SetZOrderOfChild use.
        /// Auto layouts place children in this order, and ChildrenForDrawing yields them in it.
        /// </summary>
        protected List<Atom> _children = new();
        protected AtomLayoutType _layoutType;
        protected AtomOptionVisibility _dynamicInsertType;
        protected AtomArrangeType _arrangeType;
        /// <summary>
        /// Rows, columns and margin can hold any value until SetupGrid clamps them to at least 1, 1
        /// and 0.
        /// </summary>
        protected Int32 _gridRows;
        protected Int32 _gridCols;
        protected Int32 _gridMargin;
        protected AtomGridInsertType _gridInsertType;
        protected AtomOptionVisibility _gridLinesVisible;
        protected AtomGridSnapType _gridSnapType;
        protected Themes.ThemeClipContent _clipContent;
        protected AtomScrollType _scrollType;

        /// <summary>
        /// Origin and cell size of the fixed grid, recomputed by SetupGrid. _gridX and _gridY
        /// centre the grid block inside the client area.
        /// </summary>
        private Int32 _gridX;
        private Int32 _gridY;
        private Int32 _gridRowHeight;
        private Int32 _gridColWidth;
        private bool _disposed;
        /// <summary>
        /// Re-entrancy guards. A nested add returns early with true, and a nested remove is
        /// refused.
        /// </summary>
        private bool _childAddInProcess;
        private bool _childRemoveInProcess;

        /// <summary>
        /// Value from the last SetupGrid run, so it is stale between a size change and the next
        /// layout pass.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public Int32 GridRowHeight => _gridRowHeight;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public Int32 GridColWidth => _gridColWidth;

        [ReadOnly(false), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public AtomOptionVisibility GridLinesVisible => _gridLinesVisible;

        /// <summary>
        /// Reports the static element name so base-class code can find this atom's element.
        /// </summary>
        public override string XmlNode_ObjectProp => XmlNode_Object;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public override ThemeSubClassIdRef SubClassId
        {
            get => base.SubClassId;
            // Each child is told its parent's subclass changed before a layout is requested, so
            // that the next layout sees the children's updated state.
            set
            {
                base.SubClassId = value;
                for (int i = 0; i < _children.Count; i++)
                {
                    _children[i].ParentSubClassIdChanged();
                }
                PendLayout();
            }
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public override ITheme Theme
        {
            get => base.Theme;
            set
            {
                // Pushes the same theme into every direct child; a child that is itself an
                // AtomOpen passes it on to its own children through this same setter.
                base.Theme = value;
                for (int i = 0; i < _children.Count; i++)
                {
                    _children[i].Theme = value;
                }
                PendLayout();
            }
        }

        public override string ChunkText
        {
            // Direct children only, since bRecurse is false; a child that is an AtomOpen supplies
            // its own sorted text through this getter.
            get
            {
                List<Atom> tempAtoms = [];

                ChildrenFind(null, null, false, tempAtoms);

                if (tempAtoms.Count == 0)
                {
                    return "";
                }

                // Reading order: top to bottom, then left to right. Children at (top 10, left 50),
                // (top 10, left 5) and (top 0, left 100) come out third, second, first.
                tempAtoms.Sort((a, b) =>
                {
                    if (a.ScreenRect.Top < b.ScreenRect.Top) return -1;
                    if (a.ScreenRect.Top > b.ScreenRect.Top) return 1;
                    else return a.ScreenRect.Left - b.ScreenRect.Left;
                });

                string tempChunkText = "";

                foreach (var atom in tempAtoms)
                {
                    // Children whose ChunkText is null are skipped, so they add nothing to the
                    // concatenation.
                    if (atom.ChunkText != null)
                    {
                        tempChunkText += atom.ChunkText;
                    }
                }

                return tempChunkText;
            }
        }

        public override bool HasChildren
        {
            get
            {
                // The null check covers calls that reach this getter before the field initializer
                // has run, such as calls made from the base constructor.
                if ((_children != null) && (_children.Count > 0))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Yields the editor property list that fits the current layout. Layout is always listed;
        /// auto-arrange layouts add ArrangeBy and DynamicInsert, while the fixed grid adds its
        /// rows, columns, insert, snap and visibility settings. Margin is offered only for Grid,
        /// AutoCenter and AutoGrid, because auto circular spacing ignores it. IsTarget is always
        /// listed, and TargetScanType follows only when IsTarget is on.
        /// </summary>
        public IEnumerable<AtomPropertyDef> GetGroupProps()
        {
            yield return new AtomPropertyDef(nameof(PropertyLayoutType), AtomPropertyType.AtomLayoutType);
            if (IsAutoArrange())
            {
                yield return new AtomPropertyDef(nameof(ArrangeBy), AtomPropertyType.AutoArrange);
                yield return new AtomPropertyDef(nameof(DynamicInsert), AtomPropertyType.AutoInsert);
            }
            else if (LayoutType == AtomLayoutType.Grid)
            {
                yield return new AtomPropertyDef(nameof(GridRows), AtomPropertyType.GridRows);
                yield return new AtomPropertyDef(nameof(GridColumns), AtomPropertyType.GridCols);
                yield return new AtomPropertyDef(nameof(GridInsert), AtomPropertyType.GridInsert);
                yield return new AtomPropertyDef(nameof(GridSnap), AtomPropertyType.GridSnap);
                yield return new AtomPropertyDef(nameof(GridVisible), AtomPropertyType.GridVisible);
                // ScrollType is exposed only to power users and only in Grid layout.
                if (LWDataManager.IsPowerUser)
                {
                    yield return new AtomPropertyDef(nameof(ScrollType), AtomPropertyType.Generic);
                }
            }

            // Only show the margin for layouts that actually use it.
            if (LayoutType == AtomLayoutType.Grid ||
                LayoutType == AtomLayoutType.AutoCenter ||
                LayoutType == AtomLayoutType.AutoGrid)
            {
                yield return new AtomPropertyDef(nameof(GridMargin), AtomPropertyType.GridMargin);
            }

            yield return new AtomPropertyDef(XmlNode_IsTarget, AtomPropertyType.IsTarget);
            if (IsTarget)
            {
                yield return new AtomPropertyDef(nameof(TargetScanType), AtomPropertyType.TargetScanType);
            }
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public ReadOnlyCollection<Atom> Children => _children.AsReadOnly();

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public IEnumerable<Atom> ChildrenForDrawing
        {
            get
            {
                // When neither bar exists, the live child list itself is returned, so enumerating
                // it while children are added or removed throws the usual List modification error.
                bool hasH = (_scroll[ScrollH] != null);
                bool hasV = (_scroll[ScrollV] != null);

                if (!hasH && !hasV)
                {
                    return _children;
                }
                else
                {
                    return GetChildrenWithScrollbars(hasH, hasV);
                }
            }
        }

        /// <summary>
        /// Yields every child first and then the scrollbars that exist, so the bars come after the
        /// children in the sequence.
        /// </summary>
        private IEnumerable<Atom> GetChildrenWithScrollbars(bool hasH, bool hasV)
        {
            foreach (var child in _children)
            {
                yield return child;
            }

            if (hasH)
            {
                yield return _scroll[ScrollH];
            }

            if (hasV)
            {
                yield return _scroll[ScrollV];
            }
        }

        /// <summary>
        /// Derived classes can override this to limit or widen the set of atoms tested for hits; by
        /// default it is the read-only child list.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public virtual ReadOnlyCollection<Atom> HitTestChildren => Children;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public Size GetScrollSize()
        {
            if (!HasChildren)
            {
                return Size.Empty;
            }

            // Get the bounds of all this Atom's children
            RectangleF rect = ClientRect;
            rect.X = 0;
            rect.Y = 0;

            foreach (Atom child in Children)
            {
                if (child.Visible)
                {
                    // A child's footprint is its bounding box scaled by its own Scale and then
                    // shifted by its Offset.
                    RectangleF childRect = new RectangleF((child.BoundingBox.X * child.Scale.X) + child.Offset.X, (child.BoundingBox.Y * child.Scale.Y) + child.Offset.Y,
                                                          (child.BoundingBox.Width * child.Scale.X), (child.BoundingBox.Height * child.Scale.Y));
                    rect = RectangleF.Union(rect, childRect);
                }
            }

            // Return the scroll size
            float width = rect.Width;
            if (width <= Size.Width)
            {
                width = 0;
            }

            float height = rect.Height;
            if (height <= Size.Height)
            {
                height = 0;
            }

            // Adding 0.5 before the int cast rounds positive sizes to the nearest pixel, so 349.6
            // becomes 350.
            return new Size((int)(width + 0.5), (int)(height + 0.5));
        }

        /// <summary>
        /// Editor-facing wrapper around LayoutType. It also resets the target scan type to match
        /// the new layout, but only when scanning is not disabled for this atom.
        /// </summary>
        [DisplayName("Layout")]
        public AtomLayoutType PropertyLayoutType
        {
            get => LayoutType;
            set
            {
                // Only override the target scan type if it is enabled
                if (_targetScanType != AtomTargetScanType.Disable)
                {
                    // Grid targets need a position as well as a scan, so they get ScanAndPosition;
                    // every other layout falls back to a plain Scan.
                    if (value == AtomLayoutType.Grid)
                    {
                        _targetScanType = AtomTargetScanType.ScanAndPosition;
                    }
                    else
                    {
                        _targetScanType = AtomTargetScanType.Scan;
                    }
                }
                LayoutType = value;
            }
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public virtual AtomLayoutType LayoutType
        {
            get => _layoutType;
            // Changing layout rearranges existing children. The new value must be stored before
            // LayoutChildren runs, because LayoutChildren dispatches on _layoutType.
            set
            {
                if (_layoutType == value)
                {
                    return;
                }

                // A 1x1 grid cannot show any arrangement, so switching to Grid with 1x1 starts at
                // 2x2; these setters also request a layout.
                if (value == AtomLayoutType.Grid && GridColumns == 1 && GridRows == 1)
                {
                    GridColumns = GridRows = 2;
                }

                // Indexers changing from free form to fill layout lose all but the first child but that child
                // has not been deleted so does not get the clean up attention from it being deleted from the
                // atom list.  Taken care of here by removing all but the first child.
                if (_children.Count > 0 && value == AtomLayoutType.Fill)
                {
                    // With savableOnly set, only Saveable children other than the first are
                    // detached and disposed, so non-saveable helper children survive the switch to
                    // Fill.
                    RemoveChildrenExcept(_children[0], true, true);
                }
                else if (_children.Count > 0 && value == AtomLayoutType.Grid)
                {
                    // Runs while _layoutType still holds the old value, so it can resize the grid
                    // and resolve overlapping GridLocations before LayoutFixedGrid snaps children
                    // to cells.
                    GridifyChildren();
                }
                _layoutType = value;
                // Because when a change happens we move around child atoms layout them here
                // after the new variables are in place
                LayoutChildren();

                // Update Editor Selection
                if (_layoutType != AtomLayoutType.FreeForm)
                {
                    // AfterResize here forwards to each child's AfterResize; free form skips it,
                    // since its children keep their own bounds.
                    AfterResize();
                }
            }
        }

        /// <summary>
        /// Read through IsOptionVisible in GetInsertPosAutoCircular, where it decides whether a
        /// drop rounds to the nearest slot or advances to the next one.
        /// </summary>
        public virtual AtomOptionVisibility DynamicInsert
        {
            get => _dynamicInsertType;
            set => _dynamicInsertType = value;
        }

        [DisplayName("Arrange By")]
        public virtual AtomArrangeType ArrangeBy
        {
            get => _arrangeType;
            set
            {
                _arrangeType = value;
                // Relayouts immediately rather than through PendLayout, so children move as soon
                // as the arrange direction changes.
                LayoutChildren();
            }
        }

        public virtual Int32 GridRows
        {
            get => _gridRows;
            set
            {
                // No validation here; SetupGrid clamps values below 1 when the pending layout
                // runs.
                _gridRows = value;
                PendLayout();
            }
        }

        public virtual int GridColumns
        {
            get => _gridCols;
            set
            {
                _gridCols = value;
                PendLayout();
            }
        }

        public virtual int GridMargin
        {
            get => _gridMargin;
            set
            {
                _gridMargin = value;
                PendLayout();
            }
        }

        /// <summary>
        /// Decides what a fixed-grid drop does to an occupied cell: refuse it (EmptyOnly), replace,
        /// swap, or shift the occupants right or down. It also limits which cells
        /// OnAddFixedGridScreenModel offers.
        /// </summary>
        public virtual AtomGridInsertType GridInsert
        {
            get => _gridInsertType;
            set => _gridInsertType = value;
        }

        public virtual AtomOptionVisibility GridVisible
        {
            get => _gridLinesVisible;
            // Changes only the stored value; no layout is requested.
            set => _gridLinesVisible = value;
        }

        public virtual AtomGridSnapType GridSnap
        {
            get => _gridSnapType;
            set
            {
                _gridSnapType = value;
                PendLayout();
            }
        }

        [ReadOnly(false), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public Themes.ThemeClipContent ClipContent
        {
            get => _clipContent;
            set
            {
                _clipContent = value;
                PendLayout();
            }
        }

        public AtomScrollType ScrollType
        {
            get => _scrollType;
            set
            {
                // The bars must exist before PendLayout so that SetupGrid subtracts their
                // thickness from the grid area.
                _scrollType = value;
                EnableScrollbars(ClientRect);
                PendLayout();
            }
        }

        /// <summary>
        /// A single static lock shared by every AtomOpen instance. Because Monitor locks are
        /// re-entrant on the same thread, nested AddChild calls that arrive through the
        /// child-change hooks do not deadlock.
        /// </summary>
        private static readonly object MyLockAddChild = new object();

        public AtomOpen(MainWindow mainWindow)
            : base(mainWindow)
        {
            // Capabilities
            Capabilities = Capability.Selectable | Capability.Editable | Capability.Modifiable |
                                Capability.AcceptChildren | Capability.Movable | Capability.Saveable;

            // Members
            _scroll = new DvScrollBar[2];
        }

        /// <summary>
        /// Always is visible in every mode and DesignOnly only in Design mode; any other option
        /// value counts as not visible.
        /// </summary>
        public bool IsOptionVisible(AtomOptionVisibility option)
        {
            return (option == AtomOptionVisibility.Always) ||
                        ((option == AtomOptionVisibility.DesignOnly) && (Mode == ApplicationMode.Design));
        }

        /// <summary>
        /// The change propagates recursively, since each AtomOpen child repeats this loop for its
        /// own children.
        /// </summary>
        public override void ParentSubClassIdChanged()
        {
            base.ParentSubClassIdChanged();

            for (int i = 0; i < _children.Count; i++)
            {
                _children[i].ParentSubClassIdChanged();
            }
        }

        /// <summary>
        /// Children advance on the same tic, but only this atom's own base status is returned; the
        /// children's statuses are discarded.
        /// </summary>
        public override AnimStatus Update(Int32 curTic)
        {
            AnimStatus status = base.Update(curTic);

            foreach (Atom atom in _children)
            {
                atom.Update(curTic);
            }

            return status;
        }

        /// <summary>
        /// Appends the child at the end, subject to the grid rules; the three-argument overload
        /// does the work.
        /// </summary>
        public bool AddChild(Atom newChild)
        {
            // All Add/Remove Child methods eventually call OnAdd/Remove
            // which raise ChildrenChanged events which affect other objects
            // that can change state, so we need to be lock-protected
            // to prevent exceptions.
            lock (MyLockAddChild)
            {
                return AddChild(newChild, LastZOrderInsertValue, false);
            }
        }

        public bool AddChild(Atom newChild, Int32 zOrder)
        {
            lock (MyLockAddChild)
            {
                return AddChild(newChild, zOrder, false);
            }
        }

        /// <summary>
        /// Returns false for a null child, a child already present, or a full grid that only
        /// accepts empty cells. In Grid layout the child is first given a free cell; other layouts
        /// reset its GridLocation to (0,0) unless ignoreGridRestriction is set. A zOrder between 0
        /// and Count-1 inserts at that index and anything else appends. With three children, zOrder
        /// 1 inserts at index 1, while zOrder 3 or -1 appends.
        /// </summary>
        public bool AddChild(Atom newChild, Int32 zOrder, bool ignoreGridRestriction)
        {
            lock (MyLockAddChild)
            {
                if (newChild == null)
                {
                    return false;
                }

                // Prevent infinite recursion in case Add part-way encounters an exception
                // and tries to rollback changes by removing child again.
                if (_childAddInProcess)
                {
                    return true; // continue processing as if add worked fine
                }

                // Prevent layout changes due to child add
                bool prevLE = LayoutEnabled;
                LayoutEnabled = false;

                // verify any existing children are correct for new layout
                if (_layoutType == AtomLayoutType.Fill)
                {
                    // Fill holds one child at a time: every existing child, saveable or not, is
                    // detached and disposed before the new one is added.
                    RemoveChildrenExcept(null, false, true);
                }

                PendLayout();

                // Add the child
                _childAddInProcess = true;
                bool bRet = true;

                if (_children.Contains(newChild))
                {
                    bRet = false;
                }
                else
                {
                    if (!ignoreGridRestriction)
                    {
                        if (_layoutType == AtomLayoutType.Grid)
                        {
                            // FindEmptyGridLocation fails only for a full EmptyOnly grid; a full
                            // grid with any other insert type yields cell (0,0), which is already
                            // occupied.
                            if (!FindEmptyGridLocation(out Point point))
                            {
                                bRet = false;
                            }
                            else
                            {
                                newChild.GridLocation = point;
                            }
                        }
                        else
                        {
                            newChild.GridLocation = new Point();
                        }
                    }

                    if (bRet) // empty position exists, test complete
                    {
                        if ((_children.Count == 0) || (zOrder < 0) || (zOrder > (_children.Count - 1)))
                        {
                            _children.Add(newChild);
                        }
                        else
                        {
                            _children.Insert(zOrder, newChild);
                        }
                        // Parent is assigned after the child is in the list, so OnAddChild
                        // overrides see both the link and the child's final z-order.
                        newChild.Parent = this;
                        OnAddChild(newChild);
                    }
                }

                // The flag is cleared before LayoutEnabled is restored, so a layout that runs as a
                // result can add children again.
                _childAddInProcess = false;
                PendLayout();
                LayoutEnabled = prevLE;

                return bRet;
            }
        }

        /// <summary>
        /// Replaces every child with the given list while layout is disabled, so adding N children
        /// does not trigger N layouts. Each child goes through the normal AddChild, so in Grid
        /// layout each child is reassigned to the first free cell in list order, and in other
        /// layouts its GridLocation is reset to (0,0).
        /// </summary>
        public void SetChildrenList(List<Atom> children, bool disposePrevChildren)
        {
            bool wasLayoutEnabled = LayoutEnabled;
            LayoutEnabled = false;

            RemoveChildren(disposePrevChildren);

            if (children != null)
            {
                // Add the saved children list to ourselves.
                foreach (Atom child in children)
                {
                    AddChild(child);
                }
            }

            LayoutEnabled = wasLayoutEnabled;
        }

        /// <summary>
        /// Detaches one child without disposing it. The call returns false for null, for a call
        /// made during another removal, for a veto from OnBeforeRemoveChild, or for an atom that is
        /// not a child.
        /// </summary>
        public bool RemoveChild(Atom childToRemove)
        {
            if ((childToRemove == null) || _childRemoveInProcess)
            {
                return false;
            }

            bool wasLayoutEnabled = LayoutEnabled;
            LayoutEnabled = false;

            // Prevent infinite recursion in case Remove part-way encounters an exception
            // and tries to rollback changes by removing child again.
            _childRemoveInProcess = true;

            // This early return clears _childRemoveInProcess and restores LayoutEnabled, so later
            // RemoveChild and RemoveChildrenExcept calls on this atom still work.
            if (!OnBeforeRemoveChild(childToRemove)) // Check to see if the parent is willing to let go of the child.
            {
                _childRemoveInProcess = false;
                LayoutEnabled = wasLayoutEnabled;
                return false;
            }

            // When the atom was not in the list, Parent is left alone and OnAfterRemoveChild is
            // not called.
            bool bRet = _children.Remove(childToRemove);
            if (bRet)
            {
                childToRemove.Parent = null;
                OnAfterRemoveChild(childToRemove);
            }

            _childRemoveInProcess = false;
            PendLayout();
            LayoutEnabled = wasLayoutEnabled;

            return bRet;
        }

        public void RemoveChildren(bool bDispose)
        {
            RemoveChildrenExcept(null, false, bDispose);
        }

        /// <summary>
        /// Bulk removal that can keep one child and/or keep non-saveable children.
        /// OnBeforeRemoveChild(null) can veto the whole operation, and OnAfterRemoveChild(null)
        /// reports it once at the end. Each removed child has its Parent cleared and, when asked,
        /// is disposed before it leaves the list.
        /// </summary>
        protected void RemoveChildrenExcept(Atom exceptChild, bool savableOnly, bool bDispose)
        {
            if (_childRemoveInProcess == true)
            {
                return;
            }

            if (OnBeforeRemoveChild(null) == false)
            {
                return;
            }

            bool wasLayoutEnabled = LayoutEnabled;
            LayoutEnabled = false;

            List<int> list = null;
            // Index bookkeeping is only needed when some children stay; otherwise the list is
            // simply cleared.
            if (savableOnly || (exceptChild != null))
            {
                list = new List<int>(_children.Count);
            }

            _childRemoveInProcess = true;

            int i = 0;
            for (; i < _children.Count; i++)
            {
                Atom child = _children[i];
                if (child != exceptChild)
                {
                    // With savableOnly set, a child lacking Saveable is left in place together
                    // with exceptChild.
                    if (!savableOnly || child.HasCapability(Capability.Saveable))
                    {
                        child.Parent = null;
                        if (bDispose)
                        {
                            child.Dispose();
                        }
                        if (savableOnly || (exceptChild != null))
                        {
                            list.Add(i);
                        }
                    }
                }
            }

            if (savableOnly || (exceptChild != null))
            {
                for (i = 0; i < list.Count; i++)
                {
                    // Indices were collected in ascending order, and each earlier removal shifts
                    // later entries down by one. Removing [1,3,4] therefore calls RemoveAt(1),
                    // RemoveAt(2) and RemoveAt(2).
                    _children.RemoveAt(list[i] - i);
                }
            }
            else
            {
                _children.Clear();
            }

            OnAfterRemoveChild(null);

            _childRemoveInProcess = false;
            PendLayout();
            LayoutEnabled = wasLayoutEnabled;
        }

        protected virtual void OnAddChild(Atom newChild)
        {
        }

        /// <summary>
        /// Returning false cancels the removal; a null argument means a bulk removal through
        /// RemoveChildrenExcept.
        /// </summary>
        protected virtual bool OnBeforeRemoveChild(Atom childToRemove)
        {
            return true;
        }
        protected virtual void OnAfterRemoveChild(Atom childRemoved)
        {
        }

        /// <summary>
        /// Rejects null children, types that do not derive from Atom, and any Page type. A child of
        /// exactly this atom's type is accepted only if it fits inside the client rect; for
        /// example, a 320x100 child fails against a 300x200 client.
        /// </summary>
        protected override bool CanAddChild(Atom child, Type type)
        {
            if ((child == null) || (type.IsSubclassOf(typeof(Atom)) == false))
            {
                return false;
            }

            if ((type == typeof(Page)) || (type.IsSubclassOf(typeof(Page))))
            {
                return false;  //  Page is only to be inserted into the root menu atom.
            }

            Rectangle rect = child.BoundingBox;
            Rectangle parentRect = ClientRect;
            if (type == GetType())
            {
                if ((rect.Width > parentRect.Width) || (rect.Height > parentRect.Height))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Forwards reference counting to every descendant through each child's own override.
        /// </summary>
        public override void IncrementReferences(MpsContext context)
        {
            base.IncrementReferences(context);

            if (_children == null)
            {
                return;
            }

            foreach (Atom atom in _children)
            {
                atom.IncrementReferences(context);
            }
        }

        /// <summary>
        /// Matches this atom's own name first, case-insensitively, then searches descendants depth
        /// first and returns the first hit.
        /// </summary>
        public Atom FindChildWithName(string name)
        {
            if ((name != null) && name.Equals(Name, StringComparison.OrdinalIgnoreCase))
            {
                return this;
            }
            return ChildFind(name, null, true, false);
        }

        public Atom ChildFind(String name, Type type)
        {
            return ChildFind(name, type, true, false);
        }

        public Atom ChildFind(String name, Type type, bool bRecurse)
        {
            return ChildFind(name, type, bRecurse, false);
        }

        public Atom ChildFind(String name, Type type, bool bRecurse, bool includeNonVisible)
        {
            return ChildFind(name, type, true, null, bRecurse, includeNonVisible);
        }

        /// <summary>
        /// Depth-first, pre-order search: each child is tested with IsMatch before its subtree is
        /// searched, and the first match ends the search. Any child reporting HasChildren is cast
        /// to AtomOpen, so only AtomOpen instances may report children.
        /// </summary>
        public virtual Atom ChildFind(String name, Type type, bool matchOnSubClass, AtomCallbackDelegate findCallback, bool bRecurse, bool includeNonVisible)
        {
            Atom findAtom;
            for (Int32 i = 0; i < _children.Count; i++)
            {
                Atom childAtom = _children[i];

                if (childAtom.IsMatch(name, type, matchOnSubClass, findCallback))
                {
                    return childAtom;
                }

                if (bRecurse && childAtom.HasChildren)
                {
                    findAtom = ((AtomOpen)childAtom).ChildFind(name, type, matchOnSubClass, findCallback, true, includeNonVisible);
                    if (findAtom != null) //if found
                    {
                        return findAtom;
                    }
                }
            }
            return null;

        }

        /// <summary>
        /// Appends every match to results in pre-order, without clearing results first; a null
        /// results list does nothing. A null name matches any name, and a null type matches any
        /// type; otherwise the type matches exactly or as a subclass.
        /// </summary>
        public virtual void ChildrenFind(String name, Type type, bool bRecurse, List<Atom> results)
        {
            if (results == null)
            {
                return;
            }

            // Recursive search the list of children for objects that match the input criteria.
            // Each child matches based on object type and object name, both of which must match 
            // if both input criteria are !=null.
            for (Int32 i = 0; i < _children.Count; i++)
            {
                Atom child = _children[i];

                Type childType = child.GetType();
                if ((name == null) || ((name != null) &&
                    String.Equals(child.Name, name, StringComparison.OrdinalIgnoreCase)))
                {
                    if (type == null || childType == type || childType.IsSubclassOf(type))
                    {
                        results.Add(child);
                    }
                }

                if (bRecurse && child.HasChildren)
                {
                    ((AtomOpen)child).ChildrenFind(name, type, true, results);
                }
            }
        }

        public Atom GetActionChildAt(int x, int y)
        {
            // The meaning of (x, y) depends on the layout: a point for free form, ignored for
            // fill, a child index for auto-arrange layouts (x only), and a one-based column and
            // row for the grid.
            switch (_layoutType)
            {
                case AtomLayoutType.FreeForm:
                    return HitTest(new Point(x, y), Capability.None, HitTestContext.Unspecified);
                case AtomLayoutType.Fill:
                    return _children.Count > 0 ? _children[0] : null;
                default:
                    if (IsAutoArrange())
                    {
                        // x is used directly as an index into _children, which also counts
                        // children excluded from auto layout.
                        if (x < 0 || _children.Count <= x)
                        {
                            return null;
                        }

                        return _children[x];
                    }
                    else if (LayoutType == AtomLayoutType.Grid)
                    {
                        // One-based to zero-based: action position (2, 3) looks up row 2, column
                        // 1.
                        return GetFixedGridChild(y - 1, x - 1);
                    }
                    break;
            }

            return null;
        }

        /// <summary>
        /// Produces the position form that GetActionChildAt and InsertAtActionPos use for the
        /// current layout. A null child, or a layout not handled here, yields
        /// (LastZOrderInsertValue, 0).
        /// </summary>
        public Point GetActionInsertPos(Atom child)
        {
            if (child != null)
            {
                switch (_layoutType)
                {
                    case AtomLayoutType.FreeForm:
                        return child.BoundingBox.Location;
                    case AtomLayoutType.Fill:
                        return new Point(1, 1);
                    default:
                        if (IsAutoArrange())
                        {
                            // One-based list position: the child at z-order 0 reports X = 1.
                            return new Point(child.ZOrder + 1, 1);
                        }
                        else if (_layoutType == AtomLayoutType.Grid)
                        {
                            // Adjust to one-based
                            return new Point(child.GridLocation.X + 1, child.GridLocation.Y + 1);
                        }
                        break;
                }
            }
            return new Point(LastZOrderInsertValue, 0);
        }

        public AtomInsertPos GetInsertPos(Atom child)
        {
            return new AtomInsertPos(child);
        }

        public AtomInsertPos GetInsertPos(RectangleF rect)
        {
            // screen rect to client rect
            AtomMatrix matrix = ScreenMatrix.Clone();
            matrix.Invert();
            rect = matrix.TransformRect(rect);

            // account for conversion, location will always be non-negative
            Rectangle clientRect = ClientRect;
            rect.X -= clientRect.X;
            rect.Y -= clientRect.Y;

            return AtomInsertPosImpl(Rectangle.Round(rect));
        }

        public AtomInsertPos GetInsertPos(Rectangle rect)
        {
            // screen rect to client rect
            Point location = rect.Location;
            MapPoint(null, false, this, false, ref location);

            // account for conversion, location will always be non-negative
            Rectangle clientRect = ClientRect;
            rect.X = location.X - clientRect.X;
            rect.Y = location.Y - clientRect.Y;

            return AtomInsertPosImpl(rect);
        }

        /// <summary>
        /// Turns a client-relative drop rect into an insert position for the current layout. Free
        /// form keeps the drop location; fill always targets (0,0); auto-arrange layouts compute a
        /// list index as Z; the grid computes a cell as X/Y. A grid cell of (-1,-1) means the drop
        /// is refused.
        /// </summary>
        private AtomInsertPos AtomInsertPosImpl(Rectangle rect)
        {
            switch (_layoutType)
            {
                case AtomLayoutType.FreeForm:
                    return new AtomInsertPos(rect.Location, LastZOrderInsertValue);
                case AtomLayoutType.Fill:
                    return new AtomInsertPos(0, 0, LastZOrderInsertValue);
            }

            if (_layoutType == AtomLayoutType.AutoCenter || _layoutType == AtomLayoutType.AutoGrid)
            {
                // With scanning input and a plain Scan target type, auto layouts append at the end
                // instead of using an index chosen from geometry.
                if (MainWindowHost != null && MainWindowHost.InputType == InputMethodType.Scanning &&
                    _targetScanType == AtomTargetScanType.Scan)
                {
                    return new AtomInsertPos(rect.Location, LastZOrderInsertValue);
                }
                else
                {
                    return new AtomInsertPos(0, 0, GetInsertPosAutoArrange(rect));
                }
            }
            else if (_layoutType == AtomLayoutType.AutoCircular)
            {
                if (MainWindowHost != null && MainWindowHost.InputType == InputMethodType.Scanning &&
                    _targetScanType == AtomTargetScanType.Scan)
                {
                    return new AtomInsertPos(rect.Location, LastZOrderInsertValue);
                }
                else
                {
                    return new AtomInsertPos(0, 0, GetInsertPosAutoCircular(rect));
                }
            }
            else if (_layoutType == AtomLayoutType.Grid)
            {
                return new AtomInsertPos(GetInsertPosGrid(rect), LastZOrderInsertValue);
            }

            return new AtomInsertPos(0, 0, LastZOrderInsertValue);
        }

        /// <summary>
        /// Converts the one-based action position to zero-based X/Y and moves the atom there,
        /// treating its current parent as its origin. For auto-arrange layouts, Z is taken straight
        /// from p.X without the -1 adjustment, so p = (3, 1) inserts at index 3.
        /// </summary>
        public void InsertAtActionPos(Atom atom, Point p)
        {
            if (atom == null)
            {
                return;
            }

            int x = (p.X - 1); // adjust for one-based
            int y = (p.Y - 1); // adjust for one-based
            int z = atom.ZOrder;

            if (IsAutoArrange())
            {
                z = p.X;
            }

            InsertAtPos(atom, new AtomInsertPos(x, y, z), atom.Parent);
        }

        /// <summary>
        /// Moves or places an atom at p, then adds it with the grid restriction off so the
        /// GridLocation set here is kept. An atom that is already a child is repositioned, but
        /// AddChild then returns false for it.
        /// </summary>
        public virtual bool InsertAtPos(Atom atom, AtomInsertPos p, AtomOpen origParent)
        {
            if (atom == null)
            {
                return false;
            }

            int z = p.Z;

            switch (_layoutType)
            {
                case AtomLayoutType.FreeForm:
                    atom.Position = p.Position;
                    Rectangle clientRect = ClientRect;
                    Rectangle atomRect = atom.BoundingBox;
                    // Padding stores the distances to the four client edges. For a 400x300 client,
                    // p = (50,20) and an atom of 100x60, the padding is left 50, top 20, right
                    // 250, bottom 220.
                    atom.Padding = new AtlasPadding(p.X, p.Y, ClientRect.Width - (p.X + atomRect.Width),
                                                    clientRect.Height - (p.Y + atomRect.Height));
                    break;
                case AtomLayoutType.Grid:
                    // A false result, such as an occupied EmptyOnly cell, aborts before the atom
                    // joins the list.
                    if (!InsertFixedGridChild(atom, p, origParent))
                    {
                        return false;
                    }
                    break;
            }

            return AddChild(atom, z, true);
        }

        /// <summary>
        /// Fills the free space of the current layout with clones of atom; free form and fill have
        /// no free space to fill. Layout is disabled while the clones are added. The pending-layout
        /// flag is then cleared and the atom invalidated, so the placements computed here are kept
        /// as they are.
        /// </summary>
        public void FillWith(Atom atom)
        {
            if (atom == null)
            {
                return;
            }

            switch (_layoutType)
            {
                case AtomLayoutType.FreeForm:
                case AtomLayoutType.Fill:
                    // these don't do anything
                    return;
            }

            // Prevent layout changes due to child add
            // LayoutChildren is mostly doing what we need, but is in charge of calling LayoutXXX() functions below
            bool prevLE = LayoutEnabled;
            LayoutEnabled = false;

            if (_layoutType == AtomLayoutType.AutoCenter)
            {
                LayoutAutoCenter(atom);
            }
            else if (_layoutType == AtomLayoutType.AutoGrid)
            {
                LayoutAutoGrid(atom);
            }
            else if (_layoutType == AtomLayoutType.AutoCircular)
            {
                LayoutAutoCircular(atom, null);
            }
            else if (_layoutType == AtomLayoutType.Grid)
            {
                FillFixedGrid(atom);
            }

            _layoutChanged = false;
            LayoutEnabled = prevLE;
            Invalidate();
        }

        /// <summary>
        /// Every empty cell gets its own clone, with a unique name, snapped into that cell. Cells
        /// are visited in the same row-major order that FindEmptyGridLocation uses, so the cell
        /// AddChild picks for the clone is the one just assigned.
        /// </summary>
        private void FillFixedGrid(Atom atom)
        {
            for (int row = 0; row < _gridRows; row++)
            {
                for (int col = 0; col < _gridCols; col++)
                {
                    Atom child = GetFixedGridChild(row, col);
                    if (child == null)
                    {
                        child = (Atom)atom.Clone();
                        child.ValidateName();
                        SetFixedGridChild(child, col, row);
                        AddChild(child);
                    }
                }
            }
        }

        public virtual bool IsAutoArrange()
        {
            return LayoutType == AtomLayoutType.AutoCenter || LayoutType == AtomLayoutType.AutoCircular ||
                   LayoutType == AtomLayoutType.AutoGrid;
        }

        /// <summary>
        /// Adds this atom's entries to the screen model used for selection, scanning and drag
        /// targets. Under scanning or eye tracking with a drag in progress, the target scan type
        /// and the layout decide whether this atom is one target or a set of cell and slot targets;
        /// Disable adds nothing. Otherwise the else branch adds at most one item for this atom, as
        /// a target, group or selectable item.
        /// </summary>
        public override void OnAddToScreenModel(List<IScreenModelItem> modelList, ScreenModelFlags flags,
            bool isRootAtom)
        {
            bool canScan = (MainWindowHost != null &&
                ((MainWindowHost.InputType == InputMethodType.Scanning) ||
                (MainWindowHost.InputType == InputMethodType.EyeTracking)) &&
                    ((flags & ScreenModelFlags.DragTarget) != 0));

            // The root atom takes this path under scanning, while nested atoms take it only under
            // eye tracking.
            if (isRootAtom && canScan || canScan && MainWindowHost.InputType == InputMethodType.EyeTracking)
            {
                if (_targetScanType != AtomTargetScanType.Disable)
                {
                    if (_targetScanType == AtomTargetScanType.Scan)
                    {
                        // Atom chooses to be the target scan type ignoring any grid layouts.
                        ScreenModelItemFlags flagsItem = ScreenModelItemFlags.IsSelectable;
                        if ((flags & ScreenModelFlags.DragTarget) != 0)
                        {
                            flagsItem = ScreenModelItemFlags.IsTarget;
                        }

                        // With group scanning and more than one child, the atom is offered as a
                        // group to step into rather than as a single target.
                        if (HasChildren && Children.Count > 1 && (flags & ScreenModelFlags.GroupScan) != 0)
                        {
                            flagsItem = ScreenModelItemFlags.IsGroup;
                        }

                        modelList.Add(new ScreenModelItem(this, flagsItem));
                        return;
                    }

                    switch (_layoutType)
                    {
                        case AtomLayoutType.FreeForm:
                        {
                            OnAddFreeformScreenModel(modelList, flags);
                            return;
                        }
                        case AtomLayoutType.Fill:
                        {
                            modelList.Add(new ScreenModelItem(this, ScreenModelItemFlags.IsTarget));
                            return;
                        }
                        case AtomLayoutType.AutoCenter:
                        {
                            OnAddAutoGridScreenModel(modelList, flags);
                            return;
                        }
                        case AtomLayoutType.AutoGrid:
                        {
                            OnAddAutoGridScreenModel(modelList, flags);
                            return;
                        }
                        case AtomLayoutType.AutoCircular:
                        {
                            OnAddAutoCircularScreenModel(modelList, flags);
                            return;
                        }
                        case AtomLayoutType.Grid:
                        {
                            OnAddFixedGridScreenModel(modelList, flags);
                            return;
                        }
                    }
                }
            }
            else
            {
                ScreenModelItemFlags flagsItem = ScreenModelItemFlags.None;
                if ((flags & ScreenModelFlags.DragTarget) != 0)
                {
                    // Outside the scanning path, a drag marks the root as a target and a
                    // non-target atom as a group. A target that only scans is itself the target,
                    // and so is a ScanAndPosition target in an auto-arrange layout that has no
                    // movable children.
                    if (isRootAtom)
                    {
                        flagsItem = ScreenModelItemFlags.IsTarget;
                    }
                    else if (!_isTarget)
                    {
                        flagsItem = ScreenModelItemFlags.IsGroup;
                    }
                    else if (_targetScanType == AtomTargetScanType.Scan ||
                        (_targetScanType == AtomTargetScanType.ScanAndPosition && IsAutoArrange() &&
                        !HasMovableChildren()))
                    {
                        flagsItem = ScreenModelItemFlags.IsTarget;
                    }
                    else
                    {
                        flagsItem = ScreenModelItemFlags.IsGroup;

                        if (_layoutType == AtomLayoutType.Grid)
                        {
                            Point p;

                            // A full EmptyOnly grid accepts no drop, so it adds nothing to the
                            // model.
                            if (!FindEmptyGridLocation(out p))
                            {
                                return;
                            }

                            // A 1x1 grid has a single cell, so the whole atom becomes the target.
                            if (_gridCols == 1 && _gridRows == 1)
                            {
                                flagsItem = ScreenModelItemFlags.IsTarget;
                            }
                        }
                    }
                }
                else if (HasCapability(Capability.Selectable))
                {
                    if (CanExecute())
                    {
                        flagsItem = ScreenModelItemFlags.IsSelectable;
                    }
                    else
                    {
                        flagsItem = ScreenModelItemFlags.IsGroup;
                    }
                }
                else if (_movableType != MovableObjectType.None)
                {
                    flagsItem = ScreenModelItemFlags.IsSelectable;
                }
                else if (_children.Count > 0)
                {
                    flagsItem = ScreenModelItemFlags.IsGroup;
                }
                else
                {
                    return;
                }

                modelList.Add(new ScreenModelItem(this, flagsItem));
            }
        }

        /// <summary>
        /// Splits the free-form client area into a drop grid whose cell size comes from the
        /// settings cache, clamped to 1..300. For example, a width of 500 with a size of 120 gives
        /// 500/120 = 4 columns; 4*120 &lt; 500, so the count rounds up to 5, each 100 wide. A
        /// dimension smaller than the cell size is split in two instead.
        /// </summary>
        private void OnAddFreeformScreenModel(List<IScreenModelItem> modelList, ScreenModelFlags flags)
        {
            int gridSize = AppMngr.SettingsCache.FreeformDropGridSize;
            if (gridSize < 1)
            {
                gridSize = 1;
            }

            if (gridSize > 300)
            {
                gridSize = 300;
            }

            Rectangle clientRect = ClientRect;
            int colWidth = 0;
            int rowHeight = 0;
            int rows = 2;
            int cols = 2;

            if (clientRect.Width < gridSize)
            {
                colWidth = clientRect.Width / 2;
            }
            else
            {
                // round up to make sure we can cover client area if necessary
                cols = clientRect.Width / gridSize;
                if ((cols * gridSize) < clientRect.Width)
                {
                    cols++;
                }
                colWidth = clientRect.Width / cols;
            }

            if (clientRect.Height < gridSize)
            {
                rowHeight = clientRect.Height / 2;
            }
            else
            {
                // round up to make sure we can cover client area if necessary
                rows = clientRect.Height / gridSize;
                if ((rows * gridSize) < clientRect.Height)
                {
                    rows++;
                }
                rowHeight = clientRect.Height / rows;
            }

            for (int y = 0; y < rows; y++)
            {
                for (int x = 0; x < cols; x++)
                {
                    Rectangle rect = new Rectangle(x * colWidth, y * rowHeight, colWidth, rowHeight);
                    ClientToScreen(ref rect);
                    modelList.Add(new ScreenModelItem(this, rect, 0, null, ScreenModelItemFlags.IsTarget, true));
                }
            }
        }

        private bool HasMovableChildren()
        {
            return NumMovableChildren() > 0;
        }

        /// <summary>
        /// Counts children that are Movable and not Locked; unlike IsValidForAutoLayout, it ignores
        /// IgnoreInLayout.
        /// </summary>
        private int NumMovableChildren()
        {
            int count = 0;
            for (int i = 0; i < _children.Count; ++i)
            {
                Atom child = _children[i];
                if (child.HasCapability(Capability.Movable) && !child.Locked)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Serves both AutoCenter and AutoGrid. Children are grouped into rows or columns with the
        /// same wrap test the layout uses, and each group then adds its in-between insert targets.
        /// With client width 300, margin 10 and three children 100 wide, the third wraps because
        /// 210+100+10 = 320 &gt; 300.
        /// </summary>
        private void OnAddAutoGridScreenModel(List<IScreenModelItem> modelList, ScreenModelFlags flags)
        {
            if (_children == null || _children.Count == 0)
            {
                // Add this AtomOpen as a target
                modelList.Add(new ScreenModelItem(this, ScreenModelItemFlags.IsTarget));
                return;
            }

            Rectangle clientRect = ClientRect;
            bool anyChildren = false;

            if (_arrangeType == AtomArrangeType.Row)
            {
                List<AtomItemRow> list = new List<AtomItemRow>();
                AtomItemRow item = new AtomItemRow();
                list.Add(item);

                foreach (Atom child in GetChildrenForAutoLayout())
                {
                    Rectangle childRect = child.BoundingBox;
                    anyChildren = true;

                    // If this child will wrap, add a new row to the list
                    if ((item.MaxWidth + childRect.Width + _gridMargin) > clientRect.Width)
                    {
                        item = new AtomItemRow();
                        list.Add(item);
                    }

                    item.Add(child, _gridMargin);
                }

                // Layout the rows
                foreach (AtomItemRow i in list)
                {
                    i.AddScreenModel(this, modelList);
                }
            }
            else
            {
                List<AtomItemCol> list = new List<AtomItemCol>();
                AtomItemCol item = new AtomItemCol();
                list.Add(item);

                foreach (Atom child in GetChildrenForAutoLayout())
                {
                    Rectangle childRect = child.BoundingBox;
                    anyChildren = true;

                    // If this child will wrap, add a new col to the list
                    if ((item.MaxHeight + childRect.Height + _gridMargin) > clientRect.Height)
                    {
                        item = new AtomItemCol();
                        list.Add(item);
                    }

                    item.Add(child, _gridMargin);
                }

                // Layout the cols
                foreach (AtomItemCol i in list)
                {
                    i.AddScreenModel(this, modelList);
                }
            }

            // Children exist, but none take part in auto layout, so a drag still gets the whole
            // atom as its target.
            if ((!anyChildren) && ((flags & ScreenModelFlags.DragTarget) != 0))
            {
                // Create a model item for the empty area
                modelList.Add(new ScreenModelItem(this, ScreenModelItemFlags.IsTarget));
            }
        }

        /// <summary>
        /// Offers drop slots around the circle. No children makes the whole atom a target; no
        /// movable children falls back to the base model; several children reuse LayoutAutoCircular
        /// in model mode. With a single child, two targets are placed on opposite sides of it,
        /// inside the client area.
        /// </summary>
        private void OnAddAutoCircularScreenModel(List<IScreenModelItem> modelList, ScreenModelFlags flags)
        {
            if (_children == null || _children.Count == 0)
            {
                // Add this AtomOpen as a target
                modelList.Add(new ScreenModelItem(this, ScreenModelItemFlags.IsTarget));
                return;
            }

            int amt = NumMovableChildren();
            if (amt <= 0)
            {
                // Nothing we can do
                base.OnAddToScreenModel(modelList, flags, false);
                return;
            }

            // Append the slots for the new item if there are multiple children
            if (amt > 1)
            {
                LayoutAutoCircular(null, modelList);
                return;
            }

            // There is only 1 child and we want to add the new items above/under and left/right of it
            Rectangle clientRect = ClientRect;
            Rectangle rect;
            int centerX = clientRect.Width / 2;
            int centerY = clientRect.Height / 2;
            Atom child = _children[0];
            Rectangle childRect = child.BoundingBox;
            int width2 = child.BoundingBox.Width / 2;
            int height2 = child.BoundingBox.Height / 2;
            // The offset is chosen so the new rects reach the client edge. For a 400x300 client
            // and an 80x60 child, max = min(160, 120) = 120, and a Row arrangement puts targets at
            // y 0 and y 240, both at x 160.
            int max = Math.Min(centerX - width2, centerY - height2);
            int newRectX1 = 0, newRectY1 = 0, newRectX2 = 0, newRectY2 = 0;

            if (_arrangeType == AtomArrangeType.Column)
            {
                newRectX1 = -(max + width2);
                newRectX2 = (max - width2);
                newRectY1 = newRectY2 = -height2;
            }
            else
            {
                newRectX1 = newRectX2 = -width2;
                newRectY1 = -(max + height2);
                newRectY2 = (max - height2);
            }

            // Right/bottom
            rect = new Rectangle((centerX + newRectX1), (centerY + newRectY1), childRect.Width, childRect.Height);
            ClientToScreen(ref rect);
            modelList.Add(new ScreenModelItem(this, rect, 0, null, ScreenModelItemFlags.IsTarget, false));

            // Left/top
            rect = new Rectangle((centerX + newRectX2), (centerY + newRectY2), childRect.Width, childRect.Height);
            ClientToScreen(ref rect);
            modelList.Add(new ScreenModelItem(this, rect, 0, null, ScreenModelItemFlags.IsTarget, false));
        }

        /// <summary>
        /// Single-cell grids expose the whole atom. Otherwise each empty cell becomes a target, and
        /// occupied cells do too unless the insert type is EmptyOnly. Empty cells report the grid
        /// itself as their atom, flagged empty; occupied cells report the occupying child.
        /// </summary>
        private void OnAddFixedGridScreenModel(List<IScreenModelItem> modelList, ScreenModelFlags flags)
        {
            if (_gridRows <= 1 && _gridCols <= 1)
            {
                modelList.Add(new ScreenModelItem(this, ScreenModelItemFlags.IsTarget));
                return;
            }

            for (Int32 row = 0; row < _gridRows; row++)
            {
                for (Int32 col = 0; col < _gridCols; col++)
                {
                    Atom existing = GetFixedGridChild(row, col);
                    if (existing == null || _gridInsertType != AtomGridInsertType.EmptyOnly)
                    {
                        Rectangle rect = GetGridRect(col, row);
                        ClientToScreen(ref rect);

                        bool isEmpty = false;
                        if (existing == null)
                        {
                            existing = this;
                            isEmpty = true;
                        }

                        modelList.Add(new ScreenModelItem(existing, rect, row + _gridCols + col, null, ScreenModelItemFlags.IsTarget, isEmpty));
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing without children. Fill stretches only the first child over the whole client
        /// area at origin (0,0), whatever its capabilities.
        /// </summary>
        public void LayoutChildren()
        {
            if (_children == null || _children.Count == 0)
            {
                return;
            }

            switch (_layoutType)
            {
                case AtomLayoutType.FreeForm:
                    LayoutFreeform();
                    return;
                case AtomLayoutType.Fill:
                {
                    Rectangle clientRect = ClientRect;
                    clientRect.X = clientRect.Y = 0;
                    _children[0].BoundingBox = clientRect;
                    return;
                }
                case AtomLayoutType.AutoCenter:
                    LayoutAutoCenter(null);
                    return;
                case AtomLayoutType.AutoGrid:
                    LayoutAutoGrid(null);
                    return;
                case AtomLayoutType.AutoCircular:
                    LayoutAutoCircular(null, null);
                    return;
                case AtomLayoutType.Grid:
                    LayoutFixedGrid();
                    break;
            }
        }

        protected override void OnUpdateLayout()
        {
            // SetupGrid must run first because LayoutFixedGrid snaps children into the cell sizes
            // it computes.
            SetupGrid();
            LayoutChildren();
        }

        /// <summary>
        /// Chooses the list index for a drop in the auto-center or auto-grid layouts. The layout
        /// child whose bounds overlap the drop rect the most wins (earliest on ties), and the drop
        /// goes after it when it starts to the right of it (Row) or below it (Column). With
        /// children at x 0, 110 and 220 (width 100) and a drop at x 150, child 1 overlaps by 60;
        /// since 150 &gt; 110, the result is 2.
        /// </summary>
        private Int32 GetInsertPosAutoArrange(Rectangle testRect)
        {
            if (_children == null || _children.Count == 0)
            {
                return LastZOrderInsertValue;
            }

            _ = testRect.Width; // unused
            _ = testRect.Height; // unused

            Int32 posIndex = LastZOrderInsertValue;
            Int32 maxArea = 0;
            Rectangle maxRect = default(Rectangle);

            for (int i = 0; i < _children.Count; i++)
            {
                Atom child = _children[i];
                if (IsValidForAutoLayout(child))
                {
                    Rectangle intersect = Rectangle.Intersect(child.BoundingBox, testRect);
                    int area = intersect.Width * intersect.Height;
                    if (area > maxArea)
                    {
                        maxArea = area;
                        posIndex = i;
                        maxRect = intersect;
                    }
                }
            }

            // No layout child overlaps the drop at all, so it is appended.
            if (maxRect.IsEmpty)
            {
                return LastZOrderInsertValue;
            }

            // the matched zero-based index is compared to the
            // X/Y coords of the matched child to determine if insert goes before/after the
            // matched child so it is appended to end if necessary
            if (((_arrangeType == AtomArrangeType.Row) &&
                 (testRect.X > _children[posIndex].BoundingBox.X)) ||
                ((_arrangeType == AtomArrangeType.Column) &&
                 (testRect.Y > _children[posIndex].BoundingBox.Y)))
            {
                posIndex++;
            }

            return posIndex;
        }

        /// <summary>
        /// Chooses the list index for a drop on the circle by the angle of the drop's centre around
        /// the client centre. Slots are spaced evenly from the top; the Column arrangement starts
        /// at the bottom when the count is odd and half a slot earlier when it is even. Four Row
        /// slots and a drop due right give a delta of pi/2: with DynamicInsert visible the slot is
        /// floor(0.75pi/0.5pi) = 1, otherwise floor(pi/0.5pi) = 2.
        /// </summary>
        private Int32 GetInsertPosAutoCircular(Rectangle testRect)
        {
            if (_children == null || _children.Count == 0)
            {
                return LastZOrderInsertValue;
            }

            Rectangle clientRect = ClientRect;
            int centerX = clientRect.Width / 2;
            int centerY = clientRect.Height / 2;

            // count of how many children are going to be part of the layout
            // this can be less than _children.Count if dragged atom is a child
            Int32 movableCount = 0;
            for (int i = 0; i < _children.Count; i++)
            {
                Atom child = _children[i];
                if (IsValidForAutoLayout(child))
                {
                    movableCount++;
                }
            }

            if (movableCount == 0)
            {
                return LastZOrderInsertValue;
            }

            // Integer halving is applied before atan2, so the centre can be off by up to half a
            // pixel.
            float testAngle = (float)Math.Atan2((testRect.Y + (testRect.Height / 2)) - centerY,
                                                (testRect.X + (testRect.Width / 2)) - centerX);
            float startAngle = -(float)Math.PI / 2; // top
            float slotSpace = (2 * (float)Math.PI) / movableCount;

            if (_arrangeType == AtomArrangeType.Column)
            {
                if ((movableCount % 2) > 0)
                {
                    startAngle = -startAngle;
                }
                else
                {
                    startAngle -= (float)Math.PI / movableCount;
                }
            }

            // send a new atom out to the next child slot relative
            // to the angle of where the new atom was dragged
            float angleDelta = testAngle - startAngle;
            // Normalises the delta into [0, 2pi) so that angles left of the start still count
            // forward.
            if (angleDelta < 0)
            {
                angleDelta += 2 * (float)Math.PI;
            }

            float slotOffset = IsOptionVisible(DynamicInsert) ? slotSpace / 2 : slotSpace;
            int slot = (int)Math.Floor((angleDelta + slotOffset) / slotSpace);
            // A drop just before the start angle rounds to a slot past the last one and wraps to
            // slot 0.
            if (slot >= movableCount) // wrap around
            {
                slot = 0;
            }

            // move the target slot index forward based on how
            // many immovable atoms there are in-between children
            for (int i = 0; i < _children.Count; i++)
            {
                Atom child = _children[i];
                if (!IsValidForAutoLayout(child))
                {
                    slot++;
                }
                else if (i == slot)
                {
                    return i;
                }
            }

            return LastZOrderInsertValue;
        }

        /// <summary>
        /// Returns the cell (column, row) with the largest overlap with the drop rect, walking
        /// cells with the same geometry as GetGridRect. Ties keep the earliest cell in row-major
        /// order, and no overlap at all yields (0,0). An occupied cell under EmptyOnly returns
        /// (-1,-1).
        /// </summary>
        private Point GetInsertPosGrid(Rectangle testRect)
        {
            _ = testRect.Width; // unused
            _ = testRect.Height; // unused

            Int32 maxRow = 0;
            Int32 maxCol = 0;
            Int32 maxArea = 0;
            Rectangle rect = new Rectangle(_gridX, _gridY, _gridColWidth, _gridRowHeight);

            for (int row = 0; row < _gridRows; row++)
            {
                for (int col = 0; col < _gridCols; col++)
                {
                    Rectangle intersect = Rectangle.Intersect(rect, testRect);
                    int area = intersect.Width * intersect.Height;
                    if (area > maxArea)
                    {
                        maxArea = area;
                        maxRow = row;
                        maxCol = col;
                    }
                    rect.X += (_gridColWidth + _gridMargin);
                }
                rect.X = _gridX;
                rect.Y += (_gridRowHeight + _gridMargin);
            }

            if ((_gridInsertType == AtomGridInsertType.EmptyOnly) &&
                (GetFixedGridChild(maxRow, maxCol) != null))
            {
                return new Point(-1, -1);
            }

            return new Point(maxCol, maxRow);
        }

        /// <summary>
        /// Moves child into the cell (p.X, p.Y) and deals with any occupant according to the grid
        /// insert type. origPos captures the child's old position in origParent before anything
        /// moves. The result is false only for a null child or an occupied cell under EmptyOnly.
        /// </summary>
        private bool InsertFixedGridChild(Atom child, AtomInsertPos p, AtomOpen origParent)
        {
            if (child == null)
            {
                return false;
            }

            // Dropping a child back on its own cell in the same grid (or placing a new atom on the
            // cell it was given when added) changes nothing. Returning early keeps the
            // displacement logic below from running.
            if ((origParent == this || child.Parent == this) && (child.GridLocation.X == p.X) && (child.GridLocation.Y == p.Y))
            {
                return true; // no changes
            }

            AtomInsertPos origPos = new AtomInsertPos(child, origParent); // New Pos Index / (Parents might have seen index changes)
            Atom existingChild = GetFixedGridChild(p.Y, p.X);
            if ((existingChild != null) && (_gridInsertType == AtomGridInsertType.EmptyOnly))
            {
                return false; // special case, do nothing
            }

            // set the inserted child in the new position
            SetFixedGridChild(child, p.X, p.Y);
            if (existingChild == null)
            {
                return true;
            }

            // handle displaced child
            if (_gridInsertType == AtomGridInsertType.Replace)
            {
                // Replace only clears the occupant's Parent link; the occupant's _children entry
                // is left untouched.
                existingChild.Parent = null;
            }
            else if (_gridInsertType == AtomGridInsertType.Swap)
            {
                // put the old displaced child back in inserted child's old position
                // if the inserted child is being moved from another grid
                if (origParent != null)
                {
                    if (origParent == this)
                    {
                        // moving inserted child within grid
                        existingChild.GridLocation = new Point(origPos.X, origPos.Y);
                    }
                    else
                    {
                        // moving inserted child to another grid
                        origParent.InsertAtPos(existingChild, origPos, null);
                    }
                }
                else
                {
                    // just remove it since it is a fresh new child being inserted ... FillWith COPY functionality
                    existingChild.Parent = null;
                }
            }
            else if (_gridInsertType == AtomGridInsertType.ShiftRight)
            {
                // Pushes occupants forward in row-major order until one lands in an empty cell.
                // Dropping X from elsewhere on (0,0) of a 2x3 grid whose row 0 holds A, B, C moves
                // A to (1,0), B to (2,0) and C to (0,1).
                Atom temp = existingChild;

                // set the direction for traversal.
                bool forward = (origParent == this) && ((p.Y * _gridCols) + p.X > (origPos.Y * _gridCols) + origPos.X);
                int step = forward ? -1 : 1; // move column left or right
                int col = p.X + step; // start one column move from initial location
                int row = p.Y;

                for (; row >= 0 && row < _gridRows; row += step)
                {
                    for (; col >= 0 && col < _gridCols; col += step)
                    {
                        temp = GetFixedGridChild(row, col);
                        SetFixedGridChild(existingChild, col, row);

                        if (temp == null)
                        {
                            // we pushed the displaced atom all the
                            // way down to an empty slot so we are done
                            return true;
                        }

                        existingChild = temp; // keep record of replaced child
                    }
                    // adjust to either traverse down or backward
                    col = forward ? _gridCols - 1 : 0;
                }

                // push the replaced child to a new empty row
                // (DO NOT Parent = null since the child is being moved) [from FillWith()]
                if (temp != null)
                {
                    // With no empty cell left, the last displaced child goes to column 0 of row
                    // _gridRows, one past the last row; its Parent is kept because it is still
                    // being moved.
                    SetFixedGridChild(temp, 0, _gridRows);
                }
            }
            else if (_gridInsertType == AtomGridInsertType.ShiftDown)
            {
                // Column-major version of the shift above: occupants move down a column and then
                // continue into the next column.
                Atom temp = null;

                // set the direction for traversal.
                bool forward = (origParent == this) && ((p.X * _gridRows) + p.Y > (origPos.X * _gridRows) + origPos.Y);
                int step = forward ? -1 : 1; // move row up or down
                int col = p.X;
                int row = p.Y + step; // start one row move from initial location
                for (; col >= 0 && col < _gridCols; col += step)
                {
                    for (; row >= 0 && row < _gridRows; row += step)
                    {
                        temp = GetFixedGridChild(row, col);
                        SetFixedGridChild(existingChild, col, row);

                        if (temp == null)
                        {
                            // we pushed the displaced atom all the
                            // way down to an empty slot so we are done
                            return true;
                        }

                        existingChild = temp; // keep record of replaced child
                    }
                    // adjust to either traverse down or backward
                    row = forward ? _gridRows - 1 : 0;
                }

                // push the replaced child to a new empty row
                // (DO NOT Parent = null since the child is being moved) [from FillWith()]
                if (temp != null)
                {
                    SetFixedGridChild(temp, 0, _gridRows);
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the first empty cell in row-major order. A full EmptyOnly grid returns false
        /// with (-1,-1); any other full grid returns true with the occupied cell (0,0).
        /// </summary>
        private Boolean FindEmptyGridLocation(out Point pos)
        {
            for (Int32 row = 0; row < _gridRows; row++)
            {
                for (Int32 col = 0; col < _gridCols; col++)
                {
                    if (GetFixedGridChild(row, col) == null)
                    {
                        pos = new Point(col, row);
                        return true;
                    }
                }
            }

            if ((_layoutType == AtomLayoutType.Grid) &&
                (_gridInsertType == AtomGridInsertType.EmptyOnly)) // OneTapDynGrid
            {
                pos = new Point(-1, -1);
                return false;
            }
            pos = new Point(0, 0);
            return true;
        }

        /// <summary>
        /// x is the column and y the row. With _gridX 5, column width 90 and margin 10, column 2
        /// starts at 5 + 2*100 = 205.
        /// </summary>
        private Rectangle GetGridRect(Int32 x, Int32 y)
        {
            return new Rectangle(_gridX + (x * (_gridColWidth + _gridMargin)),
                _gridY + (y * (_gridRowHeight + _gridMargin)), _gridColWidth, _gridRowHeight);
        }

        /// <summary>
        /// Sets the child's cell and bounds. Fill snap stretches the child over the cell. Center
        /// snap keeps the child's size and centres it when it fits, otherwise it uses the
        /// AspectRect result. For a cell (0,0,100,80) and a 60x40 child that fits, the bounds
        /// become (20,20,60,40).
        /// </summary>
        private void SetFixedGridChild(Atom child, Int32 x, Int32 y)
        {
            child.GridLocation = new Point(x, y);

            Rectangle snapRect = GetGridRect(x, y);
            if (_gridSnapType == AtomGridSnapType.Center)
            {
                Rectangle childRect = child.BoundingBox;
                Rectangle centerRect = PelteMex.Core.Common.AspectRect(childRect.Width, childRect.Height, snapRect);
                if (centerRect.Width < childRect.Width ||
                    centerRect.Height < childRect.Height)
                {
                    snapRect = centerRect; // snap rect doesn't fit - aspect fit
                }
                else
                {
                    snapRect = new Rectangle(snapRect.X + ((snapRect.Width - childRect.Width) / 2),
                                        snapRect.Y + ((snapRect.Height - childRect.Height) / 2),
                                            childRect.Width, childRect.Height);
                }
            }

            child.BoundingBox = snapRect;
            child.AfterResize();
        }

        /// <summary>
        /// The argument order is (row, col), the reverse of SetFixedGridChild's (x, y). Locked or
        /// layout-ignored children are never found, so their cells count as empty.
        /// </summary>
        private Atom GetFixedGridChild(Int32 row, Int32 col)
        {
            foreach (Atom child in GetChildrenForAutoLayout())
            {
                if ((child.GridLocation.X == col) && (child.GridLocation.Y == row))
                {
                    return child;
                }
            }
            return null;
        }

        /// <summary>
        /// Only children with a non-Free alignment move. Right and Bottom align against the child's
        /// padding, Stretch sets the size from the padding totals, and Center centres in the client
        /// area. For example, client width 400, child width 100 and right padding 20 give X = 280.
        /// </summary>
        private void LayoutFreeform()
        {
            foreach (Atom child in _children)
            {
                if (child.HorizontalAlignment != HorizontalAlign.Free || child.VerticalAlignment != VerticalAlign.Free)
                {
                    Rectangle clientRect = ClientRect;
                    Rectangle childRect = child.BoundingBox;

                    switch (child.HorizontalAlignment)
                    {
                        case HorizontalAlign.Right:
                            childRect.X = clientRect.Width - (child.Padding.Right + childRect.Width);
                            break;
                        case HorizontalAlign.Stretch:
                            childRect.Width = clientRect.Width - child.Padding.Horizontal;
                            break;
                        case HorizontalAlign.Center:
                            childRect.X = ((clientRect.Width - childRect.Width) / 2);
                            break;
                    }

                    switch (child.VerticalAlignment)
                    {
                        case VerticalAlign.Bottom:
                            childRect.Y = clientRect.Height - (child.Padding.Bottom + childRect.Height);
                            break;
                        case VerticalAlign.Stretch:
                            childRect.Height = clientRect.Height - child.Padding.Vertical;
                            break;
                        case VerticalAlign.Center:
                            childRect.Y = ((clientRect.Height - childRect.Height) / 2);
                            break;
                    }

                    // Padding is read before and written back after the BoundingBox assignment, so
                    // the stored edge distances survive the bounds change.
                    AtlasPadding temp = child.Padding;
                    child.BoundingBox = childRect;
                    child.Padding = temp;
                }
            }
        }

        /// <summary>
        /// An arrange type other than Row or Column leaves the children where they are.
        /// </summary>
        private void LayoutAutoCenter(Atom fillAtom)
        {
            if (_arrangeType == AtomArrangeType.Row)
            {
                LayoutAutoCenterRow(fillAtom);
            }
            else if (_arrangeType == AtomArrangeType.Column)
            {
                LayoutAutoCenterColumn(fillAtom);
            }
        }

        private void LayoutAutoGrid(Atom fillAtom)
        {
            if (_arrangeType == AtomArrangeType.Row)
            {
                LayoutAutoGridRow(fillAtom);
            }
            else if (_arrangeType == AtomArrangeType.Column)
            {
                LayoutAutoGridColumn(fillAtom);
            }
        }

        private IEnumerable<Atom> GetChildrenForAutoLayout()
        {
            return _children.Where(IsValidForAutoLayout);
        }

        /// <summary>
        /// Only movable, unlocked children that are not marked IgnoreInLayout are positioned by the
        /// auto and grid layouts.
        /// </summary>
        private bool IsValidForAutoLayout(Atom child)
        {
            return child.HasCapability(Capability.Movable) && !child.Locked && !child.IgnoreInLayout;
        }

        /// <summary>
        /// Wraps children into rows, centres the block of rows vertically and centres each row
        /// horizontally, with each atom centred vertically within its row. With a fill atom, whole
        /// extra rows are added while they fit, and the last user row is padded out as well. For a
        /// client height of 300, margin 10, rows of 50 and 70 and a 40-high fill atom: total 140, 3
        /// fill rows of 50, then 290 - 10 = 280, so posY starts at 10.
        /// </summary>
        private void LayoutAutoCenterRow(Atom fillAtom)
        {
            Rectangle clientRect = ClientRect;
            List<AtomItemRow> list = new List<AtomItemRow>();
            AtomItemRow item = new AtomItemRow();
            list.Add(item);

            foreach (Atom atom in GetChildrenForAutoLayout())
            {
                Rectangle rect = atom.BoundingBox;

                // If this child will wrap, add a new row to the list
                if ((item.MaxWidth + rect.Width + _gridMargin) > clientRect.Width)
                {
                    item = new AtomItemRow();
                    list.Add(item);
                }

                item.Add(atom, _gridMargin);
            }

            // Compute the height of all the rows including the margins in between
            int totalHeight = 0;
            foreach (AtomItemRow i in list)
            {
                totalHeight += i.MaxHeight + _gridMargin;
            }

            int numFill = 0;
            if (fillAtom != null && (totalHeight < clientRect.Height))
            {
                int height = fillAtom.BoundingBox.Height + _gridMargin;
                numFill = (clientRect.Height - totalHeight) / height;
                totalHeight += numFill * height;
            }

            // Remove the last margin
            totalHeight -= _gridMargin;
            int posY = ((clientRect.Height - totalHeight) / 2);

            // Layout the rows
            for (int index = 0; index < (list.Count + numFill); index++)
            {
                AtomItemRow itemRow;

                if (index >= list.Count)
                {
                    itemRow = new AtomItemRow(); // fill row atoms
                }
                else
                {
                    itemRow = list[index]; // user atoms
                }

                // Covers the last user row and every extra fill row; Fill returns at once when
                // fillAtom is null.
                if (index >= (list.Count - 1))
                {
                    // Fill this row with the fillAtom
                    itemRow.Fill(this, fillAtom, clientRect.Width, _gridMargin);
                }

                int posX = (clientRect.Width - itemRow.MaxWidth) / 2;
                foreach (Atom atom in itemRow.AtomList)
                {
                    Rectangle rect = atom.BoundingBox;
                    int y = posY + ((itemRow.MaxHeight - rect.Height) / 2);
                    rect.X = posX;
                    rect.Y = y;
                    ValidateBoundingBox(ref rect, clientRect);
                    atom.BoundingBox = rect;

                    posX += rect.Width + _gridMargin;
                }

                posY += itemRow.MaxHeight + _gridMargin;
            }
        }

        /// <summary>
        /// Mirror of LayoutAutoCenterRow with the axes swapped: children wrap into columns, the
        /// block of columns is centred horizontally, and each column is centred vertically.
        /// </summary>
        private void LayoutAutoCenterColumn(Atom fillAtom)
        {
            Rectangle clientRect = ClientRect;
            List<AtomItemCol> list = new List<AtomItemCol>();
            AtomItemCol item = new AtomItemCol();
            list.Add(item);

            foreach (Atom atom in GetChildrenForAutoLayout())
            {
                Rectangle rect = atom.BoundingBox;

                // If this child will wrap, add a new col to the list
                if ((item.MaxHeight + rect.Height + _gridMargin) > clientRect.Height)
                {
                    item = new AtomItemCol();
                    list.Add(item);
                }

                item.Add(atom, _gridMargin);
            }

            // Compute the width of all the cols including the margins in between
            int totalWidth = 0;
            foreach (AtomItemCol i in list)
            {
                totalWidth += i.MaxWidth + _gridMargin;
            }

            int numFill = 0;
            if (fillAtom != null && (totalWidth < clientRect.Width))
            {
                int width = fillAtom.BoundingBox.Width + _gridMargin;
                numFill = (clientRect.Width - totalWidth) / width;
                totalWidth += numFill * width;
            }

            // Remove the last margin
            totalWidth -= _gridMargin;
            int posX = ((clientRect.Width - totalWidth) / 2);

            // Layout the cols
            for (int index = 0; index < (list.Count + numFill); index++)
            {
                AtomItemCol itemCol;

                if (index >= list.Count)
                {
                    itemCol = new AtomItemCol(); // fill col atoms
                }
                else
                {
                    itemCol = list[index]; // user atoms
                }

                if (index >= (list.Count - 1))
                {
                    // Fill this column with the fillAtom
                    itemCol.Fill(this, fillAtom, clientRect.Height, _gridMargin);
                }

                int posY = (clientRect.Height - itemCol.MaxHeight) / 2;
                foreach (Atom atom in itemCol.AtomList)
                {
                    Rectangle rect = atom.BoundingBox;
                    int x = posX + ((itemCol.MaxWidth - rect.Width) / 2);
                    rect.X = x;
                    rect.Y = posY;
                    ValidateBoundingBox(ref rect, clientRect);
                    atom.BoundingBox = rect;

                    posY += rect.Height + _gridMargin;
                }

                posX += itemCol.MaxWidth + _gridMargin;
            }
        }

        /// <summary>
        /// Flows children left to right from (0,0) and wraps when the next one plus a margin would
        /// pass the client width; each row is as tall as its tallest atom. With width 320, margin
        /// 10 and 100-wide children, the third wraps because 220+100+10 = 330 &gt; 320. Clones of
        /// the fill atom then continue the same flow until a new row would overflow the client
        /// height.
        /// </summary>
        private void LayoutAutoGridRow(Atom fillAtom)
        {
            Rectangle clientRect = ClientRect;
            Rectangle rect;
            int posX = 0;
            int posY = 0;
            int maxHeight = 0;

            foreach (Atom atom in GetChildrenForAutoLayout())
            {
                rect = atom.BoundingBox;

                if ((posX + rect.Width + _gridMargin) > clientRect.Width)
                {
                    posX = 0;
                    posY += maxHeight + _gridMargin;
                    maxHeight = 0;
                }

                if (rect.Height > maxHeight)
                {
                    maxHeight = rect.Height;
                }

                rect.X = posX;
                rect.Y = posY;
                ValidateBoundingBox(ref rect, clientRect);
                atom.BoundingBox = rect;

                posX += (rect.Width + _gridMargin);
            }

            // Fill the remaining bounding space with fill atoms
            if (fillAtom == null)
            {
                return;
            }

            rect = fillAtom.BoundingBox;
            // If even the current row cannot hold the fill atom's height, no clones are made.
            if (posY + rect.Height > clientRect.Height)
            {
                return;
            }

            do
            {
                if ((posX + rect.Width + _gridMargin) > clientRect.Width)
                {
                    posX = 0;
                    posY += maxHeight + _gridMargin;
                    maxHeight = 0;

                    if (posY + rect.Height > clientRect.Height)
                    {
                        break;
                    }
                }

                if (rect.Height > maxHeight)
                {
                    maxHeight = rect.Height;
                }

                rect.X = posX;
                rect.Y = posY;
                ValidateBoundingBox(ref rect, clientRect);

                Atom newChild = (Atom)fillAtom.Clone();
                newChild.ValidateName();
                newChild.BoundingBox = rect;
                AddChild(newChild);

                posX += (rect.Width + _gridMargin);

            } while (true);
        }

        /// <summary>
        /// Mirror of LayoutAutoGridRow: children flow top to bottom and wrap into new columns, and
        /// clones stop once a new column would pass the client width.
        /// </summary>
        private void LayoutAutoGridColumn(Atom fillAtom)
        {
            Rectangle clientRect = ClientRect;
            Rectangle rect;
            int posX = 0;
            int posY = 0;
            int maxWidth = 0;

            foreach (Atom atom in GetChildrenForAutoLayout())
            {
                rect = atom.BoundingBox;

                if ((posY + rect.Height + _gridMargin) > clientRect.Height)
                {
                    posY = 0;
                    posX += maxWidth + _gridMargin;
                    maxWidth = 0;
                }

                if (rect.Width > maxWidth)
                {
                    maxWidth = rect.Width;
                }

                rect.X = posX;
                rect.Y = posY;
                ValidateBoundingBox(ref rect, clientRect);
                atom.BoundingBox = rect;

                posY += (rect.Height + _gridMargin);
            }

            // Fill the remaining bounding space with fill atoms
            if (fillAtom == null)
            {
                return;
            }

            rect = fillAtom.BoundingBox;
            if (posX + rect.Width > clientRect.Width)
            {
                return;
            }

            do
            {
                if ((posY + rect.Height + _gridMargin) > clientRect.Height)
                {
                    posY = 0;
                    posX += maxWidth + _gridMargin;
                    maxWidth = 0;

                    if (posX + rect.Width > clientRect.Width)
                    {
                        break;
                    }
                }

                if (rect.Width > maxWidth)
                {
                    maxWidth = rect.Width;
                }

                rect.X = posX;
                rect.Y = posY;
                ValidateBoundingBox(ref rect, clientRect);

                Atom newChild = (Atom)fillAtom.Clone();
                newChild.ValidateName();
                newChild.BoundingBox = rect;
                AddChild(newChild);

                posY += (rect.Height + _gridMargin);

            } while (true);
        }

        /// <summary>
        /// Places layout children evenly on a circle around the client centre, with the radius
        /// sized to keep the largest child inside. When modelList is given, no atom moves; instead,
        /// target rects offset by half a slot are emitted between positions. A fill atom raises the
        /// slot count to what fits, and clones fill the extra slots.
        /// </summary>
        private void LayoutAutoCircular(Atom fillAtom, List<IScreenModelItem> modelList)
        {
            Rectangle clientRect = ClientRect;
            int centerX = clientRect.Width / 2;
            int centerY = clientRect.Height / 2;
            int width = 0;
            int height = 0;
            int amt = 0;

            // find biggest child
            List<Atom> list = GetChildrenForAutoLayout().ToList();
            foreach (Atom child in list)
            {
                Rectangle rect = child.BoundingBox;
                if (rect.Width > width)
                {
                    width = rect.Width;
                }
                if (rect.Height > height)
                {
                    height = rect.Height;
                }
                amt++;
            }

            // If there is a fillAtom, see if it is a bigger rectangle, possibly using more slots
            if (fillAtom != null)
            {
                Rectangle atomRect = fillAtom.BoundingBox;
                int w = width;
                int h = height;

                if (atomRect.Width > w)
                {
                    w = atomRect.Width;
                }
                if (atomRect.Height > h)
                {
                    h = atomRect.Height;
                }

                // Estimates how many items fit around the circle from the angle each subtends. For
                // a 400x400 client and a 50x50 item, max = 150 and atan2(50,150) is about 0.32,
                // giving 19 slots.
                int max = Math.Min(centerX - w, centerY - h);
                float tanArc = (float)Math.Atan2(Math.Max(w, h), max);
                int maxAmt = (int)((2 * Math.PI) / tanArc);

                if (maxAmt < amt) // we aren't going to use any fill atoms
                {
                    fillAtom = null;
                }
                else
                {
                    amt = maxAmt;
                    width = w;
                    height = h;
                }
            }

            if (amt == 0)
            {
                return; // nothing to layout - just fills
            }

            // The radius keeps every item inside the client area: for a 400x300 client and a
            // largest item of 80x60, it is min(160, 120) = 120.
            int max2 = Math.Min((centerX - (width / 2)), (centerY - (height / 2)));
            float start = (float)(-Math.PI / 2); // top
            float slot = (float)(2 * Math.PI) / amt;
            if (_arrangeType == AtomArrangeType.Column)
            {
                if ((amt % 2) > 0)
                {
                    start = -start;
                }
                else
                {
                    // For an even count in the Column arrangement, the start rotates back half a
                    // slot; with four items it goes from -pi/2 to -3pi/4.
                    start -= (float)Math.PI / amt;
                }
            }

            if (modelList != null)
            {
                start += slot / 2;
            }

            for (int i = 0; i < amt; i++)
            {
                Atom child;

                if (i < list.Count)
                {
                    child = list[i];
                }
                else
                {
                    if (fillAtom == null)
                    {
                        continue;
                    }

                    child = (Atom)fillAtom.Clone();
                    child.ValidateName();
                }

                if (IsValidForAutoLayout(child))
                {
                    Rectangle rect = child.BoundingBox;

                    // A single item is centred, and the method returns without emitting model
                    // slots.
                    if (amt == 1)
                    {
                        float x1 = (float)centerX - ((float)rect.Width * 0.5f);
                        float y1 = (float)centerY - ((float)rect.Height * 0.5f);
                        rect.X = (int)(x1 + 0.5f);
                        rect.Y = (int)(y1 + 0.5f);
                        child.BoundingBox = rect;
                        // Only 1 child, no slot calculations are necessary
                        return;
                    }
                    else
                    {
                        float x1 = centerX + (max2 * (float)Math.Cos(start)) - ((float)rect.Width * 0.5f);
                        float y1 = centerY + (max2 * (float)Math.Sin(start)) - ((float)rect.Height * 0.5f);
                        rect.X = (int)(x1 + 0.5f);
                        rect.Y = (int)(y1 + 0.5f);

                        if (modelList != null)
                        {
                            ClientToScreen(ref rect);
                            modelList.Add(new ScreenModelItem(this, rect, 0, null,
                             ScreenModelItemFlags.IsTarget, false));
                        }
                        else
                        {
                            child.BoundingBox = rect;
                            if (i >= list.Count)
                            {
                                AddChild(child);
                            }
                        }
                        start += slot;
                    }
                }
            }
        }

        /// <summary>
        /// Reapplies each layout child's stored GridLocation through SetFixedGridChild, so the cell
        /// bounds follow the current grid geometry and snap type.
        /// </summary>
        private void LayoutFixedGrid()
        {
            List<Atom> children = GetChildrenForAutoLayout().ToList();
            foreach (Atom child in children)
            {
                // Not the scrollbars
                if (child != _scroll[ScrollH] && child != _scroll[ScrollV])
                {
                    SetFixedGridChild(child, child.GridLocation.X, child.GridLocation.Y);
                }
            }
        }

        /// <summary>
        /// Prepares children for a switch to the fixed grid. If no two layout children share a
        /// cell, the grid only grows to cover the largest stored location; children at (2,0) and
        /// (0,3) need 3 columns and 4 rows. When cells collide, the model from
        /// OpHelpers.BuildGridModel sets the grid size and each unlocked child's new cell. Rows and
        /// columns only ever grow here.
        /// </summary>
        private void GridifyChildren()
        {
            bool free = true;
            int maxRows = 0;
            int maxCols = 0;

            // if children are not in strict grid layout, move all children in basic fill order
            foreach (Atom child in _children)
            {
                if (!child.Locked && !child.IgnoreInLayout)
                {
                    Point pos = child.GridLocation;
                    Atom existing = GetFixedGridChild(pos.Y, pos.X);
                    if (existing != null && existing != child)
                    {
                        free = false;
                        break;
                    }
                    if (pos.X + 1 > maxCols)
                    {
                        maxCols = pos.X + 1;
                    }
                    if (pos.Y + 1 > maxRows)
                    {
                        maxRows = pos.Y + 1;
                    }
                }
            }

            if (!free)
            {
                // find the least amount of rows/cols to retain child placements
                GridModelItem[,] model = OpHelpers.BuildGridModel(_children, false);
                // A null model leaves children and grid size unchanged.
                if (model == null)
                {
                    return;
                }

                maxRows = model.GetUpperBound(0) + 1;
                maxCols = model.GetUpperBound(1) + 1;

                // preserve child existing positions
                for (int y = 0; y < maxRows; y++)
                {
                    for (int x = 0; x < maxCols; x++)
                    {
                        GridModelItem item = model[y, x];

                        if (item == null)
                        {
                            // A null cell ends the scan of that row of the model.
                            break;
                        }

                        if (!item.Item.Atom.Locked)
                        {
                            item.Item.Atom.GridLocation = new Point(x, y);
                        }
                    }
                }
            }

            // make sure the grid is big enough for what we moved it to
            if (maxRows > _gridRows)
            {
                _gridRows = maxRows;
            }
            if (maxCols > _gridCols)
            {
                _gridCols = maxCols;
            }

            SetupGrid(); // recalc freeform child bounding boxes
        }

        /// <summary>
        /// Reads settings and children from the atom's element with layout disabled. Layout type
        /// and dynamic insert are accepted only when Enum.IsDefined recognises the text exactly,
        /// which is a case-sensitive name check; the other enums fall back to the defaults shown.
        /// Unknown elements are ignored. Layout is switched back on unconditionally at the end, and
        /// the method always returns true.
        /// </summary>
        public override bool Load(XPathNavigator node, bool bDisplay)
        {
            LayoutEnabled = false;

            XPathNodeIterator iterate = node.SelectChildren(XPathNodeType.Element);
            while (iterate.MoveNext())
            {
                XPathNavigator curNode = iterate.Current;
                String strNodeName = curNode.Name;

                if (String.Equals(strNodeName, XmlNode_Children, StringComparison.OrdinalIgnoreCase))
                {
                    // Save writes the settings before the children element, so _layoutType is
                    // already known here; for Fill, each AddChild clears the children added before
                    // it.
                    LoadAtomList(curNode, bDisplay);
                }
                else if (String.Equals(strNodeName, base.XmlNode_ObjectProp, StringComparison.OrdinalIgnoreCase))
                {
                    base.Load(curNode, bDisplay);
                }
                else
                {
                    string sVal = curNode.GetAttribute(XmlAttr_Value, string.Empty);
                    if (String.Equals(strNodeName, XmlNode_LayoutType, StringComparison.OrdinalIgnoreCase))
                    {
                        if (Enum.IsDefined(typeof(AtomLayoutType), sVal))
                        {
                            // Assigned to the field directly, so none of the LayoutType setter's
                            // side effects (trimming, gridifying, relayout) run while loading.
                            _layoutType = (AtomLayoutType)TextConverter.Enum(typeof(AtomLayoutType), sVal, AtomLayoutType.FreeForm);
                        }
                    }
                    else if (String.Equals(strNodeName, XmlNode_DynamicInsertType, StringComparison.OrdinalIgnoreCase))
                    {
                        if (Enum.IsDefined(typeof(AtomOptionVisibility), sVal))
                        {
                            _dynamicInsertType = (AtomOptionVisibility)TextConverter.Enum(typeof(AtomOptionVisibility), sVal, AtomOptionVisibility.DesignOnly);
                        }
                    }
                    else if (String.Equals(strNodeName, XmlNode_ArrangeType, StringComparison.OrdinalIgnoreCase))
                    {
                        _arrangeType = (AtomArrangeType)TextConverter.Enum(typeof(AtomArrangeType), sVal, AtomArrangeType.Row);
                    }
                    else if (String.Equals(strNodeName, XmlNode_GridRows, StringComparison.OrdinalIgnoreCase))
                    {
                        _gridRows = TextConverter.Int(sVal, 0);
                    }
                    else if (String.Equals(strNodeName, XmlNode_GridCols, StringComparison.OrdinalIgnoreCase))
                    {
                        _gridCols = TextConverter.Int(sVal, 0);
                    }
                    else if (String.Equals(strNodeName, XmlNode_GridMargin, StringComparison.OrdinalIgnoreCase))
                    {
                        _gridMargin = TextConverter.Int(sVal, 0);
                    }
                    else if (String.Equals(strNodeName, XmlNode_GridInsertType, StringComparison.OrdinalIgnoreCase))
                    {
                        _gridInsertType = (AtomGridInsertType)TextConverter.Enum(typeof(AtomGridInsertType),
                                                                sVal, AtomGridInsertType.ShiftRight);
                    }
                    else if (String.Equals(strNodeName, XmlNode_GridLinesVisible, StringComparison.OrdinalIgnoreCase))
                    {
                        _gridLinesVisible = (AtomOptionVisibility)TextConverter.Enum(typeof(AtomOptionVisibility),
                                                                sVal, AtomOptionVisibility.DesignOnly);
                    }
                    else if (String.Equals(strNodeName, XmlNode_GridSnap, StringComparison.OrdinalIgnoreCase))
                    {
                        _gridSnapType = (AtomGridSnapType)TextConverter.Enum(typeof(AtomGridSnapType),
                                                                sVal, AtomGridSnapType.Fill);
                    }
                    else if (String.Equals(strNodeName, XmlNode_ScrollType, StringComparison.OrdinalIgnoreCase))
                    {
                        _scrollType = (AtomScrollType)TextConverter.Enum(typeof(AtomScrollType),
                                                                sVal, AtomScrollType.None);
                        // Scrollbars are created as soon as the type is read, so SetupGrid below
                        // already reserves their space.
                        EnableScrollbars(ClientRect);
                    }
                }
            }

            _layoutChanged = false;
            LayoutEnabled = true;

            SetupGrid();

            return true;
        }

        /// <summary>
        /// Children keep the GridLocation they loaded with, because the grid restriction is
        /// ignored. Elements that LoadOneAtom cannot map are skipped.
        /// </summary>
        public void LoadAtomList(XPathNavigator node, bool bDisplay)
        {
            // loop through all of our child items and create new objects
            // to handle them
            XPathNodeIterator iterate = node.SelectChildren(XPathNodeType.Element);
            while (iterate.MoveNext())
            {
                Atom atom = LoadOneAtom(iterate.Current, _mainWindow, bDisplay);
                if (atom != null)
                {
                    AddChild(atom, LastZOrderInsertValue, true);
                }
            }
        }

        /// <summary>
        /// Builds one child atom from its element name. Known names go to their constructors, and
        /// several legacy names map onto current types: Picture becomes SmartSym, predictor and
        /// phrasePredictor become Button, and RadioButton becomes Checkbox. Any other name is tried
        /// as a type PelteMex.Atom.&lt;name&gt; with a MainWindow constructor, which is then loaded
        /// from the node. Null is returned when nothing matches.
        /// </summary>
        public static Atom LoadOneAtom(XPathNavigator curNode, MainWindow mainWindow, bool bDisplay)
        {
            string name = curNode.Name; // name of the node to create

            if (string.Equals(name, Button.XmlNode_Object, StringComparison.OrdinalIgnoreCase))
            {
                return new Button(mainWindow, curNode, bDisplay);
            }
            if (string.Equals(name, Label.XmlNode_Object, StringComparison.OrdinalIgnoreCase))
            {
                return new Label(mainWindow, curNode, bDisplay);
            }
            if (string.Equals(name, Line.XmlNode_Object, StringComparison.OrdinalIgnoreCase))
            {
                return new Line(mainWindow, curNode, bDisplay);
            }
            if (string.Equals(name, MessageWindow.XmlNode_Object, StringComparison.OrdinalIgnoreCase))
            {
                return new MessageWindow(mainWindow, curNode, bDisplay);
            }
            if (string.Equals(name, TextBox.XmlNode_Object, StringComparison.OrdinalIgnoreCase))
            {
                return new TextBox(mainWindow, curNode, bDisplay);
            }
            if (string.Equals(name, SmartSym.XmlNode_Object, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(name, "Picture", StringComparison.OrdinalIgnoreCase))
            {
                return new SmartSym(mainWindow, curNode, bDisplay);
            }
            if (string.Equals(name, "predictor", StringComparison.OrdinalIgnoreCase))
            {
                return LoadOldWordPredictor(curNode, mainWindow, bDisplay);
            }
            if (string.Equals(name, "phrasePredictor", StringComparison.OrdinalIgnoreCase))
            {
                return LoadOldPhrasePredictor(curNode, mainWindow, bDisplay);
            }
            if (string.Equals(name, FreeformButton.XmlNode_Object, StringComparison.OrdinalIgnoreCase))
            {
                return new FreeformButton(mainWindow, curNode, bDisplay);
            }
            if (string.Equals(name, Video.XmlNode_Object, StringComparison.OrdinalIgnoreCase))
            {
                return new Video(mainWindow, curNode, bDisplay);
            }
            if (string.Equals(name, "RadioButton", StringComparison.OrdinalIgnoreCase))
            {
                return new Checkbox(mainWindow, curNode, bDisplay);
            }
            if (string.Equals(name, ThorSearchBox.XmlNode_Object, StringComparison.OrdinalIgnoreCase))
            {
                return new ThorSearchBox(mainWindow, curNode, bDisplay);
            }

            // Fallback for any other node type based on reflection, assumes type name and exists in Atom namespace
            Type type = Type.GetType("PelteMex.Atom." + name);
            if (type != null)
            {
                ConstructorInfo ctor = type.GetConstructor([typeof(MainWindow)]);
                if (ctor != null)
                {
                    Atom atom = (Atom)ctor.Invoke([mainWindow]);
                    atom.Load(curNode, bDisplay);
                    return atom;
                }
            }
            return null;
        }

        /// <summary>
        /// This routine loads an AtomClosed node into an AtomOpen object
        /// </summary>
        /// <param name="node"></param>
        /// <param name="bDisplay"></param>
        public void LoadAtomClosedToAtomOpen(XPathNavigator node, bool bDisplay)
        {
            // Only child elements whose name equals Atom.XmlNode_Object exactly (ordinal,
            // case-sensitive) are read, and only into the base Atom data.
            XPathNodeIterator iterate = node.SelectChildren(XPathNodeType.Element);
            while (iterate.MoveNext())
            {
                XPathNavigator curNode = iterate.Current;
                if (curNode.Name == Atom.XmlNode_Object)
                {
                    base.Load(curNode, bDisplay);
                }
            }
        }

        /// <summary>
        /// Lets derived classes load plain Atom data without running AtomOpen's own Load.
        /// </summary>
        protected void LoadBase(XPathNavigator node, bool bDisplay)
        {
            base.Load(node, bDisplay);
        }

        /// <summary>
        /// Reads a legacy predictor element: the tags list and the last Button child element, which
        /// feed a Button built with the given override type. If there is no Button child, a null
        /// node is passed to the constructor.
        /// </summary>
        private static Atom LoadOldPredictor(XPathNavigator node, MainWindow mainWindow, bool bDisplay, ButtonType overrideType)
        {
            XPathNodeIterator iterate = node.SelectChildren(XPathNodeType.Element);
            List<String> tags = null;
            XPathNavigator curNode2 = null;

            while (iterate.MoveNext())
            {
                XPathNavigator curNode = iterate.Current;
                string name = curNode.Name; // name of the node to create

                if (string.Equals(name, "tags", StringComparison.OrdinalIgnoreCase))
                {
                    string sVal = curNode.GetAttribute(XmlAttr_Value, string.Empty);
                    tags = TextConverter.StringList(sVal);
                }
                else if (string.Equals(name, Button.XmlNode_Object, StringComparison.OrdinalIgnoreCase))
                {
                    curNode2 = curNode;
                }
            }
            return new Button(mainWindow, curNode2, bDisplay, overrideType, tags);
        }

        private static Atom LoadOldWordPredictor(XPathNavigator node, MainWindow mainWindow, bool bDisplay)
        {
            return LoadOldPredictor(node, mainWindow, bDisplay, ButtonType.WordPredictor);
        }

        /// <summary>
        /// Uses the first nested predictor element and returns null if there is none.
        /// </summary>
        private static Atom LoadOldPhrasePredictor(XPathNavigator node, MainWindow mainWindow, bool bDisplay)
        {
            XPathNodeIterator iterate = node.SelectChildren(XPathNodeType.Element);
            while (iterate.MoveNext())
            {
                XPathNavigator curNode = iterate.Current;
                string name = curNode.Name; // name of the node to create
                if (string.Equals(name, "predictor", StringComparison.OrdinalIgnoreCase))
                {
                    return LoadOldPredictor(curNode, mainWindow, bDisplay, ButtonType.WordPredictor);
                }
            }
            return null;
        }

        /// <summary>
        /// Writes settings as enum names and integers, which Load parses back. Base data follows,
        /// then only the Saveable children in z-order inside the children element, so the
        /// scrollbars and other non-saveable helpers are never written.
        /// </summary>
        public override void Save(XmlWriter writer)
        {
            writer.WriteStartElement(XmlNode_Object);
            writer.WriteAttributeString("version", _currentVersion);

            // Save all the members
            WriteXmlValue(writer, XmlNode_LayoutType, _layoutType.ToString());
            WriteXmlValue(writer, XmlNode_DynamicInsertType, _dynamicInsertType.ToString());
            WriteXmlValue(writer, XmlNode_ArrangeType, _arrangeType.ToString());
            WriteXmlValue(writer, XmlNode_GridRows, _gridRows.ToString());
            WriteXmlValue(writer, XmlNode_GridCols, _gridCols.ToString());
            WriteXmlValue(writer, XmlNode_GridMargin, _gridMargin.ToString());
            WriteXmlValue(writer, XmlNode_GridInsertType, _gridInsertType.ToString());
            WriteXmlValue(writer, XmlNode_GridLinesVisible, _gridLinesVisible.ToString());
            WriteXmlValue(writer, XmlNode_GridSnap, _gridSnapType.ToString());
            WriteXmlValue(writer, XmlNode_ScrollType, _scrollType.ToString());

            // Save the base members
            base.Save(writer);

            // Save all our children objects
            writer.WriteStartElement(XmlNode_Children);

            // Save all the children
            for (int i = 0; i < _children.Count; i++)
            {
                Atom atom = _children[i];
                if ((atom.Capabilities & Capability.Saveable) != 0)
                {
                    atom.Save(writer);
                }
            }

            // end node
            writer.WriteEndElement();

            // end node
            writer.WriteEndElement();
        }

        /// <summary>
        /// Copies layout settings from another AtomOpen and, with fullCopy, its saveable children
        /// as well. Non-saveable children of this atom are set aside with their indices and put
        /// back afterwards. A source that is not an AtomOpen leaves this atom untouched, and the
        /// base copy does not run either.
        /// </summary>
        protected override void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy)
        {
            if (!(sourceAtom is AtomOpen src))
            {
                return;
            }

            // store any children atom that are not supposed to be a part of copy (like back button)
            List<AtomSlot> slots = new List<AtomSlot>();

            if (fullCopy)
            {
                // for each child atom that is not >Saveable< we store it in the temp list
                for (int i = 0; i < _children.Count; i++)
                {
                    Atom child = _children[i];
                    if (!child.HasCapability(Capability.Saveable))
                    {
                        slots.Add(new AtomSlot(child, i));
                    }
                }

                // we then delete ALL of the children only to copy in the new ones
                // we need to do this because atom getting dropped might have a bigger size than our grid cell
                // in which case when we clone it it will push everything it collides with to inadvertently change
                // the target copy from which we need to make a child copy, so we clear it so it will not problem
                _children.Clear();
            }

            base.CopyOrClone(sourceAtom, isCopy, fullCopy);

            // copy local members
            _layoutType = src._layoutType;
            _dynamicInsertType = src._dynamicInsertType;
            _arrangeType = src._arrangeType;
            _gridRows = src._gridRows;
            _gridCols = src._gridCols;
            _gridMargin = src._gridMargin;
            _gridInsertType = src._gridInsertType;
            _gridSnapType = src._gridSnapType;
            _gridLinesVisible = src._gridLinesVisible;
            _clipContent = src._clipContent;

            // Grid geometry must match the copied settings before the cloned children are inserted
            // into cells.
            SetupGrid();

            if (fullCopy)
            {
                // clone all the child atoms into this parent (taking into consideration position and layout extra atoms like backbutton which are not a part of provided drag/drop copy) 
                LayoutEnabled = false;

                for (int i = 0; i < src._children.Count; i++)
                {
                    Atom child = src._children[i];
                    if (child.HasCapability(Capability.Saveable))
                    {
                        Atom newChild = child.NewCopyOrClone(isCopy, fullCopy);
                        // Each clone is placed at the source child's own position, with no
                        // original parent, so a grid displacement swap treats it as a fresh atom.
                        InsertAtPos(newChild, new AtomInsertPos(child), null);
                    }
                }

                // insert back all of the remaining atoms into their original place
                foreach (AtomSlot slot in slots)
                {
                    _children.Insert(slot._zorder, slot._atom);
                }

                // make sure we don't fire ChildrenChanged() because it has been already fired once initially
                _layoutChanged = false;
                LayoutEnabled = true;
            }
        }

        /// <summary>
        /// Returns -1 when the atom is not a child.
        /// </summary>
        public Int32 GetZOrderOfChild(Atom childAtom)
        {
            return _children.IndexOf(childAtom);
        }

        /// <summary>
        /// The new index applies after the child is removed. For [A,B,C,D], moving A to 2 gives
        /// [B,C,A,D]. A negative value clamps to 0, a value past the end appends, and no layout is
        /// requested.
        /// </summary>
        public void SetZOrderOfChild(Atom childAtom, Int32 newZOrder)
        {
            if (newZOrder < 0)
            {
                newZOrder = 0;
            }

            Int32 oldZOrder = _children.IndexOf(childAtom);
            if (oldZOrder != -1 && newZOrder != oldZOrder)
            {
                _children.RemoveAt(oldZOrder);
                if (newZOrder > _children.Count - 1 || _children.Count == 0)
                {
                    _children.Add(childAtom);
                }
                else
                {
                    _children.Insert(newZOrder, childAtom);
                }
            }
        }

        /// <summary>
        /// Only forwards to the children; the base AfterResize is not called.
        /// </summary>
        public override void AfterResize()
        {
            for (int i = 0; i < _children.Count; i++)
            {
                _children[i].AfterResize();
            }
        }

        /// <summary>
        /// Creates a bar for each orientation the scroll type selects, marked Dynamic and stripped
        /// of Editable, Modifiable and Saveable. The reference for an orientation that is no longer
        /// selected is dropped.
        /// </summary>
        private void EnableScrollbars(Rectangle clientRect)
        {
            if (_scrollType == AtomScrollType.Horizontal || _scrollType == AtomScrollType.Both)
            {
                if (_scroll[ScrollH] == null)
                {
                    _scroll[ScrollH] = new DvScrollBar(_mainWindow, DvScrollBar.ScrollStyle.Horizontal | DvScrollBar.ScrollStyle.DragBar);
                    _scroll[ScrollH].AddCapabilities(Capability.Dynamic);
                    _scroll[ScrollH].RemoveCapabilities(Capability.Editable | Capability.Modifiable | Capability.Saveable);
                }
            }
            else if (_scroll[ScrollH] != null)
            {
                _scroll[ScrollH] = null;
            }

            if (_scrollType == AtomScrollType.Vertical || _scrollType == AtomScrollType.Both)
            {
                if (_scroll[ScrollV] == null)
                {
                    _scroll[ScrollV] = new DvScrollBar(_mainWindow, DvScrollBar.ScrollStyle.Vertical | DvScrollBar.ScrollStyle.DragBar);
                    _scroll[ScrollV].AddCapabilities(Capability.Dynamic);
                    _scroll[ScrollV].RemoveCapabilities(Capability.Editable | Capability.Modifiable | Capability.Saveable);
                }
            }
            else if (_scroll[ScrollV] != null)
            {
                _scroll[ScrollV] = null;
            }
        }

        /// <summary>
        /// The values passed to Set scale with the client size: twice the size, a tenth of it, and
        /// the size itself.
        /// </summary>
        private void SetScrollValues(Rectangle clientRect)
        {
            if (_scroll[ScrollH] != null)
            {
                _scroll[ScrollH].Set(0, 0, clientRect.Width * 2, clientRect.Width / 10, clientRect.Width, false);
            }

            if (_scroll[ScrollV] != null)
            {
                _scroll[ScrollV].Set(0, 0, clientRect.Height * 2, clientRect.Height / 10, clientRect.Height, false);
            }
        }

        /// <summary>
        /// The horizontal bar runs along the bottom edge and the vertical bar along the right edge;
        /// when both exist, each is shortened by ScrollSize to leave the corner free. For a 400x300
        /// client, this gives H = (0,295,395,5) and V = (395,0,5,295).
        /// </summary>
        private void SetScrollBounds(Rectangle clientRect)
        {
            if (_scroll[ScrollH] != null)
            {
                _scroll[ScrollH].BoundingBox = new Rectangle(0, clientRect.Height - ScrollSize,
                                                                clientRect.Width - ((_scroll[ScrollV] != null) ? ScrollSize : 0), ScrollSize);
            }

            if (_scroll[ScrollV] != null)
            {
                _scroll[ScrollV].BoundingBox = new Rectangle(clientRect.Width - ScrollSize, 0,
                                                                ScrollSize, clientRect.Height - ((_scroll[ScrollH] != null) ? ScrollSize : 0));
            }
        }

        // update grid layout members based on current atom rect, margin and rows/cols
        private void SetupGrid()
        {
            // Scroll bounds use the full client rect, and the grid then uses what the bars leave.
            // For a 400x300 client with 3 columns, 2 rows and margin 10: column width (400-20)/3 =
            // 126, grid width 398, so _gridX = 1; row height (300-10)/2 = 145 and _gridY = 0.
            Rectangle clientRect = ClientRect;

            SetScrollBounds(clientRect);
            SetScrollValues(clientRect);

            if (_gridRows < 1)
            {
                _gridRows = 1;
            }

            if (_gridCols < 1)
            {
                _gridCols = 1;
            }

            if (_gridMargin < 0)
            {
                _gridMargin = 0;
            }

            if (_scroll[ScrollH] != null)
            {
                clientRect.Height -= ScrollSize;
            }

            if (_scroll[ScrollV] != null)
            {
                clientRect.Width -= ScrollSize;
            }

            _gridColWidth = (clientRect.Width - ((_gridCols - 1) * _gridMargin)) / _gridCols;
            _gridRowHeight = (clientRect.Height - ((_gridRows - 1) * _gridMargin)) / _gridRows;

            // entire grid size
            int gridWidth = (_gridColWidth * _gridCols) + ((_gridCols - 1) * _gridMargin);
            int gridHeight = (_gridRowHeight * _gridRows) + ((_gridRows - 1) * _gridMargin);

            // start of grid
            _gridX = (clientRect.Width - gridWidth) / 2;
            _gridY = (clientRect.Height - gridHeight) / 2;
        }

        // Callbacks for overridden Atom methods
        public override void OnActivate(bool bActivate)
        {
            // Only forwards to the children; base OnActivate is not called.
            foreach (Atom atom in _children)
            {
                atom.OnActivate(bActivate);
            }
        }

        public override void OnTransformChanged(AtomTransformType type)
        {
            base.OnTransformChanged(type);

            foreach (Atom atom in _children)
            {
                atom.OnTransformChanged(type);
            }

            // Only a size change needs a new layout, since moves do not change the client
            // geometry.
            if ((type & AtomTransformType.Size) == AtomTransformType.Size)
            {
                PendLayout();
            }
        }
        /// <summary>
        /// Forwards mode and input-method changes to children without calling the base handler.
        /// </summary>
        public override void OnModeChanged(ApplicationMode oldMode, ApplicationMode newMode)
        {
            foreach (Atom atom in _children)
            {
                atom.OnModeChanged(oldMode, newMode);
            }
        }

        public override void OnInputMethodChanged(InputMethodType oldType, InputMethodType newType)
        {
            foreach (Atom atom in _children)
            {
                atom.OnInputMethodChanged(oldType, newType);
            }
        }

        /// <summary>
        /// Base disposal runs first; children are then disposed and the list cleared once, guarded
        /// by _disposed against repeated calls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (!_disposed)
            {
                if (disposing)
                {
                    for (int i = 0; i < _children.Count; i++)
                    {
                        _children[i].Dispose();
                    }

                    _children.Clear();
                }
                _disposed = true;
            }
        }

        /// <summary>
        /// Records a non-saveable child and its list index so CopyOrClone can put it back.
        /// </summary>
        private class AtomSlot
        {
            public Atom _atom;
            public int _zorder;

            public AtomSlot(Atom atom, int zorder)
            {
                _atom = atom;
                _zorder = zorder;
            }
        }

        /// <summary>
        /// Accumulates one row for the auto layouts. MaxWidth is the sum of the widths with margins
        /// only between atoms, and MaxHeight is the tallest atom: widths 100 and 80 with margin 10
        /// give 190.
        /// </summary>
        private class AtomItemRow
        {
            public List<Atom> AtomList;
            public int MaxWidth;
            public int MaxHeight;

            public AtomItemRow()
            {
                AtomList = new List<Atom>();
                MaxWidth = MaxHeight = 0;
            }

            public void Add(Atom atom, int margin)
            {
                Rectangle rect = atom.BoundingBox;

                if (rect.Height > MaxHeight)
                {
                    MaxHeight = rect.Height;
                }

                MaxWidth += rect.Width;
                if (AtomList.Count > 0)
                {
                    MaxWidth += margin;
                }

                AtomList.Add(atom);
            }

            /// <summary>
            /// Adds clones while another one plus a margin still fits strictly within maxWidth.
            /// Each clone joins both this row and the parent's children.
            /// </summary>
            public void Fill(AtomOpen parent, Atom fillAtom, int maxWidth, int margin)
            {
                if (parent == null || fillAtom == null)
                {
                    return;
                }

                Rectangle rect = fillAtom.BoundingBox;
                while ((MaxWidth + rect.Width + margin) < maxWidth)
                {
                    Atom newChild = (Atom)fillAtom.Clone();
                    newChild.ValidateName();
                    Add(newChild, margin);
                    parent.AddChild(newChild);
                }
            }

            /// <summary>
            /// Adds one target half a width left of the first atom, then one after each atom
            /// spanning half of it and half of its neighbour. With an atom at x 100, width 80, a
            /// next atom 60 wide and margin 10, the target is 70 wide at x 140.
            /// </summary>
            public void AddScreenModel(AtomOpen parent, List<IScreenModelItem> modelList)
            {
                if (AtomList.Count <= 0)
                {
                    return;
                }

                // Top insert position
                Rectangle rect = AtomList[0].BoundingBox;
                Rectangle rect2 = new Rectangle(rect.X - (rect.Width / 2), rect.Y, rect.Width, rect.Height);
                parent.ClientToScreen(ref rect2);
                modelList.Add(new ScreenModelItem(parent, rect2, 0, null, ScreenModelItemFlags.IsTarget, false));

                // Alternating insert positions between atoms
                for (int i = 0; i < AtomList.Count; i++)
                {
                    rect = AtomList[i].BoundingBox;

                    int width;
                    if (i < AtomList.Count - 1)
                    {
                        width = (rect.Width / 2) + (AtomList[i + 1].BoundingBox.Width / 2);
                    }
                    else
                    {
                        width = rect.Width; // no atom to left outside of row so just use atom width
                    }
                    Rectangle rect3 = new Rectangle(rect.X + (int)((width + parent.GridMargin) / 2f), rect.Y, width, rect.Height);
                    parent.ClientToScreen(ref rect3);
                    modelList.Add(new ScreenModelItem(parent, rect3, 0, null, ScreenModelItemFlags.IsTarget, false));
                }
            }
        }

        /// <summary>
        /// Column version of AtomItemRow: MaxHeight sums the heights with margins between atoms,
        /// and MaxWidth is the widest atom.
        /// </summary>
        private class AtomItemCol
        {
            public List<Atom> AtomList;
            public int MaxWidth;
            public int MaxHeight;

            public AtomItemCol()
            {
                AtomList = new List<Atom>();
                MaxWidth = MaxHeight = 0;
            }

            public void Add(Atom atom, int margin)
            {
                Rectangle rect = atom.BoundingBox;

                if (rect.Width > MaxWidth)
                {
                    MaxWidth = rect.Width;
                }

                MaxHeight += rect.Height;
                if (AtomList.Count > 0)
                {
                    MaxHeight += margin;
                }

                AtomList.Add(atom);
            }

            /// <summary>
            /// Adds clones while another one plus a margin still fits strictly within maxHeight,
            /// registering each clone with the parent.
            /// </summary>
            public void Fill(AtomOpen parent, Atom fillAtom, int maxHeight, int margin)
            {
                if (parent == null || fillAtom == null)
                {
                    return;
                }

                Rectangle rect = fillAtom.BoundingBox;
                while ((MaxHeight + rect.Height + margin) < maxHeight)
                {
                    Atom newChild = (Atom)fillAtom.Clone();
                    newChild.ValidateName();
                    Add(newChild, margin);
                    parent.AddChild(newChild);
                }
            }

            /// <summary>
            /// Adds a target half a height above the first atom and one after each atom, spanning
            /// half of it and half of the atom below it.
            /// </summary>
            public void AddScreenModel(AtomOpen parent, List<IScreenModelItem> modelList)
            {
                if (AtomList.Count <= 0)
                {
                    return;
                }

                // Left insert position
                Rectangle rect = AtomList[0].BoundingBox;
                Rectangle rect2 = new Rectangle(rect.X, rect.Y - (rect.Height / 2), rect.Width, rect.Height);
                parent.ClientToScreen(ref rect2);
                modelList.Add(new ScreenModelItem(parent, rect2, 0, null, ScreenModelItemFlags.IsTarget, false));

                // Alternating insert positions between atoms
                for (int i = 0; i < AtomList.Count; i++)
                {
                    rect = AtomList[i].BoundingBox;

                    int height;
                    if (i < AtomList.Count - 1)
                    {
                        height = (rect.Height / 2) + (AtomList[i + 1].BoundingBox.Height / 2);
                    }
                    else
                    {
                        height = rect.Height; // no atom below outside of column so just use atom height
                    }

                    Rectangle rect3 = new Rectangle(rect.X, rect.Y + (int)((height + parent.GridMargin) / 2f), rect.Width, height);
                    parent.ClientToScreen(ref rect3);
                    modelList.Add(new ScreenModelItem(parent, rect3, 0, null, ScreenModelItemFlags.IsTarget, false));
                }
            }
        }
    }
}
