/*
 * Implements a grid-laid-out search box atom that holds two ResultButton templates, one for
 * results and one for folders. It also holds settings for fill order, folder order, folder
 * visibility, search source and synchronous loading. In design mode, LayoutForMode places the
 * templates in the first grid cells, and changes to folder visibility, fill or folder order,
 * parenting or grid size all route back into it. Load reads the settings and templates from XML
 * child elements in any order, and Save writes them back around the base atom's own element.
 */
using PelteMex.Core;
using PelteMex.LWData;
using PelteMex.Themes;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;

namespace PelteMex.Atom
{
    [Obfuscation(Exclude = true)]
    public class ThorSearchBox : AtomOpen
    {
        /// <summary>
        /// Set by the GridRows and GridColumns setters and consumed by OnUpdateLayout, which
        /// re-runs LayoutForMode once after the base layout.
        /// </summary>
        private bool _gridChange;
        private bool _showFolders;
        private AtomScrollType _scrollOrientation;
        private FillOrder _fillOrder;
        private FolderOrder _folderOrder;
        /// <summary>
        /// Fixed two-element array: index 0 is the result template and index 1 is the folder
        /// template. Both are created in the constructor and never replaced, only refilled by Load
        /// and CopyOrClone.
        /// </summary>
        private ResultButton[] _tmplBtns;
        private bool _syncLoad;
        private string _source = null;

        const string XmlNode_SearchSource = "searchSource";
        const string XmlNode_FillOrder = "fillOrder";
        const string XmlNode_FolderOrder = "folderOrder";
        const string XmlNode_ShowFolders = "showFolders";
        const string XmlNode_ResultTemplate = "resultTemplate";
        const string XmlNode_FolderTemplate = "folderTemplate";
        const string XmlNode_SyncLoad = "syncLoad";
        const string _currentVersion = "1.0";

        static public string XmlNode_Object = "SearchBox";

        #region Constructors

        /// <summary>
        /// The defaults give vertical scrolling, row-then-column fill, folders at the beginning and
        /// folders shown. The atom is then configured as a grid with ShiftRight insertion, row
        /// arrangement and Fill snapping.
        /// </summary>
        public ThorSearchBox(MainWindow mainWindow) : base(mainWindow)
        {
            /* Create the templates */
            _gridChange = false;
            _scrollOrientation = AtomScrollType.Vertical;
            _fillOrder = FillOrder.RowCol;
            _folderOrder = FolderOrder.Beginning;
            _showFolders = true;
            _tmplBtns = new ResultButton[2];
            _syncLoad = false;
            _tmplBtns[0] = new ResultButton(mainWindow);
            _tmplBtns[1] = new ResultButton(mainWindow);

            /* Configure */
            LayoutType =    AtomLayoutType.Grid;
            GridInsert =    AtomGridInsertType.ShiftRight;
            ArrangeBy =     AtomArrangeType.Row;
            GridSnap =      AtomGridSnapType.Fill;
            Capabilities =  Capability.Editable | Capability.Modifiable | Capability.Movable |
                            Capability.Saveable | Capability.Swappable | Capability.Sizable;
        }
        /// <summary>
        /// Chaining to the plain constructor first means the templates exist before Load tries to
        /// fill them from the node.
        /// </summary>
        public ThorSearchBox(MainWindow mainWindow, XPathNavigator node, bool bDisplay) : this(mainWindow)
        {
            Load(node, bDisplay);
        }

        #endregion

        /* Properties */
        public Button ButtonTemplate
        {
            // Returns the template itself, not a copy, so changes made through it change what the
            // box saves.
            get { return _tmplBtns[0]; }
        }
        public Button FolderTemplate
        {
            get { return _tmplBtns[1]; }
        }
        //	Atom


        public override string FriendlyObjectName
        {
            get { return "Search Box"; }
        }
        public override string XmlNode_ObjectProp 
        {
            get { return ThorSearchBox.XmlNode_Object; }
        }
        public override ScriptEventType SupportedEventTypes
        {
            // The Scroll event is added to the base set only when LWDataManager.IsPowerUser is
            // true at the moment this getter runs.
            get
            {
                var eventTypes = base.SupportedEventTypes;

                // Scroll event only supported for PowerUsers
                if (LWDataManager.IsPowerUser)
                {
                    eventTypes |= ScriptEventType.Scroll;
                }

                return eventTypes;
            }
        }
        public override ThemeClassType ClassType
        {
            get { return ThemeClassType.Button; }
        }

