/*
 * Runs script events and evaluates expressions against a project of folders and pages, and acts as
 * the macro and variable store that scripts resolve names through. Execute chooses an interrupt
 * type for the queued events, checks and registers a fresh MpsExecContext with the base list
 * through CanAdd/PreAdd/PostAdd, and runs it. Each MpsExecContext finds the page of the object it
 * runs for in PreExec, reports it back through SetCurrentPage, and passes that page into the
 * owner's private lookup overloads. The owner's own lookups pick a folder with GetCurFolder: an
 * explicit folder set by Evaluate, else the current exec context's page, else the last reported
 * page. Macro and variable access is serialized on one lock, and a bounded history stack records
 * visited pages by record ID.
 */
using PelteMex.AseActionCommon;
using PelteMex.AseAtom;
using PelteMex.AseCore.Ast;
using PelteMex.AseCore.Base;
using PelteMex.AseCore.Compiler;
using PelteMex.AseCore.Engine;
using PelteMex.Atom;
using PelteMex.Core;
using DataManager;
using System;
using System.Collections.Generic;

namespace ProjectSys
{
    public class MpsContext : AseContextList, IAseMacroStore, IAseVariableStore
    {
        /// <summary>
        /// Per-run context that remembers the page taken from ThisObject's atom and passes it
        /// explicitly into every owner macro and variable lookup, so a script resolves names
        /// against its own page rather than whatever folder the owner currently treats as current.
        /// </summary>
        public class MpsExecContext : AtomContext, IAseMacroStore, IAseVariableStore
        {
            MpsContext _owner;
            MpsPage _currentPage;

            /// <summary>
            /// Lookups made through MacroStore reach the owner's public GetMacro, which resolves
            /// through GetCurFolder rather than through this context's _currentPage.
            /// </summary>
            public override IAseMacroStore MacroStore
            {
                get { return _owner; }
            }

            public MpsPage CurrentPage
            {
                get { return _currentPage; }
            }

            public MpsExecContext(MpsContext mpsContext, AseEngine engine, MainWindow mainWin)
                : base(engine, mpsContext.Evaluator, mainWin)
            {
                _owner = mpsContext;

                //共有変数は親(MpsContext)で管理
                this.SharedVariableStore = _owner;
            }

            /// <summary>
            /// The copy keeps the same owner and page, so it resolves names against the same page
            /// as the context it was made from.
            /// </summary>
            protected MpsExecContext(MpsExecContext other)
                : base(other)
            {
                _owner = other._owner;
                _currentPage = other._currentPage;
            }

            //Find the current page
            protected override void PreExec(EventObjectSetting[] settings, bool doSuspend)
            {
                base.PreExec(settings, doSuspend);

                // If ThisObject, its atom or the atom's page is null, _currentPage keeps its
                // previous value (null for a new context, the copied page for a copy) and the
                // owner is not updated.
                var refObj = ThisObject;
                if (refObj != null)
                {
                    var atom = refObj._atom;
                    if (atom != null)
                    {
                        var page = atom.PageOf();
                        if (page != null)
                        {
                            _currentPage = page.PageRecord;
                        }
                    }
                }

                // Reporting the page to the owner makes it the last fallback of GetCurFolder;
                // nothing here clears the owner's page when this run ends.
                if(_currentPage != null)
                {
                    _owner.SetCurrentPage(_currentPage);
                }
            }

            /// <summary>
            /// These pass _currentPage explicitly; the owner's private overloads return false or
            /// null when it is null, with no fallback to another folder.
            /// </summary>
            public bool GetMacro(string name, out AstNode execNode, out AseParamInfo[] paramArray)
            {
                return _owner.GetMacro(_currentPage, name, out execNode, out paramArray);
            }

            public AseVarRef GetVariable(string varName)
            {
                return _owner.GetVariable(_currentPage, varName);
            }

            /// <summary>
            /// Enumeration ignores _currentPage and uses the owner's GetCurFolder.
            /// </summary>
            public IEnumerable<AseVarRef> GetVariablesEnumerator()
            {
                return _owner.GetVariablesEnumerator();
            }

            public IAseVariableStore SetVariable(string varName, AseVariable var)
            {
                return _owner.SetVariable(_currentPage, varName, var);
            }
        }

