/*
 * A drawing surface with a transform and size, whose client space is set by size or clip
 * rectangle, with state save, restore and resize.
 */
using System.Drawing;

namespace PelteMex.Core;
  public interface IAtomDC {
    AtomMatrix Transform { get; }
    Size Size { get; }
    bool SetClientSpace(AtomMatrix transform, Size sz);
    bool SetClientSpace(AtomMatrix transform, Rectangle clipRect);
    void ResetClipping();
    AtomDcState GetState();
    void SetState(AtomDcState pState);
    void Dispose();
    void Resize(Size sz);
    bool IsPrintDc { get; }
  }
