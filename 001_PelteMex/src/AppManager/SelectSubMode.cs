using System.Collections.Generic;
using PelteMex.Atom;

namespace PelteMex.AppManager
{
    public class SelectContentsOp : Op
    {
        #region Constructors
        /// <summary>
        /// Select Contents replaces each selected AtomOpen with its children; with no AtomOpen
        /// selected it only sends the change notification.
        /// </summary>
        public SelectContentsOp(DesignMode owner) : base(owner)
        {
        }
        #endregion

        #region Base Class Overrides
        public override string Name
        {
            get { return "Select Contents"; }
        }

        public override OpResult Execute()
        {
            // Make sure we have an owner.
            if (_owner == null)
                return OpResult.Invalid;

            // Get all atoms that are currently selected.
            DesignSelectionList selectionList = _owner.SelectionList;
            // The AtomOpen items are copied out first so the selection list is not changed while
            // it is being enumerated.
            List<AtomOpen> itemsToSwapOut = new List<AtomOpen>();
            foreach (DesignSelection selection in selectionList)
            {
                // If this Atom is an AtomOpen, put it on the list to be swapped out..
                if (selection.Atom is AtomOpen atomOpen)
                    itemsToSwapOut.Add(atomOpen);
            }

            // These isolated items will be processed second because the act of selecting should clear
            // the curernt selection list.
            foreach (AtomOpen atomOpen in itemsToSwapOut)
            {
            	// Add all children of this AtomOpen to the selection.
            	foreach (var child in atomOpen.Children)
                    _owner.SelectionAdd(child, true);
            }

            // Selection list has changed.
            _owner.SelectionChangeNotify();

            // OK, this operation is now complete.
            return OpResult.Done;
        }
        #endregion
    }

    public class SelectParentOp : Op
    {
        #region Constructors
        public SelectParentOp(DesignMode owner) : base(owner)
        {
        }
        #endregion

        #region Base Class Overrides
        public override string Name
        {
            get { return "Select Parent"; }
        }

        public override OpResult Execute()
        {
            // Make sure we have an owner.
            if (_owner == null)
                return OpResult.Invalid;

            // Get the current selection list.
            DesignSelectionList selectionList = _owner.SelectionList;
            // Only the first selected atom is considered; a Page is skipped, and an empty or null
            // list does nothing yet still returns Done.
            if (selectionList != null && selectionList.Count > 0 && selectionList[0].Atom != null && !(selectionList[0].Atom is Page))
            {
                // We only support parenting one.
                if (selectionList[0].Atom.Parent != null)
                    _owner.SelectionAdd(selectionList[0].Atom.Parent, false, true);
            }

            // OK, this operation is now complete.
            return OpResult.Done;
        }
        #endregion
    }

}
