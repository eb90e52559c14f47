/*
 * Represents one page of content that can be edited, shown full-screen or as a popup, and stored
 * either as a record in the project (MpsPage) or as a standalone XML page file. _pageLocation
 * decides which of those routes Save() and Reload() take, and the static factory methods are what
 * set it: OpenPage and AddPage set ProjectManager, SaveAsFile sets File, and everything else
 * leaves Unknown. The effective theme comes from _overrideThemeId first, then the record's theme,
 * then the default. A dialog runs as ShowDialog → ShowPopup → a TaskCompletionSource that is
 * completed by a ModalEnded handler or canceled by Dispose. CloseImpl records the DialogReturn
 * before disposing the page. PageListItem bundles a page with its modal flag, previous focus and
 * placement.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.XPath;
using AtlasCore.Base.RubiconRefactorInterfaces;
using Common.NetStandard.RubiconInterface;
using DataManager;
using PelteMex.AppManager;
using PelteMex.AseCore;
using PelteMex.AseCore.Engine;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.LWData;
using PelteMex.Themes;
using ProjectSys;

namespace PelteMex.Atom
{
    public class Page : AtomOpen
    {
        #region Constants
        /// <summary>
        /// Element name that Save(XmlWriter) writes and that Load selects inside a "popup" or
        /// "dynamicPage" wrapper element.
        /// </summary>
        public static string XmlNode_Object = "page";

        /// <summary>
        /// Alpha 192 of 255 makes the overlay about 75% opaque; the parameterless ShowDialog uses
        /// this colour.
        /// </summary>
        public static Color DefaultPopupOverlayColor { get; } = Color.FromArgb(192, 0x20, 0x2e, 0x39);
        #endregion


        #region Data members
        /// <summary>
        /// Chooses the storage route for Save() and Reload(). Init resets it to Unknown, and while
        /// it is Unknown both of those methods do nothing.
        /// </summary>
        PageLocation _pageLocation;


        /// <summary>
        /// Written as the "version" attribute of the page element on every save.
        /// </summary>
        readonly string _currentVersion = "1.0";

        protected const int _pageLabelMargin = 5;//In DPU

        /// <summary>
        /// Set by ShowPopup and never cleared in this class. CloseImpl uses it to decide whether to
        /// remove the page from the main window's popups and to default the result to Cancel.
        /// </summary>
        bool _openAsPopup = false;

        // The _dialogReturn is used to report that this Page object has closed and provides a mechanism
        // to report a DialogReturn result outside of the ShowDialog flow. OnClosed can be called without
        // ShowDialog being called, and _modalTcs.TrySetResult gets skipped if ShowDialog wasn't used. This
        // field is used by Close(DialogReturn) to report the closing action for non-ShowDialog cases.
        DialogReturn _dialogReturn;

        /// <summary>
        /// Both constructors give the page a fresh unnamed record, and Dispose sets it to null.
        /// After disposal, PageId returns -1, Name falls back to _name and Properties returns null.
        /// </summary>
        ProjectSys.MpsPage _pageRec;

        /// <summary>
        /// Set by SaveAsFile, by NewPage for the File location, and by a full CopyOrClone. It is
        /// only read when the location is File.
        /// </summary>
        string _fileName;

        /// <summary>Element that may wrap a page element, as the popup element does.</summary>
        const string keyDynamicWrapper = "dynamicPage";


        /// <summary>
        /// Guid.Empty means the page has no theme of its own. Save writes it as the "themeID"
        /// element, and Load sets it back to Empty when that element is missing or does not parse
        /// as a GUID.
        /// </summary>
        Guid _overrideThemeId = Guid.Empty;

        /// <summary>
        /// Only non-null while a ShowDialog call is waiting. The ModalEnded handler completes it
        /// and nulls it, or Dispose cancels it, whichever runs first.
        /// </summary>
        TaskCompletionSource<DialogReturn>? _modalTcs;
        /// <summary>
        /// Set once by Dispose. The ShowDialog handler checks it so it does not touch a page that
        /// has already been torn down.
        /// </summary>
        bool _disposed;
        #endregion

        #region Static methods
        /// <summary>
        /// Reads page metadata straight from the project record with the given id, without
        /// constructing a Page.
        /// </summary>
        public static PageMetaInfo LoadPageProperties(MainWindow mainWindow, int pageId)
        {
            return PageMetaInfo.Load(mainWindow.ProjectContext.GetPage(pageId));
        }
        #endregion

        #region Properties
        public MpsPage PageRecord { get { return _pageRec; } }

        public override string XmlNode_ObjectProp { get { return XmlNode_Object; } }

        public override string FriendlyObjectName { get { return "Page"; } }

        public override ScriptEventType SupportedEventTypes
        {
            get
            {
                // Every page supports PageOpen and PageClose. Power users additionally get Design,
                // Reconfigure and Localize, and target pages get the six Target flags. A
                // non-target page viewed by a non-power user therefore supports just the two page
                // events.
                ScriptEventType ret = ScriptEventType.PageOpen | ScriptEventType.PageClose;

                if (LWDataManager.IsPowerUser)
                {
                    ret |= ScriptEventType.Design | ScriptEventType.Reconfigure;
                    ret |= ScriptEventType.Localize;
                }

                // These are here to allow consistent pages to be targets without
                // being either Grids and TargetGrids. They aren't used by the
                // client code of Pages, however.
                if (_isTarget)
                {
                    ret |= ScriptEventType.TargetStart | 
                           ScriptEventType.TargetEnter | 
                           ScriptEventType.TargetLeave |
                           ScriptEventType.TargetAdd |
                           ScriptEventType.TargetRemove | 
                           ScriptEventType.TargetCancel;
                }

                return ret;
            }
        }


        /// <summary>
        /// Returns the name the user sees for this page.  The internal name is kept in the ProjectID
        /// </summary>
        public override string Name
        {
            get
            {
                // The record's name takes precedence over _name. The setter goes through Rename,
                // so a rename that the record rejects, or a page without a record, leaves the
                // visible name unchanged.
                if (_pageRec != null && _pageRec.Name != null)
                    return _pageRec.Name;
                return _name;
            }
            set { Rename(value); }
        }


        public override Rectangle OcclusionRect
        {
            get
            {
                // Shifts ClientRect by the page position. For example, Position (100,50) with
                // ClientRect (5,5,200,100) gives (105,55,200,100).
                var r = ClientRect;
                return new Rectangle(Position.X + r.X, Position.Y + r.Y, r.Width, r.Height);
            }
        }

        public virtual string DefaultName
        {
            // Used by SaveAsPage and AddPage when no name is given.
            get { return "New Page"; }
        }

        public int PageId
        {
            // -1 whenever there is no record, for example after Dispose.
            get { return (_pageRec != null ? _pageRec.RecordID : -1); }
        }

        public PageLocation Location
        {
            get { return _pageLocation; }
        }

        public string FileName
        {
            get { return _fileName; }
        }

        public bool OpenAsPopup
        {
            get { return _openAsPopup; }
        }

        public DialogReturn DialogReturn
        {
            get { return _dialogReturn; }
            protected set { _dialogReturn = value; }
        }

        public override string PropertySymbol
        {
            get 
            {
                // Null when the page has no background image.
                return _bkgImage == null ? null : _bkgImage.GetSymbolId(AtomImageType.Normal); 
            }

            set 
            {
                // Replaces any existing background image with a new one built from the given
                // symbol id and the main window's media manager.
                _bkgImage = new AtomImage(value, this.MainWindow.MediaManager);
            }
        }

        public ProjectSys.ContentPropertyList Properties
        {
            get
            {
                // Null without a record. Load and Save only read or write these properties as an
                // XML element when the location is File.
                return _pageRec != null ? _pageRec.Properties : null;
            }
        }

        /// <summary>
        /// Cleared at the start of Save() and at the end of Reload(). A full CopyOrClone copies it.
        /// </summary>
        public bool IsDirty { get; set; }

        public bool AlwaysSave { get; set; }

        public virtual bool UseCaching { get { return true; } }

        public Video VideoBox
        {
            // Returns the first Video child found by ChildFind, or null when there is none.
            get { return ChildFind(null, typeof(Video)) as Video; }
        }

        public override IEnumerable<AtomPropertyDef> GetPropertyEnumerator()
        {
            // Yields the editable properties in a fixed order. Data binding and the scroll/swipe
            // overrides appear only for power users, and the group properties are inserted between
            // the border and client-margin entries.
            yield return new AtomPropertyDef("BkgImage", AtomPropertyType.BkgImage);
            yield return new AtomPropertyDef("BkgImageWrap", AtomPropertyType.BkgImageWrap);
            yield return new AtomPropertyDef("Events", AtomPropertyType.Events);
            yield return new AtomPropertyDef("BgColor", AtomPropertyType.BgColor);
            yield return new AtomPropertyDef("BgGradient", AtomPropertyType.BgGradient);
            yield return new AtomPropertyDef("BgGradientColor", AtomPropertyType.BgGradientColor);
            yield return new AtomPropertyDef("BorderColor", AtomPropertyType.BorderColor);
            yield return new AtomPropertyDef("BorderWidth", AtomPropertyType.BorderWidth);
            yield return new AtomPropertyDef("BorderStyle", AtomPropertyType.BorderStyle);

            if (LWDataManager.IsPowerUser)
                yield return new AtomPropertyDef(XmlNode_DataBinding, AtomPropertyType.Generic);

            foreach (AtomPropertyDef prop in GetGroupProps())
                yield return prop;

            yield return new AtomPropertyDef(XmlNode_ClientMargin, AtomPropertyType.ClientMargin);
            if (LWDataManager.IsPowerUser)
            {
                yield return new AtomPropertyDef("HostOverrideSwipeStyle", AtomPropertyType.Generic);
                yield return new AtomPropertyDef("HostOverrideScrollVisibility", AtomPropertyType.Generic);
                yield return new AtomPropertyDef("HostOverrideScrollSize", AtomPropertyType.Generic);
                yield return new AtomPropertyDef("Scrollable", AtomPropertyType.Generic);
                yield return new AtomPropertyDef("SwipeStyle", AtomPropertyType.Generic);
                yield return new AtomPropertyDef("ScrollVisibility", AtomPropertyType.Generic);
            }
        }

        public override ThemeClassType ClassType { get { return ThemeClassType.Window; } }
        #endregion

        void Init()
        {
            // Until a factory method or SaveAsFile changes this, Save() returns false and Reload()
            // returns without reloading.
            _pageLocation = PageLocation.Unknown;
            _targetScanType = AtomTargetScanType.Disable;

            // Every page can be edited, modified and saved, and can hold child atoms.
            Capabilities = Capability.Editable | Capability.Modifiable | Capability.AcceptChildren |
                            Capability.Saveable;
        }

        public Page(MainWindow mainWindow)
            : base(mainWindow)
        {
            // The record is created before Init so that Name, Rename and Properties have something
            // to work on straight away.
            _pageRec = new ProjectSys.MpsPage(null);

            Init();
        }

        public Page(MainWindow mainWindow, XPathNavigator node, bool bDisplay)
            : base(mainWindow)
        {
            // Load runs after Init, so _pageLocation is still Unknown at that point and Load skips
            // any "properties" element.
            _pageRec = new ProjectSys.MpsPage(null);

            Init();

            Load(node, bDisplay);
        }

        public string GetFullPath()
        {
            // Returns null when the page has no record.
            return _pageRec == null ? null : _pageRec.GetFullPathName();
        }

        public bool Rename(string newName)
        {
            // _name changes only when the record accepts the new name. Without a record the method
            // returns false and nothing changes.
            if (_pageRec != null && _pageRec.Rename(newName))
            {
                _name = newName;
                return true;
            }
            return false;
        }

        public override string GetRefPath()
        {
            // Returns an empty string without a record. Save() uses this path to clear the page's
            // branch of media references before counting them again.
            return (PageRecord == null ? "" : PageRecord.GetRefPath());
        }

        protected override void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy)
        {
            // If the source is not a Page, the method returns before base.CopyOrClone runs, so
            // nothing at all is copied.
            var page = sourceAtom as Page;
            if (page == null)
                return;

            base.CopyOrClone(sourceAtom, isCopy, fullCopy);

            // A copy shares the very same record object as the source, while a clone gets its own
            // record from NewCopyOrClone.
            if (isCopy)
            {
                _pageRec = page._pageRec;
            }
            else
            {
                _pageRec = (MpsPage)page._pageRec.NewCopyOrClone(isCopy);
            }

            _overrideThemeId = page._overrideThemeId;

            // Only a full copy also takes over the storage route, the file name and the
            // dirty/always-save flags; otherwise those keep their current values.
            if (fullCopy)
            {
                _pageLocation = page._pageLocation;
                _fileName = page._fileName;
                IsDirty = page.IsDirty;
                AlwaysSave = page.AlwaysSave;
            }
        }

        /// <summary>
        /// Reads the page from an XML document whose root is the page element. Line ends are read as Save wrote
        /// them (the reader does not normalize them), so a script's "\r\n" lines come back whole.
        /// </summary>
        public bool Load(Stream stream)
        {
            if (stream == null)
                return false;

            // DtdProcessing.Prohibit makes any DTD in the input raise an XmlException instead of
            // being processed.
            XPathNavigator root = new XPathDocument(new XmlTextReader(stream) { Normalization = false, DtdProcessing = DtdProcessing.Prohibit }).CreateNavigator();
            if (!root.MoveToFirstChild())
                return false;
            // Skips leading non-element nodes, such as the XML declaration, comments or
            // whitespace, to reach the root element. The method returns false if no element is
            // found.
            while (root.NodeType != XPathNodeType.Element && root.MoveToNext())
            {
            }
            return root.NodeType == XPathNodeType.Element && Load(root, true);
        }

        /// <summary>Reads the page from a page file.</summary>
        public bool Load(string fileName)
        {
            // A missing or empty path returns false rather than throwing. The stream is disposed
            // once Load(Stream) returns.
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                return false;

            using FileStream stream = File.OpenRead(fileName);
            return Load(stream);
        }

        /// <summary>
        /// Writes the page as an XML document whose root is the page element; line ends in text and CDATA (a
        /// script's "\r\n") are written as they are, a "\r" in text as a character reference.
        /// </summary>
        public bool Save(Stream stream)
        {
            if (stream == null)
                return false;

            // UTF-8 without a byte-order mark. CloseOutput = false leaves the caller's stream open
            // after the writer is disposed.
            XmlWriterSettings settings = new XmlWriterSettings { Indent = true, Encoding = new System.Text.UTF8Encoding(false), CloseOutput = false, NewLineHandling = NewLineHandling.Entitize };
            using (XmlWriter writer = XmlWriter.Create(stream, settings))
            {
                writer.WriteStartDocument();
                Save(writer);
                writer.WriteEndDocument();
            }
            // Returns true whenever the stream is non-null; write failures surface as exceptions,
            // not as false.
            return true;
        }

        /// <summary>Writes the page to a page file; with createNew an existing file is not replaced.</summary>
        public bool Save(string fileName, bool createNew = false)
        {
            // With createNew set, an existing file makes the call return false. Otherwise
            // FileMode.Create truncates and replaces the file.
            if (string.IsNullOrEmpty(fileName) || (createNew && File.Exists(fileName)))
                return false;

            using FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write);
            return Save(stream);
        }

        public sealed override bool Load(XPathNavigator node, bool bDisplay)
        {
            string themeGuid = null;

            // Popup and dynamic-page documents wrap the page element, so loading descends into the
            // inner "page" element first.
            if (string.Equals(node.Name, "popup", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(node.Name, keyDynamicWrapper, StringComparison.OrdinalIgnoreCase))
                node = node.SelectSingleNode(XmlNode_Object);

            SymbolReference bkgImgSymRef = null;

            // Child elements are handled in document order. Both "symRef" and "backgroundSymbol"
            // set bkgImgSymRef, so whichever comes later wins.
            XPathNodeIterator iter = node.SelectChildren(XPathNodeType.Element);
            while (iter.MoveNext())
            {
                if (string.Equals(iter.Current.Name, "stretchbackgroundimg", StringComparison.OrdinalIgnoreCase))
                    XmlConvert.ToBoolean(iter.Current.GetAttribute(XmlAttr_Value, String.Empty));
                else if (string.Equals(iter.Current.Name, "symRef", StringComparison.OrdinalIgnoreCase))
                    bkgImgSymRef = new SymbolReference(iter.Current, this.MainWindow.MediaManager);
                else if (Location == PageLocation.File && string.Equals(iter.Current.Name, "properties", StringComparison.OrdinalIgnoreCase))
                    Properties.Load(iter.Current);
                else if (string.Equals(iter.Current.Name, base.XmlNode_ObjectProp, StringComparison.OrdinalIgnoreCase))
                    base.Load(iter.Current, bDisplay);
                else if (string.Equals(iter.Current.Name, "themeID", StringComparison.OrdinalIgnoreCase))
                    themeGuid = iter.Current.GetAttribute(XmlAttr_Value, String.Empty);
                else if (string.Equals(iter.Current.Name, "backgroundSymbol", StringComparison.OrdinalIgnoreCase))
                    bkgImgSymRef = new SymbolReference(iter.Current.GetAttribute(XmlAttr_Value, String.Empty), 0, this.MainWindow.MediaManager);
            }

            // A background image read from either element is always set to stretch.
            if (bkgImgSymRef != null)
            {
                _bkgImage = new AtomImage();
                _bkgImage.SetSymbolRef(AtomImageType.Normal, bkgImgSymRef);
                _bkgImage.ImageWrap = AtomImageWrap.Stretch;
            }

            // An empty, missing or malformed themeID leaves the page without an override, so
            // GetTheme falls back to the record's theme or the default.
            _overrideThemeId = !string.IsNullOrEmpty(themeGuid) && Guid.TryParse(themeGuid, out Guid g) ? g : Guid.Empty;
            // Assigning LiveTheme sets base.Theme only; the override id just parsed is what
            // persists on the next save.
            LiveTheme = GetTheme();

            ParentSubClassIdChanged();

            return true;
        }

        /// <summary>
        /// Writes a "page" element containing the version and name attributes, the optional
        /// properties element, "themeID" and the base atom content. Load reads this same layout
        /// back.
        /// </summary>
        public override void Save(XmlWriter writer)
        {
            writer.WriteStartElement(XmlNode_Object);
            writer.WriteAttributeString("version", _currentVersion);
            writer.WriteAttributeString(XmlNode_Name, Name);

            if (Properties != null)
            {
                // Update modified data.
                Properties[ContentPropertyList.Type.ModifiedAt] = DateTime.Now.ToString();
                Properties[ContentPropertyList.Type.ModifiedBy] = UserIdentity.GetName();
                if (AppMngr != null)
                    Properties[ContentPropertyList.Type.ModifiedWith] = AppMngr.HostProduct.ToString();
            }

            // Only file pages write the properties element, matching Load, which only reads it for
            // file pages.
            if (Properties != null && Location == PageLocation.File)
                Properties.Save(writer);

            // Always written, even when the page has no override; Load parses it back into
            // _overrideThemeId.
            WriteXmlValue(writer, "themeID", _overrideThemeId.ToString());

            // force Atom to write all of its nodes, not just the dirty ones
            bool oldEnabled = _enabled;
            _enabled = true;
            base.Save(writer);
            // The previous enabled state is restored so that saving does not change the page's
            // enabled flag.
            _enabled = oldEnabled;

            writer.WriteEndElement();
        }

        /// <summary>
        /// Assigns a theme to this page. To remove any assignment, set to the null reference.
        /// See the LiveTheme property for a description of the effective theme for a page.
        /// </summary>
        public override ITheme Theme
        {
            get { return LiveTheme; }
            // Setting null clears the override and falls back to the record or default theme. A
            // non-null theme stores its UniqueID so that the next Save writes it.
            set
            {
                ITheme theme = null;
                if (value == null)
                {
                    _overrideThemeId = Guid.Empty;
                    theme = GetTheme();
                }
                else
                {
                    theme = value;
                    _overrideThemeId = theme.UniqueID;
                }

                LiveTheme = theme;
            }
        }

        /// <summary>
        /// This property describes the theme that is used for this page at runtime.
        /// If the Page has a theme assigned to it that is used at runtime.
        /// If the Page has no theme assigned to it then the theme which is assigned to the project will be returned and if that is empty,
        /// the first theme will be returned.
        /// </summary>
        public ITheme LiveTheme
        {
            get
            {
                // While a property helper exists, its theme is what the page is actually using.
                // Otherwise the theme is resolved fresh through GetTheme.
                if (_propHelper != null)
                    return _propHelper.Theme;

                return GetTheme();
            }
            // The setter does not touch _overrideThemeId, so a theme set here is not persisted by
            // Save.
            set { base.Theme = value; }
        }

        protected override void OnUpdateLayout()
        {
            base.OnUpdateLayout();
            // Repaints the page after every layout update.
            Invalidate();
        }

        /// <summary>
        /// Public close action. Use when you don't have a DialogReturn for the action. DialogReturn will default to DialogReturn.Cancel
        /// </summary>
        /// <remarks>If this page is being shown with the ShowDialog method, another method of closing should be used instead. Please
        /// see the SystemClose method or the Close(DialogReturn) overload.</remarks>
        public virtual void Close()
        {
            CloseImpl();
        }

        private void CloseImpl(DialogReturn? dialogResult = null)
        {
            // For a non-popup page, _dialogReturn changes only when a result is supplied. For a
            // popup, a missing result becomes Cancel before the page is removed from the main
            // window.
            if (dialogResult != null)
            {
                _dialogReturn = dialogResult.Value;
            }

            if (_openAsPopup)
            {
                _dialogReturn = dialogResult ?? DialogReturn.Cancel;
                _mainWindow.PopupRemove(this);
            }

            // Closing always disposes the page, which also drops its record. A closed page cannot
            // be saved or reloaded afterwards.
            Dispose(true);
        }

        public MessageWindow FindMessageWindow()
        {
            // Returns the first MessageWindow child found by ChildFind, or null.
            return ChildFind(null, typeof(MessageWindow), false) as MessageWindow;
        }

        public override void OnDragEnter(DragEventArgs e)
        {
            IDataObjectHelper data = e.Data;
            // Only drags that carry an image are accepted, and they are accepted as a copy.
            e.Effect = (data.HasImage()) ? DragDropEffects.Copy : DragDropEffects.None;
        }

        public override void OnDragDrop(DragEventArgs e)
        {
            // The pre-edit notification is sent before the data is checked. If the data yields no
            // symbol reference, nothing is added.
            MainWindowHost.OnPrePageEdit(this, "Drag & Drop");

            SymbolReference symRef = e.Data.ToSymbolRef(this.MainWindow.MediaManager);
            if (symRef == null)
                return;

            // The symbol is first created over the whole client area. Its bounding box is then
            // replaced with a rectangle centred on the drop point.
            SmartSym sym = new SmartSym(_mainWindow, this.ClientRect, symRef, null, SmartSymLayout.SymbolOnly, null);

            Rectangle rect = NewSymbolRect(e.X, e.Y, symRef);
            sym.BoundingBox = rect;
            // The default name is the translated friendly object name of the new symbol.
            sym.Name = TranslationService.Instance.Translate(new TranslatableString("editor.friendlyObjectName." + sym.FriendlyObjectName, sym.FriendlyObjectName));
            sym.ValidateName();
            this.AddChild(sym);
            this.Invalidate();

            MainWindowHost.OnPostPageEdit(this, "Drag & Drop");
        }

        private Rectangle NewSymbolRect(int x, int y, SymbolReference symbolRef)
        {
            Rectangle pageRect = this.ClientRect;

            // Limits the symbol to three quarters of the client width and height. With an 800x600
            // client area, the limits passed to AspectRect are 600x450.
            int maxSize = pageRect.Width * 3 / 4;
            int maxHeight = pageRect.Height * 3 / 4;
            int width = symbolRef.NativeWidth;
            int height = symbolRef.NativeHeight;
            Rectangle symbolRect = PelteMex.Core.Common.AspectRect(width, height, maxSize, maxHeight,
                                                     HorizontalJust.Left, VerticalJust.Top, false);
            // Centres the rectangle on the drop point. A 300x200 result dropped at (400,300) is
            // placed at (250,200).
            symbolRect.X = x - symbolRect.Width / 2;
            symbolRect.Y = y - symbolRect.Height / 2;
            return symbolRect;
        }

        public bool Save()
        {
            // Cleared before the location is checked, so even a page with an Unknown location is
            // no longer marked dirty after this call.
            IsDirty = false;

            switch (_pageLocation)
            {
                case PageLocation.Unknown:
                    return false;

                case PageLocation.ProjectManager:
                    // A project page without a record is treated as a broken state and throws.
                    if (_pageRec == null)
                        throw new InvalidOperationException("Page.Save: Missing _pageRec.");

                    _pageRec.SavePage(this);
                    _pageRec.SaveThumbnail(ThumbnailGeneratorFactory.Create().GenerateThumbnail(this, true));

                    // After the page is saved, its media references are rebuilt: the old branch is
                    // removed, the page counts its references again, and the UI is told the page
                    // was updated only when the commit reports added references.
                    if (_mainWindow is MainWindow mw && mw.ProjectContext is MpsContext pc && pc.MediaManager is MpsMediaCacheManager media)
                    {  // Refresh the references for this page...
                        media.RemoveReferenceBranch(this.GetRefPath());
                        this.IncrementReferences(_mainWindow.ProjectContext);

                        if (media.CommitReferences(out var res) && (res & MpsMediaCacheManager.CommitResult.Added) != 0)
                            _mainWindow.AppMngr.AppUI.PageUpdated(_pageRec.RecordID, true);
                    }

                    break;

                case PageLocation.File:
                    // Overwrites the page's file, because createNew is false.
                    return Save(FileName, false);
            }

            return false;
        }

        public void Revert()
        {
            // Reverting is the same as reloading from storage.
            Reload();
        }

        /// <summary>
        /// Resets the page to its defaults.
        /// </summary>
        /// <returns></returns>
        public bool Reset(bool resetSavedVars)
        {
            // Variables are reset only for a record that has some. resetSavedVars is passed on to
            // decide whether saved variables are reset too.
            if (_pageRec != null && _pageRec.HasVariables)
            {
                _pageRec.ResetVariables(resetSavedVars);
            }

            this.Reload();

            // In Use mode, the page is activated again and its PageOpen event is raised with the
            // page as ThisObject, as happens when a page is first opened.
            if (_mainWindow.MainWindowHost.Mode == ApplicationMode.Use)
            {
                this.OnActivate(true);
                //Tell the page to run its static event to start things off.
                this.HandleEvent(ScriptEventType.PageOpen, new EventObjectSetting[]
                                    { new EventObjectSetting(EventObjectType.ThisObject, this) }, true);
            }

            return true;
        }

        public void Reload()
        {
            _mainWindow.OnBeforePageReload(this);

            // All execution in the project context is stopped before the location is checked, so
            // even a page with an Unknown location stops it. That case then returns without the
            // after-reload notification.
            _mainWindow.ProjectContext.StopAll();

            switch (Location)
            {
                case PageLocation.Unknown:
                    return;

                case PageLocation.ProjectManager:
                    // The existing children are removed first so that the loaded children replace
                    // them instead of being added alongside.
                    RemoveChildren(true);
                    _pageRec.LoadPage(this);
                    break;

                case PageLocation.File:
                    RemoveChildren(true);
                    // Failing to read the file throws instead of leaving the page half loaded.
                    if (!Load(FileName))
                        throw new InvalidOperationException("Failed to reload " + FileName);
                    break;

                default:
                    throw new System.ArgumentOutOfRangeException("Unexpected Location" + Location.ToString());
            }

            IsDirty = false;

            _mainWindow.OnAfterPageReload(this);

            // Runs after the after-reload notification, with the new children in place.
            OnSetParent();
        }

        private void FinalizeLoad()
        {
            // When the unique-id check returns true, the page is saved straight away. For a page
            // whose location is still Unknown, that save only clears IsDirty.
            if (RecursiveValidateUniqueId())
                Save();
        }

        public virtual bool ShowPopup(bool bModal, Color overlayColor, Point offset, HorizontalJust hJust, VerticalJust vJust)
        {
            // The page stays marked as a popup even if the main window refuses to add it. The
            // return value reports whether it was added.
            _openAsPopup = true;
            PositionPageInMainWindow(offset, hJust, vJust);
            return _mainWindow.InternalPopupAdd(this, bModal, overlayColor, offset, hJust, vJust);
        }

        public virtual void PositionPageInMainWindow(Point offset, HorizontalJust hJust, VerticalJust vJust)
        {
            // The popup takes the current page's scale, so its size and offset are measured in the
            // same units.
            this.Scale = _mainWindow.CurrentPage.Scale;
            this.Position = JustifyInCurrentPage(offset, hJust, vJust);
        }

        protected Point JustifyInCurrentPage(Point offset, HorizontalJust hJust, VerticalJust vJust)
        {
            // Get the size of this page in screen coordinates
            Rectangle outerRectangle = new Rectangle(0, 0, Size.Width, Size.Height);
            // Converts the popup's own size into screen coordinates, using the current page's
            // transform.
            _mainWindow.CurrentPage.ClientToScreen(ref outerRectangle);

            // Get the size of provided offset in screen coordinates
            Rectangle inverseOffsetRectangle = new Rectangle(0, 0, offset.X, offset.Y);
            _mainWindow.CurrentPage.ClientToScreen(ref inverseOffsetRectangle);
            // The offset is converted as a rectangle size, and then the sign of each original
            // component is applied to the converted width and height.
            Point vOffset = new Point(inverseOffsetRectangle.Width * Math.Sign(offset.X), inverseOffsetRectangle.Height * Math.Sign(offset.Y));

            // The popup rectangle is justified inside the current page's screen rectangle, and its
            // resulting location becomes the popup position.
            Rectangle innerRectangle = _mainWindow.CurrentPage.ScreenRect;
            PelteMex.Core.Common.JustifyRect(vOffset, hJust, vJust, innerRectangle, ref outerRectangle);

            return outerRectangle.Location;
        }

        public void Close(DialogReturn rtrn)
        {
            CloseImpl(rtrn);
        }

        /// <summary>
        /// Closes with DialogReturn.SystemClose, which a waiting ShowDialog receives as its result.
        /// </summary>
        public void SystemClose()
        {
            CloseImpl(DialogReturn.SystemClose);
        }

        public Task<DialogReturn> ShowDialog()
        {
            // Shows the dialog centred with no offset, over the default overlay colour.
            return ShowDialog(DefaultPopupOverlayColor);
        }

        public Task<DialogReturn> ShowDialog(Color overlayColor)
        {
            return ShowDialog(overlayColor, Point.Empty, HorizontalJust.Center, VerticalJust.Center);
        }

        public Task<DialogReturn> ShowDialog(Color overlayColor, Point point, HorizontalJust horizontalJust, VerticalJust verticalJust)
        {
            // Any script context that is currently running is put into a waiting state while the
            // dialog is open, and restored when it ends.
            AseContext? prevContext = _mainWindow.ProjectContext.CurExecContext;
            if (prevContext != null)
                prevContext.StartWait();

            ShowPopup(true, overlayColor, point, horizontalJust, verticalJust);

            // Created after the popup has been shown. Each ShowDialog call replaces any earlier
            // completion source.
            _modalTcs = new TaskCompletionSource<DialogReturn>();

            void Handler(Atom atom)
            {
                // ModalEnded is raised for any atom, so the handler ignores every atom other than
                // this page.
                if (ReferenceEquals(atom, this))
                {
                    // handle the case that Dispose was called...
                    if (_disposed)
                        return;

                    if (prevContext != null)
                    {
                        _mainWindow.ProjectContext.CurExecContext = prevContext;
                        prevContext.EndWait();
                    }

                    // The handler unsubscribes itself and then completes the task with whatever
                    // _dialogReturn holds, so Close(rtrn) and SystemClose decide the awaited
                    // result.
                    ModalEnded -= Handler;
                    _modalTcs!.TrySetResult(_dialogReturn);
                    _modalTcs = null;
                }
            }

            // If Dispose runs before ModalEnded is raised for this page, the task is canceled
            // instead, and awaiting it throws TaskCanceledException.
            ModalEnded += Handler;

            return _modalTcs.Task;
        }

        public bool IsBelowModal()
        {
            // Walks the modal stack in enumeration order until it reaches this page and reports
            // whether any earlier entry is a modal Page. If the page is not on the stack, every
            // entry is checked. For a stack of [modal A, this page], the result is true.
            return this.MainWindow.ModalStack
                .TakeWhile(i => i.Atom != this)
                .Any(i => (i.Atom as Page)?.Modal ?? false);
        }

        /// <summary>
        /// Gets a live theme for the page.
        /// If the page is assigned to a theme it will choose that theme, if the page is not assigned to a theme 
        /// it will default to the <see cref="Project.ProjectTheme"/>. If the <see cref="Project.ProjectTheme"/> 
        /// is not set, it will use the first theme in the theme collection
        /// </summary>
        /// <returns></returns>
        private ITheme GetTheme()
        {
            // Returns null when there is no application manager to supply themes.
            if (AppMngr == null)
                return null;

            if (_overrideThemeId != Guid.Empty)
            {
                return AppMngr.Themes.GetThemeOrDefault(_overrideThemeId);
            }

            if (_pageRec == null)
                return AppMngr.Themes.Default;

            // A page without its own theme uses the theme id stored on its record, resolved
            // through GetThemeOrDefault.
            return AppMngr.Themes.GetThemeOrDefault(_pageRec.GetThemeGuid());
        }

        protected override void Dispose(bool disposing)
        {
            // The base class is disposed first. Canceling the pending dialog happens only on the
            // first call and only when disposing.
            base.Dispose(disposing);

            if (!_disposed)
            {
                if (disposing)
                    _modalTcs?.TrySetCanceled();

                _disposed = true;
            }

            // The record reference is dropped on every call, including repeated ones.
            _pageRec = null;
        }

        #region Factory methods
        public static void IncrementReferences(MainWindow mainWnd, MpsPage pageRec, bool regenThumbnail)
        {
            // The page is opened from the record only so its references can be counted. It is
            // given the main window as parent for that work, then the parent is cleared and the
            // page disposed.
            if (mainWnd == null || pageRec == null) return;
            Page page = OpenPage(mainWnd, pageRec);

            if (page == null) return;

            page.Parent = mainWnd;
            page.IncrementReferences(mainWnd.ProjectContext);

            if (regenThumbnail)
                pageRec.SaveThumbnail(ThumbnailGeneratorFactory.Create().GenerateThumbnail(page, true));

            page.Parent = null;
            page.Dispose();
        }
        
        public static Page NewPage(MainWindow mainWindow, NewPageProps props, string copyFrom)
        {
            // Public overloads always start with an Unknown location and no file name. A project
            // is only involved through props.Project.
            return NewPage(mainWindow, props, PageLocation.Unknown, null, copyFrom);
        }
        public static Page NewPage(MainWindow mainWindow, NewPageProps props, Page pageToCopy)
        {
            return NewPage(mainWindow, props, PageLocation.Unknown, null, pageToCopy);
        }

        public static Page OpenPage(MainWindow mainWindow, int pageId)
        {
            ArgumentNullException.ThrowIfNull(mainWindow, nameof(mainWindow));

            // An unknown id throws NotFoundException instead of returning null.
            var pageRec = mainWindow.ProjectContext.GetPage(pageId) ?? throw new NotFoundException($"Page with id not found: {pageId}.");

            return OpenPage(mainWindow, pageRec);
        }

        public static Page OpenPage(MainWindow mainWindow, MpsPage pageRec)
        {
            ArgumentNullException.ThrowIfNull(mainWindow, nameof(mainWindow));
            ArgumentNullException.ThrowIfNull(pageRec, nameof(pageRec));

            // The record and location are set before LoadPage, so Load sees a ProjectManager page
            // and skips any properties element. FinalizeLoad may then save the page to the record.
            Page page = Factory(mainWindow);
            page._pageRec = pageRec;
            page._pageLocation = PageLocation.ProjectManager;
            pageRec.LoadPage(page);

            page.FinalizeLoad();
            return page;
        }

        public static bool SaveAsFile(Page page, string fileName, bool createNew)
        {
            // The file is written with createNew false, so an existing file is replaced. The
            // createNew argument only decides whether the page itself switches to that file
            // afterwards.
            if (page == null || !page.Save(fileName))
                return false;

            if (!createNew)
            {
                // A page leaving the project gets a new record named after the page, so it no
                // longer shares the project record.
                if (page.Location != PageLocation.File)
                    page._pageRec = new MpsPage(page.Name);
                page._fileName = fileName;
                page._pageLocation = PageLocation.File;
            }

            return true;
        }

        /// <summary>
        /// Saves a page in the project manager at the specified <see cref="MpsProject"/>.
        /// </summary>
        /// <param name="page">The page to save</param>
        /// <param name="projectID">If the project id is -1 add the page to the project manager root project.</param>
        /// <param name="overwrite">If true, a page with the name of <paramref name="newName"/> will be
        /// overwritten if it is already in the project.</param>
        /// <returns>The Page saved. Null if saving failed</returns>
        public static Page SaveAsPage(MainWindow mainWindow, Page page, string newName, int projectID, 
                                      bool overwrite)
        {
            if (mainWindow == null || page == null)
                return null;

            MpsContext projectContext = mainWindow.ProjectContext;
            // When the project context is null, a null project is passed on. AddPage then has no
            // root project to fall back to and fails, so null is returned.
            return SaveAsPage(mainWindow, page, newName, 
                              projectContext != null ? projectContext.GetProject(projectID) : null, overwrite);
        }

        /// <summary>
        /// Saves a page in the project manager at the specified <see cref="MpsProject"/>.
        /// </summary>
        /// <param name="page">The page to save</param>
        /// <param name="project">The project to save the page in. If this is null add to the project manager root project.</param>
        /// <param name="overwrite">If true, a page with the name of <paramref name="newName"/> will be
        /// overwritten if it is already in the project.</param>
        /// <returns>The Page saved. Null if saving failed</returns>
        public static Page SaveAsPage(MainWindow mainWindow, Page page, string newName, 
                                      ProjectSys.MpsProject project, bool overwrite)
        {
            if (mainWindow == null || page == null)
                return null;

            Page newPage = null;

            if (string.IsNullOrEmpty(newName))
                newName = page.DefaultName;

            // A page whose record has no parent is not in any project yet, so it is renamed and
            // added itself. Otherwise a clone with a detached record copy is added instead.
            if (page._pageRec.FirstParent == null)
            {
                page.Rename(newName);
                newPage = page;
            }
            else
            {
                // NewPageProps carries no project here, so NewPage does not add the clone; the
                // AddPage call below does.
                NewPageProps props = new NewPageProps(null, null, newName, page.Size);
                newPage = NewPage(mainWindow, props, PageLocation.ProjectManager, null, page);
                if (newPage == null)
                    return null;
            }

            if (!AddPage(mainWindow.ProjectContext, newPage, project, null, overwrite))
                return null;

            return newPage;
        }

        public void PreparePageForBoardmakerImport(string fileName)
        {
            // Gives the page a fresh record and an Unknown location, so the save that FinalizeLoad
            // might trigger only clears IsDirty. The creation properties are then stamped on the
            // new record.
            _pageRec = new ProjectSys.MpsPage(null);
            _pageLocation = PageLocation.Unknown;
            FinalizeLoad();
            SetPageCreateProps(this);
        }
        
        /// <summary>
        /// Adds a <see cref="Page"/> to a specific <see cref="MpsProject"/> in the <see cref="MpsContext"/>.
        /// </summary>
        /// <param name="context">The <see cref="MpsContext"/> the page will be assigned to.</param>
        /// <param name="page">The page to add to the project.</param>
        /// <param name="project">The page's parent <see cref="MpsProject"/> </param>
        /// <param name="overwrite">If true, a page with the name of the <pararef name="page"/> will be
        /// overwritten if it is already in the project.</param>
        /// <param name="afterRecord">The record used to insert page after. If null, adds page to the end of list.</param>
        /// <returns></returns>
        public static bool AddPage(MpsContext context, Page page, MpsProject project, 
                                   DataRecord afterRecord, bool overwrite)
        {
            // Fails for a null page, for a missing project when no context supplies a root
            // project, and for a record that already belongs to a parent.
            if (page == null)
                return false;

            if (project == null && context != null)
                project = context.RootProject;

            if (project == null)
                return false;

            if (page._pageRec.FirstParent != null)
                return false;

            if (string.IsNullOrEmpty(page.Name))
                page.Rename(page.DefaultName);

            // An existing record with the same name is removed only when overwrite is set and its
            // ObjectTypeID is 1030. In every other case it stays, and the page is still added.
            DataRecord existingPage = project.GetRecord(page.Name);
            if (existingPage != null)
            {
                if (overwrite && existingPage.ObjectTypeID == 1030)
                    project.Remove(existingPage);
            }

            // The location is set before Save below, so that Save takes the project route.
            page._pageLocation = PageLocation.ProjectManager;
            if (afterRecord != null)
                project.Insert(page._pageRec, afterRecord);
            else
                project.Add(page._pageRec);

            bool isTempParent = false;
            // A page without a parent is given the context's main window as a temporary parent for
            // the save, then the parent is cleared again.
            if (page.Parent == null && context != null)
            {
                page.Parent = context.MainWindow;
                isTempParent = true;
            }

            page.Save();

            if (isTempParent)
                page.Parent = null;

            // Returns true once the record is in the project, whatever Save returned.
            return true;
        }

        private static Page NewPage(MainWindow mainWindow, NewPageProps props, PageLocation location, 
                                    string fileName, string copyFrom)
        {
            Page page = null;

            if (!string.IsNullOrEmpty(copyFrom))
            {
                int pageId = -1;
                int pageIdTmp;
                // A numeric copyFrom is treated as a project page id. "42" opens page 42, while
                // "-1" or non-numeric text is tried as a file path instead.
                pageId = int.TryParse(copyFrom, out pageIdTmp) ? pageIdTmp : -1;
                if (pageId != -1)
                {
                    //Copy from page in the project.
                    page = OpenPage(mainWindow, pageId);
                }
                else if (System.IO.File.Exists(copyFrom))
                {
                    //Copy from template file
                    if (!FileExtensionManager.IsFileType(FileType.Template, copyFrom))
                        throw new NotImplementedException("Unexpected template file type: " + copyFrom);

                    using (MpsManager templateMgr = new MpsManager(mainWindow.AppMngr.Logger))
                    {
                        templateMgr.Open(copyFrom, FileAccess.ReadWrite, true);

                        // If the template's file version is rejected, no page is created and null
                        // is returned.
                        if (!mainWindow.AppMngr.AppUI.CheckFileVersion(templateMgr))
                            return null;

                        // The first page in the template is loaded while the template manager is
                        // still open; the manager is disposed afterwards.
                        MpsPage pageRec = templateMgr.FindFirstPage(true) ?? throw new InvalidDataException("No page found in template: " + copyFrom);
                        page = OpenPage(mainWindow, pageRec);
                    }
                }
                else
                {
                    throw new NotFoundException("Page or Template not found: " + copyFrom);
                }
            }

            // An empty copyFrom passes a null source, which produces a blank page.
            return NewPage(mainWindow, props, location, fileName, page);
        }

        private static Page NewPage(MainWindow mainWindow, NewPageProps props, PageLocation location, 
                                    string fileName, Page pageToCopy)
        {
            if (props == null)
                return null;

            Page newPage = null;
            if (pageToCopy != null)
            {
                // A copied page starts as a clone of the source. Its record is then copied into
                // the source's folder and removed again, leaving a record that belongs to no
                // folder.
                newPage = (Page)pageToCopy.Clone();

                if (pageToCopy.PageRecord != null)
                {
                    MpsFolder folder = pageToCopy.ProjectFolder;
                    newPage._pageRec =
                        (MpsPage) pageToCopy.PageRecord.CopyTo(folder);
                    newPage._pageRec.RemoveFrom(folder, false);
                }
            }

            if (newPage == null)
            {
                newPage = Factory(mainWindow);
                // props.Size applies only to a blank page; a copy keeps the size of its source.
                newPage.Size = props.Size;
            }

            // A target project in props forces the ProjectManager location, whatever location was
            // passed in.
            newPage._pageLocation = props.Project != null ? PageLocation.ProjectManager : location;
            if (location == PageLocation.File)
                newPage._fileName = fileName;
            newPage.Rename(props.Name);

            SetPageCreateProps(newPage);
            // Adding to the project happens last, after renaming and stamping creation properties.
            // If AddPage fails, no page is returned.
            if (props.Project != null)
            {
                if (!AddPage(mainWindow?.ProjectContext, newPage, props.Project, props.AfterRecord, false))
                    return null;
            }

            return newPage;
        }

        public static void SetPageCreateProps(Page page)
        {
            SetPageCreateProps(page.PageRecord, page.AppMngr);
        }

        public static void SetPageCreateProps(MpsPage pageRec, IAppMngr appMngr)
        {
            if (pageRec == null)
                return;
            // Target and CreatedWith are stamped only when an application manager is available.
            // CreatedAt and CreatedBy are always overwritten, with the time formatted in the
            // current culture.
            if (appMngr != null)
            {
                pageRec.Properties[ContentPropertyList.Type.Target] = appMngr.HostProduct.ToString();
                pageRec.Properties[ContentPropertyList.Type.CreatedWith] = appMngr.HostProduct.ToString();
            }

            pageRec.Properties[ContentPropertyList.Type.CreatedAt] = DateTime.Now.ToString();
            pageRec.Properties[ContentPropertyList.Type.CreatedBy] = UserIdentity.GetName();
        }

        public static Page Factory(MainWindow mainWindow)
        {
            return new Page(mainWindow);
        }
        #endregion

        #region Page list item class
        public enum PageLocation
        {
            /// <summary>
            /// Unknown: neither Save() nor Reload() will store or read anything. ProjectManager:
            /// stored in the project record. File: stored in _fileName.
            /// </summary>
            Unknown,
            ProjectManager,
            File
        }
    }

    /// <summary>
    /// Describes one page shown by the main window: whether it is modal, which atom had focus
    /// before it, and the offset and justification used to place it.
    /// </summary>
    public class PageListItem
    {
        public Page Page;
        public bool Modal;
        public Atom PrevFocus;
        public System.Drawing.Point Offset;
        public HorizontalJust HJust;
        public VerticalJust VJust;

        public PageListItem(Page page, bool modal, Atom prevFocus, System.Drawing.Point offset, 
                            HorizontalJust hJust, VerticalJust vJust)
        {
            Page = page;
            Modal = modal;
            PrevFocus = prevFocus;
            Offset = offset;
            HJust = hJust;
            VJust = vJust;
        }

        /// <summary>
        /// Defaults to a non-modal page with no previous focus, a zero offset and centred
        /// placement.
        /// </summary>
        public PageListItem(Page page, bool modal = false, Atom prevFocus = null)
            : this(page, modal, prevFocus, new Point(), HorizontalJust.Center, VerticalJust.Center)
        { }
    }
}
#endregion