        /// <summary>
        /// Only element children are read, and their names match case-insensitively. Unknown names
        /// are skipped. Each recognized element overwrites the setting it names, so a repeated
        /// element leaves the last value. The method returns true regardless of what it found.
        /// </summary>
        public override bool Load(XPathNavigator node, bool bDisplay)
        {
            /* Screen node only */
            XPathNodeIterator it = node.SelectChildren(XPathNodeType.Element);
            while (it.MoveNext())
            {
                XPathNavigator child = it.Current;
                string nodeName = child.Name;
                // This is read from every child, even though the base and template branches ignore
                // it. An absent attribute gives an empty string, which the searchSource branch
                // stores as is.
                string attrValue = child.GetAttribute(XmlAttr_Value, string.Empty);

                if (string.Equals(nodeName, base.XmlNode_ObjectProp, System.StringComparison.OrdinalIgnoreCase))
                {
                    // The base atom's own element is nested inside this one, as Save writes it,
                    // and is handed to base.Load whole.
                    base.Load(child, bDisplay);
                }
                else if (string.Equals(nodeName, XmlNode_SearchSource, System.StringComparison.OrdinalIgnoreCase))
                {
                    _source = attrValue;
                }
                else if (string.Equals(nodeName, XmlNode_FillOrder, System.StringComparison.OrdinalIgnoreCase))
                {
                    _fillOrder = (FillOrder)TextConverter.Enum(typeof(FillOrder), attrValue, FillOrder.RowCol);
                }
                else if (string.Equals(nodeName, XmlNode_FolderOrder, System.StringComparison.OrdinalIgnoreCase))
                {
                    _folderOrder = (FolderOrder)TextConverter.Enum(typeof(FolderOrder), attrValue, FolderOrder.Beginning);
                }
                else if (string.Equals(nodeName, XmlNode_ShowFolders, System.StringComparison.OrdinalIgnoreCase))
                {
                    _showFolders = TextConverter.Bool(attrValue, true);
                }
                else if (string.Equals(nodeName, XmlNode_ResultTemplate, System.StringComparison.OrdinalIgnoreCase))
                {
                    // The template's data sits one level down, in a Button.XmlNode_Object element
                    // inside the resultTemplate wrapper.
                    _tmplBtns[0].Load(child.SelectSingleNode(Button.XmlNode_Object), bDisplay);
                }
                else if (string.Equals(nodeName, XmlNode_FolderTemplate, System.StringComparison.OrdinalIgnoreCase))
                {
                    _tmplBtns[1].Load(child.SelectSingleNode(Button.XmlNode_Object), bDisplay);
                }
                else if (string.Equals(nodeName, XmlNode_SyncLoad, System.StringComparison.OrdinalIgnoreCase))
                {
                    _syncLoad = TextConverter.Bool(attrValue, false);
                }

            }
            return true;
        }
        /// <summary>
        /// Writes everything inside one SearchBox element: the version and name attributes, fill
        /// order, folder order and folder visibility, searchSource only when a source is set, the
        /// two template wrappers, syncLoad, and finally the base atom's element. Enum and bool
        /// values go out through ToString, so they appear as enum member names and as True or
        /// False.
        /// </summary>
        public override void Save(XmlWriter writer)
        {
            writer.WriteStartElement(XmlNode_Object);
            writer.WriteAttributeString("version", _currentVersion);
            writer.WriteAttributeString(XmlNode_Name, Name);

            Atom.WriteXmlValue(writer, XmlNode_FillOrder, _fillOrder.ToString());
            Atom.WriteXmlValue(writer, XmlNode_FolderOrder, _folderOrder.ToString());
            Atom.WriteXmlValue(writer, XmlNode_ShowFolders, _showFolders.ToString());

            // A null source writes no element, so loading such a file leaves _source at its null
            // default.
            if (_source != null)
            { 
                writer.WriteStartElement(XmlNode_SearchSource);
                writer.WriteAttributeString(XmlAttr_Value, _source);
                writer.WriteEndElement();               
            }

            writer.WriteStartElement(XmlNode_ResultTemplate);
            _tmplBtns[0].Save(writer);
            writer.WriteEndElement();

            writer.WriteStartElement(XmlNode_FolderTemplate);
            _tmplBtns[1].Save(writer);
            writer.WriteEndElement();

            Atom.WriteXmlValue(writer, XmlNode_SyncLoad, _syncLoad.ToString());

            // Nested inside this element so that Load finds it as a child named by
            // base.XmlNode_ObjectProp.
            base.Save(writer);
            writer.WriteEndElement();
        }

