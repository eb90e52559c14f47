using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using PelteMex.AseCore.Ast;
using PelteMex.AseCore.Base;
using PelteMex.AseCore.Compiler;
using PelteMex.Core;
using System.Reflection;
using System.Threading.Tasks;
using System.Threading;
using System.Linq;

namespace PelteMex.AseCore.Engine
{
    public class AseContext : LinkListNode<AseContext>, IAstExecContext
    {
        public delegate void ExecFinishedCallback(object rtrnValue);

        protected const int _maxRecursionCount = 1000;			// Maximum number of recursive calls we'll accept.
        protected const int _maxLoops = 1000000;				// Nominal maximum number of loops we'll accept (just to prevent inifite loops).  Not checked at present.



        public CancellationToken ContextStoppingToken => _contextStoppingTokenSource.Value.Token;
        private readonly Lazy<CancellationTokenSource> _contextStoppingTokenSource = new(() => new CancellationTokenSource());


        static private MethodInfo _memberWiseClone = null;

        protected class VarStackItem : LinkListNode<VarStackItem>
        {
            public string Name;
            public AseVariable Var;

            public VarStackItem() :base() {}
        }

        private class VarStack : BufferedLinkList<VarStackItem>, IAseVariableStore
        {
            private VarStackItem _bottomFrame = null;
            private VarStackItem _topFrame = null;

            public VarStackItem Bottom => _bottomFrame;
            public VarStackItem Top => _topFrame;

            public VarStack() {}
            /// <summary>
            /// Copies every item but shares the AseVariable instances, so the copy and the source
            /// see the same variable objects while holding separate name lists and frame bounds.
            /// </summary>
            public VarStack(VarStack other)
            {
                VarStackItem curItem = other.First;
                while (curItem != null)
                {
                    VarStackItem item = Add();
                    item.Name = curItem.Name;
                    item.Var = curItem.Var;

                    if (curItem == other.Top)
                        _topFrame = item;
                    if (curItem == other.Bottom)
                        _bottomFrame = item;
                    curItem = curItem.Next;
                }
            }

            public AseVarRef GetVariable(string varName)
            { 
                VarStackItem item = Find(varName);
                if (item != null)
                    return new AseVarRef(this, varName, item.Var);
                return null;
            }

            public IAseVariableStore SetVariable(string varName, AseVariable var)
            {
                VarStackItem item = Find(varName);
                if (item != null)
                    item.Var = var;
                else
                    AddVar(varName, var);
                return this;
            }

            public void SetVariable(string varName, object value)
            {
                VarStackItem item = Find(varName);
                if (item != null)
                    item.Var.Value = value;
                else
                    AddVar(varName, new AseSingleVar(value));
            }

            public IEnumerable<AseVarRef> GetVariablesEnumerator()
            {
                // We want to remove dupes (variables in a lower frame with the same name)
                // so we use a Dictionary to record which names we've already returned.
                Dictionary<string, AseVarRef> foundNames = [];

                VarStackItem curItem = _bottomFrame;
                while (curItem != null)
                {
                    // Walks bottom to top and overwrites by lower-cased name, so a name in a
                    // higher frame replaces the same name from a lower one. Only the current frame
                    // is walked, from _bottomFrame up through the end of the list.
                    foundNames[curItem.Name.ToLower()] = new AseVarRef(this, curItem.Name, curItem.Var);
                    curItem = curItem.Next;
                }

                foreach (var kvp in foundNames)
                    yield return kvp.Value;
            }

            public VarStackItem Find(string varName)
            {
                // Searches from the top of the current frame down to its bottom and stops there,
                // so variables in the caller's frames are never seen from inside a recursive call.
                VarStackItem curItem = _topFrame;
                while (curItem != null)
                {
                    if (String.Equals(curItem.Name, varName, StringComparison.OrdinalIgnoreCase))
                        return curItem;
                    // Stops at the frame boundary; without this check the search would fall
                    // through into the caller's frames.
                    if (curItem == _bottomFrame)
                        break;
                    curItem = curItem.Prev;
                }
                return null;
            }

            public void PushFrame()
            {
                // Starting a frame only clears the bounds; the items stay in the list so PopFrame
                // can trim back to the saved top. Until the first AddVar, Find returns null for
                // every name.
                _bottomFrame = null;
                _topFrame = null;
            }

            public void PopFrame(VarStackItem bottomStack, VarStackItem topStack)
            {
                // Removes every item above the saved top. If the saved top is null (the caller had
                // no locals), the callee's items are removed down through the callee's bottom.
                PopFrameTo(topStack);
                _bottomFrame = bottomStack;
                _topFrame = topStack;
            }

