/*
 * Axis alignments and measurement units; justification enums reuse the alignment values, so member
 * order matters.
 */
namespace PelteMex.Core;
  public enum HorizontalAlign {
    Left,
    Center,
    Right,
    Stretch,
    Free,
  }
  public enum VerticalAlign {
    Top,
    Center,
    Bottom,
    Stretch,
    Free,
  }
  public enum UnitType {
    Inches,
    Centimeters,
    Millimeters,
    Pixels,
    Printer,
    Pixel = Pixels,
  }
