using System;

namespace PelteMex.Core;
  /// <summary>
  /// Ordinal values follow declaration order; inserting members shifts every later value.
  /// </summary>
  public enum FileType {
    All,
    Image,
    RasterImage,
    VectorImage,
    Video,
    Audio,
    Text,
    Symbol,
    BMS_Project,
    BMS_StandAlone,
    BMS_ProjectTemplate,
    BMS_SampleTemplate,
    BMS_AllTemplates,
    BMS_AllProjectsAndTemplates,
    BMS_Page,
    BMS_Macro,
    BMS_Gadget,
    BMS_Recording,
    BM_AllBoardmakerFamilyFiles,
    Executable,
    WordList,
    PhraseList,
    Package,
    FireFoxPart,
    Unknown,
    // other names for the same file types
    Project = BMS_Project,
    Library = BMS_ProjectTemplate,
    Template = BMS_AllTemplates,
    Symbols = Symbol,
    Png = RasterImage,
  }
  /// <summary>
  /// Values equal the matching HorizontalAlign members, so casts between the two enums keep their
  /// meaning.
  /// </summary>
  public enum HorizontalJust {
    Left    = HorizontalAlign.Left,
    Center  = HorizontalAlign.Center,
    Right   = HorizontalAlign.Right,
    /// <summary>
    /// Stretch is reused as the invalid marker, so a cast from HorizontalAlign.Stretch gives None.
    /// </summary>
    None    = HorizontalAlign.Stretch, // used to flag an invalid justification value
    Inherit = -1,                      // not given: taken from the previous paragraph
    NotSpecified = Inherit,
    // other names for the same justifications
    JustLeft = Left,
    hjustCenter = Center,
    hjustRight = Right,
    eHorzJustDefault = Left,
  }
  public enum VerticalJust {
    /// <summary>
    /// Values equal the matching VerticalAlign members, so casts between the two enums keep their
    /// meaning.
    /// </summary>
    Top     = VerticalAlign.Top,
    Center  = VerticalAlign.Center,
    Bottom  = VerticalAlign.Bottom,
    None    = VerticalAlign.Stretch, // used to flag an invalid justification value
    // other names for the same justifications
    JustTop = Top,
    Middle  = Center,
    eVertJustDefault = Top,
  }
  /// <summary>
  /// The Checked members repeat the first four states in the same order, offset by four.
  /// </summary>
  public enum ControlState {
    Normal,
    Pressed,
    Hot,
    Disabled,
    CheckedNormal,
    CheckedPressed,
    CheckedHot,
    CheckedDisabled,
    // Mixed (partly checked) states, offset by eight in the same order; no hot one is used.
    Mixed = 8,
    MixedPressed = 9,
    MixedDisabled = 11,
    // Focus states: the selected tab of a tab control, alone, hovered, disabled or checked.
    Focus = 12,
    HoverFocus = 13,
    FocusDisabled = 14,
    CheckedFocus = 15,
    // A flag combined with a state while scanning highlights the atom.
    Scanning = 0x100,
  }
  /// <summary>
  /// Flags combine; for example KeepAspect | Smooth = 0x05.
  /// </summary>
  [Flags]
  public enum ImgSizeFlags {
    None        = 0x00,
    KeepAspect  = 0x01, // if set, maintain aspect Ratio
    // use these flags to determine how the image is relative to the fitsize
    SizeToAspectRect  = 0x02, // if set, adjust fit to aspect rectangle, else, scale image to fit fillrect
    Smooth            = 0x04, // if set, interpolate for smoothness
    ExtraSmooth       = 0x08, // if set, and smooth is set, do aliased and blended images to get smooth images, ignored otherwise
    // other names for the same requests
    Default        = None,
    MaintainAspect = KeepAspect,
    BestFit        = KeepAspect,
    Height         = KeepAspect,
    Crop           = SizeToAspectRect,
    Scaled         = Smooth,
    Average        = Smooth,
  }