            private void PopFrameTo(VarStackItem newTop)
            {
                if (newTop == null)
                {
                    if (_bottomFrame == null)
                        return;
                    newTop = _bottomFrame.Prev;
                }
                VarStackItem curItem = Last;
                while (curItem != null)
                {
                    if (curItem == newTop)
                        break;
                    curItem = curItem.Prev;
                    RemoveLast();
                }
            }

            private void AddVar(string name, AseVariable var)
            {
                VarStackItem item = Add();
                if (item == null)
                    return;
                item.Name = name;
                item.Var = var;
                if (_bottomFrame == null)
                    _bottomFrame = item;
                // Last is used rather than item, so the top always tracks the tail of the list
                // even if Add recycled a buffered node.
                _topFrame = Last;
            }
        }
        
        private class ParamStackItem : LinkListNode<ParamStackItem>
        {
            public AstNode ExecNode;
            public AstNode ValueNode;
            public object Value;

            public void Clear()
            {
                Set(null, null);
            }

            public void Set(AstNode execNode, AstNode valueNode)
            {
                ExecNode = execNode;
                ValueNode = valueNode;
                Value = null;
            }
        }

        private class ParamStack : BufferedLinkList<ParamStackItem>
        {
            private readonly AseContext _owner;
            private ParamStackItem _bottomFrame = null;
            private ParamStackItem _topFrame = null;

            public ParamStackItem Bottom => _bottomFrame;
            public ParamStackItem Top => _topFrame;

            public ParamStack(AseContext owner)
            {
                _owner = owner;
            }

            public bool Push(AstNode execNode, AstNode valueNode)
            {
                ParamStackItem item = Add();
                item.Set(execNode, valueNode);

                if (_bottomFrame == null)
                    _bottomFrame = item;
                _topFrame = Last;
                return true;
            }

            public bool CanPop(AstNode execNode)
            {
                ParamStackItem item = _topFrame;
                return (item != null && item.ExecNode == execNode);
            }

            public object Pop()
            {
                ParamStackItem item = _topFrame;
                if (item == null)
                    return null;
                object rtrnVal = item.Value;
                RemoveLast();

                // When the last item of the frame is popped, both bounds are cleared so that
                // CanPop and PrevParam see an empty frame rather than a stale item.
                if (_topFrame == _bottomFrame)
                    _topFrame = _bottomFrame = null;
                else
                    _topFrame = Last;
                return rtrnVal;
            }

            public void PushFrame()
            {
                _bottomFrame = null;
                _topFrame = null;
            }

            public void PopFrame(ParamStackItem bottomStack, ParamStackItem topStack)
            {
                PopFrameTo(topStack);
                _bottomFrame = bottomStack;
                _topFrame = topStack;
            }

            private void PopFrameTo(ParamStackItem newTop)
            {
                if (newTop == null)
                    return;
                ParamStackItem curItem = Last;
                while (curItem != null)
                {
                    if (curItem == newTop)
                        break;
                    curItem = curItem.Prev;
                    RemoveLast();
                }
            }

            protected override void OnFree(ParamStackItem item)
            {
                item.Clear();
                base.OnFree(item);
            }
        }

        private class CallStackItem : LinkListNode<CallStackItem>
        {
            public AstNode CurNode = null;
            public AstNode PushNode = null;
            public VarStackItem BottomVarStack = null;
            public VarStackItem TopVarStack = null;
            public ParamStackItem CurParam = null;
            public ParamStackItem BottomParamStack = null;
            public ParamStackItem TopParamStack = null;
            public bool LoopState = false;
            public bool IsRecurse = false;
            public bool IsSingleNode = false;

            public void Clear()
            {
                Set(null, null, null, null, null, null, null, false, false, false);
            }

            public void Set(AstNode curNode,			// Set CallStackItem data.
                    AstNode pushNode,
                    VarStackItem bottomVarStack,
                    VarStackItem topVarStack,
                    ParamStackItem curParam,
                    ParamStackItem bottomParamStack,
                    ParamStackItem topParamStack,
                    bool loopState,
                    bool isRecurse,
                    bool isSingleNode)
            {
                CurNode = curNode;
                PushNode = pushNode;
                BottomVarStack = bottomVarStack;
                TopVarStack = topVarStack;
                CurParam = curParam;
                BottomParamStack = bottomParamStack;
                TopParamStack = topParamStack;
                LoopState = loopState;
                IsRecurse = isRecurse;
                IsSingleNode = isSingleNode;
            }
        }

