/*
 * Sets the lock flag on every atom in the owner's selection, marks each one dirty through the
 * owner, then requests a redraw; fails when there is no owner.
 */
using PelteMex.Atom;

namespace PelteMex.AppManager {
  public class LockOp : Op {
    public LockOp (DesignMode owner)
      : base (owner) {
    }

    public override string Name {
      get { return "Lock"; }
    }

    public override OpResult Execute() {
      if (_owner == null) {
        return OpResult.Failure;
      }

      foreach (DesignSelection sel in _owner.SelectionList) {
        sel.Atom.Locked = true;
        _owner.MakeDirty(sel.Atom);
      }

      return OpResult.DoneWithRedraw;
    }
  }
}