        /// <summary>
        /// History entry holding only the page's record ID and name; PageBack and PageForward look
        /// the ID up again, so a page whose record no longer resolves comes back as null.
        /// </summary>
        public class PageStackItem : HistoryStackItem
        {
            int _pageId;
            public int PageId => _pageId;

            private PageStackItem()
            {
            }

            public PageStackItem(MpsPage page)
            {
                _pageId = page.RecordID;
                this.Name = page.Name;
            }
        }

        /// <summary>
        /// Capacity handed to the page HistoryStack when it is created.
        /// </summary>
        const int PAGE_HISTORY_SIZE = 50;

        MpsManager _projectMngr;
        AseEvaluator _evaluator;
        HistoryStack _pageHistoryStack;
        MainWindow _mainWin;
        /// <summary>
        /// Guards macro and variable lookups and writes; the current folder, current page and page
        /// history are not guarded by it.
        /// </summary>
        object _syncObj = new object();
        MpsFolder _currentFolder;
        /// <summary>
        /// _currentFolder is set by Evaluate and cleared by Execute; _currentPage holds the last
        /// page reported by an exec context.
        /// </summary>
        MpsPage _currentPage;

        public MpsRootProject RootProject
        {
            get { return _projectMngr.RootProject; }
        }

        public MpsMediaCacheManager MediaManager
        {
            get { return _projectMngr.MediaManager; }
        }

        public MainWindow MainWindow
        {
            get { return _mainWin; }
            set { _mainWin = value; }
        }

        public AseEvaluator Evaluator
        {
            get { return _evaluator; }
        }

        /// <summary>
        /// One evaluator is created here and shared by every exec context this instance creates;
        /// the public constructor chains here and then sets the manager.
        /// </summary>
        private MpsContext(AseEngine engine, MainWindow mainWin)
            : base(engine)
        {
            _mainWin = mainWin;
            _evaluator = new AseEvaluator();
            _pageHistoryStack = new HistoryStack(PAGE_HISTORY_SIZE);
        }

        public MpsContext(MpsManager projectMngr, AseEngine engine, MainWindow mainWin = null)
            : this(engine, mainWin)
        {
            _projectMngr = projectMngr;
        }

        public AseUpdateResult Execute(List<EventQueueItem> eventQueue)
        {
            if (eventQueue == null)
                return AseUpdateResult.Error;

            // The batch runs Concurrent unless any queued event reports Exclusive. Example: events
            // of type Concurrent, Exclusive, Concurrent give Exclusive, and the loop stops at the
            // second item.
            AseInterruptType intrType = AseInterruptType.Concurrent;
            foreach (var item in eventQueue)
            {
                if (item.Event.GetExecInterruptType() == AseInterruptType.Exclusive)
                {
                    intrType = AseInterruptType.Exclusive;
                    break;
                }
            }

            // The check runs before any context exists; a refusal returns Error and nothing is
            // executed.
            if (!CanAdd(intrType))
                return AseUpdateResult.Error;

            AseContext ctx = new MpsContext.MpsExecContext(this, _engine, _mainWin);
            // Clearing the explicit folder makes lookups during this run resolve through the
            // running context's page or the reported page, not a folder left by an earlier
            // Evaluate.
            _currentFolder = null;

            AseContext runningCtx;
            // PreAdd hands back runningCtx, which PostAdd later receives together with the new
            // context and its result; when PreAdd fails, the context is never executed and PostAdd
            // is not called.
            if (!PreAdd(ctx, intrType, out runningCtx))
                return AseUpdateResult.Error;
            var mpsCtx = (MpsExecContext)ctx;
            var result = mpsCtx.Execute(eventQueue, intrType);

            return PostAdd(runningCtx, ctx, result);
        }

        /// <summary>
        /// Wraps one event in a one-item queue, so its own interrupt type decides the run's type.
        /// </summary>
        public AseUpdateResult Execute(ScriptEvent atomEvent, EventObjectSetting[] settings)
        {
            List<EventQueueItem> eventQueue = new List<EventQueueItem>();
            eventQueue.Add(new EventQueueItem(atomEvent, settings));

            return Execute(eventQueue);
        }