        private class CallStack : BufferedLinkList<CallStackItem>
        {
            private AseContext _owner;
            private VarStack _varStack;
            private ParamStack _paramStack;

            public ParamStackItem BottomParam => _paramStack.Bottom;
            public ParamStackItem TopParam => _paramStack.Top;

            public CallStack(AseContext owner)
            {
                _owner = owner;
                _varStack = new VarStack();
                _paramStack = new ParamStack(owner);
            }

            public CallStack(AseContext owner, CallStack other)
            {
                _owner = owner;
                _varStack = new VarStack(other._varStack);
                // The param stack is not copied; a copied context starts with no pending params.
                _paramStack = new ParamStack(owner);
            }

            public bool Push(AstNode newNode, bool isRecurse, bool isSingleNode, AstNode pushNode)
            {
                if (newNode == null)
                    return false;

                CallStackItem item = Add(); 
                item.Set(
                        _owner._curNode,				// Save previous cur node.
                        pushNode,
                        _varStack.Bottom,			// Save previous var stack state.
                        _varStack.Top,
                        _owner._curParam,
                        _paramStack.Bottom,			// Save previous param stack state.
                        _paramStack.Top,
                        _owner._loopState,			// Save previous loop state.
                        isRecurse,					// Save call flag.
                        _owner._isSingleNode);			// Save single-node flag.
                // Loop state is cleared only after it has been saved in the item, so the pushed
                // block does not inherit a pending loop request.
                _owner._loopState = false;

                _owner._isSingleNode = isSingleNode;		// Start new cur node.
                // Only a recursive push opens new var and param frames; a plain block push keeps
                // the caller's locals and params in scope.
                if (isRecurse)
                {
                    _varStack.PushFrame();			// If calling a function, start a new stack.
                    _paramStack.PushFrame();
                    _owner._curParam = null;
                }
                _owner._curNode = newNode;
                return true;
            }

            public bool Pop()
            {
                CallStackItem item = Last;					// Get new cur node.
                if (item == null)
                    return false;
                // Frames are restored only for items pushed as recursive, to match Push, which
                // opened frames only in that case.
                if (item.IsRecurse)
                    _varStack.PopFrame(item.BottomVarStack, item.TopVarStack);	// If returning from function, pop previous stack.
                if (item.IsRecurse)
                {
                    _paramStack.PopFrame(item.BottomParamStack, item.TopParamStack);
                    _owner._curParam = item.CurParam;
                }

                _owner._curNode = item.CurNode;				// Restore previous cur node.
                _owner._loopState = item.LoopState;			// Restore previous loop state
                _owner._isSingleNode = item.IsSingleNode;		// Restore previous single-node state

                RemoveLast();
                return true;
            }

            public ParamStackItem PrevParam(ParamStackItem item)
            {
                // Stops at the frame bottom so that param walking never crosses into the caller's
                // params.
                if (item == null || item == _paramStack.Bottom)
                    return null;
                return item.Prev;
            }

            public bool PushParam(AstNode execNode, AstNode valueNode)
            {
                return _paramStack.Push(execNode, valueNode);
            }

            public object PopParam(AstNode execNode)
            {
                if (!_paramStack.CanPop(execNode))
                    return null;
                return _paramStack.Pop();
            }

            public void PopAllParams(AstNode execNode)
            {
                // Pops only the params owned by this exec node, leaving params owned by outer
                // nodes in place.
                while (_paramStack.CanPop(execNode))
                    _paramStack.Pop();
            }

            public AseVarRef GetVariable(string varName)
            {
                return _varStack.GetVariable(varName);
            }

            public IAseVariableStore SetVariable(string varName, AseVariable var)
            {
                return _varStack.SetVariable(varName, var);
            }

            public void SetVariable(string varName, object value)
            {
                _varStack.SetVariable(varName, value);
            }

            protected override void OnFree(CallStackItem item)
            {
                item.Clear();
                base.OnFree(item);
            }
        }

        private enum WaitState
        {
            None,
            Sleep,
            Wait
        }


        protected AseEngine _engine;
        private IAseVariableStore _varStore;		// Our source of variables.
        private CallStack _callStack;				// Our execution stack.
        private AstNode _curNode;					// Our currently executing node.
        private bool _isSingleNode;					// So we know if our current node is in a block or not.
        private ParamStackItem _curParam;			// So we know which param we're executing.

