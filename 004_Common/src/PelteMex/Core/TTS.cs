using System;

namespace PelteMex.Core;
  //----------------------------------------------------------------------------
  public delegate int GetVolumeHandler();
  /// <summary>
  /// Receives the volume value as an int.
  /// </summary>
  public delegate void AlternateVolumeHandler(int value);
  //----------------------------------------------------------------------------
  public delegate void TTSBookmarkCallback(TTSBookmarkCallbackType type, string bookmark, TTSBookmarkInfo info);
  //============================================================================
  public enum TTSBookmarkCallbackType { Start, Mark, End }
  //============================================================================
  public enum SpeechEffect {
    Cough,
    Cry,
    Eh,
    Kiss,
    Laugh,
    Mmm,
    Oh,
    Sniff,
    Swallow,
    Throat,
    Whistle,
    Yawn,
  }
  //----------------------------------------------------------------------------
  public enum TTSHighlightType {
    None,
    HighlightWord,
    HighlightWordAndSymbol,
    HighlightSentence,
    HighlightSentenceAndWord,
  }
  //----------------------------------------------------------------------------
  public enum TTSRangeHighlightType {
    FillColor,
    OutlineColor,
    Invert,
    TextColor,
  }
  //----------------------------------------------------------------------------
  public delegate void SpeechCompletedHandler(object sender, EventArgs e);
  /// <summary>
  /// Receives the bookmark text as a plain string.
  /// </summary>
  public delegate void SpeechBookmarkHandler(object sender, string mark);
