/*
 * Models a project: a folder that can hold pages, subprojects, gadgets and system folders, and
 * that also owns a set of script events. The events are saved as an XML blob after a version byte
 * in the record body and are cloned whenever a project is copied or imported. Import and Duplicate
 * copy records into this project under unique names. They then walk the whole manager tree through
 * IncrementRefs to rebuild macro, variable-store and page references, and media commits stay
 * pending until a final CommitReferences in the finally block. ImportInfo supplies the script
 * context and main window that these reference passes need, and it is disposed when each pass
 * ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.Atom.Render;
using PelteMex.AtlasCore.NetStandard.AppManager;
using PelteMex.AseCore.Engine;
using PelteMex.Core;
using DataManager;

namespace ProjectSys
{
    public class MpsProject : MpsFolder, IScriptEventOwner
    {
        /// <summary>
        /// Name of the root XML element written by Save.
        /// </summary>
        public const string XmlNode_Root = "MpsProject";

        /// <summary> The versions of the data format. </summary>
        private const byte _versionNoEvents = 1;

        /// <summary> The current version of MpsContent read/write logic. </summary>
        private const byte _currentVersion = 2;

        /// <summary>
        /// Replaced as a whole by Load, CopyOrClone and Import rather than changed in place; each
        /// constructor creates one owned by this project.
        /// </summary>
        private ScriptEvents _events;

        public override int ObjectTypeID
        {
            get { return (int)MpsObjectType.Project; }
        }

        public MpsProject()
            : this(null)
        {
            _events = new ScriptEvents(this);
        }

        public MpsProject(string name)
            : base(name)
        {
            _events = new ScriptEvents(this);
        }

        public ScriptEvents Events
        {
            get { return _events; }
        }

        public MpsProject GetProjectRelative(string pageName)
        {
            // Resolves a path relative to this project and gives null when the path names nothing
            // or a record that is not a project.
            return GetRecordRelative(pageName) as MpsProject;
        }

        public MpsPage FirstPage()
        {
            return FirstPage(false);
        }

        /// <summary>
        /// With recurse set, direct children are checked first, then subprojects depth-first.
        /// </summary>
        public MpsPage FirstPage(bool recurse)
        {
            return FirstRecordOfType(MpsObjectType.Page, recurse) as MpsPage;
        }

        public MpsPage LastPage()
        {
            // Only direct children are searched, from last to first.
            return LastrecordOfType(MpsObjectType.Page) as MpsPage;
        }

        /// <summary>
        /// Counts direct pages plus the pages of nested projects, recursively; e.g. two pages and a
        /// subproject holding three pages give 5. Children typed RootProject or any other folder
        /// type are not counted or descended into.
        /// </summary>
        public int GetTotalNumPages()
        {
            int numPages = 0;
            for (int i = 0; i < this.Count; ++i)
            {
                if (this[i].ObjectTypeID == (int)MpsObjectType.Page)
                {
                    ++numPages;
                }
                else if (this[i].ObjectTypeID == (int)MpsObjectType.Project)
                {
                    numPages += ((MpsProject)this[i]).GetTotalNumPages();
                }
            }

            return numPages;
        }

        public MpsGadget FirstGadget()
        {
            return this.FirstGadget(false);
        }

        public MpsGadget FirstGadget(bool recurse)
        {
            return FirstRecordOfType(MpsObjectType.Gadget, recurse) as MpsGadget;
        }

        #region Thumbnail Methods

        public override IImage LoadFallbackThumbnail()
        {
            // Delegates to the record chosen by GetFallbackThumbnailSource and gives null when no
            // record is found.
            MpsFolder source = GetFallbackThumbnailSource();
            if (source != null)
            {
                return source.LoadThumbnail();
            }
            return null;
        }

        public override byte[] LoadFallbackThumbnailRaw()
        {
            MpsFolder source = GetFallbackThumbnailSource();
            if (source != null)
            {
                return source.LoadThumbnailRaw();
            }
            return null;
        }

        /// <summary>
        /// Prefers the first page anywhere in the subtree. Failing that, a project whose
        /// ProjectFileType property parses to Gadget falls back to its first direct gadget. An
        /// empty property, an unparsable value or any other file type gives null.
        /// </summary>
        private MpsFolder GetFallbackThumbnailSource()
        {
            MpsPage page = FirstPage(true);
            if (page != null)
            {
                return page;
            }
            else
            {
                if (String.IsNullOrEmpty(Properties[ContentPropertyList.Type.ProjectFileType]))
                {
                    return null;
                }

                ProjectFileType projType = ProjectFileType.Project;
                try
                {
                    // Enum.Parse throws on a name that is not a member, and the catch turns that
                    // into a null result.
                    projType = (ProjectFileType)Enum.Parse(typeof(ProjectFileType), Properties[ContentPropertyList.Type.ProjectFileType]);
                }
                catch
                {
                    return null;
                }

                if (projType == ProjectFileType.Gadget)
                {
                    MpsGadget g = FirstGadget();
                    if (g != null)
                    {
                        return g;
                    }
                }
            }

            return null;
        }
        #endregion

        public override bool CopyOrClone(DataRecord srcRecord, bool bCopy)
        {
            MpsProject srcProject = srcRecord as MpsProject;
            if (srcProject == null)
            {
                return false;
            }

            if (base.CopyOrClone(srcRecord, bCopy) == false)
            {
                return false;
            }

            // The source's events are cloned with this project as owner, so the two projects do
            // not share one event set.
            this._events = srcProject._events.Clone(this);

            return true;
        }

        public override bool ReadData(BinaryReader reader)
        {
            if (base.ReadData(reader) == false)
            {
                return false;
            }

            // Only version 2 and later carry the XML blob; a version 1 body ends after this byte
            // and keeps the events created by the constructor.
            byte version = reader.ReadByte();
            if (version > _versionNoEvents)
            {
                // LoadXml positions the navigator on the document element before it calls Load.
                MpsRecord.LoadXml(reader.BaseStream, Load);
            }

            return true;
        }

        public override bool WriteData(BinaryWriter writer)
        {
            if (base.WriteData(writer) == false)
            {
                return false;
            }

            writer.Write(_currentVersion);
            // The result of SaveXml is the result of the whole write.
            return MpsRecord.SaveXml(writer.BaseStream, Save);
        }

        protected bool Load(XPathNavigator node)
        {
            // Only child elements named events, in any letter case, are used; a later such element
            // replaces an earlier one, and other elements are skipped.
            XPathNodeIterator children = node.SelectChildren(XPathNodeType.Element);
            while (children.MoveNext())
            {
                XPathNavigator child = children.Current;

                if (string.Equals(child.Name, "events", StringComparison.OrdinalIgnoreCase))
                {
                    _events = new ScriptEvents(this, child);
                }
            }
            return true;
        }

        public bool Save(XmlWriter writer)
        {
            // The events are wrapped in an MpsProject element, so Load, which starts at the
            // document element, finds them as its children.
            writer.WriteStartElement(XmlNode_Root);

            _events.Save(writer);

            writer.WriteEndElement();

            return true;
        }

        #region IScriptEventOwner implementation

        public string FriendlyObjectName
        {
            get
            {
                return this.Name;
            }
        }

        public ScriptEventType SupportedEventTypes
        {
            get
            {
                // Bitwise union of the event kinds that a project can own.
                return ScriptEventType.ProjectClose
                       | ScriptEventType.ActivityOpen
                       | ScriptEventType.ActivityClose
                       | ScriptEventType.WordListArrival
                       | ScriptEventType.Configure;
            }
        }

        public ScriptEventType DefaultEventType
        {
            get
            {
                return ScriptEventType.ActivityOpen;
            }
        }

        public MpsFolder ProjectFolder
        {
            get
            {
                // A project is its own owning folder.
                return this;
            }
        }
        #endregion

        /// <summary>
        /// Walks the path one segment at a time and creates any missing subproject; e.g. from this
        /// project, "a/b" returns b inside a and creates either one if it is absent. A leading
        /// slash or backslash starts from the manager's default folder, "." is ignored, the parent
        /// token steps to the first parent, and a segment naming a record that is not a project
        /// makes the call return null. The path must be non-empty, because its first character is
        /// read directly.
        /// </summary>
        public MpsProject AddRelativeProject(string recordPath)
        {
            bool bIsAbsolutePath;
            if (recordPath[0] == '\\' || recordPath[0] == '/')
            {
                bIsAbsolutePath = true;
            }
            else
            {
                bIsAbsolutePath = false;
            }

            // Empty segments are dropped, so doubled or trailing separators have no effect.
            string[] tokens = recordPath.Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);

            MpsProject ret = this;
            if (bIsAbsolutePath)
            {
                global::DataManager.DataManager mngr = this.DataManager;
                if (mngr == null) return null;
                ret = mngr.DefaultFolder as MpsProject;
                if (ret == null) return null;
            }

            foreach (string s in tokens)
            {
                if (s == ".")
                {
                    // current folder
                    continue;
                }
                else if (s == PARENT_DIR_DOUBLEDOT)
                {
                    // parent
                    DataRecord.ParentFolderCollection pc = ret.ParentFolders;
                    // At a record with no parent, the parent token is ignored.
                    if (pc == null || pc.Count == 0) continue;
                    ret = pc[0] as MpsProject;
                    continue;
                }

                DataRecord rec = ret.GetRecord(s);
                if (rec is MpsProject)
                {
                    ret = (MpsProject)rec;
                }
                else if (rec == null)
                {
                    MpsProject newProj = new MpsProject(s);
                    // The new project is added before the walk descends into it, so later segments
                    // build beneath it.
                    ret.Add(newProj);

                    ret = newProj;
                }
                else
                {
                    return null;
                }
            }

            return ret;
        }

        /// <summary>
        /// Dispatches on the source type. A root project becomes a new subproject that holds
        /// imports of its children, a system folder is merged, a macro goes to the macro store, and
        /// pages and projects are inserted after the last record of their type. Returns true only
        /// when newRec is set; the system-folder branch returns its own success instead and leaves
        /// newRec null.
        /// </summary>
        public bool Import(IAppMngr appMngr, IAtomDC dc, DataRecord srcRec, string preferredName, out DataRecord newRec, MpsRootProject forceImportMediaFrom)
        {
            newRec = null;

            if (srcRec == null)
            {
                return false;
            }

            using (ImportInfo info = new ImportInfo(appMngr, this.DataManager as MpsManager, dc))
            {
                MpsManager mgr = (MpsManager)this.DataManager;
                try
                {
                    if (forceImportMediaFrom != null)
                    {
                        // Media and enums from the other manager are brought in first, while
                        // commits are held pending.
                        mgr.MediaManager.PendCommits = true;
                        mgr.ImportMedia((MpsManager)forceImportMediaFrom.DataManager);
                        mgr.ImportEnums((MpsManager)forceImportMediaFrom.DataManager);
                    }

                    switch (srcRec.ObjectTypeID)
                    {
                        case (int)MpsObjectType.RootProject:
                            MpsRootProject path = srcRec as MpsRootProject;
                            if (path == null) return false;

                            // The subproject takes the preferred name, or else the root project's
                            // name without its extension, made unique within this project.
                            string importName = GenerateUniqueName(String.IsNullOrEmpty(preferredName) ? Path.GetFileNameWithoutExtension(path.Name)
                                                                                                       : preferredName);
                            MpsProject proj = new MpsProject(importName);
                            // Events are cloned with the new subproject as owner.
                            proj._events = path._events.Clone(proj);
                            this.Add(proj);
                            newRec = proj;
                            // Each child is imported into the new subproject: system folders are
                            // merged and everything else is copied. The first failure returns
                            // false, and the subproject stays added.
                            foreach (DataRecord dataRec in path)
                            {
                                if (dataRec.ObjectTypeID == (int)MpsObjectType.SysFolder)
                                {
                                    if (proj.ImportSystemFolder(info, dataRec as MpsSystemFolder, null) == false)
                                    {
                                        return false;
                                    }
                                }
                                else if (proj.DoImport(info, dataRec, proj, null) == null)
                                {
                                    return false;
                                }
                            }
                            break;
                        case (int)MpsObjectType.SysFolder:
                            return ImportSystemFolder(info, srcRec as MpsSystemFolder, preferredName);
                        case (int)MpsObjectType.Macro:
                            newRec = DoImport(info, srcRec, this.MacroStore, preferredName);
                            break;
                        case (int)MpsObjectType.Page:
                            newRec = DoImport(info, srcRec, this, preferredName, this.LastPage());
                            break;
                        case (int)MpsObjectType.Project:
                            newRec = DoImport(info, srcRec, this, preferredName, this.LastrecordOfType(MpsObjectType.Project));
                            break;
                        default:
                            return false;
                    }
                } finally
                {
                    // Runs even after a failure: references are rebuilt across the whole root tree
                    // without regenerating page thumbnails, and then pending media references are
                    // committed.
                    this.IncrementRefs(info, mgr.RootFolder, false);
                    mgr.MediaManager.PendCommits = false;
                    mgr.MediaManager.CommitReferences();
                }
            }
            return newRec != null;
        }

        /// <summary>
        /// The unique name is computed in the destination before copying and then applied to the
        /// copy. With afterRec set, the record is inserted after it; otherwise CopyTo is used. A
        /// null record, a null folder or a failed copy gives null.
        /// </summary>
        private DataRecord DoImport(ImportInfo info, DataRecord rec, DataFolder folder, string preferredName, DataRecord afterRec = null)
        {
            if (rec == null || folder == null)
            {
                return null;
            }

            string uniqueName = folder.GenerateUniqueName(String.IsNullOrEmpty(preferredName) ? rec.Name : preferredName);

            if (afterRec != null)
            {
                rec = rec.InsertInto(folder, afterRec);
            }
            else
            {
                rec = rec.CopyTo(folder);
            }

            if (rec == null)
            {
                return null;
            }

            rec.Rename(uniqueName);
            return rec;
        }

        /// <summary>
        /// Copies one record into this project under a unique name and rebuilds references the same
        /// way Import does, but brings in no media from another manager.
        /// </summary>
        public bool Duplicate(IAppMngr appMngr, IAtomDC dc, DataRecord srcRec, string preferredName, out DataRecord newRec)
        {
            newRec = null;

            if (srcRec == null)
            {
                return false;
            }

            using (ImportInfo info = new ImportInfo(appMngr, this.DataManager as MpsManager, dc))
            {
                MpsManager mgr = (MpsManager)this.DataManager;
                try
                {
                    newRec = DoImport(info, srcRec, this, preferredName);
                } finally
                {
                    this.IncrementRefs(info, mgr.RootFolder, false);
                    mgr.MediaManager.PendCommits = false;
                    mgr.MediaManager.CommitReferences();
                }
            }

            return newRec != null;
        }

        /// <summary>
        /// An existing system folder with the same FolderType receives the source's contents;
        /// otherwise the whole folder is copied in under its own name.
        /// </summary>
        private bool ImportSystemFolder(ImportInfo info, MpsSystemFolder srcFolder, string preferredName)
        {
            if (srcFolder == null)
            {
                return false;
            }

            bool retVal = false;
            MpsSystemFolder destFolder = this.FindSystemFolder(srcFolder.FolderType);
            if (destFolder != null)
            {
                DataRecord[] dummyRecs;
                retVal = srcFolder.CopyContentsTo(destFolder, out dummyRecs);
            }
            else if (DoImport(info, srcFolder, this, null) != null)
            {
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// Walks the record and, for folders, all of their descendants. Variable stores and macros
        /// reset their references, and pages register theirs again through the import main window.
        /// Always returns true.
        /// </summary>
        protected bool IncrementRefs(ImportInfo info, DataRecord rec, bool regenPageThumbnail = true)
        {
            if (rec.ObjectTypeID == (int)MpsObjectType.VariableStore)
            {
                ((MpsVariableStore)rec).ResetReferences();
            }
            else if (rec.ObjectTypeID == (int)MpsObjectType.Macro)
            {
                var macro = rec as MpsMacro;
                if (macro != null)
                {
                    macro.ResetReferences(info.Context);
                }
            }
            else if (rec.ObjectTypeID == (int)MpsObjectType.Page)
            {
                Page.IncrementReferences(info.MainWindow, rec as MpsPage, regenPageThumbnail);
            }

            if (rec.IsFolder)
            {
                DataFolder folder = (DataFolder)rec;
                for (int i = 0; i < folder.Count; ++i)
                {
                    IncrementRefs(info, folder[i], regenPageThumbnail);
                }

            }

            return true;
        }

        /// <summary>
        /// Both loops run until the indexer yields null. A direct match wins over any nested one,
        /// so a top-level page is returned before a page in an earlier subproject.
        /// </summary>
        private DataRecord FirstRecordOfType(MpsObjectType type, bool recurse)
        {
            DataRecord curRec;

            for (int j = 0; (curRec = this[j]) != null; j++)
            {
                if (curRec.ObjectTypeID == (int)type)
                {
                    return curRec;
                }
            }

            if (recurse)
            {
                for (int j = 0; (curRec = this[j]) != null; j++)
                {
                    if (curRec.ObjectTypeID == (int)MpsObjectType.Project)
                    {
                        MpsProject proj = curRec as MpsProject;
                        if (proj != null)
                        {
                            DataRecord pageRec = proj.FirstRecordOfType(type, recurse);
                            if (pageRec != null)
                            {
                                return pageRec;
                            }
                        }
                    }
                }
            }

            return null;
        }
        
        public DataRecord LastrecordOfType(MpsObjectType type)
        {
            DataRecord curRec;

            // Walks from the last index down until the indexer yields null.
            for (int j = this.Count - 1; (curRec = this[j]) != null; j--)
            {
                if (curRec.ObjectTypeID == (int)type)
                {
                    return curRec;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first direct system folder of the given type, or null.
        /// </summary>
        private MpsSystemFolder FindSystemFolder(SysFolderType type)
        {
            foreach (DataRecord rec in this)
            {
                if (rec.ObjectTypeID == (int)MpsObjectType.SysFolder)
                {
                    MpsSystemFolder folder = rec as MpsSystemFolder;
                    if (folder != null && folder.FolderType == type)
                    {
                        return folder;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Builds the script context and main window that the reference passes need. The host and
        /// the window point at each other, and disposing the info disposes the host.
        /// </summary>
        protected class ImportInfo : IDisposable
        {
            public MpsContext Context;
            public MainWindow MainWindow;
            public IMainWindowHost MainWindowHost;

            public ImportInfo(IAppMngr appMngr, MpsManager mpsMngr, IAtomDC dc)
            {
                this.Context = new MpsContext(mpsMngr, appMngr.ScriptEngine, null);

                var host = new BasicMainWndHost();
                this.MainWindow = new MainWindow(appMngr, this.Context, host, dc);
                host.MainWindow = this.MainWindow;
                MainWindowHost = host;
            }

            public void Dispose()
            {
                MainWindowHost.Dispose();
            }
        }
    }
}