        private object _curEvalValue;				// Latest Evaluate() value.  If we're not done, point returned here.
        private int _recursionCount;				// How many recursive calls are we in?
        private bool _loopState;					// Are we ready to loop?
        private WaitState _waitState;				// Are we sleeping or waiting?
        private uint _sleepStartTick;				// The time we started sleeping.
        private uint _sleepDuration;				// The time we want to sleep.
        private AseInterruptType _interruptType;	// Our interrupt type.
        private bool _execInternal = false;			// Flag so we know whether Evaluate() is being called internally.
        private Random _random = null;				// A place to put it.
        private ExecFinishedCallback _finishCallback = null;

        public virtual IAseVariableStore SharedVariableStore 
        { 
            get { return _varStore; }
            set { _varStore = value ?? _engine; }
        }
        public virtual IAseMacroStore MacroStore => _engine.MacroStore;
        public bool Paused { get; set; }
        public bool IsBlocked => Paused || _waitState != WaitState.None;
        public bool IsRunning => _curNode != null;
        public AseInterruptType InterruptType => _interruptType;
        public Random Random => _random;
        public AseContext ParentContext { get; set; }
        public IAseDebugger Debugger => _engine.Debugger;

        public AstNode CurrentNode => _curNode;
        public virtual string Description => null;

        // constructor
        public AseContext(AseEngine engine)
        {
            _engine = engine;
            _callStack = new CallStack(this);
            _random = new Random(Environment.TickCount);
            _varStore = _engine;
        }

        // copy constructor
        protected AseContext(AseContext other)
        {
            _engine = other._engine;
            _callStack = new CallStack(this, other._callStack);
            _random = new Random(Environment.TickCount);
            _varStore = other._varStore;
        }

        public object Evaluate(AseContextList list, AstNode node)
        {
            AseUpdateResult result = Execute(node);

            AseContext saveContext = null;				// For old context.
            // Set before the loop so that Update() calls reaching this context from the list
            // return at once instead of stepping it re-entrantly.
            _execInternal = true;
            if (list != null)
            {
                saveContext = list.CurExecContext;
                list.CurExecContext = this;			// So the methods we call will be executed in our context.
            }

            while (result != AseUpdateResult.Done && result != AseUpdateResult.Error)
            {
                // While a child context spawned by this one is still in the list, the whole list
                // is updated so the child can run and unpause this context.
                if (list != null && list.Any(l => l.ParentContext == this))
                    result = list.Update();
                else
                {
                    // A paused context with no child left to unpause it would spin this loop
                    // forever, so the pause is treated as an error.
                    if (Paused)
                        throw new InvalidOperationException("The AseContext was paused during a run loop");
                    result = DoUpdate();
                }
            }
            _execInternal = false;

            if (list != null)
                list.CurExecContext = saveContext;

            return _curEvalValue;
        }

        public AseUpdateResult Execute(AstNode node)
        {
            return Execute(node, AseInterruptType.Exclusive, null);
        }

        public virtual AseUpdateResult Execute(AstNode node, AseInterruptType interruptType, ExecFinishedCallback finishCallback)
        {
            // Only one run at a time: starting while a node is current fails instead of
            // overwriting the running position.
            if (node == null || IsRunning)
                return AseUpdateResult.Error;

            _interruptType = interruptType;
            _finishCallback = finishCallback;
            _loopState = false;
            node = GetExecNode(node, out _isSingleNode);
            if (node == null)
                return AseUpdateResult.Error;

            _curNode = node;
            return AseUpdateResult.Ok;
        }

        public AseUpdateResult Update()
        {
            // If we're being updated from within our own Evaluate() routine, don't update from here.
            // If we do, we'll have nasty recursion issues and things will execute the wrong way.
            if (_execInternal)
                return AseUpdateResult.Done;
            return DoUpdate();
        }

        public void Stop()
        {
            // Cancels only if some caller has read the token; otherwise the Lazy source is never
            // created.
            if (_contextStoppingTokenSource.IsValueCreated)
                _contextStoppingTokenSource.Value.Cancel();
            ResumeScreen();
        }

        public void UpdateScreen()
        {
            ResumeScreen();
            SuspendScreen();
        }

        public virtual void SuspendScreen() { }			// Optionally suspend screen updates.

        // Optionally resume screen updates.
        public virtual void ResumeScreen() { }

        public void Sleep(uint mSec)
        {
            // A sleep or wait already in progress is not extended or replaced.
            if (_waitState != WaitState.None)
                return;
            ResumeScreen();
            _waitState = WaitState.Sleep;
            _sleepDuration = mSec;
            _sleepStartTick = GetTickCount();
        }

        public void StartWait()
        {
            if (_waitState != WaitState.None)
                return;
            ResumeScreen();
            _waitState = WaitState.Wait;
        }

