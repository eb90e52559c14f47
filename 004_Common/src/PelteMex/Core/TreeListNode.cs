/*
 * Turns the intrusive list node into a tree node: each node is a sibling in its parent's child
 * list and lazily owns its own child list, a nested TreeList. TreeList overrides the list hooks so
 * that adding a child sets its parent and removing it clears the parent, through the owner's
 * OnChildAdded and OnChildRemoved. Insert and InsertAtEnd first take a node out of its current
 * parent's list. Clone copies a node together with its whole subtree, with each copied child
 * parented to its copied owner.
 */
using System.Collections;
using System.Collections.Generic;

namespace PelteMex.Core
{
    public class TreeListNode<THISTYPE> :
        LinkListNode<THISTYPE>,
        IEnumerable<THISTYPE>
        where THISTYPE : TreeListNode<THISTYPE>
    {
        public class TreeList<NODETYPE> : LinkList<NODETYPE>
            where NODETYPE : TreeListNode<NODETYPE>
        {
            protected NODETYPE _owner;
            public NODETYPE Owner { get { return this._owner; } }

            /// <summary>
            /// Used only by Clone(owner), which sets _owner right after, because the add hooks
            /// dereference the owner.
            /// </summary>
            private TreeList() { }
            public TreeList(NODETYPE owner)
            {
                this._owner = owner;
            }

            /// <summary>
            /// LinkList.DoClone calls Clone on each child, which is the TreeListNode override, so
            /// the copy recurses through the whole subtree.
            /// </summary>
            public TreeList<NODETYPE> Clone(NODETYPE owner)
            {
                TreeList<NODETYPE> destList = new TreeList<NODETYPE>();
                destList._owner = owner;
                this.DoClone(destList);
                return destList;
            }

            /// <summary>
            /// Parent links change only through these hooks, so nodes relinked by Move, ToEnd, Swap
            /// or Sort keep their parent.
            /// </summary>
            protected override void OnAdd(NODETYPE item)
            {
                this._owner.OnChildAdded(item);
            }

            protected override void OnRemove(NODETYPE item)
            {
                this._owner.OnChildRemoved(item);
            }
        }

        protected THISTYPE _parent;
        private TreeList<THISTYPE> _children;

        public THISTYPE Parent { get { return this._parent; } }
        public int NumChildren { get { return ((this._children != null) ? this._children.Count : 0); } }
        /// <summary>
        /// The first read creates the list, so use NumChildren to test for children without
        /// allocating.
        /// </summary>
        public TreeList<THISTYPE> Children
        {
            get
            {
                if (this._children == null)
                {
                    this._children = new TreeList<THISTYPE>((THISTYPE)this);
                }
                return this._children;
            }
        }

        public TreeListNode()
        {
            this.init();
        }

        /// <summary>
        /// Enumerates only direct children. Reading Children.First moves the child list's cursor to
        /// the head.
        /// </summary>
        public IEnumerator<THISTYPE> GetEnumerator()
        {
            if (this.NumChildren > 0)
            {
                THISTYPE node = this.Children.First;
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
        /// A node that already has a parent is moved with ToListAt, which clears its parent through
        /// the old list's remove hook and sets this node as parent on insert. A null afterNode
        /// makes it the first child.
        /// </summary>
        public bool Insert(TreeListNode<THISTYPE> node, TreeListNode<THISTYPE> afterNode)
        {
            if (node == null)
            {
                return false;
            }
            if (node.Parent != null)
            {
                return node.Parent.Children.ToListAt((THISTYPE)node, this.Children, (THISTYPE)afterNode);
            }

            return this.Children.Insert((THISTYPE)node, (THISTYPE)afterNode) != null;
        }

        /// <summary>
        /// Like Insert, but the node always ends up as the last child.
        /// </summary>
        public bool InsertAtEnd(TreeListNode<THISTYPE> node)
        {
            if (node == null)
            {
                return false;
            }
            if (node.Parent != null)
            {
                return node.Parent.Children.ToListAtEnd((THISTYPE)node, this.Children);
            }

            this.Children.Add((THISTYPE)node);
            return true;
        }

        /// <summary>
        /// Depth-first search of the subtree; this node itself is not counted as its own
        /// descendant.
        /// </summary>
        public bool HasDescendent(TreeListNode<THISTYPE> node)
        {
            if (this.NumChildren <= 0)
            {
                return false;
            }
            THISTYPE np = this.Children.First;
            for (; np != null; np = np.Next)
            {
                if ((np == node) ||
                     np.HasDescendent(node))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Follows _parent links upward, so only the current parent chain is checked and the node
        /// itself is not counted.
        /// </summary>
        public bool HasAnscestor(TreeListNode<THISTYPE> node)
        {
            TreeListNode<THISTYPE> curNode = this._parent;
            while (curNode != null)
            {
                if (curNode == node)
                {
                    return true;
                }
                curNode = curNode._parent;
            }
            return false;
        }

        /// <summary>
        /// Copies the node without its links or parent; DoClone copies the children.
        /// </summary>
        public override THISTYPE Clone()
        {
            THISTYPE destNode = base.Clone();
            // MemberwiseClone copied the _children reference as well; DoClone replaces it when
            // children exist, and otherwise it was already null.
            destNode._parent = null;
            this.DoClone(destNode);
            return destNode;
        }

        /// <summary>
        /// An override that does not call this base method leaves the added child's Parent unset.
        /// </summary>
        protected virtual void OnChildAdded(THISTYPE childNode)
        {
            childNode._parent = (THISTYPE)this;
        }

        /// <summary>
        /// Runs through TreeList.OnRemove, so any Remove from a child list detaches the node from
        /// its parent.
        /// </summary>
        protected virtual void OnChildRemoved(THISTYPE childNode)
        {
            childNode._parent = null;
        }

        /// <summary>
        /// The cloned child list uses destNode as owner, so its add hook parents each copy to
        /// destNode, and the copies get their own children through their own Clone.
        /// </summary>
        protected void DoClone(TreeListNode<THISTYPE> destNode)
        {
            TreeListNode<THISTYPE> dstTreeNode = destNode;
            if (destNode == null)
            {
                return;
            }

            if (this._children != null)
            {
                // Copied children are cloned with destNode as their owner, so they name it as parent.
                dstTreeNode._children = this._children.Clone((THISTYPE)destNode);
            }
        }

        /// <summary>
        /// A new node starts with no parent and no child list; Children creates the list on first
        /// use.
        /// </summary>
        private void init()
        {
            this._parent = null;
            this._children = null;
        }
    }
}
