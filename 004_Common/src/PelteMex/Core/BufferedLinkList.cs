/*
 * Keeps its nodes in an allocated LinkList and recycles removed nodes through a second, free
 * LinkList instead of discarding them. Add takes a pooled node first and creates a new node only
 * while the allocated count is below the cap, where a cap of 0 means no cap; otherwise it returns
 * null. Remove moves a node from the allocated list to the pool and then calls OnFree. The
 * navigation properties pass straight through to the allocated list, so they share and move its
 * cursor. TrimExcess empties the pool.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PelteMex.Core
{
    [DebuggerDisplay("Count = {Count}")]
    public class BufferedLinkList<NODETYPE>
        where NODETYPE : LinkListNode<NODETYPE>, new()
    {
        public int Count { get { return this._allocList.Count; } }
        public NODETYPE Current
        {
            get { return this._allocList.Current; }
            set { this._allocList.Current = value; }
        }
        public NODETYPE First { get { return this._allocList.First; } }
        public NODETYPE Last { get { return this._allocList.Last; } }
        public NODETYPE Next { get { return this._allocList.Next; } }
        public NODETYPE Prev { get { return this._allocList.Prev; } }

        protected LinkList<NODETYPE> _allocList;
        protected LinkList<NODETYPE> _freeList;
        /// <summary>
        /// Limit on the allocated list's count; 0 means unlimited, and pooled nodes do not count
        /// toward it.
        /// </summary>
        protected int _maxAllocated;

        public BufferedLinkList() : this(0) { }
        public BufferedLinkList(int maxSize)
        {
            this._maxAllocated = maxSize;
            this._allocList = new LinkList<NODETYPE>();
            this._freeList = new LinkList<NODETYPE>();
        }

        /// <summary>
        /// Uses the same conditions as Add. For example, with a cap of 2, two nodes allocated and
        /// an empty pool, it returns false.
        /// </summary>
        public bool CanAdd()
        {
            if ((this._freeList.Count > 0) ||
                 (this._maxAllocated == 0) ||
                 (this._allocList.Count < this._maxAllocated))
            {
                return true;
            }
            return false;
        }

        public NODETYPE Add()
        {
            NODETYPE item = null;
            if (this._freeList.Count > 0)
            {
                // A reused node gets new links from the allocated list's Add, but any other fields
                // keep whatever they held when it was freed, unless OnFree reset them.
                item = this._freeList.First;
                this._freeList.Remove(item);
            }
            else if ((this._maxAllocated == 0) ||
                      (this._allocList.Count < this._maxAllocated))
            {
                item = new NODETYPE();
            }

            // item stays null only when the pool is empty and the cap is reached, and the caller
            // then receives null.
            if (item != null)
            {
                this._allocList.Add(item);
            }
            return item;
        }

        public bool CanRemove()
        {
            if (this._allocList.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The allocated list's Remove refuses nodes it does not hold, so the node is pooled only
        /// after it was actually unlinked.
        /// </summary>
        public bool Remove(NODETYPE item)
        {
            if (!this._allocList.Remove(item))
            {
                return false;
            }
            this._freeList.Add(item);
            OnFree(item);
            return true;
        }

        public bool RemoveFirst()
        {
            // On an empty list First is null, so Remove returns false.
            return this.Remove(this._allocList.First);
        }

        public bool RemoveLast()
        {
            return this.Remove(this._allocList.Last);
        }

        public bool Clear()
        {
            // The next node is read before Remove because adding the node to the pool overwrites
            // its _next link.
            NODETYPE item = this._allocList.First;
            while (item != null)
            {
                NODETYPE nxtItem = item.Next;
                this.Remove(item);
                item = nxtItem;
            }
            return true;

        }

        public void TrimExcess()
        {
            // Pooled nodes are unlinked from the pool, with their OnRemoved hooks run, and later
            // Add calls create fresh nodes.
            this._freeList.Clear();
        }

        /// <summary>
        /// Runs after the node is already in the pool; override it to reset a node before reuse.
        /// </summary>
        protected virtual void OnFree(NODETYPE item) { }
    }
}
