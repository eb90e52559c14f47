/*
 * Keeps a back/forward navigation history as a list of items, where CurIdx marks the current item
 * and is -1 when the list is empty. Add disposes and drops every entry ahead of the current one,
 * drops the oldest entry when the cap is reached, and makes the new item current. Back, Forward
 * and the preview methods all move through Advance. Advance clamps the step count, restores each
 * entry it passes, and raises PreNavigate, PostNavigate and, optionally, StackChanged. Preview
 * moves are measured from the index saved by PreviewStart, and they raise StackChanged once, from
 * PreviewEnd.
 */
using System.Collections.Generic;

namespace PelteMex.Core
{
    public class HistoryStack
    {
        public delegate void StackChangedEvent();
        public delegate void PreNavigateEvent();
        public delegate void PostNavigateEvent();

        public event StackChangedEvent StackChanged;
        public event PreNavigateEvent PreNavigate;
        public event PostNavigateEvent PostNavigate;
        protected List<HistoryStackItem> Stack;
        /// <summary>
        /// Backward moves stop at index _baseIdx - 1. With 1, index 0 can be reached but never left
        /// by going back. The cap test in Add and the back lists use the same value.
        /// </summary>
        private int _baseIdx = 1;
        protected int CurIdx;
        /// <summary>
        /// Index saved by PreviewStart; each preview move computes its target from this, not from
        /// CurIdx.
        /// </summary>
        protected int PreviewStartIdx;
        /// <summary>
        /// The constructors overwrite this initializer, and the parameterless constructor passes 0,
        /// which turns the cap off.
        /// </summary>
        protected int MaxSize = 20;

        /// <summary>
        /// Null while the stack is empty (CurIdx -1).
        /// </summary>
        public HistoryStackItem CurrentItem
        {
            get
            {
                if (this.CurIdx >= 0)
                {
                    return this.Stack[this.CurIdx];
                }
                return null;
            }
        }
        public int Size { get { return this.Stack.Count; } }

        public HistoryStack() : this(0) { }
        public HistoryStack(int maxSize)
        {
            this.Stack = new List<HistoryStackItem>();
            this.CurIdx = -1;
            this.MaxSize = maxSize;
        }
        public void Add(HistoryStackItem item)
        {
            if (item == null)
            {
                return;
            }
            // Adding after going back discards the forward branch. For example, with Count 5 and
            // CurIdx 2, indexes 4 and then 3 are disposed and removed, back to front, which leaves
            // CurIdx as the last index.
            if (this.CanGoForward())
            {
                for (int i = this.Stack.Count - 1; i > this.CurIdx; i--)
                {
                    this.Stack[i].Dispose();
                    this.Stack.RemoveAt(i);
                }
            }
            // With MaxSize 20 this fires when 20 entries are already held. It drops index 0 so the
            // stack is back to 20 after the push, and decrementing CurIdx keeps it on the same
            // entry.
            if ((this.MaxSize > 0) &&
                (this.Stack.Count > (this.MaxSize - this._baseIdx)))
            {
                this.Stack[0].Dispose();
                this.Stack.RemoveAt(0);
                this.CurIdx--;
            }
            this.Stack.Add(item);
            // CurIdx was the last index, or -1 when empty, so the increment makes the new item
            // current.
            this.CurIdx++;
            this.OnStackChanged();
        }

        /// <summary>
        /// idx is the last index, so the test below holds only when the removed entry was current.
        /// CurIdx then steps back without calling Restore or raising the navigate events.
        /// </summary>
        public void RemoveLast()
        {
            int count = this.Stack.Count;
            if (count <= 0)
            {
                return;
            }
            int idx = count - 1;
            this.Stack[idx].Dispose();
            this.Stack.RemoveAt(idx);
            if (idx <= this.CurIdx)
            {
                this.CurIdx--;
            }
            this.OnStackChanged();
        }

        /// <summary>
        /// Every entry is disposed before the list is emptied and CurIdx returns to the empty value
        /// -1.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < this.Stack.Count; i++)
            {
                this.Stack[i].Dispose();
            }
            this.Stack.Clear();
            this.CurIdx = -1;
            this.OnStackChanged();
        }