        public void EndWait()
        {
            if (_waitState != WaitState.Wait)
                return;
            SuspendScreen();
            _waitState = WaitState.None;
        }

        public bool PushParam(AstNode execNode, AstNode valueNode)
        {
            return _callStack.PushParam(execNode, valueNode);
        }

        public object PopParam(AstNode execNode)
        {
            return _callStack.PopParam(execNode);
        }


        //////////////////////////////////////////
        // IAstExecContext Implementation

        public AstExecResult ExecuteFunction(AstFunction funcNode, out object rtrnValue)
        {
            rtrnValue = null;
            if (funcNode == null)
                return AstExecResult.Ok;

            // First get the params we're passing.
            AseFunctionCall call = new(this, funcNode);

            // Look up our function name in our table.
            if (!call.MacroOnly && TryExecuteFunction(call.Name, out object rtrnVal, call.Params))
            {
                rtrnValue = rtrnVal;
                return AstExecResult.Ok;
            }

            // Allow for macro calls.
            if (ExecuteMacro(funcNode, call.Name, call.Params))
                return AstExecResult.PushRecurse;

            string page = "";
            if (this is ProjectSys.MpsContext.MpsExecContext mpsCtx && mpsCtx.CurrentPage != null)
                page = mpsCtx.CurrentPage.Name;

            int curLineNumber = CurrentNode == null ? -1 : CurrentNode.LineNumber + 1;
            string scriptName = CurrentNode != null && CurrentNode.ScriptNode != null ? CurrentNode.ScriptNode.ScriptName : "";
            string errStr = string.Format("Action/Macro '{0}' not found. Line {1}: '{2}' Script Name '{3}' Page '{4}' Context '{5}'", call.Name, curLineNumber, funcNode.TextLine, scriptName, page, Description);

            if (Debugger != null)
                Debugger.DebugPrint(errStr);
            else
                Trace.WriteLine(errStr);

            return AstExecResult.Ok;
        }

        // Variable access methods

        public AseVarRef GetVariable(string varName)
        {
            AseVarRef var = _callStack.GetVariable(varName);
            if (var != null)
                return var;
            return _varStore.GetVariable(varName);
        }

        public AseVarRef GetGlobal(string varName)
        {
            return _varStore.GetVariable(varName);
        }

        public IAseVariableStore SetGlobal(string varName, AseVariable var)
        {
            return _varStore.SetVariable(varName, var);
        }

        public AseVarRef GetLocal(string varName)
        {
            return _callStack.GetVariable(varName);
        }

        public IAseVariableStore SetLocal(string varName, AseVariable var)
        {
            return _callStack.SetVariable(varName, var);
        }

        public void SetLocal(string varName, object value)
        {
            // A value that is already an AseVariable is stored as the variable itself rather than
            // wrapped as a value.
            if (value != null && value is AseVariable var)
                SetLocal(varName, var);
            else
                _callStack.SetVariable(varName, value);
        }

        public virtual bool CanConvertType(object srcObj, Type srcType, bool srcIsThis, Type destType)
        {
            return AseType.CanConvertToType(srcObj, srcType, srcIsThis, destType);
        }

        public virtual object ConvertType(object srcObj, Type srcType, bool srcIsThis, Type destType)
        {
            return AseType.ConvertToType(srcObj, srcType, srcIsThis, destType);
        }

        public int Compare(object a, object b)
        {
            // Reference-equal values, including two nulls, compare equal. Otherwise null sorts
            // before any value.
            if (a == b) return 0;
            if (a == null) return -1;
            if (b == null) return 1;

            {
                // Handle case of one being a string
                string aStr = a as string;
                string bStr = b as string;
                // If either side is a string, the other is turned into text and the two are
                // compared case-insensitively. Example: 10 against "9" compares "10" to "9" and
                // gives a negative result.
                if (aStr != null || bStr != null)
                {
                    if (aStr == null)
                        aStr = a.ToString();
                    else if (bStr == null)
                        bStr = b.ToString();
                    if (aStr != null && bStr != null)
                        return string.Compare(aStr, bStr, StringComparison.OrdinalIgnoreCase);
                }
            }

            var aComp = a as IComparable;
            if (aComp != null)
            {
                try
                {
                    return aComp.CompareTo(b);
                }
                catch
                {
                }

                // Couldn't compare, so try to convert and compare to var
                b = ConvertType(b, b.GetType(), false, a.GetType());
                try
                {
                    return aComp.CompareTo(b);
                }
                catch { }

                // Values that cannot be compared always report "less than", so the result is not
                // symmetric for such pairs.
                return -1;
            }

            // Not comparable as is, so convert to the other's type and compare
            a = ConvertType(a, a.GetType(), false, b.GetType());
            var convertedComp = a as IComparable;
            if (convertedComp != null)
            {
                try
                {
                    return convertedComp.CompareTo(b);
                }
                catch { }
            }

            // I give up
            return -1;
        }