        /// <summary>
        /// A null event or a failed compile returns null without touching _currentFolder. Otherwise
        /// the given folder becomes the explicit current folder and stays so until the next
        /// Evaluate or Execute; the context made here bypasses CanAdd and PreAdd.
        /// </summary>
        public object Evaluate(ScriptEvent atomEvent, MpsFolder currentFolder, EventObjectSetting[] settings)
        {
            AstNode node = atomEvent != null ? atomEvent.Compile(this) : null;
            if (node == null)
                return null;

            _currentFolder = currentFolder;
            MpsExecContext ctx = new MpsContext.MpsExecContext(this, _engine, _mainWin);
            var result = ctx.Evaluate(this, node, settings);
            return result;
        }

        /// <summary>
        /// Same as the event overload, but compiles the string as an expression.
        /// </summary>
        public object Evaluate(string script, MpsFolder currentFolder, EventObjectSetting[] settings)
        {
            AstNode node = CompileExpression(script);
            if (node == null)
                return null;

            _currentFolder = currentFolder;
            MpsExecContext ctx = new MpsContext.MpsExecContext(this, _engine, _mainWin);
            var result = ctx.Evaluate(this, node, settings);
            return result;
        }

        public AstNode CompileScript(string script)
        {
            return _evaluator.EvaluateScript(script);
        }

        public AstNode CompileExpression(string expression)
        {
            return _evaluator.EvaluateExpression(expression);
        }

        /// <summary>
        /// Compiles the script with the shared evaluator and registers its media references under
        /// refPath.
        /// </summary>
        public void IncrementScriptReferences(string script, string refPath)
        {
            IncrementScriptReferences(this.MediaManager, this.Engine, CompileScript(script), refPath);
        }

        public void IncrementScriptReferences(AstNode node, string refPath)
        {
            IncrementScriptReferences(this.MediaManager, this.Engine, node, refPath);
        }

        /// <summary>
        /// Walks the tree recursively; for a function node found in the engine's function table,
        /// each string literal argument whose parameter attribute is Symbol, AudioFile or VideoFile
        /// is added to the media manager as a reference.
        /// </summary>
        public static void IncrementScriptReferences(MpsMediaCacheManager mngr, AseEngine engine, AstNode node, string baseRefPath)
        {
            // A node without children ends the recursion, so a literal is only examined as an
            // argument of a function node.
            if (mngr == null || engine == null || node == null || node.NumChildren <= 0)
                return;

            AseFunctionInfo actionFuncInfo = null;
            bool isFuncNode = (node.Type == AstType.Function);
            if (isFuncNode)
            {
                AstFunction funcNode = node as AstFunction;
                if (funcNode == null)
                {
                    isFuncNode = false;
                }
                else
                {
                    // An unknown function name or argument count returns at once, so calls nested
                    // inside it are not scanned either.
                    actionFuncInfo = engine.FunctionTable.FindFunction(funcNode.NodeString, funcNode.NumChildren);
                    if (actionFuncInfo == null)
                        return;
                }
            }

            int paramCount = 0;
            int paramIndexOffset = 0;
            // A context function's Params begins with a parameter that has no AST argument, so
            // child i maps to Params[i + 1]; for example the first child is checked against
            // Params[1].
            if (actionFuncInfo != null && actionFuncInfo.IsContextFunc)
            {
                //skip the first parameter of a function if its a context function. We don't need it for this.
                paramIndexOffset++;
            }
            // paramCount advances for every child, literal or not, so the index follows the
            // argument's position.
            for (AstNode tmpNode = node.Children.First; tmpNode != null; tmpNode = tmpNode.Next, paramCount++)
            {
                if (isFuncNode && tmpNode.Type == AstType.Literal)
                {
                    if ( ((AstLiteral)tmpNode).LiteralType == AstLiteralType.String )
                    {
                        int paramIndex = paramCount + paramIndexOffset;
                        // Extra arguments beyond the parameter list end the loop, and the
                        // remaining children are not recursed into.
                        if (paramIndex >= actionFuncInfo.Params.Length)
                            break;
                        ActionParam fParam = actionFuncInfo.Params[paramIndex].Attribute;
                        // continue still advances paramCount through the loop header but skips the
                        // recursive call for this child.
                        if (fParam == null)
                            continue;
                        switch (fParam.ParamType)
                        {
                            case (ActionParamType.Symbol):
                            case (ActionParamType.AudioFile):
                            case (ActionParamType.VideoFile):
                                // The {0} placeholders insert a literal 0, so base path Pages\Top
                                // gives Pages\Top\X0\Y0.
                                mngr.AddReference(tmpNode.NodeString, $"{baseRefPath}\\X{0}\\Y{0}");
                                break;
                            default:
                                break;
                        }
                    }
                }
                // Every child is recursed into, which reaches function calls passed as arguments.
                IncrementScriptReferences(mngr, engine, tmpNode, baseRefPath);
            }
            return;
        }