        /// <summary>
        /// Swaps the current entry in place: the new item takes the old item's Name and the old
        /// item is disposed. No event is raised, and nothing happens for a null item or an empty
        /// stack.
        /// </summary>
        public void UpdateCurrentItem(HistoryStackItem item)
        {
            if (item == null)
            {
                return;
            }
            HistoryStackItem curItem = this.CurrentItem;
            if (curItem == null)
            {
                return;
            }
            item.Name = curItem.Name;
            this.Stack[this.CurIdx].Dispose();
            this.Stack[this.CurIdx] = item;
        }

        /// <summary>
        /// True from index 1 upward, which matches Advance never going back past index 0.
        /// </summary>
        public bool CanGoBack() { return this.CurIdx >= this._baseIdx; }
        // Get the name of the previous page.
        public bool CanGoBack(ref string name)
        {
            if (!this.CanGoBack())
            {
                return false;
            }
            name = this.Stack[this.CurIdx].Name;
            return true;
        }

        /// <summary>
        /// False on an empty stack, since -1 &lt; -1 fails.
        /// </summary>
        public bool CanGoForward() { return this.CurIdx < this.Stack.Count - 1; }
        // Get the name of the next page.
        public bool CanGoForward(ref string name)
        {
            if (!this.CanGoForward())
            {
                return false;
            }
            name = this.Stack[this.CurIdx + 1].Name;
            return true;
        }

        public bool Back() { return this.Back(1); }
        /// <summary>
        /// A request that goes too far is clamped by Advance to the oldest reachable entry rather
        /// than failing.
        /// </summary>
        public bool Back(int steps) { return this.Advance(-steps, true); }

        public bool Forward() { return this.Forward(1); }
        public bool Forward(int steps) { return this.Advance(steps, true); }

        /// <summary>
        /// Walks from CurIdx down to _baseIdx, newest first. For CurIdx 3 it returns the names at
        /// indexes 3, 2 and 1, so its length is CurIdx. It returns null, not an empty array, when
        /// CanGoBack is false.
        /// </summary>
        public string[] BackList()
        {
            if (!this.CanGoBack())
            {
                return null;
            }
            string[] list = new string[this.CurIdx];
            int cnt, idx = 0;
            for (cnt = this.CurIdx; cnt >= this._baseIdx; cnt--)
            {
                list[idx++] = this.Stack[cnt].Name;
            }
            return list;
        }

        /// <summary>
        /// Entries after the current one, in stack order. For Count 5 and CurIdx 2 it returns
        /// indexes 3 and 4; it returns null when there are none.
        /// </summary>
        public string[] ForwardList()
        {
            if (!this.CanGoForward())
            {
                return null;
            }
            string[] list = new string[this.Stack.Count - (this.CurIdx + 1)];
            int cnt, idx = 0;
            for (cnt = this.CurIdx + 1; cnt < this.Stack.Count; cnt++)
            {
                list[idx++] = this.Stack[cnt].Name;
            }
            return list;
        }

        /// <summary>
        /// Same range and order as BackList, but it hands out the stored items, which Add,
        /// RemoveLast, Clear and UpdateCurrentItem may later dispose.
        /// </summary>
        public HistoryStackItem[] BackItemList()
        {
            if (!this.CanGoBack())
            {
                return null;
            }
            HistoryStackItem[] list = new HistoryStackItem[this.CurIdx];
            int cnt, idx = 0;
            for (cnt = this.CurIdx; cnt >= this._baseIdx; cnt--)
            {
                list[idx++] = this.Stack[cnt];
            }
            return list;
        }

        /// <summary>
        /// Same range and order as ForwardList, returning the stored items themselves.
        /// </summary>
        public HistoryStackItem[] ForwardItemList()
        {
            if (!this.CanGoForward())
            {
                return null;
            }
            HistoryStackItem[] list = new HistoryStackItem[this.Stack.Count - (this.CurIdx + 1)];
            int cnt, idx = 0;
            for (cnt = this.CurIdx + 1; cnt < this.Stack.Count; cnt++)
            {
                list[idx++] = this.Stack[cnt];
            }
            return list;
        }

        /// <summary>
        /// PreviewStartIdx is 0 until this runs, so preview moves made before a call here measure
        /// from index 0.
        /// </summary>
        public void PreviewStart() { this.PreviewStartIdx = this.CurIdx; }

