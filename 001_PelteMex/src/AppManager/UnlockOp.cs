/*
 * Clears the lock flag on every atom in the owner's selection, marks each one dirty through the
 * owner, then requests a redraw; fails when there is no owner.
 */
using PelteMex.Atom;

namespace PelteMex.AppManager {
  public class UnlockOp : Op {
    public UnlockOp (DesignMode owner)
      : base (owner) {
    }

    public override string Name {
      get { return "Unlock"; }
    }

    public override OpResult Execute() {
      if (_owner == null) {
        return OpResult.Failure;
      }

      foreach (DesignSelection sel in _owner.SelectionList) {
        sel.Atom.Locked = false;
        _owner.MakeDirty(sel.Atom);
      }

      return OpResult.DoneWithRedraw;
    }
  }
}