        #region Atom-related virtual member functions


  
        /// <summary>
        /// Entries are yielded lazily, so IsPowerUser is checked when enumeration reaches the last
        /// block, not when the method is called. Users who are not power users get only the entries
        /// before that block.
        /// </summary>
        public override IEnumerable<AtomPropertyDef> GetPropertyEnumerator()
        {
            yield return new AtomPropertyDef("GridRows", AtomPropertyType.GridRows);
            yield return new AtomPropertyDef("GridColumns", AtomPropertyType.GridCols);
            yield return new AtomPropertyDef("GridInsert", AtomPropertyType.GridInsert);
            yield return new AtomPropertyDef("GridSnap", AtomPropertyType.GridSnap);
            yield return new AtomPropertyDef("GridVisible", AtomPropertyType.GridVisible);
            yield return new AtomPropertyDef("GridMargin", AtomPropertyType.GridMargin);
            yield return new AtomPropertyDef("Shape", AtomPropertyType.Shape);
            yield return new AtomPropertyDef("BkgImage", AtomPropertyType.BkgImage);
            yield return new AtomPropertyDef("BkgImagePressed", AtomPropertyType.BkgImagePressed);
            yield return new AtomPropertyDef("BkgImageHot", AtomPropertyType.BkgImageHot);
            yield return new AtomPropertyDef("BkgImageWrap", AtomPropertyType.BkgImageWrap);
            yield return new AtomPropertyDef("BgColor", AtomPropertyType.BgColor);
            yield return new AtomPropertyDef("BgGradient", AtomPropertyType.BgGradient);
            yield return new AtomPropertyDef("BgGradientColor", AtomPropertyType.BgGradientColor);
            yield return new AtomPropertyDef("BorderColor", AtomPropertyType.BorderColor);
            yield return new AtomPropertyDef("BorderWidth", AtomPropertyType.BorderWidth);
            yield return new AtomPropertyDef("BorderStyle", AtomPropertyType.BorderStyle);
            yield return new AtomPropertyDef("Hidden", AtomPropertyType.Hidden);
            yield return new AtomPropertyDef("Disabled", AtomPropertyType.Disabled);
            yield return new AtomPropertyDef("Selectable", AtomPropertyType.Selectable);
            yield return new AtomPropertyDef(XmlNode_Locked, AtomPropertyType.Locked);
            yield return new AtomPropertyDef(XmlNode_Scannable, AtomPropertyType.Scannable);
            yield return new AtomPropertyDef("Name", AtomPropertyType.ObjectName);
            yield return new AtomPropertyDef("Events", AtomPropertyType.Events);
            yield return new AtomPropertyDef("AudioCue", AtomPropertyType.Generic);
            yield return new AtomPropertyDef("DragType", AtomPropertyType.DragType);
            yield return new AtomPropertyDef("HorizontalAlignment", AtomPropertyType.HorizontalAlignment);
            yield return new AtomPropertyDef("VerticalAlignment", AtomPropertyType.VerticalAlignment);
            yield return new AtomPropertyDef(XmlNode_ClientMargin, AtomPropertyType.ClientMargin);
            yield return new AtomPropertyDef("FillOrder", AtomPropertyType.Generic);
            yield return new AtomPropertyDef("FolderOrder", AtomPropertyType.Generic);
            yield return new AtomPropertyDef("ShowFolders", AtomPropertyType.Generic);
            yield return new AtomPropertyDef("SearchSource", AtomPropertyType.Generic);
            if (LWDataManager.IsPowerUser)
            {
                yield return new AtomPropertyDef("GroupScanType", AtomPropertyType.Generic);
                yield return new AtomPropertyDef("HostOverrideSwipeStyle", AtomPropertyType.Generic);
                yield return new AtomPropertyDef("HostOverrideScrollVisibility", AtomPropertyType.Generic);
                yield return new AtomPropertyDef("HostOverrideScrollSize", AtomPropertyType.Generic);
                yield return new AtomPropertyDef("Scrollable", AtomPropertyType.Generic);
                yield return new AtomPropertyDef("SwipeStyle", AtomPropertyType.Generic);
                yield return new AtomPropertyDef("ScrollVisibility", AtomPropertyType.Generic);
                yield return new AtomPropertyDef("SyncLoad", AtomPropertyType.Generic);
            }
        }

        
        #endregion /Atom-related virtual member functions