        protected virtual void SetCurNode(AstNode node) { }

        protected virtual bool TryExecuteFunction(string funcName, out object rtrnVal, params object[] paramVals)
        {
            return _engine.FunctionTable.TryExecute(this, funcName, out rtrnVal, paramVals);
        }

        private bool ExecuteMacro(AstFunction funcNode, string macroName, params object[] paramVals)
        {
            if (MacroStore == null || string.IsNullOrEmpty(macroName))
                return false;

            return MacroStore.GetMacro(macroName, out AstNode macroNode, out AseParamInfo[] macroParams) && ExecuteMacro(funcNode, macroNode, macroParams, paramVals);
        }

        // 7.0.0.15
        // pass in object[] to prevent split issue
        private bool ExecuteMacro(AstFunction funcNode, AstNode execNode, AseParamInfo[] paramArray, object[] paramVals)
        {
            if (execNode == null)
                return false;

            // The recursive frame has to be pushed before the parameters are set, so the
            // parameters become locals of the new frame and not of the caller.
            if (!PushStack(execNode, true, funcNode))
                return false;

            int numParams = paramArray?.Length ?? 0;
            int numVals = paramVals.Length;
            for (int i = 0; i < numParams; i++)
            {
                object paramVal;
                if (i < numVals)
                {
                    paramVal = paramVals[i];
                    // Boxed value types and value-like AseType objects are shallow-copied, so a
                    // macro that changes its parameter does not change the caller's value.
                    if (paramVal != null && (paramVal.GetType().IsValueType || (paramVal is AseType t && t.IsValueType)))
                    {
                        // The reflected MemberwiseClone is looked up once and cached in a static
                        // field shared by all contexts.
                        if (_memberWiseClone == null)
                            _memberWiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
                        paramVal = _memberWiseClone.Invoke(paramVal, null);
                    }
                }
                else
                {
                    paramVal = null;
                }

                // Extra arguments beyond the declared parameters are dropped. Declared parameters
                // with no argument are set to null.
                SetLocal(paramArray[i].Name, paramVal);
            }

            return true;
        }

        private bool PreExecuteParams(AstNode node)			// Execute any values for params.
        {
            if (node == null)
                return false;

            node.PreExecute(this, _loopState);

            // Some params were pushed before we got called, so those need to be executed.
            for (ParamStackItem param = _callStack.BottomParam; param != null; param = param.Next)
                param.ValueNode.PreExecute(this, _loopState);

            // Params are evaluated from the top of the stack downward through PrevParam.
            _curParam = _callStack.TopParam;
            return _curParam != null;
        }

        private AseUpdateResult UpdateParam()				// Execute one chunk of param.  Return AseUpdateResult.Ok if we need to wait to update.
        {											//  Otherwise return AseUpdateResult.Done when we're at the top level of our params.
            if (_curParam == null)
                return AseUpdateResult.Done;

            AstNode oldCurNode = _curNode;

            // A param holding a pending Task is resolved first. A fault or cancel returns Error at
            // once. A completed Task falls through with its result as the value.
            if (ProcessTaskResult(ref _curParam.Value, out AseUpdateResult result))
            {
                // The caller wants our finish on our own.
                if (result != AseUpdateResult.Done)
                    return result;
            }
            else
            {
                // Our node returns a value directly,so just get it.
                _curParam.Value = _curParam.ValueNode.Evaluate(this);
            }

            // Check if an exit loop node executed.
            if (_curNode != oldCurNode)
                return AseUpdateResult.Done;

            if (_curParam.Value is Task)
                return AseUpdateResult.Ok;

            // Otherwise, we're done with this param stack item; go to the next, and finish this update
            // while params are left, so the node runs only once all of them have values.
            AseUpdateResult retval = (_curParam.ValueNode.Type == AstType.Function) ? AseUpdateResult.Updating : AseUpdateResult.Done;
            _curParam = _callStack.PrevParam(_curParam);
            return _curParam == null ? retval : AseUpdateResult.Ok;
        }

        public virtual void NotifyParentContext()
        {
            // Release the parent context to let it continue - (paused while this context is running)
            if (ParentContext != null)
                ParentContext.Paused = false;
        }

