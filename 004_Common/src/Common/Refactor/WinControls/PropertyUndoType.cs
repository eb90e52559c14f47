namespace Common.Refactor.WinControls {
  /// <summary>
  /// Undo modes a property edit can use; None means the edit takes no undo step.
  /// </summary>
  public enum PropertyUndoType {
    None,
    Normal,
    Incremental,
    // Start opens a new undo step, Complete adds to the open one.
    Start = Normal,
    Auto = Normal,
    Complete = Incremental
  }
}
