/*
 * Asks the owning DesignMode to fill its current selection and requests a redraw; with no owner it
 * reports failure instead.
 */
namespace PelteMex.AppManager {
  public class FillOp : Op {
    public FillOp (DesignMode owner)
      : base (owner) {
    }

    public override string Name {
      get { return "Fill"; }
    }

    public override OpResult Execute() {
      if (_owner == null) {
        return OpResult.Failure;
      }

      _owner.SelectionFill();

      return OpResult.DoneWithRedraw;
    }
  }
}