        protected virtual AseUpdateResult DoUpdate()
        {
            if (Paused)
                return AseUpdateResult.Ok;

            if (_waitState == WaitState.Wait)
                return AseUpdateResult.Ok;

            if (_waitState == WaitState.Sleep)
            {
                // Unsigned subtraction keeps the elapsed value correct across one wrap of the
                // masked tick. Example: start 2147483000, now 500 gives a large uint, not a
                // negative number, so a wrap ends the sleep rather than hanging it.
                if (GetTickCount() - _sleepStartTick > _sleepDuration)
                {
                    _waitState = WaitState.None;
                    SuspendScreen();
                }
                else
                    return AseUpdateResult.Ok;
            }

            // Give the debugger a chance to stop us.
            if (Debugger?.ShouldExecute(this, _curNode) == false)
                return AseUpdateResult.Ok;

            AseUpdateResult result = UpdateParam();
            // Ok means a param is waiting and Continue means params were just prepared; either way
            // this step ends before the node executes.
            if (result == AseUpdateResult.Ok || result == AseUpdateResult.Continue)
                return result;

            // If we're not doing params, do our node.
            if (_curNode == null)
                return FinishExec(AseUpdateResult.Done);

            {
                // Do the params first if we're a function.
                ParamStackItem item = _callStack.BottomParam;
                // Params are prepared only once per node. If the bottom param already belongs to
                // _curNode, they have been pushed already.
                if (item == null || item.ExecNode != _curNode)
                {
                    // While an earlier result is still a pending Task, params are not prepared
                    // again, which avoids re-running the setup on each poll.
                    if (_curEvalValue is not Task && PreExecuteParams(_curNode))
                        return AseUpdateResult.Continue;
                }
            }

            // If we're done with params or didn't have any, execute the node.
            if (_curNode.CanExecute)
            {
                AstExecResult execResult = _curNode.Execute(this, _loopState, out AstNode temp, out object rtrnValue);
                _loopState = false;
                if (execResult == AstExecResult.Ok)
                    _callStack.PopAllParams(_curNode);
                else if (execResult == AstExecResult.Break || execResult == AstExecResult.Continue)
                {
                    // Break or continue is indicated so clean up the stack until we find the loop node
                    if (AseEvaluator.InLoop(_curNode))        // Check if we're really in a loop.
                    {
                        // Unwinds the block stack until the enclosing loop node is current.
                        // AseEvaluator.InLoop is checked first so this does not pop past the
                        // script root.
                        while (_curNode.Type != AstType.Loop)		// Go to top of loop stack.
                            PopStack();
                        if (execResult == AstExecResult.Break)
                            _loopState = false;			// Stop execution.
                        else
                            return AseUpdateResult.Ok;		// Loop again.
                    }
                }
                else if (execResult == AstExecResult.Return)
                {
                    // This returns from the current level of recursion
                    AstNode pushNode = PopStackLevel();
                    // A return from a macro that was called as a param goes back into param
                    // evaluation and stores the result there instead of in _curEvalValue.
                    if (pushNode != null && _curParam != null && _curParam.ValueNode == pushNode)
                    {
                        // The function we just returned from was a param, so got back to that param and continue.
                        _curParam.Value = rtrnValue;
                        _curParam = _callStack.PrevParam(_curParam);
                        return AseUpdateResult.Ok;
                    }
                    _curEvalValue = rtrnValue;
                }
                else if ((execResult == AstExecResult.PushBlock || execResult == AstExecResult.PushBlockLoop || execResult == AstExecResult.PushRecurse) && temp != null && CanPushStack(temp, true))
                {
                    // Now we must push it onto the stack: save current var's state and start executing this node
                    if (execResult == AstExecResult.PushBlockLoop)
                        _loopState = true;
                    PushStack(temp, execResult == AstExecResult.PushRecurse, _curNode);
                    return AseUpdateResult.Ok;
                }
            }
            else
            {
                // We're an eval node, so evaluate the node and push it as our current evaluate value.
                AstNode oldCurNode = _curNode;
                if (ProcessTaskResult(ref _curEvalValue, out AseUpdateResult result2))
                {
                    // The caller wants our finish on our own.
                    if (result2 != AseUpdateResult.Done)
                        return result2;
                }
                else
                    _curEvalValue = _curNode.Evaluate(this);

                // Check if an exit loop node executed.
                if (_curNode != oldCurNode)
                    return AseUpdateResult.Ok;

                if (_curEvalValue is Task)
                    return AseUpdateResult.Ok;
            }

            // Go to next node
            while (_curNode != null)
            {
                // A single-node run has no siblings, so it ends after its one node instead of
                // following Next.
                if (_isSingleNode)
                    _curNode = null;
                else
                    _curNode = _curNode.Next;
                if (_curNode != null)
                    break;

                // Finished block, so pop back down.
                if (!PopStack())
                {
                    // If we're paused, that means a condition wasn't met, so return to keep the updates working towards the condition
                    if (_waitState != WaitState.None || Paused)
                        return AseUpdateResult.Ok;
                    // Otherwise, our script ended, so stop the update process
                    return FinishExec(AseUpdateResult.Done);
                }
                // If we just popped a loop node
                if (_loopState)
                    break;
            }

            return AseUpdateResult.Ok;
        }