        // Go to position we were when preview began
        public void PreviewRestart()
        {
            // notify is false, so only PreNavigate and PostNavigate fire.
            this.Advance(this.PreviewStartIdx - this.CurIdx, false);
        }

        /// <summary>
        /// The target is PreviewStartIdx - steps, regardless of earlier preview moves. With start 5
        /// and CurIdx 3, BackPreview(3) targets index 2 and advances -1. Both branches pass idx -
        /// CurIdx, and Advance clamps the move without raising StackChanged.
        /// </summary>
        public void BackPreview(int steps)
        {
            int idx = this.PreviewStartIdx - steps;
            if (idx >= this.CurIdx)
            {
                this.Advance(idx - this.CurIdx, false);
            }
            else
            {
                this.Advance(-(this.CurIdx - idx), false);
            }
        }

        /// <summary>
        /// Mirrors BackPreview with target PreviewStartIdx + steps. With start 2 and Count 4,
        /// ForwardPreview(5) asks for 5 steps and Advance clamps it to the 1 entry ahead.
        /// </summary>
        public void ForwardPreview(int steps)
        {
            int idx = this.PreviewStartIdx + steps;
            if (idx >= this.CurIdx)
            {
                this.Advance(idx - this.CurIdx, false);
            }
            else
            {
                this.Advance(-(this.CurIdx - idx), false);
            }
        }

        /// <summary>
        /// Raises no event at all when the current index equals the preview start. Otherwise
        /// restore returns to the start, while false keeps the previewed position, and either way
        /// one StackChanged reports the outcome.
        /// </summary>
        public void PreviewEnd(bool restore)
        {
            if (this.PreviewStartIdx == this.CurIdx)
            {
                return;
            }
            if (restore)
            {
                // restore to where we were at start of preview
                this.Advance(this.PreviewStartIdx - this.CurIdx, false);
            }
            this.OnStackChanged();
        }

        /// <summary>
        /// Each On* raiser invokes its event only when a handler is attached; being virtual, they
        /// can be overridden to react without subscribing.
        /// </summary>
        protected virtual void OnStackChanged()
        {
            if (this.StackChanged != null)
            {
                this.StackChanged();
            }
        }

        protected virtual void OnPreNavigate()
        {
            if (this.PreNavigate != null)
            {
                this.PreNavigate();
            }
        }

        protected virtual void OnPostNavigate()
        {
            if (this.PostNavigate != null)
            {
                this.PostNavigate();
            }
        }

        /// <summary>
        /// Clamps steps to the reachable range, then moves one entry at a time and calls Restore on
        /// every entry it lands on, not just the final one, between PreNavigate and PostNavigate.
        /// It returns false with no events when the clamped move is zero.
        /// </summary>
        protected bool Advance(int steps, bool notify)
        {
            int forwardCount = this.Stack.Count - (this.CurIdx + 1);
            if (steps < 0)
            {
                if (this.CurIdx < 0)
                {
                    return false;
                }
                else if (-steps > (this.CurIdx + (1 - this._baseIdx)))
                {
                    // Backward moves are limited to CurIdx + 1 - _baseIdx steps. For example,
                    // CurIdx 4 with Back(10) clamps to -4, and Restore runs on indexes 3, 2, 1 and
                    // 0.
                    steps = -this.CurIdx + (1 - this._baseIdx);
                }
            }
            else if (steps > 0)
            {
                // Forward moves clamp to the entries ahead; with Count 5 and CurIdx 1, Forward(9)
                // moves 3.
                if (steps > forwardCount)
                {
                    steps = forwardCount;
                }
            }

            // Reached for a zero request, a forward move with nothing ahead, or a back move from
            // index 0, where the clamp yields 0.
            if (steps == 0)
            {
                return false;
            }

            int inc = steps > 0 ? 1 : -1;
            if (steps < 0)
            {
                steps = -steps;
            }

            this.OnPreNavigate();

            for (int i = 0; i < steps; i++)
            {
                this.CurIdx += inc;
                if (this.CurIdx >= 0)
                {
                    this.Stack[this.CurIdx].Restore();
                }
            }

            this.OnPostNavigate();

            if (notify)
            {
                this.OnStackChanged();
            }

            return true;
        }
    }
}
