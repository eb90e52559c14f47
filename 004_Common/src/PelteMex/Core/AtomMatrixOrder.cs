/*
 * Two values selecting whether a matrix is prepended or appended.
 */
namespace PelteMex.Core;
  public enum AtomMatrixOrder {
    Prepend,
    Append,
  }
