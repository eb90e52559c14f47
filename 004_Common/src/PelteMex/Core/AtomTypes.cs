namespace PelteMex.Core;
  /// <summary>
  /// HorizontalJust depends on these values, so reordering changes both enums.
  /// </summary>
  public enum HorizontalAlign {
    Left,
    Center,
    Right,
    Stretch,
  }
  /// <summary>
  /// VerticalJust depends on these values, so reordering changes both enums.
  /// </summary>
  public enum VerticalAlign {
    Top,
    Center,
    Bottom,
    Stretch,
  }
  public enum UnitType {
    Inches,
    Centimeters,
    Millimeters,
    Pixels,
    Printer,
  }