        /// <summary>
        /// Sets the fallback folder that GetCurFolder uses when there is no explicit folder and the
        /// current exec context has no page.
        /// </summary>
        public void SetCurrentPage(MpsPage page)
        {
            _currentPage = page;
        }

        public void ClearPagehistory()
        {
            _pageHistoryStack.Clear();
        }

        /// <summary>
        /// A null page is ignored and the history is left as it was.
        /// </summary>
        public void PushPage(MpsPage page)
        {
            if (page != null)
            {
                _pageHistoryStack.Add(new PageStackItem(page));
            }
        }

        /// <summary>
        /// Moves the history cursor first, then resolves the entry's page ID through the manager; a
        /// record that is missing or not a page yields null even though the cursor has moved.
        /// </summary>
        public MpsPage PageBack()
        {
            if(_pageHistoryStack.CanGoBack() == false)
            {
                return null;
            }

            _pageHistoryStack.Back();
            return _projectMngr.GetRecord(((PageStackItem)(_pageHistoryStack.CurrentItem)).PageId) as MpsPage;
        }

        public MpsPage PageForward()
        {
            if (_pageHistoryStack.CanGoForward() == false)
            {
                return null;
            }

            _pageHistoryStack.Forward();
            return _projectMngr.GetRecord(((PageStackItem)(_pageHistoryStack.CurrentItem)).PageId) as MpsPage;
        }

        public bool HasPageForward()
        {
            return _pageHistoryStack.CanGoForward();
        }

        public bool HasPageBack()
        {
            return _pageHistoryStack.CanGoBack();
        }

        public HistoryStackItem[] GetForwardPages()
        {
            return _pageHistoryStack.ForwardItemList();
        }

        public HistoryStackItem[] GetBackPages()
        {
            return _pageHistoryStack.BackItemList();
        }

        /// <summary>
        /// These four need the current folder to be a page; a plain folder set by Evaluate gives
        /// null.
        /// </summary>
        public MpsPage PageNext()
        {
            MpsPage page = GetCurFolder() as MpsPage;
            if (page == null)
                return null;

            return page.NextPage();
        }

        public MpsPage PagePrevious()
        {
            MpsPage page = GetCurFolder() as MpsPage;
            if (page == null)
                return null;

            return page.PrevPage();
        }

        public MpsPage PageFirst()
        {
            MpsPage page = GetCurFolder() as MpsPage;
            if (page == null)
                return null;

            return page.FirstPage();
        }

        public MpsPage PageLast()
        {
            MpsPage page = GetCurFolder() as MpsPage;
            if (page == null)
                return null;

            return page.LastPage();
        }

        /// <summary>
        /// Relative paths resolve from the folder GetCurFolder picks.
        /// </summary>
        public MpsPage GetPageRelative(string pagePath)
        {
            MpsFolder folder = GetCurFolder();
            if (folder == null)
                return null;

            return folder.GetRelativePage(pagePath);
        }

        /// <summary>
        /// An ID belonging to a record that is not a page gives null.
        /// </summary>
        public MpsPage GetPage(int pageId)
        {
            DataRecord record = _projectMngr.GetRecord(pageId);

            if (record == null)
                return null;

            return record as MpsPage;
        }

        /// <summary>
        /// Works for any record type, not only pages.
        /// </summary>
        public string GetPagePath(int pageId)
        {
            var record = _projectMngr.GetRecord(pageId);
            if (record == null)
                return null;

            return record.GetFullPathName();
        }

