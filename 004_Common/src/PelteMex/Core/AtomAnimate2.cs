using System;
using System.Drawing;

namespace PelteMex.Core;
  public interface IAnimatable {
    /// <summary>
    /// Animated values are Points bounded by the min and max value properties.
    /// </summary>
    Point AnimatableValue { get; set; }
    Point AnimatableMinValue { get; }
    Point AnimatableMaxValue { get; }
    /// <summary>
    /// Called when an animation ends; tag is whatever the caller passed in, and result tells a
    /// normal finish from hitting an extent.
    /// </summary>
    void AnimatableDone(AnimResult result, object tag);
  }
  /// <summary>
  /// Flags combine, e.g. EaseIn | EaseOut = 0x03 eases both ends.
  /// </summary>
  [Flags]
  public enum AnimFlag {
    Normal   = 0x00,
    EaseIn   = 0x01,
    EaseOut  = 0x02,
    Loop     = 0x04, // start over from beginning
    Bounce   = 0x08, // go back and forth
    Spring   = 0x10, // expand slightly beyond extents
    StartNow = Normal, // no delay before the animation starts
  }
  public enum AnimResult {
    Done,
    HitExtent,
  }
  [Flags]
  public enum AnimStatus {
    None          = 0x0000,
    Running       = 0x0001, // actively running an animation
    VectorChanged = 0x0002, // automatically updates on next call to AnimUpdate
    DragStarted   = 0x0004,
    DragMoved     = 0x0008,
    JustChanged   = VectorChanged,
  }