        public override int GridRows
        {
            get { return base.GridRows; }
            // Setting either grid dimension flags a pending re-layout for OnUpdateLayout, because
            // the folder template's cell depends on GridColumns.
            set 
            { 
                _gridChange = true;
                base.GridRows = value;
            }
        }
        public override int GridColumns
        {
            get { return base.GridColumns; }
            set 
            { 
                _gridChange = true;
                base.GridColumns = value;
            }
        }
        public override void OnActivate(bool bActivate)
        {
            base.OnActivate(bActivate);
        }
        /// <summary>
        /// Returns false for every child and type; the templates are placed by LayoutForMode
        /// through InsertAtPos instead.
        /// </summary>
        protected override bool CanAddChild(Atom child, System.Type type)
        {
            return false;
        }
        public FillOrder FillOrder
        {
            get { return _fillOrder; }
            // Re-layout happens only when the value actually changes; assigning the current value
            // does nothing.
            set
            {
                if (_fillOrder != value)
                {
                    _fillOrder = value;
                    LayoutForMode();
                }
            }
        }
        public FolderOrder FolderOrder
        {
            get { return _folderOrder; }
            set
            {
                if (_folderOrder != value)
                {
                    _folderOrder = value;
                    LayoutForMode();
                }
            }
        }
        public bool ShowFolders
        {
            get { return _showFolders; }
            // Both templates are taken out before LayoutForMode reinserts the result template and,
            // if folders are now shown, the folder template. Outside design mode, nothing puts
            // them back.
            set
            {
                if (_showFolders != value)
                {
                    _showFolders = value;

                    /* have to do this stuff explicitly because calling remove or insert will cause On_SetParent to be called with
                     * the result that the children will be reparented to the search button panel
                    */
                    RemoveChild(_tmplBtns[0]);
                    RemoveChild(_tmplBtns[1]);
                    /* Play out the insertion */
                    LayoutForMode();
                }
            }
        }

        /// <summary>
        /// Unlike the other settings, changing SyncLoad or SearchSource triggers no re-layout.
        /// </summary>
        public bool SyncLoad
        {
            get { return _syncLoad; }
            set { _syncLoad = value; }
        }

        public string SearchSource
        {
            get { return _source; }
            set { _source = value; }
        }

        #region System interaction

        /// <summary>
        /// The templates have Movable only while the base layout runs. The grid-change flag is
        /// cleared before LayoutForMode is called, so a layout pass that runs during that call
        /// finds it false and does not repeat the work.
        /// </summary>
        protected override void OnUpdateLayout()
        {
            EnableTemplateMove(true);

            base.OnUpdateLayout();
            EnableTemplateMove(false);
            if (_gridChange)
            {
                _gridChange = false;
                LayoutForMode();
            }
        }
        #endregion /System interaction
        #region Parent / Child functions
        /// <summary>
        /// After reparenting in design mode, the templates are placed again in their grid cells.
        /// </summary>
        protected override void OnSetParent()
        {
            base.OnSetParent();
            if (Mode == ApplicationMode.Design)
            {
                LayoutForMode();
            }
        }
        /// <summary>
        /// A source that is not a ThorSearchBox returns early, before base.CopyOrClone, so nothing
        /// at all is copied. The templates are copied into this box's existing instances rather
        /// than shared, and _gridChange is not carried over.
        /// </summary>
        protected override void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy)
        {
            var source = sourceAtom as ThorSearchBox;
            if (source is null)
            {
                return;
            }
            _showFolders = source._showFolders;
            _scrollOrientation = source._scrollOrientation;
            _fillOrder = source._fillOrder;
            _folderOrder = source._folderOrder;
            _source = source._source;

            /* Copy templates */
            _tmplBtns[0].Copy(source._tmplBtns[0]);
            _tmplBtns[1].Copy(source._tmplBtns[1]);
            _syncLoad = source._syncLoad;
            base.CopyOrClone(sourceAtom, isCopy, fullCopy);
        }


        #endregion /Parent / Child functions

        /* Search execution */
        private bool ExecuteSearchQuery()
        {

            return false;
        }

        /// <summary>
        /// In design mode, the result template goes to cell (0,0). With folders shown, the folder
        /// template goes to (1,0) when there is more than one column, otherwise to (0,1); for
        /// example, GridColumns 1 puts it under the result template. Use mode calls
        /// ExecuteSearchQuery and ignores its result, and any other mode does nothing.
        /// </summary>
        private void LayoutForMode()
        {
            if (Mode == ApplicationMode.Design)
            {
                AtomInsertPos pos = new AtomInsertPos(0, 0);
                InsertAtPos(_tmplBtns[0], pos, null);

                if (_showFolders)
                {
                    if (GridColumns > 1)
                    {
                        pos.X = 1;
                    }
                    else
                    {
                        pos.X = 0;
                        pos.Y = 1;
                    }
                    InsertAtPos(_tmplBtns[1], pos, null);
                }
            }
            else if (Mode == ApplicationMode.Use)
            {
                ExecuteSearchQuery();
            }
        }
        /// <summary>
        /// Adds or removes Movable on both templates together; OnUpdateLayout calls it with true
        /// before the base layout and with false after it.
        /// </summary>
        private void EnableTemplateMove(bool enable)
        {
            if (enable)
            {
                _tmplBtns[0].AddCapabilities(Capability.Movable);
                _tmplBtns[1].AddCapabilities(Capability.Movable);
            }
            else
            {
                _tmplBtns[0].RemoveCapabilities(Capability.Movable);
                _tmplBtns[1].RemoveCapabilities(Capability.Movable);
            }
        }

    }
}
