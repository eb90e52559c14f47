/*
 * Implements an intrusive doubly linked list: nodes derive from LinkListNode and carry their own
 * prev and next links, so a node's links can describe only one list. LinkList itself keeps just
 * the head, tail, count and a cursor. The First, Last, Next and Prev getters move that cursor, and
 * Add, Insert, Remove and Swap reposition it. Add, Insert and Remove update the count and call the
 * list's OnAdd or OnRemove hook, then the node's OnAdded or OnRemoved, while Move, ToEnd, Swap and
 * Sort only relink. The To*List methods transfer nodes between lists, and Clone copies each node
 * through its own Clone.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;

namespace PelteMex.Core
{
    public class LinkListNode<THISTYPE> : ICloneable
        where THISTYPE : LinkListNode<THISTYPE>
    {
        /// <summary>
        /// Internal so LinkList can rewire them; Add and Insert overwrite both links, so a node
        /// placed in a second list is no longer correctly linked in the first.
        /// </summary>
        protected internal THISTYPE _prev;
        protected internal THISTYPE _next;

        public THISTYPE Prev { get { return this._prev; } }
        public THISTYPE Next { get { return this._next; } }

        public LinkListNode()
        {
            this.init();
        }

        /// <summary>
        /// MemberwiseClone copies every field shallowly, so a subclass's reference fields are
        /// shared with the source, while clearing the links leaves the copy unattached.
        /// </summary>
        public virtual THISTYPE Clone()
        {
            THISTYPE dstNode = (THISTYPE)this.MemberwiseClone();
            dstNode._prev = null;
            dstNode._next = null;
            return dstNode;
        }

        public virtual void OnAdded() { }  // sent when node is added to a list
        public virtual void OnRemoved() { }  // sent when node is removed from a list

        object ICloneable.Clone()
        {
            return this.Clone();
        }

        private void init()
        {
            this._prev = null;
            this._next = null;
        }
    }

    [DebuggerDisplay("Count = {Count}")]
    public class LinkList<NODETYPE> : IEnumerable<NODETYPE>, ICloneable
        where NODETYPE : LinkListNode<NODETYPE>
    {
        /// <summary>
        /// The sort swaps a pair only when the result is positive, and descending order negates
        /// only results of exactly 1 and -1.
        /// </summary>
        public delegate int SortCallback(NODETYPE item_1, NODETYPE item_2, object userData);

        public int Count { get { return this._numItems; } }
        /// <summary>
        /// The setter accepts any node without checking that it belongs to this list.
        /// </summary>
        public NODETYPE Current
        {
            get { return this._curItem; }
            set { this._curItem = value; }
        }
        /// <summary>
        /// Reading First also moves the cursor to the head, so a following Next returns the second
        /// node.
        /// </summary>
        public NODETYPE First
        {
            get
            {
                this._curItem = this._items;
                return this._curItem;
            }
        }
        public NODETYPE Last
        {
            get
            {
                this._curItem = this._lastItem;
                return this._curItem;
            }
        }
        /// <summary>
        /// Past the tail, the cursor becomes null and stays null until First or Last resets it.
        /// </summary>
        public NODETYPE Next
        {
            get
            {
                if (this._curItem != null)
                {
                    this._curItem = this._curItem._next;
                }
                return this._curItem;
            }
        }
        public NODETYPE Prev
        {
            get
            {
                if (this._curItem != null)
                {
                    this._curItem = this._curItem._prev;
                }
                return this._curItem;
            }
        }
        /// <summary>
        /// Walks from the head, so access is linear in the index. It returns null instead of
        /// throwing when out of range and does not move the cursor.
        /// </summary>
        public NODETYPE this[int nItemIdx]
        {
            get
            {
                if ((nItemIdx < 0) ||
                     (nItemIdx >= this._numItems))
                {
                    return null;
                }
                NODETYPE item = this._items;
                for (int cnt = 0; (item != null) && (cnt < nItemIdx); item = item._next, cnt++) { }
                return item;
            }
        }

        protected int _numItems;
        /// <summary>
        /// Head of the list; Add and Insert treat a null head as an empty list.
        /// </summary>
        protected NODETYPE _items;
        protected NODETYPE _lastItem;
        protected NODETYPE _curItem;

        public LinkList()
        {
            this.Reset();
        }

        public LinkList<NODETYPE> Clone()
        {
            LinkList<NODETYPE> destList = new LinkList<NODETYPE>();
            this.DoClone(destList);
            return destList;
        }

        object ICloneable.Clone()
        {
            return this.Clone();
        }
        /// <summary>
        /// Appends at the tail without unlinking the item from any list it was in, which is why the
        /// To*List methods call Remove first. The cursor moves to the new item.
        /// </summary>
        public NODETYPE Add(NODETYPE item)
        {
            if (item == null)
            {
                return null;
            }
            item._next = null;
            item._prev = this._lastItem;
            if (this._items == null)
            {
                this._items = this._lastItem = item;
            }
            else
            {
                this._lastItem._next = item;
                this._lastItem = item;
            }
            this._curItem = item;
            this._numItems++;
            OnAdd(item);
            item.OnAdded();
            return item;
        }
        /// <summary>
        /// When the list is empty, insert_after is ignored and the item is appended. Otherwise a
        /// null insert_after makes the item the new head. insert_after is not checked for
        /// membership.
        /// </summary>
        public NODETYPE Insert(NODETYPE item, NODETYPE insert_after)
        {
            if (item == null)
            {
                return null;
            }
            if (this._items == null)
            {
                return this.Add(item);
            }
            // The tail is compared before relinking, while insert_after still describes the old
            // layout.
            if (insert_after == this._lastItem)
            {
                this._lastItem = item;
            }
            if (insert_after == null)
            {
                item._prev = null;
                item._next = this._items;
                this._items._prev = item;
                this._items = item;
            }
            else
            {
                if (insert_after._next != null)
                {
                    insert_after._next._prev = item;
                }
                item._next = insert_after._next;
                item._prev = insert_after;
                insert_after._next = item;
            }
            this._curItem = item;
            this._numItems++;
            OnAdd(item);
            item.OnAdded();
            return item;
        }

        /// <summary>
        /// Unlinks item and updates the cursor: removing the head moves the cursor to the new head,
        /// and removing another cursor node moves it to the previous node. For example, with A B C
        /// and the cursor on B, Remove(B) leaves the cursor on A, so Next yields C. The removed
        /// node keeps its own stale links.
        /// </summary>
        public bool Remove(NODETYPE item)
        {
            if (item == null)
            {
                return false;
            }
            // This membership scan makes Remove linear, and it returns false for nodes of other
            // lists instead of corrupting this one.
            if (!this.Contains(item))
            {
                return false;
            }
            if (item == this._lastItem)
            {
                this._lastItem = item._prev;
            }
            if (item == this._items)
            {
                this._items = item._next;
                if (item == this._curItem)
                {
                    this._curItem = item._next;
                }
            }
            else if (item == this._curItem)
            {
                this._curItem = item._prev;
            }
            if (item._prev != null)
            {
                item._prev._next = item._next;
            }
            if (item._next != null)
            {
                item._next._prev = item._prev;
            }
            this._numItems--;
            OnRemove(item);
            item.OnRemoved();
            return true;
        }

        public bool RemoveFirst()
        {
            return this.Remove(this._items);
        }

        public bool RemoveLast()
        {
            return this.Remove(this._lastItem);
        }

        /// <summary>
        /// Removes node by node so OnRemove and OnRemoved fire for each, then Reset clears the
        /// cursor left by the last removal.
        /// </summary>
        public bool Clear()
        {
            NODETYPE item = this._items;
            while (item != null)
            {
                NODETYPE nextItem = item._next;
                this.Remove(item);
                item = nextItem;
            }
            this.Reset();
            return true;
        }

        /// <summary>
        /// Drops the head, tail and cursor without unlinking nodes or running hooks; the nodes keep
        /// their links to one another.
        /// </summary>
        public void Reset()
        {
            this._numItems = 0;
            this._items = this._lastItem = this._curItem = null;
        }

        /// <summary>
        /// Compares references while walking from the head, so cost is linear in Count.
        /// </summary>
        public bool Contains(NODETYPE item)
        {
            for (NODETYPE lst_item = this._items; lst_item != null; lst_item = lst_item._next)
            {
                if (lst_item == item)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Zero-based position by reference, or -1 when the item is absent.
        /// </summary>
        public int IndexOf(NODETYPE item)
        {
            NODETYPE lst_item = this._items;
            int idx = 0;
            while (lst_item != null)
            {
                if (lst_item == item)
                {
                    return idx;
                }
                lst_item = lst_item._next;
                idx++;
            }
            return -1;
        }

        /// <summary>
        /// Relinks pItem directly after pAfterItem, or at the head when pAfterItem is null. Count,
        /// cursor and hooks stay unchanged and membership is not checked. For example, Move(C, A)
        /// on A B C first joins B to nothing after it, then gives A C B.
        /// </summary>
        public bool Move(NODETYPE pItem, NODETYPE pAfterItem)
        {
            if (pItem == null)
            {
                return false;
            }

            // Yank pItem out
            if (pItem._prev != null)
            {
                pItem._prev._next = pItem._next;
            }
            if (pItem._next != null)
            {
                pItem._next._prev = pItem._prev;
            }
            if (pItem == this._items)
            {
                this._items = pItem._next;
            }
            if (pItem == this._lastItem)
            {
                this._lastItem = pItem._prev;
            }

            // The head may have just changed to pItem's old successor, so the new head's prev link
            // is set only when one exists.
            if (pAfterItem == null)
            {
                pItem._prev = null;
                pItem._next = this._items;
                if (this._items != null)
                {
                    this._items._prev = pItem;
                }
                this._items = pItem;
            }
            else
            {
                pItem._prev = pAfterItem;
                pItem._next = pAfterItem._next;
                if (pAfterItem._next != null)
                {
                    pAfterItem._next._prev = pItem;
                }
                pAfterItem._next = pItem;
                if (pAfterItem == this._lastItem)
                {
                    this._lastItem = pItem;
                }
            }

            return true;
        }

        /// <summary>
        /// Moves pItem to the tail without hooks or count changes; ToEnd(A) on A B C gives B C A.
        /// </summary>
        public bool ToEnd(NODETYPE pItem)
        {
            if (pItem == null)
            {
                return false;
            }

            // Already last means nothing to relink, and this also covers a single-node list.
            if (pItem == this._lastItem)
            {
                return true;
            }
            if (pItem == this._items)
            {
                this._items = pItem._next;
            }

            if (pItem._prev != null)
            {
                pItem._prev._next = pItem._next;
            }
            if (pItem._next != null)
            {
                pItem._next._prev = pItem._prev;
            }
            pItem._prev = this._lastItem;
            pItem._next = null;
            if (this._lastItem != null)
            {
                this._lastItem._next = pItem;
            }
            this._lastItem = pItem;
            return true;
        }

        /// <summary>
        /// Exchanges two neighbouring nodes, treating its item1 as the node directly before item2.
        /// With bmove_down true that is the first argument, so Swap(A, B, true) on A B C gives B A
        /// C. With false the arguments are exchanged first, so Swap(B, A, false) also gives B A C.
        /// </summary>
        public void Swap(NODETYPE item1, NODETYPE item2, bool bmove_down)
        {
            if (!bmove_down)
            {
                NODETYPE item_temp = item1;
                item1 = item2;
                item2 = item_temp;
            }

            NODETYPE prev1 = item1._prev;
            NODETYPE next2 = item2._next;
            item1._next = next2;
            item2._prev = prev1;
            item1._prev = item2;
            item2._next = item1;
            if (item1._next != null)
            {
                item1._next._prev = item1;
            }
            if (item2._prev != null)
            {
                item2._prev._next = item2;
            }

            // Fix up list head and tail
            NODETYPE search_item = item1;
            NODETYPE replace_item = item2;
            if (!bmove_down)
            {
                search_item = item2;
                replace_item = item1;
            }

            // Both ends are tested against both nodes, so the head and tail follow the pair in
            // either orientation. search_item is the node passed first, and the cursor ends on it.
            if (this._items == search_item)
            {
                this._items = replace_item;
            }
            else if (this._items == replace_item)
            {
                this._items = search_item;
            }

            if (this._lastItem == search_item)
            {
                this._lastItem = replace_item;
            }
            else if (this._lastItem == replace_item)
            {
                this._lastItem = search_item;
            }

            this._curItem = search_item;
        }

        /// <summary>
        /// Returns true whenever both arguments are non-null, since the result of Remove is not
        /// consulted. Remove runs before Add so the item's links are free when the target list
        /// relinks them.
        /// </summary>
        public bool ToList(NODETYPE item, LinkList<NODETYPE> list)
        {
            if ((item == null) || (list == null))
            {
                return false;
            }
            this.Remove(item);
            list.Add(item);
            return true;
        }

        public bool ToListAt(NODETYPE item, LinkList<NODETYPE> list, NODETYPE insertAfter)
        {
            if ((item == null) || (list == null))
            {
                return false;
            }
            this.Remove(item);
            list.Insert(item, insertAfter);
            return true;
        }

        public bool ToListAtEnd(NODETYPE item, LinkList<NODETYPE> list)
        {
            if ((item == null) || (list == null))
            {
                return false;
            }
            this.Remove(item);
            // Inserting after the target's Last appends the item; reading Last moves the target's
            // cursor, and Insert then sets it to the item.
            list.Insert(item, list.Last);
            return true;
        }

        /// <summary>
        /// Moves this list's tail to the end of list; returns false when this list is empty or list
        /// is null.
        /// </summary>
        public bool LastToList(LinkList<NODETYPE> list)
        {
            if ((this._lastItem == null) || (list == null))
            {
                return false;
            }
            NODETYPE item = this._lastItem;
            this.Remove(item);
            list.Add(item);
            return true;
        }

        public bool LastToListAt(LinkList<NODETYPE> list, NODETYPE insertAfter)
        {
            if ((this._lastItem == null) || (list == null))
            {
                return false;
            }
            NODETYPE item = this._lastItem;
            this.Remove(item);
            list.Insert(item, insertAfter);
            return true;
        }

        public void Sort(SortCallback sortCallback, object userData)
        {
            this.Sort(sortCallback, true, userData);
        }

        /// <summary>
        /// Copies the nodes into an array, Shell-sorts the array with gaps of half the count,
        /// halving each round, and then rebuilds every link in array order. The count is unchanged
        /// and no hooks run.
        /// </summary>
        public void Sort(SortCallback sortCallback, bool ascending, object userData)
        {
            int cmp;
            int s = this._numItems;
            if ((this._numItems == 0) || (sortCallback == null))
            {
                return;
            }

            // Shell sort
            // this isn't the most efficient method possible, but it is
            // the least complicated. And because linklists aren't
            // really designed for dealing with random access increments, sorting
            // them isn't exactly going to be a super-fast operation anyway.
            // Also, to make it easier, the algorithm works on an array,
            // not the actual item nodes.
            int i = 0;
            NODETYPE[] list = new NODETYPE[this._numItems];
            for (NODETYPE item = this._items; item != null; item = item._next)
            {
                list[i++] = item;
            }

            int gap, ary;
            // For 5 items the gaps are 2 and then 1, and the last pass is a plain insertion sort.
            for (gap = s / 2; gap > 0; gap /= 2)
            {
                ary = gap;
                while (ary <= (s - 1))
                {
                    // j is one-based: idx1 is ary - gap and idx2 is ary. For gap 2 and ary 2 it
                    // compares list[0] with list[2], and after a swap j drops to -1, ending the
                    // walk.
                    int j = ary - gap + 1;
                    while (j >= 1)
                    {
                        int idx1 = j - 1;
                        int idx2 = j + gap - 1;
                        NODETYPE item1 = list[idx1];
                        NODETYPE item2 = list[idx2];
                        cmp = sortCallback(item1, item2, userData);
                        if (!ascending)
                        {
                            if (cmp == 1)
                            {
                                cmp = -1;
                            }
                            else if (cmp == -1)
                            {
                                cmp = 1;
                            }
                        }

                        // A non-positive result means this pair is in order and, by the earlier
                        // passes, so are the pairs further back in this gap chain.
                        if (cmp <= 0)
                        {
                            break;
                        }
                        NODETYPE tmp = item1;
                        list[idx1] = list[idx2];
                        list[idx2] = tmp;
                        j -= gap;
                    }
                    ary++;
                }
            }

            // Rebuilds every prev and next link from the array; a single node ends with both links
            // null.
            list[0]._prev = null;
            if (this._numItems > 1)
            {
                list[0]._next = list[1];
                for (i = 1; i < (this._numItems - 1); i++)
                {
                    list[i]._prev = list[i - 1];
                    list[i]._next = list[i + 1];
                }
                list[i]._prev = list[i - 1];
                list[i]._next = null;
            }
            else
            {
                list[0]._next = null;
            }
            this._items = list[0];
            this._lastItem = list[this._numItems - 1];
        }

        /// <summary>
        /// Steps with the node's own Next, not the list cursor, so a foreach leaves the cursor
        /// where it was.
        /// </summary>
        public IEnumerator<NODETYPE> GetEnumerator()
        {
            if (this._numItems > 0)
            {
                NODETYPE node = this._items;
                while (node != null)
                {
                    yield return node;
                    node = node.Next;
                }
            }
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// this.First moves this list's cursor to the head, and the walk uses node.Next, so the
        /// cursor stays there. Each copy goes through destList.Add, which runs the target's OnAdd,
        /// and TreeList uses that hook to parent the copies.
        /// </summary>
        protected void DoClone(LinkList<NODETYPE> destList)
        {
            for (NODETYPE node = this.First; node != null; node = node.Next)
            {
                destList.Add(node.Clone());
            }
        }
        /// <summary>
        /// OnAdd runs before the node's own OnAdded, and OnRemove before OnRemoved.
        /// </summary>
        protected virtual void OnAdd(NODETYPE item) { }
        protected virtual void OnRemove(NODETYPE item) { }
    }
}