        // Return true if a task was processed, in which case aseUpdateResult will contain the proper return value.
        private bool ProcessTaskResult(ref object value, out AseUpdateResult aseUpdateResult)
        {
            aseUpdateResult = AseUpdateResult.Continue;

            if (value is Task task)
            {
                // Result is read through reflection because a non-generic Task has no Result
                // property; in that case the value becomes null.
                var pi = task.GetType().GetProperty("Result");
                switch (task.Status)
                {
                    case TaskStatus.RanToCompletion:
                        value = pi?.GetValue(task);
                        aseUpdateResult = AseUpdateResult.Done;
                        break;
                    case TaskStatus.Faulted:
                    case TaskStatus.Canceled:
                        aseUpdateResult = AseUpdateResult.Error;
                        value = null;
                        break;
                    default:
                        // Task is still running, so just return to update later.
                        aseUpdateResult = AseUpdateResult.Ok;
                        break;
                }
            }

            // Return true if aseUpdateResult was set to something other than AseUpdateResult.Continue
            return aseUpdateResult != AseUpdateResult.Continue;
        }

        private AseUpdateResult FinishExec(AseUpdateResult result)
        {
            _finishCallback?.Invoke(_curEvalValue);
            NotifyParentContext();
            return result;
        }

        private AstNode GetExecNode(AstNode node, out bool isSingleNode)
        {
            if (node == null)
            {
                isSingleNode = false;
                return null;
            }
            else if (!node.IsExecutableBlock)
            {
                isSingleNode = true;
                return node;
            }
            else if (node.NumChildren <= 0)
            {
                isSingleNode = false;
                return null;
            }
            else
            {
                isSingleNode = false;
                return node.Children.First;
            }
        }

        private uint GetTickCount()
        {
            // Masks off the sign bit so the tick stays non-negative after the int wraps; the
            // result runs 0..int.MaxValue, so elapsed time is computed with unsigned subtraction.
            return Convert.ToUInt32(Environment.TickCount & int.MaxValue);
        }

        // All stacks flow through this code.  Call Pop() to pop calls later.
        // In addition to the node, you pass in a bool telling if this is a recursive call.
        //	If it is recursive, we need to set up new parameter info on the stack to shadow the old.
        //	If it isn't recursive, the old params will be in scope still.

        protected bool CanPushStack(AstNode node, bool isRecurse)
        {
            // Limits the nesting depth to 1000 recursive levels. isRecurse is not used here, so
            // plain block pushes are refused at the limit as well.
            return node != null && _recursionCount < _maxRecursionCount;
        }

        protected bool PushStack(AstNode node, bool isRecurse, AstNode pushNode)
        {
            if (!CanPushStack(node, isRecurse) || !_callStack.Push(GetExecNode(node, out bool isSingleNode), isRecurse, isSingleNode, pushNode))
                return false;

            if (isRecurse)
                ++_recursionCount;
            return true;
        }

        protected bool PopStack()
        {
            // The flag is read before Pop frees the item, because OnFree clears it.
            bool isRecurse = _callStack.Count > 0 && _callStack.Last.IsRecurse;
            if (!_callStack.Pop())
                return false;
            if (isRecurse)
                --_recursionCount;
            return true;
        }

        // Returns the AstNode that was most recently executed on this level, if available
        protected AstNode PopStackLevel()
        {
            AstNode pushNode = null;
            var item = _callStack.Last;
            while (item != null)
            {
                bool isRecurse = item.IsRecurse;
                AstNode node = item.PushNode;
                // Pops until the first recursive item has been removed, or until the stack is
                // empty. The PushNode of the last item popped names the call site being returned
                // to.
                if (!PopStack() || isRecurse)
                {
                    pushNode = node;
                    break;
                }
                item = _callStack.Last;
            }
            // Returning with no recursive item left ends the whole run.
            if (pushNode == null)
                _curNode = null;
            return pushNode;
        }
    }
}