        public MpsProject GetProject(int projectId)
        {
            DataRecord record = _projectMngr.GetRecord(projectId);

            if (record == null)
                return null;

            return record as MpsProject;
        }

        public MpsProject GetProjectRelative(string projectPath)
        {
            MpsFolder folder = GetCurFolder();
            if (folder == null)
                return null;

            return folder.GetRelativeProject(projectPath);
        }

        public MpsFolder GetFolderRelative(string path)
        {
            MpsFolder folder = GetCurFolder();
            if (folder == null)
                return null;

            return folder.GetRelativeFolder(path);
        }

        /// <summary>
        /// Interface entry point; resolves against GetCurFolder.
        /// </summary>
        public bool GetMacro(string name, out AstNode execNode, out AseParamInfo[] paramArray)
        {
            return GetMacro(GetCurFolder(), name, out execNode, out paramArray);
        }

        public AseVarRef GetVariable(string varName)
        {
            return GetVariable(GetCurFolder(), varName);
        }

        //path経由でVariableを取得
        //注意：path=itemPath/varnameであること
        public AseVarRef GetVariableRelative(string varName)
        {
            // Backslashes become '/' before splitting, so "sub\count" reads the variable "count"
            // in the folder resolved from "sub"; a name with no directory part is looked up in the
            // current folder.
            if (string.IsNullOrEmpty(varName))
                return null;

            string forPath = varName.Replace("\\", "/");
            string path = System.IO.Path.GetDirectoryName(forPath);
            if (string.IsNullOrEmpty(path))
            {
                return GetVariable(varName);
            }
            else
            {
                MpsFolder folder = GetFolderRelative(path);
                if(folder == null)
                    return null;

                string varNameOnly = System.IO.Path.GetFileName(forPath);
                return GetVariable(folder, varNameOnly);
            }
        }

        public IAseVariableStore SetVariable(string varName, AseVariable var)
        {
            return SetVariable(GetCurFolder(), varName, var);
        }

        //値をセットするだけで、store自身は更新しない
        public bool SetVariableRelative(string varName, object value)
        {
            // Splits the path the same way, but only changes an existing shared variable and
            // returns false when none is found; unlike SetVariable it never creates one.
            if (string.IsNullOrEmpty(varName))
                return false;

            MpsFolder folder = null;
            string forPath = varName.Replace("\\", "/");
            string path = System.IO.Path.GetDirectoryName(forPath);
            if (string.IsNullOrEmpty(path))
            {
                folder = GetCurFolder();
            }
            else
            {
                folder = GetFolderRelative(path);
            }

            if (folder == null)
                return false;

            string varNameOnly = System.IO.Path.GetFileName(forPath);
            return SetVariableValue(folder, varNameOnly, value);
        }

        //これはstore自身(init)をセットする
        public bool SetVariableInitRelative(string varName, object value)
        {
            // Splits the path the same way, then writes the initial value into the target folder's
            // own VariableStore, with no search of other stores.
            if (string.IsNullOrEmpty(varName))
                return false;

            MpsFolder folder = null;
            string forPath = varName.Replace("\\", "/");
            string path = System.IO.Path.GetDirectoryName(forPath);
            if (string.IsNullOrEmpty(path))
            {
                folder = GetCurFolder();
            }
            else
            {
                folder = GetFolderRelative(path);
            }

            if (folder == null)
                return false;

            string varNameOnly = System.IO.Path.GetFileName(forPath);
            return SetVariableInitValue(folder, varNameOnly, value);
        }

        /// <summary>
        /// The folder is chosen before the lock is taken; with no current folder the result is
        /// null, not an empty sequence.
        /// </summary>
        public IEnumerable<AseVarRef> GetVariablesEnumerator()
        {
            MpsFolder folder = GetCurFolder();
            lock (_syncObj)
            {
                if(folder == null)
                    return null;

                return folder.GetSharedVariablesEnumerator();
            }
        }

