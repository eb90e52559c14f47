/*
 * Keeps the engine's live contexts in a linked list, steps each of them on every update and tracks
 * whether an exclusive-interrupt context is running. Adding a context is split in two: PreAdd
 * makes the new context current, pausing and parenting the running one for an exclusive interrupt,
 * and PostAdd restores the previous current context and keeps the new one only if its first run
 * did not finish it. Update drops contexts that report Done or Idle and folds the results into one
 * list-level result. The exclusive flag raises an event whenever its value flips.
 * NewPageFromTemplateData bundles a template page path and name, a new page path and name, and a
 * value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PelteMex.Core;

namespace PelteMex.AseCore.Engine
{
    public class NewPageFromTemplateData
    {
        public string TemplatePagePathAndName;
        public string NewPagePath;
        public string NewPageName;
        public object VariableValue;

        public NewPageFromTemplateData(string templatePagePathAndName, string newPagePath, string newPageName, object variableValue)
        {
            TemplatePagePathAndName = templatePagePathAndName;
            NewPagePath = newPagePath;
            NewPageName = newPageName;
            VariableValue = variableValue;
        }
    }

    public class AseContextList : IEnumerable<AseContext>
    {
        public delegate void OnExecutingExclusiveChangedHandler(AseContextList contextList, bool isExecutingExclusive);
        public event OnExecutingExclusiveChangedHandler OnExecutingExclusiveChanged;

        private readonly LinkList<AseContext> _list;
        private bool _isExecutingExclusive;

        protected AseEngine _engine;
        public AseEngine Engine
        {
            get { return _engine; }
        }
        
        public bool IsRunning
        {
            get { return _list.Count > 0; }
        }

        public bool IsAllBlocked
        {
            // An empty list reports false here, because All over an empty sequence would otherwise
            // return true.
            get
            {
                if (_list.Count > 0)
                {
                    return _list.All(c => c.IsBlocked);
                }
                return false;
            }
        }

        public bool IsExecutingExclusive
        {
            get
            {
                return _isExecutingExclusive;
            }
            private set
            {
                // The event fires only on a real change, so setting the same value twice is
                // silent.
                var old = _isExecutingExclusive;
                _isExecutingExclusive = value;
                if (_isExecutingExclusive != old)
                {
                    OnExecutingExclusiveChanged?.Invoke(this, _isExecutingExclusive);
                }                
            }
        }

        /// <summary>
        /// Holds the context being stepped during Update, or the new context during an add; Update
        /// leaves it null when it returns.
        /// </summary>
        public AseContext CurExecContext { get; set; }

        public AseContextList(AseEngine engine)
        {
            _engine = engine;
            _list = new LinkList<AseContext>();
        }

        /// <summary>
        /// An add is refused only when no context is executing, the request is exclusive and an
        /// exclusive context already runs; adds made from inside a running context are always
        /// allowed.
        /// </summary>
        public bool CanAdd(AseInterruptType interruptType)
        {
            if (CurExecContext == null)
            {
                if (interruptType == AseInterruptType.Exclusive)
                {
                    if (IsExecutingExclusive)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// After one pass, the result is Done if the list is empty, Ok if any context returned Ok,
        /// otherwise Continue. For example, contexts returning Ok, Done and Continue leave two in
        /// the list with numOk at 1, so the result is Ok.
        /// </summary>
        public AseUpdateResult Update()
        {
            int numOk = 0;
            bool removedItem = false;

            for (var item = _list.First; item != null; /* nothing, advance below */)
            {
                CurExecContext = item;
                // Update, and save .Next in case the context is destroyed
                var next = item.Next;
                var result = item.Update();
                if ((result == AseUpdateResult.Done) || (result == AseUpdateResult.Idle))
                {
                    _list.Remove(item);
                    item.Debugger?.NotifyContextChanged(Base.DebuggerContextChangeType.ContextRemoved, item);
                    removedItem = true;
                }
                else if (result == AseUpdateResult.Ok)
                {
                    numOk++;
                }
                item = next;
            }
            // Cleared so that adds made after the pass are treated as coming from outside any
            // context.
            CurExecContext = null;
            // Recalculate exclusive execution
            if (removedItem)
            {
                IsExecutingExclusive = NumExclusive() > 0;
            }

            if (_list.Count <= 0)
            {
                return AseUpdateResult.Done;
            }
            else if (numOk > 0)
            {
                return AseUpdateResult.Ok;
            }

            return AseUpdateResult.Continue;
        }

        public void StopAll()
        {
            StopAll(null);
        }

        /// <summary>
        /// Stops and removes every context other than except, and a null except spares none; the
        /// exclusive flag is then cleared regardless of the spared context.
        /// </summary>
        public void StopAll(AseContext except)
        {
            for (var item = _list.First; item != null; /* nothing, advance below */)
            {
                // Next is read before Remove so that the walk can go on past the removed node.
                var next = item.Next;
                if (item != except)
                {
                    item.Stop();
                    _list.Remove(item);
                    item.Debugger?.NotifyContextChanged(Base.DebuggerContextChangeType.ContextRemoved, item);
                }
                item = next;
            }
            IsExecutingExclusive = false;
        }

        // NOTE: It is important to realize that a context can start, sleep, and
        //       stop all in one call. Care needs to be taken that the context
        //       is in a valid state to call Execute and that the context ends
        //       in the correct state (i.e. if Parent context needs to have some
        //       method called on it, it needs to be done here).
        protected bool PreAdd(AseContext newContext, AseInterruptType interruptType, out AseContext prevContext)
        {
            // Only an exclusive interrupt pauses the running context and becomes its child; PreAdd
            // always returns true, and the caller must hand prevContext to PostAdd so that
            // CurExecContext is restored.
            if (CurExecContext != null)
            {
                if (interruptType == AseInterruptType.Exclusive)
                {
                    CurExecContext.Paused = true;
                    newContext.ParentContext = CurExecContext;
                }
            }
            prevContext = CurExecContext;
            CurExecContext = newContext;
            return true;
        }

        protected AseUpdateResult PostAdd(AseContext prevContext, AseContext newContext, AseUpdateResult execResult)
        {
            // Idle means the new context ended during its first run, so its parent is notified and
            // it is not listed; Done is dropped without notice; any other result keeps it and may
            // set the exclusive flag.
            CurExecContext = prevContext;
            switch (execResult)
            {
                case AseUpdateResult.Idle:
                    if (newContext != null)
                    {
                        newContext.NotifyParentContext();
                    }
                    break;
                case AseUpdateResult.Done:
                    break;
                default:
                    _list.Add(newContext);
                    newContext.Debugger?.NotifyContextChanged(Base.DebuggerContextChangeType.ContextAdded, newContext);
                    if (newContext.InterruptType == AseInterruptType.Exclusive)
                    {
                        IsExecutingExclusive = true;
                    }
                    break;
            }
            return execResult;
        }

        private int NumExclusive()
        {
            int count = 0;
            for(var item = _list.First; item != null; item = item.Next)
            {
                // Exclusive contexts still in the list but no longer running are not counted, so
                // they do not hold the flag on.
                if (item.IsRunning && item.InterruptType == AseInterruptType.Exclusive)
                {
                    count++;
                }
            }
            return count;
        }

        public IEnumerator<AseContext> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
