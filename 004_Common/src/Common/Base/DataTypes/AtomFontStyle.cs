namespace Common.Base.DataTypes;
  /// <summary>
  /// Values are bit flags, so styles combine with bitwise OR; Regular is zero and means no flag is
  /// set.
  /// </summary>
  [System.Flags]
  public enum AtomFontStyle
  {
    Regular = 0,
    Bold = 1,
    Italic = 2,
    Underline = 4,
    Strikeout = 8,

    // Other spellings the code uses for the same styles.
    Default = Regular,
    Normal = Regular,
    None = Regular,
    normal = Regular,
    bold = Bold,
    italic = Italic,
    underline = Underline,
    Strikethrough = Strikeout,
    strike = Strikeout,
  }