        /// <summary>
        /// variableの値をリセットする。(saveFlagがfalseのものはリセットしない.saveFlagがtrueでもresetSavedVarsにfalseが指定されたものはリセットしない)
        /// </summary>
        /// <param name="resetSavedVars">resetSavedVars引数。trueの場合はsaveFlagがfalseで指定されているものもリセットする。defaultはfalse</param>
        public void ResetAllVariables(bool resetSavedVars)
        {
            // Delegates to the root project; does nothing when there is none.
            var rootProject = _projectMngr.RootProject;
            if (rootProject != null)
            {
                rootProject.ResetAllVariables(resetSavedVars);
            }

        }

        /// <summary>
        /// variablesタグのsaveFlagがtrueで定義されているものをXMLファイルに保存する
        /// </summary>
        public void SaveAllPersistentVariables()
        {
            var rootProject = _projectMngr.RootProject;
            if (rootProject != null)
            {
                rootProject.SaveAllPersistentVariables();
            }
        }

        /// <summary>
        /// Priority: the explicit folder from Evaluate, then the page of the current exec context,
        /// then the last reported page.
        /// </summary>
        MpsFolder GetCurFolder()
        {
            if(_currentFolder != null)
            {
                return _currentFolder;
            }

            // A current context of another type, or one without a page, falls through to the
            // reported page.
            var ctx = CurExecContext as MpsExecContext;
            if(ctx != null)
            {
                var curPage = ctx.CurrentPage;
                if (curPage != null)
                {
                    return curPage;
                }
            }

            return _currentPage;
        }

        /// <summary>
        /// The out values are nulled before any early return, so false always leaves them null; the
        /// macro is compiled with the shared evaluator on every call, under the lock.
        /// </summary>
        private bool GetMacro(MpsFolder folder, string name, out AstNode execNode, out AseParamInfo[] paramArray)
        {
            lock (_syncObj)
            {
                execNode = null;
                paramArray = null;

                if (folder == null)
                    return false;

                MpsMacro macro = folder.GetMacro(name);
                if (macro == null)
                    return false;

                execNode = macro.Compile(_evaluator);
                paramArray = macro.Params;
                return true;
            }
        }

        /// <summary>
        /// The store where the variable was found is not used here; an empty name or a null folder
        /// gives null.
        /// </summary>
        private AseVarRef GetVariable(MpsFolder folder, string varName)
        {
            lock(_syncObj)
            {
                if (folder == null || string.IsNullOrEmpty(varName))
                    return null;

                IAseVariableStore foundVarStore;
                AseVarRef result = folder.GetSharedVariable(varName, out foundVarStore);

                return result;
            }
        }

        /// <summary>
        /// An existing variable, possibly held by a store other than the folder's own, takes the
        /// new value and that store is returned; otherwise the variable is created in the folder's
        /// own VariableStore.
        /// </summary>
        private IAseVariableStore SetVariable(MpsFolder folder, string varName, AseVariable var)
        {
            lock (_syncObj)
            {
                if (folder == null || string.IsNullOrEmpty(varName))
                    return null;

                IAseVariableStore foundVarStore;
                var result = folder.GetSharedVariable(varName, out foundVarStore);
                if (result != null)
                {
                    result.SetValue(var);
                    return foundVarStore; //already exist
                }
                else
                {
                    folder.VariableStore.SetVariable(varName, var);
                    return folder.VariableStore;
                }
            }
        }

        /// <summary>
        /// Returns false instead of creating the variable when the lookup finds nothing.
        /// </summary>
        private bool SetVariableValue(MpsFolder folder, string varName, object value)
        {
            lock (_syncObj)
            {
                if (folder == null || string.IsNullOrEmpty(varName))
                    return false;

                IAseVariableStore foundVarStore;
                var result = folder.GetSharedVariable(varName, out foundVarStore);
                if (result != null)
                {
                    result.SetValue(value);
                    return true;
                }

                return false;
            }
        }

        private bool SetVariableInitValue(MpsFolder folder, string varName, object value)
        {
            lock (_syncObj)
            {
                if (folder == null || string.IsNullOrEmpty(varName))
                    return false;

                AseVariable aseVar;
                // A value that is already an AseVariable is stored as is; any other value is
                // wrapped in an AseSingleVar.
                if (value is AseVariable)
                    aseVar = (AseVariable)value;
                else
                    aseVar = new AseSingleVar(value);
                folder.VariableStore.SetInitialValue(varName, aseVar);
                return true;
            }
        }
    }
}
